/*
 * Callback that receives a GeometryViewModel when it is reported as non-selectable.
 */
namespace LORRAVIA
{
    public interface ISubEntityNonSelectableNotifiable
    {
        void OnNotifyNonSelectable(GeometryViewModel vm);
    }
}
