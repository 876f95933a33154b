/*
 * Declares a geometry node linked to a parent operation node. The shorter constructor forwards to
 * the longer one with a null label. The longer one extends the node type and records the parent. A
 * one-shot flag answers true to its first read only.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
namespace LORRAVIA
{
    public class DerivedGeometryNode : GeometryNode
    {
        public DerivedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph, bool requiresSubEntities = true, bool initializeLater = false, EntityOperators.Map.KeyedHashset<int, int> components = null, UserDefinedEdges udes = null) :
            this(uid, name, origEnt, cleanEnt, null, parent, graph, requiresSubEntities, initializeLater, components, udes)
        {
            FileLabel = "DerivedGeometryNode";
        }

        bool _shouldInheritGroupInformation = true;

        /// <summary>
        /// Returns true on the first read and clears the flag, so later reads return false. The
        /// setter ignores its value and clears the flag as well.
        /// </summary>
        public bool ShouldInheritGroupInformation { get { 
                if(_shouldInheritGroupInformation)
                {
                    _shouldInheritGroupInformation = false;
                    return true;
                }

                return false;
            } set { _shouldInheritGroupInformation = false; } }

        public DerivedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, EntityOperators.Map.KeyedHashset<int, int> components = null, UserDefinedEdges udes = null) :
            base(uid, name, origEnt, cleanEnt, label, graph, requiresSubEntities, initializeLater, components, udes)
        {
            // Appends to the NodeType left by the base constructor.
            NodeType += "Derived";

            growParents(1);
            ParentOperation = parent;
            FileLabel = "DerivedGeometryNode";
        }
    }
}
