// Stand-in for DevExpress.Xpf.Editors.SpinEdit (outside library not served by any registry):
// a number editor; Value (decimal) and the edit value follow each other, the arrow keys step by
// Increment, MinValue/MaxValue bound the value when set, and IsFloatValue false keeps it whole.
// A typed or stepped value keeps the number type the edit value holds (decimal when it holds none).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public class SpinEdit : TextEdit
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((SpinEdit)d).OnValueChanged((decimal)e.NewValue),
                (d, value) => ((SpinEdit)d).Clamp((decimal)value)));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(decimal?), typeof(SpinEdit),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(decimal?), typeof(SpinEdit),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register(
            nameof(IsFloatValue), typeof(bool), typeof(SpinEdit),
            new PropertyMetadata(true, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(decimal), typeof(SpinEdit), new PropertyMetadata(1m));

        private bool _syncingValue;

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal? MinValue
        {
            get { return (decimal?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public decimal? MaxValue
        {
            get { return (decimal?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>False keeps the value a whole number.</summary>
        public bool IsFloatValue
        {
            get { return (bool)GetValue(IsFloatValueProperty); }
            set { SetValue(IsFloatValueProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        private decimal Clamp(decimal value)
        {
            if (!IsFloatValue)
                value = decimal.Round(value);
            if (MinValue.HasValue && value < MinValue.Value)
                return MinValue.Value;
            if (MaxValue.HasValue && value > MaxValue.Value)
                return MaxValue.Value;
            return value;
        }

        protected override bool TryParseText(string text, out object value)
        {
            decimal number;
            bool valid = decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out number);
            value = number;
            if (!valid)
                return false;
            try { value = InEditValueType(number); }
            catch (OverflowException) { return false; }
            return true;
        }

        /// <summary>
        /// The value in the number type the edit value holds (a double bound from a double property
        /// stays a double, an int an int), so a two-way binding writes back what its property takes;
        /// decimal while the edit value holds no number.
        /// </summary>
        private object InEditValueType(decimal value)
        {
            TypeCode type = Convert.GetTypeCode(EditValue);
            if (type < TypeCode.SByte || type >= TypeCode.Decimal)
                return value;
            return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
        }

        protected override string FormatEditValue(object value)
        {
            return value == null ? string.Empty : Convert.ToDecimal(value, CultureInfo.CurrentCulture).ToString(CultureInfo.CurrentCulture);
        }

        private void OnValueChanged(decimal value)
        {
            if (_syncingValue)
                return;
            _syncingValue = true;
            try { EditValue = InEditValueType(value); }
            finally { _syncingValue = false; }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!_syncingValue && newValue != null)
            {
                _syncingValue = true;
                try { Value = Convert.ToDecimal(newValue, CultureInfo.CurrentCulture); }
                finally { _syncingValue = false; }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value += e.Key == Key.Up ? Increment : -Increment;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
