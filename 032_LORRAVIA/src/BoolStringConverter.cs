using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Shows a bool as text. The parameter, when given, is "text for true|text for false";
    /// without it the text is "True" or "False". ConvertBack reads such text back.
    /// </summary>
    public class BoolStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool b))
                return null;
            var texts = Texts(parameter);
            return b ? texts[0] : texts[1];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
                return null;
            var texts = Texts(parameter);
            if (string.Equals(text, texts[0], StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(text, texts[1], StringComparison.OrdinalIgnoreCase))
                return false;
            return null;
        }

        private static string[] Texts(object parameter)
        {
            var parts = (parameter as string)?.Split('|');
            return parts != null && parts.Length == 2 ? parts : new[] { bool.TrueString, bool.FalseString };
        }
    }
}
