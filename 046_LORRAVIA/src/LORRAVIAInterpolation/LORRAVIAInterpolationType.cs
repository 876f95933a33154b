namespace LORRAVIAInterpolation
{
    /// <summary>
    /// The interpolation methods of the interpolation library (pore water pressure point sets and
    /// discrete functions). HYBRID is the default choice of the point sets.
    /// </summary>
    public enum LORRAVIAInterpolationType
    {
        HYBRID,
        THIN_PLATE_SPLINE,
        LOCAL_THIN_PLATE_SPLINE,
        MODIFIED,
        KRIGING,
        INVERSE_DISTANCE_TO_POWER,
        MULTI_QUADRATIC,
        GAUSSIAN
    }
}
