/*
 * Chooses whether a geosynthetic connection strength is constant or depth-dependent, numbered 0
 * and 1.
 */
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public enum GeosyntheticConnectionStrengthInput
    {
        [DescriptionWithFileLabel("Constant", "Constant")]
        CONSTANT = 0,
        [DescriptionWithFileLabel("Depth-Dependent", "DepthDependent")]
        DEPTH_DEPENDENT = 1,
    }
}
