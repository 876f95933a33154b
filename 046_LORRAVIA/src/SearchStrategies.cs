using GeneralLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Compares property values. Enums compare by description, ints and doubles compare numerically
    /// and also accept numeric strings, and other values compare as strings.
    /// </summary>
    internal class DefaultSearchComparisonStrategy : ISearchByPropertyComparisonStrategy, INearEqualityComparer<object>
    {
        /// <summary>
        /// Marks operators whose result is the inverse of a positive test. It is used so that
        /// inputs that cannot be compared pass non-negated operators and fail negated ones.
        /// </summary>
        public bool IsNegatory(PropertyComparisonOperator op)
        {
            switch (op)
            {
                case PropertyComparisonOperator.NotEqual:
                case PropertyComparisonOperator.NotContains:
                    return true;
                default:
                    return false;
            }
        }

        public bool Compare(object actualValue, object searchValue, PropertyComparisonOperator op)
        {
            Enum actualEnum = actualValue as Enum;
            if (actualEnum != null)
            {
                Enum searchEnum = searchValue as Enum;
                if (searchEnum != null)
                {
                    string actualString = actualEnum.GetDescription();
                    string searchString = searchEnum.GetDescription();

                    return CompareImpl(actualString, searchString, op);
                }
            }

            if (actualValue is int)
            {
                int actualInt = (int)actualValue;
                if (searchValue is int)
                {
                    int searchInt = (int)searchValue;
                    return CompareImpl(actualInt, searchInt, op);
                }

                string searchString = searchValue as string;
                if (searchString != null)
                {
                    int searchInt;
                    if (int.TryParse(searchString, out searchInt))
                    {
                        return CompareImpl(actualInt, searchInt, op);
                    }
                    else
                    {
                        // A search string that does not parse as an int gives true for every
                        // operator except NotEqual and NotContains.
                        return !IsNegatory(op);
                    }
                }

                return !IsNegatory(op);
            }

            if (actualValue is double)
            {
                double actualDouble = (double)actualValue;
                if (searchValue is double)
                {
                    double searchDouble = (double)searchValue;
                    return CompareImpl(actualDouble, searchDouble, op);
                }

                string searchString = searchValue as string;
                if (searchString != null)
                {
                    double searchDouble;
                    if (double.TryParse(searchString, out searchDouble))
                    {
                        return CompareImpl(actualDouble, searchDouble, op);
                    }
                    else
                    {
                        return !IsNegatory(op);
                    }
                }

                return !IsNegatory(op);
            }

            if (actualValue is bool)
            {
                bool actualBool = (bool)actualValue;
                // Both sides are lower-cased, so "True" and "true" match. A null searchValue
                // throws here.
                return CompareImpl(actualBool.ToString().ToLower(), searchValue.ToString().ToLower(), op);
            }

            string actualStr = actualValue as string;
            if (actualStr != null)
            {
                string searchStr = searchValue as string;
                if (searchStr != null)
                {
                    return CompareImpl(actualStr, searchStr, op);
                }
            }

            // Reaching here with one side null sends it to the null rules of each operator. Two
            // non-null values of different types fall through to string comparison.
            if (actualValue == null || searchValue == null)
            {
                return CompareImpl(actualValue, searchValue, op);
            }

            return CompareImpl(actualValue.ToString(), searchValue.ToString(), op);
        }

        protected bool CompareImpl(object actualValue, object givenValue, PropertyComparisonOperator op)
        {
            switch (op)
            {
                case PropertyComparisonOperator.Equal:
                    return CompareEqual(actualValue, givenValue);
                case PropertyComparisonOperator.NotEqual:
                    return !CompareEqual(actualValue, givenValue);
                case PropertyComparisonOperator.Contains:
                    return CompareContains(actualValue, givenValue);
                case PropertyComparisonOperator.NotContains:
                    return !CompareContains(actualValue, givenValue);
                case PropertyComparisonOperator.LessThan:
                    return CompareLessThan(actualValue, givenValue);
                case PropertyComparisonOperator.GreaterThan:
                    return CompareGreaterThan(actualValue, givenValue);
                case PropertyComparisonOperator.LessThanOrEqual:
                    return CompareLessThanOrEqual(actualValue, givenValue);
                case PropertyComparisonOperator.GreaterThanOrEqual:
                    return CompareGreaterThanOrEqual(actualValue, givenValue);
                case PropertyComparisonOperator.StartsWith:
                    return CompareStartsWith(actualValue, givenValue);
                case PropertyComparisonOperator.EndsWith:
                    return CompareEndsWith(actualValue, givenValue);
                default:
                    // An unknown operator never matches.
                    return false;
            }
        }

        /// <summary>
        /// Compares both quantities for "Equal To" relationship.
        /// </summary>
        /// <remarks>
        /// ("eg: If actualValue is equal to givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareEqual(object actualValue, object givenValue)
        {
            if (actualValue == null || givenValue == null)
            {
                return actualValue == givenValue;
            }

            if (actualValue is double)
            {
                double actualValueDouble = (double)actualValue;
                if (givenValue is double)
                {
                    double givenValueDouble = (double)givenValue;
                    // Doubles use near-equality, so LessThanOrEqual and GreaterThanOrEqual can
                    // succeed on values that differ only slightly.
                    return DoubleNearEqualityComparer.Instance.NearlyEquals(actualValueDouble, givenValueDouble);
                }
            }

            IComparable actualValueComp = actualValue as IComparable;
            if (actualValueComp != null)
            {
                IComparable givenValueComp = givenValue as IComparable;
                if (givenValueComp != null)
                {
                    return actualValueComp.CompareTo(givenValueComp) == 0;
                }
            }

            return actualValue.Equals(givenValue);
        }

        /// <summary>
        /// Compares both quantities for "Contains" i.e "like" relationship.
        /// </summary>
        /// <remarks>
        /// ("eg: If givenValue is like actualValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareContains(object actualValue, object givenValue)
        {
            if (actualValue == null || givenValue == null)
            {
                return actualValue == givenValue;
            }

            string actualValueString = actualValue as string;
            if (actualValueString != null)
            {
                string givenValueString = givenValue as string;
                if (givenValueString != null)
                {
                    return actualValueString.Contains(givenValueString);
                }
            }

            return actualValue.ToString().Contains(givenValue.ToString());
        }

        /// <summary>
        /// Compares both quantities for "Less Than" relationship.
        /// </summary>
        /// <remarks>
        /// ("eg: If actualValue is less than givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareLessThan(object actualValue, object givenValue)
        {
            if (actualValue == null)
            {
                // Null sorts below every non-null value, and null is not less than null.
                return givenValue != null;
            }

            IComparable actualValueComp = actualValue as IComparable;
            if (actualValueComp != null)
            {
                IComparable givenValueComp = givenValue as IComparable;
                if (givenValueComp != null)
                {
                    return actualValueComp.CompareTo(givenValueComp) < 0;
                }
            }
            // Values that are not IComparable, or whose types CompareTo rejects by throwing, do
            // not reach false here; mismatched IComparable types can throw.
            return false;
        }

        /// <summary>
        /// Compares both quantities for "Greater Than" relationship.
        /// </summary>
        /// <remarks>
        /// ("eg: If actualValue is greater than givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareGreaterThan(object actualValue, object givenValue)
        {
            // Mirrors CompareLessThan, where a non-null value is greater than null.
            if (givenValue == null)
            {
                return actualValue != null;
            }

            IComparable actualValueComp = actualValue as IComparable;
            if (actualValueComp != null)
            {
                IComparable givenValueComp = givenValue as IComparable;
                if (givenValueComp != null)
                {
                    return actualValueComp.CompareTo(givenValueComp) > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares both quantities for "Less Than or Equal To" relationship.
        /// </summary>
        /// <remarks>
        /// ("eg: If actualValue is less than or equal to givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareLessThanOrEqual(object actualValue, object givenValue)
        {
            return (CompareLessThan(actualValue, givenValue) || CompareEqual(actualValue, givenValue));
        }

        /// <summary>
        /// Compares both quantities for "Greater Than or Equal To" relationship.
        /// </summary>
        /// <remarks>
        /// ("eg: If actualValue is greater than or equal to givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareGreaterThanOrEqual(object actualValue, object givenValue)
        {
            return (CompareGreaterThan(actualValue, givenValue) || CompareEqual(actualValue, givenValue));
        }

        /// <summary>
        /// Compares both quantities for "Starts With" i.e. "like" relationship.
        /// </summary>
        /// <remarks>
        /// ("If actualValue starts with givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareStartsWith(object actualValue, object givenValue)
        {
            if (actualValue == null || givenValue == null)
            {
                return actualValue == givenValue;
            }

            string actualValueString = actualValue as string;
            if (actualValueString != null)
            {
                string givenValueString = givenValue as string;
                if (givenValueString != null)
                {
                    return actualValueString.StartsWith(givenValueString);
                }
            }

            return actualValue.ToString().StartsWith(givenValue.ToString());
        }

        /// <summary>
        /// Compares both quantities for "Ends With" i.e. "like" relationship.
        /// </summary>
        /// <remarks>
        /// ("If actualValue ends with givenValue return true else false.")
        /// </remarks>
        /// <param name="actualValue">The first value to compare.</param>
        /// <param name="givenValue">The second value to compare.</param>
        /// <returns>bool</returns>
        protected virtual bool CompareEndsWith(object actualValue, object givenValue)
        {
            if (actualValue == null || givenValue == null)
            {
                return actualValue == givenValue;
            }

            string actualValueString = actualValue as string;
            if (actualValueString != null)
            {
                string givenValueString = givenValue as string;
                if (givenValueString != null)
                {
                    return actualValueString.EndsWith(givenValueString);
                }
            }

            return actualValue.ToString().EndsWith(givenValue.ToString());
        }

        /// <summary>
        /// Near-equality as used by INearEqualityComparer is the same rule as the Equal operator.
        /// </summary>
        public bool NearlyEquals(object x, object y)
        {
            return CompareEqual(x, y);
        }
    }

    /// <summary>
    /// Provides the default predicate function for ISearchByKeywordStrategy types.
    /// </summary>
    public class DefaultSearchByKeywordStrategy : ISearchByKeywordStrategy
    {
        public NodeSearchEngineService SearchService { get; }

        public DefaultSearchByKeywordStrategy(NodeSearchEngineService searchService)
        {
            SearchService = searchService;
        }

        /// <summary>
        /// Matches when the keyword is empty, or when the node name or any applied property name
        /// contains it, ignoring case.
        /// </summary>
        public bool Filter(GeometryNode node, NodeKeywordSearchTerm sterm)
        {
            if (string.IsNullOrEmpty(sterm.Keyword))
            {
                return true;
            }

            // A node with a null Name throws here.
            if (node.Name.ToUpper().Contains(sterm.Keyword.ToUpper()))
            {
                return true;
            }

            foreach (PropertyData appliedProperty in node.AppliedProperties.OrderedValues())
            {
                if (!string.IsNullOrEmpty(appliedProperty.Name) &&
                    appliedProperty.Name.ToUpper().Contains(sterm.Keyword.ToUpper()))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Provides the default predicate function for ISearchByPropertyStrategy types.
    /// </summary>
    public class DefaultSearchByPropertyStrategy : ISearchByPropertyStrategy
    {
        protected ISearchByPropertyComparisonStrategy _comparisonStrategy;
        public NodeSearchEngineService SearchService { get; }

        public DefaultSearchByPropertyStrategy(NodeSearchEngineService searchService, ISearchByPropertyComparisonStrategy comparisonStrategy)
        {
            SearchService = searchService;
            _comparisonStrategy = comparisonStrategy;
        }

        public bool Filter(GeometryNode node, NodePropertySearchTerm sterm)
        {
            // A term with no property path places no restriction and accepts every node.
            if (sterm.PropertyPath == null || sterm.PropertyPath.IsEmpty())
            {
                return true;
            }

            return FilterImpl(node, sterm.PropertyPath, sterm.PropertyOperator, sterm.PropertyValue);
        }

        public bool FilterStaged(GeometryNode node, NodeStagedPropertySearchTerm sterm)
        {
            if (sterm.PropertyPath == null || sterm.PropertyPath.IsEmpty())
            {
                return true;
            }

            // Takes the stages from StageStartIndex to StageEndIndex inclusive, e.g. 2..4 gives
            // three stages. Distinct removes a property object that is shared by several stages,
            // so it is tested only once.
            List<PropertyData> candidateProperties = node.GeomGraph.StagedProject.Stages.Skip(sterm.StageStartIndex).Take(sterm.StageEndIndex - sterm.StageStartIndex + 1).ToList().Select(stage => node.AppliedProperties[stage]).Distinct().ToList();

            Func<PropertyData, bool> predicate = (appliedProperty) => FilterImpl(appliedProperty, sterm.PropertyPath, sterm.PropertyOperator, sterm.PropertyValue);

            // The XOR makes a negated operator swap Any and All. In Any mode with an operator
            // such as NotEqual, the node passes only when every stage's property is unequal, i.e.
            // when no stage's property is equal.
            if ((sterm.StageSearchMode == BooleanCombininatorType.Any) ^ (sterm.PropertyOperator.HasValue && _comparisonStrategy.IsNegatory(sterm.PropertyOperator.Value)))
            {
                return candidateProperties.Any<PropertyData>(predicate);
            }
            else
            {
                return candidateProperties.All<PropertyData>(predicate);
            }
        }

        /// <summary>
        /// Filters a node using searchRoot, path of properties, operator and search value.
        /// </summary>
        private bool FilterImpl(object searchRoot, SearchPath path, PropertyComparisonOperator? searchOperator, object searchValue)
        {
            return SearchService.GetSearchQuery(path, searchOperator, searchValue).GenerateAndRunFilter(searchRoot, _comparisonStrategy);
        }
    }
}
