using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Picture (borehole icons and markers) drawn at a constant on-screen size: each draw pass
    /// scales it about its centre so that one model unit spans PixelsPerUnit pixels at any zoom,
    /// as the zoom-invariant mesh does; vp is the viewport layout it is shown in. The stored
    /// geometry stays where it was placed, so frustum tests still follow the picture's position.
    /// </summary>
    public class ZoomInvariantPicture : Picture
    {
        /// <summary>
        /// Pixels per model unit on screen: a 1 by 1 picture shows its 60 by 60 pixel icon at its
        /// own size.
        /// </summary>
        private const double PixelsPerUnit = 60;

        /// <summary>
        /// The viewport layout the picture is shown in.
        /// </summary>
        public Render.BaseViewportLayout vp;

        /// <summary>
        /// When true the picture's outline is drawn around it (the selected borehole's icon).
        /// </summary>
        public bool DrawEdge { get; set; }

        /// <summary>
        /// Copies the picture; it is shown in viewportLayout.
        /// </summary>
        public ZoomInvariantPicture(Picture copy, Render.BaseViewportLayout viewportLayout) : base(copy)
        {
            vp = viewportLayout;
        }

        /// <summary>
        /// Rebuilds the layout's entities for its current camera and redraws it, once the
        /// zoom-invariant pictures have been added.
        /// </summary>
        public static void MyFunc(Render.BaseViewportLayout viewportLayout)
        {
            viewportLayout.Entities.Regen();
            viewportLayout.Invalidate();
        }

        /// <summary>
        /// The copy keeps the layout and the outline setting.
        /// </summary>
        public override object Clone()
        {
            return new ZoomInvariantPicture(this, vp) { DrawEdge = this.DrawEdge };
        }

        protected override void Draw(DrawParams data)
        {
            PreDraw(data);

            base.Draw(data);
            if (DrawEdge)
            {
                data.RenderContext.DrawLineLoop(Vertices);
            }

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

            Point3D centre = (BoxMin + BoxMax) / 2;
            // World length of one pixel at the picture's depth, times the pixels wanted per unit.
            double scale = WorldLengthOfPixel(data.Viewport, centre) * PixelsPerUnit;
            // Scaling happens about the centre, which stays fixed on screen.
            Transformation scaleTransform = new Translation(centre.X, centre.Y, centre.Z) *
                                            new Scaling(scale, scale, scale) *
                                            new Translation(-centre.X, -centre.Y, -centre.Z);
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
