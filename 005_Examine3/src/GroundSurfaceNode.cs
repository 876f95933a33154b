/*
 * A geometry node for the ground surface. Its three constructors chain down to one that applies a
 * default green "Ground Surface" property to all stages and sets the role to "Geology". The
 * shortest overload supplies a new GUID and the name "Ground Surface", and the operation-node
 * overload then attaches a parent when one is given.
 */
using LORRAVIA;
using devDept.Eyeshot.Entities;
using System;

namespace Examine3
{
    public class GroundSurfaceNode : GeometryNode
    {
        public const string NodeFileLabel = "GroundSurfaceNode";

        /// <summary>
        /// Takes the clean entity before the original one, the reverse of the base constructor, and
        /// swaps them when passing them on.
        /// </summary>
        public GroundSurfaceNode(string uid, string name, Entity cleanEntity, Entity originalEntity,
            CAD3DGraph graph, bool initializeLater) :
            base(uid, name, originalEntity, cleanEntity, graph, true, initializeLater)
        {
            ApplyPropertyForAllStages(GeomGraph.GetDefaultProperty("Ground Surface", System.Windows.Media.Colors.Green));
            Role = "Geology";
            FileLabel = NodeFileLabel;
        }

        public GroundSurfaceNode(Entity cleanEntity, Entity originalEntity, OperationNode opNode, CAD3DGraph graph, bool initializeLater) :
            this(cleanEntity, originalEntity, graph, initializeLater)
        {
            // A null opNode leaves the node with no parent slot.
            if (opNode != null)
            {
                growParents(1);
                ParentOperation = opNode;
            }
        }

        public GroundSurfaceNode(Entity cleanEntity, Entity originalEntity, CAD3DGraph graph, bool initializeLater)
            : this(Guid.NewGuid().ToString(), "Ground Surface", cleanEntity, originalEntity, graph, initializeLater)
        {
        }
    }
}
