// Stand-in for devDept.Eyeshot.Entities.Curve (outside library not served by any registry): a NURBS curve entity
// (degree, knot vector, control points with weights in W), evaluated by de Boor's algorithm; with the curve
// builders the suite calls (interpolation through points, intersections of curves, line fillets and chamfers)
// and knot insertion for splitting. Length, projection and length-to-parameter queries work on a fine sampling.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Curve : NurbsBase, ICurve
    {
        private int _degree;
        private double[] _knots;
        private Point4D[] _controlPoints;

        protected Curve() : base(entityNatureType.Curve) { }

        /// <summary>A curve of the degree on the control points, with a clamped uniform knot vector.</summary>
        public Curve(int degree, IList<Point3D> controlPoints) : this()
        {
            int n = controlPoints.Count;
            _degree = Math.Max(1, Math.Min(degree, n - 1));
            _controlPoints = controlPoints.Select(p => p is Point4D w ? new Point4D(w) : new Point4D(p.X, p.Y, p.Z, 1)).ToArray();
            _knots = ClampedUniformKnots(n, _degree);
            Regen(0);
        }

        public Curve(int degree, double[] knotVector, Point4D[] controlPoints) : this(degree, knotVector, controlPoints, false) { }

        /// <summary>A curve on the given knots and control points (position in X, Y, Z, weight in W); with keepArrays the arrays are used as given, otherwise they are copied.</summary>
        public Curve(int degree, double[] knotVector, Point4D[] controlPoints, bool keepArrays) : this()
        {
            _degree = degree;
            _knots = keepArrays ? knotVector : (double[])knotVector.Clone();
            _controlPoints = keepArrays ? controlPoints : controlPoints.Select(p => new Point4D(p)).ToArray();
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public Curve(Curve another) : base(another)
        {
            _degree = another.Degree;
            _knots = (double[])another.KnotVector.Clone();
            _controlPoints = another.ControlPoints.Select(p => new Point4D(p)).ToArray();
        }

        #region NURBS data

        public virtual int Degree
        {
            get => _degree;
            set => _degree = value;
        }

        public virtual double[] KnotVector
        {
            get => _knots;
            set => _knots = value;
        }

        /// <summary>The control points: position in X, Y, Z and weight in W.</summary>
        public virtual Point4D[] ControlPoints
        {
            get => _controlPoints;
            set => _controlPoints = value;
        }

        /// <summary>The box of the control points (it holds the whole curve).</summary>
        public void ControlBoundingBox(out Point3D min, out Point3D max)
        {
            BoxOf(ControlPoints, null, out min, out max);
        }

        #endregion

        #region Evaluation

        public virtual Interval Domain => new Interval(KnotVector[Degree], KnotVector[KnotVector.Length - Degree - 1]);

        public virtual Point3D PointAt(double t) => Evaluate(Degree, KnotVector, ControlPoints, t);

        public virtual Vector3D TangentAt(double t) => NumericTangent(this, t);

        public Point3D StartPoint => PointAt(Domain.t0);

        public Point3D EndPoint => PointAt(Domain.t1);

        public Vector3D StartTangent => TangentAt(Domain.t0);

        public Vector3D EndTangent => TangentAt(Domain.t1);

        public virtual bool IsClosed => StartPoint.DistanceTo(EndPoint) <= 1e-9 * Math.Max(1, SampleLength(this));

        public virtual double Length() => SampleLength(this);

        /// <summary>Fills Vertices with points along the curve (the finer the smaller the chordal error).</summary>
        public override void Regen(double chordalErr)
        {
            int count = Math.Max(16, Math.Min(2048, 16 * Math.Max(1, (KnotVector?.Length ?? 2) - 2 * Degree)));
            Vertices = Samples(this, count);
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override void TransformBy(Transformation xform)
        {
            foreach (Point4D p in ControlPoints)
            {
                double w = p.W;
                p.TransformBy(xform);
                p.W = w;
            }
            base.TransformBy(xform);
        }

        #endregion

        #region ICurve

        public virtual bool Project(Point3D point, out double t) => SampleClosest(this, point, out t) || IsClosed;

        public virtual bool ClosestPointTo(Point3D point, out double t)
        {
            SampleClosest(this, point, out t);
            return true;
        }

        public virtual bool GetParamFromLength(double length, out double t) => SampleParamFromLength(this, length, out t);

        public virtual bool GetLengthFromParam(double t, out double length)
        {
            Interval d = Domain;
            length = SampleLength(this, d.t0, t);
            return t >= d.t0 && t <= d.t1;
        }

        public virtual Point3D[] GetPointsByLength(double length) => SamplePointsByLength(this, length);

        /// <summary>Each piece between discontinuities divided every given length, its ends kept.</summary>
        public virtual Point3D[] GetPointsByLengthPerSegment(double length)
        {
            var points = new List<Point3D>();
            foreach (ICurve piece in SplitAtDiscontinuities(false))
            {
                Point3D[] part = piece.GetPointsByLength(length);
                points.AddRange(points.Count == 0 ? part : part.Skip(1));
            }
            return points.ToArray();
        }

        public virtual ICurve[] GetIndividualCurves() => new ICurve[] { this };

        public virtual bool IsPlanar(double tolerance, out Plane plane) => LinearPath.FitsPlane(ControlPoints, tolerance, out plane);

        public virtual bool IsLinear(double tolerance, out Segment3D segment)
        {
            segment = null;
            Point3D a = StartPoint, b = EndPoint;
            if (a.DistanceTo(b) <= tolerance)
                return false;
            if (ControlPoints.Any(p => LinearPath.SegmentDistance(a, b, p) > tolerance))
                return false;
            segment = new Segment3D(a, b);
            return true;
        }

        /// <summary>Turns the curve round: the control points and the (mirrored) knots are reversed.</summary>
        public virtual void Reverse()
        {
            double a = KnotVector[0], b = KnotVector[KnotVector.Length - 1];
            KnotVector = Enumerable.Reverse(KnotVector).Select(k => a + b - k).ToArray();
            ControlPoints = Enumerable.Reverse(ControlPoints).ToArray();
            if (Vertices != null)
                Array.Reverse(Vertices);
        }

        /// <summary>The exact part between two parameters (by knot insertion).</summary>
        public virtual bool SubCurve(double t0, double t1, out ICurve curve)
        {
            curve = null;
            Interval d = Domain;
            bool reversed = t1 < t0;
            double from = Math.Max(d.t0, Math.Min(t0, t1)), to = Math.Min(d.t1, Math.Max(t0, t1));
            if (to <= from)
                return false;
            Curve piece = this;
            Curve rest;
            if (from > d.t0)
                piece.Split(from, out rest, out piece);
            if (to < d.t1)
                piece.Split(to, out piece, out rest);
            if (piece == this)
                piece = new Curve(this);
            if (reversed)
                piece.Reverse();
            curve = piece;
            return true;
        }

        public bool SplitBy(IList<Point3D> points, ref ICurve[] pieces) => Curve.SplitAt(this, points, ref pieces);

        public virtual bool SplitBy(Point3D point, out ICurve lower, out ICurve upper)
        {
            double t;
            ClosestPointTo(point, out t);
            Interval d = Domain;
            lower = upper = null;
            if (t <= d.t0 || t >= d.t1)
                return false;
            Curve a, b;
            Split(t, out a, out b);
            lower = a;
            upper = b;
            return true;
        }

        /// <summary>The sampled curve moved sideways as a polyline (to the right of its direction seen from the normal's tip for a positive amount).</summary>
        public virtual ICurve Offset(double amount, Vector3D planeNormal, double tolerance, bool extendAndTrim)
        {
            return new LinearPath(LinearPath.OffsetPolyline(Samples(this, 256), amount, planeNormal));
        }

        public virtual Curve GetNurbsForm() => this;

        #endregion

        #region Splitting

        /// <summary>The curve split at the parameter into two exact NURBS curves.</summary>
        public void Split(double t, out Curve lower, out Curve upper)
        {
            int p = Degree;
            var knots = KnotVector.ToList();
            var cps = ControlPoints.Select(c => Homogeneous(c)).ToList();
            int multiplicity = knots.Count(k => k == t);
            for (int r = multiplicity; r < p; r++)
                InsertKnot(p, knots, cps, t);
            int s = knots.Count(k => k == t);
            int first = knots.IndexOf(t);
            // The lower curve: knots up to t (repeated p + 1 times), control points up to the one at t.
            var lowKnots = knots.Take(first + s).ToList();
            lowKnots.Add(t);
            int lowCount = lowKnots.Count - p - 1;
            var highKnots = new List<double> { t };
            highKnots.AddRange(knots.Skip(first));
            int highCount = highKnots.Count - p - 1;
            lower = new Curve(p, lowKnots.ToArray(), cps.Take(lowCount).Select(Euclidean).ToArray(), true);
            upper = new Curve(p, highKnots.ToArray(), cps.Skip(cps.Count - highCount).Select(Euclidean).ToArray(), true);
        }

        /// <summary>The curve split at its inner knots into its polynomial pieces.</summary>
        public Curve[] Decompose()
        {
            Interval d = Domain;
            var pieces = new List<Curve>();
            Curve rest = this;
            foreach (double k in KnotVector.Distinct().Where(k => k > d.t0 && k < d.t1).ToList())
            {
                Curve lower, upper;
                rest.Split(k, out lower, out upper);
                pieces.Add(lower);
                rest = upper;
            }
            pieces.Add(rest == this ? new Curve(this) : rest);
            return pieces.ToArray();
        }

        /// <summary>The curve split where its direction jumps (at inner knots of full multiplicity with a kink).</summary>
        public ICurve[] SplitAtDiscontinuities(bool checkCurvature)
        {
            Interval d = Domain;
            var breaks = new List<double>();
            foreach (double k in KnotVector.Distinct().Where(k => k > d.t0 && k < d.t1))
            {
                if (KnotVector.Count(x => x == k) < Degree)
                    continue;
                Vector3D before = NumericTangent(this, k - 1e-7 * d.Length);
                Vector3D after = NumericTangent(this, k + 1e-7 * d.Length);
                if (Vector3D.Dot(before, after) < 1 - 1e-9)
                    breaks.Add(k);
            }
            var pieces = new List<ICurve>();
            Curve rest = this;
            foreach (double k in breaks)
            {
                Curve lower, upper;
                rest.Split(k, out lower, out upper);
                pieces.Add(lower);
                rest = upper;
            }
            pieces.Add(rest == this ? new Curve(this) : rest);
            return pieces.ToArray();
        }

        /// <summary>The curve as a line when it is straight (degree one on two points or all control points on one line); otherwise itself.</summary>
        public ICurve Promote()
        {
            Segment3D segment;
            if (IsLinear(1e-9 * Math.Max(1, Length()), out segment))
                return new Line(segment.P0, segment.P1);
            return this;
        }

        public bool IsPoint => Length() == 0;

        public virtual bool IsInPlane(Plane plane, double tolerance) => PointsInPlane(Samples(this, 256), plane, tolerance);

        public Point3D[] IntersectWith(ICurve other) => Intersection(this, other);

        public Mesh RevolveAsMesh(double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices, double tolerance) => Revolve(Samples(this, 64), startAngle, deltaAngle, axis, center, slices);

        /// <summary>
        /// In this stub every call gives null, whatever the rail, tolerance or method, whereas
        /// Eyeshot builds the swept solid.
        /// </summary>
        public Brep SweepAsBrep(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary) => null;

        public Mesh TriangulatePlanar(double tolerance) => Mesh.CreatePlanar(Samples(this, 256), Mesh.natureType.Plain);

        /// <summary>The ribbon swept by moving the (sampled) curve along the vector.</summary>
        public Mesh ExtrudeAsMesh(Vector3D amount, double tolerance, Mesh.natureType nature) => new LinearPath(Samples(this, 256)).ExtrudeAsMesh(amount, tolerance, nature);

        /// <summary>Sweeping is not part of this stand-in: no mesh comes back.</summary>
        public Mesh SweepAsMesh(ICurve rail, double tolerance, sweepMethodType method, Mesh.natureType nature) => null;

        public override object Clone() => new Curve(this);

        #endregion

        #region Builders

        /// <summary>
        /// A curve of the degree through the points (chord-length parameters, averaged knots): it meets every point,
        /// so it lies within any tolerance of them.
        /// </summary>
        public static Curve GlobalApproximation(IList<Point3D> points, int degree, double tolerance)
        {
            return Interpolate(points, degree);
        }

        /// <summary>A cubic curve through the points, given as any point type.</summary>
        public static Curve CubicSplineInterpolation<T>(IList<T> points, bool closed) where T : Point3D
        {
            return CubicSplineInterpolation(points.Cast<Point3D>().ToList(), closed);
        }

        /// <summary>A cubic curve through the points; closed repeats the first point at the end.</summary>
        public static Curve CubicSplineInterpolation(IList<Point3D> points, bool closed = false)
        {
            var list = points.ToList();
            if (closed && list.Count > 2 && list[0] != list[list.Count - 1])
                list.Add(list[0]);
            return Interpolate(list, 3);
        }

        /// <summary>The points where the two curves meet (within the tolerance), each an InterPoint with its parameter on both curves.</summary>
        public static Point3D[] Intersection(ICurve first, ICurve second, double tolerance = 1e-6)
        {
            Point3D[] a = Polyline(first), b = Polyline(second);
            var found = new List<Point3D>();
            for (int i = 0; i + 1 < a.Length; i++)
            {
                for (int j = 0; j + 1 < b.Length; j++)
                {
                    Point3D pa, pb;
                    if (!SegmentsClosest(a[i], a[i + 1], b[j], b[j + 1], out pa, out pb))
                        continue;
                    double gap = pa.DistanceTo(pb);
                    double reach = Math.Max(tolerance, 1e-3 * Math.Max(a[i].DistanceTo(a[i + 1]), b[j].DistanceTo(b[j + 1])));
                    if (gap > reach)
                        continue;
                    Point3D p = (pa + pb) / 2;
                    // Sampled curves: the point is settled on both curves by alternate projection.
                    for (int k = 0; k < 20 && !(IsPolyline(first) && IsPolyline(second)); k++)
                    {
                        double t;
                        first.ClosestPointTo(p, out t);
                        Point3D q = first.PointAt(t);
                        second.ClosestPointTo(q, out t);
                        Point3D r = second.PointAt(t);
                        p = (q + r) / 2;
                        if (q.DistanceTo(r) <= tolerance / 10)
                            break;
                    }
                    double ta, tb;
                    first.ClosestPointTo(p, out ta);
                    second.ClosestPointTo(p, out tb);
                    if (first.PointAt(ta).DistanceTo(second.PointAt(tb)) > tolerance)
                        continue;
                    if (found.All(f => f.DistanceTo(p) > tolerance))
                        found.Add(new InterPoint(p, ta, tb));
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// A fillet arc of the radius between two lines (the flips choose the corner: false keeps the side the other
        /// line's far end lies on); with trim the lines are cut back to the arc's ends. Only lines are filleted.
        /// </summary>
        public static bool Fillet(ICurve first, ICurve second, double radius, bool flip1, bool flip2, bool trim1, bool trim2, out Arc fillet)
        {
            fillet = null;
            Line l1 = first as Line, l2 = second as Line;
            Point3D corner, t1, t2, center;
            Plane plane;
            if (l1 == null || l2 == null || radius <= 0 || !Corner(l1, l2, flip1, flip2, out corner, out plane))
                return false;
            Vector3D d1 = Away(l1, corner), d2 = Away(l2, corner);
            if (flip1)
                d1.Negate();
            if (flip2)
                d2.Negate();
            double angle = Vector3D.AngleBetween(d1, d2);
            if (angle <= 1e-9 || Math.PI - angle <= 1e-9)
                return false;
            double reach = radius / Math.Tan(angle / 2);
            t1 = corner + d1 * reach;
            t2 = corner + d2 * reach;
            Vector3D bisector = d1 + d2;
            bisector.Normalize();
            center = corner + bisector * (radius / Math.Sin(angle / 2));
            var arcPlane = new Plane(center, Vector3D.Cross(t1 - center, t2 - center));
            fillet = new Arc(arcPlane, center, t1, t2);
            if (trim1)
                TrimAt(l1, corner, t1);
            if (trim2)
                TrimAt(l2, corner, t2);
            return true;
        }

        /// <summary>A chamfer line cutting the corner of two lines at the distance from it (flips as for Fillet); only lines are chamfered.</summary>
        public static bool Chamfer(ICurve first, ICurve second, double distance, bool flip1, bool flip2, bool trim1, bool trim2, ref Line chamfer)
        {
            Line l1 = first as Line, l2 = second as Line;
            Point3D corner;
            Plane plane;
            if (l1 == null || l2 == null || distance <= 0 || !Corner(l1, l2, flip1, flip2, out corner, out plane))
                return false;
            Vector3D d1 = Away(l1, corner), d2 = Away(l2, corner);
            if (flip1)
                d1.Negate();
            if (flip2)
                d2.Negate();
            Point3D t1 = corner + d1 * distance, t2 = corner + d2 * distance;
            chamfer = new Line(t1, t2);
            if (trim1)
                TrimAt(l1, corner, t1);
            if (trim2)
                TrimAt(l2, corner, t2);
            return true;
        }

        #endregion

        #region NURBS maths

        internal static double[] ClampedUniformKnots(int count, int degree)
        {
            var knots = new double[count + degree + 1];
            int inner = count - degree - 1;
            for (int i = 0; i < knots.Length; i++)
            {
                if (i <= degree)
                    knots[i] = 0;
                else if (i >= count)
                    knots[i] = 1;
                else
                    knots[i] = (double)(i - degree) / (inner + 1);
            }
            return knots;
        }

        private static int FindSpan(int degree, double[] knots, int count, double t)
        {
            if (t >= knots[count])
                return count - 1;
            if (t <= knots[degree])
                return degree;
            int low = degree, high = count;
            int mid = (low + high) / 2;
            while (t < knots[mid] || t >= knots[mid + 1])
            {
                if (t < knots[mid])
                    high = mid;
                else
                    low = mid;
                mid = (low + high) / 2;
            }
            return mid;
        }

        internal static double[] BasisFunctions(int span, double t, int degree, double[] knots)
        {
            var n = new double[degree + 1];
            var left = new double[degree + 1];
            var right = new double[degree + 1];
            n[0] = 1;
            for (int j = 1; j <= degree; j++)
            {
                left[j] = t - knots[span + 1 - j];
                right[j] = knots[span + j] - t;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double denominator = right[r + 1] + left[j - r];
                    double temp = denominator == 0 ? 0 : n[r] / denominator;
                    n[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                n[j] = saved;
            }
            return n;
        }

        internal static Point3D Evaluate(int degree, double[] knots, Point4D[] controlPoints, double t)
        {
            int count = controlPoints.Length;
            int span = FindSpan(degree, knots, count, t);
            double[] n = BasisFunctions(span, t, degree, knots);
            double x = 0, y = 0, z = 0, w = 0;
            for (int i = 0; i <= degree; i++)
            {
                Point4D p = controlPoints[span - degree + i];
                double weight = p.W == 0 ? 1 : p.W;
                x += n[i] * p.X * weight;
                y += n[i] * p.Y * weight;
                z += n[i] * p.Z * weight;
                w += n[i] * weight;
            }
            return w == 0 ? new Point3D(x, y, z) : new Point3D(x / w, y / w, z / w);
        }

        private static Point4D Homogeneous(Point4D p)
        {
            double w = p.W == 0 ? 1 : p.W;
            return new Point4D(p.X * w, p.Y * w, p.Z * w, w);
        }

        private static Point4D Euclidean(Point4D p)
        {
            return new Point4D(p.X / p.W, p.Y / p.W, p.Z / p.W, p.W);
        }

        /// <summary>Boehm's knot insertion on homogeneous control points.</summary>
        private static void InsertKnot(int degree, List<double> knots, List<Point4D> cps, double t)
        {
            int count = cps.Count;
            int k = FindSpan(degree, knots.ToArray(), count, t);
            var inserted = new List<Point4D>();
            for (int i = 0; i <= count; i++)
            {
                if (i <= k - degree)
                    inserted.Add(cps[i]);
                else if (i > k)
                    inserted.Add(cps[i - 1]);
                else
                {
                    double a = (t - knots[i]) / (knots[i + degree] - knots[i]);
                    Point4D p = cps[i - 1], q = cps[i];
                    inserted.Add(new Point4D((1 - a) * p.X + a * q.X, (1 - a) * p.Y + a * q.Y, (1 - a) * p.Z + a * q.Z, (1 - a) * p.W + a * q.W));
                }
            }
            knots.Insert(k + 1, t);
            cps.Clear();
            cps.AddRange(inserted);
        }

        /// <summary>Global interpolation through the points (chord-length parameters, averaged knots).</summary>
        private static Curve Interpolate(IList<Point3D> points, int degree)
        {
            var q = new List<Point3D>();
            foreach (Point3D p in points)
            {
                if (q.Count == 0 || q[q.Count - 1] != p)
                    q.Add(p);
            }
            int n = q.Count;
            if (n < 2)
                throw new ArgumentException("At least two distinct points are needed.", nameof(points));
            int deg = Math.Max(1, Math.Min(degree, n - 1));
            double total = LinearPath.PolylineLength(q);
            var u = new double[n];
            for (int i = 1; i < n; i++)
                u[i] = u[i - 1] + q[i - 1].DistanceTo(q[i]) / total;
            u[n - 1] = 1;
            var knots = new double[n + deg + 1];
            for (int i = 0; i <= deg; i++)
            {
                knots[i] = 0;
                knots[knots.Length - 1 - i] = 1;
            }
            for (int j = 1; j <= n - deg - 1; j++)
            {
                double s = 0;
                for (int i = j; i < j + deg; i++)
                    s += u[i];
                knots[j + deg] = s / deg;
            }
            // The band system N * P = Q (row k: basis functions at u[k]), solved without pivoting.
            int bw = deg;
            var a = new double[n, 2 * bw + 1];
            var rhs = new double[n, 3];
            for (int k = 0; k < n; k++)
            {
                int span = FindSpan(deg, knots, n, u[k]);
                double[] basis = BasisFunctions(span, u[k], deg, knots);
                for (int i = 0; i <= deg; i++)
                {
                    int col = span - deg + i;
                    a[k, col - k + bw] = basis[i];
                }
                rhs[k, 0] = q[k].X;
                rhs[k, 1] = q[k].Y;
                rhs[k, 2] = q[k].Z;
            }
            for (int k = 0; k < n; k++)
            {
                double pivot = a[k, bw];
                for (int r = k + 1; r < Math.Min(n, k + bw + 1); r++)
                {
                    double f = a[r, k - r + bw] / pivot;
                    if (f == 0)
                        continue;
                    for (int c = k; c < Math.Min(n, k + bw + 1); c++)
                        a[r, c - r + bw] -= f * a[k, c - k + bw];
                    for (int d = 0; d < 3; d++)
                        rhs[r, d] -= f * rhs[k, d];
                }
            }
            var cps = new Point4D[n];
            for (int k = n - 1; k >= 0; k--)
            {
                var s = new double[3];
                for (int d = 0; d < 3; d++)
                {
                    s[d] = rhs[k, d];
                    for (int c = k + 1; c < Math.Min(n, k + bw + 1); c++)
                        s[d] -= a[k, c - k + bw] * (d == 0 ? cps[c].X : d == 1 ? cps[c].Y : cps[c].Z);
                    s[d] /= a[k, bw];
                }
                cps[k] = new Point4D(s[0], s[1], s[2], 1);
            }
            return new Curve(deg, knots, cps, true);
        }

        #endregion

        #region Sampled curve maths (shared with the other curve entities)

        internal static Point3D[] Samples(ICurve curve, int count)
        {
            Interval d = curve.Domain;
            var points = new Point3D[count + 1];
            for (int i = 0; i <= count; i++)
                points[i] = curve.PointAt(d.t0 + d.Length * i / count);
            return points;
        }

        internal static double SampleLength(ICurve curve)
        {
            Interval d = curve.Domain;
            return SampleLength(curve, d.t0, d.t1);
        }

        internal static double SampleLength(ICurve curve, double t0, double t1)
        {
            const int count = 512;
            double length = 0;
            Point3D previous = curve.PointAt(t0);
            for (int i = 1; i <= count; i++)
            {
                Point3D p = curve.PointAt(t0 + (t1 - t0) * i / count);
                length += previous.DistanceTo(p);
                previous = p;
            }
            return t1 >= t0 ? length : -length;
        }

        internal static bool SampleParamFromLength(ICurve curve, double length, out double t)
        {
            const int count = 1024;
            Interval d = curve.Domain;
            t = d.t0;
            if (length <= 0)
                return length == 0;
            double s = 0;
            Point3D previous = curve.PointAt(d.t0);
            for (int i = 1; i <= count; i++)
            {
                double ti = d.t0 + d.Length * i / count;
                Point3D p = curve.PointAt(ti);
                double l = previous.DistanceTo(p);
                if (s + l >= length)
                {
                    double tp = d.t0 + d.Length * (i - 1) / count;
                    t = l == 0 ? tp : tp + (ti - tp) * (length - s) / l;
                    return true;
                }
                s += l;
                previous = p;
            }
            t = d.t1;
            return false;
        }

        internal static Point3D[] SamplePointsByLength(ICurve curve, double step)
        {
            double length = curve.Length();
            if (step <= 0 || length == 0)
                return new[] { curve.StartPoint, curve.EndPoint };
            var points = new List<Point3D>();
            int count = (int)Math.Floor(length / step + 1e-9);
            for (int k = 0; k <= count; k++)
            {
                double t;
                SampleParamFromLength(curve, Math.Min(k * step, length), out t);
                points.Add(curve.PointAt(t));
            }
            if (points[points.Count - 1].DistanceTo(curve.EndPoint) > 1e-9 * Math.Max(1, length))
                points.Add(curve.EndPoint);
            return points.ToArray();
        }

        /// <summary>The parameter of the nearest curve point (sampled, then refined by golden section); false when an open end was nearest and the point lies beyond it.</summary>
        internal static bool SampleClosest(ICurve curve, Point3D point, out double t)
        {
            const int count = 256;
            Interval d = curve.Domain;
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i <= count; i++)
            {
                double dist = curve.PointAt(d.t0 + d.Length * i / count).DistanceTo(point);
                if (dist < bestDistance)
                {
                    bestDistance = dist;
                    best = i;
                }
            }
            double a = d.t0 + d.Length * Math.Max(0, best - 1) / count;
            double b = d.t0 + d.Length * Math.Min(count, best + 1) / count;
            const double g = 0.6180339887498949;
            for (int k = 0; k < 60; k++)
            {
                double x1 = b - g * (b - a), x2 = a + g * (b - a);
                if (curve.PointAt(x1).DistanceTo(point) < curve.PointAt(x2).DistanceTo(point))
                    b = x2;
                else
                    a = x1;
            }
            t = (a + b) / 2;
            double span = 1e-9 * Math.Max(1, Math.Abs(d.Length));
            if (t - d.t0 <= span)
                return Vector3D.Dot(point - curve.PointAt(d.t0), curve.TangentAt(d.t0)) >= -1e-12;
            if (d.t1 - t <= span)
                return Vector3D.Dot(point - curve.PointAt(d.t1), curve.TangentAt(d.t1)) <= 1e-12;
            return true;
        }

        internal static Vector3D NumericTangent(ICurve curve, double t)
        {
            Interval d = curve.Domain;
            double h = 1e-6 * Math.Max(1e-12, Math.Abs(d.Length));
            double a = Math.Max(d.t0, t - h), b = Math.Min(d.t1, t + h);
            Vector3D v = curve.PointAt(b) - curve.PointAt(a);
            if (!v.IsZero)
                v.Normalize();
            return v;
        }

        /// <summary>The curve cut at the parameters of the points' nearest curve points; a closed curve's pieces at its seam are joined.</summary>
        internal static bool SplitAt(ICurve curve, IList<Point3D> points, ref ICurve[] pieces)
        {
            Interval d = curve.Domain;
            var cuts = new List<double>();
            foreach (Point3D p in points)
            {
                double t;
                curve.ClosestPointTo(p, out t);
                if (t > d.t0 && t < d.t1)
                    cuts.Add(t);
            }
            cuts = cuts.Distinct().OrderBy(t => t).ToList();
            if (cuts.Count == 0)
                return false;
            var bounds = new List<double> { d.t0 };
            bounds.AddRange(cuts);
            bounds.Add(d.t1);
            var result = new List<ICurve>();
            for (int i = 0; i + 1 < bounds.Count; i++)
            {
                ICurve piece;
                if (curve.SubCurve(bounds[i], bounds[i + 1], out piece))
                    result.Add(piece);
            }
            if (curve.IsClosed && result.Count > 1)
            {
                ICurve last = result[result.Count - 1];
                result[0] = new CompositeCurve(new List<ICurve> { last, result[0] });
                result.RemoveAt(result.Count - 1);
            }
            pieces = result.ToArray();
            return true;
        }

        internal static bool PointsInPlane(IEnumerable<Point3D> points, Plane plane, double tolerance)
        {
            return points.All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        /// <summary>The surface the polyline sweeps when turned about the axis through the centre: first turned by the start angle, then through the delta angle (radians) in slices steps.</summary>
        internal static Mesh Revolve(IList<Point3D> profile, double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices)
        {
            slices = Math.Max(1, slices);
            int n = profile.Count;
            var vertices = new List<Point3D>();
            for (int k = 0; k <= slices; k++)
            {
                var rotation = new Rotation(startAngle + deltaAngle * k / slices, axis, center);
                foreach (Point3D p in profile)
                {
                    var q = (Point3D)p.Clone();
                    q.TransformBy(rotation);
                    vertices.Add(q);
                }
            }
            var triangles = new List<IndexTriangle>();
            for (int k = 0; k < slices; k++)
            {
                for (int i = 0; i + 1 < n; i++)
                {
                    int a = k * n + i, b = k * n + i + 1, c = (k + 1) * n + i + 1, d = (k + 1) * n + i;
                    triangles.Add(new IndexTriangle(a, b, c));
                    triangles.Add(new IndexTriangle(a, c, d));
                }
            }
            return new Mesh(vertices.ToArray(), triangles.ToArray(), Mesh.natureType.Plain);
        }

        private static bool IsPolyline(ICurve curve) => curve is Line || curve is LinearPath;

        /// <summary>The curve as points: exact for lines and linear paths, sampled otherwise.</summary>
        internal static Point3D[] Polyline(ICurve curve)
        {
            if (curve is Line line)
                return new[] { line.StartPoint, line.EndPoint };
            if (curve is LinearPath path)
                return path.Vertices;
            if (curve is CompositeCurve composite)
                return composite.CurveList.SelectMany((c, i) => i == 0 ? Polyline(c) : Polyline(c).Skip(1)).ToArray();
            return Samples(curve, 512);
        }

        /// <summary>The closest points of two segments.</summary>
        internal static bool SegmentsClosest(Point3D p0, Point3D p1, Point3D q0, Point3D q1, out Point3D pa, out Point3D pb)
        {
            Vector3D d1 = p1 - p0, d2 = q1 - q0, r = p0 - q0;
            double a = Vector3D.Dot(d1, d1), e = Vector3D.Dot(d2, d2), f = Vector3D.Dot(d2, r);
            double s, t;
            if (a == 0 && e == 0)
            {
                pa = p0;
                pb = q0;
                return true;
            }
            if (a == 0)
            {
                s = 0;
                t = Clamp01(f / e);
            }
            else
            {
                double c = Vector3D.Dot(d1, r);
                if (e == 0)
                {
                    t = 0;
                    s = Clamp01(-c / a);
                }
                else
                {
                    double b = Vector3D.Dot(d1, d2);
                    double denominator = a * e - b * b;
                    s = denominator != 0 ? Clamp01((b * f - c * e) / denominator) : 0;
                    t = (b * s + f) / e;
                    if (t < 0)
                    {
                        t = 0;
                        s = Clamp01(-c / a);
                    }
                    else if (t > 1)
                    {
                        t = 1;
                        s = Clamp01((b - c) / a);
                    }
                }
            }
            pa = p0 + d1 * s;
            pb = q0 + d2 * t;
            return true;
        }

        private static double Clamp01(double x) => Math.Max(0, Math.Min(1, x));

        /// <summary>Where the two lines (extended) meet, and their plane.</summary>
        private static bool Corner(Line l1, Line l2, bool flip1, bool flip2, out Point3D corner, out Plane plane)
        {
            corner = null;
            plane = null;
            Vector3D d1 = l1.EndPoint - l1.StartPoint, d2 = l2.EndPoint - l2.StartPoint;
            Vector3D n = Vector3D.Cross(d1, d2);
            if (n.Length < 1e-12)
                return false;
            Vector3D r = l2.StartPoint - l1.StartPoint;
            if (Math.Abs(Vector3D.Dot(r, n)) / n.Length > 1e-9 * Math.Max(1, r.Length))
                return false;
            double s = Vector3D.Dot(Vector3D.Cross(r, d2), n) / Vector3D.Dot(n, n);
            corner = l1.StartPoint + d1 * s;
            plane = new Plane(corner, n);
            return true;
        }

        /// <summary>The unit direction from the corner to the line's end farther from it.</summary>
        private static Vector3D Away(Line line, Point3D corner)
        {
            Point3D far = line.StartPoint.DistanceTo(corner) > line.EndPoint.DistanceTo(corner) ? line.StartPoint : line.EndPoint;
            Vector3D d = far - corner;
            d.Normalize();
            return d;
        }

        /// <summary>Moves the line's end nearer the corner to the point.</summary>
        private static void TrimAt(Line line, Point3D corner, Point3D point)
        {
            if (line.StartPoint.DistanceTo(corner) < line.EndPoint.DistanceTo(corner))
                line.StartPoint = (Point3D)point.Clone();
            else
                line.EndPoint = (Point3D)point.Clone();
            line.UpdateBoundingBox(null);
        }

        #endregion
    }
}
