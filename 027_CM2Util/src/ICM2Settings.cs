namespace CM2Util
{
    /// <summary>
    /// The settings of one of the CM2 meshing steps (intersect, remesh, volume mesh); the common
    /// checks refuse a run without them.
    /// </summary>
    public interface ICM2Settings
    {
    }
}
