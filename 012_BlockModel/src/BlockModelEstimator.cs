/*
 * Estimates regular block model parameters (block sizes, XY rotation, centroid and corner extents,
 * and block counts) from block centroids alone. The point overload samples ten test points and
 * takes each one's nearest XY neighbour, which gives a local in-plane direction and one spacing.
 * It then scans all points for the spacings along the other two axes. The test points vote on a
 * shared direction and spacing, and the winners are averaged. Extents come from projecting every
 * point onto the resulting axes, measured from the test point nearest the winners' mean. The
 * generic overload feeds a block model's locations through this and stores the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace BlockModel
{
    /// <summary>
    /// Class to estimate block model parameters using a point cloud.
    /// </summary>
    public class BlockModelEstimator
    {
        /// <summary>
        /// Estimate block model parameters uing the centroids of the blocks
        /// in the provided BlockModel.
        /// </summary>
        /// <param name="bm">Block model whose parameters are replaced by the estimate</param>
        /// <param name="eps">Tolerance</param>
        /// <returns>True if estimation succeeded</returns>
        public static bool Estimate<T>(BlockModel<T> bm, double eps = 1E-3)
            where T : BaseBlock, new()
        {
            bool ret = Estimate(bm.Blocks.Select(block => new Point3D(block.Location.Item1, block.Location.Item2, block.Location.Item3)).ToArray(), out var param, eps);
            // On failure the model gets a fresh default parameter set instead of keeping its
            // previous one, so callers must check the return value.
            bm.Parameters = (ret ? param : new BlockModelParameters());
            return ret;
        }

        /// <summary>
        /// Estimate a new set of block model paramaters from a collection of points.
        /// </summary>
        /// <param name="pts">Block centroids</param>
        /// <param name="eps">Tolerance</param>
        /// <param name="param">The estimated parameters</param>
        /// <returns>True if estimation succeeded</returns>
        public static bool Estimate(IList<Point3D> pts, out BlockModelParameters param, double eps = 1E-3)
        {
            // param is assigned before any return, so every failure path hands back default
            // parameters.
            param = new BlockModelParameters();

            // Input check
            int numPts = pts.Count;
            if (numPts == 0)
            {
                // No points specified
                return false;
            }

            // Create the output containers
            List<Point3D> resultAxes = new List<Point3D>(3);
            List<BCTestPoint> testPts = new List<BCTestPoint>(10);
            List<Point3D> avgpoints = new List<Point3D>(10);

            // Compute estimates at 10 regularly spaced locations
            const int numTestPts = 10;
            // The integer step spreads samples over list order: 25 points give step 2 and indices
            // 0,2,…,18. With fewer than 10 points the step is 0, so every test point is pts[0] and
            // all ten estimates coincide.
            int step = (int)(numPts / (double)numTestPts);
            for (int i = 0; i < numTestPts; i++)
            {
                int indexToCheck = i * step;
                // The clamp keeps the sampled index inside the list.
                if (indexToCheck >= numPts)
                    indexToCheck = numPts - 1;
                testPts.Add(new BCTestPoint());
                testPts[i].m_test_pt = pts[indexToCheck];
            }

            // Find closest points to each test point
            for (int ipt = 0; ipt < numPts; ipt++)
            {
                for (int itest = 0; itest < numTestPts; itest++)
                {
                    double xdiff = testPts[itest].m_test_pt.X - pts[ipt].X;
                    double ydiff = testPts[itest].m_test_pt.Y - pts[ipt].Y;
                    // Only XY separation is measured, so points stacked vertically over the test
                    // point count as distance zero and are skipped. eps is compared here against
                    // the squared distance.
                    double distsq = xdiff * xdiff + ydiff * ydiff;

                    // If the distance is 0, the point itself is being checked
                    if (distsq > eps && distsq < testPts[itest].m_closest_dist)
                    {
                        testPts[itest].m_closest_dist = distsq;
                        testPts[itest].m_closest_index = ipt;
                    }
                }
            }

            // A test point with no neighbour farther than eps in XY keeps index -1 and aborts the
            // estimate. Examples are a single point, or all points in one vertical column.
            if (testPts.Any(tp => tp.m_closest_index < 0))
                return false;

            // Compute local distances for axes at each test point
            for (int ictest = 0; ictest < numTestPts; ictest++)
            {
                // m_closest_dist switches from squared to actual distance here. Later steps
                // compare it with non-squared projections.
                testPts[ictest].m_closest_dist = Math.Sqrt(testPts[ictest].m_closest_dist);
                avgpoints.Add(new Point3D(double.MaxValue, double.MaxValue, double.MaxValue));
                double xdiff = testPts[ictest].m_test_pt.X - pts[testPts[ictest].m_closest_index].X;
                double ydiff = testPts[ictest].m_test_pt.Y - pts[testPts[ictest].m_closest_index].Y;
                // Axis 0 is the unit XY direction between the neighbour and the test point, the
                // direction along which the nearest spacing lies.
                testPts[ictest].m_Axes[0].X = xdiff / testPts[ictest].m_closest_dist;
                testPts[ictest].m_Axes[0].Y = ydiff / testPts[ictest].m_closest_dist;
                testPts[ictest].m_Axes[0].Z = 0.0;

                // Z-axis is known to be positive upwards
                testPts[ictest].m_Axes[2].X = 0.0;
                testPts[ictest].m_Axes[2].Y = 0.0;
                testPts[ictest].m_Axes[2].Z = 1.0;

                // Z × axis0 turns axis 0 by +90° in XY, giving the perpendicular in-plane axis.
                testPts[ictest].m_Axes[1] = Vector3D.Cross(testPts[ictest].m_Axes[2], testPts[ictest].m_Axes[0]).AsPoint;
                List<Point3D> tmpVec = new List<Point3D>(2);
                tmpVec.Add(new Point3D());
                tmpVec.Add(new Point3D());
                if ((Math.Abs(testPts[ictest].m_Axes[0].X) - Math.Abs(testPts[ictest].m_Axes[1].X)) > 0.00001)
                {
                    tmpVec[0].X = testPts[ictest].m_Axes[0].X < 0 ? -testPts[ictest].m_Axes[0].X : testPts[ictest].m_Axes[0].X;
                    tmpVec[0].Y = testPts[ictest].m_Axes[0].X < 0 ? -testPts[ictest].m_Axes[0].Y : testPts[ictest].m_Axes[0].Y;
                    tmpVec[0].Z = 0.0;
                    tmpVec[1].X = testPts[ictest].m_Axes[1].Y < 0 ? -testPts[ictest].m_Axes[1].X : testPts[ictest].m_Axes[1].X;
                    tmpVec[1].Y = testPts[ictest].m_Axes[1].Y < 0 ? -testPts[ictest].m_Axes[1].Y : testPts[ictest].m_Axes[1].Y;
                    tmpVec[1].Z = 0.0;
                    avgpoints[ictest] = new Point3D(testPts[ictest].m_closest_dist, double.MaxValue, double.MaxValue);
                }
                else if ((Math.Abs(testPts[ictest].m_Axes[1].X) - Math.Abs(testPts[ictest].m_Axes[0].X)) > 0.00001)
                {
                    // Here axis 1 is the X-like one, so the two swap places and the nearest
                    // spacing is recorded as J.
                    tmpVec[0].X = testPts[ictest].m_Axes[1].X < 0 ? -testPts[ictest].m_Axes[1].X : testPts[ictest].m_Axes[1].X;
                    tmpVec[0].Y = testPts[ictest].m_Axes[1].X < 0 ? -testPts[ictest].m_Axes[1].Y : testPts[ictest].m_Axes[1].Y;
                    tmpVec[0].Z = 0.0;
                    tmpVec[1].X = testPts[ictest].m_Axes[0].Y < 0 ? -testPts[ictest].m_Axes[0].X : testPts[ictest].m_Axes[0].X;
                    tmpVec[1].Y = testPts[ictest].m_Axes[0].Y < 0 ? -testPts[ictest].m_Axes[0].Y : testPts[ictest].m_Axes[0].Y;
                    tmpVec[1].Z = 0.0;
                    avgpoints[ictest] = new Point3D(double.MaxValue, testPts[ictest].m_closest_dist, double.MaxValue);
                }
                else
                {
                    tmpVec[0].X = 0.70710678118;
                    tmpVec[0].Y = 0.70710678118;
                    tmpVec[0].Z = 0.0;
                    tmpVec[1].X = -0.70710678118;
                    tmpVec[1].Y = 0.70710678118;
                    tmpVec[1].Z = 0.0;
                    if (Math.Abs(Vector3D.Dot(testPts[ictest].m_Axes[0].AsVector, tmpVec[0])) > 0.99)
                        avgpoints[ictest] = new Point3D(testPts[ictest].m_closest_dist, double.MaxValue, double.MaxValue);
                    else
                        avgpoints[ictest] = new Point3D(double.MaxValue, testPts[ictest].m_closest_dist, double.MaxValue);
                }
                testPts[ictest].m_Axes[0] = tmpVec[0];
                testPts[ictest].m_Axes[1] = tmpVec[1];
                // This separate copy records which components were unknown, because the avgpoints
                // entries are lowered in place by the next loop.
                testPts[ictest].m_local_dist = new Point3D(avgpoints[ictest].X, avgpoints[ictest].Y, avgpoints[ictest].Z);
            }

            // Find local distances (not exactly - there could be error here)
            for (int ipt = 0; ipt < numPts; ipt++)
            {
                for (int itest = 0; itest < numTestPts; itest++)
                {
                    double xdiff = testPts[itest].m_test_pt.X - pts[ipt].X;
                    double ydiff = testPts[itest].m_test_pt.Y - pts[ipt].Y;
                    double zdiff = testPts[itest].m_test_pt.Z - pts[ipt].Z;
                    Point3D tmpPt = new Point3D(xdiff, ydiff, zdiff);
                    // For an unknown in-plane spacing, the 3D offset is projected onto that axis.
                    // The smallest projection not shorter than the nearest spacing minus eps is
                    // kept, so points in the same row, which project to about zero, are ignored.
                    if (testPts[itest].m_local_dist.X == double.MaxValue)
                    {
                        Point3D tmpAxis = new Point3D(testPts[itest].m_Axes[0].X, testPts[itest].m_Axes[0].Y, 0.0);
                        double dist = Math.Abs(Vector3D.Dot(tmpPt.AsVector, tmpAxis));
                        if (dist > (testPts[itest].m_closest_dist - eps) && dist < avgpoints[itest].X)
                            avgpoints[itest].X = dist;
                    }
                    if (testPts[itest].m_local_dist.Y == double.MaxValue)
                    {
                        Point3D tmpAxis = new Point3D(testPts[itest].m_Axes[1].X, testPts[itest].m_Axes[1].Y, 0.0);
                        double dist = Math.Abs(Vector3D.Dot(tmpPt.AsVector, tmpAxis));
                        if (dist > (testPts[itest].m_closest_dist - eps) && dist < avgpoints[itest].Y)
                            avgpoints[itest].Y = dist;
                    }
                    // The vertical spacing is the smallest absolute Z difference above eps. If all
                    // points share one Z it stays MaxValue and the estimate fails further down.
                    if (testPts[itest].m_local_dist.Z == double.MaxValue)
                    {
                        Point3D tmpAxis = new Point3D(0.0, 0.0, 1.0);
                        double dist = Math.Abs(Vector3D.Dot(tmpPt.AsVector, tmpAxis));
                        if (dist > eps && dist < avgpoints[itest].Z)
                            avgpoints[itest].Z = dist;
                    }
                }
            }

            // Find max 'voting' values
            List<int> numVotes = new List<int>(10);
            List<Point2D> tmpAvgAxes = new List<Point2D>(10);
            int stopCriteria = 0;
            for (int itest = 0; itest < numTestPts; itest++)
            {
                numVotes.Add(0);
                tmpAvgAxes.Add(new Point2D(0.0, 0.0));

                // Check closeness of each axis to others. If they are the same, and
                // also similar in distance, they count 1 vote each
                for (int itest2 = 0; itest2 < numTestPts; itest2++)
                {
                    // A test point gains a vote from each test point whose axis 0 is within about
                    // 2.6° (dot > 0.999) and whose spacing triple lies within eps. Their axis 0
                    // directions are averaged.
                    double angle = Vector3D.Dot(testPts[itest].m_Axes[0], testPts[itest2].m_Axes[0].AsVector);
                    // A component still at MaxValue matches only another MaxValue, since any
                    // finite difference against MaxValue squares to infinity.
                    double distDiff = avgpoints[itest].DistanceTo(avgpoints[itest2]);
                    if (angle > 0.999 && distDiff < eps)
                    {
                        ++numVotes[itest];
                        tmpAvgAxes[itest].X += testPts[itest2].m_Axes[0].X;
                        tmpAvgAxes[itest].Y += testPts[itest2].m_Axes[0].Y;
                    }
                }
                if (numVotes[itest] >= 1)
                {
                    // Average after all votes are counted
                    tmpAvgAxes[itest].X /= numVotes[itest];
                    tmpAvgAxes[itest].Y /= numVotes[itest];
                }
                // stopCriteria ends as the largest vote count. Every test point reaching it joins
                // the consensus below, so ties are pooled together.
                if (numVotes[itest] > stopCriteria)
                {
                    stopCriteria = numVotes[itest];
                }
            }

            Point2D tmpAxes = new Point2D(0.0, 0.0);
            Point3D tmpDist = new Point3D(0.0, 0.0, 0.0);
            Point3D tmpAvgPt = new Point3D(0.0, 0.0, 0.0);
            int numPtsTmp = 0;
            // Now we have a good approxmation for the orientation. Average other points with similar orientation
            // (and similar distance, to make it robust) to get a better estimate
            for (int itest = 0; itest < numTestPts; itest++)
            {
                // The winning test points' averaged axes, spacings and positions are summed here
                // and divided by numPtsTmp below.
                if (numVotes[itest] == stopCriteria)
                {
                    tmpAxes = tmpAxes + tmpAvgAxes[itest];
                    tmpDist = tmpDist + avgpoints[itest];
                    tmpAvgPt = tmpAvgPt + testPts[itest].m_test_pt;
                    ++numPtsTmp;
                }
            }
            if (numPtsTmp >= 1)
            {
                tmpAxes.X /= numPtsTmp;
                tmpAxes.Y /= numPtsTmp;
            }

            // Block sizes are the mean spacings of the winners. A MaxValue component stays
            // MaxValue or overflows to infinity in the sum, so this check rejects any axis whose
            // spacing was never found.
            tmpDist /= numPtsTmp;
            if (tmpDist.X >= double.MaxValue || tmpDist.Y >= double.MaxValue || tmpDist.Z >= double.MaxValue)
                return false;
            param.MinBlockSizeI = tmpDist.X;
            param.MinBlockSizeJ = tmpDist.Y;
            param.MinBlockSizeK = tmpDist.Z;

            tmpAvgPt /= numPtsTmp;

            // Normalize the result axes
            resultAxes.Add(new Point3D(tmpAxes.X, tmpAxes.Y, 0.0));
            Vector3D axisVec = resultAxes[0].AsVector;
            axisVec.Normalize();
            resultAxes[0] = axisVec.AsPoint;
            Point3D tmpZ = new Point3D(0.0, 0.0, 1.0);
            // axis0 × Z points -90° from axis 0 and is flipped when its Y is negative. For axis 0
            // = (1,0,0) this yields axes (1,0,0), (0,1,0), (0,0,1).
            resultAxes.Add(Vector3D.Cross(resultAxes[0], tmpZ).AsPoint);
            resultAxes.Add(tmpZ);
            if (resultAxes[1].Y < 0)
                resultAxes[1] = resultAxes[1] * -1.0;

            // Find closest point to mean point
            double em = Math.Atan2(resultAxes[0].Y, resultAxes[0].X);
            // Atan2 already yields (-π, π], so these loops only enforce the stated range. The
            // stored rotation is axis 0's angle from world X in radians.
            while (em <= -2.0 * Math.PI)
                em += 2.0 * Math.PI;
            while (em >= 2.0 * Math.PI)
                em -= 2.0 * Math.PI;

            param.RotationInXY = em; // At this stage, the angle must be within -2*pi to 2*pi. 
            // The origin for extents is snapped to the test point nearest the winners' mean, so it
            // sits on a real centroid. MaxValue coordinates are treated as infinitely far.
            double tmpVal = Double.MaxValue;
            int tmpIndex = 0;
            for (int itest = 0; itest < numTestPts; itest++)
            {
                double tmpDist2;
                if (tmpAvgPt.X == Double.MaxValue
                    || tmpAvgPt.Y == Double.MaxValue
                    || tmpAvgPt.Z == Double.MaxValue
                    || testPts[itest].m_test_pt.X == Double.MaxValue
                    || testPts[itest].m_test_pt.Y == Double.MaxValue
                    || testPts[itest].m_test_pt.Z == Double.MaxValue)
                {
                    tmpDist2 = Double.MaxValue;
                }
                else
                {
                    tmpDist2 = (tmpAvgPt.X - testPts[itest].m_test_pt.X) * (tmpAvgPt.X - testPts[itest].m_test_pt.X) +
                        (tmpAvgPt.Y - testPts[itest].m_test_pt.Y) * (tmpAvgPt.Y - testPts[itest].m_test_pt.Y) +
                        (tmpAvgPt.Z - testPts[itest].m_test_pt.Z) * (tmpAvgPt.Z - testPts[itest].m_test_pt.Z);
                }

                if (tmpDist2 < tmpVal)
                {
                    tmpVal = tmpDist2;
                    tmpIndex = itest;
                }
            }
            if (tmpIndex >= 0)
                tmpAvgPt = testPts[tmpIndex].m_test_pt;

            // maxVals[0..2] hold the farthest positive projections on the I, J and K axes, and
            // maxVals[3..5] hold the farthest negative ones as magnitudes. All start at zero, so
            // the origin lies inside the range.
            double[] maxVals = new double[6];
            for (int ipt = 0; ipt < numPts; ipt++)
            {
                Point3D pt = pts[ipt] - tmpAvgPt;

                for (int iaxes = 0; iaxes < 3; iaxes++)
                {
                    Point3D tmpSAxes = resultAxes[iaxes];
                    double dot = Vector3D.Dot(pt, tmpSAxes.AsVector);
                    int index = (dot < 0) ? (3 + iaxes) : iaxes;

                    dot = Math.Abs(dot);
                    if (dot > maxVals[index])
                        maxVals[index] = dot;
                }
            }

            // Centroid extremes are the origin pushed out by those extents along each axis.
            Point3D sumpt = tmpAvgPt + resultAxes[0] * maxVals[0] + resultAxes[1] * maxVals[1] + resultAxes[2] * maxVals[2];
            Point3D revpt = tmpAvgPt - resultAxes[0] * maxVals[3] - resultAxes[1] * maxVals[4] - resultAxes[2] * maxVals[5];
            param.MinCentroidX = revpt.X;
            param.MinCentroidY = revpt.Y;
            param.MinCentroidZ = revpt.Z;

            param.MaxCentroidX = sumpt.X;
            param.MaxCentroidY = sumpt.Y;
            param.MaxCentroidZ = sumpt.Z;

            var tmpMinDist = new double[] { tmpDist.X / 2.0, tmpDist.Y / 2.0, tmpDist.Z / 2.0 };
            Point3D tmpMinCorner = sumpt + resultAxes[0] * tmpMinDist[0] + resultAxes[1] * tmpMinDist[1] + resultAxes[2] * tmpMinDist[2];
            Point3D maxCorner = revpt - resultAxes[0] * tmpMinDist[0] - resultAxes[1] * tmpMinDist[1] - resultAxes[2] * tmpMinDist[2];
            // MinCorner is half a block size beyond the minimum centroid on every axis, and
            // MaxCorner half a block beyond the maximum.
            param.MinCornerX = maxCorner.X;
            param.MinCornerY = maxCorner.Y;
            param.MinCornerZ = maxCorner.Z;

            param.MaxCornerX = tmpMinCorner.X;
            param.MaxCornerY = tmpMinCorner.Y;
            param.MaxCornerZ = tmpMinCorner.Z;

            // Count is intervals plus one, with span/size rounded at about 0.51. Span 90 with size
            // 10 gives int(10.49) = 10, and span 95.2 gives int(11.01) = 11.
            int xRange = (int)(1.49 + (maxVals[0] + maxVals[3]) / tmpDist.X); //Rounding up
            int yRange = (int)(1.49 + (maxVals[1] + maxVals[4]) / tmpDist.Y);
            int zRange = (int)(1.49 + (maxVals[2] + maxVals[5]) / tmpDist.Z);
            param.NumBlocksI = xRange;
            param.NumBlocksJ = yRange;
            param.NumBlocksK = zRange;
            return true;
        }

        /// <summary>
        /// Holds data for one point at which estimates are computed
        /// </summary>
        public class BCTestPoint
        {
            /// <summary>
            /// The sampled input position, MaxValue until assigned.
            /// </summary>
            public Point3D m_test_pt;
            /// <summary>
            /// Stays -1 until a neighbour farther than eps in XY is found.
            /// </summary>
            public int m_closest_index;
            /// <summary>
            /// Holds the squared XY distance to that neighbour during the search, and its square
            /// root afterwards.
            /// </summary>
            public double m_closest_dist;
            /// <summary>
            /// Snapshot of the initial spacing triple; MaxValue components mark spacings still to
            /// be searched.
            /// </summary>
            public Point3D m_local_dist;
            /// <summary>
            /// Holds the X-like in-plane, Y-like in-plane and vertical axes. The constructor adds
            /// three entries so indices 0..2 are valid.
            /// </summary>
            public List<Point3D> m_Axes = new List<Point3D>(0);

            public BCTestPoint()
            {
                m_closest_dist = Double.MaxValue;
                m_closest_index = -1;
                m_test_pt = new Point3D(Double.MaxValue, Double.MaxValue, Double.MaxValue);
                m_local_dist = new Point3D(0.0, 0.0, 0.0);
                for (int i = 0; i < 3; i++)
                {
                    m_Axes.Add(new Point3D(0.0, 0.0, 0.0));
                }
            }
        }
    }
}
