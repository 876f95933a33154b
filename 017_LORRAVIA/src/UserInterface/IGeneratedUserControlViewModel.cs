namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interface for a Model-View-View-Model that is generated at the end of a batch run that is dependent on information computed during batch run.
    /// </summary>
    public interface IGeneratedUserControlViewModel
    {
        /// <summary>
        /// The meaning and order of args are set by the caller; nothing is checked here.
        /// </summary>
        void Initialize(object[] args);
    }
}
