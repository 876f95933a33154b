using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace TunnelDesigner
{
    public class PathSmoothingUtility
    {
        // Create smooth path
        public static ICurve PieceWiseRoundedPath(Point3D[] pts, int deg, double d, double fradius, double fradius_nominal)
        {
            // Collinear runs are merged and short runs approximated before any filleting. Fillets
            // therefore join these pieces, not the raw points.
            var plns = ApproxShortSegments(pts, deg, d);

            var finalCurves = new List<ICurve>(plns.Count);
            var firstIndex = 0;

            // firstIndex is always i - 1, so each pass joins one piece to its immediate successor.
            for (var i = 1; i < plns.Count; ++i)
            {
                // If a join throws, the exception is swallowed and this pass adds nothing, not
                // even c0.
                try
                {
                    var c0 = plns[firstIndex];
                    var c1 = plns[i];

                    var l0 = c0.Length();
                    var l1 = c1.Length();

                    Arc fillet = null;
                    // The four calls try each combination of the two boolean flags, stopping at
                    // the first that succeeds. Only then are c0 and the arc added. c1 is added
                    // later, either as the next pair's c0 or as the final tail.
                    if (Curve.Fillet(c0, c1, fradius, false, false, true, true, out fillet) ||
                        Curve.Fillet(c0, c1, fradius, false, true, true, true, out fillet) ||
                        Curve.Fillet(c0, c1, fradius, true, false, true, true, out fillet) ||
                        Curve.Fillet(c0, c1, fradius, true, true, true, true, out fillet))
                    {
                        finalCurves.Add(c0);
                        finalCurves.Add(fillet);
                    }
                    else
                    {
                        var maxFilletRadius = FilletMaxRadius(c0, c1);
                        // The reduced radius applies to this pair only; later joins still start
                        // from fradius. It is capped at the computed limit. For example, a limit
                        // of 2.0 with a nominal radius of 5.0 gives 2.0.
                        var retryRadius = Math.Min(maxFilletRadius, fradius_nominal);
                        if (Curve.Fillet(c0, c1, retryRadius, false, false, true, true, out fillet) ||
                            Curve.Fillet(c0, c1, retryRadius, false, true, true, true, out fillet) ||
                            Curve.Fillet(c0, c1, retryRadius, true, false, true, true, out fillet) ||
                            Curve.Fillet(c0, c1, retryRadius, true, true, true, true, out fillet))
                        {
                            finalCurves.Add(c0);
                            finalCurves.Add(fillet);
                        }

                        // Just add the c0 curve if fillet does not work
                        else
                        {
                            finalCurves.Add(c0);
                        }
                    }
                }
                catch (Exception) { }

                firstIndex++;
            }

            // The last piece is never a c0, so it is appended here. With zero or one piece the
            // loop does not run, and the result is just that piece or an empty composite.
            if (plns.Any())
            {
                finalCurves.Add(plns.Last());
            }

            // All pieces and arcs are merged into a single NURBS curve.
            return new CompositeCurve(finalCurves).GetNurbsForm();
        }

        // Approximate the short segments and put them together as NURBS curve
        public static IList<ICurve> ApproxShortSegments(Point3D[] pts, int deg, double d)
        {
            // Combine collinear segments
            var clns = CombineCollinearSegments(pts);

            // The new list of segments to be returned
            var plns = new List<ICurve>(pts.Count());
            var plnsCache = new List<Line>(pts.Count());
            var cachedLength = 0.0;

            // Iterate
            foreach (var line in clns)
            {
                // Cache if zero segments accumulated
                if (!plnsCache.Any())
                {
                    plnsCache.Add(line);
                    cachedLength = line.Length();
                }
                else
                {
                    // If length accumulated exceed d or the current segment length exceeds d
                    if (cachedLength >= d || line.Length() >= d)
                    {
                        // Just add the only cached segment directly
                        if (plnsCache.Count() == 1)
                        {
                            plns.Add(plnsCache.First());
                        }

                        // Convert the cached segments into one polyline
                        else
                        {
                            var apCurve = ApproxCurve(plnsCache, deg, d);
                            plns.Add(apCurve);
                        }

                        cachedLength = 0;
                        plnsCache.Clear();
                    }

                    // Check if current segment is longer than d
                    if (line.Length() >= d)
                    {
                        plns.Add(line);
                    }

                    // Otherwise, check if some segments have been cached
                    else if (plnsCache.Any())
                    {
                        // Here cachedLength grows by the length of the approximated curve through
                        // the cache so far, not by the new line's length.
                        var apCurve = ApproxCurve(plnsCache, deg, d);
                        cachedLength += apCurve.Length();
                        plnsCache.Add(line);
                    }
                    
                    // Just roll over the length and cache the current segment
                    else
                    {
                        cachedLength += line.Length();
                        plnsCache.Add(line);
                    }
                }
            }

            // Append the last cache segments
            if (plnsCache.Any())
            {
                // Convert the cached segments into one polyline
                if (plnsCache.Count() == 1)
                {
                    plns.Add(plnsCache.First());
                }
                else
                {
                    var apCurve = ApproxCurve(plnsCache, deg, d);
                    plns.Add(apCurve);
                }
            }

            return plns;
        }

        // Using Nurbs global function approximation
        public static ICurve ApproxCurve(IList<Line> lns, int deg, double err)
        {
            var pts = new List<Point3D>(lns.Count + 1);

            foreach (var line in lns)
            {
                if (!pts.Any())
                {
                    // The start point is cloned so the first point is not shared with the input
                    // line.
                    pts.Add(line.StartPoint.Clone() as Point3D);
                }
                // Each line contributes only its end point. This assumes consecutive lines share
                // endpoints, as lines from one LinearPath do.
                pts.Add(line.EndPoint);
            }

            // Here d serves as the approximation tolerance as well as the length threshold.
            return Curve.GlobalApproximation(pts, deg, err);
        }

        /**
         * Approximating a list of 3D points with line segments possess
         * challenges because the line entity requires at least 2 points and
         * if the 2 points are duplicates, the line segment might not be
         * defined. The solution is this scenario is to initialize a new empty
         * list and maintain a cache zero segments. If this cache is not empty
         * append the resulting approximated NURBS, else approximte any
         * segments as you see fit.
         */


        // Combine collinear segments
        private static IList<Line> CombineCollinearSegments(Point3D[] pts)
        {
            var lns = new LinearPath(pts).ConvertToLines();
            var clns = new List<Line>(pts.Count());
            var cachedLns = new List<Line>(pts.Count());

            foreach (var line in lns)
            {
                var lnSeg = new Segment3D(line.StartPoint, line.EndPoint);
                // Collinearity is tested against the last cached line only. The whole cached run
                // is merged into one line from its first start to its last end.
                var clnSeg = cachedLns.Any() ?
                             new Segment3D(cachedLns.Last().StartPoint, cachedLns.Last().EndPoint) : null;

                // Cache if zero segments are cached
                if (!cachedLns.Any())
                {
                    cachedLns.Add(line);
                }

                // Collienar
                else if (Segment3D.AreCollinear(lnSeg, clnSeg))
                {
                    cachedLns.Add(line);
                }

                // Not collinear
                else
                {
                    if (cachedLns.Any())
                    {
                        var aggregateSeg = new Line(cachedLns.First().StartPoint, cachedLns.Last().EndPoint);
                        clns.Add(aggregateSeg);
                        cachedLns.Clear();
                    }
                    cachedLns.Add(line);
                }
            }

            // Append the cached segments
            if (cachedLns.Any())
            {
                var aggregateSeg = new Line(cachedLns.First().StartPoint, cachedLns.Last().EndPoint);
                clns.Add(aggregateSeg);
            }

            return clns;
        }

        // Get maximum fillet radius
        private static double FilletMaxRadius(ICurve ci, ICurve cj)
        {
            // A missing or empty curve gives a limit of 0.
            if (ci == null || !ci.GetIndividualCurves().Any() ||
                cj == null || !cj.GetIndividualCurves().Any())
            {
                return 0.0;
            }

            var lastCurveOfFirst = ci.GetIndividualCurves().Last();
            var firstCurveOfLast = cj.GetIndividualCurves().First();
            var lenA = lastCurveOfFirst.Length();
            var lenB = firstCurveOfLast.Length();

            // A zero-length end piece also gives a limit of 0.
            if (lenA <= 0 || lenB <= 0)
            {
                return 0;
            }

            // The angle stays π/2 unless the two end pieces meet within a distance of 1e-6
            // (squared 1e-12). Otherwise the limit falls through to the shorter full curve length.
            var theta = Math.PI / 2;
            // Only start-start and end-start contact are checked. Both vectors point away from the
            // shared point, so a sharp turn gives a small angle.
            if (Point3D.DistanceSquared(lastCurveOfFirst.StartPoint, firstCurveOfLast.StartPoint) < 1e-12)
            {
                var vec1 = new Vector3D(lastCurveOfFirst.StartPoint.Clone() as Point3D,
                                        lastCurveOfFirst.EndPoint.Clone() as Point3D);

                var vec2 = new Vector3D(firstCurveOfLast.StartPoint.Clone() as Point3D,
                                        firstCurveOfLast.EndPoint.Clone() as Point3D);

                vec1.Normalize();
                vec2.Normalize();
                theta = Vector3D.AngleBetween(vec1, vec2);
            }
            else if (Point3D.DistanceSquared(lastCurveOfFirst.EndPoint, firstCurveOfLast.StartPoint) < 1e-12)
            {
                var vec1 = new Vector3D(lastCurveOfFirst.EndPoint.Clone() as Point3D,
                                        lastCurveOfFirst.StartPoint.Clone() as Point3D);

                var vec2 = new Vector3D(firstCurveOfLast.StartPoint.Clone() as Point3D,
                                        firstCurveOfLast.EndPoint.Clone() as Point3D);

                vec1.Normalize();
                vec2.Normalize();
                theta = Vector3D.AngleBetween(vec1, vec2);
            }

            // For an acute angle, each piece's endpoints are projected onto the other piece. The
            // limit is the smaller of the two largest offsets, so the arc fits between the pieces.
            if (theta < Math.PI / 2)
            {
                var pib = firstCurveOfLast.StartPoint.Clone() as Point3D;
                var pie = firstCurveOfLast.EndPoint.Clone() as Point3D;

                double tb;
                lastCurveOfFirst.Project(pib, out tb);

                double te;
                lastCurveOfFirst.Project(pie, out te);

                var bpb = lastCurveOfFirst.PointAt(tb);
                var bpe = lastCurveOfFirst.PointAt(te);

                var maxLength = Math.Max(bpb.DistanceTo(pib), bpe.DistanceTo(pie));
                var pia = lastCurveOfFirst.StartPoint.Clone() as Point3D;
                var pif = lastCurveOfFirst.EndPoint.Clone() as Point3D;

                double ta;
                firstCurveOfLast.Project(pia, out ta);

                double tf;
                firstCurveOfLast.Project(pif, out tf);

                var fpa = firstCurveOfLast.PointAt(ta);
                var fpf = firstCurveOfLast.PointAt(tf);

                var maxLengthA = Math.Max(fpa.DistanceTo(pia), fpf.DistanceTo(pif));
                return Math.Min(maxLength, maxLengthA);
            }
            // For angles of π/2 or more, the shorter of the two whole curves bounds the radius.
            return Math.Min(ci.Length(), cj.Length());
        }
    }
}
