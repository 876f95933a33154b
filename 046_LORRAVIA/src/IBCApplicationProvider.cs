namespace LORRAVIA
{
    /// <summary>
    /// Interface for Boundary Container Graph Nodes, contains bc_application_parameters.
    /// </summary>
    public interface IBCApplicationProvider
    {
        /// <summary>
        /// Property name kept in snake_case as exposed.
        /// </summary>
        BCApplicationWizardParameters bc_application_parameters { get; }
    }
}
