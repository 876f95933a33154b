/*
 * Moves selected geometry interactively. After the selection stage, setupObjectsToTranslate
 * averages the objects' rough centres and the preview clones their nodes into temporary geometry.
 * Each mouse move reverses the previous translation and applies the vector from the control point
 * to the cursor. A left release, or typed coordinates, fixes _offset. Completion restores the
 * objects from their clones and submits a TranslateAction to the project's ActionManager. Cleanup
 * and undo also end the preview. NodeTranslateEventHandler obtains its objects from a node
 * selection, while DynamicTranslateEventHandler receives them and a start point in its
 * constructor.
 */
using LORRAVIA.AppActions;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    #region Classes

    public abstract class TranslateEventHandler : SelectionBasedEventHandler, ISnapEventHandler
    {
        /// <summary>
        /// Average of the objects' rough centres; it is the default reference point for offsets.
        /// </summary>
        protected LORRAVIA2DPoint _roughCenter;
        /// <summary>
        /// Final translation vector handed to TranslateAction; set by ProcessEvent from a click or
        /// typed coordinates.
        /// </summary>
        protected LORRAVIA2DVector _offset;
        protected IEnumerable<ITranslateable> _objectsToTranslate;
        /// <summary>
        /// Translation applied by the last preview move; it stays null until the first move so
        /// nothing is reversed then.
        /// </summary>
        private LORRAVIA2DVector _lastTranslation;

        protected abstract IEnumerable<ITranslateable> getObjectsToTranslate();

        /// <summary>
        /// Point that offsets are measured from; DynamicTranslateEventHandler overrides it with its
        /// starting point.
        /// </summary>
        protected virtual LORRAVIA2DPoint controlPoint
        {
            get { return _roughCenter; }
        }

        /// <summary>
        /// The 1 passed to the base sets up the selection stages, and the project is kept for
        /// temporary geometry and the action manager.
        /// </summary>
        public TranslateEventHandler(CAD2DProject proj, CAD2DViewContext context) : base(context, 1) 
        {
            project = proj;
        }

        protected override void setupSelectionHighlights()
        {
            setSelectionHighlightPen(
                SelectStep.MAIN,
                ThemeControl.CurrentModePenDictionary["BlueHighlight"]
                );
        }

        protected override void addValidSelectionType(int selectionStage, Type objectType, bool includeSubTypes)
        {
            base.addValidSelectionType(selectionStage, objectType, includeSubTypes);
        }

        /// <summary>
        /// Example: centres (0,0) and (4,2) sum to (4,2), and dividing by 2 gives (2,1). At least
        /// one object is needed, since First throws on an empty sequence.
        /// </summary>
        protected void setupObjectsToTranslate()
        {
            _objectsToTranslate = getObjectsToTranslate();

            List<LORRAVIA2DPoint> centers = new List<LORRAVIA2DPoint>();
            foreach (ITranslateable c in _objectsToTranslate)
                centers.Add(c.GetRoughCenter());

            _roughCenter = centers.First();
            for (int i = 1; i < centers.Count; i++)
                _roughCenter += centers[i];
            _roughCenter /= centers.Count;
        }

        /// <summary>
        /// The first recorded event is the selection, so that is when the objects are gathered and
        /// the preview starts.
        /// </summary>
        protected override void PostProcessEventAdded()
        {
            if (events.Count == 1)
            {
                setupObjectsToTranslate();
                beginPreviewObjectsToTranslate();
            }

            base.PostProcessEventAdded();
        }

        /// <summary>
        /// Undoing the selection puts the objects back from their clones and drops them, so mouse
        /// moves stop translating.
        /// </summary>
        protected override bool UndoAction(UIEventAction action)
        {
            if (action is SelectionAction)
            {
                endPreviewObjectsToTranslate();
                
                _objectsToTranslate = null;
            }
            
            return base.UndoAction(action); 
        }

        /// <summary>
        /// The base redo runs first so the selection is restored before the objects and preview are
        /// rebuilt from it.
        /// </summary>
        protected override bool RedoAction(UIEventAction action)
        {
            bool result = base.RedoAction(action);
            if (action is SelectionAction)
            {
                setupObjectsToTranslate();
                beginPreviewObjectsToTranslate();
            }
            return result;
        }

        /// <summary>
        /// Clones of all objects' nodes are added to temporary geometry in one call, so the preview
        /// can be cleared in one call as well.
        /// </summary>
        private void beginPreviewObjectsToTranslate()
        {
            List<CAD2DGeometryNode> clones = new List<CAD2DGeometryNode>();
            foreach (ITranslateable t in _objectsToTranslate)
            {
                IEnumerable<CAD2DGeometryNode> tClones = t.GenerateNodeClones();
                clones.AddRange(tClones);
            }
            project.TemporaryGeometry.AddTemporaryNodes(clones, true);
        }

        /// <summary>
        /// The null check makes a second call harmless; completion nulls the objects, so the later
        /// Cleanup call does nothing.
        /// </summary>
        private void endPreviewObjectsToTranslate()
        {
            if (_objectsToTranslate != null)
            {
                foreach (ITranslateable t in _objectsToTranslate)
                {
                    t.RestoreFromClones();
                    t.ClearClonedNodes();
                }
                project.TemporaryGeometry.ClearTemporaryGeometry(true);
            }
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }

        /// <summary>
        /// Complete once the selection is done and exactly one further event, the click or typed
        /// offset, has been recorded.
        /// </summary>
        public override bool CanComplete()
        {
            return IsSelectionComplete() && NumNonSelectionEvents() == 1;
        }

        /// <summary>
        /// Once the selection is done, only valid keys and left-button releases are accepted;
        /// before that the base rules apply.
        /// </summary>
        protected override bool IsValidAction(UIEventAction action)
        {
            if (IsSelectionComplete())
            {
                KeyClickAction KCAction = action as KeyClickAction;
                if (KCAction != null && KCAction.IsValid())
                {
                    return true;
                }

                MouseClickAction MCAction = action as MouseClickAction;
                if (MCAction != null)
                {
                    if (MCAction.mb == MouseButton.Left && MCAction.mb_state == MouseButtonState.Released)
                    {
                        return true;
                    }
                }

                return false;
            }

            return base.IsValidAction(action);
        }

        /// <summary>
        /// Left releases can always be recorded; anything else is left to the base.
        /// </summary>
        protected override bool CanAddEvent(UIEventAction action)
        {
            MouseClickAction MCAction = action as MouseClickAction;
            if (MCAction != null)
            {
                if (MCAction.mb == MouseButton.Left && MCAction.mb_state == MouseButtonState.Released)
                {
                    return true;
                }
            }

            return base.CanAddEvent(action);
        }

        public override void Cleanup()
        {
            base.Cleanup();

            endPreviewObjectsToTranslate();

            // Resets the project's active operation to "Idle" whether the handler completed or was
            // cancelled.
            project.ActiveOperation = "Idle";
        }

        /// <summary>
        /// Example: control point (0,0). A move to (3,4) translates by (3,4). A later move to (5,4)
        /// first applies (-3,-4) and then (5,4), so the net shift follows the cursor rather than
        /// accumulating.
        /// </summary>
        public override void HandleMouseMove(Point pt)
        {
            if (_objectsToTranslate != null)
            {
                if (IsSelectionComplete() && !IsComplete())
                {
                    Point uPt = new Point(pt.X, pt.Y);
                    LORRAVIA2DVector translation = new LORRAVIA2DVector(controlPoint, uPt);
                    if (_lastTranslation != null)
                    {
                        foreach (ITranslateable t in _objectsToTranslate)
                        {
                            t.Translate(-1 * _lastTranslation, viewContext.ShowBoundaryIntersections);
                        }
                    }
                    _lastTranslation = translation;

                    foreach (ITranslateable t in _objectsToTranslate)
                    {
                        t.Translate(translation, viewContext.ShowBoundaryIntersections);
                    }
                }
            }

            base.HandleMouseMove(pt);
        }

        /// <summary>
        /// The two selection-complete blocks are independent: a key sets success through commands
        /// or coordinates, a left release sets it and the offset, and only before selection is the
        /// base consulted.
        /// </summary>
        public override bool ProcessEvent(UIEventAction action)
        {
            Point resultPt = default(Point);
            bool success = false;
            if (IsSelectionComplete())
            {
                KeyClickAction KCAction = action as KeyClickAction;
                if (KCAction != null)
                {
                    success = IsProcessedByCommands(KCAction);
                    // Text that no command claims is parsed as coordinates, and the parsed X and Y
                    // become the offset directly, not measured from the control point.
                    if (!success && !string.IsNullOrWhiteSpace(KCAction.key_command))
                    {
                        if (CoordinateStringParser.ParseCoordinates(KCAction.key_command, out resultPt))
                        {
                            _offset = new LORRAVIA2DVector(resultPt.X, resultPt.Y);
                            success = true;
                        }
                    }
                }
            }

            if (IsSelectionComplete())
            {
                MouseClickAction MCAction = action as MouseClickAction;
                if (MCAction != null && MCAction.mb == MouseButton.Left && MCAction.mb_state == MouseButtonState.Released)
                {
                    success = true;
                    // A clicked offset is the vector from the control point to the release point.
                    _offset = new LORRAVIA2DVector(controlPoint, MCAction.mouse_pt);
                }
            }

            if (!IsSelectionComplete())
            {
                success = base.ProcessEvent(action);
            }
            return success;
        }

        /// <summary>
        /// The preview is undone first so the TranslateAction starts from the objects' original
        /// positions, and nulling the objects keeps Cleanup from restoring them again.
        /// </summary>
        protected override bool PerformEventCompletionActions()
        {
            endPreviewObjectsToTranslate();

            TranslateAction action = new TranslateAction(stagedProject as ICAD2DStagedProject, _objectsToTranslate, _offset, viewContext.ShowBoundaryIntersections);

            _objectsToTranslate = null;

            bool result = project.ActionManager.Do(action);

            if (!result)
            {
                // On failure, the action's rule errors are shown and false is returned.
                ShowErrorMessages(action.RuleErrorMessages);
            } 

            return result;
        }
    }

    // the node based version of the event handler
    public class NodeTranslateEventHandler : TranslateEventHandler
    {
        public override string OperationString
        {
            get { return "TranslatingGeometry"; }
        }

        public NodeTranslateEventHandler(CAD2DProject proj, CAD2DViewContext context) : base(proj, context)
        {
        }

        protected override void setupSelectionModes()
        {
            addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectNodes);
        }

        protected override void setupSelectionTypes()
        {
            addValidSelectionType(SelectStep.MAIN, typeof(ITranslateable), true);
        }

        protected override void setupSelectionPrompts()
        {
            setSelectionCustomPrompt(SelectStep.MAIN, "Select nodes to translate");
        }

        /// <summary>
        /// Before any event, only CMD_DONE is offered; afterwards the base command list is used.
        /// </summary>
        protected override List<KeyEventCommand> GetCommandListComponent()
        {
            List<KeyEventCommand> list = new List<KeyEventCommand>();
            if (events.Any())
            {
                list.AddRange(base.GetCommandListComponent());
            }
            else
            {
                list.Add(CMD_DONE);
            }

            return list;
        }

        protected override IEnumerable<ITranslateable> getObjectsToTranslate()
        {
            // Cast throws if a selected node is not ITranslateable; setupSelectionTypes limits the
            // selection to that type.
            return GetSelectedNodes(SelectStep.MAIN).Cast<ITranslateable>();
        }

        protected override string GetPromptComponent()
        {
            if (IsSelectionComplete())
            {
                return "Enter offset for selected nodes";
            }

            return base.GetPromptComponent();
        }

        /// <summary>
        /// After selection, the menu offers undo/redo, a separator and cancel; before that the base
        /// selection menu is used.
        /// </summary>
        protected override string GetContextMenuComponent()
        {
            if (!IsSelectionComplete())
            {
                return base.GetContextMenuComponent();
            }

            List<string> menus = new List<string>();
            menus.Add("UndoRedoContextMenu");
            menus.Add("SeperatorContextMenu");
            menus.Add("CancelContextMenuViewParam");

            return ContextMenuHelper.append_menus(menus.ToArray());
        }
    }

    public class DynamicTranslateEventHandler : TranslateEventHandler
    {
        /// <summary>
        /// Objects supplied by the caller; getObjectsToTranslate returns them as given.
        /// </summary>
        private IEnumerable<ITranslateable> _selectionsToTranslate;

        #region Properties

        /// <summary>
        /// Offsets are measured from the point where the drag began instead of from the averaged
        /// centre.
        /// </summary>
        protected override LORRAVIA2DPoint controlPoint
        {
            get { return _startingPoint; }
        }

        public override bool CommandControlOn => false;

        #endregion

        public override string OperationString => "DynamicTranslation";
        private LORRAVIA2DPoint _startingPoint;

        public DynamicTranslateEventHandler(CAD2DProject proj, CAD2DViewContext context,
            IEnumerable<ITranslateable> translateables, LORRAVIA2DPoint startingPoint): base(proj, context)
        {
            // When the only object is moving a single vertex, the start point is replaced by that
            // vertex's rough centre, so the vertex lands exactly on the cursor.
            if (translateables.Count() == 1)
            {
                TranslateableVertices translatableVertices = translateables.First() as TranslateableVertices;
                if (translatableVertices != null && translatableVertices.IsTranslatingSingleVertex())
                    startingPoint = translatableVertices.GetRoughCenter();
            }

            _selectionsToTranslate = translateables;
            _startingPoint = startingPoint;

            // The flag is set to true for this handler.
            endOnFailure = true;
        }

        protected override IEnumerable<ITranslateable> getObjectsToTranslate()
        {
            return _selectionsToTranslate;
        }

        protected override void setupSelectionModes()
        {
            addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectNodes);
            addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectVertices);
            addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectSegments);
        }

        protected override void setupSelectionTypes()
        {
            addValidSelectionType(SelectStep.MAIN, typeof(Polyline2DNode), true);
        }

        protected override void setupSelectionPrompts()
        {
            // An empty selection prompt, since GetPromptComponent always returns the fixed drag
            // text.
            setSelectionCustomPrompt(SelectStep.MAIN, "");
        }

        protected override string GetPromptComponent()
        {
            return "Drag selections for translation";
        }

        public override void StartActions()
        {
            base.StartActions();
        }
    }

    #endregion
}
