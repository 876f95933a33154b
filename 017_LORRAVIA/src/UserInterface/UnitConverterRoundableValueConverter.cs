/*
 * A binding converter that sends text through the rounding unit converter in both directions,
 * using a digit count fixed at construction.
 */
using LORRAVIA.Unit;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class UnitConverterRoundableValueConverter : IValueConverter
    {
        private readonly UnitConverterRoundableWrapperWithRange _converter;
        private int _numDigits;
        public UnitConverterRoundableValueConverter(String outputUnit, UnitType expectedUnitType, String rangeString, object backingClass, int numDigits)
        {
            _converter = new UnitConverterRoundableWrapperWithRange(outputUnit, expectedUnitType, rangeString, backingClass);
            _numDigits = numDigits;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _converter.Convert(value.ToString(), _numDigits);
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the plain converter, the source value is also parsed, converted and rounded
            // on its way to the screen. A value that fails conversion or the range check comes out
            // as 0.
            return _converter.Convert(value.ToString(), _numDigits);
        }

    }
}
