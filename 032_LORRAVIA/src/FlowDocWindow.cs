using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LORRAVIA
{
    /// <summary>
    /// Window that shows a FlowDocument and offers to print it.
    /// </summary>
    public partial class FlowDocWindow : Window
    {
        /// <summary>
        /// A bubbling routed event, so a handler further up the element tree can also receive
        /// Print.
        /// </summary>
        public static readonly RoutedEvent PrintEvent =
            EventManager.RegisterRoutedEvent("Print", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(FlowDocWindow));

        /// <param name="fdoc">The FlowDocument to be shown in the FlowDocumentReader</param>
        public FlowDocWindow(FlowDocument fdoc)
        {
            InitializeComponent();

            Viewer.Document = fdoc;
            // Scroll mode shows the document as one continuous column instead of in pages.
            Viewer.ViewingMode = FlowDocumentReaderViewingMode.Scroll;

        }

        public event RoutedEventHandler Print
        {
            add { AddHandler(PrintEvent, value); }
            remove { RemoveHandler(PrintEvent, value); }
        }

        /// <summary>
        /// Returns null after the window has closed, because OnClosed clears the viewer's document.
        /// </summary>
        public FlowDocument Document
        {
            get { return Viewer.Document; }
        }

        /// <summary>
        /// Raises the Print event, then closes the window.
        /// </summary>
        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            // Handlers run synchronously before Close, so they can still read Document while it is
            // attached.
            this.RaiseEvent(new RoutedEventArgs(PrintEvent));
            this.Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Undo the binding here in case it would stop this window from getting garbage collected
            Viewer.Document = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
