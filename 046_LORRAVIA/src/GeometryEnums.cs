/*
 * Defines three small enums: a path or point distance metric, the relation between two edges, and
 * exterior, boundary or interior containment.
 */
namespace LORRAVIA
{
    public enum DistanceMetric
    {
        [DescriptionWithFileLabel("Path Distance", "PATH_DISTANCE")]
        PATH_DISTANCE = 0,
        [DescriptionWithFileLabel("Point Distance", "POINT_DISTANCE")]
        POINT_DISTANCE = 1
    }

    public enum EdgesInteractState
    {
        None = 0,
        Overlap = 1,
        Parallel = 2,
        Intersect = 3
    }

    public enum GeometricContainment
    {
        EXTERIOR = 0,
        BOUNDARY = 1,
        INTERIOR = 2
    }
}
