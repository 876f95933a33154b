/*
 * Exposes read-only selection statistics for the workspace's active CAD project to bound views:
 * counts of selected vertices, edges, faces, nodes, operations and components, the selection mode
 * text and the active node list. The constructor subscribes to the active project's
 * display-control events, and when the workspace reports an ActiveDocumentView change the handlers
 * are moved from the previous project to the new one. Each handler raises change notifications so
 * bindings re-read the getters, which query the current project's display control on every read.
 * The component count is the only cached value: it is rebuilt on a view change and adjusted by one
 * on each component selection-state change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;


namespace LORRAVIA
{
    /// <summary>
    /// Provides the properties of the current selection in the active project.
    /// All properties are read only.
    /// </summary>
    public class PropertiesViewModel : ToolViewModel
    {
        /// <summary>
        /// Cached count of selected geometry components, kept in step by the increments and
        /// decrements in OnSelectionStateChanged and recomputed by resetNumSelectedComponents.
        /// </summary>
        private int _numSelectedComponents = 0;

        /// <summary>
        /// Workspace object.
        /// </summary>
        protected ICAD3DWorkspace _workspace;

        /// <summary>
        /// Project whose display control is currently subscribed; null when the workspace has no
        /// active CAD project, in which case the getters return their fallback values.
        /// </summary>
        protected ICAD3DProject _project;

        /// <summary>
        /// The flag both picks the title passed to the base, "DEBUG" or "Properties", and is stored
        /// in IsDebugProperties; subscriptions made here are removed only when a later
        /// ActiveDocumentView change switches project.
        /// </summary>
        public PropertiesViewModel(ICAD3DWorkspace ws, bool isDebugProperties = false) : base(isDebugProperties ? "DEBUG" : "Properties")
        {
            
            _workspace = ws;
            (_workspace as Workspace).PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;
            IsDebugProperties = isDebugProperties;
            _project = _workspace.ActiveCADProject;
            // Without an active project no display-control events are hooked here; they are
            // attached later by OnActiveDocumentViewChanged.
            if (_project != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)_project.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged += OnActiveNodeListCollectionChanged;
                _project.GeomGraph.GeometryDisplayControl.SelectionFinalized += OnSelectedGeometryCollectionFinalized;
                _project.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += OnEntitySelectionChanged;
                _project.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent += OnSelectionStateChanged;
            }
        }



        /// <summary>
        /// Handle a changes in the project view
        /// </summary>
        private void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // Any other workspace property change is ignored.
            if (e.PropertyName == "ActiveDocumentView")
            {
                var previousProject = _project;
                _project = _workspace.ActiveCADProject;

                // Handlers are moved only when the project instance actually changes, so a
                // repeated notification for the same project neither duplicates nor drops
                // subscriptions.
                if (!ReferenceEquals(previousProject, _project))
                {
                    if (previousProject != null)
                    {
                        ((System.Collections.Specialized.INotifyCollectionChanged)previousProject.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged -= OnActiveNodeListCollectionChanged;
                        previousProject.GeomGraph.GeometryDisplayControl.SelectionFinalized -= OnSelectedGeometryCollectionFinalized;
                        previousProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended -= OnEntitySelectionChanged;
                        previousProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent -= OnSelectionStateChanged;
                    }

                    if (_project != null)
                    {
                        ((System.Collections.Specialized.INotifyCollectionChanged)_project.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged += OnActiveNodeListCollectionChanged;
                        _project.GeomGraph.GeometryDisplayControl.SelectionFinalized += OnSelectedGeometryCollectionFinalized;
                        _project.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += OnEntitySelectionChanged;
                        _project.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent += OnSelectionStateChanged;
                    }
                }
                
                // Runs on every view change, even when the project is the same, because the count
                // depends on the active document view's geometry map as well as the project.
                resetNumSelectedComponents();

                RaisePropertyChanged(nameof(PropDataList));
                RaisePropertyChanged(nameof(SelectionModeText));

                // Every count and visibility property is refreshed since each getter reads from
                // the project that may just have changed.
                RaiseAllStandardPropertyChanges();

            }
        }

        /// <summary>
        /// Returns the display control's active node list itself, or null without a project;
        /// changes to that collection are signalled through OnActiveNodeListCollectionChanged.
        /// </summary>
        public ReadOnlyObservableCollection<CAD3DNode> PropDataList
        {
            get
            {
                ReadOnlyObservableCollection <CAD3DNode> propDataList = null;
                if (_project != null)
                {
                    propDataList = _project.GeomGraph.GeometryDisplayControl
                        .ActiveNodeList;
                }
                return propDataList;
            }
        }

        /// <summary>
        /// Manually raise change notification for PropDataList
        /// </summary>
        public void UpdatePropDataList()
        {
            RaisePropertyChanged(nameof(PropDataList));
        }

        /// <summary>
        /// Maps the entity-level filter to display text; AUTO_EDGE and AUTO_VERTEX share the labels
        /// of EDGE and VERTEX, and both an unlisted level and a missing project give "None".
        /// </summary>
        public string SelectionModeText
        {
            get
            {
                string ret = "None";
                if (_project != null)
                {
                    ActivePieces gdc = _project.GeomGraph.GeometryDisplayControl;

                    switch (gdc.EntityLevelSelectionFilter)
                    {
                        case EntityLevel.ENTITY:
                            ret = "Entities";
                            break;
                        case EntityLevel.FACE:
                            ret = "Faces";
                            break;
                        case EntityLevel.EDGE:
                        case EntityLevel.AUTO_EDGE:
                            ret = "Edges";
                            break;
                        case EntityLevel.VERTEX:
                        case EntityLevel.AUTO_VERTEX:
                            ret = "Vertices";
                            break;
                        case EntityLevel.ANY:
                            ret = "Face, Edge, Vertex";
                            break;
                        default:
                            ret = "None";
                            break;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// The setter notifies with old and new values only when the count differs, so assigning
        /// the same number raises nothing.
        /// </summary>
        public int NumSelectedComponents
        {
            get { return _numSelectedComponents; }
            private set
            {
                if (_numSelectedComponents != value)
                {
                    int oldValue = _numSelectedComponents;
                    _numSelectedComponents = value;
                    RaisePropertyChanged(nameof(NumSelectedComponents), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Counts, across the selected GeometryNode items of the active project, the viewed
        /// components whose IsSelected is set, found through the active document view's
        /// geometry-to-view map. Nodes without a map entry or component list add nothing, and any
        /// missing link in the chain leaves the count at zero; for example, two selected nodes
        /// whose views hold 3 and 1 selected components give 4.
        /// </summary>
        private void resetNumSelectedComponents()
        {
            int count = 0;

            var nodes = _workspace?.ActiveCADProject?.GeomGraph?.GeometryDisplayControl?.SelectedNodes
                ?.OfType<GeometryNode>();
            if (nodes != null)
            {
                var docView = _workspace?.ActiveCADDocumentViewModel;
                if (docView != null && docView.CADProjectViewContext != null)
                {
                    foreach (var node in nodes)
                    {
                        if (docView.CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(node, out GeometryNodeView nodeView))
                        {
                            if (nodeView?.ViewedGeometryList != null)
                            {
                                foreach (var comp in nodeView.ViewedGeometryList)
                                {
                                    if (comp != null && comp.IsSelected)
                                    {
                                        count++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Assigning through the property notifies bindings only if the recount differs from
            // the cached value.
            NumSelectedComponents = count;
        }
       
        /// <summary>
        /// Vertex count as text: "-" without a project, "0" when the selection is null, otherwise
        /// the count, such as "5" for five vertices; the edge, face and entity getters below follow
        /// the same pattern.
        /// </summary>
        public string NumSelectedVertices
        {
            get
            {
                string ret = "-";
                if (_project != null)
                {
                    if (_project.GeomGraph.GeometryDisplayControl.SelectedVertices == null)
                         ret = "0";
                    else
                        ret = _project.GeomGraph.GeometryDisplayControl.SelectedVertices.Count().ToString();
                }
                return ret;
            }
        }

        public string NumSelectedEdges
        {
            get
            {
                string ret = "-";
                if (_project != null)
                {
                    if ( _project.GeomGraph.GeometryDisplayControl.SelectedEdges == null)
                        ret = "0";
                    else
                        ret = _project.GeomGraph.GeometryDisplayControl.SelectedEdges.Count().ToString();
                }
                return ret;
            }
        }

        public string NumSelectedFaces
        {
            get
            {
                string ret = "-";
                if (_project != null)
                {
                   if (_project.GeomGraph.GeometryDisplayControl.SelectedFaces == null)
                        ret = "0";
                    else
                        ret = _project.GeomGraph.GeometryDisplayControl.SelectedFaces.Count().ToString();
                }
                return ret;
            }
        }

        public string NumSelectedEntities
        {
            get
            {
                string ret = "-";
                if (_project != null)
                {
                    if (_project.GeomGraph.GeometryDisplayControl.SelectedNodes == null)
                        ret = "0";
                    else
                        ret = _project.GeomGraph.GeometryDisplayControl.SelectedNodes.Count().ToString();
                }
                return ret;
            }
        }

        /// <summary>
        /// Counts only OperationNode items in the active node list, so a list with two operations
        /// and three geometry nodes shows "2".
        /// </summary>
        public string NumSelectedOperations
        {
            get
            {
                string ret = "-";
                if (_project != null)
                {
                    if (_project.GeomGraph.GeometryDisplayControl.ActiveNodeList == null)
                        ret = "0";
                    else
                        ret = _project.GeomGraph.GeometryDisplayControl.ActiveNodeList.Count(n=> n is OperationNode).ToString();
                }
                return ret;
            }
        }

        /// <summary>
        /// A change to the active node list affects only the list itself and the entity and
        /// operation counts, so only those are re-raised.
        /// </summary>
        public void OnActiveNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RaisePropertyChanged(nameof(PropDataList));
            RaisePropertyChanged(nameof(NumSelectedEntities));
            RaisePropertyChanged(nameof(NumSelectedOperations));
        }

        /// <summary>
        /// Once a selection is finalized every count and visibility flag is refreshed in one pass.
        /// </summary>
        public void OnSelectedGeometryCollectionFinalized(object sender)
        {
            RaiseAllStandardPropertyChanges();
        }

        /// <summary>
        /// Adjusts the cached component count by one per component selection toggle instead of
        /// recounting; selectable models of other types are ignored.
        /// </summary>
        public void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs args)
        {
            if (args.SelectableModel is GeometryComponentViewModel)
            {
                if ((args.SelectableModel as GeometryComponentViewModel).IsSelected)
                {
                    NumSelectedComponents = NumSelectedComponents + 1;
                }
                else
                {
                    NumSelectedComponents = NumSelectedComponents - 1;
                }
            }
             
        }

        /// <summary>
        /// NumSelectedOperations and SelectionModeText are not in this set; they are raised by
        /// their own handlers.
        /// </summary>
        private void RaiseAllStandardPropertyChanges()
        {
            RaisePropertyChanged(nameof(NumSelectedVertices));
            RaisePropertyChanged(nameof(NumSelectedEdges));
            RaisePropertyChanged(nameof(NumSelectedFaces));
            RaisePropertyChanged(nameof(NumSelectedEntities));
            RaisePropertyChanged(nameof(isRoleVisible));
            RaisePropertyChanged(nameof(isEntityAppliedVisible));
            RaisePropertyChanged(nameof(IsEntityAvailable));
            RaisePropertyChanged(nameof(isGroupingVisible));
            RaisePropertyChanged(nameof(isAppliedPropertyVisible));
            RaisePropertyChanged(nameof(isTransparencyVisible));
        }

        /// <summary>
        /// Only a change of the entity-level selection filter alters the selection mode text.
        /// </summary>
        public void OnEntitySelectionChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == nameof(ActivePieces.EntityLevelSelectionFilter))
            {
                RaisePropertyChanged(nameof(SelectionModeText));
            }
        }

        #region Property overrides- These are overriden on observers to make buttons inaccessible 

        /// <summary>
        /// Each flag returns true here; derived view models can override them to return false and
        /// hide the matching controls.
        /// </summary>
        public virtual bool isRoleVisible
        {
            get { return true; }
        }

        public virtual bool isEntityAppliedVisible
        {
            get { return true; }
        }

        public virtual bool IsEntityAvailable
        {
            get { return true; }
        }

        public virtual bool isGroupingVisible
        {
            get { return true; }
        }

        public virtual bool isAppliedPropertyVisible
        {
            get { return true; }
        }
        public virtual bool isTransparencyVisible
        {
            get { return true; }
        }

        #endregion


        /// <summary>
        /// Set once in the constructor from the same flag that chose the title.
        /// </summary>
        public bool IsDebugProperties { get; private set; }
    }
}
