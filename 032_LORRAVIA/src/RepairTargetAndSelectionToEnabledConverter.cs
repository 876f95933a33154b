using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Converter transforming a RepairTarget value into whether the Repair button in the ribbon should be enabled
    /// </summary>
    public class RepairTargetAndSelectionToEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// Method to convert given value to value of given class
        /// </summary>
        /// <param name="values">The repair target, the current bad features, whether the selected object is valid and whether the edit task is running.</param>
        /// <param name="targetType">Which type of output the converter should convert.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Indicates how to recognize and parse string to create a wanted value.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing keeps the button's current enabled state while any binding is
            // still null or of an unexpected type, as happens before all four sources have values.
            object convertedValue = Binding.DoNothing;
            RepairTarget? target = values[0] as RepairTarget?;
            // The `as` cast gives null for any other collection type, including a plain list, and
            // then the button state is left unchanged.
            IEnumerable<IGeometryProblemViewModel> currentBadFeatures = values[1] as SuppressablePreviewableObservableCollection<IGeometryProblemViewModel>;
            bool? selectedObjectIsValid = values[2] as bool?;
            bool? processSolidToSurfaceEditTaskRunning = values[3] as bool?;
            // All four values must be present; one null leaves the default in place.
            if (target != null && currentBadFeatures != null && selectedObjectIsValid != null && processSolidToSurfaceEditTaskRunning != null)
            {
                // A running conversion disables the button before the target or bad features are
                // looked at, so it wins over both other rules.
                if (processSolidToSurfaceEditTaskRunning.Value)
                    convertedValue = false;
                else if (target == RepairTarget.SELECTED)
                    convertedValue = currentBadFeatures.Any(p => p is BadFeatureViewModel); // Only enable when something bad is happening to the selection
                else
                    convertedValue = selectedObjectIsValid.Value;
            }
            return convertedValue;
        }

        /// <summary>
        /// Method to convert a value back from a target. Not supported.
        /// </summary>
        /// <param name="value">The value to convert back.</param>
        /// <param name="targetTypes">Which type the value should be converted back to.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Indicates the format of the converted value.</param>
        /// <returns>Never returns.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The enabled state is one-way, so no value is ever pushed back to the sources.
            throw new NotSupportedException();
        }
    }
}
