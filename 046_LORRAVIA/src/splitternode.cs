/*
 * Splits one volume's mesh by a splitter volume's mesh and adds each piece to the graph as a
 * SplittedGeometryNode. The pieces are numbered after the parent's name and take the parent's
 * properties and role. Both the parent and the splitter are connected as parents of this
 * operation. The Boolean split runs on the calling thread, and the node creation and graph
 * connection go through RFCBackgroundWorker.RunOnGUIIfPossible. A SplittedGeometryNode finds its
 * source volume by going back through its parent operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using EntityOperators;

using CM2Util;
using static CM2Util.VolumeSkin;


namespace LORRAVIA
{
    public class SplitterNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        GeomProcArgs _gpa;
        RFCBackgroundWorker _bw;
        public SplitterNode(string uid, string name, GeometryNode volume, GeometryNode splitter, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, graph)
        {
            NodeType += "Split";
            FileLabel = "SplitterNode";
            ParentVolume = volume;
            Splitter = splitter;
            _gpa = gpa;
            _bw = bw;
        }
        public virtual GeometryNode ParentVolume { get; protected set; }
        public virtual GeometryNode Splitter { get; protected set; }
        public override bool perform()
        {
            var parent = ParentVolume?.Sub?.Mesh?.Input;
            var splitter = Splitter?.Sub?.Mesh?.Input;
            // Both operands need a Sub mesh with an Input mesh, otherwise nothing is split.
            if (parent == null || splitter == null) { return false; }
            if (!CM2Util.Boolean.Split(parent, splitter, out var rst, _gpa, GeomProcArgs.ProgressUpdateCallBack(_bw))) { return false; }
            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(delegate
            {
                // Previous pieces are removed so that running perform again replaces them.
                clearChildren();
                List<GeometryNode> news = new List<GeometryNode>();
                int amt = 0;
                foreach (var item in rst)
                {
                    // Null pieces are skipped, and amt counts only the non-null ones.
                    if (item == null) { continue; }
                    ++amt;
                    // Each piece gets a numbered variant of the parent volume's name.
                    string name = NameUtility.GetNumberedName(ParentVolume.Name);
                    // The piece is created with no parent operation, and the final boolean
                    // argument is false.
                    var gn = new SplittedGeometryNode(Guid.NewGuid().ToString(), name, null, item, null, GeomGraph, false);
                    gn.ApplyProperties(ParentVolume); gn.Role = ParentVolume.Role;
                    news.Add(gn);
                }
                // Both the split volume and the splitter are recorded as parents of the operation.
                var parents = new GeometryNode[] { ParentVolume, Splitter };
                var ins = news.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());
                return OperationNodeExtension.ConnectNodesToOperation(this, parents, news, ins, GeomGraph.addNodesWritable, GeomGraph);
            }), _bw);
        }
    }
    public class SplittedGeometryNode : DerivedGeometryNode
    {
        /// <summary>
        /// Chains to the full constructor with a null label.
        /// </summary>
        public SplittedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, SplitterNode parent, CAD3DGraph graph, bool initializeLater = false, double volume = 0) :
            this(uid, name, origEnt, cleanEnt, null, parent, graph, initializeLater,volume) { FileLabel = "SplittedGeometryNode"; }
        public SplittedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, SplitterNode parent, CAD3DGraph graph, bool initializeLater, double volume = 0)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, true, initializeLater)
        {
            NodeType += "Splitted";
            FileLabel = "SplittedGeometryNode";
        }
        /// <summary>
        /// Requires ParentOperation to be a SplitterNode; with anything else the as-cast gives null
        /// and the member access throws.
        /// </summary>
        public GeometryNode ParentVolume { get { return (ParentOperation as SplitterNode).ParentVolume; } }
    }
}
