namespace LORRAVIAInterpolation
{
    /// <summary>
    /// The plane in which a 2D point set lies: its first coordinate runs along X (XZ) or Y (YZ)
    /// against elevation Z, or its points are X, Y locations carrying the values (XY_VALUES).
    /// </summary>
    public enum Plane2DType
    {
        XZ,
        YZ,
        XY_VALUES
    }
}
