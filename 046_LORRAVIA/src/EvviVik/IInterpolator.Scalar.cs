/*
 * Contract returning one interpolated scalar value at a given 3D point.
 */
namespace EvviVik
{
    public interface IInterpolator
    {
        double InterpolateAtPoint(devDept.Geometry.Point3D point);
    }
}
