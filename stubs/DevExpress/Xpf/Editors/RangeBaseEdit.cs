// Stand-in for DevExpress.Xpf.Editors.RangeBaseEdit (outside library not served by any registry):
// an editor of a number between Minimum and Maximum; Value and the edit value follow each other.
using System;
using System.Globalization;
using System.Windows;

namespace DevExpress.Xpf.Editors
{
    public class RangeBaseEdit : BaseEdit
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(RangeBaseEdit),
            new PropertyMetadata(0.0, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(RangeBaseEdit),
            new PropertyMetadata(100.0, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(RangeBaseEdit),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RangeBaseEdit)d).OnValueChanged((double)e.OldValue, (double)e.NewValue),
                (d, value) => ((RangeBaseEdit)d).Clamp((double)value)));

        private bool _syncingValue;

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private double Clamp(double value)
        {
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        /// <summary>
        /// This stub never reads SmallStep or LargeStep, so no key moves Value here; the DevExpress
        /// track bar steps by them on the arrow and Page keys.
        /// </summary>
        public static readonly DependencyProperty SmallStepProperty = DependencyProperty.Register(
            nameof(SmallStep), typeof(double), typeof(RangeBaseEdit), new PropertyMetadata(1.0));

        public static readonly DependencyProperty LargeStepProperty = DependencyProperty.Register(
            nameof(LargeStep), typeof(double), typeof(RangeBaseEdit), new PropertyMetadata(10.0));

        /// <summary>The step of the arrow keys.</summary>
        public double SmallStep
        {
            get { return (double)GetValue(SmallStepProperty); }
            set { SetValue(SmallStepProperty, value); }
        }

        /// <summary>The step of Page Up and Page Down.</summary>
        public double LargeStep
        {
            get { return (double)GetValue(LargeStepProperty); }
            set { SetValue(LargeStepProperty, value); }
        }

        /// <summary>Called after Value changed.</summary>
        protected virtual void ValuePropertyChanged(double oldValue, double value)
        {
        }

        private void OnValueChanged(double oldValue, double value)
        {
            ValuePropertyChanged(oldValue, value);
            if (_syncingValue)
                return;
            _syncingValue = true;
            try { EditValue = value; }
            finally { _syncingValue = false; }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!_syncingValue && newValue != null)
            {
                _syncingValue = true;
                try { Value = Convert.ToDouble(newValue, CultureInfo.CurrentCulture); }
                finally { _syncingValue = false; }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }
    }
}
