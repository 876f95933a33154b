/*
 * Names two micro-pile force directions. Each has a description and a file label, passed by
 * position.
 */
using LORRAVIA;
using System.Threading.Tasks;

namespace Slide3
{
    public enum MicroPileForceDirection
    {
        [DescriptionWithFileLabel("Parallel to Surface", "ParallelToSurface")]
        PARALLEL,
        [DescriptionWithFileLabel("Perpendicular to Pile", "PerpendicularToPile")]
        PERPENDICULAR
    }
}
