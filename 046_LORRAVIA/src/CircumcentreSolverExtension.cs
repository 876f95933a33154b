/*
 * Copies the X, Y and Z of four Eyeshot points into double arrays and hands them to
 * CircumcentreSolver in the order a, b, c, d.
 */
using devDept.Geometry;

namespace LORRAVIA
{
    public static class CircumcentreSolverExtension
    {
        public static CircumcentreSolver GetCircumcentreSolver(Point3D a, Point3D b, Point3D c, Point3D d)
        {
            double[] A = { a.X, a.Y, a.Z };
            double[] B = { b.X, b.Y, b.Z };
            double[] C = { c.X, c.Y, c.Z };
            double[] D = { d.X, d.Y, d.Z };

            return new CircumcentreSolver(A, B, C, D);
        }
	}
}
