namespace LORRAVIA
{
    /// <summary>
    /// Makes the charts of a program; a chart view keeps the factory it was made with so it can
    /// build its chart again.
    /// </summary>
    public interface IChartFactory
    {
    }
}
