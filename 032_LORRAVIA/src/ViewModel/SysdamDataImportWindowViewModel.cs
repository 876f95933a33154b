using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ViewModel
{
    /// <summary>
    /// Picks the date whose water elevations are imported from a Sysdam file: each sensor gives
    /// one point at its East and North coordinates with its reading at that date as elevation.
    /// </summary>
    public class SysdamDataImportWindowViewModel : DialogViewModelBase
    {
        private readonly IDictionary<string, SysdamDataInfo> _instruments;
        private readonly SysdamDupEntry _dupEntry;

        public SysdamDataImportWindowViewModel(IDictionary<string, SysdamDataInfo> instruments, DateTime beginDate, DateTime endDate, SysdamDupEntry dupEntry)
        {
            _instruments = instruments ?? new Dictionary<string, SysdamDataInfo>();
            _dupEntry = dupEntry;
            BeginDate = beginDate;
            EndDate = endDate;
            AvailableDates = _instruments.Values.SelectMany(info => info.TimeDataDictionary.Keys)
                                                .Where(time => time >= beginDate && time <= endDate)
                                                .Distinct()
                                                .OrderBy(time => time)
                                                .ToList();
            _selectedDate = AvailableDates.Count > 0 ? AvailableDates[AvailableDates.Count - 1] : endDate;
        }

        public override string DefaultTitle => "Import Sysdam Data";

        /// <summary>
        /// The earliest and latest reading of the file.
        /// </summary>
        public DateTime BeginDate { get; }
        public DateTime EndDate { get; }

        /// <summary>
        /// The times of the file's readings, earliest first.
        /// </summary>
        public List<DateTime> AvailableDates { get; }

        private DateTime _selectedDate;
        /// <summary>
        /// The date imported; the latest reading to begin with.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                _selectedDate = value;
                OnPropertyChanged();
            }
        }

        public override bool CanOkay(object parameter)
        {
            return AvailableDates.Count > 0;
        }

        /// <summary>
        /// One point per sensor with a reading at or before the selected date: (East, North, the
        /// latest such reading). Of repeated readings at that time the first or the last is taken,
        /// as chosen. Sensors with no reading by then are left out.
        /// </summary>
        public List<PointXYZ> GetWaterElevationData()
        {
            var points = new List<PointXYZ>();
            foreach (SysdamDataInfo info in _instruments.Values)
            {
                var readings = info.TimeDataDictionary.Where(pair => pair.Key <= SelectedDate).ToList();
                if (readings.Count == 0)
                {
                    continue;
                }
                List<double> values = readings.OrderBy(pair => pair.Key).Last().Value;
                double value = values.Count > (int)_dupEntry ? values[(int)_dupEntry] : values[0];
                points.Add(new PointXYZ { X = info.East, Y = info.North, Z = value });
            }
            return points;
        }
    }
}
