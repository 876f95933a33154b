/*
 * Unions a set of volumes and puts each resulting mesh into the graph as a new derived node.
 * perform calls the overridable unionVolumes, which returns (mesh, volume, parent-group id) tuples
 * and fills _parents with the source nodes for each id. On the GUI thread, perform then builds the
 * new nodes, connects them to every distinct parent, and maps face colours to ids when a boundary
 * map was built. Subclasses change only unionVolumes, and this class's version leaves _map null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;

using EntityOperators;
using EntityOperators.Map;

using CM2Util;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    public class UnionNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        protected FaceColouredBoundaryMap _map;
        protected IList<GeometryNode> _volumes;
        protected Dictionary<string, IEnumerable<GeometryNode>> _parents;
        protected GeomProcArgs _gpa;
        protected RFCBackgroundWorker _bw;
        public UnionNode(string uid, string name, IList<GeometryNode> volumes, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, graph)
        {
            NodeType += "Union";
            FileLabel = "UnionNode";
            _volumes = volumes;
            _gpa = gpa;
            _bw = bw;
        }        
        public override bool perform()
        {
            if (!unionVolumes(out var volumes)) { return false; }
            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(delegate
            {
                clearChildren();
                List<GeometryNode> news = new List<GeometryNode>();
                // Results with a null mesh or an empty group id are skipped.
                foreach (var item in volumes.Where(v => v?.Item1 != null && !string.IsNullOrEmpty(v.Item3)))
                {
                    // Every remaining result must have its group id in _parents, otherwise the
                    // whole perform fails.
                    if (!_parents.TryGetValue(item.Item3, out var _p)) { return false; }
                    // The first non-null parent supplies the name, the properties and the role.
                    var p = _p.Any(gn => gn != null) ? _p.First(gn => gn != null) : null;
                    var uid = Guid.NewGuid().ToString();
                    var name = NameUtility.AppendedName("union w/", p, null);
                    var real = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, name);
                    var gn = new DerivedGeometryNode(uid, real, null, item.Item1, null, GeomGraph);
                    if (p != null) { gn.ApplyProperties(p); gn.Role = p.Role; }
                    else
                    {
                        // With no parent node, the graph's current default property is applied to
                        // all stages and the construction role is used.
                        gn.ApplyPropertyForAllStages(GeomGraph.GetCurrentDefaultProperty());
                        gn.Role = CAD3DGraph.CONSTRUCTION_ROLE;
                    }
                    // The node's volume is set from the value the union stored with the mesh.
                    gn.UpdateVolume(item.Item2);
                    news.Add(gn);
                }
                var ins = news.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());
                return OperationNodeExtension.ConnectNodesToOperation(this, _parents.Values.SelectMany(pgns => pgns).Distinct(), news, ins,
                    GeomGraph.addNodesWritable, GeomGraph) &&
                    (_map == null || GenerateFid2Uidx(_map.Colr2FID));
            }), _bw);
        }
        protected virtual bool unionVolumes(out List<Tuple<Mesh, double, string>> ums)
        {
            ums = null;
            IList<Mesh> vms = null;
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(delegate 
            {
                if (_volumes == null) { return false; }
                // Only volumes whose Sub mesh has both Ts and Vs are kept, and their Input meshes
                // are unioned.
                vms = _volumes.Select(gn => gn?.Sub?.Mesh).
                    Where(cm => cm?.Ts != null && cm?.Vs != null).Select(cm => cm.Input).ToArray();
                // The count check makes sure no volume was dropped: with three volumes where one
                // lacks Ts, two meshes remain and the union is not attempted.
                return vms != null && vms.Count == _volumes.Count;
            }), _bw)) { return false; }
            List<Tuple<Mesh, double>> __ums = null;
            bool success = false;
            // If any input mesh has non-manifold edges, the non-manifold union is used for all of
            // them.
            if (vms.Any(vm => EntityOperators.MeshUtility.Edge.HasNonManifoldEdges(vm, false)))
            {
                success = CM2Util.Boolean.NonManifoldUnion(vms, out __ums, _gpa, GeomProcArgs.ProgressUpdateCallBack(_bw));
            }
            else
            {
                success = CM2Util.Boolean.Union(vms, out __ums, _gpa, GeomProcArgs.ProgressUpdateCallBack(_bw));
            }
            if (!success || !__ums.Any()) { return false; }
            var uid = Guid.NewGuid().ToString();
            // All inputs form one parent group under a single GUID.
            _parents = new Dictionary<string, IEnumerable<GeometryNode>>(1) { { uid, _volumes } };
            ums = new List<Tuple<Mesh, double, string>>();
            foreach (var item in __ums)
            {
                ums.Add(new Tuple<Mesh, double, string>(item.Item1, item.Item2, uid));
            }
            // Success needs fewer results than inputs: two touching volumes that merge into one
            // mesh pass (1 < 2), while two disjoint volumes that come back as two meshes fail (2 <
            // 2 is false).
            return ums.Any() && _parents.Any() && ums.Count < _volumes.Count;
        }
    }
}
