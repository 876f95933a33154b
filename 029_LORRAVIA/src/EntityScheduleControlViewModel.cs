/*
 * Backs a schedule grid that lists the geometry nodes of the active CAD project as EntityViewModel
 * rows, each with per-stage EntityStageViewModel cells. It keeps that grid, the project's
 * GeometryStagedSelection and the 3D display selection in step. Setting ActiveProjectViewContext
 * moves every event subscription from the old project to the new one and rebuilds the rows; later
 * node, stage and active-node-list events then patch or rebuild them. Grid click commands edit the
 * staged selection, whose SelectionChanged event is copied into the GeometryDisplayControl and
 * also drives the applied-property editor state. ID-keyed dictionaries map graph nodes back to
 * rows and stage cells, and a suppression flag stops display-originated selection changes from
 * echoing back.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Holds no project data of its own: stage, stage-list and selection members read through
    /// ActiveProjectViewContext, and most handlers and commands return early or do nothing while it
    /// is null.
    /// </summary>
    public class EntityScheduleControlViewModel : ToolViewModel
    {
        /// <summary>
        /// Registered as a dependency property so the view can bind it. The change callback, not
        /// the CLR setter, does the resubscription, so it also runs when a binding writes the value
        /// straight through SetValue.
        /// </summary>
        public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext",
            typeof(CADProjectViewContext), typeof(EntityScheduleControlViewModel),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnActiveProjectViewContextChanged)));
        public CADProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext; }
            // Captures the old value before SetValue, which runs OnActiveProjectViewContextChanged
            // synchronously when the value differs, then raises the extended PropertyChanged with
            // both values for listeners of this view model.
            set
            {
                var old = ActiveProjectViewContext;
                SetValue(ActiveProjectViewContextProperty, value);
                RaisePropertyChanged("ActiveProjectViewContext", old, value);
            }
        }
        /// <summary>
        /// Moves every handler from the old context's graph, node lists, selection, property
        /// library and stage list to the new context, then refreshes all values derived from the
        /// context. Each -= below must mirror a += further down, or the old project keeps a
        /// reference to this view model and keeps calling its handlers after the switch.
        /// </summary>
        private static void OnActiveProjectViewContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ActiveProjectViewContextProperty)
            {
                EntityScheduleControlViewModel viewmodel = d as EntityScheduleControlViewModel;
                CADProjectViewContext old = e.OldValue as CADProjectViewContext;
                CADProjectViewContext new_context = e.NewValue as CADProjectViewContext;
                // Same instance, or both null: there is nothing to move or refresh.
                if (old == new_context)
                {
                    return;
                }
                // Read before unsubscribing so the CurrentStage notification below can report the
                // old context's stage as its old value.
                Stage previous_current_stage = null;
                if (old != null)
                {
                    old.PropertyChangedExtended -= viewmodel.OnActiveProjectCurrentStageChanged;
                    //old - geomgraph property
                    old.CADProject.GeomGraph.Nodes.PreviewCollectionChanged -= viewmodel.OnGeomGraphNodesPreviewCollectionChanged;
                    old.CADProject.GeomGraph.Nodes.CollectionChanged -= viewmodel.OnGeomGraphNodesCollectionChanged;
                    old.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList.PreviewCollectionChanged -= viewmodel.OnPreviewActiveNodeListCollectionChanged;
                    ((INotifyCollectionChanged)old.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged -= viewmodel.OnActiveNodeListCollectionChanged;
                    old.CADProject.GeomGraph.GeometryStagedSelection.SelectionChanged -= viewmodel.OnSelectionChangedHandleGeometryDisplay;
                    //old - applied property
                    old.CADProject.GeomGraph.GeometryStagedSelection.SelectionChanged -= viewmodel.OnSelectionChangedHandleAppliedPropertyEdit;
                    old.CADProject.KeyedPropertyLibrary.CollectionChanged -= viewmodel.OnPropertyLibraryCollectionChanged;
                    //old - stage
                    old.StagedProject.Stages.CollectionChanged -= viewmodel.OnStagesCollectionChanged;
                    previous_current_stage = old.CurrentStage;
                }
                if (new_context != null)
                {
                    // Subscriptions here match the removals above one for one; the order among
                    // them does not matter because none of them fires during this method.
                    new_context.PropertyChangedExtended += viewmodel.OnActiveProjectCurrentStageChanged;
                    //new - geomgraph property
                    ((INotifyCollectionChanged)new_context.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged += viewmodel.OnActiveNodeListCollectionChanged;
                    new_context.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList.PreviewCollectionChanged += viewmodel.OnPreviewActiveNodeListCollectionChanged;
                    new_context.CADProject.GeomGraph.Nodes.CollectionChanged += viewmodel.OnGeomGraphNodesCollectionChanged;
                    new_context.CADProject.GeomGraph.Nodes.PreviewCollectionChanged += viewmodel.OnGeomGraphNodesPreviewCollectionChanged;
                    new_context.CADProject.GeomGraph.GeometryStagedSelection.SelectionChanged += viewmodel.OnSelectionChangedHandleGeometryDisplay;
                    //new - applied property
                    new_context.CADProject.GeomGraph.GeometryStagedSelection.SelectionChanged += viewmodel.OnSelectionChangedHandleAppliedPropertyEdit;
                    new_context.CADProject.KeyedPropertyLibrary.CollectionChanged += viewmodel.OnPropertyLibraryCollectionChanged;
                    //new - stage
                    new_context.StagedProject.Stages.CollectionChanged += viewmodel.OnStagesCollectionChanged;
                    //initial search service bind
                    viewmodel.SearchEditor.ActiveProjectViewContext = new_context;
                }
                // StageMax, StageMaxOneBased, Stages and CurrentStage have no backing fields, so
                // their old and new values are computed from the two contexts here. Example:
                // switching from a 3-stage project to a 5-stage one raises StageMax from 2 to 4
                // and StageMaxOneBased from 3 to 5.
                viewmodel.RaisePropertyChanged("StageMax", viewmodel.GetStageMax(old?.StagedProject), viewmodel.GetStageMax(new_context?.StagedProject));
                viewmodel.RaisePropertyChanged("StageMaxOneBased", viewmodel.GetStageMaxOneBased(old?.StagedProject), viewmodel.GetStageMaxOneBased(new_context?.StagedProject));
                viewmodel.RaisePropertyChanged("Stages", old?.StagedProject.Stages, new_context?.StagedProject.Stages);
                viewmodel.RaisePropertyChanged("CurrentStage", previous_current_stage, viewmodel.CurrentStage);
                // Rows are rebuilt for the new graph first, so the applied-property recomputation
                // that follows sees rows matching the new selection.
                viewmodel.UpdateEntities();
                viewmodel.UpdatePossibleAppliedPropertiesOfSelection();
                viewmodel.UpdateIsEnabledAppliedPropertyOfSelectionEdit();
            }
        }
        /// <summary>
        /// Workspace handler that follows the active document. Any view that is not a
        /// CADDocumentViewModel, or no view at all, sets the context to null, which unsubscribes
        /// from the old project and leaves the row list empty.
        /// </summary>
        public void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "ActiveDocumentView")
            {
                // Without a workspace there is no active document to read; this happens when the
                // one-argument constructor was used.
                if (_workspace == null)
                {
                    return;
                }
                var old_active_project_context = ActiveProjectViewContext;
                ActiveProjectViewContext = (_workspace.ActiveDocumentView as CADDocumentViewModel)?.CADProjectViewContext;
                var new_active_project_context = ActiveProjectViewContext;
                if (new_active_project_context == null)
                {
                    return;
                }
            }
        }
        private void OnRemoveProjectFromWorkspace(object sender, Project removed_project)
        {
        }
        /// <summary>
        /// Set only by the two-argument constructor; null otherwise, and then active-document
        /// changes are not followed.
        /// </summary>
        private Workspace _workspace;
        /// <summary>
        /// Get-only and assigned by neither constructor, so it reads 0; it is also the StageMax
        /// fallback when there is no project.
        /// </summary>
        public int StageMin { get; }
        public int StageMax
        {
            get
            {
                return GetStageMax(ActiveProjectViewContext?.StagedProject);
            }
        }
        /// <summary>
        /// Zero-based index of the last stage. Example: NumStages 5 gives 4; no project gives
        /// StageMin, which is 0; a project with 0 stages gives -1.
        /// </summary>
        private int GetStageMax(IStagedProject p)
        {
            if (p == null)
            {
                return StageMin;
            }
            return p.NumStages - 1;
        }
        /// <summary>
        /// One-based forms for display. Example: with StageMin 0 and 5 stages the range shows as 1
        /// to 5.
        /// </summary>
        public int StageMinOneBased
        {
            get
            {
                return StageMin + 1;
            }
        }
        public int StageMaxOneBased
        {
            get
            {
                return GetStageMaxOneBased(ActiveProjectViewContext?.StagedProject);
            }
        }
        /// <summary>
        /// Adds one to the zero-based maximum, so a missing project yields 1 and a 0-stage project
        /// yields 0.
        /// </summary>
        private int GetStageMaxOneBased(IStagedProject p)
        {
            return GetStageMax(p) + 1;
        }
        /// <summary>
        /// Null when there is no context; the view sees the project's own stage list, not a copy.
        /// </summary>
        public IReadOnlyObservableCollection<Stage> Stages
        {
            get
            {
                return ActiveProjectViewContext?.StagedProject.Stages;
            }
        }
        /// <summary>
        /// Reads and writes through the context's CurrentStage. Writes are dropped with no context
        /// and skipped when unchanged; the notification for this property is raised by
        /// OnActiveProjectCurrentStageChanged when the context reports the change, not by this
        /// setter.
        /// </summary>
        public Stage CurrentStage
        {
            get
            {
                return ActiveProjectViewContext?.CurrentStage;
            }
            set
            {
                if (ActiveProjectViewContext == null)
                {
                    return;
                }
                if (ActiveProjectViewContext.CurrentStage != value)
                {
                    ActiveProjectViewContext.CurrentStage = value;
                }
            }
        }
        /// <summary>
        /// Starts true; only this class and derived classes can change it, and each real change
        /// raises the extended notification with old and new values.
        /// </summary>
        private bool _isStagedMode = true;
        public bool IsStagedMode
        {
            get
            {
                return _isStagedMode;
            }
            protected set
            {
                if (_isStagedMode != value)
                {
                    bool old = _isStagedMode;
                    _isStagedMode = value;
                    RaisePropertyChanged("IsStagedMode", old, value);
                }
            }
        }
        
        /// <summary>
        /// Rows shown by the grid. Its CollectionChanged handler keeps EntitiesByID in step, so
        /// rows must be added and removed through this collection for ID lookups to find them.
        /// </summary>
        public ObservableCollection<EntityViewModel> Entities { get; }
        /// <summary>
        /// Mirrors each change into EntitiesByID. Replace drops the old IDs before adding the new
        /// ones, so replacing a row with one of the same ID leaves it mapped. Move changes no
        /// membership and is ignored. Reset rebuilds the map from whatever Entities holds after the
        /// reset, which is empty right after Clear.
        /// </summary>
        private void OnEntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var new_entities = e.NewItems.Cast<EntityViewModel>();
                        AddEntitiesToDict(new_entities);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        RemoveEntitiesFromDict(e.OldItems.Cast<EntityViewModel>());
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    {
                        RemoveEntitiesFromDict(e.OldItems.Cast<EntityViewModel>());
                        AddEntitiesToDict(e.NewItems.Cast<EntityViewModel>());
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        ClearEntitiesFromDict();
                        AddEntitiesToDict(Entities);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }
        /// <summary>
        /// The select-all and deselect-all-unfiltered commands act on this list; apart from
        /// creating it in the constructor, this class only reads it.
        /// </summary>
        private ObservableCollection<EntityViewModel> _unfilteredEntities;
        public ObservableCollection<EntityViewModel> UnfilteredEntities
        {
            get
            {
                return _unfilteredEntities;
            }
            set
            {
                if (_unfilteredEntities != value)
                {
                    var old = _unfilteredEntities;
                    _unfilteredEntities = value;
                    RaisePropertyChanged("UnfilteredEntities", old, value);
                }
            }
        }
        /// <summary>
        /// Builds all collections and dictionaries before any handler can run, and hooks
        /// Entities.CollectionChanged before any row is added so EntitiesByID starts in step. It
        /// also listens to its own PropertyChangedExtended so toggling IsShowAllGeomGraphNodes
        /// rebuilds the rows. The string "Entities" is passed to ToolViewModel.
        /// </summary>
        public EntityScheduleControlViewModel(NodeSearchEngineService searchService) : base("Entities")
        {
            this.PropertyChangedExtended += OnIsShowAllGeomGraphNodesChanged;
            Entities = new ObservableCollection<EntityViewModel>();
            Entities.CollectionChanged += OnEntitiesCollectionChanged;
            EntitiesByID = new Dictionary<string, EntityViewModel>();
            EntityStagesByID = new Dictionary<string, EntityStageViewModel>();
            UnfilteredEntities = new ObservableCollection<EntityViewModel>();
            PossibleAppliedPropertiesOfSelection = new ObservableCollection<PropertyData>();
            SearchEditor = new NodeSearchEditorViewModel(searchService);
        }
        /// <summary>
        /// Chains to the other constructor first, so the collections exist before the workspace can
        /// raise an active-document change.
        /// </summary>
        public EntityScheduleControlViewModel(Workspace ws, NodeSearchEngineService searchService) : this(searchService)
        {
            _workspace = ws;
            _workspace.PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;
            _workspace.ProjectRemoved += OnRemoveProjectFromWorkspace;
        }
        /// <summary>
        /// False lists only the graph's model leaves; true lists every node from
        /// GeometryNodeEnumerator. A change triggers UpdateEntities through
        /// OnIsShowAllGeomGraphNodesChanged.
        /// </summary>
        private bool _isShowAllGeomGraphNodes;
        public bool IsShowAllGeomGraphNodes
        {
            get
            {
                return _isShowAllGeomGraphNodes;
            }
            set
            {
                if (_isShowAllGeomGraphNodes != value)
                {
                    bool old = _isShowAllGeomGraphNodes;
                    _isShowAllGeomGraphNodes = value;
                    RaisePropertyChanged("IsShowAllGeomGraphNodes", old, value);
                }
            }
        }
        /// <summary>
        /// Read per row by OnFilterEntity; changing it does not rebuild the rows or refilter them
        /// here.
        /// </summary>
        private bool _isDisplayOnlyEntitiesActiveInCurrentStage;
        public bool IsDisplayOnlyEntitiesActiveInCurrentStage
        {
            get
            {
                return _isDisplayOnlyEntitiesActiveInCurrentStage;
            }
            set
            {
                if (_isDisplayOnlyEntitiesActiveInCurrentStage != value)
                {
                    bool old = _isDisplayOnlyEntitiesActiveInCurrentStage;
                    _isDisplayOnlyEntitiesActiveInCurrentStage = value;
                    RaisePropertyChanged("IsDisplayOnlyEntitiesActiveInCurrentStage", old, value);
                }
            }
        }
        /// <summary>
        /// Self-subscription handler: any change to IsShowAllGeomGraphNodes swaps the node source,
        /// so the whole row list is rebuilt.
        /// </summary>
        private void OnIsShowAllGeomGraphNodesChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "IsShowAllGeomGraphNodes")
            {
                UpdateEntities();
            }
        }
        /// <summary>
        /// Created once and never replaced, so bindings to it stay valid; its contents are managed
        /// by UpdatePossibleAppliedPropertiesOfSelection, which does nothing in this class.
        /// </summary>
        public ObservableCollection<PropertyData> PossibleAppliedPropertiesOfSelection { get; }
        private PropertyData _appliedPropertyOfSelection;
        public PropertyData AppliedPropertyOfSelection
        {
            get
            {
                return _appliedPropertyOfSelection;
            }
            set
            {
                if (_appliedPropertyOfSelection != value)
                {
                    var old = _appliedPropertyOfSelection;
                    _appliedPropertyOfSelection = value;
                    RaisePropertyChanged("AppliedPropertyOfSelection", old, value);
                }
            }
        }
        /// <summary>
        /// Starts true but is recomputed by UpdateIsEnabledAppliedPropertyOfSelectionEdit on each
        /// context switch, selection change, role change and applied-property change.
        /// </summary>
        private bool _isEnabledAppliedPropertyofSelectionEdit = true;
        public bool IsEnabledAppliedPropertyofSelectionEdit
        {
            get
            {
                return _isEnabledAppliedPropertyofSelectionEdit;
            }
            set
            {
                if (_isEnabledAppliedPropertyofSelectionEdit != value)
                {
                    bool old = _isEnabledAppliedPropertyofSelectionEdit;
                    _isEnabledAppliedPropertyofSelectionEdit = value;
                    RaisePropertyChanged("IsEnabledAppliedPropertyofSelectionEdit", old, value);
                }
            }
        }
        protected bool _isAppliedPropertyOfSelectionSettable = true;
        private RelayCommand _deleteGeometryCommand;
        /// <summary>
        /// Created on first read and cached, so every binding receives the same command instance;
        /// the same pattern is used by each command below.
        /// </summary>
        public ICommand DeleteGeometryCommand
        {
            get
            {
                if (_deleteGeometryCommand == null)
                {
                    _deleteGeometryCommand = new RelayCommand(
                        param => this.OnDeleteGeometry(param),
                        param => this.CanDeleteGeometry(param)
                        );
                }
                return _deleteGeometryCommand;
            }
        }
        /// <summary>
        /// Default hooks: always executable and no action here; a derived class overrides them to
        /// do the work.
        /// </summary>
        protected virtual bool CanDeleteGeometry(Object parameter)
        {
            return true;
        }
        protected virtual void OnDeleteGeometry(Object parameter)
        { }
        private ICommand _applyPropertyToSelectionCommand;
        public ICommand ApplyPropertyToSelectionCommand
        {
            get
            {
                if (_applyPropertyToSelectionCommand == null)
                {
                    // DelegateCommand<T> hands the view's EditValueChangedEventArgs to the hooks
                    // as a typed parameter.
                    _applyPropertyToSelectionCommand = new DelegateCommand<EditValueChangedEventArgs>(
                        e => OnApplyPropertyToSelectionFromView(e),
                        e => CanApplyPropertyToSelectionFromView(e)
                        );
                }
                return _applyPropertyToSelectionCommand;
            }
        }
        /// <summary>
        /// Default hooks for applying a property from the editor: always executable, no action in
        /// this class.
        /// </summary>
        protected virtual bool CanApplyPropertyToSelectionFromView(EditValueChangedEventArgs e)
        {
            return true;
        }
        protected virtual void OnApplyPropertyToSelectionFromView(EditValueChangedEventArgs e)
        {
        }
        /// <summary>
        /// Its search result decides which rows pass OnFilterEntity; it receives the context on
        /// every switch to a non-null one.
        /// </summary>
        public NodeSearchEditorViewModel SearchEditor { get; }
        private bool _isShowStageColumns;
        /// <summary>
        /// Plain notifying flag with no side effects in this class.
        /// </summary>
        public bool IsShowStageColumns
        {
            get
            {
                return _isShowStageColumns;
            }
            set
            {
                if (_isShowStageColumns != value)
                {
                    bool old = _isShowStageColumns;
                    _isShowStageColumns = value;
                    RaisePropertyChanged("IsShowStageColumns", old, value);
                }
            }
        }
        private ICommand _handleEntitySingleSelectInViewCommand;
        public ICommand HandleEntitySingleSelectInViewCommand
        {
            get
            {
                if (_handleEntitySingleSelectInViewCommand == null)
                {
                    _handleEntitySingleSelectInViewCommand = new DelegateCommand<EntitySingleClickArgs>(
                        e => OnEntitySingleSelectInView(e),
                        e => CanEntitySingleSelectInView(e)
                        );
                }
                return _handleEntitySingleSelectInViewCommand;
            }
        }
        /// <summary>
        /// Without ToggleModify the click replaces the whole selection with this row's node; with
        /// it only this node's membership flips, leaving other selected nodes untouched.
        /// </summary>
        private void OnEntitySingleSelectInView(EntitySingleClickArgs e)
        {
            if(ActiveProjectViewContext == null)
            {
                return;
            }
            if (e.Kind.HasFlag(EntityScheduleGridViewClickKind.ToggleModify))
            {
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.InvertNode(e.Entity.GeomNode);
            }
            else
            {
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.Clear();
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNode(e.Entity.GeomNode);
            }
        }
        /// <summary>
        /// Same gate as every selection command: needs a context and a display filter without
        /// HideModelNode.
        /// </summary>
        private bool CanEntitySingleSelectInView(EntitySingleClickArgs e)
        {
            return IsGeomDisplaySelectionAllowed();
        }
        private ICommand _handleEntityRangeSelectInViewCommand;
        public ICommand HandleEntityRangeSelectInViewCommand
        {
            get
            {
                if (_handleEntityRangeSelectInViewCommand == null)
                {
                    _handleEntityRangeSelectInViewCommand = new DelegateCommand<EntityRangeClickArgs>(
                        e => OnEntityRangeSelectInView(e),
                        e => CanEntityRangeSelectInView(e)
                        );
                }
                return _handleEntityRangeSelectInViewCommand;
            }
        }
        private ICommand _handleEntityStageSingleSelectInViewCommand;
        public ICommand HandleEntityStageSingleSelectInViewCommand
        {
            get
            {
                if (_handleEntityStageSingleSelectInViewCommand == null)
                {
                    _handleEntityStageSingleSelectInViewCommand = new DelegateCommand<EntityStageSingleClickArgs>(
                        e => OnEntityStageSingleSelectInView(e),
                        e => CanEntityStageSingleSelectInView(e)
                        );
                }
                return _handleEntityStageSingleSelectInViewCommand;
            }
        }
        private ICommand _handleEntityStageRangeSelectInViewCommand;
        public ICommand HandleEntityStageRangeSelectInViewCommand
        {
            get
            {
                if (_handleEntityStageRangeSelectInViewCommand == null)
                {
                    _handleEntityStageRangeSelectInViewCommand = new DelegateCommand<EntityStageRangeClickArgs>(
                        e => OnEntityStageRangeSelectInView(e),
                        e => CanEntityStageRangeSelectInView(e)
                        );
                }
                return _handleEntityStageRangeSelectInViewCommand;
            }
        }
        /// <summary>
        /// With ToggleModify the anchor row decides the direction: if the anchor's node is already
        /// selected the whole range is added, otherwise the whole range is removed. Example: anchor
        /// A selected and shift-toggle to D selects A to D; anchor A unselected deselects A to D.
        /// Without the flag the range replaces the selection.
        /// </summary>
        private void OnEntityRangeSelectInView(EntityRangeClickArgs e)
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            // Lazy projection; it is enumerated by whichever selection call receives it.
            IEnumerable<GeometryNode> range_entities = e.Entities.Select(x => x.GeomNode);
            if (e.Kind.HasFlag(EntityScheduleGridViewClickKind.ToggleModify))
            {
                if (ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.ContainsNode(e.RangeStartClickedEntity.GeomNode))
                {
                    ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodes(range_entities);
                }
                else
                {
                    ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.RemoveNodes(range_entities);
                }
            }
            else
            {
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.Clear();
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodes(range_entities);
            }
        }
        private bool CanEntityRangeSelectInView(EntityRangeClickArgs e)
        {
            return IsGeomDisplaySelectionAllowed();
        }
        /// <summary>
        /// Like the row click but on a (node, stage) pair, so only that one stage cell changes, not
        /// the node as a whole.
        /// </summary>
        private void OnEntityStageSingleSelectInView(EntityStageSingleClickArgs e)
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            if (e.Kind.HasFlag(EntityScheduleGridViewClickKind.ToggleModify))
            {
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.InvertNodeStage(e.EntityStage.AsNodeStage);
            }
            else
            {
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.Clear();
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodeStage(e.EntityStage.AsNodeStage);
            }
        }
        private bool CanEntityStageSingleSelectInView(EntityStageSingleClickArgs e)
        {
            return IsGeomDisplaySelectionAllowed();
        }
        /// <summary>
        /// Stage-cell version of range selection: the anchor cell's (node, stage) membership
        /// decides whether the range is added or removed under ToggleModify.
        /// </summary>
        private void OnEntityStageRangeSelectInView(EntityStageRangeClickArgs e)
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            var range_entity_stages = e.EntityStages.Select(x => x.AsNodeStage);
            if (e.Kind.HasFlag(EntityScheduleGridViewClickKind.ToggleModify))
            {
                if (ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.ContainsNodeStage(e.RangeStartClickedEntityStage.AsNodeStage))
                {
                    ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodeStages(range_entity_stages);
                }
                else
                {
                    ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.RemoveNodeStages(range_entity_stages);
                }
            }
            else
            {
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.Clear();
                ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodeStages(range_entity_stages);
            }
        }
        private bool CanEntityStageRangeSelectInView(EntityStageRangeClickArgs e)
        {
            return IsGeomDisplaySelectionAllowed();
        }
        private ICommand _selectAllUnfilteredEntitiesCommand;
        public ICommand SelectAllUnfilteredEntitiesCommand
        {
            get
            {
                if (_selectAllUnfilteredEntitiesCommand == null)
                {
                    _selectAllUnfilteredEntitiesCommand = new RelayCommand(
                        args => OnSelectAllUnfilteredEntities(),
                        args => CanSelectAllUnfilteredEntities()
                        );
                }
                return _selectAllUnfilteredEntitiesCommand;
            }
        }
        /// <summary>
        /// Adds rather than replaces, so nodes already selected outside the unfiltered list stay
        /// selected.
        /// </summary>
        private void OnSelectAllUnfilteredEntities()
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodes(UnfilteredEntities.Select(x => x.GeomNode));
        }
        private bool CanSelectAllUnfilteredEntities()
        {
            return IsGeomDisplaySelectionAllowed();
        }
        private RelayCommand _deselectAllEntitiesCommand;
        public ICommand DeselectAllEntitiesCommand
        {
            get
            {
                if (_deselectAllEntitiesCommand == null)
                {
                    _deselectAllEntitiesCommand = new RelayCommand(
                        args => OnDeselectAllEntities(),
                        args => CanDeselectAllEntities()
                        );
                }
                return _deselectAllEntitiesCommand;
            }
        }
        /// <summary>
        /// Clears the entire staged selection, including node-stage entries and nodes not shown in
        /// the grid.
        /// </summary>
        private void OnDeselectAllEntities()
        {
            if(ActiveProjectViewContext == null)
            {
                return;
            }
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.Clear();
        }
        private bool CanDeselectAllEntities()
        {
            return IsGeomDisplaySelectionAllowed();
        }
        private RelayCommand _deselectAllUnfilteredEntitiesCommand;
        public ICommand DeselectAllUnfilteredEntitiesCommand
        {
            get
            {
                if (_deselectAllUnfilteredEntitiesCommand == null)
                {
                    _deselectAllUnfilteredEntitiesCommand = new RelayCommand(
                        args => OnDeselectAllUnfilteredEntities(),
                        args => CanDeselectAllUnfilteredEntities()
                        );
                }
                return _deselectAllUnfilteredEntitiesCommand;
            }
        }
        /// <summary>
        /// Removes only the listed rows' nodes; selections of other nodes and node-stage entries of
        /// nodes outside the list remain.
        /// </summary>
        private void OnDeselectAllUnfilteredEntities()
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.RemoveNodes(UnfilteredEntities.Select(x => x.GeomNode));
        }
        private bool CanDeselectAllUnfilteredEntities()
        {
            return IsGeomDisplaySelectionAllowed();
        }
        private ICommand _filterEntityCommand;
        public ICommand FilterEntityCommand
        {
            get
            {
                if (_filterEntityCommand == null)
                {
                    // No canExecute delegate is given, so filtering is never disabled.
                    _filterEntityCommand = new DelegateCommand<FilterEntityEventArgs>(
                        (e) => OnFilterEntity(e)
                        );
                }
                return _filterEntityCommand;
            }
        }
        /// <summary>
        /// Only ever sets IsFiltered to true; a row that passes both checks keeps whatever value
        /// the arguments arrived with. Example: with the stage option on, a row inactive in the
        /// current stage is hidden before the search result is consulted; a null row is left alone.
        /// </summary>
        private void OnFilterEntity(FilterEntityEventArgs e)
        {
            if (e.Entity == null)
            {
                return;
            }
            if (IsDisplayOnlyEntitiesActiveInCurrentStage)
            {
                if (!e.Entity.IsActiveInCurrentStage)
                {
                    e.IsFiltered = true;
                    return;
                }
            }
            if(!SearchEditor.ResultContainsNode(e.Entity.GeomNode))
            {
                e.IsFiltered = true;
                return;
            }
        }

        /// <summary>
        /// Keeps each row's EntityStages aligned index-for-index with the project's Stages. Example
        /// for Add: stages [A,B,C] gain X,Y at index 1, so every row inserts cells for X at 1 and Y
        /// at 2, giving [A,X,Y,B,C].
        /// </summary>
        private void OnStagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var new_stages = e.NewItems.OfType<Stage>();
                        int start_index = e.NewStartingIndex;
                        foreach (var entity in Entities)
                        {
                            // Restarted for each row because every row's cell list is indexed the
                            // same way as Stages.
                            int cur_index = start_index;
                            foreach (var st in new_stages)
                            {
                                EntityStageViewModel entity_stage = new EntityStageViewModel(entity, st);
                                entity.EntityStages.Insert(cur_index++, entity_stage);
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        int num_removed = e.OldItems.Count;
                        int start_index = e.OldStartingIndex;
                        foreach (var entity in Entities)
                        {
                            // RemoveAt(start_index) repeats because each removal shifts the next
                            // cell down into that slot. Example: removing 2 stages from index 1
                            // calls RemoveAt(1) twice.
                            for (int index = start_index; index < start_index + num_removed; ++index)
                            {
                                entity.EntityStages.RemoveAt(start_index);
                            }
                        }
                    }
                    break;
                // Replace, Move, Reset and any other action rebuild all rows instead of patching
                // them.
                case NotifyCollectionChangedAction.Reset:
                default:
                    {
                        UpdateEntities();
                    }
                    break;
            }
        }
        /// <summary>
        /// On the preview notification of Nodes, adds a row for each new node that is neither
        /// preview-role nor hidden from the visibility tree. Other actions do nothing here;
        /// removals and resets rebuild rows in OnGeomGraphNodesCollectionChanged.
        /// </summary>
        private void OnGeomGraphNodesPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    IEnumerable<GeometryNode> preview_nodes = e.NewItems.OfType<GeometryNode>();
                    foreach (var n in preview_nodes)
                    {
                        if (!CAD3DGraph.IsPreviewRole(n.Role))
                        {
                            if (!n.hide_from_visibility_tree)
                            {
                                Entities.Add(new EntityViewModel(this, n));
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:

                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// On Add, for each new ordinary node, removes the rows of the parent nodes of its
        /// ParentOperation, so inputs consumed by an operation drop off the list. Nodes produced by
        /// property-applicator, borehole, section-by-plane and bounding-curve operations are
        /// skipped, so their inputs keep their rows.
        /// </summary>
        private void OnGeomGraphNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    IEnumerable<GeometryNode> new_nodes = e.NewItems.OfType<GeometryNode>();
                    foreach ( GeometryNode n in new_nodes)
                    {
                        if (CAD3DGraph.IsPreviewRole(n.Role))
                        {
                            continue;
                        }
                        if (n.hide_from_visibility_tree)
                        {
                            continue;
                        }
                        if (n.ParentOperation is PropertyApplicatorNode)
                        {
                            continue;
                        }
                        if (n.ParentOperation is BoreholeApplicationNode)
                        {
                            continue;
                        }
                        if (n.ParentOperation is SectionGeomByPlaneNode)
                        {
                            continue;
                        }
                        if (n.ParentOperation is ExtractBoundingCurveNode)
                        {
                            continue;
                        }
                        // Copied into a list so the parent enumeration is finished before Entities
                        // is modified.
                        List<GeometryNode> parent_geomnode_list = new List<GeometryNode>();
                        if (n.ParentOperation != null && n.ParentOperation.Parents != null)
                        {
                            foreach (GeometryNode gn in n.ParentOperation.Parents)
                            {
                                parent_geomnode_list.Add(gn);
                            }
                        }
                        foreach (GeometryNode parent in parent_geomnode_list)
                        {
                            if (parent != null)
                            {
                                GeometryNode parent_gn = parent;
                                string entity_id = EntityViewModel.GetIDFromGeometryNode(parent_gn);
                                // Parents without an ID or without a row are skipped; removing a
                                // row also drops its ID through OnEntitiesCollectionChanged.
                                if (entity_id != null)
                                {
                                    if (EntitiesByID.ContainsKey(entity_id))
                                    {
                                        Entities.Remove(EntitiesByID[entity_id]);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    var old_nodes = e.OldItems.OfType<GeometryNode>();
                    // All returns true for an empty sequence, so a Remove with no GeometryNode
                    // items, or with only preview-role nodes, causes no rebuild.
                    bool old_all_preview = old_nodes.All(node => CAD3DGraph.IsPreviewRole(node.Role));
                    if(!old_all_preview)
                    {
                        UpdateEntities();
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        UpdateEntities();
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Relays the context's stage change as this view model's CurrentStage change, then calls
        /// Refresh on the staged selection, since which node-stage selections the display shows
        /// depends on CurrentStage.
        /// </summary>
        private void OnActiveProjectCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "CurrentStage")
            {
                RaisePropertyChanged("CurrentStage", e.OldValue, e.NewValue);
                ActiveProjectViewContext?.CADProject.GeomGraph.GeometryStagedSelection.Refresh();
            }
        }
        /// <summary>
        /// When nodes leave the display's active node list, drops them from the staged selection;
        /// Reset clears it. The suppression flag makes OnSelectionChangedHandleGeometryDisplay
        /// return early, so the change is not pushed back to the display control it came from.
        /// </summary>
        private void OnPreviewActiveNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Remove:
                    {
                        BeginSuppressGeometryDisplayUpdate();
                        IEnumerable<GeometryNode> preview_old_nodes = e.OldItems.OfType<GeometryNode>();
                        ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.RemoveNodes(preview_old_nodes);
                        EndSuppressGeometryDisplayUpdate();
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        BeginSuppressGeometryDisplayUpdate();
                        ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.Clear();
                        EndSuppressGeometryDisplayUpdate();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Counterpart for additions: nodes added to or replaced into the active node list join the
        /// staged selection, again with display updates suppressed. Remove and Reset are handled by
        /// the preview handler above.
        /// </summary>
        private void OnActiveNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ActiveProjectViewContext == null)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    {
                        BeginSuppressGeometryDisplayUpdate();
                        IEnumerable<GeometryNode> new_nodes = e.NewItems.OfType<GeometryNode>();
                        ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.AddNodes(new_nodes);
                        EndSuppressGeometryDisplayUpdate();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Copies staged-selection changes into the display control's selection. Whole-node changes
        /// always apply; (node, stage) changes apply only when their stage is CurrentStage.
        /// Example: selecting a node's stage-2 cell while CurrentStage is stage 1 highlights
        /// nothing in the display.
        /// </summary>
        private void OnSelectionChangedHandleGeometryDisplay(object sender, NodeStageSelectionChangedEventArgs e)
        {
            if (IsSuppressGeometryDisplayUpdate)
            {
                return;
            }
            // No viewport layout means there is no display to update.
            if (ActiveProjectViewContext?.ViewportLayout == null)
            {
                return;
            }
            // Suppresses the staged selection's own events and modifications while the display is
            // updated, so display callbacks cannot feed changes back into it. The matching End
            // calls run in reverse order after the switch.
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.BeginSuppressSelectionChanged();
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.BeginSuppressModification();
            switch (e.Action)
            {
                case NodeStageSelectionChangedAction.Add:
                    {
                        if (e.ChangedNodes != null)
                        {
                            foreach (CAD3DNode n in e.ChangedNodes)
                            {
                                AddNodeToGeomDisplaySelection(n);
                            }
                        }
                        if (e.ChangedNodeStages != null)
                        {
                            foreach (Tuple<CAD3DNode, Stage> changed_entity_stage in e.ChangedNodeStages)
                            {
                                if (CurrentStage == changed_entity_stage.Item2)
                                {
                                    AddNodeToGeomDisplaySelection(changed_entity_stage.Item1);
                                }
                            }
                        }
                    }
                    break;
                case NodeStageSelectionChangedAction.Remove:
                    {
                        if (e.ChangedNodes != null)
                        {
                            foreach (CAD3DNode n in e.ChangedNodes)
                            {
                                RemoveNodeFromGeomDisplaySelection(n);
                            }
                        }
                        if (e.ChangedNodeStages != null)
                        {
                            foreach (Tuple<CAD3DNode, Stage> changed_entity_stage in e.ChangedNodeStages)
                            {
                                if (CurrentStage == changed_entity_stage.Item2)
                                {
                                    RemoveNodeFromGeomDisplaySelection(changed_entity_stage.Item1);
                                }
                            }
                        }
                    }
                    break;
                case NodeStageSelectionChangedAction.Clear:
                    {
                        ClearGeomDisplaySelection();
                    }
                    break;
                // Reset first clears the display selection, then re-adds the nodes and the
                // current-stage node stages carried by the event.
                case NodeStageSelectionChangedAction.Reset:
                    {
                        ClearGeomDisplaySelection();
                        if (e.ChangedNodes != null)
                        {
                            foreach (CAD3DNode n in e.ChangedNodes)
                            {
                                AddNodeToGeomDisplaySelection(n);
                            }
                        }
                        if (e.ChangedNodeStages != null)
                        {
                            foreach (Tuple<CAD3DNode, Stage> changed_node_stage in e.ChangedNodeStages)
                            {
                                if (CurrentStage == changed_node_stage.Item2)
                                {
                                    AddNodeToGeomDisplaySelection(changed_node_stage.Item1);
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.EndSuppressModification();
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.EndSuppressSelectionChanged();
        }
        /// <summary>
        /// Tracks what the applied-property editor depends on: role changes of selected nodes and
        /// AppliedProperty changes of their stage cells. Each handler is removed before being
        /// added, so a node selected twice is not subscribed twice. After the switch the editor
        /// state is recomputed from the whole selection.
        /// </summary>
        private void OnSelectionChangedHandleAppliedPropertyEdit(object sender, NodeStageSelectionChangedEventArgs e)
        {
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.BeginSuppressSelectionChanged();
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.BeginSuppressModification();
            switch (e.Action)
            {
                case NodeStageSelectionChangedAction.Add:
                    {
                        if (e.ChangedNodes != null)
                        {
                            foreach (CAD3DNode n in e.ChangedNodes)
                            {
                                //remove in case double add
                                n.PropertyChangedExtended -= OnSelectedEntityRoleChanged;
                                n.PropertyChangedExtended += OnSelectedEntityRoleChanged;
                                // A whole-node selection subscribes to every stage cell of that
                                // node's row; nodes without a row are skipped.
                                EntityViewModel entity = GetEntityByEntityID(EntityViewModel.GetIDFromGeometryNode(n as GeometryNode));
                                if (entity != null)
                                {
                                    foreach (EntityStageViewModel entity_stage in entity.EntityStages)
                                    {
                                        entity_stage.PropertyChangedExtended -= OnSelectedEntityStageAppliedPropertyChanged;
                                        entity_stage.PropertyChangedExtended += OnSelectedEntityStageAppliedPropertyChanged;
                                    }
                                }
                            }
                        }
                        if (e.ChangedNodeStages != null)
                        {
                            foreach (Tuple<CAD3DNode, Stage> changed_entity_stage in e.ChangedNodeStages)
                            {
                                changed_entity_stage.Item1.PropertyChangedExtended -= OnSelectedEntityRoleChanged;
                                changed_entity_stage.Item1.PropertyChangedExtended += OnSelectedEntityRoleChanged;
                                string entity_id = EntityViewModel.GetIDFromGeometryNode(changed_entity_stage.Item1 as GeometryNode);
                                // The stage cell is looked up in EntityStagesByID by an ID built
                                // from the entity ID and the stage.
                                string entity_stage_id = EntityStageViewModel.GetIDFromEntityIDAndStage(entity_id, changed_entity_stage.Item2);
                                EntityStageViewModel entity_stage = GetEntityStageByEntityStageID(entity_stage_id);
                                entity_stage.PropertyChangedExtended -= OnSelectedEntityStageAppliedPropertyChanged;
                                entity_stage.PropertyChangedExtended += OnSelectedEntityStageAppliedPropertyChanged;
                            }
                        }
                    }
                    break;
                case NodeStageSelectionChangedAction.Remove:
                    {
                        if (e.ChangedNodes != null)
                        {
                            foreach (CAD3DNode n in e.ChangedNodes)
                            {
                                n.PropertyChangedExtended -= OnSelectedEntityRoleChanged;
                                EntityViewModel entity = GetEntityByEntityID(EntityViewModel.GetIDFromGeometryNode(n as GeometryNode));
                                if (entity != null)
                                {
                                    foreach (EntityStageViewModel entity_stage in entity.EntityStages)
                                    {
                                        entity_stage.PropertyChangedExtended -= OnSelectedEntityStageAppliedPropertyChanged;
                                    }
                                }
                            }
                        }
                        if (e.ChangedNodeStages != null)
                        {
                            foreach (Tuple<CAD3DNode, Stage> changed_entity_stage in e.ChangedNodeStages)
                            {
                                changed_entity_stage.Item1.PropertyChangedExtended -= OnSelectedEntityRoleChanged;
                                string entity_id = EntityViewModel.GetIDFromGeometryNode(changed_entity_stage.Item1 as GeometryNode);
                                string entity_stage_id = EntityStageViewModel.GetIDFromEntityIDAndStage(entity_id, changed_entity_stage.Item2);
                                GetEntityStageByEntityStageID(entity_stage_id).PropertyChangedExtended -= OnSelectedEntityStageAppliedPropertyChanged;
                            }
                        }
                    }
                    break;
                case NodeStageSelectionChangedAction.Clear:
                    {
                        // Clear unsubscribes everything the event lists, mirroring the Remove
                        // branch; stage cells not found in EntityStagesByID are skipped.
                        foreach (CAD3DNode n in e.ChangedNodes)
                        {
                            n.PropertyChangedExtended -= OnSelectedEntityRoleChanged;
                            EntityViewModel entity = GetEntityByEntityID(EntityViewModel.GetIDFromGeometryNode(n as GeometryNode));
                            if (entity != null)
                            {
                                foreach (EntityStageViewModel entity_stage in entity.EntityStages)
                                {
                                    entity_stage.PropertyChangedExtended -= OnSelectedEntityStageAppliedPropertyChanged;
                                }
                            }
                        }
                        foreach (Tuple<CAD3DNode, Stage> changed_entity_stage in e.ChangedNodeStages)
                        {
                            changed_entity_stage.Item1.PropertyChangedExtended -= OnSelectedEntityRoleChanged;
                            string entity_id = EntityViewModel.GetIDFromGeometryNode(changed_entity_stage.Item1 as GeometryNode);
                            string entity_stage_id = EntityStageViewModel.GetIDFromEntityIDAndStage(entity_id, changed_entity_stage.Item2);
                            EntityStageViewModel entity_stage = GetEntityStageByEntityStageID(entity_stage_id);
                            if (entity_stage != null)
                            {
                                entity_stage.PropertyChangedExtended -= OnSelectedEntityStageAppliedPropertyChanged;
                            }
                        }
                    }
                    break;
                // No subscription change on Reset; only the recomputation after the switch runs.
                case NodeStageSelectionChangedAction.Reset:
                    {

                    }
                    break;
                default:
                    break;
            }
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.EndSuppressModification();
            ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.EndSuppressSelectionChanged();
            UpdatePossibleAppliedPropertiesOfSelection();
            UpdateIsEnabledAppliedPropertyOfSelectionEdit();
        }
        /// <summary>
        /// Acts only when Role really changed; the old and new values are compared as object
        /// references.
        /// </summary>
        private void OnSelectedEntityRoleChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "Role")
            {
                if (e.OldValue == e.NewValue)
                {
                    return;
                }
                UpdatePossibleAppliedPropertiesOfSelection();
                UpdateIsEnabledAppliedPropertyOfSelectionEdit();
            }
        }
        /// <summary>
        /// Same reference check for a stage cell's AppliedProperty; a real change may alter both
        /// the offered properties and whether the editor is enabled.
        /// </summary>
        private void OnSelectedEntityStageAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "AppliedProperty")
            {
                if (e.OldValue == e.NewValue)
                {
                    return;
                }
                UpdatePossibleAppliedPropertiesOfSelection();
                UpdateIsEnabledAppliedPropertyOfSelectionEdit();
            }
        }
        /// <summary>
        /// Library additions or removals can change which properties are offered, but not whether
        /// the selection is editable, so only the offered list is recomputed.
        /// </summary>
        private void OnPropertyLibraryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePossibleAppliedPropertiesOfSelection();
        }
        /// <summary>
        /// Rebuilds the rows from scratch: clears both dictionaries, clears Entities (whose Reset
        /// re-indexes an empty list), then adds one row per node, each Add registering its ID. With
        /// no context or no project the list is left empty.
        /// </summary>
        private void UpdateEntities()
        {
            ClearEntitiesFromDict();
            this.EntityStagesByID.Clear();
            this.Entities.Clear();
            if (ActiveProjectViewContext?.CADProject != null)
            {
                IEnumerable<GeometryNode> geometry_nodes;
                if (IsShowAllGeomGraphNodes)
                {
                    geometry_nodes = ActiveProjectViewContext.CADProject.GeomGraph.GeometryNodeEnumerator;
                }
                else
                {
                    geometry_nodes = ActiveProjectViewContext.CADProject.GeomGraph.getModelLeaves();
                }
                foreach (GeometryNode gn in geometry_nodes)
                {
                    this.Entities.Add(new EntityViewModel(this, gn));
                }
            }
        }
        protected virtual void UpdateAppliedPropertyOfSelection(bool allNodesHaveSameType, bool allNodesHaveSameProperty, PropertyData commonProperty)
        { }
        /// <summary>
        /// Called after every context switch, selection change, role change, applied-property
        /// change and library change; does nothing in this class.
        /// </summary>
        protected virtual void UpdatePossibleAppliedPropertiesOfSelection()
        {
        }
        /// <summary>
        /// Enables the editor only when the selection is non-empty and every fully or partially
        /// selected node qualifies: a Geology or excavation-role GeometryNode must be closed, any
        /// other GeometryNode must be a BoundaryApplicationGeometryNode, and a non-GeometryNode
        /// disables it. Example: one closed Geology node plus one open excavation node gives false;
        /// the loop stops at the first failing node.
        /// </summary>
        private void UpdateIsEnabledAppliedPropertyOfSelectionEdit()
        {
            bool is_enabled = false;
            var selection = ActiveProjectViewContext?.CADProject.GeomGraph.GeometryStagedSelection;
            if (selection != null && selection.Any())
            {
                is_enabled = true;
                foreach (CAD3DNode n in selection.GetFullyAndPartiallySelectedNodes())
                {
                    GeometryNode geomNode = n as GeometryNode;
                    if (geomNode != null)
                    {
                        if (geomNode.Role == "Geology" || geomNode.Role == CAD3DGraph.EXCAVATION_ROLE)
                        {
                            if (!geomNode.IsClosed)
                            {
                                is_enabled = false;
                            }
                        }
                        else if (!(geomNode is BoundaryApplicationGeometryNode))
                        {
                            is_enabled = false;
                        }
                    }
                    else
                    {
                        is_enabled = false;
                    }
                    if (!is_enabled)
                    {
                        break;
                    }
                }
            }
            IsEnabledAppliedPropertyofSelectionEdit = is_enabled;
        }
        /// <summary>
        /// Returns true with commonProperty set when every selected (node, stage) pair carries the
        /// same PropertyData, and true with null for an empty or missing selection. A GeometryNode
        /// contributes its AppliedProperties entry for that stage; any other node contributes
        /// MultipleAppliedPropertyPicker.OP_DATA. The first pair seeds the reference value, each
        /// pair is compared to it with !=, and the first mismatch returns false with commonProperty
        /// null. Example: stages 1 and 2 both applying P give true and P; P and Q give false.
        /// </summary>
        protected bool TryGetCommonAppliedPropertyOfSelection(out PropertyData commonProperty)
        {
            bool hasCommonValue = true;
            commonProperty = null;
            var selection = ActiveProjectViewContext?.CADProject.GeomGraph.GeometryStagedSelection;
            if (selection != null && selection.Any())
            {
                bool hasPreviousValue = false;
                PropertyData previousProperty = null;
                foreach (var newSelectedNodeStage in ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.GetAllSelectedNodeStages())
                {
                    bool hasValue = false;
                    PropertyData entityProperty;
                    GeometryNode geomNode = newSelectedNodeStage.Item1 as GeometryNode;
                    if (geomNode != null)
                    {
                        hasValue = true;
                        entityProperty = geomNode.AppliedProperties[newSelectedNodeStage.Item2];
                    }
                    else
                    {
                        hasValue = true;
                        entityProperty = MultipleAppliedPropertyPicker.OP_DATA;
                    }
                    if (hasValue && !hasPreviousValue)
                    {
                        previousProperty = entityProperty;
                        hasPreviousValue = true;
                    }
                    if (hasValue || entityProperty == null || ActiveProjectViewContext.CADProject.KeyedPropertyLibrary.Contains(entityProperty))
                    {
                        if (entityProperty != previousProperty)
                        {
                            hasCommonValue = false;
                            break;
                        }
                    }
                }
                if (hasCommonValue)
                {
                    commonProperty = previousProperty;
                }
            }
            return hasCommonValue;
        }
        /// <summary>
        /// Kept in step with Entities by OnEntitiesCollectionChanged; writes use the indexer, so a
        /// duplicate ID keeps the last row added.
        /// </summary>
        private Dictionary<string, EntityViewModel> EntitiesByID { get; }
        public void AddEntitiesToDict(IEnumerable<EntityViewModel> newEntities)
        {
            foreach (EntityViewModel entity in newEntities)
            {
                EntitiesByID[entity.ID] = entity;
            }
        }
        /// <summary>
        /// Removing an ID that is not present does nothing.
        /// </summary>
        public void RemoveEntitiesFromDict(IEnumerable<EntityViewModel> oldEntities)
        {
            foreach (EntityViewModel entity in oldEntities)
            {
                EntitiesByID.Remove(entity.ID);
            }
        }
        /// <summary>
        /// Returns null for unknown IDs; id must not be null, since Dictionary rejects null keys
        /// with ArgumentNullException.
        /// </summary>
        public EntityViewModel GetEntityByEntityID(string id)
        {
            if (EntitiesByID.ContainsKey(id))
            {
                return EntitiesByID[id];
            }
            return null;
        }
        public void ClearEntitiesFromDict()
        {
            EntitiesByID.Clear();
        }
        /// <summary>
        /// Maps stage-cell IDs, as built by EntityStageViewModel.GetIDFromEntityIDAndStage, to
        /// cells. Its public add, remove and reset methods let callers outside this class register
        /// cells; UpdateEntities clears it along with the rows.
        /// </summary>
        private Dictionary<string, EntityStageViewModel> EntityStagesByID { get; }
        public void AddEntityStagesToDict(IEnumerable<EntityStageViewModel> newEntityStages)
        {
            foreach (var entity_stage in newEntityStages)
            {
                EntityStagesByID[entity_stage.ID] = entity_stage;
            }
        }
        public void RemoveEntityStagesFromDict(IEnumerable<EntityStageViewModel> oldEntityStages)
        {
            foreach (var entity_stage in oldEntityStages)
            {
                EntityStagesByID.Remove(entity_stage.ID);
            }
        }
        public void ResetEntityStagesDict()
        {
            EntityStagesByID.Clear();
        }
        /// <summary>
        /// Returns null for unknown IDs; as with rows, a null id throws ArgumentNullException.
        /// </summary>
        public EntityStageViewModel GetEntityStageByEntityStageID(string id)
        {
            if (EntityStagesByID.ContainsKey(id))
            {
                return EntityStagesByID[id];
            }
            return null;
        }
        /// <summary>
        /// Set around staged-selection edits that originate in the display's active node list;
        /// while true, selection changes are not copied back to the display. It is a plain flag,
        /// not a counter, so nested Begin/End pairs would clear it at the first End.
        /// </summary>
        public bool IsSuppressGeometryDisplayUpdate { get; protected set; }
        public void BeginSuppressGeometryDisplayUpdate()
        {
            IsSuppressGeometryDisplayUpdate = true;
        }
        public void EndSuppressGeometryDisplayUpdate()
        {
            IsSuppressGeometryDisplayUpdate = false;
        }
        /// <summary>
        /// Same Begin/End flag shape as the geometry-display flag; nothing in this class reads it.
        /// </summary>
        public bool IsSuppressHandleApplyPropertyToSelection { get; protected set; }
        public void BeginSuppressHandleApplyPropertyToSelection()
        {
            IsSuppressHandleApplyPropertyToSelection = true;
        }
        public void EndSuppressHandleApplyPropertyToSelection()
        {
            IsSuppressHandleApplyPropertyToSelection = false;
        }
        /// <summary>
        /// Passes this view model as the source argument of the display selection calls; does
        /// nothing without a context.
        /// </summary>
        private void AddNodeToGeomDisplaySelection(CAD3DNode node)
        {
            ActiveProjectViewContext?.CADProject.GeomGraph.GeometryDisplayControl.addNodeToSelection(node, this);
        }
        private void RemoveNodeFromGeomDisplaySelection(CAD3DNode node)
        {
            ActiveProjectViewContext?.CADProject.GeomGraph.GeometryDisplayControl.removeNodeFromSelection(node, this);
        }
        private void ClearGeomDisplaySelection()
        {
            ActiveProjectViewContext?.CADProject.GeomGraph.GeometryDisplayControl.ClearSelection(this);
        }
        /// <summary>
        /// Gate for all selection commands; false with no context or when the display's
        /// entity-level filter includes HideModelNode.
        /// </summary>
        private bool IsGeomDisplaySelectionAllowed()
        {
            return ActiveProjectViewContext != null && !ActiveProjectViewContext.CADProject.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.HideModelNode);
        }
    }
}
