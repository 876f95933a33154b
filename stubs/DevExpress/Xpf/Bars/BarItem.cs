// Stand-in for DevExpress.Xpf.Bars.BarItem (outside library not served by any registry):
// a command item of a bar, menu or popup. The item itself is not drawn: bars and menus show it
// through a BarButtonItemLinkControl. A click runs Command and raises the ItemClick routed event
// (also usable as the attached event BarItem.ItemClick).
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    public class BarItem : FrameworkContentElement
    {
        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ItemClick), RoutingStrategy.Bubble, typeof(ItemClickEventHandler), typeof(BarItem));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(BarItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(
            nameof(ContentTemplate), typeof(DataTemplate), typeof(BarItem), new PropertyMetadata(null));

        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
            nameof(Glyph), typeof(ImageSource), typeof(BarItem), new PropertyMetadata(null));

        public static readonly DependencyProperty LargeGlyphProperty = DependencyProperty.Register(
            nameof(LargeGlyph), typeof(ImageSource), typeof(BarItem), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(BarItem), new PropertyMetadata(null));

        public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(BarItem));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public ImageSource Glyph
        {
            get { return (ImageSource)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }

        public ImageSource LargeGlyph
        {
            get { return (ImageSource)GetValue(LargeGlyphProperty); }
            set { SetValue(LargeGlyphProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public event ItemClickEventHandler ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }

        public static void AddItemClickHandler(DependencyObject element, ItemClickEventHandler handler)
        {
            (element as UIElement)?.AddHandler(ItemClickEvent, handler);
            (element as ContentElement)?.AddHandler(ItemClickEvent, handler);
        }

        public static void RemoveItemClickHandler(DependencyObject element, ItemClickEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(ItemClickEvent, handler);
            (element as ContentElement)?.RemoveHandler(ItemClickEvent, handler);
        }

        /// <summary>Clicks the item as the user would, from the item itself or from a link to it.</summary>
        public void PerformClick(BarItemLink link = null)
        {
            if (!IsEnabled)
                return;
            OnItemClick(link);
        }

        /// <summary>Runs the command and raises ItemClick.</summary>
        protected virtual void OnItemClick(BarItemLink link)
        {
            var command = Command;
            if (command != null)
            {
                var routed = command as RoutedCommand;
                if (routed != null)
                {
                    if (routed.CanExecute(null, this))
                        routed.Execute(null, this);
                }
                else if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
            RaiseEvent(new ItemClickEventArgs(this, link));
        }

        /// <summary>The element the item was last clicked through, or null.</summary>
        internal UIElement ClickedControl { get; set; }

        /// <summary>Makes the element a child of the item, so bindings in it see the item's DataContext and names.</summary>
        internal void Adopt(object child)
        {
            AddLogicalChild(child);
        }
    }
}
