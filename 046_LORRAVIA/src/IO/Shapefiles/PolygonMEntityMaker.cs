/*
 * Builds one triangle mesh from all PolygonM records of an open shapefile. Each record must have
 * exactly three vertices. Its vertices and their measures are appended to shared lists, and one
 * triangle is added whose indices are shifted by the number of vertices already stored. This keeps
 * the measures on EntityData aligned with the mesh vertices.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using devDept.Geometry;
using MapTools;
using static MapTools.ShapeLib;

namespace LORRAVIA.IO.Shapefiles
{
    public class PolygonMEntityMaker : IEntityMaker
    {
        public Entity MakeEntity(IntPtr shp_handle, int entities_num)
        {
            List<Point3D> vertices = new List<Point3D>();
            List<IndexTriangle> index_triangles = new List<IndexTriangle>();
            List<float> vertices_measure = new List<float>();

            // Running count of vertices already added, passed by ref so that each shape's triangle
            // refers to its own vertices.
            int offset = 0;
            for(int i = 0; i < entities_num; i++)
            {
                GetPolygonVerticesAndIndexTriangle(shp_handle, i, vertices, index_triangles, vertices_measure, ref offset);
            }

            return new Mesh(vertices, index_triangles) { EntityData = vertices_measure };
        }

        private static void GetPolygonVerticesAndIndexTriangle
            (IntPtr shp_handle, int shape_idx, List<Point3D> vertices, List<IndexTriangle> index_triangles, List<float> vertices_measure, ref int vertex_offset)
        {
            IntPtr shp_object_ptr = Common.GetSHPRObject(shp_handle, shape_idx);
            SHPObject shp_object = Common.GetShapeObject(shp_object_ptr);

            int node_num = shp_object.nVertices;
            // Any other vertex count throws, which ends the whole mesh build.
            if(node_num != 3)
            {
                throw new Exception("The number of vertices in PolygonM must be 3, but the number here is " + node_num.ToString());
            }

            Common.LoadPoints(shp_object, out double[] x_coords, out double[] y_coords, out double[] z_coords, out double[] measures, node_num);

            for(int i = 0; i < node_num; i++)
            {
                vertices.Add(new Point3D(x_coords[i], y_coords[i], z_coords[i]));
                vertices_measure.Add(Common.ToSingle(measures[i]));
            }
            // For example, with the offset at 3 after the first shape, the second shape's triangle
            // is 3, 4, 5 and the offset becomes 6.
            index_triangles.Add(new IndexTriangle(vertex_offset + 0, vertex_offset + 1, vertex_offset + 2));
            vertex_offset += node_num;

            ShapeLib.SHPDestroyObject(shp_object_ptr);
        }
    }
}
