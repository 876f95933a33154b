using System.Windows.Input;

namespace LORRAVIA
{
    public abstract class NodeDummySearchTokenViewModel : NodeSearchTokenViewModelBase
    {
        public NodeDummySearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService) : base(searchEditor, searchService) { }
    }
    /// <summary>
    /// Token that stands in for no search term; it only exposes the editor's add command, so the
    /// view can render an add button among the real tokens.
    /// </summary>
    class NodeAddButtonDummySearchTokenViewModel : NodeDummySearchTokenViewModel
    {
        public NodeAddButtonDummySearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService) : base(searchEditor, searchService) { }

        public override string Text => "ADD_BUTTON";
        public ICommand AddSearchTermCommand => SearchEditor.AddSearchTermCommand;
    }
}
