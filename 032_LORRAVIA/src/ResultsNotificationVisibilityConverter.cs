/*
 * Shows the results notification only when exactly three values are bound and none is unset. The
 * project must also be idle, have a valid compute file and available results, new results must be
 * flagged, and the view mode must not be "Results". Every other case returns Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Converts <see cref="ViewModeModel"/> and <see cref="CAD3DProject"/> instances
    /// into a <see cref="Visibility"/>.
    /// Designed for the Results notification.
    /// </summary>
    public class ResultsNotificationVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility retVal = Visibility.Collapsed;

            if (values.Length != 3)
            {
                return retVal;
            }

            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
            {
                ViewModeModel viewModel = values[0] as ViewModeModel;
                CAD3DProject proj = values[1] as CAD3DProject;
                if (proj == null)
                {
                    return retVal;
                }
                // Casting a null bool? throws, so the third binding must supply a bool.
                bool hasNewResults = (bool)(values[2] as bool?);

                // Idle is detected by comparing the active operation name with the literal "Idle".
                bool noOpState = proj.ActiveOperation == "Idle";
                bool isComputeFileValid = proj.IsComputeFileValid;
                // A null view model counts as being in Results, which keeps the notification
                // collapsed.
                bool isNotInResults = viewModel != null && viewModel.Name != "Results";
                bool resultsAvailable = proj.ResultsAvailable;

                if (noOpState && resultsAvailable && isComputeFileValid && hasNewResults && isNotInResults)
                {
                    retVal = Visibility.Visible;
                }
            }

            return retVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
