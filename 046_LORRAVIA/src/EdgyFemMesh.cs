using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Fem;
using devDept.Geometry;
using OpenGL;


namespace LORRAVIA
{
    // A subclass of FemMesh which shows tetra edges in a different colour:
    public class EdgyFemMesh : FemMesh
    {
        protected const float LINE_WIDTH = 2f;                        
        /// <summary>
        /// Edge colours are drawn in list order, each one as a tetrahedron shrunk further towards
        /// the centroid.
        /// </summary>
        protected List<Color> EdgeColours;                            // Which line colours do we want to draw
        /// <summary>
        /// Indexed as [element][colour]. Every element needs one flag per entry in EdgeColours.
        /// </summary>
        public List<List<bool>> ElementsToColoursDrawn;               // Should draw line of this colour on this tetra
        private List<List<Point3D>> _vertices;                        // List of lists of points [Tetra][vertex]
        private List<List<Vector3D>> _verticesToCentroid;             // List of lists of normalized vectors from vertex to centroid [Tetra][vertex]

        public EdgyFemMesh(int numVertices, int numElements, List<Color> edgeColours) : base(numVertices, numElements)
        {
            EdgeColours = new List<Color>(edgeColours);
            ElementsToColoursDrawn = new List<List<bool>>();
            _vertices = new List<List<Point3D>>();
            _verticesToCentroid = new List<List<Vector3D>>();
        }

        public EdgyFemMesh(EdgyFemMesh other) : base(other)
        {
            EdgeColours = new List<Color>(other.EdgeColours);
            // Only the outer lists are copied, so the inner lists stay shared with the source
            // mesh.
            ElementsToColoursDrawn = new List<List<bool>>(other.ElementsToColoursDrawn);
            _vertices = new List<List<Point3D>>(other._vertices);
            _verticesToCentroid = new List<List<Vector3D>>(other._verticesToCentroid);
        }

        public override object Clone() => new EdgyFemMesh(this); 

        public bool IsEmpty() => Vertices == null || !Vertices.Any() || Elements == null || !Elements.Any();

        // Don't draw anything for edges or isocurves...
        #region edges

        protected override void DrawEdges(DrawParams d) { }

        protected override void DrawIsocurves(DrawParams d) { }

        #endregion

        // Draw function overrides:
        #region Draw Functions

        protected override void Draw(DrawParams data)
        {
            base.Draw(data);

            drawCustomEdges();
        }

        /// <summary>
        /// Wireframe mode draws only the coloured tetrahedron outlines.
        /// </summary>
        protected override void DrawWireframe(DrawParams data)
        {
            drawCustomEdges();
        }

        #endregion

        // Create _vertices and _verticesToCentroid structures:
        public void getVertices()
        {
            // The capacity of Length * 4 is larger than needed, since each list gets one entry per
            // element.
            _vertices = new List<List<Point3D>>(Elements.Length * 4);
            _verticesToCentroid = new List<List<Vector3D>>(Elements.Length * 4);

            // Store Tetra vertex data for Tetra construct
            for (int i = 0; i < Elements.Length; ++i)
            {
                // Get the node IDs of this Tetra
                int[] conn = Elements[i].Connection;

                _vertices.Add(new List<Point3D>(4));
                // Only Tetra4 elements get vertices. Any other element leaves an empty list, which
                // gives a NaN centroid and fails the four-vertex indexing in drawCustomEdges.
                if (Elements[i] is Tetra4)
                {
                    _vertices[i].Add(Vertices[conn[0]]);
                    _vertices[i].Add(Vertices[conn[1]]);
                    _vertices[i].Add(Vertices[conn[2]]);
                    _vertices[i].Add(Vertices[conn[3]]);
                }

                // Collect some internal variables about the polyhedron:
                Point3D centroid = new Point3D(_vertices[i].Average(p => p.X), _vertices[i].Average(p => p.Y), _vertices[i].Average(p => p.Z));

                // Set the Centroid, and the Centroid to Vertex vectors
                _verticesToCentroid.Add(new List<Vector3D>(4));

                for (int j = 0; j < _vertices[i].Count; ++j)
                {
                    // The vector runs from the vertex towards the centroid and is not normalised,
                    // so the step scales with element size.
                    _verticesToCentroid[i].Add(new Vector3D(_vertices[i][j], centroid));
                }
            }

        }

