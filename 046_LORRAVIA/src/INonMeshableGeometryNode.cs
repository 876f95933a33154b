namespace LORRAVIA
{
    /// <summary>
    /// Marks a geometry node that is shown but never meshed (previews, structural element lines).
    /// </summary>
    public interface INonMeshableGeometryNode
    {
    }
}
