/*
 * Holds the Barton-Bandis joint slip parameters on top of the shared JointSetSlipCriterion state:
 * JCS, JRC, residual friction and a residual-strength flag. The class moves these values through
 * its constructors, clone, the XML round trip and unit changes. toXML and fromXML both handle the
 * base state first and then use the same four keys, so an element written by one reads back into
 * the same fields through the other. ConvertToUnit rescales only JCS.
 */
using LORRAVIA;

namespace RS3 {
    public class BartonBandisSlipCriterion : JointSetSlipCriterion {
        #region Constructors and Copy
        public BartonBandisSlipCriterion() {
            JCS = 90.0;
            JRC = 9.0;
            residFric = 28.0;
            residStrength = false;
            UseSSR = true;
        }

        /// <summary>
        /// Copies the four Barton-Bandis values and UseSSR from other into this instance. The base
        /// dilation angle and orientations are not assigned here, while clone does assign them.
        /// </summary>
        public BartonBandisSlipCriterion(BartonBandisSlipCriterion other) {
            JCS = other.JCS;
            JRC = other.JRC;
            residFric = other.residFric;
            residStrength = other.residStrength;
            UseSSR = other.UseSSR;

        }

        public override JointSetSlipCriterion clone() {
            // Builds a new instance through the default constructor and then overwrites its
            // values. The base dilation angle, direction type and orientations are carried as well
            // as the Barton-Bandis values. The orientations go through new LinearDirection(...)
            // and Clone() rather than being assigned as references.
            return new BartonBandisSlipCriterion() {
                DilationAngle = this.DilationAngle,
                SelectedDirectionType = this.SelectedDirectionType,
                JointLinearOrientation = new LinearDirection(this.JointLinearOrientation),
                JointPlanarOrientation = this.JointPlanarOrientation.Clone(),
                residStrength = this.residStrength,
                residFric = this.residFric,
                JCS = this.JCS,
                JRC = this.JRC,
                UseSSR = this.UseSSR
            };
        }

        // Restore all variables to default 
        protected override void restoreDefaults(Units units) {
            base.restoreDefaults(units);

            // Unlike the constructor, which stores a plain 90.0, the reset passes 90 through the
            // given units' convert_pressure, so the stored JCS follows that unit system.
            JCS = units.convert_pressure(90.0, 1);
            JRC = 9.0;
            residFric = 28.0;
            residStrength = false;
        }

        #endregion

        #region XML/Conversion

        public override XObjectElement toXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc) {
            base.toXML(xJointSlip, xDoc);

            xJointSlip.Item("JCS", JCS);
            xJointSlip.Item("JRC", JRC);
            xJointSlip.Item("ResidualFriction", residFric);
            xJointSlip.Item("ResidualStrength", residStrength);
            return xJointSlip;
        }

        public override void fromXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc) {
            base.fromXML(xJointSlip, xDoc);
            // Reads the same keys that toXML writes, after the base class has read its own state.
            JCS = xJointSlip.Item("JCS", JCS);
            JRC = xJointSlip.Item("JRC", JRC);
            residFric = xJointSlip.Item("ResidualFriction", residFric);
            residStrength = xJointSlip.Item("ResidualStrength", residStrength);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            // JCS is the only value converted between unit systems; JRC, residFric and
            // residStrength keep their numbers.
            JCS = Units.SpecialConversions(JCS, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        #endregion

        #region Properties
        public double JCS { get; set; }

        public double JRC { get; set; }

        public double residFric { get; set; }

        public bool residStrength { get; set; }
        #endregion
    }
}
