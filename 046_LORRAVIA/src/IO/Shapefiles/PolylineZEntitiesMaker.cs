/*
 * Converts every PolyLineZ record of an open shapefile into its own linear path, one entity per
 * record and in record order. Each record's x, y and z values are read in vertex order, and the
 * native shape object is freed once they are copied. Measures are read but not used.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using devDept.Geometry;
using MapTools;
using static MapTools.ShapeLib;

namespace LORRAVIA.IO.Shapefiles
{
    public class PolylineZEntitiesMaker : IEntitiesMaker
    {
        public List<Entity> MakeEntities(IntPtr shp_handle, int entities_num)
        {
            List<Entity> linear_paths = new List<Entity>();

            for(int i = 0; i < entities_num; i++)
            {
                List<Point3D> vertices = GetVerticesFromPolylineZ(shp_handle, i);
                linear_paths.Add(new LinearPath(vertices));
            }

            return linear_paths;
        }

        private static List<Point3D> GetVerticesFromPolylineZ(IntPtr shp_handle, int shape_idx)
        {
            IntPtr shp_object_ptr = Common.GetSHPRObject(shp_handle, shape_idx);
            SHPObject shp_object = Common.GetShapeObject(shp_object_ptr);

            // One point per vertex of the record, so a record with n vertices gives a path of n
            // points.
            List<Point3D> vertices = new List<Point3D>();
            int vertex_count = shp_object.nVertices;
            Common.LoadPoints(shp_object, out double[] x_coords, out double[] y_coords, out double[] z_coords, out double[] m_coords, vertex_count);
            for(int i = 0; i < vertex_count; i++)
            {
                vertices.Add(new Point3D(x_coords[i], y_coords[i], z_coords[i]));
            }

            ShapeLib.SHPDestroyObject(shp_object_ptr);
            return vertices;
        }
    }
}
