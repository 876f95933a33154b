namespace EvviVik
{
    /// <summary>
    /// A data point of an interpolation in space: its location and the value to interpolate.
    /// </summary>
    public class InterpolationPoint3DData
    {
        public InterpolationPoint3DData(double x, double y, double z, double commonVal)
        {
            X = x;
            Y = y;
            Z = z;
            CommonVal = commonVal;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        /// <summary>
        /// The value at the point.
        /// </summary>
        public double CommonVal { get; }
    }
}
