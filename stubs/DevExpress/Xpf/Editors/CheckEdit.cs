// Stand-in for DevExpress.Xpf.Editors.CheckEdit (outside library not served by any registry):
// a check box editor; IsChecked and the edit value follow each other.
using System.Windows;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors
{
    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked), typeof(bool?), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CheckEdit)d).EditValue = e.NewValue));

        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register(
            nameof(IsThreeState), typeof(bool), typeof(CheckEdit), new PropertyMetadata(false));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(CheckEdit), new PropertyMetadata(null));

        static CheckEdit()
        {
            TemplateProperty.OverrideMetadata(typeof(CheckEdit), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><CheckBox VerticalAlignment='Center' " +
                "IsChecked='{Binding IsChecked, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}' " +
                "IsThreeState='{Binding IsThreeState, RelativeSource={RelativeSource TemplatedParent}}' " +
                "Content='{Binding Content, RelativeSource={RelativeSource TemplatedParent}}'/></ControlTemplate>")));
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            var isChecked = newValue as bool?;
            if (IsChecked != isChecked)
                IsChecked = isChecked;
            base.OnEditValueChanged(oldValue, newValue);
        }
    }
}
