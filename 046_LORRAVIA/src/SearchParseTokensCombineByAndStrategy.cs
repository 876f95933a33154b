/*
 * Builds one node predicate that passes only if every recognized search term passes. A null node
 * always fails.
 */
using GeneralLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	internal class SearchParseTokensCombineByAndStrategy : ISearchParseTokensStrategy
	{
		public NodeSearchEngineService SearchService { get; }

		public SearchParseTokensCombineByAndStrategy(NodeSearchEngineService searchService)
		{
			this.SearchService = searchService;
		}

		/// <summary>
		/// The term sequence is captured and enumerated again on every call, once by Any and again
		/// by foreach. Later changes to the collection therefore affect results, and a lazy
		/// sequence is re-run per node.
		/// </summary>
		public Predicate<GeometryNode> ParseTokensToSearchFilter(IEnumerable<INodeSearchTerm> searchTerms)
		{
			return new Predicate<GeometryNode>(node =>
			{
				if (node==null)
				{
					return false;
				}

				var searchTermsEnum = searchTerms;
				if (!searchTermsEnum.Any())
				{
					// With no terms, every non-null node passes.
					return true;
				}
				foreach (var term in searchTermsEnum)
				{
					var currKeywordTerm = term as NodeKeywordSearchTerm;
					if (currKeywordTerm != null)
					{
						if (!this.SearchService.FilterWithKeywordSearchTerm(node, currKeywordTerm))
						{
							return false;
						}
						continue;
					}
					// Staged terms must be tested before plain property terms because
					// NodeStagedPropertySearchTerm derives from NodePropertySearchTerm; the base
					// cast would match them too.
					var currStagedPropTerm = term as NodeStagedPropertySearchTerm;
					if (currStagedPropTerm != null)
					{
						if (!this.SearchService.FilterWithStagedPropertySearchTerm(node, currStagedPropTerm))
						{
							return false;
						}
						continue;
					}
					var currPropTerm = term as NodePropertySearchTerm;
					if (currPropTerm != null)
					{						
						if (!this.SearchService.FilterWithPropertySearchTerm(node, currPropTerm))
						{
							return false;
						}
						continue;
					}
				}
				// Terms of any other kind fall through every check and do not affect the result.
				return true;
			});

		}
	}
}
