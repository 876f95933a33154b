/*
 * Holds editable text for a line segment's start point, trend, plunge and length, and rebuilds the
 * segment geometry whenever an edit parses and passes validation. Every setter goes through
 * SetField, which stores the raw text and then calls ValidateAndUpdateGeometry. That method
 * combines the edited value with any other still-pending text and with the current geometry. Parse
 * and range failures are stored per property in the error dictionary and reported through
 * INotifyDataErrorInfo, and they leave the geometry unchanged. On success the geometry is
 * replaced, all six strings are regenerated from it, and a change notification is raised for each
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using devDept.Geometry;
using LORRAVIA.ViewModel.BoltUtilities;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Point3D (start), trend (deg), plunge (deg), length.
    /// Validators use ViewModel.BoltUtilities.GeometryDataValidator.
    /// </summary>
    public sealed class LineSegmentStartTrendPlungeLengthPoint : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Message for text that double.TryParse rejects; range messages come from
        /// GeometryDataValidator instead.
        /// </summary>
        private const string NonNumericError = "Value is non-numeric";

        /// <summary>
        /// The six strings hold the shown or typed text; start coordinates are in display space,
        /// which is the geometry start plus _offset.
        /// </summary>
        private string _startX;
        private string _startY;
        private string _startZ;
        private string _trend;
        private string _plunge;
        private string _length;
        private LineSegmentStructuralElementGeometry _geometry;
        /// <summary>
        /// Added to the geometry start for display and subtracted from parsed input, e.g. StartX 10
        /// with offset X 100 shows "110", and typing "115" stores 15.
        /// </summary>
        private readonly Vector3D _offset;
        /// <summary>
        /// At most one message per property name, because AddError ignores a name that is already
        /// present.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new();

        /// <summary>
        /// Parameterless constructor. Uses a default geometry and Vector3D(0, 0, 0) as offset.
        /// </summary>
        public LineSegmentStartTrendPlungeLengthPoint()
        {
            _offset = new Vector3D(0, 0, 0);
            // Default segment starts at the origin with trend 0, plunge 0 and length 1, using the
            // same argument order as the rebuild call.
            _geometry = LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength(0, 0, 0, 0, 0, 1);
            // Writes the backing fields directly, so construction raises no notifications and runs
            // no validation.
            SyncStringsFromGeometry();
            // Assigns the field rather than IsValid, so no PropertyChanged is raised during
            // construction.
            _isValid = true;
        }

        /// <summary>
        /// Geometry is required and cannot be null.
        /// </summary>
        public LineSegmentStartTrendPlungeLengthPoint(LineSegmentStructuralElementGeometry geometry, Vector3D offset)
        {
            if (geometry == null) throw new ArgumentNullException(nameof(geometry));
            _geometry = geometry;
            _offset = offset;
            SyncStringsFromGeometry();
            _isValid = true;
        }

        /// <summary>
        /// Replaced only after a successful edit; while any text is invalid, this still returns the
        /// last valid geometry.
        /// </summary>
        public LineSegmentStructuralElementGeometry Geometry => _geometry;

        public string StartX
        {
            get => _startX;
            set => SetField(ref _startX, value);
        }

        public string StartY
        {
            get => _startY;
            set => SetField(ref _startY, value);
        }

        public string StartZ
        {
            get => _startZ;
            set => SetField(ref _startZ, value);
        }

        public string Trend
        {
            get => _trend;
            set => SetField(ref _trend, value);
        }

        public string Plunge
        {
            get => _plunge;
            set => SetField(ref _plunge, value);
        }

        public string Length
        {
            get => _length;
            set => SetField(ref _length, value);
        }

        private bool _isValid;
        public bool IsValid
        {
            get => _isValid;
            set
            {
                // Notifies only on an actual change of validity.
                if (_isValid == value)
                    return;

                _isValid = value;
                OnPropertyChanged();
            }
        }


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region  INotifyErrors

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name, or a name with no error, returns null rather than an empty
            // list.
            if (string.IsNullOrEmpty(propertyName) || !_errors.ContainsKey(propertyName))
                return null;
            return new List<string> { _errors[propertyName] };
        }

        public bool HasErrors => _errors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void AddError(string propertyName, string errorMsg)
        {
            if (_errors.ContainsKey(propertyName))
                return;

            _errors[propertyName] = errorMsg;
            OnErrorsChanged(propertyName);
        }

        private void RemoveError(string propertyName)
        {
            if (!_errors.ContainsKey(propertyName))
                return;

            _errors.Remove(propertyName);
            OnErrorsChanged(propertyName);
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion


        private void SyncStringsFromGeometry()
        {
            // Trend, plunge and length are not stored; they are derived from the geometry on each
            // sync.
            var (trend, plunge, length) = LineSegmentStructuralElementGeometryConverter.ToTrendPlungeLength(_geometry);
            _startX = ToString(_geometry.StartX + _offset.X);
            _startY = ToString(_geometry.StartY + _offset.Y);
            _startZ = ToString(_geometry.StartZ + _offset.Z);
            _trend = ToString(trend);
            _plunge = ToString(plunge);
            _length = ToString(length);
        }

        /// <summary>
        /// "G" uses the current culture, as does double.TryParse below; PendingOrCurrent relies on
        /// this round trip to recognise unchanged text.
        /// </summary>
        private static string ToString(double value) => value.ToString("G");

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField(ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            // Two nulls, or equal strings, count as no change, so no validation and no
            // notification happen.
            if (field == null && value == null)
                return;

            if (field != null && value != null && field == value)
                return;

            field = value;
            // Validation runs before PropertyChanged, so listeners already see the new error state
            // when notified.
            ValidateAndUpdateGeometry(propertyName, value);
            OnPropertyChanged(propertyName);
        }

        private void ValidateAndUpdateGeometry(string propertyName, string value)
        {
            // Clears only the edited property's error; errors on other properties stay, so IsValid
            // remains false until each bad field is corrected.
            RemoveError(propertyName);

            // Parse: update the changed field; others keep pending typed text, else current _geometry
            double startX = PendingOrCurrent(_startX, _geometry.StartX, _offset.X);
            // The edited field's own text is also picked up here; the switch below parses it again
            // and records any error.
            double startY = PendingOrCurrent(_startY, _geometry.StartY, _offset.Y);
            double startZ = PendingOrCurrent(_startZ, _geometry.StartZ, _offset.Z);
            // Trend, plunge and length keep text typed but not yet applied, else are re-derived
            // from the current geometry, so an unchanged field keeps its value after a rebuild.
            var (trend, plunge, length) = LineSegmentStructuralElementGeometryConverter.ToTrendPlungeLength(_geometry);
            trend = PendingOrCurrent(_trend, trend, 0);
            plunge = PendingOrCurrent(_plunge, plunge, 0);
            length = PendingOrCurrent(_length, length, 0);

            // When parsing or validation fails, the value from PendingOrCurrent stays, and the
            // recorded error blocks the rebuild anyway.
            switch (propertyName)
            {
                case nameof(StartX):
                    if (!TryParseNumeric(propertyName, value, out double x))
                        break;
                    // Converts the shown coordinate back into geometry space by removing the
                    // offset.
                    startX = x - _offset.X;
                    break;
                case nameof(StartY):
                    if (!TryParseNumeric(propertyName, value, out double y))
                        break;
                    startY = y - _offset.Y;
                    break;
                case nameof(StartZ):
                    if (!TryParseNumeric(propertyName, value, out double z))
                        break;
                    startZ = z - _offset.Z;
                    break;
                case nameof(Trend):
                    if (!TryParseNumeric(propertyName, value, out double trendVal))
                        break;
                    if (!GeometryDataValidator.ValidateTrend(trendVal, out string trendError))
                    {
                        AddError(propertyName, trendError);
                        break;
                    }
                    trend = trendVal;
                    break;
                case nameof(Plunge):
                    if (!TryParseNumeric(propertyName, value, out double plungeVal))
                        break;
                    if (!GeometryDataValidator.ValidatePlunge(plungeVal, out string plungeError))
                    {
                        AddError(propertyName, plungeError);
                        break;
                    }
                    plunge = plungeVal;
                    break;
                case nameof(Length):
                    if (!TryParseNumeric(propertyName, value, out double lengthVal))
                        break;
                    if (!GeometryDataValidator.ValidateLength(lengthVal, out string lengthError))
                    {
                        AddError(propertyName, lengthError);
                        break;
                    }
                    length = lengthVal;
                    break;
            }

            // An error on any property, not only the edited one, blocks the rebuild.
            IsValid = !HasErrors;
            if (!IsValid)
                return;

            // Valid: create geometry and sync
            _geometry = LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength(startX, startY, startZ, trend, plunge, length);

            // Update all strings from the new geometry
            SyncStringsFromGeometry();

            // All six are raised because the rebuild may reformat every string, e.g. typed "1.50"
            // comes back as "1.5".
            OnPropertyChanged(nameof(StartX));
            OnPropertyChanged(nameof(StartY));
            OnPropertyChanged(nameof(StartZ));
            OnPropertyChanged(nameof(Trend));
            OnPropertyChanged(nameof(Plunge));
            OnPropertyChanged(nameof(Length));
        }

        /// <summary>
        /// Text that differs from the formatted current value and parses is pending input and is
        /// shifted into geometry space; otherwise current is kept. With current 2 and offset 100,
        /// "102" gives 2, "105" gives 5, and "abc" gives 2.
        /// </summary>
        private static double PendingOrCurrent(string text, double current, double offset)
        {
            if (text != ToString(current + offset) && double.TryParse(text, out double parsed))
                return parsed - offset;
            return current;
        }

        private bool TryParseNumeric(string propertyName, string value, out double result)
        {
            // On failure this records NonNumericError; the out value is 0, but every caller breaks
            // before using it.
            var ok = double.TryParse(value, out result);
            if (!ok)
                AddError(propertyName, NonNumericError);
            return ok;
        }
    }
}
