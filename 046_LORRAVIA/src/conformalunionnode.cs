/*
 * Unions volumes conformally, one union per connected cluster. The cluster search finds which mesh
 * volumes touch, and each cluster of two or more is unioned through the face-coloured boundary map
 * into coloured meshes. Each result mesh is tagged with its own volume and a fresh GUID, and
 * _parents keys that GUID to the cluster's source nodes so that UnionNode.perform can trace every
 * new node back to its parents. The map must exist before unionConnected is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

using EntityOperators;
using EntityOperators.Map;

using CM2Util;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    public class ConformalUnionNode : UnionNode
    {
        public ConformalUnionNode(string uid, string name, IList<GeometryNode> volumes, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, volumes, graph, gpa, bw) { }
        protected override bool unionVolumes(out List<Tuple<Mesh, double, string>> ums)
        {
            ums = null;
            _map = FaceColouredBoundaryMap.Create(_volumes);
            if (_map == null) { return false; }
            ums = new List<Tuple<Mesh, double, string>>();
            _parents = new Dictionary<string, IEnumerable<GeometryNode>>();
            // Succeeds only if at least one cluster was unioned; when every volume is isolated,
            // unionConnected returns true but ums stays empty.
            return unionConnected(_volumes, ums) && ums.Any() && _parents.Any();
        }
        protected virtual bool unionConnected(IEnumerable<GeometryNode> gns, List<Tuple<Mesh, double, string>> ums)
        {
            if (ums == null || _map == null) { return false; }
            // even after topmapper succesfully assigned FIDs consistently, check in case of disjoint geometries
            // stack one for each disjoint mesh volume set
            // pass each to ConformalUnion and check if some of them return false 

            // 1. trace connection
            if (!FindDisjointMeshGeometryNodes(gns, out var disjoint)) { return false; }
            // no new parents (not unioned)
            if (disjoint.Count == gns.Count()) { return true; }
            foreach (var item in disjoint.WhereInstanced())
            {
                var count = item.Count;
                // dont stack singular
                if (count >= 2)
                {
                    // One failing cluster fails the whole operation, even if earlier clusters were
                    // already added to ums and _parents.
                    if (!Union(item, _map, out var rst, GeomProcArgs.ProgressUpdateCallBack(_bw))) { return false; }
                    var uid = Guid.NewGuid().ToString();
                    // Guards against a GUID collision overwriting an earlier cluster's parent
                    // list.
                    if (_parents.ContainsKey(uid)) { return false; }
                    _parents.Add(uid, item);
                    // cm.Volume is stored next to each mesh so later nodes can take their volume
                    // from it without recomputing.
                    ums.AddRange(rst.Select(cm => new Tuple<Mesh, double, string>(cm, cm.Volume, uid)));
                }
            }
            return true;
        }
        public static bool Union(IEnumerable<GeometryNode> gns, out FaceColouredBoundaryMap map, out List<ColouredMesh> cms, Misc.UpdateProgressCallBack pcb = null)
        {
            // Builds the map from the same nodes being unioned, for callers that have no map.
            map = FaceColouredBoundaryMap.Create(gns);
            return Union(gns, map, out cms, pcb);
        }
        public static bool Union(IEnumerable<GeometryNode> gns, FaceColouredBoundaryMap map, out List<ColouredMesh> cms, Misc.UpdateProgressCallBack pcb = null)
        {
            cms = null;
            // Empty input, or a map with no IGNs, fails before any mesh is fetched.
            if (gns == null || !gns.Any() || map?.IGNs == null || !map.IGNs.Any()) { return false; }
            cms = new List<ColouredMesh>();
            foreach (var item in gns)
            {
                // Every node must resolve to a coloured mesh in the map, otherwise the union is
                // abandoned.
                if (!map.GetColouredMesh(item, out ColouredMesh cm)) { return false; }
                cms.Add(cm);
            }
            // The conformal union writes its result back into cms, replacing the per-node input
            // list.
            if (cms.Count == gns.Count()) { return CM2Util.Boolean.Conformal.Union(cms, out cms, pcb); }
            return false;
        }
        public static bool FindDisjointMeshGeometryNodes(IEnumerable<GeometryNode> gns, out List<List<GeometryNode>> disjoint)
        {
            disjoint = null;
            if (gns == null || !gns.Any()) { return false; }
            var c = gns.Count();
            var ign2cm = new Dictionary<int, GeometryNode>(c);
            var ms = new Dictionary<int, Mesh>(c);
            var i = 0;
            // Only non-null nodes whose CleanEntity is a Mesh get an index. With three nodes where
            // the middle one is not a mesh, indices 0 and 1 map to the first and third nodes, and
            // the middle node appears in no cluster.
            foreach (var item in gns.Where(gn => gn?.CleanEntity is Mesh))
            {
                ign2cm.Add(i, item);
                ms.Add(i++, item.CleanEntity as Mesh);
            }
            if (!Boundary.FindDisjoint(ms, out var unmatched_boundaries, true)) { return false; }
            disjoint = new List<List<GeometryNode>>();
            foreach (var list in unmatched_boundaries)
            {
                List<GeometryNode> add = new List<GeometryNode>();
                foreach (var id in list)
                {
                    // Ids with no entry in ign2cm are dropped silently, so a cluster list can end
                    // up shorter than the id list it came from.
                    if (ign2cm.TryGetValue(id, out var gn))
                    {
                        add.Add(gn);
                    }
                }
                disjoint.Add(add);
            }
            return disjoint.Any();
        }
    }
}
