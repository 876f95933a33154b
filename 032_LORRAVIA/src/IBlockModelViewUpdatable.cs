namespace LORRAVIA
{
    /// <summary>
    /// Implemented by types that decide whether an existing block model view must be refreshed.
    /// </summary>
    public interface IBlockModelViewUpdatable
    {
        // if a previous created blockmodel view contains the
        // old property that is now updated, the bmv needs to be updated
        bool IsUpdatableOnMaterialPropertyChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp);
    }
}
