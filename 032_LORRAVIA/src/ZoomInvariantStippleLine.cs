/*
 * Eyeshot line and arc entities drawn with a line stipple pattern. Each Draw override sets the
 * entity's 16-bit Stipple on the render context with a repeat factor of 1 and the viewport camera.
 * It enables stippling around the base drawing, then disables it so the setting does not carry
 * over to entities drawn afterwards.
 */
using System.Runtime.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Dallatix;

namespace LORRAVIA
{
    public class ZoomInvariantStippleLine : Line
    {
        /// <summary>
        /// Pattern word handed to SetLineStipple on each draw; each instance can change it before
        /// drawing.
        /// </summary>
        public ushort Stipple = 0xFF18;

        public ZoomInvariantStippleLine(Point3D a, Point3D b) : base(a, b)
        {
            configure();
        }

        public ZoomInvariantStippleLine(Segment2D seg) : base(seg)
        {
            configure();
        }

        public ZoomInvariantStippleLine(Segment3D seg) : base(seg)
        {
            configure();
        }

        public ZoomInvariantStippleLine(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            configure();
        }

        public ZoomInvariantStippleLine(Plane p, Point2D a, Point2D b) : base(p, a, b)
        {
            configure();
        }

        public ZoomInvariantStippleLine(double x1, double y1, double x2, double y2) : base(x1, y1, x2, y2)
        {
            configure();
        }

        public ZoomInvariantStippleLine(Plane p, double x1, double y1, double x2, double y2) : base(p, x1, y1, x2, y2)
        {
            configure();
        }

        public ZoomInvariantStippleLine(double x1, double y1, double z1, double x2, double y2, double z2) : base(x1, y1, z1, x2, y2, z2)
        {
            configure();
        }

        /// <summary>
        /// Line type, colour and line weight all come from the entity's layer. Every line
        /// constructor runs this, including the deserialisation one, so these three settings are
        /// byLayer whatever was stored.
        /// </summary>
        private void configure()
        {
            this.LineTypeMethod = colorMethodType.byLayer;
            ColorMethod = colorMethodType.byLayer;
            this.LineWeightMethod = colorMethodType.byLayer;
        }

        protected override void Draw(DrawParams data)
        {
            // Lines already buffered are flushed first so they are drawn before the stipple is
            // set. They are flushed again after base.Draw so this line is drawn while the stipple
            // is still on.
            data.RenderContext.EndDrawBufferedLines();
            data.RenderContext.SetLineStipple(1, this.Stipple, data.Viewport.Camera);
            data.RenderContext.EnableLineStipple(true);
            base.Draw(data);
            data.RenderContext.EndDrawBufferedLines();
            data.RenderContext.EnableLineStipple(false);
        }
    }

    public class ZoomInvariantStippleArc : Arc
    {
        public ushort Stipple = 0xF0F0;

        public ZoomInvariantStippleArc(Point3D center, Point3D start, Point3D end) : base (center, start, end)
        {}

        protected override void Draw(DrawParams data)
        {
            // Unlike the line, this draws without flushing buffered lines around the stipple
            // change.
            data.RenderContext.SetLineStipple(1, this.Stipple, data.Viewport.Camera);
            data.RenderContext.EnableLineStipple(true);
            base.Draw(data);
            data.RenderContext.EnableLineStipple(false);
        }

        public override object Clone()
        {
            // The copy is built from the centre, start and end points only, so its Stipple starts
            // at the field default.
            return new ZoomInvariantStippleArc(this.Center, this.StartPoint, this.EndPoint);
        }
    }
}
