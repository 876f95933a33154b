/*
 * Turns text with units into a double in a fixed output unit, then checks that number against a
 * range. Convert returns the number or 0.0, and Validate returns a WPF ValidationResult carrying
 * the conversion or range message. Both share GetConversionResult, which subclasses override to
 * post-process the number.
 */
using LORRAVIA.Unit;
using System;
using System.Text;
using UnitParsingConverter;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Converts text with units into OutputUnit, then checks the converted number against the range
    /// string through LORRAVIADoubleValidation.
    /// </summary>
    public class UnitConverterWrapperWithRange
    {
        private String _outputUnit;
        private UnitType _expectedUnitType;
        private LORRAVIADoubleValidation _validator;
        protected UnitConverter _converter;

        public UnitConverterWrapperWithRange(String outputUnit, UnitType expectedUnitType, String rangeString, object backingClass)
        {
            _outputUnit = outputUnit;
            _expectedUnitType = expectedUnitType;
            _validator = new LORRAVIADoubleValidation(rangeString, backingClass);
            _converter = new UnitConverter();
        }

        /// <summary>
        /// Virtual hook shared by Convert and Validate, so an override changes both the returned
        /// number and the number that is range-checked.
        /// </summary>
        protected virtual (ErrorInfo error, double value) GetConversionResult(string input, int decimals = -1)
        {
            var result = _converter.Convert(input, _outputUnit, _expectedUnitType, decimals);
            return (result.error, result.value);
        }

        public double Convert(String? input, int decimals = -1)
        {
            var res = GetConversionResult(input, decimals);
            var error = res.error;
            var value = res.value;
            if (error.Type == ErrorTypes.None)
            {
                String result;
                // The range check works on the converted number written back as text, not on the
                // raw input. The out message is not used here.
                if (_validator.ParseInput(value.ToString(), out result))
                {
                    return value;
                }

            }
            // Reached on a conversion error or a range failure, so callers see those cases the
            // same as an input of zero.
            return 0.0;
        }

        public ValidationResult Validate(String? input, int decimals = -1)
        {
            // Checked before conversion, so empty input never reaches the unit converter and
            // always fails with this fixed message.
            if (String.IsNullOrWhiteSpace(input))
            {
                return new ValidationResult(false, "Input cannot be empty");
            }
            var res = GetConversionResult(input, decimals);
            var error = res.error;
            var value = res.value;

            if (error.Type == ErrorTypes.None)
            {
                String result;
                if (!_validator.ParseInput(value.ToString(), out result))
                {
                    return new ValidationResult(false, result);
                }
                else
                {
                    //We don't care what the value is, just whether it was valid
                    return new ValidationResult(true, "");
                }
            }
            else
            {
                return new ValidationResult(false, error.Message);
            }
        }
    }

}
