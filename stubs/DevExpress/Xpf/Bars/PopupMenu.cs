// Stand-in for DevExpress.Xpf.Bars.PopupMenu (outside library not served by any registry):
// a WPF popup listing bar items or links to them (its Items, or ItemLinksSource when set); it
// closes when one of them is clicked or the user clicks elsewhere.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Bars
{
    [ContentProperty(nameof(Items))]
    public class PopupMenu : Popup
    {
        public static readonly DependencyProperty ItemLinksSourceProperty = DependencyProperty.Register(
            nameof(ItemLinksSource), typeof(IEnumerable), typeof(PopupMenu),
            new PropertyMetadata(null, (d, e) => ((PopupMenu)d).ShowItems()));

        private readonly BarItemsControl _list = new BarItemsControl();

        public PopupMenu()
        {
            Items = new ObservableCollection<object>();
            StaysOpen = false;
            Child = new Border
            {
                Background = SystemColors.MenuBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = _list
            };
            ShowItems();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => IsOpen = false));
            Opened += (s, e) => PopupMenuManager.Opened(this);
            Closed += (s, e) => PopupMenuManager.Closed(this);
        }

        public ObservableCollection<object> Items { get; }

        public IEnumerable ItemLinksSource
        {
            get { return (IEnumerable)GetValue(ItemLinksSourceProperty); }
            set { SetValue(ItemLinksSourceProperty, value); }
        }

        /// <summary>Opens the menu at the mouse, over the element.</summary>
        public void ShowPopup(UIElement control)
        {
            PlacementTarget = control;
            Placement = PlacementMode.MousePoint;
            IsOpen = true;
        }

        private void ShowItems()
        {
            _list.ItemsSource = ItemLinksSource ?? Items;
        }
    }
}
