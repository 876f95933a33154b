/*
 * Holds one excavation section's start position, length and last-section flag. Each setter raises
 * a change notification only when the value differs. Position and length changes pass the old and
 * new values, while the flag passes only its name.
 */
namespace LORRAVIA
{
    public class SequenceSection: PropertyChangedRaiser
    {
        double _startPosition;
        double _length;
        bool _isLastSection;
        /// <summary>
        /// Setters run in field order. Since fields start at zero and false, constructing with
        /// those values raises no notification.
        /// </summary>
        public SequenceSection(double startPosition, double length, bool isLastSection=false)
        {
            Length = length; StartPosition = startPosition;IsLastSection = isLastSection;
        }
        public SequenceSection(SequenceSection other)
        {
            this.StartPosition = other.StartPosition;
            this.Length = other.Length;
            this.IsLastSection = other.IsLastSection;
        }
        public double StartPosition
        {
            get
            {
                return _startPosition;
            }
            set
            {
                // Exact equality, so a value that differs by any amount raises a notification.
                if (_startPosition != value)
                {
                    var old = _startPosition;
                    _startPosition = value;
                    RaisePropertyChanged(nameof(StartPosition), old, _startPosition);
                }
            }
        }
        public double Length
        {
            get
            {
                return _length;
            }
            set
            {
                if (_length != value)
                {
                    var old = _length;
                    _length = value;
                    RaisePropertyChanged(nameof(Length), old, _length);
                }
            }
        }
        public bool IsLastSection
        {
            get
            {
                return _isLastSection;
            }
            set
            {
                if (_isLastSection != value)
                {
                    _isLastSection = value;
                    // Unlike the two doubles, this change notification carries no old or new
                    // value.
                    RaisePropertyChanged(nameof(IsLastSection));
                }
            }
        }
    }
    
}
