// Stand-in for DevExpress.Xpf.Core.ThemedWindow (outside library not served by any registry):
// a plain WPF window.
using System.Collections;
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
        static ThemedWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemedWindow), new FrameworkPropertyMetadata(typeof(Window)));
        }

        public static readonly DependencyProperty HeaderItemsSourceProperty =
            DependencyProperty.Register("HeaderItemsSource", typeof(IEnumerable), typeof(ThemedWindow));

        /// <summary>
        /// Items shown in the window header beside the title; the stand-in only holds them.
        /// </summary>
        public IEnumerable HeaderItemsSource
        {
            get { return (IEnumerable)GetValue(HeaderItemsSourceProperty); }
            set { SetValue(HeaderItemsSourceProperty, value); }
        }
    }
}
