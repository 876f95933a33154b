using System;
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Places supports of a slope on the pieces of its parent geometry: one SlideBoltGeometryNode
    /// child per applied geometry, sharing the slope's bolt application properties.
    /// </summary>
    public class SlideBoltOperationNode : BoltOperationNode
    {
        public SlideBoltOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, IList<EntityPiece> pieces,
            List<Point3D> locations, Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty,
            BoltApplicationProperties boltAppProps, BoundaryApplicationDuration duration,
            CAD3DGraph graph,
            GeometryNode imprint_operand_ = null,
            List<GeometryNode> imprint_nodes_ = null,
            BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, pieces, locations, location_to_subEntityIdx, appliedProperty, boltAppProps,
                  duration, graph, imprint_operand_, imprint_nodes_, params_)
        {
        }

        /// <summary>
        /// The application properties when they are the slope's; null otherwise.
        /// </summary>
        public SlideBoltApplicationProperties SlideBoltAppProps
        {
            get { return BoltAppProps as SlideBoltApplicationProperties; }
        }

        /// <summary>
        /// Children are rebuilt from scratch on each run, as slope bolt nodes.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (var appGeom in AppliedGeometry)
            {
                string sc = BoltAppProps.IsPattern ? "Pattern " : "Single ";
                string nuid = Guid.NewGuid().ToString();
                string nname = GeomGraph.NodeNames.AddOrMakeUniqueName(nuid, AppliedProperty.Name + ": " + sc);
                SlideBoltGeometryNode bn = new SlideBoltGeometryNode(nuid, nname, this, appGeom, false);
                addChild(bn);
            }
            return true;
        }
    }
}
