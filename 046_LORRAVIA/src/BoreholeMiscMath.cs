/*
 * Static geometry and linear-algebra helpers: point-to-segment and point-to-line distances,
 * line-line closest points, point-in-polygon and point-in-triangle tests, plane height fitting,
 * and dense matrix inversion and solving on nested lists. No method keeps any state. insidePolygon
 * and insideTriangle call checkPointOnLine to decide edge cases when edgeflag is nonzero.
 * interp_Triangle and fitPointOnPlane both take a height from the plane through three points.
 * invertMatrx and linearSystemSolver overwrite the lists passed to them as they eliminate, so a
 * caller that needs its input afterwards must pass a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class BoreholeMiscMath
    {
        /**
*\brief Calculate the closest distance from a point to line segment
*\param[in] point Point to calculate distance from
*\param[in] line line segment
*\return distance from point to line segment
*/
        public static double closestDistanceToLineSegment3D(devDept.Geometry.Point3D point, devDept.Eyeshot.Entities.Line line)
        {
            // Works on the triangle formed by the point and the two segment endpoints, measuring
            // the two sides from the point with temporary Line entities.
            var linePoint1 = line.StartPoint;
            var linePoint2 = line.EndPoint;

            devDept.Eyeshot.Entities.Line other1 = new devDept.Eyeshot.Entities.Line(point, linePoint1);
            devDept.Eyeshot.Entities.Line other2 = new devDept.Eyeshot.Entities.Line(point, linePoint2);

            // angle1 is the triangle's angle at StartPoint and angle2 the angle at EndPoint, from
            // the law of cosines (b²+c²−a²)/(2bc) written with both signs flipped; the clamp to
            // [−1, 1] keeps Acos from returning NaN when rounding pushes the ratio just past ±1.
            double angle1 = Math.Acos(Math.Max(-1.0, Math.Min(1.0, (Math.Pow(other2.Length(), 2) - Math.Pow(other1.Length(), 2) - Math.Pow(line.Length(), 2)) / (-2 * other1.Length() * line.Length()))));
            double angle2 = Math.Acos(Math.Max(-1.0, Math.Min(1.0, (Math.Pow(other1.Length(), 2) - Math.Pow(other2.Length(), 2) - Math.Pow(line.Length(), 2)) / (-2 * other2.Length() * line.Length()))));

            // Both base angles acute means the perpendicular foot lies between the endpoints, so
            // the distance is the triangle's height, sin(angle2) × |point − EndPoint|. Example:
            // segment (0,0,0)–(4,0,0), point (1,3,0): sides √10, √18 and 4, angle2 45°, height
            // 0.707 × 4.243 = 3.
            if ((angle1 < (Math.PI / 2)) && (angle2 < (Math.PI / 2)))
            {
                //point is perpendicular from line segment
                return Math.Sin(angle2) * other2.Length();
            }
            else
            {
                //otherwise closest point is from point to closer segment endpoint
                return Math.Min(other1.Length(), other2.Length());
            }
        }

        /// <summary>
        /// Distance from point to the infinite line through lp1 and lp2, not to the segment: |cross
        /// product| / |lp2 − lp1|. Example: line (0,0)–(2,0), point (5,3) gives 6 / 2 = 3, even
        /// though the segment's nearest end is farther away. lp1 equal to lp2 gives 0 / 0, which is
        /// NaN.
        /// </summary>
        public static double closestPointLineDistance2D(devDept.Geometry.Point2D point, devDept.Geometry.Point2D lp1, devDept.Geometry.Point2D lp2)
        {
            double distanceNum = Math.Abs(((lp2.Y - lp1.Y) * point.X) - ((lp2.X - lp1.X) * point.Y) + (lp2.X * lp1.Y) - (lp2.Y * lp1.X));
            double distanceDen = Math.Sqrt(Math.Pow((lp2.Y - lp1.Y), 2) + Math.Pow((lp2.X - lp1.X), 2));
            return distanceNum / distanceDen;
        }
        /**
*\brief Calculate the closest distance from a point to line segment 2D
*\param[in] point Point to calculate distance from
*\param[in] lineStart start point of line segment
*\param[in] lineEnd end point of line segment
*\return distance from point to line segment
*/
        public static double closestDistanceToLineSegment2D(devDept.Geometry.Point2D point, devDept.Geometry.Point2D lineStart, devDept.Geometry.Point2D lineEnd)
        {
            double A = point.X - lineStart.X;
            double B = point.Y - lineStart.Y;

            double C = lineEnd.X - lineStart.X;
            double D = lineEnd.Y - lineStart.Y;

            // param = dot / len_sq is the fraction along lineStart→lineEnd of the perpendicular
            // foot from the point.
            double dot = A * C + B * D;
            double len_sq = C * C + D * D;
            // The −1 default sends a zero-length segment into the param < 0 branch, so the result
            // is the distance to lineStart.
            double param = -1;
            if (len_sq != 0) //in case of 0 length line
                param = dot / len_sq;

            double xx, yy;

            // Clamping param to [0, 1] picks the nearest endpoint when the foot lies outside the
            // segment. Example: segment (0,0)–(4,0), point (6,2): dot 24, len_sq 16, param 1.5, so
            // lineEnd is used and the distance is √8 ≈ 2.83.
            if (param < 0)
            {
                xx = lineStart.X;
                yy = lineStart.Y;
            }
            else if (param > 1)
            {
                xx = lineEnd.X;
                yy = lineEnd.Y;
            }
            else
            {
                xx = lineStart.X + param * C;
                yy = lineStart.Y + param * D;
            }

            double dx = (point.X - xx);
            double dy = (point.Y - yy);

            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Returns the squared distance from p to segment s, so no square root is taken.
        /// </summary>
        public static double pointSegmentDistanceSquared(devDept.Geometry.Point3D p, devDept.Eyeshot.Entities.Line s)
        {
            var v = s.EndPoint - s.StartPoint;
            devDept.Geometry.Vector3D vv = new devDept.Geometry.Vector3D(v.X, v.Y, v.Z);
            var w = p - s.StartPoint;
            // cl is the unnormalised projection of StartPoint→p onto the segment direction. cl ≤ 0
            // means p lies at or behind StartPoint, which also covers a zero-length segment, where
            // cl is 0.
            var cl = devDept.Geometry.Vector3D.Dot(new devDept.Geometry.Vector3D(w.X, w.Y, w.Z), vv);
            if (cl <= 0) return devDept.Geometry.Point3D.DistanceSquared(p, s.StartPoint);

            double vv_value = devDept.Geometry.Vector3D.Dot(vv, vv);
            // cl ≥ |v|² means the projection lands at or past EndPoint.
            if (vv_value <= cl) return devDept.Geometry.Point3D.DistanceSquared(p, s.EndPoint);

            // Otherwise b = cl / |v|² lies in (0, 1) and Pb is the perpendicular foot. Example: s
            // (0,0,0)–(2,0,0), p (1,1,0): cl 2, |v|² 4, b 0.5, Pb (1,0,0), result 1.
            var b = (cl / vv_value);
            var Pb = s.StartPoint + b * vv; // Pb = P0 + b * v
            return devDept.Geometry.Point3D.DistanceSquared(p, Pb); //  d2(P, Pb)
        }
        /// <summary>
        /// Calculates the intersection point of two 3D lines
        /// </summary>
        /// <param name="line1Point1"></param>
        /// <param name="line1Point2"></param>
        /// <param name="line2Point1"></param>
        /// <param name="line2Point2"></param>
        /// <param name="resultSegmentPoint1">closest point of the first line to the second; the intersection point when they meet</param>
        /// <param name="resultSegmentPoint2">closest point of the second line to the first</param>
        /// <returns>true when the lines meet; false for parallel or skew lines or a zero-length input</returns>
        public static bool CalculateLineLineIntersection(devDept.Geometry.Point3D line1Point1, devDept.Geometry.Point3D line1Point2, devDept.Geometry.Point3D line2Point1, devDept.Geometry.Point3D line2Point2, out devDept.Geometry.Point3D resultSegmentPoint1, out devDept.Geometry.Point3D resultSegmentPoint2)
        {
            // Out parameters must be assigned before any return, so every early false return hands
            // back these two new default points.
            resultSegmentPoint1 = new devDept.Geometry.Point3D(); resultSegmentPoint2 = new devDept.Geometry.Point3D();
            devDept.Geometry.Point3D p1 = line1Point1, p2 = line1Point2, p3 = line2Point1, p4 = line2Point2;
            var p13 = p1 - p3;
            var p43 = p4 - p3;

            double epsilon = 1e-9;

            // epsilon is compared with squared distances here, so a segment shorter than about
            // 3.2e−5 counts as zero length.
            if (devDept.Geometry.Point3D.DistanceSquared(p4, p3) < epsilon) return false;

            var p21 = p2 - p1;

            if (devDept.Geometry.Point3D.DistanceSquared(p2, p1) < epsilon) return false;
            // Each dmnop is the dot product of the differences pmn and pop; for example d1343 =
            // (p1 − p3)·(p4 − p3).
            var d1343 = p13.X * p43.X + p13.Y * p43.Y + p13.Z * p43.Z;
            var d4321 = p43.X * p21.X + p43.Y * p21.Y + p43.Z * p21.Z;
            var d1321 = p13.X * p21.X + p13.Y * p21.Y + p13.Z * p21.Z;
            var d4343 = p43.X * p43.X + p43.Y * p43.Y + p43.Z * p43.Z;
            var d2121 = p21.X * p21.X + p21.Y * p21.Y + p21.Z * p21.Z;

            // denom = |p21|²|p43|² − (p43·p21)² is zero for parallel directions, where no single
            // pair of closest points exists.
            var denom = d2121 * d4343 - d4321 * d4321;
            if (Math.Abs(denom) < epsilon) return false;
            // Example: line1 (0,0,0)–(2,0,0) and line2 (1,−1,0)–(1,1,0) give d1343 2, d4321 0,
            // d1321 −2, d4343 4 and d2121 4, so denom 16, numer 8, mua 0.5 and mub 0.5; both
            // points are (1,0,0) and the method returns true.
            var numer = d1343 * d4321 - d1321 * d4343;

            // mua and mub are the parameters along each line of the mutual closest points. Values
            // outside 0..1 mean the points lie beyond the given segments, and the method still
            // returns true when the lines meet there.
            var mua = numer / denom;
            var mub = (d1343 + d4321 * (mua)) / d4343;

            resultSegmentPoint1.X = p1[0] + mua * p21[0];
            resultSegmentPoint1.Y = p1[1] + mua * p21[1];
            resultSegmentPoint1.Z = p1[2] + mua * p21[2];

            resultSegmentPoint2[0] = p3[0] + mub * p43[0];
            resultSegmentPoint2[1] = p3[1] + mub * p43[1];
            resultSegmentPoint2[2] = p3[2] + mub * p43[2];

            // Skew lines have closest points apart, so they do not intersect.
            return devDept.Geometry.Point3D.DistanceSquared(resultSegmentPoint1, resultSegmentPoint2) < epsilon;
        }


        /// <param name="matrix">symmetrical matrix</param>
        public static List<List<double>> invertMatrx(List<List<double>> matrix)
        {
            // Gauss–Jordan inversion. Row operations reduce matrix to upper triangular form and
            // then to a diagonal, and the same operations turn a fresh identity into the inverse.
            // matrix itself is overwritten. Example: [[2,1],[1,1]] gives [[1,−1],[−1,2]].
            int n = matrix.Count;
            List<List<double>> identity = new List<List<double>>();
            for (int i = 0; i < n; i++)
            {
                List<double> temp = new List<double>();
                for (int j = 0; j < n; j++)
                {
                    if (i == j)
                    {
                        temp.Add(1);

                    }
                    else
                    {
                        temp.Add(0);
                    }
                }
                identity.Add(temp);
            }
            for (int i = 0; i < n; i++)
            {
                // The pivot row is the one, from iPos down, whose entry in this column is the
                // largest value above zero. When no such entry is positive, iMaxIndex stays at
                // iPos and no swap happens.
                int iPos = i;
                double iMax = 0;
                int iMaxIndex = iPos;
                for (int j = iPos; j < n; j++)
                {
                    if (matrix[j][iPos] > iMax)
                    {
                        iMax = matrix[j][iPos];
                        iMaxIndex = j;
                    }
                }

                // Columns left of iPos are already zero in both rows, so the matrix swap starts at
                // iPos, while the identity rows are swapped whole.
                if (iMaxIndex != iPos)
                {
                    //Swap indicies
                    for (int j = iPos; j < n; j++)
                    {
                        double original = matrix[iPos][j];
                        matrix[iPos][j] = matrix[iMaxIndex][j];
                        matrix[iMaxIndex][j] = original;
                    }
                    for (int j = 0; j < n; j++)
                    {
                        double original = identity[iPos][j];
                        identity[iPos][j] = identity[iMaxIndex][j];
                        identity[iMaxIndex][j] = original;
                    }
                }
                for (int j = iPos + 1; j < n; j++)
                {
                    // A zero pivot is replaced by a tiny nonzero value so that the division below
                    // does not divide by zero.
                    if (matrix[iPos][iPos] == 0)
                    {
                        matrix[iPos][iPos] = 1e-60;
                    }
                    double Factor = matrix[j][iPos] / matrix[iPos][iPos];
                    // Rows whose entry in the pivot column is already zero are left unchanged.
                    if (Factor != 0)
                    {
                        for (int k = iPos; k < n; k++)
                        {
                            matrix[j][k] = matrix[j][k] - (Factor * matrix[iPos][k]);
                        }
                        for (int k = 0; k < n; k++)
                        {
                            identity[j][k] = identity[j][k] - (Factor * identity[iPos][k]);
                        }
                    }
                }
            }

            // Back elimination runs from the last column. By the time column ii is processed, row
            // ii of matrix holds only its diagonal, so subtracting it from row j changes only
            // matrix[j][ii]. That entry is set to 0 directly, and the full subtraction is done
            // only on identity.
            for (int i = n - 1; i >= 0; i--)
            {
                int ii = i;
                if (matrix[ii][ii] == 0)
                {
                    matrix[ii][ii] = 1e-60;
                }
                for (int j = ii - 1; j >= 0; j--)
                {
                    double Factor = matrix[j][ii] / matrix[ii][ii];
                    matrix[j][ii] = 0;
                    if (Factor != 0)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            identity[j][k] = identity[j][k] - (Factor * identity[ii][k]);
                        }
                    }
                }
            }

            // Dividing each row by its remaining diagonal leaves the inverse in identity. In the
            // example the diagonals are 2 and 0.5, and the identity rows [2,−2] and [−0.5,1]
            // become [1,−1] and [−1,2].
            for (int i = 0; i < n; i++)
            {
                double divisor = matrix[i][i];
                for (int j = 0; j < n; j++)
                {
                    identity[i][j] /= divisor;
                }
            }
            return identity;
        }

        /// <summary>
        /// Even-odd test: counts how many edges cross the horizontal ray running left from (x, y),
        /// with the last point joined back to the first, and an odd count means inside. Fewer than
        /// three points returns false. With edgeflag nonzero, a point on an edge (per
        /// checkPointOnLine with tolerance myeps, or its automatic tolerance when myeps is 0)
        /// returns true for edgeflag 1 and false for any other value.
        /// </summary>
        public static bool insidePolygon(double x, double y, List<devDept.Geometry.Point2D> pts, int edgeflag, double myeps = 0)
        {
            int fcounts, counts, jj;
            int n;
            int exflag;
            double x1, y1, x2, y2, vh;
            n = pts.Count();
            if (n < 3) return false;
            fcounts = 0;
            for (counts = 0; counts < n; counts++)
            {
                x1 = pts[counts].X;
                y1 = pts[counts].Y;
                if (counts == n - 1)
                {
                    x2 = pts[0].X;
                    y2 = pts[0].Y;
                }
                else
                {
                    x2 = pts[counts + 1].X;
                    y2 = pts[counts + 1].Y;
                }
                if (edgeflag != 0)
                {
                    if (checkPointOnLine(x, y, x1, y1, x2, y2, 0, myeps))
                    {
                        if (edgeflag == 1)
                        {
                            fcounts = 1;
                            break;
                        }
                        else
                        {
                            fcounts = 0;
                            break;
                        }
                    }
                }
                // An edge whose end vertex is not at height y crosses the ray only if y lies
                // strictly between its end heights; the swap makes (x1, y1) the higher end.
                if (y != y2)
                {
                    if (y2 > y1)
                    {
                        double xTemp = x1;
                        x1 = x2;
                        x2 = xTemp;
                        double yTemp = y1;
                        y1 = y2;
                        y2 = yTemp;
                    }
                    if (y > y2 && y < y1)
                    {
                        double rX;
                        if (y1 - y2 == 0)
                        {
                            rX = x1;
                        }
                        else
                        {

                            // rX is where the edge meets the horizontal line at height y, by
                            // linear interpolation between its ends, and only crossings left of
                            // the point are counted. Example: square (0,0),(4,0),(4,4),(0,4) with
                            // point (2,2): the right edge meets at rX 4 and the left edge at rX 0,
                            // so the count is 1 and the point is inside.
                            rX = x1 - (x1 - x2) * (y1 - y) / (y1 - y2);
                        }
                        if (rX < x)
                        {
                            fcounts++;
                        }
                    }
                    continue;
                }
                else if (x2 < x)
                {
                    // This branch handles an edge that ends exactly at height y at a vertex left
                    // of the point. For a horizontal edge at that height, x2 < x is already known,
                    // so the test reduces to x1 > x, and an edge whose span contains x is counted.
                    if (y1 == y2)
                    {
                        if ((x1 > x && x2 < x) || (x1 < x && x2 > x))
                        {
                            fcounts++;
                            continue;
                        }
                    }
                    else
                    {
                        // For a sloped edge that ends on the ray, the loop scans the following
                        // vertices, skipping any at exactly height y, until it finds one at a
                        // different height vh. The vertex counts as one crossing only when y1 and
                        // vh lie on opposite sides of y, so a boundary passing through the ray
                        // counts once and one merely touching it counts zero. next wraps to −1 at
                        // the end of the list, and jj counts the wraps, ending the scan after two
                        // if every vertex sits at height y.
                        exflag = 1;
                        int next = counts;
                        for (jj = 0; (exflag == 1) && (jj < 2); )
                        {
                            if (next >= n - 1)
                            {
                                next = -1;
                                jj++;
                            }
                            int l = next + 1;
                            if (l == n - 1)
                            {
                                vh = pts[0].Y;
                            }
                            else
                            {
                                vh = pts[l + 1].Y;
                            }
                            if (vh != y)
                            {
                                if ((y1 < y && vh > y) || (y1 > y && y > vh))
                                {
                                    fcounts++;
                                }
                                exflag = 0;

                                continue;
                            }
                            else
                            {
                                next++;
                            }
                        }
                    }

                }
            }
            if ((fcounts % 2) != 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// fits point on plane defined by three other points
        /// </summary>
        public static devDept.Geometry.Point3D fitPointOnPlane(devDept.Geometry.Point3D a, devDept.Geometry.Point3D b, devDept.Geometry.Point3D c, double x, double y)
        {
            // Returns (x, y) with the z of the plane through a, b and c: the normal n satisfies
            // n·P = n·a, which is solved for z, and normalising n does not change the result.
            // Example: a (0,0,1), b (1,0,1), c (0,1,1) give n (0,0,1), so z is 1 at any (x, y). A
            // vertical plane has n.Z of 0, and the division then yields an infinite or NaN z.
            devDept.Geometry.Vector3D normVec = devDept.Geometry.Vector3D.Cross(a - b, a - c);
            normVec.Normalize();
            double z = ((a.X * normVec.X) + (a.Y * normVec.Y) + (a.Z * normVec.Z) - (x * normVec.X) - (y * normVec.Y)) / normVec.Z;
            return new devDept.Geometry.Point3D(x, y, z);
        }
        /// <summary>
        /// Interpolates z at (x, y) on the plane through the three (xt, yt, zt) vertices and
        /// returns true; on failure z is set to 0 and false is returned. c, d and e are sums over
        /// the three edges that give the plane normal, and e, its z component, is twice the
        /// triangle's signed area in plan. Example: vertices (0,0,0), (1,0,0), (0,1,1) give c 0, d
        /// −1, e 1 and f 0, so at (0.25, 0.25) z = 0.25.
        /// </summary>
        public static bool interp_Triangle(List<double> xt, List<double> yt, List<double> zt, double x, double y, ref double z)
        {
            int j, k;
            double c, d, e, f;

            double eps = 1e-9;
            double RINP_INVALID_VALUE = 0.0f;
            f = e = d = c = RINP_INVALID_VALUE;

            for (j = 0; j < 3; j++)
            {
                // A vertex z of double.MaxValue or positive infinity marks missing data, and the
                // interpolation fails.
                if (zt[j] >= double.MaxValue)
                {       /* check for invalid data */
                    z = 0.0f;
                    return false;
                }

                k = (j + 1) % 3;
                c += (yt[j] - yt[k]) * (zt[j] + zt[k]);
                d += (zt[j] - zt[k]) * (xt[j] + xt[k]);
                e += (xt[j] - xt[k]) * (yt[j] + yt[k]);
            }
            // f fixes the plane through the first vertex, so that c·x + d·y + e·z + f = 0.
            f = -(c * xt[0] + d * yt[0] + e * zt[0]);

            // |e| ≤ eps means the triangle has no area in plan, so z cannot be solved for.
            if (e > eps || e < -eps)
            {
                z = (-c * x - d * y - f) / e;       /* found valid interpolated value */
                // Each vertex gets a tolerance of 1% of its |z|, and at least eps. A result above
                // every vertex height plus its tolerance, or below every one minus it, is
                // rejected. In the example the tolerances are eps, eps and 0.01, and 0.25 is not
                // above 1.01, so the result passes.
                double myz0z1 = Math.Max(0.01 * Math.Abs(zt[0]), eps);
                double myz0z2 = Math.Max(0.01 * Math.Abs(zt[1]), eps);
                double myz1z2 = Math.Max(0.01 * Math.Abs(zt[2]), eps);

                if (z > zt[0] + myz0z1 && z > zt[1] + myz0z2 && z > zt[2]
                   + myz1z2)
                {                /* also check for invalid data */
                    z = 0.0f;
                    return false;
                }
                else if (z < zt[0] - myz0z1 && z < zt[1] - myz0z2 && z < zt[2]
                   - myz1z2)
                {
                    z = 0.0f;
                    return false;
                }
                return true;
            }
            else
            {
                z = 0.0f;
                return false;
            }
        }
        /// <summary>
        /// Tests whether (xp, yp) lies on the segment (x1, y1)–(x2, y2) within eps. It first checks
        /// the segment's bounding box widened by eps, then rebuilds the point at fraction w along
        /// the segment and compares it on both axes. A myeps of 0 selects eps = 1e−7 times the
        /// largest absolute endpoint coordinate.
        /// </summary>
        public static bool checkPointOnLine(double xp, double yp, double x1, double y1, double x2, double y2, double tval, double myeps)
        {
            double xt, yt, xb, yb, delt, w, dd, vh, temp;
            double epsFactor = 1e-7;
            double eps;
            if (x1 < x2)
            {
                xt = x1;
                xb = x2;
            }
            else
            {
                xt = x2;
                xb = x1;
            }
            if (y1 < y2)
            {
                yt = y1;
                yb = y2;
            }
            else
            {
                yt = y2;
                yb = y1;
            }
            if (myeps != 0)
            {
                eps = myeps;
            }
            else
            {
                eps = epsFactor * Math.Abs(x1);
                vh = epsFactor * Math.Abs(x2);
                if (vh > eps)
                {
                    eps = vh;
                }
                vh = epsFactor * Math.Abs(y1);
                if (vh > eps)
                {
                    eps = vh;
                }
                vh = epsFactor * Math.Abs(y2);
                if (vh > eps)
                {
                    eps = vh;
                }
            }
            if (xp < xt - eps)
            {
                return false;
            }
            if (yp < yt - eps)
            {
                return false;
            }
            if (xp > xb + eps)
            {
                return false;
            }
            if (yp > yb + eps)
            {
                return false;
            }
            // w is measured along the axis with the larger extent, which keeps the divisor away
            // from zero. When both extents are within eps, the segment is treated as the single
            // point (xt, yt).
            if (Math.Abs(x2 - x1) > eps)
            {
                if (Math.Abs(x2 - x1) < Math.Abs(y2 - y1))
                {
                    w = (yp - y1) / (y2 - y1);
                }
                else
                {
                    w = (xp - x1) / (x2 - x1);
                }
            }
            else
            {
                if (Math.Abs(y2 - y1) > eps)
                {
                    w = (yp - y1) / (y2 - y1);
                }
                else
                {
                    if (Math.Abs(xp - xt) < eps && Math.Abs(yp - yt) < eps)
                    {
                        return true;
                    }
                    return false;
                }
            }
            // Example: segment (0,0)–(10,5), point (4,2), eps 1e−6: w = 0.4 from the x axis, the
            // rebuilt point is (4,2), and the result is true. For (4,2.1), dd is 2, which is off
            // by 0.1, so the result is false.
            delt = 1 - w;
            temp = x1 * (delt) + x2 * w;
            dd = y1 * (delt) + y2 * w;
            if (Math.Abs(temp - xp) < eps && Math.Abs(dd - yp) < eps)
            {
                if (tval == 0)
                    tval = w;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Strict inside test from the signs of three cross products, each positive when (xc, yc)
        /// lies left of the edges 2→3, 1→2 and 3→1 in turn. Only a counter-clockwise vertex order
        /// can pass it, and a point exactly on an edge fails it. Example: (0,0), (1,0), (0,1) with
        /// (0.2, 0.2) give 0.6, 0.2 and 0.2, all positive.
        /// </summary>
        public static bool insideTriangle(double x1, double y1, double x2, double y2,
       double x3, double y3, double xc,
       double yc, int edgeflag)
        {
            double ar, br, cr, dr, er, fr, gr, hr, ir, jr, kr, lr;
            bool reflag = false;
            ar = x3 - x2;
            br = y3 - y2;
            cr = x1 - x3;
            dr = y1 - y3;
            er = x2 - x1;
            fr = y2 - y1;

            gr = xc - x1;
            hr = yc - y1;
            ir = xc - x2;
            jr = yc - y2;
            kr = xc - x3;
            lr = yc - y3;

            if ((ar * jr - br * ir) > 0.0 && (er * hr - fr * gr) > 0.0 && (cr * lr - dr * kr) > 0.0)
                reflag = true;

            // When the strict test fails, edgeflag 0 returns false. Otherwise each edge is checked
            // with checkPointOnLine's automatic tolerance, and a point on any edge returns true
            // for edgeflag 1 and false for other values.
            if (!(reflag))
            {
                if (edgeflag == 0)
                    return reflag;
                else
                {
                    if (checkPointOnLine(xc, yc, x1, y1, x2, y2, 0, 0))
                    {
                        if (edgeflag == 1)
                            reflag = true;
                        else
                            reflag = false;
                        return reflag;
                    }
                    if (checkPointOnLine(xc, yc, x2, y2, x3, y3, 0, 0))
                    {
                        if (edgeflag == 1)
                            reflag = true;
                        else
                            reflag = false;
                        return reflag;
                    }
                    if (checkPointOnLine(xc, yc, x3, y3, x1, y1, 0, 0))
                    {
                        if (edgeflag == 1)
                            reflag = true;
                        else
                            reflag = false;
                        return reflag;
                    }

                }
            }
            return reflag;
        }
        /// <summary>
        /// Solves a·x = b in place by Gauss–Jordan elimination with full pivoting over the first n
        /// rows and columns; on true, b holds x and a holds the inverse of the input matrix. It
        /// returns false when a column would be pivoted twice or a pivot is exactly zero, leaving a
        /// and b partly reduced. Example: a [[0,2],[3,1]] with b [4,5] ends with b [1,2] and a
        /// [[−1/6,1/3],[1/2,0]].
        /// </summary>
        public static bool linearSystemSolver(int n, List<List<double>> a, List<double> b)
        {
            List<int> ipvt = new List<int>();
            List<int> j = new List<int>();
            List<int> pivotCount = new List<int>();
            int k, r, c;
            int iPos = 0, cPos = 0;

            for (k = 0; k < n; k++)
            {
                ipvt.Add(0);
                j.Add(0);
                pivotCount.Add(0);
            }
            for (r = 0; r < n; r++)
            {
                pivotCount[r] = 0;
            }
            for (k = 0; k < n; k++)
            {
                // Every row and column not yet used as a pivot is searched for the largest
                // |a[r][c]|. Because of the >= comparison even a zero entry is picked, so a zero
                // pivot is caught at the check below.
                double max = 0;
                for (r = 0; r < n; r++)
                {
                    if (pivotCount[r] == 1) //if is a row we already pivoted,skip
                    {
                        continue;
                    }
                    for (c = 0; c < n; c++)
                    {
                        if (pivotCount[c] == 0)
                        {
                            if (Math.Abs(a[r][c]) >= max)
                            {
                                max = Math.Abs(a[r][c]);
                                iPos = r;
                                cPos = c;
                            }
                        }
                        else if (pivotCount[c] > 1)
                        {
                            return false;
                        }
                    }
                }
                pivotCount[cPos]++;
                // The pivot is moved onto the diagonal by swapping whole rows of a along with the
                // matching entries of b. ipvt and j record the row and column so that the
                // inverse's column order can be restored at the end.
                if (iPos != cPos) //swap rows
                {
                    List<double> temp;
                    temp = a[iPos];
                    a[iPos] = a[cPos];
                    a[cPos] = temp;
                    double temp2 = b[iPos];
                    b[iPos] = b[cPos];
                    b[cPos] = temp2;
                }
                ipvt[k] = iPos;
                j[k] = cPos;
                if (a[cPos][cPos] == 0)
                {
                    return false;
                }
                // Setting the diagonal to 1 before scaling the row leaves 1/pivot there, which is
                // how the inverse builds up in place of the reduced matrix.
                double val = 1.0 / (a[cPos][cPos]);
                a[cPos][cPos] = 1;
                for (c = 0; c < n; c++)
                {
                    a[cPos][c] *= val;
                }

                double temp3;
                b[cPos] *= val;
                // The scaled pivot row is subtracted from every other row, above and below, to
                // clear the pivot column; the same zero-then-subtract step stores the inverse's
                // entries in that column.
                for (r = 0; r < n; r++)
                {
                    if (r == cPos)
                    {
                        continue;
                    }
                    temp3 = a[r][cPos];
                    a[r][cPos] = 0.0;
                    for (c = 0; c < n; c++)
                    {
                        a[r][c] -= (a[cPos][c] * temp3);
                    }

                    b[r] -= (b[cPos] * temp3);

                }
            }
            // The row swaps are undone as column swaps in reverse order to put the inverse's
            // columns in place; b needs no reordering.
            for (r = n - 1; r >= 0; r--)
            {
                if (ipvt[r] != j[r])
                {
                    for (c = 0; c < n; c++)
                    {
                        double val = a[c][ipvt[r]];
                        a[c][ipvt[r]] = a[c][j[r]];
                        a[c][j[r]] = val;
                    }
                }
            }
            return true;
        }







    }
}
