/*
 * Finds the world-space extent of a block model. GetBlockModelCorners asks the model for its
 * minimum and maximum cell indices, then GetBlockCorners turns the INJNKN corner of the first cell
 * and the IPJPKP corner of the second into Eyeshot points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using BlockModel;
using EntityOperators;

namespace BlockModel
{
    public static class BlockModelUtils
    {


        /// <summary>
        /// Each property yields a single named position, so each request to IndexToWorldPositions
        /// asks for one point.
        /// </summary>
        static IEnumerable<NamedBlockPositions> MinCorners  {
            get { yield return NamedBlockPositions.BlockCorner.INJNKN; }
        }

        static IEnumerable<NamedBlockPositions> MaxCorners
        {
            get { yield return NamedBlockPositions.BlockCorner.IPJPKP; }
        }


        public static bool GetBlockModelCorners(BlockModelNew bm, out devDept.Geometry.Point3D bmin, out devDept.Geometry.Point3D bmax)
        {
            bmin =bmax = default;

            var (imin, imax) = bm.GetBoundingMinMax();

            if (!GetBlockCorners(bm, imin, out bmin, out var tmp)) return false;
            // Only bmax is kept from this call; the minimum corner came from the first call.
            if (!GetBlockCorners(bm, imax, out tmp, out bmax)) return false;

            return true;
        }


        public static bool GetBlockCorners(BlockModelNew bm, (int i, int j, int k) idx, out devDept.Geometry.Point3D bmin, out devDept.Geometry.Point3D bmax)
        {
            bmin = bmax = default;

            var pts = bm.Coordinates.IndexToWorldPositions(idx, MinCorners);
            var pts1 = bm.Coordinates.IndexToWorldPositions(idx, MaxCorners);

            if (pts == null || pts1 == null) return false;

            // First() takes the single point that each one-position request asked for.
            var pt = pts.First();
            var pt1 = pts1.First();

            bmin = new devDept.Geometry.Point3D(pt.X, pt.Y, pt.Z);
            bmax = new devDept.Geometry.Point3D(pt1.X, pt1.Y, pt1.Z);


            return true;
        }


    }
}
