using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Find whether the events with given node (Trigger) causes the creating of
    /// a new block model view. Currently what trigger it means are
    /// 1. Add New Node (default)
    /// 2. Material Property Changed
    /// </summary>
    public interface IBlockModelViewCreatable
    {
        /// <returns>trigger whether it is (Trigger::) material property changed</returns>
        bool IsCreatableOnPropertyAssignmentChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);

        /// <returns>trigger whether it is (Trigger::) Add New Node</returns>
        bool IsCreatableOnGeometryNodesCreated(IStagedProject proj, IEnumerable<GeometryNode> nodes, out IList<PropertyData> discreteFunctionProperties);

        /// <summary>
        /// Here IsCreatableOnMaterialDefinitionChanged is called when users import new mesh and add some new property (material) on the previous created Node
        /// </summary>
        /// <returns>trigger whether it is (Trigger::) Import New Mesh with new property type</returns>
        bool IsCreatableOnMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);
    }
}
