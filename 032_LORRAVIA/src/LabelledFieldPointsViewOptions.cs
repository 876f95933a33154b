namespace LORRAVIA
{
    /// <summary>
    /// The viewport options: what kind of labels to show alongside the fieldpoints
    /// </summary>
    public class LabelledFieldPointsViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// The view model that owns this view option module
        /// </summary>
        public FieldPointNodeView Owner { get; private set; }

        /// <summary>
        /// Constructs an instance of the options for a labelled field point node
        /// </summary>
        /// <param name="ownerView"></param>
        /// <param name="defaultShowSampleIndices"></param>
        /// <param name="defaultShowSampleLocations"></param>
        /// <param name="defaultShowSampleValues"></param>
        /// <param name="inResultsView"></param>
        public LabelledFieldPointsViewOptions(FieldPointNodeView ownerView, bool defaultShowSampleIndices=false, bool defaultShowSampleLocations=false, bool defaultShowSampleValues=false, bool inResultsView=false)
        {
            // Defaults go straight into the fields, so building the options raises no
            // PropertyChanged.
            _showSampleIndices = defaultShowSampleIndices;
            _showSampleLocations = defaultShowSampleLocations;
            _showSampleValues = defaultShowSampleValues;
            _inResultsView = inResultsView;
            Owner = ownerView;
        }

        #region ShowSampleIndices

        /// <summary>
        /// Whether the index of each sampled point will be shown as a label.
        /// </summary>
        public bool ShowSampleIndices
        {
            get
            {
                return _showSampleIndices;
            }
            set
            {
                // Notification is raised only on an actual change, which keeps listeners from
                // rebuilding labels when the same value is set again.
                if(_showSampleIndices != value)
                {
                    _showSampleIndices = value;
                    this.RaisePropertyChanged("ShowSampleIndices");
                }
            }
        }
        /// <summary>
        /// Whether the index of each sampled point will be shown.
        /// </summary>
        private bool _showSampleIndices;
        #endregion ShowSampleIndices
        #region ShowSampleLocations

        /// <summary>
        /// Whether the location of each sampled point will be shown as a label.
        /// </summary>
        public bool ShowSampleLocations
        {
            get
            {
                return _showSampleLocations;
            }
            set
            {
                if(_showSampleLocations != value)
                {
                    _showSampleLocations = value;
                    this.RaisePropertyChanged("ShowSampleLocations");
                }
            }
        }
        /// <summary>
        /// Whether the location of each sampled point will be shown as a label.
        /// </summary>
        private bool _showSampleLocations;

        #endregion ShowSampleLocations
        #region ShowSampleValues

        /// <summary>
        /// Whether the value of the field at each sampled point will be shown as a label.
        /// </summary>
        public bool ShowSampleValues
        {
            get
            {
                return _showSampleValues;
            }
            set
            {
                if(_showSampleValues != value)
                {
                    _showSampleValues = value;
                    this.RaisePropertyChanged("ShowSampleValues");
                }
            }
        }
        /// <summary>
        /// Whether the value of the field at each sampled point will be shown as a label.
        /// </summary>
        private bool _showSampleValues;

        #endregion ShowSampleValues

        #region InResultsView

        /// <summary>
        /// Whether this instance is used by a FieldPointNodeViewWithResultView or not
        /// </summary>
        public bool InResultsView
        {
            get { return _inResultsView; }
            set 
            {
                if (_inResultsView != value)
                {
                    _inResultsView = value;
                    this.RaisePropertyChanged("InResultsView");
                }
            }
        }

        /// <summary>
        /// Whether this instance is used by a FieldPointNodeViewWithResultView or not
        /// </summary>
        private bool _inResultsView;
        #endregion InResultsView
    }
}
