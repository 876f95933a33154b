/*
 * Keeps the thresholds, colours, transparencies and visibility switches for showing mesh quality,
 * plus element counts and triangle sets that other code fills in. Most setters raise a change
 * notification only when the value differs; the two element-visibility switches raise one on every
 * set. Settings round-trip through a string dictionary: MeshQualitySettingsToDictionary writes ten
 * keys and MeshQualityFromDictionary reads the same keys back straight into the fields, so loading
 * raises no notifications. The counts, triangle sets, ShowMeshQuality, ShowHighlighter and
 * IsMeshUpdated are not part of that round trip.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Examine3
{
    public class MeshQualitySetting : PropertyChangedRaiser
    { 
        #region Fields

        private double _sideLengthRatio;
        private double _minAngle;
        private double _maxAngle;
        private Color _poorQltyElmtColor;
        private Color _invertedElmtColor;
        private double _poorQltyElmtTransparency;
        private double _invertedElmtTransparency;
        private double _highlighterTransparency;
        private bool _showPoorQltyElements;
        private bool _showInvertedElements;
        private bool _showHighlighter;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Sets the fields directly, so building the object raises no change notifications.
        /// </summary>
        public MeshQualitySetting()
        {
            _sideLengthRatio = 30.0;
            _minAngle = 2.0; //degree
            _maxAngle = 175.0; //degree

            _poorQltyElmtColor = Color.FromArgb(255, 255, 0, 0);
            _invertedElmtColor = Color.FromArgb(255, 0, 0, 255);

            _poorQltyElmtTransparency = 1.0;
            _invertedElmtTransparency = 1.0;
            _highlighterTransparency = .25;
            ShowMeshQuality = true;
            _showPoorQltyElements = true;
            _showInvertedElements = true;
            _showHighlighter = false;

            // The element counts start at -1, which stays in place until other code stores real
            // counts.
            PoorQltyElmtNumber = -1;
            TotalElmtNumber = -1;
            PoorSideLengthElmtNumber = -1;
            PoorMinAngleElmtNumber = -1;
            PoorMaxAngleElmtNumber = -1;
            InvertedElmtNumber = -1;

            IsMeshUpdated = false;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Uses the property setters, so each value that actually changes raises its notification.
        /// The visibility switches other than ShowHighlighter, the counts and the triangle sets are
        /// left as they are.
        /// </summary>
        public void Restore_Defaults()
        {
            SideLengthRatio = 30.0;
            MinAngle = 2.0;
            MaxAngle = 175.0;

            PoorQltyElmtColor = Color.FromArgb(255, 255, 0, 0);
            InvertedElmtColor = Color.FromArgb(255, 0, 0, 255);

            PoorQltyElmtTransparency = 1.0;
            InvertedElmtTransparency = 1.0;
            HighlighterTransparency = .25;
            ShowHighlighter = false;
        }

        #endregion Methods

        #region Properties

        public double SideLengthRatio
        {
            get
            {
                return _sideLengthRatio;
            }
            set
            {
                // Equals on the new value skips both the store and the notification when nothing
                // changes; the other guarded setters follow the same pattern.
                if (!value.Equals(_sideLengthRatio))
                {
                    _sideLengthRatio = value;
                    RaisePropertyChanged("SideLengthRatio");
                }
            }
        }

        public double MinAngle
        {
            get
            {
                return _minAngle;
            }
            set
            {
                if (!value.Equals(_minAngle))
                {
                    _minAngle = value;
                    RaisePropertyChanged("MinAngle");
                }
            }
        }

        public double MaxAngle
        {
            get
            {
                return _maxAngle;
            }
            set
            {
                if (!value.Equals(_maxAngle))
                {
                    _maxAngle = value;
                    RaisePropertyChanged("MaxAngle");
                }
            }
        }

        public Color PoorQltyElmtColor
        {
            get
            {
                return _poorQltyElmtColor;
            }
            set
            {
                if (!value.Equals(_poorQltyElmtColor))
                {
                    _poorQltyElmtColor = value;
                    RaisePropertyChanged("PoorQltyElmtColor");
                }
            }
        }

        public Color InvertedElmtColor
        {
            get
            {
                return _invertedElmtColor;
            }
            set
            {
                if (!value.Equals(_invertedElmtColor))
                {
                    _invertedElmtColor = value;
                    RaisePropertyChanged("InvertedElmtColor");
                }
            }
        }

        public double PoorQltyElmtTransparency
        {
            get
            {
                return _poorQltyElmtTransparency;
            }
            set
            {
                if (!value.Equals(_poorQltyElmtTransparency))
                {
                    _poorQltyElmtTransparency = value;
                    RaisePropertyChanged("PoorQltyElmtTransparency");
                }
            }
        }

        public double InvertedElmtTransparency
        {
            get
            {
                return _invertedElmtTransparency;
            }
            set
            {
                if (!value.Equals(_invertedElmtTransparency))
                {
                    _invertedElmtTransparency = value;
                    RaisePropertyChanged("InvertedElmtTransparency");
                }
            }
        }

        public double HighlighterTransparency
        {
            get
            {
                return _highlighterTransparency;
            }
            set
            {
                if (!value.Equals(_highlighterTransparency))
                {
                    _highlighterTransparency = value;
                    RaisePropertyChanged("HighlighterTransparency");
                }
            }
        }

        public bool ShowMeshQuality { get; set; }

        public bool ShowPoorQltyElements
        {
            get
            {
                return _showPoorQltyElements;
            }
            // Unlike most setters here, this one has no equality check, so every assignment raises
            // a notification even when the value is the same.
            set
            {
                _showPoorQltyElements = value;
                RaisePropertyChanged("ShowPoorQltyElements");
            }
        }

        public bool ShowInvertedElements
        {
            get
            {
                return _showInvertedElements;
            }
            set
            {
                _showInvertedElements = value;
                RaisePropertyChanged("ShowInvertedElements");
            }
        }

        public bool ShowHighlighter
        {
            get
            {
                return _showHighlighter;
            }
            set
            {
                if (!value.Equals(_showHighlighter))
                {
                    _showHighlighter = value;
                    RaisePropertyChanged("ShowHighlighter");
                }
            }
        }

        public int PoorQltyElmtNumber { get; set; }

        public int TotalElmtNumber { get; set; }

        public int PoorSideLengthElmtNumber { get; set; }

        public int PoorMinAngleElmtNumber { get; set; }

        public int PoorMaxAngleElmtNumber { get; set; }

        public int InvertedElmtNumber { get; set; }

        /// <summary>
        /// Share of poor elements as a percentage, rounded to one decimal with halves rounded away
        /// from zero. Example: 3 poor of 40 total gives 7.5. A total of 0 returns 0 instead of
        /// dividing.
        /// </summary>
        public double PercentPoorQltyElmts
        {
            get
            {
                if (TotalElmtNumber != 0)
                {
                    return System.Math.Round(((double)PoorQltyElmtNumber)/TotalElmtNumber*100,
                        1, System.MidpointRounding.AwayFromZero);
                }
                return 0;
            }
        }

        /// <summary>
        /// Poor-quality triangles grouped under a string key; nothing in this class fills or reads
        /// the collection.
        /// </summary>
        public Dictionary<string, List<IndexTriangle>> PoorQltyTrisWithUID { get; set; }

        public Dictionary<string, List<IndexTriangle>> InvertedTrisWithUID { get; set; }

        public bool IsMeshUpdated { get; set; }

        #endregion Properties

        #region Map Serialization

        /// <summary>
        /// Stores each value as its ToString text. Dictionary.Add throws if a key is already
        /// present, so the map must not already hold any of these ten keys. The map is passed by
        /// ref but is never replaced, only added to.
        /// </summary>
        public void MeshQualitySettingsToDictionary(ref Dictionary<string, object> meshQualitySettingsMap)
        {
            meshQualitySettingsMap.Add("SideLengthRatio", SideLengthRatio.ToString());
            meshQualitySettingsMap.Add("MinAngle", MinAngle.ToString());
            meshQualitySettingsMap.Add("MaxAngle", MaxAngle.ToString());

            meshQualitySettingsMap.Add("PoorQltyElmtColor", PoorQltyElmtColor.ToString());
            meshQualitySettingsMap.Add("InvertedElmtColor", InvertedElmtColor.ToString());

            meshQualitySettingsMap.Add("PoorQltyElmtTransparency", PoorQltyElmtTransparency.ToString());
            meshQualitySettingsMap.Add("InvertedElmtTransparency", InvertedElmtTransparency.ToString());
            meshQualitySettingsMap.Add("HighlighterTransparency", HighlighterTransparency.ToString());

            meshQualitySettingsMap.Add("ShowPoorQltyElements", ShowPoorQltyElements.ToString());
            meshQualitySettingsMap.Add("ShowInvertedElements", ShowInvertedElements.ToString());
        }

        public void MeshQualityFromDictionary(Dictionary<string, object> meshQualitySettingsMap)
        {
            // A null or empty map leaves every setting as it is.
            if (meshQualitySettingsMap == null || meshQualitySettingsMap.Count == 0)
            {
                return;
            }

            object value;
            if (meshQualitySettingsMap.TryGetValue("SideLengthRatio", out value))
            {
                // Double.TryParse sets the field to 0 when the text does not parse or the stored
                // value is not a string. Numbers are written and parsed with the current culture,
                // so both ends need the same culture. The other numeric and bool keys behave the
                // same way.
                Double.TryParse(value as string, out _sideLengthRatio);
            }

            if (meshQualitySettingsMap.TryGetValue("MinAngle", out value))
            {
                Double.TryParse(value as string, out _minAngle);
            }

            if (meshQualitySettingsMap.TryGetValue("MaxAngle", out value))
            {
                Double.TryParse(value as string, out _maxAngle);
            }

            if (meshQualitySettingsMap.TryGetValue("PoorQltyElmtColor", out value))
            {
                // Reads back the text written by Color.ToString; text that ColorConverter cannot
                // parse throws instead of being skipped.
                _poorQltyElmtColor = (Color)ColorConverter.ConvertFromString(value as string);
            }

            if (meshQualitySettingsMap.TryGetValue("InvertedElmtColor", out value))
            {
                _invertedElmtColor = (Color)ColorConverter.ConvertFromString(value as string);
            }

            if (meshQualitySettingsMap.TryGetValue("PoorQltyElmtTransparency", out value))
            {
                Double.TryParse(value as string, out _poorQltyElmtTransparency);
            }

            if (meshQualitySettingsMap.TryGetValue("InvertedElmtTransparency", out value))
            {
                Double.TryParse(value as string, out _invertedElmtTransparency);
            }

            if (meshQualitySettingsMap.TryGetValue("HighlighterTransparency", out value))
            {
                Double.TryParse(value as string, out _highlighterTransparency);
            }

            if (meshQualitySettingsMap.TryGetValue("ShowPoorQltyElements", out value))
            {
                bool.TryParse(value as string, out _showPoorQltyElements);
            }

            if (meshQualitySettingsMap.TryGetValue("ShowInvertedElements", out value))
            {
                bool.TryParse(value as string, out _showInvertedElements);
            }
        }
        #endregion Map Serialization
    }
}
