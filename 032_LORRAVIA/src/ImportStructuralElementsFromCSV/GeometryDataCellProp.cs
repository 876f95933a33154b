/*
 * One parsed CSV cell: its column, the text as read, the number it converted to and whether that
 * conversion counted as valid, all set by the constructor and still writable.
 */
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    public class GeometryDataCellProp
    {
        public GeometryDataCellProp(string columnName, string rawValue, double numericValue, bool isValid)
        {
            ColumnName = columnName;
            RawValue = rawValue;
            NumericValue = numericValue;
            IsValid = isValid;
        }
            

        public bool IsValid { get; set; }

        public string RawValue { get; set; }

        public double NumericValue { get; set; }

        public string ColumnName { get; set; }
    }
}
