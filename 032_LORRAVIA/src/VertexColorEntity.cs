/*
 * Builds a sub-selectable mesh directly from another mesh's vertex and triangle arrays. For the
 * multicolour natures it draws per-vertex colours itself, and for any other nature it leaves
 * drawing to the base class. A constructor flag turns edge drawing on or off.
 */
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class VertexColorEntity : SubSelectableMesh
    {
        private bool _drawEdges;

        /// <summary>
        /// A null mesh passes null vertices and triangles to the base. The nature defaults to
        /// MulticolorPlain.
        /// </summary>
        public VertexColorEntity(Mesh mesh, GeometryNodeView gnv, bool drawEdges, Mesh.natureType natType = Mesh.natureType.MulticolorPlain)
            : base(mesh != null ? mesh.Vertices : null, mesh?.Triangles, gnv, natType)
        {
            // Colour, line weight and line type are all taken from the layer, even though Color is
            // also copied from the source mesh below.
            LineWeightMethod = LineTypeMethod = ColorMethod = colorMethodType.byLayer;
            _drawEdges = drawEdges;

            // With a null mesh, Color, MaterialName and LayerName keep their defaults.
            if (mesh != null)
            {
                List<IndexTriangle> triangles = new List<IndexTriangle>();
                if (mesh.Triangles != null)
                {
                    foreach (IndexTriangle triangle in mesh.Triangles)
                    {
                        if (triangle != null)
                        {
                            triangles.Add(new IndexTriangle(triangle.V1, triangle.V2, triangle.V3));
                        }
                    }
                }

                List<PointRGB> vertices = new List<PointRGB>();
                if (mesh.Vertices != null)
                {
                    foreach (Point3D vertex in mesh.Vertices)
                    {
                        if (vertex != null)
                        {
                            // Only vertices of the source mesh that are already PointRGB are
                            // copied; plain points are skipped.
                            PointRGB rgbVertex = vertex.Clone() as PointRGB;
                            if (rgbVertex != null)
                            {
                                vertices.Add(rgbVertex);
                            }
                        }
                    }
                }

                // The source mesh's colour and layer carry over. MaterialName is cleared so that
                // no material is named on this entity.
                Color = mesh.Color;
                MaterialName = null;
                LayerName = mesh.LayerName;
            }
        }

        /// <summary>
        /// Edges are drawn only when the constructor flag was true. Otherwise nothing is drawn
        /// here.
        /// </summary>
        protected override void DrawEdges(DrawParams data)
        {
            if (_drawEdges)
            {
                base.DrawEdges(data);
            }
        }

        protected override void Draw(DrawParams data)
        {
            base.Draw(data);
        }

        /// <summary>
        /// The two multicolour natures draw the triangles with their vertex colours and normals,
        /// passing 255 to the context. Every other nature falls back to the base drawing.
        /// </summary>
        protected override void DrawEntity(RenderContextBase context, object myParams)
        {
            switch (MeshNature)
            {
                case natureType.MulticolorPlain:
                    context.DrawMulticolorPlainTriangles(Triangles, Vertices, Normals, 255);
                    break;
                case natureType.MulticolorSmooth:
                    context.DrawMulticolorSmoothTriangles(Triangles, Vertices, Normals, 255);
                    break;
                default:
                    base.DrawEntity(context, myParams);
                    break;
            }
        }
    }
}
