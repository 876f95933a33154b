namespace LORRAVIA
{
    /// <summary>
    /// View model of a contour legend: the contour range it shows, and whether it shows the
    /// range's custom intervals. The contour options give it to the custom intervals window,
    /// which works on a copy.
    /// </summary>
    public class LegendViewModel : PropertyChangedRaiser
    {
        public LegendViewModel()
        {
        }

        /// <summary>
        /// A copy showing the same range in the same way.
        /// </summary>
        public LegendViewModel(LegendViewModel other)
        {
            if (other != null)
            {
                _contourRange = other.ContourRange;
                _isCustomLegend = other.IsCustomLegend;
            }
        }

        private ContourRange _contourRange;
        /// <summary>
        /// The range whose samples the legend lists.
        /// </summary>
        public ContourRange ContourRange
        {
            get { return _contourRange; }
            set
            {
                _contourRange = value;
                RaisePropertyChanged(nameof(ContourRange));
            }
        }

        private bool _isCustomLegend;
        /// <summary>
        /// Whether the legend shows the range's custom intervals.
        /// </summary>
        public bool IsCustomLegend
        {
            get { return _isCustomLegend; }
            private set { _set_field_and_notify_if_changed(ref _isCustomLegend, value); }
        }

        /// <summary>
        /// Redraws the legend from the range's current samples, as a custom-interval legend or not.
        /// </summary>
        public void updateCustomLegend(bool isCustom)
        {
            IsCustomLegend = isCustom;
            RaisePropertyChanged(nameof(ContourRange));
        }
    }
}
