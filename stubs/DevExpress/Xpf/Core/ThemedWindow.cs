// Stand-in for DevExpress.Xpf.Core.ThemedWindow (outside library not served by any registry):
// a plain WPF window.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
        static ThemedWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemedWindow), new FrameworkPropertyMetadata(typeof(Window)));
        }
    }
}
