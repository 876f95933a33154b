/*
 * Turns a set of blocks into one triangle mesh of their outer surface. Boundary faces are found
 * one of two ways: by matching face points in space, where a point reported by two blocks marks an
 * inner face, or by placing blocks on the (i, j, k) grid of the model parameters and keeping each
 * side without a neighbouring block. Both ways group the faces by block and hand them to the
 * KeyedList overload of ConstructMesh, which triangulates, cleans and filters the mesh and can
 * remesh it. The three points vi, vj and vk are passed on to the blocks' GetFacePoints and
 * GetCorners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using static BlockModel.Facing;
using static BlockModel.IShared;
using Option = BlockModel.Facing.Option;

namespace LORRAVIA
{
    public static class BlockUtility
    {
        /// <summary>
        /// Spatial route: faces whose point no other block shares are grouped by their block and
        /// meshed; decimals sets the rounding used to match points. Returns false when the face
        /// search finds nothing.
        /// </summary>
        public static bool ConstructMesh(IEnumerable<BlockModel.BaseBlock>  blocks,
                                         Point3D vi,
                                         Point3D vj,
                                         Point3D vk,
                                         out Mesh m,
                                         int decimals = 12,
                                         bool retriangulate = false)
        {
            m = null;

            // Times the face search alone; the mesh build that follows is not measured.
            Benchmark b = new Benchmark();
            b.Start(text: "get faces");
            if(!GetMapOfSharedFaces(blocks, vi, vj, vk, out var map, decimals))
            {
                return false; 
            }
            b.Report(restart: false);

            // Unshared entries are the boundary faces; each keeps as Source the block that first
            // reported its point.
            var boundary_faces = from kv in map where kv.Value.IsShared == false select kv;
            Map.KeyedList<BlockModel.BaseBlock, BlockModel.Facing> opts = new Map.KeyedList<BlockModel.BaseBlock, BlockModel.Facing>(boundary_faces.Count());
            foreach (var kv in boundary_faces)
            {
                opts.Add(kv.Value.Source, kv.Value);
            }
            return ConstructMesh(opts, vi, vj, vk, out m, retriangulate);

        }
        /// <summary>
        /// Returns the points of faces no other block shares, and false when there are none.
        /// </summary>
        public static bool GetPointsFromBoundaryFaces(IEnumerable<BlockModel.BaseBlock> blocks,
                                                      Point3D i,
                                                      Point3D j,
                                                      Point3D k,
                                                      out IList<Point3D> face_pts,
                                                      int decimals = 12)
        {
            face_pts = null;
            if (!GetMapOfSharedFaces(blocks, i, j, k, out var map, decimals))
            {
                return false;
            }
            face_pts = (from kv in map where kv.Value.IsShared == false select kv.Key).ToArray();
            return face_pts.Any(); 
        }
        /// <summary>
        /// Keys every face point of every block with a comparer rounding to decimals places, so
        /// points that differ only past that digit count as one. The first block to report a point
        /// owns the entry; any later report only marks it shared. Example: blocks A and B touching
        /// on one side both report that side's point; B finds A's entry and sets IsShared, so
        /// neither face is kept as boundary. Returns false for null or empty blocks or when no
        /// points arise.
        /// </summary>
        public static bool GetMapOfSharedFaces(IEnumerable<BlockModel.BaseBlock> blocks,
                                               Point3D i,
                                               Point3D j,
                                               Point3D k, 
                                               out Dictionary<Point3D, BlockModel.Facing> map,
                                               int decimals = 12)
        {
            map = null;
            if (blocks == null || !blocks.Any())
            {
                return false; 
            }
            Point3DComparer c = new Point3DComparer(decimals, Point3DComparer.ComparisonMethod.Number);

            // One slot per block is only a starting size; the map grows as each block adds several
            // points.
            map = new Dictionary<Point3D, BlockModel.Facing>(blocks.Count(), c);
            foreach (var i_block in blocks)
            {
                foreach ((Point3D vertex, Option op) in i_block.GetFacePoints(i, j, k))
                {
                    if(!map.TryGetValue(vertex, out var face))
                        map.Add(vertex, new BlockModel.Facing(i_block, op));
                    else
                        face.IsShared = true; 
                }
            }
            return map.Any();
        }
        /// <summary>
        /// Grid route: boundary faces come from block positions on the grid of param, and param's
        /// I, J and K vectors become the three points passed to the mesh build.
        /// </summary>
        public static bool ConstructMesh(IEnumerable<BlockModel.BaseBlock> blocks, BlockModel.BlockModelParameters param, out Mesh m, bool retriangulate = false)
        {
            m = null;
            Benchmark b = new Benchmark();
            b.Start(text: "get faces");
            
            if(!BoundaryFacesOfBlocks(blocks, param, out var faces))
            {
                return false; 
            }
            b.Report(restart: false);

            Point3D i = new Point3D(param.VectorI.X, param.VectorI.Y, param.VectorI.Z);
            Point3D j = new Point3D(param.VectorJ.X, param.VectorJ.Y, param.VectorJ.Z);
            Point3D k = new Point3D(param.VectorK.X, param.VectorK.Y, param.VectorK.Z);

            var opts = new Map.KeyedList<BlockModel.BaseBlock, BlockModel.Facing>(faces.Count);

            foreach (var f in faces)
            {
                opts.Add(f.Source, f); 
            }

            return ConstructMesh(opts, i, j, k, out m, retriangulate); 
        }
        /// <summary>
        /// Adds, for each placed block, one facing for each of the six directions whose
        /// neighbouring cell holds no block. Example: blocks at (0,0,0) and (1,0,0) get five faces
        /// each, since PlusI of the first and MinusI of the second touch; ten in all. Returns false
        /// when no block could be placed or no face results.
        /// </summary>
        public static bool BoundaryFacesOfBlocks(IEnumerable<BlockModel.BaseBlock> blocks, BlockModel.BlockModelParameters param, out List<BlockModel.Facing> faces)
        {
            faces = null; 

            if(!BlockIndexToBlock(blocks, param, out var ijk2block) )
            {
                return false; 
            }
            faces = new List<BlockModel.Facing>(); 
            foreach (var kv in ijk2block)
            {
                var pos = kv.Key;
                   
                if (!ijk2block.ContainsKey((pos.Item1 + 1, pos.Item2, pos.Item3)))
                {
                    faces.Add(new BlockModel.Facing(kv.Value, Option.PlusI));
                }
                if (!ijk2block.ContainsKey((pos.Item1, pos.Item2 + 1, pos.Item3)))
                {
                    faces.Add(new BlockModel.Facing(kv.Value,Option.PlusJ));
                }
                if (!ijk2block.ContainsKey((pos.Item1, pos.Item2, pos.Item3 + 1)))
                {
                    faces.Add(new BlockModel.Facing(kv.Value, Option.PlusK));
                }
                if (!ijk2block.ContainsKey((pos.Item1 - 1, pos.Item2, pos.Item3)))
                {
                    faces.Add(new BlockModel.Facing(kv.Value, Option.MinusI));
                }
                if (!ijk2block.ContainsKey((pos.Item1, pos.Item2 - 1, pos.Item3)))
                {
                    faces.Add(new BlockModel.Facing(kv.Value, Option.MinusJ));
                }
                if (!ijk2block.ContainsKey((pos.Item1, pos.Item2, pos.Item3 - 1)))
                {
                    faces.Add(new BlockModel.Facing(kv.Value, Option.MinusK));
                }
            }
            return faces.Any(); 
        }
        /// <summary>
        /// Maps grid index to block through param.ComputeIJK on each block's location. Blocks whose
        /// index cannot be computed are skipped, and when two blocks fall in one cell the first one
        /// wins. Returns false for null input or when nothing was placed.
        /// </summary>
        public static bool BlockIndexToBlock(IEnumerable<BlockModel.BaseBlock> blocks, BlockModel.BlockModelParameters param, out Dictionary<(int, int, int), BlockModel.BaseBlock> ijk2block)
        {
            ijk2block = null;

            if (blocks == null || param == null)
            {
                return false;
            }

            ijk2block = new Dictionary<(int, int, int), BlockModel.BaseBlock>(blocks.Count());

            foreach (var b in blocks)
            {
                if (param.ComputeIJK(b.Location, out var index) && !ijk2block.ContainsKey(index))
                {
                    ijk2block.Add(index, b);
                }
            }
            return ijk2block.Any();
        }
        /// <summary>
        /// Builds the mesh from blocks and their faces; the list capacities assume a box per entry,
        /// with 12 triangles and 8 corners.
        /// </summary>
        public static bool ConstructMesh(Map.KeyedList<BlockModel.BaseBlock, BlockModel.Facing> b2fs,
                                         Point3D vi,
                                         Point3D vj,
                                         Point3D vk,
                                         out Mesh m,
                                         bool retriangulate = false)
        {
            m = null;

            if (b2fs == null || vi == null || vj == null || vk == null)
            {
                return false; 
            }
            var tridexes = new List<IndexTriangle>(b2fs.Count * 12);
            var vertecies = new List<Point3D>(b2fs.Count * 8);
            foreach (var item in b2fs)
            {
                // Triangle indices are offset by the vertex count before this block's corners are
                // appended, so they point at the corners added on the next line; swapping the two
                // lines would shift every index by one block.
                tridexes.AddRange(item.Key.GetTriangles(item.Value, vertecies.Count));
                vertecies.AddRange(item.Key.GetCorners(vi, vj, vk));
            }

            // CleanMesh and FilterOutUnusedVertices each replace both lists, and a failure of
            // either ends the build with m left null.
            if(!MeshUtility.CleanMesh(vertecies, tridexes, out vertecies, out tridexes))
            {
                return false; 
            }

            if(!Filter.FilterOutUnusedVertices(tridexes, vertecies, out tridexes, out vertecies, out var keepvx2orgvx))
            {
                return false; 
            }

            // Optional remesh with extremely high feature preservation; the edge size comes from
            // the vertices, as a minimum alone in auto-resolution mode or as a minimum and maximum
            // otherwise. A failed retriangulation returns false with m null.
            if (retriangulate)
            {
                RemeshSettings r_settings = new RemeshSettings(RemeshSettings.Mode.Remesh,
                RemeshSettings.FeaturePreservation.ExtremelyHigh);

                PatchAngleLimitBreaker limit = new PatchAngleLimitBreaker(tridexes,vertecies,r_settings);

                if (r_settings.AutoResolution) r_settings.SetMinH(vertecies);
                else r_settings.SetMinMaxH(vertecies, 1.414);

                Map.KeyedHashset<int, int> vertexMap = default;
                if (!RemeshExtension.Retriangulate(limit, ref tridexes, ref vertecies, ref vertexMap, messenger: null))
                {
                    return false;
                }
            }

            m = new Mesh(vertecies, tridexes);
            return m != null;
        }
        /// <summary>
        /// Offsets to the cells around one cell: 27 triplets of -1, 0 and 1, or 26 when
        /// include_self is false and (0,0,0) is skipped.
        /// </summary>
        public static IEnumerable<(int,int,int)> RelativePositionOfNeighbours(bool include_self)
        {
            return TripletsGenerator(adr, (i,j,k) => { return !include_self && i == 0 && j == 0 && k == 0; });
        }
        /// <summary>
        /// Yields every triplet of the enumerator's values, i varying slowest and k fastest,
        /// leaving out those skip accepts; a null skip keeps all. The enumerator is called anew at
        /// each loop level, so each level walks a fresh sequence.
        /// </summary>
        public static IEnumerable<(T,T,T)> TripletsGenerator<T>(Func<IEnumerable<T>> enumerator, Func<T,T,T, bool> skip)
        {
            foreach (var i in enumerator())
            {
                foreach(var j in enumerator())
                {
                    foreach(var k in enumerator())
                    {
                        if (skip == null || !skip(i,j,k))
                        {
                            yield return (i, j, k);
                        }                           
                    }
                }
            }
        }
        internal static IEnumerable<int> adr()
        {
            yield return -1;
            yield return 0;
            yield return 1;
        }
    }
}
