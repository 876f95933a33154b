/*
 * Applies a property to selected geometry and, each time perform runs, rebuilds its children as
 * one PFPGeometryNode per applied geometry entry. Every child receives the same locations list,
 * location-to-sub-entity map and application properties that were given to the constructor. Child
 * names combine the applied property's name with "Pattern " or "Single ", depending on the
 * application properties, and are registered with the graph's name table under a fresh GUID.
 */
using CM2Util;

using System;
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA {
    public class PFPOperationNode : PropertyApplicatorNode {
        private List<Point3D> _locations;
        private Dictionary<int, int> _location_to_subEntityIdx;

        public PFPApplicationProperties PFPAppProps {
            get;
            set;
        }

        /// <summary>
        /// The locations list and index map are stored by reference, not copied, so later changes
        /// the caller makes to them are seen by this node and by every child it builds.
        /// </summary>
        public PFPOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> faces, List<Point3D> locations, Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty, PFPApplicationProperties pfpAppProps, BoundaryApplicationDuration duration, CAD3DGraph graph) : base(uid, name, geometryNodes, faces, appliedProperty, duration, graph) {
            FileLabel = typeof(PFPOperationNode).Name;
            PFPAppProps = pfpAppProps;
            _locations = locations;
            _location_to_subEntityIdx = location_to_subEntityIdx;
        }

        public override bool perform() {
            // Removing the old children first keeps repeated perform calls from piling up
            // duplicate geometry nodes.
            clearChildren();
            foreach (Tuple<Entity, EntityLevel, List<int>> item in AppliedGeometry) {
                string isPattern = PFPAppProps.IsPattern ? "Pattern " : "Single ";
                string uid = Guid.NewGuid().ToString();
                // Example: a property named "Bolt" applied as a pattern proposes "Bolt: Pattern "
                // with its trailing space; the name actually used is whatever AddOrMakeUniqueName
                // returns for the new uid.
                string proposedName = AppliedProperty.Name + ": " + isPattern;
                string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, proposedName);
                // Passes the shared _locations and _location_to_subEntityIdx instances themselves,
                // so all children of one perform call refer to the same collections.
                PFPGeometryNode pfpNode = new PFPGeometryNode(uid, name, this, item, _locations, _location_to_subEntityIdx, PFPAppProps, false);

                addChild(pfpNode);
            }
            // Returns true on every path; an empty AppliedGeometry simply leaves the node with no
            // children.
            return true;
        }

        /// <summary>
        /// Each access builds a new list and dictionary, so callers cannot change this node's
        /// collections through them, at the cost of one allocation per read.
        /// </summary>
        public IReadOnlyList<Point3D> Locations => new List<Point3D>(_locations);
        public IReadOnlyDictionary<int, int> LocationToPieceIndex => new Dictionary<int, int>(_location_to_subEntityIdx);
    }
}
