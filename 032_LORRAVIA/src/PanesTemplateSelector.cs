using DevExpress.Xpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Represents the abstract base class for classes defining custom template selection rules.
    /// See https://docs.devexpress.com/WPF/11569/components/docking/common-features/templates-and-selectors/tutorial-specify-templates-for-individual-panes
    /// </summary>
    public abstract class PanesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Initializes a new PanesTemplateSelector instance.
        /// </summary>
        public PanesTemplateSelector()
        {
        }

        /// <summary>
        /// Override to provide code with custom rules for choosing a template.
        /// See @https://docs.devexpress.com/WPF/11569/components/docking/common-features/templates-and-selectors/tutorial-specify-templates-for-individual-panes
        /// </summary>
        /// <param name="item">The data element to be represented by a template.</param>
        /// <param name="container">The element that will host the template.</param>
        /// <returns>The View template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Returns null when no type matches or a resource lookup throws, so the pane then has
            // no template.
            DataTemplate dataTemplate = null;
            // Templates are looked up from the main window's resources, so they must be defined
            // there or above it.
            Window wnd = (Application.Current.MainWindow);
            try
            {
                if (item is CADDocumentViewModel)
                {
                    dataTemplate = wnd.FindResource("CADViewPanesTemplate") as DataTemplate;
                }
                else if (item is VisibilityViewModel)
                {
                    dataTemplate = wnd.FindResource("VisibilityViewPanesTemplate") as DataTemplate;
                }
                else if (item is PropertiesViewModel && !((item as PropertiesViewModel).IsDebugProperties))
                {
                    dataTemplate = wnd.FindResource("PropertiesViewPanesTemplate") as DataTemplate;
                }
                else if (item is PropertiesViewModel && (item as PropertiesViewModel).IsDebugProperties)
                {
                    dataTemplate = wnd.FindResource("PropertiesDebugViewPanesTemplate") as DataTemplate;
                }
                else if (item is SelectViewModel)
                {
                    dataTemplate = wnd.FindResource("SelectViewPanesTemplate") as DataTemplate;
                }
                else if (item is LogFileView)
                {
                    dataTemplate = wnd.FindResource("LogFileViewPanesTemplate") as DataTemplate;
                }
                else if (item is LineDrawViewModel)
                {
                    dataTemplate = wnd.FindResource("LineDrawViewPanesTemplate") as DataTemplate;
                }
                else if (item is ChartView)
                {
                    dataTemplate = wnd.FindResource("ChartViewPanesTemplate") as DataTemplate;
                }
                else if ( item is ChartViewOptionsViewModel )
                {
                    dataTemplate = wnd.FindResource("ChartViewOptionsViewPanesTemplate") as DataTemplate;
                }
                      

            }
            catch (Exception)
            {
                // ouch! Something is wrong with the XAML, for example reference to a View file has been changed
            }
            // A template that is found but is not a DataTemplate also comes back as null, because
            // of the "as" casts.
            return dataTemplate;
        }
    }
}
