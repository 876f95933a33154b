/*
 * Displays a snapping-preview node by replacing its viewed geometry with the node's CleanEntity.
 * The entity is drawn through an ImportedBoltsRenderer, whose line weight is then set from the
 * node's CustomLineWeight. For grouped bolt rendering it reports the node's InputColour as the
 * assigned property colour. It returns no custom highlight or selection colour.
 */
using System;
using System.Drawing;
using System.Windows.Threading;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA.Bolts
{
    public class PreviewSnappingBoltsNodeView : GeometryNodeView, IGroupedBoltsRenderable
    {
        private readonly PreviewSnappingBoltsGeometryNode _previewNode;
        private const float LINE_WEIGHT = 4f;

        public PreviewSnappingBoltsNodeView(GeometryNode geometry, StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext,
            ILabelFactory labelFactory, bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            if (geometry is not PreviewSnappingBoltsGeometryNode previewNode)
                throw new ArgumentException("The Geometry Node's type must be PreviewSnappingBoltsNode.");
            this._previewNode = previewNode;

            ((ImportedBoltsRenderer)_viewRenderer).LineWeight = (float)_previewNode.CustomLineWeight;
            // Clearing first leaves the node's CleanEntity as the only viewed geometry.
            clearViewedGeometryList();
            addInViewedGeometryList(_previewNode.CleanEntity);
            applyPropertyColour();
        }

        protected override void InitViewRenderer() => _viewRenderer = new ImportedBoltsRenderer(LINE_WEIGHT);
        protected override void applyPropertyColour() => _viewRenderer.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);

        public Color GetAssignedBoltPropertyColor()
        {
            if (_previewNode == null) return Color.Empty;
            return _previewNode.InputColour;
        }

        /// <summary>
        /// Returns Color.Empty with transparency -1 whatever the highlight or selection state, so
        /// this preview gets no custom tint.
        /// </summary>
        public override Color GetCustomBehaviorColor(out int transparencyValue)
        {
            transparencyValue = -1;
            return Color.Empty;
        }
    }
}
