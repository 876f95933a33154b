// Stand-in for DevExpress.Xpf.Editors.ButtonEdit (outside library not served by any registry):
// a text editor with buttons beside its text; the default button raises DefaultButtonClick.
using System.Windows;
using System.Windows.Controls;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors
{
    public class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty AllowDefaultButtonProperty = DependencyProperty.Register(
            nameof(AllowDefaultButton), typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(
            nameof(ShowText), typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true));

        public static readonly RoutedEvent DefaultButtonClickEvent = EventManager.RegisterRoutedEvent(
            nameof(DefaultButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonEdit));

        static ButtonEdit()
        {
            TemplateProperty.OverrideMetadata(typeof(ButtonEdit), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><ControlTemplate.Resources><BooleanToVisibilityConverter x:Key='visible'/></ControlTemplate.Resources>" +
                "<DockPanel>" +
                "<Button x:Name='PART_DefaultButton' DockPanel.Dock='Right' Content='...' MinWidth='20' " +
                "Visibility='{Binding AllowDefaultButton, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource visible}}'/>" +
                "<ItemsControl DockPanel.Dock='Right' Focusable='False' ItemsSource='{Binding Buttons, RelativeSource={RelativeSource TemplatedParent}}'>" +
                "<ItemsControl.ItemsPanel><ItemsPanelTemplate><StackPanel Orientation='Horizontal'/></ItemsPanelTemplate></ItemsControl.ItemsPanel></ItemsControl>" +
                "<TextBox x:Name='PART_Editor' " +
                "Text='{Binding Text, RelativeSource={RelativeSource TemplatedParent}, UpdateSourceTrigger=PropertyChanged}' " +
                "Visibility='{Binding ShowText, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource visible}}'/>" +
                "</DockPanel></ControlTemplate>")));
        }

        public ButtonEdit()
        {
            Buttons = new ButtonInfoCollection();
        }

        public ButtonInfoCollection Buttons { get; }

        public bool AllowDefaultButton
        {
            get { return (bool)GetValue(AllowDefaultButtonProperty); }
            set { SetValue(AllowDefaultButtonProperty, value); }
        }

        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        public bool IsTextEditable
        {
            get { return (bool)GetValue(IsTextEditableProperty); }
            set { SetValue(IsTextEditableProperty, value); }
        }

        public event RoutedEventHandler DefaultButtonClick
        {
            add { AddHandler(DefaultButtonClickEvent, value); }
            remove { RemoveHandler(DefaultButtonClickEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_DefaultButton") is Button button)
                button.Click += (s, e) => RaiseEvent(new RoutedEventArgs(DefaultButtonClickEvent, this));
            // The text box's IsReadOnly is set only once, when the template is applied, so in this
            // stub a later change to IsTextEditable or IsReadOnly does not reach the text box; in
            // DevExpress, the editor follows these properties as they change.
            if (GetTemplateChild("PART_Editor") is TextBox box)
                box.IsReadOnly = !IsTextEditable || IsReadOnly;
        }
    }
}
