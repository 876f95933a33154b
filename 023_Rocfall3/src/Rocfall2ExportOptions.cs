/*
 * Holds which item kinds a Rocfall2 export includes, plus a point seeder threshold.
 */
namespace Rocfall3
{
    public struct Rocfall2ExportOptions
    {
        public bool IncludeBarriers { get; set; }
        public bool IncludeAreaSeeders { get; set; }
        public bool IncludePlaneSeeders { get; set; }
        public bool IncludeLineSeeders { get; set; }
        public bool IncludePointSeeders { get; set; }
        public double PointSeederThreshold { get; set; }
        public bool IncludeReferenceLines { get; set; }

        /// <summary>
        /// A plain new Rocfall2ExportOptions() has every flag false and a threshold of 0. This
        /// method turns on barriers and area, plane and line seeders, and sets the threshold to
        /// 1.0.
        /// </summary>
        public static Rocfall2ExportOptions Default()
        {
            return new Rocfall2ExportOptions
            {
                IncludeBarriers = true,
                IncludeAreaSeeders = true,
                IncludePlaneSeeders = true,
                IncludeLineSeeders = true,
                IncludePointSeeders = false,
                PointSeederThreshold = 1.0,
                IncludeReferenceLines = false
            };
        }
    }
}
