using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Samples of a block result or of an input property, charted under the given name. Factor of
    /// safety samples below zero belong to blocks that could not be analysed and are left out of
    /// the statistics.
    /// </summary>
    public class GarveNixStatsSamples : StatsSamples
    {
        protected bool m_fos_data;

        /// <summary>
        /// Takes the values of the given samples, if any.
        /// </summary>
        /// <param name="samples">The samples to take the values from.</param>
        /// <param name="fos_data">Whether the values are factors of safety.</param>
        /// <param name="name">The name the samples are charted under.</param>
        /// <param name="raw_name">The name of the sampled value.</param>
        /// <param name="prop_guid">The ID of the property the values belong to, if any.</param>
        public GarveNixStatsSamples(StatsSamples samples, bool fos_data, string name, string raw_name, string prop_guid) : base(raw_name)
        {
            m_fos_data = fos_data;
            m_name = name;
            m_prop_guid = prop_guid;
            if (samples != null)
            {
                m_data.AddRange(samples.get_all_data());
            }
        }

        public override bool is_valid_data(int index)
        {
            return !m_fos_data || get_data(index) >= 0;
        }
    }
}
