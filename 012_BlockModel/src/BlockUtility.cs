/*
 * Builds an Eyeshot mesh of the outer surface of a set of blocks. The boundary is found in one of
 * two ways: GetMapOfSharedFaces keys every face point and sets aside points produced by more than
 * one face, while BoundaryFacesOfBlocks maps blocks to IJK cells and keeps the faces whose
 * neighbouring cell is empty. Either result is grouped into a KeyedList of block to face. The
 * KeyedList overload of ConstructMesh turns that list into triangles, cleans them, strips unused
 * vertices and can optionally retriangulate. RelativePositionOfNeighbours supplies the neighbour
 * offsets that BlockModelParameters walks.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Geo = devDept.Geometry;
using EntityOperators.Map;

using EntityOperators;
using devDept.Geometry;
using BlockModel;

namespace BlockModel
{

    public static class BlockUtility
    {

        /// <summary>
        /// Point-map route: decimals sets the precision at which face points from different blocks
        /// count as equal, and the benchmark times only the face search.
        /// </summary>
        public static bool ConstructMesh(IEnumerable<BaseBlock> blocks, devDept.Geometry.Point3D vi, devDept.Geometry.Point3D vj, devDept.Geometry.Point3D vk, out devDept.Eyeshot.Entities.Mesh m, int decimals = 12, bool retriangulate = false)
        {

            m = default;
            var benchmark = new EntityOperators.Benchmark();

            benchmark.Start("get faces");
             //find the points on the boundary (ignore the interior faces)
            if (!GetMapOfSharedFaces(blocks, vi, vj, vk, out var boundary_faces, decimals)) return false;
            benchmark.Report(false, false);

            //infer(remove duplicate point3d by searching the 'face' entries in the map.
            var boundary_relations = from kv in boundary_faces
                                     where kv.Value.IsShared == false
                                     select kv;

            // Unshared entries grouped under their source block, the shape the mesh builder takes.
            var lst = new KeyedList<BaseBlock, Facing>(boundary_relations.Count());
            foreach (var kv in boundary_relations)
                lst.Add(kv.Value.Source, kv.Value);

            return ConstructMesh(lst, vi, vj, vk, out m, retriangulate);
        }


        /// <summary>
        /// Returns the face points produced only once, i.e. the exposed ones, and false if there
        /// are none.
        /// </summary>
        public static bool GetPointsFromBoundaryFaces(IEnumerable<BaseBlock> blocks,Point3D i, Point3D j, Point3D k, out IList<Point3D> face_pts, int decimals = 12)
        {

            face_pts = default;
            //find the points on the boundary (ignore the interior faces)
            if (!GetMapOfSharedFaces(blocks, i, j, k, out var boundary_faces, decimals)) return false;

            face_pts = (from kv in boundary_faces
                                     where kv.Value.IsShared == false
                                     select kv.Key).ToArray();

            return face_pts.Any();
        }

        public static bool GetMapOfSharedFaces(IEnumerable<BaseBlock> blocks, devDept.Geometry.Point3D i, devDept.Geometry.Point3D j, devDept.Geometry.Point3D k, out Dictionary<Point3D, Facing> map,int decimals = 12)
        {

            map = default;
            // Null or empty input returns false with map left null.
            if (blocks == null || !blocks.Any()) return false;

            // Points are matched by Point3DComparer at the given number of decimals, so faces that
            // meet only up to rounding still collide.
            var comparer = new Point3DComparer(decimals, Point3DComparer.ComparisonMethod.ByDelta);

            //tag any repeating points with the block - we'll strip the 'inner' faces.
            map = new Dictionary<Point3D, Facing>(blocks.Count(), comparer);

            foreach (var block in blocks)
            {

                foreach (var (p,fo) in block.GetFacePoints(i, j, k))
                {
                    // The first face to produce a point creates the entry; any later face
                    // producing it, such as the common face of two touching blocks, takes the
                    // shared branch instead.
                    if (!map.TryGetValue(p, out var fu))
                    {
                        //new relation to add
                        map.Add(p, new Facing(block, fo ) );
                    }
                    else
                    {
                        //set to ignore.
                        fu.IsShared = true;
                    }
                }

            }

           // False when the blocks produced no face points at all.
           return map.Any();
        }


        /// <summary>
        /// 'Bridge' method based on the initial version of eyeshot based block model.
        /// </summary>
        /// <param name="blocks"></param>
        /// <param name="param"></param>
        /// <param name="m"></param>
        /// <param name="retriangulate"></param>
        /// <returns></returns>
        public static bool ConstructMesh(IEnumerable<BaseBlock> blocks, BlockModelParameters param, out Mesh m, bool retriangulate = false)
        {
            m = default;

            var benchmark = new EntityOperators.Benchmark();

            benchmark.Start("get faces");
            //find the points on the boundary (ignore the interior faces)
            if (!BoundaryFacesOfBlocks(blocks, param, out var boundary_faces)) return false;
            benchmark.Report(false, false);

            // The parameter axis vectors are converted to Point3D because the KeyedList mesh
            // builder takes its axes in that form.
            var pi = new Point3D(param.VectorI.x, param.VectorI.y, param.VectorI.z);
            var pj = new Point3D(param.VectorJ.x, param.VectorJ.y, param.VectorJ.z);
            var pk = new Point3D(param.VectorK.x, param.VectorK.y, param.VectorK.z);

            // Faces are grouped under their source block, the same shape the point-map route
            // builds.
            var lst = new KeyedList<BaseBlock, Facing>(boundary_faces.Count);
            foreach (var f in boundary_faces)
                lst.Add(f.Source, f);

            return ConstructMesh(lst, pi, pj, pk, out m, retriangulate);
        }

        /// <summary>
        /// Compute the boundary faces of the block model.
        /// </summary>
        /// <param name="blocks"></param>
        /// <param name="param"></param>
        public static bool BoundaryFacesOfBlocks(IEnumerable<BaseBlock> blocks, BlockModelParameters param, out List<Facing> faces)
        {

            faces = default;
            if(!BlockIndexToBlock(blocks,param, out var ijk2block)) return false;



            faces = new List<Facing>();

            //search among adjacent locations - any cells not defined denote the boundary



            foreach (var kv in ijk2block)
            {
                // Only the six axis neighbours are checked and diagonal cells are ignored.
                // Example: blocks at (0,0,0) and (1,0,0) give five faces each, ten in all, because
                // the first block's PlusI face and the second's MinusI face are hidden.
                var (i, j, k) = kv.Key;

                if (!ijk2block.ContainsKey((i + 1, j, k)))
                    faces.Add(new Facing(kv.Value, Facing.Option.PlusI));

                if (!ijk2block.ContainsKey((i, j + 1, k)))
                    faces.Add(new Facing(kv.Value, Facing.Option.PlusJ));

                if (!ijk2block.ContainsKey((i, j, k + 1)))
                    faces.Add(new Facing(kv.Value, Facing.Option.PlusK));

                if (!ijk2block.ContainsKey((i - 1, j, k)))
                    faces.Add(new Facing(kv.Value, Facing.Option.MinusI));

                if (!ijk2block.ContainsKey((i, j - 1, k)))
                    faces.Add(new Facing(kv.Value, Facing.Option.MinusJ));

                if (!ijk2block.ContainsKey((i, j, k - 1)))
                    faces.Add(new Facing(kv.Value, Facing.Option.MinusK));


            }


            return faces.Any();
        }


        public static bool BlockIndexToBlock(IEnumerable<BaseBlock> blocks , BlockModelParameters param, out Dictionary<(int i, int j, int k), BaseBlock> ijk2block)
        {
            ijk2block = default;
            if (blocks == null || param == null) return false;

            ijk2block = new Dictionary<(int i, int j, int k), BaseBlock>(blocks.Count());

            foreach (var block in blocks)
            {
                // Blocks whose location falls outside the grid are dropped; when two blocks map to
                // the same cell, the first one is kept.
                if(param.ComputeIJK(block.Location, out var key))
                {
                    if (!ijk2block.ContainsKey(key) )
                        ijk2block.Add(key, block);
                }

            }
            return ijk2block.Any();
        }



        /// <summary>
        /// I opted to write the function twice instead of 
        /// 1. being polymorphic
        /// 2. create an adapter(boxing/unboxing isn't worth it)
        /// </summary>
        /// <param name="b2fs"></param>
        /// <param name="vi"></param>
        /// <param name="vj"></param>
        /// <param name="vk"></param>
        /// <param name="m"></param>
        /// <param name="retriangulate"></param>
        /// <returns></returns>
        public static bool ConstructMesh(KeyedList<BaseBlock, Facing > b2fs, Point3D vi, Point3D vj, Point3D vk, out Mesh m, bool retriangulate = false)
        {

            m = null;

            if (b2fs == null || vi == null || vj == null || vk == null) return false;

            //bank of triangles and the corners.

            var tris = new List<IndexTriangle>(b2fs.Count * 12);
            // The capacities are only starting sizes; the lists grow as needed.
            var points = new List<Geo.Point3D>(b2fs.Count * 8);

            foreach (var kv in b2fs)
            {
                // Triangle indices are offset by points.Count before this entry's corners are
                // appended, so each face's triangles refer to the corners added on the next line;
                // reversing the two lines would shift every index.
                tris.AddRange(BaseBlock.GetTriangles(kv.Value, points.Count));

                points.AddRange(kv.Key.GetCorners(vi, vj, vk));
            }

            CM2Util.RemeshSettings settings0;

            int[] oldpts = default;

            // Cleaning and removing unused vertices each replace points and tris; if either fails,
            // the method returns false with m still null.
            if (!MeshUtility.CleanMesh(points, tris, ref points, ref tris, true)) return false;
            if (!EntityOperators.Filter.FilterOutUnusedVertices(tris, points, out tris, out points, out oldpts)) return false;


            KeyedHashset<int, int> boundaryEdges = default;
            // Optional remesh of the cleaned surface in partial mode with medium feature
            // preservation; if it fails, the method also returns false.
            if (retriangulate)
            {


                settings0 = new CM2Util.RemeshSettings(
                CM2Util.RemeshSettings.Mode.Partial,
                CM2Util.RemeshSettings.FeaturePreservation.Medium);




                var splitter = new CM2Util.PatchAngleLimitBreaker(tris, points, settings0);


                // The element size comes from the points, either automatically or with the fixed
                // factor, depending on the settings.
                if (settings0.AutoResolution)
                    settings0.SetMinH(points);
                else settings0.SetMinMaxH(points, 1.414);

                if (!CM2Util.RemeshExtension.Retriangulate(splitter, out tris, out points, out boundaryEdges, null, null)) return false;

            }


            m = new devDept.Eyeshot.Entities.Mesh(points, tris);

            return m != null;


        }




        #region library



        #region Useful methods from MSFW.
        //Given some sequence, using the 'crossproduct' we want to 
        //'select' n pairs from the sequence.
        public static IEnumerable<(int i, int j, int k)> RelativePositionOfNeighbours(bool include_self)
        {

            // The offsets come from br taken three times, 27 in all; the skip lambda drops only
            // (0,0,0), and only when include_self is false, leaving 26, ordered from (-1,-1,-1)
            // with k changing fastest.
            return TripletsGenerator(br, (i, j, k) => !include_self && i == 0 && j == 0 && k == 0);
        }


        /// <summary>
        /// Cartesian product of the sequence with itself, i outermost and k innermost; enumerator
        /// is called afresh for each loop, a null skip yields every triplet, and the results are
        /// produced lazily.
        /// </summary>
        public static IEnumerable<(T x, T y, T z)> TripletsGenerator<T>(Func<IEnumerable<T>> enumerator, Func<T, T, T, bool> skip)
        {
            foreach (var i in enumerator())
                foreach (var j in enumerator())
                    foreach (var k in enumerator())
                    {
                        if (skip != null && skip(i, j, k))
                            continue;

                        yield return (i, j, k);
                    }
        }


        //we are interested in offsets of -1, 0 and 1 that generate neighboring points.
        internal static IEnumerable<int> br()
        {
            // The three offsets per axis that neighbour positions are built from.
            yield return -1;
            yield return 0;
            yield return 1;
        }



        #endregion

        #endregion
    }
}
