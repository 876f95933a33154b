namespace LORRAVIA
{
    /// <summary>
    /// Interface for nodes exposing joint duration info.
    /// </summary>
    public interface IJointDuration
    {
        /// <summary>
        /// Stages at which the joint is installed and removed.
        /// </summary>
        Stage JointInstallStage { get; }
        Stage JointRemovalStage { get; }
    }
}
