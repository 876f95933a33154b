namespace LORRAVIA
{
	/// <summary>
	/// This interface seems to be there to facilitate the testing of functions
	/// that needs to retrieve the Eyeshot host, but have no specific display
	/// window at hand.
	/// Otherwise this interface is rather redundant.
	/// It should be safe to remove it, as long as we have ways replacing it
	/// during the test.
	/// </summary>
	public interface IEyeshotHostRetriever
	{
		/// <summary>
		/// Looks up the host by view model and name, so tests can supply a host without a display
		/// window.
		/// </summary>
		EyeshotWinformsHost RetrieveHost(EyeshotContainerViewModel viewModel,string name);
	}
}
