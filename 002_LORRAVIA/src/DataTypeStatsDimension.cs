/*
 * Pairs a StatsDistribution with a PropertyData under a string ID so they can act as one chart
 * dimension. Static helpers turn a list of dimensions into an ID-to-label map for display. The
 * copy constructor keeps the source's ID and builds a fresh StatsDistribution from the source's,
 * but shares its PropData. Equality ignores the ID and compares only the two data fields.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class DataTypeStatsDimension : IGraphableEvaluationContextDimension
    {
        #region Data Members

        private string _ID;

	    #endregion 

        #region Constructors

        /// <summary>
        /// The copy gets the same ID as the source, so putting both into one
        /// ConvertStatsListToStringMap call throws on the duplicate key.
        /// </summary>
        public DataTypeStatsDimension(DataTypeStatsDimension other)
        {
            Proj = other.Proj;
            if (other.StatsData != null)
            {
                StatsData = new StatsDistribution(other.StatsData);
            }
            if (other.PropData != null)
            {
                PropData = other.PropData;
            }
            ID = other.ID;
        }

        public DataTypeStatsDimension(Project proj, StatsDistribution dataType, PropertyData prop)
        {
            Proj = proj;
            StatsData = dataType;
            PropData = prop;
            // Every instance built here gets a new GUID, so two dimensions made from the same data
            // still have different IDs.
            _ID = Guid.NewGuid().ToString();
        }

        #endregion

        #region Get-/Set-ers

        public virtual string Label
        {
            get { return String.Empty; }
        }
        public virtual string ChartTypeTitle
        {
            get { return String.Empty; }
        }
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public virtual Project Proj { get; private set; }
        
        public virtual StatsSamples get_samples() { return null; }

        #endregion

        #region Methods

        /// <summary>
        /// Falls back to Label when either field is null, and the base Label is empty, so a base
        /// instance without data gives "". Example: PropData.Name "Length" and prop_name "mean"
        /// give "Length : mean".
        /// </summary>
        public static string GetPropLabel(DataTypeStatsDimension d)
        {
            if (d.PropData == null || d.StatsData == null)
            {
                return String.Format("{0}", d.Label);
            }

            return String.Format("{0} : {1}", d.PropData.Name, d.StatsData.prop_name);
        }

        public static Dictionary<String, String> ConvertStatsListToStringMap(List<DataTypeStatsDimension> dimensions)
        {
            Dictionary<String, String> DimensionsToString = new Dictionary<string, string>();

            foreach (var d in dimensions)
            {
                // Dictionary.Add throws on a repeated ID, so every dimension in the list must have
                // a distinct, non-null ID.
                DimensionsToString.Add(d.ID, GetPropLabel(d));
            }

            return DimensionsToString;
        }

        public StatsDistribution StatsData { get; set; }

        public PropertyData PropData { get; set; }

        /// <summary>
        /// True only when the range strictly spans 1 with a margin: min 0.5 and max 2 give true,
        /// while min 1.0 gives false.
        /// </summary>
        public static bool IsMinMaxValInRangeForCalcBinOffset(double minVal, double maxVal)
        {
            return minVal < 0.99 && maxVal > 1.01;
        }
        #endregion

        #region IGraphableEvaluationContextDimension Implementation

        public bool Equals(IGraphableEvaluationContextDimension other)
        {
            bool ret = false;

            var temp = other as DataTypeStatsDimension;

            if (temp != null)
            {
                // Anything that is not a DataTypeStatsDimension is unequal; otherwise == must hold
                // for both StatsData and PropData.
                ret = (StatsData == temp.StatsData) && (PropData == temp.PropData);
            }

            return ret;
        }

        public virtual string getUnits(bool includeBrackets=false, Units.LabelLength labelLength= Units.LabelLength.LONG)
        {
            return "";
        }
        #endregion
    }
}
