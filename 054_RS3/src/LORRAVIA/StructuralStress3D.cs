namespace LORRAVIA
{
    /// <summary>
    /// The resultants at a node of a structural (liner) element: a symmetric force tensor and a
    /// symmetric moment tensor, each kept as six Voigt components in the order xx, yy, zz, yz, xz,
    /// xy, the order DefinedCoordinates rotates second order tensors in.
    /// </summary>
    public class StructuralStress3D
    {
        private double[] _stress = new double[6];
        private double[] _tensor2 = new double[6];

        /// <summary>
        /// The six force components followed by the six moment components.
        /// </summary>
        public StructuralStress3D(double fxx, double fyy, double fzz, double fyz, double fxz, double fxy,
                                  double mxx, double myy, double mzz, double myz, double mxz, double mxy)
        {
            _stress = new double[] { fxx, fyy, fzz, fyz, fxz, fxy };
            _tensor2 = new double[] { mxx, myy, mzz, myz, mxz, mxy };
        }

        /// <summary>
        /// The force tensor as its six Voigt components (the three-dimensional form).
        /// </summary>
        public double[] GetStressVoigt(int dimension)
        {
            return (double[])_stress.Clone();
        }

        /// <summary>
        /// Replaces the force tensor with six Voigt components.
        /// </summary>
        public void SetStress(double[] voigt)
        {
            _stress = (double[])voigt.Clone();
        }

        /// <summary>
        /// The moment tensor as six Voigt components.
        /// </summary>
        public double[] GetTensor2()
        {
            return (double[])_tensor2.Clone();
        }

        /// <summary>
        /// Replaces the moment tensor with six Voigt components.
        /// </summary>
        public void SetTensor2(double[] voigt)
        {
            _tensor2 = (double[])voigt.Clone();
        }

        /// <summary>
        /// One Voigt component (0 to 5) of the force tensor.
        /// </summary>
        public double voigtComponent(int index)
        {
            return _stress[index];
        }

        /// <summary>
        /// One Voigt component (0 to 5) of the moment tensor.
        /// </summary>
        public double voigtMomentComponent(int index)
        {
            return _tensor2[index];
        }
    }
}
