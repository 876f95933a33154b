/*
 * StatsSamples is a StatsDistribution that also holds raw sample values. Values are collected with
 * add_data and filtered through the overridable is_valid_data. The valid samples feed a Statistics
 * object that fits a given distribution to them and builds chart footer text. StatisticalProperty
 * is an empty attribute with no members.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LORRAVIA
{
    public class StatisticalProperty : Attribute
    {
       
    }
    
	public class StatsSamples : StatsDistribution
	{
        protected List<double> m_data = null;
        protected string m_name = null;
        protected string m_name_raw = null;
        protected string m_prop_guid = null;

        /// <summary>
        /// Only the raw name is set here, so get_name and get_prop_guid return null unless a
        /// subclass fills them.
        /// </summary>
        public StatsSamples(string name)
        {
            isInUse = true;

            m_name_raw = name;
            m_data = new List<double>();
        }

        public string get_name()
        {
            return m_name;
        }
        public string get_name_raw()
        {
            return m_name_raw;
        }
        public string get_prop_guid()
        {
            return m_prop_guid;
        }

        public int get_num_samples()
        {
            return m_data.Count;
        }
        /// <summary>
        /// An index outside 0..count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public double get_data(int index)
        {
            return m_data.ElementAt<double>(index);
        }

        public void add_data(double data)
        {
            m_data.Add(data);
        }

        /// <summary>
        /// Changes only capacity, not count; a value below the current count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void set_data_count(int count)
        {
            m_data.Capacity = count;
        }

        /// <summary>
        /// Appends to data_out instead of replacing it. Capacity is reserved for the case where
        /// every sample is valid, e.g. 3 existing plus 5 samples gives 8.
        /// </summary>
        public void get_valid_data(ref List<double> data_out)
        {
            data_out.Capacity = data_out.Count + m_data.Count;

            for (int i = 0; i < m_data.Count; ++i)
            {
                if (is_valid_data(i))
                {
                    data_out.Add(m_data[i]);
                }
            }
        }

        /// <summary>
        /// This function gets all the data, with no regard for whether it's valid or not
        /// </summary>
        public List<double> get_all_data()
        {
            // The live list is returned, so changes made by the caller change this object's
            // samples.
            return m_data;
        }

        /// <summary>
        /// Filtering hook for get_valid_data; the base class treats every sample as valid.
        /// </summary>
        public virtual bool is_valid_data(int index)
        {
            return true;
        }

        /// <summary>
        /// Returns a standard sampled string of statistics
        /// </summary>
        public static string get_sampled_string(Statistics stats, string displayFormat)
        {
            string strFormat = "SAMPLED: mean={0} stdv={1} min={2} max={3}";
            string result = String.Format(strFormat,
                Statistics.get_formatted_string(stats.get_mean(), displayFormat),
                Statistics.get_formatted_string(stats.get_std_dev(), displayFormat),
                Statistics.get_formatted_string(stats.get_min(), displayFormat),
                Statistics.get_formatted_string(stats.get_max(), displayFormat));

            return result;
        }
        /// <summary>
        /// has_std_dev decides whether stdv is printed. The leading newline puts the INPUT line
        /// below the SAMPLED line.
        /// </summary>
        public static string get_input_string(StatsSamples samples, string displayFormat)
        {
            if (Statistics.has_std_dev(samples.dist))
            {
                return String.Format("\nINPUT: {0} mean={1} stdv={2} min={3} max={4}",
                    EnumViewConverter.GetEnumDescription(samples.dist),
                    Statistics.get_formatted_string(samples.mean, displayFormat),
                    Statistics.get_formatted_string(samples.stdv, displayFormat),
                    Statistics.get_formatted_string(samples.min, displayFormat),
                    Statistics.get_formatted_string(samples.max, displayFormat));
            }
            else
            {
                return String.Format("\nINPUT: {0} mean={1} min={2} max={3}",
                    EnumViewConverter.GetEnumDescription(samples.dist),
                    Statistics.get_formatted_string(samples.mean, displayFormat),
                    Statistics.get_formatted_string(samples.min, displayFormat),
                    Statistics.get_formatted_string(samples.max, displayFormat));
            }
        }

        /// <summary>
        /// Builds the SAMPLED line, then adds the highlight note and the INPUT line only when their
        /// flags are set.
        /// </summary>
        public virtual string get_chart_footer_text(Statistics stats, bool is_highlight_only, bool is_input, string displayFormat, 
            Dictionary<StatsDistributionType, bool> selectedDistributions = null)
        {
            string result = get_sampled_string(stats, displayFormat);

            if (is_highlight_only)
                result += " (Highlighted Data Only)";

            if (is_input)
                result += get_input_string(this, displayFormat);

            return result;
        }

        /// <summary>
        /// With a null fit_dist, the returned Statistics holds no data.
        /// </summary>
        public Statistics GetValidStatistics(StatsDistribution fit_dist, Dictionary<StatsDistributionType, bool> selectedDistributions=null)
        {
            Statistics stats = new Statistics(true, true, 10116);

            // fit the stats distribution to the data
            if (fit_dist != null)
            {
                // add the valid data to the stats
                List<double> valid_data = new List<double>();
                get_valid_data(ref valid_data);
                stats.add_data(valid_data);

                // Resets the distribution before fitting so earlier values do not carry over, and
                // marks it in use after the fit.
                fit_dist.Reset();
                stats.fit_distribution_to_data(ref fit_dist, selectedDistributions);
                fit_dist.isInUse = true;
            }

            return stats;
        }
    }
}
