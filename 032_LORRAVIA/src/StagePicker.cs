/*
 * Presents the stages of the bound view context's staged project as StageViewModel items in a
 * combo box and keeps the selection and the context's CurrentStage in step in both directions.
 * Binding a context subscribes to its stage collection and its PropertyChangedExtended events,
 * then rebuilds the items and the selection. Adds and removes in the stage collection are mirrored
 * step by step into the visible list, the stage map and, once it exists, the cache. When the
 * context hides stages before the reference stage, the visible list is cut down to the stages
 * after it, and the cache serves as the full ordered list for restoring the entries that were cut.
 * A change of view mode applies or clears that cut and refreshes each item's display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA;
using MathNet.Numerics;
using System.CodeDom;
using System.Collections.Specialized;

namespace LORRAVIA
{
    class StagePicker : ComboBox
    {
        /// <summary>
        /// Maps every stage of the project to its view model, including stages cut from the visible
        /// list, so lookups still succeed for hidden stages.
        /// </summary>
        Dictionary<Stage, StageViewModel> _stageToViewModel = new Dictionary<Stage, StageViewModel>();
        /// <summary>
        /// This is the ItemsSource, and it may hold only a trailing subset of the stages.
        /// </summary>
        ObservableCollection<StageViewModel> _stageListViewModel = new ObservableCollection<StageViewModel>();
        #region DEPENDENCY PROPERTIES

        static public readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext", typeof(StagedProjectViewContext), typeof(StagePicker), new FrameworkPropertyMetadata(OnActiveProjectViewChanged));

        public StagedProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        static void OnActiveProjectViewChanged(DependencyObject dependencyObject, 
                                               DependencyPropertyChangedEventArgs args)
        {
            var stagePicker = dependencyObject as StagePicker;
            if(args.OldValue != null)
            {
                if(args.OldValue is StagedProjectViewContext oldValueAsViewContext)
                {
                    // Detaching from the old context means it can no longer drive this picker
                    // after rebinding.
                    oldValueAsViewContext.StagedProject.Stages.CollectionChanged -= stagePicker.OnStageListChanged;
                    oldValueAsViewContext.PropertyChangedExtended -= stagePicker.OnCurrentStageChanged;
                    oldValueAsViewContext.PropertyChangedExtended -= stagePicker.OnReferenceStageChanged;
                    oldValueAsViewContext.PropertyChangedExtended -= stagePicker.OnCurrentViewModeChanged;
                }
            }
            if (args.NewValue != null)
            {
                if(args.NewValue is StagedProjectViewContext newValueAsViewContext)
                {
                    newValueAsViewContext.PropertyChangedExtended += stagePicker.OnCurrentViewModeChanged;
                    newValueAsViewContext.PropertyChangedExtended += stagePicker.OnReferenceStageChanged;
                    newValueAsViewContext.PropertyChangedExtended += stagePicker.OnCurrentStageChanged;
                    newValueAsViewContext.StagedProject.Stages.CollectionChanged += stagePicker.OnStageListChanged;
                }
            }
            // The items are rebuilt before the selection because the selection is looked up in the
            // freshly built stage map.
            stagePicker.updateItemsSourceWithProperties();
            stagePicker.updateSelectedItemWithProperties();
        }

        #endregion // DEPENDENCY PROPERTIES

        #region INITIALIZATION

        public StagePicker()
        {
            // Items show NameWithReferenceIndicator, which ViewModeUpdatesReference refreshes on
            // each view mode change.
            DisplayMemberPath = "NameWithReferenceIndicator";
            SelectionChanged += HandleSelectionChanged;
        }

        #endregion // INITIALIZATION

        #region EVENT HANDLERS

        private void HandleSelectionChanged(object sender, 
                                            SelectionChangedEventArgs args)
        {
            // Only single-item selections are handled, and the Contains check ignores a view model
            // whose stage is no longer in the project.
            if(args.AddedItems.Count == 1)
            {
                if(args.AddedItems[0] is StageViewModel stageViewModel)
                {
                    if (ActiveProjectViewContext != null && 
                        stageViewModel != null && 
                        ActiveProjectViewContext.StagedProject.Stages.Contains(stageViewModel.Stage))
                    {
                        // This is the path by which a user's choice in the combo box reaches the
                        // context's CurrentStage.
                        ActiveProjectViewContext.CurrentStage = stageViewModel.Stage;
                    }
                }
            }
        }
        public void OnCurrentStageChanged(object sender, 
                                          PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "CurrentStage")
            {
                updateSelectedItemWithProperties();
            }
        }

        public void OnReferenceStageChanged(object sender, 
                                            PropertyChangedExtendedEventArgs args)
        {
            // The key is tested in Properties rather than PropertyName. NewValue may be a Tuple of
            // stage and SRFValue, a bare Stage, or neither, and each case maps to a stage or to
            // null.
            if (args.Properties.ContainsKey("ReferenceStageOrReferenceSRFValue"))
            {
                var tuple = args.NewValue as Tuple<Stage, SRFValue>;
                if (tuple != null)
                {
                    UpdateReferenceStagePicker(tuple.Item1, args);
                }
                else
                {
                    var refStage = args.NewValue as Stage;
                    if (refStage != null)
                    {
                        UpdateReferenceStagePicker(refStage, args);
                    }
                    else
                    {
                        // Passing args with a null stage clears the stored _referenceStage instead
                        // of keeping the old one.
                        UpdateReferenceStagePicker(null, args);
                    }
                }
            }
        }
        void OnCurrentViewModeChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("CurrentViewMode"))
            {
                ViewModeUpdatesReference(args);
            }
        }

        public void OnStageListChanged(object sender, 
                                       NotifyCollectionChangedEventArgs args)
        {
            // Collection changes are applied to the existing view models rather than rebuilding
            // them all.
            updateItemsSourceWithProperties(args);
        }

        #endregion // EVENT HANDLERS

        #region COMPUTED PROPERTIES

        public IReadOnlyDictionary<Stage, StageViewModel> StageToViewModel
        {
            get { return _stageToViewModel; }
        }

        #endregion // COMPUTED PROPERTIES

        #region PRIVATE
        /// <summary>
        /// Each old view model is detached before it is discarded. The cache is dropped because it
        /// no longer matches the rebuilt list, and the next call to UpdateReferenceStagePicker
        /// builds it again.
        /// </summary>
        private void resetViewModel()
        {
            foreach (StageViewModel stageView in _stageListViewModel)
            {
                stageView.detach();
            }
            _stageListViewModel.Clear();
            _stageToViewModel.Clear();
            _stageListViewModelCache = null;
            foreach (Stage stage in ActiveProjectViewContext.StagedProject.Stages)
            {
                var stageView = new StageViewModel(stage, ActiveProjectViewContext);
                _stageToViewModel.Add(stage, stageView);
                _stageListViewModel.Add(stageView);
            }
        }

        private void updateItemsSourceWithProperties(NotifyCollectionChangedEventArgs args = null)
        {
            // ItemsSource is assigned once and the same collection is then changed in place, so
            // the combo box follows its collection notifications.
            if (ItemsSource == null)
            {
                ItemsSource = _stageListViewModel;
            }
            if (args == null)
            {
                resetViewModel();
            }
            else
            {
                switch(args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Only the first entry of NewItems or OldItems is read, so Add and Remove
                        // are handled as single-item changes.
                        var newItem = (Stage)args.NewItems[0];
                        var newStageView = new StageViewModel(newItem, ActiveProjectViewContext);
                        // Example: stages A, B, C, D with only C and D visible, and X inserted at
                        // index 3. Stages is now A, B, C, X, D, so only C (index 2) counts as < 3,
                        // and X goes in at visible position 1, between C and D.
                        _stageToViewModel.Add(newItem, newStageView);
                        // NewStartingIndex refers to the full stage list, so the visible position
                        // counts only the shown stages that come before it.
                        _stageListViewModel.Insert(_stageListViewModel.Count(o => ActiveProjectViewContext.StagedProject.Stages.IndexOf(o.Stage) < args.NewStartingIndex), newStageView);
                        // The cache holds every view model in project order, so NewStartingIndex
                        // applies to it unchanged.
                        _stageListViewModelCache?.Insert(args.NewStartingIndex, newStageView);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var oldViewModel = (Stage)args.OldItems[0];
                        // The map entry is removed last because the detach, the list removal and
                        // the cache removal all look the view model up through it.
                        _stageToViewModel[oldViewModel].detach();
                        _stageListViewModel.Remove(_stageToViewModel[oldViewModel]);
                        StageViewModel result;
                        if (_stageToViewModel.TryGetValue(oldViewModel, out result) && _stageListViewModelCache!=null)
                        {
                            _stageListViewModelCache.Remove(result);
                        }
                        _stageToViewModel.Remove(oldViewModel);
                        break;
                    default:
                        // Any other action, such as Replace, Move or Reset, rebuilds every view
                        // model from the project's stages.
                        resetViewModel();
                        break;
                }
            }
        }
    

        private void updateSelectedItemWithProperties()
        {
            if(ActiveProjectViewContext != null)
            {
                // If CurrentStage has no view model, the previous selection is left in place.
                if(_stageToViewModel.TryGetValue(ActiveProjectViewContext.CurrentStage, out var currStageViewModel))
                {
                    SelectedItem = currStageViewModel;
                }
                if(SelectedItem != null && SelectedItem is StageViewModel selStageViewModel)
                {
                    // The tooltip copies the selected item's display text and is refreshed only
                    // here.
                    ToolTip = selStageViewModel.NameWithReferenceIndicator;
                }
            }
            else
            {
                SelectedItem = null;
            }
        }
        /// <summary>
        /// A snapshot of the full ordered list, taken before the first cut. It is null until
        /// UpdateReferenceStagePicker first runs, and again after resetViewModel.
        /// </summary>
        private List<StageViewModel> _stageListViewModelCache { get; set; }
        /// <summary>
        /// The last reference stage received from the context; it is applied again when the view
        /// mode switches to "Results".
        /// </summary>
        private Stage _referenceStage;
        private string _viewModeName;

        private void UpdateReferenceStagePicker(Stage referenceStage = null, PropertyChangedExtendedEventArgs args = null)
        {
            // When the context does not hide earlier stages, nothing changes, and a reference
            // stage arriving at that time is not stored.
            if (!ActiveProjectViewContext.hideStagesBeforeReferenceStage()) return;
            // args is null when the call comes from ViewModeUpdatesReference, which keeps the
            // stored reference; calls from OnReferenceStageChanged replace it, null included.
            if (args != null)
            {
                _referenceStage = referenceStage;
            }
            if (_stageListViewModelCache == null)
            {
                _stageListViewModelCache = new List<StageViewModel>(_stageListViewModel);
            }
            else
            {
                // Insert the removed items back e.g. if the user selects a prior stage, they should be able to see subsequent stages
                foreach (StageViewModel stage in _stageListViewModelCache)
                {
                    // Walks the cache from its start, putting back each missing entry at its cache
                    // index, and stops at the first entry that is still visible. Example: cache A,
                    // B, C, D with C, D visible inserts A at 0 and B at 1, then stops at C.
                    if (_stageListViewModel.Contains(stage))
                    {
                        break;
                    }
                    else
                    {
                        _stageListViewModel.Insert(_stageListViewModelCache.IndexOf(stage), stage); // insert at the same index of the cached one
                    }
                }
            }
            if (referenceStage != null)
            {
                // Remove all the stages before the reference stage
                while (_stageListViewModel.First().Stage != referenceStage)
                {
                    _stageListViewModel.RemoveAt(0);
                }
                _stageListViewModel.RemoveAt(0); // remove the reference stage too
            }
            if (_stageListViewModel.Count == 0) //e.g. when user is in "After Assignment" and there has been changes in previous stages
            {
                // Force the the final stage as the reference stage
                _stageListViewModel.Add(_stageListViewModelCache.Last());
                SelectedItem = _stageListViewModel[0];
            }
            // If the current stage is now hidden, the context is moved to the first visible stage,
            // so it does not point at a stage the picker no longer lists.
            if (!_stageListViewModel.Select(o => o.Stage).ToList().Contains(ActiveProjectViewContext.CurrentStage))
            {
                ActiveProjectViewContext.CurrentStage = _stageListViewModel[0].Stage;
            }
        }

        void ViewModeUpdatesReference(PropertyChangedExtendedEventArgs args)
        {
            // args.NewValue is read as a ViewModeModel, and its Name decides whether the reference
            // stage applies.
            _viewModeName = (args.NewValue as ViewModeModel).Name;

            // Only the "Results" mode applies the stored reference stage; any other mode passes
            // null, which restores the full list without a cut.
            if (_viewModeName == "Results")
            {
                UpdateReferenceStagePicker(_referenceStage);
            }
            else
            {
                UpdateReferenceStagePicker();
            }

            foreach (StageViewModel stage in _stageListViewModel)
            {
                stage.UpdateNameWithReferenceIndicator(_viewModeName);
            }
            // Clearing and reassigning ItemsSource makes the combo box rebuild its items, so the
            // updated names are shown.
            ItemsSource = null;
            ItemsSource = _stageListViewModel;
            // The selection is restored from CurrentStage after the items are rebuilt.
            updateSelectedItemWithProperties();
        }

        #endregion // PRIVATE
    }
}
