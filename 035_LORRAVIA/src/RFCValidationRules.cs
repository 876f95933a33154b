/*
 * Wraps RFCIntValidation and RFCDoubleValidation as WPF ValidationRule objects, so a binding can
 * reject input outside a range string. Each rule builds its validator once from the range and
 * backing object, then checks each value the binding offers. Blank input fails before the
 * validator is called, and any other text goes to the validator's ParseInput. A failure becomes an
 * invalid ValidationResult carrying the message text, which the binding reports as a validation
 * error.
 */
using System.Globalization;
using System.Windows.Controls;

namespace LORRAVIA {
    // sort of pointless class workaround for allowing xaml int ranges with RFCIntValidation
    public class IntRangedValidationRule : ValidationRule {
        private readonly RFCIntValidation _validator;

        /// <summary>
        /// The range string and backing object go straight to RFCIntValidation. This rule does not
        /// read or parse them itself.
        /// </summary>
        public IntRangedValidationRule(string rangeString, object backingClass) {
            this._validator = new RFCIntValidation(rangeString, backingClass);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            var str_val = value as string;
            string error_msg = "";
            bool valid = true;
            // A value that is not a string, or null, also counts as blank here, because the as
            // cast gives null.
            if (string.IsNullOrWhiteSpace(str_val)) {
                valid = false;
                error_msg = "Input cannot be empty";
            } else {
                // ParseInput decides validity and may write the text of the error message through
                // error_msg.
                valid = _validator.ParseInput(str_val, ref error_msg);
            }

            if (!valid) {
                return new ValidationResult(false, error_msg);
            }

            return ValidationResult.ValidResult;
        }
    }


    public class DoubleRangedValidationRule : ValidationRule {
        private readonly RFCDoubleValidation _validator;

        /// <summary>
        /// Same as the int rule, but with RFCDoubleValidation checking the input against the range.
        /// </summary>
        public DoubleRangedValidationRule(string rangeString, object backingClass) {
            this._validator = new RFCDoubleValidation(rangeString, backingClass);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            var str_val = value as string;
            string error_msg = "";
            bool valid = true;
            if (string.IsNullOrWhiteSpace(str_val)) {
                valid = false;
                error_msg = "Input cannot be empty";
            } else {
                // Blank input is rejected above, so the validator only sees text with at least one
                // non-whitespace character.
                valid = _validator.ParseInput(str_val, ref error_msg);
            }

            if (!valid) {
                return new ValidationResult(false, error_msg);
            }

            return ValidationResult.ValidResult;
        }
    }
}
