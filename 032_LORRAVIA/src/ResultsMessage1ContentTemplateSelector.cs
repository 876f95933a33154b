/*
 * Returns the same template for every item, found by key in the main window's resources; item and
 * container are not used.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// <see cref="DataTemplateSelector"/> subclass for selecting an appropriate
    /// <see cref="DataTemplate"/> within <see cref="ResultsMessage1"/>.
    /// </summary>
    public class ResultsMessage1ContentTemplateSelector : DataTemplateSelector
    {
        public ResultsMessage1ContentTemplateSelector() : base() { }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate retVal;

            try
            {
                // FindResource throws when the key is missing, so the catch switches to the
                // default key. A missing default key propagates to the caller. A resource that is
                // not a DataTemplate gives null without any fallback.
                retVal = Application.Current.MainWindow.FindResource("ResultsMessage1Content") as DataTemplate;
            }
            catch (Exception)
            {
                retVal =  Application.Current.MainWindow.FindResource("DefaultResultsMessage1Content") as DataTemplate;
            }

            return retVal;
        }
    }
}
