using System.ComponentModel;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// A tool pane of the main window, such as the properties or the visibility pane.
    /// </summary>
    public abstract class ToolViewModel : PropertyChangedRaiser
    {
        protected ToolViewModel(string name)
        {
            Name = name;
            _title = name;
        }

        /// <summary>
        /// The name the pane was made with.
        /// </summary>
        public string Name { get; private set; }

        private string _title;
        /// <summary>
        /// The caption of the pane.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _set_field_and_notify_if_changed(ref _title, value); }
        }

        private bool _isVisible = true;
        /// <summary>
        /// Whether the pane is shown.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    bool old = _isVisible;
                    _isVisible = value;
                    RaisePropertyChanged(nameof(IsVisible), old, value);
                }
            }
        }

        private bool _isActive;
        /// <summary>
        /// Whether the pane has the focus.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { _set_field_and_notify_if_changed(ref _isActive, value); }
        }

        private bool _showPinButton;
        /// <summary>
        /// Whether the pane shows the button that pins it open.
        /// </summary>
        public bool ShowPinButton
        {
            get { return _showPinButton; }
            set { _set_field_and_notify_if_changed(ref _showPinButton, value); }
        }

        private bool _autoHide;
        /// <summary>
        /// Whether the pane hides at the window's edge while not used.
        /// </summary>
        public bool AutoHide
        {
            get { return _autoHide; }
            set { _set_field_and_notify_if_changed(ref _autoHide, value); }
        }

        /// <summary>
        /// The name of the dock group of the main window the pane is placed in; null for the
        /// default place.
        /// </summary>
        protected virtual string WorkspaceName => null;

        /// <summary>
        /// The dock group the pane is placed in (see WorkspaceName).
        /// </summary>
        public string TargetName
        {
            get { return WorkspaceName; }
        }

        /// <summary>
        /// Raised when the pane is asked to close; a handler can cancel it.
        /// </summary>
        public event CancelEventHandler CloseEvent;

        private RelayCommand _closeCommand;
        /// <summary>
        /// Closes the pane unless a CloseEvent handler cancels.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(p => Close())); }
        }

        /// <summary>
        /// Asks the pane to close: the CloseEvent handlers run, and unless one of them cancels, the
        /// pane is hidden. Returns whether it closed.
        /// </summary>
        public bool Close()
        {
            var args = new CancelEventArgs();
            CloseEvent?.Invoke(this, args);
            if (!args.Cancel)
            {
                IsVisible = false;
            }
            return !args.Cancel;
        }
    }
}
