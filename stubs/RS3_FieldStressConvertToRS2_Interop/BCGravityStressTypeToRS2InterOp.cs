// Stand-in for RS3_FieldStressConvertToRS2_Interop.BCGravityStressTypeToRS2InterOp (native
// converter of a 3D gravity field stress to a 2D section, not in this source). The native library
// is not here, so nothing is converted and GetRS2 reports the section as not lined up.
namespace RS3_FieldStressConvertToRS2_Interop
{
    public class BCGravityStressTypeToRS2InterOp
    {
        /// <summary>
        /// The section frame, passed column by column.
        /// </summary>
        public void SetRS2PlaneOrientationMatrix(double m00, double m10, double m20,
                                                 double m01, double m11, double m21,
                                                 double m02, double m12, double m22)
        {
        }

        public void SetRS3Stresses(bool k0Condition, double sigmaH1K1, double sigmaH2K2, double sigmaH1LockedIn, double sigmaH2LockedIn,
                                   bool useNonlinearVariableStressRatio, double sigmaH1K1a, double sigmaH1K1b, double sigmaH1K1c,
                                   double sigmaH2K2a, double sigmaH2K2b, double sigmaH2K2c)
        {
        }

        public void SetRS3StressUnitVectors(double sigmaH1X, double sigmaH1Y, double sigmaH1Z,
                                            double verticalX, double verticalY, double verticalZ)
        {
        }

        /// <summary>
        /// Stand-in: the values are left as passed and false (not lined up) is returned.
        /// </summary>
        public bool GetRS2(ref double sigmaH1, ref double sigmaH2, ref double sigmaH1LockedIn, ref double sigmaH2LockedIn,
                           ref double sigmaH1K1a, ref double sigmaH1K1b, ref double sigmaH1K1c,
                           ref double sigmaH2K2a, ref double sigmaH2K2b, ref double sigmaH2K2c)
        {
            return false;
        }
    }
}
