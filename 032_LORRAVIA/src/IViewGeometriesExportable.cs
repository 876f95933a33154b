using System.Collections.Generic;
namespace LORRAVIA
{
    /// <summary>
    /// GeometryNode's geometry views can be opted to be exported.
    /// </summary>
    public interface IViewGeometriesExportable
    {
        /// <summary>
        /// Not all exportable types of objects can derived from this, so
        /// we must have this to accomodate some of those that cannot.
        /// </summary>
        IEnumerable<ExportableViewedGeometry> GetViewedGeometriesToExport(GeometryNodeView view);
    }
}
