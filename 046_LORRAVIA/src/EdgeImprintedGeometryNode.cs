/*
 * Marks a derived geometry node as the output of an edge imprint. It reaches the imprinted volume
 * through the ImprintEdgeNode that produced it, not through its own parents.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
    public class EdgeImprintedGeometryNode : DerivedGeometryNode
    {
        public EdgeImprintedGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, ImprintEdgeNode parent, CAD3DGraph graph, bool initializeLater, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : this (uid, name, origEnt, cleanEnt, null, parent, graph, initializeLater, components, udes)
        { }
        public EdgeImprintedGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, ImprintEdgeNode parent, CAD3DGraph graph, bool initializeLater, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : base (uid, name, origEnt, cleanEnt, label, parent, graph, true, initializeLater, components, udes)
        {
            // Appends rather than assigns, so the type string keeps what the base constructor set
            // and adds EdgeImprinted after it.
            NodeType += "EdgeImprinted";
        }
        /// <summary>
        /// Relies on ParentOperation being an ImprintEdgeNode; for any other operation the cast
        /// yields null.
        /// </summary>
        public GeometryNode ParentVolume { get => (ParentOperation as ImprintEdgeNode).ParentVolume; }
    }
}
