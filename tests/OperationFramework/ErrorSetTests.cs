/*
 * Checks that an error set reached only through UserFacingErrorSetBase still tests the double
 * inside an object result. NegativeIsError builds a set whose description flags values below zero,
 * and RunAsObject hands that set a run that yields the value. A negative value must fail with the
 * formatted message, and a non-negative one must pass its value through.
 */
using CSharpFunctionalExtensions;
using OperationFramework.FunctionalErrorHandling;
using Xunit;

namespace Tests.OperationFramework
{
    /// <summary>
    /// A typed error set run through its object-typed side (UserFacingErrorSetBase), as an
    /// operation that only knows object results runs it.
    /// </summary>
    public class ErrorSetTests
    {
        private static OutputBasedErrorSet<double> NegativeIsError() =>
            new OutputBasedUserFacingErrorDescription<double>("Negative", "The value is negative.", "", "", v => v < 0, v => $"{v} < 0").AsErrorSet();

        /// <summary>
        /// The run always succeeds with the value boxed as object, so any failure comes from the
        /// set's check and not from the run.
        /// </summary>
        private static Result<object, UserFacingError> RunAsObject(UserFacingErrorSetBase set, double value) =>
            set.GetErrorsForRun(() => Result.Success<object, UserFacingError>(value));

        [Fact]
        public void OutputSet_ReportsAnErrorThroughTheObjectSide()
        {
            var result = RunAsObject(NegativeIsError(), -2.0);

            Assert.True(result.IsFailure);
            // With -2.0, the test v < 0 holds and the message lambda formats it as "-2 < 0".
            Assert.Equal("-2 < 0", result.Error.ErrorMessage);
            Assert.Equal(3.0, RunAsObject(NegativeIsError(), 3.0).Value);
        }

        [Fact]
        public void CompoundSet_ReportsAnErrorThroughTheObjectSide()
        {
            var result = RunAsObject(new CompoundErrorSet<double>(NegativeIsError()), -2.0);

            Assert.True(result.IsFailure);
            Assert.Equal(3.0, RunAsObject(new CompoundErrorSet<double>(NegativeIsError()), 3.0).Value);
        }
    }
}
