/*
 * Holds the settings for generating straight line segments (direction, length, pattern spacing,
 * row limits, ranges and guide paths), raises a change notice for each edited value, and reads and
 * writes them in a fixed binary order. PFPGeometryNode takes those settings and a list of seed
 * points, and for each point mapped to a sub-entity piece of its parent operation it records a
 * start point, an end point one Length along the chosen direction, and the piece index. The static
 * getPFPDirection picks the piece normal, a trend and plunge given in degrees, or a stored vector,
 * then normalizes it and can flip it. The three per-segment lists stay index aligned, so the
 * instance getPFPDirection can read any segment by its index.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using EntityOperators;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA;
using Mesh3DInterop;
using Dallatix;
using Dallatix.RTree;
using Newtonsoft.Json;

namespace LORRAVIA
{
    /// <summary>
    /// Besides its own fields, copies and serializes the axis fields _axis, _axisDirection,
    /// _axisTrend, _axisPlunge and _axisVector from the BeamAxis base.
    /// </summary>
    public class PFPApplicationProperties : BeamAxis, ISerialHierarchicalConvertible    {
        /// <summary>
        /// Selects how the static getPFPDirection picks a direction: the piece normal, trend and
        /// plunge in degrees, or orientationVector. The serializers store these integer values, so
        /// renumbering them changes the meaning of saved data.
        /// </summary>
        public enum OrientationType {
            [Description("Normal")]NORMAL = 0,
            [Description("Trend & Plunge")]TREND_PLUNGE = 1,
            [Description("Vector")] VECTOR = 2
        }
        private OrientationType _orientation;
        private bool _flipPileOrientation;
        private bool _autoRemoveInExcavated;
        private bool _isPattern;

        private double _orientationTrend;
        private double _orientationPlunge;
        /// <summary>
        /// Public and mutable: the OrientationVectorX/Y/Z setters change its components in place,
        /// while assigning the field itself raises no change notice.
        /// </summary>
        public Vector3D orientationVector;

        private double _length;

        private double _horizontalSpacing;
        private int _horizontal_rows;
        private bool _use_horizontal_rows;
        private double _verticalSpacing;
        private int _vertical_rows;
        private bool _use_vertical_rows;
            
        private double _horizontal_offset;
        private double _vertical_offset;

        /// <summary>
        /// Item1 is the minimum and Item2 the maximum, passed on as HorizontalMin/Max and
        /// VerticalMin/Max by ConvertToPatternSpecification. Neither range is written by
        /// toSerialObject or read back, so a loaded object keeps whatever ranges it had before
        /// loading.
        /// </summary>
        private Tuple<double, double> _horizontal_range;
        private Tuple<double, double> _vertical_range;

        /// <summary>
        /// A null path is serialized as a false flag with no vertices.
        /// </summary>
        private LinearPath _primary_path;
        private LinearPath _secondary_path;
        private bool _use_secondary;

        /// <summary>
        /// Defaults: normal orientation, length 5, unit spacing, row limits of 10 that are switched
        /// off, no secondary path, ranges from negative to positive infinity, and both paths null.
        /// </summary>
        public PFPApplicationProperties() {
            _orientation = OrientationType.NORMAL;
            _axis = AxisType.IMIN;
            _axisDirection = AxisDirectionType.NORMAL;
            _flipPileOrientation = false;
            _autoRemoveInExcavated = false;
            _isPattern = false;

            _orientationTrend = 0;
            _orientationPlunge = 0;
            orientationVector = new Vector3D(0, 0, 0);

            _axisTrend = 0;
            _axisPlunge = 0;
            _axisVector = new Vector3D(0, 0, 0);

            _length = 5;

            _horizontalSpacing = 1;
            _use_horizontal_rows = false;
            _horizontal_rows = 10;
            _horizontal_offset = 0;

            _verticalSpacing = 1;
            _use_vertical_rows = false;
            _vertical_rows = 10;
            _vertical_offset = 0;

            _use_secondary = false;

            _horizontal_range = new Tuple<double, double>(double.NegativeInfinity, double.PositiveInfinity);
            _vertical_range = new Tuple<double, double>(double.NegativeInfinity, double.PositiveInfinity);
        }

        /// <summary>
        /// Sets nothing before copying, so with a null source every field keeps its CLR default
        /// (zero, false, null vectors, ranges and paths) rather than the default constructor's
        /// values.
        /// </summary>
        public PFPApplicationProperties(PFPApplicationProperties other) {
            SetProperties(other);
        }

        /// <summary>
        /// Takes every setting of other; a null source changes nothing.
        /// </summary>
        public void SetProperties(PFPApplicationProperties other) {
            if (other != null) {
            _orientation = other.Orientation;
            _axis = other.Axis;
            _axisDirection = other.AxisDirection;
            _flipPileOrientation = other.FlipPileOrientation;
            _autoRemoveInExcavated = other.AutoRemoveInExcavated;
            _isPattern = other.IsPattern;

            _orientationTrend = other.OrientationTrend;
            _orientationPlunge = other.OrientationPlunge;
            // Vectors are copied into new instances and paths are cloned, so later edits to the
            // source's vectors or paths do not reach this object; the range tuples are the same
            // instances, and a Tuple's items cannot be changed.
            orientationVector = new Vector3D(other.orientationVector.X, other.orientationVector.Y, other.orientationVector.Z);

            _axisTrend = other.AxisTrend;
            _axisPlunge = other.AxisPlunge;
            _axisVector = new Vector3D(other._axisVector.X, other._axisVector.Y, other._axisVector.Z);


            _length = other.Length;

            _horizontalSpacing = other.HorizontalSpacing;
            _use_horizontal_rows = other.UseHorizontalRows;
            _horizontal_rows = other.HorizontalRows;

            _horizontal_offset = other.HorizontalOffset;

            _verticalSpacing = other.VerticalSpacing;
            _use_vertical_rows = other.UseVerticalRows;
            _vertical_rows = other.VerticalRows;

            _vertical_offset = other.VerticalOffset;

            _horizontal_range = other.HorizontalRange;
            _vertical_range = other.VerticalRange;

            _primary_path = (other.PrimaryPath != null) ? (LinearPath)other.PrimaryPath.Clone() : null;
            _use_secondary = other.UseSecondary;
            _secondary_path = (other.SecondaryPath != null) ? (LinearPath)other.SecondaryPath.Clone() : null;

            // Fields are assigned directly and bypass the setters, so this single notice under the
            // name PFPAppProps is the only change notice raised.
            RaisePropertyChanged("PFPAppProps");
            }
        }

        public OrientationType Orientation {
            get { return _orientation; }
            set {
                if (_orientation != value) {
                    OrientationType oldVal = _orientation;
                    _orientation = value;
                    RaisePropertyChanged("Orientation", oldVal, value);
                }
            }
        }

        /// <summary>
        /// A row count becomes int.MaxValue when its Use flag is off, so with the defaults
        /// HorizontalRows is int.MaxValue rather than the stored 10. Spacing, offsets, the
        /// secondary flag and both ranges pass through unchanged; the paths are not part of the
        /// result.
        /// </summary>
        public PatternSpecification ConvertToPatternSpecification() {
            return new PatternSpecification {
                HorizontalSpacing = _horizontalSpacing,
                VerticalSpacing = _verticalSpacing,
                HorizontalOffset = _horizontal_offset,
                VerticalOffset = _vertical_offset,
                HorizontalRows = (_use_horizontal_rows) ? _horizontal_rows : int.MaxValue,
                VerticalRows = (_use_vertical_rows) ? _vertical_rows : int.MaxValue,
                UseSecondary = _use_secondary,
                HorizontalMin = _horizontal_range.Item1,
                HorizontalMax = _horizontal_range.Item2,
                VerticalMin = _vertical_range.Item1,
                VerticalMax = _vertical_range.Item2
            };
        }
        /// <summary>
        /// The change is raised under the name FlipOrientation, not the property's own name, so
        /// listeners must match that string.
        /// </summary>
        public bool FlipPileOrientation {
            get { return _flipPileOrientation; }
            set {
                if (_flipPileOrientation != value) {
                    bool oldVal = _flipPileOrientation;
                    _flipPileOrientation = value;
                    RaisePropertyChanged("FlipOrientation", oldVal, value);
                }
            }
        }

        public bool AutoRemoveInExcavated {
            get { return _autoRemoveInExcavated; }
            set {
                if (_autoRemoveInExcavated != value) {
                    bool oldVal = _autoRemoveInExcavated;
                    _autoRemoveInExcavated = value;
                    RaisePropertyChanged("AutoRemoveInExcavated", oldVal, value);
                }
            }
        }

        public bool IsPattern {
            get { return _isPattern; }
            set {
                if (_isPattern != value) {
                    bool oldVal = _isPattern;
                    _isPattern = value;
                    RaisePropertyChanged("IsPattern", oldVal, value);
                }
            }
        }

        public double OrientationTrend {
            get { return _orientationTrend; }
            set {
                if (_orientationTrend != value) {
                    double oldVal = _orientationTrend;
                    _orientationTrend = value;
                    RaisePropertyChanged("OrientationTrend", oldVal, value);
                }
            }
        }
        public double OrientationPlunge {
            get { return _orientationPlunge; }
            set {
                if (_orientationPlunge != value) {
                    double oldVal = _orientationPlunge;
                    _orientationPlunge = value;
                    RaisePropertyChanged("OrientationPlunge", oldVal, value);
                }
            }
        }
        /// <summary>
        /// The static getPFPDirection reads orientationVector only in the VECTOR case, where an
        /// all-zero vector makes it return null.
        /// </summary>
        public double OrientationVectorX {
            get { return orientationVector.X; }
            set {
                if (orientationVector.X != value) {
                    double oldVal = orientationVector.X;
                    orientationVector.X = value;
                    RaisePropertyChanged("OrientationVectorX", oldVal, value);
                }
            }
        }
        public double OrientationVectorY {
            get { return orientationVector.Y; }
            set {
                if (orientationVector.Y != value) {
                    double oldVal = orientationVector.Y;
                    orientationVector.Y = value;
                    RaisePropertyChanged("OrientationVectorY", oldVal, value);
                }
            }
        }
        public double OrientationVectorZ {
            get { return orientationVector.Z; }
            set {
                if (orientationVector.Z != value) {
                    double oldVal = orientationVector.Z;
                    orientationVector.Z = value;
                    RaisePropertyChanged("OrientationVectorZ", oldVal, value);
                }
            }
        }
        /// <summary>
        /// generate_start_and_end_locations builds nothing when the magnitude is below 1e-6, and a
        /// negative value puts each end point behind its start.
        /// </summary>
        public double Length {
            get { return _length; }
            set {
                if (_length != value) {
                    double oldVal = _length;
                    _length = value;
                    RaisePropertyChanged("Length", oldVal, value);
                }
            }
        }
        public double HorizontalSpacing {
            get { return _horizontalSpacing; }
            set {
                if (_horizontalSpacing != value) {
                    double oldVal = _horizontalSpacing;
                    _horizontalSpacing = value;
                    RaisePropertyChanged("HorizontalSpacing", oldVal, value);
                }
            }
        }
        public int HorizontalRows {
            get { return _horizontal_rows; }
            set {
                if (_horizontal_rows != value) {
                    int oldVal = _horizontal_rows;
                    _horizontal_rows = value;
                    RaisePropertyChanged("HorizontalRows", oldVal, value);
                }
            }
        }
        public bool UseHorizontalRows {
            get { return _use_horizontal_rows; }
            set {
                bool oldVal = _use_horizontal_rows;
                if (_use_horizontal_rows != value) {
                    _use_horizontal_rows = value;
                    RaisePropertyChanged("UseHorizontalRows", oldVal, value);
                }
            }
        }
        public double VerticalSpacing {
            get { return _verticalSpacing; }
            set {
                if (_verticalSpacing != value) {
                    double oldVal = _verticalSpacing;
                    _verticalSpacing = value;
                    RaisePropertyChanged("VerticalSpacing", oldVal, value);
                }
            }
        }
        public int VerticalRows {
            get { return _vertical_rows; }
            set {
                if (_vertical_rows != value) {
                    int oldVal = _vertical_rows;
                    _vertical_rows = value;
                    RaisePropertyChanged("VerticalRows", oldVal, value);
                }
            }
        }
        public bool UseVerticalRows {
            get { return _use_vertical_rows; }
            set {
                bool oldVal = _use_vertical_rows;
                if (_use_vertical_rows != value) {
                    _use_vertical_rows = value;
                    RaisePropertyChanged("UseVerticalRows", oldVal, value);
                }
            }
        }
        public double HorizontalOffset {
            get { return _horizontal_offset; }
            set {
                if (_horizontal_offset != value) {
                    double oldVal = _horizontal_offset;
                    _horizontal_offset = value;
                    RaisePropertyChanged("HorizontalOffset", oldVal, value);
                }
            }
        }
        public double VerticalOffset {
            get { return _vertical_offset; }
            set {
                if (_vertical_offset != value) {
                    double oldVal = _vertical_offset;
                    _vertical_offset = value;
                    RaisePropertyChanged("VerticalOffset", oldVal, value);
                }
            }
        }
        /// <summary>
        /// Tuple does not overload !=, so assigning a new Tuple with the same items still raises a
        /// change notice.
        /// </summary>
        public Tuple<double, double> HorizontalRange {
            get { return _horizontal_range; }
            set {
                if (_horizontal_range != value) {
                    Tuple<double,double> oldVal = _horizontal_range;
                    _horizontal_range = value;
                    RaisePropertyChanged("HorizontalRange", oldVal, value);
                }
            }
        }
        public Tuple<double, double> VerticalRange {
            get { return _vertical_range; }
            set {
                if (_vertical_range != value) {
                    Tuple<double, double> oldVal = _vertical_range;
                    _vertical_range = value;
                    RaisePropertyChanged("VerticalRange", oldVal, value);
                }
            }
        }
        /// <summary>
        /// Stores the given path as is, while SetProperties stores a clone.
        /// </summary>
        public LinearPath PrimaryPath {
            get { return _primary_path; }
            set {
                LinearPath oldVal = _primary_path;
                if (_primary_path != value) {
                    _primary_path = value;
                    RaisePropertyChanged("PrimaryPath", oldVal, value);
                }
            }
        }
        public LinearPath SecondaryPath {
            get { return _secondary_path; }
            set {
                LinearPath oldVal = _secondary_path;
                if (_secondary_path != value) {
                    _secondary_path = value;
                    RaisePropertyChanged("SecondaryPath", oldVal, value);
                }
            }
        }
        public bool UseSecondary {
            get { return _use_secondary; }
            set {
                bool oldVal = _use_secondary;
                if (_use_secondary != value) {
                    _use_secondary = value;
                    RaisePropertyChanged("UseSecondary", oldVal, value);
                }
            }
        }



        /// <summary>
        /// Writes the fields in a fixed order that the first fromSerialObject overload reads back
        /// one for one, so any change to the sequence must be made in both. The two vectors and all
        /// path vertices go through shDoc rather than shObject.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            shObject.Write((int)_orientation);

            shObject.Write((int)_axis);
            shObject.Write((int)_axisDirection);
            shObject.Write(_flipPileOrientation);
            shObject.Write(_autoRemoveInExcavated);
            shObject.Write(_isPattern);

            shObject.Write(_orientationTrend);
            shObject.Write(_orientationPlunge);
            shDoc.vectorToBinary (orientationVector);

            shObject.Write(_axisTrend);
            shObject.Write(_axisPlunge);
            shDoc.vectorToBinary (_axisVector);

            shObject.Write(_length);

            shObject.Write(_horizontalSpacing);
            shObject.Write(_verticalSpacing);

            shObject.Write(_horizontal_offset);
            shObject.Write(_vertical_offset);

            // Each path is a presence flag followed, only when present, by the vertex count and
            // the vertices.
            bool is_primary_valid = _primary_path != null;
            shObject.Write(is_primary_valid);
            if (is_primary_valid) {
                shObject.Write(_primary_path.Vertices.Length);
                foreach (Point3D p in _primary_path.Vertices) {
                    shDoc.pointToBinary(p);
                }
            }

            bool is_secondary_valid = _secondary_path != null;
            shObject.Write(is_secondary_valid);
            if (is_secondary_valid) {
                shObject.Write(_secondary_path.Vertices.Length);
                foreach (Point3D p in _secondary_path.Vertices) {
                    shDoc.pointToBinary(p);
                }
            }

            // The secondary flag and the row settings come last, after the paths, matching the
            // newest layout that the BinaryReader overload reads.
            shObject.Write(_use_secondary);
            shObject.Write(_use_horizontal_rows);
            shObject.Write(_horizontal_rows);
            shObject.Write(_use_vertical_rows);
            shObject.Write(_vertical_rows);

            return shObject;
        }

        /// <summary>
        /// Reads exactly the sequence toSerialObject writes, assigning fields directly, so no
        /// change notices are raised. A path whose flag is false is left as it was, not set to
        /// null.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            _orientation = (OrientationType)shObject.ReadInt32();

            _axis = (AxisType)shObject.ReadInt32();
            _axisDirection = (AxisDirectionType)shObject.ReadInt32();
            _flipPileOrientation = shObject.ReadBoolean();
            _autoRemoveInExcavated = shObject.ReadBoolean();
            _isPattern = shObject.ReadBoolean();

            _orientationTrend = shObject.ReadDouble();
            _orientationPlunge = shObject.ReadDouble();
            orientationVector = shDoc.vector3DFromBinary();

            _axisTrend = shObject.ReadDouble();
            _axisPlunge = shObject.ReadDouble();
            _axisVector = shDoc.vector3DFromBinary();

            _length = shObject.ReadDouble();

            _horizontalSpacing = shObject.ReadDouble();
            _verticalSpacing = shObject.ReadDouble();

            _horizontal_offset = shObject.ReadDouble();
            _vertical_offset = shObject.ReadDouble();

            if (shObject.ReadBoolean()) {
                int numPoints = shObject.ReadInt32();
                List<Point3D> path_points = new List<Point3D>();
                for (int iPoint = 0; iPoint < numPoints; iPoint++) {
                    Point3D p = shDoc.pointFromBinary();
                    path_points.Add(p);
                }
                _primary_path = new LinearPath(path_points);
            }

            if (shObject.ReadBoolean()) {
                int numPoints = shObject.ReadInt32();
                List<Point3D> path_points = new List<Point3D>();
                for (int iPoint = 0; iPoint < numPoints; iPoint++) {
                    Point3D p = shDoc.pointFromBinary();
                    path_points.Add(p);
                }
                _secondary_path = new LinearPath(path_points);
            }

            _use_secondary = shObject.ReadBoolean();
            _use_horizontal_rows = shObject.ReadBoolean();
            _horizontal_rows = shObject.ReadInt32();
            _use_vertical_rows = shObject.ReadBoolean();
            _vertical_rows = shObject.ReadInt32();
        }

        /// <summary>
        /// Format thresholds for the BinaryReader overload: data older than PATTERN_PATH_IO_UPDATE
        /// has no paths, and data older than PATTERN_ROWS_IO_UPDATE has an extra boolean after the
        /// length and no secondary or row fields.
        /// </summary>
        private const double PATTERN_PATH_IO_UPDATE = 1.003;
        private const double PATTERN_ROWS_IO_UPDATE = 2.005;

        /// <summary>
        /// Reads the older stream layouts selected by version; idToObjectMap is not used here.
        /// Fields that the given version lacks keep their current values.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap) {
            _orientation = (OrientationType)reader.ReadInt32();

            _axis = (AxisType)reader.ReadInt32();
            _axisDirection = (AxisDirectionType)reader.ReadInt32();
            _flipPileOrientation = reader.ReadBoolean();
            _autoRemoveInExcavated = reader.ReadBoolean();
            _isPattern = reader.ReadBoolean();

            _orientationTrend = reader.ReadDouble();
            _orientationPlunge = reader.ReadDouble();
            orientationVector = reader.vector3DFromBinary();

            _axisTrend = reader.ReadDouble();
            _axisPlunge = reader.ReadDouble();
            _axisVector = reader.vector3DFromBinary();

            _length = reader.ReadDouble();

            // Versions below 2.005 stored one more boolean after the length; it is read and
            // dropped so the following doubles line up.
            if (version < PATTERN_ROWS_IO_UPDATE) {
                reader.ReadBoolean();
            }

            _horizontalSpacing = reader.ReadDouble();
            _verticalSpacing = reader.ReadDouble();

            _horizontal_offset = reader.ReadDouble();
            _vertical_offset = reader.ReadDouble();

            

            // Below 1.003 the stream ends after the offsets, so paths, the secondary flag and the
            // row settings keep their current values; version 1.0, for example, returns here.
            if (version < PATTERN_PATH_IO_UPDATE) {
                return;
            }

            if (reader.ReadBoolean()) {
                int numPoints = reader.ReadInt32();
                List<Point3D> path_points = new List<Point3D>();
                for (int iPoint = 0; iPoint < numPoints; iPoint++) {
                    Point3D p = reader.pointFromBinary();
                    path_points.Add(p);
                }
                _primary_path = new LinearPath(path_points);
            }

            bool read_secondary = reader.ReadBoolean();
            if (read_secondary) {
                int numPoints = reader.ReadInt32();
                List<Point3D> path_points = new List<Point3D>();
                for (int iPoint = 0; iPoint < numPoints; iPoint++) {
                    Point3D p = reader.pointFromBinary();
                    path_points.Add(p);
                }
                _secondary_path = new LinearPath(path_points);
            }

            // From 1.003 up to 2.005 no separate flag exists, so the secondary path counts as in
            // use exactly when one was stored; version 2.0 with a stored secondary path sets
            // _use_secondary to true.
            if (version < PATTERN_ROWS_IO_UPDATE) {
                _use_secondary = read_secondary;
                return;
            }

            _use_secondary = reader.ReadBoolean();
            _use_horizontal_rows = reader.ReadBoolean();
            _horizontal_rows = reader.ReadInt32();
            _use_vertical_rows = reader.ReadBoolean();
            _vertical_rows = reader.ReadInt32();
        }
    }

    /// <summary>
    /// Holds one set of PFPApplicationProperties and the per-segment start points, end points and
    /// piece indices built from them.
    /// </summary>
    public class PFPGeometryNode : BoundaryApplicationGeometryNode {
        
        /// <summary>
        /// AppliedOn is narrowed to face, edge or vertex, otherwise NONE. PFPAppProps must be set
        /// before generate_start_and_end_locations runs, because generation returns early without
        /// it; it also needs SubEntityPieces from ParentOperation, and without them the three lists
        /// stay unset.
        /// </summary>
        public PFPGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> geometry, List<Point3D> locations, Dictionary<int, int> location_to_subEntityIdx, PFPApplicationProperties pfpAppProps, bool initializeLater) :
            base(uid, name, parent, geometry, false, initializeLater) {
            FileLabel = "PFPGeometryNode";
            if (AppliedOn != EntityLevel.FACE &&
                AppliedOn != EntityLevel.EDGE &&
                AppliedOn != EntityLevel.VERTEX) {
                AppliedOn = EntityLevel.NONE;
            }
            PFPAppProps = pfpAppProps;
            Role = CAD3DGraph.PILE_ROLE;
            generate_start_and_end_locations(locations, location_to_subEntityIdx);
        }
        /// <summary>
        /// Takes already computed start and end lists and the piece mapping as given, without
        /// regenerating them or checking their lengths; AppliedOn is not narrowed here.
        /// </summary>
        public PFPGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx,
            LabelModel label, CAD3DGraph graph, OperationNode parent, PFPApplicationProperties pfpAppProps, List<Point3D> startLocations, List<Point3D> endLocations,
            List<int> pfpToFace, bool initializeLater) :
                base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater, parent) {
            FileLabel = "PFPGeometryNode";
            PFPAppProps = pfpAppProps;
            StartLocations = startLocations;
            EndLocations = endLocations;
            PFPIndexToPieceIndex = pfpToFace;
            Role = CAD3DGraph.PILE_ROLE;
        }

        public PFPData PFPProperty {
            get {
                // Null when the parent operation is not a PFPOperationNode or its AppliedProperty
                // is not PFPData.
                return (ParentOperation as PFPOperationNode)?.AppliedProperty as PFPData;
            }
        }

        public BoundaryApplicationDuration Duration {
            get {
                // Null unless the parent operation is a PropertyApplicatorNode.
                return (ParentOperation as PropertyApplicatorNode)?.Duration;
            }
        }

        private PFPApplicationProperties _pfpAppProps;
        public PFPApplicationProperties PFPAppProps {
            get { return _pfpAppProps; }
            set {
                // Replacing the settings raises a notice but does not rebuild the segments;
                // UpdatePFPs does that.
                if (_pfpAppProps != value) {
                    PFPApplicationProperties oldVal = _pfpAppProps;
                    _pfpAppProps = value;
                    RaisePropertyChanged("PFPAppProps", oldVal, value);
                }
            }
        }

        public List<Point3D> StartLocations { get; set; }
        public List<Point3D> EndLocations { get; set; }

        /// <summary>
        /// Counts start locations, which equals the number of end locations and piece indices
        /// whenever generate_start_and_end_locations built them.
        /// </summary>
        public int getNumLocations() {
            return StartLocations.Count;
        }

        /// <summary>
        /// Rebuilds the lists from new locations; if generation returns early, the old lists
        /// remain. The notice carries the input list as its new value, which may include locations
        /// that generation skipped.
        /// </summary>
        public void UpdatePFPs(List<Point3D> locations, Dictionary<int, int> point_to_entity_piece) {
            var oldVal = StartLocations;
            generate_start_and_end_locations(locations, point_to_entity_piece);
            RaisePropertyChanged("StartLocations", oldVal, locations);
        }

        /// <summary>
        /// Entry i is the index into the parent's SubEntityPieces of the piece that produced
        /// segment i.
        /// </summary>
        public List<int> PFPIndexToPieceIndex { get; set; }

        /// <summary>
        /// Returns the unit direction from start to end of one segment, or null when the lists are
        /// missing, differ in length, or the index is out of range. For start (1,2,0) and end
        /// (1,2,5) the result is (0,0,1).
        /// </summary>
        public Vector3D getPFPDirection(int indexIntoPattern) {

            Vector3D d = null;
            if (StartLocations != null && EndLocations != null &&
                StartLocations.Count == EndLocations.Count &&
                0 <= indexIntoPattern && indexIntoPattern < StartLocations.Count) {
                d = new Vector3D(StartLocations[indexIntoPattern], EndLocations[indexIntoPattern]);

                // The threshold is double machine epsilon; a direction whose squared length does
                // not exceed it is returned unnormalized.
                if (2.220446049250313e-16 < d.LengthSquared) {
                    d.Normalize();
                }
            }
            return d;
        }

        /// <summary>
        /// With null settings the result is +Z. NORMAL uses the piece's normal and keeps +Z when
        /// the piece or its normal is null; TREND_PLUNGE converts degrees to radians, so trend 90
        /// and plunge 30 become π/2 and π/6; VECTOR copies orientationVector. Any other orientation
        /// returns null.
        /// </summary>
        public static Vector3D getPFPDirection(PFPApplicationProperties pfpAppProps, EntityPiece e) {
            Vector3D d = new Vector3D(0, 0, 1);
            if (pfpAppProps == null)
                return d;

            switch (pfpAppProps.Orientation) {
                case PFPApplicationProperties.OrientationType.NORMAL:
                Vector3D c = e?.GetNormal();
                    if (c != null)
                        d = c;
                    break;
                case PFPApplicationProperties.OrientationType.TREND_PLUNGE:
                    d = LinearDirection.toVector(pfpAppProps.OrientationTrend * Math.PI / 180.0, pfpAppProps.OrientationPlunge * Math.PI / 180.0);
                    break;
                case PFPApplicationProperties.OrientationType.VECTOR:
                    d = (Vector3D)pfpAppProps.orientationVector?.Clone();
                    if (d.LengthSquared == 0)
                        return null;
                    break;
                default:
                    return null;
            }

            // A zero VECTOR orientation, such as the default (0,0,0), returned null above, so the
            // caller skips the pile.
            d.Normalize();

            // Flipping comes after normalizing, so a flipped result keeps unit length; the +Z
            // returned early for null settings is never flipped.
            if (pfpAppProps.FlipPileOrientation) {
                d.Negate();
            }

            return d;
        }

        /// <summary>
        /// NONE and any level not listed give the label unexpected.
        /// </summary>
        public string OnGeometryType() {
            if (AppliedOn == EntityLevel.FACE) {
                return "face";
            } else if (AppliedOn == EntityLevel.EDGE) {
                return "edge";
            } else if (AppliedOn == EntityLevel.VERTEX) {
                return "vertex";
            } else if (AppliedOn == EntityLevel.ENTITY) {
                return "entity";
            } else {
                return "unexpected";
            }
        }

        /// <summary>
        /// Fills StartLocations, EndLocations and PFPIndexToPieceIndex in step, so all three keep
        /// equal length and index i of each refers to the same segment. Returns without touching
        /// the lists when an input or the settings are null, the length is near zero, or the parent
        /// has no piece list.
        /// </summary>
        private void generate_start_and_end_locations(List<Point3D> locations, Dictionary<int, int> location_to_subEntityIdx) {
            if (locations == null || location_to_subEntityIdx == null || PFPAppProps == null) {
                return;
            }

            if (Math.Abs(PFPAppProps.Length) < 1e-6) {
                return;
            }

            var piece_list = (ParentOperation as PropertyApplicatorNode)?.SubEntityPieces;

            if (piece_list == null) {
                return;
            }
            
            // Fresh lists replace the old ones, so once past the guards a call never appends to
            // earlier results.
            StartLocations = new List<Point3D>();
            EndLocations = new List<Point3D>();
            PFPIndexToPieceIndex = new List<int>();


            // Dictionary keys are indexes into locations. A location is skipped when it is null,
            // unmapped, mapped out of range, its piece is null, or its direction is null, so
            // output index i can differ from input index i.
            for (int i = 0; i < locations.Count; i++) {
                var l = locations[i];
                if (l == null) {
                    continue;
                }

                int subEntity_index;

                if (!location_to_subEntityIdx.TryGetValue(i, out subEntity_index) ||
                    subEntity_index < 0 ||
                    subEntity_index >= piece_list.Count) {
                    continue;
                }

                EntityPiece piece = piece_list[subEntity_index];
                if (piece == null) {
                    continue;
                }

                Vector3D d = getPFPDirection(PFPAppProps, piece);
                if (d == null) {
                    continue;
                }

                PFPIndexToPieceIndex.Add(subEntity_index);

                StartLocations.Add(l);
                // Location (1,2,0) mapped to piece 2, with direction (0,0,1) and Length 5, gives
                // start (1,2,0), end (1,2,5) and piece index 2.
                EndLocations.Add(l + d * PFPAppProps.Length);
                
            }
        }
    }
}
