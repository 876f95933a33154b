using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// An interface with methods and members related to PFP elements. The interface is
    /// meant to handle non-standard nodal structures. Ports to non-standard nodal structures are
    /// an additional complication to deal with in future, however.
    /// </summary>
    public interface IPFPElement : ISupportElement, IStagedElement, IElement, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// PFP element identified by pID, with connected element IDs and node positions.
        /// </summary>
        int pID { get; }
        List<int> e_cxn { get; }
        List<Point3D> nodes { get; }
    }
}
