// Stand-in for the native interpolation engine behind RFCInterpolation2DCLI and RFCInterpolation3DCLI
// (not to be had): the methods their callers select, over the points in two or three coordinates.
// Nearest neighbour; inverse distance (weights 1/d², as 046's surface interpolation); Hardy's
// multiquadric, sqrt(r² + c²) with c the mean distance between the points, plus a linear term in the
// coordinates the points span (as 046's surface interpolation adds one); ordinary kriging with a
// linear variogram, in its dual form. The two linear systems are solved with MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace RFCInterpolationInterop
{
    internal class ScatteredInterpolation
    {
        internal enum Method { NearestNeighbour, InverseDistance, Multiquadric, Kriging }

        /// <summary>Null for a method this stand-in does not compute: setting up reports failure.</summary>
        private readonly Method? _method;
        private double[][] _points;
        private double[] _values, _weights;
        private int[] _linearAxes = new int[0];
        private double _c;

        internal ScatteredInterpolation(Method? method)
        {
            _method = method;
        }

        /// <summary>
        /// Takes the points and their values; false for a method not computed here, no points, or a
        /// system that can't be solved (points repeated, or too few for the linear term).
        /// </summary>
        internal bool Initialize(double[][] points, List<double> values)
        {
            _points = null;
            if (_method == null || points.Length == 0 || points.Length != values.Count)
                return false;
            if (_method == Method.Multiquadric || _method == Method.Kriging)
            {
                int n = points.Length;
                if (_method == Method.Multiquadric)
                {
                    _c = n < 2 ? 1 : Enumerable.Range(0, n).Sum(i => Enumerable.Range(i + 1, n - i - 1).Sum(j => Distance(points[i], points[j]))) / (n * (n - 1) / 2.0);
                    _linearAxes = Enumerable.Range(0, points[0].Length).Where(k => points.Any(p => p[k] != points[0][k])).ToArray();
                }
                int m = 1 + _linearAxes.Length;
                var a = Matrix<double>.Build.Dense(n + m, n + m);
                var b = Vector<double>.Build.Dense(n + m);
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                        a[i, j] = Kernel(Distance(points[i], points[j]));
                    double[] terms = Terms(points[i]);
                    for (int k = 0; k < m; k++)
                        a[i, n + k] = a[n + k, i] = terms[k];
                    b[i] = values[i];
                }
                double[] weights = a.Solve(b).ToArray();
                if (weights.Any(w => double.IsNaN(w) || double.IsInfinity(w)))
                    return false;
                _weights = weights;
            }
            _points = points;
            _values = values.ToArray();
            return true;
        }

        /// <summary>The interpolated value at the point; throws when setting up has not succeeded.</summary>
        internal double At(double[] point)
        {
            if (_points == null)
                throw new InvalidOperationException("The interpolation is not set up.");
            double[] d = _points.Select(p => Distance(p, point)).ToArray();
            switch (_method)
            {
                case Method.NearestNeighbour:
                    return _values[Array.IndexOf(d, d.Min())];
                case Method.InverseDistance:
                    int hit = Array.FindIndex(d, x => x * x < 1e-9);
                    return hit >= 0 ? _values[hit] : d.Select((x, i) => _values[i] / (x * x)).Sum() / d.Sum(x => 1 / (x * x));
                default:
                    int n = d.Length;
                    double[] terms = Terms(point);
                    return d.Select((x, i) => _weights[i] * Kernel(x)).Sum() + terms.Select((t, k) => _weights[n + k] * t).Sum();
            }
        }

        private double Kernel(double r) => _method == Method.Kriging ? r : Math.Sqrt(r * r + _c * _c);

        /// <summary>The constant and the linear terms of the point.</summary>
        private double[] Terms(double[] point) => new[] { 1.0 }.Concat(_linearAxes.Select(k => point[k])).ToArray();

        private static double Distance(double[] p, double[] q) => Math.Sqrt(p.Select((x, k) => (x - q[k]) * (x - q[k])).Sum());
    }
}
