/*
 * Three outer curve options, PROFILER, CURVE and NONE, each labelled with the same string twice.
 */
namespace TunnelDesigner
{
    public enum OuterCurveType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Profiler", "Profiler")]
        PROFILER,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Curve", "Curve")]
        CURVE,
        [LORRAVIA.DescriptionWithFileLabelAttribute("None", "None")]
        NONE,
    }
}
