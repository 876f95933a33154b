/*
 * A WPF ValidationRule that checks a text box's input string against one TextBoxValidationMode
 * fixed at construction. Validate parses the value as a double or an Int32, as the mode requires,
 * and then applies a sign or non-zero test. It returns ValidationResult.ValidResult, or a failed
 * result whose message is the string EnumViewConverter.GetEnumDescription gives for the mode.
 * ValidatedTextBox puts an instance at the front of its Text binding's rules.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class DefaultRule : ValidationRule
    {
        /// <param name="mode_"></param>
        public DefaultRule(TextBoxValidationMode mode_)
        {
            // The mode never changes after construction; ValidatedTextBox swaps in a new rule
            // instead when its mode changes.
            validation_mode = mode_;
        }

        public string Name { get; set; }
               
        private TextBoxValidationMode validation_mode;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Computed before the checks so a failure message is ready whichever branch rejects
            // the input.
            string msg = EnumViewConverter.GetEnumDescription(validation_mode);
            bool is_valid = true;
            // A non-string value becomes null. TryParse returns false for null, so every numeric
            // mode rejects it, and IsNullOrWhiteSpace treats null as empty.
            string tmp_str = (value as string);
            double tmp_double = 0;
            int tmp_integer = 0;
            #region Determine Validity of Input String

            // A mode with no matching case, such as an integer cast to the enum outside its
            // defined members, leaves is_valid true, so the input is accepted.
            switch (validation_mode)
            {
                case TextBoxValidationMode.Non_Empty:
                    {
                        is_valid = !String.IsNullOrWhiteSpace(tmp_str);                        
                        break;
                    }
                case TextBoxValidationMode.Numeric:
                    {
                        // The overload without a culture argument parses with the thread's current
                        // culture and default number styles, not the cultureInfo parameter. Under
                        // en-US, "1,000" and "1e3" both give 1000.
                        is_valid = Double.TryParse(tmp_str, out tmp_double);
                        break;
                    }
                case TextBoxValidationMode.Positive:
                    {
                        is_valid = Double.TryParse(tmp_str, out tmp_double);
                        // Zero is rejected here: "0" fails and "0.001" passes.
                        if (is_valid && tmp_double <= 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.NonZero:
                    {
                        is_valid = Double.TryParse(tmp_str, out tmp_double);
                        // An exact comparison: "-0" parses to negative zero, which equals 0, so it
                        // is rejected too.
                        if (is_valid && tmp_double == 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.NonNegative:
                    {
                        // Zero is allowed: "0" passes and "-0.5" fails.
                        is_valid = Double.TryParse(tmp_str, out tmp_double);
                        if (is_valid && tmp_double < 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.Negative:
                    {
                        // Zero is rejected, so only strictly negative values pass.
                        is_valid = Double.TryParse(tmp_str, out tmp_double);
                        if (is_valid && tmp_double >= 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.NonPositive:
                    {
                        // Zero is allowed: "0" passes and "0.1" fails.
                        is_valid = Double.TryParse(tmp_str, out tmp_double);
                        if (is_valid && tmp_double > 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.Integer:
                    {
                        // Int32 parsing rejects decimals such as "2.0" and values outside the
                        // Int32 range, such as "3000000000".
                        is_valid = Int32.TryParse(tmp_str, out tmp_integer);
                        break;
                    }
                case TextBoxValidationMode.Positive_Integer:
                    {
                        // "0" fails and "1" passes, so the smallest accepted value is 1.
                        is_valid = Int32.TryParse(tmp_str, out tmp_integer);
                        if (is_valid && tmp_integer <= 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.NonNegative_Integer:
                    {
                        // "0" passes and "-1" fails.
                        is_valid = Int32.TryParse(tmp_str, out tmp_integer);
                        if (is_valid && tmp_integer < 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.Negative_Integer:
                    {
                        // "0" fails, so the largest accepted value is -1.
                        is_valid = Int32.TryParse(tmp_str, out tmp_integer);
                        if (is_valid && tmp_integer >= 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.NonPositive_Integer:
                    {
                        // "0" passes and "1" fails.
                        is_valid = Int32.TryParse(tmp_str, out tmp_integer);
                        if (is_valid && tmp_integer > 0)
                        {
                            is_valid = false;
                        }
                        break;
                    }
                case TextBoxValidationMode.AlphaNumeric:
                    {
                        // char.IsLetterOrDigit accepts Unicode letters and digits, so "é9" passes
                        // while spaces and punctuation fail. An empty string passes, because All
                        // over an empty sequence is true.
                        is_valid = tmp_str.All(char.IsLetterOrDigit);
                        break;
                    }
                case TextBoxValidationMode.No_Validation:
                    {
                        is_valid = true; // technically unecessary, but peace of mind
                        break;
                    }
            }
            #endregion

            if (is_valid) return ValidationResult.ValidResult;
            else
            {
                // Every mode that can fail is listed here; No_Validation never reaches this point
                // because it always validates.
                switch(validation_mode)
                {
                    case TextBoxValidationMode.AlphaNumeric:
                    case TextBoxValidationMode.Integer:
                    case TextBoxValidationMode.NonNegative:
                    case TextBoxValidationMode.NonNegative_Integer:
                    case TextBoxValidationMode.NonPositive:
                    case TextBoxValidationMode.NonPositive_Integer:
                    case TextBoxValidationMode.NonZero:
                    case TextBoxValidationMode.Numeric:
                    case TextBoxValidationMode.Negative:
                    case TextBoxValidationMode.Negative_Integer:
                    case TextBoxValidationMode.Non_Empty:
                    case TextBoxValidationMode.Positive:
                    case TextBoxValidationMode.Positive_Integer:
                        {
                            msg = EnumViewConverter.GetEnumDescription(validation_mode);
                            return new ValidationResult(false, msg);
                        }
                }
                return new ValidationResult(false, msg);
            }

        }

    }
}
