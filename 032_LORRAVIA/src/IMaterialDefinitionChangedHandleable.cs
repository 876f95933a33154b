/*
 * Reacts to material definition changes, receiving the project and the new and old properties.
 */
namespace LORRAVIA
{
    public interface IMaterialDefinitionChangedHandleable
    {
        void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);
    }
}
