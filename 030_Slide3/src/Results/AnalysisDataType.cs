using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Column data of a slip surface that the surface results are contoured by.
    /// </summary>
    public enum AnalysisDataType
    {
        [DescriptionWithFileLabel("Column Volume", "ColumnVolume")]
        COLUMN_VOLUME = 0,
        [DescriptionWithFileLabel("Column Weight", "ColumnWeight")]
        COLUMN_WEIGHT
    }
}
