/*
 * Holds the Mohr-Coulomb joint slip parameters on top of the shared JointSetSlipCriterion state:
 * peak tensile strength, cohesion and friction, a residual flag, and residual tensile strength,
 * friction and cohesion. The three peak values have backing fields and notifying setters. When a
 * setter sees a real change, it passes the old and new value to RaisePropertyChanged. clone,
 * restoreDefaults and fromXML write those backing fields directly, so they raise nothing, while
 * the constructors and ConvertToUnit go through some of the setters. toXML and fromXML use
 * matching keys after the base class handles its own state.
 */
using LORRAVIA;

namespace RS3 {
    public class MohrCoulombSlipCriterion : JointSetSlipCriterion {
        private double _tensileStrength;
        private double _peakCohe;
        private double _peakFric;
        #region Constructors/Copy

        // default constructor
        public MohrCoulombSlipCriterion() {
            _tensileStrength = 0.0;
            peakCohe = 0.0;
            // The field starts at 0, so assigning 35 through the setter raises PeakFric with old
            // value 0 and new value 35. The peakCohe assignment above it raises nothing, because 0
            // equals the field's starting value.
            peakFric = 35.0;
            resid = false;
            residTensile = 0.0;
            residFric = 0.0;
            residCohe = 0.0;
            UseSSR = true;
        }

        // copy constructor
        public MohrCoulombSlipCriterion(MohrCoulombSlipCriterion other) {
            // The tensile strength is copied straight into its field. peakCohe and peakFric go
            // through their setters, so any non-zero source value raises a change notification on
            // the new object.
            _tensileStrength = other._tensileStrength;
            peakCohe = other.peakCohe;
            peakFric = other.peakFric;
            resid = other.resid;
            residTensile = other.residTensile;
            residFric = other.residFric;
            residCohe = other.residCohe;
            UseSSR = other.UseSSR;

        }

        public override JointSetSlipCriterion clone() {
            // Every Mohr-Coulomb value is written to a field, so none of the peak setters run and
            // no notifications fire. The default constructor's values are overwritten, and the
            // orientations are passed through new LinearDirection(...) and Clone().
            return new MohrCoulombSlipCriterion() {
                DilationAngle = this.DilationAngle,
                SelectedDirectionType = this.SelectedDirectionType,
                JointLinearOrientation = new LinearDirection(this.JointLinearOrientation),
                JointPlanarOrientation = this.JointPlanarOrientation.Clone(),
                _tensileStrength = this._tensileStrength,
                _peakCohe = this._peakCohe,
                _peakFric = this._peakFric,
                resid = this.resid,
                residTensile = this.residTensile,
                residFric = this.residFric,
                residCohe = this.residCohe,
                UseSSR = this.UseSSR
                
            };
        }

        // Restore all variables to default 
        protected override void restoreDefaults(Units units) {
            base.restoreDefaults(units);

            // Writes the backing fields directly, so resetting, for example, a peak friction of 30
            // back to 35 raises no PeakFric notification. None of these zero defaults is passed
            // through the units.
            _tensileStrength = 0.0;

            _peakCohe = 0.0;
            _peakFric = 35.0;

            resid = false;
            residFric = 0.0;
            residTensile = 0.0;
            residCohe = 0.0;
        }

        #endregion

        #region XML/Conversion

        public override XObjectElement toXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc) {
            base.toXML(xJointSlip, xDoc);

            // Peak values are written from their backing fields; the boolean resid is stored under
            // the key Residual.
            xJointSlip.Item("TensileStrength", _tensileStrength);
            xJointSlip.Item("PeakCohesion", _peakCohe);
            xJointSlip.Item("PeakFriction", _peakFric);
            xJointSlip.Item("Residual", resid);
            xJointSlip.Item("ResidualTensile", residTensile);
            xJointSlip.Item("ResidualCohesion", residCohe);
            xJointSlip.Item("ResidualFriction", residFric);

            return xJointSlip;
        }

        public override void fromXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc) {
            base.fromXML(xJointSlip, xDoc);
            // Reads into the backing fields and so bypasses the setters and their notifications.
            // The keys are the same ones toXML writes.
            _tensileStrength = xJointSlip.Item("TensileStrength", _tensileStrength);
            _peakCohe = xJointSlip.Item("PeakCohesion", _peakCohe);
            _peakFric = xJointSlip.Item("PeakFriction", _peakFric);
            resid = xJointSlip.Item("Residual", resid);
            residTensile = xJointSlip.Item("ResidualTensile", residTensile);
            residCohe = xJointSlip.Item("ResidualCohesion", residCohe);
            residFric = xJointSlip.Item("ResidualFriction", residFric);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            // Tensile strength and peak cohesion are converted through their setters, so each
            // raises its notification with the old and new number whenever the conversion changes
            // it. The residual values are plain properties and change silently. peakFric and
            // residFric are not converted.
            tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            peakCohe = Units.SpecialConversions(_peakCohe, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            residTensile = Units.SpecialConversions(residTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            residCohe = Units.SpecialConversions(residCohe, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        #endregion

        #region Properties
        //use this method for setting the property of the elements
        public double tensileStrength
        {
            get
            {
                return _tensileStrength;
            }
            set
            {
                // Compares through the getter and skips both the store and the notification when
                // the value is unchanged. For example, setting 0 on a freshly constructed instance
                // raises nothing.
                if (tensileStrength != value)
                {
                    double _oldvalue = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", _oldvalue, value);
                }
            }
        }
        public double peakCohe {
            get {
                return _peakCohe;
            }
            set { 
                // Same pattern as tensileStrength; the notification name is PeakCohe, which
                // differs from the XML key PeakCohesion.
                if (peakCohe != value)
                {
                    double _oldvalue = _peakCohe;
                    _peakCohe = value;
                    RaisePropertyChanged("PeakCohe", _oldvalue, value);
                }
            }
        }
        public double peakFric
        {
            get
            {
                return _peakFric;
            }
            set
            {
                // Compares the field directly, with the same effect as comparing through the
                // getter; the notification name is PeakFric.
                if (_peakFric != value)
                {
                    double _oldvalue = _peakFric;
                    _peakFric = value;
                    RaisePropertyChanged("PeakFric", _oldvalue, value);
                }
            }
        }
        /// <summary>
        /// The residual flag and residual values are auto-properties with no change notification;
        /// ConvertToUnit assigns the residual tensile strength and cohesion directly.
        /// </summary>
        public bool resid { get; set; }
        public double residTensile { get; set; }
        public double residFric { get; set; }
        public double residCohe { get; set; }

        #endregion
    }
}
