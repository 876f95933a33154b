/*
 * Base view-model types for dialogs. ViewModelBase raises PropertyChanged, and DialogViewModelBase
 * adds a title, OK and Cancel commands, and a Closing event that the hosting window listens for.
 * OK sets DialogResult to true and then raises Closing. Cancel only raises Closing, so
 * DialogResult keeps its value, which starts as false. Subclasses must supply DefaultTitle and may
 * override the Can and On methods to gate or extend either command.
 */
using System;
using System.Windows.Input;

namespace LORRAVIA.GenericViewModel
{
    public abstract class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        protected ViewModelBase() { }


        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when the argument is
        /// omitted; with no subscribers nothing is raised.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    public abstract class DialogViewModelBase : ViewModelBase
    {
        private string _title;
        private bool _dialogResult;
        private RelayCommand _okayCommand;
        private RelayCommand _cancelCommand;

        public DialogViewModelBase()
        {
            _title = DefaultTitle;
        }

        public abstract string DefaultTitle { get; }

        public string Title
        {
            get { return _title; }
            set 
            { 
                _title = value;
                // Raised on every assignment, even when the new title equals the old one.
                OnPropertyChanged("Title");
            }
        }

        public event EventHandler Closing;

        public void Close()
        {
            if (Closing != null)
                Closing(this, EventArgs.Empty);
        }

        /// <summary>
        /// Read-only; only OnOkay sets it, so an override of OnOkay that skips the base call leaves
        /// it false.
        /// </summary>
        public bool DialogResult
        {
            get { return _dialogResult; }          
        }

        public ICommand OkayCommand
        {
            // Created on first read and cached, so every binding gets the same command instance,
            // with OnOkay as its action and CanOkay as its enabling check.
            get { return _okayCommand ?? ( _okayCommand = new RelayCommand(OnOkay, CanOkay)); }
        }

        public virtual bool CanOkay(object parameter)
        {
            return true;
        }

        public virtual void OnOkay(object parameter)
        {
            // The result is stored before Close, so Closing handlers already see DialogResult as
            // true.
            _dialogResult = true;
            Close();
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancel, CanCancel)); }
        }

        public virtual bool CanCancel(object parameter)
        {
            return true;
        }

        public virtual void OnCancel(object parameter)
        {
            // DialogResult is not reset here, so a Cancel after an earlier Okay still reports
            // true.
            Close();
        }
    }
}
