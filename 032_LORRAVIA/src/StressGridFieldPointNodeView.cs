/*
 * Abstract view for stress-grid field point nodes that decides which of the visualizer's entity
 * groups (point cloud, edge lines, mesh lines) are visible. The decision combines the view
 * options, whether result contours are showing and the view's own IsVisible. Node, own-property
 * and context events are subscribed in the constructor and unsubscribed in disconnectListeners.
 * View-option changes are routed to a plain visibility update, a full rebuild or a change of
 * result-view visibility. Most members dereference CurrentStressGridVisualizer directly, so they
 * expect a StressGridNodeVisualizer to be assigned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Eyeshot = devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public abstract class StressGridFieldPointNodeView :
        FieldPointNodeViewWithResultView,
        IApplyTransformationView
    {
        /// <summary>
        /// Null when the geometry node is not a StressGridFieldPointNode.
        /// </summary>
        public StressGridFieldPointNode StressNode
        {
            get
            {
                return GeometryNode as StressGridFieldPointNode;
            }
        }

        /// <summary>
        /// Null when no visualizer is assigned or it is of another type.
        /// </summary>
        public StressGridNodeVisualizer CurrentStressGridVisualizer
        {
            get
            {
                return FieldPointsVisualizer as StressGridNodeVisualizer;
            }
        }

        /// <summary>
        /// Null when there is no stress-grid visualizer.
        /// </summary>
        public override ViewOptionsBase ViewOptionsAsBase
        {
            get
            {
                return CurrentStressGridVisualizer?.ViewOptions;
            }
        }

        #region Constructors

        /// <summary>
        /// The context is passed to the base constructor for two parameters.
        /// </summary>
        public StressGridFieldPointNodeView(StressGridFieldPointNode geometry, CADProjectViewContext context, ILabelFactory labelFactory)
            : base(geometry, context, context, labelFactory) 
        {
            // These three subscriptions are undone in disconnectListeners; the
            // ContextPropertyChanged handler is an override, so a subclass override also receives
            // these events.
            StressNode.PropertyChangedExtended += GeometryPropertyChanged;
            PropertyChangedExtended += GeometryVisibilityChanged;
            context.PropertyChangedExtended += ContextPropertyChanged;
        }

        #endregion // Constructors

        #region Event Handlers

        protected override void ContextPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            base.ContextPropertyChanged(sender, args);
            if (args.PropertyName == "CurrentViewMode")
            {
                // Acts only when both old and new values are view modes; options are adapted to
                // the tab change before visibility is recomputed.
                if (args.OldValue is ViewModeModel oldMode &&
                    args.NewValue is ViewModeModel newMode)
                {
                    CurrentStressGridVisualizer.ViewOptions.SetupViewOptionsForTabChange(oldMode, newMode);
                    updateViewedEntityVisibility();
                }
            }
        }

        #endregion // Event Handlers

        #region Methods from GeometryNodeView and other parent classes

        /// <summary>
        /// While contours are showing, the base property colouring is skipped entirely.
        /// </summary>
        protected override void applyPropertyColour()
        {
            if (!AnyResultsShowing())
            {
                base.applyPropertyColour();
            }
        }

        /// <summary>
        /// ANDs the request with IsVisible, so a hidden view never shows an entity: requesting true
        /// with IsVisible false passes false.
        /// </summary>
        protected override void updateViewedEntityVisibilityAt(int index, bool b, bool invalidateViewportLayout = true)
        {
            base.updateViewedEntityVisibilityAt(index, b && IsVisible, invalidateViewportLayout);
        }

        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            base.updateViewedEntityVisibilityAll(b && IsVisible, invalidateViewportLayout);
        }

        /// <summary>
        /// Base entities are shown only when no results are showing.
        /// </summary>
        protected override void updateViewedEntityVisibility()
        {
            bool showBaseVis = !AnyResultsShowing();
            internalUpdateViewedEntityVisibility(showBaseVis);
        }

        public override void ForceUpdateViewedEntityVisibility()
        {
            updateViewedEntityVisibility();
        }

        /// <summary>
        /// True only if the options exist, contours are switched on and there are results to show.
        /// </summary>
        protected bool AnyResultsShowing()
        {
            return CurrentStressGridVisualizer?.ViewOptions != null &&
                   CurrentStressGridVisualizer.ViewOptions.ShowFieldPointContours &&
                   CurrentStressGridVisualizer.ViewOptions.AnyResultsToShow;
        }

        /// <summary>
        /// Unsubscribes in the reverse order of attachment and detaches the result view and the
        /// visualizer's own listeners; the visualizer is still needed here, so it must not be
        /// cleared earlier.
        /// </summary>
        protected override void disconnectListeners()
        {
            base.disconnectListeners();
            _resultView.DisconnectListeners();
            StressNode.PropertyChangedExtended          -= GeometryPropertyChanged;
            CurrentStressGridVisualizer.ViewOptions.PropertyChangedExtended -= ViewOptionsChanged;
            this.PropertyChangedExtended                -= GeometryVisibilityChanged;
            ViewContext.PropertyChangedExtended         -= ContextPropertyChanged;
            CurrentStressGridVisualizer.disconnectListeners();
        }

        /// <summary>
        /// Resets the point colour to the default entity colour and rebuilds, since the colour is
        /// applied when entities are constructed.
        /// </summary>
        public override void ThemeChange()
        {
            base.ThemeChange();
            CurrentStressGridVisualizer.ViewOptions.StressGridPointsColor = defaultEntityColor;
            ReconstructAndUpdateVisualization();
        }

        protected override void ViewOptionsChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // These three options only change visibility, so the existing entities are reused.
            if (args.PropertyName == "stress_grid_visualization" ||
                args.PropertyName == "IsMeshOptionChecked" ||
                args.PropertyName == "ShowStressGridDefinition")
            {
                UpdateVisualization();
            }
            else if (args.PropertyName == "StressGridPointsColor")
            {
                // A colour change needs new entities, because ReconstructAllEntities copies the
                // colour before building them.
                ReconstructAndUpdateVisualization();
            }
            else if (args.PropertyName == "ShowFieldPointContours")
            {
                // Toggling contours also flips the base entities, through AnyResultsShowing.
                _resultView.IsVisible = CurrentStressGridVisualizer.ViewOptions.ShowFieldPointContours;
                updateViewedEntityVisibility();
            }
        }

        /// <summary>
        /// The colour is copied first so all three rebuilt groups use it; 2.8f is passed as the
        /// point-cloud argument.
        /// </summary>
        protected override void ReconstructAllEntities()
        {
            CurrentStressGridVisualizer.EntityColorAsMediaColor = CurrentStressGridVisualizer.ViewOptions.StressGridPointsColor;
            CurrentStressGridVisualizer.ReconstructMeshLineEntities();
            CurrentStressGridVisualizer.ReconstructPointCloudEntity(2.8f);
            CurrentStressGridVisualizer.ReconstructEdgeLineEntities();
        }

        /// <summary>
        /// Covers only the point cloud and edge lines; mesh lines are handled in
        /// UpdateVisualization. An unlisted setting leaves visibility unchanged.
        /// </summary>
        protected virtual void SetVisibleEntities()
        {
            switch (CurrentStressGridVisualizer.ViewOptions.stress_grid_visualization)
            {
                case StressGridVisualizationSetting.NONE:
                    SetVisibleEntitiesInView(new List<Entity> { CurrentStressGridVisualizer.PointCloudEntity }, false);
                    SetVisibleEntitiesInView(CurrentStressGridVisualizer.EdgeLineEntities, false);
                    break;

                case StressGridVisualizationSetting.EDGES_ONLY:
                    SetVisibleEntitiesInView(new List<Entity> { CurrentStressGridVisualizer.PointCloudEntity }, false);
                    SetVisibleEntitiesInView(CurrentStressGridVisualizer.EdgeLineEntities, ShouldShowStressGridVisualization());
                    break;

                case StressGridVisualizationSetting.POINTS_ONLY:
                    SetVisibleEntitiesInView(new List<Entity> { CurrentStressGridVisualizer.PointCloudEntity }, ShouldShowStressGridVisualization());
                    SetVisibleEntitiesInView(CurrentStressGridVisualizer.EdgeLineEntities, false);
                    break;

                case StressGridVisualizationSetting.ALL:
                    SetVisibleEntitiesInView(new List<Entity> { CurrentStressGridVisualizer.PointCloudEntity }, ShouldShowStressGridVisualization());
                    SetVisibleEntitiesInView(CurrentStressGridVisualizer.EdgeLineEntities, ShouldShowStressGridVisualization());
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Ends by invalidating the viewport so the visibility changes are redrawn.
        /// </summary>
        protected override void UpdateVisualization()
        {
            SetVisibleEntities();

            if (CurrentStressGridVisualizer.ViewOptions.IsMeshOptionChecked)
            {
                SetVisibleEntitiesInView(CurrentStressGridVisualizer.MeshLineEntities, ShouldShowStressGridVisualization());
            }
            else
            {
                SetVisibleEntitiesInView(CurrentStressGridVisualizer.MeshLineEntities, false);
            }

            CADContext?.ViewportLayout?.InvalidateViewport();
        }

        /// <summary>
        /// Shown when the definition option is on or no results exist, and only while the view is
        /// visible: with results present and the option off, the grid stays hidden.
        /// </summary>
        protected bool ShouldShowStressGridVisualization()
        {
            return (CurrentStressGridVisualizer.ViewOptions.ShowStressGridDefinition || !AnyResultsToShow()) && IsVisible;
        }

        protected override void HideAllEntities()
        {
            SetVisibleEntitiesInView(new List<Entity> { CurrentStressGridVisualizer.PointCloudEntity }, false);
            SetVisibleEntitiesInView(CurrentStressGridVisualizer.EdgeLineEntities, false);
            SetVisibleEntitiesInView(CurrentStressGridVisualizer.MeshLineEntities, false);            
        }

        /// <summary>
        /// Copies the base AnyResultsToShow into the options, which AnyResultsShowing reads.
        /// </summary>
        public override void ForceUpdateResultsState()
        {
            CurrentStressGridVisualizer.ViewOptions.AnyResultsToShow = AnyResultsToShow();
        }

        /// <summary>
        /// Contours are built and the results flag is refreshed before the two visibility updates,
        /// so both see the new state.
        /// </summary>
        public override void UpdateResultView()
        {
            _resultView.ConstructContours();
            ForceUpdateResultsState();
            UpdateVisualization();
            updateViewedEntityVisibility();
        }

        /// <summary>
        /// Removes the visualizer's three entity groups from the view before the base disconnect
        /// runs.
        /// </summary>
        protected override void disconnectFromViewportLayout()
        {
            DeleteEntitiesFromView(new List<Entity> { CurrentStressGridVisualizer.PointCloudEntity });
            DeleteEntitiesFromView(CurrentStressGridVisualizer.MeshLineEntities);
            DeleteEntitiesFromView(CurrentStressGridVisualizer.EdgeLineEntities);
            base.disconnectFromViewportLayout();
        }

        #endregion
    }
}
