/*
 * Holds the options for probabilistic and sensitivity analysis, such as sample count, sampling
 * method, analysis type and a minima filter threshold, and raises change notifications when they
 * are set through the properties. The defaults come from the constructor and copyFrom duplicates
 * every field. fromXML and toXML use the same keys, so a saved file reloads to the same values. A
 * static helper scans a project's used properties and its seismic load to tell whether any
 * statistical distribution is in use.
 */
using LORRAVIA;
namespace Slide3
{
    public class StatisticsSettings : PropertyChangedRaiser, IXMLConvertible
    {
        public enum SamplingMethod
        {
            [DescriptionWithFileLabel("Monte-Carlo", "MonteCarlo")]
            MONTE_CARLO,
            [DescriptionWithFileLabel("Latin-Hypercube", "LatinHypercube")]
            LATIN_HYPERCUBE,
            [DescriptionWithFileLabel("Response Surface", "ResponseSurface")]
            RESPONSE_SURFACE
        }
        public enum StatsAnalysisType
        {
            [DescriptionWithFileLabel("Global Minimum", "GlobalMinimum")]
            GLOBAL_MIN,
            [DescriptionWithFileLabel("Overall Slope", "OverallSlope")]
            OVERALL_SLOPE,
            [DescriptionWithFileLabel("Multiple Minima", "MultipleMinima")]
            MULTIPLE_MINIMA
        }
        /// <summary>
        /// Backing fields for the two mode flags. The constructor, copyFrom and fromXML write all
        /// backing fields directly, so none of those paths raises change notifications.
        /// </summary>
        bool _is_probabilistic;
        bool _is_sensitivity;

        public StatisticsSettings()
        {
            _is_sensitivity = false;
            _is_probabilistic = false;
            // Defaults: 1000 samples, minima filtering on with a threshold of 5, Latin hypercube
            // sampling and global-minimum analysis, with both analysis modes off.
            _num_samples = 1000;
            _filterFSAbove = 5;
            _is_filter_minima = true;
            _sampling_method = SamplingMethod.LATIN_HYPERCUBE;
            _stats_analysis_type = StatsAnalysisType.GLOBAL_MIN;
        }

        public StatisticsSettings(StatisticsSettings other)
        {
            copyFrom(other);
        }

        /// <summary>
        /// Copies each backing field straight across without going through the setters, so bindings
        /// on this instance are not told about the new values.
        /// </summary>
        public virtual void copyFrom(StatisticsSettings other)
        {
            this._is_sensitivity = other._is_sensitivity;
            this._is_probabilistic = other._is_probabilistic;
            this._num_samples = other._num_samples;
            this._is_filter_minima = other._is_filter_minima;
            this._filterFSAbove = other._filterFSAbove;
            this._sampling_method = other._sampling_method;
            this._stats_analysis_type = other._stats_analysis_type;
        }
        public void fromXML(LORRAVIA.XObjectElement xStatsSettings, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            if (xStatsSettings == null)
            {
                return;
            }
            // Each key falls back to the value already held, so a file that lacks a key keeps the
            // constructor default for it. The key strings must match those in toXML exactly, or
            // values are silently left at their defaults.
            _is_sensitivity = xStatsSettings.Item("is_sensitivity", _is_sensitivity);
            _is_probabilistic = xStatsSettings.Item("is_probabilistic", _is_probabilistic);
            _num_samples = xStatsSettings.Item("num_samples", _num_samples);
            _is_filter_minima = xStatsSettings.Item("is_filter_minima", _is_filter_minima);
            _filterFSAbove = xStatsSettings.Item("FilterFSAbove", _filterFSAbove);
            _sampling_method = xStatsSettings.Item<SamplingMethod>("sampling_method", _sampling_method);
            _stats_analysis_type = xStatsSettings.Item<StatsAnalysisType>("stats_analysis_type", _stats_analysis_type);
        }

        /// <summary>
        /// Writes the same keys that fromXML reads and returns the element it was given.
        /// </summary>
        public LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStatsSettings, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            xStatsSettings.Item("is_sensitivity", _is_sensitivity);
            xStatsSettings.Item("is_probabilistic", _is_probabilistic);
            xStatsSettings.Item("num_samples", _num_samples);
            xStatsSettings.Item("is_filter_minima", _is_filter_minima);
            xStatsSettings.Item("FilterFSAbove", _filterFSAbove);
            xStatsSettings.Item<SamplingMethod>("sampling_method", _sampling_method);
            xStatsSettings.Item<StatsAnalysisType>("stats_analysis_type", _stats_analysis_type);
            return xStatsSettings;
        }

