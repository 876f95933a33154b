using System.Collections.Generic;
using devDept.Geometry;
using devDept.Serialization;
using System.Linq;

namespace LORRAVIA
{
    /**
     An interface with methods and members related to lining elements 
     It inherits from IJointElement, IStagedElement
    */
    public interface ILiningElement : IJointElement, IStagedElement, IElement, ISupportElement, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Lining elements carry a layer, a normal and three node-ID lists: all, unjointed and
        /// internal.
        /// </summary>
        int layer { get; }
        Vector3D normal { get; }
        List<int> nIDs { get; set; }
        List<int> nIDs_unjointed { get;  }
        List<int> nIDs_internal { get;  }
        int eID_cxn { get; }

        bool IsComplete();

        /// <summary>
        /// Replaces the internal node IDs with the given list.
        /// </summary>
        void OverrideNIDsInternal(List<int> nids);
    }
}
