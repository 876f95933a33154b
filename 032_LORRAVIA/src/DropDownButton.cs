/*
 * A templated control that pairs a main button with a drop-down item and a nullable check state,
 * all held in dependency properties registered once in the static constructor. When the template
 * is applied, the template part named TargetButton has its Click forwarded as the bubbling
 * TargetButtonClick routed event, so parents can handle main-button clicks without reaching into
 * the template.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace LORRAVIA
{
    public class DropDownButton : Control

    {
        public static DependencyProperty DropDownItemProperty;
        public static DependencyProperty TargetButtonContentProperty;
        public static DependencyProperty IsCheckedProperty;
        public static RoutedEvent TargetButtonClickEvent;

        static DropDownButton()
        {
            // IsChecked defaults to false and binds two-way by default, so a binding writes user
            // changes back to its source without setting Mode explicitly.
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            DropDownItemProperty = DependencyProperty.Register("DropDownItem", typeof(object), typeof(DropDownButton), new FrameworkPropertyMetadata
                (null));
            TargetButtonContentProperty = DependencyProperty.Register("TargetButtonContent", typeof(object), typeof(DropDownButton), new FrameworkPropertyMetadata
                (null));
            TargetButtonClickEvent = EventManager.RegisterRoutedEvent("TargetButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
            // Makes the control look up an implicit style keyed by its own type; without it no
            // template, and so no TargetButton part, would be applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]

        public bool? IsChecked
        {
            get{
                var isChecked = (bool?)GetValue(IsCheckedProperty);
                // The dependency property can still hold null, for example from a binding, but
                // this getter maps null to false, so readers of the property never see the
                // indeterminate state.
                if (isChecked == null)
                {
                    isChecked = false;
                }
                return isChecked;
            }
            set
            {
                Console.WriteLine(value);
                SetValue(IsCheckedProperty, value);
            }
        }
        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]

        public object DropDownItem
        {
            get { return GetValue(DropDownItemProperty); }
            set { SetValue(DropDownItemProperty, value); }
        }
        [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]

        public object TargetButtonContent
        {
            get { return GetValue(TargetButtonContentProperty); }
            set { SetValue(TargetButtonContentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no Button named TargetButton, no handler is attached and
            // TargetButtonClick is never raised.
            var targetButton = GetTemplateChild("TargetButton") as Button;
            if (targetButton != null)
                targetButton.Click += TargetButtonClickInnerEvent;
        }

        public event RoutedEventHandler TargetButtonClick
        {
            add { AddHandler(TargetButtonClickEvent, value); }
            remove { RemoveHandler(TargetButtonClickEvent, value); }
        }

        public void TargetButtonClickInnerEvent(object sender, EventArgs args)
        {
            RaiseEvent(new RoutedEventArgs(TargetButtonClickEvent));
        }


    }
}
