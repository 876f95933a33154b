using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The supports of a slope placed by a SlideBoltOperationNode: start and end locations of each
    /// bolt, and the force diagram of each bolt read back with the results.
    /// </summary>
    public class SlideBoltGeometryNode : BoltForceDiagramGeometryNode
    {
        public SlideBoltGeometryNode(string uid, string name, PropertyApplicatorNode parent,
            Tuple<Entity, EntityLevel, List<int>> appliedGeometry, bool initializeLater)
            : base(uid, name, parent, appliedGeometry, initializeLater)
        {
        }

        public SlideBoltGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on,
            List<int> idx, LabelModel label, CAD3DGraph graph, OperationNode parent,
            List<Point3D> startLocations, List<Point3D> endLocations, List<int> boltToFace, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, parent,
                startLocations, endLocations, boltToFace, initializeLater)
        {
        }

        /// <summary>
        /// The slope's application properties of the parent operation; null without a slope bolt
        /// operation parent.
        /// </summary>
        public SlideBoltApplicationProperties SlideBoltAppProps
        {
            get { return (ParentOperation as SlideBoltOperationNode)?.SlideBoltAppProps; }
        }
    }
}
