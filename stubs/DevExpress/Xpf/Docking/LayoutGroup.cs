// Stand-in for DevExpress.Xpf.Docking.LayoutGroup (outside library not served by any registry):
// a group of layout items shown side by side (Orientation Horizontal) or one under the other,
// each taking an equal share of the room.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace DevExpress.Xpf.Docking
{
    [ContentProperty(nameof(Items))]
    public class LayoutGroup : BaseLayoutItem
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).ArrangeItems()));

        private readonly UniformGrid _panel = new UniformGrid();

        public LayoutGroup()
        {
            Items = new BaseLayoutItemCollection();
            Items.CollectionChanged += OnItemsChanged;
            Content = _panel;
            ArrangeItems();
        }

        public BaseLayoutItemCollection Items { get; }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (BaseLayoutItem item in e.OldItems)
                    item.Group = null;
            }
            foreach (var item in Items)
                item.Group = this;
            ArrangeItems();
        }

        /// <summary>Shows the items; called whenever they or the orientation change.</summary>
        protected virtual void ArrangeItems()
        {
            _panel.Children.Clear();
            foreach (var item in Items)
            {
                (VisualTreeHelperParent(item) as Panel)?.Children.Remove(item);
                _panel.Children.Add(item);
            }
            _panel.Rows = Orientation == Orientation.Horizontal ? 1 : 0;
            _panel.Columns = Orientation == Orientation.Horizontal ? 0 : 1;
        }

        private static DependencyObject VisualTreeHelperParent(UIElement item)
        {
            return System.Windows.Media.VisualTreeHelper.GetParent(item);
        }
    }
}
