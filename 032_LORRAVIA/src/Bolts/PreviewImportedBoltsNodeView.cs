/*
 * Shows a preview node's imported bolts as a single collection entity indexed by bolt number. The
 * constructor builds one BoltEntity per entry, shifted by the negated global offset. It packs them
 * into a PreviewedBoltsCollectionEntity sized to the node's total bolt count, with absent indices
 * hidden, and subscribes to the node's BoltPropertyChanged event. Each event then adds, recolours
 * or removes bolts. Each handler edits BoltsEntities and the collection's arrays, rebuilds the
 * draw ranges with FinalizeDrawers and asks the renderer to redraw. detach unsubscribes, and
 * disconnecting from the viewport disposes the per-bolt entities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DevExpress.Mvvm.Native;

namespace LORRAVIA.Bolts
{
    public class PreviewImportedBoltsNodeView : GeometryNodeView
    {
        /// <summary>
        /// The node this view observes, kept so the handler can be unsubscribed and current entry
        /// data re-read.
        /// </summary>
        private readonly PreviewImportedBoltsGeometryNode _previewNode;
        /// <summary>
        /// The single entity actually drawn; its slot for bolt i is 2i and 2i+1, fixed at
        /// construction size.
        /// </summary>
        private readonly PreviewedBoltsCollectionEntity _previewedBoltsEntity;
        public const float LINE_WEIGHT = 4f;
        private const string BOLT_ENTITIES_INDEX_INVALID_EXCEPTION_MESSAGE = "It has invalid Bolt entity index.";
        /// <summary>
        /// Keyed by bolt index; only indices that currently have a visible bolt are present.
        /// </summary>
        public Dictionary<int, BoltEntity> BoltsEntities { get; }

        public PreviewImportedBoltsNodeView(GeometryNode geometry, StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext,
            ILabelFactory labelFactory, bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            if (geometry is not PreviewImportedBoltsGeometryNode previewNode) throw new ArgumentException("The Geometry Node's type must be PreviewImportedBoltsGeometryNode.");
            this._previewNode = previewNode;
            // Every key must lie in 0..TotalBoltsNum-1, or writing into the collection's arrays
            // will throw.
            BoltsEntities = BuildBoltsEntities(_previewNode.BoltEntries, CADContext.CAD3DProject.GeomGraph.GlobalOffset);

            _previewedBoltsEntity = CreatePreviewedBoltsCollectionEntity(_previewNode.TotalBoltsNum, BoltsEntities);
            this.addInViewedGeometryList(_previewedBoltsEntity);
            applyPropertyColour();
            // This subscription is removed in detach; without that, the node would keep calling
            // into a detached view.
            _previewNode.BoltPropertyChanged += OnHandlePreviewBoltsNodePropertyChanged;
        }

        public override void detach()
        {
            base.detach();
            _previewNode.BoltPropertyChanged -= OnHandlePreviewBoltsNodePropertyChanged;
        }

        private Dictionary<int, BoltEntity> BuildBoltsEntities(in Dictionary<int, PreviewImportedBoltEntry> boltEntriesData, Vector3D globalOffset)
        {
            // Moves geometry into the view's offset space: with offset (100,0,0), a bolt at x=105
            // is placed at x=5. A null offset means no shift.
            var entityMoveVec = globalOffset != null ? -1 * globalOffset : new Vector3D(0, 0, 0);
            var boltEntities = new Dictionary<int, BoltEntity>();
            foreach (var keyValPair in boltEntriesData)
            {
                var entryData = keyValPair.Value;
                var boltEntry = BuildBoltEntityFromPreviewBoltEntryData(entryData);
                boltEntry.Translate(entityMoveVec);
                boltEntities.Add(keyValPair.Key, boltEntry);
            }
            return boltEntities;
        }

        private BoltEntity BuildBoltEntityFromPreviewBoltEntryData(in PreviewImportedBoltEntry entryData)
        {
            var (startPt, endPt) = CreatePointsFromBoltGeomData(entryData.GeometryData);
            // Colour and line weight are taken from the entity itself, not its layer;
            // PropertyColor keeps the property colour that is copied into the collection's
            // per-vertex colours.
            var boltEntity = new BoltEntity(startPt, endPt, entryData.BoltProperty.Colour.ToDrawingColor())
            {
                ColorMethod = colorMethodType.byEntity,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = LINE_WEIGHT
            };
            return boltEntity;
        }

        private void OnHandlePreviewBoltsNodePropertyChanged(object sender, ImportedBoltPropertyChangedEventArgs e)
        {
            // Unknown operations are ignored without redrawing.
            switch (e.Operation)
            {
                case ImportedBoltPropertyChangedEventArgs.OperationEnum.CHANGE_PROPERTIES:
                    OnUpdateBoltEntitiesProperty(e.UpdatedBolts);
                    break;
                case ImportedBoltPropertyChangedEventArgs.OperationEnum.ADD_BOLTS:
                    OnAddNewBoltEntities(e.UpdatedBolts);
                    break;
                case ImportedBoltPropertyChangedEventArgs.OperationEnum.REMOVE_BOLTS:
                    // Removal needs only the indices; the entry half of each pair is dropped.
                    OnRemoveBoltEntities(e.UpdatedBolts.Select(pair => pair.Item1));
                    break;
                default:
                    return;
            }
        }

        private void OnRemoveBoltEntities(IEnumerable<int> indices)
        {
            // All-or-nothing: if any index is not currently shown, the whole batch is skipped.
            if (indices.Any(idx => !BoltsEntities.ContainsKey(idx)))
            {
                return;
            }
            var toRemoveEntities = new List<BoltEntity>();
            foreach (var index in indices)
            {
                // The entity is taken before its key is removed so it can still be disposed
                // afterwards.
                toRemoveEntities.Add(BoltsEntities[index]);
                BoltsEntities.Remove(index);
                // The vertices stay in the array; the transparent colour alone hides the segment.
                _previewedBoltsEntity.UpdateVertexColorsByIndex(PreviewedBoltsCollectionEntity.InvalidColor, index);
            }

            // Without this call the renderable arrays would still hold the removed segments and
            // they would keep being drawn.
            _previewedBoltsEntity.FinalizeDrawers();

            _viewRenderer.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);

            // Entities are disposed only after the redraw no longer refers to them.
            if (toRemoveEntities.Any()) DisposeBoltEntities(toRemoveEntities);
        }

        private void OnAddNewBoltEntities(IEnumerable<(int, PreviewImportedBoltEntry)> newBolts)
        {
            // All-or-nothing: if any index is already shown, the whole batch is skipped.
            if (newBolts.Any(pair => BoltsEntities.ContainsKey(pair.Item1)))
            {
                return;
            }
            var globalOffset = CADContext.CAD3DProject.GeomGraph.GlobalOffset ?? new Vector3D(0, 0, 0);

            foreach (var (boltIndex, _) in newBolts)
            {
                // Geometry is read from the node's current entries rather than the event tuple, so
                // the index must exist there or the lookup throws.
                var entry = _previewNode.BoltEntries[boltIndex];
                var bolt = BuildBoltEntityFromPreviewBoltEntryData(entry);
                bolt.Translate(-1 * globalOffset);
                BoltsEntities.Add(boltIndex, bolt);
                // The collection is not resized, so a new index must be below the bolt count used
                // at construction or this throws ArgumentOutOfRangeException.
                _previewedBoltsEntity.UpdateBoltByIndex(bolt, boltIndex);
            }
            // Vertices moved, so the bounding box is recomputed here; the colour-only handlers
            // skip this step.
            _previewedBoltsEntity.UpdateBoundingBox();
            _previewedBoltsEntity.FinalizeDrawers();
            _viewRenderer.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        private void OnUpdateBoltEntitiesProperty(IEnumerable<(int, PreviewImportedBoltEntry)> updatedBolts)
        {
            // All-or-nothing: if any index is not currently shown, no colour is changed.
            if (updatedBolts.Any(pair => !BoltsEntities.ContainsKey(pair.Item1)))
            {
                return;
            }

            foreach (var (boltIndex, _) in updatedBolts)
            {
                // The new colour comes from the node's current property for that bolt and is
                // written both to the entity and to the collection's vertex colours.
                BoltsEntities[boltIndex].PropertyColor = _previewNode.BoltEntries[boltIndex].BoltProperty.Colour.ToDrawingColor();
                _previewedBoltsEntity.UpdateVertexColorsByIndex(BoltsEntities[boltIndex].PropertyColor, boltIndex);
            }

            _previewedBoltsEntity.FinalizeDrawers();
            _viewRenderer.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        protected override void InitViewRenderer() => _viewRenderer = new PreviewedBoltsRenderer(LINE_WEIGHT);
        /// <summary>
        /// The null-conditional skips the redraw when no renderer has been set yet.
        /// </summary>
        protected override void applyPropertyColour() => _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);

        /// <summary>
        /// Highlight wins over selection; an unselected, unhighlighted node yields Color.Empty.
        /// </summary>
        public override Color GetCustomBehaviorColor(out int transparencyValue)
        {
            transparencyValue = converted_transparency();

            var selectionColor = Color.Empty;
            if (GeometryNode.IsHighlighted)
                selectionColor = ColourManagement.HIGHLIGHT_COLOUR;
            else if (GeometryNode.IsSelected)
                selectionColor = ColourManagement.SELECTED_COLOUR;
            return selectionColor;
        }

        protected override void disconnectFromViewportLayout()
        {
            base.disconnectFromViewportLayout();
            // Only the per-bolt entities are disposed here, after the base class disconnects.
            DisposeBoltEntities(BoltsEntities.Values);
        }

        private static void DisposeBoltEntities(IEnumerable<BoltEntity> boltEntities)
        {
            if (boltEntities == null) return;
            foreach (var entity in boltEntities) entity?.Dispose();
        }

        /// <summary>
        /// Bolt i fills vertex slots 2i and 2i+1. Indices in 0..totalBoltsNum-1 without an entity
        /// get transparent zero-length segments.
        /// </summary>
        private static PreviewedBoltsCollectionEntity CreatePreviewedBoltsCollectionEntity(int totalBoltsNum, IReadOnlyDictionary<int, BoltEntity> validBoltEntities)
        {
            var invalidBoltIndicies = new HashSet<int>();
            // Collects every index in range that has no valid entity, e.g. total 4 with keys {0,2}
            // gives {1,3}.
            for (var i = 0; i < totalBoltsNum; i++) if (!validBoltEntities.ContainsKey(i)) invalidBoltIndicies.Add(i);
            var boltEntityVertices = new Point3D[totalBoltsNum * 2];
            var boltEntityVertexColors = new Color[totalBoltsNum * 2];
            foreach (var keyValPair in validBoltEntities)
            {
                var startIndex = keyValPair.Key * 2;
                boltEntityVertices[startIndex] = keyValPair.Value.StartPoint;
                boltEntityVertices[startIndex + 1] = keyValPair.Value.EndPoint;
                boltEntityVertexColors[startIndex] = keyValPair.Value.PropertyColor;
                boltEntityVertexColors[startIndex + 1] = keyValPair.Value.PropertyColor;
            }

            // Hidden bolts are placed at the centre of the valid bolts' box so they do not stretch
            // the bounding box.
            if (invalidBoltIndicies.Any())
            {
                var validBoltEntityPoints = new List<Point3D>();
                validBoltEntities.Values.ForEach(ent =>
                {
                    validBoltEntityPoints.Add(ent.StartPoint);
                    validBoltEntityPoints.Add(ent.EndPoint);
                });
                Utility.BoundingBox(validBoltEntityPoints, out var bdBoxMin, out var bdBoxMax);
                // Example: valid bolts (0,0,0)-(0,0,10) and (4,2,0)-(4,2,10) give min (0,0,0) and
                // max (4,2,10), so the centre is (2,1,5).
                var centerPt = (bdBoxMin + bdBoxMax) * 0.5;
                foreach (var idx in invalidBoltIndicies)
                {
                    var startPointIndex = idx * 2;
                    boltEntityVertices[startPointIndex] = centerPt;
                    boltEntityVertices[startPointIndex + 1] = centerPt;
                    boltEntityVertexColors[startPointIndex] = PreviewedBoltsCollectionEntity.InvalidColor;
                    boltEntityVertexColors[startPointIndex + 1] = PreviewedBoltsCollectionEntity.InvalidColor;
                }
            }

            return new PreviewedBoltsCollectionEntity(boltEntityVertices, boltEntityVertexColors);
        }

        /// <summary>
        /// Maps the six coordinates of a geometry record onto the segment's start and end points.
        /// </summary>
        internal static (Point3D startPoint, Point3D endPoint) CreatePointsFromBoltGeomData(in ImportedBoltGeometryData entryGeomData)
        {
            var startPt = new Point3D(entryGeomData.StartX, entryGeomData.StartY, entryGeomData.StartZ);
            var endPt = new Point3D(entryGeomData.EndX, entryGeomData.EndY, entryGeomData.EndZ);
            return (startPt, endPt);
        }
    }
}
