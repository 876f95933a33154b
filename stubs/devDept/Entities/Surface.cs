// Stand-in for devDept.Eyeshot.Entities.Surface (outside library not served by any registry): a NURBS surface
// entity (degrees, knot vectors and a grid of control points with weights in W) evaluated by the tensor product of
// B-spline bases, with the point, normal, projection, area and tessellation queries the suite calls. Trimming and
// conversion to solids are plain stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// Evaluates a rational B-spline surface directly: Span finds the knot span in each direction,
    /// Curve.BasisFunctions gives the bases, and Evaluate blends the (DegreeU+1)×(DegreeV+1) nearby
    /// control points by their weights, counting a zero weight as 1. Normal, the closure tests,
    /// Project and GetArea all rest on Evaluate, through finite differences, nine-sample edge
    /// checks, a 33×33 grid search followed by a shrinking-step walk, and a uniform triangle grid.
    /// That grid's density comes only from the number of distinct knots; ConvertToMesh ignores its
    /// chordalError and angularTolerance arguments. Regen stores the grid's vertices, and
    /// TransformBy moves the control points while keeping their weights. Project always returns
    /// true, and ConvertToSolid always returns null.
    /// </summary>
    public class Surface : NurbsBase, IFace
    {
        /// <summary>A surface of the degrees on the knots and the control grid [u index, v index].</summary>
        public Surface(int degreeU, double[] knotVectorU, int degreeV, double[] knotVectorV, Point4D[,] controlPoints) : base(entityNatureType.Surface)
        {
            DegreeU = degreeU;
            DegreeV = degreeV;
            KnotVectorU = knotVectorU;
            KnotVectorV = knotVectorV;
            ControlPoints = controlPoints;
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public Surface(Surface another) : base(another)
        {
            DegreeU = another.DegreeU;
            DegreeV = another.DegreeV;
            KnotVectorU = (double[])another.KnotVectorU.Clone();
            KnotVectorV = (double[])another.KnotVectorV.Clone();
            ControlPoints = new Point4D[another.ControlPoints.GetLength(0), another.ControlPoints.GetLength(1)];
            for (int i = 0; i < ControlPoints.GetLength(0); i++)
                for (int j = 0; j < ControlPoints.GetLength(1); j++)
                    ControlPoints[i, j] = new Point4D(another.ControlPoints[i, j]);
        }

        public int DegreeU { get; set; }

        public int DegreeV { get; set; }

        public double[] KnotVectorU { get; set; }

        public double[] KnotVectorV { get; set; }

        /// <summary>The control grid [u index, v index]: position in X, Y, Z and weight in W.</summary>
        public Point4D[,] ControlPoints { get; set; }

        public Interval DomainU => new Interval(KnotVectorU[DegreeU], KnotVectorU[KnotVectorU.Length - DegreeU - 1]);

        public Interval DomainV => new Interval(KnotVectorV[DegreeV], KnotVectorV[KnotVectorV.Length - DegreeV - 1]);

        #region Evaluation

        public Point3D PointAt(double u, double v) => Evaluate(u, v);

        public Point3D Evaluate(double u, double v)
        {
            int nu = ControlPoints.GetLength(0), nv = ControlPoints.GetLength(1);
            int su = Span(DegreeU, KnotVectorU, nu, u), sv = Span(DegreeV, KnotVectorV, nv, v);
            double[] bu = Curve.BasisFunctions(su, u, DegreeU, KnotVectorU);
            double[] bv = Curve.BasisFunctions(sv, v, DegreeV, KnotVectorV);
            double x = 0, y = 0, z = 0, w = 0;
            for (int i = 0; i <= DegreeU; i++)
            {
                for (int j = 0; j <= DegreeV; j++)
                {
                    Point4D p = ControlPoints[su - DegreeU + i, sv - DegreeV + j];
                    double weight = (p.W == 0 ? 1 : p.W) * bu[i] * bv[j];
                    x += p.X * weight;
                    y += p.Y * weight;
                    z += p.Z * weight;
                    w += weight;
                }
            }
            return w == 0 ? new Point3D(x, y, z) : new Point3D(x / w, y / w, z / w);
        }

        /// <summary>The unit normal (the cross product of the U and V tangents).</summary>
        public Vector3D Normal(double u, double v)
        {
            Interval du = DomainU, dv = DomainV;
            double hu = 1e-6 * Math.Max(1e-12, du.Length), hv = 1e-6 * Math.Max(1e-12, dv.Length);
            double u0 = Math.Max(du.t0, u - hu), u1 = Math.Min(du.t1, u + hu);
            double v0 = Math.Max(dv.t0, v - hv), v1 = Math.Min(dv.t1, v + hv);
            Vector3D tu = Evaluate(u1, v) - Evaluate(u0, v);
            Vector3D tv = Evaluate(u, v1) - Evaluate(u, v0);
            Vector3D n = Vector3D.Cross(tu, tv);
            if (!n.IsZero)
                n.Normalize();
            return n;
        }

        public bool IsClosedU
        {
            get
            {
                Interval du = DomainU, dv = DomainV;
                return Enumerable.Range(0, 9).All(k => Evaluate(du.t0, dv.ParameterAt(k / 8.0)).DistanceTo(Evaluate(du.t1, dv.ParameterAt(k / 8.0))) <= 1e-9);
            }
        }

        public bool IsClosedV
        {
            get
            {
                Interval du = DomainU, dv = DomainV;
                return Enumerable.Range(0, 9).All(k => Evaluate(du.ParameterAt(k / 8.0), dv.t0).DistanceTo(Evaluate(du.ParameterAt(k / 8.0), dv.t1)) <= 1e-9);
            }
        }

        /// <summary>The parameters of the surface point nearest to the given one (a grid search, then local refinement).</summary>
        public bool Project(Point3D point, out double u, out double v)
        {
            Interval du = DomainU, dv = DomainV;
            const int grid = 32;
            u = du.t0;
            v = dv.t0;
            double best = double.MaxValue;
            for (int i = 0; i <= grid; i++)
            {
                for (int j = 0; j <= grid; j++)
                {
                    double a = du.ParameterAt((double)i / grid), b = dv.ParameterAt((double)j / grid);
                    double d = Evaluate(a, b).DistanceTo(point);
                    if (d < best)
                    {
                        best = d;
                        u = a;
                        v = b;
                    }
                }
            }
            double stepU = du.Length / grid, stepV = dv.Length / grid;
            for (int k = 0; k < 60; k++)
            {
                bool moved = false;
                foreach (var o in new[] { Tuple.Create(stepU, 0.0), Tuple.Create(-stepU, 0.0), Tuple.Create(0.0, stepV), Tuple.Create(0.0, -stepV) })
                {
                    double a = Math.Max(du.t0, Math.Min(du.t1, u + o.Item1)), b = Math.Max(dv.t0, Math.Min(dv.t1, v + o.Item2));
                    double d = Evaluate(a, b).DistanceTo(point);
                    if (d < best)
                    {
                        best = d;
                        u = a;
                        v = b;
                        moved = true;
                    }
                }
                if (!moved)
                {
                    stepU /= 2;
                    stepV /= 2;
                }
            }
            return true;
        }

        /// <summary>The parameters of the point on the surface (within the tolerance), also as a (u, v) pair.</summary>
        public bool PointInversion(Point3D point, double tolerance, out double u, out double v, out Vector2D uv)
        {
            Project(point, out u, out v);
            uv = new Vector2D(u, v);
            Point3D onSurface = Evaluate(u, v);
            return onSurface.DistanceTo(point) <= Math.Max(tolerance, 1e-9 * Math.Max(1, point.DistanceTo(Point3D.Origin)));
        }

        public void ControlBoundingBox(out Point3D min, out Point3D max)
        {
            BoxOf(ControlPoints.Cast<Point4D>(), null, out min, out max);
        }

        #endregion

        #region Tessellation

        /// <summary>The surface as a grid of triangles (finer for a smaller chordal error).</summary>
        public Mesh ConvertToMesh(double chordalError = 0, double angularTolerance = 0, Mesh.natureType nature = Mesh.natureType.Plain, bool weld = true)
        {
            int nu = Math.Max(8, 8 * (KnotVectorU.Distinct().Count() - 1)), nv = Math.Max(8, 8 * (KnotVectorV.Distinct().Count() - 1));
            Interval du = DomainU, dv = DomainV;
            var vertices = new List<Point3D>();
            for (int i = 0; i <= nu; i++)
                for (int j = 0; j <= nv; j++)
                    vertices.Add(Evaluate(du.ParameterAt((double)i / nu), dv.ParameterAt((double)j / nv)));
            var triangles = new List<IndexTriangle>();
            for (int i = 0; i < nu; i++)
            {
                for (int j = 0; j < nv; j++)
                {
                    int a = i * (nv + 1) + j, b = (i + 1) * (nv + 1) + j, c = b + 1, d = a + 1;
                    triangles.Add(new IndexTriangle(a, b, c));
                    triangles.Add(new IndexTriangle(a, c, d));
                }
            }
            var mesh = new Mesh(vertices.ToArray(), triangles.ToArray(), nature) { Color = Color, ColorMethod = ColorMethod, LayerName = LayerName };
            if (weld)
                mesh.Weld();
            if (Mesh.IsSmoothNature(nature))
                mesh.UpdateNormals();
            return mesh;
        }

        public Mesh[] GetPolygonMeshes() => new[] { ConvertToMesh() };

        public ICurve[] Section(Plane plane, double tolerance) => ConvertToMesh().Section(plane, tolerance);

        /// <summary>The area (of the tessellation) and its centroid.</summary>
        public double GetArea(ref Point3D centroid)
        {
            Mesh mesh = ConvertToMesh(0, 0, Mesh.natureType.Plain, false);
            double area = 0, x = 0, y = 0, z = 0;
            foreach (IndexTriangle t in mesh.Triangles)
            {
                Point3D a = mesh.Vertices[t.V1], b = mesh.Vertices[t.V2], c = mesh.Vertices[t.V3];
                double s = Mesh.TriangleNormal(a, b, c, false).Length / 2;
                area += s;
                x += s * (a.X + b.X + c.X) / 3;
                y += s * (a.Y + b.Y + c.Y) / 3;
                z += s * (a.Z + b.Z + c.Z) / 3;
            }
            centroid = area > 0 ? new Point3D(x / area, y / area, z / area) : new Point3D(0, 0, 0);
            return area;
        }

        /// <summary>Solid modelling is not part of this stand-in: no solid comes back.</summary>
        public Solid ConvertToSolid(double tolerance = 0) => null;

        public override void Regen(double chordalErr)
        {
            Vertices = ControlPoints?.Cast<Point4D>().Select(p => new Point3D(p.X, p.Y, p.Z)).ToArray();
            Mesh mesh = ControlPoints == null ? null : ConvertToMesh();
            if (mesh != null)
                Vertices = mesh.Vertices;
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
            Regen(0);
        }

        public override object Clone() => new Surface(this);

        private static int Span(int degree, double[] knots, int count, double t)
        {
            if (t >= knots[count])
                return count - 1;
            for (int i = degree; i < count; i++)
            {
                if (t >= knots[i] && t < knots[i + 1])
                    return i;
            }
            return degree;
        }

        #endregion
    }
}
