/*
 * Base for the dialog view models that the container windows bind to. OkayCommand and
 * CancelCommand record the dialog result and raise Closing, which the hosting window turns into
 * closing itself; Cleanup raises OnCleanup in the same way. Each instance starts with a help
 * header item created as a POCO child, so the item can reach back to this model. OpenHelp asks the
 * application for a help page keyed by the runtime type name.
 */
using DevExpress.Mvvm.POCO;
using LORRAVIA.UserInterface;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LORRAVIA.GenericViewModel
{
    public abstract class DialogViewModelBase : ViewModelBase
    {
        private string _title;
        public abstract string DefaultTitle { get; }

        public DialogViewModelBase()
        {
            // Title starts from the derived class's DefaultTitle, which is read during base
            // construction.
            _title = DefaultTitle;

            InitializeHeaderItems();
        }

        private void InitializeHeaderItems()
        {
            HeaderItems = new ObservableCollection<BaseHeaderItemModel>();

            var helpButton = CreateChildModel<HelpHeaderItemModel>();
            HeaderItems.Add(helpButton);
        }

        /// <summary>
        /// Creates a DevExpress POCO view model and sets this instance as its parent;
        /// BaseHeaderItemModel.BaseModel reads that parent back.
        /// </summary>
        protected TChildModel CreateChildModel<TChildModel>()
        {
            var ret = ViewModelSource<TChildModel>.Create();

            ret.SetParentViewModel(this);

            return ret;
        }

        /// <summary>
        /// Reads and writes IsVisible on the first HelpHeaderItemModel in HeaderItems. When there
        /// is no such item, the getter gives false and the setter does nothing.
        /// </summary>
        public bool showHelpButton { get {
                return this.HeaderItems?.Where(x => x is HelpHeaderItemModel)?.FirstOrDefault()?.IsVisible ?? false; 
            }
            set { 
                var h = this.HeaderItems?.Where(x => x is HelpHeaderItemModel)?.FirstOrDefault();
                if(h != null)
                    h.IsVisible = value; }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public ObservableCollection<BaseHeaderItemModel> HeaderItems { get; private set; }

        private const string DEFAULT_ICON = "AppIcon";
        private string _iconName;
        public virtual string iconName
        {
            get { return _iconName; }
            set { 
                _iconName = value;
                NotifyPropertyChanged("iconName");
                NotifyPropertyChanged("dialogIcon"); }
        }

        public ImageSource dialogIcon
        {
            get
            {
                // An empty or null iconName is replaced with AppIcon through the setter, which
                // also raises notifications for iconName and dialogIcon. The icon is then fetched
                // with the size argument 16.
                if (string.IsNullOrEmpty(iconName))
                    iconName = DEFAULT_ICON;
                return UserInterface.IconControl.GetImageSourceFromIcon(UserInterface.ThemeControl.iconControl?.GetIconFromDictionary(iconName), 16d);
            }
        }


        public event EventHandler OnCleanup;
        public virtual void Cleanup() { OnCleanup?.Invoke(this, EventArgs.Empty); }


        public event EventHandler Closing;
        public virtual void Close() { Closing?.Invoke(this, EventArgs.Empty); }

        public virtual void OnDialogContentRendered()
        { }

        /// <summary>
        /// Stays false until OnOkay sets it. InvalidateDialogResult lets a validating container
        /// reset it, so a failed OK leaves the dialog open.
        /// </summary>
        private bool _dialogResult;
        public bool DialogResult { get { return _dialogResult; } }
        public void InvalidateDialogResult() { _dialogResult = false; }

        private RelayCommand _okayCommand;
        public ICommand OkayCommand
        {
            get
            {
                return this._okayCommand ?? (this._okayCommand = new RelayCommand(this.OnOkay, this.CanOkay));
            }
        }
        public virtual bool CanOkay(object parameter) { return true; }
        /// <summary>
        /// The result is set before Close because the Closing handlers read DialogResult to decide
        /// whether to validate.
        /// </summary>
        public virtual void OnOkay(object parameter)
        {
            // set dialog result
            _dialogResult = true;

            // close the window
            Close();
        }

        private RelayCommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return this._cancelCommand ?? (this._cancelCommand = new RelayCommand(this.OnCancel, this.CanCancel));
            }
        }
        public virtual bool CanCancel(object parameter) { return true; }
        public virtual void OnCancel(object parameter)
        {
            // set dialog result
            _dialogResult = false;

            // close the window
            Close();
        }

        public virtual void OpenHelp()
        {
            try
            {
                // Nothing happens unless the running Application implements IHelpPageRetriever and
                // returns a non-empty page for the full type name. That page is passed to
                // Process.Start, and any exception is swallowed.
                var p = System.Windows.Application.Current as IHelpPageRetriever;
                if (p != null)
                {
                    var helpPage = p.get_help_page(this.GetType().ToString());
                    if (!string.IsNullOrEmpty(helpPage))
                    {
                        Process.Start(helpPage);
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }
    }
}
