// Stand-in for DevExpress.Xpf.Grid.GridColumnWidth (outside library not served by any registry):
// a column width in pixels, "*" (a share of the free width) or Auto; XAML writes it as text.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    [TypeConverter(typeof(GridColumnWidthConverter))]
    public struct GridColumnWidth
    {
        public GridColumnWidth(double value, GridUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public static GridColumnWidth Auto
        {
            get { return new GridColumnWidth(1, GridUnitType.Auto); }
        }

        public double Value { get; }

        public GridUnitType UnitType { get; }

        public static implicit operator GridColumnWidth(double value)
        {
            return new GridColumnWidth(value, GridUnitType.Pixel);
        }

        /// <summary>Reads text as WPF reads a GridLength ("40", "*", "2*", "Auto").</summary>
        public static GridColumnWidth Parse(string text)
        {
            var length = (GridLength)new GridLengthConverter().ConvertFromString(null, CultureInfo.InvariantCulture, text);
            return new GridColumnWidth(length.Value, length.GridUnitType);
        }
    }
}
