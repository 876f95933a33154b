/*
 * Strategy contract filtering GeometryNodes by plain or staged property search terms, exposing its
 * search service.
 */
namespace LORRAVIA
{
	public interface ISearchByPropertyStrategy
	{
		NodeSearchEngineService SearchService { get; }
		bool Filter(GeometryNode node, NodePropertySearchTerm sterm);
		bool FilterStaged(GeometryNode node, NodeStagedPropertySearchTerm sterm);
	}
}
