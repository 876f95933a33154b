/*
 * Defines clustering methods and string constants for their dropdown text and tooltips; each enum
 * description repeats the matching Consts string word for word, so changing one text means
 * changing both.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using UnitParsingConverter;

namespace LORRAVIA {
    public enum ClusteringMethods {
        [Description("Number of Data Points")]
        SIZE,
        [Description("Distance to Centroid")]
        DISTANCE,
        [Description("Average Data Value")]
        AVERAGE,
        [Description("Cumulative Data Value")]
        TOTAL
    }

    /// <summary>
    /// Static, so the constants are reached as Consts.SIZE and so on, for example from WPF
    /// resources as the justification states.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "WPF Resources")]
    public static class Consts {
        //Clustering method dropdowns
        public const string SIZE = "Number of Data Points";
        public const string DISTANCE = "Distance to Centroid";
        public const string AVERAGE = "Average Data Value";
        public const string TOTAL = "Cumulative Data Value";

        //Clustering method tooltips
        public const string SIZE_TOOLTIP = "The largest cluster is the one with the most data points";
        /// <summary>
        /// Under DISTANCE a cluster is ranked by the distance from its centroid to its outermost
        /// point, not by how many points it holds.
        /// </summary>
        public const string DISTANCE_TOOLTIP = "The largest cluster is the one with the greatest distance from its centroid to its outermost point";
        public const string AVERAGE_TOOLTIP = "The largest cluster is the one with the greatest average data value";
        public const string TOTAL_TOOLTIP = "The largest cluster is the one with the greatest total data value";
    }
}
