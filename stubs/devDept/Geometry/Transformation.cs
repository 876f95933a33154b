// Stand-in for devDept.Geometry.Transformation (outside library not served by any registry):
// a 4x4 matrix acting on column vectors (translation in column 3). The builder methods
// (Identity, Translation, Rotation, Scaling) make this transformation that one, replacing what
// it was; combine transformations with the * operator, where (A * B) applies B first.
using System;

namespace devDept.Geometry
{
    public class Transformation : ICloneable
    {
        /// <summary>The 4x4 matrix, row by row; [i, 3] for i &lt; 3 is the translation.</summary>
        public double[,] Matrix { get; set; }

        /// <summary>The identity transformation.</summary>
        public Transformation() : this(1.0) { }

        /// <summary>A uniform scaling about the origin; 1 gives the identity.</summary>
        public Transformation(double scale)
        {
            Matrix = new double[4, 4];
            Matrix[0, 0] = Matrix[1, 1] = Matrix[2, 2] = scale;
            Matrix[3, 3] = 1;
        }

        public Transformation(double[,] matrix)
        {
            Matrix = (double[,])matrix.Clone();
        }

        /// <summary>16 values, row by row.</summary>
        public Transformation(double[] matrix)
        {
            Matrix = new double[4, 4];
            for (int i = 0; i < 16; i++)
            {
                Matrix[i / 4, i % 4] = matrix[i];
            }
        }

        /// <summary>Maps the world axes onto the given axes and the world origin onto <paramref name="origin"/>.</summary>
        public Transformation(Point3D origin, Vector3D axisX, Vector3D axisY, Vector3D axisZ) : this()
        {
            SetColumns(origin, axisX, axisY, axisZ);
        }

        public double this[int row, int column]
        {
            get => Matrix[row, column];
            set => Matrix[row, column] = value;
        }

        public virtual object Clone() => new Transformation(Matrix);

        public void Identity()
        {
            Matrix = new Transformation(1.0).Matrix;
        }

