// Stand-in for DevExpress.Xpf.Bars.BarManager (outside library not served by any registry):
// shows its Bars one under the other and holds the items they link to; the attached
// DXContextMenu opens a PopupMenu on a right click of the element it is set on.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Bars
{
    [ContentProperty(nameof(Items))]
    public class BarManager : Control
    {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached(
            "DXContextMenu", typeof(PopupMenu), typeof(BarManager),
            new PropertyMetadata(null, OnDXContextMenuChanged));

        static BarManager()
        {
            TemplateProperty.OverrideMetadata(typeof(BarManager), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><ItemsControl Focusable='False' " +
                "ItemsSource='{Binding Bars, RelativeSource={RelativeSource TemplatedParent}}'/></ControlTemplate>")));
        }

        public BarManager()
        {
            Bars = new ObservableCollection<Bar>();
            Items = new ObservableCollection<BarItem>();
            Bars.CollectionChanged += OnChildrenChanged;
            Items.CollectionChanged += OnChildrenChanged;
        }

        /// <summary>Bars and items are children of the manager, so their bindings see its DataContext and names.</summary>
        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var child in e.OldItems)
                    RemoveLogicalChild(child);
            }
            if (e.NewItems != null)
            {
                foreach (var child in e.NewItems)
                    AddLogicalChild(child);
            }
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return Bars.Cast<object>().Concat(Items).ToList().GetEnumerator(); }
        }

        public ObservableCollection<Bar> Bars { get; }

        public ObservableCollection<BarItem> Items { get; }

        /// <summary>The user may not rearrange the bars here, so this only keeps the caller's choice.</summary>
        public bool AllowCustomization { get; set; }

        public static PopupMenu GetDXContextMenu(DependencyObject element)
        {
            return (PopupMenu)element.GetValue(DXContextMenuProperty);
        }

        public static void SetDXContextMenu(DependencyObject element, PopupMenu value)
        {
            element.SetValue(DXContextMenuProperty, value);
        }

        private static void OnDXContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            element.RemoveHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(OpenContextMenu));
            if (e.NewValue != null)
                element.AddHandler(UIElement.MouseRightButtonUpEvent, new MouseButtonEventHandler(OpenContextMenu), true);
        }

        private static void OpenContextMenu(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            var menu = GetDXContextMenu(element);
            if (menu == null)
                return;
            menu.PlacementTarget = element;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
            e.Handled = true;
        }
    }
}
