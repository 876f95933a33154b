using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

namespace BlockKinematicEngine.Statistics
{
    /// <summary>
    /// The samples of a probabilistic block analysis: for each owner (a block ID, or the ID of an
    /// input property) and each sampled value name, the value drawn or computed in every sample
    /// run. Failing and removable blocks are sampled as 1 or 0 under "IsFailing" and
    /// "IsRemovable".
    /// </summary>
    public class StatisticalResults
    {
        public const string FACTOR_OF_SAFETY = "FactorOfSafety";
        public const string IS_FAILING = "IsFailing";
        public const string IS_REMOVABLE = "IsRemovable";

        readonly Dictionary<(string ownerID, string name), StatsSamples> _samples = new Dictionary<(string ownerID, string name), StatsSamples>();

        /// <summary>
        /// Keeps the samples of the owner's value, in place of any it had.
        /// </summary>
        public void AddSamples(string ownerID, string name, StatsSamples samples)
        {
            _samples[(ownerID, name)] = samples;
        }

        /// <summary>
        /// The samples of the owner's value, or null when it has none.
        /// </summary>
        public StatsSamples GetSamples(string ownerID, string name)
        {
            if (ownerID == null || name == null)
                return null;
            _samples.TryGetValue((ownerID, name), out StatsSamples samples);
            return samples;
        }

        /// <summary>
        /// The worst value the block took: the lowest factor of safety, or the highest of any
        /// other value. 0 when the block has no samples of it.
        /// </summary>
        public double GetExtremeVal(string blockID, string name)
        {
            List<double> data = GetSamples(blockID, name)?.get_all_data();
            if (data == null || data.Count == 0)
                return 0;
            return name == FACTOR_OF_SAFETY ? data.Min() : data.Max();
        }

        /// <summary>
        /// In how many sample runs the block failed.
        /// </summary>
        public double GetNumFailing(string blockID)
        {
            return GetSamples(blockID, IS_FAILING)?.get_all_data().Count(v => v != 0) ?? 0;
        }

        /// <summary>
        /// In how many sample runs the block was removable.
        /// </summary>
        public double GetNumRemovable(string blockID)
        {
            return GetSamples(blockID, IS_REMOVABLE)?.get_all_data().Count(v => v != 0) ?? 0;
        }

        /// <summary>
        /// Writes and reads the samples as a count, then for each value its owner, its name, its
        /// sample count and the samples.
        /// </summary>
        public static class IO
        {
            public static void Write(StatisticalResults results, SerialHierarchicalObjectElement sho)
            {
                int count = results == null ? 0 : results._samples.Count;
                sho.Write(count);
                if (results == null)
                    return;
                foreach (KeyValuePair<(string ownerID, string name), StatsSamples> entry in results._samples)
                {
                    sho.Write(entry.Key.ownerID);
                    sho.Write(entry.Key.name);
                    List<double> data = entry.Value?.get_all_data() ?? new List<double>();
                    sho.Write(data.Count);
                    foreach (double value in data)
                        sho.Write(value);
                }
            }

            public static StatisticalResults Read(SerialHierarchicalObjectElement sho)
            {
                var results = new StatisticalResults();
                int count = sho.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string ownerID = sho.ReadString();
                    string name = sho.ReadString();
                    int numSamples = sho.ReadInt32();
                    var samples = new StatsSamples(name);
                    for (int j = 0; j < numSamples; j++)
                        samples.add_data(sho.ReadDouble());
                    results.AddSamples(ownerID, name, samples);
                }
                return results;
            }
        }
    }
}
