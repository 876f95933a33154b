/*
 * Lists four ways a geotextile force can be oriented. Each member has an attribute with a display
 * description and a label. As the SlopeWizardModel code shows with EnumViewConverter, that label
 * is the text written to and matched from saved files.
 */
using System.Threading.Tasks;
using LORRAVIA;


namespace Slide3
{
    public enum GeotextileForceOrientation
    {
        [DescriptionWithFileLabel(
            description: "Parallel to Reinforcement",
            label: "ParallelToReinforcement")]
        PARALLEL,
        [DescriptionWithFileLabel(
            description: "Tangent to Slip Surface",
            label: "TangentToSlipSurface")]
        TANGENT,
        [DescriptionWithFileLabel(
            description: "Bisector of Parallel and Tangent",
            label: "Bisector")]
        BISECTOR,
        [DescriptionWithFileLabel(
            description: "Perpendicular to Support",
            label: "PerpendiculartoSupport")]
        PERPENDICULAR
    }
}
