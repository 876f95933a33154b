// Stand-in for DevExpress.Xpf.Bars.BarSubItem (outside library not served by any registry):
// an item that opens a popup menu of its Items and Links when clicked (or through
// ShowPopupCommand).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Bars
{
    [ContentProperty(nameof(Items))]
    public class BarSubItem : BarItem
    {
        public static readonly RoutedCommand ShowPopupCommand = new RoutedCommand(nameof(ShowPopupCommand), typeof(BarSubItem));

        static BarSubItem()
        {
            CommandManager.RegisterClassCommandBinding(typeof(BarSubItem),
                new CommandBinding(ShowPopupCommand, (s, e) => ((BarSubItem)s).ShowPopup()));
        }

        public BarSubItem()
        {
            Items = new ObservableCollection<BarItem>();
            Links = new ObservableCollection<BarItemLink>();
            Items.CollectionChanged += OnChildrenChanged;
            Links.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<BarItem> Items { get; }

        public ObservableCollection<BarItemLink> Links { get; }

        protected override void OnItemClick(BarItemLink link)
        {
            base.OnItemClick(link);
            if (Command == null)
                ShowPopup();
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var child in e.NewItems)
                    Adopt(child);
            }
        }

        private void ShowPopup()
        {
            var menu = new PopupMenu
            {
                ItemLinksSource = Items.Cast<object>().Concat(Links).ToList(),
                PlacementTarget = ClickedControl,
                Placement = PlacementMode.Bottom
            };
            menu.IsOpen = true;
        }
    }
}
