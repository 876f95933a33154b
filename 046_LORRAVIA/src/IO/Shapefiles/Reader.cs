/*
 * Opens a shapefile, reads its header and picks a maker by shape type to build Eyeshot entities or
 * a point list. Three static tables map shape types to makers: one for types that yield a list of
 * entities, one for types that yield a single entity for the whole file, and one for point clouds.
 * The point-cloud table reuses the point loader instances of the single-entity table. Both loading
 * methods close the handle after the makers have run.
 */
using System;
using MapTools;
using System.Collections;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using static MapTools.ShapeLib;

namespace LORRAVIA.IO.Shapefiles
{
    public static class Reader
    {
        private static readonly Hashtable s_EntityMakersTable;
        private static readonly Hashtable s_EntitiesMakersTable;
        private static readonly Hashtable s_PointCloudMakersTable;

        static Reader()
        {
            s_EntityMakersTable = new Hashtable();
            s_EntityMakersTable.Add(ShapeType.PointM, new PointMLoader());
            s_EntityMakersTable.Add(ShapeType.Point, new PointLoader());
            s_EntityMakersTable.Add(ShapeType.PolygonM, new PolygonMEntityMaker());

            s_EntitiesMakersTable = new Hashtable();
            s_EntitiesMakersTable.Add(ShapeType.PolyLineZ, new PolylineZEntitiesMaker());

            // The casts reuse the same loader objects stored above, which implement both maker
            // interfaces.
            s_PointCloudMakersTable = new Hashtable
            {
                { ShapeType.PointM, s_EntityMakersTable[ShapeType.PointM] as IPointCloudMaker },
                { ShapeType.Point, s_EntityMakersTable[ShapeType.Point] as IPointCloudMaker }
            };
        }

        public static List<Entity> LoadEntities(string file_name)
        {
            List<Entity> entities = new List<Entity>();

            IntPtr shp_handle = ShapeLib.SHPOpen(file_name, "rb");
            int entities_num = 0;
            ShapeType shape_type = default(ShapeType);
            double[] min_bound = new double[4];
            double[] max_bound = new double[4];
            Common.GetHeaderInfo(shp_handle, ref entities_num, ref shape_type, ref min_bound, ref max_bound);

            try
            {
                // The list-producing table is checked first, so a type placed in both tables would
                // be handled by it.
                if (s_EntitiesMakersTable.ContainsKey(shape_type))
                {
                    entities = MakeEntitiesByShapeType(shp_handle, shape_type, entities_num);
                }
                else if (s_EntityMakersTable.ContainsKey(shape_type))
                {
                    entities.Add(MakeEntityByShapeType(shp_handle, shape_type, entities_num));
                }
                else
                {
                    throw new Exception($"Unsupported or unrecognized shape type: {shape_type}");
                }
            }
            catch (Exception)
            {
                // Any exception from the makers, including the unsupported-type one above, is
                // swallowed and reported to the caller as a null list.
                entities = null;
            }
            finally
            {
                ShapeLib.SHPClose(shp_handle);
            }

            return entities;
        }

        private static List<Entity> MakeEntitiesByShapeType(IntPtr shp_handle, ShapeType shape_type, int entities_num)
        {
            return ((IEntitiesMaker)s_EntitiesMakersTable[shape_type]).MakeEntities(shp_handle, entities_num);
        }

        private static Entity MakeEntityByShapeType(IntPtr shp_handle, ShapeType shape_type, int entities_num)
        {
            return ((IEntityMaker)s_EntityMakersTable[shape_type]).MakeEntity(shp_handle, entities_num);
        }

        /// <summary>
        /// The bounds come from the header's four min and four max values, and are set even when
        /// the shape type is rejected and null is returned.
        /// </summary>
        public static List<Point4D> LoadPointCloud(string file_name, out Point4D boundary_min, out Point4D boundary_max)
        {
            IntPtr shp_handle = ShapeLib.SHPOpen(file_name, "rb");
            int entities_num = 0;
            ShapeType shape_type = default(ShapeType);
            double[] min_bound = new double[4];
            double[] max_bound = new double[4];
            Common.GetHeaderInfo(shp_handle, ref entities_num, ref shape_type, ref min_bound, ref max_bound);

            boundary_min = new Point4D(min_bound[0], min_bound[1], min_bound[2], min_bound[3]);
            boundary_max = new Point4D(max_bound[0], max_bound[1], max_bound[2], max_bound[3]);

            if (!s_PointCloudMakersTable.ContainsKey(shape_type))
            {
                Console.WriteLine("The shapefile must be Point-Shape-Type.");
                ShapeLib.SHPClose(shp_handle);
                return null;
            }

            // The null-conditional covers a table entry whose cast to IPointCloudMaker gave null,
            // which yields a null list.
            var point_cloud = ((IPointCloudMaker)s_PointCloudMakersTable[shape_type])?.MakePointCloud(shp_handle, entities_num);

            ShapeLib.SHPClose(shp_handle);
            return point_cloud;
        }
    }
}
