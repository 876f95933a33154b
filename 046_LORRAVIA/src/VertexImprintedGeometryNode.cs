/*
 * Marks a derived geometry node as the output of a vertex imprint. It reaches the imprinted volume
 * through the ImprintVertexNode that produced it, not through its own parents.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
    public class VertexImprintedGeometryNode : DerivedGeometryNode
    {
        public VertexImprintedGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, ImprintVertexNode parent, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, origEnt, cleanEnt, null, parent, graph, initializeLater)
        { }
        public VertexImprintedGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, ImprintVertexNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, true, initializeLater)
        {
            // Appends to whatever type string the base constructor set, rather than replacing it.
            NodeType += "VertexImprinted";
        }

        /// <summary>
        /// Relies on ParentOperation being an ImprintVertexNode; for any other operation the cast
        /// yields null.
        /// </summary>
        public GeometryNode ParentVolume { get => (ParentOperation as ImprintVertexNode).ParentVolume; }
    }
}
