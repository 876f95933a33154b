using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Text (text box annotations) drawn at a constant on-screen size: each draw pass scales it
    /// about its insertion point so that one model unit spans one pixel, so a text of height 12
    /// stays 12 pixels high at any zoom, as the zoom-invariant mesh keeps its size; vp is the
    /// viewport layout it is shown in.
    /// </summary>
    public class ZoomInvariantText : Text
    {
        /// <summary>
        /// The viewport layout the text is shown in.
        /// </summary>
        public Render.BaseViewportLayout vp;

        /// <summary>
        /// Copies the text; it is shown in viewportLayout.
        /// </summary>
        public ZoomInvariantText(Text copy, Render.BaseViewportLayout viewportLayout) : base(copy)
        {
            vp = viewportLayout;
        }

        /// <summary>
        /// The copy keeps the layout.
        /// </summary>
        public override object Clone()
        {
            return new ZoomInvariantText(this, vp);
        }

        /// <summary>
        /// Always reports visible, since the drawn size differs from the stored geometry and
        /// culling by it could hide the text.
        /// </summary>
        public override bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            return true;
        }

        protected override void Draw(DrawParams data)
        {
            PreDraw(data);

            base.Draw(data);

            PostDraw(data);
        }

        protected override void DrawSelected(DrawParams data)
        {
            PreDraw(data);

            base.DrawSelected(data);

            PostDraw(data);
        }

        protected override void DrawForSelection(GfxDrawForSelectionParams data)
        {
            PreDraw(data);

            base.DrawForSelection(data);

            PostDraw(data);
        }

        /// <summary>
        /// Must be paired with PostDraw, which pops the matrices pushed here.
        /// </summary>
        private void PreDraw(DrawParams data)
        {
            data.RenderContext.PushMatrices();

            Point3D anchor = InsertionPoint;
            // World length of one pixel at the text's depth: one model unit becomes one pixel.
            double scale = WorldLengthOfPixel(data.Viewport, anchor);
            // Scaling happens about the insertion point, which stays fixed on screen.
            Transformation scaleTransform = new Translation(anchor.X, anchor.Y, anchor.Z) *
                                            new Scaling(scale, scale, scale) *
                                            new Translation(-anchor.X, -anchor.Y, -anchor.Z);
            data.RenderContext.MultMatrixModelView(scaleTransform);
        }

        private void PostDraw(DrawParams data)
        {
            data.RenderContext.PopMatrices();
        }

        /// <summary>
        /// The world distance between two points one pixel apart at the depth of the given point.
        /// </summary>
        private static double WorldLengthOfPixel(Viewport viewport, Point3D at)
        {
            int height = viewport.Size.Height;
            viewport.Project(height, at.X, at.Y, at.Z, out _, out _, out double depth);
            var twoPoints = viewport.UnProject(new List<Point3D> { new Point3D(0, 0, depth), new Point3D(1, 0, depth) }, height);
            return Point3D.Distance(twoPoints[0], twoPoints[1]);
        }
    }
}
