/*
 * Turns a CSV row that gives a start point, a direction vector and a length into bolt geometry
 * data defined by start and end points.
 */
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    // Parse start point, direction vector and length row into Imported Geometry Data
    public class StartVectorLengthRowParser : IBoltGeometryDataParsable
    {
        public ImportedBoltGeometryData ParseFromDataRow(RowProp dataRow)
        {
            // Rows of any other type raise ArgumentException instead of returning partial data.
            if (!(dataRow is StartVectorLengthProp row))
            {
                throw new System.ArgumentException("The Row Property type must be StartVectorLengthProp Property type.");
            }

            // The converter receives the start point, direction components and length, and its x,
            // y and z are stored as the end point. The start point is taken as the row's own
            // coordinates.
            var vec = LORRAVIA.ViewModel.BoltUtilities.GeometryDataConverter.ConvertFromStartVectorLengthToStartEndPoints(
                row.StartXCellProp.NumericValue,
                row.StartYCellProp.NumericValue,
                row.StartZCellProp.NumericValue,
                row.DirXCellProp.NumericValue,
                row.DirYCellProp.NumericValue,
                row.DirZCellProp.NumericValue,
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
