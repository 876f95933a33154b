/*
 * Wraps code in a run that an error set controls, so a result or a user-facing error comes back as
 * a Result, and lets error sets be converted and combined. The extension overloads turn a plain
 * delegate into a success Result and hand it to the set's own Result-based GetErrorsForRun. The
 * private adapter presents an untyped set as a typed one by forwarding calls. CombineWith builds
 * compound sets, using that adapter to bring untyped sets to a common output type.
 */
using CSharpFunctionalExtensions;
using OperationFramework.OperationDescriptors;
using OperationFramework.OperationImplementations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OperationFramework.FunctionalErrorHandling
{
    public static class UserFacingErrorSetExtensions
    {
        public static Result<object, UserFacingError> GetErrorsForRun(this UserFacingErrorSetBase set, Func<object> toRun)
        {
            // The lambda delays toRun until the set invokes it, so the call runs inside the set's
            // GetErrorsForRun.
            Func<Result<object, UserFacingError>> PerformReturnWrappedIntoResult = () => Result.Success<object, UserFacingError>(toRun());
            return set.GetErrorsForRun(PerformReturnWrappedIntoResult);
        }
        public static  Result<T, UserFacingError> GetErrorsForRun<T>(this UserFacingErrorSet set, Func<T> toRun)
        {
            Func<Result<T, UserFacingError>> PerformReturnWrappedIntoResult  = ()=> Result.Success<T, UserFacingError>(toRun());
            return set.GetErrorsForRun<T>(PerformReturnWrappedIntoResult);
        }
        public static Result<T, UserFacingError> GetErrorsForRun<T>(this UserFacingErrorSet<T> set, Func<T> toRun)
        {
            Func<Result<T, UserFacingError>> PerformReturnWrappedIntoResult = () => Result.Success<T, UserFacingError>(toRun());
            return set.GetErrorsForRun(PerformReturnWrappedIntoResult);
        }
        /// <summary>
        /// Map applies the cast only on success and passes a failure through unchanged; a success
        /// value that is not a T throws InvalidCastException.
        /// </summary>
        public static Result<T, UserFacingError> ConvertResultToGeneric<T>(this Result<object, UserFacingError> nonGeneric)
        {
            return nonGeneric.Map(o => (T)o);
        }
        public static UserFacingErrorSet<T> AsGenericErrorSet<T>(this UserFacingErrorSet setToConvert)
        {
            return new ErrorMapperSetGenericRearanger<T>(setToConvert);
        }
        /// <summary>
        /// Sets go into the compound in argument order, set1 first; with no extra arguments the
        /// compound holds set1 alone.
        /// </summary>
        public static UserFacingErrorSet CombineWith(this UserFacingErrorSet set1, params UserFacingErrorSet[] set2)
        {
            return new CompoundErrorSet(new[] { set1 }.Concat(set2));
        }
        public static UserFacingErrorSet<TOutput> CombineWith<TOutput>(this UserFacingErrorSet<TOutput> set1, params UserFacingErrorSet[] set2)
        {
            // Each untyped extra set is wrapped by AsGenericErrorSet so every member of the
            // compound shares the output type TOutput.
            return new CompoundErrorSet<TOutput>(new[] { set1 }.Concat(set2.Select(x=> x.AsGenericErrorSet<TOutput>())));
        }
        /// <summary>
        /// Adapter that exposes an untyped set as UserFacingErrorSet&lt;T&gt; and forwards every
        /// call to the wrapped set.
        /// </summary>
        private class ErrorMapperSetGenericRearanger<T> : UserFacingErrorSet<T>
        {
            private readonly UserFacingErrorSet setToRearrange;

            public ErrorMapperSetGenericRearanger(UserFacingErrorSet setToRearrange)
            {
                this.setToRearrange = setToRearrange;
            }

            public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
            {
                return setToRearrange.GetAllErrorsWhichCanBeCreated();
            }

            public Result<T, UserFacingError> GetErrorsForRun(Func<Result<T, UserFacingError>> toRun)
            {
                return setToRearrange.GetErrorsForRun<T>(toRun);
            }

            Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun)
            {
                // The explicit base implementation casts the object result to T, runs it through
                // the typed path, then boxes the value back to object, so both entry points reach
                // the wrapped set the same way.
                return GetErrorsForRun(()=> ConvertResultToGeneric<T>(toRun()) ).Map(o => (object)o);
            }
        }
    }
    /// <summary>
    /// Inherits the object-typed run from UserFacingErrorSet&lt;object&gt; and adds a generic
    /// method that handles any result type.
    /// </summary>
    public interface UserFacingErrorSet : UserFacingErrorSet<object>
    {
        Result<T, UserFacingError> GetErrorsForRun<T>(Func<Result<T, UserFacingError>> toRun);
    }
    public interface UserFacingErrorSetBase
    {
        IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated();
        Result<object, UserFacingError> GetErrorsForRun(Func<Result<object, UserFacingError>> toRun);
    }
    public interface UserFacingErrorSet<T> : UserFacingErrorSetBase
    {
        Result<T, UserFacingError> GetErrorsForRun(Func<Result<T, UserFacingError>> toRun);
    }
}
