/*
 * Groups volumes by a material key and runs the conformal connected-union on each group
 * separately, so only touching solids that share material over stages are merged. A volume's key
 * is the set of (role, stage, property) tuples taken from its applied properties. Volumes with the
 * same key are grouped together in Mat. unionConnected fills ums and _parents for each group, and
 * these feed the inherited UnionNode.perform.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using CM2Util;

using EntityOperators;
using EntityOperators.Map;

using LORRAVIA.StageFactors;


namespace LORRAVIA
{
    public class CollapseMaterialBoundaryNode : ConformalUnionNode
    {
        public CollapseMaterialBoundaryNode(string uid, string name, IList<GeometryNode> volumes, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, volumes, graph, gpa, bw) { }
        protected override bool unionVolumes(out List<Tuple<devDept.Eyeshot.Entities.Mesh, double, string>> ums)
        {
            ums = null;
            // The map is built from all volumes before grouping, and each group's union reuses it.
            _map = FaceColouredBoundaryMap.Create(_volumes);
            if (_map == null) { return false; }
            var pcb = GeomProcArgs.ProgressUpdateCallBack(_bw);
            if (Misc.Abort(pcb, -1, "Collapsing connected solids that have the same material over stages")) { return false; }
            var Mat = new MKHashSet<Tuple<string, Stage, PropertyData>, GeometryNode>(0);
            foreach (var gn in _volumes)
            {
                if (Misc.Abort(pcb, -1, null)) { return false; }
                var key = create_key(gn);
                if (key == null) { continue; }
                Mat.Add(key, gn);
            }
            if (!Mat.Any()) { return false; }
            int amt = Mat.Count;
            int cnd = 0;
            ums = new List<Tuple<devDept.Eyeshot.Entities.Mesh, double, string>>();
            _parents = new Dictionary<string, IEnumerable<GeometryNode>>();
            foreach (var item in Mat)
            {
                // Progress is cnd*100/amt taken before the increment, so with amt = 4 it reports
                // 0, 25, 50, 75 and never 100 inside the loop.
                if (Misc.Abort(pcb, (cnd++) * 100 / amt, null)) { return false; }
                // A group of fewer than two volumes has nothing to merge and is left as it is.
                if (item.Value == null || item.Value.Count < 2) { continue; }
                else if (!unionConnected(item.Value, ums)) { return false; }
            }
            // Fails when no group produced a union result.
            return ums.Any() && _parents.Any();
        }
        private static HashSet<Tuple<string, Stage, PropertyData>> create_key(GeometryNode gn)
        {
            if (gn == null) { return null; }
            // Volumes with no role or no applied properties get no key and are left out of every
            // group.
            if (string.IsNullOrEmpty(gn.Role) || gn.AppliedProperties == null) { return null; }
            var key = new HashSet<Tuple<string, Stage, PropertyData>>();
            foreach (var pair in gn.AppliedProperties.OrderedStageValues())
            {
                // Stage/value pairs with a null side are skipped, so a volume whose pairs are all
                // null still gets a key, only an empty one.
                if (pair.Key == null || pair.Value == null) { continue; }
                key.Add(new Tuple<string, Stage, PropertyData>(gn.Role, pair.Key, pair.Value));
            }
            return key;
        }
    }
}
