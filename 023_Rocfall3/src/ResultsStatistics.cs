using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Rocfall3
{
    /// <summary>
    /// Class containing accessors and logic for handling Rocfall Statistics from the server
    /// 
    /// We are using our own string writing reading here because we do not need to have comments and it is
    // easier to control the formatting of the results with our own string statements.
    /// </summary>
    public class ResultsStatistics
    {
        /// <summary>
        /// Null is accepted: the base file name then stays unset until a later update finds a
        /// project.
        /// </summary>
        public ResultsStatistics(LORRAVIA.Project proj)
        {
            _proj = proj;
            UpdateBaseFileName();
        }
        readonly LORRAVIA.Project _proj;
        string _baseFileName;
        private Rocfall3Project Rocfall3Proj { get => _proj as Rocfall3Project; }
        private void UpdateBaseFileName()
        {
            if (_proj != null)
            {
                // Directory plus file name without extension, e.g. "C:\a\proj.r3" gives
                // "C:\a\proj"; the stats file name is built from this.
                _baseFileName = System.IO.Path.GetDirectoryName(_proj.Location) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(_proj.Location);
            }
        }
        public ResultsStatisticsMetaData stats_data = new ResultsStatisticsMetaData();

        /// <summary>
        /// Set only by ReadStatisticsResults and cleared by clearResults; stats_data is not emptied
        /// on clear.
        /// </summary>
        bool is_read;

        /// <summary>
        /// Clear all results.
        /// </summary>
        public void clearResults()
        {
            is_read = false;
        }


        /// <summary>
        /// Returns true if the results have been read; false otherwise
        /// </summary>
        /// <returns></returns>
        public bool GetIsRead()
        {
            return is_read;
        }

        /// <summary>
        /// Reads the statistics results file of the project.
        /// </summary>
        /// <returns></returns>
        public bool ReadStatisticsResults(out string log)
        {
            // Old samples are dropped first so a failed read does not leave the previous run's
            // variables in place.
            stats_data.prop_data.Clear();
            log = null;
            // Rebuilt on every read so a project saved under a new location reads the stats beside
            // its current file.
            UpdateBaseFileName();
            var stats_fn = ResultsStatisticsMetaData.getStatsFileName(_baseFileName);
            is_read = ResultsStatistics.ReadStatistics(stats_data, (stats_fn));
            if (!is_read) log = "Error reading stats results";
            else { stats_data.processAndMatchInputData(Rocfall3Proj); }
            return is_read;
        }

        protected const char SEPERATOR = (',');

        /// <summary>
        /// Scans the whole file for header lines and reads the block after each; unknown lines are
        /// skipped. Returns false for a missing or empty file, or a block of the wrong width.
        /// </summary>
        public static bool ReadStatistics(ResultsStatisticsMetaData rsm_data, string statsFilename)
        {
            if (!System.IO.File.Exists(statsFilename)) return false;
            string[] resultsLines = System.IO.File.ReadAllLines(statsFilename);
            int numLines = resultsLines.Length;
            if (numLines < 1) return false;
            int currentLine = 0;
            for (; currentLine < numLines; currentLine++)
            {
                switch (resultsLines[currentLine])
                {
                    case "* #random variables, #samples, sampling method":
                        // The header is assumed to be followed by a data line; a header on the
                        // last line would index past the array.
                        currentLine++;
                        var vs = resultsLines[currentLine].Split(SEPERATOR);
                        if ((vs.Length) != 3) return false;
                        // A field that does not parse leaves 0, so a bad count is not reported as
                        // a failure.
                        int.TryParse(vs[0], out var count);
                        rsm_data.num_rand_variables = count;
                        int.TryParse(vs[1], out count);
                        rsm_data.num_samples = count;
                        rsm_data.sampling_method = vs[2].Trim();
                        break;

                    case "* Random variable MatID and PropID":
                        // The reader moves currentLine to the end of the block, and the for loop
                        // then steps past it.
                        if (!ReadRandomVariable(rsm_data, ref resultsLines, ref currentLine)) return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads one variable block: an id line (x, name, guid), blank lines, a skipped line, a
        /// five-field summary line, blank lines, a skipped line, then sample rows up to the next
        /// blank line or end of file.
        /// </summary>
        protected static bool ReadRandomVariable(ResultsStatisticsMetaData rsm_data, ref string[] resultsLines, ref int currentLine)
        {
            currentLine++;
            var vs = resultsLines[currentLine].Split(SEPERATOR);
            if ((vs.Length) != 3) return false;
            string propname = vs[1].Trim();
            string prop_guid = vs[2].Trim();
            Rocfall3StatsSamples prop_stats = new Rocfall3StatsSamples(propname, prop_guid);
            currentLine++;
            // The index is read before the bound is checked, so trailing blank lines at end of
            // file would index past the array.
            while (string.IsNullOrWhiteSpace(resultsLines[currentLine]) && currentLine < resultsLines.Length)
                currentLine++;
            // read stats now.
            currentLine++;
            vs = resultsLines[currentLine].Split(SEPERATOR);
            if ((vs.Length) != 5) return false;
            // The first field is the file label of a distribution type, not its numeric value.
            prop_stats.dist = (LORRAVIA.StatsDistribution.StatsDistributionType)(LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(LORRAVIA.StatsDistribution.StatsDistributionType), vs[0]));
            double.TryParse(vs[1], out var val);
            prop_stats.mean = val;
            double.TryParse(vs[2], out val);
            prop_stats.stdv = val;
            double.TryParse(vs[3], out val);
            // The file stores absolute min and max; they are kept as distances from the mean, e.g.
            // mean 10, min 7, max 15 gives 3 and 5.
            prop_stats.set_relative_min(prop_stats.mean - val);
            double.TryParse(vs[4], out val);
            prop_stats.set_relative_max(val - prop_stats.mean);
            currentLine++;
            while (string.IsNullOrWhiteSpace(resultsLines[currentLine]) && currentLine < resultsLines.Length)
                currentLine++;
            currentLine++;
            //// read the sample data.
            while ((currentLine < resultsLines.Length) && !string.IsNullOrWhiteSpace(resultsLines[currentLine]))
            {
                vs = resultsLines[currentLine].Split(SEPERATOR);
                // Only the second column of each sample row is used; rows with fewer than two
                // fields fail the whole read.
                if ((vs.Length) < 2) return false;
                double.TryParse(vs[1], out val);
                // Each parsed value goes through the += operator defined on the data member of the
                // base class.
                prop_stats.add_data(val);
                currentLine++;
            }
            rsm_data.prop_data.Add(prop_stats);
            return true;
        }

    }

    /// <summary>
    /// Class that holds all the returned statistics data from the server.
    /// </summary>
    public class ResultsStatisticsMetaData
    {
        /// <summary>
        /// Filled from the header block of the file, not from the number of variable blocks read.
        /// </summary>
        public int num_rand_variables { get; set; }
        public int num_samples { get; set; }
        public string sampling_method { get; set; } = "";
        public List<Rocfall3StatsSamples> prop_data = new List<Rocfall3StatsSamples>();

        /// <summary>
        /// Statistics data is stored with the property name as a backup; only compare names that match or the two
        /// names are named the same. If there are more than one name combination, non matches.
        /// </summary>
        /// <param name="name1"></param>
        /// <param name="name2"></param>
        /// <returns></returns>
        public static bool IsStatsNameEquivalent(string name1, string name2)
        {
            // Identical names, nulls included, always match; otherwise both names must map to the
            // same entry in the table below.
            if (name1 == name2)
                return true;// perfect case

            // With an empty table, only an exact name match counts as equivalent.
            System.Collections.Generic.Dictionary<string, string> stats_equivalent_name = new System.Collections.Generic.Dictionary<string, string>()
            {
            };

            if (stats_equivalent_name.ContainsKey(name1) && stats_equivalent_name.ContainsKey(name2))
                return (stats_equivalent_name[name1] == stats_equivalent_name[name2]);
            return false;
        }
        public static string getStatsFileName(string baseFilename)
        {
            // The stats file sits beside the results folder, with the same name plus ".r3stats".
            return Results.getResultsFolderName(baseFilename) + ".r3stats";
        }

        /// <summary>
        /// Takes the existing (possibly modified) input data to compare against the actual inputs used for the analysis.
        /// 
        /// This is to ensure that the statistics results are run to a direct comparison with the input data. Currently it assumes a perfect match (in terms of name/order/count) while
        /// results are pending being run. Without loss of generality, this assumption could be removed so long as the results compare the name of the variable being analyzed so that it can
        /// be matched to the desired target along with just prop_guid.
        /// </summary>
        /// <param name="p"></param>
        public void processAndMatchInputData(Rocfall3Project p)
        {
            List<System.Tuple<LORRAVIA.StatsDistribution, string>> v = new List<System.Tuple<LORRAVIA.StatsDistribution, string>>();
            foreach (MaterialData md in p.MaterialsLibrary)
            {
                foreach (LORRAVIA.StatsDistribution stat in LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(md, p) )
                {
                    // Properties with no distribution are left out, so a result for them is never
                    // matched.
                    if (stat.dist != LORRAVIA.StatsDistribution.StatsDistributionType.STATISTICS_NONE)
                        v.Add(new System.Tuple<LORRAVIA.StatsDistribution, string>(stat, md.ID));
                }
            }

            foreach (var rsm_data in prop_data)// assumes guids unique for each material property; assumes all properties accounted for.
            {
                foreach (var other_data in v)
                {
                    // If several inputs match, the last one wins because the loop does not break.
                    if (rsm_data.get_prop_guid().Equals(other_data.Item2) && IsStatsNameEquivalent(rsm_data.get_name(), other_data.Item1.prop_name))
                    {
                        rsm_data.backing_class = other_data.Item1.backing_class;
                        rsm_data.prop_name = rsm_data.get_name();
                    }
                }
            }
        }
    }

    public class Rocfall3StatsSamples : LORRAVIA.StatsSamples
    {

        /// <summary>
        /// The name is appended to whatever m_name holds after the base constructor runs.
        /// </summary>
        public Rocfall3StatsSamples(string name, string prop_guid = "") : base(name) { m_prop_guid = prop_guid; m_name= m_name + name;  } 


        public override string get_chart_footer_text(LORRAVIA.Statistics stats, bool is_highlight_only, bool is_input, string displayFormat, Dictionary<LORRAVIA.StatsDistribution.StatsDistributionType, bool> SelectedDistributions = null)
        {
            string footer = get_sampled_string(stats, displayFormat);
            if (is_highlight_only) footer = footer + " (Highlighted Data Only)";
            if (is_input)
            {// append inputs.
                // Input parameters follow the sampled summary only when the chart shows input
                // data.
                footer = footer + get_input_string(this, displayFormat);
            }
            return footer;
        }

        /// <summary>
        /// Every sample index counts as valid, so no sample is filtered from charts.
        /// </summary>
        public override bool is_valid_data(int index)
        {
            return true;
        }
    }

    /// <summary>
    /// Cdecl signatures for callbacks passed to native code; the names are kept as they are.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate System.IntPtr GetMaterialName(int id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate System.IntPtr GetNameOfConstitutiveParameter(System.IntPtr matName, int paramId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int GetNumberOfConstitutiveParameter(System.IntPtr matName);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int GetNumberOfMaterial();
}
