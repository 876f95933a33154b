/*
 * Converts closed triangle meshes into a block model whose blocks sit on a regular grid rotated
 * about the vertical axis, labelling each block with the ID of the mesh that claims it. Create
 * computes every grid centroid once and builds winding-number query data from them.
 * CreateBlockModel then fills a label per grid slot in two passes: first by which closed mesh
 * contains the centroid, then, for still-empty slots, by which closed mesh's triangles cross the
 * block's faces. The static helpers derive BlockModelParameters from the meshes' extent along the
 * rotated axes. CreateBlockModel needs the grid that Create builds, so instances should come from
 * Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using static CM2Util.Boolean;
using Dallatix.RTree;
using IGLUtil;
using BlockModel;
using IGL_Interop;
using Dallatix;

namespace LORRAVIA
{
#nullable enable
    public class GeometryToBlockModelConverter : GeometryToBlockModelConverterBase
    {
        /// <summary>
        /// Winding-number query data built once from all grid centroids and reused against every
        /// closed mesh in block_centroid_check.
        /// </summary>
        private QueryDataInterop? _winding_number_queries = null;

        /// <summary>
        /// Grid centroids in 1D block-index order, so position i here matches slot i of the label
        /// array in CreateBlockModel.
        /// </summary>
        List<Point3D>? _grid_points = null;
        private readonly BlockModelParameters _param;

        public static GeometryToBlockModelConverter Create(BlockModelParameters param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("BlockModelParameters cannot be null");
            }

            GeometryToBlockModelConverter geometryToBlockModelConverter = new GeometryToBlockModelConverter(param);
            // The grid is built here so that invalid parameters fail at creation rather than
            // during conversion.
            geometryToBlockModelConverter.generate_grid_points();

            return geometryToBlockModelConverter;
        }

        public GeometryToBlockModelConverter(BlockModelParameters param) : base(param)
        {
            _param = param;
        }

        protected override string idSelector(GeometryNode node)
        {
            return node?.UID;
        }

        private void generate_grid_points()
        { 
            // One block per grid cell; for example 10 by 10 by 5 partitions give 500 centroids.
            var num_of_indexes = _param.NumBlocksI * _param.NumBlocksJ * _param.NumBlocksK;
            _grid_points = new List<Point3D>(num_of_indexes);

            // Each 1D index is mapped back to (i, j, k) before taking its centroid, which keeps
            // the list order equal to the 1D index order.
            foreach (var i in System.Linq.Enumerable.Range(0, num_of_indexes))
            {
                (int iIndex, int jIndex, int kIndex) = _param.Convert1DIndexToIJK(i);
                var block_center = _param.DetermineCentroid((iIndex, jIndex, kIndex));
                _grid_points.Add(new Point3D(block_center.Item1, block_center.Item2, block_center.Item3));
            }

            // A zero block count in any direction leaves the grid empty, which is reported as
            // invalid parameters.
            if(!_grid_points.Any())
            {
                throw new MeshToBlockModelConversionException("Invalid BlockModelParameters");
            }

            if(!_grid_points.CreateQueryData(out _winding_number_queries))
            {
                throw new MeshToBlockModelConversionException("Error creating query data from blocks");
            }
        }

        /// <summary>
        /// Returns true once a model is built; otherwise errmsg holds the conversion error message,
        /// or "Unexpected error: " followed by the message for any other exception.
        /// </summary>
        public bool CreateBlockModel(IEnumerable<MeshDataForBlockConversion> mesh_data, out BlockModelWithMaterial? block_model, out string errmsg)
        {
            errmsg = "";
            block_model = null;

            try
            {
                // One label per grid point: null means unassigned, otherwise the ID of the mesh
                // that claimed the block.
                string?[] block_container = new string[_grid_points!.Count];

                // The centroid pass runs first, so a block whose centroid lies inside a mesh keeps
                // that label; the intersection pass only fills slots still empty.
                block_centroid_check(mesh_data, block_container);
                block_triangle_intersection_check(mesh_data, block_container);

                block_model = new BlockModelWithMaterial(_grid_points.Count);
                block_model.Parameters = _param;
                for (int i = 0; i < block_container.Length; i++)
                {
                    // Blocks claimed by no mesh are left out of the model.
                    if (!string.IsNullOrEmpty(block_container[i]))
                    {
                        var block = new MaterialBlock()
                        {
                            Location = (_grid_points[i].X, _grid_points[i].Y, _grid_points[i].Z),
                            Material = block_container[i]!
                        };
                        block_model.Blocks.Add(block);
                    }
                }

                block_model.SetBlockSize(_param.MinBlockSize);
            }
            catch (MeshToBlockModelConversionException ex)
            {
                errmsg = ex.Message;
            }
            catch (Exception ex)
            {
                errmsg = "Unexpected error: " + ex.Message;
            }

            return block_model != null;
        }

        private void block_centroid_check(IEnumerable<MeshDataForBlockConversion> mesh_data, string?[] block_container)
        {
            // A slot holding an empty string counts as unassigned, so a mesh with an empty ID
            // never keeps a block from later meshes.
            bool block_assigned(int index) => !string.IsNullOrEmpty(block_container[index]);

            List<int>? isInside = default;
            foreach (var item in mesh_data)
            {
                // Open meshes are skipped here because they carry no winding-number data.
                if (item.IsMeshClosed)
                {
                    // The returned indices refer to positions in _grid_points and therefore to
                    // slots in block_container.
                    if (!IsInsideVolumeCheckExtension.PointsInside(item.WindingNumber!, _winding_number_queries!, out isInside))
                    {
                        throw new MeshToBlockModelConversionException("Cannot determine the points inside the mesh");
                    }

                    foreach (var i in isInside!)
                    {
                        // When meshes overlap, the first mesh in enumeration order keeps the
                        // block.
                        if (!block_assigned(i))
                        {
                            block_container[i] = item.ID;
                        }
                    }
                }
            }
        }

        private void block_triangle_intersection_check(IEnumerable<MeshDataForBlockConversion> mesh_data, string?[] block_container)
        { 
            bool block_assigned(int index) => !string.IsNullOrEmpty(block_container[index]);

            // Each edge vector is the unit axis scaled by the block size along it; for example
            // axis (0.6, 0.8, 0) with size 10 gives (6, 8, 0).
            var block_size_i = get_block_size(_param.VectorI, _param.MinBlockSizeI);
            var block_size_j = get_block_size(_param.VectorJ, _param.MinBlockSizeJ);
            var block_size_k = get_block_size(_param.VectorK, _param.MinBlockSizeK);
            // One triangle index list is fetched once and applied to each block's corner array
            // from GetCorners.
            var tri = BaseBlock.GetTriangles(0).ToArray();

            for (int i = 0; i < _grid_points!.Count; i++)
            {
                if (!block_assigned(i))
                {
                    var verts = BaseBlock.GetCorners(_grid_points![i], block_size_i, block_size_j, block_size_k).ToArray();
                    // A null result leaves the block unassigned, so it is dropped from the model.
                    block_container[i] = block_intersecting_mesh(tri, verts, mesh_data);

                }
            }

            Point3D get_block_size((double, double, double) point, double scalar) => new Point3D(point.Item1 * scalar, point.Item2 * scalar, point.Item3 * scalar);
        }

        /// <summary>
        /// Returns the ID of the first closed mesh, in enumeration order, with a face that properly
        /// crosses one of the block's triangles, or null when none does.
        /// </summary>
        private string? block_intersecting_mesh(IList<IndexTriangle> triangles, IList<Point3D> vertices, IEnumerable<MeshDataForBlockConversion> mesh_data)
        {
            Utility.BoundingBox(vertices, out var pMin, out var pMax);
            var rect = RTreeUtility.BoxToRect(pMin, pMax, 1e-6);
            IndexTriangle tr;
            bool coplanar = default;
            foreach (var item in mesh_data)
            {
                if (item.IsMeshClosed)
                {
                    // The R-tree narrows the search to faces whose bounds overlap the block's
                    // bounding box before the exact triangle tests.
                    var result = item.FaceTree!.Intersects(rect);
                    foreach (var id in result)
                    {
                        tr = item.Mesh!.Triangles[id];

                        foreach (var t in triangles)
                        {
                            // Coplanar contacts are not counted, so a mesh face lying flat in the
                            // plane of a block face does not claim that block.
                            if (Utility.TriangleTriangleIntersection(vertices[t.V1], vertices[t.V2], vertices[t.V3],
                                                                     item.Mesh.Vertices[tr.V1], item.Mesh.Vertices[tr.V2], item.Mesh.Vertices[tr.V3], ref coplanar) && !coplanar)
                            {
                                return item.ID;
                            }
                        }
                       
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Per-mesh data prepared once for conversion: the face R-tree for the intersection pass
        /// and, for closed meshes, the winding-number check for the centroid pass.
        /// </summary>
        public class MeshDataForBlockConversion
        {
            public readonly string ID;
            public readonly Mesh? Mesh;
            public bool Valid { get; private set; }
            public bool IsMeshClosed { get; private set; }
            public RTree<int>? FaceTree;
            public IsInsideVolumeCheck? WindingNumber;

            public static MeshDataForBlockConversion Create(Mesh mesh, string id)
            {
                if (mesh == null)
                {
                    throw new ArgumentNullException("mesh cannot be null");
                }
                MeshDataForBlockConversion meshDataForBlockConversion = new (mesh, id);
                bool success = false;
                try
                {
                    meshDataForBlockConversion.IsMeshClosed = mesh.Triangles.IsClosed(); //if not closed then we cannot use this to find closed blocks
                    meshDataForBlockConversion.FaceTree = RTreeUtility.BuildTree(mesh.Triangles, mesh.Vertices);
                    // An open mesh needs no winding-number conversion and counts as success; a
                    // closed mesh succeeds only if the conversion does.
                    success = !meshDataForBlockConversion.IsMeshClosed || mesh.Convert<IsInsideVolumeCheck>(out meshDataForBlockConversion.WindingNumber);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs even after a swallowed exception, so a failure during setup leaves
                    // Valid false instead of propagating.
                    meshDataForBlockConversion.Valid = meshDataForBlockConversion.FaceTree != null && (!meshDataForBlockConversion.IsMeshClosed || meshDataForBlockConversion.WindingNumber != null) && success;
                }
                return meshDataForBlockConversion;
                
            }
            private MeshDataForBlockConversion(Mesh mesh, string id)
            {
                Mesh = mesh;
                ID = id;            
            }
        }

        public class MeshToBlockModelConversionException : Exception
        {
            public MeshToBlockModelConversionException(string message) : base(message)
            {

            }
        }

        #region static methods
        /// <summary>
        /// Splits the pooled extent of all meshes into the given numbers of blocks along i, j and
        /// k; for example, an i extent from 0 to 100 with 10 partitions gives an i size of 10, and
        /// the first centroid lies 5 units in from the minimum corner.
        /// </summary>
        public static void GetBlockParameters((int, int, int) partitions, double rad_in_xy_plane, IEnumerable<Mesh> meshes, out BlockModelParameters? param)
        {
            param = null;
            if (meshes == null)
            {
                throw new ArgumentNullException("meshes cannot be null");
            }

            if (!meshes.Any())
            {
                throw new ArgumentException("meshes cannot be empty");
            }

            // Vertices of all meshes are pooled so that a single grid covers every mesh.
            var points = meshes.SelectMany(mesh => (IEnumerable<Point3D>)mesh.Vertices);

            DetermineOrientedBoundingBox(points, rad_in_xy_plane, out var point_i, out var point_j, out var point_k, out var min_ijk, out var max_ijk);

            // Corners are rebuilt in world coordinates as sums of the local axes scaled by the
            // projected extents; with zero rotation this is simply (min X, min Y, min Z).
            var min_corner = min_ijk.Item1 * point_i! + min_ijk.Item2 * point_j! + min_ijk.Item3 * point_k!;
            var max_corner = max_ijk.Item1 * point_i! + max_ijk.Item2 * point_j! + max_ijk.Item3 * point_k!;
            var (i_depth, j_depth, k_depth) = (max_ijk.Item1 - min_ijk.Item1, max_ijk.Item2 - min_ijk.Item2, max_ijk.Item3 - min_ijk.Item3);
            var (i_size, j_size, k_size) = (i_depth / partitions.Item1, j_depth / partitions.Item2, k_depth / partitions.Item3);
            // Half of one block's diagonal, which moves each corner inward to the centre of the
            // first and last blocks.
            var block_size = point_i * i_size / 2.0 + point_j * j_size / 2.0 + point_k * k_size / 2.0;

            var min_block_centroid = min_corner + block_size;
            var max_block_centroid = max_corner - block_size;

            param = new BlockModelParameters()
            {
                NumBlocksI = partitions.Item1,
                NumBlocksJ = partitions.Item2,
                NumBlocksK = partitions.Item3,
                MinBlockSizeI = i_size,
                MinBlockSizeJ = j_size,
                MinBlockSizeK = k_size,
                RotationInXY = rad_in_xy_plane,
                MinCornerX = min_corner.X,
                MinCornerY = min_corner.Y,
                MinCornerZ = min_corner.Z,
                MaxCornerX = max_corner.X,
                MaxCornerY = max_corner.Y,
                MaxCornerZ = max_corner.Z,
                MinCentroidX = min_block_centroid.X,
                MinCentroidY = min_block_centroid.Y,
                MinCentroidZ = min_block_centroid.Z,
                MaxCentroidX = max_block_centroid.X,
                MaxCentroidY = max_block_centroid.Y,
                MaxCentroidZ = max_block_centroid.Z
            };
        }

        public static void DetermineOrientedBoundingBox(IEnumerable<Point3D> points, double rad_in_xy_plane, out Point3D point_i, out Point3D point_j, out Point3D point_k, out (double, double, double) min_ijk, out (double, double, double) max_ijk)
        {
            GetLocalAxes(rad_in_xy_plane, out point_i, out point_j, out point_k);

            // The i and j extents are the smallest and largest projections of the points onto the
            // rotated horizontal axes.
            GetMinMaxOnVector(points, new Segment3D(point_i!.AsVector), out min_ijk.Item1, out max_ijk.Item1);
            GetMinMaxOnVector(points, new Segment3D(point_j!.AsVector), out min_ijk.Item2, out max_ijk.Item2);

            // The k axis is never rotated, so its extent is read directly from the Z coordinates.
            min_ijk.Item3 = points.Min(point => point.Z);
            max_ijk.Item3 = points.Max(point => point.Z);
        }

        /// <summary>
        /// Rotates the unit X and Y axes about Z by the given angle in radians; for example π/2
        /// turns i into (0, 1, 0) and j into (-1, 0, 0).
        /// </summary>
        public static void GetLocalAxes(double rad_in_xy_plane, out Point3D point_i, out Point3D point_j, out Point3D point_k)
        {
            Transformation transformation = new Transformation();
            transformation.Rotation(rad_in_xy_plane, Vector3D.AxisZ);

            point_i = new Point3D(1.0, 0, 0);
            point_i.TransformBy(transformation);

            point_j = new Point3D(0f, 1.0, 0);
            point_j.TransformBy(transformation);

            // k stays vertical whatever the rotation.
            point_k = new Point3D(0f, 0f, 1.0);
        }

        public static void GetMinMaxOnVector(IEnumerable<Point3D> points, Segment3D vector, out double min, out double max)
        {
            if (points == null || vector == null)
            {
                throw new ArgumentNullException("points and vector cannot be null");
            }

            if (!points.Any())
            {
                throw new ArgumentException("points cannot be empty");
            }

            if (vector.IsPoint)
            {
                throw new ArgumentException("vector cannot be a point. It has to have a size greater than 0");
            }

            // These starting values are replaced on the first point, since the set of points is
            // known to be non-empty here.
            min = double.MaxValue;
            max = double.MinValue;
            foreach (var startPoint in points)
            {
                var projLen = vector.Project(startPoint);
                min = Math.Min(projLen, min);
                max = Math.Max(projLen, max);
            }
        }
        #endregion
    }
}
