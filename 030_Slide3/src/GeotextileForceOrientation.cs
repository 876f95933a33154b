using System.Threading.Tasks;
using LORRAVIA;


namespace Slide3
{
    /// <summary>
    /// Direction in which geotextile force acts. Each file label is the text saved in the project
    /// file.
    /// </summary>
    public enum GeotextileForceOrientation
    {
        [DescriptionWithFileLabel(
            description: "Parallel to Reinforcement",
            file_label: "ParallelToReinforcement")]
        PARALLEL,
        [DescriptionWithFileLabel(
            description: "Tangent to Slip Surface",
            file_label: "TangentToSlipSurface")]
        TANGENT,
        [DescriptionWithFileLabel(
            description: "Bisector of Parallel and Tangent",
            file_label: "Bisector")]
        BISECTOR,
        [DescriptionWithFileLabel(
            description: "Perpendicular to Support",
            file_label: "PerpendiculartoSupport")]
        PERPENDICULAR
    }
}
