using System;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public static class EntitySnap2D
    {
        public static TRFC2DPoint GetOSnapEndpoint<TRFC2DPoint>(OSnap2DParams oSnapParams, List<TRFC2DPoint> points,
            int endIndex = -1) where TRFC2DPoint : IRFC2DComparable
        {
            double minDist = double.MaxValue;
            TRFC2DPoint nearestEndpoint = default(TRFC2DPoint);
            LORRAVIA2DPoint refPoint = oSnapParams.WorldPt;
            // The default -1 makes this points.Count, so all points are scanned; a non-negative
            // value scans the points up to and including that index, as -1 includes the last one.
            endIndex = endIndex < 0 ? endIndex + points.Count + 1 : Math.Min(endIndex + 1, points.Count);
            for (int i = 0; i < endIndex; i++)
            {
                TRFC2DPoint pt = points[i];
                double dist = LORRAVIA2DComparableMath.DistanceToSquared(pt, refPoint);
                if (dist < minDist)
                {
                    minDist = dist;
                    nearestEndpoint = pt;
                }
            }

            return nearestEndpoint;
        }

        /// <summary>
        /// Used when the ortho line is parallel to the segment: the projection is kept only if it
        /// already lies on the ortho line.
        /// </summary>
        public static double GetParallelSegmentOrthoInterY<TRFC2DComparable>(TRFC2DComparable projection,
            TRFC2DComparable wPoint, double interX) where TRFC2DComparable : IRFC2DComparable
        {
            // orthoSnapLine is parallel to line segment, no snapping intersection point should be determined
            // only project if the parallel snap line origin will lie on the projected segment line, otherwise
            // projection will likely coincide with curser direction causing recurive projections
            const double INTER_TOL = 1e-5; 
            if (projection.Y.IsEqualTo(wPoint.Y, INTER_TOL) && projection.X.IsEqualTo(interX, INTER_TOL))
            {
                return projection.Y;
            }

            return double.NaN;
        }


        public static double GetParallelSegmentOrthoInterX<TRFC2DComparable>(TRFC2DComparable projection,
            TRFC2DComparable wPoint, double interY) where TRFC2DComparable : IRFC2DComparable
        {
            // orthoSnapLine is parallel to line segment, no snapping intersection point should be determined
            // only project if the parallel snap line origin will lie on the projected segment line, otherwise
            // projection will likely coincide with curser direction causing recurive projections
            const double INTER_TOL = 1e-5; 
            if (projection.X.IsEqualTo(wPoint.X, INTER_TOL) && projection.Y.IsEqualTo(interY, INTER_TOL))
            {
                return projection.X;
            }

            return double.NaN;
        }


        public static Tuple<LORRAVIA2DPoint, LORRAVIA2DVector> GetOSnapNearest(OSnap2DParams oSnapParams, List<LORRAVIA2DPoint> points,
            int segmentEndIndex = -1)
        {
            LORRAVIA2DPoint projection = null;
            LORRAVIA2DVector segmentDir = null;
            LORRAVIA2DPoint refPt = oSnapParams.WorldPt;
            var orthoParams = oSnapParams.OrthoParams;

            LORRAVIA2DPoint projPoint;
            int projLineIdx;
            double distTotalT;
            // projLineIdx+1 must be a valid index, which assumes the projection lies on a segment
            // with an end point.
            if (BCGeometry.ClosestProjectionToPolyline(refPt, points, out projPoint, out projLineIdx,
                out distTotalT, segmentEndIndex))
            {
                var segDir = LORRAVIA2DVector.Subtract(points[projLineIdx + 1], points[projLineIdx]);
                if (orthoParams == null)
                {
                    segmentDir = segDir;
                    projection = projPoint;
                    return Tuple.Create(projection, segmentDir);
                }
                else
                {
                    // The projected point was used to determine the segment direction, but if the ortho
                    // angle is parallel with this segment, this result should be ignored in order to
                    // prevent recursion from continuously occurring.
                    LORRAVIA2DVector orthoLine = orthoParams.SnapLine;
                    LORRAVIA2DPoint orthoLineOrigin = orthoParams.SnapLineOrigin;
                    LORRAVIA2DPoint segStart = points[projLineIdx];
                    // Only axis-aligned ortho lines are supported; any other direction throws.
                    if (orthoLine.X.IsEqualTo(0))
                    {
                        // ortho is vertical, calculate intersection projection using vertical ortho line x intercept
                        double interX = orthoLineOrigin.X, interY = double.NaN;
                        // orthoSnapLine is parallel to line segment, no snapping intersection point should be determined
                        if (!segDir.X.IsEqualTo(0))
                        {
                            // Parametric intersection; for example, from (0,0) with direction
                            // (2,4) to x=1, t=0.5, so y=2.
                            double para_t = (interX - segStart.X) / segDir.X;
                            interY = segStart.Y + segDir.Y * para_t;
                        }
                        else
                        {
                            interY = GetParallelSegmentOrthoInterY(projPoint, refPt, interX);
                        }

                        if (!interY.IsNaN())
                        {
                            segmentDir = segDir;
                            projection = new LORRAVIA2DPoint(interX, interY);
                        }
                    }
                    else if (orthoLine.Y.IsEqualTo(0))
                    {
                        // ortho is horizontal, calculate intersection projection using horizontal ortho line y intercept
                        double interX = double.NaN, interY = orthoLineOrigin.Y;
                        // orthoSnapLine is parallel to line segment, no snapping intersection point should be determined
                        if (!segDir.Y.IsEqualTo(0))
                        {
                            double para_t = (interY - segStart.Y) / (segDir.Y);
                            interX = segStart.X + segDir.X * para_t;
                        }
                        else
                        {
                            interX = GetParallelSegmentOrthoInterX(projPoint, refPt, interY);
                        }

                        if (!interX.IsNaN())
                        {
                            segmentDir = segDir;
                            projection = new LORRAVIA2DPoint(interX, interY);
                        }
                    }
                    else
                    {
                        throw new NotImplementedException("Did not expect non-orthogonal Ortho snap line.");
                    }

                    if (projection != null)
                    {
                        // The flag is set only when an intersection was found; a NaN result leaves
                        // the projection null.
                        orthoParams.OrthoWasIntersected = true;
                    }
                }
            }

            // Both items are null when nothing projects or the ortho intersection is rejected.
            return Tuple.Create(projection, segmentDir);
        }
    }
}
