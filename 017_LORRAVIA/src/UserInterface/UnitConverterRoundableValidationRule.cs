/*
 * A WPF validation rule that checks text through the rounding unit converter. The input is
 * converted, rounded to the given number of significant digits and then range-checked, so the
 * range check sees the rounded value, not the exact one.
 */
using LORRAVIA.Unit;
using System.Globalization;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class UnitConverterRoundableValidationRule : ValidationRule
    {
        private readonly UnitConverterRoundableWrapperWithRange _converter;
        private int _numDigits;
        public UnitConverterRoundableValidationRule(string outputUnit, UnitType expectedUnitType, string rangeString, object backingClass, int numDigits)
        {
            _converter = new UnitConverterRoundableWrapperWithRange(outputUnit, expectedUnitType, rangeString, backingClass);
            _numDigits = numDigits;
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return _converter.Validate(value.ToString(), _numDigits);
        }
    }
}
