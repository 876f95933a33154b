/*
 * Describes how far a mesh should be simplified: a resolution level, whether a custom target is
 * absolute or relative, the two target values and a priority scheme, each with change
 * notification. getTargetTriangleCount turns these into a triangle count for a given source mesh.
 * The Fine and Coarse levels use fixed counts, and Custom uses the absolute or the relative value.
 * Copying and defaults go through the setters, while the serial read and write move the five
 * fields directly in one fixed order.
 */
using System;
using devDept.Eyeshot.Entities;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Curve = devDept.Eyeshot.Entities.Curve;
using Point = devDept.Eyeshot.Entities.Point;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A collection of settings for mesh simplification.
    /// </summary>
    public class GeometrySimplifySettings : PropertyChangedRaiser, ISerialHierarchicalConvertible
    {
        #region Specific parameters

        /// <summary>
        /// Fixed counts exposed as instance properties; the Fine count also serves as the default
        /// absolute target.
        /// </summary>
        public int TARGET_TRIANGLE_COUNT_ABSOLUTE_FINE
        {
            get { return 10000; }
        }

        public int TARGET_TRIANGLE_COUNT_ABSOLUTE_COARSE
        {
            get { return 5000; }
        }

        #endregion

        #region Members

        private SimplificationLevel _simplificationResolution;
        private SimplificationTargetCountSource _targetTriangleCountSpecification;
        private int _targetTriangleCountAbsolute;
        /// <summary>
        /// Fraction of the source triangle count, used only when the level is Custom and the
        /// specification is Relative.
        /// </summary>
        private double _targetTriangleCountRelative;
        private SimplificationScheme _simplificationPriority;

        public const string GEOMETRY_SIMPLIFY_SETTINGS_VERSION_LABEL = "GEOMETRY_SIMPLIFY_SETTINGS_VERSION";
        public const double GEOMETRY_SIMPLIFY_SETTINGS_VERSION = 1.0;

        #endregion

        public GeometrySimplifySettings()
        {
            restoreDefaults();
        }

        /// <summary>
        /// Fields hold their zero values until copyFrom runs; other must not be null.
        /// </summary>
        public GeometrySimplifySettings(GeometrySimplifySettings other)
        {
            copyFrom(other);
        }

        /// <summary>
        /// Selects the branch getTargetTriangleCount takes; only Custom makes the count
        /// specification and target values matter.
        /// </summary>
        public SimplificationLevel SimplificationResolution
        {
            get { return _simplificationResolution; }
            set
            {
                if (_simplificationResolution != value)
                {
                    var old = _simplificationResolution;
                    _simplificationResolution = value;
                    RaisePropertyChanged(nameof(SimplificationResolution), old, value);
                }
            }
        }

        public SimplificationTargetCountSource TargetTriangleCountSpecification
        {
            get { return _targetTriangleCountSpecification; }
            set
            {
                if (_targetTriangleCountSpecification != value)
                {
                    var old = _targetTriangleCountSpecification;
                    _targetTriangleCountSpecification = value;
                    RaisePropertyChanged(nameof(TargetTriangleCountSpecification), old, value);
                }
            }
        }

        /// <summary>
        /// No range check: zero or negative targets are stored as given and returned by
        /// getTargetTriangleCount for Custom with Absolute.
        /// </summary>
        public int TargetTriangleCountAbsolute
        {
            get { return _targetTriangleCountAbsolute; }
            set
            {
                if (_targetTriangleCountAbsolute != value)
                {
                    var old = _targetTriangleCountAbsolute;
                    _targetTriangleCountAbsolute = value;
                    RaisePropertyChanged(nameof(TargetTriangleCountAbsolute), old, value);
                }
            }
        }

        public double TargetTriangleCountRelative
        {
            get { return _targetTriangleCountRelative; }
            set
            {
                if (_targetTriangleCountRelative != value)
                {
                    var old = _targetTriangleCountRelative;
                    _targetTriangleCountRelative = value;
                    RaisePropertyChanged(nameof(TargetTriangleCountRelative), old, value);
                }
            }
        }

        /// <summary>
        /// Stored and serialized here but not used by getTargetTriangleCount.
        /// </summary>
        public SimplificationScheme SimplificationPriority
        {
            get { return _simplificationPriority; }
            set
            {
                if (_simplificationPriority != value)
                {
                    var old = _simplificationPriority;
                    _simplificationPriority = value;
                    RaisePropertyChanged(nameof(SimplificationPriority), old, value);
                }
            }
        }
        /// <summary>
        /// Assigns through the setters, so a change event is raised for each property that differs
        /// from other's.
        /// </summary>
        public virtual void copyFrom(GeometrySimplifySettings other)
        {
            SimplificationResolution = other.SimplificationResolution;
            TargetTriangleCountSpecification = other.TargetTriangleCountSpecification;
            TargetTriangleCountAbsolute = other.TargetTriangleCountAbsolute;
            TargetTriangleCountRelative = other.TargetTriangleCountRelative;
            SimplificationPriority = other.SimplificationPriority;
        }

        /// <summary>
        /// After this, getTargetTriangleCount returns 10000 for any source, because the Fine level
        /// ignores the custom values.
        /// </summary>
        public virtual void restoreDefaults()
        {
            SimplificationResolution = SimplificationLevel.Fine;
            TargetTriangleCountSpecification = SimplificationTargetCountSource.Absolute;
            TargetTriangleCountAbsolute = TARGET_TRIANGLE_COUNT_ABSOLUTE_FINE;
            TargetTriangleCountRelative = .5;
            SimplificationPriority = SimplificationScheme.Accurate;  // Accurate is the preferred selection
        }

        /// <summary>
        /// Returns the source count unchanged for None, for an unhandled level, or for Custom with
        /// an unhandled specification. Fine and Coarse give 10000 and 5000 whatever the source
        /// size. For Custom with Relative, 0.5 × 12345 = 6172.5, which Convert.ToInt32 rounds half
        /// to even, giving 6172; a product beyond int range throws OverflowException.
        /// </summary>
        public int getTargetTriangleCount(int sourceTriangleCount)
        {
            int result = sourceTriangleCount;
            switch (SimplificationResolution)
            {
                case SimplificationLevel.Fine:
                    result = TARGET_TRIANGLE_COUNT_ABSOLUTE_FINE;
                    break;
                case SimplificationLevel.Coarse:
                    result = TARGET_TRIANGLE_COUNT_ABSOLUTE_COARSE;
                    break;
                case SimplificationLevel.Custom:
                    switch (TargetTriangleCountSpecification)
                    {
                        case SimplificationTargetCountSource.Relative:
                            result = Convert.ToInt32(TargetTriangleCountRelative * sourceTriangleCount);
                            break;
                        case SimplificationTargetCountSource.Absolute:
                            result = TargetTriangleCountAbsolute;
                            break;
                    }
                    break;
                case SimplificationLevel.None:
                    break;
                    // default: use sourceTriangleCount in the case where settings are not properly implemented
            }

            return result;
        }

        /// <summary>
        /// Reads the five fields in the order toSerialObject writes them, without checking the
        /// version metadata and without raising change events.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            _simplificationResolution = shObject.ReadEnum<SimplificationLevel>();
            _targetTriangleCountSpecification = shObject.ReadEnum<SimplificationTargetCountSource>();
            _targetTriangleCountAbsolute = shObject.ReadInt32();
            _targetTriangleCountRelative = shObject.ReadDouble();
            _simplificationPriority = shObject.ReadEnum<SimplificationScheme>();
        }

        public SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Records the simplify version in the document metadata with three decimals; the write
            // order below must stay in step with fromSerialObject.
            shDoc.addVersionMetadata(GEOMETRY_SIMPLIFY_SETTINGS_VERSION_LABEL, GEOMETRY_SIMPLIFY_SETTINGS_VERSION, "F3");
            shObject.WriteEnum(_simplificationResolution);
            shObject.WriteEnum(_targetTriangleCountSpecification);
            shObject.Write(_targetTriangleCountAbsolute);
            shObject.Write(_targetTriangleCountRelative);
            shObject.WriteEnum(_simplificationPriority);

            return shObject;
        }
    }
}
