// Stand-in for DevExpress.Xpf.Editors.TextEditBase (outside library not served by any registry):
// an editor shown as a WPF TextBox; its text and its edit value follow each other.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors
{
    public class TextEditBase : BaseEdit
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TextEditBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEditBase)d).OnTextChanged((string)e.NewValue)));

        private bool _syncing;

        static TextEditBase()
        {
            TemplateProperty.OverrideMetadata(typeof(TextEditBase), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><TextBox x:Name='PART_Editor' " +
                "Text='{Binding Text, RelativeSource={RelativeSource TemplatedParent}, UpdateSourceTrigger=PropertyChanged}' " +
                "IsReadOnly='{Binding IsReadOnly, RelativeSource={RelativeSource TemplatedParent}}'/></ControlTemplate>")));
            IsTabStopProperty.OverrideMetadata(typeof(TextEditBase), new FrameworkPropertyMetadata(false));
        }

        /// <summary>Focus given to the editor goes on to its text box.</summary>
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this && GetTemplateChild("PART_Editor") is TextBox box)
                box.Focus();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(TextEditBase), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public void SelectAll()
        {
            (GetTemplateChild("PART_Editor") as TextBox)?.SelectAll();
        }

        public void Select(int start, int length)
        {
            (GetTemplateChild("PART_Editor") as TextBox)?.Select(start, length);
        }

        /// <summary>Where the caret stands in the text (0 before the editor shows).</summary>
        public int CaretIndex
        {
            get { return (GetTemplateChild("PART_Editor") as TextBox)?.CaretIndex ?? 0; }
            set
            {
                if (GetTemplateChild("PART_Editor") is TextBox box)
                    box.CaretIndex = value;
            }
        }

        /// <summary>Takes the typed text as the value; returns false when the text is no valid value.</summary>
        protected virtual bool TryParseText(string text, out object value)
        {
            value = text;
            return true;
        }

        protected virtual string FormatEditValue(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private void OnTextChanged(string text)
        {
            if (_syncing)
                return;
            object value;
            bool valid = TryParseText(text, out value);
            HasValidationError = !valid;
            if (!valid)
                return;
            _syncing = true;
            try { EditValue = value; }
            finally { _syncing = false; }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!_syncing)
            {
                _syncing = true;
                try
                {
                    Text = FormatEditValue(newValue);
                    HasValidationError = false;
                }
                finally { _syncing = false; }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }
    }
}
