// Stand-in for devDept.Geometry.Matrix (outside library not served by any registry):
// small dense matrix helpers on double[,] (row, column) and double[] column vectors.
using System;

namespace devDept.Geometry
{
    public static class Matrix
    {
        /// <summary>The product a * b of any conforming sizes.</summary>
        public static double[,] Multiply(double[,] a, double[,] b)
        {
            int n = a.GetLength(0), m = a.GetLength(1), p = b.GetLength(1);
            if (b.GetLength(0) != m)
            {
                throw new ArgumentException("The matrix sizes do not match.");
            }
            var r = new double[n, p];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < p; j++)
                {
                    double s = 0;
                    for (int k = 0; k < m; k++)
                    {
                        s += a[i, k] * b[k, j];
                    }
                    r[i, j] = s;
                }
            }
            return r;
        }

        /// <summary>The product a * v of a matrix and a column vector.</summary>
        public static double[] Multiply(double[,] a, double[] v)
        {
            int n = a.GetLength(0), m = a.GetLength(1);
            if (v.Length != m)
            {
                throw new ArgumentException("The matrix and vector sizes do not match.");
            }
            var r = new double[n];
            for (int i = 0; i < n; i++)
            {
                double s = 0;
                for (int k = 0; k < m; k++)
                {
                    s += a[i, k] * v[k];
                }
                r[i] = s;
            }
            return r;
        }

        public static double[,] Multiply3x3(double[,] a, double[,] b) => Multiply(a, b);

        public static double[,] Multiply4x4(double[,] a, double[,] b) => Multiply(a, b);

        /// <summary>A 3x3 matrix times the first three entries of <paramref name="v"/>.</summary>
        public static double[] Multiply3x(double[,] a, double[] v) => Multiply(a, new[] { v[0], v[1], v[2] });

        /// <summary>A 4x4 matrix times a 4-vector.</summary>
        public static double[] Multiply4x(double[,] a, double[] v) => Multiply(a, new[] { v[0], v[1], v[2], v[3] });

        public static double[,] Transpose(double[,] a)
        {
            int n = a.GetLength(0), m = a.GetLength(1);
            var r = new double[m, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    r[j, i] = a[i, j];
                }
            }
            return r;
        }

        public static double Determinant3(double[,] a) =>
            a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
            - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
            + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);

        /// <summary>The inverse of a 3x3 matrix; false (and a null result) when it is singular.</summary>
        public static bool Inverse3(double[,] a, out double[,] inverse)
        {
            double det = Determinant3(a);
            if (det == 0 || double.IsNaN(det))
            {
                inverse = null;
                return false;
            }
            inverse = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Cofactor of a[j, i] (the adjugate is the transposed cofactor matrix).
                    int r0 = (j + 1) % 3, r1 = (j + 2) % 3, c0 = (i + 1) % 3, c1 = (i + 2) % 3;
                    inverse[i, j] = (a[r0, c0] * a[r1, c1] - a[r0, c1] * a[r1, c0]) / det;
                }
            }
            return true;
        }

        /// <summary>The inverse of a 4x4 matrix by Gauss-Jordan elimination; throws when it is singular.</summary>
        public static double[,] Inverse4(double[,] a)
        {
            const int n = 4;
            var m = (double[,])a.Clone();
            var r = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                r[i, i] = 1;
            }
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                {
                    if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (m[pivot, col] == 0)
                {
                    throw new InvalidOperationException("The matrix is singular.");
                }
                if (pivot != col)
                {
                    for (int k = 0; k < n; k++)
                    {
                        double t = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = t;
                        t = r[col, k]; r[col, k] = r[pivot, k]; r[pivot, k] = t;
                    }
                }
                double d = m[col, col];
                for (int k = 0; k < n; k++)
                {
                    m[col, k] /= d;
                    r[col, k] /= d;
                }
                for (int row = 0; row < n; row++)
                {
                    if (row == col || m[row, col] == 0)
                    {
                        continue;
                    }
                    double f = m[row, col];
                    for (int k = 0; k < n; k++)
                    {
                        m[row, k] -= f * m[col, k];
                        r[row, k] -= f * r[col, k];
                    }
                }
            }
            return r;
        }
    }
}
