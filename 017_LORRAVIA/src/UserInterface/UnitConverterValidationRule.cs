/*
 * A WPF validation rule that passes each bound text to a range-checked unit converter. The
 * converter is built once in the constructor, so later changes to the unit, the type or the range
 * need a new rule.
 */
using LORRAVIA.Unit;
using System.Globalization;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class UnitConverterValidationRule : ValidationRule
    {
        private readonly UnitConverterWrapperWithRange _converter;
        public UnitConverterValidationRule(string outputUnit, UnitType expectedUnitType, string rangeString, object backingClass)
        {
            _converter = new UnitConverterWrapperWithRange(outputUnit, expectedUnitType, rangeString, backingClass);
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return _converter.Validate(value.ToString());
        }
    }
}
