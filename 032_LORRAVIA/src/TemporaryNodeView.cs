using Color = System.Drawing.Color;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class TemporaryNodeView : GeometryNodeView
    {
        public TemporaryNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory) : base(geometry, stageContext, cadContext, labelFactory, true)
        {
        }

        protected override void InitViewRenderer()
        {
            _viewRenderer = new DefaultMeshRenderer();

            // Go by the texture assigned to the asset to determine if the asset is displayed as a solid or transparent object.
            // Textures can be chosen but not colours. Therefore, use the default render mode only when there is no texture.
            MeshRenderMode.Mode mrm = CollectionUtil.Empty(GeometryNode.NodeTextures.StageValues.Where((nt) => !string.IsNullOrEmpty(nt.Value))) ? DefaultMeshRenderer.DefaultRenderMode : MeshRenderMode.Mode.TEXTURE_MAPPING;
            RenderMode = new MeshRenderMode(mrm);
        }

        protected override void applyPropertyColour()
        {
            // Colour is reapplied through the renderer for the current stage; nothing happens
            // before the renderer is set up.
            _viewRenderer?.RenderViewGeometriesByMode(CADContext, this, RenderMode, CADContext.CurrentStage);
        }
    }
}
