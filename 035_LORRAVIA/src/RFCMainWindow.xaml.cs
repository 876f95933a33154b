/*
 * Lists the text-box validation rules, each with a Description attribute whose message begins with
 * a space.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public enum TextBoxValidationMode
    {
        [Description(" Input must be numeric")]
        Numeric,

        [Description(" Input must be alpha-numeric")]
        AlphaNumeric,

        /// <summary>
        /// Positive excludes zero while NonNegative admits it, as their descriptions state; the
        /// _Integer variants add a whole-number rule to the matching sign rule.
        /// </summary>
        [Description(" Input must be a positive non-zero number")]
        Positive,

        [Description(" Input must be non-zero numeric")]
        NonZero,

        [Description(" Input cannot be a negative number")]
        NonNegative,

        [Description(" Input must be a negative number")]
        Negative,

        [Description(" Input cannot be a positive number")]
        NonPositive,

        [Description(" Input must be a positive integer")]
        Positive_Integer,

        [Description(" Input must be a non-negative integer")]
        NonNegative_Integer,

        [Description(" Input must be a negative integer")]
        Negative_Integer,

        [Description(" Input must be a non-positive integer")]
        NonPositive_Integer,

        [Description(" Input must be an integer")]
        Integer,

        [Description(" Input cannot be empty")]
        Non_Empty,

        /// <summary>
        /// By its description, this mode accepts any input.
        /// </summary>
        [Description(" Input always okay")]
        No_Validation
    }
}
