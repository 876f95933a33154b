/*
 * Contract for a 3D main window that exposes its menu item list.
 */
namespace LORRAVIA
{
    public interface IMainWindow3D
    {
        MenuItemModelList MenuItemList { get; }
    }
}
