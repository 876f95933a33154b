namespace LORRAVIA
{
    /// <summary>
    /// Marks a geometry node whose geometry is left out when the viewed geometry is exported.
    /// </summary>
    public interface INotExportableGeometryNode
    {
    }
}
