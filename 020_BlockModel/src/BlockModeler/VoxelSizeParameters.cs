/*
 * Holds a three-axis voxel size vector together with fixed per-axis bounds, and validates each
 * edit against them. The X, Y and Z setters write straight into the wrapped vector, raise
 * ParameterUpdate for listeners such as the view model, raise PropertyChanged, and then record or
 * clear a range error. Errors are kept per axis name and reported through INotifyDataErrorInfo.
 * ValidateParameters simply reports whether any axis error is present.
 */
using LORRAVIA;
using LORRAVIA.Vector.XYZ;
using BlockModeler.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BlockModeler
{
    public abstract class VoxelSizeParameters<T> : IVoxelSizeParameters<T>, ICanValidate, INotifyPropertyChanged, INotifyDataErrorInfo
        where T : IComparable
    {
        #region Value
        /// <summary>
        /// The caller's mutable vector. Edits through X, Y and Z change it, and readers of Values
        /// see them at once.
        /// </summary>
        private readonly IMutableVecXYZ<T> _values;
        public IMutableVecXYZ<T> Values => _values;
        private readonly IVecXYZ<T> _min;
        public IVecXYZ<T> MinValues => _min;
        private readonly IVecXYZ<T> _max;
        public IVecXYZ<T> MaxValues => _max;
        #endregion Value

        #region Validation_Part
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        /// <summary>
        /// Requires non-null inputs and min &lt;= max on every axis. The initial value is not
        /// checked against the range, so an out-of-range start carries no error until edited.
        /// </summary>
        protected VoxelSizeParameters(IMutableVecXYZ<T> initial, IVecXYZ<T> min, IVecXYZ<T> max)
        {
            if(initial == null || min == null || max == null)
                throw new ArgumentNullException("input parameters cannot be null");

            if(!is_greater_or_equal(max.X, min.X) || 
               !is_greater_or_equal(max.Y, min.Y) || 
               !is_greater_or_equal(max.Z, min.Z))
               throw new ArgumentException("Min value cannot be larger than max value");

            _values = initial;
            _min = min;
            _max = max;
        }

        public T X
        {
            get => this.Values.X;
            set
            {
                // Setting an unchanged value returns early, so no update events fire and
                // validation does not rerun.
                if(this.Values.X.Equals(value)) return;
                this.Values.X = value;
                // ParameterUpdate fires before Validate, so listeners see the new value even if it
                // is about to be flagged as out of range.
                ParameterUpdate?.Invoke(this, null);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X)));
                Validate(value, MinValues.X, MaxValues.X, nameof(X));
            }
        }
        public T Y
        {
            get => this.Values.Y;
            set
            {
                if (this.Values.Y.Equals(value)) return;
                this.Values.Y = value;
                ParameterUpdate?.Invoke(this, null);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y)));
                Validate(value, MinValues.Y, MaxValues.Y, nameof(Y));
            }
        }
        public T Z
        {
            get => this.Values.Z;
            set
            {
                if (this.Values.Z.Equals(value)) return;
                this.Values.Z = value;
                ParameterUpdate?.Invoke(this, null);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Z)));
                Validate(value, MinValues.Z, MaxValues.Z, nameof(Z));
            }
        }

        public event EventHandler ParameterUpdate;
        public event PropertyChangedEventHandler PropertyChanged;


        public bool HasErrors => _errors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName) || !_errors.ContainsKey(propertyName))
                return null;

            return new List<String>() { _errors[propertyName] };
        }

        /// <summary>
        /// Valid means no axis currently has an error recorded.
        /// </summary>
        public bool ValidateParameters()
        {
            return !HasErrors;
        }


        /// <summary>
        /// Uses CompareTo so the same check serves both the int and the double subclasses.
        /// </summary>
        static bool is_greater_or_equal(T a, T b) => a.CompareTo(b) >= 0;
        #region Internal Things

        /// <summary>
        /// Inclusive range check. With min 1 and max 10, both 1 and 10 pass and 0 or 11 get an
        /// error. A value still out of range triggers a remove and then a re-add, raising
        /// ErrorsChanged twice.
        /// </summary>
        private void Validate(T value, T minValue, T maxValue, string propertyName)
        {
            RemoveError(propertyName);

            if(is_greater_or_equal(value, minValue))
                if(is_greater_or_equal(maxValue, value)) return;

            AddError(propertyName);
        }
        /// <summary>
        /// Only one message is kept per property, and a repeated add raises no event.
        /// </summary>
        private void AddError(string propertyName)
        {
            if(_errors.ContainsKey(propertyName)) return;

            _errors[propertyName] = "Value is out of range.";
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
        #endregion
    }

    #endregion Validation_Part
}
