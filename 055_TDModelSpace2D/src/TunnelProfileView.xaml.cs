/*
 * Code-behind for a WPF user control whose layout lives in XAML; the constructor only loads that
 * markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using CADModelSpace;

namespace TDModelSpace2D
{
    /// <summary>
    /// Interaction logic for TunnelProfileView.xaml
    /// </summary>
    public partial class TunnelProfileView : UserControl
    {
        #region Ctor
        public TunnelProfileView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
