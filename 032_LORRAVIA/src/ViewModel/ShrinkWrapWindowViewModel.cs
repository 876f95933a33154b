/*
 * View model for a shrink-wrap dialog holding two parameters, alpha and offset, each of which must
 * be a finite number greater than zero. Every assignment, including the constructor's,
 * re-validates the value and records at most one error message per property. These errors are
 * reported through INotifyDataErrorInfo. While any error exists, both the preview command and the
 * dialog's okay are disabled.
 */
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace LORRAVIA.ViewModel
{
    public class ShrinkWrapWindowViewModel : DialogViewModelBase, INotifyDataErrorInfo
    {
        double _alpha;
        double _offset;
        RelayCommand _previewCommand;
        Action _previewAction;
        /// <summary>
        /// Keyed by property name, holding a single message each; HasErrors is simply whether this
        /// is non-empty.
        /// </summary>
        readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        /// <summary>
        /// Initial values are validated directly, so bad initial values are flagged at once,
        /// including a zero value that equals the field default.
        /// </summary>
        public ShrinkWrapWindowViewModel(double alpha, double offset, Action previewAction)
        {
            _alpha = alpha;
            ValidateAlpha(alpha);
            _offset = offset;
            ValidateOffset(offset);
            PreviewAction = previewAction;
        }

        public override string DefaultTitle => "Shrink Wrap";

        public double Alpha
        {
            get => _alpha;
            set
            {
                // NaN never equals itself, so assigning NaN always re-validates and notifies, even
                // when the field already holds NaN.
                if (_alpha != value)
                {
                    _alpha = value;
                    ValidateAlpha(value);
                    NotifyPropertyChanged(nameof(Alpha));
                }
            }
        }

        public double Offset
        {
            get => _offset;
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    ValidateOffset(value);
                    NotifyPropertyChanged(nameof(Offset));
                }
            }
        }

        /// <summary>
        /// Built once on first access; the action is read when the command runs, so a PreviewAction
        /// assigned later still takes effect.
        /// </summary>
        public ICommand PreviewCommand =>
            _previewCommand ?? (_previewCommand = new RelayCommand(
                _ => _previewAction?.Invoke(),
                _ => !HasErrors
            ));

        public Action PreviewAction
        {
            get => _previewAction;
            set => _previewAction = value;
        }

        /// <summary>
        /// Returns null for an empty name, so there is no object-level error, and for any property
        /// without a message; otherwise it returns a one-item list.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName))
                return null;
            return new List<string> { _errors[propertyName] };
        }

        public bool HasErrors => _errors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises ErrorsChanged every time, even when it only replaces an existing message.
        /// </summary>
        private void AddError(string propertyName, string errorMsg)
        {
            if (_errors.ContainsKey(propertyName))
                _errors[propertyName] = errorMsg;
            else
                _errors.Add(propertyName, errorMsg);

            OnErrorsChanged(propertyName);
        }

        private void RemoveError(string propertyName)
        {
            if (_errors.ContainsKey(propertyName))
            {
                _errors.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The order of checks matters: NaN fails "value &lt;= 0" and gets the "valid number"
        /// message, -infinity gets the "positive" message, and +infinity gets the "valid number"
        /// message.
        /// </summary>
        private void ValidateAlpha(double value)
        {
            // Remove any existing error for this property
            RemoveError(nameof(Alpha));

            // Validate alpha
            if (value <= 0)
                AddError(nameof(Alpha), "Alpha must be a positive value greater than 0");
            else if (double.IsNaN(value) || double.IsInfinity(value))
                AddError(nameof(Alpha), "Alpha must be a valid number");
        }

        private void ValidateOffset(double value)
        {
            // Remove any existing error for this property
            RemoveError(nameof(Offset));

            // Validate offset
            if (value <= 0)
                AddError(nameof(Offset), "Offset must be a positive value greater than 0");
            else if (double.IsNaN(value) || double.IsInfinity(value))
                AddError(nameof(Offset), "Offset must be a valid number");
        }

        /// <summary>
        /// Combines this dialog's own validation with whatever the base dialog requires.
        /// </summary>
        public override bool CanOkay(object parameter)
        {
            return !HasErrors && base.CanOkay(parameter);
        }
    }
}
