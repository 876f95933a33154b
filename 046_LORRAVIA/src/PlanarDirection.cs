/*
 * Describes a plane's orientation either by its normal vector or by dip direction and dip in
 * degrees, and keeps both forms in step. Setting the normal or one of its components runs
 * VectorToDipDipDir, and setting dip or dip direction runs DipDipDirToVector. Both reuse
 * LinearDirection's trend and plunge conversions, with dip equal to the normal's plunge plus 90
 * degrees. Setters ignore changes within 0.001, raise PropertyChanged for dependent values, then
 * fire the separate PropertySet event. getNormal and buildTree choose their source by
 * DirectionType, and the state is persisted through XML and a versioned binary stream.
 */
using devDept.Geometry;
using System;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public class PlanarDirection : PropertyChangedRaiser, IXMLConvertible, ISerialHierarchicalConvertible, IRFCProperty
    {
        PlanarDirectionType _directionType = PlanarDirectionType.NORMAL_VECTOR;
        /// <summary>
        /// Degrees, clockwise from +Y, as derived by LinearDirection.toTrendPlunge from the normal.
        /// </summary>
        double _dipDirection;
        /// <summary>
        /// Degrees; 0 when the normal points straight up and 90 when the normal is horizontal.
        /// </summary>
        double _dip;
        /// <summary>
        /// Defaults to straight up, which matches the default dip of 0 and dip direction of 0.
        /// </summary>
        Vector3D _normalDirection = new Vector3D(0,0,1);
        /// <summary>
        /// Kept and serialized with the orientation; changing it leaves the normal and the angles
        /// alone.
        /// </summary>
        double _rotationAroundNormal;

        public string normalized_text
        {
            get
            {
                return LinearDirection.getNormalizedText(X, Y, Z);
            }
        }

        public PlanarDirection Clone()
        {
            // Copies through the public setters in the listed order, so each setter's syncing runs
            // on the new object, and a value within 0.001 of the new object's current one is
            // skipped. The normal is cloned so the copy does not share the source's vector.
            return new PlanarDirection()
            {
                DirectionType = DirectionType,
                DipDirection = DipDirection,
                Dip = Dip,
                NormalDirection = NormalDirection.Clone() as Vector3D,
                RotationAroundNormal = RotationAroundNormal
            };
        }

        public XObjectElement toXML(XObjectElement xPlanarDirection, XDocumentWithMetadata xDoc)
        {
            // Writes the same five entries that fromXML reads back, with the type stored as a file
            // label.
            xPlanarDirection.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(_directionType));
            xPlanarDirection.Item("DipDirection", _dipDirection);
            xPlanarDirection.Item("Dip", _dip);
            xPlanarDirection.Item("NormalDirection", _normalDirection);
            xPlanarDirection.Item("RotationAroundNormal", _rotationAroundNormal);
            return xPlanarDirection;
        }

        public void fromXML(XObjectElement xPlanarDirection, XDocumentWithMetadata xDoc)
        {
            // Each lookup defaults to the current value, so a missing entry keeps this object's
            // state.
            string directionTypeString = xPlanarDirection.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(_directionType));
            _directionType = (PlanarDirectionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(PlanarDirectionType), directionTypeString);
            _dipDirection = xPlanarDirection.Item("DipDirection", _dipDirection);
            _dip = xPlanarDirection.Item("Dip", _dip);
            _normalDirection = xPlanarDirection.Item("NormalDirection", _normalDirection);
            _rotationAroundNormal = xPlanarDirection.Item("RotationAroundNormal", _rotationAroundNormal);
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            _directionType = shObject.ReadEnum<PlanarDirectionType>();
            _dipDirection = shObject.ReadDouble();
            _dip = shObject.ReadDouble();
            _normalDirection = shDoc.vector3DFromBinary();
			// Rotation is read only when the document's core version metadata is 3.0 or later;
			// older streams keep the current rotation.
			if (shDoc.getVersionMetadata("LORRAVIA_CORE_VERSION_LABEL") >= 3.0) {
				_rotationAroundNormal = shObject.ReadDouble();
			}
		}

		public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Always writes rotation last, so a reader must be at version 3.0 or later to take it;
            // the order must match fromSerialObject.
            shObject.WriteEnum(_directionType);
            shObject.Write(_dipDirection);
            shObject.Write(_dip);
            shDoc.vectorToBinary(_normalDirection);
            shObject.Write(_rotationAroundNormal);
            return shObject;
        }

        public PlanarDirection()
        {

        }

        /// <summary>
        /// Absolute tolerance used by the setters to treat near-equal values as unchanged; for
        /// example, setting Dip from 30 to 30.0005 does nothing.
        /// </summary>
        static bool IsSame(double a, double b)
        {
            return Math.Abs(a - b) < 0.001;
        }

        static bool IsSame(Vector3D a, Vector3D b)
        {
            // Compares by the length of the difference, so each component may drift slightly and
            // the vectors still count as the same.
            return (a - b).Length < 0.001;
        }
        [DisplayProperty("Defined By", "DirectionType")]
        [ResettingProperty]
        [ComboProperty(typeof(PlanarDirectionType))]
        public PlanarDirectionType DirectionType
        {
            get { return _directionType; }
            set
            {
                // Switching the mode changes no stored values; it only notifies, including
                // PropertySet.
                if (_directionType != value)
                {
                    PlanarDirectionType old = _directionType;
                    _directionType = value;
                    RaisePropertyChanged("DirectionType", old, value);
                    NotifyPropertySet();
                }
            }
        }

        [DisplayProperty("Dip Direction", "DipDirection")]
        public double DipDirection
        {
            get { return _dipDirection; }
            set
            {
                // The new dip direction is stored before DipDipDirToVector so that the normal is
                // rebuilt from it and the current dip.
                if (!IsSame(value, _dipDirection))
                {
                    double old = _dipDirection;
                    _dipDirection = value;
                    RaisePropertyChanged("Dip");
                    RaisePropertyChanged("DipDirection", old, value);
                    DipDipDirToVector();
					RaisePropertyChanged("normalized_text");
					NotifyPropertySet();
				}
            }
        }
        [DisplayProperty("Dip", "Dip")]
        public double Dip
        {
            get { return _dip; }
            set
            {
                if (!IsSame(value, _dip))
                {
                    double old = _dip;
                    _dip = value;
                    RaisePropertyChanged("Dip", old, value);
                    RaisePropertyChanged("DipDirection");
                    DipDipDirToVector();
					RaisePropertyChanged("normalized_text");
					NotifyPropertySet();
				}
            }
        }

        [DisplayProperty("Normal Vector", "NormalDirection")]
        public Vector3D NormalDirection
        {
            get { return _normalDirection; }
            set
            {
                // Stores the given instance itself rather than a copy, then derives dip and dip
                // direction from it.
                if (!IsSame(_normalDirection, value))
                {
                    var old = _normalDirection;
                    _normalDirection = value;
                    RaisePropertyChanged("NormalDirection", old, value);
                    RaisePropertyChanged("X");
                    RaisePropertyChanged("Y");
                    RaisePropertyChanged("Z");
                    VectorToDipDipDir();
					RaisePropertyChanged("normalized_text");
					NotifyPropertySet();
				}
            }
        }

        public double RotationAroundNormal
        {
            get { return _rotationAroundNormal; }
            set
            {
                if (!IsSame(_rotationAroundNormal, value))
                {
                    _rotationAroundNormal = value;
                    RaisePropertyChanged("RotationAroundNormal");
					NotifyPropertySet();
				}
            }
        }

        [DisplayProperty("X", "X")]
        public double X
        {
            get { return _normalDirection.X; }
            set
            {
                // Edits the normal in place without creating a new instance, then re-derives the
                // angles. The vector is not renormalized, but toTrendPlunge normalizes before
                // measuring.
                if (!IsSame(_normalDirection.X, value))
                {
                    double old = _normalDirection.X;
                    _normalDirection.X = value;
                    RaisePropertyChanged("X", old, value);
                    RaisePropertyChanged("Y");
                    RaisePropertyChanged("Z");
                    VectorToDipDipDir();
					RaisePropertyChanged("normalized_text");
					NotifyPropertySet();
				}
            }
        }

        [DisplayProperty("Y", "Y")]
        public double Y
        {
            get { return _normalDirection.Y; }
            set
            {
                if (!IsSame(_normalDirection.Y, value))
                {
                    double old = _normalDirection.Y;
                    _normalDirection.Y = value;
                    RaisePropertyChanged("X");
                    RaisePropertyChanged("Y", old, value);
                    RaisePropertyChanged("Z");
                    VectorToDipDipDir();
					RaisePropertyChanged("normalized_text");
					NotifyPropertySet();
				}
            }
        }

        [DisplayProperty("Z", "Z")]
        public double Z
        {
            get { return _normalDirection.Z; }
            set
            {
                if (!IsSame(_normalDirection.Z, value))
                {
                    double old = _normalDirection.Z;
                    _normalDirection.Z = value;
                    RaisePropertyChanged("X");
                    RaisePropertyChanged("Y");
                    RaisePropertyChanged("Z", old, value);
                    VectorToDipDipDir();
					RaisePropertyChanged("normalized_text");
					NotifyPropertySet();
				}
            }
        }

        public Vector3D getNormal()
        {
            Vector3D normal = null;
            // DIP_DIRECTION_AND_DIP builds a fresh unit normal from the angles with plunge = dip -
            // 90. NORMAL_VECTOR returns the stored instance as is, without normalizing it, and any
            // other type returns null.
            switch (_directionType)
            {
                case PlanarDirectionType.DIP_DIRECTION_AND_DIP:
                    normal = LinearDirection.toVector(devDept.Geometry.Utility.DegToRad(_dipDirection), devDept.Geometry.Utility.DegToRad(_dip - 90));
                    break;
                case PlanarDirectionType.NORMAL_VECTOR:
                    normal = _normalDirection;
                    break;
            }
            return normal;
        }

        void VectorToDipDipDir()
        {
            // Treats the normal as a line: its trend becomes the dip direction and its plunge plus
            // 90 becomes the dip. For example, (1, 0, 0) gives dip direction 90 and dip 90, while
            // (0, 0, 1) has plunge -90 and gives dip 0.
            Vector2D trendPlunge = LinearDirection.toTrendPlunge(_normalDirection.X, _normalDirection.Y, _normalDirection.Z);
            _dipDirection = trendPlunge.X * 180 / Math.PI;
            _dip = trendPlunge.Y * 180 / Math.PI + 90;
            RaisePropertyChanged("Dip");
            RaisePropertyChanged("DipDirection");
        }

        void DipDipDirToVector()
        {
            // Reverse of VectorToDipDipDir, copying into the existing vector so its instance is
            // kept. For example, dip 30 and dip direction 90 give a plunge of -60 degrees and the
            // normal (0.5, 0, 0.866).
            double newplunge = (_dip - 90) * Math.PI / 180;
            Vector3D v = LinearDirection.toVector(_dipDirection * Math.PI / 180, newplunge);
            _normalDirection.X = v.X;
            _normalDirection.Y = v.Y;
            _normalDirection.Z = v.Z;
            RaisePropertyChanged("X");
            RaisePropertyChanged("Y");
            RaisePropertyChanged("Z");
            RaisePropertyChanged("NormalDirection");
			RaisePropertyChanged("normalized_text");
		}

		public RFCPropertyTree buildTree(IStagedProject proj)
        {
            // A null project gives a tree with no child nodes; NORMAL_VECTOR lists the normal, and
            // any other type lists dip and dip direction.
            RFCPropertyTree root = new RFCPropertyTree(this);
            if (proj != null)
            {
                root.AddNodeToRoot("DirectionType", eRFCPropertyTreeFilters.NONE);
                if (DirectionType == PlanarDirectionType.NORMAL_VECTOR)
                {
                    root.AddNodeToRoot("NormalDirection", eRFCPropertyTreeFilters.NONE);
                }
                else
                {
                    root.AddNodeToRoot("Dip", eRFCPropertyTreeFilters.NONE);
                    root.AddNodeToRoot("DipDirection", eRFCPropertyTreeFilters.NONE);
                }
            }
            return root;
        }

        protected void NotifyPropertySet([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, such as "Dip" from the Dip
            // setter; nothing is raised when no handler is attached.
            if (PropertySet != null)
            {
                PropertySet(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Public delegate field invoked at the end of each property setter that changed a value,
        /// separate from the PropertyChanged events.
        /// </summary>
        public System.ComponentModel.PropertyChangedEventHandler PropertySet;
    }
}
