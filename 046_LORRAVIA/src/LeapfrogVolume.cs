/*
 * Extends a meshed volume so that, after tetrahedra are generated, each tetrahedron is assigned to
 * a domain keyed by UID. Every tetrahedron starts in a single default domain and is moved to a
 * volume mesh's domain when its centre falls inside that mesh. The domains are then numbered and
 * written back to the mesher as tetrahedron and domain pairs.
 */
using CM2Util;
using devDept.Geometry;
using EntityOperators.Map;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using static CM2Util.Boolean;
using IGLUtil;

namespace LORRAVIA {

    public class LeapfrogVolume : CM2Util.Volume {

        public FaceColouredBoundaryMap ColouredBoundaryMap { get; private set; }

        public LeapfrogVolume(IEnumerable<IndexTriangle> mts, 
                              IEnumerable<Point3D> pts, 
                              KeyedHashset<int, int> idx2colr, 
                              FaceColouredBoundaryMap map,
                              VolumeSkin.PartitionSettings pset,
                              Shell shell,
                              Point3D offset = null,
                              CM2Util.Misc.UpdateProgressCallBack pcb = null) : base(mts, pts, idx2colr, pset, shell, offset, pcb) {
           this.ColouredBoundaryMap = map;
        }

        /// <summary>
        /// Gate for processing: ESNs must hold exactly one entry, which supplies the default
        /// domain, and Spls and VolumeIGNs must be non-empty; a null map fails through the
        /// null-conditional.
        /// </summary>
        protected override bool preProc() {
            return this.ColouredBoundaryMap?.ESNs != null && this.ColouredBoundaryMap.ESNs.Count == 1 &&
                   this.ColouredBoundaryMap.Spls != null && this.ColouredBoundaryMap.Spls.Any() &&
                   this.ColouredBoundaryMap.VolumeIGNs != null && this.ColouredBoundaryMap.VolumeIGNs.Any();
        }

        protected override bool postProc() {
            var tm = base.DInfo?.TetraMesher;
            if (tm?.Tets == null) return false;

            var dom = this.ColouredBoundaryMap.ESNs.First().UID;
            if (dom == null) return false;
            // Builds a winding-number inside test for each volume mesh, keyed by its UID; any
            // failure aborts post-processing.
            if (!this.ColouredBoundaryMap.VolumeIGNs
                                   .Select(ign => new Tuple<devDept.Eyeshot.Entities.Mesh, string>(ign.Sub.Mesh.Input, ign.UID))
                                   .UID2WN<IsInsideVolumeCheck>(out var wns)) return false;

            var tets = tm.Tets.ToArray();
            var q_tetcentres = tets.Select(tet => tm.GetTetCentre(tet)).ToArray();
            if (!q_tetcentres.CreateQueryData(out var queryData)) return false;
            // Every tetrahedron starts in the default domain.
            var doms = Enumerable.Repeat(dom, tets.Length).ToArray();
            // Later volumes overwrite earlier ones, so a centre inside two volumes ends up in
            // whichever is visited last. For example, 5 tetrahedra with centres 1 and 3 inside
            // volume "v" give ["d","v","d","v","d"].
            foreach (var wnpr in wns) {
                if (wnpr.Key == dom) continue;
                foreach (var sub_wn in wnpr.Value.WhereInstanced()) {
                    if (!sub_wn.Run(queryData)) continue;
                    if (!sub_wn.QueryPointsOf(WindingNumberBase.Side.Inside, out var q_idx)) continue;
                    foreach (var i in q_idx) doms[i] = wnpr.Key;
                }
            }
            // Groups tetrahedron indices by domain UID, then gives each group one number, counting
            // up from 0; the example above yields two domains covering indices {0,2,4} and {1,3}.
            var uid2idxs = new KeyedList<string, int>();
            for (var i = 0; i < tets.Length; ++i) uid2idxs.Add(doms[i], i);

            tm.TetID2CorrectedDom = new List<(int, int)>();
            var dom_cnt = 0;
            foreach (var uididxspr in uid2idxs) {
                foreach (var tid in uididxspr.Value) tm.TetID2CorrectedDom.Add((tid, dom_cnt));
                ++dom_cnt;
            }

            // Every tetrahedron must have exactly one pair before the base post-processing runs.
            return tm.TetID2CorrectedDom.Count == tets.Length && base.postProc();
        }

    }

}
