using devDept.Geometry;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Indicate the capability of a GeometryNode that can have trend and plunge.<br />
    /// (Specialization of the IHaveBoltsRelatedData interface.)
    /// </summary>
    public interface IBoltGeometryDataParsable
    {
        /// <summary>
        /// Parses one row into its own bolt geometry data, one call per row.
        /// </summary>
        ImportedBoltGeometryData ParseFromDataRow(RowProp dataRow);
    }


    /// <summary>
    /// Parsing mode of URF.<br />
    /// Tell how the three coordinates of the possible part of an row in the urf file should be parsed from the line.
    /// </summary>
    public enum Orientation
    {
		/// <summary> Trend and Plunge mode </summary>
        [DescriptionWithFileLabel("Trend and Plunge", "TrendAndPlunge")]
        TREND_PLUNGE,

        /// <summary> Normal vector mode </summary>
        [DescriptionWithFileLabel("Vector", "Vector")]
        VECTOR
    }
}
