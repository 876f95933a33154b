/*
 * Backs a visibility tool panel for the active CAD document. It follows the workspace's active
 * document view, moves its event subscriptions from the old project, geometry graph, view context
 * and document view model to the new ones, and re-raises property changes so bound lists rebuild.
 * Four lists are built on demand in getters: the model leaves plus preview geometry, per-node grid
 * view models cached by node UID, leaves bucketed by their grouping in the current stage, and
 * selection groups cached until a group is added or removed. Selection flows both ways: choosing
 * groups in the panel selects their nodes in the display control, and any display selection change
 * clears the panel's group flags. Two flags stop each side from reacting to the other. Graph
 * suppressed-action begin and end signals are counted so that refreshes wait until the outermost
 * batch ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;

using GeneralLib;
using LORRAVIA.StageFactors;
using LORRAVIA.UserInterface;

namespace LORRAVIA 
{
    /// <summary>
    /// Tool panel view model that stays bound to whichever CADDocumentViewModel is active and
    /// exposes the node, group and selection-group lists the visibility views bind to.
    /// </summary>
    public class VisibilityViewModel : ToolViewModel
    {
        public event EventHandler RefreshGroupGrid;
        /// <summary>
        /// Raised by the UpdateSelectedItems command; the constructor attaches the handler that
        /// pushes the checked selection groups into the display selection.
        /// </summary>
        public EventHandler<SelectionTreeViewModel> SelectedGroupsChanged;

        /// <summary>
        /// Set while _on_selection_changed clears the group flags; any call into the
        /// SelectedGroupsChanged handler during that time returns at once.
        /// </summary>
        private bool _pause_on_selection_groups_changed_response = false;

        /// <summary>
        /// Set while the SelectedGroupsChanged handler selects groups, so that the display
        /// SelectionChanged events this causes do not clear the IsSelected flags being applied.
        /// </summary>
        private bool _pause_on_selection_changed_event_responses = false;

        /// <summary>
        /// Depth of nested suppressed-action batches on the graph. For example, two begin signals
        /// raise it to 2; the first end brings it to 1 with no refresh, and the second brings it to
        /// 0 and triggers UpdateViewModelData.
        /// </summary>
        protected int ignoreUpdateCount = 0;

        /// <summary>
        /// Shared empty result returned by VizData when there is nothing to show, so no list is
        /// allocated in that case.
        /// </summary>
        static IReadOnlyList<CAD3DNode> EMPTY_VIZDATA = new List<CAD3DNode>();

        /// <summary>
        /// Subscribes to workspace events first; the graph, context and view-model subscriptions
        /// are only made later in OnActiveDocumentViewChanged once a document view becomes active.
        /// </summary>
        public VisibilityViewModel(Workspace ws, IPropertyGroupViewModel pg) : base("Visibility")
        {
            _workspace = ws;

            _workspace.PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;
            _workspace.ProjectRemoved += OnRemoveProjectFromWorkspace;

            _PropertyGroupDescriptor = pg;

            // Applies the panel's group choice: it selects every group whose IsSelected flag is
            // set, and with SET behaviour the display selection is cleared first.
            this.SelectedGroupsChanged += (a, _) => {
                if (_pause_on_selection_groups_changed_response)
                {
                    return;
                }

                _pause_on_selection_changed_event_responses = true;

                // Only a plain (SET) selection replaces the current one; with no view context or
                // selection object the current selection is kept and the chosen groups are added to it.
                if ((this.CADViewModel?.CADProjectViewContext?.ViewportLayout?.Selection?.get_selection_behaviour() ?? SelectionBehaviour.COMPONENT) == SelectionBehaviour.SET)
                {
                    this.CADViewModel?.CADProj?.GeomGraph?.GeometryDisplayControl?.ClearSelection(this);
                }

                // Each select_group call passes this object as the source of the selection, and
                // these calls happen while the pause flag is set.
                this.SelectionGroups.Where(g => g.IsSelected).ForEach(g => g.select_group());

                // The flag is reset only after every group has been selected. An exception in
                // select_group would leave it set and block later clearing.
                _pause_on_selection_changed_event_responses = false;
            };
        }

        /// <summary>
        /// Reacts only to ActiveDocumentView changes. It snapshots the old view model chain,
        /// switches CADViewModel, then moves each subscription level only when that object actually
        /// changed, always detaching from the old one before attaching to the new.
        /// </summary>
        protected void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName != nameof(Workspace.ActiveDocumentView))
                return;

            var oldVM = this.CADViewModel;
            var oldProj = oldVM?.CADProj;
            var oldGraph = oldProj?.GeomGraph;
            var oldContext = oldVM?.CADProjectViewContext;

            // Drops the cached selection groups on every active-view change, even when the view
            // model stays the same, so the next read rebuilds them from the current graph.
            _selection_groups = null;

            if (_workspace.ActiveDocumentView == null)
            {
                this.CADViewModel = null;
            }
            else
            {
                // A view that is not a CADDocumentViewModel yields null here, which the panel
                // treats like having no document.
                this.CADViewModel = _workspace.ActiveDocumentView as CADDocumentViewModel;
            }

            var newProj = this.CADViewModel?.CADProj;
            var newGraph = newProj?.GeomGraph;
            var newContext = this.CADViewModel?.CADProjectViewContext;


            if (oldProj != newProj)
            {
                // Only projects that are PropertyChangedRaisers can report title changes; other
                // project types are simply not followed.
                if (oldProj is PropertyChangedRaiser oldProjPCR)
                {
                    oldProjPCR.PropertyChangedExtended -= OnProjectPropertyChanged;
                }
                if (newProj is PropertyChangedRaiser newProjPCR)
                {
                    newProjPCR.PropertyChangedExtended += OnProjectPropertyChanged;
                }
            }
            if (oldGraph != newGraph)
            {
                if (oldGraph != null)
                {
                    oldGraph.NodeChildrenChanged -= OnNodeChildrenChanged;
                    // Both handlers listen to the same graph event and each filters by property
                    // name, so begin and end signals are told apart inside the handlers.
                    oldGraph.PropertyChangedExtended -= OnBeginSuppressedActions;
                    oldGraph.PropertyChangedExtended -= OnEndSuppressedActions;

                    // Preview geometry is part of VizData, so finalizing a preview list must
                    // trigger a refresh.
                    oldGraph.TemporaryGeom.CurrentPreviewList.CollectionFinalized -= OnTempGeometryPreviewFinalized;

                    oldGraph.GeometryDisplayControl.SelectionGroupAdded -= _on_selection_group_added;
                    oldGraph.GeometryDisplayControl.SelectionGroupRemoved -= _on_selection_group_removed;
                    oldGraph.GeometryDisplayControl.SelectionChanged -= _on_selection_changed;
                }
                if (newGraph != null)
                {
                    newGraph.NodeChildrenChanged += OnNodeChildrenChanged;
                    newGraph.PropertyChangedExtended += OnBeginSuppressedActions;
                    newGraph.PropertyChangedExtended += OnEndSuppressedActions;

                    newGraph.TemporaryGeom.CurrentPreviewList.CollectionFinalized += OnTempGeometryPreviewFinalized;

                    newGraph.GeometryDisplayControl.SelectionGroupAdded += _on_selection_group_added;
                    newGraph.GeometryDisplayControl.SelectionGroupRemoved += _on_selection_group_removed;
                    newGraph.GeometryDisplayControl.SelectionChanged += _on_selection_changed;
                }
            }
            if (oldContext != newContext)
            {
                if (oldContext != null)
                {
                    oldContext.PropertyChanged -= OnProjectViewContextPropertyChanged;
                    oldContext.NodeGroupingChanged -= OnProjectViewContextSignalsGroupingChanged;
                }
                if (newContext != null)
                {
                    newContext.PropertyChanged += OnProjectViewContextPropertyChanged;
                    newContext.NodeGroupingChanged += OnProjectViewContextSignalsGroupingChanged;
                }
            }
            if (oldVM != this.CADViewModel)
            {
                if (oldVM != null)
                {
                    oldVM.GeometryViewsCollectionChanged -= OnGeometryViewsCollectionChanged;
                    oldVM.GeometryViewsCollectionFinalized -= OnGeometryViewsCollectionFinalized;
                    // The stage-change hook lives on the old view model's context and is removed
                    // before that view model is released.
                    oldVM.CADProjectViewContext.PropertyChangedExtended1 -= OnCurrentStageOrSRFChanged1;
                }
                if (this.CADViewModel != null)
                {
                    this.CADViewModel.GeometryViewsCollectionChanged += OnGeometryViewsCollectionChanged;
                    this.CADViewModel.GeometryViewsCollectionFinalized += OnGeometryViewsCollectionFinalized;
                    this.CADViewModel.CADProjectViewContext.PropertyChangedExtended1 += OnCurrentStageOrSRFChanged1;
                }

                // Only a change of document view model refreshes bindings here; a change limited
                // to the graph or context below the same view model does not raise these.
                this.RaisePropertyChanged(nameof(VizProjName));
                this.RaisePropertyChanged(nameof(GroupGridViewModel));
                this.RaisePropertyChanged(nameof(VizDataGroupView));
                // Raised by literal name because no member with this name is declared in this
                // class.
                this.RaisePropertyChanged("ActiveNodeList");
                this.RaisePropertyChanged(nameof(VizData));
                this.RaisePropertyChanged(nameof(SelectionGroups));
            }
        }

        /// <summary>
        /// Any change to the display selection, from the viewport or elsewhere, unchecks every
        /// selection group in the panel unless the change came from this panel's own group
        /// selection.
        /// </summary>
        private void _on_selection_changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_pause_on_selection_changed_event_responses)
            {
                return;
            }

            _pause_on_selection_groups_changed_response = true;

            // Reading SelectionGroups here may build the cache if it is empty; the flags are
            // cleared on the cached models the view is bound to.
            foreach (var s in this.SelectionGroups)
            {
                s.IsSelected = false;
            }

            _pause_on_selection_groups_changed_response = false;
        }

        /// <summary>
        /// Group added or removed in the display control: the cache is invalidated and the property
        /// raised so the list is rebuilt on the next read.
        /// </summary>
        private void _on_selection_group_added(object sender, ActivePieces.SelectionGroup e)
        {
            _selection_groups = null;
            this.RaisePropertyChanged(nameof(this.SelectionGroups));
        }

        private void _on_selection_group_removed(object sender, ActivePieces.SelectionGroup e)
        {
            _selection_groups = null;
            this.RaisePropertyChanged(nameof(this.SelectionGroups));
        }

        /// <summary>
        /// An empty change set causes no refresh of the grouped tree.
        /// </summary>
        protected void OnProjectViewContextSignalsGroupingChanged(IEnumerable<GeometryNode> changedNodes)
        {
            if (changedNodes.Any())
            {
                this.RaisePropertyChanged(nameof(VizDataGroupView));
            }
        }

        /// <summary>
        /// The grouped tree buckets nodes by their grouping in the current stage, so a stage change
        /// alters every bucket.
        /// </summary>
        protected void OnProjectViewContextPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(CADProjectViewContext.CurrentStage))
            {
                this.RaisePropertyChanged(nameof(VizDataGroupView));
            }
        }

        /// <summary>
        /// Counts a suppressed-action begin from the graph; refreshes triggered elsewhere are held
        /// back while the count is above zero.
        /// </summary>
        protected void OnBeginSuppressedActions(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (sender is CAD3DGraph && args.PropertyName == nameof(CAD3DGraph.BeginSuppressedActions))
            {
                ++ignoreUpdateCount;
            }
        }

        /// <summary>
        /// Refreshes only when the outermost batch ends, so nested batches cause a single refresh.
        /// </summary>
        protected void OnEndSuppressedActions(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (sender is CAD3DGraph && args.PropertyName == nameof(CAD3DGraph.EndSuppressedActions))
            {
                --ignoreUpdateCount;

                if (ignoreUpdateCount == 0)
                {
                    UpdateViewModelData();
                }
            }
        }

        /// <summary>
        /// Preview list finalized: preview nodes appear in VizData, so every list is re-raised.
        /// </summary>
        protected void OnTempGeometryPreviewFinalized(object sender)
        {
            UpdateViewModelData();
        }

        private RelayCommand _GroupGridExpandAll;
        /// <summary>
        /// Created on first read and reused afterwards; executing it asks the main window to expand
        /// all rows of the group grid.
        /// </summary>
        public System.Windows.Input.ICommand GroupGridExpandAllCommand
        {
            get
            {
                if (_GroupGridExpandAll == null)
                {
                    _GroupGridExpandAll = new RelayCommand(_ => this.GroupGridExpandAll());
                }
                return _GroupGridExpandAll;
            }
        }

        /// <summary>
        /// Write-only: setting it true runs the main window's roles-tab handler, and setting it
        /// false does nothing.
        /// </summary>
        public bool RoleIsSelected
        {
            set
            {
                // The cast yields null when the main window is not a MainWindow3D, and the call is
                // then skipped.
                if (value)
                {
                    (System.Windows.Application.Current.MainWindow as MainWindow3D)?.visibilityRolesTabItem_Selected(null, null);
                }
            }
        }

        protected void GroupGridExpandAll()
        {
            (System.Windows.Application.Current.MainWindow as MainWindow3D)?.GroupGridExpandAll(null, null);
        }

        private RelayCommand _GroupGridCollapseAll;
        /// <summary>
        /// Created on first read and reused; executing it asks the main window to collapse all
        /// group grid rows.
        /// </summary>
        public System.Windows.Input.ICommand GroupGridCollapseAllCommand
        {
            get
            {
                if (_GroupGridCollapseAll == null)
                {
                    _GroupGridCollapseAll = new RelayCommand(_ => this.GroupGridCollapseAll());
                }
                return _GroupGridCollapseAll;
            }
        }
        protected void GroupGridCollapseAll()
        {
            (System.Windows.Application.Current.MainWindow as MainWindow3D)?.GroupGridCollapseAll(null, null);
        }

        /// <summary>
        /// Title of the active project for display, or "No Project" when there is no view model or
        /// project.
        /// </summary>
        public string VizProjName
        {
            get
            {
                var proj = "No Project";
                if (CADViewModel != null && CADViewModel.CADProj != null)
                {
                    proj = CADViewModel.CADProj.Title;
                    // WPF treats a single underscore in label text as an access-key marker, so
                    // each is doubled to show literally: "site_a" becomes "site__a".
                    proj = proj.Replace("_", "__");
                }
                return proj;
            }
        }

        /// <summary>
        /// Read each time it is requested: Multiple while Ctrl is held, Single otherwise. The
        /// UpdateSelectionMode command re-raises it so the view reads the current key state.
        /// </summary>
        public System.Windows.Controls.SelectionMode SelectionMode
        {
            get
            {
                return Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ? System.Windows.Controls.SelectionMode.Multiple : System.Windows.Controls.SelectionMode.Single;
            }
        }

        /// <summary>
        /// While true, the node list getters return empty results; UpdateViewModelData(true) uses
        /// this to make bound views drop their items before rebuilding.
        /// </summary>
        bool _recreatingNodeViewModels = false;

        ObservableCollection<SelectionTreeViewModel> _selection_groups = null;
        /// <summary>
        /// Wraps each selection group of the graph's display control in a SelectionTreeViewModel,
        /// in the order of selection_group_ids.
        /// </summary>
        public IReadOnlyList<SelectionTreeViewModel> SelectionGroups
        {
            get
            {
                var graph = this.CADViewModel?.CADProj?.GeomGraph;

                var active_pieces = graph?.GeometryDisplayControl;
                if (active_pieces == null)
                {
                    // A fresh empty list is returned and nothing is cached, so a later read builds
                    // the cache once a display control exists.
                    return new List<SelectionTreeViewModel>();
                }

                // Built once and reused until a group is added or removed or the active view
                // changes; the IsSelected flags live on these cached models.
                if(_selection_groups == null)
                {
                    _selection_groups = DevExpress.Mvvm.Native.EnumerableExtensions.ToObservableCollection(active_pieces.selection_group_ids
                        .Select(id => active_pieces.selection_group_by_id(id))
                        .Select(group => new SelectionTreeViewModel(graph, group)));
                }

                return _selection_groups;
            }
        }

        private ICommand _update_selected_items;
        /// <summary>
        /// Created once; executing it raises SelectedGroupsChanged with a null argument, and the
        /// constructor's handler then reads the groups' flags itself.
        /// </summary>
        public ICommand UpdateSelectedItems
        {
            get
            {
                return _update_selected_items ?? (
                    _update_selected_items = new RelayCommand((sender) =>
                    {
                        SelectedGroupsChanged?.Invoke(this, null);
                    }
                ));
            }
        }

        private ICommand _update_selection_mode;
        /// <summary>
        /// Executing it re-raises SelectionMode so bindings pick up the current Ctrl key state.
        /// </summary>
        public ICommand UpdateSelectionMode
        {
            get
            {
                return _update_selection_mode ?? (
                    _update_selection_mode = new RelayCommand((sender) =>
                    {
                        this.RaisePropertyChanged(nameof(SelectionMode));
                    }
                ));
            }
        }

        /// <summary>
        /// Ignores its parameter and asks SelectionCommands about the workspace's active project
        /// instead.
        /// </summary>
        public bool can_edit_selection_groups(object parameter)
        {
            return SelectionCommands.can_edit_selection_groups(new UICommandParameter { ActiveObject = _workspace.ActiveProject });
        }

        private ICommand _open_edit_selections_commands;
        /// <summary>
        /// Created once; executes the selection-group edit command on the active project and is
        /// enabled by can_edit_selection_groups.
        /// </summary>
        public ICommand OpenEditSelectionsCommand
        {
            get
            {
                return _open_edit_selections_commands ?? (
                    _open_edit_selections_commands = new RelayCommand((sender) =>
                    {
                        SelectionCommands.edit_selection_groups(new UICommandParameter { ActiveObject = _workspace.ActiveProject });
                    },
                    can_edit_selection_groups
                ));
            }
        }

        /// <summary>
        /// Ignores its parameter; decided by SelectionCommands for the active project.
        /// </summary>
        public bool can_add_selection_groups(object parameter)
        {
            return SelectionCommands.can_add_selection_groups(new UICommandParameter { ActiveObject = _workspace.ActiveProject });
        }

        private ICommand _add_selections_commands;
        /// <summary>
        /// Created once; adds a selection group to the active project and is enabled by
        /// can_add_selection_groups.
        /// </summary>
        public ICommand AddSelectionGroupCommand
        {
            get
            {
                return _add_selections_commands ?? (
                    _add_selections_commands = new RelayCommand((sender) =>
                    {
                        SelectionCommands.add_selection_groups(new UICommandParameter { ActiveObject = _workspace.ActiveProject });
                    },
                    can_add_selection_groups
                ));
            }
        }

        /// <summary>
        /// Model leaves of the active graph followed by the current preview items. It returns the
        /// shared empty list when there is no project or a rebuild is in progress.
        /// </summary>
        public IReadOnlyList<CAD3DNode> VizData
        {
            get
            {
                IReadOnlyList<CAD3DNode> visNodes = EMPTY_VIZDATA;
                if (!_recreatingNodeViewModels
                    && this.CADViewModel != null
                    && this.CADViewModel.CADProj != null)
                {
                    var newvisnodes = new List<CAD3DNode>(this.CADViewModel.CADProj.GeomGraph.getModelLeaves());
                    // Preview items are cast to CAD3DNode; an item of any other type would make
                    // the cast throw.
                    newvisnodes.AddRange(this.CADViewModel.CADProj.GeomGraph.TemporaryGeom.CurrentPreviewList.Cast<CAD3DNode>().ToList());
                    visNodes = newvisnodes;
                }

                return visNodes; 
            }
        }

        /// <summary>
        /// One grid model per model leaf that has a view in GeometryToViewedGeometry. Leaves
        /// without a view are left out of the list.
        /// </summary>
        public IReadOnlyList<GroupGridNodeViewModel> GroupGridViewModel
        {
            get
            {
                List<GroupGridNodeViewModel> nodeModelsList = new List<GroupGridNodeViewModel>();
                if (!_recreatingNodeViewModels
                    && this.CADViewModel != null
                    && this.CADViewModel.CADProj != null)
                {
                    foreach (GeometryNode node in this.CADViewModel.CADProj.GeomGraph.getModelLeaves())
                    {
                        GeometryNodeView gView;
                        if (this.CADViewModel.CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(node, out gView))
                        {
                            GroupGridNodeViewModel nodeModel;
                            // Models are reused by node UID, so row state survives refreshes.
                            // Entries leave the cache only when their view is removed or their
                            // project leaves the workspace, and detach is called then.
                            if (!_groupGridNodeViewModels.TryGetValue(node.UID, out nodeModel))
                            {
                                nodeModel = new GroupGridNodeViewModel
                                    (
                                        node,
                                        this.CADViewModel.CADProjectViewContext,
                                        this.CADViewModel.CADProjectViewContext,
                                        _PropertyGroupDescriptor
                                    );
                                _groupGridNodeViewModels.Add(node.UID, nodeModel);
                            }
                            nodeModelsList.Add(nodeModel);
                        }
                    }
                }

                return nodeModelsList;
            }
        }

        /// <summary>
        /// Buckets the active graph's model leaves into one tree entry per defined group, plus
        /// Ungrouped and Ungroupable. Only buckets that received at least one node are returned.
        /// </summary>
        public IReadOnlyList<GroupTreeViewModel> VizDataGroupView
        {
            get
            {
                List<GroupTreeViewModel> vm = new List<GroupTreeViewModel>();
                if (!_recreatingNodeViewModels)
                {
                    var leaves = this.CADViewModel?.CADProj?.GeomGraph?.getModelLeaves();
                    if (leaves != null && leaves.Any())
                    {
                        // Keyed by group GUID. The metadata dictionary holds the display name and
                        // colour for each key.
                        var groups = new Dictionary<string, List<GeometryNode>>();
                        var groupMetaData = new Dictionary<string, Tuple<string, Color>>();
                        if(this.CADViewModel.Proj.DefinedGroups != null)
                        {
                            foreach(var g in this.CADViewModel.Proj.DefinedGroups)
                            {
                                groups[g.GUID] = new List<GeometryNode>();
                                groupMetaData[g.GUID] = new Tuple<string, Color> (g.GroupName, g.GroupColour);
                            }
                        }
                        // The two extra buckets use their own key as display name: transparent for
                        // Ungrouped and black for Ungroupable.
                        groups[UngroupedKey] = new List<GeometryNode>();
                        groupMetaData[UngroupedKey] = new Tuple<string, Color>(UngroupedKey, Colors.Transparent);
                        groups[UngroupableKey] = new List<GeometryNode>();
                        groupMetaData[UngroupableKey] = new Tuple<string, Color>(UngroupableKey, Colors.Black);

                        foreach (var n in leaves)
                        {
                            if (n is GeometryNode node)
                            {
                                GeometryNodeView view;
                                // Leaves with no entry in GeometryToViewedGeometry fall into no
                                // bucket at all.
                                if (this.CADViewModel.CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(node, out view))
                                {
                                    // A groupable view goes to the group assigned for the current
                                    // stage, or to Ungrouped when none is assigned. Any other view
                                    // goes to Ungroupable.
                                    if (view is GroupableNodeView)
                                    {
                                        GroupModel groupModel = node.NodeGrouping[CADViewModel.CADProjectViewContext.CurrentStage];
                                        if (groupModel != null)
                                        {
                                            // The group's GUID must be one of the keys taken from
                                            // DefinedGroups above; a key not found there makes the
                                            // indexer throw.
                                            groups[groupModel.GUID].Add(node);
                                        }
                                        else
                                        {
                                            groups[UngroupedKey].Add(node);
                                        }
                                    }
                                    else
                                    {
                                        groups[UngroupableKey].Add(node);
                                    }
                                }
                            }
                        }

                        foreach (var group in groups)
                        {
                            // Empty buckets are skipped; for example, with no Ungroupable nodes
                            // that entry does not appear.
                            if (group.Value.Any())
                            {
                                var container = groupMetaData[group.Key];
                                vm.Add(new GroupTreeViewModel(container.Item1, container.Item2, group.Value));
                            }
                        }
                    }
                }

                return vm;
            }
        }

        /// <summary>
        /// Re-raises all four list properties so bindings read them again; it does not itself
        /// invalidate the selection-group cache.
        /// </summary>
        public void UpdateViewModelData()
        {
            RaisePropertyChanged(nameof(SelectionGroups));
            RaisePropertyChanged(nameof(VizData));
            RaisePropertyChanged(nameof(GroupGridViewModel));
            RaisePropertyChanged(nameof(VizDataGroupView));
        }

        /// <summary>
        /// With true, the lists are first raised while the rebuild flag makes the getters return
        /// empty, so bound controls discard their items. They are then raised again with real data.
        /// With false only the second pass runs.
        /// </summary>
        public void UpdateViewModelData(bool recreateNodeViewModels)
        {
            if (recreateNodeViewModels == true)
            {
                _recreatingNodeViewModels = true;
                RaisePropertyChanged(nameof(VizData));
                RaisePropertyChanged(nameof(SelectionGroups));
                RaisePropertyChanged(nameof(GroupGridViewModel));
                RaisePropertyChanged(nameof(VizDataGroupView));
                _recreatingNodeViewModels = false;
            }

            RaisePropertyChanged(nameof(VizData));
            RaisePropertyChanged(nameof(SelectionGroups));
            RaisePropertyChanged(nameof(GroupGridViewModel));
            RaisePropertyChanged(nameof(VizDataGroupView));
        }

        /// <summary>
        /// Releases cached grid models of a removed project, but only once no view of it remains in
        /// ProjectsViews under its location.
        /// </summary>
        protected void OnRemoveProjectFromWorkspace(object sender, Project e)
        {
            if (e is ICAD3DProject cadProject && !_workspace.ProjectsViews.ContainsKey(cadProject.Location))
            {
                // Every graph node is checked, not just leaves, and each cached model found is
                // detached before it is dropped from the cache.
                foreach(var node in cadProject.GeomGraph.Nodes)
                {
                    GroupGridNodeViewModel rmNode;
                    if(_groupGridNodeViewModels.TryGetValue(node.UID, out rmNode))
                    {
                        rmNode.detach();
                        _groupGridNodeViewModels.Remove(node.UID);
                    }
                }
            }
        }

        protected void OnProjectPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Reacts only when the reported property set contains Title.
            if (args.Properties.ContainsKey("Title"))
            {
                this.RaisePropertyChanged(nameof(VizProjName));
            }
        }

        /// <summary>
        /// Node children changed: refreshes all four lists unless the graph is dormant or a
        /// suppressed-action batch is open.
        /// </summary>
        protected void OnNodeChildrenChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Ignore changes while the graph is building
            if (!this.CADViewModel.CADProj.GeomGraph.IsDormant && ignoreUpdateCount == 0)
            {
                this.RaisePropertyChanged(nameof(VizData));
                this.RaisePropertyChanged(nameof(SelectionGroups));
                this.RaisePropertyChanged(nameof(GroupGridViewModel));
                this.RaisePropertyChanged(nameof(VizDataGroupView));
            }
        }

        /// <summary>
        /// Same refresh rules as OnNodeChildrenChanged, for the end of a batch of geometry view
        /// changes.
        /// </summary>
        protected void OnGeometryViewsCollectionFinalized(object sender)
        {
            // Ignore changes while the graph is building
            if (!this.CADViewModel.CADProj.GeomGraph.IsDormant && ignoreUpdateCount == 0)
            {
                this.RaisePropertyChanged(nameof(VizData));
                this.RaisePropertyChanged(nameof(SelectionGroups));
                this.RaisePropertyChanged(nameof(GroupGridViewModel));
                this.RaisePropertyChanged(nameof(VizDataGroupView));
            }
        }

        /// <summary>
        /// Detaches and drops cached grid models of removed views; added views need nothing here
        /// because GroupGridViewModel creates models on demand.
        /// </summary>
        protected void OnGeometryViewsCollectionChanged(Object sender, NotifyCollectionChangedEventArgs args)
        {
            List<GeometryNodeView> removedItems = null;

            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // On Reset every view the sender currently holds is treated as removed; otherwise
                // OldItems gives the removed views, and added-only changes remove nothing.
                removedItems = (sender as IEnumerable).Cast<GeometryNodeView>().ToList();
            }
            else if (args.OldItems != null)
            {
                removedItems = args.OldItems.Cast<GeometryNodeView>().ToList();
            }

            if (removedItems != null)
            {
                foreach (GeometryNodeView view in removedItems)
                {
                    // Views are matched to cached models through the UID of their model node, the
                    // same key GroupGridViewModel uses.
                    var uid = view.getUIDFromModel();
                    GroupGridNodeViewModel rmNode;
                    if (_groupGridNodeViewModels.TryGetValue(uid, out rmNode))
                    {
                        rmNode.detach();
                        _groupGridNodeViewModels.Remove(uid);
                    }
                }
            }
        }

        /// <summary>
        /// Grid models by node UID, shared across refreshes and across documents until their view
        /// or project goes away.
        /// </summary>
        Dictionary<string, GroupGridNodeViewModel> _groupGridNodeViewModels = new Dictionary<string, GroupGridNodeViewModel>();

        private Workspace _workspace;

        private CADDocumentViewModel _viewModel;
        /// <summary>
        /// Raises the change with old and new values, and only when the reference actually changes.
        /// </summary>
        public CADDocumentViewModel CADViewModel
        {
            get { return _viewModel; }
            set
            {
                if (_viewModel != value)
                {
                    var oldValue = _viewModel;
                    _viewModel = value;
                    this.RaisePropertyChanged(nameof(CADViewModel), oldValue, value);
                }
            }
        }

        /// <summary>
        /// On a stage change, asks the main window to refresh its grid filters.
        /// </summary>
        public void OnCurrentStageOrSRFChanged1(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(CADProjectViewContext.CurrentStage))
            {
                (System.Windows.Application.Current.MainWindow as MainWindow).RefreshGridFilters();
            }
        }

        private IPropertyGroupViewModel _PropertyGroupDescriptor;

        private const string UngroupedKey = "Ungrouped";
        private const string UngroupableKey = "Ungroupable";
        public const string GROUP_TREE_NAME = "GroupTreeView";
    }

    /// <summary>
    /// Panel entry for one selection group of the display control, holding the panel's checked
    /// state and a way to select the group's members.
    /// </summary>
    public class SelectionTreeViewModel : PropertyChangedRaiser
    {
        private bool _is_selected;

        public SelectionTreeViewModel(CAD3DGraph graph, ActivePieces.SelectionGroup group)
        {
            this.graph = graph;
            this.group = group;

            // Relays only name changes of the wrapped group, since name is the only property this
            // wrapper forwards.
            this.group.PropertyChanged += (sender, args) =>
            {
                if(args.PropertyName != nameof(name))
                {
                    return;
                }

                this.RaisePropertyChanged(nameof(name));
            };
        }

        public bool IsSelected
        {
            get
            {
                return _is_selected;
            }

            set
            {
                // Unchanged values return early, so PropertyChanged is raised only on a real
                // change.
                if (value == _is_selected)
                {
                    return;
                }

                _is_selected = value;
                this.RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public ActivePieces.SelectionGroup group
        {
            get;
        }

        public CAD3DGraph graph
        {
            get;
        }

        public string name
        {
            get
            {
                return group.name;
            }
        }

        /// <summary>
        /// Collects the group's members: UIDs are resolved through the graph and kept only when
        /// they are GeometryNodes, then the group's pieces are appended. All of them are passed to
        /// the display control with this object as the source.
        /// </summary>
        public void select_group()
        {
            var nodes = group.uids
                .Select(uid => graph.getNodeFromID(uid))
                .OfType<GeometryNode>()
                .Cast<ISelectableEntityModel>()
                .Concat(group.pieces)
                .ToList();
            graph.GeometryDisplayControl.select(nodes, true, this);
        }
    }

    /// <summary>
    /// One bucket of the grouped tree: a display name, a colour and the nodes that fall under it.
    /// </summary>
    public class GroupTreeViewModel : PropertyChangedRaiser
    {
        private string _groupName;
        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    RaisePropertyChanged(nameof(GroupName));
                }
            }
        }

        private Color _groupColour;
        public Color GroupColour
        {
            get
            {
                return _groupColour;
            }
            set
            {
                if (_groupColour != value)
                {
                    _groupColour = value;
                    RaisePropertyChanged(nameof(GroupColour));
                }
            }
        }       

        private RelayCommand _GroupBorderMouseDownCommand;
        public ICommand GroupBorderMouseDownCommand
        {
            get
            {
                if (_GroupBorderMouseDownCommand == null)
                {
                    _GroupBorderMouseDownCommand = new RelayCommand(_ => GroupBorderMouseDown());
                }
                return _GroupBorderMouseDownCommand;
            }
        }

        /// <summary>
        /// Marks every node of the bucket as selected; nodes already selected are set again.
        /// </summary>
        private void GroupBorderMouseDown()
        {
            foreach (var node in GroupNodes)
            {
                node.IsSelected = true;
            }
        }

        public ObservableCollection<GeometryNode> GroupNodes { get; set; }

        /// <summary>
        /// The nodes are copied into a new ObservableCollection, so later changes to the passed
        /// list are not reflected.
        /// </summary>
        public GroupTreeViewModel(string groupName, Color groupColour, IList<GeometryNode> nodes)
        {
            _groupName = groupName;
            _groupColour = groupColour;

            GroupNodes = new ObservableCollection<GeometryNode>(nodes);
        }
    }
}
