/*
 * Draws a preview of imported line segments as one combined collection entity, keyed by segment
 * index, and keeps it in step with the preview node. The constructor builds a LineSegmentEntity
 * for each entry, shifted by the negative global offset. It then packs them into a vertex array
 * where segment i owns vertices 2i and 2i+1, and any index without an entity gets collapsed
 * placeholder vertices. Node events then add, remove or recolour segments by index, and each batch
 * ends with FinalizeDrawers and a re-render. Entities are disposed on removal and on disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    public class PreviewLineSegmentStructuralElementNodeView : GeometryNodeView
    {
        private const string SegmentIndexInvalidMessage = "Invalid segment entity index.";

        /// <summary>
        /// Line weight shared by every segment entity and by the renderer created in
        /// InitViewRenderer.
        /// </summary>
        public const float LINE_WEIGHT = 4f;

        private readonly PreviewLineSegmentStructuralElementGeometryNode _previewNode;
        /// <summary>
        /// Live segment entities by segment index; an index absent here is drawn as a placeholder
        /// slot in the collection entity.
        /// </summary>
        private readonly Dictionary<int, LineSegmentEntity> _segmentEntities = new Dictionary<int, LineSegmentEntity>();
        private readonly PreviewedLineSegmentsCollectionEntity _previewedLineSegmentsEntity;

        public IReadOnlyDictionary<int, LineSegmentEntity> SegmentEntities => _segmentEntities;

        public PreviewLineSegmentStructuralElementNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            // Any other geometry node type is rejected with ArgumentException before any entity is
            // built.
            if (!(geometry is PreviewLineSegmentStructuralElementGeometryNode typedGeometry))
                throw new ArgumentException($"The Geometry Node's type must be {nameof(PreviewLineSegmentStructuralElementGeometryNode)}.");

            _previewNode = typedGeometry;

            // The same dictionary feeds both the field and the collection entity, so both start
            // with identical indices.
            var entries = BuildSegmentEntities(_previewNode.Entries, CADContext.CAD3DProject.GeomGraph.GlobalOffset);
            foreach (KeyValuePair<int, LineSegmentEntity> entry in entries)
                _segmentEntities.Add(entry.Key, entry.Value);

            _previewedLineSegmentsEntity = CreatePreviewedLineSegmentsCollectionEntity(_previewNode.TotalSegmentsNum, entries);
            this.addInViewedGeometryList(_previewedLineSegmentsEntity);

            applyPropertyColour();

            // Subscribed last, after the collection entity exists, since every handler writes into
            // it; detach removes the subscription.
            _previewNode.StructuralElementPreviewPropertyChanged += OnHandlePropertyChanged;
        }

        public override void detach()
        {
            base.detach();
            _previewNode.StructuralElementPreviewPropertyChanged -= OnHandlePropertyChanged;
        }

        private static Dictionary<int, LineSegmentEntity> BuildSegmentEntities(IReadOnlyDictionary<int, PreviewLineSegmentEntry> entries, Vector3D globalOffset)
        {
            // Subtracting the global offset moves project coordinates into the viewport frame,
            // e.g. offset (100, 0, 0) maps a start point (105, 2, 0) to (5, 2, 0); a null offset
            // means no shift.
            var translation = globalOffset != null ? -1 * globalOffset : new Vector3D(0, 0, 0);

            var segmentsEntities = new Dictionary<int, LineSegmentEntity>();
            foreach (KeyValuePair<int, PreviewLineSegmentEntry> entry in entries)
            {
                var entity = BuildLineSegmentEntityFromEntry(entry.Value);
                entity.Translate(translation);

                segmentsEntities.Add(entry.Key, entity);
            }

            return segmentsEntities;
        }

        private static LineSegmentEntity BuildLineSegmentEntityFromEntry(PreviewLineSegmentEntry entry)
        {
            var start = entry.Geometry.Start;
            var end = entry.Geometry.End;
            // An entry with no property is drawn in the collection's invalid colour instead of a
            // property colour.
            var propertyColor = entry.Property == null ? PreviewedLineSegmentsCollectionEntity.InvalidColor : entry.Property.Colour.ToDrawingColor();

            return new LineSegmentEntity(start, end, propertyColor)
            {
                ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer,
                LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer,
                LineWeight = LINE_WEIGHT
            };
        }

        private void OnHandlePropertyChanged(object sender, LineSegmentPreviewPropertyChangedEventArgs e)
        {
            // Unknown operations are ignored; REMOVE needs only the indices, while ADD and
            // CHANGE_PROPERTIES receive the full tuples.
            switch (e.Operation)
            {
                case LineSegmentPreviewPropertyChangedEventArgs.OperationEnum.ADD:
                    OnAddNewSegmentEntities(e.UpdatedEntries);
                    break;
                case LineSegmentPreviewPropertyChangedEventArgs.OperationEnum.REMOVE:
                    OnRemoveSegmentEntities(e.UpdatedEntries.Select(x => x.index));
                    break;
                case LineSegmentPreviewPropertyChangedEventArgs.OperationEnum.CHANGE_PROPERTIES:
                    OnUpdateSegmentEntitiesProperty(e.UpdatedEntries);
                    break;
                default:
                    return;
            }
        }

        private void OnRemoveSegmentEntities(IEnumerable<int> indices)
        {
            var toBeRemovedIndex = indices.ToList();
            // All-or-nothing: if any index is not currently shown, the whole batch is ignored and
            // nothing changes.
            if (toBeRemovedIndex.Any(idx => !_segmentEntities.ContainsKey(idx)))
                return;

            var toBeDisposedEntities = new List<LineSegmentEntity>();
            foreach (int index in toBeRemovedIndex)
            {
                toBeDisposedEntities.Add(_segmentEntities[index]);

                _segmentEntities.Remove(index);
                // The vertex slot stays in the collection entity and is only recoloured invalid,
                // so the slots of other segments never shift.
                _previewedLineSegmentsEntity.UpdateVertexColorsByIndex(PreviewedLineSegmentsCollectionEntity.InvalidColor, index);
            }

            _previewedLineSegmentsEntity.FinalizeDrawers();
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);

            // Disposal runs only after the entities have left the dictionary and the view has been
            // re-rendered.
            foreach (LineSegmentEntity segmentEntity in toBeDisposedEntities)
                segmentEntity?.Dispose();
        }

        private void OnAddNewSegmentEntities(IEnumerable<(int Index, PreviewLineSegmentEntry Value)> newSegments)
        {
            var toBeAddedSegments = newSegments.ToList();
            // Rejects the whole batch if any index already has an entity, so an index is never
            // added twice.
            if (toBeAddedSegments.Any(p => _segmentEntities.ContainsKey(p.Index)))
                return;

            var translation = CADContext.CAD3DProject.GeomGraph.GlobalOffset != null ? -1 * CADContext.CAD3DProject.GeomGraph.GlobalOffset : new Vector3D(0, 0, 0);

            foreach ((int index, _) in toBeAddedSegments)
            {
                // Geometry and property are read from the node's current Entries at that index,
                // not from the tuple's value, and get the same negative-offset shift as in the
                // constructor.
                var entity = BuildLineSegmentEntityFromEntry(_previewNode.Entries[index]);
                entity.Translate(translation);

                _segmentEntities.Add(index, entity);
                _previewedLineSegmentsEntity.UpdateSegmentByIndex(entity, index);
            }

            // New segments may lie outside the old extents, so the bounding box is recomputed
            // before the drawers are finalized and the view is redrawn.
            _previewedLineSegmentsEntity.UpdateBoundingBox(null);
            _previewedLineSegmentsEntity.FinalizeDrawers();
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        private void OnUpdateSegmentEntitiesProperty(IEnumerable<(int Index, PreviewLineSegmentEntry Value)> updated)
        {
            var toBeUpdated = updated.ToList();
            // As with removal, the batch is ignored as a whole if any index has no entity.
            if (toBeUpdated.Any(p => !_segmentEntities.ContainsKey(p.Index)))
                return;

            foreach ((int index, _) in toBeUpdated)
            {
                // Only the colour changes and the existing geometry is kept; a null property again
                // yields the invalid colour.
                _segmentEntities[index].PropertyColor = _previewNode.Entries[index].Property == null ? PreviewedLineSegmentsCollectionEntity.InvalidColor : _previewNode.Entries[index].Property.Colour.ToDrawingColor();
                _previewedLineSegmentsEntity.UpdateVertexColorsByIndex(_segmentEntities[index].PropertyColor, index);
            }

            _previewedLineSegmentsEntity.FinalizeDrawers();
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        protected override void InitViewRenderer()
        {
            // Every later redraw goes through this renderer; the null-conditional calls elsewhere
            // skip redrawing while it is absent.
            _viewRenderer = new PreviewedLineSegmentsRenderer(LINE_WEIGHT);
        }

        protected override void applyPropertyColour()
        {
            // Property colours already live in the vertex colours, so applying them only needs a
            // re-render for the current stage.
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        public override System.Drawing.Color GetCustomBehaviorColor(out int transparencyValue)
        {
            // The transparency is always set. Highlight takes precedence over selection, and a
            // node that is neither gets Color.Empty.
            transparencyValue = converted_transparency();

            if (GeometryNode.IsHighlighted)
            {
                return ColourManagement.HIGHLIGHT_COLOUR;
            }
            else if (GeometryNode.IsSelected)
            {
                return ColourManagement.SELECTED_COLOUR;
            }

            return System.Drawing.Color.Empty;
        }

        protected override void disconnectFromViewportLayout()
        {
            base.disconnectFromViewportLayout();
            // Disposes every remaining segment entity after the base has disconnected the view.
            foreach (LineSegmentEntity segmentEntity in _segmentEntities.Values)
                segmentEntity?.Dispose();
        }

        private static PreviewedLineSegmentsCollectionEntity CreatePreviewedLineSegmentsCollectionEntity(int totalSegmentsNum, IReadOnlyDictionary<int, LineSegmentEntity> validSegmentEntities)
        {
            var invalidIndices = new HashSet<int>();
            for (int i = 0; i < totalSegmentsNum; ++i)
            {
                if (!validSegmentEntities.ContainsKey(i))
                    invalidIndices.Add(i);
            }

            // Segment i owns vertices 2i and 2i+1; e.g. with 3 segments and valid indices {0, 2},
            // slots 0-1 and 4-5 get real points and slots 2-3 become placeholders.
            var pts = new Point3D[totalSegmentsNum * 2];
            var colors = new System.Drawing.Color[totalSegmentsNum * 2];
            foreach (KeyValuePair<int, LineSegmentEntity> entry in validSegmentEntities)
            {
                int index = entry.Key * 2;
                pts[index] = entry.Value.StartPoint;
                pts[index + 1] = entry.Value.EndPoint;

                colors[index] = entry.Value.PropertyColor;
                colors[index + 1] = entry.Value.PropertyColor;
            }

            if (invalidIndices.Count > 0)
            {
                var allValidPoints = new List<Point3D>();
                foreach (LineSegmentEntity entry in validSegmentEntities.Values)
                {
                    allValidPoints.Add(entry.StartPoint);
                    allValidPoints.Add(entry.EndPoint);
                }

                // Placeholders are zero-length segments at the centre of the valid points'
                // bounding box, coloured invalid, so they hold their slots until a later ADD fills
                // them.
                Utility.BoundingBox(allValidPoints, out Point3D min, out Point3D max);
                var boundingCenter = 0.5 * (min + max);

                foreach (int index in invalidIndices)
                {
                    int idx = index * 2;
                    pts[idx] = boundingCenter;
                    pts[idx + 1] = boundingCenter;

                    colors[idx] = PreviewedLineSegmentsCollectionEntity.InvalidColor;
                    colors[idx + 1] = PreviewedLineSegmentsCollectionEntity.InvalidColor;
                }
            }

            return new PreviewedLineSegmentsCollectionEntity(pts, colors);
        }
    }
}