        public bool IsIdentity()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (Matrix[i, j] != (i == j ? 1.0 : 0.0))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>True when some axis is stretched or shrunk (a column of the 3x3 part is not of unit length).</summary>
        public bool IsScaled
        {
            get
            {
                for (int j = 0; j < 3; j++)
                {
                    double len2 = Matrix[0, j] * Matrix[0, j] + Matrix[1, j] * Matrix[1, j] + Matrix[2, j] * Matrix[2, j];
                    if (Math.Abs(len2 - 1.0) > 1e-9)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The length of each transformed world axis (column of the 3x3 part).</summary>
        public double ScaleFactorX => ColumnLength(0);
        public double ScaleFactorY => ColumnLength(1);
        public double ScaleFactorZ => ColumnLength(2);

        private double ColumnLength(int j) => Math.Sqrt(Matrix[0, j] * Matrix[0, j] + Matrix[1, j] * Matrix[1, j] + Matrix[2, j] * Matrix[2, j]);

        /// <summary>Replaces the matrix with its transpose (all 4x4, translation included).</summary>
        public void Transpose()
        {
            Matrix = devDept.Geometry.Matrix.Transpose(Matrix);
        }

        /// <summary>Replaces this transformation with its inverse.</summary>
        public void Invert()
        {
            Matrix = devDept.Geometry.Matrix.Inverse4(Matrix);
        }

        public void Translation(double dx, double dy, double dz)
        {
            Identity();
            Matrix[0, 3] = dx;
            Matrix[1, 3] = dy;
            Matrix[2, 3] = dz;
        }

        public void Translation(Vector3D delta) => Translation(delta.X, delta.Y, delta.Z);

        /// <summary>A rotation by <paramref name="angle"/> radians about <paramref name="axis"/> through the origin.</summary>
        public void Rotation(double angle, Vector3D axis) => Rotation(angle, axis, Point3D.Origin);

        /// <summary>A right-handed rotation by <paramref name="angle"/> radians about <paramref name="axis"/> through <paramref name="center"/>.</summary>
        public void Rotation(double angle, Vector3D axis, Point3D center)
        {
            var u = (Vector3D)axis.Clone();
            u.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;

            Identity();
            Matrix[0, 0] = t * x * x + c;
            Matrix[0, 1] = t * x * y - s * z;
            Matrix[0, 2] = t * x * z + s * y;
            Matrix[1, 0] = t * x * y + s * z;
            Matrix[1, 1] = t * y * y + c;
            Matrix[1, 2] = t * y * z - s * x;
            Matrix[2, 0] = t * x * z - s * y;
            Matrix[2, 1] = t * y * z + s * x;
            Matrix[2, 2] = t * z * z + c;
            SetFixedPoint(center);
        }

        /// <summary>The rotation about <paramref name="center"/> that turns direction <paramref name="from"/> onto direction <paramref name="to"/>.</summary>
        public void Rotation(Vector3D from, Vector3D to, Point3D center)
        {
            Vector3D a = (Vector3D)from.Clone();
            Vector3D b = (Vector3D)to.Clone();
            a.Normalize();
            b.Normalize();
            Vector3D axis = Vector3D.Cross(a, b);
            double angle = Vector3D.AngleBetween(a, b);
            if (axis.Length < 1e-12)
            {
                if (angle < Math.PI / 2)
                {
                    Identity();
                    return;
                }
                // Opposite directions: half a turn about any axis normal to them.
                axis = Vector3D.Cross(a, Math.Abs(a.X) < 0.9 ? Vector3D.AxisX : Vector3D.AxisY);
            }
            Rotation(angle, axis, center);
        }

        /// <summary>The reflection through the plane that passes through <paramref name="pointOnPlane"/> with the given normal.</summary>
        public void Mirror(Point3D pointOnPlane, Vector3D normal)
        {
            var n = (Vector3D)normal.Clone();
            n.Normalize();
            Identity();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Matrix[i, j] = (i == j ? 1.0 : 0.0) - 2 * n[i] * n[j];
                }
            }
            SetFixedPoint(pointOnPlane);
        }

        /// <summary>
        /// Maps coordinates in the frame of <paramref name="from"/> to the same coordinates in the
        /// frame of <paramref name="to"/> (see <see cref="Align3D"/>); e.g. ChangeBasis(p, Plane.XY)
        /// puts the world XY plane onto p.
        /// </summary>
        public void ChangeBasis(Plane to, Plane from)
        {
            var fromFrame = new Transformation(from.Origin, from.AxisX, from.AxisY, from.AxisZ);
            var toFrame = new Transformation(to.Origin, to.AxisX, to.AxisY, to.AxisZ);
            fromFrame.Invert();
            Matrix = (toFrame * fromFrame).Matrix;
        }

        /// <summary>The rotation (about the origin) that turns the frame X1, Y1, Z1 onto the frame X2, Y2, Z2.</summary>
        public void Rotation(Vector3D x1, Vector3D y1, Vector3D z1, Vector3D x2, Vector3D y2, Vector3D z2)
        {
            var from = new Transformation(Point3D.Origin, x1, y1, z1);
            var to = new Transformation(Point3D.Origin, x2, y2, z2);
            from.Invert();
            Matrix = (to * from).Matrix;
        }

        public void Scaling(double factor) => Scaling(Point3D.Origin, factor, factor, factor);

        public void Scaling(double sx, double sy, double sz) => Scaling(Point3D.Origin, sx, sy, sz);

        public void Scaling(Point3D center, double factor) => Scaling(center, factor, factor, factor);

        /// <summary>A scaling along the world axes that keeps <paramref name="center"/> fixed.</summary>
        public void Scaling(Point3D center, double sx, double sy, double sz)
        {
            Identity();
            Matrix[0, 0] = sx;
            Matrix[1, 1] = sy;
            Matrix[2, 2] = sz;
            SetFixedPoint(center);
        }

        /// <summary>Sets the translation so that the 3x3 part acts about <paramref name="center"/>: t = c - M c.</summary>
        protected void SetFixedPoint(Point3D center)
        {
            for (int i = 0; i < 3; i++)
            {
                Matrix[i, 3] = center[i] - (Matrix[i, 0] * center.X + Matrix[i, 1] * center.Y + Matrix[i, 2] * center.Z);
            }
        }

        /// <summary>Columns 0-2 become the axes and column 3 the origin; the bottom row stays 0 0 0 1.</summary>
        protected void SetColumns(Point3D origin, Vector3D axisX, Vector3D axisY, Vector3D axisZ)
        {
            for (int i = 0; i < 3; i++)
            {
                Matrix[i, 0] = axisX[i];
                Matrix[i, 1] = axisY[i];
                Matrix[i, 2] = axisZ[i];
                Matrix[i, 3] = origin[i];
            }
        }

        /// <summary>A copy of the point, transformed.</summary>
        public Point3D Apply(Point3D p)
        {
            var result = (Point3D)p.Clone();
            result.TransformBy(this);
            return result;
        }

        /// <summary>A copy of the vector, transformed without the translation.</summary>
        public Vector3D Apply(Vector3D v)
        {
            var result = (Vector3D)v.Clone();
            result.TransformBy(this);
            return result;
        }

        public static Transformation operator *(Transformation a, Transformation b) =>
            new Transformation(devDept.Geometry.Matrix.Multiply4x4(a.Matrix, b.Matrix));

        public static Point3D operator *(Transformation t, Point3D p) => t.Apply(p);

        public static Vector3D operator *(Transformation t, Vector3D v) => t.Apply(v);

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                sb.AppendLine(string.Format("{0} {1} {2} {3}", Matrix[i, 0], Matrix[i, 1], Matrix[i, 2], Matrix[i, 3]));
            }
            return sb.ToString();
        }
    }
}
