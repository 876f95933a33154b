/*
 * Maps points onto a 3D polyline by arc length, and maps arc length back to points.
 * GetBucketsPointBelongsTo adds up segment lengths and asks CheckPointOnPolyLine for the first
 * segment each point projects onto. CheckPointOnPolyLine does this by trying CheckPoint3DOnLine on
 * each segment in turn. The segment parameter is then turned into a fraction of the total length
 * and split into equal buckets. GetPointFromParameterSize does the inverse and turns a length
 * fraction into a point, while rotateVectorAboutVector is a separate helper that rotates a
 * vertical vector about an axis.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class Bucket3DPolyLine
    {
        /// <summary>
        /// Compute the bucket that a point belongs to w.r.t. the total polyline length and number of buckets.
        /// 
        /// Example: a polyline of total length 10, with five buckets. 
        ///      -> Bucket 0: [0,2), Bucket 1: [2,4), Bucket 2: [4,6), Bucket 3: [6,8), Bucket 4: [8, 10]
        ///      
        /// </summary>
        /// <param name="data_points">
        /// We need only the x and y of the data points to compute the parameter "t" of the points on the line
        /// </param>
        /// <returns>
        /// List of the same size as data_points. It contains the bucket corresponding to each point.
        /// The value will be -1 if the point doesn't fall on the polyline
        /// </returns>
        public static List<int> GetBucketsPointBelongsTo(List<Point3D> data_points, List<Point3D> polyline_points, int num_buckets, out double totalPolylineLength)
        {
            List<int> bucket_indices = new List<int>();
            // lengths[i] is the distance along the polyline from the first vertex to vertex i, and
            // a last entry holds the total, so there is one entry per vertex; for vertices
            // (0,0,0), (4,0,0), (4,6,0) it becomes [0, 4, 10].
            var lengths = new List<double>();
            double total_length = 0;
            for (int i = 0; i < polyline_points.Count - 1; ++i)
            {
                lengths.Add(total_length);
                total_length += Math.Sqrt(Point3D.DistanceSquared(polyline_points[i], polyline_points[i + 1]));
            }
            totalPolylineLength = total_length;
            lengths.Add(totalPolylineLength);

            for (int i = 0; i < data_points.Count; ++i)
            {
                // Check: Horizontal Distance
                int bucket_index = -1;
                // A point counts as on the polyline when its projection lands within a segment's
                // XY extent, and its distance from that segment's line is not limited here;
                // segments are tried in order and the first match wins.
                if (CheckPointOnPolyLine(data_points[i], polyline_points, out int whichSegment, out double tVal, out double impactHeight))
                {
                    // lb and ub are the segment's start and end as fractions of the total length,
                    // and t is interpolated between them; with the polyline above and point
                    // (5,3,0), segment 0 rejects it and segment 1 gives t = 0.5, lb = 0.4 and ub =
                    // 1.0, so the fraction is 0.7 and with five buckets the index is floor(3.5) =
                    // 3.
                    double lb = lengths[whichSegment] / totalPolylineLength;
                    double ub = lengths[whichSegment + 1] / totalPolylineLength;
                    double normalized_distance = (tVal * (ub - lb)) + lb;
                    bucket_index = (int)Math.Floor(normalized_distance * num_buckets);
                    // A point at the very end has fraction 1.0, which would give index
                    // num_buckets, so it is folded into the last bucket and that bucket is closed
                    // at the top.
                    if (bucket_index == num_buckets && num_buckets > 0)
                        bucket_index = num_buckets - 1;
                }

                bucket_indices.Add(bucket_index);
            }
            return bucket_indices;
        }

        /// <summary>
        /// Projects the point onto the infinite line through p1 and p2 and reports whether the
        /// projection lies within the segment, judged in X and Y only. tVal receives the position
        /// from p1 (0) to p2 (1), and orthoProj receives the 3D distance from the point to its
        /// projection. When the projection fails, both are NaN and the result is false. myEpsilon
        /// is the tolerance, and NaN selects one scaled from the coordinates.
        /// </summary>
        public static bool CheckPoint3DOnLine(Point3D pointNonProjected, Point3D p1, Point3D p2, out double tVal, out double orthoProj,
            double myEpsilon = double.NaN)
        {
            {
                double l;
                Line line = new Line(p1, p2);
                if (!line.Project(pointNonProjected, out l))
                {
                    tVal = double.NaN;
                    orthoProj = double.NaN;
                    return false;
                }

                // l is used as a distance from p1 along the unit direction, so p1 + l·unitVec is
                // the foot of the perpendicular, and the vector from there back to the original
                // point gives orthoProj.
                var unitVec = new Vector3D(p1, p2);
                unitVec.Normalize();
                var pointProjected = p1 + l * unitVec;
                var ortho = new Vector3D(pointProjected, pointNonProjected);
                orthoProj = ortho.Length;

                double epsilon_scale = 1e-7;
                double epsilon = myEpsilon;
                // The default tolerance is 1e-7 times the largest absolute coordinate of either
                // endpoint, so it grows with the magnitude of the coordinates; for p1 = (4,0,0)
                // and p2 = (4,6,0) it is 6e-7.
                if (epsilon.IsNaN())
                {
                    epsilon = epsilon_scale * Math.Abs(p1.X);
                    epsilon = Math.Max(epsilon, epsilon_scale * Math.Abs(p2.X));
                    epsilon = Math.Max(epsilon, epsilon_scale * Math.Abs(p1.Y));
                    epsilon = Math.Max(epsilon, epsilon_scale * Math.Abs(p2.Y));
                    epsilon = Math.Max(epsilon, epsilon_scale * Math.Abs(p1.Z));
                    epsilon = Math.Max(epsilon, epsilon_scale * Math.Abs(p2.Z));
                }

                tVal = double.NaN;
                var minX = Math.Min(p1.X, p2.X);
                var maxX = Math.Max(p1.X, p2.X);
                var minY = Math.Min(p1.Y, p2.Y);
                var maxY = Math.Max(p1.Y, p2.Y);

                if (epsilon.IsNaN())
                {
                    epsilon = new[] {
                        epsilon_scale *Math.Abs(p1.X),epsilon_scale *Math.Abs(p2.X),
                        epsilon_scale *Math.Abs(p1.Y),epsilon_scale *Math.Abs(p2.Y),
                        epsilon_scale *Math.Abs(p1.Z),epsilon_scale *Math.Abs(p2.Z)
                    }.Max();
                }

                // The projection must fall inside the segment's XY bounding box, widened by
                // epsilon on each side; Z is not compared.
                if (pointProjected.X < minX - epsilon)
                    return false;
                if (pointProjected.Y < minY - epsilon)
                    return false;
                if (pointProjected.X > maxX + epsilon)
                    return false;
                if (pointProjected.Y > maxY + epsilon)
                    return false;

                double t;
                // t is taken from whichever axis the segment spans, X first, so the division never
                // uses a near-zero extent; for (4,0)->(4,6) the X span is 0, so projecting (5,3)
                // gives (4,3) and t = 3/6 = 0.5 from Y. A segment whose ends coincide in X and Y
                // returns true with tVal left NaN when the projection sits on that spot.
                if (maxX - minX > epsilon) //AB is not a vertical line
                {
                    t = (pointProjected.X - p1.X) / (p2.X - p1.X);
                }
                else if (maxY - minY > epsilon) //AB is not a horizontal line
                {
                    t = (pointProjected.Y - p1.Y) / (p2.Y - p1.Y);
                }
                else //A and B are the same points
                {
                    if (Math.Abs(pointProjected.X - minX) < epsilon && Math.Abs(pointProjected.Y - minY) < epsilon)
                    {
                        return true;
                    }
                    return false;
                }

                // Rebuilding the point at t and comparing both axes confirms that the projection
                // agrees with t in X and in Y within epsilon, and only then is tVal set.
                double newX = p1.X * (1 - t) + p2.X * t;
                double newY = p1.Y * (1 - t) + p2.Y * t;

                if (Math.Abs(newX - pointProjected.X) < epsilon && Math.Abs(newY - pointProjected.Y) < epsilon)
                {
                    tVal = t;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the first segment that CheckPoint3DOnLine accepts, with its index and parameter;
        /// impactHeight is that call's orthoProj distance. With no match, or with fewer than two
        /// vertices, the outputs are -1, -1 and NaN.
        /// </summary>
        public static bool CheckPointOnPolyLine(Point3D point, IList<Point3D> polyline_points, out int segmentIndex, out double tParam, out double impactHeight,
            double myEpsilon = double.NaN)
        {
            for (int i = 0; i < polyline_points.Count - 1; ++i)
            {
                if (CheckPoint3DOnLine(point, polyline_points[i], polyline_points[i + 1], out double param, out impactHeight, myEpsilon))
                {
                    segmentIndex = i;
                    tParam = param;
                    return true;
                }
            }

            impactHeight = -1;
            segmentIndex = -1;
            tParam = double.NaN;
            return false;
        }

        /// <summary>
        /// t is a fraction of the total polyline length; the first segment whose end fraction is
        /// not below t is chosen, and t is rescaled within it. With vertices (0,0,0), (4,0,0),
        /// (4,6,0) and t = 0.7, segment 1 spans 0.4 to 1.0, so the fraction is 0.3 / 0.6 = 0.5,
        /// giving (4,3,0).
        /// </summary>
        public static Point3D GetPointFromParameterSize(double t, List<Point3D> polyline_points)
        {

            List<double> lengths = new List<double>();
            double total_length = 0;
            for (int i = 0; i < polyline_points.Count - 1; ++i)
            {
                lengths.Add(total_length);
                total_length += Math.Sqrt(Point3D.DistanceSquared(polyline_points[i], polyline_points[i + 1]));
            }

            var totalPolylineLength = total_length;
            lengths.Add(totalPolylineLength);

            for (var i = 0; i < polyline_points.Count - 1; i++)
            {
                if (!(t > lengths[i + 1] / totalPolylineLength))
                {
                    double fraction = (t - lengths[i] / totalPolylineLength) / ((lengths[i + 1] - lengths[i]) / totalPolylineLength);
                    // unitVec here holds the whole segment vector, not a normalized one, so
                    // fraction 0 gives the start vertex and fraction 1 gives the end vertex.
                    var unitVec = new Vector3D(polyline_points[i], polyline_points[i + 1]);
                    return polyline_points[i] + fraction * unitVec;
                }
            }

            // Reached when t exceeds 1 or the polyline has fewer than two vertices.
            return null;
        }

        /// <summary>
        /// Rotates the vector (0, 0, rot_length) about the axis rotAxis in anti-clockwise direction by angle_in_rad.
        /// </summary>
        public static Vector3D rotateVectorAboutVector(Vector3D rotAxis, double angle_in_rad, double rot_length)
        {
            rotAxis.Normalize();
            Vector3D v = new Vector3D(0, 0, rot_length);
            // This is Rodrigues' rotation formula, v·cosθ + (k×v)·sinθ + k(k·v)(1−cosθ), which
            // needs the unit axis produced above; with axis (1,0,0), angle π/2 and length 1,
            // (0,0,1) becomes (0,−1,0).
            return v * Math.Cos(angle_in_rad) + Vector3D.Cross(rotAxis, v) * Math.Sin(angle_in_rad)
                + rotAxis * Vector3D.Dot(rotAxis, v) * (1 - Math.Cos(angle_in_rad));
        }
    }
}
