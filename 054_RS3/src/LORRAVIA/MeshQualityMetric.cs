using System;
using System.Windows.Media;
using RFCCollections;

namespace LORRAVIA
{
    /// <summary>
    /// Class that holds information about a metric that is defined by the mesh
    /// kernel.
    /// </summary>
    public class MeshQualityMetric : PropertyChangedRaiser
    {
        /// <summary>
        /// Array of default colours for metrics
        /// </summary>
        public static Color[] DEFAULT_COLOURS = { Color.FromArgb(255, 255, 0, 0), Color.FromArgb(255, 0, 128, 0),
                                              Color.FromArgb(255, 0, 0, 255), Color.FromArgb(255, 128, 0, 128),
                                              Color.FromArgb(255, 255, 104, 32)};

        #region Private Variables

        /// <summary>
        /// The values after the name hold the current user choices; the readonly fields below are
        /// what SetDefaults restores them to.
        /// </summary>
        private string _name;
        private bool _draw;
        private Color _colour;
        private double _queryMin;
        private double _queryMax;
        private double _min;
        private double _max;
        private int _numberBadElements;
        private int _numberElements;

        //default vars
        private readonly bool _defaultDraw;
        private readonly Color _defaultColour;
        private readonly double _defaultQueryMin;
        private readonly double _defaultQueryMax;

        #endregion Private Variables

        #region Constructor

        /// <summary>
        /// Creates a new mesh quality metric without a query.
        /// </summary>
        /// <param name="name">Name of the metric</param>
        /// <param name="defaultDraw">Default to draw</param>
        /// <param name="defaultColour">Default colour to use in drawing</param>
        /// <param name="defaultQueryMin">Default query minimum</param>
        /// <param name="defaultQueryMax">Default query maximum</param>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="numberElements">Total number of elements</param>
        public MeshQualityMetric(string name, bool defaultDraw, Color defaultColour,
                                 double defaultQueryMin, double defaultQueryMax,
                                 double min, double max, int numberElements)
        {
            _name = name;
            _defaultDraw = defaultDraw;
            _defaultColour = defaultColour;
            _defaultQueryMin = defaultQueryMin;
            _defaultQueryMax = defaultQueryMax;
            _min = min;
            _max = max;
            // Set before NumberElements so the percentage stays well defined; -1 stands for "not
            // counted yet".
            this.NumberBadElements = -1;
            this.NumberElements = numberElements;
            this.SetDefaults();
        }

        /// <summary>
        /// Creates a no stats metric: first time meshed
        /// </summary>
        public MeshQualityMetric()
        {
            _name = "N/A: No Mesh Stats.";
            _defaultDraw = false;
            _defaultColour = Color.FromArgb(255, 255, 255, 255);
            _defaultQueryMin = -1;
            _defaultQueryMax = -1;
            _min = -1;
            _max = -1;
            // With NumberElements at -1, the percentage reads -10000 rather than 0.
            this.NumberBadElements = 100;
            this.NumberElements = -1;
            this.SetDefaults();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="m">MeshQualityMetric to copy.</param>
        public MeshQualityMetric(MeshQualityMetric m)
        {
            _name = m._name;
            _defaultDraw = m._defaultDraw;
            _defaultColour = m._defaultColour;
            _defaultQueryMin = m._defaultQueryMin;
            _defaultQueryMax = m._defaultQueryMax;
            _min = m._min;
            _max = m._max;
            this.NumberBadElements = m._numberBadElements;
            this.NumberElements = m._numberElements;
            // Draw and Colour take the source's defaults while the query range takes its current
            // values, so a copy does not keep the user's Draw or Colour choices.
            this.Draw = m._defaultDraw;
            this.Colour = m._defaultColour;
            this.QueryMin = m._queryMin;
            this.QueryMax = m._queryMax;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Sets the member variables to their defaults.
        /// </summary>
        public void SetDefaults()
        {
            this.Draw = _defaultDraw;
            this.Colour = _defaultColour;
            this.QueryMin = _defaultQueryMin;
            this.QueryMax = _defaultQueryMax;
        }

        #endregion Methods

        #region Public Properties

        /// <summary>
        /// Gets the name of the metric (Read Only)
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets or sets whether to draw the metric
        /// </summary>
        public bool Draw
        {
            get { return _draw; }

            set
            {
                // Property changes are raised only on a real change, so setting the same value
                // again sends no notification.
                if (!value.Equals(_draw))
                {
                    _draw = value;
                    RaisePropertyChanged("Draw");
                }
            }
        }

        /// <summary>
        /// Gets or sets the colour of the metric
        /// </summary>
        public Color Colour
        {
            get { return _colour; }
            set
            {
                if (!value.Equals(_colour))
                {
                    _colour = value;
                    RaisePropertyChanged("Colour");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum query
        /// </summary>
        public double QueryMin
        {
            get { return _queryMin; }
            set
            {
                if (!value.Equals(_queryMin))
                {
                    _queryMin = value;
                    RaisePropertyChanged("QueryMin");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum query
        /// </summary>
        public double QueryMax
        {
            get { return _queryMax; }
            set
            {
                if (!value.Equals(_queryMax))
                {
                    _queryMax = value;
                    RaisePropertyChanged("QueryMax");
                }
            }
        }

        /// <summary>
        /// Gets the minimum value
        /// </summary>
        public double Min
        {
            // Rounded for display only, to 2 decimals with halves rounded away from zero, e.g.
            // 1.005 shows as 1.01 when the double is stored exactly.
            get { return Math.Round(_min, 2, MidpointRounding.AwayFromZero); }
        }

        /// <summary>
        /// Gets the maximum value
        /// </summary>
        public double Max
        {
            get { return Math.Round(_max, 2, MidpointRounding.AwayFromZero); }
        }

        /// <summary>
        /// Gets or sets the number of bad elements.
        /// </summary>
        public int NumberBadElements
        {
            get { return _numberBadElements; }
            set
            {
                if (!value.Equals(_numberBadElements))
                {
                    _numberBadElements = value;
                    RaisePropertyChanged("NumberBadElements");
                    // PercentBadElements depends on this count, so its change is raised along with
                    // it.
                    RaisePropertyChanged("PercentBadElements");
                }
            }
        }

        /// <summary>
        /// Gets the percentage of bad elements. (Read Only)
        /// </summary>
        public double PercentBadElements
        {
            get
            {
                // When there are no elements the result is 0 rather than a division by zero;
                // negative counts still go through the division.
                if (_numberElements != 0)
                    return Math.Round((_numberBadElements / (double)_numberElements) * 100.0, 6, MidpointRounding.AwayFromZero);
                return 0;
            }
        }
        /// <summary>
        /// Private setter of number of elements
        /// </summary>
        private int NumberElements
        {
            set
            {
                if (!value.Equals(_numberElements))
                {
                    _numberElements = value;
                    RaisePropertyChanged("PercentBadElements");
                }
            }
        }
        #endregion Public Properties
    }

}
