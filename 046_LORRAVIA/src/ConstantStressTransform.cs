/*
 * Holds twelve settable double values for a tunnel's trend and plunge, three sigma magnitudes,
 * trend and plunge pairs for directions 1 and 3, and a vector's magnitude, trend and plunge. It
 * does no computation; callers read and write the properties directly.
 */
namespace LORRAVIA
{
    public class ConstantStressTransform
    {
        public ConstantStressTransform()
        {
            // Every property starts at double.MaxValue rather than the default zero, so a value
            // never assigned can be told apart from one set to zero.
            TunnelPlunge = double.MaxValue;
            TunnelTrend = double.MaxValue;
            Sigma1 = double.MaxValue;
            Sigma2 = double.MaxValue;
            Sigma3 = double.MaxValue;
            Trend1 = double.MaxValue;
            Plunge1 = double.MaxValue;
            Trend3 = double.MaxValue;
            Plunge3 = double.MaxValue;
            VectorMagnitude = double.MaxValue;
            VectorTrend = double.MaxValue;
            VectorPlunge = double.MaxValue;
        }

        public double TunnelTrend { get; set; }

        public double TunnelPlunge { get; set; }

        public double Sigma1 { get; set; }

        public double Sigma2 { get; set; }

        public double Sigma3 { get; set; }

        public double Trend1 { get; set; }

        public double Plunge1 { get; set; }

        public double Trend3 { get; set; }

        public double Plunge3 { get; set; }

        public double VectorMagnitude { get; set; }

        public double VectorTrend { get; set; }

        public double VectorPlunge { get; set; }
    }
}
