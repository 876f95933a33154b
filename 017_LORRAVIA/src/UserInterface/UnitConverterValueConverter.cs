/*
 * A binding converter whose forward direction only turns the source value into its string.
 * ConvertBack parses the entered text with units into the output unit.
 */
using LORRAVIA.Unit;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class UnitConverterValueConverter : IValueConverter
    {
        private readonly UnitConverterWrapperWithRange _converter;
        public UnitConverterValueConverter(String outputUnit, UnitType expectedUnitType, String rangeString, object backingClass)
        {
            _converter = new UnitConverterWrapperWithRange(outputUnit, expectedUnitType, rangeString, backingClass);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns 0.0 when conversion or the range check fails, so bad input writes 0 to the
            // source unless a validation rule stops the update first.
            return _converter.Convert(value.ToString());
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }

    }
}
