// Stand-in for DevExpress.Xpf.Bars.BarButtonItemLinkControl (outside library not served by any
// registry): the element that shows a bar item (or the item of a link) in a bar or menu: its
// glyph and content, a check box for a check item, a line for a separator. A click clicks the item.
using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Bars
{
    public class BarButtonItemLinkControl : ButtonBase
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            nameof(Item), typeof(BarItem), typeof(BarButtonItemLinkControl),
            new PropertyMetadata(null, (d, e) => ((BarButtonItemLinkControl)d).ShowItem()));

        private static readonly System.Windows.Controls.ControlTemplate ItemTemplate = StandInTemplates.Parse(
            "<ControlTemplate><Border Background='Transparent' Padding='4,2'><StackPanel Orientation='Horizontal'>" +
            "<Image Width='16' Height='16' Margin='0,0,4,0' Source='{Binding Item.Glyph, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "<ContentPresenter VerticalAlignment='Center' " +
            "Content='{Binding Item.Content, RelativeSource={RelativeSource TemplatedParent}}' " +
            "ContentTemplate='{Binding Item.ContentTemplate, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "</StackPanel></Border></ControlTemplate>");

        private static readonly System.Windows.Controls.ControlTemplate CheckTemplate = StandInTemplates.Parse(
            "<ControlTemplate><Border Background='Transparent' Padding='4,2'>" +
            "<CheckBox IsHitTestVisible='False' VerticalAlignment='Center' " +
            "IsChecked='{Binding Item.IsChecked, RelativeSource={RelativeSource TemplatedParent}}' " +
            "Content='{Binding Item.Content, RelativeSource={RelativeSource TemplatedParent}}' " +
            "ContentTemplate='{Binding Item.ContentTemplate, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "</Border></ControlTemplate>");

        private static readonly System.Windows.Controls.ControlTemplate SeparatorTemplate = StandInTemplates.Parse(
            "<ControlTemplate><Separator Margin='2'/></ControlTemplate>");

        static BarButtonItemLinkControl()
        {
            FocusableProperty.OverrideMetadata(typeof(BarButtonItemLinkControl), new FrameworkPropertyMetadata(false));
        }

        public BarItem Item
        {
            get { return (BarItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>The link the item is shown through, or null.</summary>
        internal BarItemLink Link { get; set; }

        private void ShowItem()
        {
            // One control shows every kind of item here, with its template picked by the item's
            // type, where DevExpress gives check items a link control of their own.
            Template = Item is BarItemSeparator ? SeparatorTemplate : Item is BarCheckItem ? CheckTemplate : ItemTemplate;
            if (Item != null)
                SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(IsEnabled)) { Source = Item });
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (Item == null)
                return;
            Item.ClickedControl = this;
            Item.PerformClick(Link);
        }
    }
}
