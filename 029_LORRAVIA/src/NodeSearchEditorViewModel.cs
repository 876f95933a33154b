/*
 * Holds the ordered search tokens of one editor, whose last entry is an add-button placeholder
 * once the tokens have been reset, and turns the tokens into a node filter. Each token added to
 * the list is subscribed, so a change to its text raises the editor's Text change. That change
 * regenerates the filter predicate from the tokens' data models. Changing the active project view
 * context clears the tokens back to the placeholder, rewires stage tracking and rebuilds a map
 * from stage index to stage name. Tokens whose path switches between staged and non-staged type
 * decorators are swapped for a token of the matching class.
 */
using DevExpress.Mvvm;
using LORRAVIA.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace LORRAVIA
{
    public class NodeSearchEditorViewModel : PropertyChangedRaiser, ITokenizer
    {
        public ReadOnlyCollection<NodeSearchTokenViewModelBase> SearchTokens
        {
            // Drops the last entry, the placeholder; Take with a count of -1 yields nothing, so an
            // empty collection gives an empty list. Each read builds a new copy.
            get { return SearchTokensAndAddButton.Take(SearchTokensAndAddButton.Count - 1).ToList().AsReadOnly(); }
        }

        public ObservableCollection<NodeSearchTokenViewModelBase> SearchTokensAndAddButton { get; }

        /// <summary>
        /// Also raises Text, which rebuilds the filter through OnTextChanged, so adding, removing
        /// or replacing any token refreshes the search.
        /// </summary>
        private void OnSearchTokensCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var vm in e.OldItems.Cast<NodeSearchTokenViewModelBase>())
                {
                    vm.PropertyChangedExtended -= OnSearchTokenPropertiesChanged;
                    vm.PropertyChangedExtended -= OnSearchTokenTextChanged;
                }

            if (e.NewItems != null)
                foreach (var vm in e.NewItems.Cast<NodeSearchTokenViewModelBase>())
                {
                    vm.PropertyChangedExtended += OnSearchTokenTextChanged;
                    vm.PropertyChangedExtended += OnSearchTokenPropertiesChanged;
                }

            RaisePropertyChanged(nameof(Text));
        }

        /// <summary>
        /// Null means no filter is applied; see ResultContainsNode.
        /// </summary>
        protected System.Predicate<GeometryNode> Search { get; set; } = null;
        protected NodeSearchEngineService SearchService { get; }

        public string Text
        {
            get
            {
                return string.Join(" ", SearchTokens.Select(x => x.Text)).ToString();
            }
        }

        /// <summary>
        /// Triggered by this object's own Text change event. The filter is built from each token's
        /// DataModel, with the placeholder excluded.
        /// </summary>
        public void OnTextChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(Text))
                return;

            Search = SearchService.GenerateSearchFilter(SearchTokens.Select(x => x.DataModel).ToList());
        }

        private CADProjectViewContext _activeProjectViewContext = null;
        public CADProjectViewContext ActiveProjectViewContext 
        {
            get { return _activeProjectViewContext; }
            set
            {
                if(_activeProjectViewContext != value)
                {
                    CADProjectViewContext oldPVRC = _activeProjectViewContext;

                    _activeProjectViewContext = value;

                    RaisePropertyChanged(nameof(ActiveProjectViewContext), oldPVRC, value);
                }
            }
        }

        /// <summary>
        /// Unhooks the old stage collection before ResetSearchTokens and hooks the new one after.
        /// With a null new context the stage map keeps its previous contents, because
        /// UpdateStageIndexToName returns early.
        /// </summary>
        private void OnActiveProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(ActiveProjectViewContext))
                return;

            var oldPVRC = e.OldValue as CADProjectViewContext;
            var newPVRC = e.NewValue as CADProjectViewContext;

            if (oldPVRC == newPVRC)
                return;

            if(oldPVRC != null)
            {
                oldPVRC.StagedProject.Stages.CollectionChanged -= OnStagesCollectionChanged;
            }

            ResetSearchTokens();

            if (newPVRC != null)
            {
                newPVRC.StagedProject.Stages.CollectionChanged += OnStagesCollectionChanged;
            }

            UpdateStageIndexToName(newPVRC);
        }


        private Dictionary<int, string> _stageDict = null;
        public Dictionary<int, string> StageIndexToName
        {
            get { return _stageDict; }
            set
            {
                if (_stageDict != value)
                {
                    var oldVal = _stageDict;

                    _stageDict = value;

                    RaisePropertyChanged(nameof(StageIndexToName), oldVal, value);
                }
            }
        }

        public NodeSearchEditorViewModel(NodeSearchEngineService searchService)
        {
            SearchService = searchService;

            SearchTokensAndAddButton = new ObservableCollection<NodeSearchTokenViewModelBase>();
            SearchTokensAndAddButton.CollectionChanged += OnSearchTokensCollectionChanged;

            this.PropertyChangedExtended += OnActiveProjectViewContextChanged;
            this.PropertyChangedExtended += OnTextChanged;
        }
      

        private ICommand _addSearchTermCommand = null;
        /// <summary>
        /// Created on first read and reused afterwards; the command parameter is ignored.
        /// </summary>
        public ICommand AddSearchTermCommand
        {
            get
            {
                if (_addSearchTermCommand == null)
                {
                    _addSearchTermCommand = new DelegateCommand<object>(e =>
                    {
                        OnAddSearchTerm();
                    });
                }

                return _addSearchTermCommand;
            }
        }

        private void OnAddSearchTerm()
        {
            AddNewSearchToken();
        }

        /// <summary>
        /// A leading double quote yields a keyword token holding the text without its quotes;
        /// anything else is parsed as a property path. The remnant is always empty, so the whole
        /// text is consumed.
        /// </summary>
        public object ExtractToken(string text, out string remnant)
        {
            if (text.StartsWith("\""))
            {
                remnant = "";
                // Trim removes every double quote at either end, so an unclosed leading quote
                // still yields the bare word.
                return new NodeKeywordSearchTokenViewModel(this, SearchService) { Keyword = text.Trim('"') };
            }

            remnant = "";

            return NodePropertySearchTokenViewModelBase.FromText(text, this, SearchService);
        }

        public void AddNewSearchToken()
        {
            // Inserts before the placeholder so that it stays last.
            SearchTokensAndAddButton.Insert(SearchTokensAndAddButton.Count - 1, new NodePropertySearchTokenViewModel(this, SearchService));
        }

        public void ReplaceTokenAt(int index, NodeSearchTokenViewModelBase searchToken)
        {
            // index counts positions in SearchTokensAndAddButton, which match SearchTokens
            // positions while the placeholder is last. The replace event moves the listeners from
            // the old token to the new one.
            SearchTokensAndAddButton[index] = searchToken;
        }

        private void ResetSearchTokens()
        {
            SearchTokensAndAddButton.Clear();
            SearchTokensAndAddButton.Add(new NodeAddButtonDummySearchTokenViewModel(this, SearchService));
        }

        public void RemoveSearchToken(NodeSearchTokenViewModelBase searchToken)
        {
            SearchTokensAndAddButton.Remove(searchToken);
        }

        /// <summary>
        /// A null node never matches; with no filter every other node does.
        /// </summary>
        public bool ResultContainsNode(GeometryNode node)
        {
            if (node == null)
                return false;

            return Search == null || Search(node);
        }

        private void OnSearchTokenTextChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(Text))
                return;

            // String comparison is by value, so an event that repeats the same text is not
            // forwarded.
            if ((string)e.OldValue == (string)e.NewValue)
                return;

            RaisePropertyChanged(nameof(Text));
        }

        private void OnStagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateStageIndexToName(ActiveProjectViewContext);
        }

        private void UpdateStageIndexToName(CADProjectViewContext projectView)
        {
            // Pairs indexes 0 to NumStages-1 with the stages in order, and Zip stops at the
            // shorter sequence. With NumStages 3 and stages named A, B, C the map is {0:A, 1:B,
            // 2:C}; with only two stages it has two entries. A new dictionary is built each time,
            // so the setter raises on every update.
            if (projectView == null)
                return;

            StageIndexToName = Enumerable.Range(0, projectView.StagedProject.NumStages).Zip(
                projectView.StagedProject.Stages, (k, v) => new { k, v }).ToDictionary(kvp => kvp.k, kvp => kvp.v.Name);
        }

        /// <summary>
        /// A replacement of the other class is built when a token's path starts with a staged type
        /// decorator but the token is not the staged class, or the reverse. The replacement has the
        /// same decorator selected in its first component and goes to the token's position in
        /// SearchTokens; a token not found there is left alone.
        /// </summary>
        private void OnSearchTokenPropertiesChanged(object sender,PropertyChangedExtendedEventArgs e)
        {
            if(e.PropertyName == nameof(NodePropertySearchTokenViewModel.PropertyPath))
            {
                var vm = sender as NodePropertySearchTokenViewModelBase;
                    if (vm.PropertyPath == null) return;
                if(vm.PropertyPath.TypeDecorator.Kind == TypeDecoratorKind.STAGED)
                {
                    if (!(vm is NodeStagedPropertySearchTokenViewModel))
                    {
                        var stagedVM = new NodeStagedPropertySearchTokenViewModel(this, SearchService);
                        stagedVM.PropertyOperator = vm.PropertyOperator;
                        stagedVM.PropertyValue = vm.PropertyValue;

                        // The staged replacement's stage range covers every stage of the active
                        // project, from 0 to NumStages-1.
                        stagedVM.StageStartIndex = 0;
                        stagedVM.StageEndIndex = ActiveProjectViewContext.StagedProject.NumStages - 1;

                        stagedVM.PropertyPathComponents[0].SelectValueBeginningWith(vm.PropertyPath.TypeDecorator.Name, false);

                        var index = SearchTokens.IndexOf(vm);

                        if (index >= 0)
                            ReplaceTokenAt(index, stagedVM);
                    }
                }
                else
                {
                    if(vm is NodeStagedPropertySearchTokenViewModel)
                    {
                        var nonstagedVM = new NodePropertySearchTokenViewModel(this, SearchService);
                        nonstagedVM.PropertyValue = vm.PropertyValue;

                        nonstagedVM.PropertyPathComponents[0].SelectValueBeginningWith(vm.PropertyPath.TypeDecorator.Name, false);

                        var index = SearchTokens.IndexOf(vm);

                        if (index >= 0)
                            ReplaceTokenAt(index, nonstagedVM);
                    }

                }
            }
        }
    }
}
