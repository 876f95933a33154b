namespace EntityOperators
{
    using devDept.Geometry;
    using System;
    using static EntityOperators.Custom;
    public static class Interpolation
    {
        /// <summary>
        /// Treats h1..h3 as heights above the plane through the three points, and returns the
        /// height at input_point on the plane through the raised points. Returns 0 for null inputs,
        /// collinear points, or a point off the plane when projection is not requested. The result
        /// is an absolute value, so negative heights come back positive.
        /// </summary>
        public static double LinearInterpolation(Tuple<Point3D,double> r0, Tuple<Point3D,double> r1, Tuple<Point3D, double> r2, Point3D input_point, bool point_on_plane_check = false, bool project_if_point_not_on_plane = false)
        {
            double result = 0;
            if(r0!=null && r1!=null && r2!=null && r0.Item1!=null && r1.Item1!= null && r2.Item1!=null && input_point != null)
            {
                Point3D pt1=r0.Item1; double h1 = r0.Item2;
                Point3D pt2=r1.Item1; double h2 = r1.Item2;
                Point3D pt3=r2.Item1; double h3 = r2.Item2;
                Plane plane1 = VerifiedPlane(pt1, pt2, pt3);
                if (plane1 == null) return result;
                Point3D F1 = pt1 + (h1 * plane1.AxisZ);
                Point3D F2 = pt2 + (h2 * plane1.AxisZ);
                Point3D F3 = pt3 + (h3 * plane1.AxisZ);
                Plane planeF = VerifiedPlane(F1, F2, F3);
                if (planeF == null) return result;
                Point3D projected_point = input_point;
                double distance_to_plane1 = 0;
                if (point_on_plane_check)
                    distance_to_plane1 = Math.Abs(projected_point.DistanceTo(plane1));
                // Without point_on_plane_check the distance stays 0, so the point is never
                // projected, and a point off the plane just sends a vertical line that still finds
                // planeF.
                if (distance_to_plane1 > 1e-06)
                {
                    if (project_if_point_not_on_plane) projected_point = Guide.ProjectedPoint3D(plane1, projected_point);
                    else return result;
                }
                // Casts a line along plane1's normal through the point into planeF. For example,
                // heights 0, 0 and 10 at the triangle's corners give 10/3 at its centroid.
                if (Utility.LinePlaneIntersection(projected_point, projected_point + plane1.AxisZ, planeF.Equation, out Point3D intersection_with_F))
                    result = Math.Abs(intersection_with_F.DistanceTo(plane1));
            }
            return result;
        }
    }
}
