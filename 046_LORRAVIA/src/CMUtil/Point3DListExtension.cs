using System.Collections.Generic;
using devDept.Geometry;

namespace CMUtil
{
    public static class Point3DListExtension
    {
        /// <summary>
        /// Maps every point to its index in the list (points equal by value share the first
        /// index). False, with an empty map, for a null or empty list.
        /// </summary>
        public static bool MapPointToIndex(this IList<Point3D> pts, out Dictionary<Point3D, int> pt2idx)
        {
            pt2idx = new Dictionary<Point3D, int>();
            if (pts == null || pts.Count == 0)
                return false;
            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i] != null && !pt2idx.ContainsKey(pts[i]))
                    pt2idx.Add(pts[i], i);
            }
            return true;
        }
    }
}
