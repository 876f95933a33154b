/*
 * Holds the parameters of a simple hyperbolic joint slip criterion: peak and residual adhesion,
 * peak and residual friction, and a dilation ratio, on top of the shared JointSetSlipCriterion
 * state. The constructors set or copy these values and clone also carries the base dilation and
 * orientation settings. toXML and fromXML call the base first and then use five matching keys, so
 * values written by one come back into the same properties through the other. Only the two
 * adhesions are treated as pressures when units change.
 */
using LORRAVIA;

namespace RS3 {
    public class HyperbolicSimpleSlipCriterion : JointSetSlipCriterion {
        private double _peakFric;
        #region Constructors and Copy
        public HyperbolicSimpleSlipCriterion() {
            peakAdhesion = 0.0;
            peakFric = 20.0;
            residAdhesion = 0.0;
            residFric = 10.0;
            UseSSR = true;
            dilationRatio = 0.0;
        }

        /// <summary>
        /// Copies the five hyperbolic values and UseSSR from other into this instance. The base
        /// dilation angle and orientations are not assigned here, while clone does assign them.
        /// </summary>
        public HyperbolicSimpleSlipCriterion(HyperbolicSimpleSlipCriterion other) {
            peakAdhesion = other.peakAdhesion;
            peakFric = other.peakFric;
            residAdhesion = other.residAdhesion;
            residFric = other.residFric;
            UseSSR = other.UseSSR;
            dilationRatio = other.dilationRatio;
        }

        public override JointSetSlipCriterion clone() {
            // Runs the default constructor first and then overwrites every value with this
            // instance's value. The orientations are passed through new LinearDirection(...) and
            // Clone() instead of being shared as references.
            return new HyperbolicSimpleSlipCriterion() {
                DilationAngle = this.DilationAngle,
                SelectedDirectionType = this.SelectedDirectionType,
                JointLinearOrientation = new LinearDirection(this.JointLinearOrientation),
                JointPlanarOrientation = this.JointPlanarOrientation.Clone(),
                peakAdhesion = this.peakAdhesion,
                peakFric = this.peakFric,
                residAdhesion = this.residAdhesion,
                residFric = this.residFric,
                dilationRatio = this.dilationRatio,
                UseSSR = this.UseSSR
            };
        }

        // Restore all variables to default 
        protected override void restoreDefaults(Units units) {
            base.restoreDefaults(units);

            // Even a zero adhesion is sent through convert_pressure, so both adhesions are reset
            // along the same path as any pressure default. The friction angles and the dilation
            // ratio are set as plain numbers.
            peakAdhesion = units.convert_pressure(0.0, 1);
            peakFric = 20.0;
            residFric = 10.0;
            residAdhesion = units.convert_pressure(0.0, 1);
            dilationRatio = 0.0;
        }

        #endregion

        #region XML/Conversion

        public override XObjectElement toXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc) {
            base.toXML(xJointSlip, xDoc);

            xJointSlip.Item("PeakAdhesion", peakAdhesion);
            xJointSlip.Item("PeakFriction", peakFric);
            xJointSlip.Item("ResidualAdhesion", residAdhesion);
            xJointSlip.Item("ResidualFriction", residFric);
            xJointSlip.Item("DilationRatio", dilationRatio);
            return xJointSlip;
        }

        public override void fromXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc) {
            base.fromXML(xJointSlip, xDoc);
            // Keys match those written by toXML and are read in the same order, after the base
            // state.
            peakAdhesion = xJointSlip.Item("PeakAdhesion", peakAdhesion);
            peakFric = xJointSlip.Item("PeakFriction", peakFric);
            residAdhesion = xJointSlip.Item("ResidualAdhesion", residAdhesion);
            residFric = xJointSlip.Item("ResidualFriction", residFric);
            dilationRatio = xJointSlip.Item("DilationRatio", dilationRatio);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            // Only the two adhesions are rescaled; peakFric, residFric and dilationRatio keep
            // their numbers across a unit change.
            peakAdhesion = Units.SpecialConversions(peakAdhesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            residAdhesion = Units.SpecialConversions(residAdhesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        #endregion

        #region Properties     
        public double peakAdhesion { get; set; }

        /// <summary>
        /// Plain wrapper over _peakFric with no change notification, unlike the Mohr-Coulomb
        /// criterion's peakFric.
        /// </summary>
        public double peakFric
        {
            get { return _peakFric;}
            set { _peakFric = value;}
        }

        public double residAdhesion { get; set; }

        public double residFric { get; set; }

        public double dilationRatio { get; set; }
        #endregion
    }
}
