/*
 * Supplies geometry for contour-plane imprinting and UIDs treated as excavations.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IContourPlaneGraph
    {
        IEnumerable<GeometryNode> GetGeometryForContourPlaneImprint();
        IEnumerable<string> GetUIDsToTreatAsExcavations();
    }
}
