using System.Collections.Generic;
using System.Windows.Input;

namespace LORRAVIA
{
    public class DrawPolylineEventHandler : DrawSimplePolylineEventHandler, IArcCircleEventHandler
    {
        protected static readonly KeyEventCommand CMD_ARC = new KeyEventCommand(Key.A, "arc", "Add an arc", "Arc", new EventActionHandler(CommonEventHandlerFunctions.drawArcOptions));
        protected static readonly KeyEventCommand CMD_CIRCLE = new KeyEventCommand(Key.I, "circle", "Add a circle", "Circle", new EventActionHandler(CommonEventHandlerFunctions.drawCircleOptions));

        /// <summary>
        /// Set by LogArcCircleFinish and consumed in PostProcessEventAdded, because the finishing
        /// event's ID is only available once that event has been added.
        /// </summary>
        private bool _recordArcCircleFinish = false;
        //output map event with arc/circle
        private readonly Dictionary<string, ArcCircleHelper> _arcCircleLookup = new Dictionary<string, ArcCircleHelper>();
        //finish ouput map event for arc/circle. (just record for undo until event is added)
        private readonly Dictionary<string, ArcCircleHelper> _arcCircleFinishLookup = new Dictionary<string, ArcCircleHelper>();

        public DrawPolylineEventHandler(CAD2DProjectViewContext context, bool forPolygon) : base(context, forPolygon)
        {
        }

        /// <summary>
        /// Non-null while an arc or circle is under construction. UndoAction uses this to send
        /// undone actions to the helper instead of the polyline.
        /// </summary>
        public ArcCircleHelper arcCircleHelper { get; set; }

        public void LogArcCircleStart(ArcCircleHelper helper, string event_id)
        {
            // The first helper logged for an ID is kept, so logging the same ID again does not
            // replace the map entry.
            if (!_arcCircleLookup.ContainsKey(event_id))
            {
                _arcCircleLookup.Add(event_id, helper);
            }

            arcCircleHelper = helper;
            
            if (arcCircleHelper is CircleHelper)
            {
                // A circle is a closed shape, so the polyline becomes a polygon. UndoAction puts
                // back the _forPolygon value.
                _constructingPolyline.SetIsPolygon(true);
            }
            _constructingPolyline.StartConstructingFromBuilder(helper);
            arcCircleHelper.SetFinishingListener(LogArcCircleFinish);
        }

        public void LogArcCircleFinish(ArcCircleHelper helper)
        {
            _recordArcCircleFinish = true;
            _constructingPolyline.FinishConstructingFromBuilder();
            if (helper is CircleHelper)
            {
                // After an arc, vertex entry continues as normal. A circle is closed, so the whole
                // draw event completes at once.
                CompleteEvent();
            }
        }
        protected override void PostProcessEventAdded()
        {
            if (_recordArcCircleFinish)
            {
                UIEventAction lastOpEvent = CurrentEvent();
                // For example, if the finish happened during event e7, e7 now maps to this helper,
                // and undoing e7 later reopens it.
                _arcCircleFinishLookup.Add(lastOpEvent.GetID(), arcCircleHelper);
                _recordArcCircleFinish = false;
                // Cleared so that later undos are no longer routed to the finished helper.
                arcCircleHelper = null;
            }
        }

        public ArcCircleHelper LookupArcCircleHelper(string id)
        {
            if (id == null) { return null; }
            if (!_arcCircleLookup.ContainsKey(id)) { return null; }
            return _arcCircleLookup[id];
        }
        public ArcCircleHelper LookupFinishArcCircleHelper(string id)
        {
            if (id == null) { return null; }
            if (!_arcCircleFinishLookup.ContainsKey(id)) { return null; }
            return _arcCircleFinishLookup[id];
        }


        /// <summary>
        /// Order matters. While a helper is active, every undone action goes to it. Only when no
        /// helper is active can an undone action reopen a finished helper, and only after that is
        /// plain vertex undo used.
        /// </summary>
        protected override bool UndoAction(UIEventAction action)
        {
            //might be undoing arc or circle.
            if (this.arcCircleHelper != null)
            {
                bool wasStarting = false;
                ArcCircleHelper helper = LookupArcCircleHelper(action.GetID());
                // Reference comparison: if the undone action is the one that started the current
                // helper, helper construction is backed out entirely rather than by one step.
                if (helper != null && helper == this.arcCircleHelper)
                {
                    wasStarting = true;
                }

                arcCircleHelper.Undo();
                if (wasStarting)
                {
                    if (arcCircleHelper is CircleHelper)
                    {
                        // Puts back the polygon setting the handler was created with, undoing the
                        // override that a circle applied.
                        _constructingPolyline.SetIsPolygon(_forPolygon);
                    }
                    _constructingPolyline.UndoStartConstructingFromBuilder(arcCircleHelper);
                    this.arcCircleHelper = null;
                }

                return true;
            }

            {
                ArcCircleHelper helper = LookupFinishArcCircleHelper(action.GetID());
                if (helper != null)
                {
                    // Reactivates the helper whose finish is being undone, so the next undos go
                    // back into it.
                    this.arcCircleHelper = helper;
                    arcCircleHelper.StartAgain();
                    _constructingPolyline.UndoFinishConstructingFromBuiler(arcCircleHelper);

                    return true;
                }
            }
            return _internal_Undo(action);
        }

        /// <summary>
        /// Mirrors UndoAction. An action that started a helper restarts it. Otherwise, while a
        /// helper is active, redo steps the helper until Redo returns false, and then the helper's
        /// built points become the polyline.
        /// </summary>
        protected override bool RedoAction(UIEventAction action)
        {
            {
                ArcCircleHelper helper = LookupArcCircleHelper(action?.GetID());
                if (helper != null)
                {
                    arcCircleHelper = helper;
                    if (arcCircleHelper is CircleHelper)
                    {
                        _constructingPolyline.SetIsPolygon(true);
                    }
                    _constructingPolyline.StartConstructingFromBuilder(arcCircleHelper);
                    return true;
                }
            }
            if (arcCircleHelper != null)
            {
                if (arcCircleHelper.Redo())
                {
                    return true;
                }
                //helper finished and event needs to continue.
                _constructingPolyline.SetNewPolyline(arcCircleHelper.BuiltPoints);
                // Clearing the helper ends helper mode, so later redos go to vertex redo.
                arcCircleHelper = null;
                return true;
            }
            return _internal_Redo(action);
        }

        protected override List<KeyEventCommand> GetCommandListComponent()
        {
            List<KeyEventCommand> commands = new List<KeyEventCommand>() { CMD_ARC };
            // Circle is offered only while fewer than two vertices exist. This includes the time
            // before StartActions, when _constructingPolyline is still null.
            if (_constructingPolyline == null || _constructingPolyline.GetNumVertices() < 2)
            {
                commands.Add(CMD_CIRCLE);
            }
            commands.AddRange(base.GetCommandListComponent());
            return commands;
        }

        protected override string GetContextMenuComponent()
        {
            return ContextMenuHelper.append_menus("DoneContextMenuViewParam", "SeperatorContextMenu", "UndoRedoContextMenu", "SeperatorContextMenu", "CancelContextMenuViewParam");
        }
    }
}
