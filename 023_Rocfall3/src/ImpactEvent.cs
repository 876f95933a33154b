/*
 * Extends the rock hit event with the details of one impact: the surface type and index struck,
 * the distance to the slope, the impact mechanism, the contact point and whether ground was hit.
 * The base constructor calls the virtual init, which this class overrides, so the impact defaults
 * are in place before any caller can touch the event. setImpact then overwrites all six impact
 * values together. The properties have private setters, so init and setImpact are the only code
 * that changes them.
 */
using devDept.Geometry;
using RF3Engine;
using LORRAVIA;
using Point2D = devDept.Geometry.Point2D;

namespace Rocfall3
{
    /// <summary>
    /// Stores a single impact event.
    /// </summary>
    public class ImpactEvent : RockHitEvent
    {

       

        /// <summary>
        /// Each value has its own label, so a type read back by its label is the type written.
        /// Files saved while value 2 shared value 0's label "ContinuousSlip" read it as 0.
        /// </summary>
        public enum eImpactType
        {
            /// <summary>
            /// The first string is the text shown to users and the second is the label used when
            /// reading and writing files, so renaming a file label changes how saved types are read
            /// back.
            /// </summary>
            [DescriptionWithFileLabel("Continuous Slip", "ContinuousSlip")]
            CONTINUOUS_SLIP = 0,

            [DescriptionWithFileLabel("Continuous Stick", "ContinuousStick")]
            IMPACT_CONT_STICK = 1,

            [DescriptionWithFileLabel("Impact Continuous Slip", "ImpactContinuousSlip")]
            IMPACT_CONT_SLIP = 2,

            [DescriptionWithFileLabel("Slip-Reversal (Compression)", "Slip-Reversal(Compression)")]
            IMPACT_SLIP_REVERSE_COMP = 3,

            [DescriptionWithFileLabel("Slip-Stick (Compression)", "Slip-Stick(Compression)")]
            IMPACT_SLIP_STICK_COMP = 4,

            [DescriptionWithFileLabel("Slip-Reversal (Restitution)", "Slip-Reversal(Restitution)")]
            IMPACT_SLIP_REVERSE_REST = 5,

            [DescriptionWithFileLabel("Slip-Stick (Restitution", "Slip-Stick(Restitution")]
            IMPACT_SLIP_STICK_REST = 6,

            [DescriptionWithFileLabel("Jam", "Jam")]
            IMPACT_JAM = 7
        };


        /// <summary>
        /// The base constructor has already dispatched to the override of init, so init runs twice
        /// for a new ImpactEvent; the second run only reassigns the same constants.
        /// </summary>
        public ImpactEvent()
        {
            init();
        }
        /// <summary>
        /// An index of -1 means no surface has been recorded yet. impactType and impactPoint are
        /// not reset here, so until setImpact runs they keep the language defaults: CONTINUOUS_SLIP
        /// (0) and null.
        /// </summary>
        protected override void init()
        {
            base.init();
            impactIndex = -1;
            impactSurfaceType = 0;
            impactDistanceToSlope = 0.0;
            impactGround = false;
        }


        public void setImpact(int impactSurfaceType_, int impactIndex_, double impactDistanceToSlope_,
                       eImpactType impactType_, Point2D impactPoint_, bool impactGround_)
        {
            this.impactSurfaceType = impactSurfaceType_;
            this.impactIndex = impactIndex_;
            this.impactDistanceToSlope = impactDistanceToSlope_;
            this.impactType = impactType_;
            this.impactGround = impactGround_;
            // The coordinates are copied into a new Point2D, so later changes to the argument do
            // not move the stored point. A null impactPoint_ throws here, after the other five
            // values have already been assigned.
            impactPoint = new Point2D(impactPoint_.X, impactPoint_.Y);
        }

        #region Properties
        #region impactSurfaceType
        public int impactSurfaceType { get; private set; }
        #endregion

        #region impactIndex
        public int impactIndex { get; private set; }

        #endregion

        #region impactDistanceToSlope
        public double impactDistanceToSlope { get; private set; }

        #endregion

        #region impactType
        public eImpactType impactType { get; private set; }
        #endregion

        #region impactPoint
        public Point2D impactPoint { get; private set; }
        #endregion

        #region impactGround
        public bool impactGround { get; private set; }

        #endregion
        #endregion
    }
}
