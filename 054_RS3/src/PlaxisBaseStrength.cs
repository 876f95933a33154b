/*
 * Abstract base for Plaxis-style strength models that holds the friction angle, cohesion, tensile
 * strength and dilation angle shared by its subclasses. restoreDefaults seeds these values, toXML
 * and fromXML write and read them under fixed keys after the base class handles its own part, and
 * ConvertToUnit rescales them between unit systems. Each property setter raises a change event
 * carrying the old and new value. Subclasses must supply internal_clone and buildTree, and can
 * pass a fresh instance to plaxisBaseCloneHelper to copy the shared values into it.
 */
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Base class for types of strength based on Plaxis.
    /// </summary>
    public abstract class PlaxisBaseStrength : MaterialStrength, IPlasticStrengthOnly
    {
        #region enums
        public enum ePlaxisInitialConsolidationCondition
        {
            [DescriptionWithFileLabel("Over Consolidation Ratio (OCR)", "OverConsolidationRatio")]
            OVER_CONSOLIDATION_RATIO,
            [DescriptionWithFileLabel("Initial Mean Stress", "InitialMeanStress")]
            INITIAL_MEAN_STRESS
        }

        public enum ePlaxisDilatancyCutoff
        {
            [DescriptionWithFileLabel("Deactivated", "Deactivated")]
            DEACVTIVATED,
            [DescriptionWithFileLabel("Activated", "Activated")]
            ACTIVATED
        }

        public enum ePlaxisDilationOption
        {
            [DescriptionWithFileLabel("Conditional", "Conditional")]
            CONDITIONAL,
            [DescriptionWithFileLabel("Rowe's", "Rowes")]
            ROWES
        }
        #endregion

        #region members
        /// <summary>
        /// Backing fields for the four shared parameters. restoreDefaults, fromXML and
        /// ConvertToUnit assign these directly rather than through the properties, so those paths
        /// raise no property-changed events.
        /// </summary>
        private double _frictionAngle;
        private double _cohesion;
        private double _tensileStrength;
        private double _dilationAngle;
        #endregion

        #region constructors

        public PlaxisBaseStrength(MaterialData m) : base(m) { }
        /// <summary>
        /// Copies through the public setters, so the target raises a change event for each value
        /// that differs. It also clones the unsaturated-soil settings and returns the same instance
        /// it was given, which lets a subclass create its object, pass it in and return the result.
        /// </summary>
        protected PlaxisBaseStrength plaxisBaseCloneHelper(PlaxisBaseStrength m)
        {
            m.FrictionAngle = FrictionAngle;
            m.Cohesion = Cohesion;
            m.TensileStrength = TensileStrength;
            m.DilationAngle = DilationAngle;
            m.UnsaturatedSoil.clone(UnsaturatedSoil);
            return m;
        }
        #endregion

        #region IRFCProperty
        public abstract override MaterialStrength internal_clone(MaterialData m);

        public abstract override RFCPropertyTree buildTree(IStagedProject proj);

        /// <summary>
        /// Pressures go through units.convert_pressure so they match the active unit system. Angles
        /// are stored as plain numbers: 30 for friction and 5 for dilation.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            IsPlastic = false;
            _frictionAngle = 30.0;
            _cohesion = units.convert_pressure(10.0, 1);
            _tensileStrength = units.convert_pressure(10.0, 1);
            _dilationAngle = 5.0;
            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // These key strings must stay identical to the ones read in fromXML, including their
            // spelling, or saved values will not be read back.
            xStrength.Item("FrictionAngleFailure", _frictionAngle);
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("DilationAnlge", _dilationAngle);

            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {               
                // The base class reads its part first, in the same order that toXML writes it.
                base.fromXML(xStrength, xDoc);
                _frictionAngle = xStrength.Item("FrictionAngleFailure", _frictionAngle);
                _cohesion = xStrength.Item("Cohesion", _cohesion);
                _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
                _dilationAngle = xStrength.Item("DilationAnlge", _dilationAngle);
        }

        /// <summary>
        /// Only angle and pressure fields are converted.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Because these are direct field writes, bound views are not notified of the converted
            // values by this method.
            _frictionAngle = Units.SpecialConversions(_frictionAngle, oldUnit, newUnit, Unit.UnitType.ANGLE);
            _cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _dilationAngle = Units.SpecialConversions(_dilationAngle, oldUnit, newUnit, Unit.UnitType.ANGLE);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The range strings in these attributes are display metadata only. None of the setters
        /// below check them, so any double, including one outside the stated range, is stored.
        /// </summary>
        [DisplayProperty("Friction Angle", "[0,inf)", Unit.UnitType.ANGLE, "FrictionAngle")]
        public double FrictionAngle
        {
            get
            {
                return _frictionAngle;
            }

            set
            {
                // An exact double comparison: assigning the value already held raises nothing, so
                // repeated equal assignments produce no events.
                if (_frictionAngle != value)
                {
                    double old = _frictionAngle;
                    _frictionAngle = value;
                    RaisePropertyChanged("FrictionAngle", old, value);
                }
            }
        }
        [DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public double Cohesion
        {
            get
            {
                return _cohesion;
            }

            set
            {
                if (_cohesion != value)
                {
                    double old = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged("Cohesion", old, value);
                }
            }
        }
        [DisplayProperty("Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get
            {
                return _tensileStrength;
            }

            set
            {
                if (_tensileStrength != value)
                {
                    double old = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", old, value);
                }
            }
        }
        /// <summary>
        /// The upper bound shown here refers to the current friction angle, but neither setter
        /// links the two values. Lowering FrictionAngle below DilationAngle leaves both values
        /// unchanged.
        /// </summary>
        [DisplayProperty("Dilation Angle", "[0,FrictionAngle]", Unit.UnitType.ANGLE, "DilationAngle")]
        public double DilationAngle
        {
            get
            {
                return _dilationAngle;
            }

            set
            {
                if (_dilationAngle != value)
                {
                    double old = _dilationAngle;
                    _dilationAngle = value;
                    RaisePropertyChanged("DilationAngle", old, value);
                }
            }
        }
        #endregion
    }
}
