/*
 * Lists the bolt and support types, each tagged with a display description and a file label; the
 * values run from 0 to 19 with no gaps, so each integer in that range maps to one member.
 */
namespace LORRAVIA
{
    /// <summary>
    /// Used to specify the type of bolt
    /// </summary>
    public enum BoltType
    {
        [DescriptionWithFileLabel("End Anchored","EndAnchored")]
        END_ANCHORED = 0,
        [DescriptionWithFileLabel("Fully Bonded", "FullyBonded")]
        FULLY_BONDED = 1,
        [DescriptionWithFileLabel("Plain Strand Cable", "PlainStrandCable")]
        PLAIN_STRAND_CABLE = 2,
        /// <summary>
        /// Both strings contain a slash and name the combined type, while SPLIT_SET (16) and
        /// SWELLEX_ONLY_BOLT (17) list the two kinds separately.
        /// </summary>
        [DescriptionWithFileLabel("Swellex/Split-Sets", "Swellex/Split-Sets")]
        SWELLEX_BOLT = 3,
        [DescriptionWithFileLabel("Tieback", "Tieback")]
        TIEBACK_BOLT = 4,
        /// <summary>
        /// The description reads Geosynthetic but the file label stays GeoTextile, so the text
        /// shown and the label differ for this member.
        /// </summary>
        [DescriptionWithFileLabel("Geosynthetic", "GeoTextile")]
        GEOTEXTILE = 5,
        [DescriptionWithFileLabel("Grouted Tieback", "GroutedTieback")]
        GROUTED_TIEBACK = 6,
        [DescriptionWithFileLabel("Grouted Tieback (with friction)", "GroutedTiebackFriction")]
        GROUTED_TIEBACK_FRICTION = 7,
        /// <summary>
        /// The description reads Pile/Micro Pile, while the file label MicroPile has no slash.
        /// </summary>
        [DescriptionWithFileLabel("Pile/Micro Pile", "MicroPile")]
        MICRO_PILE = 8,
        [DescriptionWithFileLabel("Soil Nail", "SoilNail")]
        SOIL_NAIL = 9,
        [DescriptionWithFileLabel("RSPile", "RSPile")]
        RSPILE = 10,
        [DescriptionWithFileLabel("User-Defined", "UserDefined")]
        USER_DEFINED = 11,
        [DescriptionWithFileLabel("Mechanically Anchored", "MechanicallyAnchored")]
        MECHANICALLY_ANCHORED = 12,
        [DescriptionWithFileLabel("Simple Bolt Force", "SimpleBoltForce")]
        SIMPLE_BOLT_FORCE = 13,
        [DescriptionWithFileLabel("Grouted Dowel", "GroutedDowel")]
        GROUTED_DOWEL = 14,
        [DescriptionWithFileLabel("Cable Bolt", "CableBolt")]
        CABLE_BOLT = 15,
        [DescriptionWithFileLabel("Split Set", "SplitSet")]
        SPLIT_SET = 16,
        [DescriptionWithFileLabel("Swellex", "Swellex")]
        SWELLEX_ONLY_BOLT = 17,
        [DescriptionWithFileLabel("Launched Soil Nail", "LaunchedSoilNail")]
        LAUNCHED_SOIL_NAIL = 18,
        /// <summary>
        /// HELICAL_ANCHOR is the highest value, 19.
        /// </summary>
        [DescriptionWithFileLabel("Helical Anchor", "HelicalAnchor")]
        HELICAL_ANCHOR = 19
    }
}
