/*
 * Declares yes-or-no checks on whether a block model view may be removed after a project change.
 */
using System.Collections.Generic;

namespace BlockModel
{
    public interface IBlockModelViewRemovable
    {
        bool IsRemovableOnPropertyAssignmentChanged(
            LORRAVIA.ICAD3DProject proj, LORRAVIA.PropertyData newProp, LORRAVIA.PropertyData oldProp);
        /// <summary>
        /// Besides the bool, this check hands back a list of unused properties through its out
        /// parameter.
        /// </summary>
        bool IsRemovableOnNodeDeleted(LORRAVIA.IStagedProject proj, LORRAVIA.GeometryNode node,
            out IList<LORRAVIA.PropertyData> unusedProperties);
        bool IsRemovableOnMaterialPropertyChanged(LORRAVIA.ICAD3DProject proj,
            LORRAVIA.PropertyData newProp, LORRAVIA.PropertyData oldProp);
    }
}
