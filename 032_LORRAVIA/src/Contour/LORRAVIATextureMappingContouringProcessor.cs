/*
 * Holds the accumulated triangles, vertices, normals and texture coordinates of a texture-mapped
 * contour mesh, and either builds a new mesh from them or resets an existing mesh's geometry with
 * them.
 */
using devDept.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace LORRAVIA.Contour
{
    public class LORRAVIATextureMappingContouringProcessor
    {
        protected List<IndexTriangle> _final_triangles;
        protected List<Point3D> _final_vertices;
        protected List<Vector3D> _final_normals;
        protected List<PointF> _tex_coords;
        protected int _offset;

        public LORRAVIATextureMappingContouringProcessor()
        {
            _final_triangles = new List<IndexTriangle>();
            _final_vertices = new List<Point3D>();
            _final_normals = new List<Vector3D>();
            _tex_coords = new List<PointF>();
            _offset = 0;
        }

        protected virtual LORRAVIAContourMesh InstantiateContourMesh(
            CADProjectViewContext viewContext,
            Texture texture,
            List<IndexTriangle> mesh_triangles,
            List<Point3D> all_points,
            List<Vector3D> all_normals,
            List<PointF> tex_coords)
        {
            return new LORRAVIAContourMesh(viewContext, texture, _final_triangles, _final_vertices, _final_normals, _tex_coords);
        }

        protected LORRAVIAContourMesh RegenContourMesh(LORRAVIAContourMesh mesh, Texture texture)
        {
            // The mesh is set to regenerate only, and then its geometry is replaced with the
            // accumulated lists and the given texture.
            mesh.RegenMode = devDept.Eyeshot.Entities.regenType.RegenOnly;
            mesh.ResetGeometry(texture, _final_triangles, _final_vertices, _final_normals, _tex_coords);
            return mesh;
        }

        /// <summary>
        /// Maps each value to a texture coordinate whose U is the normalized value and whose V is
        /// 0, one per value and in order. Example: if the normalizer maps 50 to 0.5, the value 50
        /// gives (0.5, 0).
        /// </summary>
        protected List<PointF> GetTriangleTextureCoordinates(ContourRangeNormalizer normalizer, List<double> values)
        {
            var tex_coords = new List<PointF>();
            foreach (var val in values)
            {
                tex_coords.Add(new PointF((float)normalizer.NormalizeValue(val), 0.0f));
            }
            return tex_coords;
        }
    }
}
