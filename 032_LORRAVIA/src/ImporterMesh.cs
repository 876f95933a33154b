using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;
using System.Xml.Linq;

using Mesh = devDept.Eyeshot.Entities.Mesh;
using Entity = devDept.Eyeshot.Entities.Entity;
using devDept.Graphics;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.UserInterface;
using EntityOperators.Map;
using System.Drawing;

namespace LORRAVIA
{
    /// <summary>
    /// This is a copy of the devdept Mesh type with one exception. The exception occurs in the function draw entity. Changes 
    /// to the mesh cause it to be redrawn in EyeShot. In DrawEntity (the function that does the drawing) when the mesh has more than
    /// one normal per vertex, it treats that information as "colour per point" information rather than normals. This is not a documented
    /// feature of the Mesh type, but is extraordinarily useful! You can use the normals of a mesh as colour as opposed to translucency
    /// one can also use it to colour a mesh arbitrarily without the need for overriding the material implementation.
    /// 
    /// This call allows is to use the faster and simpler "DrawMulticolorPlainTriangles" shader when you want to use colour in a mesh. It
    /// draws it very quickly, and also helps to reduce GC memory usage as it prevents the mesh using the current colour material property.
    /// </summary>
    public class ImporterMesh : Mesh
    {
        /// <summary>
        /// Sizes come from the source arrays, but null triangles and vertices are skipped below, so
        /// the final arrays can be shorter than that.
        /// </summary>
        public ImporterMesh(Mesh mesh)
            : base(mesh?.Vertices != null ? mesh.Vertices.Length : 0, mesh?.Triangles != null ? mesh.Triangles.Length : 0,
                   natureType.Plain)
        {
            // Colour, line type and weight come from the entity itself, not its layer.
            LineTypeMethod = ColorMethod = LineWeightMethod = colorMethodType.byEntity;
            if (mesh != null)
            {
                // I had a couple of problems with creating a reference to the mesh being created instead of cloning it.

                var triangles = new List<IndexTriangle>();
                // Triangles and points are copied rather than shared, so later edits such as
                // UpdateColor never touch the source mesh.
                if (mesh.Triangles != null)
                    foreach (var tri in mesh.Triangles)
                        if (tri != null)
                            triangles.Add(new IndexTriangle(tri.V1, tri.V2, tri.V3));

                var vertices = new List<Point3D>();
                if (mesh.Vertices != null)
                    foreach (var vert in mesh.Vertices)
                        if (vert != null)
                            vertices.Add((Point3D)vert.Clone());

                Triangles = triangles.ToArray();
                Vertices = vertices.ToArray();
                Color = mesh.Color;
                LayerName = mesh.LayerName;
            }
        }

        protected override void DrawEdges(DrawParams data)
        {
            // Edges are drawn in the theme colour, whatever colour the mesh has.
            data.RenderContext.SetColorWireframe(ThemeControl.GetViewportColor("NodeElementColor"), false);
            base.DrawEdges(data);

        }

        // A colour coding for mesh errors
        public static System.Drawing.Color[] ColorTable = new System.Drawing.Color []
            {
                BadFeature.HOLE_COLOR,
                BadFeature.DEGENERACY_COLOR,
                BadFeature.NEAR_FOLDING_COLOUR,
                BadFeature.SELF_INTERSECTION_COLOR,
                BadFeature.NON_MANIFOLD_COLOR,
                BadFeature.OK_COLOR
            };

        /// <summary>
        /// Each vertex gets the mean of its listed colours, for example (255,0,0) and (0,0,255)
        /// give (127,0,127). Vertices not in the map become null entries, and a null map leaves the
        /// vertices unchanged.
        /// </summary>
        public void UpdateColor(KeyedHashset<int, System.Drawing.Color> v_to_color_map)
        {
            List<PointRGB> new_verts = null;
            if (v_to_color_map != null)
            {
                new_verts = Vertices.Select(v => (PointRGB)null).ToList();
                foreach (var kvp in v_to_color_map)
                {
                    if (kvp.Value != null)
                    {
                        uint count = (uint)kvp.Value.Count;

                        if (count > 0)
                        {
                            // The ulong sums avoid overflow for any realistic count, and the mean
                            // of byte values always fits back in a byte.
                            ulong r = 0, g = 0, b = 0;
                            foreach (var color in kvp.Value)
                            {
                                r += color.R;
                                g += color.G;
                                b += color.B;
                            }

                            r /= count;
                            g /= count;
                            b /= count;
                            int vertIndex = kvp.Key;
                            var vert = Vertices[vertIndex];
                            new_verts[vertIndex] = new PointRGB(vert.X, vert.Y, vert.Z, (byte)r, (byte)g, (byte)b);
                        }
                    }
                }
            }

            if (new_verts != null)
                Vertices = new_verts.ToArray();
        }

        protected override void DrawEntity(RenderContextBase context, object myParams)
        {
            switch (MeshNature)
            {
                case natureType.Plain:
                    // Plain and wireframe meshes both use the per-point colour shader, with
                    // colours carried in the PointRGB vertices.
                    context.DrawMulticolorPlainTriangles(Triangles, Vertices, Normals);
                    break;
                case natureType.PlainWireframe:
                    context.DrawMulticolorPlainTriangles(Triangles, Vertices, Normals);
                    break;
                default:
                    base.DrawEntity(context, myParams);
                    break;
            }
        }
    }
}
