using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Tooler.Utils;
using Tooler;

namespace CADModelSpace2D
{
    public class SubICurve
    {
        #region Constructors
        public SubICurve(ICurve c, Point3D p1, Point3D p2, Point3D p3)
        {
            ICurveEntity = c;
            StartPt = p1;
            AuxPt = p2;
            EndPt = p3;
        }
        #endregion

        #region Properties
        public ICurve ICurveEntity { get; }
        public Point3D StartPt { get; }
        public Point3D AuxPt { get; }
        public Point3D EndPt { get; }
        #endregion

        #region Methods
        public IList<ICurve> GetSubCurves()
        {
            return GetSubCurves(ICurveEntity, StartPt, AuxPt, EndPt);
        }

        /// <summary>
        /// This variant of GetSubCurves first determines the direction of the subcurve <br></br>
        /// by comparing the tangent of the curve at P0 with the direction of the line from P0 to P1,<br></br>
        /// only that it uses an auxiliary point to make the tangent at P0 smoother and therefore more reliable.<br></br>
        /// In case, however, this direction vector is not optimal, i.e. it deviates too much from the calculated tangent, <br></br>
        /// after having projected the point P0 inside the curve and taken the mean of a small neighborhood of parameters around the projection parameter t1, <br></br>
        /// we recalculate the tangent, which should be even more reliable.
        /// </summary>
        /// <param name="c"> ICurve where we want to intersect them</param>
        /// <param name="p1"> Start point</param>
        /// <param name="p2"> Auxilary point to define the tangent</param>
        /// <param name="p3"> End point</param>
        /// <returns> List of ICurves </returns>
        public static IList<ICurve> GetSubCurves(ICurve c, Point3D p1, Point3D p2, Point3D p3, bool checkOpposite = true)
        {
            if (c == null || p1 == null || p2 == null || p3 == null)
            {
                return new List<ICurve>();
            }

            c.Project(p1, out double t1);
            c.Project(p2, out double t2);
            c.Project(p3, out double t3);

            c.Project(c.StartPoint, out double s1);
            c.GetParamFromLength(c.Length(), out double endT);

            Vector3D tan0 = c.TangentAt(t1);

            Vector3D dirP0P1 = new Vector3D(p1, p2);
            dirP0P1.Normalize();

            // If the tangents at t±dt disagree by more than 0.1 rad, the point may sit on a
            // corner, so the direction is picked from whichever one-sided tangent lies nearer the
            // chord toward the auxiliary point.
            if (!IsTangentSmoothEnough(c, t1, 0.1, out var lim))
            {
                Point3D midPoint = (p1 + p2) / 2;
                c.Project(midPoint, out double t4);
                Point3D p4 = c.PointAt(t4);
                Vector3D tanAux = new Vector3D(p1, p4);
                tanAux.Normalize();

                Vector3D tan1 = new Vector3D(lim.Item1.X, lim.Item1.Y, lim.Item1.Z);
                Vector3D tan2 = new Vector3D(lim.Item2.X, lim.Item2.Y, lim.Item2.Z);
                tan1.Negate();
                tan2.Negate();

                // Each angle takes the smaller of the tangent and its negation, so only the line
                // of the tangent counts, not its sense.
                var an1 = Math.Min(Vector3D.AngleBetween(tanAux, lim.Item1), Vector3D.AngleBetween(tanAux, tan1));
                var an2 = Math.Min(Vector3D.AngleBetween(tanAux, lim.Item2), Vector3D.AngleBetween(tanAux, tan2));
                tan0 = (an1 < an2) ? lim.Item1 : lim.Item2;
            }

            // Each tuple is a (from, to) parameter range on c, and SubCurve cuts them in list
            // order, so a wrapping range yields two pieces: tail first, then head.
            var parameters = new List<Tuple<double, double>>();
            // A positive dot product means the curve runs from p1 toward p2, so the piece runs
            // p1→p3; otherwise it runs p3→p1 against the curve's direction.
            if (Vector3D.Dot(tan0, dirP0P1) > 0)
            {
                // On a closed curve, projecting the end onto the seam can give 0; moving it to
                // endT keeps t1 < t3 true and avoids an empty range.
                if (c.IsClosed && Math.Abs(t3) < 1e-9)
                {
                    t3 = endT;
                }

                if (t1 < t3)
                {
                    parameters.Add(Tuple.Create(t1, t3));
                }
                else
                {
                    if (c.IsClosed)
                    {
                        // Start and end coincide on a closed curve, so the whole loop is returned.
                        if (Math.Abs(t1 - t3) < 1e-9)
                        {
                            parameters.Add(Tuple.Create(s1, endT));
                        }
                        else
                        {
                            // The range wraps past the seam, so it is split into t1→endT and
                            // s1→t3.
                            parameters.Add(Tuple.Create(t1, endT));
                            parameters.Add(Tuple.Create(s1, t3));
                        }
                    }
                }
            }
            else
            {
                // Same seam handling as above, applied to the start parameter when running
                // backward.
                if (c.IsClosed && Math.Abs(t1) < 1e-9)
                {
                    t1 = endT;
                }
                if (t1 <= t3 && c.IsClosed)
                {
                    parameters.Add(Tuple.Create(t3, endT));
                    parameters.Add(Tuple.Create(s1, t1));
                }
                else
                {
                    parameters.Add(Tuple.Create(t3, t1));
                }
            }

            var res = new List<ICurve>();
            ICurve subcurve = null;
            foreach (var par in parameters)
            {
                if (c.SubCurve(par.Item1, par.Item2, out subcurve))
                {
                    res.Add(subcurve);
                }
            }

            // This reduces to |t3 - t2|, which is nonzero when the auxiliary point does not
            // project onto the end point.
            double d1 = Math.Abs(t1 - t2 - (t1 - t3));
            // If no resulting piece passes through p2's point on c, the direction guess was wrong,
            // so the search reruns with start and end swapped; checkOpposite is false on that call,
            // which stops it from recursing again.
            if (c.IsClosed && checkOpposite && d1 > 1e-9)
            {
                bool b = true;
                foreach (var curve in res)
                {
                    if (curve.Project(p2, out double t) && curve.PointAt(t).DistanceTo(c.PointAt(t2)) < 1e-9)
                    {
                        b = false;
                        break;
                    }
                }
                if (b)
                {
                    return GetSubCurves(c, p3, p2, p1, false);
                }
            }

            return res;
        }

