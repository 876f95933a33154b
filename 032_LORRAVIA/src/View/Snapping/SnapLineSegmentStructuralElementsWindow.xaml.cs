/*
 * Code-behind for the snapping dialog. Deriving from ModelessWindow provides the ModelessResult
 * that the pile commands check when the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA.View.Snapping
{
    /// <summary>
    /// Interaction logic for SnapLineSegmentStructuralElementsWindow.xaml
    /// </summary>
    public partial class SnapLineSegmentStructuralElementsWindow : ModelessWindow
    {
        #region Constructor
        public SnapLineSegmentStructuralElementsWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
