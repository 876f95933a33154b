// Stand-in for DevExpress.Xpf.LayoutControl.LayoutItem (outside library not served by any
// registry): a control with a label before it.
using System.Windows;
using System.Windows.Controls;
using DevExpress.StandIn;

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Here the label always sits left of the content, while DevExpress can put it on top through
    /// LabelPosition.
    /// </summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(object), typeof(LayoutItem), new PropertyMetadata(null));

        static LayoutItem()
        {
            TemplateProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><DockPanel>" +
                "<ContentPresenter DockPanel.Dock='Left' VerticalAlignment='Center' Margin='0,0,6,0' " +
                "Content='{Binding Label, RelativeSource={RelativeSource TemplatedParent}}'/>" +
                "<ContentPresenter Content='{Binding Content, RelativeSource={RelativeSource TemplatedParent}}'/>" +
                "</DockPanel></ControlTemplate>")));
        }

        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
