/*
 * Enumerations for the interpolation method and the 2D plane choice. Each member carries a display
 * text and a separate file label through DescriptionWithFileLabel.
 */
namespace EvviVik
{
    /// <summary>
    /// Members have no explicit values, so they are numbered in declaration order from Auto = 0 up
    /// to LocalMQ = 12. Inserting or reordering members shifts the numbers of the members after
    /// that point, but leaves their file labels unchanged.
    /// </summary>
    public enum RFCInterpolationType
    {
        [LORRAVIA.DescriptionWithFileLabel("Auto-selection", "Auto")]
        Auto,
        [LORRAVIA.DescriptionWithFileLabel("Hybrid", "Hybrid")]
        HybridAuto,
        [LORRAVIA.DescriptionWithFileLabel("Thin-Plate Spline", "ThinPlateSpline")]
        ThinPlateSpline,
        /// <summary>
        /// The file label and the member name differ here (HardyMultiQuadratic against
        /// HardysMultiQuadratic), as they do for RBFGaussian and LocalTPS. A lookup by name and a
        /// lookup by label therefore give different strings.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Hardy's Multi-Quadratic", "HardyMultiQuadratic")]
        HardysMultiQuadratic,
        [LORRAVIA.DescriptionWithFileLabel("Kriging", "Kriging")]
        Kriging,
        [LORRAVIA.DescriptionWithFileLabel("Inverse Distance", "InverseDistance")]
        InverseDistance,
        [LORRAVIA.DescriptionWithFileLabel("Modified Chugh", "ModifiedChugh")]
        ModifiedChugh,
        [LORRAVIA.DescriptionWithFileLabel("RBF Gaussian", "Gaussian")]
        RBFGaussian,
        [LORRAVIA.DescriptionWithFileLabel("Hybrid Gaussian", "HybridGaussian")]
        HybridGaussian,
        [LORRAVIA.DescriptionWithFileLabel("Hybrid Thin-Plate Spline", "HybridTPS")]
        HybridTPS,
        [LORRAVIA.DescriptionWithFileLabel("Hybrid Kriging", "HybridKriging")]
        HybridKriging,
        [LORRAVIA.DescriptionWithFileLabel("Local Thin-Plate Spline", "LocalThinPlateSpline")]
        LocalTPS,
        [LORRAVIA.DescriptionWithFileLabel("Local Multi-Quadratic", "LocalMQ")]
        LocalMQ
    }


    /// <summary>
    /// XZ_PLANE is 0 and YZ_PLANE is 1 by declaration order, and each file label matches its member
    /// name.
    /// </summary>
    public enum Plane2DType
    {
        [LORRAVIA.DescriptionWithFileLabel("XZ Plane", "XZ_PLANE")]
        XZ_PLANE,
        [LORRAVIA.DescriptionWithFileLabel("YZ Plane", "YZ_PLANE")]
        YZ_PLANE
    }
}
