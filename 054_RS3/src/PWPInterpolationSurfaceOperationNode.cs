/*
 * Operation node that, each time it is performed, rebuilds its children as one
 * PWPInterpolationSurfaceGeometryNode for each applied geometry unit. Each child gets a fresh GUID
 * as its uid and takes the applied property's name.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    public class PWPInterpolationSurfaceOperationNode : PropertyApplicatorNode
    {
        /// <summary>
        /// The new modifier hides the base class constant, and the constructor copies this value
        /// into FileLabel.
        /// </summary>
        public new const string NodeFileLabel = "PWPInterpolationSurfaceOperationNode";

        public PWPInterpolationSurfaceOperationNode(
            string uid, 
            string name, 
            IList<GeometryNode> geometryNodes,
            IList<EntityPiece> faces,
            PropertyData appliedProperty, 
            BoundaryApplicationDuration duration, 
            CAD3DGraph graph)
        : base(uid, name, geometryNodes, faces, appliedProperty, duration, graph)
        {
            FileLabel = NodeFileLabel;
        }

        public override bool perform()
        {
            clearChildren(); // important if user accidently applies to the wrong unit, cancels, then tries again.

            // Performing with no applied geometry still returns true and leaves the node with no
            // children.
            foreach (var appliedUnit in AppliedGeometry)
            {
                PWPInterpolationSurfaceGeometryNode node = new PWPInterpolationSurfaceGeometryNode(Guid.NewGuid().ToString(), AppliedProperty.Name, this, appliedUnit, false);
                addChild(node);
            }
            return true;
        }
    }
}
