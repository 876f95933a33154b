/*
 * Declares whether a block model view updates on a material property change.
 */
namespace BlockModel
{
    public interface IBlockModelViewUpdatable
    {
        bool IsUpdatableOnMaterialPropertyChanged(
            LORRAVIA.ICAD3DProject proj, LORRAVIA.PropertyData newProp, LORRAVIA.PropertyData oldProp);
    }
}
