/*
 * Defines the text shared by every kind of user-facing error, and the error object that links a
 * concrete message back to the description that produced it.
 */
using CSharpFunctionalExtensions;

namespace OperationFramework.FunctionalErrorHandling
{
    public abstract class UserFacingErrorDescription
    {
        public UserFacingErrorDescription(string errorTitle, string errorDescription, string errorCauses, string reccomendedSolutions)
        {
            ErrorTitle = errorTitle;
            ErrorDescription = errorDescription;
            ErrorCauses = errorCauses;
            ReccomendedSolutions = reccomendedSolutions;
        }

        public string ErrorTitle { get; }
        public string ErrorDescription { get; }
        public string ErrorCauses { get; }
        public string ReccomendedSolutions { get; }
    }

    /// <summary>
    /// Typed description: BuildErrorIfApplicable takes a context, an exception or an output in this
    /// document, and returns None when that context is not an error.
    /// </summary>
    public abstract class UserFacingErrorDescription<TErrorContext>
        : UserFacingErrorDescription
    {
        public abstract Maybe<UserFacingError> BuildErrorIfApplicable(TErrorContext errorContext);

        public UserFacingErrorDescription(string errorTitle, string errorDescription, string errorCauses, string reccomendedSolutions) : base(errorTitle, errorDescription, errorCauses, reccomendedSolutions)
        {
        }
    }

    /// <summary>
    /// OwningDescription lets a caller reach the title, causes and solutions for the kind of error
    /// behind this message.
    /// </summary>
    public class UserFacingError
    {
        public UserFacingError(UserFacingErrorDescription owningDescription, string errorMessage)
        {
            OwningDescription = owningDescription;
            ErrorMessage = errorMessage;
        }

        public UserFacingErrorDescription OwningDescription { get; }
        public string ErrorMessage { get; }
    }
}
