using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// The begin and end dates picked from the dates of a time series (import windows with
    /// year and day combo boxes): the begin date is picked among the dates of a year, the end
    /// date among the dates of its year that are not before the begin date. Picks are by index
    /// into the candidate list given last.
    /// </summary>
    public class DatesController
    {
        private List<DateTime> _beginCandidates = new List<DateTime>();
        private List<DateTime> _endCandidates = new List<DateTime>();

        /// <summary>
        /// Begin and end start at the first and last of the dates.
        /// </summary>
        public DatesController(IEnumerable<DateTime> all_dates)
        {
            AllDates = (all_dates ?? Enumerable.Empty<DateTime>()).Distinct().OrderBy(date => date).ToList();
            if (AllDates.Count > 0)
            {
                BeginDate = AllDates[0];
                EndDate = AllDates[AllDates.Count - 1];
            }
        }

        /// <summary>
        /// The dates of the series, earliest first, each once.
        /// </summary>
        public List<DateTime> AllDates { get; }

        public DateTime BeginDate { get; private set; }
        public DateTime EndDate { get; private set; }

        /// <summary>
        /// The years of the dates, earliest first.
        /// </summary>
        public List<int> GetAllYears()
        {
            return AllDates.Select(date => date.Year).Distinct().ToList();
        }

        /// <summary>
        /// The dates of the year, which SetBeginDateByIndex then picks from.
        /// </summary>
        public List<DateTime> GetBeginDatesCandidates(int year)
        {
            _beginCandidates = AllDates.Where(date => date.Year == year).ToList();
            return _beginCandidates;
        }

        /// <summary>
        /// The dates of the year, only those not before the begin date when the end depends on
        /// it (the begin date is in the same year); SetEndDateByIndex then picks from them.
        /// </summary>
        public List<DateTime> GetEndDatesCandidates(int year, bool depends_on_begin_date)
        {
            _endCandidates = AllDates.Where(date => date.Year == year && (!depends_on_begin_date || date >= BeginDate)).ToList();
            return _endCandidates;
        }

        /// <summary>
        /// Takes the begin date at the index of the last begin candidates; an index outside them
        /// leaves the begin date as it is.
        /// </summary>
        public void SetBeginDateByIndex(int index)
        {
            if (index >= 0 && index < _beginCandidates.Count)
            {
                BeginDate = _beginCandidates[index];
            }
        }

        /// <summary>
        /// Takes the end date at the index of the last end candidates; an index outside them leaves
        /// the end date as it is.
        /// </summary>
        public void SetEndDateByIndex(int index)
        {
            if (index >= 0 && index < _endCandidates.Count)
            {
                EndDate = _endCandidates[index];
            }
        }

        /// <summary>
        /// Where the end date is in the list; -1 when it is not there.
        /// </summary>
        public int FindEndDateInList(List<DateTime> dates)
        {
            return dates?.IndexOf(EndDate) ?? -1;
        }
    }
}
