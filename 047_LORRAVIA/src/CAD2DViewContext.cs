/*
 * Connects a 2D CAD viewport to selection, snapping, hover tooltips, command prompts and error
 * display, and exposes the results as bindable properties and commands. The constructor builds the
 * viewport and routes its mouse events here: a left press records a drag origin, the next move
 * turns it into a drag selection (otherwise it updates coordinates, cursor and tooltip), and a
 * release or double click hit-tests and selects. A stack of UI event handlers, rooted in
 * _currentEvent, decides whether selection is allowed, filters the selectable entities and
 * supplies the cursor, prompt and highlight pens. Snap toggles read and write the SNAP
 * controller's active flags through a ref, and attach or detach that controller as flags appear or
 * vanish. Property setters raise change notifications so bound status bar and viewport controls
 * follow the state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Text;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Passes itself to the viewport's controllers as their UI event container in the constructor,
    /// and inherits RaisePropertyChanged, which every bindable property below uses.
    /// </summary>
    public class CAD2DViewContext: PropertyChangedRaiser, IUIEventContainer
    {
        ////////////// Viewport

        private CAD2DViewport _viewport;
        
        public CAD2DViewport Viewport
        {
            get { return _viewport; }
        }

        /// <summary>
        /// Used to find every view model of a geometry node, both to notify views of selection
        /// changes and to sum their extents into the selection rectangle.
        /// </summary>
        public CAD2DNodeViewModelContainer ViewModelContainer { get; set; }

        public Units Units { get; set; }

        /// <summary>
        /// Optional; when null, the operation name is simply not published by setCurrentEvent or
        /// updateAfterEventAction.
        /// </summary>
        protected IActiveOperationContainer activeOperationContainer { get; set; }

        /////////////////
        // Tooltip
        ////////////////
        private const double TOOLTIP_OFFSET = 18;
        private FrameworkElement _viewportTooltip;
        /// <summary>
        /// Raises a change only when a different element is assigned, so hovering over the same
        /// tooltip element does not rebind it on each move.
        /// </summary>
        public FrameworkElement ViewportTooltip
        {
            get { return _viewportTooltip; }
            set
            {
                if (_viewportTooltip != value)
                {
                    _viewportTooltip = value;
                    RaisePropertyChanged(nameof(ViewportTooltip));
                }
            }
        }

        private double _ToolTipHorizontalOffset;
        /// <summary>
        /// Device-space X position written by handleMouseMove; unlike the tooltip element, this
        /// raises a change on every assignment, even an unchanged one.
        /// </summary>
        public double ToolTipHorizontalOffset
        {
            get
            {
                return _ToolTipHorizontalOffset;
            }
            set
            {
                _ToolTipHorizontalOffset = value;
                RaisePropertyChanged(nameof(this.ToolTipHorizontalOffset));
            }
        }

        private double _ToolTipVerticalOffset;
        /// <summary>
        /// Device-space Y position, set to the cursor's device Y plus TOOLTIP_OFFSET so the tooltip
        /// sits below the pointer.
        /// </summary>
        public double ToolTipVerticalOffset
        {
            get
            {
                return _ToolTipVerticalOffset;
            }
            set
            {
                _ToolTipVerticalOffset = value;
                RaisePropertyChanged(nameof(this.ToolTipVerticalOffset));
            }
        }

        private bool _TooltipVisible;
        /// <summary>
        /// handleMouseMove writes this on every move it handles, but a notification goes out only
        /// when visibility actually flips.
        /// </summary>
        public bool TooltipVisible
        {
            get {
                return _TooltipVisible;
            }

            set {
                if (value != this._TooltipVisible) {
                    _TooltipVisible = value;
                    RaisePropertyChanged(nameof(this.TooltipVisible));
                }
            }
        }

        /////////////////
        // SELECTION
        ////////////////
        protected SelectedExtentsEntity selectedExtentsEntity;
        /// <summary>
        /// Public and built inline, so it exists before the constructor subscribes to
        /// NodeSelectionChanged.
        /// </summary>
        public SelectionContainer Selection = new SelectionContainer();
        /// <summary>
        /// Added to or removed from Selection.SelectionRules only by the ShowBoundaryIntersections
        /// setter; it is not active at start.
        /// </summary>
        protected ConnectedVerticesSelectionRule _connectedVertexRule;
        private bool _showBoundaryIntersections;

        /// <summary>
        /// The order matters: DisplaySettings and ViewModelContainer are assigned before the
        /// viewport reads them, and the snap controller is registered before anything asks for its
        /// entry. With handleMouseMove false, the viewport's move event is never subscribed, so
        /// coordinates, drag selection and hover tooltips are not driven from viewport moves.
        /// </summary>
        public CAD2DViewContext(CAD2DDisplaySettings displaySettings, CAD2DNodeViewModelContainer viewModelContainer, Units units, ConnectedVertices vertexConnections, IActiveOperationContainer operationContainer = null, bool handleMouseMove = true)
        {
            Units = units;
            DisplaySettings = displaySettings;
            activeOperationContainer = operationContainer;

            ViewModelContainer = viewModelContainer;

            _viewport = new CAD2DViewport(this);
            _viewport.AttachViewModelContainer(ViewModelContainer);

            // Registers the SNAP controller entry that GetActiveSnapTypesRef later looks up; every
            // snap property depends on this entry existing.
            _viewport.Controllers.AddControllers(eCAD2DViewportControllerType.SNAP, false);
            _viewport.Controllers.SetUIEventContainer(this);
            // Starts anti-aliasing toggling from the current setting;
            // OnDisplaySettingsPropertyChanged keeps it in step afterwards.
            _viewport.ShouldToggleAntiAliasing = DisplaySettings.DrawingPerformance;
            // The viewport calls back for its cursor, which comes from the active event handler or
            // is null when there is none.
            _viewport.GetCursorAction = this.GetCurrentEventCursor;

            _viewport.LORRAVIAMouseLeftButtonDown += OnViewportMouseLeftButtonDown;
            _viewport.LORRAVIAMouseLeftButtonUp += OnViewportMouseLeftButtonUp;
            _viewport.LORRAVIAMouseRightButtonDown += OnViewportMouseRightButtonDown;
            // This flag only guards the move subscription; the button and double-click handlers
            // are always wired.
            if (handleMouseMove)
            {
                _viewport.LORRAVIAMouseMove += OnViewportMouseMove;
            }
            _viewport.LORRAVIAMouseLeftButtonDoubleClick += OnViewportMouseLeftButtonDoubleClick;

            _viewport.SetupViewControlLayers();
            ViewModelContainer.AddViewModel(new ViewportRulersViewModel(this));

            // One persistent extents entity is added to the viewport here; UpdateSelectedExtents
            // and DeselectAllIfNecessary then only change its rectangle and visibility.
            selectedExtentsEntity = new SelectedExtentsEntity(null, DisplaySettings);
            _viewport.AddEntity(selectedExtentsEntity);
            
            // The settings subscription is made on the instance passed in, and selection changes
            // drive view notifications and the extents rectangle.
            DisplaySettings.PropertyChanged += OnDisplaySettingsPropertyChanged;
            Selection.NodeSelectionChanged += OnNodeSelectionChanged;

            // Starts in selection mode with tooltips enabled; the TipsOn assignment raises its
            // change notification.
            interactMode = InteractMode.SELECT;
            TipsOn = true;
            // Built even though ShowBoundaryIntersections starts false, so the rule object is
            // ready when that setter adds it.
            _connectedVertexRule = new ConnectedVerticesSelectionRule(vertexConnections);
        }

        public bool canSelect()
        {
            // Both parts must hold: there is no active event, or the active one allows selection;
            // and the selection mode has at least one flag. When this is false, a left press
            // records no drag origin and clicks do not select.
            return ((getCurrentEvent() == null || getCurrentEvent().EventAllowsSelection ) && Selection.ActiveSelectionMode.AnyFlagsPresent());
        }

        public void OnNodeSelectionChanged(IEnumerable<CAD2DGeometryNode> nodes)
        {
            // Notifies every view of each changed node, then recomputes the extents from the whole
            // current selection, not only from the nodes in this batch.
            foreach (CAD2DGeometryNode node in nodes)
            {
                List<CAD2DNodeViewModel> nodeViewModels = ViewModelContainer.GetNodeViews(node);
                bool isSelected = Selection.IsNodeSelected(node);
                foreach (CAD2DNodeViewModel vm in nodeViewModels)
                {
                    vm.OnNotifySelectionChanged();
                }
            }

            UpdateSelectedExtents();
        }

        private void UpdateSelectedExtents()
        {
            // The rectangle starts from the LORRAVIA2DRect(true) constructor and grows to contain
            // each viewed entity's extents; null entries pass null to ExpandToContain.
            var totalExtent = new LORRAVIA2DRect(true);
            foreach (CAD2DGeometryNode node in Selection.GetSelectedNodes())
            {
                foreach (CAD2DNodeViewModel vm in ViewModelContainer.GetNodeViews(node))
                {
                    for (int i = 0; i < vm.ViewedEntities.Count; i++)
                    {
                        totalExtent.ExpandToContain(vm.ViewedEntities[i]?.Extents());
                    }
                }
            }

            // Visibility is re-read from DrawBoundsRect on each update, so a change to that
            // setting shows at the next selection change.
            selectedExtentsEntity.IsVisible = DisplaySettings.DrawBoundsRect;
            selectedExtentsEntity.UpdateRect(totalExtent);
        }

        public bool IsInSingleSelectionMode()
        {
            // True only for a SelectionBasedEventHandler whose current step takes a single
            // selection; BoxSelect calls this inside its loops to stop after the first hit.
            SelectionBasedEventHandler event_handler = getCurrentEvent() as SelectionBasedEventHandler;
            return ((event_handler != null) && event_handler.GetIsCurrentStepSingleSelection());
        }

        public void BoxSelect(LORRAVIA2DRect box)
        {
            // Clears the previous selection first unless Ctrl or Shift is held; a single-selection
            // step clears regardless of modifiers.
            DeselectAllIfNecessary();

            if (Selection.ActiveSelectionMode.IsSelectingAnything())
            {
                // get any entities that are contained within the window
                List<EntityIntersectionContext> intersections = CAD2DViewport.FindIntersections(getEntitiesAvailableForSelection(), box, SearchInsideOnly, false);

                // The node pass runs only when nodes are the sole selection target; the vertex and
                // segment passes below run independently, so several kinds can be selected by one
                // box.
                if (Selection.ActiveSelectionMode.IsOnlySelectingNodes())
                {
                    HashSet<CAD2DGeometryNode> nodesInSelectionBox = new HashSet<CAD2DGeometryNode>();

                    // In inside-only mode, contexts are grouped by node and then by entity, and a
                    // node counts only if one of its views reports full containment for those
                    // groups.
                    if (SearchInsideOnly)
                    {
                        Dictionary<CAD2DGeometryNode, Dictionary<RFC2DEntity, List<EntityIntersectionContext>>> totalGroups = new Dictionary<CAD2DGeometryNode, Dictionary<RFC2DEntity, List<EntityIntersectionContext>>>();

                        foreach (EntityIntersectionContext context in intersections.Where(c => c.GeomNode != null))
                        {
                            // The first context of a node creates its group with a one-element
                            // list; later contexts of the same node are added through AddValue
                            // under their entity.
                            if (totalGroups.TryGetValue(context.GeomNode, out Dictionary<RFC2DEntity, List<EntityIntersectionContext>> nodeGroup))
                            {
                                nodeGroup.AddValue(context.Entity, context);
                            }
                            else
                            {
                                totalGroups[context.GeomNode] = new Dictionary<RFC2DEntity, List<EntityIntersectionContext>>
                                {
                                    { context.Entity, new List<EntityIntersectionContext> { context} }
                                };
                            }
                        }

                        foreach (KeyValuePair<CAD2DGeometryNode, Dictionary<RFC2DEntity, List<EntityIntersectionContext>>> pair in totalGroups)
                        {
                            if (nodeHasFullyCoveredView(pair.Key, pair.Value))
                            {
                                nodesInSelectionBox.Add(pair.Key);
                                // In a single-selection step the first fully covered node wins, in
                                // the dictionary's enumeration order.
                                if (IsInSingleSelectionMode())
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Crossing mode: any intersection carrying a geometry node adds that node,
                        // and the HashSet keeps a node hit through several entities from being
                        // added twice.
                        foreach (EntityIntersectionContext context in intersections)
                        {
                            if (context.GeomNode != null)
                            {
                                nodesInSelectionBox.Add(context.GeomNode);
                                if (IsInSingleSelectionMode())
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Passes the gathered nodes on even when the set is empty; selectNodes then
                    // adds or toggles nothing.
                    selectNodes(nodesInSelectionBox);
                }

                if (Selection.ActiveSelectionMode.IsSelectingVertices())
                {
                    // Collects only vertex hits from the same intersection list; in a
                    // single-selection step it keeps just the first one found.
                    List<VertexIntersectionContext> vertexIntersections = new List<VertexIntersectionContext>();
                    foreach (EntityIntersectionContext context in intersections)
                    {
                        if (context is VertexIntersectionContext vertexContext)
                        {
                            vertexIntersections.Add(vertexContext);
                            if (IsInSingleSelectionMode())
                            {
                                break;
                            }
                        }
                    }

                    selectVertices(vertexIntersections);
                }

                if (Selection.ActiveSelectionMode.IsSelectingSegments())
                {
                    // Collects only segment hits; a box covering a vertex and a segment can select
                    // both, because each pass runs on its own.
                    List<SegmentIntersectionContext> segmentIntersections = new List<SegmentIntersectionContext>();
                    foreach (EntityIntersectionContext context in intersections)
                    {
                        if (context is SegmentIntersectionContext segmentContext)
                        {
                            segmentIntersections.Add(segmentContext);
                            if (IsInSingleSelectionMode())
                            {
                                break;
                            }
                        }
                    }

                    selectSegments(segmentIntersections);
                }
            }
        }

        protected bool nodeHasFullyCoveredView(CAD2DGeometryNode node, Dictionary<RFC2DEntity, List<EntityIntersectionContext>> entityInfo)
        {
            // Returns true as soon as any one view of the node is fully contained; a node with no
            // views returns false and is left out of an inside-only box selection.
            foreach (CAD2DNodeViewModel vm in ViewModelContainer.GetNodeViews(node))
            {
                if (vm.IsFullyContained(entityInfo))
                {
                    return true;
                }
            }
            return false;
        }

        public void selectFromClick(Point clickPoint, bool fromDoubleClick)
        {
            // Clearing happens before the hit test, so a plain click on empty space still clears
            // the old selection.
            DeselectAllIfNecessary();

            if (Selection.ActiveSelectionMode.IsSelectingAnything())
            {
                // get any entities that are contained within the window
                List<RFC2DEntity> entitiesToTest = getEntitiesAvailableForSelection();
                // Sorts a fresh list, so the First() picks below take the earliest hit in the
                // viewport's sort order.
                _viewport.SortEntities(ref entitiesToTest);
                List<EntityIntersectionContext> intersections = _viewport.FindIntersections(entitiesToTest, clickPoint);
                if (intersections.Any())
                {
                    bool satisfiedPriorRequirement = false;
                    // prioritize if this got all the way to the double click portion of the logic
                    if (fromDoubleClick)
                    {
                        IEnumerable<EntityIntersectionContext> nodeIntersections = intersections.Where(context => context.GeomNode != null);
                        if (nodeIntersections.Any())
                        {
                            selectNodes(new List<CAD2DGeometryNode> { nodeIntersections.First().GeomNode });
                            satisfiedPriorRequirement = true;
                        }
                    }
                    // Once one kind has been selected, satisfiedPriorRequirement blocks the later
                    // kinds, so the priority is vertex, then segment, then node, and at most one
                    // item is selected per click.
                    if (Selection.ActiveSelectionMode.IsSelectingVertices() && !satisfiedPriorRequirement)
                    {
                        IEnumerable<VertexIntersectionContext> vertexIntersections = intersections.OfType<VertexIntersectionContext>();
                        if (vertexIntersections.Any())
                        {
                            selectVertices(new List<VertexIntersectionContext> { vertexIntersections.First() });
                            satisfiedPriorRequirement = true;
                        }
                    }

                    if (Selection.ActiveSelectionMode.IsSelectingSegments() && !satisfiedPriorRequirement)
                    {
                        IEnumerable<SegmentIntersectionContext> segmentIntersections = intersections.OfType<SegmentIntersectionContext>();
                        if (segmentIntersections.Any())
                        {
                            selectSegments(new List<SegmentIntersectionContext> { segmentIntersections.First() });
                            satisfiedPriorRequirement = true;
                        }
                    }

                    if (Selection.ActiveSelectionMode.IsSelectingNodes() && !satisfiedPriorRequirement)
                    {
                        IEnumerable<EntityIntersectionContext> nodeIntersections = intersections.Where(context => context.GeomNode != null);
                        if (nodeIntersections.Any())
                        {
                            selectNodes(new List<CAD2DGeometryNode> { nodeIntersections.First().GeomNode });
                            satisfiedPriorRequirement = true;
                        }
                    }
                }

                // Runs after any selection, even when nothing was hit, so the cursor and tooltip
                // reflect the new selection state at the click point.
                handleMouseMove(clickPoint);
            }
        }

        protected void selectNodes(IEnumerable<CAD2DGeometryNode> nodes)
        {
            // Ctrl toggles each node; without Ctrl nodes are added, with any clearing already done
            // by DeselectAllIfNecessary, so Shift gives an additive selection.
            if (isCtrlClicked())
            {
                Selection.ToggleNodeSelections(nodes);
                return;
            }

            Selection.AddSelectedNodes(nodes);
        }

        protected void selectVertices(IEnumerable<VertexIntersectionContext> vertices)
        {
            // Same Ctrl toggle versus add rule as selectNodes, applied to vertex hits.
            if (isCtrlClicked())
            {
                Selection.ToggleVertexSelections(vertices);
                return;
            }

            Selection.AddSelectedVertices(vertices);
        }

        protected void selectSegments(IEnumerable<SegmentIntersectionContext> segments)
        {
            // Same Ctrl toggle versus add rule as selectNodes, applied to segment hits.
            if (isCtrlClicked())
            {
                Selection.ToggleSegmentSelections(segments);
                return;
            }

            Selection.AddSelectedSegments(segments);
        }

        protected List<RFC2DEntity> getEntitiesAvailableForSelection()
        {
            // With a selection-based handler, only entities that have a node passing its filter
            // are offered; entities without a node are dropped entirely.
            if (getCurrentEvent() is SelectionBasedEventHandler seh)
            {
                List<RFC2DEntity> entities = new List<RFC2DEntity>();
                foreach (RFC2DEntity ent in Viewport.Entities)
                {
                    if ((ent.Node != null) && seh.DoesNodePassSelectionFilter(ent.Node))
                    {
                        entities.Add(ent);
                    }
                }

                return entities;
            }

            // Without such a handler, every viewport entity is offered, copied into a new list so
            // sorting in selectFromClick does not reorder Viewport.Entities.
            return new List<RFC2DEntity>(Viewport.Entities);
        }

        protected void DeselectAllIfNecessary()
        {
            bool priorRequirement = false;
            // A single-selection step forces clearing, so Ctrl or Shift cannot build up more than
            // one pick in that step.
            if (getCurrentEvent() is SelectionBasedEventHandler seh && seh.GetIsCurrentStepSingleSelection())
            {
                priorRequirement = true;
            }

            if (!(isCtrlClicked() || isShiftClicked()) || priorRequirement)
            {
                if (getCurrentEvent() is SelectionBasedEventHandler seh1)
                {
                    // Under a selection-based handler, its current selections are passed to
                    // ClearSelection; otherwise the plain overload is used.
                    Selection.ClearSelection(seh1.GetCurrentSelections());
                }
                else
                {
                    Selection.ClearSelection();
                }

                // Hides the old extents right away rather than waiting for the next selection
                // change event.
                selectedExtentsEntity.UpdateRect(null);
            }
        }

        protected Boolean isCtrlClicked()
        {
            // Reads the live keyboard state at the moment of the call, not a modifier captured
            // with the mouse event.
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        protected Boolean isShiftClicked()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        public bool ShowBoundaryIntersections
        {
            get
            {
                return _showBoundaryIntersections;
            }
            set
            {
                // Acts only on a real change, so the rule is never added twice or removed when
                // absent.
                if (_showBoundaryIntersections != value)
                {
                    _showBoundaryIntersections = value;
                    if (_showBoundaryIntersections)
                    {
                        Selection.SelectionRules.Add(_connectedVertexRule);
                    }
                    else
                    {
                        Selection.SelectionRules.Remove(_connectedVertexRule);
                    }

                    RaisePropertyChanged(nameof(ShowBoundaryIntersections));
                    // Every intersected view is invalidated so it redraws with or without the
                    // connected-vertex rule.
                    ViewModelContainer.InvalidateAllIntersectedViews();
                }
            }
        }

        // CURSOR stuff
        private Cursor GetCurrentEventCursor()
        {
            // Yields null when there is no active event or when its cursor component is not a
            // Cursor.
            UIEventHandler eh = getCurrentEvent();
            return eh?.GetUIComponent(eUIComponent.CURSOR) as Cursor;
        }

       /// <summary>
       /// Handle Display Settings change
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="args"></param>
        private void OnDisplaySettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Keeps the viewport's anti-aliasing toggle in step with the DrawingPerformance
                // setting after construction.
                case "DrawingPerformance":
                    _viewport.ShouldToggleAntiAliasing = DisplaySettings.DrawingPerformance;
                    break;
                case "selectedThemeLocalCopy":
                    // The dark preset id selects the dark theme; any other selected theme falls
                    // back to the default theme.
                    if (LORRAVIADisplaySettings.SelectedTheme == ThemeControl.PRESET_DARK_ID)
                        ThemeControl.ChangeTheme(ThemeControl.eThemeModes.DARK_THEME);
                    else
                        ThemeControl.ChangeTheme(ThemeControl.eThemeModes.DEFAULT_THEME);
                    break;
            }
        }


        //////////////////////////////////////
        // for UIEventHandler
        ///////////////////////////////////////

        public List<StatusBarGroupModel> StatusBarCommands { get; set; }

        /// <summary>
        /// Set by OnViewportMouseMove with three decimals, for example X 1.5 and Y 2 give "1.500,
        /// 2.000".
        /// </summary>
        private string _coordinates;
        public string Coordinates
        {
            get { return _coordinates; }
            set { if (_coordinates != value)
                {
                    _coordinates = value;
                    RaisePropertyChanged(nameof(this.Coordinates));
                }
            }
        }

        private string _prompt;
        /// <summary>
        /// Holds the text built by getFullPrompt from the active handler, or an empty string once
        /// no handler is active.
        /// </summary>
        public string Prompt
        {
            get { return _prompt; }
            set { if (_prompt != value)
                {
                    _prompt = value;
                    RaisePropertyChanged("Prompt");
                }
            }
        }

        private bool _tipsOn;
        public Boolean TipsOn
        {
            get { return _tipsOn; }
            set {
                if (_tipsOn != value)
                {
                    _tipsOn = value;
                    RaisePropertyChanged(nameof(this.TipsOn));
                }
            }
        }

        private Boolean _commandsOn;
        /// <summary>
        /// Turned on by setupCurrentEvent when a handler wants the command control, and turned off
        /// only when updateAfterEventAction finds no event left.
        /// </summary>
        public bool CommandsOn
        {
            get
            {
                return _commandsOn;
            }

            set
            {
                if (_commandsOn != value)
                {
                    _commandsOn = value;
                    RaisePropertyChanged(nameof(this.CommandsOn));
                }
            }
        }

        public Boolean DoesCommandsControlHaveKeyboardFocus { get; set; }

        private CoordinateInputCommands.eRegCoordinatesMode _coordsMode = CoordinateInputCommands.eRegCoordinatesMode.ABSOLUTE;
        public CoordinateInputCommands.eRegCoordinatesMode CoordsMode
        {
            get
            {
                return _coordsMode;
            }
            set
            {
                // Also notifies coordSystemText and coordSystemTooltip, because both are computed
                // from this mode and have no setters of their own.
                _coordsMode = value;
                RaisePropertyChanged("CoordsMode");
                RaisePropertyChanged("coordSystemText");
                RaisePropertyChanged("coordSystemTooltip");
            }
        }

        private bool _CoordsModeVisible;
        /// <summary>
        /// Set by updateAfterEventAction from the handler's ShouldDisplayCoordinatesMode, and false
        /// whenever the handler cannot take coordinates or none is active.
        /// </summary>
        public bool CoordsModeVisible
        {
            get
            {
                return _CoordsModeVisible;
            }
            set
            {
                _CoordsModeVisible = value;
                RaisePropertyChanged("CoordsModeVisible");
            }
        }

        public string coordSystemText
        {
            get
            {
                return CoordinateInputCommands.GetCoordinateModeText(CoordsMode);
            }
        }

        public string coordSystemTooltip
        {
            get
            {
                return CoordinateInputCommands.GetCoordinateModeTooltip(CoordsMode);
            }
        }

        ////////////////////////////////
        // STATUS BAR
        ///////////////////////////////
        // snapping helper functions
        private bool IsSnapControllerAttached()
        {
            // Attachment alone decides whether snapping acts; the stored flags can stay set while
            // the controller is detached.
            return _viewport.Controllers.IsAttached(eCAD2DViewportControllerType.SNAP);
        }

        private void SetSnapControllerAttached(bool attached)
        {
            if (attached)
            {
                _viewport.Controllers.AttachController(eCAD2DViewportControllerType.SNAP);
            }
            else
            {
                _viewport.Controllers.DetachController(eCAD2DViewportControllerType.SNAP, false);
            }
        }

        private ref eSnapType GetActiveSnapTypesRef()
        {
            // Returns a reference into the SNAP context's ActiveTypes, so callers change the
            // controller's live flags directly. The SNAP entry's Context must be a
            // Snap2DControllerContext; otherwise the as cast gives null and the dereference
            // throws.
            return ref (_viewport.Controllers.GetEntry(eCAD2DViewportControllerType.SNAP).Context as Snap2DControllerContext).ActiveTypes;
        }

        private void SetSnapTypesInField(ref eSnapType field, eSnapType type, bool active)
        {
            // Sets bits with OR and clears them with AND-NOT. For example, with NEAREST and
            // ENDPOINT set, clearing ENDPOINT leaves only NEAREST, and setting GRID adds GRID.
            if (active)
            {
                field |= type;
            }
            else
            {
                field &= ~type;
            }
        }

        private void SetActiveSnapTypes(eSnapType types, bool active, bool shouldDetachIfNoActiveType = true)
        {
            bool wasEnabled = IsSnapControllerAttached();

            // Enabling attaches the controller first if it was detached, then sets the bits, so
            // the flags always live in an attached controller.
            if (active)
            {
                if (!wasEnabled)
                {
                    SetSnapControllerAttached(true);
                }
                SetSnapTypesInField(ref GetActiveSnapTypesRef(), types, true);
                return;
            }

            // Disabling clears the bits through one reference and then tests that same field for
            // emptiness.
            ref eSnapType field = ref GetActiveSnapTypesRef();
            SetSnapTypesInField(ref field, types, false);

            // Detaches once no flag remains, unless the caller asked to keep it attached. For
            // example, turning ORTHO off when ORTHO was the only flag leaves 0 and detaches.
            if (shouldDetachIfNoActiveType && field == 0)
            {
                SetSnapControllerAttached(false);
            }
        }

        public bool GridOn
        {
            // Reports false when the viewport has no grid.
            get
            {
                if (Viewport.Grid == null)
                    return false;
                return Viewport.Grid.IsVisible;
            }
            set
            {
                // Does nothing without a grid or when visibility would not change.
                if ((Viewport.Grid != null) && Viewport.Grid.IsVisible != value)
                {
                    // While general snapping is on, the GRID snap flag follows grid visibility, so
                    // hiding the grid also stops snapping to it.
                    if (SnapOn)
                    {
                        SetSnapTypesInField(ref GetActiveSnapTypesRef(), eSnapType.GRID, value);
                    }
                    
                    Viewport.Grid.IsVisible = value;

                    RaisePropertyChanged("GridOn");
                }
            }
        }

        private bool IsSnapControllerAttachedAndHasAnyFlags(eSnapType flags)
        {
            // Any-bit test: SnapOn is true if even one of the default types is active, for example
            // NEAREST alone.
            return IsSnapControllerAttached() && ((uint)GetActiveSnapTypesRef()).AnyCommonBit((uint)flags);
        }

        private bool IsSnapControllerAttachedAndHasFlags(eSnapType flags)
        {
            // All-bits test through HasFlag, used for the single-flag ortho and object snap
            // states.
            return IsSnapControllerAttached() && GetActiveSnapTypesRef().HasFlag(flags);
        }

        /// <summary>
        /// The pair of object snap types that SnapOn switches on and off as a group.
        /// </summary>
        private eSnapType _defaultSnapTypes = eSnapType.OSNAP_NEAREST | eSnapType.OSNAP_ENDPOINT;
        public bool SnapOn
        {
            get
            {
                return IsSnapControllerAttachedAndHasAnyFlags(_defaultSnapTypes);
            }
            set
            {
                // set all types
                SetActiveSnapTypes(_defaultSnapTypes, value, false);

                // special case for GRID, since it's usually on but we may have explicitly turned snapping off
                ref eSnapType @field = ref GetActiveSnapTypesRef();
                // Turning snap on also restores grid snapping when the grid is visible; turning it
                // off does not clear GRID here.
                if (value && GridOn)
                {
                    SetSnapTypesInField(ref @field, eSnapType.GRID, true);
                }

                // Detaches only when nothing at all remains; for example, turning snap off while
                // ORTHO is still set keeps the controller attached.
                if (@field == 0)
                {
                    SetSnapControllerAttached(false);
                }

                RaisePropertyChanged("SnapOn");
            }
        }

        public bool OrthoSnapOn
        {
            get
            {
                // True only when the controller is attached and the ORTHO flag is set.
                return IsSnapControllerAttachedAndHasFlags(eSnapType.ORTHO);
            }
            set
            {
                // Uses the default detach behaviour, so clearing the last remaining flag detaches
                // the controller.
                SetActiveSnapTypes(eSnapType.ORTHO, value);

                RaisePropertyChanged("OrthoSnapOn");
            }
        }

        public bool ObjectSnapOn
        {
            get
            {
                // Object snap is represented by the OSNAP_TRACKING flag alone.
                return IsSnapControllerAttachedAndHasFlags(eSnapType.OSNAP_TRACKING);
            }
            set
            {
                SetActiveSnapTypes(eSnapType.OSNAP_TRACKING, value);

                RaisePropertyChanged("ObjectSnapOn");
            }
        }
        
        
        ////////////////////////
        // STATUS BAR
        ////////////////////////
        private RelayCommand _AllSnapCommand;
        public ICommand AllSnapCommand
        {
            get
            {
                // Created lazily on first read and then reused, so bindings always receive the
                // same command instance.
                if (_AllSnapCommand == null)
                {
                    _AllSnapCommand = new RelayCommand(p => this.ToggleAllSnap(true));
                }
                return _AllSnapCommand;
            }
        }


        private RelayCommand _NoSnapCommand;
        public ICommand NoSnapCommand
        {
            get
            {
                if (_NoSnapCommand == null)
                {
                    _NoSnapCommand = new RelayCommand(p => this.ToggleAllSnap(false));
                }
                return _NoSnapCommand;
            }
        }


        private RelayCommand _GridCommand;
        public ICommand GridCommand
        {
            get
            {
                if (_GridCommand == null)
                {
                    // Execute toggles grid visibility; CanExecute is used to sync the button's
                    // checked state.
                    _GridCommand = new RelayCommand(p => this.OnSnapToggle(eSnapType.GRID),
                                                p => this.CanSnap(p, eSnapType.GRID));
                }
                return _GridCommand;
            }
        }

        private RelayCommand _OrthoSnapCommand;
        public ICommand OrthoSnapCommand
        {
            get
            {
                if (_OrthoSnapCommand == null)
                {
                    _OrthoSnapCommand = new RelayCommand(p => this.OnSnapToggle(eSnapType.ORTHO),
                                                 p => this.CanSnap(p,eSnapType.ORTHO));
                }
                return _OrthoSnapCommand;
            }
        }

        private RelayCommand _OSnapCommand;
        public ICommand OSnapCommand
        {
            get
            {
                if (_OSnapCommand == null)
                {
                    _OSnapCommand = new RelayCommand(p => this.OnSnapToggle(eSnapType.OSNAP_TRACKING),
                                                 p => this.CanSnap(p, eSnapType.OSNAP_TRACKING));
                }
                return _OSnapCommand;
            }
        }

        private RelayCommand _SnapOnCommand;
        public ICommand SnapOnCommand
        {
            get
            {
                if (_SnapOnCommand == null)
                {
                    // The parameterless toggle maps to eSnapType.NONE, which OnSnapToggle and
                    // IsSnapOn treat as the general SnapOn switch.
                    _SnapOnCommand = new RelayCommand(p => this.OnSnapToggle(),
                                              p => this.CanSnap(p));
                }
                return _SnapOnCommand;
            }
        }

        private void ToggleAllSnap(Boolean is_on)
        {
            // SnapOn goes first and may detach an empty controller; the ortho and object setters
            // then attach it again as needed when turning on.
            SnapOn = is_on;
            OrthoSnapOn = is_on;
            ObjectSnapOn = is_on;
        }

        private void OnSnapToggle(eSnapType type = eSnapType.NONE)
        {
            // NONE stands for the general snap switch; each other listed type flips its own
            // property, and unlisted types are ignored.
            switch (type)
            {
                case eSnapType.NONE:
                    SnapOn = !SnapOn;
                    break;
                case eSnapType.ORTHO:
                    OrthoSnapOn = !OrthoSnapOn;
                    break;
                case eSnapType.OSNAP_TRACKING:
                    ObjectSnapOn = !ObjectSnapOn;
                    break;
                case eSnapType.GRID:
                    GridOn = !GridOn;
                    break;
                default:
                    break;
            }
        }

        private Boolean CanSnap(Object parameter, eSnapType type = eSnapType.NONE)
        {
            // Has the side effect of setting the button's IsChecked from the live state, so each
            // CanExecute query resyncs the status bar toggle.
            if (parameter is CheckableStatusBarButtonViewModel cmd)
            {
                cmd.IsChecked = IsSnapOn(type);
            }
            // Always true, so these snap commands are never disabled.
            return true;
        }
        private Boolean IsSnapOn(eSnapType type = eSnapType.NONE)
        {
            // NONE maps to SnapOn, and types not listed report false.
            switch (type)
            {
                case eSnapType.NONE:
                    return SnapOn;
                
                case eSnapType.ORTHO:
                    return OrthoSnapOn;
                
                case eSnapType.OSNAP_TRACKING:
                    return ObjectSnapOn;
                
                case eSnapType.GRID:
                    return GridOn;
                
                default:
                    return false;
            }
        }

        /* Miscellaneous methods */
        private UIEventHandler _currentEvent;
        public UIEventHandler getCurrentEvent()
        {
            // _currentEvent is the root handler; the event in effect is whatever that root's
            // GetCurrentEvent returns, or null when there is no root.
            return _currentEvent?.GetCurrentEvent();
        }
        public void setCurrentEvent(UIEventHandler eh)
        {
            // With an active root, a new handler is nested as a sub-event of the event in effect;
            // a false result from AddSubEvent stops here with no prompt or operation update.
            if (_currentEvent != null && eh != null)
            {
                bool shouldFixComponents = getCurrentEvent().AddSubEvent(eh);
                if (!shouldFixComponents)
                {
                    return;
                }
            }
            else
            {
                // Without a root, or when clearing with null, the root is replaced and the
                // search-inside override is reset to the base setting, so each operation starts
                // from the user's default.
                _currentEvent = eh;
                _currentEventSearchInsideOverride = _searchInsideOnly;
            }

            setupCurrentEvent();
            if (activeOperationContainer != null)
            {
                // A handler whose OperationString is "Idle" leaves the published operation
                // unchanged; a null handler publishes "Idle".
                if (eh != null && !(eh.OperationString == "Idle"))
                {
                    activeOperationContainer.ActiveOperation = eh.OperationString;
                }
                else if (eh == null)
                {
                    activeOperationContainer.ActiveOperation = "Idle";
                }
            }
        }

        protected void setupCurrentEvent()
        {
            var eh = getCurrentEvent();
            if (eh != null)
            {
                // Builds the prompt for the event in effect; CommandsOn is only ever switched on
                // here, never off.
                Prompt = getFullPrompt(eh);
                if (eh.CommandControlOn)
                    CommandsOn = true;
            }
        }

        public void removeCurrentEvent(UIEventHandler eh)
        {
            // Removing the root, matched by ID, drops the whole chain and resets the status UI
            // through updateAfterEventAction.
            if (_currentEvent?.ID == eh.ID)
            {
                _currentEvent = null;
                updateAfterEventAction();
            }
            else
            {
                // Otherwise the root is asked to remove eh as a sub-event; on success the prompt
                // is rebuilt for the event now in effect.
                var removed = _currentEvent.RemoveSubEvent(eh);
                if (removed)
                {
                    setupCurrentEvent();
                }
                else
                {
                    // _currentEvent must be it
                    _currentEvent = null;
                    updateAfterEventAction();
                }
            }
        }

        private static string getFullPrompt(UIEventHandler eh)
        {
            StringBuilder full_prompt = new StringBuilder();
            // The components are dynamic, so StringBuilder.Append binds to the right overload at
            // runtime for whatever type each component returns.
            dynamic prompt = eh.GetUIComponent(eUIComponent.PROMPT);
            dynamic prefix = eh.GetUIComponent(eUIComponent.PROMPT_PREFIX);
            // The prefix is followed by a space and the suffix is preceded by one. For example,
            // prefix "Move", prompt "pick point" and suffix "[Esc]" give "Move pick point [Esc]".
            if (prefix != null)
            {
                full_prompt.Append(prefix);
                full_prompt.Append(" ");
            }
            if (prompt != null)
            {
                full_prompt.Append(prompt);
            }
            dynamic suffix = eh.GetUIComponent(eUIComponent.PROMPT_SUFFIX);
            if (suffix != null)
            {
                full_prompt.Append(" ");
                full_prompt.Append(suffix);
            }
            return full_prompt.ToString();
        }

        public void updateAfterEventAction()
        {
            var eh = getCurrentEvent();
            if (eh != null)
            {
                Prompt = CAD2DViewContext.getFullPrompt(eh);
                // Only handlers implementing ICanEnterCoordinatesAsCommand can show the coordinate
                // mode, and even then only when they ask for it.
                if(eh is ICanEnterCoordinatesAsCommand)
                {
                    CoordsModeVisible = (eh as ICanEnterCoordinatesAsCommand).ShouldDisplayCoordinatesMode();
                }
                else
                {
                    CoordsModeVisible = false;
                }
            }
            else
            {
                // With no event left, the status UI returns to idle: empty prompt, hidden
                // coordinate mode, command control off, viewport messages cleared and "Idle"
                // published.
                Prompt = string.Empty;
                CoordsModeVisible = false;
                CommandsOn = false;

                ClearErrorMessages();
                if (activeOperationContainer != null)
                {
                    activeOperationContainer.ActiveOperation = "Idle";
                }
            }
        }

        /// <summary>
        /// The constructor subscribes to PropertyChanged on the instance it receives; an instance
        /// assigned later through this setter gets no subscription here.
        /// </summary>
        public CAD2DDisplaySettings DisplaySettings { get; set; }

        private bool _searchInsideOnly;
        /// <summary>
        /// Two backing values: a base setting used while idle, and an override used while an event
        /// is active. setCurrentEvent copies the base into the override, so a change made during an
        /// operation lasts only until that operation ends.
        /// </summary>
        public bool SearchInsideOnly
        {
            get {
                if (_currentEvent != null)
                {
                    return _currentEventSearchInsideOverride;
                }

                return _searchInsideOnly;
            }
            set {
                if (_currentEvent == null)
                {
                    _searchInsideOnly = value;
                }
                else
                {
                    _currentEventSearchInsideOverride = value;
                }
            }
        }

        public virtual void ChangeTheme()
        {
            DisplaySettings.setThemeChanged();
        }

        /// <summary>
        /// The declared order SELECT, EDIT, QUERY is the cycle that NextInteractMode steps through.
        /// </summary>
        public enum InteractMode
        {
            [DescriptionWithFileLabel("Selection Mode", "SelectionMode")]
            SELECT,
            [DescriptionWithFileLabel("Interactive Edit Mode", "InteractiveEditMode")]
            EDIT,
            [DescriptionWithFileLabel("Query Mode", "QueryMode")]
            QUERY
        }

        /// <summary>
        /// Per-operation copy of _searchInsideOnly that SearchInsideOnly reads and writes while
        /// _currentEvent is set.
        /// </summary>
        private bool _currentEventSearchInsideOverride;
        private InteractMode _interactMode;

        public InteractMode interactMode
        {
            get {
                return _interactMode;
            }
            set {
                if (_interactMode != value) {
                    _interactMode = value;
                    RaisePropertyChanged("interactMode");
                }
            }
        }

        public void NextInteractMode()
        {
            // Cycles SELECT to EDIT to QUERY and back to SELECT; each step raises interactMode.
            switch (this.interactMode)
            {
                case InteractMode.SELECT:
                    this.interactMode = InteractMode.EDIT;
                    break;
                case InteractMode.EDIT:
                    this.interactMode = InteractMode.QUERY;
                    break;
                case InteractMode.QUERY:
                    this.interactMode = InteractMode.SELECT;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Recomputed on every handleMouseMove; true only in EDIT mode while the pointer is over a
        /// selected vertex, a selected segment or part of a selected node.
        /// </summary>
        public bool mouseOnTranslateableContext { get; set; }

        /// <summary>
        /// Set on a left press when selection is allowed; the first move turns it into a drag
        /// selection, and a release clears it.
        /// </summary>
        public Point? mouseDownPoint { get; set; }

        public RFC2DEntity last_clicked_entity { get; set; }

        protected void OnViewportMouseLeftButtonDown(Point clickPoint)
        {
            if (canSelect())
            {
                mouseDownPoint = clickPoint;
            }
        }

        public IEnumerable<ITranslateable> getTranslateablesFromSelection()
        {
            List<ITranslateable> trans = new List<ITranslateable>();

            // Get nodes from selection
            List<CAD2DGeometryNode> selectedNodes = Selection.GetSelectedNodes();
            // Only selected nodes that themselves implement ITranslateable are included directly.
            trans.AddRange(selectedNodes.OfType<ITranslateable>());

            TranslateableVertices selectedVertsAndSegments = null;

            // Get Segments from selection
            var selectedSegments = Selection.GetSelectedSegments();
            Dictionary<Polyline2DNode, HashSet<Int32>> selectedPolylineSegments = new Dictionary<Polyline2DNode, HashSet<int>>();
            // Only polyline nodes contribute segment or vertex entries; such entries on other node
            // types are ignored.
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<Int32>> entry in selectedSegments)
            {
                if (entry.Key is Polyline2DNode p2dNode)
                {
                    selectedPolylineSegments[p2dNode] = entry.Value;
                }
            }
            if (selectedPolylineSegments.Any())
            {
                // A TranslateableSegments is stored in the TranslateableVertices variable, so
                // vertices found below can be merged into the same object.
                selectedVertsAndSegments = new TranslateableSegments(selectedPolylineSegments);
            }

            // get Vertices from selection
            var selectedVertices = Selection.GetSelectedVertices();
            Dictionary<Polyline2DNode, HashSet<int>> selectedPolylineVertices = new Dictionary<Polyline2DNode, HashSet<int>>();
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<Int32>> entry in selectedVertices)
            {
                if (entry.Key is Polyline2DNode p2dNode)
                {
                    selectedPolylineVertices[p2dNode] = entry.Value;
                }
            }
            if (selectedPolylineVertices.Any())
            {
                // Vertices are merged into the segment object when one exists. For example,
                // segment 2 of polyline A plus vertex 0 of polyline B give a single
                // TranslateableSegments holding both.
                if (selectedVertsAndSegments != null)
                {
                    selectedVertsAndSegments.AddVertices(selectedPolylineVertices);
                }
                else
                {
                    selectedVertsAndSegments = new TranslateableVertices(selectedPolylineVertices);
                }
            }

            if (selectedVertsAndSegments != null)
            {
                // The result holds at most one combined vertex and segment entry, after the node
                // entries.
                trans.Add(selectedVertsAndSegments);
            }

            return trans;
        }

        protected void OnViewportMouseMove(Point mousePoint)
        {
            // display coordinate position
            Coordinates = String.Format("{0:F3}, {1:F3}", mousePoint.X, mousePoint.Y);

            // The first move after a press starts a drag selection from the press point to here,
            // consumes the press and skips hover handling for this move.
            if (mouseDownPoint != null)
            {
                new DragSelectionEventHandler(this, mouseDownPoint.Value, mousePoint).StartActions();
                mouseDownPoint = null;
                return;
            }

            handleMouseMove(mousePoint);
        }

        public void handleMouseMove(Point mousePoint)
        {
            Boolean shouldDisplayToolTip = false;

            // Reset on every call so a stale value cannot outlive the pointer leaving a selected
            // item.
            mouseOnTranslateableContext = false;
            if (getCurrentEvent() == null)
            {
                // While a handler is active, the cursor stays as set by that handler's cursor
                // callback.
                _viewport.SetCursor(Cursors.Arrow);
            }

            // Hover work runs only when idle and no popup menu is open, and only when tooltips are
            // on or EDIT mode needs the move cursor.
            if ((TipsOn || (interactMode == InteractMode.EDIT)) && getCurrentEvent() == null && !Workspace.This.IsPopupMenuOpen)
            {
                // find geometry nodes if any
                List<EntityIntersectionContext> intersections = _viewport.FindIntersections(mousePoint);

                if (interactMode == InteractMode.EDIT && intersections.Any())
                {
                    // Walks the hits in order and stops at the first one that is already selected.
                    foreach (EntityIntersectionContext context in intersections)
                    {
                        if (context is VertexIntersectionContext vertexContext)
                        {
                            if (Selection.IsVertexSelected(vertexContext.Entity, vertexContext.VertexIndex))
                            {
                                mouseOnTranslateableContext = true;
                            }
                        }
                        else if (context is SegmentIntersectionContext segmentContext)
                        {
                            if (Selection.IsSegmentSelected(segmentContext.Entity, segmentContext.SegmentIndex))
                            {
                                mouseOnTranslateableContext = true;
                            }
                        }

                        // This node check applies to every hit, so hovering any part of a selected
                        // node also shows the move cursor.
                        if (!mouseOnTranslateableContext && Selection.IsNodeSelected(context.Entity.Node))
                        {
                            mouseOnTranslateableContext = true;
                        }

                        if (mouseOnTranslateableContext)
                        {
                            break;
                        }
                    }

                    if (mouseOnTranslateableContext)
                    {
                        // SizeAll signals that the item under the pointer can be dragged;
                        // otherwise the arrow set above stays.
                        _viewport.SetCursor(Cursors.SizeAll);
                    }
                }
                   
                if (TipsOn)
                {
                    // Only the first hit's entity is asked for a tooltip, and an entity may return
                    // null to show none.
                    RFC2DEntity entity = intersections.FirstOrDefault()?.Entity;
                    if (entity != null)
                    {
                        var input = entity.GetTooltip(mousePoint);
                        if (input != null)
                        {
                            ViewportTooltip = input;
                            // The tooltip offsets are in device space. For example, a pointer at
                            // device (200, 150) gives a horizontal offset of 200 and a vertical
                            // offset of 168.
                            var tooltipLocation = _viewport.Transform.to_device_point(mousePoint);
                            ToolTipVerticalOffset = tooltipLocation.Y + TOOLTIP_OFFSET;
                            ToolTipHorizontalOffset = tooltipLocation.X;
                            shouldDisplayToolTip = true;
                        }
                    }
                }
            }
            // Hides the tooltip whenever no tooltip was produced on this move, including while an
            // event is active.
            TooltipVisible = shouldDisplayToolTip;
        }

        protected void OnViewportMouseLeftButtonUp(Point clickPoint)
        {
            // A press released without moving drops its drag origin, so it is treated as a plain
            // click.
            if (mouseDownPoint != null)
            {
                mouseDownPoint = null;
            }
            // Click selection runs on every release that canSelect allows, after a drag as well as
            // after a click.
            if (canSelect())
            {
                selectFromClick(clickPoint, false);
            }
        }

        protected void OnViewportMouseLeftButtonDoubleClick(Point clickPoint)
        {
            // Passes true so selectFromClick gives whole-node selection priority over vertices and
            // segments.
            if (canSelect())
            {
                selectFromClick(clickPoint, true);
            }
        }

        /// <summary>
        /// Empty here; a subclass can override it to react to right presses.
        /// </summary>
        protected virtual void OnViewportMouseRightButtonDown(Point pt)
        { }

        public Pen GetHighlightPenForEntity(RFC2DEntity ent)
        {
            // With a selection-based handler, a node-backed entity uses the handler's pen, or the
            // theme highlight pen when the handler returns null; the QUERY case below is then
            // never reached.
            if (ent.Node != null)
            {
                if (getCurrentEvent() is SelectionBasedEventHandler seh)
                {
                    Pen pen = seh.GetHighlightPenForNode(ent.Node);
                    if (pen != null)
                    {
                        return pen;
                    }
                    return ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN];
                }
            }

            // In QUERY mode, polylines are drawn with their own base line pen instead of a
            // highlight.
            if (interactMode == InteractMode.QUERY && ent is LORRAVIA2DPolylineEntity plent)
            {
                return plent.GetBaseLinePen();
            }

            // Any other case, including entities with no node, falls back to the theme's selection
            // highlight pen.
            return ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN];
        }

        public Pen GetHighlightPenForVertex(RFC2DEntity ent, int vertexIndex)
        {
            // Same precedence as GetHighlightPenForEntity, with the handler asked per vertex
            // index.
            if (ent.Node != null)
            {
                if (getCurrentEvent() is SelectionBasedEventHandler seh)
                {
                    Pen pen = seh.GetHighlightPenForVertex(ent, vertexIndex);
                    if (pen != null)
                    {
                        return pen;
                    }
                    return ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN];
                }
            }

            // QUERY mode uses the polyline's base vertex pen here rather than its line pen.
            if (interactMode == InteractMode.QUERY && ent is LORRAVIA2DPolylineEntity plent)
            {
                return plent.GetBaseVertexPen();
            }

            return ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN];
        }

        public Pen GetHighlightPenForSegment(RFC2DEntity ent, int segmentIndex)
        {
            // Same precedence as GetHighlightPenForEntity, with the handler asked per segment
            // index.
            if (ent.Node != null)
            {
                if (getCurrentEvent() is SelectionBasedEventHandler seh)
                {
                    Pen pen = seh.GetHighlightPenForSegment(ent, segmentIndex);
                    if (pen != null)
                    {
                        return pen;
                    }
                    return ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN];
                }
            }

            if (interactMode == InteractMode.QUERY && ent is LORRAVIA2DPolylineEntity plent)
            {
                return plent.GetBaseLinePen();
            }

            return ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN];
        }

        public void RemoveInvalidEntriesFromSelectionSet(ref List<CAD2DGeometryNode> entitiesAtPoint)
        {
            // Without a selection-based handler, the list is left untouched.
            if (getCurrentEvent() is SelectionBasedEventHandler seh)
            {
                List<CAD2DGeometryNode> toRemove = new List<CAD2DGeometryNode>();
                foreach (CAD2DGeometryNode node in entitiesAtPoint)
                {
                    if (!seh.DoesNodePassSelectionFilter(node))
                    {
                        toRemove.Add(node);
                    }
                }

                // Nodes failing the filter are removed first. For example, [A, B, C] with B
                // failing becomes [A, C], and in a single-selection step then [A].
                entitiesAtPoint.RemoveRange(toRemove);

                if (seh.GetIsCurrentStepSingleSelection() && entitiesAtPoint.Count > 1)
                {
                    var first = entitiesAtPoint.First();
                    entitiesAtPoint.Clear();
                    entitiesAtPoint.Add(first);
                }
            }
        }

        public void ClearErrorMessages()
        {
            (Viewport?.Control as WpfDrawingLayers)?.clearViewportMessages(true);
        }

        public virtual void ShowErrorMessages(List<RuleErrorMessage> errorMessages, Boolean useNotificationWindow = false, Boolean useMessageBox = false, Boolean useViewportMessage = true)
        {
            // A null or empty list shows nothing on any channel.
            if (errorMessages == null || errorMessages.Count == 0)
            {
                return;
            }

            // Messages are joined with line breaks in list order.
            StringBuilder totalErrorMessage = new StringBuilder(errorMessages[0].errorMessage);
            // The navigation point is the first non-null point of the earliest message that has
            // one.
            LORRAVIA2DPoint navPoint = errorMessages[0].errorPoints.FirstOrDefault(x => x != null);
            for (Int32 i = 1; i < errorMessages.Count; i++)
            {
                totalErrorMessage.AppendLine();
                totalErrorMessage.Append(errorMessages[i].errorMessage);
                if (navPoint == null)
                {
                    navPoint = errorMessages[i].errorPoints.FirstOrDefault(x => x != null);
                }
            }

            // Exactly one channel is used, in the order notification flyout, message box, viewport
            // message; the flyout and viewport text gain an "Error: " prefix, while the message
            // box shows "Error" as its title instead.
            if (useNotificationWindow)
            {
                WpfDrawingLayers drawingLayers = Viewport?.Control as WpfDrawingLayers;
                totalErrorMessage.Insert(0, "Error: ");
                LORRAVIAFlyoutControl.ShowInnerFlyoutMessage(totalErrorMessage.ToString(), drawingLayers, HorizontalAlignment.Center, VerticalAlignment.Top);
            }
            else if (useMessageBox)
            {
                // Owned by the application's main window, so the modal box opens over it.
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, totalErrorMessage.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (useViewportMessage)
            {
                totalErrorMessage.Insert(0, "Error: ");

                WpfDrawingLayers drawingLayers = Viewport?.Control as WpfDrawingLayers;
                // Without a WpfDrawingLayers control, the viewport message is silently skipped.
                if (drawingLayers != null)
                {
                    Point windowSize = drawingLayers.Transform.get_wind_extent();
                    Point windowOrigin = drawingLayers.Transform.get_wind_origin();
                    
                    if (navPoint == null)
                    {
                        // With no error point, the message is placed at the window centre, half
                        // the extent right of the origin and half below it. For example, origin
                        // (0, 100) and extent (200, 100) give (100, 50).
                        navPoint = new LORRAVIA2DPoint(windowOrigin.X + (windowSize.X / 2), windowOrigin.Y - (windowSize.Y / 2));
                    }

                    drawingLayers.AddViewportMessage(totalErrorMessage.ToString(), navPoint);
                }
            }
        }
    }
}
