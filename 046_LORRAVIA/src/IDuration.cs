namespace LORRAVIA
{
    /// <summary>
    /// Interface for nodes containing stage duration.
    /// </summary>
    public interface IDuration
    {
        /// <summary>
        /// Stages at which the item is installed and removed.
        /// </summary>
        Stage InstallStage { get; }
        Stage RemovalStage { get; }
    }
}
