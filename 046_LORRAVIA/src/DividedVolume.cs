/*
 * Tags each tetrahedron of a meshed volume with the UIDs of the mapped volume meshes that contain
 * its centre. postProc builds winding-number checks for each volume UID and tests every tet centre
 * against them. It then passes the tet-to-UID map to UpdateDomains before the base post-processing
 * runs. Volumes with the construction role are dominant: the UIDs they give a tet replace whatever
 * the other volumes gave it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using IGLUtil;
using IGL_Interop;
using CM2Util;
using static CM2Util.Boolean;
using Tetra = System.ValueTuple<int, int, int, int>;

namespace LORRAVIA
{
    public class DividedVolume : Volume
    {
        /// <summary>
        /// Supplies the volume nodes and their meshes that tets are classified against; postProc
        /// fails while it is null.
        /// </summary>
        public FaceColouredBoundaryMap Map { get; protected set; }

        public DividedVolume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, 
            KeyedHashset<int, int> idx2colr, FaceColouredBoundaryMap map, VolumeSkin.PartitionSettings pset,
            Shell shell, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null) :
                base(mts, pts, idx2colr, pset, shell, offset, pcb) =>
                    Map = map;

        protected override bool postProc()
        {
            var tm = DInfo?.TetraMesher;

            // Without tets, a mesh map or a volume list there is nothing to classify, so this
            // fails and base.postProc does not run.
            if (tm?.Tets == null || Map?.IGN2Mesh == null || Map.VolumeIGNs == null)
            {
                return false;
            }

            // Winding-number checks are keyed by volume UID and built only for map entries that
            // are listed volumes.
            if (!(Map.IGN2Mesh
                    .Where(kv => Map.VolumeIGNs.Contains(kv.Key))
                    // If ur getting wn must be dependent on UID and not the IGN...
                    .Select(kv => new Tuple<Mesh, string>(kv.Value, kv.Key.UID))
                    .UID2WN<IsInsideVolumeCheck>(out var uid2wns)))
            {
                return false;
            }

            // Centres are queried in tet order, which is why getTetID2UIDs can use a matched point
            // index as a tet ID.
            var pts = tm.Tets.Select(tet => tm.GetTetCentre(tet)).ToArray();

            if (pts.Any(pt => pt == null) ||
                !pts.CreateQueryData(out var qd))
            {
                return false;
            }

            KeyedHashset<int, string> tetid2uids = null;

            var dominant = dominantContainers();
            // Dominant volumes are classified first. If there are none, or that pass fails, all
            // volumes are classified together in one pass.
            if (dominant != null && dominant.Any() &&
                getTetID2UIDs(uid2wns.Where(kv => dominant.Contains(kv.Key)),
                    qd, out var dominated, _pcb))
            {
                // When every volume is dominant there is nothing left to classify, so the second
                // pass is skipped with an empty map.
                if (!uid2wns.Any(kv => !dominant.Contains(kv.Key)))
                {
                    tetid2uids = new KeyedHashset<int, string>();
                }

                if (tetid2uids != null || getTetID2UIDs(uid2wns.Where(kv => !dominant.Contains(kv.Key)),
                    qd, out tetid2uids, _pcb))
                {
                    // A tet claimed by a dominant volume loses the UIDs other volumes gave it. For
                    // example, a tet inside both construction C and layer L ends up with C's entry
                    // only.
                    foreach (var kv in dominated)
                    {
                        tetid2uids.Remove(kv.Key);
                        tetid2uids.Add(kv.Key, kv.Value);
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (!getTetID2UIDs(uid2wns, qd, out tetid2uids, _pcb))
            {
                return false;
            }

            // The base post-processing runs only after the domain update succeeds.
            return DInfo.UpdateDomains(tetid2uids, _pcb) && base.postProc();
        }

        protected virtual HashSet<string> dominantContainers()
        {
            // Returns null rather than an empty set when no volume has the construction role, so
            // postProc falls back to a single pass.
            var ignids = Map?.VolumeIGNs?.Where(ign => CAD3DGraph.CONSTRUCTION_ROLE.Equals(ign.Role))
                ?.Select(ign => ign.UID);

            if (ignids != null && ignids.Any())
            {
                return new HashSet<string>(ignids);
            }

            return null;
        }

        protected static bool getTetID2UIDs(IEnumerable<KeyValuePair<string, List<WindingNumberBase>>> uid2wns, QueryDataInterop qd,
            out KeyedHashset<int, string> tetid2uids, Misc.UpdateProgressCallBack pcb = null)
        {
            tetid2uids = null;

            if (uid2wns == null || !uid2wns.Any() || qd == null)
            {
                return false;
            }

            tetid2uids = new KeyedHashset<int, string>();

            // count is at least one here. With 4 volumes the progress reports 0, 25, 50 and 75.
            int count = uid2wns.Count(), curr_incr = 0;

            foreach (var kv in uid2wns)
            {
                // Aborting fails the pass and leaves a partly filled map in the out parameter.
                if (Misc.Abort(pcb, curr_incr++ * 100 / count, "Assigning material properties to volume pieces..."))
                {
                    return false;
                }

                // A check that fails to run or finds no inside points is skipped, so one bad mesh
                // does not fail the whole pass.
                foreach (var wn in kv.Value.WhereInstanced())
                {
                    if (!wn.Run(qd) || 
                        !wn.QueryPointsOf(WindingNumberBase.Side.Inside, out var pids))
                    {
                        continue;
                    }

                    foreach (var tetid in pids)
                    {
                        tetid2uids.Add(tetid, kv.Key);
                    }
                }
            }

            // Succeeds only if at least one tet fell inside some volume.
            return tetid2uids.Any();
        }
    }
}
