/*
 * Holds one geometry cell read from a CSV row: its column name, raw text, parsed number and a
 * validity flag, all of which stay settable after construction.
 */
using devDept.Geometry;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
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
