/*
 * Base for tokens in a node search editor. Each token keeps the editor and search service it was
 * built with, and exposes its search term as DataModel and its display Text. A delete command asks
 * the owning editor to remove this token.
 */
using DevExpress.Mvvm;
using System.Windows.Controls;
using System.Windows.Input;
using static LORRAVIA.INodeSearchTerm;

namespace LORRAVIA
{
    public abstract class NodeSearchTokenViewModelBase : PropertyChangedRaiser
    {
        protected NodeSearchEngineService SearchService { get; }
        public NodeSearchEditorViewModel SearchEditor { get; }

        private ICommand _deleteSearchTermCommand;

        public abstract INodeSearchTerm DataModel { get; }
        public abstract string Text { get; }

        public NodeSearchTokenViewModelBase(NodeSearchEditorViewModel searchEditor, NodeSearchEngineService searchService)
        {
            SearchService = searchService;
            SearchEditor = searchEditor;
        }

        #region Commands

        public ICommand DeleteSearchTermCommand
        {
            get
            {
                // Created on first access and reused afterwards; the command parameter is ignored.
                if (_deleteSearchTermCommand == null) _deleteSearchTermCommand = new DelegateCommand<object>(e => OnDeleteSearchTerm());
                return _deleteSearchTermCommand;
            }
        }

        private void OnDeleteSearchTerm()
        {
            SearchEditor.RemoveSearchToken(this);
        }

        #endregion Commands
    }
}
