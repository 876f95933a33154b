/*
 * Search tokens that carry no search term: the abstract base returns a null data model, and the
 * add-button subclass shows a fixed marker text and hands on the search editor's add-search-term
 * command, so it can sit among real tokens.
 */
using System.Windows.Input;

namespace LORRAVIA
{
    public abstract class NodeDummySearchTokenViewModel : NodeSearchTokenViewModelBase
    {
        public NodeDummySearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService) : base(searchEditor, searchService) { }

        /// <summary>
        /// A dummy token stands for no search term.
        /// </summary>
        public override INodeSearchTerm DataModel => null;
    }
    class NodeAddButtonDummySearchTokenViewModel : NodeDummySearchTokenViewModel
    {
        public NodeAddButtonDummySearchTokenViewModel(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService) : base(searchEditor, searchService) { }

        public override string Text => "ADD_BUTTON";
        /// <summary>
        /// Read from the editor on each access, not stored.
        /// </summary>
        public ICommand AddSearchTermCommand => SearchEditor.AddSearchTermCommand;
    }
}
