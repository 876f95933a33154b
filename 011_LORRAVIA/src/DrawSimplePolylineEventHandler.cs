/*
 * Draws a polyline or polygon from left-button presses and typed coordinates. StartActions creates
 * a ConstructingPolyline and shows it as temporary geometry. ProcessEvent then adds points, mouse
 * moves drag the last point, and a Done key command completes the event once the polyline is
 * formed, committing a new Polyline2DNode through the action manager. Coordinate-table edits are
 * stored in two maps keyed by event ID, so undo and redo can swap whole point lists instead of
 * single vertices. Cleanup discards the construction and sets the project's active operation to
 * Idle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.UserInterface;


namespace LORRAVIA
{
    public class DrawSimplePolylineEventHandler : MouseEventHandler, IConstructingPolylineEventHandler, ICanEnterCoordinatesAsCommand, IOrthoSnapEventHandler, ISnapEventHandler
    {
        /// <summary>
        /// Its handler reads and replaces the polyline through this class's GetConstructingPolyline
        /// and LogPolylineCoordinates.
        /// </summary>
        protected static readonly KeyEventCommand CMD_TABLE = new KeyEventCommand(Key.T, "table", "Edit coordinates as an X,Y table", "Coordinates", new EventActionHandler(CommonEventHandlerFunctions.editPolylineCoordinates));
        
        /// <summary>
        /// Null before StartActions and after Cleanup. CanComplete and HandleMouseMove allow for
        /// null, while the other members expect it to be set.
        /// </summary>
        protected ConstructingPolyline _constructingPolyline;
        /// <summary>
        /// The polygon setting chosen at creation. DrawPolylineEventHandler restores it after
        /// undoing a circle.
        /// </summary>
        protected readonly bool _forPolygon;

        public override string OperationString
        {
            get { return "DrawingPolyline"; }
        }
        public ConstructingPolyline GetConstructingPolyline()
        {
            return _constructingPolyline;
        }
        public override bool EventAllowsSelection
        {
            get { return false; }
        }
        /// <summary>
        /// Point lists from before and after each coordinate-table edit, keyed by the ID of the
        /// action that made the edit.
        /// </summary>
        private readonly Dictionary<string, List<LORRAVIA2DPoint>> _polyOldPtsLookup = new Dictionary<string, List<LORRAVIA2DPoint>>();
        private readonly Dictionary<string, List<LORRAVIA2DPoint>> _polyNewPtsLookup = new Dictionary<string, List<LORRAVIA2DPoint>>();

        public DrawSimplePolylineEventHandler(CAD2DProjectViewContext context, bool forPolygon)
            :base(context.CAD2DProject, context.viewContext)
        {
            _forPolygon = forPolygon;
        }
        protected virtual Polyline2DNode GetTemporaryPolylineNode()
        {
            return new Polyline2DNode(_constructingPolyline, OperationString, stagedProject);
        }
        public override void StartActions()
        {
            base.StartActions();

            // Created after the base start-up and before the temporary node, because
            // GetTemporaryPolylineNode passes it to the node.
            _constructingPolyline = new ConstructingPolyline(_forPolygon);

            project.TemporaryGeometry.AddTemporaryNode(GetTemporaryPolylineNode(), true);
        }

        #region Undo/Redo methods

        protected override bool UndoAction(UIEventAction action)
        {
            return _internal_Undo(action);
        }
        protected override bool RedoAction(UIEventAction action)
        {
            return _internal_Redo(action);
        }
        /// <summary>
        /// For a coordinate-table action, restores the saved point list. For any other action
        /// IsValidAction accepts, removes the last point. Returns true for any non-null action,
        /// including one that was rejected and so left the points unchanged.
        /// </summary>
        protected bool _internal_Undo(UIEventAction newEvent)
        {
            if (newEvent != null)
            {
                List<LORRAVIA2DPoint> prePts = LookupPolyPts(_polyOldPtsLookup, newEvent.GetID());
                if (prePts != null)
                {
                    _constructingPolyline.SetNewPolyline(prePts);
                    return true;
                }
            }


            if (IsValidAction(newEvent))
            {
                _constructingPolyline.UndoLastPoint();
            }
            return newEvent != null;
        }
        /// <summary>
        /// For a coordinate-table action, reapplies the edited list. Any other non-null action is
        /// replayed through ProcessEvent, and ProcessEvent's result is ignored.
        /// </summary>
        protected bool _internal_Redo(UIEventAction newEvent)
        {
            if (newEvent != null)
            {
                List<LORRAVIA2DPoint> newPts = LookupPolyPts(_polyNewPtsLookup, newEvent.GetID());
                if (newPts != null)
                {
                    _constructingPolyline.SetNewPolyline(newPts);
                    return true;
                }

                ProcessEvent(newEvent);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first write for each ID is kept. Later edits logged under an ID already present are
        /// not recorded.
        /// </summary>
        public void LogPolylineCoordinates(List<LORRAVIA2DPoint> old_pts, List<LORRAVIA2DPoint> new_pts, string event_id)
        {
            if (!_polyOldPtsLookup.ContainsKey(event_id))
            {
                _polyOldPtsLookup.Add(event_id, old_pts);
            }
            if (!_polyNewPtsLookup.ContainsKey(event_id))
            {
                _polyNewPtsLookup.Add(event_id, new_pts);
            }
        }
        protected static List<LORRAVIA2DPoint> LookupPolyPts(Dictionary<string, List<LORRAVIA2DPoint>> dict, string event_id)
        {
            if (dict.ContainsKey(event_id))
            {
                return dict[event_id];
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Only a Done key command ends the event, and only if the polyline is formed. Clicks alone
        /// never complete it.
        /// </summary>
        protected override bool IsComplete()
        {
            UIEventAction currentEvent = CurrentEvent();
            if (currentEvent != null)
            {
                KeyClickAction keyClick;
                if (((keyClick = (currentEvent as KeyClickAction)) != null))
                {
                    
                    if (CMD_DONE.ShouldHandle(keyClick))
                    {
                        return CanComplete();
                    }
                }
            }
            return false;
        }
        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed(); 
        }
        protected override bool IsValidAction(UIEventAction action)
        {
            MouseClickAction mouseAction = action as MouseClickAction;
            // Presses, not releases, add vertices here, unlike the boundary application handlers.
            if ((mouseAction != null) &&
                mouseAction.mb == MouseButton.Left &&
                mouseAction.mb_state == MouseButtonState.Pressed)
            {
                return true;
            }

            KeyClickAction keyAction = action as KeyClickAction;
            // A key action passes when IsValid reports true. ProcessEvent then tells command keys
            // apart from typed coordinates.
            if ((keyAction != null) && keyAction.IsValid())
            { return true; }

            return false;
        }
        public override bool ProcessEvent(UIEventAction action)
        {
            bool handled_event = false;

            MouseClickAction clickAction;
            if
            (((clickAction = ( action as MouseClickAction)) != null) &&
                clickAction.mb == MouseButton.Left &&
                clickAction.mb_state == MouseButtonState.Pressed)
            {
                _constructingPolyline.AddPoint(clickAction.mouse_pt);
                handled_event = true;
            }
            else
            {
                //otherwise it might be a command
                KeyClickAction keyAction;
                if (((keyAction = (action as KeyClickAction)) != null))
                {
                    // Command keys take priority. Only non-blank text that no command handled is
                    // parsed as a coordinate.
                    handled_event = IsProcessedByCommands(keyAction);

                    if (!handled_event && !string.IsNullOrWhiteSpace(keyAction.key_command))
                    {
                        Point transformed_key_pt = new Point();

                        Point? previouslyAddedPoint = _constructingPolyline.GetPreviouslyAddedPoint();
                        // The typed text is resolved with the previously added point and the
                        // view's coordinate mode available. Text that cannot be resolved leaves
                        // the event unhandled.
                        bool resolved = CoordinateInputCommands.GetTransformedPoint(ref transformed_key_pt, keyAction.key_command, previouslyAddedPoint, viewContext.CoordsMode);
                        if (resolved)
                        {
                            _constructingPolyline.AddPoint(transformed_key_pt);
                            handled_event = true;
                        }
                    }
                }
            }

            return handled_event;
        }
        public override void HandleMouseMove(Point pt)
        {
            // Before StartActions or after Cleanup there is no construction, so mouse moves are
            // ignored.
            _constructingPolyline?.MoveLastPoint(pt);
        }
        public override void Cleanup()
        {
            base.Cleanup();
            project?.TemporaryGeometry.ClearTemporaryGeometry(false);
            
            _constructingPolyline = null;

            // Reset only when a project exists, matching the null-conditional call above.
            if (project != null) { project.ActiveOperation = "Idle"; }
        }

        protected virtual Polyline2DNode GetNewPolylineNode()
        {
            bool isPolygonOverride;
            return new Polyline2DNode(
                new Intersecting2DPolyline(GetEnteredVertices(out isPolygonOverride), _constructingPolyline.IsPolygon || isPolygonOverride),
                "Polyline", 
                base.stagedProject);
        }

        /// <summary>
        /// If an open polyline ends on its first point, the repeated last point is removed and the
        /// shape is reported as a polygon. For example, (0,0),(4,0),(4,3),(0,0) becomes three
        /// vertices with isPolygonOverride set to true.
        /// </summary>
        protected virtual List<LORRAVIA2DPoint> GetEnteredVertices(out bool isPolygonOverride)
        {
            isPolygonOverride = false;
            List<LORRAVIA2DPoint> pts = _constructingPolyline.GetEnteredVertices();
            if (!_constructingPolyline.IsPolygon &&
                pts.First().IsEqualTo(pts.Last()))
            {
                isPolygonOverride = true;
                //this is also a poly.
                pts.RemoveLast();
            }
            return pts;
        }


        /// <summary>
        /// The node is built from the entered vertices at completion time. If the action is
        /// refused, its rule errors are shown and false is returned.
        /// </summary>
        protected override bool PerformEventCompletionActions()
        {
            CAD2DAddNodeAction action = new CAD2DAddNodeAction(stagedProject as ICAD2DStagedProject, GetNewPolylineNode(), project.Database);

            bool success = project.ActionManager.Do(action);

            if (!success)
            {
                ShowErrorMessages(action.RuleErrorMessages);
            }

            return success;
        }

        protected override List<KeyEventCommand> GetCommandListComponent()
        {
            List<KeyEventCommand> commands = new List<KeyEventCommand>() { CMD_TABLE };
            commands.AddRange(base.GetCommandListComponent());
            return commands;
        }
        protected override string GetContextMenuComponent()
        {
            return ContextMenuHelper.append_menus( "DoneContextMenuViewParam", "SeperatorContextMenu", "UndoRedoContextMenu", "SeperatorContextMenu", "CancelContextMenuViewParam");
        }
        protected override System.Windows.Input.Cursor GetCursorComponent()
        {
            //snap custom cursor holds no icon
            if (viewContext.SnapOn) { return ThemeControl.GetCustomCursor("Null"); }
            return Cursors.Cross;
        }

        protected override string GetPromptComponent()
        {
            return _forPolygon ? "Click to add vertices to the polygon" : "Click to add vertices to the polyline";
        }
        protected override string GetUndoRedoTextComponent()
        {
            return _forPolygon ? "Constructing Polygon" : "Constructing Polyline" ;
        }
        /// <summary>
        /// Coordinate mode is shown only after at least one event has been recorded.
        /// </summary>
        public bool ShouldDisplayCoordinatesMode()
        {
            return events.Count > 0;
        }

        /// <summary>
        /// Ortho snapping is measured from the last entered vertex. Null means nothing has been
        /// entered yet, so there is no origin.
        /// </summary>
        public LORRAVIA2DPoint GetOrthoOrigin()
        {
            Point? previouslyEnteredPoint = _constructingPolyline.GetPreviouslyEnteredPoint();
            if (previouslyEnteredPoint.HasValue)
            {
                return new LORRAVIA2DPoint(previouslyEnteredPoint.Value);
            }
            return null;
        }
    }
}
