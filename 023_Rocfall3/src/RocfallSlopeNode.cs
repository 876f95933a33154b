using devDept.Eyeshot.Entities;
using LORRAVIA;
using System;
using System.Windows;
using LORRAVIA.DataModel;

namespace Rocfall3
{
    /// <summary>
    /// Geometry node holding the slope.  It carries the default slope property,
    /// cannot be deleted and cannot be modified.
    /// </summary>
    public partial class RocfallSlopeNode : GeometryNode, IUnusableGeometryNode, ITaggable , ICanNodeBeModified, IHaveParentsRequiredImmediately
    {
        public RocfallSlopeNode(String uid, String name, Entity cleanEntity, Entity originalEntity, CAD3DGraph graph, Boolean initializeLater) :
            base(uid, name, originalEntity, cleanEntity, graph, true, initializeLater)
        {
            // Every slope node starts with the graph's default slope-role property, whichever
            // constructor is used.
            ApplyPropertyForAllStages(GeomGraph.GetDefaultProperty(Rocfall3ModelGraph.SLOPE_ROLE));
            Role = Rocfall3ModelGraph.SLOPE_ROLE;
            FileLabel = NodeFileLabel;
            // Marks the node non-deletable and sets the message shown when deletion is attempted.
            CAD3DGraph.SetIsNonDeletablePiece(this, true);
            CAD3DGraph.SetNonDeletableMessage(this, SlopeNodeNonDeletableMessage);
        }

        /// <summary>
        /// Create a slope geometry node with the given entities as the CleanEntity
        /// and OriginalEntity and the default slope property.
        /// </summary>
        public RocfallSlopeNode(Entity cleanEntity, Entity originalEntity, CAD3DGraph graph, bool initializeLater) :
            this(Guid.NewGuid().ToString(), Rocfall3ModelGraph.SLOPE_ROLE, cleanEntity, originalEntity, graph, initializeLater)
        {
            
        }

        /// <summary>
        /// This kind of node may be constructed during node load, before the
        /// parent operation is available.  In this case, we create it after we
        /// know the parent operation, and then update the Parent Operation variable here.
        /// </summary>
        public RocfallSlopeNode(Entity cleanEntity, Entity originalEntity, OperationNode opNode, CAD3DGraph graph, bool initializeLater)
            : this(cleanEntity, originalEntity, graph, initializeLater)
        {
            // Without a parent operation the node is left with no parent slot, so ParentOperation
            // can be set later.
            if (opNode != null)
            {
                // A parent slot is added before ParentOperation is assigned.
                growParents(1);
                ParentOperation = opNode;
            }
        }

        /// <summary>
        /// Always false, so this node is never treated as modifiable.
        /// </summary>
        public bool CanNodeBeModified()
        {
            return false;
        }
    }
}