        protected void drawCustomEdges()
        {
            // getVertices must be called after Elements changes, or the indexing here will fail.
            if (ElementsToColoursDrawn == null || _vertices == null)
                return;

            // Iterate through all Tetras 
            for (int i = 0; i < Elements.Length; ++i)
            {
                // Starting vertices
                var draw_list = new List<Point3D>(_vertices[i]);

                // Iterate through all colours
                for (int j = 0; j < EdgeColours.Count; ++j)
                {
                    // Draw this Tetra with this colour
                    if (ElementsToColoursDrawn[i][j])
                    {
                        // Each drawn colour is inset 10% further towards the centroid than the one
                        // before, so nested outlines stay visible. After three colours the
                        // vertices are 30% of the way in.
                        drawTet(draw_list, EdgeColours[j]);
                    }

                    // Move EdgesDrawn[i][j]'s vertices closer to the centroid (depending on colour level).
                    for (int k = 0; k < 4; ++k)
                    {
                        // Need too arbitrarily set back 'just a little' to avoid aliasing
                        draw_list[k] += _verticesToCentroid[i][k] * 0.1f;
                    }
                }
            }
        }

        // Actual drawing:
        protected void drawTet(List<Point3D> v, Color colour)
        {
            // Alpha is forced to 1, so the colour's own transparency is ignored.
            float[] materialColour = new float[] { colour.R / 255.0f, colour.G / 255.0f, colour.B / 255.0f, 1.0f };

            gl.PushAttrib(OpenGL.gl.GL_LIGHTING_BIT);
            {
                gl.Materialfv(OpenGL.gl.GL_FRONT_AND_BACK, OpenGL.gl.GL_AMBIENT_AND_DIFFUSE, materialColour);

                gl.PushAttrib(OpenGL.gl.GL_CURRENT_BIT);
                {
                        gl.Color4fv(materialColour); 
                        // The line width is restored by hand, because the pushed attribute bits do
                        // not include it.
                        float tmp = gl.GetFloatv(OpenGL.gl.GL_LINE_WIDTH, 1)[0];
                        OpenGL.gl.LineWidth(LINE_WIDTH);

                        // Draws the triangle 0-1-2, then joins vertex 3 to each of the others,
                        // making all six edges.
                        OpenGL.gl.Begin(OpenGL.gl.GL_LINE_LOOP);
                            OpenGL.gl.Vertex3d(v[0].X, v[0].Y, v[0].Z);
                            OpenGL.gl.Vertex3d(v[1].X, v[1].Y, v[1].Z);
                            OpenGL.gl.Vertex3d(v[2].X, v[2].Y, v[2].Z);
                        OpenGL.gl.End();

                        OpenGL.gl.Begin(OpenGL.gl.GL_LINES);
                            OpenGL.gl.Vertex3d(v[3].X, v[3].Y, v[3].Z);
                            OpenGL.gl.Vertex3d(v[0].X, v[0].Y, v[0].Z);
                            OpenGL.gl.Vertex3d(v[3].X, v[3].Y, v[3].Z);
                            
                            OpenGL.gl.Vertex3d(v[1].X, v[1].Y, v[1].Z);
                            
                            OpenGL.gl.Vertex3d(v[3].X, v[3].Y, v[3].Z);
                            OpenGL.gl.Vertex3d(v[2].X, v[2].Y, v[2].Z);
                        OpenGL.gl.End();

                        OpenGL.gl.LineWidth(tmp);
                }
                gl.PopAttrib();
            }
            gl.PopAttrib();
           
        }

    } 
}
