/*
 * Converts mesh geometries into a block model: a regular grid of block centroids, each claimed
 * block tagged with a material id. The constructor builds the centroid list from
 * BlockModelParameters and then builds winding-number query data for those centroids, and every
 * later conversion reads both. CreateBlockModel runs one task per geometry, and each task collects
 * the grid indices inside or touching that mesh. The results are merged so that smaller-volume
 * geometries win shared blocks, with subclasses naming the material through idSelector.
 * GetBlockParameters is a static helper that derives grid parameters from the geometries' bounding
 * box.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using BlockModel;
using Dallatix.RTree;
using IGLUtil;
using IGL_Interop;
using static CM2Util.Boolean;
using EntityOperators;
using static LORRAVIA.AABBTriangleIntersection;

namespace LORRAVIA
{
    public abstract class GeometryToBlockModelConverterBase
    {
        /// <summary>
        /// Built once from _grid_points by Initialize and reused for the inside test of every
        /// closed mesh.
        /// </summary>
        private QueryDataInterop _winding_number_queries = null;
        private List<Point3D> _grid_points = null;
        private readonly BlockModelParameters _param;

        /// <summary>
        /// Returns the material id written into every block claimed by the given geometry.
        /// </summary>
        protected abstract string idSelector(GeometryNode node);

        public GeometryToBlockModelConverterBase(BlockModelParameters param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("BlockModelParameters cannot be null");
            }
            _param = param;
            // Initialize must run before any conversion, since both the grid and the query data
            // come from _param.
            Initialize();
        }

        /// <summary>
        /// Query data is built from _grid_points, so the grid must exist first; calling this again
        /// rebuilds both from the same parameters.
        /// </summary>
        public void Initialize()
        {
            generate_grid_points();
            generate_query_data_for_grid_points();
        }

        private void generate_grid_points()
        {
            // There is one centroid per block, in 1D index order, so a position in _grid_points is
            // the block index used everywhere else; a 4×3×2 grid yields 24 points.
            int total_num = _param.NumBlocksI * _param.NumBlocksJ * _param.NumBlocksK;
            _grid_points = new List<Point3D>(total_num);
            foreach (int index in Enumerable.Range(0, total_num))
            {
                var indices = _param.Convert1DIndexToIJK(index);
                var centroid = _param.DetermineCentroid(indices);
                _grid_points.Add(new Point3D(centroid.Item1, centroid.Item2, centroid.Item3));
            }

            // A zero count in any direction leaves the list empty, which is reported as invalid
            // parameters.
            if (!_grid_points.Any())
            {
                throw new MeshToBlockModelConversionException("Invalid BlockModelParameters");
            }
        }

        private void generate_query_data_for_grid_points()
        {
            bool success = _grid_points.CreateQueryData(out _winding_number_queries);
            if (!success)
            {
                throw new MeshToBlockModelConversionException("Error creating query data from blocks");
            }
        }

        /// <summary>
        /// Per-mesh data built inside each task: a face R-tree for every mesh, plus a
        /// winding-number evaluator for closed meshes. Any exception while building leaves Valid
        /// false instead of propagating.
        /// </summary>
        private class MeshDataForBlockConversion
        {
            public bool IsMeshClosed { get; private set; }
            public readonly bool Valid;
            public readonly Mesh Mesh;
            public RTree<int> FaceTree = null;
            public IsInsideVolumeCheck WindingNumber = null;

            public MeshDataForBlockConversion(Mesh mesh)
            {
                Mesh = mesh;
                bool valid = false;
                try
                {
                    IsMeshClosed = mesh.Triangles.IsClosed();
                    FaceTree = RTreeUtility.BuildTree(mesh.Triangles, mesh.Vertices);
                    // Open meshes need only the R-tree, while closed ones count as valid only if
                    // the conversion to a winding-number evaluator succeeds.
                    valid = !IsMeshClosed || mesh.Convert(out WindingNumber); // we will check for closed mesh after calculating RTree
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Computed in finally so that Valid is set even after a swallowed exception;
                    // valid stays false whenever the try block did not finish.
                    Valid = FaceTree != null && (!IsMeshClosed || WindingNumber != null) && valid;
                }
            }
        }

        /// <summary>
        /// Returns true when a model is produced; on failure the model stays null and errmsg holds
        /// the reason. Blocks claimed by no geometry are not added.
        /// </summary>
        public bool CreateBlockModel(IEnumerable<GeometryNode> geometries, out BlockModelWithMaterial model, out string errmsg)
        {
            errmsg = "";
            model = null;
            try
            {

                var group_tasks = (from geometry in geometries
                                   select Task.Run(() =>
                                   {
                                       Mesh mesh;
                                       // Geometries with no UID, or whose OriginalEntity is not a
                                       // Mesh, yield a null index list and are skipped at merge
                                       // time.
                                       if (String.IsNullOrEmpty(geometry?.UID) ||
                                       (mesh = (geometry.OriginalEntity as Mesh)) == null)
                                           return (geometry, null);
                                       var mesh_data = new MeshDataForBlockConversion(mesh);
                                       return (geometry, find_blocks_intersecting_mesh(mesh_data));
                                   })).ToArray();

                // Task.WaitAll rethrows task failures wrapped in an AggregateException, so a
                // conversion error raised inside a task reaches the general catch below.
                Task.WaitAll(group_tasks);   // <-------------------- block until all tasks are complete! <-------------------- 

                var indices_to_ids = new Dictionary<int, string>();

                // order descending by volume
                var sorted_tasks = from task in group_tasks
                                   orderby task.Result.Item1?.Volume descending
                                   select task;

                // Larger volumes come first and later writes overwrite earlier ones, so a block
                // claimed by several geometries ends up with the id of the smallest; a block
                // inside both a 100-unit and a 10-unit solid gets the 10-unit solid's id.
                foreach (var task in sorted_tasks)
                {
                    if (task.Result.Item2 == null) continue;
                    var geometry_node = task.Result.Item1;
                    var id = idSelector(geometry_node);
                    foreach (var val in task.Result.Item2)
                    {
                        indices_to_ids[val] = id;
                    }
                }

                // Only claimed blocks become MaterialBlocks, placed at their grid centroid, and
                // the block size is taken from the parameters' minimum block size.
                model = new BlockModelWithMaterial(_grid_points.Count)
                {
                    Parameters = _param
                };
                model.Blocks.AddRange(indices_to_ids.Select(kv =>
                {
                    Point3D location = _grid_points[kv.Key];
                    return new MaterialBlock()
                    {
                        Location = (location.X, location.Y, location.Z),
                        Material = kv.Value,
                    };
                }));
                model.SetBlockSize(_param.MinBlockSize);
            }
            catch (MeshToBlockModelConversionException ex)
            {
                errmsg = ex.Message;
            }
            catch (Exception e)
            {
                errmsg = "Unexpected error: " + e.Message;
            }
            return model != null;
        }

        public class MeshToBlockModelConversionException : Exception
        {
            public MeshToBlockModelConversionException(string message) : base(message) { }
        }

        /// <summary>
        /// Returns the grid indices whose block is inside a closed mesh or whose box overlaps a
        /// triangle of the mesh. For a closed mesh the winding-number test supplies the inside
        /// points first, and for an open mesh the list starts empty. Throws when the mesh data is
        /// invalid or the inside test fails.
        /// </summary>
        private List<int> find_blocks_intersecting_mesh(MeshDataForBlockConversion md)
        {
            if (md == null || !md.Valid)
            {
                throw new MeshToBlockModelConversionException("Invalid MeshDataForBlockConversion");
            }

            List<int> contained_indices = md.IsMeshClosed ? null : new List<int>();
            if (md.IsMeshClosed && !IsInsideVolumeCheckExtension.PointsInside(md.WindingNumber, _winding_number_queries, out contained_indices))
            {
                throw new MeshToBlockModelConversionException("Cannot determine the points inside the mesh");
            }

            // Half the block extent per axis, so the box checked around each centroid is centroid
            // ± half_block.
            double[] half_block = new[] { _param.MinBlockSize.Item1 / 2, _param.MinBlockSize.Item2 / 2, _param.MinBlockSize.Item3 / 2 };

            // Indices already found inside are excluded, so the triangle test runs only for the
            // rest.
            foreach (var index in Enumerable.Range(0, _grid_points.Count).Except(contained_indices))
            {
                var point = _grid_points[index];
                // Passed as x-min, y-min, x-max, y-max, then z-min, z-max; tree hits are treated
                // as candidates and confirmed by the overlap test below.
                Rectangle search_rect = new Rectangle(point.X - half_block[0], point.Y - half_block[1],
                                                       point.X + half_block[0], point.Y + half_block[1],
                                                       point.Z - half_block[2], point.Z + half_block[2]);
                var possible_intersections = md.FaceTree.Intersects(search_rect);
                if (possible_intersections.Any())
                {
                    foreach (var poss in possible_intersections)
                    {
                        var tri = md.Mesh.Triangles[poss];

                        // Vertices are shifted so that the block centroid becomes the origin,
                        // making the box centred there with half-sizes half_block, the form passed
                        // to CheckOverlap.
                        Point3D p0 = md.Mesh.Vertices[tri.V1] - point;
                        Point3D p1 = md.Mesh.Vertices[tri.V2] - point;
                        Point3D p2 = md.Mesh.Vertices[tri.V3] - point;
                        double[] v0 = ConvertTripleToArray((p0.X, p0.Y, p0.Z));
                        double[] v1 = ConvertTripleToArray((p1.X, p1.Y, p1.Z));
                        double[] v2 = ConvertTripleToArray((p2.X, p2.Y, p2.Z));

                        // Check if the triangle overlaps the current AABB
                        if (CheckOverlap(v0, v1, v2, half_block))
                        {
                            // One overlapping triangle is enough to claim the block, and break
                            // skips the remaining candidates.
                            contained_indices.Add(index);
                            break;
                        }
                    }
                }
            }
            return contained_indices;
        }

        /// <summary>
        /// Sizes a grid to the combined bounding box of the geometries, shifted by offset when one
        /// is given, with partitions giving the block count per axis. Returns false when every axis
        /// has zero or negative extent.
        /// </summary>
        public static bool GetBlockParameters((int, int, int) partitions, IEnumerable<GeometryNode> geometries, Vector3D offset, out BlockModelParameters param)
        {
            param = null;
            Point3D box_min = Geometer.getBoxMin(geometries.Select(geometry => geometry?.BoxMin).WhereInstanced());
            Point3D box_max = Geometer.getBoxMax(geometries.Select(geometry => geometry?.BoxMax).WhereInstanced());
            if (offset != null)
            {
                box_min += offset;
                box_max += offset;
            }

            Point3D size = box_max - box_min;
            var dimensions = new (double length, int count)[]
            {
                (size.X, partitions.Item1),
                (size.Y, partitions.Item2),
                (size.Z, partitions.Item3)
            };

            // A flat axis gets one block whose thickness is the smallest positive block size among
            // the other axes, centred on the flat extent. Extent (10, 4, 0) with partitions (5, 2,
            // 3) gives sizes 2, 2 and 0, so Z becomes one block of size 2 spanning z−1 to z+1.
            if (dimensions.Any(dimension => dimension.length <= 0))
            {
                if (dimensions.All(dimension => dimension.length <= 0))
                {
                    return false;
                }

                double min_block_size = dimensions.Select(dimension => dimension.length / dimension.count)
                                                  .Where(block_size => block_size > 0)
                                                  .Min();
                if (size.X <= 0)
                {
                    size.X = min_block_size;
                    partitions.Item1 = 1;
                    box_min.X -= min_block_size / 2;
                    box_max.X += min_block_size / 2;
                }
                if (size.Y <= 0)
                {
                    size.Y = min_block_size;
                    partitions.Item2 = 1;
                    box_min.Y -= min_block_size / 2;
                    box_max.Y += min_block_size / 2;
                }
                if (size.Z <= 0)
                {
                    size.Z = min_block_size;
                    partitions.Item3 = 1;
                    box_min.Z -= min_block_size / 2;
                    box_max.Z += min_block_size / 2;
                }
            }

            param = new BlockModelParameters()
            {
                NumBlocksI = partitions.Item1,
                NumBlocksJ = partitions.Item2,
                NumBlocksK = partitions.Item3,
                MinBlockSizeI = Math.Abs(size.X) / partitions.Item1,
                MinBlockSizeJ = Math.Abs(size.Y) / partitions.Item2,
                MinBlockSizeK = Math.Abs(size.Z) / partitions.Item3,
                RotationInXY = 0,
                MinCornerX = box_min.X,
                MinCornerY = box_min.Y,
                MinCornerZ = box_min.Z,
                MaxCornerX = box_max.X,
                MaxCornerY = box_max.Y,
                MaxCornerZ = box_max.Z
            };
            // Centroid limits sit half a block inside the corners; corner 0 with block size 2 puts
            // the first centroid at 1.
            param.MinCentroidX = param.MinCornerX + param.MinBlockSizeI / 2;
            param.MinCentroidY = param.MinCornerY + param.MinBlockSizeJ / 2;
            param.MinCentroidZ = param.MinCornerZ + param.MinBlockSizeK / 2;
            param.MaxCentroidX = param.MaxCornerX - param.MinBlockSizeI / 2;
            param.MaxCentroidY = param.MaxCornerY - param.MinBlockSizeJ / 2;
            param.MaxCentroidZ = param.MaxCornerZ - param.MinBlockSizeK / 2;
            return true;
        }
    } // class GeometryToBlockModelConverterBase
}
