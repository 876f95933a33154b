/*
 * Exports contour polygons grouped by integer key and gives the contour node's name.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IExportableContourSurface
    {
        IEnumerable<IReadOnlyDictionary<int, List<ContourPolygon>>> exportContourPolygons();
        string getContourNodeName();
    }
}
