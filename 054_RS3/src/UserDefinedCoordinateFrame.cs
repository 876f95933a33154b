/*
 * Holds a user-defined coordinate frame as three rotation angles in degrees, plus the axis vectors
 * and rotation matrix inherited from DefinedCoordinates. setAnglesInDegrees turns the angles into
 * a product of X, Y and Z rotation matrices, reads the axes from that product and stores its
 * transpose as RotationMatrix_1_0. SetRotationMatrix goes the other way: it takes that stored form
 * and recovers the axes from its transpose. Each of the three setting methods calls
 * UpdateHomogenousMatrix only after the rotation data is refreshed, though SetAnglesInDegreesAxis
 * does nothing at all for a NaN angle.
 */
using devDept.Geometry;
using LORRAVIA;
using System;

namespace RS3
{
    public class UserDefinedCoordinateFrame : DefinedCoordinates
    {
        /// <summary>
        /// Number of decimals kept by RoundedCos and RoundedSin; rounding to 8 places turns
        /// residues such as cos(90°) ≈ 6e-17 into exactly 0, so right-angle rotations give exact
        /// unit axes.
        /// </summary>
        private const int DecimalRoundingAccuracy = 8;
        public UserDefinedCoordinateFrame() : base()
        {

        }

        protected void CalculateRotationMatrixAndFrameViaTrig()
        {
            //      Calculate the roatation matrix using the General Transformation formulae
            #region X angle
            double CosThetaX = RoundedCos((x_Theta).ToRadians());
            double SinThetaX = RoundedSin((x_Theta).ToRadians());
            double[,] X_Rot_Matrix = new double[3, 3] { { 1, 0, 0 },
                                                        { 0,  CosThetaX,  -SinThetaX },
                                                        { 0,  SinThetaX,  CosThetaX} };
            #endregion
            #region Y angle
            double CosThetaY = RoundedCos((y_Sci).ToRadians());
            double SinThetaY = RoundedSin((y_Sci).ToRadians());
            double[,] Y_Rot_Matrix = new double[3, 3] { { CosThetaY, 0,  SinThetaY },
                                                        { 0        , 1,  0        },
                                                        { -SinThetaY,0,  CosThetaY }};
            #endregion
            #region Z angle
            double CosThetaZ = RoundedCos((z_Phi).ToRadians());
            double SinThetaZ = RoundedSin((z_Phi).ToRadians());
            double[,] Z_Rot_Matrix = new double[3, 3] { { CosThetaZ, -SinThetaZ, 0 },
                                                        { SinThetaZ,  CosThetaZ, 0  },
                                                        { 0         , 0        , 1  }};
            #endregion

            // Combined as (X · Y) · Z from the current angles; for x_Theta = 90 and the others 0,
            // the X matrix has cos 0 and sin 1, so the frame's Y axis becomes (0, 0, 1).
            double[,] FullRotMatrix = (Matrix.Multiply3x3((Matrix.Multiply3x3(X_Rot_Matrix, Y_Rot_Matrix)), Z_Rot_Matrix));

            X_Axis_01 = Matrix.Multiply3x(FullRotMatrix, new double[] { 1, 0, 0 });
            Y_Axis_01 = Matrix.Multiply3x(FullRotMatrix, new double[] { 0, 1, 0 });
            Z_Axis_01 = Matrix.Multiply3x(FullRotMatrix, new double[] { 0, 0, 1 });
            // The axes come from the full matrix, but RotationMatrix_1_0 keeps its transpose;
            // SetRotationMatrix relies on this by transposing back to recover the axes.
            RotationMatrix_1_0 = Matrix.Transpose(FullRotMatrix);
        }

