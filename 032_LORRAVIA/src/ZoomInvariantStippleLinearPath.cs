using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    /// <summary>
    /// Polyline that can be drawn with a 16-bit stipple pattern passed to the render context
    /// together with the camera, like ZoomInvariantStippleLine; IsStipple turns the pattern on
    /// and off (import dialogs stipple the paths the user has not picked).
    /// </summary>
    public class ZoomInvariantStippleLinearPath : LinearPath
    {
        public ushort Stipple = 0xFF18;

        /// <summary>
        /// Whether the path is drawn stippled; a plain path otherwise.
        /// </summary>
        public bool IsStipple { get; set; } = true;

        public ZoomInvariantStippleLinearPath(params Point3D[] points) : base(points)
        {
        }

        /// <summary>
        /// A stippled copy of the path's vertices and attributes.
        /// </summary>
        public ZoomInvariantStippleLinearPath(LinearPath another) : base(another)
        {
        }

        protected override void Draw(DrawParams data)
        {
            if (!IsStipple)
            {
                base.Draw(data);
                return;
            }
            // Flushes lines already buffered so that they are not drawn with this stipple, then
            // flushes again after this path so the stipple covers it before it is turned off.
            data.RenderContext.EndDrawBufferedLines();
            data.RenderContext.SetLineStipple(1, this.Stipple, data.Viewport.Camera);
            data.RenderContext.EnableLineStipple(true);
            base.Draw(data);
            data.RenderContext.EndDrawBufferedLines();
            data.RenderContext.EnableLineStipple(false);
        }

        public override object Clone()
        {
            return new ZoomInvariantStippleLinearPath(this) { IsStipple = this.IsStipple, Stipple = this.Stipple };
        }
    }
}
