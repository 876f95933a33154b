/*
 * Builds winding number objects from meshes and queries them in one step. The Convert overloads
 * create a T and call Initialize with the mesh's triangles and vertices, and UID2WN does this for
 * each keyed mesh. The ArePoints, IsAnyPoint and QueryPointsOf extensions run the queries and then
 * classify. DetermineQueryPoints and CreateQueryData prepare the points and the native query data.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using IGL_Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using static IGLUtil.WindingNumberBase;
using Map = EntityOperators.Map;

namespace IGLUtil
{
    public static class WindingNumberBaseExtension
    {
        /// <summary>
        /// Each extension calls Run on wn and classifies only when the run succeeded, so the answer
        /// reflects these qpts; a null wn gives false.
        /// </summary>
        public static bool ArePoints(this WindingNumberBase wn, Side s, params Point3D[] qpts) => wn != null && wn.Run(qpts) && wn.ArePoints(s);
        public static bool IsAnyPoint(this WindingNumberBase wn, Side s, params Point3D[] qpts) => wn != null && wn.Run(qpts) && wn.IsAnyPoint(s);

        public static bool QueryPointsOf(this WindingNumberBase wn, Side s, out List<int> vids, params Point3D[] qpts)
        {
            vids = null;
            return wn != null && wn.Run(qpts) && wn.QueryPointsOf(s, out vids);
        }

        public static bool Convert<T>(this IEnumerable<Mesh> ms, out IEnumerable<WindingNumberBase> wns, Topology t = Topology.Unknown) where T: WindingNumberBase, new() 
        {
            // Meshes that fail to convert become null and are dropped by WhereInstanced, so the
            // result can be shorter than ms. The method returns false when no mesh converts.
            wns = ms?.Select(m => Convert<T>(m, out WindingNumberBase w, t) ? w : null).WhereInstanced();
            return wns != null && wns.Any();
        }

        public static bool Convert<T>(this Mesh m, out WindingNumberBase wn, Topology t = Topology.Unknown) where T: WindingNumberBase, new() 
            => (wn = m != null ? new T() : default) != null && wn.Initialize(m.Triangles, m.Vertices, t);

        /// <summary>
        /// The same, handing back the winding number object as its own type.
        /// </summary>
        public static bool Convert<T>(this Mesh m, out T wn, Topology t = Topology.Unknown) where T : WindingNumberBase, new()
            => (wn = m != null ? new T() : default) != null && wn.Initialize(m.Triangles, m.Vertices, t);

        public static bool UID2WN<T>(this IEnumerable<Tuple<Mesh, string>> mesh_uids, out Map.KeyedList<string, WindingNumberBase> uid2wns, Topology t = Topology.Unknown) where T : WindingNumberBase, new()
        {
            uid2wns = null;
            if (mesh_uids == null)
                return false;

            uid2wns = new Map.KeyedList<string, WindingNumberBase>();
            // Null entries, entries with an empty uid and meshes that fail to convert are skipped.
            // The method still returns true with an empty map when nothing was added, and false
            // only for a null input.
            foreach (var mesh_uid in mesh_uids.WhereInstanced())
                if (!string.IsNullOrEmpty(mesh_uid.Item2) && mesh_uid.Item1.Convert<T>(out WindingNumberBase wn, t))
                    uid2wns.Add(mesh_uid.Item2, wn);

            return true;
        }

        public static bool DetermineQueryPoints(IList<List<int>> dmtids, IList<IndexTriangle> mts, IList<Point3D> pts, out Point3D[] qpts)
        {
            qpts = null;
            if (dmtids == null || !dmtids.Any() || mts == null || !mts.Any() || pts == null || !pts.Any())
                return false;

            // the centroid of the first valid triangle of each group is used as its query point
            qpts = new Point3D[dmtids.Count];
            for (int i = 0; i < dmtids.Count; i++)
            {
                var dmti = dmtids[i];
                // A null or empty group, or a group with no triangle whose index and three vertex
                // indices are valid, fails the whole call and leaves qpts partly filled.
                if (dmti == null || !dmti.Any()) return false;
                Point3D qpt = null;
                foreach (var _dmti in dmti)
                {
                    if (!mts.IsValidIndex(_dmti)) continue;
                    var dmt = mts[_dmti];
                    if (pts.IsValidIndex(dmt.V1, dmt.V2, dmt.V3))
                    {
                        // Example: vertices (0,0,0), (3,0,0) and (0,3,0) give the query point
                        // (1,1,0). Each group yields one point, which keeps qpts aligned with
                        // dmtids.
                        qpt = (pts[dmt.V1] + pts[dmt.V2] + pts[dmt.V3]) / 3;
                        break;
                    }
                }

                if (qpt == null) return false;
                qpts[i] = qpt;
            }

            if (qpts.Length == dmtids.Count)
                return !qpts.Any(qpt => qpt == null);
            else
                return false;

        }

        public static bool CreateQueryData(this IList<Point3D> pts, out QueryDataInterop qd)
        {
            qd = null;
            // The points are flattened by Serialize before the native query data is built. A null
            // or empty input gives false and leaves qd null.
            var _qpts = pts?.Serialize();
            if (_qpts == null || !_qpts.Any())
                return false;

            qd = new QueryDataInterop(_qpts);
            return qd != null;
        }
    }
}
