/*
 * Holds a piece of a curve marked by a start point, an auxiliary point and an end point, together
 * with the material sequences next to that piece. GetSubCurves turns the three points into curve
 * parameters and picks the walking direction by comparing the tangent at the start with the chord
 * towards the auxiliary point. It then cuts one parameter range, or two when the piece crosses the
 * seam of a closed curve. For closed curves it checks that the auxiliary point lies on the result,
 * and retries with start and end swapped if it does not. IsTangentSmoothEnough supplies a better
 * tangent when the start sits on a corner.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TunnelDesigner
{
    public class SequenceSubCurve : ICloneable
    {
        public SequenceSubCurve(ICurve c, Point3D p1, Point3D p2, Point3D p3)
        {
            ICurveEntity = c;
            StartPt = p1;
            AuxPt = p2;
            EndPt = p3;
            AdjMaterial = new List<MaterialSequenceModel>();
        }

        public SequenceSubCurve(SequenceSubCurve other)
        {
            // The material list is copied but holds the same models; the curve is shared, and the
            // points are cloned.
            AdjMaterial = new List<MaterialSequenceModel>(other.AdjMaterial);
            ICurveEntity = other.ICurveEntity;
            StartPt = other.StartPt.Clone() as Point3D;
            AuxPt = other.AuxPt.Clone() as Point3D;
            EndPt = other.EndPt.Clone() as Point3D;
        }

        public ICurve ICurveEntity { get; private set; }

        /// <summary>
        /// Each point is projected to a parameter on the current curve and re-evaluated at that
        /// parameter on r, so the result relies on r being parameterised like the old curve. The
        /// non-short-circuit &amp; makes all three projections run, and the return value is true
        /// only when all three succeed.
        /// </summary>
        public bool ResetICurve(ICurve r)
        {
            bool isBad = true;
            isBad = isBad & ICurveEntity.Project(StartPt, out double t1);
            isBad = isBad & ICurveEntity.Project(AuxPt, out double t2);
            isBad = isBad & ICurveEntity.Project(EndPt, out double t3);
            StartPt = r.PointAt(t1);
            AuxPt = r.PointAt(t2);
            EndPt = r.PointAt(t3);
            ICurveEntity = r;
            return isBad;
        }



        public Point3D StartPt { get; private set; }

        public Point3D AuxPt { get; private set; }

        public Point3D EndPt { get; private set; }

        public IList<MaterialSequenceModel> AdjMaterial { get; protected set; }

        public IList<ICurve> GetSubCurves()
        {
            return GetSubCurves(ICurveEntity, StartPt, AuxPt, EndPt);
        }
        
        public static IList<ICurve> GetSubCurves(ICurve c, Point3D p1, Point3D p2, Point3D p3, bool checkOpposite = true)
        {
            // Any null input gives an empty list.
            if (c == null || p1 == null || p2 == null || p3 == null)
            {
                return new List<ICurve>();
            }
            //projs

            //convert start-mid-end into Ts.
            c.Project(p1, out double d1);
            c.Project(p2, out double d2);
            c.Project(p3, out double d3);
            // s and e are the parameters at the curve's start and at its full length, which are
            // the two ends of its parameter range.
            c.Project(c.StartPoint, out double s);
            c.GetParamFromLength(c.Length(), out double e);

            //tangent mid to decided what to do.
            var mid = c.TangentAt(d1);
            //we force clean off tangents
            var startToD2 = new Vector3D(p1, p2);
            startToD2.Normalize();

            // At a corner the tangent at d1 is ambiguous, so one of the tangents just before or
            // after d1 is used instead. The one chosen is closest in angle, in either direction,
            // to the line from p1 to the curve point nearest the midpoint of p1 and p2.
            if (IsTangentSmoothEnough(c, d1, 1e-1, out (Vector3D t1, Vector3D t2) lims) is false)
            {
                //Take the Mid: from start to Ac, with startTangent, take the lim closest
                Point3D midPt = (p1 + p2) / 2.0;
                c.Project(midPt, out double tmid);
                Point3D Gmid = c.PointAt(tmid);
                var d1ToACs = new Vector3D(p1, Gmid);
                d1ToACs.Normalize();
                Vector3D mid_pt1 = new Vector3D(lims.t1.X, lims.t1.Y, lims.t1.Z);
                var mid_pt2 = new Vector3D(lims.t2.X, lims.t2.Y, lims.t2.Z);
                mid_pt1.Negate();
                mid_pt2.Negate();
                var a1 = Math.Min(
                    Vector3D.AngleBetween(d1ToACs, lims.t1), Vector3D.AngleBetween(d1ToACs, mid_pt1)
                    );
                var a2 = Math.Min(
                    Vector3D.AngleBetween(d1ToACs, lims.t2), Vector3D.AngleBetween(d1ToACs, mid_pt2)
                    );
                mid = ((a1 < a2) ? lims.t1 : lims.t2);
            }

            //handling overlaps
            List<Tuple<double, double>> finalSubCurves = new List<Tuple<double, double>>();
            //counteClockwise
            if (Vector3D.Dot(mid, startToD2) > 0.0)
            {
                // On a closed curve an end at parameter 0 is moved to e, so the range ends at the
                // seam instead of collapsing. Example on a 0 to 10 range: d1 7 and d3 0 give (7,
                // 10).
                if (c.IsClosed && Math.Abs(d3) < 1E-09)//prevent front spill
                {
                    d3 = e;
                }
                // Example on a closed 0 to 10 range: d1 2 and d3 6 give (2, 6), while d1 8 and d3
                // 2 wrap into (8, 10) and (0, 2). An open curve with d1 >= d3 adds no range and
                // yields an empty list.
                if (d1 < d3)
                {
                    finalSubCurves.Add(new Tuple<double, double>(d1, d3));
                }
                else if (c.IsClosed)
                { //0 is overlap
                    // Start and end at the same parameter on a closed curve mean the whole loop.
                    if (Math.Abs(d1 - d3) < 1E-09)
                    {
                        finalSubCurves.Add(new Tuple<double, double>(s, e));
                    }
                    else
                    {
                        finalSubCurves.Add(new Tuple<double, double>(d1, e));
                        finalSubCurves.Add(new Tuple<double, double>(s, d3));
                    }
                }
            }
            else
            {//clockwise
                // Walking backwards, the piece runs from d3 up to d1; a start at 0 is moved to e
                // so that it closes at the seam.
                if (c.IsClosed && Math.Abs(d1) < 1E-09)//prevent front spill
                {
                    d1 = e;
                }
                // Example on a closed 0 to 10 range: d1 2 and d3 6 wrap into (6, 10) and (0, 2),
                // while d1 6 and d3 2 give (2, 6).
                if (d1 <= d3 && c.IsClosed)
                {
                    //s to e is redundant for CCD A: 0<d1<d2<d3<e -> 0<d3<e, 0<d1<d2<e
                    finalSubCurves.Add(new Tuple<double, double>(d3, e));
                    finalSubCurves.Add(new Tuple<double, double>(s, d1));
                }
                else
                {
                    finalSubCurves.Add(new Tuple<double, double>(d3, d1));
                }
            }
            //do subcurves
            List<ICurve> results = new List<ICurve>();

            foreach (var subCurve in finalSubCurves)
            {
                // Ranges that SubCurve cannot cut are dropped without notice.
                if (c.SubCurve(subCurve.Item1, subCurve.Item2, out ICurve subCurveResult))
                {
                    results.Add(subCurveResult);
                }
            }

            // The expression reduces to |d3 - d2|, so the check is skipped only when the auxiliary
            // point and the end point project to the same parameter.
            double testTangentDiff = Math.Abs((d1 - d2) - (d1 - d3));
            //This map handles bad input of d2
            if (c.IsClosed & checkOpposite)
            {
                if (testTangentDiff > 1E-09)
                {
                    // p2 counts as lying on a piece when its projection onto that piece lands
                    // within 1e-9 of c's own point at d2.
                    bool p2OnNoPiece = true;
                    foreach (var item in results)
                    {
                        if (item.Project(p2, out double p2t))
                        {
                            var PT = item.PointAt(p2t);
                            if (PT.DistanceTo(c.PointAt(d2)) < 1E-09)
                            {
                                p2OnNoPiece = false;
                                break;
                            }
                        }
                    }

                    // p2's point on c lies on none of the pieces, so the opposite way round is
                    // tried by swapping p1 and p3. checkOpposite false stops a second swap, which
                    // could recurse endlessly.
                    if (p2OnNoPiece)
                    {
                        //since was asked by comparason, ONLY INTERCHANGE
                        return GetSubCurves(c, p3, p2, p1, false);
                    }
                }
            }

            return results;
        }

        public void SetAdjacentMaterials(IList<MaterialSequenceModel> mat)
        {
            // The list is stored as given, not copied.
            AdjMaterial = mat;
        }

        public object Clone()
        {
            return new SequenceSubCurve(this);
        }


        //helper functions
        private static bool IsTangentSmoothEnough(ICurve c,double t, double rTol, out (Vector3D,Vector3D) lim)
        {
            // Samples the tangent at t and at t minus and plus a step. It reports smooth when both
            // neighbouring pairs are parallel or lie within rTol radians of 0 or pi, so a full
            // reversal also counts as smooth. A null tangent at t, or any exception, is also
            // reported as smooth.
            try
            {
                Vector3D mid = c.TangentAt(t);
                if (mid == null)
                {
                    lim.Item1 = mid; lim.Item2 = mid;
                    return true;
                }
                Point3D P = c.PointAt(t);
                c.ClosestPointTo(P,out double tP2);
                Point3D P2 = c.PointAt(tP2);
                // P2 is the closest point to P, so this distance is normally near zero; in that
                // case the step falls back to Aux.MinEdgeLength of a cloned curve.
                double CorrectL = P.DistanceTo(P2);
                if (CorrectL < 1E-06)
                {
                    CorrectL = Aux.MinEdgeLength((c as Entity).Clone() as ICurve);
                }
                // The step is 0.3 of that length and is added directly to the parameter t. A null
                // neighbouring tangent falls back to the tangent at t.
                double temp = 3E-01 * CorrectL;
                var onLim2 = c.TangentAt(t - temp);
                var onLim3 = c.TangentAt(t + temp);
                if (onLim2 == null) { onLim2 = mid; }
                if (onLim3 == null) { onLim3 = mid; }
                lim.Item1 = onLim2;
                lim.Item2 = onLim3;
                //Set Ttangent for ploting
                var tan0 = mid;
                var tan1 = onLim2;
                var tan2 = onLim3;
                var v01 = new Vector3D(tan0);
                var v02 = new Vector3D(tan1);
                var v12 = new Vector3D(tan2);
                // angle01 compares the tangent at t with the one before it, and angle02 compares
                // the tangents before and after t. With the rTol of 0.1 that GetSubCurves passes,
                // angles below 0.1 or above pi minus 0.1 pass.
                var angle01 = Vector3D.AngleBetween(v01, v02);
                var angle02 = Vector3D.AngleBetween(v02, v12);
                var angleRange = Math.PI - rTol;
                return ((Vector3D.AreParallel(v02, v12) || angle02 < rTol || angle02 > angleRange)
                    && (Vector3D.AreParallel(v01, v02) || angle01 < rTol || angle01 > angleRange));
            }            
            catch (Exception)
            {
                // Both limits are null here; because true is returned, the caller does not read
                // them.
                lim.Item1 = null; lim.Item2 = null;
                return true;
            }
        }
    }
}
