/*
 * Turns a NumericRange into validation metadata whose description and failure message both state
 * the range in interval notation. An empty message marks a pass.
 */
using System;

namespace OperationFramework.MetaData
{
    public class NumericRangeValidation<T>:ValidationMetaData<T> where T:IComparable<T>
    {
        /// <summary>
        /// Static helpers are used because the base constructor call runs before any instance
        /// members are available.
        /// </summary>
        public NumericRangeValidation(NumericRange<T> numericRange):base(
            descriptionOfValidationMethod:BuildStringForValidation(numericRange),
            validationFunc:BuildValidationFunc(numericRange)
            )
        {

        }

        private static Func<T,ValidationMetaData.ValidationResult> BuildValidationFunc(NumericRange<T> numericRange)
        {


            return (T d)=> {
                // For (0,5], a value of 7 fails with "Value must be within the interval: (0,5]",
                // the same text as the description.
                if (!numericRange.IsValueInRange(d)) return new ValidationResult(false,BuildStringForValidation(numericRange));
                else return new ValidationResult(true,string.Empty);

            };
        }
        private static string BuildStringForValidation(NumericRange<T> numericRange) => $"Value must be within the interval: {numericRange.GetRangeStringAsIntervalNotation()}";
        
    }
}
