// Stand-in for devDept.Eyeshot.Labels.Label (outside library not served by any registry): a screen label anchored at a world point, as plain state; it is never drawn.
using System;
using System.Drawing;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Labels
{

    public abstract class Label : ICloneable
    {
        protected Label(Point3D anchorPoint)
        {
            AnchorPoint = anchorPoint;
            Color = Color.Black;
            Visible = true;
            Selectable = true;
        }

        protected Label(Label another)
        {
            AnchorPoint = another.AnchorPoint == null ? null : new Point3D(another.AnchorPoint.X, another.AnchorPoint.Y, another.AnchorPoint.Z);
            Color = another.Color;
            FillColor = another.FillColor;
            Alignment = another.Alignment;
            Visible = another.Visible;
            Selectable = another.Selectable;
        }

        public Point3D AnchorPoint { get; set; }

        public Color Color { get; set; }

        public Color FillColor { get; set; }

        public ContentAlignment Alignment { get; set; }

        public bool Visible { get; set; }

        public bool Selectable { get; set; }

        public bool Selected { get; set; }

        public abstract object Clone();

    /// <summary>Draws the label; there is no graphics device, so nothing is drawn.</summary>
    public virtual void Draw(RenderContextBase renderContext)
    {
    }
    }
}
