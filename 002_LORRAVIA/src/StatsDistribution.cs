/*
 * Holds one uncertain numeric value: a mean, a distribution type, a standard deviation, and two
 * offsets that place the minimum below and the maximum above the mean. It also carries a score, a
 * ten-slot score array and a sample count. Property setters raise change notifications, while
 * Reset, CheckAndCapMinMax and the relative-offset setters write fields directly without
 * notifying. When isInUse is false, dist reads STATISTICS_NONE, which hides stdv and min/max in
 * the property tree and shortens the tooltip. An optional rangeMin/rangeMax pair, NaN when unset,
 * caps the offsets when set_all_values runs.
 */
using System.Linq;
using System.Reflection;
using System.Text;

namespace LORRAVIA
{
    public class StatsDistribution : PropertyChangedRaiser, IRFCProperty, ICopyableObject // Statistical Distribution
    {
        public StatsDistribution()
        {
            initalize();
        }

        public StatsDistribution(double mean_, bool isInUse_ = true)
        {
            // Initialisation runs first so Reset's defaults do not overwrite the mean and in-use
            // flag set below; both assignments go through properties and raise change events.
            initalize();
            this.mean = mean_;
            this.isInUse = isInUse_;
        }

        private void initalize()
        {
            // Allocated before Reset runs, since Reset writes NaN into all ten slots and would
            // fail on a null array.
            scores = new double[10];
            unitType = Unit.UnitType.UNITLESS;
            Reset();
        }
        /// <summary>
        /// Which parameters each type exposes is decided by IsStdvEnabled and IsMinMaxEnabled, not
        /// by the enum itself.
        /// </summary>
        public enum StatsDistributionType
        {
            [DescriptionWithFileLabel("None", "None")]
            STATISTICS_NONE,
            [DescriptionWithFileLabel("Normal", "Normal")]
            STATISTICS_NORMAL,        // Normal (mean, sdev)  
            [DescriptionWithFileLabel("Uniform", "Uniform")]
            STATISTICS_UNIFORM,       // Uniform (min, max)  
            [DescriptionWithFileLabel("Triangular", "Triangular")]
            STATISTICS_TRIANGULAR,    // Triangular (min, mode, max) where mode=mean
            [DescriptionWithFileLabel("Beta", "Beta")]
            STATISTICS_BETA,          // Beta (min1, min, max, max1)  
            [DescriptionWithFileLabel("Exponential", "Exponential")]
            STATISTICS_EXPONENTIAL,   // Exponential (rate)  
            [DescriptionWithFileLabel("Lognormal", "Lognormal")]
            STATISTICS_LOGNORMAL,     // Log Normal (mean, stdev)  
            [DescriptionWithFileLabel("Gamma", "Gamma")]
            STATISTICS_GAMMA,         // Gamma (mean, sdev)
            [DescriptionWithFileLabel("Fisher", "Fisher")]
            STATISTICS_FISHER,         // Snedecor F(m,n)
            [DescriptionWithFileLabel("Poisson", "Poisson")]
            STATISTICS_POISSON        // Poisson Mean
        }

        /// <summary>
        /// Mean, type and stdv go through their properties and notify; the offsets are stored as
        /// given and then clipped to rangeMin/rangeMax, so capping has to follow both offset
        /// setters.
        /// </summary>
        public void set_all_values(double mean_, StatsDistributionType distType_, double stdv_, double rel_min_,
            double rel_max_, bool isInUse_ = true)
        {

            mean = mean_;
            dist = distType_;
            stdv = stdv_;            

            this.set_relative_max(rel_max_);
            this.set_relative_min(rel_min_);
            this.CheckAndCapMinMax();
            this.isInUse = isInUse_;
        }

        public void CheckAndCapMinMax()
        {
            // Capping only happens when both range bounds are set; with either left NaN the
            // offsets stay as given. Example: mean 10, rel_max 5, rangeMax 12 makes rel_max 2 so
            // max is 12; rel_min 15 with rangeMin 0 becomes 10 so min is 0.
            if (!NumericExtensions.IsNaN(this.rangeMax) && !NumericExtensions.IsNaN(this.rangeMin))
            {
                // make sure max can't goes beyond range
                if (mean + this._rel_max > this.rangeMax)
                    this._rel_max = this.rangeMax - mean;

                // make sure min can't goes beyond range
                if (mean - this._rel_min < this.rangeMin)
                    this._rel_min = mean - this.rangeMin;
            }
        }

