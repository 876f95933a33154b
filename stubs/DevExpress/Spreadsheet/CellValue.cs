// Stand-in for DevExpress.Spreadsheet.CellValue (outside library not served by any registry):
// the value of a cell: empty, a number, a text or an error.
using System.Globalization;

namespace DevExpress.Spreadsheet
{
    public class CellValue
    {
        public static readonly CellValue Empty = new CellValue(null, false);

        private readonly object _value;

        private CellValue(object value, bool isError)
        {
            _value = value;
            IsError = isError;
        }

        public static CellValue FromNumber(double value)
        {
            return new CellValue(value, false);
        }

        public static CellValue FromText(string text)
        {
            return string.IsNullOrEmpty(text) ? Empty : new CellValue(text, false);
        }

        public static CellValue FromError(string text)
        {
            return new CellValue(text, true);
        }

        public bool IsEmpty
        {
            get { return _value == null && !IsError; }
        }

        public bool IsNumeric
        {
            get { return _value is double; }
        }

        public bool IsError { get; }

        /// <summary>The number of a numeric cell, 0 otherwise.</summary>
        public double NumericValue
        {
            get { return _value is double number ? number : 0; }
        }

        public override string ToString()
        {
            return _value is double number ? number.ToString(CultureInfo.CurrentCulture) : (_value as string ?? string.Empty);
        }
    }
}
