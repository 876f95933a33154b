// Stand-in for devDept.Geometry.AreaProperties (outside library not served by any registry):
// the area and centroid of triangles and planar polygons, summed over everything added.
using System;
using System.Collections.Generic;

namespace devDept.Geometry
{
    public class AreaProperties
    {
        private double _area;
        private double _sx, _sy, _sz;
        // Second moments: the integrals of xx, yy, zz, xy, yz and zx over the area.
        private double _sxx, _syy, _szz, _sxy, _syz, _szx;

        public AreaProperties() { }

        public AreaProperties(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            Add(vertices, triangles);
        }

        /// <summary>The properties of a planar polygon (its closing point may be repeated or not).</summary>
        public AreaProperties(IList<Point3D> polygon)
        {
            Add(polygon);
        }

        /// <summary>The total area added.</summary>
        public double Area => _area;

        /// <summary>The area-weighted centre of everything added (null while there is no area).</summary>
        public Point3D Centroid => _area == 0 ? null : new Point3D(_sx / _area, _sy / _area, _sz / _area);

        /// <summary>Adds the triangles of a mesh.</summary>
        public void Add(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            foreach (IndexTriangle t in triangles)
            {
                Point3D a = vertices[t.V1], b = vertices[t.V2], c = vertices[t.V3];
                AddPiece(new Vector3D(a, b, c).Length / 2, a, b, c);
            }
        }

        /// <summary>Adds a planar polygon: its area is the length of its vector area, and its centroid that of the fan of triangles from its first point.</summary>
        public void Add(IList<Point3D> polygon)
        {
            int n = polygon.Count;
            if (n > 1 && polygon[0].Equals(polygon[n - 1]))
            {
                n--;
            }
            if (n < 3)
            {
                return;
            }
            var normal = new Vector3D(0, 0, 0);
            for (int i = 1; i < n - 1; i++)
            {
                normal += new Vector3D(polygon[0], polygon[i], polygon[i + 1]);
            }
            if (!normal.Normalize())
            {
                return;
            }
            for (int i = 1; i < n - 1; i++)
            {
                // Signed, so the parts of a non-convex polygon outside it cancel out.
                double a = Vector3D.Dot(new Vector3D(polygon[0], polygon[i], polygon[i + 1]), normal) / 2;
                AddPiece(a, polygon[0], polygon[i], polygon[i + 1]);
            }
        }

        private void AddPiece(double area, Point3D a, Point3D b, Point3D c)
        {
            _area += area;
            _sx += area * (a.X + b.X + c.X) / 3;
            _sy += area * (a.Y + b.Y + c.Y) / 3;
            _sz += area * (a.Z + b.Z + c.Z) / 3;
            // Over a triangle, the integral of u v is A/12 (sum of uk vk + (sum uk)(sum vk)).
            double Second(Func<Point3D, double> u, Func<Point3D, double> v) =>
                area / 12 * (u(a) * v(a) + u(b) * v(b) + u(c) * v(c) + (u(a) + u(b) + u(c)) * (v(a) + v(b) + v(c)));
            _sxx += Second(p => p.X, p => p.X);
            _syy += Second(p => p.Y, p => p.Y);
            _szz += Second(p => p.Z, p => p.Z);
            _sxy += Second(p => p.X, p => p.Y);
            _syz += Second(p => p.Y, p => p.Z);
            _szx += Second(p => p.Z, p => p.X);
        }

        /// <summary>
        /// The area moments of everything added: first moments (integrals of x, y, z), second
        /// moments (of xx, yy, zz), products (of xy, yz, zx), and the moments of inertia and
        /// radii of gyration about the world axes and about axes through <paramref name="centroid"/>
        /// parallel to them, for the given <paramref name="area"/>.
        /// </summary>
        public void GetResults(double area, Point3D centroid,
            out double ix, out double iy, out double iz,
            out double ixx, out double iyy, out double izz,
            out double ixy, out double iyz, out double izx,
            out MomentOfInertia world, out MomentOfInertia centroidal)
        {
            ix = _sx;
            iy = _sy;
            iz = _sz;
            ixx = _sxx;
            iyy = _syy;
            izz = _szz;
            ixy = _sxy;
            iyz = _syz;
            izx = _szx;
            world = Inertia(area, ixx, iyy, izz);
            // Parallel axis theorem: the integral of (x - cx)^2 is ixx - A cx^2, and so on.
            centroidal = Inertia(area, ixx - area * centroid.X * centroid.X, iyy - area * centroid.Y * centroid.Y, izz - area * centroid.Z * centroid.Z);
        }

        private static MomentOfInertia Inertia(double area, double xx, double yy, double zz)
        {
            double iX = yy + zz, iY = zz + xx, iZ = xx + yy;
            double Radius(double i) => area > 0 ? Math.Sqrt(Math.Max(0, i) / area) : 0;
            return new MomentOfInertia(iX, iY, iZ, Radius(iX), Radius(iY), Radius(iZ));
        }
    }
}
