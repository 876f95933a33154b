/*
 * Stores per-project UI state, namely the tab each options and settings window opens on. Both
 * default to "General", and the setters store any value as given.
 */
namespace LORRAVIA
{
    public class PersistentProjectData
    {
        string _displayOptionsTabOnOpen = "General";
        public string displayOptionsTabOnOpen
        {
            get => _displayOptionsTabOnOpen;
            set
            {
                _displayOptionsTabOnOpen = value;
            }
        }

        string _projectSettingsTabOnOpen = "General";
        public string projectSettingsTabOnOpen
        {
            get => _projectSettingsTabOnOpen;
            set
            {
                _projectSettingsTabOnOpen = value;
            }
        }
    }
}
