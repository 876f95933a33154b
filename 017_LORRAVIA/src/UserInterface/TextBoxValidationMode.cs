/*
 * Lists the input checks DefaultRule can apply. Each member's Description text is the message a
 * failed validation reports. DefaultRule maps each member to a double or Int32 parse plus an
 * optional sign or zero test.
 */
using System.ComponentModel;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Members take implicit values counting from 0 in declaration order, so Numeric is 0.
    /// ValidatedTextBox uses Numeric as its default mode.
    /// </summary>
    public enum TextBoxValidationMode : int
    {
        /// <summary>
        /// The leading space is part of each description string.
        /// </summary>
        [Description(" Input must be numeric")]
        Numeric,
        [Description(" Input must be alpha-numeric")]
        AlphaNumeric,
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
        [Description(" Input always okay")]
        No_Validation

    }
}
