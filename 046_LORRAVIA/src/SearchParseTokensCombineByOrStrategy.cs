/*
 * Builds a node predicate that accepts a node when any of the given search terms matches it. Each
 * term's test is passed to the search service according to the term's runtime type. The returned
 * predicate keeps the term sequence and enumerates it again on every call, not once when the
 * predicate is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// This is an implementation of ISearchParseTokensStrategy that parses searchTerms into a search predicate with OR combination among all the search terms
    /// </summary>
    class SearchParseTokensCombineByOrStrategy : ISearchParseTokensStrategy
    {
        #region Fields and Properties
        public NodeSearchEngineService SearchService { get; }

        #endregion
        public SearchParseTokensCombineByOrStrategy(NodeSearchEngineService searchService)
        {
            SearchService = searchService;
        }

        public Predicate<GeometryNode> ParseTokensToSearchFilter(IEnumerable<INodeSearchTerm> searchTerms)
        {
            // Null nodes never match. An empty term list matches every non-null node, so supplying
            // no terms means no filtering.
            Predicate<GeometryNode> combinedSearchFilter = (node) =>
            {
                if (node == null) return false;
                if (!searchTerms.Any()) return true;
                // Stops at the first term that matches. A term of none of the three checked types
                // is skipped and can never make a node match.
                foreach (var searchTerm in searchTerms)
                {
                    if (searchTerm is NodeKeywordSearchTerm keywordSearchTerm)
                    {
                        if(SearchService.FilterWithKeywordSearchTerm(node, keywordSearchTerm))
                            return true;
                    }

                    if (searchTerm is NodeStagedPropertySearchTerm stagedPropertySearchTerm)
                    {
                        if(SearchService.FilterWithStagedPropertySearchTerm(node, stagedPropertySearchTerm))
                            return true;
                    }
                    
                    if (searchTerm is NodePropertySearchTerm propertySearchTerm)
                    {
                        if(SearchService.FilterWithPropertySearchTerm(node, propertySearchTerm))
                            return true;
                    }

                }

                return false;
            };
            return combinedSearchFilter;

        }
    }
}
