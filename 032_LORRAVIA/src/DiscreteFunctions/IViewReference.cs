using System.Collections.Generic;

namespace LORRAVIA.DiscreteFunctions
{
    /// <summary>
    /// Enable object to generate model-views when nodes are created.
    /// </summary>
    public interface IViewCreatable
    {
        /// <summary>
        /// The old and new property data let the check compare the assignment before and after the
        /// change.
        /// </summary>
        bool IsCreatableOnPropertyAssignmentChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);

        /// <summary>
        /// On true, discreteFunctionMProperties lists the properties that need views; the out list
        /// has to be assigned on a false return too.
        /// </summary>
        bool IsCreatableOnGeometryNodesCreated(IStagedProject proj, IEnumerable<GeometryNode> nodes,
            out IList<PropertyData> discreteFunctionMProperties);

        /// <summary>
        /// Same check as above, made when a material definition changes instead of an assignment.
        /// </summary>
        bool IsCreatableOnMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp,
            PropertyData oldProp);
    }

    /// <summary>
    /// Enable object to remove model-views when nodes are deleted.
    /// </summary>
    public interface IViewRemovable
    {
        /// <summary>
        /// Check if this discrete function shall be removed when a property of the project has changed.<br />
        /// 
        /// This allows us to start one view per applied discrete function at the beginning of the project model operations.
        /// </summary>
        bool IsRemovableOnPropertyAssignmentChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);
        
        /// <summary>
        /// Supported on Project Deletion.<br />
        ///
        /// It is still guarantee that BEFORE the first stage of the project the discrete function will<br />
        /// be completely eliminated.<br />
        /// 
        /// The removal may only be carried out after the minimum number of views <br />
        /// that are required to support all discrete function properties are present, <br />
        /// even during project deletion, at which time the check for removal are skipped.<br />
        /// 
        /// This allows us to automatically remove all discrete function views when any and all of the previously created nodes <br />
        /// have been removed.<br />
        /// 
        /// 
        /// Return false on this entry when the ordinary means for view removal does not even use this method.
        /// 
        /// </summary>
        bool IsRemovableOnNodeDeleted(IStagedProject proj, GeometryNode node,out IList<PropertyData> unusedProperties);

        /// <summary>
        /// Removal counterpart of IsCreatableOnMaterialDefinitionChanged.
        /// </summary>
        bool IsRemovableOnMaterialPropertyChanged(ICAD3DProject proj, PropertyData newProp,PropertyData oldProp);
    }

    /// <summary>
    /// Finds a discrete function either by the property that uses it or by its id.
    /// </summary>
    public interface IFunctionInquirer
    {
        /// <summary>
        /// Needs the staged project, while the lookup by id needs only the CAD project.
        /// </summary>
        DiscreteFunctionStrengthFunction InquiryDiscreteFunctionByProperty(IStagedProject proj, PropertyData prop);
        DiscreteFunctionStrengthFunction InquiryDiscreteFunctionByID(ICAD3DProject proj, string func_id);
    }
}
