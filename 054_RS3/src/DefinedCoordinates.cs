/*
 * Holds a coordinate frame as three axes and an origin in base coordinates, and converts vectors,
 * points and symmetric second-order tensors between it and the base frame. RotationMatrix_1_0 (R)
 * has the axes as rows. HomogeneousMatrix_1_0 is [R | t] and HomogeneousMatrix_0_1 is [Rᵀ | −Rᵀt],
 * its inverse. setAxesDirectly and SetTranslationVector keep both matrices in step in either call
 * order. Serialization writes everything as a fixed sequence of doubles.
 */
using System;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using LORRAVIA;

namespace RS3
{
    public class DefinedCoordinates
    {
        public double[,] HomogeneousMatrix_1_0 { get; protected set; } = new double[,] { { 1, 0, 0, 0 },
                                                                                        { 0, 1, 0, 0 },
                                                                                        { 0, 0, 1, 0 },
                                                                                        { 0, 0, 0, 1 } };
        public double[,] HomogeneousMatrix_0_1 { get; protected set; } = new double[,] { { 1, 0, 0, 0 },
                                                                                        { 0, 1, 0, 0 },
                                                                                        { 0, 0, 1, 0 },
                                                                                        { 0, 0, 0, 1 } };
        /// <summary>
        /// R·v projects v onto the three axes, giving its components in this frame.
        /// </summary>
        public double[,] RotationMatrix_1_0 { get; protected set; } = new double[,] { { 1, 0, 0 },
                                                                                      { 0, 1, 0 },
                                                                                      { 0, 0, 1 } };
        public double[] TranslationVector_1_0 { get; protected set; } = new double[3];

        public double[] X_Axis_01 { get; protected set; } = new double[] { 1, 0, 0 };
        public double[] Y_Axis_01 { get; protected set; } = new double[] { 0, 1, 0 };
        public double[] Z_Axis_01 { get; protected set; } = new double[] { 0, 0, 1 };
        /// <summary>
        /// Starts as its own zero array. SetTranslationVector makes it the same array as
        /// TranslationVector_1_0.
        /// </summary>
        public double[] Origin_01 { get; protected set; } = new double[3];

