/*
 * Encodes displacement restraints as bit flags: bit 0 restrains X, bit 1 Y, bit 2 Z, and bit 3
 * marks displacement; named members cover the combinations.
 */
using System;

namespace LORRAVIA
{
    [Flags]
    public enum DisplacementType
    {
        /// <summary>
        /// Zero sets no bits, so HasFlag(FREE_XYZ) is true for any value.
        /// </summary>
        [DescriptionWithFileLabel("Free XYZ", "Free XYZ")]
        FREE_XYZ = 0,
        [DescriptionWithFileLabel("Restrain X", "Restrain X")]
        RESTRAIN_X = 1,
        [DescriptionWithFileLabel("Restrain Y", "Restrain Y")]
        RESTRAIN_Y = (1 << 1),
        [DescriptionWithFileLabel("Restrain XY", "Restrain XY")]
        RESTRAIN_XY = (1 << 1) | (1 << 0),
        [DescriptionWithFileLabel("Restrain Z", "Restrain Z")]
        RESTRAIN_Z = (1 << 2),
        /// <summary>
        /// Combinations are ORs of the single bits, for example 4 | 1 = 5 for XZ, so a combined
        /// value maps to one labeled member.
        /// </summary>
        [DescriptionWithFileLabel("Restrain XZ", "Restrain XZ")]
        RESTRAIN_XZ = (1 << 2) | (1 << 0),
        [DescriptionWithFileLabel("Restrain YZ", "Restrain YZ")]
        RESTRAIN_YZ = (1 << 2) | (1 << 1),
        [DescriptionWithFileLabel("Restrain XYZ", "Restrain XYZ")]
        RESTRAIN_XYZ = (1 << 2) | (1 << 1) | (1 << 0),
        [DescriptionWithFileLabel("Displacement", "Displacement")]
        DISPLACE = (1 << 3),
        /// <summary>
        /// RESTRAIN_NORMAL is 9, the displacement bit together with the X bit, so
        /// HasFlag(RESTRAIN_X) is also true for it.
        /// </summary>
        [DescriptionWithFileLabel("Restrain Normal", "Restrain Normal")]
        RESTRAIN_NORMAL = (1 << 3) | (1 << 0)
    }
}
