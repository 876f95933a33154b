/*
 * Turns the point records of an open shapefile into either one point-cloud entity or a list of
 * points. Both paths read shapes 0 through entities_num-1 through the same helper, which takes
 * each shape's first vertex and frees the shape object. A shape that yields no vertex aborts the
 * whole load with null.
 */
using MapTools;
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using static MapTools.ShapeLib;

namespace LORRAVIA.IO.Shapefiles
{
    class PointLoader : IEntityMaker, IPointCloudMaker
    {
        public Entity MakeEntity(IntPtr shp_handle, int entities_num)
        {
            // Three floats per point, packed as x, y, z: point i occupies indices 3i to 3i+2, so
            // point 2 sits at 6, 7 and 8.
            float[] vertices = new float[entities_num * 3];

            for(int i = 0; i < entities_num; i++)
            {
                if(!GetPointCoordFromPoint(shp_handle, i, out float x_coord, out float y_coord, out float z_coord))
                {
                    Console.WriteLine("Failed loading Point at Shape #" + i.ToString());
                    return null;
                }

                vertices[i * 3] = x_coord;
                vertices[i * 3 + 1] = y_coord;
                vertices[i * 3 + 2] = z_coord;
            }

            return new FastPointCloud(vertices);
        }

        /// <summary>
        /// Same coordinates as MakeEntity, but kept as points; the three-argument Point4D is given
        /// no measure.
        /// </summary>
        public List<Point4D> MakePointCloud(IntPtr shp_handle, int entities_num)
        {
            List<Point4D> vertices = new List<Point4D>();

            for (int i = 0; i < entities_num; i++)
            {
                if (!GetPointCoordFromPoint(shp_handle, i, out float x_coord, out float y_coord, out float z_coord))
                {
                    Console.WriteLine("Failed loading Point at Shape #" + i.ToString());
                    return null;
                }

                vertices.Add(new Point4D(x_coord, y_coord, z_coord));
            }

            return vertices;
        }

        /// <summary>
        /// Only the first vertex of the shape is used. When any coordinate array is empty, the
        /// outputs stay zero and false is returned. The native shape object is destroyed in both
        /// cases, after its values are copied out.
        /// </summary>
        private static bool GetPointCoordFromPoint(IntPtr shp_handle, int shape_idx, out float x_coord, out float y_coord, out float z_coord)
        {
            IntPtr shp_object_ptr = Common.GetSHPRObject(shp_handle, shape_idx);
            SHPObject shp_object = Common.GetShapeObject(shp_object_ptr);

            bool valid = false;
            x_coord = y_coord = z_coord = 0;
            Common.LoadPoints(shp_object, out double[] x_coords, out double[] y_coords, out double[] z_coords, out double[] m_coords, shp_object.nVertices);
            if(x_coords.Length > 0 && y_coords.Length > 0 && z_coords.Length > 0)
            {
                x_coord = Common.ToSingle(x_coords[0]);
                y_coord = Common.ToSingle(y_coords[0]);
                z_coord = Common.ToSingle(z_coords[0]);
                valid = true;
            }

            ShapeLib.SHPDestroyObject(shp_object_ptr);
            return valid;
        }
    }
}
