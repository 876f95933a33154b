/*
 * Preview view used while editing an imported pile; it recolours every previewed segment when the
 * pile data or the preview colour changes. Notifications arrive from two sources: the base class's
 * preview property, through the overridden OnPreviewPropertyChanged, and the pile-specific
 * PreviewPileProperty, forwarded by OnPreviewPilePropertyChanged. Both paths end in one recolour
 * pass over all segments. That pass is followed by a finalize and a re-render for the current
 * stage. detach removes only the pile-specific subscription before handing off to the base.
 */
using LORRAVIA.ImportStructuralElementsFromCSV;
using System;
using System.ComponentModel;
using System.Drawing;

namespace LORRAVIA.Piles
{
    public class PreviewEditImportedPileNodeView : PreviewEditLineSegmentStructuralElementNodeView
    {
        private readonly PreviewEditImportedPileGeometryNode _previewPileNode;

        #region Constructor

        public PreviewEditImportedPileNodeView(
            GeometryNode geometry,
            StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext,
            ILabelFactory labelFactory,
            bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            if (geometry is not PreviewEditImportedPileGeometryNode pileGeometry)
                throw new ArgumentException("Geometry node must be PreviewEditImportedPileGeometryNode.", nameof(geometry));

            _previewPileNode = pileGeometry;

            // The previewed entity is initialized before the subscription, so any later change
            // handler has vertices to recolour.
            InitializePreviewedLineSegmentsEntity();

            _previewPileNode.PreviewPileProperty.PropertyChanged += OnPreviewPilePropertyChanged;
        }

        #endregion

        public override void detach()
        {
            _previewPileNode.PreviewPileProperty.PropertyChanged -= OnPreviewPilePropertyChanged;
            base.detach();
        }

        #region Private Methods

        protected override void OnPreviewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Color propertyColor;

            if (e.PropertyName == nameof(_previewPileNode.PreviewPileProperty.ImportedPileData))
            {
                PropertyData propData = _previewPileNode.PreviewPileProperty.ImportedPileData;
                // A null ImportedPileData falls back to InvalidColor instead of throwing.
                propertyColor = propData?.Colour.ToDrawingColor() ?? PreviewedLineSegmentsCollectionEntity.InvalidColor;
            }
            else if (e.PropertyName == nameof(PropertyData.Colour))
            {
                // A Colour change is read from the base preview property, not from
                // PreviewPileProperty.
                PropertyData propData = _previewNode.PreviewProperty;
                propertyColor = propData?.Colour.ToDrawingColor() ?? PreviewedLineSegmentsCollectionEntity.InvalidColor;
            }
            else
            {
                // Unrelated property names cause no recolour or redraw.
                return;
            }

            UpdateAllSegmentVertexColorsAndRedraw(propertyColor);
        }

        private void UpdateAllSegmentVertexColorsAndRedraw(Color propertyColor)
        {
            // Entry i is assumed to match vertex group i in the entity. For example, entries [a,
            // null, b] become property colour, InvalidColor, property colour.
            for (int i = 0; i < _previewNode.SegmentEntries.Count; i++)
            {
                Color color = _previewNode.SegmentEntries[i] != null
                    ? propertyColor
                    : PreviewedLineSegmentsCollectionEntity.InvalidColor;
        
                _previewedLineSegmentsEntity.UpdateVertexColorsByIndex(color, i);
            }

            // Drawers are finalized once after all indices are updated. The renderer may be null,
            // in which case no redraw happens.
            _previewedLineSegmentsEntity.FinalizeDrawers();
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        private void OnPreviewPilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pile-specific notifications reuse the same name-based dispatch as the base preview
            // property.
            OnPreviewPropertyChanged(sender, e);
        }

        #endregion
    }
}