        public void set_all_values(double mean_, StatsDistributionType distType_, double stdv_,
bool stdv3X = true)
        {
            // With stdv3X the offsets become three standard deviations on each side, e.g. mean 10
            // and stdv 2 give offsets 6, so min 4 and max 16 before capping; without it both
            // offsets are 0 and min equals max equals the mean. The value is always marked in use.
            this.set_all_values(mean_, distType_, stdv_, stdv3X ? stdv_ * 3 : 0, stdv3X ? stdv_ * 3 : 0, true);

        }

        /// <summary>
        /// Range bounds are cleared here because CopyFrom does not copy them, so a copy starts with
        /// no range cap; scores is still null at this point and CopyFrom allocates it.
        /// </summary>
        public StatsDistribution(StatsDistribution src)
        {
            this.rangeMin = double.NaN;
            this.rangeMax = double.NaN;
            this.CopyFrom(src);
        }

        /// <summary>
        /// Anything that is not a StatsDistribution is ignored and leaves this object unchanged.
        /// </summary>
        public void CopyFrom(object obj)
        {
            StatsDistribution copied_val = obj as StatsDistribution;
            if (copied_val == null)
                return;

            // Reads the source through dist, so a source that is not in use gives this copy
            // STATISTICS_NONE as its stored type, not the source's hidden type.
            this.dist = copied_val.dist;
            this.mean = copied_val.mean;
            this.stdv = copied_val.stdv;
            this._rel_min = copied_val._rel_min;
            this._rel_max = copied_val._rel_max;
            this.score = copied_val.score;
            this.isInUse = copied_val.isInUse;

            this.prop_name = copied_val.prop_name;
            this.backing_class = copied_val.backing_class;
            this.unitType = copied_val.unitType;

            if (scores == null)
                scores = new double[10];

            // Copies element by element into this object's own array, reading the first ten source
            // scores, so the source array needs at least ten entries.
            for (int i = 0; i < 10; i++)
            {
                this.scores[i] = copied_val.scores[i];
            }
        }

        // shallow equals
        public bool IsEqualTo(object other) // shallow equals
        {
            StatsDistribution other_stats = other as StatsDistribution;
            if (other_stats == null)
                return false;

            // Compares through dist, min and max, so the in-use flag and both offsets take part
            // indirectly, while score, scores, num_data, names and units are ignored; plain double
            // equality means a NaN field never matches.
            return (this.mean == other_stats.mean && this.dist == other_stats.dist && this.stdv == other_stats.stdv &&
                this.min == other_stats.min && this.max == other_stats.max);
        }

        /// <summary>
        /// Adds stdv and min/max nodes only when the distribution type uses them; because dist
        /// reads STATISTICS_NONE when not in use, an unused value shows just dist and mean.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree retval = new RFCPropertyTree(this);
            retval.AddNodeToRoot("dist");
            retval.AddNodeToRoot("mean");

            if (StatsDistribution.IsStdvEnabled(this.dist))
                retval.AddNodeToRoot("stdv");
            if (StatsDistribution.IsMinMaxEnabled(this.dist))
            {
                retval.AddNodeToRoot("min");
                retval.AddNodeToRoot("max");
            }
            return retval;
        }
        /// <summary>
        /// Writes backing fields directly, so no change notifications fire. Clears the range bounds
        /// and owner, and selects Normal but marks the value unused, so dist reads NONE until
        /// isInUse is set.
        /// </summary>
        public void Reset()
        {
            this.backing_class = null;

            this.rangeMin = double.NaN;
            this.rangeMax = double.NaN;

            this._dist = StatsDistributionType.STATISTICS_NORMAL;
            // After these two lines score remains NaN while mean, stdv and both offsets are 0.
            this._mean = this._score = double.NaN;
            this._rel_min = this._rel_max = this._mean = this._stdv = 0.0;
            this._isInUse = false;
            for (int i = 0; i < 10; i++)
            {
                this.scores[i] = double.NaN;
            }
            this._num_data = 0;
        }

        /// <summary>
        /// Every type except STATISTICS_NONE has a minimum and maximum.
        /// </summary>
        public static bool IsMinMaxEnabled(StatsDistributionType distType)
        {
            return distType != StatsDistributionType.STATISTICS_NONE;
        }

        public static bool IsStdvEnabled(StatsDistributionType distType)
        {
            // Normal, Beta, Lognormal, Gamma, Fisher and Poisson use a standard deviation;
            // Exponential, Uniform, Triangular and None do not.
            return distType != StatsDistributionType.STATISTICS_EXPONENTIAL && distType != StatsDistributionType.STATISTICS_UNIFORM
                && distType != StatsDistributionType.STATISTICS_TRIANGULAR && distType != StatsDistributionType.STATISTICS_NONE;
        }
        public bool IsStdvEnabled()
        {
            return StatsDistribution.IsStdvEnabled(this._dist);
        }

