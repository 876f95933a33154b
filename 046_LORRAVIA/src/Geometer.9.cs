using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using CM2Interop;
using UnitParsingConverter;
using System.Security.Cryptography;
using Task = System.Threading.Tasks.Task;

namespace LORRAVIA
{
    public static partial class Geometer
    {
        public enum ePolylinePolygonIntersectionType
        {
            POLYLINE_INTERSECTION_NONE,
            POLYLINE_INTERSECTION_PARTIAL,
            POLYLINE_INTERSECTION_TOTAL,
        };

        public enum LineType
        {
            Line, LineSegment
        }

        private sealed partial class qu
        {
            /// <summary>
            /// Returns null, never throws, when cancellation is pending or any cleanup,
            /// intersection or vertex-filter step fails, so callers must treat null as a failed
            /// piece.
            /// </summary>
            internal Mesh cqz()
            {

                if (cqy.bw?.CancellationPending == true)
                {
                    return null;
                }
                // The volume mesh goes first and the surface second in the concatenation, so their
                // triangles get the first two colour labels of t2v.
                Misc.Concat(new Mesh[] { cqy.cqx.vol_mesh_for_intersection, new Mesh(cqy.cqx.sur.Vertices, sub) }, out List<IndexTriangle> merged_mt, out List<Point3D> merged_pt, out KeyedHashset<int, int> t2v);
                if (!Repair.BasicCleanUp(merged_mt, out merged_mt, merged_pt, out merged_pt, t2v, out var t2c, null, true, true, true))
                {
                    return null;
                }

                int[] nonempty = null;
                // Triangles are regrouped by colour before the triangle-to-vertex map is rebuilt
                // from t2c, so the indices passed to RunIGL match the reordered list.
                Intersect.OrderTrianglesByColour(merged_mt, out merged_mt, t2c, out t2c, out nonempty);
                t2v = t2c.InverseMap(0);

                var merged_mt_shift = merged_mt.Select(mt => new IndexTriangle(mt.V1, mt.V2, mt.V3 )).ToList();
                var merged_pt_shift = merged_pt.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)).ToList();
                // Only triangles with label 1 are kept; when RunIGL fails or produces none, the
                // whole piece is dropped.
                if (!Intersect.RunIGL(merged_mt_shift, out List<IndexTriangle> iglcm, merged_pt_shift, out List<Point3D> iglpt, t2v, out var t2l, null, false, false) || !
                        t2l.TryGetValue(1, out var tri_in_pnsb))
                {
                    return null;
                }

                // vol_wn is shared across parallel calls, so aem runs under its lock.
                lock (cqy.cqx.vol_wn)
                {
                    iglcm = aem(cqy.cqx.vol_wn, iglcm.SubSet(tri_in_pnsb),
                        iglpt);
                }

                if (!Filter.FilterOutUnusedVertices(iglcm, iglpt, out iglcm, out iglpt, out nonempty))
                {
                    return null;
                }

                return new Mesh(iglpt, iglcm);
            }
        }
    }
}
