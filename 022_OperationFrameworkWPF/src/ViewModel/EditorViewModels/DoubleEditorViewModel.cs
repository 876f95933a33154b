namespace OperationFrameworkWPF.ViewModel.EditorViewModels
{
    using System;

    using OperationFramework;
    using OperationFramework.OperationImplementations;

    /// <summary>
    /// View model for editing double (real number) input/output values.
    /// </summary>
    public class DoubleEditorViewModel : EditorViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleEditorViewModel"/> class.
        /// </summary>
        /// <param name="inOut">The input/output descriptor.</param>
        public DoubleEditorViewModel(OperationInOutImplementation inOut) : base(inOut)
        {
        }

        /// <summary>
        /// Adds validation errors, including double conversion and metadata validation.
        /// </summary>
        /// <param name="valToValidate">The value to validate.</param>
        public override void AddErrors(object valToValidate)
        {
            try
            {
                // Convert uses the current culture, so which decimal separator is accepted depends
                // on locale; null throws.
                Convert.ChangeType(valToValidate, typeof(double));
            }
            catch
            {
                this._errors.Add("Value must be a valid number");
                // Metadata validators are skipped for values that cannot be converted.
                return;
            }

            base.AddErrors(valToValidate);
        }

        /// <summary>
        /// Casts the raw edit value to a double, or returns the original value if not possible.
        /// </summary>
        /// <param name="valueIn">The raw value.</param>
        /// <returns>The casted double value or the original value if casting fails.</returns>
        public override object CastRawEditValue(object valueIn)
        {
            try
            {
                // Returning the raw value on failure leaves the error check in AddErrors to report
                // it.
                return (double)Convert.ChangeType(valueIn, typeof(double));
            }
            catch
            {
                return valueIn;
            }
        }
    }
}
