namespace LORRAVIA
{
    /// <summary>
    /// The negative results a contour range gives instead of an interval index: NoData for the
    /// double.MinValue / double.MaxValue no-data markers, OutOfRange for a value no interval holds.
    /// </summary>
    public enum PlotColorCalculationResult
    {
        NoData = -2,
        OutOfRange = -1
    }
}
