/*
 * Describes a query over object graphs as a set of accepted root types plus a chain of accessor
 * steps, optionally ending in a comparison operator and value. Each step turns one object into a
 * sequence of child objects. GenerateFilter and GenerateRetriever fold the steps from last to
 * first into one nested function. Queries are built immutably: Extend, WithQueryOperator,
 * WithQueryValue and Clone each return a new query with copied lists that still share the existing
 * step objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using GeneralLib;

namespace LORRAVIA
{
    public class SearchQuery : ICloneable
    {

        #region Fields and Properties

        public class QueryComponent
        {
            public SearchQuery Parent { get; }
            /// <summary>
            /// The bool argument is true only when this step is the last one in the chain, as
            /// passed by the base builders below.
            /// </summary>
            public Func<object, bool, IEnumerable<object>> Accessor { get; internal set; }
            public BooleanCombininatorType ResultCombineType { get; internal set; }

            internal Func<object, bool> GetBaseComparer(ISearchByPropertyComparisonStrategy comparer, PropertyComparisonOperator queryOperator, object queryValue)
            {
                // The last step compares each of its results with the query value, and BoolCombine
                // merges the per-item results according to ResultCombineType.
                var result = new Func<object, bool>(
                    obj => Accessor(obj, true).BoolCombine(ResultCombineType, prop => comparer.Compare(prop, queryValue, queryOperator)));
                return result;
            }

            internal Func<object, bool> BuildComparer(Func<object, bool> remainingComparer)
            {
                // Wraps an inner step's function: each child from this step is passed on, and the
                // children's verdicts are combined under this step's own combine type.
                var result = new Func<object, bool>(
                    obj => Accessor(obj, false).BoolCombine(ResultCombineType, remainingComparer));
                return result;
            }

            internal Func<object, IEnumerable<object>> GetBaseRetriever()
            {
                var result = new Func<object, IEnumerable<object>>(obj => Accessor(obj, true));
                return result;
            }

            internal Func<object, IEnumerable<object>> BuildRetriever(Func<object, IEnumerable<object>> remainingRetriever)
            {
                // Flattens the children of every intermediate result, so retrieval yields all leaf
                // values reached through any branch.
                var result = new Func<object, IEnumerable<object>>(obj => Accessor(obj, false).SelectMany(remainingRetriever));
                return result;
            }

            internal Func<object, bool> GetBaseExistenceChecker()
            {
                // Without an operator, the last step checks only that its results are non-null,
                // combined by the step's combine type.
                var result = new Func<object, bool>(obj => Accessor(obj, true).BoolCombine(ResultCombineType, (prop) => prop != null));
                return result;
            }

            public QueryComponent(SearchQuery parent)
            {
                Parent = parent;
            }
        }

        private List<Type> _rootTypes;
        public ReadOnlyCollection<Type> RootTypes
        {
            get => _rootTypes.AsReadOnly();
        }


        private List<QueryComponent> _queryComponents;
        public ReadOnlyCollection<QueryComponent> QueryComponents
        {
            get => _queryComponents.AsReadOnly();
        }
        

        public PropertyComparisonOperator? QueryOperator { get; private set; }
        public object QueryValue { get; private set; }


        private static readonly Func<object, bool> ALWAYS_FALSE = obj => false;

        private static readonly Func<object, IEnumerable<object>> FLAT_IDENTITY =
           obj => new List<object> { obj };

        #endregion

        /// <summary>
        /// Leaves both lists null; it is only used with object initializers that set them.
        /// </summary>
        private SearchQuery()
        {
        }

        public SearchQuery(TypeDecorator typeDecorator) : this()
        {
            _rootTypes = typeDecorator.AssociatedTypes.ToList();
            _queryComponents = new List<QueryComponent>();
        }

        public SearchQuery Extend(Func<object, bool, IEnumerable<object>> accessor, BooleanCombininatorType resultCombineType = BooleanCombininatorType.All)
        {
            var result = new SearchQuery
            {
                _rootTypes = new List<Type>(_rootTypes),
                _queryComponents = new List<QueryComponent>(_queryComponents),
                QueryOperator = QueryOperator,
                QueryValue = QueryValue
            };

            // The new step's Parent is the new query, not this one, while earlier steps keep
            // pointing at the query they were added to.
            var middleComponent = new QueryComponent(result)
            {
                Accessor = accessor,
                ResultCombineType = resultCombineType
            };

            result._queryComponents.Add(middleComponent);
            return result;
        }

        public SearchQuery WithQueryOperator(PropertyComparisonOperator? op)
        {
            return new SearchQuery
            {
                _rootTypes = new List<Type>(_rootTypes),
                _queryComponents = new List<QueryComponent>(_queryComponents),
                QueryOperator = op,
                QueryValue = QueryValue
            };
        }

        public SearchQuery WithQueryValue(object value)
        {
            return new SearchQuery
            {
                _rootTypes = new List<Type>(_rootTypes),
                _queryComponents = new List<QueryComponent>(_queryComponents),
                QueryOperator = QueryOperator,
                QueryValue = value
            };
        }

        public Func<object, bool> GenerateFilter(ISearchByPropertyComparisonStrategy comparer)
        {
            // With no steps, a root passes on its exact runtime type alone.
            if (!QueryComponents.Any())
            {
                return rootObj => RootTypes.Contains(rootObj.GetType());
            }

            Func<object, bool> queryFilter;

            if (QueryOperator.HasValue)
            {
                var innerFilterBase = QueryComponents.Last().GetBaseComparer(comparer, QueryOperator.Value, QueryValue);
                // Reverse here is the LINQ copy, so the stored list is not reordered. For steps
                // [A, B, C], the base comes from C, then B and A wrap it, giving A(B(C)).
                queryFilter = QueryComponents.Reverse().Skip(1)
                    .Aggregate(innerFilterBase, (accuComparer, qc) => qc.BuildComparer(accuComparer));
            }
            else
            {
                var innerFilterBase = QueryComponents.Last().GetBaseExistenceChecker();
                queryFilter = QueryComponents.Reverse().Skip(1)
                    .Aggregate(innerFilterBase, (accuComparer, qc) => qc.BuildComparer(accuComparer));
            }

            // Root types are matched by exact GetType equality, so a subtype of a root type is
            // rejected. A null root throws.
            return rootObj => RootTypes.Contains(rootObj.GetType()) ? queryFilter(rootObj) : false;
        }

        public bool GenerateAndRunFilter(object root, ISearchByPropertyComparisonStrategy comparer)
        {
            return GenerateFilter(comparer)(root);
        }

        public Func<object, List<object>> GenerateRetriever()
        {
            if (!QueryComponents.Any())
            {
                // Unlike the filter, an empty chain retrieves nothing, even for a root of an
                // accepted type.
                return rootObj => new List<object>();
            }

            var innerRetrieverBase = QueryComponents.Last().GetBaseRetriever();
            var queryRetriever = QueryComponents.Reverse().Skip(1)
                 .Aggregate(innerRetrieverBase, (accuRetriever, qc) => qc.BuildRetriever(accuRetriever));

            return rootObj => RootTypes.Contains(rootObj.GetType()) ? queryRetriever(rootObj).ToList() : new List<object>();
        }

        public List<object> GenerateAndRunRetriever(object root)
        {
            return GenerateRetriever()(root);
        }

        /// <summary>
        /// The copy is shallow: the step list is new but holds the same QueryComponent instances,
        /// and QueryValue is not cloned.
        /// </summary>
        public object Clone()
        {
            return new SearchQuery
            {
                _rootTypes = new List<Type>(_rootTypes),
                _queryComponents = new List<QueryComponent>(_queryComponents),
                QueryOperator = QueryOperator,
                QueryValue = QueryValue
            };
        }

    }
}
