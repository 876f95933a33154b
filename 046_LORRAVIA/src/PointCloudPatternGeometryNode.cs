/*
 * Builds one straight line element per mapped pattern location: each location is a start point,
 * and the end point is the start plus the unit direction from GetDirection times
 * LineElementProperty.Length. The first constructor reads the locations, their piece indices and
 * the property from a PointCloudPatternOperationNode parent, generates the lines, and subscribes
 * to the parent's PropertyChanged, so a later LocationInfo notice regenerates them. The second
 * constructor takes ready-made lists instead. _start_locations, _end_locations and
 * _element_index_to_piece_index are filled together, so one index refers to the same element in
 * all three.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    public class PointCloudPatternGeometryNode : BoundaryApplicationGeometryNode, IDistributedEdges, IDistributedPoints
    {
        #region fields
        /// <summary>
        /// Prevents subscribing to the parent twice, which would regenerate the lines twice for
        /// each change.
        /// </summary>
        private bool _locationListenerAdded;
        #endregion

        protected List<Point3D> _start_locations;
        protected List<Point3D> _end_locations;
        protected List<int> _element_index_to_piece_index;

        #region constructors
        public PointCloudPatternGeometryNode(string uid, string name, PropertyApplicatorNode parent, System.Tuple<Entity, EntityLevel, System.Collections.Generic.List<int>> appliedGeometry, bool initializeLater)
            : base(uid, name, parent, appliedGeometry, false, initializeLater)
        {
            // Keeps only face, edge and vertex targets; any other level, ENTITY included, becomes
            // NONE, for which OnGeometryType reports "unexpected".
            if (AppliedOn != EntityLevel.FACE && AppliedOn != EntityLevel.EDGE && AppliedOn != EntityLevel.VERTEX)
            {
                AppliedOn = EntityLevel.NONE;
            }

            if (parent != null && parent is PointCloudPatternOperationNode)
            {
                PointCloudPatternOperationNode pcpon = parent as PointCloudPatternOperationNode;
                generate_start_and_end_locations(pcpon.Locations, pcpon.LocationToPieceIndex, pcpon.AppProps);
                AddLocationListener(pcpon);
            }
        }

        /// <summary>
        /// Stores the three lists as given, without copying, so later changes by the caller show up
        /// here. It then subscribes if parent is a PointCloudPatternOperationNode.
        /// </summary>
        public PointCloudPatternGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph,
            OperationNode parent, List<Point3D> startLocations, List<Point3D> endLocations, List<int> element_index_to_piece_index, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater, parent)
        {
            _start_locations = startLocations;
            _end_locations = endLocations;
            _element_index_to_piece_index = element_index_to_piece_index;
            AddLocationListener(parent);
        }
        #endregion

        private void AddLocationListener(CAD3DNode parent)
        {
            if (!_locationListenerAdded && parent != null && parent is PointCloudPatternOperationNode)
            {
                _locationListenerAdded = true;
                parent.PropertyChanged += on_location_information_changed;
            }
        }

        /// <summary>
        /// Subscribes through ParentOperation; does nothing if a listener was already added or if
        /// ParentOperation is not a PointCloudPatternOperationNode.
        /// </summary>
        public void AddLocationListener()
        {
            AddLocationListener(ParentOperation);
        }

        #region properties
        public IReadOnlyList<Point3D> StartLocations
        {
            get
            {
                return _start_locations;
            }
            // Each point is rebuilt from its coordinates, so later changes to the caller's Point3D
            // objects do not reach this node. Assigning null clears the list.
            set
            {
                List<Point3D> valueCopy = null;
                if (value != null)
                {
                    valueCopy = new List<Point3D>(value.Count);
                    foreach (var val in value)
                    {
                        valueCopy.Add(new Point3D(val.X, val.Y, val.Z)); // Clone() doesn't do a deep copy
                    }
                }
                _start_locations = valueCopy;
            }

        }

        public IReadOnlyList<Point3D> EndLocations
        {
            get
            {
                return _end_locations;
            }
            set
            {
                List<Point3D> valueCopy = null;
                if (value != null)
                {
                    valueCopy = new List<Point3D>(value.Count);
                    foreach (var val in value)
                    {
                        valueCopy.Add(new Point3D(val.X, val.Y, val.Z)); // Clone() doesn't do a deep copy
                    }
                }

                _end_locations = valueCopy;
            }

        }
        #endregion

        #region public methods
        /// <summary>
        /// StartLocations must not be null, or reading Count throws.
        /// </summary>
        public int getNumLocations()
        {
            return StartLocations.Count;
        }

        public string OnGeometryType()
        {
            if (AppliedOn == EntityLevel.FACE)
                return "face";
            if (AppliedOn == EntityLevel.EDGE)
                return "edge";
            if (AppliedOn == EntityLevel.VERTEX)
                return "vertex";
            if (AppliedOn == EntityLevel.ENTITY)
            {
                return "entity";
            }
            else
                return "unexpected";
        }

        /// <summary>
        /// Returns a unit direction for one location, or null when none can be formed. Without a
        /// property it returns (0,0,1), and NORMAL and RADIAL also keep (0,0,1) when the piece
        /// normal, the radial point or the location is missing. For example, VECTOR (3,0,4)
        /// normalizes to (0.6,0,0.8), and with FlipOrientation it becomes (-0.6,0,-0.8).
        /// </summary>
        public static Vector3D GetDirection(LineElementProperty prop, EntityPiece e, Point3D location)
        {
            Vector3D dir = new Vector3D(0, 0, 1);

            if (prop == null)
            {
                return dir;
            }

            switch (prop.Orientation)
            {
                case LineElementProperty.OrientationType.NORMAL:
                    {
                        var temp = e?.GetNormal();
                        if (temp != null)
                        {
                            dir = temp;
                        }
                        break;
                    }
                case LineElementProperty.OrientationType.TREND_PLUNGE:
                    {
                        // Converts the stored degrees to radians, so a trend of 90 becomes about
                        // 1.5708.
                        dir = LinearDirection.toVector(prop.Trend * (System.Math.PI / 180), prop.Plunge * (System.Math.PI / 180));
                        break;
                    }
                case LineElementProperty.OrientationType.RADIAL:
                    {
                        if (prop.RadialPoint != null && location != null)
                        {
                            // Vector from RadialPoint to the location, so lines point away from
                            // that point.
                            dir = new Vector3D(prop.RadialPoint, location);
                        }
                        break;
                    }
                case LineElementProperty.OrientationType.VECTOR:
                case LineElementProperty.OrientationType.LocalX:
                case LineElementProperty.OrientationType.LocalY:
                case LineElementProperty.OrientationType.LocalZ:
                    // Cloned so that Normalize and Negate below leave the stored vector unchanged.
                    // The Local options use the same stored vector with no further transform.
                    dir = (Vector3D)prop.vector.Clone();
                    break;
                default:
                    // An orientation outside the listed cases yields null, and the caller skips
                    // that location.
                    return null;
            }

            // A zero vector, such as the default (0,0,0) VECTOR or a location equal to the radial
            // point, cannot give a valid unit direction here, so null is returned.
            if (dir.IsZero)
            {
                return null;
            }
            dir.Normalize();

            if (prop.FlipOrientation)
            {
                dir.Negate();
            }

            return dir;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Rebuilds the three lists from the parent's data. It returns early and keeps the previous
        /// lists when any input is null, when the absolute value of Length is below 1e-6, or when
        /// the parent has no SubEntityPieces. A location is skipped if it is null, has no index,
        /// has an index outside pieces, maps to a null piece, or gets null from GetDirection, so
        /// the lists can end up shorter than locations. A negative Length passes the check and
        /// grows lines against the direction.
        /// </summary>
        protected virtual void generate_start_and_end_locations(IReadOnlyList<Point3D> locations, IReadOnlyDictionary<int, int> location_to_subEntityIdx, LineElementProperty prop)
        {
            if (locations == null || location_to_subEntityIdx == null || prop == null)
                return;

            if (System.Math.Abs(prop.Length) < 1e-6)
                return;

            var pns = ParentOperation as PropertyApplicatorNode;

            var pieces = pns?.SubEntityPieces;

            if (pieces == null)
            {
                return;
            }

            _start_locations = new List<Point3D>();
            _end_locations = new List<Point3D>();
            _element_index_to_piece_index = new List<int>();

            for (int i = 0; i < locations.Count; i++)
            {
                var point = locations[i];
                if (point == null)
                    continue;
                // The dictionary value is an index into the parent operation's SubEntityPieces;
                // for example, index 2 with only 2 pieces fails the bound, and the point is
                // skipped.
                if (location_to_subEntityIdx.TryGetValue(i, out var subEntityIndex) && 0 <= subEntityIndex && subEntityIndex < pieces.Count)
                {
                    var piece = pieces[subEntityIndex];
                    if (piece == null)
                        continue;
                    var direction = GetDirection(prop, piece, point);
                    if (direction == null)
                        continue;

                    // Adding to all three lists at the same step keeps their indices aligned.
                    _element_index_to_piece_index.Add(subEntityIndex);
                    _start_locations.Add(point);
                    _end_locations.Add(point + direction * prop.Length);
                }
            }
        }

        /// <summary>
        /// Reacts only to LocationInfo from a PointCloudPatternOperationNode. The notice it raises
        /// carries the old start list and the parent's new location list, which can be longer than
        /// the regenerated start list when points were skipped.
        /// </summary>
        protected virtual void on_location_information_changed(object sender, PropertyChangedEventArgs e)
        {
            if (sender != null && sender is PointCloudPatternOperationNode)
            {
                var pcpon = sender as PointCloudPatternOperationNode;
                if (e.PropertyName == "LocationInfo")
                {
                    var oldStartLocations = _start_locations;
                    generate_start_and_end_locations(pcpon.Locations, pcpon.LocationToPieceIndex, pcpon.AppProps);
                    RaisePropertyChanged("StartLocations", oldStartLocations, pcpon.Locations);
                }
            }
        }
        #endregion
    }
}
