/*
 * Shows an editable preview of an imported bolt node as a line entity with per-vertex colours,
 * while the bound original bolts view is hidden and deselected until detach restores its
 * visibility. Each bolt owns two consecutive vertices, start then end, in both the vertex and
 * colour arrays. Add and Remove notifications rebuild both arrays from the preview node's entries,
 * a Replace patches only the affected pair in place, and a colour change rewrites the colour
 * array. After each change the entity's drawers are finalized before colour and visibility are
 * reapplied.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace LORRAVIA.Bolts
{
    public class PreviewEditImportedBoltsNodeView : GeometryNodeView
    {
        private readonly PreviewEditImportedBoltsGeometryNode _previewNode;

        public PreviewedBoltsCollectionEntity PreviewedBoltsEntity { get; }

        private const float LINE_WEIGHT = 4;

        public PreviewEditImportedBoltsNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, bool selectComponentsAsUnit = true) : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            // A null geometry is rejected here too; _previewNode must be assigned before the
            // entity is created, because CreatePreviewedBoltsCollectionEntity reads its preview
            // colour.
            if ((geometry as PreviewEditImportedBoltsGeometryNode) is not PreviewEditImportedBoltsGeometryNode previewedNode)
            {
                throw new System.ArgumentException("The Geometry Node's type must be PreviewEditImportedBoltsGeometryNode.");
            }

            _previewNode = previewedNode;

            PreviewedBoltsEntity = CreatePreviewedBoltsCollectionEntity(_previewNode.BoltEntries);
            PreviewedBoltsEntity.UpdateBoundingBox(null);
            addInViewedGeometryList(PreviewedBoltsEntity);
            applyPropertyColour();

            _previewNode.BoltEntriesCollectionChanged += OnBoltEntriesCollectionChanged;
            _previewNode.PreviewProperty.PropertyChanged += OnBoltPropertyChanged;

            // Hiding the bound view and clearing its selection and highlight leaves only the
            // preview visible and pickable; detach restores visibility but not selection or
            // highlight.
            var boundView = CADContext.GetViewForGeometryFromUID(_previewNode.BoundBoltsNode.UID);
            boundView.IsExplicitlyVisible = false;
            boundView.SelectionModel.IsSelected = false;
            boundView.SelectionModel.IsHighlighted = false;
        }

        public override void detach()
        {
            base.detach();
            _previewNode.BoltEntriesCollectionChanged -= OnBoltEntriesCollectionChanged;
            _previewNode.PreviewProperty.PropertyChanged -= OnBoltPropertyChanged;
            var boundView = CADContext.GetViewForGeometryFromUID(_previewNode.BoundBoltsNode.UID);
            boundView.IsExplicitlyVisible = true;
        }

        /// <summary>
        /// A Replace only applies the first new item at NewStartingIndex; actions other than Add,
        /// Replace and Remove leave the entity unchanged.
        /// </summary>
        private void OnBoltEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                OnUpdateBoltsCollectionEntityFromPreviewNode();
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                var newItemsBoltData = ConvertCollectionChangedNewItemsToImportedBoltGeometryDataList(e.NewItems);
                OnSetNewBoltEntry(e.NewStartingIndex, newItemsBoltData.FirstOrDefault());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                OnUpdateBoltsCollectionEntityFromPreviewNode();
            }
        }

        private void OnBoltPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Colours are copied into the existing VertexColors array from index 0 instead of
            // swapping the array, so the new array must not be longer than the current one or
            // CopyTo throws.
            if (args.PropertyName == nameof(_previewNode.PreviewProperty.ImportedBoltData))
            {
                // the bolt's colour has changed
                var vertexColors = PreviewBoltsCollectionEntityCreator.GetBoltsEntityLinesVertexColors(_previewNode.BoltEntries, _previewNode.PreviewProperty.ImportedBoltData.Colour.ToDrawingColor());
                vertexColors.CopyTo(PreviewedBoltsEntity.VertexColors, 0);
                PreviewedBoltsEntity.FinalizeDrawers();
                applyPropertyColour();
            }
        }

        /// <summary>
        /// The bounding-box centre is taken from the old vertices before they are replaced and
        /// handed to the vertex builder; the box is recomputed only after the new arrays are set.
        /// </summary>
        private void OnUpdateBoltsCollectionEntityFromPreviewNode()
        {
            var entityBoxCenter = (PreviewedBoltsEntity.BoxMin + PreviewedBoltsEntity.BoxMax) * 0.5;

            Point3D[] vertices = PreviewBoltsCollectionEntityCreator.GetBoltsEntityLineVertices(_previewNode.BoltEntries, entityBoxCenter);
            Color[] vertexColors = PreviewBoltsCollectionEntityCreator.GetBoltsEntityLinesVertexColors(_previewNode.BoltEntries, _previewNode.PreviewProperty.ImportedBoltData.Colour.ToDrawingColor());

            // update the entity
            PreviewedBoltsEntity.Vertices = vertices;
            PreviewedBoltsEntity.VertexColors = vertexColors;
            PreviewedBoltsEntity.UpdateBoundingBox(null);
            PreviewedBoltsEntity.FinalizeDrawers();

            applyPropertyColour();
            updateViewedEntityVisibilityAll(IsVisible, true);
        }

        /// <summary>
        /// Indices outside the current entry list are ignored. A null entry keeps the old vertex
        /// positions but paints its pair with InvalidColor; a null at index 3 recolours vertices 6
        /// and 7.
        /// </summary>
        private void OnSetNewBoltEntry(int idx, ImportedBoltGeometryData boltEntry)
        {
            if (idx < 0 || idx >= _previewNode.BoltEntries.Count)
            {
                return;
            }

            var lineVertexIndices = GetLineVertexIndices(idx);
            if (boltEntry != null)
            {
                SetBoltEntityVertices(
                    PreviewedBoltsEntity.Vertices,
                    new Point3D(boltEntry.StartX, boltEntry.StartY, boltEntry.StartZ),
                    new Point3D(boltEntry.EndX, boltEntry.EndY, boltEntry.EndZ),
                    lineVertexIndices);
            }

            var vertexColor = boltEntry is not null ? _previewNode.PreviewProperty.ImportedBoltData.Colour.ToDrawingColor() : PreviewedBoltsCollectionEntity.InvalidColor;
            SetBoltEntityVertexColor(PreviewedBoltsEntity.VertexColors, vertexColor, lineVertexIndices);

            PreviewedBoltsEntity.FinalizeDrawers();
            applyPropertyColour();
            updateViewedEntityVisibilityAll(IsVisible, true);
        }

        /// <summary>
        /// Bolt 0 maps to (0, 1), bolt 3 to (6, 7).
        /// </summary>
        private static (int startVertexIdx, int endVertexIdx) GetLineVertexIndices(int boltIndex)
        {
            // with our way of constructing the lines (start, end pts; second start, second end pts), our indexing will follow base 2.
            int startPointIndex = boltIndex * 2;
            int endPointIndex = boltIndex * 2 + 1;
            return (startPointIndex, endPointIndex);
        }

        /// <summary>
        /// Writes straight into the entity's own array; in only stops the reference being
        /// reassigned, not its elements changing.
        /// </summary>
        private static void SetBoltEntityVertices(in Point3D[] boltEntVertices, Point3D startPt, Point3D endPt, (int startIdx, int endIdx) lineVertexIndices)
        {
            boltEntVertices[lineVertexIndices.startIdx] = startPt;
            boltEntVertices[lineVertexIndices.endIdx] = endPt;
        }

        private static void SetBoltEntityVertexColor(in Color[] boltEntVertexColors, Color vertexColor, (int startIdx, int endIdx) lineVertexIndices)
        {
            boltEntVertexColors[lineVertexIndices.startIdx] = vertexColor;
            boltEntVertexColors[lineVertexIndices.endIdx] = vertexColor;
        }

        /// <summary>
        /// This might get very slow when the array becomes too big, but this is only need when the bolt entries list
        /// changes, so it is fine for now.
        /// </summary>
        /// <param name="newItems"></param>
        /// <returns></returns>
        private static IEnumerable<ImportedBoltGeometryData> ConvertCollectionChangedNewItemsToImportedBoltGeometryDataList(IList newItems)
        {
            // Null items stay as null entries so a cleared slot reaches OnSetNewBoltEntry as null;
            // nested sequences are flattened and items of other types are dropped.
            List<ImportedBoltGeometryData> boltGeometryDataList = new List<ImportedBoltGeometryData>();
            foreach (var item in newItems)
            {
                if (item != null)
                {
                    if (item is IEnumerable<ImportedBoltGeometryData> reEnuBoltGeomDataList)
                    {
                        boltGeometryDataList.AddRange(reEnuBoltGeomDataList);
                    }
                    else if (item is ImportedBoltGeometryData boltGeomData)
                    {
                        boltGeometryDataList.Add(boltGeomData);
                    }
                }
                else
                {
                    boltGeometryDataList.Add(null);
                }
            }

            return boltGeometryDataList;
        }

        /// <summary>
        /// Passes a null render mode and the current stage to the renderer created in
        /// InitViewRenderer.
        /// </summary>
        protected override void applyPropertyColour()
        {
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, renderMode: null, CADContext.CurrentStage);
        }

        /// <summary>
        /// Unlike the imported bolts view, no stage filtering is applied: the requested visibility
        /// goes straight to the renderer.
        /// </summary>
        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            if (_previewNode == null)
            {
                return;
            }

            _viewRenderer.SetViewGeometriesVisibility(CADContext, this, b, invalidateViewportLayout);
        }

        protected override void InitViewRenderer()
        {
            _viewRenderer = new PreviewedBoltsRenderer(LINE_WEIGHT);
        }

        public Color GetAssignedBoltPropertyColor()
        {
            if (_previewNode == null)
            {
                return Color.Empty;
            }
            return _previewNode.PreviewProperty.ImportedBoltData.Colour.ToDrawingColor();
        }

        /// <summary>
        /// The entity is disposed after the base class disconnects listeners, so it must not be
        /// drawn or reused afterwards.
        /// </summary>
        protected override void disconnectListeners()
        {
            base.disconnectListeners();
            PreviewedBoltsEntity.Dispose(); // dispose unmanaged resources.
        }

        private PreviewedBoltsCollectionEntity CreatePreviewedBoltsCollectionEntity(IEnumerable<ImportedBoltGeometryData> boltEntriesData)
        {
            return PreviewBoltsCollectionEntityCreator.CreatePreviewedBoltsCollectionEntityFromBoltsGeometryData(boltEntriesData, _previewNode.PreviewProperty.ImportedBoltData.Colour.ToDrawingColor());
        }

    }

}
