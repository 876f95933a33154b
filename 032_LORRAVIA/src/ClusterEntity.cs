/*
 * Displays a mesh as a screen-space rectangle outline instead of as triangles. Draw and Render
 * both call drawBox, which projects each vertex to the screen and takes their bounding rectangle.
 * drawBox then widens that rectangle to at least a fraction of the viewport and draws it with
 * direct OpenGL calls under a temporary pixel-aligned projection. Every constructor makes colour
 * and line weight come from the entity itself. Regen is skipped until both the vertex and triangle
 * arrays exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Color = System.Drawing.Color;
using devDept.Eyeshot;

namespace LORRAVIA
{
    /// <summary>
    /// Modified devDept.Eyeshot.Entities.PointSet to draw a screen-aligned box
    /// </summary>
    public class ClusterEntity : Mesh
    {
        public static readonly Color DEFAULT_COLOUR = Color.DarkRed;
        public static readonly float DEFAULT_LINE_WEIGHT = 5;
        /// <summary>
        /// The minimum box size is a fraction of the viewport: 0.2 of a 1000 by 800 viewport gives
        /// at least 200 by 160.
        /// </summary>
        public static readonly double MIN_SCREEN_SIZE_FACTOR = 0.2;

        /// <summary>
        /// Basic constructor which creates a box entity from the given mesh, with a given edge colour and width
        /// </summary>
        public ClusterEntity(Mesh other, Color edgeColour)
            : base(other)
        {
            this.Color = edgeColour;
            this.ColorMethod = colorMethodType.byEntity;
            this.LineWeight = DEFAULT_LINE_WEIGHT;
            this.LineWeightMethod = colorMethodType.byEntity;
        }

        public ClusterEntity(Mesh other) : this(other, DEFAULT_COLOUR)
        {
        }

        /// <summary>
        /// Used by Clone: copies the mesh through the Mesh copy constructor and keeps the source
        /// entity's colour.
        /// </summary>
        public ClusterEntity(ClusterEntity other) 
            : this(other, other.Color)
        {
        }

        /// <summary>
        /// An empty constructor for this type of entity
        /// </summary>
        public ClusterEntity(Color edgeColour)
        {
            this.Color = edgeColour;
            this.ColorMethod = colorMethodType.byEntity;
            this.LineWeight = DEFAULT_LINE_WEIGHT;
            this.LineWeightMethod = colorMethodType.byEntity;
        }

        /// <summary>
        /// Sets empty arrays rather than null, so the Regen guards let Regen reach the base class.
        /// </summary>
        public ClusterEntity() : this(DEFAULT_COLOUR)
        {
            Vertices = new Point3D[0];
            Triangles = new IndexTriangle[0];
        }

        public override object Clone()
        {
            return new ClusterEntity(this);
        }

        /// <summary>
        /// Sets the shader for both lines and points
        /// </summary>
        /// <param name="d"></param>
        protected override void SetShader(DrawParams d)
        {
            base.SetShader(d);
        }

        /// <summary>
        /// Draws the screen-aligned box. This works by doing the following:
        /// 1. Transform box vertices to screen coordinates
        /// 2. Find a minimum axis-aligned screen bounding square
        /// 3. Render this square directly in screen space
        /// 4. Vertical square height depends only on horizontal screen size
        /// </summary>
        protected void drawBox(Viewport viewport)
        {
            if (Vertices != null)
            {
                double[] viewportlocation = new double[4];
                // VIEWPORT returns the x, y, width and height of the current GL viewport, which
                // the orthographic projection below uses.
                OpenGL.gl.GetDoublev(OpenGL.gl.VIEWPORT, viewportlocation);

                // position of the rectangle
                Point2D p1 = new Point2D(Double.MaxValue, Double.MaxValue);
                // p1 starts at the largest double and p2 at the smallest, so the first point sets
                // both corners.
                Point2D p2 = new Point2D(Double.MinValue, Double.MinValue);

                List<System.Drawing.Point> points = new List<System.Drawing.Point>();
                for (int i = 0; i < Vertices.Length; i++)
                {
                    Point3D screenPt = viewport.WorldToScreen(Vertices[i]);
                    // Screen coordinates are truncated to whole pixels.
                    points.Add(new System.Drawing.Point((int)screenPt.X, (int)screenPt.Y));
                }

                // p1 collects the minimum X and Y of the projected points, and p2 the maximum.
                foreach (System.Drawing.Point p in points)
                {
                    if (p.X < p1.X)
                    {
                        p1.X = p.X;
                    }
                    if (p.Y < p1.Y)
                    {
                        p1.Y = p.Y;
                    }
                    if (p2.X < p.X)
                    {
                        p2.X = p.X;
                    }
                    if (p2.Y < p.Y)
                    {
                        p2.Y = p.Y;
                    }
                }

                // Adjust bounding box size to some minimum
                var min_width = MIN_SCREEN_SIZE_FACTOR * viewport.Size.Width;
                var min_height = MIN_SCREEN_SIZE_FACTOR * viewport.Size.Height;

                // A box that is too small is widened about its centre: width 40 centred at 300
                // with a minimum of 200 becomes 200..400. With no vertices, the midpoint of the
                // largest and smallest double is 0, giving a minimum-size box centred on 0.
                if ((p2.X - p1.X) < min_width)
                {
                    var centre = 0.5 * (p1.X + p2.X);
                    p1.X = centre - 0.5 * min_width;
                    p2.X = centre + 0.5 * min_width;
                }
                if ((p2.Y - p1.Y) < min_height)
                {
                    var centre = 0.5 * (p1.Y + p2.Y);
                    p1.Y = centre - 0.5 * min_height;
                    p2.Y = centre + 0.5 * min_height;
                }


                // The attributes and both matrices pushed here are popped in reverse order at the
                // end, so the GL state is restored after the box is drawn.
                OpenGL.gl.PushAttrib(5);
                OpenGL.gl.Disable(OpenGL.gl.LIGHTING);
                OpenGL.gl.MatrixMode(OpenGL.gl.PROJECTION);
                OpenGL.gl.PushMatrix();
                OpenGL.gl.MatrixMode(OpenGL.gl.MODELVIEW);
                OpenGL.gl.PushMatrix();
                OpenGL.gl.MatrixMode(OpenGL.gl.PROJECTION);
                OpenGL.gl.LoadIdentity();
                // Orthographic projection with one unit per viewport pixel, so the corners can be
                // passed directly in the screen coordinates computed above.
                OpenGL.gl.Ortho(viewportlocation[0], viewportlocation[0] + viewportlocation[2],
                                    viewportlocation[1], viewportlocation[1] + viewportlocation[3], -1, 1.0);
                OpenGL.gl.MatrixMode(OpenGL.gl.MODELVIEW);
                OpenGL.gl.LoadIdentity();

                // With lighting disabled, Color3ub sets the line colour directly; LINE_LOOP joins
                // the four corners into a closed rectangle at a fixed depth.
                OpenGL.gl.LineWidth(this.LineWeight);
                OpenGL.gl.Begin(OpenGL.gl.LINE_LOOP);
                OpenGL.gl.Color3ub(this.Color.R, this.Color.G, this.Color.B);
                OpenGL.gl.Vertex3d(p1.X, p1.Y, -0.99);
                OpenGL.gl.Vertex3d(p1.X, p2.Y, -0.99);
                OpenGL.gl.Vertex3d(p2.X, p2.Y, -0.99);
                OpenGL.gl.Vertex3d(p2.X, p1.Y, -0.99);
                OpenGL.gl.End();

                OpenGL.gl.MatrixMode(OpenGL.gl.PROJECTION);
                OpenGL.gl.PopMatrix();
                OpenGL.gl.MatrixMode(OpenGL.gl.MODELVIEW);
                OpenGL.gl.PopMatrix();
                OpenGL.gl.PopAttrib();
            }
        }

        /// <summary>
        /// Main drawing routine
        /// </summary>
        /// <param name="data">Draw parameters</param>
        protected override void Draw(DrawParams data)
        {
            // Draw does not call the base method, so this entity paints only the screen box.
            drawBox(data.Viewport);
        }

        protected override void DrawEdges(DrawParams d)
        {
            base.DrawEdges(d);
        }

        protected override void DrawIsocurves(DrawParams d)
        {
            base.DrawIsocurves(d);
        }

        protected override void DrawSilhouettes(DrawSilhouettesParams data)
        {
            base.DrawSilhouettes(data);
        }

        protected override void Render(RenderParams data)
        {
            drawBox(data.Viewport);
        }

        public override void Regen(double chordalErr)
        {
            // Regen is skipped while either array is null, as after the constructor that takes
            // only a colour.
            if (Vertices != null && Triangles != null)
                base.Regen(chordalErr);
        }

        public override void Regen(RegenParams data)
        {
            if (Vertices != null && Triangles != null)
                base.Regen(data);
        }
    }
}
