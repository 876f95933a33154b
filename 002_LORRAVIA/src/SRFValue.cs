using System;

namespace LORRAVIA
{
    /// <summary>
    /// Class that represents a strength reduction factor analysis result.
    /// </summary>
    public class SRFValue : IEquatable<SRFValue>
    {
        public SRFValue(double srf, double maxTotalDisplacement, bool converged)
        {
            SRF = srf;
            MaxTotalDisplacement = maxTotalDisplacement;
            Converged = converged;
        }

        /// <summary>
        /// The actual computed value of the SRF factor
        /// </summary>
        public double SRF { get; set; }
        /// <summary>
        /// The actual max total displacement reported by the analysis
        /// </summary>
        public double MaxTotalDisplacement { get; set; }
        /// <summary>
        /// Did this SRF value converge to a solution
        /// </summary>
        public bool Converged { get; set; }
        /// <summary>
        /// Represents not doing SRF analysis
        /// </summary>
        public static SRFValue SRFNONE = new SRFValue(0.0, -1.0, true);
        /// <summary>
        /// Tell each stage to compute its own SRF value - i.e. we cannot solve the whole model in SRF mode simplfy find a solution in SRF mode
        /// for each stage.
        /// </summary>
        public static SRFValue SRFALL = new SRFValue(Double.MaxValue, -1.0, true);

        /// <summary>
        /// Do a base compare on the SRF value of two SRF factor objects. Nobody else uses the max total disp or converged members.
        /// </summary>
        public bool Equals(SRFValue other)
        {
            // Only SRF is compared; displacement and convergence never affect equality or hashing,
            // keeping GetHashCode consistent with Equals.
            bool thisIsEqualToOther = false;
            if (other != null)
            {
                thisIsEqualToOther = this.SRF == other.SRF;
            }
            return thisIsEqualToOther;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !this.GetType().Equals(obj.GetType()))
                return false;
            SRFValue v2 = (SRFValue)obj;
            return this.Equals(v2);
        }

        public static bool operator ==(SRFValue v1, SRFValue v2)
        {
            if (((object)v1 == null) || ((object)v2 == null))
                return Object.Equals(v1, v2);
            return v1.Equals(v2);
        }

        public static bool operator !=(SRFValue v1, SRFValue v2)
        {
            // This null check calls the overloaded == above, which handles nulls through casts to
            // object, so it does not recurse.
            if ((v1 == null) || (v2 == null))
                return !Object.Equals(v1, v2);
            return !v1.Equals(v2);
        }

        public override int GetHashCode()
        {
            return this.SRF.GetHashCode();
        }
    }
}
