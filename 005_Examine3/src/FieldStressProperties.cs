/*
 * Two kinds of field stress source that share the FieldStressSource contract: a gravity-driven
 * one, described by a ground surface, a unit weight, two sets of horizontal ratio coefficients and
 * locked-in stresses, and a constant one, described by three principal stresses and two
 * orientations. Each class fills its state through restoreDefaults, copies it with copyFrom,
 * rescales unit-bearing values in ConvertToUnit and round-trips it through the XML element it is
 * given. Property setters store the new value and then call RaisePropertyChanged with the old and
 * new values, and some flag setters also raise the names of the properties that depend on them.
 * Orientation objects are created once and then changed in place.
 */
using System.Xml.Linq;

using LORRAVIA;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Examine3
{
    /// <summary>
    /// Gravity-based source, in which flags switch which groups of inputs matter and the setters
    /// announce those groups again when a flag flips.
    /// </summary>
    public class GravityFieldStress: FieldStressSource
    {
        #region Private Fields

        /// <summary>
        /// Flag plus the two values whose notifications it re-raises; the elevation is converted as
        /// a length and the unit weight as a unit weight in ConvertToUnit.
        /// </summary>
        private bool _useActualGroundSurface;
        private double _groundSurfaceElevation;
        private double _unitWeight;

        /// <summary>
        /// Choosing this flag makes the setter re-announce all eight K coefficient properties of
        /// both horizontal stresses.
        /// </summary>
        private bool _useNonlinearVariableStressRatio;
        /// <summary>
        /// Coefficients for the first horizontal stress; restoreDefaults sets K1 and K1a to 1 and
        /// K1b and K1c to 0, and none of them pass through unit conversion.
        /// </summary>
        private double _sigmaH1K1;
        private double _sigmaH1K1a;
        private double _sigmaH1K1b;
        private double _sigmaH1K1c;
        private double _sigmaH1LockedIn;
        private bool _k0Condition;
        private LinearDirection _sigmaH1Orientation;

        /// <summary>
        /// Coefficients for the second horizontal stress; the defaults match the first set except
        /// that K2 starts at 2 instead of 1.
        /// </summary>
        private double _sigmaH2K2;
        private double _sigmaH2K2a;
        private double _sigmaH2K2b;
        private double _sigmaH2K2c;
        private double _sigmaH2LockedIn;
        #endregion;


        #region Constructor
        /// <summary>
        /// Only the orientation is created here, and all other fields stay at zero or false until
        /// restoreDefaults, copyFrom or fromXML fills them, so a freshly built instance has a zero
        /// unit weight.
        /// </summary>
        public GravityFieldStress() : base()
        {
            _sigmaH1Orientation = new LinearDirection();
        }

        #endregion

        #region METHODS
        /// <summary>
        /// A source of another runtime type is ignored and leaves this instance unchanged; the
        /// orientation is copied into the existing object so that the reference held by bound views
        /// stays the same.
        /// </summary>
        public override void copyFrom(FieldStressSource other)
        {
            //note this way the _id is preserved
            if(other is GravityFieldStress gravityStress)
            {
                _useActualGroundSurface = gravityStress._useActualGroundSurface;
                _groundSurfaceElevation = gravityStress._groundSurfaceElevation;
                _unitWeight = gravityStress._unitWeight;
                _useNonlinearVariableStressRatio = gravityStress._useNonlinearVariableStressRatio;
                _sigmaH1K1 = gravityStress._sigmaH1K1;
                _sigmaH1K1a = gravityStress._sigmaH1K1a;
                _sigmaH1K1b = gravityStress._sigmaH1K1b;
                _sigmaH1K1c = gravityStress._sigmaH1K1c;
                _sigmaH1LockedIn = gravityStress._sigmaH1LockedIn;
                _k0Condition = gravityStress._k0Condition;
                _sigmaH1Orientation.copyFrom(gravityStress._sigmaH1Orientation);
                _sigmaH2K2 = gravityStress._sigmaH2K2;
                _sigmaH2K2a = gravityStress._sigmaH2K2a;
                _sigmaH2K2b = gravityStress._sigmaH2K2b;
                _sigmaH2K2c = gravityStress._sigmaH2K2c;
                _sigmaH2LockedIn = gravityStress._sigmaH2LockedIn;
            }
        }

        /// <summary>
        /// Fields are written directly, so no change notifications are raised for the reset values.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            _useActualGroundSurface = false;
            _groundSurfaceElevation = 0.0;
            // The default unit weight is taken from the given Units object rather than stored as a
            // fixed number, so it follows the active unit system.
            _unitWeight = units.convert_unit_weight(0.02, 4);
            _useNonlinearVariableStressRatio = false;
            _sigmaH1K1 = 1.0;
            _sigmaH1K1a = 1.0;
            _sigmaH1K1b = 0.0;
            _sigmaH1K1c = 0.0;
            _sigmaH1LockedIn = 0.0;
            _k0Condition = true;
            // The direction (1, 0, 0) is written while the type is vector and the type is switched
            // to trend/plunge only afterwards; keep the two type assignments on either side of the
            // component writes.
            _sigmaH1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            _sigmaH1Orientation.X = 1.0;
            _sigmaH1Orientation.Y = 0.0;
            _sigmaH1Orientation.Z = 0.0;
            _sigmaH1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            _sigmaH2K2 = 2.0;
            _sigmaH2K2a = 1.0;
            _sigmaH2K2b = 0.0;
            _sigmaH2K2c = 0.0;
            _sigmaH2LockedIn = 0.0;

        }

        /// <summary>
        /// Only elevation, unit weight and the two locked-in stresses carry units; they are
        /// assigned through the properties, so each one that changes raises a notification with its
        /// old and new values.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            GroundSurfaceElevation = Units.SpecialConversions(_groundSurfaceElevation, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            UnitWeight = Units.SpecialConversions(_unitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            SigmaH1LockedIn = Units.SpecialConversions(_sigmaH1LockedIn, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            SigmaH2LockedIn = Units.SpecialConversions(_sigmaH2LockedIn, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

        }
        #endregion

        #region PROPERTIES
        public bool UseActualGroundSurface
        {
            get => _useActualGroundSurface;
            set
            {
                // Equal values return early, which avoids notifications for repeated assignments.
                if (_useActualGroundSurface != value)
                {
                    //when changing between fixed and ground surface case, stimulate unit weight change, and elevation depth change
                    bool old_value = _useActualGroundSurface;
                    _useActualGroundSurface = value;
                    // After the flag itself, the elevation and unit weight names are raised
                    // without values so listeners read them again even though their values are
                    // unchanged.
                    RaisePropertyChanged("UseActualGroundSurface", old_value, value);
                    RaisePropertyChanged("GroundSurfaceElevation");
                    RaisePropertyChanged("UnitWeight");
                }
            }
        }
        public double GroundSurfaceElevation
        {
            get => _groundSurfaceElevation;
            set
            {
                // Unlike the other setters, this one has no equality check and raises a
                // notification on every assignment, even when the value is unchanged.
                double old_value = _groundSurfaceElevation;
                _groundSurfaceElevation = value;
                RaisePropertyChanged("GroundSurfaceElevation", old_value, value);
            }
        }
        public double UnitWeight
        {
            get => _unitWeight;
            set
            {
                // The test is exact double equality, so a value that differs only by rounding
                // still counts as a change and is announced.
                if(_unitWeight != value)
                {
                    double old_value = _unitWeight;
                    _unitWeight = value;
                    RaisePropertyChanged("UnitWeight", old_value, value);

                }
            }
        }
        public bool UseNonlinearVariableStressRatio
        {
            get => _useNonlinearVariableStressRatio; 
            set
            {
                if (_useNonlinearVariableStressRatio != value)
                {
                    bool old_value = _useNonlinearVariableStressRatio;
                    _useNonlinearVariableStressRatio = value;
                    RaisePropertyChanged("UseNonlinearVariableStressRatio", old_value, value);
                    // All four coefficients of both stresses are raised after the flag, so
                    // listeners refresh every input the flag affects.
                    RaisePropertyChanged("SigmaH1K1");
                    RaisePropertyChanged("SigmaH1K1a");
                    RaisePropertyChanged("SigmaH1K1b");
                    RaisePropertyChanged("SigmaH1K1c");
                    RaisePropertyChanged("SigmaH2K2");
                    RaisePropertyChanged("SigmaH2K2a");
                    RaisePropertyChanged("SigmaH2K2b");
                    RaisePropertyChanged("SigmaH2K2c");

                }
            }
        }
        public double SigmaH1K1
        {
            get => _sigmaH1K1;
            set
            {
                if (_sigmaH1K1 != value)
                {
                    double old_value = _sigmaH1K1;
                    _sigmaH1K1 = value;
                    RaisePropertyChanged("SigmaH1K1", old_value, value);
                }
            }
        }
        public double SigmaH1K1a
        {
            get => _sigmaH1K1a;
            set
            {
                if (_sigmaH1K1a != value)
                {
                    double old_value = _sigmaH1K1a;
                    _sigmaH1K1a = value;
                    RaisePropertyChanged("SigmaH1K1a", old_value, value);
                }
            }
        }
        public double SigmaH1K1b
        {
            get => _sigmaH1K1b;
            set
            {
                if (_sigmaH1K1b != value)
                {
                    double old_value = _sigmaH1K1b;
                    _sigmaH1K1b = value;
                    RaisePropertyChanged("SigmaH1K1b", old_value, value);
                }
            }
        }
        public double SigmaH1K1c
        {
            get => _sigmaH1K1c;
            set
            {
                if (_sigmaH1K1c != value)
                {
                    double old_value = _sigmaH1K1c;
                    _sigmaH1K1c = value;
                    RaisePropertyChanged("SigmaH1K1c", old_value, value);
                }
            }
        }
        public double SigmaH1LockedIn
        {
            get => _sigmaH1LockedIn;
            set
            {
                if (_sigmaH1LockedIn != value)
                {
                    double old_value = _sigmaH1LockedIn;
                    _sigmaH1LockedIn = value;
                    RaisePropertyChanged("SigmaH1LockedIn", old_value, value);
                }
            }
        }
        public bool K0Condition
        {
            get => _k0Condition; 
            set
            {
                if(_k0Condition != value)
                {
                    bool old_value = _k0Condition;
                    _k0Condition = value;
                    RaisePropertyChanged("K0Condition", old_value, value);
                    // Turning this flag on or off refreshes the first stress's orientation and
                    // every second-stress input, K2 through K2c and its locked-in value.
                    RaisePropertyChanged("SigmaH1Orientation");
                    RaisePropertyChanged("SigmaH2K2");
                    RaisePropertyChanged("SigmaH2K2a");
                    RaisePropertyChanged("SigmaH2K2b");
                    RaisePropertyChanged("SigmaH2K2c");
                    RaisePropertyChanged("SigmaH2LockedIn");
                }
            }
        }
        /// <summary>
        /// The Xceed property grid shows this attribute's target as a nested, expandable set of its
        /// own properties.
        /// </summary>
        [ExpandableObject]
        public LinearDirection SigmaH1Orientation
        {
            get => _sigmaH1Orientation;
            private set => _sigmaH1Orientation = value;
        }
        public double SigmaH2K2
        {
            get => _sigmaH2K2;
            set
            {
                if (_sigmaH2K2 != value)
                {
                    double old_value = _sigmaH2K2;
                    _sigmaH2K2 = value;
                    RaisePropertyChanged("SigmaH2K2", old_value, value);
                }
            }
        }
        public double SigmaH2K2a
        {
            get => _sigmaH2K2a;
            set
            {
                if (_sigmaH2K2a != value)
                {
                    double old_value = _sigmaH2K2a;
                    _sigmaH2K2a = value;
                    RaisePropertyChanged("SigmaH2K2a", old_value, value);
                }
            }
        }
        public double SigmaH2K2b
        {
            get => _sigmaH2K2b;
            set
            {
                if (_sigmaH2K2b != value)
                {
                    double old_value = _sigmaH2K2b;
                    _sigmaH2K2b = value;
                    RaisePropertyChanged("SigmaH2K2b", old_value, value);
                }
            }
        }
        public double SigmaH2K2c
        {
            get => _sigmaH2K2c;
            set
            {
                if (_sigmaH2K2c != value)
                {
                    double old_value = _sigmaH2K2c;
                    _sigmaH2K2c = value;
                    RaisePropertyChanged("SigmaH2K2c", old_value, value);
                }
            }
        }
        public double SigmaH2LockedIn
        {
            get => _sigmaH2LockedIn;
            set
            {
                if (_sigmaH2LockedIn != value)
                {
                    double old_value = _sigmaH2LockedIn;
                    _sigmaH2LockedIn = value;
                    RaisePropertyChanged("SigmaH2LockedIn", old_value, value);
                }
            }
        }


        #endregion
        #region XML_INTERFACE
        /// <summary>
        /// Items are read by the same names toXML writes, and each call passes the field's current
        /// value as the second argument.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            _useActualGroundSurface = xElement.Item("UseActualGroundSurface", _useActualGroundSurface);
            _groundSurfaceElevation = xElement.Item("GroundSurfaceElevation", _groundSurfaceElevation);
            _unitWeight = xElement.Item("UnitWeight", _unitWeight);
            _useNonlinearVariableStressRatio = xElement.Item("UseNonlinearVariableStressRatio", _useNonlinearVariableStressRatio);
            _sigmaH1K1 = xElement.Item("SigmaH1K1", _sigmaH1K1);
            _sigmaH1K1a = xElement.Item("SigmaH1K1a", _sigmaH1K1a);
            _sigmaH1K1b = xElement.Item("SigmaH1K1b", _sigmaH1K1b);
            _sigmaH1K1c = xElement.Item("SigmaH1K1c", _sigmaH1K1c);
            _sigmaH1LockedIn = xElement.Item("SigmaH1LockedIn", _sigmaH1LockedIn);
            _k0Condition = xElement.Item("K0Condition", _k0Condition);
            // The orientation reads its state from the child element of the same name into the
            // existing instance rather than building a new object.
            _sigmaH1Orientation.fromXML(xElement.ObjectElement("SigmaH1Orientation"), xDoc);
            _sigmaH2K2 = xElement.Item("SigmaH2K2", _sigmaH2K2);
            _sigmaH2K2a = xElement.Item("SigmaH2K2a", _sigmaH2K2a);
            _sigmaH2K2b = xElement.Item("SigmaH2K2b", _sigmaH2K2b);
            _sigmaH2K2c = xElement.Item("SigmaH2K2c", _sigmaH2K2c);
            _sigmaH2LockedIn = xElement.Item("SigmaH2LockedIn", _sigmaH2LockedIn);
        }

        /// <summary>
        /// The items are written in the same order fromXML reads them, and the same element that
        /// came in is returned after being filled.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("UseActualGroundSurface", _useActualGroundSurface);
            xElement.Item("GroundSurfaceElevation", _groundSurfaceElevation);
            xElement.Item("UnitWeight", _unitWeight);
            xElement.Item("UseNonlinearVariableStressRatio", _useNonlinearVariableStressRatio);
            xElement.Item("SigmaH1K1", _sigmaH1K1);
            xElement.Item("SigmaH1K1a", _sigmaH1K1a);
            xElement.Item("SigmaH1K1b", _sigmaH1K1b);
            xElement.Item("SigmaH1K1c", _sigmaH1K1c);
            xElement.Item("SigmaH1LockedIn", _sigmaH1LockedIn);
            xElement.Item("K0Condition", _k0Condition);
            // The orientation gets its own child element, created with its name and runtime type,
            // which fromXML later finds by that name.
            xElement.Add(_sigmaH1Orientation.toXML(new XObjectElement("SigmaH1Orientation", _sigmaH1Orientation.GetType()), xDoc));
            xElement.Item("SigmaH2K2", _sigmaH2K2);
            xElement.Item("SigmaH2K2a", _sigmaH2K2a);
            xElement.Item("SigmaH2K2b", _sigmaH2K2b);
            xElement.Item("SigmaH2K2c", _sigmaH2K2c);
            xElement.Item("SigmaH2LockedIn", _sigmaH2LockedIn);
            return xElement;
        }
        #endregion


    }




    /// <summary>
    /// continuum rock stress properties
    /// </summary>
    public class ConstantFieldStress : FieldStressSource
    {
        #region Private Fields
        /// <summary>
        /// The three principal stress magnitudes, all treated as pressures in ConvertToUnit.
        /// </summary>
        private double _sigma1;
        private double _sigma2;
        private double _sigma3;

        #endregion

        #region Constructor
        /// <summary>
        /// Sigma1 starts with a plunge of 90 and a trend of 0, and sigma3 with a plunge of 0 and a
        /// trend of 90, so the two start perpendicular; the magnitudes stay at zero until
        /// restoreDefaults or a load.
        /// </summary>
        public ConstantFieldStress() : base()
        {
            Sigma1Orientation = new LinearDirection();
            Sigma3Orientation = new LinearDirection();

            Sigma1Orientation.DegPlunge = 90.0;
            Sigma1Orientation.DegTrend = 0.0;

            Sigma3Orientation.DegPlunge = 0.0;
            Sigma3Orientation.DegTrend = 90.0;
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Magnitudes are copied field by field, and the orientations are copied into the existing
        /// objects, so their references do not change.
        /// </summary>
        public override void copyFrom(FieldStressSource other)
        {
            //note this way the _id is preserved
            if (other is ConstantFieldStress constantStress)
            {
                _sigma1 = constantStress._sigma1;
                _sigma2 = constantStress._sigma2;
                _sigma3 = constantStress._sigma3;
                Sigma1Orientation.copyFrom(constantStress.Sigma1Orientation);
                Sigma3Orientation.copyFrom(constantStress.Sigma3Orientation);
            }
        }

        public override void restoreDefaults(Units units)
        {
            // The Units object picks the default scale, and in both branches sigma2 and sigma3 are
            // set equal to sigma1, so the default stress is the same in every direction.
            if(units.UseLargeDefaults)
            {
                _sigma1 = units.convert_pressure(10, 1);
                _sigma2 = _sigma1;
                _sigma3 = _sigma1;
            }
            else
            {
                _sigma1 = units.convert_pressure(0.01, 1);
                _sigma2 = _sigma1;
                _sigma3 = _sigma1;
            }

            // Sigma1 is set along (0, 0, 1) and sigma3 along (1, 0, 0), and each type is set to
            // trend/plunge after its components are written, with no vector-type step before them
            // as in the gravity class.
            Sigma1Orientation.X = 0.0;
            Sigma1Orientation.Y = 0.0;
            Sigma1Orientation.Z = 1.0;
            Sigma1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;


            Sigma3Orientation.X = 1.0;
            Sigma3Orientation.Y = 0.0;
            Sigma3Orientation.Z = 0.0;
            Sigma3Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;


        }

        /// <summary>
        /// Only the magnitudes are rescaled; the orientations hold no units and are left unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            Sigma1 = Units.SpecialConversions(_sigma1, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Sigma2 = Units.SpecialConversions(_sigma2, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Sigma3 = Units.SpecialConversions(_sigma3, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

        }
        #endregion

        #region PROPERTIES

        public double Sigma1
        {
            get => _sigma1;
            set
            {
                // Exact comparison, as in the other setters: no notification is raised when the
                // same value is assigned again.
                if (_sigma1 != value)
                {
                    double old_value = _sigma1;
                    _sigma1 = value;
                    RaisePropertyChanged("Sigma1", old_value, value);
                }
            }
        }
        public double Sigma2
        {
            get => _sigma2;
            set
            {
                if (_sigma2 != value)
                {
                    double old_value = _sigma2;
                    _sigma2 = value;
                    RaisePropertyChanged("Sigma2", old_value, value);
                }
            }
        }
        public double Sigma3
        {
            get => _sigma3;
            set
            {
                if (_sigma3 != value)
                {
                    double old_value = _sigma3;
                    _sigma3 = value;
                    RaisePropertyChanged("Sigma3", old_value, value);
                }
            }
        }

        /// <summary>
        /// Only a getter is exposed to callers; no method in this class reassigns these objects
        /// once the constructor has created them, so edits go through the objects' own members.
        /// </summary>
        [ExpandableObject]
        public LinearDirection Sigma1Orientation { get; private set; }

        [ExpandableObject]
        public LinearDirection Sigma3Orientation { get; private set; }


        #endregion
        #region XML_INTERFACE
        /// <summary>
        /// The magnitudes are read with their current values passed in, and the orientations then
        /// load from their own child elements.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            _sigma1 = xElement.Item("Sigma1", _sigma1);
            _sigma2 = xElement.Item("Sigma2", _sigma2);
            _sigma3 = xElement.Item("Sigma3", _sigma3);
            Sigma1Orientation.fromXML(xElement.ObjectElement("Sigma1Orientation"), xDoc);
            Sigma3Orientation.fromXML(xElement.ObjectElement("Sigma3Orientation"), xDoc);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("Sigma1", _sigma1);
            xElement.Item("Sigma2", _sigma2);
            xElement.Item("Sigma3", _sigma3);
            // Each orientation is written as a separate child element typed by its runtime class,
            // and these are the names fromXML looks for.
            xElement.Add(Sigma1Orientation.toXML(new XObjectElement("Sigma1Orientation", Sigma1Orientation.GetType()), xDoc));
            xElement.Add(Sigma3Orientation.toXML(new XObjectElement("Sigma3Orientation", Sigma3Orientation.GetType()), xDoc));
            return xElement;
        }
        #endregion

    }
}
