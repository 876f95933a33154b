/*
 * Holds a validation profile with two numeric thresholds, a clean flag and a report text. Clean
 * and Report raise property-changed notifications only when their value actually changes.
 */
namespace LORRAVIA
{
    public class ValidationReporter : ValidationProfile
    {
        private bool _clean = false;

        public double DehedralAngle { get; set; } = 160;
        public double AspectRatio { get; set; } = 35;

        

        /// <summary>
        /// An empty string rather than null, so a reader of Report never gets null before the first
        /// assignment.
        /// </summary>
        private string _report = "";

        public ValidationReporter() : base(true, true, true, false, true, true)
        {
            // The constructor sets Clean to true, which overrides the false field initialiser.
            _clean = true;
        }

        public bool Clean
        {
            get { return _clean; }
            set
            {
                // The value is stored before the comparison, so the notification fires only on a
                // real change.
                bool oldValue = _clean;
                _clean = value;
                if (oldValue != value)
                {
                    RaisePropertyChanged(nameof(Clean), oldValue, value);
                }
            }
        }

        public string Report
        {
            get { return _report; }
            set
            {
                if (value != _report)
                {
                    string oldValue = _report;
                    _report = value;
                    RaisePropertyChanged(nameof(Report), oldValue, value);
                }
            }
        }
    }
}
