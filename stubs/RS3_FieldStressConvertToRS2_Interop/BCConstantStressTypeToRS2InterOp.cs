// Stand-in for RS3_FieldStressConvertToRS2_Interop.BCConstantStressTypeToRS2InterOp (native
// converter of a 3D constant field stress to a 2D section, not in this source). The native library
// is not here, so nothing is converted and GetRS2 reports the section as not lined up.
namespace RS3_FieldStressConvertToRS2_Interop
{
    public class BCConstantStressTypeToRS2InterOp
    {
        /// <summary>
        /// The section frame, passed column by column.
        /// </summary>
        public void SetRS2PlaneOrientationMatrix(double m00, double m10, double m20,
                                                 double m01, double m11, double m21,
                                                 double m02, double m12, double m22)
        {
        }

        public void SetRS3Stresses(double sigma1, double sigma2, double sigma3)
        {
        }

        public void SetRS3StressUnitVectors(double sigma1X, double sigma1Y, double sigma1Z,
                                            double sigma3X, double sigma3Y, double sigma3Z)
        {
        }

        /// <summary>
        /// Stand-in: the values are left as passed and false (not lined up) is returned.
        /// </summary>
        public bool GetRS2(ref double sigma1, ref double sigma3, ref double sigmaZ, ref double angle)
        {
            return false;
        }
    }
}