        /// <summary>
        /// Snaps the point pt to the ICurve given by the Entity e
        /// </summary>
        public static Point3D SnapToICurve(Point3D pt, Entity e)
        {
            if (e is ICurve curve)
            {
                curve.Project(pt, out var pr);
                // Project can return parameters outside 0..1, and then ClosestPointTo is used
                // instead; pt is returned as-is when e is not an ICurve.
                if (pr < 0 || 1 < pr)
                {
                    curve.ClosestPointTo(pt, out pr);
                }
                return curve.PointAt(pr);
            }
            return pt;
        }

        /// <summary>
        /// Check if the tangent of curve c is smooth enough at time t, given a rTol:<br></br>
        /// in the case it is, we return true, the tangent and the same tangent in the case that the curve is planar. <br></br>
        /// If it is not, we take two times around the curve in order to find an optimal tangent, in the limit of rTol.<br></br>
        /// We return false and the tangents found in lim.Item1 and lim.Item2
        /// </summary>
        private static bool IsTangentSmoothEnough(ICurve c, double t, double rTol, out (Vector3D, Vector3D) lim)
        {
            try
            {
                var tan = c.TangentAt(t);
                if (tan == null)
                {
                    lim.Item1 = tan;
                    lim.Item2 = tan;
                    return true;
                }
                var pt = c.PointAt(t);
                c.ClosestPointTo(pt, out var closestParam);
                var closestPoint = c.PointAt(closestParam);
                var normDist = pt.DistanceTo(closestPoint);

                // The point lies on the curve, so its distance is about zero and is useless as a
                // step size; the shortest edge of a clone is used instead.
                if (normDist < 1e-6)
                {
                    normDist = AuxICurve.MinEdgeLength(((c as Entity).Clone()) as ICurve);
                }

                c.Project(c.StartPoint, out double s1);
                c.GetParamFromLength(c.Length(), out double endT);
                // The step scales a length to parameter units by the ratio (endT - s1) / Length.
                // For example, a range of 1 over a length of 50 with normDist 2 gives 0.04, so dt
                // is 0.012.
                var fakeLengthBetweenSandE = ((endT - s1) * normDist) / c.Length();
                double dt = 0.3 * fakeLengthBetweenSandE;
                var tan1 = c.TangentAt(t - dt);
                var tan2 = c.TangentAt(t + dt);

                if (tan1 == null)
                {
                    tan1 = tan;
                }

                if (tan2 == null)
                {
                    tan2 = tan;
                }

                lim.Item1 = tan1;
                lim.Item2 = tan2;

                {
                    var oppositeAngle = Math.PI - rTol;
                    // Nearly opposite tangents, within rTol of π, also count as smooth because
                    // only direction lines are compared.
                    return Vector3D.AreParallel(tan1, tan2) || Vector3D.AngleBetween(tan1, tan2) < rTol || Vector3D.AngleBetween(tan1, tan2) > oppositeAngle;
                }
            }
            catch (Exception)
            {
                lim.Item1 = null;
                lim.Item2 = null;
                return true;
            }
        }
        #endregion
    }
}
