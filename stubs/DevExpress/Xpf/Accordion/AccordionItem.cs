// Stand-in for DevExpress.Xpf.Accordion.AccordionItem (outside library not served by any
// registry): an item showing its Header; a click runs its Command.
using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Accordion
{
    public class AccordionItem : ButtonBase
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(AccordionItem), new PropertyMetadata(null));

        static AccordionItem()
        {
            // Only the Header is drawn here; DevExpress also shows the item's glyph and its
            // sub-items.
            TemplateProperty.OverrideMetadata(typeof(AccordionItem), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><Border Background='Transparent' Padding='6,4'>" +
                "<ContentPresenter Content='{Binding Header, RelativeSource={RelativeSource TemplatedParent}}'/>" +
                "</Border></ControlTemplate>")));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
