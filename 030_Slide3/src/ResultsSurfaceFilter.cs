/*
 * Holds the settings used to filter slip-surface results and raises a property-changed
 * notification from every setter. getFilterListString turns each SampleResultFilter into a
 * readable line. checkPassFilters tests one ResultSurfaceOutline against every filter and combines
 * the answers with AND or OR according to DataFilterAND. result_filter_type and show_selected_only
 * are stored and announced here but are not read by this class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORRAVIA;
using devDept.Geometry;

namespace Slide3 {
    public class ResultsSurfaceFilter : PropertyChangedRaiser {
        public enum ResultFilterType {
            [DescriptionWithFileLabel("All Types", "All")]
            ALL = 0,
            [DescriptionWithFileLabel("Unaltered surface results", "Unoptimized")]
            UNOPTIMIZED = 1,
            [DescriptionWithFileLabel("Altered surface results", "Optimized")]
            OPTIMIZED = 2,
            /// <summary>
            /// Count of the real members above, not a filter choice.
            /// </summary>
            NUM_OF_RESULT_FILTER_TYPE = 3
        }

        private List<SampleResultFilter> _filters;
        private ResultFilterType _result_filter_type;
        private bool _show_selected_only;
        private bool _dataFilterAND;

        public ResultsSurfaceFilter() {
            // By default only unaltered results are shown, and all data filters must pass.
            _result_filter_type = ResultFilterType.UNOPTIMIZED;
            _dataFilterAND = true;
            // Set through the property so the list is never null after construction.
            filters = new List<SampleResultFilter>();
        }

        public List<SampleResultFilter> filters {
            get {
                return _filters;
            }
            set {
                _filters = value;
                RaisePropertyChanged("filters");
            }
        }

        public ResultFilterType result_filter_type {
            get {
                return _result_filter_type;
            }
            set {
                _result_filter_type = value;
                RaisePropertyChanged("result_filter_type");
            }
        }

        public bool show_selected_only {
            get {
                return _show_selected_only;
            }
            set {
                _show_selected_only = value;
                RaisePropertyChanged("show_selected_only");
            }
        }

        public bool DataFilterAND
        {
            get
            {
                return _dataFilterAND;
            }
            set
            {
                _dataFilterAND = value;
                RaisePropertyChanged("DataFilterAND");
            }
        }

        /// <summary>
        /// Each line is the metric's enum description followed by the condition, e.g. " &gt;= 1.5"
        /// or " Min = 1, Max = 2". The bounds are formatted with the current culture. A filter type
        /// that is not listed adds only the description.
        /// </summary>
        public List<string> getFilterListString() {
            List<string> filterStrings = new List<string>();
            
            foreach (var filter in filters) {
                StringBuilder sb = new StringBuilder();
                sb.Append(EnumViewConverter.GetEnumDescription(filter.metric));
                switch (filter.filter_type) {
                    case SampleFilter.FilterType.FILTER_GREATER_THAN:
                        // Greater-than filters show only min, and less-than filters only max; the
                        // unused bound is left out of the text.
                        sb.AppendFormat(" > {0}", filter.min);
                        break;
                    case SampleFilter.FilterType.FILTER_GREATER_THAN_OR_EQUAL:
                        sb.AppendFormat(" >= {0}", filter.min);
                        break;
                    case SampleFilter.FilterType.FILTER_LESS_THAN:
                        sb.AppendFormat(" < {0}", filter.max);
                        break;
                    case SampleFilter.FilterType.FILTER_LESS_THAN_OR_EQUAL:
                        sb.AppendFormat(" <= {0}", filter.max);
                        break;
                    case SampleFilter.FilterType.FILTER_RANGE:
                        sb.AppendFormat(" Min = {0}, Max = {1}", filter.min, filter.max);
                        break;
                }
                filterStrings.Add(sb.ToString());
            }
            
            return filterStrings;
        }

        /// <summary>
        /// Filters are read against the outline's FOS, its iteration number or a field of its
        /// surface metrics, chosen by each filter's metric.
        /// </summary>
        public bool checkPassFilters(ResultSurfaceOutline outline) {
            
            // The starting value fixes the empty case: with no filters, AND mode passes every
            // outline and OR mode passes none.
            bool retVal = DataFilterAND;
            foreach (SampleResultFilter curFilter in filters) {
                bool passFilter = true;
                switch (curFilter.metric) {
                    case eSurfaceMetricType.SMF_FOS:
                        passFilter = curFilter.is_valid(outline.FOS);
                        break;
                    case eSurfaceMetricType.SMF_ITERATION:
                        passFilter = curFilter.is_valid(outline.iteration_num);
                        break;
                    case eSurfaceMetricType.SMF_TOTAL_VOLUME:
                        passFilter = curFilter.is_valid(outline.surf_metrics.total_volume);
                        break;
                    case eSurfaceMetricType.SMF_TOTAL_WEIGHT:
                        passFilter = curFilter.is_valid(outline.surf_metrics.total_weight);
                        break;
                    case eSurfaceMetricType.SMF_DIRECTION_DEG:
                        passFilter = curFilter.is_valid(outline.surf_metrics.slip_direction_deg);
                        break;
                    case eSurfaceMetricType.SMF_CENTROID_X:
                        passFilter = curFilter.is_valid(outline.surf_metrics.slip_centroid_x);
                        break;
                    case eSurfaceMetricType.SMF_CENTROID_Y:
                        passFilter = curFilter.is_valid(outline.surf_metrics.slip_centroid_y);
                        break;
                    case eSurfaceMetricType.SMF_CENTROID_Z:
                        passFilter = curFilter.is_valid(outline.surf_metrics.slip_centroid_z);
                        break;
                    case eSurfaceMetricType.SMF_AREA:
                        passFilter = curFilter.is_valid(outline.surf_metrics.slip_area);
                        break;
                    case eSurfaceMetricType.SMF_MIN_ELEV:
                        passFilter = curFilter.is_valid(outline.surf_metrics.surf_min_elev);
                        break;
                    case eSurfaceMetricType.SMF_MAX_ELEV:
                        passFilter = curFilter.is_valid(outline.surf_metrics.surf_max_elev);
                        break;
                    case eSurfaceMetricType.SMF_MAX_DEPTH:
                        passFilter = curFilter.is_valid(outline.surf_metrics.surf_max_depth);
                        break;
                    case eSurfaceMetricType.SMF_SRCH_REGION:
                        passFilter = curFilter.is_valid(outline.surf_metrics.srch_region);
                        break;
                    default:
                        // A metric not handled above always fails its filter. In OR mode such a
                        // filter changes nothing; in AND mode it rejects every outline.
                        passFilter = false;
                        break;
                }

                // Example: filters FOS < 1.5 and area > 10, and an outline with FOS 1.2 and area
                // 5. AND gives true & true & false = false. OR gives false | true | false = true.
                if (_dataFilterAND)
                {
                    retVal &= passFilter;
                }
                else
                {
                    retVal |= passFilter;
                }
            }

            return retVal;
        }
    }
}
