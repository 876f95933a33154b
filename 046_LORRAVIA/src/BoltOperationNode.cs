/*
 * Applies bolt settings to geometry. perform rebuilds one BoltGeometryNode child for each applied
 * geometry entry, and the bolt settings are the base AppProps viewed as BoltApplicationProperties.
 * The imprint and wizard parameter fields are only stored here.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class BoltOperationNode : PointCloudPatternOperationNode
    {
        public GeometryNode imprint_operand;

        public List<GeometryNode> imprint_nodes;

        public BCApplicationWizardParameters bc_application_parameters;

        public BoltOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, System.Collections.Generic.IList<EntityPiece> pieces,
            List<Point3D> locations, Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty,
            BoltApplicationProperties boltAppProps, BoundaryApplicationDuration duration,
            CAD3DGraph graph,
            GeometryNode imprint_operand_ = null,
            List<GeometryNode> imprint_nodes_ = null,
            BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, pieces, locations,
                  location_to_subEntityIdx, appliedProperty, boltAppProps, duration, graph)
        {
            this.FileLabel = "BoltOperationNode";
            this.imprint_operand = imprint_operand_;
            this.imprint_nodes = imprint_nodes_;
            this.bc_application_parameters = params_;
        }

        public override bool perform()
        {
            // Old children are cleared first so repeated runs do not stack bolt nodes. Each name
            // is the property name plus "Pattern " or "Single ", made unique by the graph's name
            // table.
            clearChildren();
            foreach (var appGeom in AppliedGeometry)
            {
                string sc = BoltAppProps.IsPattern ? "Pattern " : "Single ";
                string nuid = Guid.NewGuid().ToString();
                string diffNodeName = AppliedProperty.Name + ": " + sc;
                string nname = GeomGraph.NodeNames.AddOrMakeUniqueName(nuid, diffNodeName); // No derived mesh on Bolts
                BoltGeometryNode bn = new BoltGeometryNode(nuid, nname, this, appGeom, false);
                addChild(bn);
            }
            return true;
        }

        public BoltApplicationProperties BoltAppProps
        {
            get
            {
                // Null if AppProps holds some other type.
                return AppProps as BoltApplicationProperties;
            }
            set
            {
                // Notifies with the previous value only when a different object is assigned.
                if (AppProps != value)
                {
                    var old = AppProps as BoltApplicationProperties;
                    AppProps = value;
                    RaisePropertyChanged("BoltAppProps", old, value, null);
                }
            }
        }
    }
}
