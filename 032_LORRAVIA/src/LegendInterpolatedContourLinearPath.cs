using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using DevExpress.Mvvm.Native;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Similar to <see cref="ContourLinearPath"/>, this entity is adapted from <see cref="LinearPath"/>. 
    /// Only difference is that we draw the path with interpolated point colours in between vertices such that
    /// the colours are equal to the legend colours between two equal valued vertices.
    /// </summary>
    public class LegendInterpolatedContourLinearPath : LinearPath
    {
        /// <summary>
        /// <see cref="ContourLinearPath"/>
        /// </summary>
        public const float POINT_SIZE = 5.0f;
        /// <summary>
        /// <see cref="ContourLinearPath"/>
        /// </summary>
        public const float POINT_SIZE_SELECTED = 10.0f;

        /// <summary>
        /// The point size of the first vertex.
        /// </summary>
        public const float POINT_SIZE_FIRST = 13.0f;

        /// <summary>
        /// <see cref="ContourLinearPath"/>
        /// </summary>
        public const float LINE_WIDTH = 4.0f;
        /// <summary>
        /// <see cref="ContourLinearPath"/>
        /// </summary>
        public const float LINE_WIDTH_SELECTED = 8.0f;

        /// <summary>
        /// These fields hold the view context that supplies the current legend colours, the
        /// densified point list that is actually drawn, and the node that supplies selection state
        /// and extra outline vertices.
        /// </summary>
        private CADProjectViewContext _viewContext;
        private List<PointRGB> _legendInterpolatedPoints;
        private ILegendContourableLinearPathNode _contourableNode;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LegendInterpolatedContourLinearPath(CADProjectViewContext viewContext, ILegendContourableLinearPathNode contourable) : base(new Point3D[] { })
        {
            _viewContext = viewContext;
            _contourableNode = contourable;

            Vertices = new PointRGB[] { };
            _legendInterpolatedPoints = new List<PointRGB>();

            LineWeightMethod = colorMethodType.byLayer;
            LineWeight = LINE_WIDTH;
        }

        /// <summary>
        /// Pass into this function to recompute <see cref="_legendInterpolatedPoints"/>.
        /// </summary>
        public void RecomputeLegendInterpolatedPoints()
        {
            // The list is cleared first, so an early return leaves nothing to draw for the line.
            _legendInterpolatedPoints.Clear();

            if (Vertices == null)
            {
                return;
            }

            List<System.Drawing.Color> legendColors = _viewContext.CurrentContourRange.Samples.Select(x => x.SampleColour.ToDrawingColor()).ToList();

            // Each segment adds both of its end vertices, so a shared vertex appears twice in a
            // row in the result. This repeats a point in the strip but leaves no gap.
            int vertexCount = Vertices.Count();
            for (int i = 0; i < vertexCount - 1; ++i)
            {
                Point3D currVertex = Vertices[i];
                Point3D nextVertex = Vertices[i + 1];

                Color thisVertexColor = (currVertex as PointRGB).GetDrawingColor();
                Color nextVertexColor = (nextVertex as PointRGB).GetDrawingColor();

                int thisIndex = legendColors.FindIndex(col => col == thisVertexColor);
                int nextIndex = legendColors.FindIndex(col => col == nextVertexColor);
                int interpolateCount = 0;
                bool interpolateDownwards = true;

                // Interpolation happens only when both ends match different legend entries. For
                // example, indices 2 and 6 give 3 intermediate colours (3, 4, 5), and moving from
                // 6 to 2 steps downwards.
                if (thisIndex != -1 && nextIndex != -1 && (thisIndex != nextIndex))
                {
                    interpolateDownwards = nextIndex <= thisIndex;
                    interpolateCount = Math.Abs(nextIndex - thisIndex) - 1;
                }

                //Get any vertices created by the <see cref="ILegendContourableLinearPathNode"/> to respect mesh obstruction
                var vertices = _contourableNode.VertexMapping?.GetOutlineVerticesAfter(i);

                //This is the simple case where we interpolate onto a straight line per legend color.
                if (vertices == null)
                {
                    // The segment is split into interpolateCount + 1 equal steps. A segment of
                    // length 8 with 3 colours places points at 2, 4 and 6.
                    double stepDistance = (currVertex.DistanceTo(nextVertex)) / (interpolateCount + 1);
                    Vector3D stepVector = Vector3D.Subtract(nextVertex, currVertex);
                    // If the two vertices coincide, normalizing a zero vector gives an undefined
                    // direction. This is only used when interpolateCount is greater than 0.
                    stepVector.Normalize();

                    _legendInterpolatedPoints.Add(currVertex as PointRGB);

                    for (int j = 1; j <= interpolateCount; ++j)
                    {
                        Point3D newVertex = currVertex + j * stepVector * stepDistance;
                        Color newColor = GenerateNewLegendColor(legendColors, thisIndex, j, interpolateDownwards);

                        var newPoint = new PointRGB(newVertex.X, newVertex.Y, newVertex.Z, newColor);
                        _legendInterpolatedPoints.Add(newPoint);
                    }

                    //Finally, add last vertex, with last color
                    _legendInterpolatedPoints.Add(nextVertex as PointRGB);
                }
                else
                {
                    //This is the extended case in which we need to make room for wherever the <see cref="ILegendContourableLinearPathNode"/>
                    //inserted new candidate vertices. We create a copy of this list of vertices, and use the <see cref="DiscretizePolylineExts"/>
                    //class to retrieve positions on the vertices list that are equidistant away from each other, where the inserted legend color
                    //vertices will go.

                    List<Point3D> pointsToInterpolateSpaceAlong = new List<Point3D>(vertices.Count + 2) { currVertex };
                    pointsToInterpolateSpaceAlong.AddRange(vertices);
                    pointsToInterpolateSpaceAlong.Add(nextVertex);

                    OutlineSampleVertexMapping mapping = default;
                    //Have to pass in (interpolateCount + 2) as the discretization iterations, since we have to account for
                    //interpolation along the already existing vertices in pointsToInterpolateSpaceAlong.
                    var newPoints = pointsToInterpolateSpaceAlong.SamplePath(interpolateCount + 2, out mapping);

                    //interpolateCount + 2, because the pointsToInterpolateSpaceAlong list is equals to interpolateCount + 2, since it has
                    //the two original vertices at the start and end of the list.
                    List<PointRGB> ourNewPoints = new List<PointRGB>(interpolateCount + 2);
                    ourNewPoints.Add(currVertex as PointRGB);
                    for (int j = 1; j <= interpolateCount; ++j)
                    {
                        var newVertex = newPoints[j];
                        Color newColor = GenerateNewLegendColor(legendColors, thisIndex, j, interpolateDownwards);
                        var newPoint = new PointRGB(newVertex.X, newVertex.Y, newVertex.Z, newColor);
                        ourNewPoints.Add(newPoint);
                    }
                    ourNewPoints.Add(nextVertex as PointRGB);

                    //The internal (as opposed to external) points were added by DiscretizePolylineExts, then we need to use those
                    //along with ourNewPoints to add the new interpolated colours that derive from RMS based on the original coordinate colours.

                    int insertedSoFar = 0;
                    foreach (var internalMapping in mapping.GetInternalMapping())
                    {
                        int offset = 0;
                        var currentPtIndex = internalMapping.Key + insertedSoFar;
                        var correspondingList = internalMapping.Value;

                        foreach (var pt in correspondingList)
                        {
                            Color computedRMSAverageColor = Point3DColourExtension.GetRMSAverageColor(new List<PointRGB>() { ourNewPoints[currentPtIndex], ourNewPoints[currentPtIndex + 1] });
                            PointRGB computedPoint = new PointRGB(pt.X, pt.Y, pt.Z, computedRMSAverageColor);

                            ourNewPoints.Insert(currentPtIndex + 1 + offset, computedPoint);
                            offset += 1;
                        }
                        insertedSoFar += offset;
                    }

                    _legendInterpolatedPoints.AddRange(ourNewPoints);
                }
            }
        }

        /// <summary>
        /// This steps increment entries away from the start index in the legend. With the counts
        /// computed above, the result stays strictly between the two end indices, so the index is
        /// always in range.
        /// </summary>
        private Color GenerateNewLegendColor(List<Color> legendColors, int startColorLegendIndex, int increment, bool interpolateDownwards)
        {
            Color color;
            if (interpolateDownwards)
            {
                color = legendColors[startColorLegendIndex - increment];
            }
            else
            {
                color = legendColors[startColorLegendIndex + increment];
            }
            return color;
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
                bool wasLightingOn = d.ShaderParams.Lighting;
                d.ShaderParams.Lighting = false;
                base.SetShader(d);
                d.ShaderParams.Lighting = wasLightingOn;
            }
        }

        /// <summary>
        /// Draws the entity.
        /// </summary>
        /// <param name="data">DrawParams class</param>
        protected override void Draw(DrawParams data)
        {
            // Draw is routed straight to DrawIsocurves, so the base LinearPath drawing is never
            // used for the normal pass.
            DrawIsocurves(data);
        }

        protected override void DrawIsocurves(DrawParams d)
        {
            double delta = 0.05;
            bool isObjectSelected = false;
            Color currentColor = Color.Black;
            float currentLineWidth = LINE_WIDTH;
            float currentPointSize = POINT_SIZE;
            // _contourableNode must also be a GeometryNode; if it is not, node is null and the
            // selection check throws.
            GeometryNode node = _contourableNode as GeometryNode;
            if (node.IsSelected)
            {
                isObjectSelected = true;
                currentColor = ColourManagement.SELECTED_COLOUR;
            }
            else if (node.IsHighlighted)
            {
                isObjectSelected = true;
                currentColor = ColourManagement.HIGHLIGHT_COLOUR;
            }
            if (isObjectSelected)
            {
                currentLineWidth = LINE_WIDTH_SELECTED;
                currentPointSize = POINT_SIZE_SELECTED;
            }

            OpenGL.gl.PushAttrib(OpenGL.AttribMask.GL_ALL_ATTRIB_BITS);
            float pointSize = OpenGL.gl.GetFloatv(OpenGL.GetParameter.GL_POINT_SIZE, 1)[0];
            float lineWidth = OpenGL.gl.GetFloatv(OpenGL.GetParameter.GL_LINE_WIDTH, 1)[0];

            OpenGL.gl.LineWidth(currentLineWidth);

            // The line is drawn from _legendInterpolatedPoints, while the dots come from the
            // original Vertices. RecomputeLegendInterpolatedPoints must therefore be called after
            // Vertices changes, or the line will be stale.
            int pointsCount = Vertices.Length;
            OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_LINE_STRIP);

            //Render the line
            foreach (var legendInterpolatedPoint in _legendInterpolatedPoints)
            {
                Color colorToSet;
                if (isObjectSelected)
                {
                    colorToSet = currentColor;
                }
                else
                {
                    colorToSet = legendInterpolatedPoint.GetDrawingColor();
                }

                OpenGL.gl.Color3ub(colorToSet.R, colorToSet.G, colorToSet.B);
                OpenGL.gl.Vertex3d(legendInterpolatedPoint.X, legendInterpolatedPoint.Y, legendInterpolatedPoint.Z);
            }

            OpenGL.gl.End();

            //The actual visual first vertex of the line needs to be a different size
            if (pointsCount > 0)
            {
                float firstPointSize = POINT_SIZE_FIRST;
                OpenGL.gl.PointSize(firstPointSize);

                OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_POINTS);
                {
                    PointRGB firstVertexPoint = Vertices[0] as PointRGB;
                    OpenGL.gl.Color3ub(firstVertexPoint.R, firstVertexPoint.G, firstVertexPoint.B);
                    OpenGL.gl.Vertex3d(Vertices[0].X, Vertices[0].Y, Vertices[0].Z);
                }
                OpenGL.gl.End();

                //Render the rest of the nodes
                OpenGL.gl.PointSize(currentPointSize);

                OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_POINTS);
                for (int i = 1; i < pointsCount; i++)
                {
                    PointRGB newPoint = Vertices[i] as PointRGB;

                    OpenGL.gl.Color3ub(newPoint.R, newPoint.G, newPoint.B);
                    OpenGL.gl.Vertex3d(Vertices[i].X, Vertices[i].Y, Vertices[i].Z);
                }

                OpenGL.gl.End();
            }

            //Black overlay plot points
            OpenGL.gl.PointSize(currentPointSize + 2);
            OpenGL.gl.Color3ub(0, 0, 0);
            OpenGL.gl.Begin(OpenGL.PrimitiveType.GL_POINTS);
            for (int i = 0; i < pointsCount; i++)
            {
                Point3D vtx = Vertices[i];
                Vector3D camToVertex;

                //Get normalized Camera->Vertex vector
                if (d.Viewport.Camera.ProjectionMode == projectionType.Perspective)
                {
                    camToVertex = new Vector3D(d.Viewport.Camera.Location, vtx);
                }
                else
                {
                    camToVertex = new Vector3D(d.Viewport.Camera.Location, d.Viewport.Camera.Target);
                }
                // If the vertex coincides with the camera, or Target equals Location, the vector
                // is zero and normalizing it gives an undefined offset.
                camToVertex.Normalize();
                camToVertex *= delta;

                vtx += camToVertex;

                OpenGL.gl.Vertex3d(vtx.X, vtx.Y, vtx.Z);
            }
            OpenGL.gl.End();

            OpenGL.gl.PointSize(pointSize);
            OpenGL.gl.LineWidth(lineWidth);
            OpenGL.gl.PopAttrib();
        }
    }
}
