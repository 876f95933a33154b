/*
 * Each public overload wraps its typed handlers into untyped probes and passes them, in argument
 * order, to one shared try/catch in TryInOrder. A failed Result that toRun returns is never
 * touched; only thrown exceptions go to the handlers.
 */
using CSharpFunctionalExtensions;
using System;

namespace OperationFramework.FunctionalErrorHandling
{
    /// <summary>
    /// Runs an operation and turns an exception of one of the handled types into a failed Result.
    /// The handlers are checked in the order given and the first whose exception type matches
    /// wins; an exception no handler takes is rethrown.
    /// </summary>
    public static class ResultTryExtensions
    {
        /// <summary>
        /// With one handler, an exception of TE1 or of any type derived from it becomes a failure,
        /// and every other exception propagates unchanged.
        /// </summary>
        public static Result<T, UserFacingError> Try<T, TE1>(this Func<Result<T, UserFacingError>> toRun,
            Func<TE1, UserFacingError> h1)
            where TE1 : Exception
            => TryInOrder(toRun, Handler(h1));

        /// <summary>
        /// Order matters because matching is by runtime type: if h1 takes IOException and h2 takes
        /// FileNotFoundException, a FileNotFoundException is handled by h1 and h2 never runs.
        /// </summary>
        public static Result<T, UserFacingError> Try<T, TE1, TE2>(this Func<Result<T, UserFacingError>> toRun,
            Func<TE1, UserFacingError> h1, Func<TE2, UserFacingError> h2)
            where TE1 : Exception where TE2 : Exception
            => TryInOrder(toRun, Handler(h1), Handler(h2));

        public static Result<T, UserFacingError> Try<T, TE1, TE2, TE3>(this Func<Result<T, UserFacingError>> toRun,
            Func<TE1, UserFacingError> h1, Func<TE2, UserFacingError> h2, Func<TE3, UserFacingError> h3)
            where TE1 : Exception where TE2 : Exception where TE3 : Exception
            => TryInOrder(toRun, Handler(h1), Handler(h2), Handler(h3));

        public static Result<T, UserFacingError> Try<T, TE1, TE2, TE3, TE4>(this Func<Result<T, UserFacingError>> toRun,
            Func<TE1, UserFacingError> h1, Func<TE2, UserFacingError> h2, Func<TE3, UserFacingError> h3,
            Func<TE4, UserFacingError> h4)
            where TE1 : Exception where TE2 : Exception where TE3 : Exception where TE4 : Exception
            => TryInOrder(toRun, Handler(h1), Handler(h2), Handler(h3), Handler(h4));

        public static Result<T, UserFacingError> Try<T, TE1, TE2, TE3, TE4, TE5>(this Func<Result<T, UserFacingError>> toRun,
            Func<TE1, UserFacingError> h1, Func<TE2, UserFacingError> h2, Func<TE3, UserFacingError> h3,
            Func<TE4, UserFacingError> h4, Func<TE5, UserFacingError> h5)
            where TE1 : Exception where TE2 : Exception where TE3 : Exception where TE4 : Exception where TE5 : Exception
            => TryInOrder(toRun, Handler(h1), Handler(h2), Handler(h3), Handler(h4), Handler(h5));

        public static Result<T, UserFacingError> Try<T, TE1, TE2, TE3, TE4, TE5, TE6>(this Func<Result<T, UserFacingError>> toRun,
            Func<TE1, UserFacingError> h1, Func<TE2, UserFacingError> h2, Func<TE3, UserFacingError> h3,
            Func<TE4, UserFacingError> h4, Func<TE5, UserFacingError> h5, Func<TE6, UserFacingError> h6)
            where TE1 : Exception where TE2 : Exception where TE3 : Exception where TE4 : Exception where TE5 : Exception where TE6 : Exception
            => TryInOrder(toRun, Handler(h1), Handler(h2), Handler(h3), Handler(h4), Handler(h5), Handler(h6));

        /// <summary>
        /// The `is` test also accepts subclasses of TE, and returning None instead of throwing lets
        /// TryInOrder try handlers of different exception types one after another.
        /// </summary>
        private static Func<Exception, Maybe<UserFacingError>> Handler<TE>(Func<TE, UserFacingError> handler)
            where TE : Exception
            => ex => ex is TE typed ? Maybe.From(handler(typed)) : Maybe<UserFacingError>.None;

        private static Result<T, UserFacingError> TryInOrder<T>(Func<Result<T, UserFacingError>> toRun,
            params Func<Exception, Maybe<UserFacingError>>[] handlers)
        {
            try
            {
                // A delegate that returns a failed Result does not throw, so its error passes
                // through as it is.
                return toRun();
            }
            catch (Exception ex)
            {
                foreach (var handler in handlers)
                {
                    // The handler runs inside the catch block, so if it throws, that new exception
                    // propagates instead of the original one.
                    var error = handler(ex);
                    if (error.HasValue)
                        return Result.Failure<T, UserFacingError>(error.Value);
                }
                // A bare throw rethrows the original exception and keeps its stack trace; this
                // includes the case of zero handlers.
                throw;
            }
        }
    }
}
