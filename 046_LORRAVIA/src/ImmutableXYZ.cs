using LORRAVIA.Vector.XYZ;

namespace LORRAVIA;

/// <summary>
/// IVecXYZ that just holds the data.
/// </summary>
public class ImmutableXYZ<T> : IVecXYZ<T>
{
    /// <summary>
    /// All three values are fixed here; there are no setters.
    /// </summary>
    public ImmutableXYZ(T x, T y, T z)
    {
        this.X = x;
        this.Y = y;
        this.Z = z;
    }

    public T X { get; }

    public T Y { get; }

    public T Z { get; }
}
