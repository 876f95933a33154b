using System;
using System.Collections.Specialized;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// NodeView base for geometry nodes made of line segments. All segments are drawn by one
    /// combined entity.
    ///
    /// Shared behaviour:
    ///  - Entity is added to the viewport once; subsequent geometry mutations are reflected
    ///    by replacing the entity's Vertices.
    ///  - Observes CollectionChanged of the GeometryDataList to detect Add / Remove / Clear mutations.
    ///  - Stage-aware: entity is hidden when the current stage is outside the configured range.
    ///    Controlled by the _supportsMultiStages flag and the subclass-supplied StageSettings.
    ///
    /// Subclasses provide:
    ///  - StageSettings  — null for single-stage views (always visible),
    ///                     non-null for multi-stage views.
    ///  - PropertyColor  — the colour used when the node is neither selected nor highlighted.
    ///  - BuildViewedEntity() — creates the combined segment entity.
    ///
    /// The entity is lazily built on the first ApplySegmentVisualState() call.
    /// </summary>
    /// <remarks>
    /// The constructor throws ArgumentException if the GeometryNode is not a
    /// LineSegmentStructuralElementGeometryNode or derived.
    /// </remarks>
    public abstract class LineSegmentStructuralElementNodeView : GroupableNodeView
    {
        /// <summary>
        /// Built lazily and then kept; later geometry changes replace its Vertices instead of
        /// creating a new entity.
        /// </summary>
        private LineSegmentStructuralElementCollectionEntity _segmentEntity;

        /// <summary>
        /// True for views that have multiple stages, false for single-stage views.
        /// </summary>
        protected readonly bool _supportsMultiStages;

        /// <summary>
        /// Line weight applied to the segment entity in all visual state passes.
        /// </summary>
        public const float LineWeight = 4f;

        /// <summary>
        /// The colour that the segment entity should display when nothing is selected.
        /// Subclasses return the colour property that drives their non-selection appearance.
        /// </summary>
        public abstract Color PropertyColor { get; }

        /// <summary>
        /// The staging settings for this view. Subclasses return their stage settings object if multi-stage viewing is supported, or null if single-stage viewing is supported.
        /// </summary>
        protected abstract StagingSettings StageSettings { get; }

        /// <summary>
        /// Creates the viewed entity from the current geometry data list.
        /// Called once on the first ApplySegmentVisualState() call.
        /// </summary>
        protected abstract LineSegmentStructuralElementCollectionEntity BuildViewedEntity();

        private LineSegmentStructuralElementGeometryNode LineSegmentNode =>
            (LineSegmentStructuralElementGeometryNode)GeometryNode;

        public LineSegmentStructuralElementNodeView(
            GeometryNode geometry,
            StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext,
            ILabelFactory labelFactory,
            bool supportsMultiStages,
            bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            // LineSegmentNode casts GeometryNode without a check, so the type is enforced here.
            if (geometry is not LineSegmentStructuralElementGeometryNode)
                throw new ArgumentException("Geometry node must be LineSegmentStructuralElementGeometryNode or derived.", nameof(geometry));

            _supportsMultiStages = supportsMultiStages;

            // Detect Add / Remove / Clear on GeometryDataList.
            LineSegmentNode.GeometryDataList.CollectionChanged += OnGeometryDataListCollectionChanged;

            // Subscribe to stage-change events for stage-supporting views.
            if (_supportsMultiStages)
            {
                // Single-stage views never subscribe, so detach unsubscribes under the same flag.
                cadContext.PropertyChangedExtended += OnCurrentStageChanged;
            }
        }

        /// <summary>
        /// Applies the current visual state to the viewed entity.
        /// Builds the entity on first call.
        /// </summary>
        protected void ApplySegmentVisualState()
        {
            // --- Build entity on first call ---
            if (_segmentEntity == null)
            {
                // setViewedGeometryEntity is called only once, so the entity is added to the
                // viewport a single time.
                _segmentEntity = BuildViewedEntity()
                    ?? throw new InvalidOperationException("Viewed entity could not be built.");
                setViewedGeometryEntity(_segmentEntity);
            }

            // Colour is applied before visibility so the entity has its state colour by the time
            // it is shown.
            applyPropertyColour();

            // --- Stage visibility (multi-stage views only) ---
            if (_supportsMultiStages)
               UpdateSegmentEntityOnStageChanged();
        }

        public override void detach()
        {
            // Both handlers must be removed here with the same conditions used when they were
            // added.
            base.detach();
            LineSegmentNode.GeometryDataList.CollectionChanged -= OnGeometryDataListCollectionChanged;
            if (_supportsMultiStages)
            {
                CADContext.PropertyChangedExtended -= OnCurrentStageChanged;
            }
        }

        // -------------------------------------------------------------------------
        // GeometryNodeView overrides
        // -------------------------------------------------------------------------

        protected override void applyPropertyColour()
        {
            // The render mode is passed as null; the renderer shown does not use it.
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        /// <summary>
        /// Returns true when the segment entity should be visible for the current stage.
        /// For views with no StageSettings always returns true.
        /// </summary>
        protected virtual bool SegmentEntityVisibleAtCurrentStage()
        {
            if (StageSettings == null)
                return true;
            return StageSettings.IsStageInRange(CADContext.CAD3DProject, CADContext.CurrentStage);
        }

        /// <summary>
        /// Re-evaluates the entity visibility for the current stage and invalidates the viewport.
        /// </summary>
        public void UpdateSegmentEntityOnStageChanged()
        {
            // Both the node visibility and the stage range must agree; either one alone hides the
            // entity.
            var visible = IsVisible && SegmentEntityVisibleAtCurrentStage();
            _viewRenderer?.SetViewGeometriesVisibility(CADContext, this, visible, true);
        }

        private void OnCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only react to changes of the current stage
            if (args.Properties != null &&
                args.Properties.ContainsKey(nameof(CADContext.CurrentStage)))
            {
                UpdateSegmentEntityOnStageChanged();
            }
        }

        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            if (LineSegmentNode == null)
                return;
            // The stage check is applied here too, so showing the node does not reveal it at a
            // stage outside its range.
            var visible = b && SegmentEntityVisibleAtCurrentStage();
            _viewRenderer?.SetViewGeometriesVisibility(CADContext, this, visible, invalidateViewportLayout);
        }

        protected override void InitViewRenderer()
        {
            _viewRenderer = new LineSegmentStructuralElementRenderer(LineWeight);
        }

        /// <summary>
        /// Rebuilds the segment entity when the geometry data list of the node is replaced.
        /// </summary>
        protected override void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            base.OnGeometryNodePropertyChanged(sender, args);
            
            // When the bound geometry node changes its data list reference, rebuild the viewed entity from the current node.
            if (args.PropertyName == nameof(LineSegmentStructuralElementGeometryNode.GeometryDataList))
            {
                RefreshSegmentEntityFromGeometryDataList();
            }
        }

        /// <summary>
        /// Handles collection change notifications (Add / Remove / Clear) on GeometryDataList.
        /// Rebuilds Vertices from the current collection and triggers a visual refresh.
        /// </summary>
        private void OnGeometryDataListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshSegmentEntityFromGeometryDataList();
        }

        /// <summary>
        /// Rebuilds the segment entity's Vertices from the bound node's current GeometryDataList,
        /// then triggers a visual refresh (colour + visibility).
        /// Node-change and collection-change both call this path.
        /// </summary>
        private void RefreshSegmentEntityFromGeometryDataList()
        {
            // Before the first ApplySegmentVisualState there is no entity; the first build reads
            // the current list anyway.
            if (_segmentEntity == null)
                return;

            var vertices = LineSegmentStructuralElementCollectionEntityCreator.GetVerticesFromSegments(LineSegmentNode.GeometryDataList);
            // The vertices are cloned so the entity does not share Point3D instances with the
            // geometry objects.
            _segmentEntity.Vertices = LineSegmentStructuralElementCollectionEntity.CloneVertices(vertices);
            // The bounding box is recomputed at once because the old box still covers the previous
            // vertices.
            _segmentEntity.UpdateBoundingBox(null);

            applyPropertyColour();
            
            // Visibility is re-evaluated after rebuilding so the stage rule applies to the new
            // vertices too.
            updateViewedEntityVisibilityAll(IsVisible);
        }

        public override System.Drawing.Color GetCustomBehaviorColor(out int transparencyValue)
        {
            transparencyValue = converted_transparency();

            // Highlight is checked before selection, so a node that is both is drawn in the
            // highlight colour.
            if (GeometryNode.IsHighlighted)
                return ColourManagement.HIGHLIGHT_COLOUR;

            if (GeometryNode.IsSelected)
                return ColourManagement.SELECTED_COLOUR;

            return Color.Empty;
        }
    }
}
