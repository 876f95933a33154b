/*
 * Holds the bindable state of one status-bar button group: its caption, icon key, tooltip,
 * visibility and list of buttons. It also follows the display settings, so the caption appears or
 * disappears when group labels are switched. The constructor subscribes to the settings'
 * PropertyChanged event. When ShowStatusBarGroupLabels changes, the group raises a change for
 * ShowCaption, which is computed and has no field of its own. With null settings nothing is
 * subscribed and the caption is always shown.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// A group of status-bar buttons (Snap, Grid, Selection) that can be shown or hidden as a
    /// whole. Its caption is shown while the display settings' ShowStatusBarGroupLabels is on.
    /// </summary>
    public class StatusBarGroupModel : PropertyChangedRaiser
    {
        private readonly LORRAVIADisplaySettings _displaySettings;
        private string _caption = "";
        private string _iconSource = "";
        private string _tooltip = "";
        private bool _isVisible = true;
        private List<StatusBarButtonViewModel> _commands = new List<StatusBarButtonViewModel>();

        public StatusBarGroupModel(LORRAVIADisplaySettings displaySettings)
        {
            _displaySettings = displaySettings;
            // The handler stays attached for as long as the settings raise events, since nothing
            // here detaches it.
            if (_displaySettings != null)
                _displaySettings.PropertyChanged += OnDisplaySettingsPropertyChanged;
        }

        private void OnDisplaySettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other settings changes are ignored, since only this setting affects ShowCaption.
            if (args.PropertyName == nameof(LORRAVIADisplaySettings.ShowStatusBarGroupLabels))
                RaisePropertyChanged(nameof(ShowCaption));
        }

        public string Caption
        {
            get { return _caption; }
            set { _set_field_and_notify_if_changed(ref _caption, value); }
        }

        public bool ShowCaption => _displaySettings == null || _displaySettings.ShowStatusBarGroupLabels;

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
        /// Starts true, so a new group is shown until it is hidden.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _set_field_and_notify_if_changed(ref _isVisible, value); }
        }

        /// <summary>
        /// Only replacing the whole list raises a change. Adding buttons to the same list or
        /// removing them raises nothing, since List has no change events.
        /// </summary>
        public List<StatusBarButtonViewModel> Commands
        {
            get { return _commands; }
            set { _set_field_and_notify_if_changed(ref _commands, value); }
        }
    }
}
