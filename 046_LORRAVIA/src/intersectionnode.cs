/*
 * Intersects the meshes of two geometry nodes and adds each resulting piece to the graph as a new
 * derived node under this operation. The mesh work runs first on the calling thread. The graph
 * changes (clearing old children, creating nodes, connecting them) run through
 * RFCBackgroundWorker.RunOnGUIIfPossible. Common later reads the created pieces back from
 * Children.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

using EntityOperators;

using CM2Util;
using static CM2Util.VolumeSkin;


namespace LORRAVIA
{
    public class IntersectionNode : OperationNode
    {
        GeomProcArgs _gpa;
        RFCBackgroundWorker _bw;
        public IntersectionNode(string uid, string name, GeometryNode volume0, GeometryNode volume1, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, graph)
        {
            NodeType += "Intersection";
            Volume0 = volume0;
            Volume1 = volume1;
            FileLabel = "IntersectionNode";
            _gpa = gpa;
            _bw = bw;
        }
        public GeometryNode Volume0 { get; private set; }
        public GeometryNode Volume1 { get; private set; }
        public override bool perform()
        {
            // Both operands need a Sub mesh, and their Input meshes are what gets intersected.
            var cm0 = Volume0?.Sub?.Mesh;
            var cm1 = Volume1?.Sub?.Mesh;
            if (cm0 == null || cm1 == null) { return false; }
            var ms = CM2Util.Boolean.Intersect(cm0.Input, cm1.Input, _gpa, GeomProcArgs.ProgressUpdateCallBack(_bw));
            // A null or empty intersection counts as failure, and no nodes are touched.
            if (ms == null || ms.Count == 0) { return false; }
            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(delegate
            {
                // Earlier results are cleared so that running perform again replaces the pieces
                // instead of adding to them.
                clearChildren();
                List<GeometryNode> news = new List<GeometryNode>();
                int i = 0;
                foreach (var item in ms)
                {
                    if (item == null) { continue; }
                    ++i;
                    var uid = Guid.NewGuid().ToString();
                    var prefix = "Intersection_";
                    var name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, prefix);
                    var gn = new DerivedGeometryNode(uid, name, null, item, null, GeomGraph);
                    // Each piece takes its properties from Volume0 but its role from Volume1.
                    gn.ApplyProperties(Volume0);
                    gn.Role = Volume1.Role;
                    news.Add(gn);
                }
                // The nodes to insert are the new pieces followed by this operation node.
                var ins = news.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());
                return OperationNodeExtension.ConnectNodesToOperation(this, new GeometryNode[] { Volume0, Volume1 }, news, ins, GeomGraph.addNodesWritable, GeomGraph);
            }), _bw);
        }
        public IList<GeometryNode> Common
        {
            get
            {
                var children = Children;
                // Null when there are no children yet; after a successful perform it holds the
                // GeometryNode children.
                if (children == null) { return null; }
                var iter = children.OfType<GeometryNode>();
                if (iter == null) { return null; }
                return iter.ToArray();
            }
        }
    }
}
