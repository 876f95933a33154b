// Stand-in for DevExpress.Xpf.Editors.Flyout.FlyoutControl (outside library not served by any
// registry): content shown in a WPF popup beside PlacementTarget while IsOpen is true; the side
// comes from FlyoutSettings.Placement, FlyInSettings centre it over the target.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors.Flyout
{
    public class FlyoutControl : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(FlyoutControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register(
            nameof(PlacementTarget), typeof(UIElement), typeof(FlyoutControl), new PropertyMetadata(null));

        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register(
            nameof(StaysOpen), typeof(bool), typeof(FlyoutControl), new PropertyMetadata(true));

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(FlyoutSettingsBase), typeof(FlyoutControl),
            new PropertyMetadata(null, (d, e) => ((FlyoutControl)d).ApplyPlacement()));

        static FlyoutControl()
        {
            TemplateProperty.OverrideMetadata(typeof(FlyoutControl), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><Popup x:Name='PART_Popup' AllowsTransparency='True' " +
                "IsOpen='{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}' " +
                "StaysOpen='{Binding StaysOpen, RelativeSource={RelativeSource TemplatedParent}}' " +
                "PlacementTarget='{Binding PlacementTarget, RelativeSource={RelativeSource TemplatedParent}}'>" +
                "<Border BorderBrush='Gray' BorderThickness='1' " +
                "Background='{Binding Background, RelativeSource={RelativeSource TemplatedParent}}'>" +
                "<ContentPresenter Content='{Binding Content, RelativeSource={RelativeSource TemplatedParent}}' " +
                "ContentTemplate='{Binding ContentTemplate, RelativeSource={RelativeSource TemplatedParent}}'/>" +
                "</Border></Popup></ControlTemplate>")));
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>Whether the popup is shown now (a click elsewhere closes it when StaysOpen is false).</summary>
        public bool ActualIsOpen
        {
            get { return IsOpen; }
        }

        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        public FlyoutSettingsBase Settings
        {
            get { return (FlyoutSettingsBase)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        /// <summary>The popup shows without animation here, so this only keeps the caller's choice.</summary>
        public bool AllowMoveAnimation { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ApplyPlacement();
        }

        private void ApplyPlacement()
        {
            var popup = GetTemplateChild("PART_Popup") as Popup;
            if (popup == null)
                return;
            if (Settings is FlyoutSettings settings)
            {
                switch (settings.Placement)
                {
                    case FlyoutPlacement.Left: popup.Placement = PlacementMode.Left; break;
                    case FlyoutPlacement.Right: popup.Placement = PlacementMode.Right; break;
                    case FlyoutPlacement.Top: popup.Placement = PlacementMode.Top; break;
                    default: popup.Placement = PlacementMode.Bottom; break;
                }
            }
            else if (Settings is FlyInSettings)
            {
                popup.Placement = PlacementMode.Center;
            }
        }
    }
}
