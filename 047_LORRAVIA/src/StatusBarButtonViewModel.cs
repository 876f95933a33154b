/*
 * Holds the bindable state of one status-bar button: its caption, icon key, tooltip and command.
 * Every setter goes through _set_field_and_notify_if_changed, so the view learns of a new value
 * through PropertyChanged.
 */
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// One button of a status-bar group: its caption, icon (an icon dictionary key), tooltip and
    /// the command it runs.
    /// </summary>
    public class StatusBarButtonViewModel : PropertyChangedRaiser
    {
        /// <summary>
        /// The text fields start as empty strings, not null, so bindings have a string before
        /// anything is set.
        /// </summary>
        private string _caption = "";
        private string _iconSource = "";
        private string _tooltip = "";
        private ICommand _rCommand;

        /// <summary>
        /// Kept for derived buttons. The parameterless constructor leaves it null, and the
        /// separator button uses that constructor.
        /// </summary>
        protected readonly LORRAVIADisplaySettings _displaySettings;

        public StatusBarButtonViewModel(LORRAVIADisplaySettings displaySettings)
        {
            _displaySettings = displaySettings;
        }

        protected StatusBarButtonViewModel()
        {
        }

        public string Caption
        {
            get { return _caption; }
            set { _set_field_and_notify_if_changed(ref _caption, value); }
        }

        public string IconSource
        {
            get { return _iconSource; }
            set { _set_field_and_notify_if_changed(ref _iconSource, value); }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set { _set_field_and_notify_if_changed(ref _tooltip, value); }
        }

        /// <summary>
        /// Null until one is assigned.
        /// </summary>
        public ICommand rCommand
        {
            get { return _rCommand; }
            set { _set_field_and_notify_if_changed(ref _rCommand, value); }
        }
    }
}
