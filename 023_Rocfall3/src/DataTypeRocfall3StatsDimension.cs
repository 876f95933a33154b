using LORRAVIA;
using System.Reflection;

namespace Rocfall3
{
    /// <summary>
    /// Used when we want to plot the input dists and we should not assume that we 
    /// already have a dist saved into the sample_data for the StatsSample
    /// </summary>
    public class DataTypeRocfall3StatsDimension : DataTypeStatsDimension
    {
        /// <summary>
        /// With no property or distribution data, Label falls back to the chart setup model.
        /// </summary>
        public DataTypeRocfall3StatsDimension(Rocfall3Project proj, ChartSetupModel cm) : base(proj, null, null)
        {
            ChartSetupModel = cm;
        }

        public DataTypeRocfall3StatsDimension(Rocfall3Project proj, ChartSetupModel cm, StatsDistribution stats_data, PropertyData prop) : base(proj, stats_data, prop)
        {
            ChartSetupModel = cm;
        }

        public DataTypeRocfall3StatsDimension(DataTypeRocfall3StatsDimension other, ChartSetupModel cm) : base(other)
        {
            ChartSetupModel = cm;
            // The samples object is shared with the other dimension, not copied.
            sample_data = other.sample_data;
        }

        #region Properties

        public Rocfall3StatsSamples sample_data { get; set; }

        /// <summary>
        /// Returns null until sample_data is assigned.
        /// </summary>
        public override StatsSamples get_samples() => sample_data;

        public ChartSetupModel ChartSetupModel { get; set; }
        /// <summary>
        /// Throws if ChartSetupModel is null.
        /// </summary>
        public override string ChartTypeTitle => ChartSetupModel.ChartTypeTitle;

        /// <summary>
        /// If property and distribution data are set, returns the property name 
        /// with the distribution's display name and units. Otherwise, goes to the chart
        /// setup model to derive the label.
        /// </summary>
        public override string Label
        {
            get
            {
                if (PropData != null && StatsData != null)
                {
                    string name = StatsData.prop_name;
                    string unit = Units.GetUnitString(StatsData.unitType, Proj.Units, Units.LabelLength.SHORT);
                    // The display attribute, when present, takes the place of the raw property
                    // name. A missing backing class leaves the raw name in use.
                    var p = StatsData.backing_class?.GetType().GetProperty(StatsData.prop_name);
                    DisplayPropertyAttribute descriptionAttribute = p?.GetCustomAttribute<DisplayPropertyAttribute>();
                    if (descriptionAttribute != null)
                        name = descriptionAttribute.displayString;
                    // Units without a unit string are shown with no empty brackets.
                    if (!string.IsNullOrWhiteSpace(unit))
                        return $"{PropData.Name} : {name} ({unit})";
                    else
                        return $"{PropData.Name} : {name}";
                }
                else if (ChartSetupModel != null)
                    return ChartSetupModel?.GetValueLabel(Proj.Units);
                else
                    return "";
            }
        } 

        #endregion
    }
}
