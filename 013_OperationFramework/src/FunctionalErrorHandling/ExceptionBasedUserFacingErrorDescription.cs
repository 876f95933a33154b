/*
 * Turns exceptions thrown by an operation into user-facing errors. A description pairs title,
 * description, causes and solution text with a delegate that builds a message from one exception
 * type. The error sets hold one to six such descriptions, each bound to its own exception type,
 * and GetErrorsForRun hands the operation to Try with one handler per description. Each set lists
 * its descriptions through GetAllErrorsWhichCanBeCreated and forwards the object-typed interface
 * calls to the generic method with TOutput set to object. A single description converts to a
 * one-handler set, either implicitly or through AsErrorSet.
 */
using CSharpFunctionalExtensions;
using System;
using System.Collections.Generic;

namespace OperationFramework.FunctionalErrorHandling
{
    public class ExceptionBasedUserFacingErrorDescription<TException> : UserFacingErrorDescription<TException>
        where TException : Exception
    {
        /// <summary>
        /// Builds the message text for the caught exception; it is invoked only from
        /// BuildErrorIfApplicable.
        /// </summary>
        private readonly Func<TException, string> GetErrorMessageFromException;

        public ExceptionBasedUserFacingErrorDescription(string errorTitle, string errorDescription, string errorCauses, string reccomendedSolutions, Func<TException, string> getErrorMessageFromException) : base(errorTitle, errorDescription, errorCauses, reccomendedSolutions)
        {
            GetErrorMessageFromException = getErrorMessageFromException;
        }

        /// <summary>
        /// Never returns None: any exception of type TException becomes an error owned by this
        /// description, with its message from the stored delegate, and the UserFacingError converts
        /// to a Maybe holding it.
        /// </summary>
        public override Maybe<UserFacingError> BuildErrorIfApplicable(TException errorContext) =>
            new UserFacingError(this, GetErrorMessageFromException(errorContext));

        /// <summary>
        /// Lets a lone description be passed wherever an ExceptionBasedErrorSet&lt;TException&gt;
        /// is expected, producing the same one-handler set as AsErrorSet.
        /// </summary>
        public static implicit operator ExceptionBasedErrorSet<TException>(ExceptionBasedUserFacingErrorDescription<TException> handler1)
            => new ExceptionBasedErrorSet<TException>(handler1);

        public ExceptionBasedErrorSet<TException> AsErrorSet()
            => new ExceptionBasedErrorSet<TException>(this);
    }

    /// <summary>
    /// Wraps a single exception description and, as a UserFacingErrorSet, can be combined with
    /// other sets in a CompoundErrorSet.
    /// </summary>
    public class ExceptionBasedErrorSet<TException1> : UserFacingErrorSet
        where TException1 : Exception
    {
        private readonly ExceptionBasedUserFacingErrorDescription<TException1> handler1;

        public ExceptionBasedErrorSet(ExceptionBasedUserFacingErrorDescription<TException1> handler1)
        {
            this.handler1 = handler1;
        }

        /// <summary>
        /// This is an iterator, so the description is yielded lazily each time the sequence is
        /// enumerated.
        /// </summary>
        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            yield return handler1;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun<TOutput>(Func<Result<TOutput, UserFacingError>> toRun)
        {
            // Value is read without a HasValue check; this works because BuildErrorIfApplicable on
            // these descriptions always yields an error.
            return toRun.Try((TException1 ex) => handler1.BuildErrorIfApplicable(ex).Value);
        }

        /// <summary>
        /// The explicit implementations route object-typed calls from UserFacingErrorSetBase and
        /// UserFacingErrorSet&lt;object&gt; to the generic method with TOutput = object, so one set
        /// serves both typed and untyped callers.
        /// </summary>
        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }

