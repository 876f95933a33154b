/*
 * Defines the strength criteria a material can use and how each is cloned, copied, defaulted,
 * saved to XML, converted between units and shown in the property editor. MaterialStrength keeps
 * the owning MaterialData, and its strengthType property reads and writes the material's
 * StrengthType rather than anything stored here. StrengthTypeToType maps each MaterialStrengthType
 * to the class that implements it. ElasticStrength carries no parameters. MohrCoulombStrength and
 * HoekBrownStrength each hold three values whose setters raise PropertyChanged only when the value
 * actually changes. Cloning, XML loading and unit conversion differ in whether they go through
 * those setters or write the fields directly.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Examine3 {
    /// <summary>
    /// Base for one material's strength criterion. clone goes through internal_clone, so a subclass
    /// can override clone and still reach the plain copy.
    /// </summary>
    [SubSectionProperty("Strength Criterion Properties")]
    public abstract class MaterialStrength : PropertyChangedRaiser, IXMLConvertible, IRFCProperty {
        /// <summary>
        /// A null material is allowed and leaves the property unset until copyFrom supplies one.
        /// </summary>
        public MaterialStrength(MaterialData m) {
            if(m != null) {
                material = m;
            }
        }

        /// <summary>
        /// Lookup from each of the four strength types to the class that implements it, ordered by
        /// enum value.
        /// </summary>
        public static SortedDictionary<MaterialStrengthType, Type> StrengthTypeToType { get; } = new SortedDictionary<MaterialStrengthType, Type>() {
            { MaterialStrengthType.ELASTIC, typeof(ElasticStrength) },
            { MaterialStrengthType.MOHR_COULOMB, typeof(MohrCoulombStrength) },
            { MaterialStrengthType.HOEK_BROWN, typeof(HoekBrownStrength) },
            { MaterialStrengthType.GENERALIZED_HOEK_BROWN, typeof(GeneralizedHoekBrownStrength) },
        };

        /// <summary>
        /// usePeak is not used at this level; the Mohr-Coulomb and Hoek-Brown overrides copy their
        /// values only when it is true.
        /// </summary>
        public virtual void copyFrom(MaterialStrength s, bool usePeak = true) {
            // Only sets the owning material when none is set yet; subclasses copy their own values.
            if(s != null && material == null)
                material = s.material;
        }

        /// <summary>
        /// Builds a new instance of the same criterion owned by m, carrying over its parameters.
        /// </summary>
        public abstract MaterialStrength internal_clone(MaterialData m);

        public virtual MaterialStrength clone(MaterialData m) {
            return internal_clone(m);
        }

        public abstract void restoreDefaults(Units units);

        public abstract XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc);

        public abstract void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc);

        public abstract RFCPropertyTree buildTree(IStagedProject proj);

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit) {
        }

        public abstract bool IsEqualTo(MaterialStrength other); 

        /// <summary>
        /// Owning material; stays null when constructed with null until copyFrom supplies one.
        /// </summary>
        public MaterialData material { get; protected set; }

        [DisplayName("Strength")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Strength Criterion", "strengthType")]
        [ComboProperty(typeof(MaterialStrengthType))]
        [ResettingProperty]
        public MaterialStrengthType strengthType {
            // Not stored in the strength: it reads and writes the owning material's StrengthType,
            // so it needs a non-null material. Setting it changes the material's value; this
            // object keeps its own type.
            get {
                return material.StrengthType;
            }
            set {
                material.StrengthType = value;
            }
        }
    }

    /// <summary>
    /// Criterion with no parameters: defaults, XML and unit conversion do nothing, and its editor
    /// tree is empty.
    /// </summary>
    public class ElasticStrength : MaterialStrength {
        public ElasticStrength(MaterialData m) : base(m) {
        }

        public override MaterialStrength internal_clone(MaterialData m) {
            return new ElasticStrength(m);
        }

        public override void restoreDefaults(Units units) {
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
        }

        public override RFCPropertyTree buildTree(IStagedProject proj) {
            return new RFCPropertyTree(this);
        }

        /// <summary>
        /// Any other ElasticStrength counts as equal, since there are no values to compare.
        /// </summary>
        public override bool IsEqualTo(MaterialStrength other) {
            return other is ElasticStrength ? true : false;
        }
    }

    /// <summary>
    /// Mohr-Coulomb criterion from cohesion, friction angle and tensile strength; the two strengths
    /// are pressures and the friction angle is an angle.
    /// </summary>
    public class MohrCoulombStrength : MaterialStrength {
        public MohrCoulombStrength(MaterialData m) : base(m) {
        }

        /// <summary>
        /// Values go through the new object's setters, so each raises PropertyChanged on it when
        /// the copied value differs from zero.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m) {
            return new MohrCoulombStrength(m) {
                TensileStrength = TensileStrength,
                FrictionAngle = FrictionAngle,
                Cohesion = Cohesion
            };
        }

        /// <summary>
        /// Copies only when the source is also Mohr-Coulomb and usePeak is true; otherwise only the
        /// base step runs.
        /// </summary>
        public override void copyFrom(MaterialStrength s, bool usePeak = true) {
            base.copyFrom(s, usePeak);
            var mc = s as MohrCoulombStrength;
            if(mc != null && usePeak) {
                TensileStrength = mc.TensileStrength;
                FrictionAngle = mc.FrictionAngle;
                Cohesion = mc.Cohesion;
            }
        }

        /// <summary>
        /// Cohesion and tensile strength default to zero pressure in the given units; the friction
        /// angle is 35 and is not converted.
        /// </summary>
        public override void restoreDefaults(Units units) {
            Cohesion = units.convert_pressure(0, 1);
            TensileStrength = units.convert_pressure(0, 1);
            FrictionAngle = 35;
        }

        /// <summary>
        /// Writes the backing fields under fixed item names, which fromXML reads back.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("FrictionAngle", _frictionAngle);
            xStrength.Item("Cohesion", _cohesion);
            return xStrength;
        }

        /// <summary>
        /// Assigns the fields directly, so no PropertyChanged is raised; a missing item keeps the
        /// current value.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
            _frictionAngle = xStrength.Item("FrictionAngle", _frictionAngle);
            _cohesion = xStrength.Item("Cohesion", _cohesion);
        }

        /// <summary>
        /// The friction angle is an angle, so only the two pressures are converted, written
        /// straight to the fields without change notifications.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            _tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, nameof(TensileStrength))]
        public double TensileStrength {
            get {
                return _tensileStrength;
            }
            set {
                if(_tensileStrength != value) {
                    var old = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged(nameof(TensileStrength), old, value);
                }
            }
        }

        [DisplayName("Friction Angle")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Peak Friction Angle", "[0,90]", Unit.UnitType.ANGLE, nameof(FrictionAngle))]
        public double FrictionAngle {
            get {
                return _frictionAngle;
            }
            set {
                if(_frictionAngle != value) {
                    var old = _frictionAngle;
                    _frictionAngle = value;
                    RaisePropertyChanged(nameof(FrictionAngle), old, value);
                }
            }
        }

        [SearchableProperty(true, true)]
        [DisplayProperty("Peak Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, nameof(Cohesion))]
        public double Cohesion {
            get {
                return _cohesion;
            }
            set {
                if(_cohesion != value) {
                    var old = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged(nameof(Cohesion), old, value);
                }
            }
        }
        
        /// <summary>
        /// Empty tree unless the project is an Examine3Project. Otherwise it lists the strength
        /// type selector with the NONE filter, then cohesion, friction angle and tensile strength.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj) {
            var proj3D = proj as Examine3Project;
            var tree = new RFCPropertyTree(this);
            if(proj3D != null) {
                tree.AddNodeToRoot(nameof(strengthType), eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot(nameof(Cohesion));
                tree.AddNodeToRoot(nameof(FrictionAngle));
                tree.AddNodeToRoot(nameof(TensileStrength));
            }
            return tree;
        }

        /// <summary>
        /// Exact double comparison of all three values; false for null or any other criterion.
        /// </summary>
        public override bool IsEqualTo(MaterialStrength other) {
            var mc = other as MohrCoulombStrength;
            return mc != null && Cohesion == mc.Cohesion &&
                   FrictionAngle == mc.FrictionAngle && TensileStrength == mc.TensileStrength;
        }
        #region private
        double _tensileStrength;
        double _frictionAngle;
        double _cohesion;
        #endregion
    }

    /// <summary>
    /// Hoek-Brown criterion from intact compressive strength and the mb and s parameters.
    /// </summary>
    public class HoekBrownStrength : MaterialStrength {
        public HoekBrownStrength(MaterialData m) : base(m) {
        }

        /// <summary>
        /// Sets the protected fields directly in the initializer, so the copy raises no
        /// PropertyChanged, unlike the Mohr-Coulomb clone.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m) {
            return new HoekBrownStrength(m) {
                _intactCompressiveStrength = IntactCompressiveStrength,
                _mbParameter = MbParameter,
                _sParameter = SParameter
            };
        }

        /// <summary>
        /// Only SParameter goes through its setter and can raise PropertyChanged. The compressive
        /// strength (100 converted to the given units) and mb are written straight to their fields.
        /// </summary>
        public override void restoreDefaults(Units units) {
            _intactCompressiveStrength = units.convert_pressure(100, 1);
            SParameter = 0.001; // This is for fractured rock
            _mbParameter = 1;
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            xStrength.Item("MbParameter", _mbParameter);
            xStrength.Item("SParameter", _sParameter);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            _intactCompressiveStrength = xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            _mbParameter = xStrength.Item("MbParameter", _mbParameter);
            _sParameter = xStrength.Item("SParameter", _sParameter);
        }

        /// <summary>
        /// With usePeak true, the three values are copied through their setters, so each raises
        /// PropertyChanged when it differs; that path needs the source to be a HoekBrownStrength.
        /// </summary>
        public override void copyFrom(MaterialStrength s, bool usePeak = true) {
            base.copyFrom(s, usePeak);
            var hoek = s as HoekBrownStrength;
            if(usePeak) {
                IntactCompressiveStrength = hoek.IntactCompressiveStrength;
                MbParameter = hoek.MbParameter;
                SParameter = hoek.SParameter;
            }
        }

        /// <summary>
        /// Only the compressive strength has a unit. It goes through the setter, so a change raises
        /// PropertyChanged, unlike the Mohr-Coulomb conversion.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            IntactCompressiveStrength = Units.SpecialConversions(_intactCompressiveStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        [DisplayName("Intact Compressive Strength")]
        [SearchableProperty(true, true)]
        [SubDialogProperty]
        [DisplayProperty("Compressive Strength", "(0,inf)", Unit.UnitType.PRESSURE, nameof(IntactCompressiveStrength))]
        public double IntactCompressiveStrength {
            get {
                return _intactCompressiveStrength;
            }
            set {
                if(_intactCompressiveStrength != value) {
                    var old = _intactCompressiveStrength;
                    _intactCompressiveStrength = value;
                    RaisePropertyChanged(nameof(IntactCompressiveStrength), old, value);
                }
            }
        }

        [DisplayName("mb")]
        [SearchableProperty(true, true)]
        [DisplayProperty("mb Parameter", "[0,inf)", Unit.UnitType.UNITLESS, nameof(MbParameter))]
        public double MbParameter {
            get {
                return _mbParameter;
            }
            set {
                if(_mbParameter != value) {
                    var old = _mbParameter;
                    _mbParameter = value;
                    RaisePropertyChanged(nameof(MbParameter), old, value);
                }
            }
        }

        [DisplayName("s")]
        [SearchableProperty(true, true)]
        [DisplayProperty("s Parameter", "[0,inf)", Unit.UnitType.UNITLESS, nameof(SParameter))]
        public double SParameter {
            get {
                return _sParameter;
            }
            set {
                if(_sParameter != value) {
                    var old = _sParameter;
                    _sParameter = value;
                    RaisePropertyChanged(nameof(SParameter), old, value);
                }
            }
        }

        /// <summary>
        /// Same layout as Mohr-Coulomb: empty unless the project is an Examine3Project, otherwise
        /// the type selector, then compressive strength, mb and s.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj) {
            var proj3D = proj as Examine3Project;
            var tree = new RFCPropertyTree(this);
            if(proj3D != null) {
                tree.AddNodeToRoot(nameof(strengthType), eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot(nameof(IntactCompressiveStrength));
                tree.AddNodeToRoot(nameof(MbParameter));
                tree.AddNodeToRoot(nameof(SParameter));
            }
            return tree;
        }

        /// <summary>
        /// Exact comparison of all three values; false for null or another criterion. Because of
        /// the as cast, an instance of a subclass also passes the type test.
        /// </summary>
        public override bool IsEqualTo(MaterialStrength other) {
            var hb = other as HoekBrownStrength;
            return hb != null && IntactCompressiveStrength == hb.IntactCompressiveStrength &&
                   MbParameter == hb.MbParameter && SParameter == hb.SParameter;
        }
        #region private
        /// <summary>
        /// Protected so derived criteria can reach the values; writing them directly skips the
        /// setters and their PropertyChanged.
        /// </summary>
        protected double _intactCompressiveStrength;
        protected double _mbParameter;
        protected double _sParameter;
        #endregion
    }
}
