// Stand-in for DevExpress.Xpf.Docking.DockLayoutManager (outside library not served by any
// registry): shows its LayoutRoot with the AutoHideGroups along their sides, and floats the
// FloatGroups in windows of their own; DockController moves panels between the groups. Each item
// of ItemsSource is shown in a panel of the group its IMVVMDockingProperties.TargetName names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace DevExpress.Xpf.Docking
{
    [ContentProperty(nameof(LayoutRoot))]
    public class DockLayoutManager : ContentControl
    {
        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register(
            nameof(LayoutRoot), typeof(LayoutGroup), typeof(DockLayoutManager),
            new PropertyMetadata(null, (d, e) => ((DockLayoutManager)d).ArrangeGroups()));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(DockLayoutManager),
            new PropertyMetadata(null, (d, e) => ((DockLayoutManager)d).OnItemsSourceChanged(e.OldValue as INotifyCollectionChanged)));

        private readonly DockPanel _panel = new DockPanel();

        /// <summary>The panel made for each item of ItemsSource.</summary>
        private readonly Dictionary<object, LayoutPanel> _itemPanels = new Dictionary<object, LayoutPanel>();

        static DockLayoutManager()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockLayoutManager), new FrameworkPropertyMetadata(typeof(ContentControl)));
        }

        public DockLayoutManager()
        {
            AutoHideGroups = new ObservableCollection<AutoHideGroup>();
            AutoHideGroups.CollectionChanged += (s, e) => ArrangeGroups();
            FloatGroups = new ObservableCollection<FloatGroup>();
            FloatGroups.CollectionChanged += OnFloatGroupsChanged;
            DockController = new DockController(this);
            Content = _panel;
        }

        public LayoutGroup LayoutRoot
        {
            get { return (LayoutGroup)GetValue(LayoutRootProperty); }
            set { SetValue(LayoutRootProperty, value); }
        }

        /// <summary>The view models shown in panels, each in the group its TargetName names.</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<AutoHideGroup> AutoHideGroups { get; }

        public ObservableCollection<FloatGroup> FloatGroups { get; }

        public DockController DockController { get; }

        /// <summary>Every item of the layout: the groups and the panels they hold.</summary>
        public BaseLayoutItem[] GetItems()
        {
            var items = new List<BaseLayoutItem>();
            var roots = new List<LayoutGroup>();
            if (LayoutRoot != null)
                roots.Add(LayoutRoot);
            roots.AddRange(AutoHideGroups);
            roots.AddRange(FloatGroups);
            foreach (var root in roots)
                Collect(root, items);
            return items.ToArray();
        }

        private static void Collect(BaseLayoutItem item, List<BaseLayoutItem> items)
        {
            items.Add(item);
            if (item is LayoutGroup group)
            {
                foreach (var child in group.Items)
                    Collect(child, items);
            }
        }

        /// <summary>
        /// Writes the layout as XML: each group with its orientation and items, each item by
        /// name and caption, the floating groups with their place and size.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("Layout");
                if (LayoutRoot != null)
                    WriteItem(writer, LayoutRoot);
                foreach (var group in AutoHideGroups)
                    WriteItem(writer, group);
                foreach (var group in FloatGroups)
                    WriteItem(writer, group);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Puts the items back as SaveLayoutToStream wrote them: each named item goes into the
        /// named group it was in, in the same order, groups take their orientation again, and
        /// items that floated float again. Items the layout does not name stay where they are.
        /// </summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            var layout = XDocument.Load(stream).Root;
            if (layout == null)
                return;
            var byName = GetItems().Where(i => !string.IsNullOrEmpty(i.Name)).GroupBy(i => i.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (var group in FloatGroups.ToList())
            {
                foreach (var item in group.Items.ToList())
                    DockController.Dock(item, LayoutRoot, DockType.Fill);
            }
            foreach (var element in layout.Elements())
            {
                if (element.Name.LocalName == nameof(FloatGroup))
                    RestoreFloatGroup(element, byName);
                else
                    RestoreGroup(element, byName);
            }
        }

        private void RestoreGroup(XElement element, Dictionary<string, BaseLayoutItem> byName)
        {
            BaseLayoutItem found;
            var group = byName.TryGetValue((string)element.Attribute("Name") ?? string.Empty, out found) ? found as LayoutGroup : null;
            if (group != null && Enum.TryParse((string)element.Attribute("Orientation"), out Orientation orientation))
                group.Orientation = orientation;
            foreach (var child in element.Elements())
            {
                BaseLayoutItem item;
                if (group != null && byName.TryGetValue((string)child.Attribute("Name") ?? string.Empty, out item) && item.Group != group)
                    DockController.Dock(item, group, DockType.Fill);
                RestoreGroup(child, byName);
            }
        }

        private void RestoreFloatGroup(XElement element, Dictionary<string, BaseLayoutItem> byName)
        {
            FloatGroup group = null;
            foreach (var child in element.Elements())
            {
                BaseLayoutItem item;
                if (!byName.TryGetValue((string)child.Attribute("Name") ?? string.Empty, out item))
                    continue;
                if (group == null)
                    group = DockController.Float(item);
                else
                    DockController.Dock(item, group, DockType.Fill);
            }
            if (group == null)
                return;
            var location = (string)element.Attribute("FloatLocation");
            var size = (string)element.Attribute("FloatSize");
            if (location != null)
                group.FloatLocation = Point.Parse(location);
            if (size != null)
                group.FloatSize = Size.Parse(size);
        }

        private static void WriteItem(XmlWriter writer, BaseLayoutItem item)
        {
            writer.WriteStartElement(item.GetType().Name);
            writer.WriteAttributeString("Name", item.Name);
            if (item.Caption != null)
                writer.WriteAttributeString("Caption", item.Caption.ToString());
            if (item is AutoHideGroup autoHide)
                writer.WriteAttributeString("DockType", autoHide.DockType.ToString());
            if (item is FloatGroup floating)
            {
                writer.WriteAttributeString("FloatLocation", floating.FloatLocation.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("FloatSize", floating.FloatSize.ToString(CultureInfo.InvariantCulture));
            }
            if (item is LayoutGroup group)
            {
                writer.WriteAttributeString("Orientation", group.Orientation.ToString());
                foreach (var child in group.Items)
                    WriteItem(writer, child);
            }
            writer.WriteEndElement();
        }

        /// <summary>Hides the auto-hide panel shown over the layout; here they always stay docked.</summary>
        public void Collapse(bool animation)
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            PlaceItems();
        }

        private void OnItemsSourceChanged(INotifyCollectionChanged oldSource)
        {
            if (oldSource != null)
                oldSource.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (ItemsSource is INotifyCollectionChanged source)
                source.CollectionChanged += OnItemsSourceCollectionChanged;
            PlaceItems();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PlaceItems();
        }

        /// <summary>
        /// Drops the panels of items gone from ItemsSource, and once the layout is read (its groups
        /// named) gives each new item a panel at the end of the group its TargetName names, in the
        /// order of ItemsSource. The panel shows the item through the DataTemplate of its type and
        /// takes its Caption. An item naming no group of the layout is not shown.
        /// </summary>
        private void PlaceItems()
        {
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var gone in _itemPanels.Keys.Except(items).ToList())
            {
                _itemPanels[gone].Group?.Items.Remove(_itemPanels[gone]);
                _itemPanels.Remove(gone);
            }
            if (!IsInitialized)
                return;
            var groups = GetItems().OfType<LayoutGroup>().Where(g => !string.IsNullOrEmpty(g.Name)).ToList();
            foreach (var item in items.Where(i => !_itemPanels.ContainsKey(i)))
            {
                var group = groups.FirstOrDefault(g => g.Name == (item as IMVVMDockingProperties)?.TargetName);
                if (group == null)
                    continue;
                var panel = new LayoutPanel { DataContext = item, Content = item };
                panel.SetBinding(BaseLayoutItem.CaptionProperty, new Binding("Caption"));
                _itemPanels[item] = panel;
                group.Items.Add(panel);
            }
        }

        private void ArrangeGroups()
        {
            _panel.Children.Clear();
            foreach (var group in AutoHideGroups)
            {
                DockPanel.SetDock(group, group.DockType);
                _panel.Children.Add(group);
            }
            if (LayoutRoot != null)
                _panel.Children.Add(LayoutRoot);
        }

        private void OnFloatGroupsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FloatGroup group in e.OldItems)
                    (group.Parent as Window)?.Close();
            }
            if (e.NewItems != null)
            {
                foreach (FloatGroup group in e.NewItems)
                    group.Show(Window.GetWindow(this));
            }
        }
    }
}
