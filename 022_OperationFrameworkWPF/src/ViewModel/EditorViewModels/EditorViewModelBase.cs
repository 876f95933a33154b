namespace OperationFrameworkWPF.ViewModel.EditorViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using OperationFramework;
    using OperationFramework.MetaData;
    using OperationFramework.OperationConstructors;
    using OperationFramework.OperationImplementations;
    using OperationFrameworkWPF.Common;

    /// <summary>
    /// Base view model for editing operation inputs/outputs, with validation and change notification.
    /// </summary>
    public abstract class EditorViewModelBase : BaseViewModel, INotifyDataErrorInfo
    {
        protected readonly OperationInOutImplementation model;
        protected readonly List<string> _errors = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorViewModelBase"/> class.
        /// </summary>
        /// <param name="inOut">The input/output descriptor.</param>
        public EditorViewModelBase(OperationInOutImplementation inOut)
        {
            this.model = inOut;

            // Set default value if available
            if (this.model.Descriptor.MetaData.TryGetMetaDataByType<DefaultValueMetaData>(out DefaultValueMetaData defVal))
            {
                // Goes through the EditValue setter, so the default value is validated and cast
                // like user input before it reaches the model.
                this.EditValue = defVal.DefaultValue;
            }

            // Subscribe to parameter changed notifications
            var tracked = this.model as IChangeTracked;
            if (tracked != null)
            {
                // Changes made to the model elsewhere refresh the bound EditValue.
                tracked.ParameterChanged += () => this.NotifyPropertyChanged(nameof(this.EditValue));
            }

            // Subscribe to run state changes
            var runst = this.model.OwningImplementation as OperationTree.IRunStateHaveingObject;
            if (runst != null)
            {
                // A single run-state change refreshes all three state properties, since exactly
                // one of them reflects the current state.
                runst.RunStateChanged += () => this.NotifyPropertyChanged(nameof(this.IsRunning));
                runst.RunStateChanged += () => this.NotifyPropertyChanged(nameof(this.IsDirty));
                runst.RunStateChanged += () => this.NotifyPropertyChanged(nameof(this.IsComplete));
            }
        }

        /// <summary>
        /// Gets or sets the value being edited.
        /// </summary>
        public virtual object EditValue
        {
            // An empty model value reads as null.
            get => this.model.Value.GetValueOrDefault(null);
            set
            {
                if (this.ValidateEditValueChanged(value, out object casted))
                {
                    // Only a valid value is stored; an invalid edit clears the model value to None
                    // rather than keeping the old one.
                    this.model.Value = CSharpFunctionalExtensions.Maybe<object>.From(casted);
                }
                else
                {
                    this.model.Value = CSharpFunctionalExtensions.Maybe<object>.None;
                }

                // Raised on every set, including an invalid one, so the view shows the now empty
                // value.
                this.NotifyPropertyChanged(nameof(this.EditValue));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the operation is currently running.
        /// </summary>
        public bool IsRunning => (this.model.OwningImplementation as OperationTree.IRunStateHaveingObject).RunState == OperationTree.RunState.Running;

        /// <summary>
        /// Gets a value indicating whether the operation is dirty (not yet run or invalidated).
        /// </summary>
        public bool IsDirty => (this.model.OwningImplementation as OperationTree.IRunStateHaveingObject).RunState == OperationTree.RunState.Dirty;

        /// <summary>
        /// Gets a value indicating whether the operation has completed.
        /// </summary>
        public bool IsComplete => (this.model.OwningImplementation as OperationTree.IRunStateHaveingObject).RunState == OperationTree.RunState.Complete;

        /// <summary>
        /// Gets the input description (name).
        /// </summary>
        public string InputDescription => this.model.Descriptor.Name;

        /// <summary>
        /// Validates a new edit value and caches the casted value if valid.
        /// </summary>
        /// <param name="valToValidate">The value to validate.</param>
        /// <param name="castedObj">The casted value, if valid.</param>
        /// <returns>True if valid; otherwise false.</returns>
        protected bool ValidateEditValueChanged(object valToValidate, out object castedObj)
        {
            // Errors are rebuilt from scratch on every validation, so fixed problems disappear.
            this._errors.Clear();
            castedObj = this.CastRawEditValue(valToValidate);

            // Validation sees the cast value, so metadata validators receive an int or double when
            // the cast succeeded.
            this.AddErrors(castedObj);

            // Raised even when the error list stays the same, so the view re-reads it after every
            // edit.
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(this.EditValue)));

            return !this._errors.Any();
        }

        /// <summary>
        /// Adds validation errors based on metadata.
        /// </summary>
        /// <param name="valToValidate">The value to validate.</param>
        public virtual void AddErrors(object valToValidate)
        {
            // Every validator runs and every failing message is collected, not only the first.
            foreach (var valMetaData in this.model.Descriptor.MetaData.AllMetaDataByType<ValidationMetaData>())
            {
                var result = valMetaData.ValidationFunc(valToValidate);
                if (!result.IsValid)
                {
                    this._errors.Add(result.ValidationMessage);
                }
            }
        }

        /// <summary>
        /// Casts the raw edit value to the appropriate type.
        /// </summary>
        /// <param name="valueIn">The raw value.</param>
        /// <returns>The casted value.</returns>
        public virtual object CastRawEditValue(object valueIn) => valueIn;

        /// <summary>
        /// Occurs when validation errors change.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets a value indicating whether there are validation errors.
        /// </summary>
        public bool HasErrors => this._errors.Any();

        /// <summary>
        /// Gets the list of validation errors.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Enumerable of error strings.</returns>
        public IEnumerable GetErrors(string propertyName) => this._errors;
    }
}
