/*
 * Holds six repair parameters, namely four relative tolerances or sizes, a smooth hole-filling
 * flag and a hole continuity order, with change notification, defaults, copying and binary
 * serialization. Each property setter raises a change event carrying the old and new values only
 * when the value really changes. copyFrom and restoreDefaults go through those setters, while
 * fromSerialObject writes fields directly and so raises no events. The serialized layout puts the
 * flag and the integer first and the four doubles after, and whether the doubles are read depends
 * on the version stored in the document metadata.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A collection of settings that can be configured for repair operations
    /// </summary>
    public class GeometryRepairSettings : PropertyChangedRaiser, ISerialHierarchicalConvertible
    {
        private double _relativeSelfIntersectionTolerance;
        private double _relativeRemeshTolerance;
        private double _relativeRemeshEdgeLength;
        private double _relativeHoleDomainSizeUpperBound;
        private bool _fillHolesSmoothly;
        private int _holeParametricContinuity;

        /// <summary>
        /// Written into the document's version metadata on save; fromSerialObject reads the four
        /// doubles only when the stored version is at least 1.0.
        /// </summary>
        public const string GEOMETRY_REPAIR_SETTINGS_VERSION_LABEL = "GEOMETRY_REPAIR_SETTINGS_VERSION";
        public const double GEOMETRY_REPAIR_SETTINGS_VERSION = 1.0;

        /// <summary>
        /// Fields start at zero and false, so restoreDefaults raises a change event for each
        /// property it moves off those values.
        /// </summary>
        public GeometryRepairSettings()
        {
            restoreDefaults();
        }

        /// <summary>
        /// Copies through the property setters, so other must not be null; events fire for each
        /// value that differs from zero or false.
        /// </summary>
        public GeometryRepairSettings(GeometryRepairSettings other)
        {
            copyFrom(other);
        }

        public double RelativeSelfIntersectionTolerance
        {
            get { return _relativeSelfIntersectionTolerance; }
            set
            {
                // Doubles are compared exactly: any change, however small, stores the value and
                // raises the event, while assigning the same value does nothing.
                if (_relativeSelfIntersectionTolerance != value)
                {
                    double old = _relativeSelfIntersectionTolerance;
                    _relativeSelfIntersectionTolerance = value;
                    RaisePropertyChanged(nameof(RelativeSelfIntersectionTolerance), old, value);
                }
            }
        }

        public double RelativeRemeshTolerance
        {
            get { return _relativeRemeshTolerance; }
            set
            {
                if (_relativeRemeshTolerance != value)
                {
                    double old = _relativeRemeshTolerance;
                    _relativeRemeshTolerance = value;
                    RaisePropertyChanged(nameof(RelativeRemeshTolerance), old, value);
                }
            }
        }

        public double RelativeRemeshEdgeLength
        {
            get { return _relativeRemeshEdgeLength; }
            set
            {
                if (_relativeRemeshEdgeLength != value)
                {
                    double old = _relativeRemeshEdgeLength;
                    _relativeRemeshEdgeLength = value;
                    RaisePropertyChanged(nameof(RelativeRemeshEdgeLength), old, value);
                }
            }
        }

        public double RelativeHoleDomainSizeUpperBound
        {
            get { return _relativeHoleDomainSizeUpperBound; }
            set
            {
                if (_relativeHoleDomainSizeUpperBound != value)
                {
                    double old = _relativeHoleDomainSizeUpperBound;
                    _relativeHoleDomainSizeUpperBound = value;
                    RaisePropertyChanged(nameof(RelativeHoleDomainSizeUpperBound), old, value);
                }
            }
        }

        public bool FillHolesSmoothly
        {
            get { return _fillHolesSmoothly; }
            set
            {
                if (_fillHolesSmoothly != value)
                {
                    var old = _fillHolesSmoothly;
                    _fillHolesSmoothly = value;
                    RaisePropertyChanged(nameof(FillHolesSmoothly), old, value);
                }
            }
        }

        /// <summary>
        /// Any int is accepted; no range is enforced here.
        /// </summary>
        public int HoleParametricContinuity
        {
            get { return _holeParametricContinuity; }
            set
            {
                if (_holeParametricContinuity != value)
                {
                    var old = _holeParametricContinuity;
                    _holeParametricContinuity = value;
                    RaisePropertyChanged(nameof(HoleParametricContinuity), old, value);
                }
            }
        }

        /// <summary>
        /// Assigns through the setters, so listeners hear about each property that actually differs
        /// and nothing about properties already equal to other's.
        /// </summary>
        public virtual void copyFrom(GeometryRepairSettings other)
        {
            RelativeSelfIntersectionTolerance = other.RelativeSelfIntersectionTolerance;
            RelativeRemeshTolerance = other.RelativeRemeshTolerance;
            RelativeRemeshEdgeLength = other.RelativeRemeshEdgeLength;
            RelativeHoleDomainSizeUpperBound = other.RelativeHoleDomainSizeUpperBound;
            FillHolesSmoothly = other.FillHolesSmoothly;
            HoleParametricContinuity = other.HoleParametricContinuity;
        }

        /// <summary>
        /// Each assignment goes through its setter, so calling this on an instance already at
        /// defaults raises no events.
        /// </summary>
        public virtual void restoreDefaults()
        {
            RelativeSelfIntersectionTolerance = 1.0e-8;
            RelativeRemeshTolerance = 1.0e-4;
            RelativeRemeshEdgeLength = 0.125;
            RelativeHoleDomainSizeUpperBound = 0.5;
            FillHolesSmoothly = true;
            HoleParametricContinuity = 1;
        }

        /// <summary>
        /// Writes fields directly, bypassing the setters, so no change events are raised for loaded
        /// values.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // load in same order as written
            _fillHolesSmoothly = shObject.ReadBoolean();
            _holeParametricContinuity = shObject.ReadInt32();
            double shObjectVersion = shDoc.getVersionMetadata(GEOMETRY_REPAIR_SETTINGS_VERSION_LABEL);
            // For a stored version of 1.0 or higher the doubles are read; a lower version or NaN
            // fails this comparison, so those fields keep their earlier values, such as the
            // defaults of a freshly constructed instance.
            if (1.0 <= shObjectVersion)
            {
                _relativeSelfIntersectionTolerance = shObject.ReadDouble();
                _relativeRemeshTolerance = shObject.ReadDouble();
                _relativeRemeshEdgeLength = shObject.ReadDouble();
                _relativeHoleDomainSizeUpperBound = shObject.ReadDouble();
            }
        }

        public SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The version goes into the shared document metadata with three decimals, then values
            // are written in the exact order fromSerialObject reads them: bool, int, then the four
            // doubles.
            shDoc.addVersionMetadata(GEOMETRY_REPAIR_SETTINGS_VERSION_LABEL, GEOMETRY_REPAIR_SETTINGS_VERSION, "F3");
            shObject.Write(_fillHolesSmoothly);
            shObject.Write(_holeParametricContinuity);
            shObject.Write(_relativeSelfIntersectionTolerance);
            shObject.Write(_relativeRemeshTolerance);
            shObject.Write(_relativeRemeshEdgeLength);
            shObject.Write(_relativeHoleDomainSizeUpperBound);

            return shObject;
        }
    }
}
