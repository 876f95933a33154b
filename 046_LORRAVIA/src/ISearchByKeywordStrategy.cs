/*
 * Strategy contract filtering a GeometryNode by a keyword search term, exposing its search
 * service.
 */
namespace LORRAVIA
{
	public interface ISearchByKeywordStrategy
	{
		NodeSearchEngineService SearchService { get; }
		bool Filter(GeometryNode node, NodeKeywordSearchTerm sterm);
	}
}
