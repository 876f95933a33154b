/*
 * A geometry node view for per-vertex coloured geometry: it builds on the node's CleanEntity and
 * overrides the base property colour, material creation and texture steps with empty bodies.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;

namespace LORRAVIA
{
    public class VertexColorNodeView:GeometryNodeView
    {
        public VertexColorNodeView(GeometryNode node, StagedProjectViewContext stageContext, CADProjectViewContext cadContext,ILabelFactory labelFactory) :
            base(node, stageContext, cadContext, labelFactory, node.CleanEntity, true)
        { }

        #region Overrides
        protected override void applyPropertyColour() { }
        protected override void createMaterialForGeometry() { }
        protected override void apply_texture(Entity ent)
        {
         
        }

        protected override void setViewedGeometryEntity(Entity viewed_geometry)
        {
            if(viewed_geometry is Mesh)
            {
                // Meshes go in wrapped as a VertexColorEntity with MulticolorSmooth nature and
                // skip the compile step below.
                base.setViewedGeometryEntity(viewed_geometry != null ? new VertexColorEntity(viewed_geometry as Mesh, this, false, Mesh.natureType.MulticolorSmooth) : viewed_geometry);
                return;
            }
            // Other entities are compiled against the viewport layout only on first assignment,
            // while no viewed geometry is set yet.
            if (ViewedGeometry == null && viewed_geometry!=null)
            {
                viewed_geometry.Compile(new CompileParams(CADContext.ViewportLayout));
            }
            base.setViewedGeometryEntity(viewed_geometry);
        }
        #endregion

    }
}
