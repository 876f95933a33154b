/*
 * Strategy contract turning a sequence of search terms into one Predicate over GeometryNode.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
	public interface ISearchParseTokensStrategy
	{
		NodeSearchEngineService SearchService { get; }
		Predicate<GeometryNode> ParseTokensToSearchFilter(IEnumerable<INodeSearchTerm> searchTokens);
	}
}
