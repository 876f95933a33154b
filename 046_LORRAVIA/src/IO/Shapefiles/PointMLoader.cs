/*
 * Works like the plain point loader but also keeps each point's measure value. MakeEntity packs
 * coordinates into a flat x, y, z float array and stores the measures in a parallel list on
 * EntityData. MakePointCloud puts the measure in the fourth component of each Point4D. Both stop
 * and return null at the first shape that lacks any of the four values.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using devDept.Geometry;
using MapTools;

namespace LORRAVIA.IO.Shapefiles
{
    public class PointMLoader : IEntityMaker, IPointCloudMaker
    {
        public Entity MakeEntity(IntPtr shp_handle, int entities_num)
        {
            float[] vertices = new float[entities_num * 3];
            // Entry k belongs to point k, the one stored at vertices 3k to 3k+2.
            List<float> m_coords = new List<float>();

            for (int i = 0; i < entities_num; i++)
            {
                if (!GetPointCoordFromPointM(shp_handle, i, out float x_coord, out float y_coord, out float z_coord, out float m_coord))
                {
                    Console.WriteLine("Failed loading PointM at Shape #" + i.ToString());
                    return null;
                }

                vertices[i * 3] = x_coord;
                vertices[i * 3 + 1] = y_coord;
                vertices[i * 3 + 2] = z_coord;

                m_coords.Add(m_coord);
            }

            return new FastPointCloud(vertices) { EntityData = m_coords };
        }

        /// <summary>
        /// Requires the x, y, z and m arrays all to be non-empty and reads only their first
        /// entries; otherwise every output is zero and false is returned. The native shape object
        /// is freed after the values are copied in either case.
        /// </summary>
        private static bool GetPointCoordFromPointM(IntPtr shp_handle, int shape_idx, out float x_coord, out float y_coord, out float z_coord, out float m_coord)
        {
            IntPtr shp_object_ptr = Common.GetSHPRObject(shp_handle, shape_idx);        // SHPObject*
            MapTools.ShapeLib.SHPObject shp_object = Common.GetShapeObject(shp_object_ptr);      // SHPObject

            bool valid = false;
            x_coord = y_coord = z_coord = m_coord = 0;
            Common.LoadPoints(shp_object, out double[] x_coords, out double[] y_coords, out double[] z_coords, out double[] m_coords, shp_object.nVertices);
            if (x_coords.Length > 0 && y_coords.Length > 0 && z_coords.Length > 0 && m_coords.Length > 0)
            {
                x_coord = Common.ToSingle(x_coords[0]);
                y_coord = Common.ToSingle(y_coords[0]);
                z_coord = Common.ToSingle(z_coords[0]);
                m_coord = Common.ToSingle(m_coords[0]);
                valid = true;
            }
            ShapeLib.SHPDestroyObject(shp_object_ptr);

            return valid;
        }

        /// <summary>
        /// The list comes back only when every shape loads; a single failure discards the points
        /// read so far.
        /// </summary>
        public List<Point4D> MakePointCloud(IntPtr shp_handle, int entities_num)
        {
            List<Point4D> vertices = new List<Point4D>();

            for(int i = 0; i < entities_num; i++)
            {
                if (!GetPointCoordFromPointM(shp_handle, i, out float x_coord, out float y_coord, out float z_coord, out float m_coord))
                {
                    Console.WriteLine("Failed loading PointM at Shape #" + i.ToString());
                    return null;
                }

                vertices.Add(new Point4D(x_coord, y_coord, z_coord, m_coord));
            }

            return vertices;
        }
    }
}
