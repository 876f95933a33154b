/*
 * Subtracts one geometry node's input mesh from another's and replaces its children with the
 * resulting pieces. perform runs the Boolean difference on the calling thread with the stored
 * progress arguments. It then switches to the GUI thread where possible and creates one derived
 * node per result mesh, each taking the properties and role of the parent volume. Finally it links
 * the new nodes to both operands in the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    public class DifferenceNode : OperationNode
    {

        public DifferenceNode(string uid, string name, GeometryNode volume,
            GeometryNode removed, bool reverseRemovedNormals, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, graph)
        {
            this.NodeType += "Difference";
            this.ParentVolume = volume;
            this.Removed = removed;
            this.ReverseNormals = reverseRemovedNormals;
            this.FileLabel = "DifferenceNode";

            _gpa = gpa;
            _bw = bw;
        }

        public GeometryNode ParentVolume { get; private set; }

        public GeometryNode Removed { get; private set; }

        public bool ReverseNormals { get; private set; }

        public override bool perform()
        {
            Mesh parVol = this.ParentVolume?.Sub?.Mesh?.Input;
            Mesh removed = this.Removed?.Sub?.Mesh?.Input;
            // Missing input on either side stops with false before any child is removed.
            if (parVol == null || removed == null) return false;

            List<Mesh> ms = CM2Util.Boolean.Difference(parVol, removed, _gpa, GeomProcArgs.ProgressUpdateCallBack(_bw)); //updated for CM2
            // A null or empty result also returns false and leaves the existing children in place.
            if (ms == null || ms.Count == 0) return false;

            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                // Remove old stuff first
                this.clearChildren();
                var newnodes = new List<GeometryNode>();
                int resultMeshCount = 0;
                foreach (var m in ms)
                {
                    // Null meshes in the result are skipped rather than turned into nodes.
                    if (m == null) continue;
                    resultMeshCount++;
                    string nuid = System.Guid.NewGuid().ToString();
                    string diffNodeName = "Subtracted";
                    string nname = GeomGraph.NodeNames.AddOrMakeUniqueName(nuid, diffNodeName);
                    DerivedGeometryNode dn = new DerivedGeometryNode(nuid, nname, null as Entity,
                        m, null, GeomGraph, true, false, null, null);
                    dn.ApplyProperties(ParentVolume);
                    dn.Role = ParentVolume.Role;
                    newnodes.Add(dn);
                }
                // The new nodes and the operation's own enumeration are passed together as the set
                // to display.
                IEnumerable<CAD3DNode> display = newnodes.Select(newn => newn).Concat<CAD3DNode>(this.GetEnumerable<CAD3DNode>());
                return this.ConnectNodesToOperation(
                    new GeometryNode[] { ParentVolume, Removed }, newnodes, display, GeomGraph.addNodesWritable, GeomGraph, true);
            }), _bw);
        }

        /// <summary>
        /// Snapshot array of the current geometry children.
        /// </summary>
        public IList<GeometryNode> Subtracted => Children?.OfType<GeometryNode>()?.ToArray();

        private GeomProcArgs _gpa;
        private RFCBackgroundWorker _bw;
    }
}
