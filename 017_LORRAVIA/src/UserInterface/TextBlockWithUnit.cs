/*
 * A text block that fills a unit label into its own text. The text present when it first loads, or
 * when it first gets units, is kept as a template. Each refresh rebuilds Text from that template
 * through Units.GetStringWithUnit, using the Unit, TextUnitType and LabelLengthType properties.
 * Changes to Unit or TextUnitType trigger a refresh through property callbacks, and refresh can
 * also be called directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class TextBlockWithUnit : TextBlock
    {
        private static Units placeholder = new Units();

        private string original_text = "";

        public TextBlockWithUnit()
        {
            Loaded += new RoutedEventHandler(TextBlockWithUnit_Loaded);
        }

        private void TextBlockWithUnit_Loaded(object sender, EventArgs args)
        {
            // The text as first loaded is kept as the template. Text itself gets overwritten with the
            // filled-in string, so every refresh must start from original_text, not Text.
            if (string.IsNullOrWhiteSpace(original_text))
                original_text = Text;
            ObtainUnit();
        }

        /// <summary>
        /// Does nothing while Unit is null. The template is captured here as well as in Loaded
        /// because a Unit change callback can run before the control has loaded.
        /// </summary>
        public void ObtainUnit()
        {
            if (Unit != null)
            {
                if (string.IsNullOrWhiteSpace(original_text) && !string.IsNullOrWhiteSpace(Text))
                    original_text = Text;
                
                Text = Units.GetStringWithUnit(original_text, TextUnitType, Unit, "%u", LabelLengthType);
            }
        }

        /// <summary>
        /// Needed when the Units object is changed in place: the property callback fires only when
        /// a different value is assigned, so changes made inside the same object are not seen.
        /// </summary>
        public void refresh()
        {
            ObtainUnit();
        }

        private static void OnUnitsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            TextBlockWithUnit UI = dependencyObject as TextBlockWithUnit;

            // A null new Unit leaves the last filled-in text as it is.
            if (UI != null && args.NewValue != null)
            {
                UI.ObtainUnit();
            }
        }

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(Units), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnUnitsChanged)));

        public Units Unit
        {
            get
            {
                return GetValue(UnitProperty) as Units;
            }
            set
            {
                SetValue(UnitProperty, value);
            }
        }

        private static void OnUnitTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            TextBlockWithUnit UI = dependencyObject as TextBlockWithUnit;

            if (UI != null && args.NewValue != null)
            {
                UI.TextUnitType = (LORRAVIA.Unit.UnitType)args.NewValue;

                if (UI.Unit != null)
                    UI.ObtainUnit();
            }
        }

        public static readonly DependencyProperty TextUnitTypeProperty = DependencyProperty.Register("TextUnitType", typeof(LORRAVIA.Unit.UnitType), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnUnitTypeChanged)));

        public LORRAVIA.Unit.UnitType TextUnitType
        {
            get
            {
                return (LORRAVIA.Unit.UnitType)GetValue(TextUnitTypeProperty);
            }
            set
            {
                SetValue(TextUnitTypeProperty, value);
            }
        }

        /// <summary>
        /// Has no change callback, so a new label length shows only at the next ObtainUnit call,
        /// for example through refresh or a Unit change. Defaults to SHORT.
        /// </summary>
        public static readonly DependencyProperty LabelLengthTypeProperty = DependencyProperty.Register("LabelLengthType", typeof(Units.LabelLength), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(Units.LabelLength.SHORT));

        public Units.LabelLength LabelLengthType
        {
            get
            {
                return (Units.LabelLength)GetValue(LabelLengthTypeProperty);
            }
            set
            {
                SetValue(LabelLengthTypeProperty, value);
            }
        }
    }
}
