/*
 * Remeshes each input geometry separately and creates one derived geometry per successful remesh,
 * keeping the input's name, properties and role. Meshes are built in the loop on the calling
 * thread, and graph changes then go through RunOnGUIIfPossible. Geometries that fail to
 * retriangulate are skipped and their names are collected in Log. The operation fails outright
 * only when no remesh works or the graph wiring fails.
 */
using CM2Util;
using static CM2Util.VolumeSkin;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace LORRAVIA
{
    public class RemeshOperationNode : FidMappedOperationNode
    {
        RFCBackgroundWorker _bw;
        /// <summary>
        /// Newline-separated names of geometries whose retriangulation failed. Only concat_msg
        /// writes it, so it keeps growing across perform calls.
        /// </summary>
        public String Log { get; private set; } = "";
        #region Operation
        public RemeshOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, graph)
        {
            NodeType += "RemeshOperationNode";
            FileLabel = "RemeshOperationNode";
            Geoms = gns;
            // Falls back to the default partition quality, whereas the merge operation uses low.
            GPA = gpa == null ? new GeomProcArgs(PartitionSettings.Quality.Default) : gpa;
            _bw = bw;
        }
        override public bool perform()
        {
            if (Geoms == null || Geoms.Count == 0) { return false; }
            // This single settings object is shared across all geometries, so its size limits are
            // recomputed from each mesh's vertices in turn.
            RemeshSettings rs = GPA.RSet;
            if (rs == null) { return false; }
            List<Tuple<GeometryNode, devDept.Eyeshot.Entities.Mesh>> gn_ms = new List<Tuple<GeometryNode, devDept.Eyeshot.Entities.Mesh>>();
            var uc = GeomProcArgs.ProgressUpdateCallBack(_bw);
            // Ts, Vs and c2o are out arguments overwritten on every pass, so each mesh
            // must be built before the next iteration.
            List<IndexTriangle> Ts = null;
            List<Point3D> Vs = null;
            KeyedHashset<int, int> c2o = null;
            foreach (var gn in Geoms)
            {
                ControlMesh fm = gn?.Sub?.Mesh;
                string n = gn?.Name == null ? "" : gn.Name;
                if (fm == null) 
                { continue; }
                if (Misc.Abort(uc, -1, "Remeshing " + n)) { return false; }
                PatchAngleLimitBreaker p = new PatchAngleLimitBreaker(fm.Ts, fm.Vs, rs);
                // With AutoResolution only a minimum size is derived from the vertices; otherwise
                // both a minimum and a maximum are.
                if (rs.AutoResolution)
                    rs.SetMinH(fm.Vs);
                else
                    rs.SetMinMaxH(fm.Vs);
                if (!p.Retriangulate(out Ts, out Vs, out c2o, uc, msg: GPA.Msg))
                {
                    // A failure is logged under the geometry's name and the loop moves on. Unnamed
                    // geometries leave no entry, because concat_msg ignores empty text.
                    concat_msg(n);
                    continue;
                }
                gn_ms.Add(new Tuple<GeometryNode, devDept.Eyeshot.Entities.Mesh>(gn, new devDept.Eyeshot.Entities.Mesh(Vs, Ts)));
            }
            // If every geometry was skipped or failed, the graph is left unchanged.
            if (gn_ms.Count == 0) { return false; }
            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                clearChildren();
                List<GeometryNode> GNs = new List<GeometryNode>();
                List<GeometryNode> NewGNs = new List<GeometryNode>();
                foreach (var t in gn_ms)
                {
                    GeometryNode gn = t.Item1;
                    devDept.Eyeshot.Entities.Mesh em = t.Item2;
                    if(gn != null && em != null)
                    {
                        // Each new node reuses the source name unchanged, unlike the merge and
                        // imprint results, which get derived names.
                        DerivedGeometryNode newn = new DerivedGeometryNode(Guid.NewGuid().ToString(), gn.Name, null, em, null, GeomGraph, true, false, null);
                        newn.ApplyProperties(gn);
                        newn.Role = gn.Role;
                        NewGNs.Add(newn);
                        GNs.Add(gn);
                    }
                }
                // The operation node itself is appended after the new geometries in the list of
                // nodes to add.
                var nodes = NewGNs.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());

                return this.ConnectNodesToOperation(GNs, NewGNs, nodes, GeomGraph.addNodesWritable, GeomGraph, true);
            }), _bw);
        }
        
        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }
        public GeomProcArgs GPA { get; private set; }
        #endregion
        private void concat_msg(String msg)
        {
            if (string.IsNullOrEmpty(msg)) 
            { return; }
            this.Log = this.Log + msg + "\n";
        }
    }
}
