// Stand-in for devDept.Eyeshot.Entities.CompositeCurve (outside library not served by any registry): a chain of
// curves joined end to end; its parameter is the length along the chain from its start (domain [0, length]).
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class CompositeCurve : Entity, ICurve
    {
        public CompositeCurve() : base(entityNatureType.Curve)
        {
            CurveList = new List<ICurve>();
        }

        /// <summary>The chain of the curves in their order; with isClosed a line closes a gap between its end and start.</summary>
        public CompositeCurve(IEnumerable<ICurve> curves, bool isClosed = false) : this()
        {
            CurveList = curves.ToList();
            if (isClosed && CurveList.Count > 0 && EndPoint.DistanceTo(StartPoint) > 1e-9 * Math.Max(1, Length()))
                CurveList.Add(new Line((Point3D)EndPoint.Clone(), (Point3D)StartPoint.Clone()));
            Regen(0);
        }

        public CompositeCurve(params ICurve[] curves) : this((IEnumerable<ICurve>)curves) { }

        /// <summary>Copy constructor: the pieces are copied.</summary>
        public CompositeCurve(CompositeCurve another) : base(another)
        {
            CurveList = another.CurveList.Select(c => (ICurve)((Entity)c).Clone()).ToList();
        }

        public List<ICurve> CurveList { get; set; }

        #region ICurve

        public Point3D StartPoint => CurveList[0].StartPoint;

        public Point3D EndPoint => CurveList[CurveList.Count - 1].EndPoint;

        public Vector3D StartTangent => CurveList[0].StartTangent;

        public Vector3D EndTangent => CurveList[CurveList.Count - 1].EndTangent;

        public Interval Domain => new Interval(0, Length());

        public bool IsClosed => CurveList.Count > 0 && StartPoint.DistanceTo(EndPoint) <= 1e-9 * Math.Max(1, Length());

        public double Length() => CurveList.Sum(c => c.Length());

        public Point3D PointAt(double t)
        {
            double local;
            ICurve piece = PieceAt(t, out local);
            return piece.PointAt(local);
        }

        public Vector3D TangentAt(double t)
        {
            double local;
            ICurve piece = PieceAt(t, out local);
            return piece.TangentAt(local);
        }

        public bool Project(Point3D point, out double t)
        {
            bool inside = Nearest(point, out t, out int index, out bool pieceInside);
            return inside;
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            Nearest(point, out t, out int index, out bool pieceInside);
            return true;
        }

        public bool GetParamFromLength(double length, out double t)
        {
            t = length;
            return length >= 0 && length <= Length();
        }

        public bool GetLengthFromParam(double t, out double length)
        {
            length = t;
            return t >= 0 && t <= Length();
        }

        public Point3D[] GetPointsByLength(double length)
        {
            double total = Length();
            if (length <= 0 || total == 0)
                return new[] { StartPoint, EndPoint };
            int count = (int)Math.Floor(total / length + 1e-9);
            var points = Enumerable.Range(0, count + 1).Select(k => PointAt(Math.Min(k * length, total))).ToList();
            if (points[points.Count - 1].DistanceTo(EndPoint) > 1e-9 * Math.Max(1, total))
                points.Add(EndPoint);
            return points.ToArray();
        }

        /// <summary>Each piece divided every given length, the pieces' ends kept.</summary>
        public Point3D[] GetPointsByLengthPerSegment(double length)
        {
            var points = new List<Point3D>();
            foreach (ICurve c in CurveList)
            {
                Point3D[] part = c.GetPointsByLengthPerSegment(length);
                points.AddRange(points.Count == 0 ? part : part.Skip(1));
            }
            return points.ToArray();
        }

        public ICurve[] GetIndividualCurves() => CurveList.ToArray();

        public bool IsPlanar(double tolerance, out Plane plane)
        {
            var points = CurveList.SelectMany(c => Curve.Polyline(c)).ToList();
            return LinearPath.FitsPlane(points, tolerance, out plane);
        }

        public bool IsLinear(double tolerance, out Segment3D segment)
        {
            segment = null;
            if (CurveList.Count == 0)
                return false;
            Point3D a = StartPoint, b = EndPoint;
            if (a.DistanceTo(b) <= tolerance)
                return false;
            if (CurveList.SelectMany(c => Curve.Polyline(c)).Any(p => LinearPath.SegmentDistance(a, b, p) > tolerance))
                return false;
            segment = new Segment3D((Point3D)a.Clone(), (Point3D)b.Clone());
            return true;
        }

        public void Reverse()
        {
            CurveList.Reverse();
            foreach (ICurve c in CurveList)
                c.Reverse();
            Regen(0);
        }

        public bool SubCurve(double t0, double t1, out ICurve curve)
        {
            curve = null;
            if (t0 == t1)
                return false;
            double from = Math.Min(t0, t1), to = Math.Max(t0, t1);
            var pieces = new List<ICurve>();
            double offset = 0;
            foreach (ICurve c in CurveList)
            {
                double length = c.Length();
                double a = Math.Max(from, offset), b = Math.Min(to, offset + length);
                if (b > a)
                {
                    double pa, pb;
                    c.GetParamFromLength(a - offset, out pa);
                    c.GetParamFromLength(b - offset, out pb);
                    ICurve part;
                    if (c.SubCurve(pa, pb, out part))
                        pieces.Add(part);
                }
                offset += length;
            }
            if (pieces.Count == 0)
                return false;
            var result = new CompositeCurve(pieces);
            if (t1 < t0)
                result.Reverse();
            curve = result;
            return true;
        }

        public bool SplitBy(IList<Point3D> points, ref ICurve[] pieces) => Curve.SplitAt(this, points, ref pieces);

        public bool SplitBy(Point3D point, out ICurve lower, out ICurve upper)
        {
            double t;
            ClosestPointTo(point, out t);
            double length = Length();
            lower = upper = null;
            if (t <= 0 || t >= length)
                return false;
            return SubCurve(0, t, out lower) & SubCurve(t, length, out upper);
        }

        public ICurve Offset(double amount, Vector3D planeNormal, double tolerance, bool extendAndTrim)
        {
            return new LinearPath(LinearPath.OffsetPolyline(CurveList.SelectMany((c, i) => i == 0 ? Curve.Polyline(c) : Curve.Polyline(c).Skip(1)).ToArray(), amount, planeNormal));
        }

        /// <summary>The pieces' NURBS forms joined, each piece's knots shifted to follow the previous one's.</summary>
        public Curve GetNurbsForm()
        {
            var forms = CurveList.Select(c => c.GetNurbsForm()).ToList();
            int degree = forms.Max(f => f.Degree);
            if (forms.Any(f => f.Degree != degree))
            {
                // Pieces of lower degree would need degree elevation: the chain is taken as a fine polyline instead.
                Point3D[] points = CurveList.SelectMany((c, i) => i == 0 ? Curve.Samples(c, 64) : Curve.Samples(c, 64).Skip(1)).ToArray();
                return new LinearPath(points).GetNurbsForm();
            }
            var knots = new List<double>();
            var cps = new List<Point4D>();
            double shift = 0;
            for (int i = 0; i < forms.Count; i++)
            {
                double[] k = forms[i].KnotVector;
                double k0 = k[0];
                IEnumerable<double> own = k.Select(x => x - k0 + shift);
                // Joined at a knot of multiplicity degree: the shared control point is kept once.
                knots.AddRange(i == 0 ? own.Take(k.Length - 1) : own.Skip(degree + 1).Take(k.Length - degree - 2));
                cps.AddRange(i == 0 ? forms[i].ControlPoints : forms[i].ControlPoints.Skip(1));
                shift += k[k.Length - 1] - k0;
            }
            knots.Add(shift);
            return new Curve(degree, knots.ToArray(), cps.ToArray(), true);
        }

        #endregion

        /// <summary>The pieces as entities of their own; with applyAttributes they take the composite's colour, line weight and layer.</summary>
        public Entity[] Explode(bool applyAttributes = false)
        {
            var pieces = CurveList.Select(c => (Entity)((Entity)c).Clone()).ToArray();
            if (applyAttributes)
            {
                foreach (Entity e in pieces)
                {
                    e.Color = Color;
                    e.ColorMethod = ColorMethod;
                    e.LineWeight = LineWeight;
                    e.LineWeightMethod = LineWeightMethod;
                    e.LayerName = LayerName;
                }
            }
            return pieces;
        }

        /// <summary>Puts the pieces in joining order (each starting where the previous ends, within the tolerance), reversing pieces as needed.</summary>
        public void SortAndOrient(double tolerance = 1e-6)
        {
            if (CurveList.Count < 2)
                return;
            var left = new List<ICurve>(CurveList);
            var chain = new List<ICurve> { left[0] };
            left.RemoveAt(0);
            while (left.Count > 0)
            {
                Point3D end = chain[chain.Count - 1].EndPoint, start = chain[0].StartPoint;
                int best = -1;
                bool reverse = false, prepend = false;
                double bestGap = double.MaxValue;
                for (int i = 0; i < left.Count; i++)
                {
                    var options = new[]
                    {
                        Tuple.Create(left[i].StartPoint.DistanceTo(end), false, false),
                        Tuple.Create(left[i].EndPoint.DistanceTo(end), true, false),
                        Tuple.Create(left[i].EndPoint.DistanceTo(start), false, true),
                        Tuple.Create(left[i].StartPoint.DistanceTo(start), true, true)
                    };
                    foreach (var o in options)
                    {
                        if (o.Item1 < bestGap)
                        {
                            bestGap = o.Item1;
                            best = i;
                            reverse = o.Item2;
                            prepend = o.Item3;
                        }
                    }
                }
                ICurve next = left[best];
                left.RemoveAt(best);
                if (reverse)
                    next.Reverse();
                if (prepend)
                    chain.Insert(0, next);
                else
                    chain.Add(next);
            }
            CurveList = chain;
            Regen(0);
        }

        public override void Regen(double chordalErr)
        {
            var points = new List<Point3D>();
            foreach (ICurve c in CurveList)
            {
                ((Entity)c).Regen(chordalErr);
                Point3D[] part = Curve.Polyline(c);
                points.AddRange(points.Count == 0 ? part : part.Skip(1));
            }
            Vertices = points.ToArray();
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override void TransformBy(Transformation xform)
        {
            foreach (ICurve c in CurveList)
                ((Entity)c).TransformBy(xform);
            Regen(0);
        }

        public bool IsPoint => Length() == 0;

        public bool IsInPlane(Plane plane, double tolerance) => Curve.PointsInPlane(Curve.Polyline(this), plane, tolerance);

        public Point3D[] IntersectWith(ICurve other) => Curve.Intersection(this, other);

        public Mesh RevolveAsMesh(double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices, double tolerance) => Curve.Revolve(Curve.Polyline(this), startAngle, deltaAngle, axis, center, slices);

        /// <summary>
        /// This stub gives null for every rail and method, whereas Eyeshot builds the swept solid
        /// for the chain.
        /// </summary>
        public Brep SweepAsBrep(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary) => null;

        public Mesh TriangulatePlanar(double tolerance) => Mesh.CreatePlanar(Curve.Polyline(this), Mesh.natureType.Plain);

        public override object Clone() => new CompositeCurve(this);

        /// <summary>The piece the length along the chain falls in, and the piece's own parameter there.</summary>
        private ICurve PieceAt(double t, out double local)
        {
            double offset = 0;
            for (int i = 0; i < CurveList.Count; i++)
            {
                double length = CurveList[i].Length();
                if (t <= offset + length || i + 1 == CurveList.Count)
                {
                    if (!CurveList[i].GetParamFromLength(t - offset, out local))
                        local = t - offset <= 0 ? CurveList[i].Domain.t0 : (t - offset >= length ? CurveList[i].Domain.t1 : local);
                    return CurveList[i];
                }
                offset += length;
            }
            local = 0;
            return CurveList[0];
        }

        /// <summary>The length along the chain of its point nearest to the given one.</summary>
        private bool Nearest(Point3D point, out double t, out int index, out bool inside)
        {
            t = 0;
            index = -1;
            inside = false;
            double best = double.MaxValue, offset = 0;
            for (int i = 0; i < CurveList.Count; i++)
            {
                ICurve c = CurveList[i];
                double pt;
                bool pieceInside = c.Project(point, out pt);
                double d = c.PointAt(pt).DistanceTo(point);
                if (d < best)
                {
                    best = d;
                    double along;
                    c.GetLengthFromParam(pt, out along);
                    t = offset + along;
                    index = i;
                    // Only the chain's own open ends count as beyond.
                    inside = pieceInside || IsClosed || (i != 0 && i != CurveList.Count - 1) ||
                             (i == 0 && CurveList.Count > 1 && pt > c.Domain.Mid) || (i == CurveList.Count - 1 && CurveList.Count > 1 && pt < c.Domain.Mid);
                }
                offset += c.Length();
            }
            return inside;
        }
    }
}
