/*
 * Estimates and measures the shortest edge of tessellated Eyeshot curves, and tests whether a set
 * of curve entities can be joined into one closed curve or one open curve that does not cross
 * itself. The edge estimate sets the chord tolerance for regenerating a joined contour. The
 * self-intersection test is the final check for both joining methods. Curves without vertices are
 * regenerated in place, so the entities passed in are changed. All but the two single-curve edge
 * methods catch exceptions and return a small length or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Tooler
{
    public class AuxICurve
    {
        /// <summary>
        /// Returns the smallest ratio of component length to vertex count. It starts from the whole
        /// length, so a curve with no Entity components returns its own length. Example: components
        /// of length 4 with 5 vertices and of length 6 with 3 vertices give 0.8 and 2, so the
        /// result is 0.8.
        /// </summary>
        public static double MinEdgeLengthEstimate(ICurve curve)
        {
            double avgMin = curve.Length();

            foreach (ICurve sc in curve.GetIndividualCurves()) // individual curves
            {
                Entity entity = sc as Entity;

                if (entity != null)
                {
                    // The vertex count needs vertices, so regenerating at one hundredth of the
                    // component length fills them and changes the entity itself.
                    if (entity.Vertices == null)
                        entity.Regen(sc.Length() / 100.0); // regen if no vertices!

                    // Max with 1 keeps the division defined when regeneration leaves no vertices.
                    int n = Math.Max(1, entity.Vertices.Count());
                    double d = sc.Length() / n;
                    avgMin = (avgMin < d ? avgMin : d);
                }
            }

            return avgMin;
        }

        /// <summary>
        /// Returns the smallest estimate over all curves. Null input, empty input or any exception
        /// during the estimate returns the tiny constant below instead.
        /// </summary>
        public static double MinEdgeLengthEstimate(IList<ICurve> curves)
        {
            // RhinoEPSILON
            double minEdge = 2.220446049250313e-16;

            // return low # on invalid data
            if (curves == null || !curves.Any())
                return minEdge;

            try
            {
                double largestEdge = Double.MaxValue;

                foreach (ICurve curve in curves)
                {
                    largestEdge = Math.Min(largestEdge, MinEdgeLengthEstimate(curve));
                }

                return largestEdge;
            }
            catch (Exception ex)
            {
                var e = ex.Message;

                return minEdge;
            }
        }

        /// <summary>
        /// Finds the exact shortest distance between consecutive vertices across all Entity
        /// components. It compares squared distances and takes the square root once at the end.
        /// Starting from the squared total length means a curve with no vertex pairs returns its
        /// length. Example: vertices (0,0,0), (3,4,0), (3,5,0) give squared distances 25 and 1, so
        /// the result is 1.
        /// </summary>
        public static double MinEdgeLength(ICurve curve)
        {
            double avgMin = curve.Length() * curve.Length();

            foreach (ICurve sc in curve.GetIndividualCurves()) // individual curves
            {
                Entity entity = sc as Entity;

                if (entity != null)
                {
                    if (entity.Vertices == null)
                        entity.Regen(sc.Length() / 100.0); // regen if no vertices!

                    int l = 0;
                    // l trails k by one, so only adjacent vertices within one component are paired
                    // and gaps between components are never measured.
                    for (int k = 1; k < entity.Vertices.Count(); ++k)
                    {
                        double d = Point3D.DistanceSquared(entity.Vertices[l], entity.Vertices[k]);
                        avgMin = Math.Min(avgMin, d);
                        ++l;
                    }
                }
            }

            return Math.Sqrt(avgMin);
        }

        /// <summary>
        /// Flattens the entities into individual curves, joins them into one composite marked
        /// closed, and accepts it only if it is closed and does not cross itself. contour is
        /// assigned once the composite is built, so it can be non-null even when false is returned.
        /// Null input or any entity that is not a curve returns false.
        /// </summary>
        public static bool CanFormSingleClosedManifoldCurve(IList<Entity> curves, out ICurve contour)
        {
            contour = null;

            try
            {
                // all entities must be valid...
                if (!curves.All(c => c is ICurve))
                    return false;

                var individualCurves = new List<ICurve>(curves.Count);
                foreach (var cp in curves)
                {
                    individualCurves.AddRange((cp as ICurve).GetIndividualCurves());
                }

                // The chord tolerance is a thousandth of the shortest estimated edge, so
                // regeneration is finer than the existing tessellation.
                double tol = MinEdgeLengthEstimate(individualCurves) / 1000.0;

                contour = new CompositeCurve(individualCurves, isClosed: true);
                (contour as Entity).Regen(tol);
                bool intersecting = IsSelfIntersectingICurve(((contour as Entity).Clone() as CompositeCurve));
                return contour.IsClosed && !intersecting;
            }
            catch (Exception) { } // out of range - bad point or indexer


            return false;
        }
        /// <summary>
        /// Chains the curves greedily from the first one. Each pass attaches the first remaining
        /// curve whose start or end lies within squared distance 1e-9 of either end of the contour,
        /// then rebuilds the composite. The result holds only if every curve was attached and the
        /// joined curve neither crosses itself nor is closed. Example: segments 0→1, 1→2 and 5→6
        /// give a limit of 4; pass one attaches 1→2, the later passes find no match for 5→6, so the
        /// result is false.
        /// </summary>
        public static bool CanFormSingleOpenManifoldCurve(IList<Entity> curves, out ICurve contour)
        {
            contour = null;

            try
            {
                // all entities must be valid...
                if (!curves.All(c => c is ICurve))
                    return false;

                var individualCurves = new List<ICurve>(curves.Count);
                foreach (var cp in curves)
                {
                    individualCurves.AddRange((cp as ICurve).GetIndividualCurves());
                }

                // The first curve seeds the chain, so it is checked on its own here; the others
                // are checked only as part of the joined result.
                if (!individualCurves.Any() || IsSelfIntersectingICurve(individualCurves.First()))
                    return false;

                // Each pass of the while loop attaches at most one segment, so count plus one
                // passes bound the loop; segments that never touch the chain are left behind
                // and fail the check.
                int Limit = individualCurves.Count() + 1;
                var ConnectedCurveList = new List<ICurve> { individualCurves.First() };
                individualCurves.RemoveAt(0);
                contour = new CompositeCurve(ConnectedCurveList, isClosed: true);

                int nIterations = 0;
                // run until curve list is empty
                while (individualCurves.Any() && nIterations < Limit)
                {
                    ++nIterations;
                    // A matching curve is appended at the end of the list whichever contour end it
                    // touched. The break restarts the scan from index 0 against the new ends.
                    for (int l = 0; l < individualCurves.Count(); ++l)
                    {
                        ICurve pc = individualCurves[l];

                        Point3D beginPoint = contour.StartPoint;
                        Point3D finalPoint = contour.EndPoint;

                        // do we share a point?
                        if (Point3D.DistanceSquared(pc.StartPoint, beginPoint) < 1e-9 ||
                            Point3D.DistanceSquared(pc.StartPoint, finalPoint) < 1e-9 ||
                            Point3D.DistanceSquared(pc.EndPoint, beginPoint) < 1e-9 ||
                            Point3D.DistanceSquared(pc.EndPoint, finalPoint) < 1e-9)
                        {
                            // found connected curve, add to contour
                            ConnectedCurveList.Add(pc);
                            individualCurves.RemoveAt(l);
                            contour = new CompositeCurve(ConnectedCurveList, isClosed: true);
                            break;
                        }
                    }
                }
                // Any curve left over never touched the chain, so the pieces do not form one
                // connected curve.
                if (individualCurves.Any())
                    return false;
                CompositeCurve ccc = (contour as Entity).Clone() as CompositeCurve;
                bool intersecting = IsSelfIntersectingICurve(ccc);
                bool closed = ccc.IsClosed;
                if (!intersecting && !closed)
                    return true;
            }
            catch (Exception) { } // out of range - bad point or indexer

            return false;
        }
        /// <summary>
        /// Splits the curve into components (Decompose for Curve, GetIndividualCurves otherwise)
        /// and intersects every ordered pair of distinct components, skipping those shorter than
        /// 1e-12. From each result it removes at most one point near each of the four endpoints,
        /// with a tolerance of one millionth of the whole length (length 100 gives 1e-4), so shared
        /// joints do not count. Any point left is an interior crossing and returns true.
        /// </summary>
        public static bool IsSelfIntersectingICurve(ICurve c)
        {
            try
            {
                double cTol = c.Length() * 1E-6;

                List<ICurve> comp = (c is Curve ? (c as Curve).Decompose().Cast<ICurve>().ToList() : c.GetIndividualCurves().ToList());
                for (int i = 0; i < comp.Count(); ++i)
                {
                    var c0 = comp[i];

                    if (c0.Length() < 1e-12)
                        continue;

                    for (int j = 0; j < comp.Count(); ++j)
                    {
                        if (i == j)
                            continue;

                        var c1 = comp[j];

                        if (c1.Length() < 1e-12)
                            continue;


                        var xSecs = Curve.Intersection(c0, c1);

                        //// no intersects - YAY!
                        if (xSecs == null || !xSecs.Any())
                            continue;

                        List<Point3D> x = xSecs.ToList();

                        // remove allowable points from list
                        x.Remove(x.Find(p => (p.DistanceTo(c0.StartPoint) < cTol)));
                        x.Remove(x.Find(p => (p.DistanceTo(c0.EndPoint) < cTol)));

                        x.Remove(x.Find(p => (p.DistanceTo(c1.StartPoint) < cTol)));
                        x.Remove(x.Find(p => (p.DistanceTo(c1.EndPoint) < cTol)));

                        // N != 0 => intersections along curves!
                        if (x.Any())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// Runs the same test as the overload above but stops at the first crossing. cs receives
        /// every component when a crossing is found and only c otherwise, and it is empty after an
        /// exception. The result is true only when cs holds more than one curve, which a found
        /// crossing ensures because it needs two distinct components.
        /// </summary>
        public static bool IsSelfIntersectingICurve(ICurve c, out List<ICurve> cs)
        {
            try
            {
                double cTol = c.Length() * 1E-6;


                HashSet<int> hs = new HashSet<int>();
                List<ICurve> comp = (c is Curve ? (c as Curve).Decompose().Cast<ICurve>().ToList() : c.GetIndividualCurves().ToList());
                cs = new List<ICurve>(comp.Count());
                for (int i = 0; i < comp.Count(); ++i)
                {
                    var c0 = comp[i];

                    if (c0.Length() < 1e-12)
                        continue;

                    bool foundInt = false;
                    for (int j = 0; j < comp.Count(); ++j)
                    {
                        if (i == j)
                            continue;

                        var c1 = comp[j];

                        if (c1.Length() < 1e-12)
                            continue;


                        var xSecs = Curve.Intersection(c0, c1);

                        //// no intersects - YAY!
                        if (xSecs == null || !xSecs.Any())
                            continue;

                        List<Point3D> x = xSecs.ToList();

                        // remove allowable points from list
                        x.Remove(x.Find(p => (p.DistanceTo(c0.StartPoint) < cTol)));
                        x.Remove(x.Find(p => (p.DistanceTo(c0.EndPoint) < cTol)));

                        x.Remove(x.Find(p => (p.DistanceTo(c1.StartPoint) < cTol)));
                        x.Remove(x.Find(p => (p.DistanceTo(c1.EndPoint) < cTol)));

                        // N != 0 => intersections along curves!
                        if (x.Any())
                        {
                            hs.Add(i);
                            foundInt = true;
                            break;
                        }
                    }

                    // One crossing is enough, so the outer loop also ends.
                    if (foundInt)
                        break;
                }

                if (hs.Any())
                    cs.AddRange(comp);
                else
                    cs.Add(c);
            }
            catch (Exception) { cs = new List<ICurve>(); return false; }
            return cs.Count() > 1;
        }


        }
}
