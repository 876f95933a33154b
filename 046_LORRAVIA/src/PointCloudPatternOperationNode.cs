/*
 * Holds the pattern locations, their piece indices and the LineElementProperty for a point-cloud
 * pattern, and perform creates one PointCloudPatternGeometryNode child per applied geometry. The
 * children subscribe to this node's PropertyChanged, so UpdateLocationInfo, which raises
 * LocationInfo, makes them rebuild their lines.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class PointCloudPatternOperationNode : PropertyApplicatorNode
    {
        public LineElementProperty AppProps;
        protected List<devDept.Geometry.Point3D> _locations;
        protected Dictionary<int, int> _location_to_piece_index;

        public PointCloudPatternOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> pieces,
            List<devDept.Geometry.Point3D> locations, Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty,
            LineElementProperty props, BoundaryApplicationDuration duration, CAD3DGraph graph)
            : base(uid, name, geometryNodes, pieces, appliedProperty, duration, graph)
        {
            FileLabel = "PointCloudPatternOperationNode";
            AppProps = props;
            // This notice is raised before perform has created any children, so no child reacts to
            // it; each child reads the data in its own constructor instead.
            UpdateLocationInfo(locations, location_to_subEntityIdx);
        }

        /// <summary>
        /// Clears existing children first, so repeated calls replace nodes rather than add to them.
        /// Each new node gets a GUID uid and a name taken from the property name and made unique by
        /// the graph.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (System.Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, System.Collections.Generic.List<int>> g in AppliedGeometry)
            {
                // Create unque name

                string uid = System.Guid.NewGuid().ToString();
                string nameRequest = AppliedProperty.Name;
                string uniqueName = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, nameRequest);

                PointCloudPatternGeometryNode geomNode = new PointCloudPatternGeometryNode(uid, uniqueName, this, g, false);
                addChild(geomNode);
            }
            return true;
        }

        #region properties
        /// <summary>
        /// Returns a new list on each read, so callers cannot change the stored locations; returns
        /// null while none are set.
        /// </summary>
        public IReadOnlyList<devDept.Geometry.Point3D> Locations
        {
            get
            {
                if (_locations != null)
                    return new List<devDept.Geometry.Point3D>(_locations);
                return null;
            }
        }

        public IReadOnlyDictionary<int, int> LocationToPieceIndex
        {
            get
            {
                if (_location_to_piece_index != null)
                    return new Dictionary<int, int>(_location_to_piece_index);
                return null;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Single-location form: location 0 maps to piece index 0.
        /// </summary>
        public void UpdateLocationInfo(devDept.Geometry.Point3D location)
        {
            var list = new List<devDept.Geometry.Point3D>() { location };
            var idx = new Dictionary<int, int>();
            idx.Add(0, 0);

            UpdateLocationInfo(list, idx);
        }

        /// <summary>
        /// Stores both arguments by reference, without copying them.
        /// </summary>
        public void UpdateLocationInfo(List<devDept.Geometry.Point3D> locations, Dictionary<int, int> location_to_piece_index)
        {
            _locations = locations;
            _location_to_piece_index = location_to_piece_index;

            RaisePropertyChanged("LocationInfo");
        }
        #endregion
    }
}
