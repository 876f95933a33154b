/*
 * Holds the settings of an overlay grid: the minimum step, the tick spacing for major and minor
 * ticks, and whether the grid is visible. Every property setter raises a change notification so
 * that bound views refresh. Copy takes all four values from another instance through those
 * setters, so each copied value notifies as well.
 */
namespace LORRAVIA
{
    public class OverlayGridSettings : PropertyChangedRaiser
    {
        private double _minStep;
        private int _ticksBetweenMajors;
        private int _ticksBetweenMinors;
        private bool _isVisible;

        public double MinStep
        {
            get { return _minStep; }
            set
            {
                // Setters do not compare against the old value, so assigning the same value still
                // raises a notification.
                _minStep = value;
                RaisePropertyChanged("MinStep");
            }
        }
        public int TicksBetweenMajors
        {
            get { return _ticksBetweenMajors; }
            set
            {
                _ticksBetweenMajors = value;
                RaisePropertyChanged("TicksBetweenMajors");
            }
        }
        public int TicksBetweenMinors
        {
            get { return _ticksBetweenMinors; }
            set
            {
                _ticksBetweenMinors = value;
                RaisePropertyChanged("TicksBetweenMinors");
            }
        }
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                // IsVisible is the only property that sends its new value along with the
                // notification.
                RaisePropertyChanged("IsVisible", value);
            }
        }

        public OverlayGridSettings()
        {
            // IsVisible goes through its setter and notifies, while the other defaults (5 major, 1
            // minor, step 2) are written straight to the fields without notifications.
            IsVisible = false;
            _ticksBetweenMajors = 5;
            _ticksBetweenMinors = 1;
            _minStep = 2;
        }

        public void Copy(OverlayGridSettings source)
        {
            IsVisible = source.IsVisible;
            TicksBetweenMajors = source.TicksBetweenMajors;
            TicksBetweenMinors = source.TicksBetweenMinors;
            MinStep = source.MinStep;
        }
    }
}
