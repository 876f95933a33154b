/*
 * Lists the design standards the code can select: none, the Eurocode 7 approaches, BS 8006,
 * AASHTO, AS 4678 and the Canadian bridge code, each with fixed and user-defined variants, plus a
 * custom entry. Each member carries a DescriptionWithFileLabel attribute that pairs a readable
 * description with a short label.
 */
using LORRAVIA;

namespace DesignStandards
{
    /// <summary>
    /// Slide design standard types
    /// </summary>
    public enum DesignStandardType
    {
        /// <summary>
        /// Zero is the enum's default, so an unassigned DesignStandardType reads as this member.
        /// </summary>
        [DescriptionWithFileLabel("None", "None")]
        SLIDE_DESIGN_STANDARD_NONE = 0,
        /// <summary>
        /// Explicit numbers fix each member's integer value, so values do not track grouping; for
        /// example, the 2010 BS 8006 entry is 8, placed after the user-defined entries.
        /// </summary>
        [DescriptionWithFileLabel("Eurocode 7 - Design Approach 1, Combination 1", "EurocodeD1C1")]
        SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1 = 1,
        [DescriptionWithFileLabel("Eurocode 7 - Design Approach 1, Combination 2", "EurocodeD1C2")]
        SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2 = 2,
        [DescriptionWithFileLabel("Eurocode 7 - Design Approach 2", "EurocodeD2")]
        SLIDE_DESIGN_STANDARD_EUROCODE7_D2 = 3,
        [DescriptionWithFileLabel("Eurocode 7 - Design Approach 3", "EurocodeD3")]
        SLIDE_DESIGN_STANDARD_EUROCODE7_D3 = 4,
        [DescriptionWithFileLabel("BS 8006: 1995 Section 7 - Reinforced Slopes", "BS1995")]
        SLIDE_DESIGN_STANDARD_BS8006_1995 = 5,
        [DescriptionWithFileLabel("Eurocode 7 (User Defined)", "EurocodeUserDefined")]
        SLIDE_DESIGN_STANDARD_USER_DEFINED_EUROCODE = 6,
        /// <summary>
        /// This user-defined BS 8006 entry uses the file label BS2010UserDefined, tying it by label
        /// to the 2010 edition.
        /// </summary>
        [DescriptionWithFileLabel("BS 8006 Section 7 - Reinforced Slopes (User Defined)", "BS2010UserDefined")]
        SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006 = 7,
        [DescriptionWithFileLabel("BS 8006: 2010 Section 7 - Reinforced Slopes", "BS2010")]
        SLIDE_DESIGN_STANDARD_BS8006_2010 = 8,
        [DescriptionWithFileLabel("AASHTO LRFD 2020 - Strength I", "AASHTO2020Strength1")]
        SLIDE_DESIGN_STANDARD_AASHTO_2020_STRENGTH_1 = 9,
        [DescriptionWithFileLabel("AASHTO LRFD (User Defined)", "AASHTOUserDefined")]
        SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO = 10,
        [DescriptionWithFileLabel("AS 4678: 2002 - Strength A", "AS4678StrengthA")]
        SLIDE_DESIGN_STANDARD_AS4678_2002_STRENGTH_A = 11,
        [DescriptionWithFileLabel("AS 4678 (User Defined)", "AS4678UserDefined")]
        SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678 = 12,
        [DescriptionWithFileLabel("Canadian Highway Bridge Design Code 2019", "Canadian2019")]
        SLIDE_DESIGN_STANDARD_CANADIAN_2019 = 13,
        [DescriptionWithFileLabel("Canadian Highway Bridge Design Code (User Defined)", "CanadianUserDefined")]
        SLIDE_DESIGN_STANDARD_USER_DEFINED_CANADIAN = 14,
        [DescriptionWithFileLabel("Custom", "Custom")]
        CUSTOM = 15
    }
}