        public DefinedCoordinates()
        {
        }
        /// <summary>
        /// Normalizes the given vectors in place, which changes the caller's vectors. If a pair is
        /// not orthogonal to 5 decimals, one axis is rebuilt from the first orthogonal pair,
        /// checked in the order Y–Z, X–Y, Z–X. If no pair is orthogonal, the axes are kept as
        /// given. Example: X = (1, 0.1, 0), Y = (0, 1, 0), Z = (0, 0, 1) gives |X·Y| ≈ 0.0995 and
        /// Y·Z = 0, so X becomes Y × Z = (1, 0, 0).
        /// </summary>
        public void setAxesDirectly(Vector3D newXaxis,Vector3D newYaxis,Vector3D newZaxis)
        {
            newXaxis.Normalize();
            newYaxis.Normalize();
            newZaxis.Normalize();
            double dotXY = Math.Abs(Math.Round(Vector3D.Dot(newXaxis, newYaxis), 5));
            double dotYZ = Math.Abs(Math.Round(Vector3D.Dot(newYaxis, newZaxis), 5));
            double dotZX = Math.Abs(Math.Round(Vector3D.Dot(newZaxis, newXaxis), 5));
            if(dotXY+dotYZ+dotZX!=0)
            {
                if (dotYZ==0) 
                {
                    newXaxis = Vector3D.Cross(newYaxis, newZaxis);
                }
                else if(dotXY==0)
                {
                    newZaxis = Vector3D.Cross(newXaxis, newYaxis);
                }
                else if(dotZX==0)
                {
                    newYaxis = Vector3D.Cross(newZaxis, newXaxis);
                }
            }
            Vector3D orthXAxis = new Vector3D(1, 0, 0);
            Vector3D orthYAxis = new Vector3D(0, 1, 0);
            Vector3D orthZAxis = new Vector3D(0, 0, 1);

            X_Axis_01 = new[] 
            {   Vector3D.Dot(newXaxis, orthXAxis),
                Vector3D.Dot(newXaxis, orthYAxis),
                Vector3D.Dot(newXaxis, orthZAxis) };
            Y_Axis_01 = new[] { Vector3D.Dot(newYaxis, orthXAxis),
                                Vector3D.Dot(newYaxis, orthYAxis),
                                Vector3D.Dot(newYaxis, orthZAxis) };
            Z_Axis_01 = new[] { Vector3D.Dot(newZaxis, orthXAxis),
                                Vector3D.Dot(newZaxis, orthYAxis),
                                Vector3D.Dot(newZaxis, orthZAxis) };
            // The axes form the columns here, and transposing puts them in the rows of R.
            double [,] tempMat = new double[,] {{X_Axis_01[0],Y_Axis_01[0],Z_Axis_01[0]},
                                                {X_Axis_01[1],Y_Axis_01[1],Z_Axis_01[1]},
                                                {X_Axis_01[2],Y_Axis_01[2],Z_Axis_01[2]}};

            RotationMatrix_1_0 =Matrix.Transpose(tempMat);
            // Recomputes both matrices from the new R and the current translation, so a
            // translation set earlier is kept.
            UpdateHomogenousMatrix();
        }
        /// <summary>
        /// Updates only the last columns: t in HomogeneousMatrix_1_0 and −Rᵀt in
        /// HomogeneousMatrix_0_1, using the current R. Example: with R the identity and t = (1, 2,
        /// 3), the inverse column is (−1, −2, −3). After this call, Origin_01 and
        /// TranslationVector_1_0 are one array.
        /// </summary>
        public void SetTranslationVector(double x,double y,double z)
        {
            TranslationVector_1_0 = new[] { x, y, z };
            Origin_01 = TranslationVector_1_0;
            int i = 0;
            double[] tempVector=Matrix.Multiply3x(Matrix.Transpose(RotationMatrix_1_0), TranslationVector_1_0);
            foreach (double d in TranslationVector_1_0)
            {
                HomogeneousMatrix_1_0[i, 3] = d;
                HomogeneousMatrix_0_1[i, 3] = -tempVector[i];
                i++;
            }
        }
        protected void UpdateHomogenousMatrix()
        {
            double[,] temp =Matrix.Transpose(RotationMatrix_1_0);
            for (int i = 0; i < 3; i++)
            {
                for (int j=0;j<3; j++)
                {
                    HomogeneousMatrix_1_0[i, j] = RotationMatrix_1_0[i, j];
                    HomogeneousMatrix_0_1[i, j] = temp[i, j];
                }
            }
            int k = 0;
            double[] tempVector = Matrix.Multiply3x(temp, TranslationVector_1_0);
            foreach (double d in TranslationVector_1_0)
            {
                HomogeneousMatrix_1_0[k, 3] = d;
                HomogeneousMatrix_0_1[k, 3] = -tempVector[k];
                k++;
            }
        }
        /// <summary>
        /// Multiplies by Rᵀ, which turns components along this frame's axes into base components
        /// and undoes GetVectorCoordinatesInThisFrame. Example: with X axis (0, 1, 0), the local
        /// vector (1, 0, 0) maps to base (0, 1, 0).
        /// </summary>
        public double[] GetVectorCoordinatesInBaseFrame(double[] vector)
        {
            double[] aux =Matrix.Multiply3x(Matrix.Transpose(RotationMatrix_1_0), vector);
            return new double[] { aux[0], aux[1], aux[2] };
        }
        /// <summary>
        /// Uses HomogeneousMatrix_0_1, which holds Rᵀ with −Rᵀt in the last column, so the
        /// translation is subtracted before rotating.
        /// </summary>
        public double[] GetPointCoordinatesInBaseFrame(double[] point)
        {
            double[] aux = new double[] { point[0], point[1], point[2], 1 };
            double[] coord=Matrix.Multiply4x(HomogeneousMatrix_0_1, aux);
            return new double[] { coord[0], coord[1], coord[2] };
        }
        public double[] GetVectorCoordinatesInThisFrame(double[] vector)
        {
            double[] aux =Matrix.Multiply3x(RotationMatrix_1_0,vector);
            return new double[] { aux[0], aux[1], aux[2] };
        }
        /// <summary>
        /// Computes R·p + t. GetPointCoordinatesInBaseFrame computes Rᵀ(p − t), and each undoes the
        /// other.
        /// </summary>
        public double[] GetPointCoordinatesInThisFrame(double[] point)
        {
            double[] aux = new double[] { point[0],point[1],point[2],1 };
            double[] coord2 = Matrix.Multiply4x(HomogeneousMatrix_1_0, aux);
            return new double[] {coord2[0], coord2[1], coord2[2] };
        }
        /// <summary>
        /// Reads a symmetric tensor in the order xx, yy, zz, yz, xz, xy, forms the full 3×3 matrix,
        /// applies R·T·Rᵀ and returns the result in the same order; other lengths give null.
        /// Example: with X axis (0, 1, 0) and Y axis (−1, 0, 0), xx = 1 becomes yy = 1.
        /// </summary>
        public double[] Get2ndOrderTensorInThisFrame(double[] tensor)
        {
            if(tensor.Length!=6)
            {
                return null;
            }
            double[] tensor_0 = (double[])tensor.Clone();

            double[,] temp = Matrix.Transpose(RotationMatrix_1_0);
            double [,] tensor_0_aux = new double[3,3];
            tensor_0_aux[0, 0] = tensor_0[0];   tensor_0_aux[1, 1] = tensor_0[1];   tensor_0_aux[2, 2] = tensor_0[2];
            tensor_0_aux[0, 1] = tensor_0[5];   tensor_0_aux[1, 0] = tensor_0[5];//xy
            tensor_0_aux[0, 2] = tensor_0[4];   tensor_0_aux[2, 0] = tensor_0[4];//xz
            tensor_0_aux[1, 2] = tensor_0[3];   tensor_0_aux[2, 1] = tensor_0[3];//yz
            double[,] tensor_1_aux = Matrix.Multiply3x3(Matrix.Multiply3x3(RotationMatrix_1_0, tensor_0_aux), temp);
            double[] tensor_1 = { tensor_1_aux[0, 0], tensor_1_aux[1, 1], tensor_1_aux[2, 2], tensor_1_aux[1, 2], tensor_1_aux[0, 2], tensor_1_aux[0, 1] };
            return tensor_1;
        }
        /// <summary>
        /// Applies Rᵀ·T·R, the inverse of Get2ndOrderTensorInThisFrame, with the same layout and
        /// the same null for lengths other than 6.
        /// </summary>
        public double[] Get2ndOrderTensorInGlobalFrame(double [] tensor)
        {
            if (tensor.Length != 6)
            {
                return null;
            }

            double[,] temp = Matrix.Transpose(RotationMatrix_1_0);
            double[,] tensor_1_aux = new double[3, 3];
            tensor_1_aux[0, 0] = tensor[0]; tensor_1_aux[1, 1] = tensor[1]; tensor_1_aux[2, 2] = tensor[2];
            tensor_1_aux[0, 1] = tensor[5]; tensor_1_aux[1, 0] = tensor[5];//xy
            tensor_1_aux[0, 2] = tensor[4]; tensor_1_aux[2, 0] = tensor[4];//xz
            tensor_1_aux[1, 2] = tensor[3]; tensor_1_aux[2, 1] = tensor[3];//yz

            double[,] tensor_0_aux = Matrix.Multiply3x3(Matrix.Multiply3x3(temp, tensor_1_aux), RotationMatrix_1_0);
            double[] tensor_0 = { tensor_0_aux[0, 0], tensor_0_aux[1, 1], tensor_0_aux[2, 2], tensor_0_aux[1, 2], tensor_0_aux[0, 2], tensor_0_aux[0, 1] };
            return tensor_0;
        }
        /// <summary>
        /// Square root of the sum of squares of the array as given, for any length. With the
        /// 6-component layout each shear term counts once, so [1, 0, 0, 0, 0, 1] gives √2, where
        /// the full 3×3 matrix would give √3.
        /// </summary>
        public double GetTensorScale(double[] tensor)
        {
            double result = 0;
            foreach(double d in tensor)
            {
                result += d * d;
            }
            return Math.Sqrt(result);
        }
        /// <summary>
        /// Copies HomogeneousMatrix_0_1 and puts t in its last column, giving [Rᵀ | t]. This maps a
        /// point given along this frame's axes to base coordinates as Rᵀp + t.
        /// </summary>
        public Transformation GetArrowtoAxisTransformation()
        {
            double[,] T = (double[,])HomogeneousMatrix_0_1.Clone();
            int count = 0;
            foreach (var i in TranslationVector_1_0)
            {
                T[count, 3] = i;
                count++;
            }
            return new Transformation(T);
        }
        /// <summary>
        /// Writes 16 + 16 + 9 + 3 + 3 + 3 + 3 = 53 doubles. Origin_01 is not written; the reader
        /// copies it from the translation.
        /// </summary>
        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            int i = 0;
            int j = 0;
            for (i = 0; i < 4; i++) {
                for (j = 0; j < 4; j++) {
                    shObject.Write(HomogeneousMatrix_0_1[i, j]);
                }
            }
            for (i = 0; i < 4; i++) {
                for (j = 0; j < 4; j++) {
                    shObject.Write(HomogeneousMatrix_1_0[i, j]);
                }
            }
            for (i = 0; i < 3; i++) {
                for (j = 0; j < 3; j++) {
                    shObject.Write(RotationMatrix_1_0[i, j]);
                }
            }
            foreach (var d in TranslationVector_1_0) {
                shObject.Write(d);
            }
            foreach (var d in X_Axis_01) {
                shObject.Write(d);
            }
            foreach (var d in Y_Axis_01) {
                shObject.Write(d);
            }
            foreach (var d in Z_Axis_01) {
                shObject.Write(d);
            }
            return shObject;
        }
        /// <summary>
        /// Reads the 53 doubles in written order into the existing arrays. The matrices are taken
        /// as stored and are not recomputed from the axes.
        /// </summary>
        public void FromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            int i = 0;
            int j = 0;
            for (i = 0; i < 4; i++) {
                for (j = 0; j < 4; j++) {
                    HomogeneousMatrix_0_1[i, j] = shObject.ReadDouble();
                }
            }
            for (i = 0; i < 4; i++) {
                for (j = 0; j < 4; j++) {
                    HomogeneousMatrix_1_0[i, j] = shObject.ReadDouble();
                }
            }
            for (i = 0; i < 3; i++) {
                for (j = 0; j < 3; j++) {
                    RotationMatrix_1_0[i, j] = shObject.ReadDouble();
                }
            }
            for (i = 0; i < TranslationVector_1_0.Length; i++) {
                TranslationVector_1_0[i] = shObject.ReadDouble();
                Origin_01[i] = TranslationVector_1_0[i];
            }
            for (i = 0; i < X_Axis_01.Length; i++) {
                X_Axis_01[i] = shObject.ReadDouble();
            }
            for (i = 0; i < Y_Axis_01.Length; i++) {
                Y_Axis_01[i] = shObject.ReadDouble();
            }
            for (i = 0; i < Z_Axis_01.Length; i++) {
                Z_Axis_01[i] = shObject.ReadDouble();
            }
        }
    }
}
