/*
 * Holds one rock density preset: descriptive strings, plus mean, standard deviation, min and max
 * density converted to the project's units. NaN marks a value that could not be parsed.
 * applyToData copies only the non-NaN values into a RockGroupData's density statistics, so missing
 * values leave the group's current settings in place.
 */
using LORRAVIA;
using System;

namespace Rocfall3
{
    public class RockDensityCommonType
    {

        /// <summary>
        /// Each numeric string is parsed and converted separately, so one unparsable value does not
        /// stop the others from being set.
        /// </summary>
        public RockDensityCommonType(Units units, string type_, string reference_, string mean_, string stdev_, string verification_, string location_, string min_, string max_)
        {
            try
            {
                type = type_;
                // Parsing uses the current culture, so a file written with '.' decimals can fail
                // to parse under a ',' culture and the value ends up as NaN. The values are in SI
                // (kg/m3) and converted to the project's units unrounded (-1 decimals).
                if (!double.TryParse(mean_, out mean))
                {
                    mean = double.NaN;
                }
                else {
                    mean = units.convert_density(mean, -1);
                }

                reference = reference_;

                if (!double.TryParse(stdev_, out stdev))
                {
                    stdev = double.NaN;
                }
                else
                {
                    stdev = units.convert_density(stdev, -1);
                }

                verification = verification_;
                location = location_;
                if (!double.TryParse(min_, out min))
                {
                    min = double.NaN;
                }
                else
                {
                    min = units.convert_density(min, -1);
                }

                if (!double.TryParse(max_, out max))
                {
                    max = double.NaN;
                }
                else
                {
                    max = units.convert_density(max, -1);
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Example: if mean parsed and stdev is NaN, only DensityStats.mean changes and its stdv
        /// keeps its previous value.
        /// </summary>
        public void applyToData(RockGroupData rgd)
        {
            
            if (!Double.IsNaN(this.mean))
            {
                rgd.DensityStats.mean = this.mean;
            }
            if (!Double.IsNaN(this.stdev))  
            {
                rgd.DensityStats.stdv = this.stdev;
            }
            if (!Double.IsNaN(this.min))
            {
                rgd.DensityStats.set_relative_min(this.min);
            }
            if (!Double.IsNaN(this.max))
            {
                rgd.DensityStats.set_relative_max(this.max);
            }
        }

        public string type { get; set; }
        public string reference { get; set; }
        public string verification { get; set; }
        public string location { get; set; }
        /// <summary>
        /// These are fields so the constructor can pass them directly to double.TryParse as out
        /// arguments.
        /// </summary>
        public double mean;
        public double stdev;
        public double min;
        public double max;
    }
}
