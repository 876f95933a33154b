/*
 * Extends the end-anchored bolt with one joint-shear flag and leaves every other value to
 * EndAnchoredBolt. Each override calls the base first and then handles the flag. As a result the
 * XML holds the base keys followed by FullyBondedIsJointShear, and the property tree lists
 * IsJointShear after the base nodes.
 */
using LORRAVIA;

namespace RS3
{
    public class FullyBondedBolt : EndAnchoredBolt, IBoltJointShear, IBoltFacePlate
    {

        private bool _isJointShear;

        public FullyBondedBolt() : base()
        {
        }

        /// <summary>
        /// The base call is the parameterless constructor, so copying happens once, through the
        /// override below.
        /// </summary>
        public FullyBondedBolt(Bolt other) : base()
        {
            this.copyFrom(other);
        }

        public override BoltType BoltType => BoltType.FULLY_BONDED;

        public override void copyFrom(Bolt temp)
        {
            if (temp == null) return;
            // The base copy runs for any source; the joint shear flag is copied only from a
            // fully bonded source.
            base.copyFrom(temp);
            if (temp is FullyBondedBolt)
            {
                var bolt = temp as FullyBondedBolt;

                this.IsJointShear = bolt.IsJointShear;
            }
        }

        [DisplayProperty("Is Joint Shear", "IsJointShear")]
        public bool IsJointShear
        {
            get
            {
                return this._isJointShear;
            }
            set
            {
                if (this._isJointShear == value)
                    return;

                bool isJointShear = this._isJointShear;
                this._isJointShear = value;
                RaisePropertyChanged("IsJointShear", isJointShear, value);
            }
        }

        /// <summary>
        /// Same πd²/4 as the base, on the inherited Diameter.
        /// </summary>
        public override double getCrossSectionalArea()
        {
            return System.Math.PI * this.Diameter * this.Diameter / 4.0;
        }

        public override Bolt clone()
        {
            return new FullyBondedBolt(this);
        }

        /// <summary>
        /// The base reset does not touch the flag, so it is cleared here.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);

            this.IsJointShear = false;
        }

        /// <summary>
        /// Writes into the same element the base filled and returns it, so the caller gets one
        /// element holding both sets of keys.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBoltType, xDoc);

            xBoltType.Item("FullyBondedIsJointShear", this._isJointShear);

            return xBoltType;
        }

        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xBoltType, xDoc);

            this.IsJointShear = xBoltType.Item("FullyBondedIsJointShear", this._isJointShear);
        }

        /// <summary>
        /// IsJointShear has no unit, so all conversion is done by the base.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);

            tree.AddNodeToRoot("IsJointShear");
            
            return tree;
        }
    }
}
