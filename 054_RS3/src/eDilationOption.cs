using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// How the CH soil, CY soil and double-yield strengths treat dilation. The default (0) uses the
    /// dilation angle only; the compute file writes it as 0 and the combination as 1.
    /// </summary>
    public enum eDilationOption
    {
        [DescriptionWithFileLabel("Dilation Only", "DilationOnly")]
        DILATION_ONLY,
        [DescriptionWithFileLabel("Combine with Constant Volume Friction Angle", "CombineWithVolumeFrictionAngle")]
        COMBINE_WITH_VOLUME_FRICTION_ANGLE
    }
}
