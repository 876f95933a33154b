/*
 * Rejects text-box input that parses to a number of zero or less or fails to parse, while treating
 * null or empty input as valid.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Performs validation of the string input in a text box.
    /// </summary>
    public class IntervalSizeRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!string.IsNullOrEmpty((string)value))
            {
                try
                {
                    // Example: "0" or "-2.5" parse to values of zero or less and fail here, while
                    // "abc" throws and reaches the catch below.
                    if (((string)value).Length > 0 && double.Parse((string)value) <= 0)
                        return new ValidationResult(false, "Interval size must be greater than 0.");
                }
                catch (Exception)
                {
                    return new ValidationResult(false, "Interval size is not in a correct numeric format.");
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
