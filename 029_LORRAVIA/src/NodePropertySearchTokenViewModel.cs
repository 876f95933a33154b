/*
 * Search token matching a property path against an operator and a value.
 */
namespace LORRAVIA
{
    public class NodePropertySearchTokenViewModel : NodePropertySearchTokenViewModelBase
    {
        /// <summary>
        /// Creates a new term from the current path, operator and value on each read.
        /// </summary>
        public override INodeSearchTerm DataModel => new NodePropertySearchTerm(PropertyPath, PropertyOperator, PropertyValue);

        public NodePropertySearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService)
                                                : base(searchEditor, searchService) {}
    }
}
