/*
 * Combines several error sets into one. It nests their error checks around a single operation and
 * lists every description each set can produce. Both variants copy their input sets into an array
 * at construction. GetErrorsForRun then builds a chain of closures in which each set wraps the
 * call built for the set before it. The typed variant also accepts non-generic sets and converts
 * each one that is not already typed for TOutput.
 */
using CSharpFunctionalExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OperationFramework.FunctionalErrorHandling
{
    public class CompoundErrorSet : UserFacingErrorSet
    {
        private readonly IEnumerable<UserFacingErrorSet> sets;

        public CompoundErrorSet(params UserFacingErrorSet[] sets)
        {
            // ToArray takes a snapshot, so later changes to the caller's collection do not alter
            // the chain.
            this.sets = sets.ToArray();
        }

        public CompoundErrorSet(IEnumerable<UserFacingErrorSet> sets)
        {
            this.sets = sets.ToArray();
        }


        /// <summary>
        /// Descriptions are concatenated in the order the sets were given, and a description shared
        /// by two sets appears twice.
        /// </summary>
        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated() =>
            sets.SelectMany(x => x.GetAllErrorsWhichCanBeCreated());

        public Result<T, UserFacingError> GetErrorsForRun<T>(Func<Result<T, UserFacingError>> toRun)
        {
            // The first set wraps toRun directly and each later set wraps the previous closure, so
            // the last set is outermost: for sets A, B, C the call is C(B(A(toRun))). An empty set
            // list makes First throw InvalidOperationException.
            Func<Result<T, UserFacingError>> func = BuildFunc<T>(sets.First(), toRun);
            foreach (var set in sets.Skip(1))
                func = BuildFunc<T>(set, func);
            return func();
        }

        private Func<Result<TOutput, UserFacingError>> BuildFunc<TOutput>(UserFacingErrorSet set, Func<Result<TOutput, UserFacingError>> toRun)
        {
            return () =>
            {
                return set.GetErrorsForRun<TOutput>(toRun);
            };
        }

        Result<object, UserFacingError> UserFacingErrorSetBase.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);

        Result<object, UserFacingError> UserFacingErrorSet<object>.GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun<object>(toRun);
    }

    public class CompoundErrorSet<TOutput> : UserFacingErrorSet<TOutput>, UserFacingErrorSetBase
    {
        private readonly IEnumerable<UserFacingErrorSet<TOutput>> sets;

        public CompoundErrorSet(params UserFacingErrorSet<TOutput>[] sets)
        {
            this.sets = sets.ToArray();
        }

        public CompoundErrorSet(IEnumerable<UserFacingErrorSet<TOutput>> sets)
        {
            this.sets = sets.ToArray();
        }

        public CompoundErrorSet(IEnumerable<UserFacingErrorSet> sets)
        {
            this.sets = sets.Select(x =>
                (x as UserFacingErrorSet<TOutput>) ?? x.AsGenericErrorSet<TOutput>()
            ).ToArray();
        }

        public IEnumerable<UserFacingErrorDescription> GetAllErrorsWhichCanBeCreated() =>
            sets.SelectMany(x => x.GetAllErrorsWhichCanBeCreated());

        public Result<TOutput, UserFacingError> GetErrorsForRun(Func<Result<TOutput, UserFacingError>> toRun)
        {
            Func<Result<TOutput, UserFacingError>> func = BuildFunc(sets.First(), toRun);
            foreach (var set in sets.Skip(1))
                func = BuildFunc(set, func);
            return func();
        }

        private Func<Result<TOutput, UserFacingError>> BuildFunc(UserFacingErrorSet<TOutput> set, Func<Result<TOutput, UserFacingError>> toRun)
        {
            return () =>
            {
                return set.GetErrorsForRun(toRun);
            };
        }

        /// <summary>
        /// Adapts an object-typed operation: its result is converted to TOutput, run through the
        /// typed chain, then the value is boxed back to object.
        /// </summary>
        public Result<object, UserFacingError> GetErrorsForRun(Func<Result<object, UserFacingError>> toRun) => GetErrorsForRun(() => toRun().ConvertResultToGeneric<TOutput>()).Map(value => (object)value);
    }
}
