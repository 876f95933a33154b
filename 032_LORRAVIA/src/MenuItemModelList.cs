using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// The items of a menu. Replacing an item (even by itself) raises a collection change, which
    /// makes the menu rebuild.
    /// </summary>
    public class MenuItemModelList : ObservableCollection<MenuItemModel>
    {
    }
}
