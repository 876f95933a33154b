// Stand-in for DevExpress.Xpf.LayoutControl.LayoutGroup (outside library not served by any
// registry): lays its children out in a row (Orientation Horizontal) or a column; with View
// GroupBox they sit in a group box under Header, and a collapsible group hides them while
// IsCollapsed is true (raising Collapsed and Expanded as it changes).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Builds its own template in code: the children sit in a StackPanel with the group's
    /// Orientation, wrapped in a GroupBox when View is GroupBox, and any change to Orientation,
    /// View, IsCollapsible, Header or IsCollapsed rebuilds the whole template. A collapsible group
    /// box gets a ToggleButton header whose Click sets IsCollapsed. IsCollapsed hides the items
    /// only while IsCollapsible is true, and each change raises Collapsed or Expanded; a group with
    /// View Group shows no header at all.
    /// </summary>
    public class LayoutGroup : HeaderedItemsControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).Rebuild()));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View), typeof(LayoutGroupView), typeof(LayoutGroup),
            new PropertyMetadata(LayoutGroupView.Group, (d, e) => ((LayoutGroup)d).Rebuild()));

        public static readonly DependencyProperty IsCollapsibleProperty = DependencyProperty.Register(
            nameof(IsCollapsible), typeof(bool), typeof(LayoutGroup),
            new PropertyMetadata(false, (d, e) => ((LayoutGroup)d).Rebuild()));

        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register(
            nameof(IsCollapsed), typeof(bool), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((LayoutGroup)d).OnIsCollapsedChanged()));

        static LayoutGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutGroup), new FrameworkPropertyMetadata(typeof(HeaderedItemsControl)));
        }

        public LayoutGroup()
        {
            Rebuild();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public LayoutGroupView View
        {
            get { return (LayoutGroupView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public bool IsCollapsible
        {
            get { return (bool)GetValue(IsCollapsibleProperty); }
            set { SetValue(IsCollapsibleProperty, value); }
        }

        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        public event EventHandler Collapsed;

        public event EventHandler Expanded;

        /// <summary>The panel the children are laid out in.</summary>
        protected virtual FrameworkElementFactory CreatePanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation);
            return panel;
        }

        private void Rebuild()
        {
            ItemsPanel = new ItemsPanelTemplate(CreatePanel());
            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            items.SetValue(VisibilityProperty, IsCollapsible && IsCollapsed ? Visibility.Collapsed : Visibility.Visible);
            FrameworkElementFactory root = items;
            if (View == LayoutGroupView.GroupBox)
            {
                root = new FrameworkElementFactory(typeof(GroupBox));
                root.SetValue(HeaderedContentControl.HeaderProperty, IsCollapsible ? MakeToggle() : Header);
                root.AppendChild(items);
            }
            Template = new ControlTemplate(typeof(LayoutGroup)) { VisualTree = root };
        }

        private ToggleButton MakeToggle()
        {
            var toggle = new ToggleButton { Content = Header, IsChecked = !IsCollapsed };
            toggle.Click += (s, e) => IsCollapsed = toggle.IsChecked != true;
            return toggle;
        }

        protected override void OnHeaderChanged(object oldHeader, object newHeader)
        {
            base.OnHeaderChanged(oldHeader, newHeader);
            Rebuild();
        }

        private void OnIsCollapsedChanged()
        {
            Rebuild();
            if (IsCollapsed)
                Collapsed?.Invoke(this, EventArgs.Empty);
            else
                Expanded?.Invoke(this, EventArgs.Empty);
        }
    }
}
