/*
 * Holds the options for importing a Rocfall2 model: two switches that convert point seeders to
 * line seeders and line seeders to plane seeders, plus an extrusion depth and a seeder extrusion
 * depth. buildTree reads the current switch values, so the property grid lists the seeder depth
 * only while a switch is on. IsValid applies the depth check under the same condition.
 */
using LORRAVIA;

namespace Rocfall3
{
    public class ImportRocfall2Options : IRFCProperty
    {
        [DisplayProperty("Import Point Seeders as Line Seeders", "importPointSeedersAsLineSeeders")]
        [ResettingProperty]
        public bool importPointSeedersAsLineSeeders { get; set; }
        [DisplayProperty("Import Line Seeders as Plane Seeders", "importLineSeedersAsPlaneSeeders")]
        [ResettingProperty]
        public bool importLineSeedersAsPlaneSeeders { get; set; }
        [DisplayProperty("Extrusion Depth", "[0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "extrudeDepth" )]
        public double extrudeDepth { get; set; }
        [DisplayProperty("Seeder Extrusion Depth", "[0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "seederExtrustionDepth")]
        public double seederExtrustionDepth { get; set; }

        public ImportRocfall2Options()
        {
            init();
        }
        /// <summary>
        /// The defaults are an extrusion depth of 100, a seeder depth of 10 and both switches off,
        /// so a new instance passes IsValid.
        /// </summary>
        private void init()
        {
            extrudeDepth = 100.0;
            seederExtrustionDepth = 10.0;
            importPointSeedersAsLineSeeders = false;
            importLineSeedersAsPlaneSeeders = false;
        }
        public RFCPropertyTree buildTree (IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("extrudeDepth", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("importPointSeedersAsLineSeeders", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("importLineSeedersAsPlaneSeeders", eRFCPropertyTreeFilters.NONE);

            // With both switches off, no seeder is extruded, so the seeder depth is left out of
            // the grid.
            if (importPointSeedersAsLineSeeders || importLineSeedersAsPlaneSeeders)
            {
                tree.AddNodeToRoot("seederExtrustionDepth", eRFCPropertyTreeFilters.NONE);
            }

            return tree;
        }

        public bool IsValid(out string exceptionStr)
        {
            exceptionStr = string.Empty;

            if (importPointSeedersAsLineSeeders || importLineSeedersAsPlaneSeeders)
            {
                // The comparison is strict, so equal depths pass. With an extrusion depth of 100,
                // a seeder depth of 10 passes and 120 fails with the message below.
                if (extrudeDepth < seederExtrustionDepth)
                {
                    exceptionStr = "Seeder extrusion depth cannot be larger than extrusion depth";
                    return false;
                }
            }
            return true;
        }
    }
}
