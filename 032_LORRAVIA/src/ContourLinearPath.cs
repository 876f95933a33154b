using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using DevExpress.Mvvm.Native;
using System;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Adapted from <see cref="LinearPath"/>. The ShowEdges method can be used to draw the isocurve with a color per vertex
    /// and the EntityApproximationSides determines how many cylinders per segment there are. Eg EntityApproximationSides = 6 is a hexagon.
    /// </summary>
    public class ContourLinearPath : LinearPath
    {
        /// <summary>
        /// Size of the sample nodes that are made visible when <see cref="ShowSampleNodes"/> is enabled.
        /// </summary>
        public const float POINT_SIZE = 5.0f;

        /// <summary>
        /// The sample nodes size is overridden to this value when either selected or highlighted.
        /// </summary>
        public const float POINT_SIZE_SELECTED = 10.0f;

        /// <summary>
        /// Vertex width of the polyline.
        /// </summary>
        public const float LINE_WIDTH = 4.0f;

        /// <summary>
        /// Width of the line when either selected or highlighted.
        /// </summary>
        public const float LINE_WIDTH_SELECTED = 8.0f;

        #region Public Properties



        /// <summary>
        /// Determines whether the sampling nodes are shown as black dots.
        /// </summary>
        public bool ShowSampleNodes { get; set; } = true;

        /// <summary>
        /// Determines whether the colours at each sampling node are shown.
        /// </summary>
        public bool ShowContourColours { get; set; } = true;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ContourLinearPath() : base(new Point3D[] { })
        {
            // Vertices is replaced with an empty PointRGB array so that the casts to PointRGB in
            // DrawIsocurves work for every vertex that is later assigned.
            Vertices = new PointRGB[] { };

            // The line weight is taken from the layer, and LINE_WIDTH is set as the entity's own
            // weight.
            LineWeightMethod = colorMethodType.byLayer;
            LineWeight = LINE_WIDTH;
        }

        /// <summary>
        /// Set the shader without lighting.
        /// </summary>
        /// <param name="d"></param>
        protected override void SetShader(DrawParams d)
        {
            //Since using base.SetShader overrides all nested shader modifications, such as lighting, we simply turn off lighting, then
            //call base.SetShader as normal, then turn lighting back on.
            if (d.ShaderParams != null)
            {
                // The lighting state is saved so that the shared ShaderParams object goes back to
                // its previous value once the base shader has been set.
                bool wasLightingOn = d.ShaderParams.Lighting;
                d.ShaderParams.Lighting = false;
                base.SetShader(d);
                d.ShaderParams.Lighting = wasLightingOn;
            }
        }

        /// <summary>
        /// Renders the entity.
        /// </summary>
        /// <param name="data">DrawParams class</param>
        protected override void Render(RenderParams data)
        {
            base.Render(data);
        }

        /// <summary>
        /// Draws the entity.
        /// </summary>
        /// <param name="data">DrawParams class</param>
        protected override void Draw(DrawParams data)
        {
            base.Draw(data);
        }

        /// <summary>
        /// Draws the entity selected.
        /// </summary>
        /// <param name="drawParams">DrawParams class</param>
        protected override void DrawSelected(DrawParams drawParams)
        {
            base.DrawSelected(drawParams);
        }

        /// <summary>
        /// Draws the entity in flat mode.
        /// </summary>
        /// <param name="drawParams">DrawParams class</param>
        protected override void DrawFlat(DrawParams drawParams)
        {
            base.DrawFlat(drawParams);

        }

        /// <summary>
        /// Draws the entity selected in flat mode.
        /// </summary>
        /// <param name="drawParams">DrawParams class</param>
        protected override void DrawFlatSelected(DrawParams drawParams)
        {
            base.DrawFlatSelected(drawParams);
        }

        /// <summary>
        /// Draws the curve wireframe.
        /// </summary>
        /// <param name="drawParams">DrawParams class</param>
        protected override void DrawWireframe(DrawParams drawParams)
        {
            base.DrawWireframe(drawParams);
        }

        /// <summary>
        /// Draws the curve wireframe selected.
        /// </summary>
        /// <param name="drawParams">DrawParams class</param>
        protected override void DrawWireframeSelected(DrawParams drawParams)
        {
            base.DrawWireframeSelected(drawParams);
        }

        /// <summary>
        /// Edges are drawn through DrawIsocurves, so the per-vertex contour colouring is also used
        /// for the edge pass.
        /// </summary>
        protected override void DrawEdges(DrawParams d)
        {
            DrawIsocurves(d);
        }

        /// <summary>
        /// This draws a coloured line strip and then, if ShowSampleNodes is set, coloured node dots
        /// with a larger black dot at each node. When the node is selected or highlighted, the line
        /// gets a single flat colour and both the width and the point size are doubled.
        /// </summary>
        protected override void DrawIsocurves(DrawParams d)
        {
            // This is the offset, in world units, by which the black overlay dots are moved along
            // the view direction.
            double delta = 0.05;
            bool isObjectSelected = false;
            Color currentColor = Color.Black;
            float currentLineWidth = LINE_WIDTH;
            float currentPointSize = POINT_SIZE;
            // EntityData has to implement IGeometryNodeWrapper; any other object makes this cast
            // return null, and reading node then throws.
            GeometryNode node = (EntityData as IGeometryNodeWrapper).GeometryNode;
            if (node.IsSelected)
            {
                isObjectSelected = true;
                currentColor = ColourManagement.SELECTED_COLOUR;
                currentLineWidth = LINE_WIDTH_SELECTED;
                currentPointSize = POINT_SIZE_SELECTED;
            }
            else if (node.IsHighlighted)
            {
                isObjectSelected = true;
                currentColor = ColourManagement.HIGHLIGHT_COLOUR;
                currentLineWidth = LINE_WIDTH_SELECTED;
                currentPointSize = POINT_SIZE_SELECTED;
            }

            // All attributes are pushed so that the point size, line width and colour changes
            // below are undone by PopAttrib at the end.
            OpenGL.gl.PushAttrib(OpenGL.AttribMask.GL_ALL_ATTRIB_BITS);
            float pointSize = OpenGL.gl.GetFloatv(OpenGL.GetParameter.GL_POINT_SIZE, 1)[0];
            float lineWidth = OpenGL.gl.GetFloatv(OpenGL.GetParameter.GL_LINE_WIDTH, 1)[0];

            OpenGL.gl.LineWidth(currentLineWidth);

            int pointsCount = Vertices.Length;
            OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_LINE_STRIP);

            //Render the line
            for (int i = 0; i < pointsCount; i++)
            {
                Color colorToSet;
                // Selection and highlight take precedence over ShowContourColours for the line,
                // but the node dots below still use the contour or no-data colours.
                if (isObjectSelected)
                {
                    colorToSet = currentColor;
                }
                else if (!ShowContourColours)
                {
                    colorToSet = ContourRangeBase.NO_DATA_COLOUR.ToDrawingColor();
                }
                else
                {
                    // Every vertex must be a PointRGB. A plain Point3D makes this cast return
                    // null, and reading its R, G and B then throws.
                    var newPoint = Vertices[i] as PointRGB;

                    colorToSet = Color.FromArgb(255, newPoint.R, newPoint.G, newPoint.B);
                }

                OpenGL.gl.Color3ub(colorToSet.R, colorToSet.G, colorToSet.B);
                OpenGL.gl.Vertex3d(Vertices[i].X, Vertices[i].Y, Vertices[i].Z);
            }

            OpenGL.gl.End();

            //Render the nodes
            if (ShowSampleNodes)
            {
                OpenGL.gl.PointSize(currentPointSize);

                OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_POINTS);

                for (int i = 0; i < pointsCount; i++)
                {
                    Color colorToSet;
                    if (!ShowContourColours)
                    {
                        colorToSet = ContourRangeBase.NO_DATA_COLOUR.ToDrawingColor();
                    }
                    else
                    {
                        var newPoint = Vertices[i] as PointRGB;

                        colorToSet = Color.FromArgb(255, newPoint.R, newPoint.G, newPoint.B);
                    }
                    OpenGL.gl.Color3ub(colorToSet.R, colorToSet.G, colorToSet.B);
                    OpenGL.gl.Vertex3d(Vertices[i].X, Vertices[i].Y, Vertices[i].Z);
                }

                OpenGL.gl.End();

                //Black overlay plot points
                OpenGL.gl.PointSize(currentPointSize + 2);
                OpenGL.gl.Color3ub(0, 0, 0);
                OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_POINTS);
                for (int i = 0; i < pointsCount; i++)
                {
                    Point3D vtx = Vertices[i];

                    double vx, vy, vz;
                    //Get normalized Camera->Vertex vector
                    if (d.Viewport.Camera.ProjectionMode == projectionType.Perspective)
                    {
                        vx = vtx.X - d.Viewport.Camera.Location.X;
                        vy = vtx.Y - d.Viewport.Camera.Location.Y;
                        vz = vtx.Z - d.Viewport.Camera.Location.Z;
                    }
                    else
                    {
                        vx = d.Viewport.Camera.Target.X - d.Viewport.Camera.Location.X;
                        vy = d.Viewport.Camera.Target.Y - d.Viewport.Camera.Location.Y;
                        vz = d.Viewport.Camera.Target.Z - d.Viewport.Camera.Location.Z;
                    }
                    // If the vertex lies exactly at the camera location, or Target equals
                    // Location, the length is zero and the division gives NaN coordinates.
                    double vLength = Math.Sqrt(vx * vx + vy * vy + vz * vz);
                    vx /= vLength;
                    vy /= vLength;
                    vz /= vLength;

                    //Draw current vertex translated by delta along the Camera->Vertex vector
                    OpenGL.gl.Vertex3d(vtx.X + vx * delta, vtx.Y + vy * delta, vtx.Z + vz * delta);
                 }
                OpenGL.gl.End();
            }

            // Point size and line width are set back explicitly as well as popped, using the
            // values read before drawing.
            OpenGL.gl.PointSize(pointSize);
            OpenGL.gl.LineWidth(lineWidth);
            OpenGL.gl.PopAttrib();
        }
    }
}
