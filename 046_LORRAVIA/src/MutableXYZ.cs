using LORRAVIA.Vector.XYZ;

namespace LORRAVIA
{
    /// <summary>
    /// Plain holder whose three components can be reassigned after construction; T is
    /// unconstrained, so no arithmetic is offered here.
    /// </summary>
    public class MutableXYZ<T> : IMutableVecXYZ<T>
    {
        /// <summary>
        ///  X coord
        /// </summary>
        public T X { get; set; }

        /// <summary>
        ///  Y coord
        /// </summary>
        public T Y { get; set; }

        /// <summary>
        ///  Z coord
        /// </summary>
        public T Z { get; set; }

        public MutableXYZ(T x, T y, T z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
