/*
 * Wraps value-having block model queries in views without copying any data. A discrete query can
 * be split into one membership query per possible value, values can be remapped through a
 * function, and missing values can be replaced by a default. Each view keeps the inner query and
 * consults it on every call.
 */
using System;
using System.Collections.Generic;

namespace BlockModel
{
    public static class DiscreteValueHavingProjector
    {
        /// <summary>
        /// Lazily yields one pair per value option. The options come from discreteQuery, but
        /// membership is tested against valueHaving, so options A and B give (A, indices holding A)
        /// and (B, indices holding B).
        /// </summary>
        public static IEnumerable<(T,IIndexableBlockModelQuery)> ConvertDiscreteQueryToSetOfSimpleQueries<T>( IDiscreteValueHavingBlockModelQuery<T> discreteQuery, IValueHavingBlockModelQuery<T> valueHaving )
        {
            foreach (var value in discreteQuery.GetAllValueOptions())
            {
                yield return (value, new ProjectiveDataQuery<T>(valueHaving, value));
            }
        }

        /// <summary>
        /// An index belongs to this query only when the inner query has a value there and that
        /// value Equals the chosen one; indices without a value are excluded.
        /// </summary>
        private class ProjectiveDataQuery<T> : IIndexableBlockModelQuery
        {
            private readonly IValueHavingBlockModelQuery<T> valueHaving;
            private readonly T valueToProjectOver;

            public ProjectiveDataQuery(IValueHavingBlockModelQuery<T> valueHaving, T valueToProjectOver)
            {
                this.valueHaving = valueHaving;
                this.valueToProjectOver = valueToProjectOver;
            }

            public bool IsIndexInQuery(in (int i, int j, int k) index)
            {
                if (valueHaving.TryGetValue(index, out T value))
                    return value.Equals(valueToProjectOver);
                else
                    return false;
                
            }

            bool IIndexableBlockModelQuery.IsIndexInQuery(in (int i, int j, int k) index)
            {
                return IsIndexInQuery(in index);
            }
        }
    }
    public static class ValueTransformingHavingBlockModelQueryHelper
    {
        /// <summary>
        /// Returns a view rather than a copy: each lookup reads the inner query and applies the
        /// mapping at that moment.
        /// </summary>
        public static IValueHavingBlockModelQuery<TNew> GetRemappedCopy<Torig, TNew>(Func<Torig, TNew> mappingFunction, IValueHavingBlockModelQuery<Torig> valueHaving)
        {
            return new RemappedDiscreteHavingQuery<Torig, TNew>(mappingFunction, valueHaving);
        }

        private class RemappedDiscreteHavingQuery<Torig, TNew> : IValueHavingBlockModelQuery<TNew>
        {
            private Func<Torig, TNew> mappingFunction;
            private IValueHavingBlockModelQuery<Torig> valueHaving;

            public RemappedDiscreteHavingQuery(Func<Torig, TNew> mappingFunction, IValueHavingBlockModelQuery<Torig> valueHaving)
            {
                this.mappingFunction = mappingFunction;
                this.valueHaving = valueHaving;
            }

            public TNew GetValue(in (int i, int j, int k) index)
            {
                return mappingFunction(valueHaving.GetValue(index));
            }

            /// <summary>
            /// The mapping runs even when the inner lookup fails, on whatever out value the inner
            /// query wrote. The inner success flag is passed through unchanged.
            /// </summary>
            public bool TryGetValue(in (int i, int j, int k) index, out TNew ret)
            {
                var sucsess = valueHaving.TryGetValue(index, out Torig value);
                ret = mappingFunction(value);
                return sucsess;
            }

            bool IValueHavingBlockModelQuery<TNew>.TryGetValue(in (int i, int j, int k) index, out TNew ret)
            {
                return TryGetValue(in index, out ret);
            }

            TNew IValueHavingBlockModelQuery<TNew>.GetValue(in (int i, int j, int k) index)
            {
                return GetValue(in index);
            }
        }
    }

    public static class ValueHavingWithDefaultQueryHelper
    {
        /// <summary>
        /// Builds a view in which every index has a value: the inner value when present, otherwise
        /// defaultValue.
        /// </summary>
        public static IValueHavingBlockModelQuery<T> BuildProjection<T>(IValueHavingBlockModelQuery<T> input, T defaultValue)
        {
            return new DefaultRemappedValueHavingQuery<T>(input, defaultValue);
        }

        private class DefaultRemappedValueHavingQuery<T> : IValueHavingBlockModelQuery<T>
        {
            private readonly T defaultValue;
            private readonly IValueHavingBlockModelQuery<T> valueHaving;

            public DefaultRemappedValueHavingQuery(IValueHavingBlockModelQuery<T> valueHaving, T defaultValue)
            {
                this.defaultValue = defaultValue;
                this.valueHaving = valueHaving;
            }

            public T GetValue(in (int i, int j, int k) index)
            {
                if (valueHaving.TryGetValue(in index, out T value))
                    return value;
                return defaultValue;
            }

            /// <summary>
            /// Always returns true. With defaultValue 0, an index the inner query lacks reports
            /// (true, 0).
            /// </summary>
            public bool TryGetValue(in (int i, int j, int k) index, out T ret)
            {
                if (valueHaving.TryGetValue(in index, out T value))
                {
                    ret = value;
                }
                else
                {
                    ret =  defaultValue;
                }
                return true;
            }

            bool IValueHavingBlockModelQuery<T>.TryGetValue(in (int i, int j, int k) index, out T ret)
            {
                return TryGetValue(in index, out ret);
            }

            T IValueHavingBlockModelQuery<T>.GetValue(in (int i, int j, int k) index)
            {
                return GetValue(in index);
            }
        }
    }
}
