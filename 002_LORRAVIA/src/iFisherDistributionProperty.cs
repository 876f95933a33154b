/*
 * Fisher distribution settings: an on/off flag, a dip and a dip direction, and a spread given
 * either as a standard deviation or as Fisher K.
 */
using LORRAVIA;

namespace LORRAVIA
{
    public interface iFisherDistributionProperty
    {
        /// <summary>
        /// The enum is nested inside the interface, which C# 8 or later allows. FisherDistOption
        /// chooses whether FisherStDv or FisherK describes the spread.
        /// </summary>
        public enum fisherDistOption {
            [LORRAVIA.DescriptionWithFileLabel("Standard Deviation", "StdDev")]
            OPTION_USE_STDV,
            [LORRAVIA.DescriptionWithFileLabel("Fisher K", "FisherK")]
            OPTION_USE_FISHERK
        };

        fisherDistOption FisherDistOption { get; set; }

        bool useFisherDistribution { get; set; }
        double FisherDip { get; set; }
        double FisherDipDirection { get; set; }
        double FisherStDv { get; set; }
        double FisherK { get; set; }
    }
}
