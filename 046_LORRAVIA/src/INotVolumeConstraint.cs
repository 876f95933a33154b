namespace LORRAVIA
{
    /// <summary>
    /// Marks a geometry node whose surfaces do not constrain the division of volumes; triangles
    /// coloured only by such nodes are removed before volumes are divided.
    /// </summary>
    public interface INotVolumeConstraint
    {
    }
}
