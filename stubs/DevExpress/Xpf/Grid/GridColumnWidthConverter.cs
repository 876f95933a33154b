// Stand-in for DevExpress.Xpf.Grid.GridColumnWidthConverter (outside library not served by any
// registry): reads a GridColumnWidth from XAML text.
using System;
using System.ComponentModel;
using System.Globalization;

namespace DevExpress.Xpf.Grid
{
    public class GridColumnWidthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            return text != null ? GridColumnWidth.Parse(text) : base.ConvertFrom(context, culture, value);
        }
    }
}