        /// <summary>
        /// A NaN argument leaves that angle unchanged, so one angle can be changed alone; the frame
        /// is then recomputed from all three.
        /// </summary>
        public void setAnglesInDegrees(double x_angle = double.NaN, double y_angle = double.NaN, double z_angle = double.NaN)
        {
            if (!double.IsNaN(x_angle))
            {
                // The C# remainder keeps the sign, so -450 becomes -90 rather than 270.
                x_Theta = x_angle % 360;// set = to a % 360 so that whatever the input value is its magnitude stays below 360
            }
            if (!double.IsNaN(y_angle))
            {
                y_Sci = y_angle % 360;
            }
            if (!double.IsNaN(z_angle))
            {
                z_Phi = z_angle % 360;
            }

            CalculateRotationMatrixAndFrameViaTrig();
            UpdateHomogenousMatrix();
        }


        public double RoundedCos(double a)
        {
            return Math.Round(Math.Cos(a), DecimalRoundingAccuracy);
        }
        public double RoundedSin(double a)
        {
            return Math.Round(Math.Sin(a), DecimalRoundingAccuracy);
        }


        /// <summary>
        /// Rounds a copy to 6 decimals over the top-left matrixDimension by matrixDimension block
        /// and leaves the passed matrix unchanged.
        /// </summary>
        public double[,] GetRoundedMatrixAtDecimalAccuracy(double[,] originalmatrix, int matrixDimension = 3)
        {
            double[,] RoundedMatrix = (double[,])originalmatrix.Clone();
            for (int i = 0; i < matrixDimension; i++)
            {
                for (int j = 0; j < matrixDimension; j++)
                {
                    RoundedMatrix[i, j] = Math.Round(RoundedMatrix[i, j], 6);
                }
            }
            return RoundedMatrix;
        }
        public double x_Theta
        {
            get;protected set;
        }
        public double y_Sci
        {
            get; protected set;
        }
        public double z_Phi
        {
            get; protected set;
        }

        /// <summary>
        /// Builds the axis-angle (Rodrigues) rotation matrix, a formula that assumes axis is a unit
        /// vector. Negating the angle yields the transpose of the rotation by the given angle,
        /// which matches the transposed form kept in RotationMatrix_1_0. Only that matrix is set;
        /// the stored angles and axis vectors keep their old values.
        /// </summary>
        public void SetAnglesInDegreesAxis(double angle, Vector3D axis)
        {
            if(!double.IsNaN(angle))
            {
                angle %= 360;
                angle *= -1;
                double cosTheta = RoundedCos(angle.ToRadians());
                double sinTheta = RoundedSin(angle.ToRadians());
                double x = axis.X;
                double y = axis.Y;
                double z = axis.Z;
                RotationMatrix_1_0 = new double[3, 3]
                {
                   {
                       cosTheta + x * x * (1 - cosTheta),
                       x * y * (1 - cosTheta) - z * sinTheta,
                       x * z * (1 - cosTheta) + y * sinTheta
                   },
                   {
                       y * x * (1 - cosTheta) + z * sinTheta,
                       cosTheta + y * y * (1 - cosTheta),
                       y * z * (1 - cosTheta) - x * sinTheta
                   },
                   {
                       z * x * (1 - cosTheta) - y * sinTheta,
                       z * y * (1 - cosTheta) + x * sinTheta,
                       cosTheta + z * z * (1 - cosTheta)
                   }
                };
                UpdateHomogenousMatrix();
            }
        }

        //update a coordinate frame within the model with a new rotation matrix
        public void SetRotationMatrix(double[,] newMatrix)
        {
            RotationMatrix_1_0 =newMatrix;
            var aaa = Matrix.Transpose(RotationMatrix_1_0); ;
            X_Axis_01 = Matrix.Multiply3x(aaa, new double[] { 1, 0, 0 });
            Y_Axis_01 = Matrix.Multiply3x(aaa, new double[] { 0, 1, 0 });
            Z_Axis_01 = Matrix.Multiply3x(aaa, new double[] { 0, 0, 1 });
            UpdateHomogenousMatrix();
        }


    }
}
