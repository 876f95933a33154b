using System;
using System.Drawing;

namespace LORRAVIA.ViewModel.Snapping
{
    /// <summary>
    /// Advanced View of PreviewSnappingPilesGeometryNode for customized preview renderer
    /// </summary>
    public class PreviewSnappingPilesNodeView : GeometryNodeView
    {
        private readonly PreviewSnappingPilesGeometryNode _previewNode;
        private const float LineWeight = 4f;

        /// <summary>
        /// Create a new node view for the imported piles snapping preview.
        /// </summary>
        /// <param name="geometry">The preview geometry node to be displayed.</param>
        /// <param name="stageContext"></param>
        /// <param name="cadContext"></param>
        /// <param name="labelFactory"></param>
        /// <param name="selectComponentsAsUnit">Whether components are selected as a unit.</param>
        /// <exception cref="ArgumentException"></exception>
        public PreviewSnappingPilesNodeView(GeometryNode geometry, StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext, ILabelFactory labelFactory,
            bool selectComponentsAsUnit = true)
            : base(geometry, stageContext, cadContext, labelFactory, selectComponentsAsUnit)
        {
            // Only a PreviewSnappingPilesGeometryNode is accepted, because the custom entity and
            // line weight come from that type.
            if (geometry is not PreviewSnappingPilesGeometryNode previewNode)
            {
                throw new ArgumentException("The Geometry Node's type must be PreviewSnappingPilesGeometryNode.");
            }

            _previewNode = previewNode;

            //override default line weight if necessary
            if (_previewNode.UseCustomLineWeight)
            {
                //_viewRenderer needs to crefreated before we customize weight
                (_viewRenderer as LORRAVIA.ImportStructuralElementsFromCSV.PreviewedLineSegmentsRenderer).LineWeight = (float)_previewNode.CustomLineWeight;
            }

            // The viewed list is reset to hold just the node's clean entity, then colours are
            // applied for the current stage.
            clearViewedGeometryList();
            addInViewedGeometryList(_previewNode.CleanEntity);
            applyPropertyColour();
        }

        /// <summary>
        /// Initializes the renderer based on the type of geometry.
        /// </summary>
        protected override void InitViewRenderer() => _viewRenderer = new LORRAVIA.ImportStructuralElementsFromCSV.PreviewedLineSegmentsRenderer(LineWeight);

        /// <summary>
        /// Apply Coloring for property, need to redirect to geometry node creator with current stage
        /// </summary>
        protected override void applyPropertyColour()
        {
            // Colouring is redirected to the renderer using the current CAD stage, with no extra
            // label data.
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, null, CADContext.CurrentStage);
        }

        /// <summary>
        /// Override snapped preview node does not have custom behavior colors.
        /// </summary>
        /// <param name="transparencyValue">The value for the transparency.</param>
        /// <returns>Transparent custom colour for the snapped node.</returns>
        public override Color GetCustomBehaviorColor(out int transparencyValue)
        {
            // -1 and Color.Empty mean no custom behaviour colour, so the preview's own colours
            // stay as they are.
            transparencyValue = -1;
            return Color.Empty;
        }
    }
}
