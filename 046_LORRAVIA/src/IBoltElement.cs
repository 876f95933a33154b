/*
 * Bolt element contract combining support, staging and serialization interfaces with its ids,
 * connections and node points.
 */
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Serialization;

namespace LORRAVIA
{
    public interface IBoltElement : ISupportElement, IStagedElement, IElement, ISerialHierarchicalConvertible
    {
        int bID { get; }
        int eID { get; set; }
        List<int> e_cxn { get; }
        List<Point3D> nodes { get; }
    }
}
