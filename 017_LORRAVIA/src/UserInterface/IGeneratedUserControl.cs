namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interface for a WPF User Control generated during a batch run where it is expected that the batch code will need to not show itself
    /// and/or will need to initialize itself utilizing information computed during the batch run. Lastly, when it is time to clean up, the
    /// interface mandates that the control provide a routine to do so -- this is important particularly when :
    /// </summary>
    public interface IGeneratedUserControl
    {
        /// <summary>
        /// Primarily used to give the control access to run-time data for run-time reflections calculations
        /// </summary>
        /// <param name="args">[0] reference to the data source entity... e.g. the node data or case results structure.  [1] the
        /// reflections interface (in case you need to do some UI updates, [2] Options used for the solution, which contain Units systesm and Gravity Constant</param>
        void Initialize(object[] args); // allow for redecorating the user control with more information later

        /// <summary>
        /// Analog to a destructor, useful for isolating a clean up routine: e.g. if when initialized there are pertinent information
        /// pieces that are processed from the IGeneratedUserControl
        /// </summary>
        /// <param name="args">Note the first argument of the output is the 'this' pointer, useful for updating the usercontrol's local data in some cleanup routine.</param>
        void Cleanup(object[] args);


    }
}