    /// <summary>
    /// Same pattern with two exception types; each handler is tied to its own type parameter, so
    /// handler2's delegate only ever receives TException2 instances.
    /// </summary>
    public class ExceptionBasedErrorSet<TException1, TException2> : UserFacingErrorSet
        where TException1 : Exception
        where TException2 : Exception
    {
        private readonly ExceptionBasedUserFacingErrorDescription<TException1> handler1;
        private readonly ExceptionBasedUserFacingErrorDescription<TException2> handler2;

        public ExceptionBasedErrorSet(ExceptionBasedUserFacingErrorDescription<TException1> handler1, ExceptionBasedUserFacingErrorDescription<TException2> handler2)
        {
            this.handler1 = handler1;
            this.handler2 = handler2;
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            // Descriptions are yielded in constructor order, handler1 first.
            yield return handler1;
            yield return handler2;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun<TOutput>(Func<Result<TOutput, UserFacingError>> toRun)
        {
            // One handler per exception type is passed to Try in type-parameter order, and each
            // turns the caught exception into the matching description's error.
            return toRun.Try((TException1 ex) => handler1.BuildErrorIfApplicable(ex).Value, (TException2 ex) => handler2.BuildErrorIfApplicable(ex).Value);
        }

        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }

    /// <summary>
    /// Three-type variant; the constructor arguments line up one-to-one with TException1 to
    /// TException3.
    /// </summary>
    public class ExceptionBasedErrorSet<TException1, TException2, TException3> : UserFacingErrorSet
        where TException1 : Exception
        where TException2 : Exception
        where TException3 : Exception
    {
        private readonly ExceptionBasedUserFacingErrorDescription<TException1> handler1;
        private readonly ExceptionBasedUserFacingErrorDescription<TException2> handler2;
        private readonly ExceptionBasedUserFacingErrorDescription<TException3> handler3;

        public ExceptionBasedErrorSet(ExceptionBasedUserFacingErrorDescription<TException1> handler1, ExceptionBasedUserFacingErrorDescription<TException2> handler2, ExceptionBasedUserFacingErrorDescription<TException3> handler3)
        {
            this.handler1 = handler1;
            this.handler2 = handler2;
            this.handler3 = handler3;
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            // Yields three descriptions, so a caller listing possible errors sees exactly the
            // three this set can build.
            yield return handler1;
            yield return handler2;
            yield return handler3;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun<TOutput>(Func<Result<TOutput, UserFacingError>> toRun)
        {
            // Each lambda's parameter type names the exception it handles, and its body reads the
            // description stored for that same type.
            return toRun.Try((TException1 ex) => handler1.BuildErrorIfApplicable(ex).Value, (TException2 ex) => handler2.BuildErrorIfApplicable(ex).Value, (TException3 ex) => handler3.BuildErrorIfApplicable(ex).Value);
        }

        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }

    /// <summary>
    /// Four-type variant; the fields are readonly and set only in the constructor, so the handlers
    /// cannot change between runs.
    /// </summary>
    public class ExceptionBasedErrorSet<TException1, TException2, TException3, TException4> : UserFacingErrorSet
        where TException1 : Exception
        where TException2 : Exception
        where TException3 : Exception
        where TException4 : Exception
    {
        private readonly ExceptionBasedUserFacingErrorDescription<TException1> handler1;
        private readonly ExceptionBasedUserFacingErrorDescription<TException2> handler2;
        private readonly ExceptionBasedUserFacingErrorDescription<TException3> handler3;
        private readonly ExceptionBasedUserFacingErrorDescription<TException4> handler4;

        public ExceptionBasedErrorSet(ExceptionBasedUserFacingErrorDescription<TException1> handler1, ExceptionBasedUserFacingErrorDescription<TException2> handler2, ExceptionBasedUserFacingErrorDescription<TException3> handler3, ExceptionBasedUserFacingErrorDescription<TException4> handler4)
        {
            this.handler1 = handler1;
            this.handler2 = handler2;
            this.handler3 = handler3;
            this.handler4 = handler4;
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            yield return handler1;
            yield return handler2;
            yield return handler3;
            yield return handler4;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun<TOutput>(Func<Result<TOutput, UserFacingError>> toRun)
        {
            // As in the smaller sets, each handler unwraps the Maybe with Value and relies on the
            // exception description always producing an error.
            return toRun.Try((TException1 ex) => handler1.BuildErrorIfApplicable(ex).Value, (TException2 ex) => handler2.BuildErrorIfApplicable(ex).Value, (TException3 ex) => handler3.BuildErrorIfApplicable(ex).Value, (TException4 ex) => handler4.BuildErrorIfApplicable(ex).Value);
        }

        /// <summary>
        /// Untyped calls are forwarded to the generic method with object as the output type.
        /// </summary>
        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }

    /// <summary>
    /// Five-type variant. More exception types than six can be covered by putting several of these
    /// sets in a CompoundErrorSet, which nests them around the same operation.
    /// </summary>
    public class ExceptionBasedErrorSet<TException1, TException2, TException3, TException4, TException5> : UserFacingErrorSet
        where TException1 : Exception
        where TException2 : Exception
        where TException3 : Exception
        where TException4 : Exception
        where TException5 : Exception
    {
        private readonly ExceptionBasedUserFacingErrorDescription<TException1> handler1;
        private readonly ExceptionBasedUserFacingErrorDescription<TException2> handler2;
        private readonly ExceptionBasedUserFacingErrorDescription<TException3> handler3;
        private readonly ExceptionBasedUserFacingErrorDescription<TException4> handler4;
        private readonly ExceptionBasedUserFacingErrorDescription<TException5> handler5;

        public ExceptionBasedErrorSet(ExceptionBasedUserFacingErrorDescription<TException1> handler1, ExceptionBasedUserFacingErrorDescription<TException2> handler2, ExceptionBasedUserFacingErrorDescription<TException3> handler3, ExceptionBasedUserFacingErrorDescription<TException4> handler4, ExceptionBasedUserFacingErrorDescription<TException5> handler5)
        {
            this.handler1 = handler1;
            this.handler2 = handler2;
            this.handler3 = handler3;
            this.handler4 = handler4;
            this.handler5 = handler5;
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            // Five descriptions are yielded, in handler order.
            yield return handler1;
            yield return handler2;
            yield return handler3;
            yield return handler4;
            yield return handler5;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun<TOutput>(Func<Result<TOutput, UserFacingError>> toRun)
        {
            return toRun.Try((TException1 ex) => handler1.BuildErrorIfApplicable(ex).Value, (TException2 ex) => handler2.BuildErrorIfApplicable(ex).Value, (TException3 ex) => handler3.BuildErrorIfApplicable(ex).Value, (TException4 ex) => handler4.BuildErrorIfApplicable(ex).Value, (TException5 ex) => handler5.BuildErrorIfApplicable(ex).Value);
        }

        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }

    /// <summary>
    /// Six-type variant, the largest in this file; each field holds the description for the
    /// matching TException parameter.
    /// </summary>
    public class ExceptionBasedErrorSet<TException1, TException2, TException3, TException4, TException5, TException6> : UserFacingErrorSet
        where TException1 : Exception
        where TException2 : Exception
        where TException3 : Exception
        where TException4 : Exception
        where TException5 : Exception
        where TException6 : Exception
    {
        private readonly ExceptionBasedUserFacingErrorDescription<TException1> handler1;
        private readonly ExceptionBasedUserFacingErrorDescription<TException2> handler2;
        private readonly ExceptionBasedUserFacingErrorDescription<TException3> handler3;
        private readonly ExceptionBasedUserFacingErrorDescription<TException4> handler4;
        private readonly ExceptionBasedUserFacingErrorDescription<TException5> handler5;
        private readonly ExceptionBasedUserFacingErrorDescription<TException6> handler6;

        public ExceptionBasedErrorSet(ExceptionBasedUserFacingErrorDescription<TException1> handler1, ExceptionBasedUserFacingErrorDescription<TException2> handler2, ExceptionBasedUserFacingErrorDescription<TException3> handler3, ExceptionBasedUserFacingErrorDescription<TException4> handler4, ExceptionBasedUserFacingErrorDescription<TException5> handler5, ExceptionBasedUserFacingErrorDescription<TException6> handler6)
        {
            this.handler1 = handler1;
            this.handler2 = handler2;
            this.handler3 = handler3;
            this.handler4 = handler4;
            this.handler5 = handler5;
            this.handler6 = handler6;
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated()
        {
            yield return handler1;
            yield return handler2;
            yield return handler3;
            yield return handler4;
            yield return handler5;
            yield return handler6;
        }

        public Result<TOutput, UserFacingError> GetErrorsForRun<TOutput>(Func<Result<TOutput, UserFacingError>> toRun)
        {
            // Six handlers in type order; each wraps the caught exception in the error built by
            // its own description.
            return toRun.Try((TException1 ex) => handler1.BuildErrorIfApplicable(ex).Value, (TException2 ex) => handler2.BuildErrorIfApplicable(ex).Value, (TException3 ex) => handler3.BuildErrorIfApplicable(ex).Value, (TException4 ex) => handler4.BuildErrorIfApplicable(ex).Value, (TException5 ex) => handler5.BuildErrorIfApplicable(ex).Value, (TException6 ex) => handler6.BuildErrorIfApplicable(ex).Value);
        }

        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }
}
