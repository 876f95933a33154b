// Stand-in for DevExpress.Xpf.Accordion.AccordionControl (outside library not served by any
// registry): a column of accordion items.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Accordion
{
    public class AccordionControl : ItemsControl
    {
        static AccordionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AccordionControl), new FrameworkPropertyMetadata(typeof(ItemsControl)));
        }
    }
}
