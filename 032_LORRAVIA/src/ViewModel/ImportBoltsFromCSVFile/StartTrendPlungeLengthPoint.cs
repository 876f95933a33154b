/*
 * Editable grid row for one bolt given as start point, trend, plunge and length. Cells are stored
 * as strings, and every setter goes through SetField. SetField validates the text, records at most
 * one error per property for INotifyDataErrorInfo and updates IsValid. When no error remains, it
 * rebuilds GeometryData.ImportedGeometryData (start and end) through GeometryDataConverter.
 * Accepted numbers live in _startPoint and GeometryData, so a rejected cell leaves the last good
 * value in force while still showing the typed text.
 */
using LORRAVIA.Bolts;
using LORRAVIA.ViewModel.BoltUtilities;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public sealed class StartTrendPlungeLengthPoint : INotifyPropertyChanged, INotifyDataErrorInfo {

        /// <summary>
        /// Mutated in place by Validate; the instance itself is never replaced after construction.
        /// </summary>
        public GeometryData GeometryData { get; }

        #region Public accessor
        public string StartX {
            get {
                return _startX;
            }
            set {
                SetField(ref _startX, value);
            }
        }

        public string StartY {
            get {
                return _startY;
            }
            set {
                SetField(ref _startY, value);
            }
        }

        public string StartZ {
            get {
                return _startZ;
            }
            set {
                SetField(ref _startZ, value);
            }
        }

        public string Trend {
            get {
                return _trend;
            }
            set {
                SetField(ref _trend, value);
            }
        }

        public string Plunge {
            get {
                return _plunge;
            }
            set {
                SetField(ref _plunge, value);
            }
        }

        public string Length {
            get {
                return _length;
            }
            set {
                SetField(ref _length, value);
            }
        }

        /// <summary>
        /// Validate sets this to !HasErrors, so it reflects errors on any cell, not just the last
        /// one edited.
        /// </summary>
        public bool IsValid {
            get {
                return _isValid;
            }
            set {
                if (_isValid != value) {
                    _isValid = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Cell text is rounded to three decimals, e.g. 12.34567 becomes "12.346". The supplied
        /// imported data is kept as given rather than recomputed, and the start point is read from
        /// it, not from startX/startY/startZ.
        /// </summary>
        public StartTrendPlungeLengthPoint(double startX, double startY, double startZ, double trend, double plunge, double length, ImportedBoltGeometryData importedBoltGeometryData) {
            _startX = ConvertToString(startX);
            _startY = ConvertToString(startY);
            _startZ = ConvertToString(startZ);
            _trend = ConvertToString(trend);
            _plunge = ConvertToString(plunge);
            _length = ConvertToString(length);

            _isValid = true;
            GeometryData = new GeometryData(trend, plunge, length, importedBoltGeometryData);
            _startPoint = new Vector3(GeometryData.ImportedGeometryData.StartX, GeometryData.ImportedGeometryData.StartY, GeometryData.ImportedGeometryData.StartZ);
        }

        /// <summary>
        /// New row at the origin with trend 0, plunge 0 and length 1; unlike the other constructor,
        /// the end point is computed by the converter.
        /// </summary>
        public StartTrendPlungeLengthPoint() {
            _startX = "0";
            _startY = "0";
            _startZ = "0";
            _trend = "0";
            _plunge = "0";
            _length = "1";

            _isValid = true;
            GeometryData = new GeometryData(0, 0, 1, GetImportedBoltGeometryData(0,0,0,0,0,1));
            _startPoint = new Vector3(GeometryData.ImportedGeometryData.StartX, GeometryData.ImportedGeometryData.StartY, GeometryData.ImportedGeometryData.StartZ);
        }
        #endregion


        #region Private fields
        /// <summary>
        /// Holds one message per property name; absence of a key means that cell is valid.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private string _startX;
        private string _startY;
        private string _startZ;
        private string _trend;
        private string _plunge;
        private string _length;
        private bool _isValid;
        private Vector3 _startPoint;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns null when the name is empty or the cell has no error, otherwise a single-message
        /// list.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName) {
            if (String.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName))
                return null;
            return new List<string>() { _errors[propertyName] };
        }

        public bool HasErrors {
            get {
                return _errors.Count > 0;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #region private methods
        /// <summary>
        /// Keeps an existing message and raises no event; Validate clears the property first, so
        /// each edit records a fresh message.
        /// </summary>
        private void AddError(string propertyName, string errorMsg) {
            if (_errors.ContainsKey(propertyName))
                return;
            _errors[propertyName] = errorMsg;
            OnErrorsChanged(propertyName);
        }

        /// <summary>
        /// Raises ErrorsChanged only when an error was actually removed.
        /// </summary>
        private void RemoveError(string propertyName) {
            if (_errors.ContainsKey(propertyName)) {
                _errors.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }
        private void OnErrorsChanged(string propertyName) {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Derives the end point from the start point, trend, plunge and length, and packs both
        /// points into new imported data.
        /// </summary>
        private ImportedBoltGeometryData GetImportedBoltGeometryData(double startX, double startY, double startZ, double trend, double plunge, double length) {
            Vector3 endPoint = GeometryDataConverter.ConvertFromStartTrendPlungeLengthToStartEndPoints(startX, startY, startZ, trend, plunge, length);
            return new ImportedBoltGeometryData(startX, startY, startZ, endPoint.x, endPoint.y, endPoint.z);
        }
        #endregion

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// An identical string is ignored, so re-entering the same text triggers no validation. The
        /// text is stored even when invalid, and errors are updated before PropertyChanged fires.
        /// </summary>
        private void SetField(ref string field, string value, [CallerMemberName] string propertyName = null) {
            if (field == value) {
                return;
            }

            field = value;
            Validate(propertyName, value);
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// The "0.###" format drops trailing zeros, so 2.5 gives "2.5" and 3.0 gives "3". It uses
        /// the current culture, as does the double.TryParse in CheckNumeric.
        /// </summary>
        private static string ConvertToString(double value) {
            return Math.Round(value, 3).ToString("0.###");
        }

        private void Validate(string propertyName, string value) {
            RemoveError(propertyName);

            // The start point is read from the last accepted start values, not from the text cells;
            // edits to other cells only take effect if they passed validation.
            Vector3 startPoint = _startPoint;
            // Case labels must match the property names exactly, because the name arrives through
            // CallerMemberName.
            switch (propertyName) {
                case "StartX": {
                    if (!CheckNumeric(propertyName, value, out double startX)) {
                        break;
                    }
                    startPoint.x = startX;
                    break;
                }
                case "StartY": {
                    if (!CheckNumeric(propertyName, value, out double startY)) {
                        break;
                    }
                    startPoint.y = startY;
                    break;
                }
                case "StartZ": {
                    if (!CheckNumeric(propertyName, value, out double startZ)) {
                        break;
                    }
                    startPoint.z = startZ;
                    break;
                }
                case "Trend": {
                    if (!CheckNumeric(propertyName, value, out double trendValue)) {
                        break;
                    }
                    // A numeric trend outside the validator's range gets its message as the cell
                    // error, and GeometryData keeps its previous trend.
                    if (!GeometryDataValidator.ValidateTrend(trendValue, out string message)) {
                        AddError(propertyName, message);
                        break;
                    }
                    GeometryData.Trend = trendValue;
                    break;
                }
                case "Plunge": {
                    if (!CheckNumeric(propertyName, value, out double plungeValue)) {
                        break;
                    }
                    if (!GeometryDataValidator.ValidatePlunge(plungeValue, out string message)) {
                        AddError(propertyName, message);
                        break;
                    }
                    GeometryData.Plunge = plungeValue;
                    break;
                }
                case "Length": {
                    if (!CheckNumeric(propertyName, value, out double lengthValue)) {
                        break;
                    }
                    if (!GeometryDataValidator.ValidateLength(lengthValue, out string message)) {
                        AddError(propertyName, message);
                        break;
                    }
                    GeometryData.Length = lengthValue;
                    break;
                }
            }

            // Only a coordinate that parsed is changed in the copy, so a non-numeric start cell
            // writes back the previous point.
            _startPoint = startPoint;

            // HasErrors counts every cell. If Trend holds an error and StartX is then edited
            // validly, the start point updates but the end geometry is not rebuilt until Trend is
            // fixed.
            IsValid = !HasErrors;
            if (!IsValid) {
                return;
            }
            GeometryData.ImportedGeometryData = GetImportedBoltGeometryData(startPoint.x, startPoint.y, startPoint.z, GeometryData.Trend, GeometryData.Plunge, GeometryData.Length);
        }

        /// <summary>
        /// On parse failure it records "Value is non-numeric" and the out value is 0, which callers
        /// discard.
        /// </summary>
        private bool CheckNumeric(string propertyName, string value, out double doubleValue) {
            bool isNumeric = double.TryParse(value, out doubleValue);
            if (!isNumeric) {
                AddError(propertyName, "Value is non-numeric");
            }
            return isNumeric;
        }


    }
}
