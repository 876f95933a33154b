/*
 * Turns a CSV row that gives a start point with trend, plunge and length into bolt geometry data
 * defined by start and end points.
 */
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    // Parse start point and trend, plunge, length row into Imported Geometry Data
    public class StartTrendPlungeLengthRowParser : IBoltGeometryDataParsable
    {
        public ImportedBoltGeometryData ParseFromDataRow(RowProp dataRow)
        {
            // A row of any other type raises ArgumentException.
            if (!(dataRow is StartTrendPlungeLengthProp row))
            {
                throw new System.ArgumentException("The Row Property type must be StartTrendPlungeLengthProp Property type.");
            }

            // Only the end point comes from the converter. The start coordinates are copied
            // straight from the row, and the converter's x, y and z become the end point.
            var vec = LORRAVIA.ViewModel.BoltUtilities.GeometryDataConverter.ConvertFromStartTrendPlungeLengthToStartEndPoints(
                row.StartXCellProp.NumericValue,
                row.StartYCellProp.NumericValue,
                row.StartZCellProp.NumericValue,
                row.TrendCellProp.NumericValue,
                row.PlungeCellProp.NumericValue,
                row.LengthCellProp.NumericValue);

            return new ImportedBoltGeometryData(
                row.StartXCellProp.NumericValue,
                row.StartYCellProp.NumericValue,
                row.StartZCellProp.NumericValue,
                vec.x,
                vec.y,
                vec.z);
        }
    }
}
