/*
 * Declares yes-or-no checks on whether a block model view may be created when a given project
 * event occurs.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace BlockModel
{
    public interface IBlockModelViewCreatable
    {
        bool IsCreatableOnPropertyAssignmentChanged(ICAD3DProject proj, LORRAVIA.PropertyData newProp, LORRAVIA.PropertyData oldProp);
        /// <summary>
        /// Besides the bool, this check hands back discrete function properties through its out
        /// list.
        /// </summary>
        bool IsCreatableOnGeometryNodesCreated(IStagedProject proj, IEnumerable<GeometryNode> nodes,
            out IList<PropertyData> discreteFunctionProperties);
        bool IsCreatableOnMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp,
            PropertyData oldProp);
        bool IsCreatableOnBlockModelDatabaseAvailable(IStagedProject proj);
    }
}
