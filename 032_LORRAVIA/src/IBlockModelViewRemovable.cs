using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// trigger includes
    /// - materialPropertyChanged
    /// - deleted node
    /// </summary>
    public interface IBlockModelViewRemovable
    {
        /// <summary>
        /// Decides whether changing a node's property assignment from oldProp to newProp means the
        /// block model view should be removed.
        /// </summary>
        bool IsRemovableOnPropertyAssignmentChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);
        /// <summary>
        /// e.g Node deleted. Detect whether the blockmodelview exists no more, or all material functions 
        /// exists no more.
        /// </summary>
        bool IsRemovableOnNodeDeleted(IStagedProject proj, GeometryNode node, out IList<PropertyData> unusedProperties);
        /// <summary>
        /// Decides removal when the material property definition itself changes from oldProp to
        /// newProp.
        /// </summary>
        bool IsRemovableOnMaterialPropertyChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);
    }
}
