/*
 * An immutable snapshot of a rock at one moment of its path, built either from explicit values or
 * from a raw solver point. Helpers turn its height, velocity and spin into energies for a given
 * mass or inertia.
 */
using RF3Engine;
using devDept.Geometry;

using System.Linq;

using CM2Util;
using static Rocfall3.Results;

namespace Rocfall3
{
    public readonly struct PathPoint
    {
        public readonly Point3D position;
        public readonly Quaternion rotation;
        public readonly double time;
        public readonly PathTracingStateWrapper eventType;
        public readonly Vector3D omega;
        public readonly Vector3D velocity;

        public PathPoint(Point3D position, Quaternion rotation, double time, PathTracingStateWrapper eventType, Vector3D omega, Vector3D velocity)
        {
            this.position = position;
            this.rotation = rotation;
            this.time = time;
            this.eventType = eventType;
            this.omega = omega;
            this.velocity = velocity;
        }

        public PathPoint(PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> pathPoint)
        {
            this.position = pathPoint.x.AsPoint;
            this.rotation = pathPoint.q;
            this.time = pathPoint.time;
            this.eventType = pathPoint.state;
            this.omega = pathPoint.w;
            this.velocity = pathPoint.v;
        }

        /// <summary>
        /// Computes m·g·Z measured from Z = 0, with standard gravity in m/s² or ft/s²; mass 2 at Z
        /// 10 in metric gives 196.133.
        /// </summary>
        public double GetPotentialEnergy(double mass, bool isMetric)
        {
            double g;
            if(isMetric)
            {
                g = 9.80665;
            }
            else
            {
                g = 32.174105;
            }
            return g * mass * position.Z;
        }
        public double GetTranslationalKineticEnergy(double mass)
        {
            // Uses the speed squared, so direction doesn't matter; a zero velocity gives 0.
            return 0.5 * mass * velocity.Length * velocity.Length;
        }
        public double GetRotationalKineticEnergy(double inertia)
        {
            return 0.5 * inertia * omega.Length * omega.Length;
        }
        /// <summary>
        /// Computes ½·ωᵀ·(R·I·Rᵀ)·ω with R taken from this point's rotation, so the body-frame
        /// inertia is turned into the world frame before it meets the spin vector.
        /// </summary>
        public double GetRotationalKineticEnergy(double[,] inertia_matrix)
        {
            double[,] omegaMatrix = new double[3, 1] { { omega.X }, { omega.Y }, { omega.Z } };
            double[,] omegaTranspose = Matrix.Transpose(omegaMatrix);
            rotation.ToMatrix(out double[,] rotation_matrix);

            //inertia tensor
            double[,] Izz = GetMomentOfInertia(inertia_matrix, rotation_matrix);

            //rotational kinetic energy
            var RocEngy = Matrix.Multiply(Matrix.Multiply(omegaTranspose, Izz), omegaMatrix);

            return 0.5 * RocEngy[0, 0];
        }

        /// <summary>
        /// Based on equation 23-4 from https://ocw.mit.edu/courses/11-12j-dynamics-and-control-i-fall-2009/resources/mit11_12jf09_chap23/.
        /// </summary>
        public double[,] GetMomentOfInertia(double[,] inertia_matrix, double[,] rotation_matrix)
        {
            double[,] moment_rotation_matrix = new double[3, 3];
            // Length counts all elements, so any matrix that isn't exactly 9 elements has its
            // top-left 3 by 3 block copied out.
            if (rotation_matrix.Length != 9)
            {
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        moment_rotation_matrix[r, c] = rotation_matrix[r, c];
                    }
                }
            }
            else
            {
                // A 9-element matrix is used as it is, not copied.
                moment_rotation_matrix = rotation_matrix;
            }

            double[,] rotation_transpose = Matrix.Transpose(moment_rotation_matrix);
            return Matrix.Multiply(Matrix.Multiply(moment_rotation_matrix, inertia_matrix), rotation_transpose);
        }

    }
}
