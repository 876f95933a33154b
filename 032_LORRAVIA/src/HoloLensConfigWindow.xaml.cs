/*
 * Window whose only code loads its markup; the parent and true are passed to the ModelessWindow
 * base.
 */
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for HoloLensConfigWindow.xaml
    /// </summary>
    public partial class HoloLensConfigWindow : LORRAVIA.UserInterface.ModelessWindow
    {
        public HoloLensConfigWindow(Window parent) : base(parent, true)
        {
            InitializeComponent();
        }
    }
}
