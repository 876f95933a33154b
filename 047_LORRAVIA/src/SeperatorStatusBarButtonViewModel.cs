namespace LORRAVIA
{
    /// <summary>
    /// A separator between the buttons of a status-bar group; it has no caption and no command.
    /// </summary>
    public class SeperatorStatusBarButtonViewModel : StatusBarButtonViewModel
    {
        public SeperatorStatusBarButtonViewModel()
        {
        }
    }
}