        public bool is_probabilistic
        {
            get { return _is_probabilistic; }
            set
            {
                // Setters notify only on a real change, so assigning the current value raises
                // nothing; the properties below follow the same pattern.
                if (value != _is_probabilistic)
                {
                    _is_probabilistic = value;
                    RaisePropertyChanged("is_probabilistic");
                }
            }
        }

        public bool is_sensitivity
        {
            get { return _is_sensitivity; }
            set
            {
                if (value != _is_sensitivity)
                {
                    _is_sensitivity = value;
                    RaisePropertyChanged("is_sensitivity");
                }
            }
        }

        int _num_samples;
        public int num_samples
        {
            get { return _num_samples; }
            set
            {
                if (value != _num_samples)
                {
                    _num_samples = value;
                    RaisePropertyChanged("num_samples");
                }
            }
        }

        StatsAnalysisType _stats_analysis_type;
        public StatsAnalysisType stats_analysis_type
        {
            get { return _stats_analysis_type; }
            set
            {
                if (value != _stats_analysis_type)
                {
                    _stats_analysis_type = value;
                    RaisePropertyChanged("stats_analysis_type");
                }
            }
        }

        SamplingMethod _sampling_method;
        public SamplingMethod sampling_method
        {
            get { return _sampling_method; }
            set
            {
                if (value != _sampling_method)
                {
                    _sampling_method = value;
                    RaisePropertyChanged("sampling_method");
                }
            }
        }

        double _filterFSAbove;
        public double FilterFSAbove
        {
            get { return _filterFSAbove; }
            set
            {
                // Exact double comparison: any different value, however small the gap, counts as a
                // change and notifies.
                if (value != _filterFSAbove)
                {
                    _filterFSAbove = value;
                    RaisePropertyChanged("FilterFSAbove");
                }
            }
        }

        bool _is_filter_minima;
        public bool is_filter_minima
        {
            get { return _is_filter_minima; }
            set
            {
                if (value != _is_filter_minima)
                {
                    _is_filter_minima = value;
                    RaisePropertyChanged("is_filter_minima");
                }
            }
        }

        /// <summary>
        /// Both checks also require the probabilistic flag, so a stored overall-slope or
        /// multiple-minima type counts for nothing while is_probabilistic is false.
        /// </summary>
        public bool IsOverallSlope() { return is_probabilistic && stats_analysis_type == StatsAnalysisType.OVERALL_SLOPE; }
        public bool IsMultipleMinima() { return is_probabilistic && stats_analysis_type == StatsAnalysisType.MULTIPLE_MINIMA; }

        /// <summary>
        /// Returns true if a used material or bolt, or the seismic load, has any statistical
        /// property whose distribution is not NONE, or if a used material has DefineByCOV set.
        /// </summary>
        public static bool IsAnyInUseStatsDefined(SlideProject proj)
        {
            bool anyStatsDefined = false;
            var usedProps = proj.UsedProperties;
            foreach (var item in usedProps)
            {

                // Only MaterialData and SlideBoltData items are checked; any other kind of used
                // property is skipped.
                if (item is MaterialData mat)
                {
                    var actual_props = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(mat, proj);
                    foreach (var stat_prop in actual_props)
                    {
                        if (stat_prop.dist != LORRAVIA.StatsDistribution.StatsDistributionType.STATISTICS_NONE)
                        {
                            anyStatsDefined = true;
                            // This break leaves only the inner loop; the check at the end of the
                            // outer loop then stops the scan.
                            break;
                        }
                    }
                    // DefineByCOV counts on its own, so a material with every distribution set to
                    // NONE but DefineByCOV true still makes the result true.
                    if (mat.DefineByCOV)
                    {
                        anyStatsDefined = true;
                        break;
                    }
                }
                else if (item is SlideBoltData bolt)
                {
                    var actual_props = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(bolt, proj);
                    foreach (var stat_prop in actual_props)
                    {
                        if (stat_prop.dist != LORRAVIA.StatsDistribution.StatsDistributionType.STATISTICS_NONE)
                        {
                            anyStatsDefined = true;
                            break;
                        }
                    }
                }
                if (anyStatsDefined)
                    break;
            }

            //~ seismic load
            foreach (var stat_prop in LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(proj.SeismicLoad, proj))
            {
                // The seismic load is scanned even when an earlier property has already matched;
                // it can only turn the result true, never back to false.
                if (stat_prop.dist != LORRAVIA.StatsDistribution.StatsDistributionType.STATISTICS_NONE)
                {
                    anyStatsDefined = true;
                    break;
                }
            }

            // Example: one used material with every distribution NONE and DefineByCOV false, plus
            // a seismic load with any non-NONE distribution on one property, returns true.
            return anyStatsDefined;
        }
    }
}
