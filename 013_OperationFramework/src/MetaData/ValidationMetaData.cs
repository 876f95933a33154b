/*
 * Pairs a description of a check with a function that checks a value and returns a pass flag and
 * message. The typed subclass wraps its typed function in an object-taking one for the base, so
 * callers without the type can still validate.
 */
using System;

namespace OperationFramework.MetaData
{
    public abstract class ValidationMetaData<TValidating>:ValidationMetaData
    {
        /// <summary>
        /// The wrapper casts its argument, so a value of the wrong type throws
        /// InvalidCastException, and null throws when TValidating is a value type.
        /// </summary>
        protected ValidationMetaData(string descriptionOfValidationMethod, Func<TValidating,ValidationMetaData.ValidationResult> validationFunc) : base(descriptionOfValidationMethod,(object o)=>validationFunc((TValidating)o))
        {
            this.ValidationFunc=validationFunc;
        }

       /// <summary>
       /// Hides rather than overrides the base property, so which function a caller gets depends on
       /// the static type it holds.
       /// </summary>
       new public Func<TValidating,ValidationMetaData.ValidationResult> ValidationFunc { get; }
    }

    public abstract class ValidationMetaData : IMetaData
    {
        public class ValidationResult
        {
            public ValidationResult(bool IsValid, string ValidationMessage) {
                this.IsValid=IsValid;
                this.ValidationMessage=ValidationMessage;
            }
            public bool IsValid { get; }
            public string ValidationMessage { get; }
            
            /// <summary>
            /// A shared passing result with an empty message.
            /// </summary>
            public static ValidationResult ValidResult = new ValidationResult(true,string.Empty);
        }

        public ValidationMetaData(string descriptionOfValidationMethod, Func<object, ValidationResult> validationFunc)
        {
            DescriptionOfValidationMethod = descriptionOfValidationMethod;
            ValidationFunc = validationFunc;
        }

        public string DescriptionOfValidationMethod { get; }

        public virtual Func<object,ValidationMetaData.ValidationResult> ValidationFunc { get;}

        public string DescriptionOfWhatTheMetaDataIs=>"Validation";
    }
}