        public double get_relative_min()
        {
            return _rel_min;
        }
        public double get_relative_max()
        {
            return _rel_max;
        }

        /// <summary>
        /// Stores the raw offset without capping or notification; call CheckAndCapMinMax afterwards
        /// to apply range limits.
        /// </summary>
        public void set_relative_min(double val)
        {
            _rel_min = val;
        }

        public void set_relative_max(double val)
        {
            _rel_max = val;
        }
        [DisplayProperty("Minimum", "min")]
        public double min
        {
            // Mean minus the lower offset, e.g. mean 10 and rel_min 6 give 4; it changes with
            // either value, but only a mean change raises an event.
            get { return _mean - _rel_min; }
        }
        [DisplayProperty("Maximum", "max")]
        public double max
        {
            get { return _mean + _rel_max; }
        }
        [DisplayProperty("Mean", "mean")]
        public double mean
        {
            get { return _mean; }
            set
            {
                _mean = value;
                base.RaisePropertyChanged("mean");
            }
        }
        [DisplayProperty("Std. Dev.", "stdv")]
        public double stdv
        {
            get { return _stdv; }
            set
            {
                _stdv = value;
                base.RaisePropertyChanged("stdv");
            }
        }
        public double score
        {
            get { return _score; }
            set
            {
                _score = value;
                base.RaisePropertyChanged("score");
            }
        }
        [DisplayProperty("Distribution", "dist")]
        [ComboProperty(typeof(StatsDistributionType))]
        public StatsDistributionType dist
        {
            // The stored type survives while the value is unused and reappears once isInUse is set
            // back to true.
            get { return isInUse ? _dist : StatsDistributionType.STATISTICS_NONE; }
            set
            {
                _dist = value;
                base.RaisePropertyChanged("dist");
            }
        }

        public int num_data
        {
            get { return _num_data; }
            set
            {
                _num_data = value;
                base.RaisePropertyChanged("num_data");
            }
        }

        public bool isInUse
        {
            get { return _isInUse; }
            set
            {
                _isInUse = value;
                base.RaisePropertyChanged("isInUse");
            }
        }

        public string get_full_prop_name()
        {
            // Looks up the property named prop_name on the owner's runtime type and uses its
            // DisplayProperty label; with no owner, no such property or no attribute, the raw
            // prop_name is returned.
            DisplayPropertyAttribute attr = backing_class?.GetType().GetProperty(prop_name)?.GetCustomAttribute<DisplayPropertyAttribute>();
            if (attr != null)
                return attr.displayString;
            return prop_name;
        }

        public string get_tooltip_string(bool min_text = false) // Min? is for labels to avoid clutter
        {
            // Reads dist, so a value not in use prints only its mean.
            switch (this.dist)
            {
                case StatsDistributionType.STATISTICS_NONE:
                    return string.Format("{0:g6}", this.mean);
                default:
                    StringBuilder builder = new StringBuilder();
                    // Only the mean uses six significant digits; sd, min and max use default
                    // formatting. Example: mean 10, Normal, stdv 2, offsets 6 give 10 followed by
                    // the type's description, sd=2, min=4 and max=16 in parentheses.
                    builder.AppendFormat("{0:g6} ({1}", this.mean, this.dist.GetEnumDescription());
                    if( IsStdvEnabled(this.dist))
                        builder.AppendFormat(", sd={0}", this.stdv);
                    // min_text drops the min/max part to keep labels short.
                    if(!min_text && IsMinMaxEnabled(this.dist))
                    {
                        builder.AppendFormat(", min={0}, max={1}", this.min, this.max);                    
                    }
                    builder.Append(")");

                    return builder.ToString();
            }
        }

        #region IRFCProperty
        public IRFCStatsProperty backing_class
        {
            get; set;
        }

        public string prop_name
        {
            get; set;
        }

        public Unit.UnitType unitType
        {
            get;
            set;
        }

        /// <summary>
        /// NaN here, as after Reset or the copy constructor, means no lower limit for
        /// CheckAndCapMinMax.
        /// </summary>
        public double rangeMin
        {
            get;
            set;
        }

        public double rangeMax
        {
            get;
            set;
        }
        #endregion

        private double _rel_min;
        private double _rel_max;

        private double _mean, _stdv, _score;
        private StatsDistributionType _dist;
        /// <summary>
        /// Zeroed by Reset but not copied by CopyFrom.
        /// </summary>
        private int _num_data;

        /// <summary>
        /// Fixed at ten slots; CopyFrom and Reset both loop over exactly ten entries.
        /// </summary>
        public double[] scores;


        private bool _isInUse;
    }
}
