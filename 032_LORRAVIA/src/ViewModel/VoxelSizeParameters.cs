/*
 * Abstract base for a three-axis size whose current values sit in a mutable vector, with per-axis
 * minimum and maximum bounds. The constructor stores the given vectors by reference and requires
 * max ≥ min on every axis. Each axis setter skips unchanged values, writes into that vector, and
 * raises ParameterUpdate and PropertyChanged. It then checks the new value against the bounds and
 * keeps one error per axis, which INotifyDataErrorInfo exposes. Errors are recorded only by the
 * setters, so ValidateParameters reflects only values set since construction.
 */
using LORRAVIA.GenericViewModel;
using LORRAVIA.Vector.XYZ;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA.ViewModel
{
	public abstract class VoxelSizeParameters<T> :
		IVoxelSizeParameters<T>,
		ICanValidate,
		INotifyDataErrorInfo
		where T : IComparable
	{
		private readonly IMutableVecXYZ<T> _values;
		private readonly IVecXYZ<T> _min;
		private readonly IVecXYZ<T> _max;

		public IMutableVecXYZ<T> Values => _values;

		public IVecXYZ<T> MinValues => _min;

		public IVecXYZ<T> MaxValues => _max;

		protected VoxelSizeParameters(IMutableVecXYZ<T> initial, IVecXYZ<T> min, IVecXYZ<T> max)
		{
			if (initial == null || min == null || max == null)
			{
				throw new ArgumentNullException("input parameters cannot be null");
			}

			// Bounds are compared per axis with CompareTo, and equal bounds are allowed: min X 1
			// with max X 1 passes.
			if (!is_greater_or_equal(max.X, min.X) ||
				!is_greater_or_equal(max.Y, min.Y) ||
				!is_greater_or_equal(max.Z, min.Z))
			{ throw new ArgumentException("Min value cannot be larger than max value"); }

			_values = initial;
			_min = min;
			_max = max;
		}

		public T X
		{
			get => Values.X;
			set
			{
				// An unchanged value raises no events and leaves the axis's error state as it was.
				if (Values.X.Equals(value))
				{
					return;
				}

				Values.X = value;
				// ParameterUpdate fires before validation, so listeners also see out-of-range
				// values and must call ValidateParameters to know whether to use them.
				ParameterUpdate?.Invoke(this, null);

				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("X"));

				Validate(value, MinValues.X, MaxValues.X, "X");
			}
		}

		public T Y
		{
			get => Values.Y;
			set
			{
				if (Values.Y.Equals(value))
				{
					return;
				}

				Values.Y = value;
				ParameterUpdate?.Invoke(this, null);

				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Y"));

				Validate(value, MinValues.Y, MaxValues.Y, "Y");
			}
		}

		public T Z
		{
			get => Values.Z;
			set
			{
				if (Values.Z.Equals(value))
				{
					return;
				}

				Values.Z = value;
				ParameterUpdate?.Invoke(this, null);

				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Z"));

				Validate(value, MinValues.Z, MaxValues.Z, "Z");
			}
		}

		public event EventHandler ParameterUpdate;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Keyed by property name, with at most one message per name.
		/// </summary>
		private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

		public bool HasErrors => _errors.Count > 0;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public IEnumerable GetErrors(string propertyName)
		{
			// Returns null rather than an empty list when the property has no error.
			if (string.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName))
			{
				return null;
			}

			return new List<string> { _errors[propertyName] };
		}

		public bool ValidateParameters()
		{
			return !HasErrors;
		}

		private static bool is_greater_or_equal(T a, T b)
		{
			return a.CompareTo(b) >= 0;
		}

		/// <summary>
		/// This is an inclusive range check: with min 1 and max 10, a value of 10 passes and 11
		/// adds an error. Because the error is removed first, a value that stays invalid raises
		/// ErrorsChanged twice.
		/// </summary>
		private void Validate(T value, T minValue, T maxValue, string propertyName)
		{
			RemoveError(propertyName);

			if (!is_greater_or_equal(value, minValue) ||
				!is_greater_or_equal(maxValue, value))
			{
				AddError(propertyName);
			}
		}

		private void AddError(string propertyName)
		{
			if (_errors.ContainsKey(propertyName))
			{
				return;
			}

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
	}
}
