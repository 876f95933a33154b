/*
 * Adds significant-digit rounding to the unit-converting text box by overriding the two factory
 * methods. The base rebuild and CreateBindingForControl call those methods, so the converter and
 * the rule round to NumDigits digits.
 */
using LORRAVIA.Unit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class UnitConvertingRoundableRangedValidatedTextBox : UnitConvertingRangedValidatedTextBox
    {
        public static readonly DependencyProperty NumDigitsProperty =
            DependencyProperty.Register("NumDigits", typeof(string), typeof(UnitConvertingRoundableRangedValidatedTextBox), new FrameworkPropertyMetadata(DEFAULT_NUM_DIGITS_STRING));

        private const string DEFAULT_NUM_DIGITS_STRING = "6";
        /// <summary>
        /// Stored as a string with default "6" and parsed with int.Parse each time a converter or
        /// rule is built, so a non-integer value throws during a rebuild. Math.Round also rejects
        /// digit counts outside 0 to 15 when a value is rounded.
        /// </summary>
        public string NumDigits
        {
            get { return (string)GetValue(NumDigitsProperty); }
            set
            {
                SetValue(NumDigitsProperty, value);
                Binding binding = BindingOperations.GetBinding(this, TextProperty);
                if (binding != null)
                {
                    RebuildBinding(binding);
                }
            }
        }

        protected override IValueConverter MakeValueConverter()
        {
            return new UnitConverterRoundableValueConverter(this.OutputUnit, this.ExpectedUnitType, this.Range, this.BackingClass, int.Parse(this.NumDigits));
        }

        protected override System.Windows.Controls.ValidationRule MakeValidationRule()
        {
            return new UnitConverterRoundableValidationRule(this.OutputUnit, this.ExpectedUnitType, this.Range, this.BackingClass, int.Parse(this.NumDigits));
        }
    }
}
