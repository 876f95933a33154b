// Left out of the build (see the README and product/Product.csproj): FieldStressSource.cs's
// GravityFieldStress and ConstantFieldStress, with their own XML labels, moved here unchanged. The
// classes of the same names in FieldStressProperties.cs are the ones built.
using System.Windows.Controls;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// Two field stress sources that keep their inputs as plain doubles and expose each one through
    /// a property that raises a change notice (name, old value, new value) only when the value
    /// actually changes. GravityFieldStress holds a unit weight, a ground surface elevation, two
    /// locked-in horizontal stresses and eight dimensionless ratio and scaling values;
    /// ConstantFieldStress holds three principal stresses. For each class, copyFrom,
    /// restoreDefaults, ConvertToUnit and the XML pair must all name the same fields, or copies,
    /// resets, unit changes and saved files will drift apart. Each class's copyFrom casts its
    /// argument to its own type, so passing the other kind throws InvalidCastException.
    /// </summary>
    public class GravityFieldStress : FieldStressSource
    {
        /// <summary>
        /// Force per unit volume; ConvertToUnit converts it with that unit type. It defaults to 0,
        /// which the [0,inf) range on UnitWeight allows.
        /// </summary>
        double _unitWeight;
        /// <summary>
        /// Dimensionless ratio and scaling values that default to 1.0. ConvertToUnit never touches
        /// them, so they keep their value when the unit system changes.
        /// </summary>
        double _sigH1K1, _sigH2K2, _sigH1K1a, _sigH1K1b, _sigH1K1c, _sigH2K2a, _sigH2K2b, _sigH2K2c;
        /// <summary>
        /// Pressures that default to 0 and may be negative; they are converted as PRESSURE.
        /// </summary>
        double _sigH1LockedIn, _sigH2LockedIn;
        /// <summary>
        /// A length that defaults to 0 and may be negative; it is converted as LENGTH.
        /// </summary>
        double _groundSurfaceEl;

        /// <summary>
        /// Sets the same defaults as restoreDefaults. Change both together, or a new object and a
        /// reset one will start from different values.
        /// </summary>
        public GravityFieldStress()
        {
            _unitWeight = 0.0;
            _sigH1K1 = 1.0;
            _sigH2K2 = 1.0;
            _sigH1K1a = 1.0;
            _sigH1K1b = 1.0;
            _sigH1K1c = 1.0;
            _sigH2K2a = 1.0;
            _sigH2K2b = 1.0;
            _sigH2K2c = 1.0;
            _sigH1LockedIn = 0.0;
            _sigH2LockedIn = 0.0;
            _groundSurfaceEl = 0.0;
        }

        /// <summary>
        /// Copies all twelve fields straight from the source, so no change notices are raised.
        /// Listeners bound to the properties are not told about the new values.
        /// </summary>
        public override void copyFrom(FieldStressSource source)
        {
            GravityFieldStress other = (GravityFieldStress)source;
            this._sigH1K1 = other._sigH1K1;
            this._sigH2K2 = other._sigH2K2;
            this._sigH1K1a = other._sigH1K1a;
            this._sigH1K1b = other._sigH1K1b;
            this._sigH1K1c = other._sigH1K1c;
            this._sigH2K2a = other._sigH2K2a;
            this._sigH2K2b = other._sigH2K2b;
            this._sigH2K2c = other._sigH2K2c;
            this._sigH1LockedIn = other._sigH1LockedIn;
            this._sigH2LockedIn = other._sigH2LockedIn;
            this._unitWeight = other._unitWeight;
            this._groundSurfaceEl = other._groundSurfaceEl;
        }

        /// <summary>
        /// The units argument is not used: the defaults are the same in every unit system. The
        /// fields are set directly, so this raises no notices, unlike
        /// ConstantFieldStress.restoreDefaults.
        /// </summary>
        public override void restoreDefaults(Units units)
        {   this._unitWeight = 0.0;
            this._sigH1K1 = 1.0;
            this._sigH2K2 = 1.0;
            this._sigH1K1a = 1.0;
            this._sigH1K1b = 1.0;
            this._sigH1K1c = 1.0;
            this._sigH2K2a = 1.0;
            this._sigH2K2b = 1.0;
            this._sigH2K2c = 1.0;
            this._sigH1LockedIn = 0.0;
            this._sigH2LockedIn = 0.0;
            this._groundSurfaceEl = 0.0;
        }

        /// <summary>
        /// Converts only the four values that carry a physical unit, each with its own unit type.
        /// The eight ratios are dimensionless and are left as they are.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            this._unitWeight = Units.SpecialConversions(this._unitWeight, oldUnit, newUnit, Unit.UnitType.FORCE_PER_UNIT_VOLUME);
            this._sigH1LockedIn = Units.SpecialConversions(this._sigH1LockedIn, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            this._sigH2LockedIn = Units.SpecialConversions(this._sigH2LockedIn, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            this._groundSurfaceEl = Units.SpecialConversions(this._groundSurfaceEl, oldUnit, newUnit, Unit.UnitType.LENGTH);
        }

        /// <summary>
        /// The last argument is the same label that toXML writes and fromXML reads for this value.
        /// Keep them identical when renaming.
        /// </summary>
        [DisplayProperty("Sigma H1/K1", "(0,inf)", Unit.UnitType.NUL, "sigH1K1")]
        [ResettingProperty()]
        public double SigmaH1K1
        {
            get { return _sigH1K1; }
            set
            {
                // An exact double comparison. Setting the same value raises nothing, but NaN never
                // equals itself, so setting NaN raises a notice every time.
                if (_sigH1K1 != value)
                {
                    double old = _sigH1K1;
                    _sigH1K1 = value;
                    RaisePropertyChanged(nameof(SigmaH1K1), old, value);
                }
            }
        }

        /// <summary>
        /// Same pattern as SigmaH1K1: the DisplayProperty range is (0,inf) and the label matches
        /// the XML name "sigH1K1a".
        /// </summary>
        [DisplayProperty("Sigma H1/K1a", "(0,inf)", Unit.UnitType.NUL, "sigH1K1a")]
        [ResettingProperty()]
        public double SigmaH1K1a
        {   get { return _sigH1K1a; }
            set
            {
                if (_sigH1K1a != value)
                {
                    double old = _sigH1K1a;
                    _sigH1K1a = value;
                    RaisePropertyChanged(nameof(SigmaH1K1a), old, value);
                }
            }
        }

        [DisplayProperty("Sigma H1/K1b", "(0,inf)", Unit.UnitType.NUL, "sigH1K1b")]
        [ResettingProperty()]
        public double SigmaH1K1b
        {
            get { return _sigH1K1b; }
            set
            {
                if (_sigH1K1b != value)
                {
                    double old = _sigH1K1b;
                    _sigH1K1b = value;
                    RaisePropertyChanged(nameof(SigmaH1K1b), old, value);
                }
            }
        }

        /// <summary>
        /// The display text calls the c value a scaling factor, which sets it apart from the a and
        /// b values.
        /// </summary>
        [DisplayProperty("Sigma H1/K1 scaling factor", "(0,inf)", Unit.UnitType.NUL, "sigH1K1c")]
        [ResettingProperty()]
        public double SigmaH1K1c
        {
            get { return _sigH1K1c; }
            set
            {
                if (_sigH1K1c != value)
                {
                    double old = _sigH1K1c;
                    _sigH1K1c = value;
                    RaisePropertyChanged(nameof(SigmaH1K1c), old, value);
                }
            }
        }

        /// <summary>
        /// The H2/K2 values mirror the H1/K1 group one to one. Each has a separate field, property
        /// and XML label.
        /// </summary>
        [DisplayProperty("Sigma H2/K2", "(0,inf)", Unit.UnitType.NUL, "sigH2K2")]
        [ResettingProperty()]
        public double SigmaH2K2
        {
            get { return _sigH2K2; }
            set
            {
                if (_sigH2K2 != value)
                {
                    double old = _sigH2K2;
                    _sigH2K2 = value;
                    RaisePropertyChanged(nameof(SigmaH2K2), old, value);
                }
            }
        }

        [DisplayProperty("Sigma H2/K2a", "(0,inf)", Unit.UnitType.NUL, "sigH2K2a")]
        [ResettingProperty()]
        public double SigmaH2K2a
        {
            get { return _sigH2K2a; }
            set
            {
                if (_sigH2K2a != value)
                {
                    double old = _sigH2K2a;
                    _sigH2K2a = value;
                    RaisePropertyChanged(nameof(SigmaH2K2a), old, value);
                }
            }
        }

        [DisplayProperty("Sigma H2/K2b", "(0,inf)", Unit.UnitType.NUL, "sigH2K2b")]
        [ResettingProperty()]
        public double SigmaH2K2b
        {
            get { return _sigH2K2b; }
            set
            {
                if (_sigH2K2b != value)
                {
                    double old = _sigH2K2b;
                    _sigH2K2b = value;
                    RaisePropertyChanged(nameof(SigmaH2K2b), old, value);
                }
            }
        }
        
        [DisplayProperty("Sigma H2/K2 scaling factor", "(0,inf)", Unit.UnitType.NUL, "sigH2K2c")]
        [ResettingProperty()]
        public double SigmaH2K2c
        {
            get { return _sigH2K2c; }
            set
            {
                if (_sigH2K2c != value)
                {
                    double old = _sigH2K2c;
                    _sigH2K2c = value;
                    RaisePropertyChanged(nameof(SigmaH2K2c), old, value);
                }
            }
        }

        /// <summary>
        /// Unlike the ratios, the range here is open on both sides, and the unit type is PRESSURE,
        /// so the displayed value follows the unit system.
        /// </summary>
        [DisplayProperty("Locked-in Sigma H1", "(-inf,inf)", Unit.UnitType.PRESSURE, "sigH1LockedIn")]
        [ResettingProperty()]
        public double SigmaH1LockedIn
        {
            get { return _sigH1LockedIn; }
            set
            {
                if (_sigH1LockedIn != value)
                {
                    double old = _sigH1LockedIn;
                    _sigH1LockedIn = value;
                    RaisePropertyChanged(nameof(SigmaH1LockedIn), old, value);
                }
            }
        }
                
        [DisplayProperty("Locked-in Sigma H2", "(-inf,inf)", Unit.UnitType.PRESSURE, "sigH2LockedIn")]
        [ResettingProperty()]
        public double SigmaH2LockedIn
        {
            get { return _sigH2LockedIn; }
            set
            {
                if (_sigH2LockedIn != value)
                {
                    double old = _sigH2LockedIn;
                    _sigH2LockedIn = value;
                    RaisePropertyChanged(nameof(SigmaH2LockedIn), old, value);
                }
            }
        }

        /// <summary>
        /// Its range [0,inf) admits zero, which is the default, whereas the ratio ranges exclude
        /// it.
        /// </summary>
        [DisplayProperty("Unit weight, 'gamma'", "[0,inf)", Unit.UnitType.FORCE_PER_UNIT_VOLUME, "unitWeight")]
        [ResettingProperty()]
        public double UnitWeight
        {
            get { return _unitWeight; }
            set
            {
                if (_unitWeight != value)
                {
                    double old = _unitWeight;
                    _unitWeight = value;
                    RaisePropertyChanged(nameof(UnitWeight), old, value);
                }
            }
        }

        /// <summary>
        /// The unit type is LENGTH, matching the conversion applied to this field in ConvertToUnit.
        /// </summary>
        [DisplayProperty("Ground surface elevation", "(-inf,inf)", Unit.UnitType.LENGTH, "groundSurfaceEl")]
        [ResettingProperty()]
        public double GroundSurfaceElevation
        {
            get { return _groundSurfaceEl; }
            set
            {
                if (_groundSurfaceEl != value)
                {
                    double old = _groundSurfaceEl;
                    _groundSurfaceEl = value;
                    RaisePropertyChanged(nameof(GroundSurfaceElevation), old, value);
                }
            }
        }

        /// <summary>
        /// Reads all twelve labels that toXML writes, in a different order. The fields are assigned
        /// directly, so loading raises no change notices.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            _unitWeight = xElement.Item("unitWeight");
            _sigH1K1 = xElement.Item("sigH1K1");
            _sigH2K2 = xElement.Item("sigH2K2");
            _sigH1LockedIn = xElement.Item("sigH1LockedIn");
            _sigH2LockedIn = xElement.Item("sigH2LockedIn");
            _sigH1K1a = xElement.Item("sigH1K1a");
            _sigH1K1b = xElement.Item("sigH1K1b");
            _sigH1K1c = xElement.Item("sigH1K1c");
            _sigH2K2a = xElement.Item("sigH2K2a");
            _sigH2K2b = xElement.Item("sigH2K2b");
            _sigH2K2c = xElement.Item("sigH2K2c");
            _groundSurfaceEl = xElement.Item("groundSurfaceEl");
        }

        /// <summary>
        /// Writes the twelve fields under their labels and returns the same element it was given,
        /// for the caller to keep building on.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("unitWeight", _unitWeight);
            xElement.Item("sigH1K1", _sigH1K1);
            xElement.Item("sigH2K2", _sigH2K2);
            xElement.Item("sigH1LockedIn", _sigH1LockedIn);
            xElement.Item("sigH2LockedIn", _sigH2LockedIn);
            xElement.Item("sigH1K1a", _sigH1K1a);
            xElement.Item("sigH1K1b", _sigH1K1b);
            xElement.Item("sigH1K1c", _sigH1K1c);
            xElement.Item("sigH2K2a", _sigH2K2a);
            xElement.Item("sigH2K2b", _sigH2K2b);
            xElement.Item("sigH2K2c", _sigH2K2c);
            xElement.Item("groundSurfaceEl", _groundSurfaceEl);
            return xElement;
        }
    }

    /// <summary>
    /// No constructor is declared, so the three stresses start at 0 until restoreDefaults, copyFrom
    /// or fromXML sets them.
    /// </summary>
    public class ConstantFieldStress : FieldStressSource
    {
        double _sigma1, _sigma2, _sigma3;

        /// <summary>
        /// Each line casts the argument again; a source of another FieldStressSource type fails on
        /// the first cast, before any field changes.
        /// </summary>
        public override void copyFrom(FieldStressSource other)
        {
            _sigma1 = ((ConstantFieldStress)other)._sigma1;
            _sigma2 = ((ConstantFieldStress)other)._sigma2;
            _sigma3 = ((ConstantFieldStress)other)._sigma3;
        }

        /// <summary>
        /// Goes through the setters, so each value that differs from the current one raises a
        /// change notice. The values are in pascals (1670000 Pa is 1.67 MPa) whatever units is
        /// passed.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            Sigma1 = 1670000.0; // Pa
            Sigma2 = 1670000.0; // Pa
            Sigma3 = 1670000.0; // Pa
        }

        /// <summary>
        /// All three principal stresses are pressures, so each goes through the same PRESSURE
        /// conversion.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            this._sigma1 = Units.SpecialConversions(this._sigma1, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            this._sigma2 = Units.SpecialConversions(this._sigma2, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            this._sigma3 = Units.SpecialConversions(this._sigma3, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        /// <summary>
        /// The range (0,inf) and the XML name "sigma1" match the label used in fromXML and toXML.
        /// </summary>
        [DisplayProperty("Principal Stress #1", "(0,inf)", Unit.UnitType.PRESSURE, "sigma1")]
        [ResettingProperty()]
        public double Sigma1
        {
            get { return _sigma1; }
            set
            {
                if (_sigma1 != value)
                {
                    double oldValue = _sigma1;
                    _sigma1 = value;
                    RaisePropertyChanged(nameof(Sigma1), oldValue, value);
                }
            }
        }

        [DisplayProperty("Principal Stress #2", "(0,inf)", Unit.UnitType.PRESSURE, "sigma2")]
        [ResettingProperty()]
        public double Sigma2
        {
            get { return _sigma2; }
            set
            {
                if (_sigma2 != value)
                {
                    double oldValue = _sigma2;
                    _sigma2 = value;
                    RaisePropertyChanged(nameof(Sigma2), oldValue, value);
                }
            }
        }

        [DisplayProperty("Principal Stress #3", "(0,inf)", Unit.UnitType.PRESSURE, "sigma3")]
        [ResettingProperty()]
        public double Sigma3
        {
            get { return _sigma3; }
            set
            {
                if (_sigma3 != value)
                {
                    double oldValue = _sigma3;
                    _sigma3 = value;
                    RaisePropertyChanged(nameof(Sigma3), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Unlike GravityFieldStress.fromXML, each read passes the field's current value as a
        /// second argument and stores the result back in the field. Setting the fields directly
        /// raises no notices.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            _sigma1 = xElement.Item("sigma1", _sigma1);
            _sigma2 = xElement.Item("sigma2", _sigma2);
            _sigma3 = xElement.Item("sigma3", _sigma3);
        }

        /// <summary>
        /// Writes the three stresses under the labels that fromXML reads and returns the element it
        /// was given.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("sigma1", _sigma1);
            xElement.Item("sigma2", _sigma2);
            xElement.Item("sigma3", _sigma3);
            return xElement;
        }
    }
}
