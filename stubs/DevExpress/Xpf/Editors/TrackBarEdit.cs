// Stand-in for DevExpress.Xpf.Editors.TrackBarEdit (outside library not served by any registry):
// a number editor shown as a WPF slider.
using System.Windows;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors
{
    public class TrackBarEdit : RangeBaseEdit
    {
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            nameof(TickFrequency), typeof(double), typeof(TrackBarEdit), new PropertyMetadata(1.0));

        static TrackBarEdit()
        {
            // The ticks always sit below or to the right of the slider in this stub, while
            // DevExpress TrackBarEdit places them through its TickPlacement property.
            TemplateProperty.OverrideMetadata(typeof(TrackBarEdit), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><Slider " +
                "Minimum='{Binding Minimum, RelativeSource={RelativeSource TemplatedParent}}' " +
                "Maximum='{Binding Maximum, RelativeSource={RelativeSource TemplatedParent}}' " +
                "TickFrequency='{Binding TickFrequency, RelativeSource={RelativeSource TemplatedParent}}' " +
                "TickPlacement='BottomRight' " +
                "SmallChange='{Binding SmallStep, RelativeSource={RelativeSource TemplatedParent}}' " +
                "LargeChange='{Binding LargeStep, RelativeSource={RelativeSource TemplatedParent}}' " +
                "Value='{Binding Value, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}'/></ControlTemplate>")));
        }

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }
    }
}
