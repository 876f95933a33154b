/*
 * Turns unwanted successful outputs into user-facing errors. A description carries a predicate
 * that flags a bad output and a delegate that writes its message. OutputBasedErrorSet runs the
 * operation and then checks a successful value against that description, while failures from the
 * operation pass through untouched.
 */
using CSharpFunctionalExtensions;
using System;
using System.Collections.Generic;

namespace OperationFramework.FunctionalErrorHandling
{
    public class OutputBasedUserFacingErrorDescription<TOutput> : UserFacingErrorDescription<TOutput>
    {
        private readonly Func<TOutput, bool> doesOutputHaveAnError;
        private readonly Func<TOutput, string> convertOutputToErrorString;

        public OutputBasedUserFacingErrorDescription(string errorTitle, string errorDescription, string errorCauses, string reccomendedSolutions, Func<TOutput, bool> doesOutputHaveAnError, Func<TOutput, string> convertOutputToErrorString) : base(errorTitle, errorDescription, errorCauses, reccomendedSolutions)
        {
            this.doesOutputHaveAnError = doesOutputHaveAnError;
            this.convertOutputToErrorString = convertOutputToErrorString;
        }

        /// <summary>
        /// Example: with the predicate x =&gt; x &lt; 0 and output -3, the predicate is true and an
        /// error carrying convertOutputToErrorString(-3) is returned. Output 5 gives Maybe.None,
        /// and the converter is not called.
        /// </summary>
        public override Maybe<UserFacingError> BuildErrorIfApplicable(TOutput errorContext) =>
            doesOutputHaveAnError(errorContext) ? new UserFacingError(this, convertOutputToErrorString(errorContext)) : Maybe.None;

        public static implicit operator OutputBasedErrorSet<TOutput>(OutputBasedUserFacingErrorDescription<TOutput> toConvert)
            => new OutputBasedErrorSet<TOutput>(toConvert);

        public OutputBasedErrorSet<TOutput> AsErrorSet()
            => new OutputBasedErrorSet<TOutput>(this);
    }

    public class OutputBasedErrorSet<TOutput> : UserFacingErrorSet<TOutput>
    {
        private readonly OutputBasedUserFacingErrorDescription<TOutput> outputMapper1;

        public OutputBasedErrorSet(OutputBasedUserFacingErrorDescription<TOutput> outputMapper1)
        {
            this.outputMapper1 = outputMapper1;
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            yield return outputMapper1;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun(Func<Result<TOutput, UserFacingError>> func)
        {
            // The operation runs first, and the description is consulted only when it succeeded,
            // so an existing failure is never replaced by a description error.
            Result<TOutput, UserFacingError> result = func();
            if (result.IsSuccess)
            {
                var maybeError = outputMapper1.BuildErrorIfApplicable(result.Value);
                if (maybeError.HasNoValue)
                    return Result.Success<TOutput, UserFacingError>(result.Value);
                else
                    return Result.Failure<TOutput, UserFacingError>(maybeError.Value);
            }
            else
                return result;
        }

        /// <summary>
        /// Untyped entry: the object result is converted to TOutput, checked, and the value is
        /// boxed back to object.
        /// </summary>
        public Result<object, UserFacingError> GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun(() => toRun().ConvertResultToGeneric<TOutput>()).Map(value => (object)value);
    }
}
