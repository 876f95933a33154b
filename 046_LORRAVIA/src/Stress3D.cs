using System.Linq;
using devDept.Geometry;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace LORRAVIA
{
    /// <summary>
    /// Symmetric 3D stress tensor, from its six components in the order xx, yy, zz, yz, xz, xy.
    /// </summary>
    public class Stress3D
    {
        public Stress3D(double sxx, double syy, double szz, double syz, double sxz, double sxy)
        {
            Sxx = sxx;
            Syy = syy;
            Szz = szz;
            Syz = syz;
            Sxz = sxz;
            Sxy = sxy;
        }

        public double Sxx { get; }
        public double Syy { get; }
        public double Szz { get; }
        public double Syz { get; }
        public double Sxz { get; }
        public double Sxy { get; }

        /// <summary>
        /// Principal stresses, ordered s1 &gt;= s2 &gt;= s3, and their unit directions (the
        /// eigenvalues and eigenvectors of the tensor).
        /// </summary>
        public void GetPrincipalStresses(out double s1, out double s2, out double s3,
            out Vector3D s1Vec, out Vector3D s2Vec, out Vector3D s3Vec)
        {
            var m = Matrix<double>.Build.DenseOfArray(new double[,]
            {
                { Sxx, Sxy, Sxz },
                { Sxy, Syy, Syz },
                { Sxz, Syz, Szz }
            });
            Evd<double> evd = m.Evd(Symmetricity.Symmetric);

            // The eigenvalues of a symmetric matrix are real; they are sorted largest first.
            var order = Enumerable.Range(0, 3).OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            Vector3D direction(int i)
            {
                var v = evd.EigenVectors.Column(order[i]);
                var d = new Vector3D(v[0], v[1], v[2]);
                d.Normalize();
                return d;
            }

            s1 = evd.EigenValues[order[0]].Real;
            s2 = evd.EigenValues[order[1]].Real;
            s3 = evd.EigenValues[order[2]].Real;
            s1Vec = direction(0);
            s2Vec = direction(1);
            s3Vec = direction(2);
        }
    }
}
