using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Mesh (arrow heads, control points, load arrows) drawn at a constant on-screen size about
    /// the point it is anchored at, as the zoom-invariant mesh of the tunnel designer does; vp is
    /// the viewport layout it is shown in.
    /// </summary>
    public class ZoomInvariantMesh : TunnelDesigner.ZoomInvariantMesh
    {
        /// <summary>
        /// The viewport layout the mesh is shown in; the document view sets it when the mesh is
        /// added to its layout.
        /// </summary>
        public Render.BaseViewportLayout vp;

        /// <summary>
        /// Copies the mesh, anchored at anchor, which keeps its place on screen while the mesh
        /// scales; silhouettes are drawn unless draw_silhouette is turned off.
        /// </summary>
        public ZoomInvariantMesh(Mesh copy, Point3D anchor, Render.BaseViewportLayout viewportLayout) : base(copy, anchor, 0)
        {
            vp = viewportLayout;
        }

        /// <summary>
        /// The copy keeps the anchor, the layout and the silhouette setting.
        /// </summary>
        public override object Clone()
        {
            return new ZoomInvariantMesh(this, scaling_point, vp) { draw_silhouette = this.draw_silhouette };
        }
    }
}
