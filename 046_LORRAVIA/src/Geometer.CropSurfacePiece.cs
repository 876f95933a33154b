// Left out of the build (see the README and product/Product.csproj): Geometer.Enums.cs's nested
// class qu, moved here unchanged. It works over names declared nowhere in the suite (cqy, sub, aem).
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;

namespace LORRAVIA
{
    public static partial class Geometer
    {
        private sealed partial class qu
        {
            /// <summary>
            /// Builds a mesh in a chain of steps and returns null as soon as cancellation is
            /// pending or any step reports failure, so a caller gets either the finished mesh or
            /// nothing.
            /// </summary>
            internal Mesh cqz()
            {

                if (cqy.bw?.CancellationPending == true)
                {
                    return null;
                }
                Misc.Concat(new Mesh[] { cqy.cqx.vol_mesh_for_intersection, new Mesh(cqy.cqx.sur.Vertices, sub) }, out List<IndexTriangle> merged_mt, out List<Point3D> merged_pt, out KeyedHashset<int, int> t2v);
                if (!Repair.BasicCleanUp(merged_mt, out merged_mt, merged_pt, out merged_pt, t2v, out var t2c, null, true, true, true))
                {
                    return null;
                }

                int[] nonempty = null;
                Intersect.OrderTrianglesByColour(merged_mt, ref merged_mt, t2c, ref t2c, ref nonempty);
                // OrderTrianglesByColour reorders merged_mt, so t2v is rebuilt from t2c to match
                // the new triangle order.
                t2v = t2c.InverseMap(0);

                // Copies each triangle and point, so RunIGL gets its own lists rather than
                // merged_mt and merged_pt.
                var merged_mt_shift = merged_mt.Select(mt => new IndexTriangle(mt.V1, mt.V2, mt.V3 )).ToList();
                var merged_pt_shift = merged_pt.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)).ToList();
                // Also fails when t2l has no entry under key 1; only that entry's triangles go on.
                if (!Intersect.RunIGL(merged_mt_shift, out List<IndexTriangle> iglcm, merged_pt_shift, out List<Point3D> iglpt, t2v, out var t2l, null, false, false) || !
                        t2l.TryGetValue(1, out var tri_in_pnsb))
                {
                    return null;
                }

                // Code that locks the same vol_wn object cannot run at the same time as this aem
                // call.
                lock (cqy.cqx.vol_wn)
                {
                    iglcm = aem(cqy.cqx.vol_wn, iglcm.SubSet(tri_in_pnsb),
                        iglpt);
                }

                // Drops the points that no kept triangle uses.
                if (!Filter.FilterOutUnusedVertices(iglcm, iglpt, out iglcm, out iglpt, out nonempty))
                {
                    return null;
                }

                return new Mesh(iglpt, iglcm);
            }
        }
    }
}
