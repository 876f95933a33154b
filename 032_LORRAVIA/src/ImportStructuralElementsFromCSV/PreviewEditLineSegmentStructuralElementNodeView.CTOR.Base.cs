/*
 * Shows a preview of a node's line segments, as one PreviewedLineSegmentsCollectionEntity, in
 * place of the node it is bound to. The constructor checks the node type, subscribes to the node's
 * segment-list, preview-property and stage events, and hides the bound node's view. The derived
 * constructor must then call InitializePreviewedLineSegmentsEntity, because the change handlers
 * throw if the entity is missing. An added or removed segment rebuilds the whole entity, while a
 * replaced segment is updated in place; both then rebuild the drawers and invalidate the viewport.
 * Visibility combines the view's own flag with the node's stage range, and detach removes the
 * subscriptions and shows the bound node again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using OpenGL;
using Color = System.Drawing.Color;

namespace LORRAVIA.ImportStructuralElementsFromCSV {
    public abstract class PreviewEditLineSegmentStructuralElementNodeView : GeometryNodeView {
        /// <summary>
        /// Its SegmentEntries index matches the segment index in the preview entity.
        /// </summary>
        protected readonly PreviewEditLineSegmentStructuralElementGeometryNode _previewNode;
        /// <summary>
        /// Null until InitializePreviewedLineSegmentsEntity runs.
        /// </summary>
        protected PreviewedLineSegmentsCollectionEntity _previewedLineSegmentsEntity;

        /// <summary>
        /// Subscribed in the base constructor, so it may be called before the derived constructor
        /// finishes.
        /// </summary>
        protected abstract void OnPreviewPropertyChanged(object sender, PropertyChangedEventArgs e);
        public const float LineWeight = 4f;

        public int SegmentCount => _previewNode.SegmentEntries.Count;
        
        public PreviewEditLineSegmentStructuralElementNodeView(GeometryNode geometry,
                                                               StagedProjectViewContext stageContext, 
                                                               CADProjectViewContext cadContext,
                                                               ILabelFactory labelFactory,
                                                               bool selectComponentsAsUnit = true)
        : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit) {
            // Any other node type is rejected before any event is subscribed.
            if (geometry is not PreviewEditLineSegmentStructuralElementGeometryNode
                previewNode) {
                throw new ArgumentException($"The Geometry Node's type must be PreviewEditLineSegmentStructuralElementGeometryNode.");
            }

            _previewNode = previewNode;
            _previewNode.SegmentEntriesCollectionChanged += OnSegmentEntriesCollectionChanged;
            _previewNode.PreviewProperty.PropertyChanged += OnPreviewPropertyChanged;

            // Hides the bound node's view and clears its selection and highlight, so only the
            // preview shows.
            HideBoundNode();
            SubscribeToStageChanges();
        }

        // call from derived constructor after base()
        protected void InitializePreviewedLineSegmentsEntity() {
            // Built with no translation, unlike the rebuild and replace paths, which shift by
            // GetGlobalOffset.
            var (vertices, colors) = BuildVerticesAndVertexColors(_previewNode.SegmentEntries,
                                                                  _previewNode.PreviewProperty,
                                                                  new Vector3D(0,0,0));
            _previewedLineSegmentsEntity = new PreviewedLineSegmentsCollectionEntity(vertices, colors);
            _previewedLineSegmentsEntity.UpdateBoundingBox(null);
            addInViewedGeometryList(_previewedLineSegmentsEntity);

            // Pushes the view's line weight onto the entity and invalidates the viewport.
            applyPropertyColour();
        }

        /// <summary>
        /// Stage handlers are removed before base.detach and node handlers after it. The bound
        /// node's view is shown again last, but its earlier selection is not restored.
        /// </summary>
        public override void detach() {
            UnsubscribeFromStageChanges();
            base.detach();

            _previewNode.SegmentEntriesCollectionChanged -= OnSegmentEntriesCollectionChanged;
            _previewNode.PreviewProperty.PropertyChanged -= OnPreviewPropertyChanged;

            RestoreBoundNodeVisibility();
        }

        protected virtual bool VisibleAtCurrentStage() {
            // When the node, project or staging settings are missing, no stage filter applies and
            // the preview stays visible.
            if (_previewNode == null || CADContext?.CAD3DProject == null || _previewNode.StagingSettings == null) {
                return true;
            }

            return _previewNode.StagingSettings.IsStageInRange(CADContext.CAD3DProject, CADContext.CurrentStage);
        }

        protected virtual void SubscribeToStageChanges() {
            if (_previewNode.StagingSettings != null) {
                _previewNode.StagingSettings.PropertyChanged += OnStageOrStagingChanged;
            }

            if (CADContext != null) {
                CADContext.PropertyChangedExtended += OnCADContextPropertyChanged;
            }
        }

        protected virtual void UnsubscribeFromStageChanges() {
            if (_previewNode.StagingSettings != null) {
                _previewNode.StagingSettings.PropertyChanged -= OnStageOrStagingChanged;
            }

            if (CADContext != null) {
                CADContext.PropertyChangedExtended -= OnCADContextPropertyChanged;
            }
        }

        private void OnStageOrStagingChanged(object sender, PropertyChangedEventArgs e) {
            updateViewedEntityVisibilityAll(this.IsVisible);
        }

        private void OnCADContextPropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            // Only a change that lists CurrentStage among its properties updates visibility; other
            // context changes are ignored.
            if (args.Properties != null && args.Properties.ContainsKey(nameof(CADContext.CurrentStage))) {
                updateViewedEntityVisibilityAll(this.IsVisible);
            }
        }

        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true) {
            // For example, if the view is visible but the current stage is outside the node's
            // range, false is passed on and the entities are hidden.
            bool visibleByStage = b && VisibleAtCurrentStage();
            base.updateViewedEntityVisibilityAll(visibleByStage, invalidateViewportLayout);
        }

        protected override void InitViewRenderer() {
            _viewRenderer = new PreviewedLineSegmentsRenderer(LineWeight);
        }

        protected override void applyPropertyColour() {
            // Passes no render mode; the renderer uses only the context and this view.
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        /// <summary>
        /// Highlight takes precedence over selection. Color.Empty is returned when neither applies,
        /// and the transparency is set in every case.
        /// </summary>
        public override System.Drawing.Color GetCustomBehaviorColor(out int transparencyValue) {
            transparencyValue = converted_transparency();
            if (GeometryNode.IsHighlighted) {
                return ColourManagement.HIGHLIGHT_COLOUR;
            }
            if (GeometryNode.IsSelected) {
                return ColourManagement.SELECTED_COLOUR;
            }
            return System.Drawing.Color.Empty;
        }

        private Vector3D GetGlobalOffset() {
            if (CADContext?.CAD3DProject?.GeomGraph?.GlobalOffset == null) {
                return new Vector3D(0, 0, 0);
            }
            // Negates the project's global offset; for example, (100, 50, 0) becomes (-100, -50,
            // 0). Returns zero when no offset is available.
            return -1 * CADContext.CAD3DProject.GeomGraph.GlobalOffset;
        }

        private void HideBoundNode() {
            var boundView = CADContext?.GetViewForGeometryFromUID(_previewNode.BoundNode?.UID);
            if (boundView != null) {
                boundView.IsExplicitlyVisible = false;
                boundView.SelectionModel.IsSelected = false;
                boundView.SelectionModel.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Only explicit visibility is restored; the selection and highlight cleared by
        /// HideBoundNode stay cleared.
        /// </summary>
        private void RestoreBoundNodeVisibility() {
            var boundView = CADContext?.GetViewForGeometryFromUID(_previewNode.BoundNode?.UID);
            if (boundView != null) {
                boundView.IsExplicitlyVisible = true;
            }
        }

        /// <summary>
        /// Returns two vertices and two colors per entry, in list order, with each valid segment's
        /// cloned endpoints shifted by translate. A null list yields empty arrays. A null preview
        /// property gives every segment InvalidColor, so nothing is drawn, though the vertices are
        /// still filled.
        /// </summary>
        private static (Point3D[] vertices, Color[] colors) BuildVerticesAndVertexColors(
            IList<LineSegmentStructuralElementGeometry> segmentEntries,
            PropertyData previewProperty,
            Vector3D translate)
        {
            var segmentsCount = segmentEntries?.Count ?? 0;
            var renderableVerticesCount = segmentsCount * PreviewedLineSegmentsCollectionEntity.LINE_VERTEX_NUM;

            Point3D[] vertices = new Point3D[renderableVerticesCount];
            Color[] colors = new Color[renderableVerticesCount];

            var propColour = previewProperty != null
                             ? previewProperty.Colour.ToDrawingColor()
                             : PreviewedLineSegmentsCollectionEntity.InvalidColor;

            var allCoordinates = new List<Point3D>();

            for (int i = 0; i < segmentsCount; i++) {
                int curVertexIdx = i * PreviewedLineSegmentsCollectionEntity.LINE_VERTEX_NUM;

                var currSegment = segmentEntries[i];
                if (currSegment != null) {
                    var startPoint = currSegment.Start.Clone() as Point3D;
                    var endPoint = currSegment.End.Clone() as Point3D;

                    vertices[curVertexIdx] = startPoint + translate;
                    vertices[curVertexIdx + 1] = endPoint + translate;
                    colors[curVertexIdx] = propColour;
                    colors[curVertexIdx + 1] = propColour;

                    allCoordinates.Add(vertices[curVertexIdx]);
                    allCoordinates.Add(vertices[curVertexIdx + 1]);
                } else { // not rendered in Draw()
                    colors[curVertexIdx] = PreviewedLineSegmentsCollectionEntity.InvalidColor;
                    colors[curVertexIdx + 1] = PreviewedLineSegmentsCollectionEntity.InvalidColor;
                }
            }

            // The origin is used when no segment is valid.
            Point3D midPoint = new (0, 0, 0);

            if (allCoordinates.Count > 0) {
                Utility.BoundingBox(allCoordinates, out Point3D minPoint, out Point3D maxPoint);
                // For example, valid vertices spanning (0,0,0) to (10,4,0) give a midpoint of
                // (5,2,0).
                midPoint = (minPoint + maxPoint) * 0.5f;
            }

            // Null entries get both vertices at the midpoint of the valid vertices' box, so they
            // stay inside it; the entity's bounding box counts every vertex, drawn or not.
            for (int i = 0; i < segmentsCount; i++) {
                if (segmentEntries[i] == null) {
                    int curVertexIdx = i * PreviewedLineSegmentsCollectionEntity.LINE_VERTEX_NUM;

                    // Each vertex gets its own clone rather than sharing one Point3D.
                    vertices[curVertexIdx] = midPoint.Clone() as Point3D;
                    vertices[curVertexIdx + 1] = midPoint.Clone() as Point3D;
                }
            }

            return (vertices, colors);
        }

        private void OnSegmentEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Adding or removing changes the array length and shifts later indices, so the entity
            // is rebuilt from the whole list.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove) {
                RebuildEntityFromNode();
                return;
            }

            // Replace updates one segment; any other action leaves the entity unchanged.
            if (e.Action == NotifyCollectionChangedAction.Replace) {
                if (_previewedLineSegmentsEntity == null) {
                    throw new InvalidOperationException("InitializePreviewedLineSegmentsEntity() must be called from the derived constructor after base().");
                }

                var idx = e.NewStartingIndex;
                // An index outside the current list is ignored.
                if (idx >= 0 && idx < _previewNode.SegmentEntries.Count) {
                    var seg = _previewNode.SegmentEntries[idx];
                    // InvalidColor when the segment is null or there is no preview property. In
                    // the second case, the new points are still stored.
                    var propColour = seg != null && _previewNode.PreviewProperty != null
                                     ? _previewNode.PreviewProperty.Colour.ToDrawingColor()
                                     : PreviewedLineSegmentsCollectionEntity.InvalidColor;

                    // A temporary entity carries the points, shifted by the global offset, and the
                    // color into UpdateSegmentByIndex, and is disposed afterwards. For a null
                    // segment it stays null, so only the colors change and the old vertices
                    // remain.
                    LineSegmentEntity segEnt = null;
                    if (seg != null) {
                        segEnt = new LineSegmentEntity(seg.Start, seg.End, propColour) {
                            ColorMethod = colorMethodType.byEntity,
                            LineWeightMethod = colorMethodType.byEntity,
                            LineWeight = LineWeight
                        };
                        segEnt.Translate(GetGlobalOffset());
                    } 

                    _previewedLineSegmentsEntity.UpdateSegmentByIndex(segEnt, idx);
                    _previewedLineSegmentsEntity.UpdateBoundingBox(null);

                    if(segEnt != null)
                    {
                        segEnt.Dispose();
                    }
                    // Needed after the update, since Draw reads only the renderable copies that
                    // FinalizeDrawers builds.
                    _previewedLineSegmentsEntity.FinalizeDrawers();

                    _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage); // invalidate layout
                }
            }
        }

        /// <summary>
        /// Replaces both arrays with new ones sized to the current list, then recomputes the box
        /// and drawers from them.
        /// </summary>
        private void RebuildEntityFromNode() {
            if (_previewedLineSegmentsEntity == null) {
                throw new InvalidOperationException("InitializePreviewedLineSegmentsEntity() must be called from the derived constructor after base().");
            }

            var (vertices, colors) = BuildVerticesAndVertexColors(_previewNode.SegmentEntries, 
                                                                  _previewNode.PreviewProperty, 
                                                                  GetGlobalOffset());
            _previewedLineSegmentsEntity.Vertices = vertices;
            _previewedLineSegmentsEntity.VertexColors = colors;
            _previewedLineSegmentsEntity.UpdateBoundingBox(null);
            _previewedLineSegmentsEntity.FinalizeDrawers();

            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage); // invalidate layout
        }
    }
}
