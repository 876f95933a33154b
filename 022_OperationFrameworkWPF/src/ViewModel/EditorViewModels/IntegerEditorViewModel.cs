namespace OperationFrameworkWPF.ViewModel.EditorViewModels
{
    using System;

    using OperationFramework;
    using OperationFramework.OperationImplementations;

    /// <summary>
    /// View model for editing integer input/output values.
    /// </summary>
    public class IntegerEditorViewModel : EditorViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerEditorViewModel"/> class.
        /// </summary>
        /// <param name="inOut">The input/output descriptor.</param>
        public IntegerEditorViewModel(OperationInOutImplementation inOut) : base(inOut)
        {
        }

        /// <summary>
        /// Adds validation errors, including integer conversion and metadata validation.
        /// </summary>
        /// <param name="valToValidate">The value to validate.</param>
        public override void AddErrors(object valToValidate)
        {
            try
            {
                // Only checks that the conversion succeeds; a string like "12" converts, while
                // "abc", null or an out-of-range value throws.
                Convert.ChangeType(valToValidate, typeof(int));
            }
            catch
            {
                this._errors.Add("Value must be a valid integer");
                // Metadata validators are skipped when the value is not an int, so they only ever
                // see convertible values.
                return;
            }

            base.AddErrors(valToValidate);
        }

        /// <summary>
        /// Casts the raw edit value to an integer, or returns the original value if not possible.
        /// </summary>
        /// <param name="valueIn">The raw value.</param>
        /// <returns>The casted integer value or the original value if casting fails.</returns>
        public override object CastRawEditValue(object valueIn)
        {
            try
            {
                // Returns the input unchanged on failure so the error check still sees the raw
                // text.
                return (int)Convert.ChangeType(valueIn, typeof(int));
            }
            catch
            {
                return valueIn;
            }
        }
    }
}
