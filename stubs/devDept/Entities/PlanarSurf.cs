// Stand-in for devDept.Eyeshot.Entities.PlanarSurf (outside library not served by any registry): a flat surface:
// the rectangle [u0, u1] x [v0, v1] of a plane's coordinates, as a bilinear NURBS patch.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class PlanarSurf : Surface
    {
        public PlanarSurf(Plane plane, double u0, double v0, double u1, double v1)
            : base(1, new[] { 0.0, 0.0, 1.0, 1.0 }, 1, new[] { 0.0, 0.0, 1.0, 1.0 }, Corners(plane, u0, v0, u1, v1))
        {
            Plane = (Plane)plane.Clone();
        }

        /// <summary>Copy constructor.</summary>
        public PlanarSurf(PlanarSurf another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
        }

        public Plane Plane { get; set; }

        public override void TransformBy(Transformation xform)
        {
            Plane.TransformBy(xform);
            base.TransformBy(xform);
        }

        public override object Clone() => new PlanarSurf(this);

        private static Point4D[,] Corners(Plane plane, double u0, double v0, double u1, double v1)
        {
            var grid = new Point4D[2, 2];
            double[] us = { u0, u1 }, vs = { v0, v1 };
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    Point3D p = plane.PointAt(us[i], vs[j]);
                    grid[i, j] = new Point4D(p.X, p.Y, p.Z, 1);
                }
            }
            return grid;
        }
    }
}
