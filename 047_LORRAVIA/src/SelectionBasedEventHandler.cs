/*
 * Drives a multi-step selection command: each step records one selection, and any events that
 * follow are accepted only after all steps are filled. Subclasses supply per-step rules through
 * the four abstract setup methods, which StartActions runs first via setupSelectionSteps; the
 * protected helpers store allowed modes, allowed and forbidden node types, highlight pens, prompts
 * and single-selection flags, indexed by step. The count of recorded events selects the active
 * step, so filters, prompt, cursor and viewport selection mode all follow events.Count. A step is
 * committed by pressing Enter with something selected, or at start from the selection that existed
 * when the handler was built.
 */
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class SelectionBasedEventHandler : MouseEventHandler
    {
        /// <summary>
        /// True when the next step restricts no mode or allows the given one; once all steps are
        /// done, nothing is being selected.
        /// </summary>
        public bool IsSelectingType(eSelectionMode typeToCheck)
        {
            if (IsSelectionComplete())
            {
                return false;
            }
            ViewportSelectionMode nextStep = _validSelectionModes[events.Count];
            return nextStep.IsSelectingAnything() == false ||
                   nextStep.IsSelecting(typeToCheck);
        }

        protected abstract void setupSelectionModes();
        protected abstract void setupSelectionTypes(); //sets up valid and inValid classes
        protected abstract void setupSelectionHighlights();
        protected abstract void setupSelectionPrompts();
        protected bool selectionIsComplete { get { return events.Count >= _numSelectionSteps; } }

        public override bool EventAllowsSelection
        {
            get
            {
                return IsSelectionComplete() == false;
            }
        }

        public const string SelectOnlyInsideMenu = "SelectOnlyInsideContextMenu";
        public const string DoneSelectionMenu = "DoneSelectionContextMenu";

        /// <summary>
        /// Per-step allow list of (type, includeSubTypes) pairs; an empty list lets every node type
        /// through.
        /// </summary>
        private List<List<Tuple<Type, bool>>> _canSelectStepTypes;
        /// <summary>
        /// Per-step deny list, checked after the allow list; a match here rejects a node even if
        /// the allow list accepted it.
        /// </summary>
        private List<List<Tuple<Type, bool>>> _cannotSelectStepTypes;
        private List<bool> _isSingleSelectionStep;
        private List<Pen> _selectionStepHighlightPens;
        private List<string> _selectionStepCustomPrompt;
        /// <summary>
        /// Selection present in the view when the handler was built; StartActions may record it as
        /// the first step.
        /// </summary>
        private SelectedPieces _preselection;
        private int _numSelectionSteps;
        /// <summary>
        /// Allowed selection modes per step; a step whose mode selects nothing is treated as
        /// unrestricted.
        /// </summary>
        private List<ViewportSelectionMode> _validSelectionModes;

        public SelectionBasedEventHandler(CAD2DProject project, CAD2DViewContext context, int numSelectionSteps) : base(project, context)
        {
            _numSelectionSteps = numSelectionSteps;
            _canSelectStepTypes = new List<List<Tuple<Type, bool>>>(_numSelectionSteps);
            _cannotSelectStepTypes = new List<List<Tuple<Type, bool>>>(_numSelectionSteps);
            _validSelectionModes = new List<ViewportSelectionMode>(_numSelectionSteps);
            _selectionStepCustomPrompt = new List<string>();
            _isSingleSelectionStep = new List<bool>();

            // Every per-step list gets one entry per step so the setup helpers can index any valid
            // step: prompt "Select Nodes", multi-selection, empty type rules and a fresh mode.
            for (int i = 0; i < _numSelectionSteps; ++i)
            {
                _canSelectStepTypes.Add(new List<Tuple<Type, bool>>());
                _cannotSelectStepTypes.Add(new List<Tuple<Type, bool>>());
                _selectionStepCustomPrompt.Add("Select Nodes");
                _isSingleSelectionStep.Add(false);
                _validSelectionModes.Add(new ViewportSelectionMode());
            }
            // Captured at construction, before StartActions, so the selection made before the
            // command started can seed step one.
            _preselection = context.Selection.GetSelections();
            _selectionStepHighlightPens = new List<Pen>(_numSelectionSteps);
            for (int i = 0; i < _numSelectionSteps; ++i)
            {
                // Each step uses the theme's selection highlight pen until
                // setSelectionHighlightPen replaces it.
                _selectionStepHighlightPens.Add(ThemeControl.CurrentModePenDictionary[ThemeControl.CAD2D_SELECTION_HIGHLIGHT_PEN]);
            }
        }

        public SelectionBasedEventHandler(CAD2DViewContext context, int numSelectionSteps) : this(null, context, numSelectionSteps)
        {

        }

        /// <summary>
        /// Builds the viewport selection mode for the step that is filled next.
        /// </summary>
        protected void setupViewContextSelectionModeForActiveSelectionStage()
        {
            var context = viewContext.Selection;
            var selectionMode = context.ActiveSelectionMode.Clone();
            if (IsSelectionComplete() == false)
            {
                var nextStep = _validSelectionModes[events.Count];
                if (nextStep.IsSelectingAnything())
                {
                    // The active mode is kept when it fits the step; it is overwritten with the
                    // step's own mode only if it allows something the step forbids.
                    if (selectionMode.ContainsInvalidSelection(nextStep))
                        selectionMode.Copy(nextStep);
                }
            }
            else
            {
                // With all steps filled, further clicks select nothing.
                selectionMode.SetNoSelection();
            }
            // The first call uses SetTemporarySelectionMode; later calls, made after a step is
            // recorded, use SetNewTemporarySelectionMode.
            if (events.Any() == false)
            {
                viewContext.Selection.SetTemporarySelectionMode(selectionMode);
            }
            else
            {
                viewContext.Selection.SetNewTemporarySelectionMode(selectionMode);
            }
        }

        /// <summary>
        /// Must run before setupViewContextSelectionModeForActiveSelectionStage, which reads the
        /// per-step modes stored by these calls.
        /// </summary>
        protected void setupSelectionSteps()
        {
            setupSelectionModes();
            setupSelectionTypes();
            setupSelectionHighlights();
            setupSelectionPrompts();
        }

        /// <summary>
        /// A stage at or beyond the step count is ignored without error, as in each of the helpers
        /// below.
        /// </summary>
        protected void addValidSelectionMode(int selectionStage, eSelectionMode validSelectionMode)
        {
            if (selectionStage >= _numSelectionSteps)
            {
                return;
            }
            _validSelectionModes[selectionStage].SetUsingSelectionMode(validSelectionMode, true);
        }

        protected virtual void addValidSelectionType(int selectionStage, Type objectType, bool includeSubTypes)
        {
            if (selectionStage >= _numSelectionSteps)
            {
                return;
            }
            _canSelectStepTypes[selectionStage].Add(new Tuple<Type, bool>(objectType, includeSubTypes));
        }

        protected void addInvalidSelectionType(int selectionStage, Type objectType, bool includeSubTypes)
        {
            if (selectionStage >= _numSelectionSteps)
            {
                return;
            }
            _cannotSelectStepTypes[selectionStage].Add(new Tuple<Type, bool>(objectType, includeSubTypes));
        }

        protected void setSelectionHighlightPen(int selectionStage, Pen highlightPen)
        {
            if (selectionStage >= _numSelectionSteps)
            {
                return;
            }
            _selectionStepHighlightPens[selectionStage] = highlightPen;
        }

        protected void setSelectionCustomPrompt(int selectionStage, string prompt)
        {
            if (selectionStage >= _numSelectionSteps)
            {
                return;
            }
            _selectionStepCustomPrompt[selectionStage] = prompt;
        }

        protected void setStepIsSingleSelection(int selectionStage)
        {
            if (selectionStage >= _numSelectionSteps)
            {
                return;
            }
            _isSingleSelectionStep[selectionStage] = true;
        }

        public bool IsSelectionComplete()
        {
            return events.Count >= _numSelectionSteps;
        }

        /// <summary>
        /// Reversing events puts them in recording order, so stage 0 is the first step. Returns
        /// null if that event is not a SelectionAction.
        /// </summary>
        protected HashSet<CAD2DGeometryNode> GetSelectedNodes(int stage)
        {
            var selectAction = events.Reverse().ElementAt(stage) as SelectionAction;
            if (selectAction != null)
            {
                return selectAction.Selection.SelectedNodes;
            }

            return null;
        }
        /// <summary>
        /// Suited to single-selection steps: HashSet order is unspecified, so with several nodes
        /// any one of them may be returned.
        /// </summary>
        public CAD2DGeometryNode GetSelectedNode(int stage)
        {
            var nodes = GetSelectedNodes(stage);
            if (nodes == null)
                return null;
            return nodes.First();
        }

        protected Dictionary<CAD2DGeometryNode, HashSet<int>> GetSelectedVertices(int stage)
        {
            var selectAction = events.Reverse().ElementAt(stage) as SelectionAction;
            if (selectAction != null)
            {
                return selectAction.Selection.SelectedVertices;
            }

            return null;
        }
        /// <summary>
        /// Takes the first node in the vertex map and the first index in its set; like
        /// GetSelectedNode, it is well defined only when the step picked exactly one vertex.
        /// </summary>
        public Tuple<CAD2DGeometryNode, int> GetSelectedVertex(int stage)
        {
            var vertices = GetSelectedVertices(stage).First();
            return new Tuple<CAD2DGeometryNode, int>(vertices.Key, vertices.Value.First());
        }

        protected Dictionary<CAD2DGeometryNode, HashSet<int>> GetSelectedSegments(int stage)
        {
            var selectAction = events.Reverse().ElementAt(stage) as SelectionAction;
            if (selectAction != null)
            {
                return selectAction.Selection.SelectedSegments;
            }

            return null;
        }
        public Tuple<CAD2DGeometryNode, int> GetSelectedSegment(int stage)
        {
            var vertices = GetSelectedSegments(stage).First();
            return new Tuple<CAD2DGeometryNode, int>(vertices.Key, vertices.Value.First());
        }

        /// <summary>
        /// Counts events recorded after the selection steps: with 2 steps, 5 events give 3, while 1
        /// event gives 0 rather than -1.
        /// </summary>
        protected int NumNonSelectionEvents()
        {
            var s = events.Count - _numSelectionSteps;
            return Math.Max(0, s);
        }

        /// <summary>
        /// Until every step is filled, only SelectionActions may be recorded; after that the base
        /// class decides.
        /// </summary>
        protected override bool CanAddEvent(UIEventAction action)
        {
            if (IsSelectionComplete() == false)
            {
                return action is SelectionAction;
            }
            else
            {
                return base.CanAddEvent(action);
            }
        }

        public override void StartActions()
        {
            // Setup comes first so the selection mode, the filters and the preselection check all
            // see the subclass's rules.
            setupSelectionSteps();
            setupViewContextSelectionModeForActiveSelectionStage();
            base.StartActions();
            // A valid preselection is recorded as step one without waiting for Enter; an invalid
            // one is cleared from the view.
            if (_preselection.AnythingSelected())
            {
                if (isSelectionValidForFirstStage(_preselection))
                {
                    AddEvent(new SelectionAction(_preselection, viewContext));
                    // A preselection that completes the handler has already cleaned it up and
                    // restored the selection mode.
                    if (IsActive)
                        setupViewContextSelectionModeForActiveSelectionStage();
                }
                else
                {
                    viewContext.Selection.ClearSelection();
                }
            }
        }

        /// <summary>
        /// Tests a selection against the current step's filter, which is the first step while no
        /// event is recorded, and counts every piece: each node, plus each vertex and segment
        /// index. Example: one node and two vertices on another node count as 3, which fails a
        /// single-selection first step.
        /// </summary>
        protected bool isSelectionValidForFirstStage(SelectedPieces selection)
        {
            var numSelections = 0;

            foreach (var node in selection.SelectedNodes)
            {
                if (DoesNodePassSelectionFilter(node) == false)
                {
                    return false;
                }
                ++numSelections;
            }

            // Entries with an empty index set are skipped and add nothing to the count.
            bool checkGeometrySelection(KeyValuePair<CAD2DGeometryNode, HashSet<int>> nodeToCheck)
            {
                if (nodeToCheck.Value.Any())
                {
                    if (DoesNodePassSelectionFilter(nodeToCheck.Key) == false)
                        return false;
                    numSelections += nodeToCheck.Value.Count;
                }
                return true;
            }

            foreach (var vertexSelection in selection.SelectedVertices)
            {
                if (checkGeometrySelection(vertexSelection) == false)
                {
                    return false;
                }
            }

            foreach (var segmentSelection in selection.SelectedSegments)
            {
                if (checkGeometrySelection(segmentSelection) == false)
                {
                    return false;
                }
            }
            if (_isSingleSelectionStep.First())
            {
                return (numSelections == 1);
            }
            return true;
        }


        protected override Cursor GetCursorComponent()
        {
            if (IsSelectionComplete())
            {
                return base.GetCursorComponent();
            }
            else
            {
                return ThemeControl.GetCustomCursor("Pickbox");
            }
        }

        /// <summary>
        /// While steps remain, handles only Enter: the current selection, minus pieces taken by
        /// earlier steps, is recorded as the next step, and the viewport mode moves on to the
        /// following step. Returns false in every case.
        /// </summary>
        public override bool ProcessEvent(UIEventAction action)
        {
            if (events.Count < _numSelectionSteps)
            {
                //handle the enter event
                var keyAction = action as KeyClickAction;
                if (keyAction != null)
                {
                    if (keyAction.keys.key == Key.Return)
                    {
                        SelectedPieces selection = GetCurrentStageSelection();
                        if (selection.AnythingSelected())
                        {
                            AddEvent(new SelectionAction(selection, viewContext));
                            setupViewContextSelectionModeForActiveSelectionStage();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns what is selected now minus anything taken by earlier steps, or a new empty
        /// selection when nothing is selected.
        /// </summary>
        public SelectedPieces GetCurrentStageSelection()
        {
            //get the current selection
            var selection = viewContext.Selection.GetSelections();

            //and remove any selection that intersects with a previous stage
            if (selection.AnythingSelected())
            {
                foreach (var step in events.OfType<SelectionAction>())
                {
                    selection.RemoveSelections(step.Selection);
                }
                return selection;
            }
            return new SelectedPieces();
        }

        public List<SelectedPieces> GetCurrentSelections()
        {
            List<SelectedPieces> selections = new List<SelectedPieces>();
            foreach (var step in events.OfType<SelectionAction>())
            {
                selections.Add(step.Selection);
            }
            return selections;
        }

        /// <summary>
        /// Refreshes the visualization of every node in the new step, including the nodes from
        /// GetSubSelectedNodes, before the base processing runs.
        /// </summary>
        protected override void PostProcessEventAdded()
        {
            var action = CurrentEvent() as SelectionAction;
            if (action != null)
            {
                var allSelectedNodes = new HashSet<CAD2DGeometryNode>(action.Selection.SelectedNodes);
                allSelectedNodes.AddRange(action.Selection.GetSubSelectedNodes());
                foreach (var node in allSelectedNodes)
                {
                    node.ForceVisualizationUpdate();
                }
            }

            base.PostProcessEventAdded();
        }

        protected override bool IsValidAction(UIEventAction action)
        {
            // Once all steps are filled, no action is valid here.
            if (!IsSelectionComplete())
            {
                return action is SelectionAction;
            }
            return false;
        }

        /// <summary>
        /// Scans steps in recording order and returns the pen of the first step that selected the
        /// node, or null if none did; the vertex and segment versions below match by node and index
        /// instead.
        /// </summary>
        public Pen GetHighlightPenForNode(CAD2DGeometryNode node)
        {
            var stepLimit = Math.Min(_numSelectionSteps, events.Count);
            for (int i = 0; i < stepLimit; ++i)
            {
                var nodes = GetSelectedNodes(i);
                if (nodes.Contains(node))
                {
                    return _selectionStepHighlightPens[i];
                }
            }
            return null;
        }

        public Pen GetHighlightPenForVertex(RFC2DEntity ent, int vertexIndex)
        {
            var stepLimit = Math.Min(_numSelectionSteps, events.Count);
            for (int i = 0; i < stepLimit; ++i)
            {
                var vertices = GetSelectedVertices(i);
                HashSet<int> indices;
                if (vertices.TryGetValue(ent.Node, out indices))
                {
                    if (indices.Contains(vertexIndex))
                    {
                        return _selectionStepHighlightPens[i];
                    }
                }
            }
            return null;
        }

        public Pen GetHighlightPenForSegment(RFC2DEntity ent, int segmentIndex)
        {
            var stepLimit = Math.Min(_numSelectionSteps, events.Count);
            for (int i = 0; i < stepLimit; ++i)
            {
                var segments = GetSelectedSegments(i);
                HashSet<int> indices;
                if (segments.TryGetValue(ent.Node, out indices))
                {
                    if (indices.Contains(segmentIndex))
                    {
                        return _selectionStepHighlightPens[i];
                    }
                }
            }
            return null;
        }

        public bool GetIsCurrentStepSingleSelection()
        {
            // Reports true after completion, so a finished command counts as single-select.
            return IsSelectionComplete() || _isSingleSelectionStep[events.Count];
        }

        /// <summary>
        /// A node passes when the current step's allow list is empty or matches it, no deny rule
        /// matches it, and no earlier step has selected it; every node fails once all steps are
        /// done. Example: with both lists empty, only nodes chosen in earlier steps are rejected.
        /// </summary>
        public bool DoesNodePassSelectionFilter(CAD2DGeometryNode entry)
        {
            if (IsSelectionComplete())
            {
                return false;
            }
            //can select step types empty means everything is okay
            var passesFilter = true;
            if (_canSelectStepTypes[events.Count].Any())
            {
                passesFilter = false;
                foreach (var selectionRule in _canSelectStepTypes[events.Count])
                {
                    if (entry.GetType().PassesFilter(selectionRule))
                    {
                        passesFilter = true;
                        break;
                    }
                }
            }

            if (passesFilter == false)
                return false;

            foreach (var selectionRule in _cannotSelectStepTypes[events.Count])
            {
                if (entry.GetType().PassesFilter(selectionRule))
                {
                    return false;
                }
            }

            if (isNodeAlreadySelected(entry))
            {
                return false;
            }

            return true;
        }

        protected bool isNodeAlreadySelected(CAD2DGeometryNode node)
        {
            // While steps remain, stepLimit equals events.Count, so every recorded event is
            // checked.
            var stepLimit = Math.Min(_numSelectionSteps, events.Count);
            for (int i = 0; i < stepLimit; ++i)
            {
                var selectAction = events.ElementAt(i) as SelectionAction;
                if (selectAction != null)
                {
                    if (selectAction.Selection.SelectedNodes.Contains(node))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected override string GetPromptComponent()
        {
            // Empty once all steps are done; otherwise the prompt set for the active step.
            if (IsSelectionComplete())
            {
                return "";
            }
            return _selectionStepCustomPrompt[events.Count];
        }

        public override void Cleanup()
        {
            // Clears the view selection and calls RestoreSelectionMode, following the temporary
            // modes set for each step.
            base.Cleanup();
            viewContext.Selection.ClearSelection();
            viewContext.Selection.RestoreSelectionMode();
        }

        protected override string GetContextMenuComponent()
        {
            return ContextMenuHelper.append_menus(
                SelectOnlyInsideMenu,
                "SeperatorContextMenu",
                DoneSelectionMenu,
                "SeperatorContextMenu",
                "UndoRedoContextMenu",
                "SeperatorContextMenu",
                "CancelContextMenuViewParam");
        }
    }

}
