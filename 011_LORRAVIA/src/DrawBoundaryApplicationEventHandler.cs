/*
 * Base handlers for placing a boundary application on the drawing.
 * DrawBoundaryApplicationEventHandler works on _applicationDefinition, which a subclass must set
 * before StartActions. Mouse moves preview the first point, and a left-button release fixes it.
 * Further moves then drag the second point, and a second release finishes. A point application
 * finishes on the first release. BoundaryApplicationsFromSelectionEventHandler completes once its
 * single selection step over polyline nodes, by vertices and/or segments, is satisfied.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public abstract class DrawBoundaryApplicationEventHandler : MouseEventHandler
    {
        /// <summary>
        /// Null at this level. A subclass constructor must assign it, because StartActions,
        /// ProcessEvent and HandleMouseMove all dereference it.
        /// </summary>
        protected BoundaryApplication _applicationDefinition = null;

        /// <summary>
        /// True when one click is enough. It sets the event count CanComplete requires and makes
        /// the first release finish construction.
        /// </summary>
        protected abstract bool isPointApplication { get; }

        public override string OperationString
        {
            get { return "DrawingBoundaryCondition"; }
        }
        public override bool EventAllowsSelection
        {
            get { return false; }
        }
        public DrawBoundaryApplicationEventHandler(CAD2DProject project, CAD2DViewContext context)
            :base(project, context)
        {
            
        }
        /// <summary>
        /// Construction is begun on the definition before the base start-up runs, so the first
        /// mouse move already has something to preview.
        /// </summary>
        public override void StartActions()
        {
            _applicationDefinition.BeginApplicationConstruction();
            base.StartActions();
        }
        public override bool CanComplete()
        {
            // Counts recorded events: 1 for a point application, 2 otherwise. For example, a
            // two-point application stays incomplete after its first release and completes after
            // its second.
            return events.Count == (isPointApplication ? 1 : 2);
        }
        public override bool ProcessEvent(UIEventAction action)
        {
            MouseClickAction clickAction;
            // The point is placed on the release, the click that MouseEventHandler records and
            // IsValidAction counts, so a single click both places and counts.
            if 
            (((clickAction = ( action as MouseClickAction)) != null) &&
                clickAction.mb == MouseButton.Left &&
                clickAction.mb_state == MouseButtonState.Released)
            {
                // No recorded events means this release starts the application. Any later one sets
                // the far end.
                if (!events.Any())
                {
                    // Fixes the first point at the release position, replacing the temporary point
                    // that HandleMouseMove has been moving.
                    _applicationDefinition.BoundaryConstruction.SetFirstPointPermanent(new LORRAVIA2DPoint(clickAction.mouse_pt.X, clickAction.mouse_pt.Y));

                    if (isPointApplication) { _applicationDefinition.FinishApplicationConstruction(); }
                }
                else
                {
                    _applicationDefinition.BoundaryConstruction.SetSecondPoint(new LORRAVIA2DPoint(clickAction.mouse_pt.X, clickAction.mouse_pt.Y));

                    _applicationDefinition.FinishApplicationConstruction();
                }
                return true;
            }
            return false;
        }
        protected override bool IsComplete()
        {
            return CanComplete();
        }
        /// <summary>
        /// Must stay in step with the filter in ProcessEvent. Presses and other buttons are
        /// rejected, so only left releases move the event count toward completion.
        /// </summary>
        protected override bool IsValidAction(UIEventAction action)
        {
            MouseClickAction mouseAction = action as MouseClickAction;
            return
                ((mouseAction != null) &&
                 mouseAction.mb == MouseButton.Left &&
                 mouseAction.mb_state == MouseButtonState.Released);
        }
        /// <summary>
        /// With no events recorded, the preview moves the first point. After the first release it
        /// drags the second point, so a two-point application shows its span live between the
        /// clicks.
        /// </summary>
        public override void HandleMouseMove(Point pt)
        {
            if (!events.Any())
            {
                _applicationDefinition.BoundaryConstruction.SetFirstPointTemp(new LORRAVIA2DPoint(pt.X, pt.Y));
                return;
            }
            _applicationDefinition.BoundaryConstruction.SetSecondPoint(new LORRAVIA2DPoint(pt.X, pt.Y));
        }
        /// <summary>
        /// Temporary geometry is cleared before the base cleanup, which removes the preview node
        /// that a subclass may have added.
        /// </summary>
        public override void Cleanup()
        {
            project.TemporaryGeometry.ClearTemporaryGeometry(false);
            base.Cleanup();
        }
    }

    /// <summary>
    /// Completes from a selection instead of clicks. Selection step 0 is the only step configured
    /// here: its modes come from the two flags and its type is limited to Polyline2DNode.
    /// </summary>
    public abstract class BoundaryApplicationsFromSelectionEventHandler : SelectionBasedEventHandler
    {
        protected bool _canApplyToSegments;
        protected bool _canApplyToVertices;
        public BoundaryApplicationsFromSelectionEventHandler(CAD2DProject project, CAD2DViewContext projectViewContext, bool canApplyToSegments, bool canApplyToVertices)
            :base(project, projectViewContext, 1)
        {
            _canApplyToSegments = canApplyToSegments;
            _canApplyToVertices = canApplyToVertices;
        }

        protected override void setupSelectionHighlights()
        {
            //default highlights are fine
        }
        protected override void setupSelectionModes()
        {
            // If both flags are false, no selection mode is added for step 0.
            if (_canApplyToVertices)
            {
                addValidSelectionMode(0, eSelectionMode.SelectVertices);
            }
            if (_canApplyToSegments)
            {
                addValidSelectionMode(0, eSelectionMode.SelectSegments);
            }
        }

        protected override void setupSelectionTypes()
        {
            addValidSelectionType(0, typeof(Polyline2DNode), true);
        }
        protected override bool IsComplete()
        {
            return CanComplete();
        }
        /// <summary>
        /// Completion depends only on the selection, so IsComplete and CanComplete always agree.
        /// </summary>
        public override bool CanComplete()
        {
            return IsSelectionComplete();
        }
    }

}
