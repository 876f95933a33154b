/*
 * Turns a CSV row that gives start and end coordinates into bolt geometry data by copying its six
 * numeric cell values directly.
 */
using System;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    // Parse start and end coordinate row into Imported Geometry Data
    public class StartEndPointDataRowParser : IBoltGeometryDataParsable
    {
        public ImportedBoltGeometryData ParseFromDataRow(RowProp dataRow)
        {
            // Any other row type raises ArgumentException, so the caller must pick the parser that
            // matches the row's geometry definition.
            if (!(dataRow is StartEndRowProp row))
            {
                throw new ArgumentException("The Row Property type must be StartEndRowProp type.");
            }

            return new ImportedBoltGeometryData(
                row.StartXCellProp.NumericValue,
                row.StartYCellProp.NumericValue,
                row.StartZCellProp.NumericValue,
                row.EndXCellProp.NumericValue,
                row.EndYCellProp.NumericValue,
                row.EndZCellProp.NumericValue);
        }
    }
}
