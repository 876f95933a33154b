using devDept.Geometry;
using devDept.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /// <summary>
    /// Beam axis settings plus the pattern layout (offset and horizontal and vertical spacing) used
    /// when a beam is applied.
    /// </summary>
    public class BeamApplicationProperties: BeamAxis //abstracting bolt axis from beam operation
    {

        //attributes
        private bool _isPattern;
        private bool _patternOffset;
        private double _horizontalSpacing;
        private double _verticalSpacing; 

        //accessors
        public bool IsPattern
        {
            get
            {
                return _isPattern;
            }
            set
            {
                if (_isPattern != value)
                {
                    bool oldIsPattern = _isPattern;
                    _isPattern = value;
                    RaisePropertyChanged("IsPattern", oldIsPattern, value);
                }
            }
        }

        public bool PatternOffset
        {
            get
            {
                return _patternOffset;
            }
            set
            {
                if (_patternOffset != value)
                {
                    bool oldPatternOffset = _patternOffset;
                    _patternOffset = value;
                    RaisePropertyChanged("PatternOffset", oldPatternOffset, value);
                }
            }
        }

        public double HorizontalSpacing
        {
            get
            {
                return _horizontalSpacing;
            }
            set
            {
                if (_horizontalSpacing != value)
                {
                    double oldHorizontalSpacing = _horizontalSpacing;
                    _horizontalSpacing = value;
                    RaisePropertyChanged("HorizontalSpacing", oldHorizontalSpacing, value);
                }
            }
        }

        public double VerticalSpacing
        {
            get
            {
                return _verticalSpacing;
            }
            set
            {
                if (_verticalSpacing != value)
                {
                    double oldVerticalSpacing = _verticalSpacing;
                    _verticalSpacing = value;
                    RaisePropertyChanged("VerticalSpacing", oldVerticalSpacing, value);
                }
            }
        }

        /// <summary>
        /// Defaults: IMIN axis along the surface normal, zero trend, plunge and vector, no pattern,
        /// spacing 1.
        /// </summary>
        public BeamApplicationProperties()
        {
            _axis = AxisType.IMIN;
            _axisDirection = AxisDirectionType.NORMAL;
            _axisTrend = 0;
            _axisPlunge = 0;
            _axisVector = new Vector3D(0, 0, 0);
            _isPattern = false;
            _patternOffset = false;
            _horizontalSpacing = 1;
            _verticalSpacing = 1;
        }

        /// <summary>
        /// The vector is copied component by component, so the two instances never share one
        /// Vector3D. The argument must not be null.
        /// </summary>
        public BeamApplicationProperties(BeamApplicationProperties other)
        {
            _axis = other.Axis;
            _axisDirection = other.AxisDirection;
            _axisTrend = other.AxisTrend;
            _axisPlunge = other.AxisPlunge;
            _axisVector = new Vector3D(other._axisVector.X, other._axisVector.Y, other._axisVector.Z);
            _isPattern = other.IsPattern;
            _patternOffset = other.PatternOffset;
            _horizontalSpacing = other.HorizontalSpacing;
            _verticalSpacing = other.VerticalSpacing;
        }

        /// <summary>
        /// Store the attributes of an instance of this class into a SerialHierarchicalObject.
        /// </summary>
        /// <param name="shObject">
        /// The SerialHierarchicalObject in which the attributes are stored.
        /// </param>
        /// <param name="shDoc">
        /// The project file in which shObject exist.
        /// </param>
        /// <returns>
        /// Returns the same shObject but now each of its
        /// attributes has a value of the field whose value
        /// it is supposed to keep.
        /// </returns>
        public SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The write order here must match the read order in both fromSerialObject overloads
            // exactly.
            shObject.Write((int)_axis);
            shObject.Write((int)_axisDirection);
            shObject.Write(_axisTrend);
            shObject.Write(_axisPlunge);

            // The vector goes through the document rather than shObject; fromSerialObject reads it
            // back the same way.
            SerialHierarchicalDocumentWithMetadataExtension.vectorToBinary(shDoc, _axisVector);

            shObject.Write(_isPattern);
            shObject.Write(_patternOffset);
            shObject.Write(_horizontalSpacing);
            shObject.Write(_verticalSpacing);
            return shObject;
        }

        /// <summary>
        /// Fills the attributes of an instance of this class
        /// by retrieving the values stored in a SerialHierarchicalObject.
        /// </summary>
        /// <param name="shObject">The SerialHierarchicalObject in which the values,
        /// necessary to fill the attributes of the instance of this class,
        /// are stored.
        /// </param>
        /// <param name="shDoc">
        /// The project file in which shObject exist.
        /// </param>
        public void fromSerialObject(
            SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Enum values are stored as their int values, so reordering AxisType or
            // AxisDirectionType changes the meaning of saved files.
            _axis = (AxisType)shObject.ReadInt32();
            _axisDirection = (AxisDirectionType)shObject.ReadInt32();
            _axisTrend = shObject.ReadDouble();
            _axisPlunge = shObject.ReadDouble();

            _axisVector = SerialHierarchicalDocumentWithMetadataExtension.vector3DFromBinary(shDoc);

            _isPattern = shObject.ReadBoolean();
            _patternOffset = shObject.ReadBoolean();
            _horizontalSpacing = shObject.ReadDouble();
            _verticalSpacing = shObject.ReadDouble();
        }

        /// <summary>
        /// Fill the atttributes of a BeamApplicationProperties from a .shpz file for Json Serialization.
        /// </summary>
        /// <param name="reader">The BinaryReader from the .shpz file.</param>
        /// <param name="version">The shpz file version.</param>
        /// <param name="idToObjectMap">The id to object map between the .shpz file and the tree session that is running.</param>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Reads the same sequence as the other overload, from a raw reader.
            _axis = (AxisType)reader.ReadInt32();
            _axisDirection = (AxisDirectionType)reader.ReadInt32();
            _axisTrend = reader.ReadDouble();
            _axisPlunge = reader.ReadDouble();

            _axisVector = SerialHierarchicalDocumentWithMetadataExtension.vector3DFromBinary(reader);

            _isPattern = reader.ReadBoolean();
            _patternOffset = reader.ReadBoolean();
            _horizontalSpacing = reader.ReadDouble();
            _verticalSpacing = reader.ReadDouble();
        }
    }

}
