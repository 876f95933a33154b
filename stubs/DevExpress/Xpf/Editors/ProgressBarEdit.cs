// Stand-in for DevExpress.Xpf.Editors.ProgressBarEdit (outside library not served by any registry):
// a number shown as a WPF progress bar.
using System.Windows;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors
{
    public class ProgressBarEdit : RangeBaseEdit
    {
        static ProgressBarEdit()
        {
            TemplateProperty.OverrideMetadata(typeof(ProgressBarEdit), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><ProgressBar " +
                "Minimum='{Binding Minimum, RelativeSource={RelativeSource TemplatedParent}}' " +
                "Maximum='{Binding Maximum, RelativeSource={RelativeSource TemplatedParent}}' " +
                "Value='{Binding Value, RelativeSource={RelativeSource TemplatedParent}, Mode=OneWay}'/></ControlTemplate>")));
        }
    }
}
