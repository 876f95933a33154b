using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.IO.Compression;
using System.Collections.Generic;

using LORRAVIA;

namespace Slide3
{
  public partial class ResultsStatistics
  {
    public ResultsStatisticsMetaData stats_data = new ResultsStatisticsMetaData();
    public ResultsStatisticsMetaData stats_response_data = new ResultsStatisticsMetaData();
    public ResultsSensitivityMetaData sensitivity_data = new ResultsSensitivityMetaData();

    protected const char SEPERATOR = ',';

    private readonly Project _proj;
    private string _baseFileName;

    /// <summary>
    /// Set by the last read; a sensitivity read overwrites the result of a statistics read.
    /// </summary>
    private bool is_read = false;

    public ResultsStatistics(Project proj)
    {
      _proj = proj;
      UpdateBaseFileName();
    }

    private SlideProject SlideProj
    {
      get
      {
        return _proj as SlideProject;
      }
    }


    /// <summary>
    /// Update base filename
    /// </summary>
    private void UpdateBaseFileName()
    {
      if(_proj != null)
        _baseFileName = System.IO.Path.GetDirectoryName(_proj.Location) + Path.DirectorySeparatorChar +
          System.IO.Path.GetFileNameWithoutExtension(_proj.Location);
    }

    public void clearResults()
    {
      is_read = false;
    }

    public bool GetIsRead()
    {
      return is_read;
    }

    /// <summary>
    /// Clears the previous method and property samples first so a reread does not add to them.
    /// </summary>
    public bool ReadStatisticsResults(out string log)
    {
      stats_data.method_fs_data.Clear();
      stats_data.prop_data.Clear();
      stats_data.method_fs_deterministic_mean_data.Clear();
      log = null;
      UpdateBaseFileName();

      string fullFilename = ResultsStatisticsMetaData.getGlobalMinFilename(_baseFileName);
      is_read = ReadGlobalMinStatistics(stats_data, fullFilename);

      if(!is_read)
      {
        log = "Error reading stats results";
      }
      else
      {
        stats_data.processAndMatchInputData(this.SlideProj);
      }

      // Read 2nd result file only for response surface analysis and just overall slope. State slope reads gmin_prob file above.
      if(is_read && 
        SlideProj.StatsSetting.sampling_method == StatisticsSettings.SamplingMethod.RESPONSE_SURFACE && 
        SlideProj.StatsSetting.stats_analysis_type == StatisticsSettings.StatsAnalysisType.OVERALL_SLOPE)
      {
        stats_response_data.method_fs_data.Clear();
        stats_response_data.prop_data.Clear();
        stats_response_data.method_fs_deterministic_mean_data.Clear();

        fullFilename = ResultsStatisticsMetaData.getGlobalMinResponseFilename(_baseFileName);
        is_read = ReadGlobalMinStatistics(stats_response_data, fullFilename);

        if(!is_read)
        {
          log = "Error reading response surface stats results";
        }
        else
        {
          stats_response_data.processAndMatchInputData(this.SlideProj);
        }
      }

      return is_read;
    }

    /// <summary>
    /// Uses the same line-based parser as the statistics file and shares is_read with it.
    /// </summary>
    public bool ReadSensitivityResults(out string  log)
    {
      sensitivity_data.method_fs_data.Clear();
      sensitivity_data.prop_data.Clear();
      log = null;
      UpdateBaseFileName();

      string fullFilename = ResultsSensitivityMetaData.getGlobalMinFilename(_baseFileName);
      is_read = ReadGlobalMinStatistics(sensitivity_data, fullFilename);

      if(!is_read)
      {
        log = "Error reading stats results";
      }
      else
      {
        sensitivity_data.processAndMatchInputData(this.SlideProj);
      }

      return is_read;
    }


    /// <summary>
    /// Get data for a specified analysis (Bishop, etc.)
    /// </summary>
    /// <param name="method"></param>
    /// <returns></returns>
    public StatsSamples GetStatsSamplesByAnalysis(SlideAnalysisTypes method)
    {
      // Matches the raw name against the display name of the method; returns null when nothing
      // matches.
      if(stats_data != null)
      {
        foreach(SlideStatsSamples stats_sample in stats_data.method_fs_data)
        {
          if(stats_sample.get_name_raw().Equals(method.GetEnumDescription()))
            return stats_sample;
        }
      }
      return null;
    }

    public StatsSamples GetSensitivitySamplesByAnalysis(SlideAnalysisTypes method)
    {
      if(sensitivity_data != null)
      {
        foreach(SlideStatsSamples stats_sample in sensitivity_data.method_fs_data)
        {
          if(stats_sample.get_name_raw().Equals(method.GetEnumDescription()))
            return stats_sample;
        }
      }
      return null;
    }


    /// <summary>
    /// Reads in the stats results from the gmin_prob.sl3p file
    /// </summary>
    /// <param name="rsm_data">The ResultStatisticsMetaData object to fill</param>
    /// <param name="statsFilename">The file containing the stats results</param>
    /// <returns>True if stats results were read from file correctly, false otherwise.</returns>
    public static bool ReadGlobalMinStatistics(BaseResultsStatsMetaData rsm_data, string statsFilename)
    {
      // Unknown lines are skipped; only exact header lines start a section, and each reader moves
      // index past the lines it uses.
      int index = 0;
      if(!File.Exists(statsFilename))
      {
        return false;
      }

      // Read in FS per method per random variable
      string[] resultsLines = File.ReadAllLines(statsFilename);
      int resultsLinesCount = resultsLines.Length;
      if(resultsLinesCount < 1)
        return false;

      for(; index < resultsLinesCount; ++index)
      {
        switch(resultsLines[index])
        {
          // This four-field header also carries the sampling method; the cast fails unless
          // rsm_data is a ResultsStatisticsMetaData.
          case "* #random variables, #samples, #analysis methods, sampling method":
            ++index;
            string[] numLine = resultsLines[index].Split(ResultsStatistics.SEPERATOR);
            if(numLine.Length != 4)
              return false;
            // A field that fails to parse leaves the count at zero rather than ending the read.
            int.TryParse(numLine[0], out rsm_data.num_rand_variables);
            int.TryParse(numLine[1], out rsm_data.num_samples);
            int.TryParse(numLine[2], out rsm_data.num_analysis_method);
            (rsm_data as ResultsStatisticsMetaData).sampling_method = numLine[3].Trim(); 
            break;
          case "* #random variables, #samples, #analysis methods":
            ++index;
            string[] numLine2 = resultsLines[index].Split(ResultsStatistics.SEPERATOR);
            if(numLine2.Length != 3)
              return false;
            int.TryParse(numLine2[0], out rsm_data.num_rand_variables);
            int.TryParse(numLine2[1], out rsm_data.num_samples);
            int.TryParse(numLine2[2], out rsm_data.num_analysis_method);
            break;
          // Analysis names must come before the FS values, since each name creates the sample list
          // the values go into.
          case "* Analysis name(s)":
            if(!ReadAnalysisNames(rsm_data, ref resultsLines, ref index))
              return false;
            break;
          case "* Random variable MatID and PropID":
            if(!ReadRandomVariable(rsm_data, ref resultsLines, ref index))
              return false;
            break;
          case "* Random variable AnchorID and PropID":
            if(!ReadRandomVariable(rsm_data, ref resultsLines, ref index))
              return false;
            break;
          case "* Random variable Seismic and PropID":
            if(!ReadRandomVariable(rsm_data, ref resultsLines, ref index))
              return false;
            break;
          case "* FS per method per sample":
            if(!ReadFSValues(rsm_data, ref resultsLines, ref index))
              return false;
            break;
          case "* FS per method per probabilistic sample":
            if(!ReadFSValues(rsm_data, ref resultsLines, ref index))
              return false;
            break;
          case "* FS per method for deterministic data":
            if(!ReadDeterministicFSValues(rsm_data, ref resultsLines, ref index))
              return false;
            break;
        }
      }
      return true;
    }

    /// <summary>
    /// Reads in stats/sensitivity analysis names for overall slope/stress strain failed surfaces
    /// </summary>
    /// <param name="rsm_data"></param>
    /// <param name="resultsLines">Lines from results file, passed by reference</param>
    /// <param name="currentLine">The current line being looked at, passed by reference</param>
    /// <returns>True if successful, false otherwise</returns>
    protected static bool ReadAnalysisNames(BaseResultsStatsMetaData rsm_data, ref string[] resultsLines, ref int currentLine)
    {
      ++currentLine;
      while(currentLine < resultsLines.Length && !string.IsNullOrWhiteSpace(resultsLines[currentLine]))
      {
        SlideStatsSamples statsSamples = new SlideStatsSamples(true, resultsLines[currentLine], "FS");
        statsSamples.set_data_count(rsm_data.num_samples);
        rsm_data.method_fs_data.Add(statsSamples);
        ++currentLine;
      }
      return true;
    }


    /// <summary>
    /// Reads one random variable block: an id line (material or anchor id, property name,
    /// property guid), blank lines, a skipped line, a five-field summary line (distribution file
    /// label, mean, standard deviation, minimum, maximum), blank lines, a skipped line, then the
    /// sample rows up to the next blank line or the end of the file.
    /// </summary>
    /// <param name="rsm_data"></param>
    /// <param name="resultsLines">Lines from results file, passed by reference</param>
    /// <param name="currentLine">The current line being looked at, passed by reference</param>
    /// <returns>True if successful, false otherwise</returns>
    protected static bool ReadRandomVariable(BaseResultsStatsMetaData rsm_data, ref string[] resultsLines, ref int currentLine)
    {
      ++currentLine;
      string[] vs = resultsLines[currentLine].Split(ResultsStatistics.SEPERATOR);
      if(vs.Length != 3)
        return false;
      string propname = vs[1].Trim();
      string prop_guid = vs[2].Trim();
      SlideStatsSamples prop_stats = new SlideStatsSamples(false, propname, "FS", prop_guid);
      ++currentLine;
      while(currentLine < resultsLines.Length && string.IsNullOrWhiteSpace(resultsLines[currentLine]))
        ++currentLine;
      // the summary line follows the skipped label line
      ++currentLine;
      if(currentLine >= resultsLines.Length)
        return false;
      vs = resultsLines[currentLine].Split(ResultsStatistics.SEPERATOR);
      if(vs.Length != 5)
        return false;
      prop_stats.dist = (StatsDistribution.StatsDistributionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(StatsDistribution.StatsDistributionType), vs[0].Trim());
      double val;
      double.TryParse(vs[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
      prop_stats.mean = val;
      double.TryParse(vs[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
      prop_stats.stdv = val;
      // The file holds absolute extremes; they are kept relative to the mean.
      double.TryParse(vs[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
      prop_stats.set_relative_min(prop_stats.mean - val);
      double.TryParse(vs[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
      prop_stats.set_relative_max(val - prop_stats.mean);
      ++currentLine;
      while(currentLine < resultsLines.Length && string.IsNullOrWhiteSpace(resultsLines[currentLine]))
        ++currentLine;
      ++currentLine;
      // the sample rows: sample number, value
      while(currentLine < resultsLines.Length && !string.IsNullOrWhiteSpace(resultsLines[currentLine]))
      {
        vs = resultsLines[currentLine].Split(ResultsStatistics.SEPERATOR);
        if(vs.Length < 2)
          return false;
        double.TryParse(vs[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
        prop_stats.add_data(val);
        ++currentLine;
      }
      rsm_data.prop_data.Add(prop_stats);
      return true;
    }

    /// <summary>
    /// Reads the factor of safety of every analysis method for each sample: one row per sample
    /// (sample number, then one value per method, in the order of the analysis names read
    /// before) up to the next blank line or the end of the file.
    /// </summary>
    /// <param name="rsm_data"></param>
    /// <param name="resultsLines">Lines from results file, passed by reference</param>
    /// <param name="currentLine">The current line being looked at, passed by reference</param>
    /// <returns>True if successful, false otherwise</returns>
    protected static bool ReadFSValues(BaseResultsStatsMetaData rsm_data, ref string[] resultsLines, ref int currentLine)
    {
      ++currentLine;
      while(currentLine < resultsLines.Length && !string.IsNullOrWhiteSpace(resultsLines[currentLine]))
      {
        string[] vs = resultsLines[currentLine].Split(ResultsStatistics.SEPERATOR);
        if(vs.Length < rsm_data.method_fs_data.Count + 1)
          return false;
        for(int i = 0; i < rsm_data.method_fs_data.Count; ++i)
        {
          double fs;
          double.TryParse(vs[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fs);
          rsm_data.method_fs_data[i].add_data(fs);
        }
        ++currentLine;
      }
      return true;
    }

    /// <summary>
    /// Reads in the deterministic fs values for the current analysis
    /// </summary>
    /// <param name="rsm_data"></param>
    /// <param name="resultsLines">Lines from results file, passed by reference</param>
    /// <param name="currentLine">The current line being looked at, passed by reference</param>
    /// <returns>True if successful, false otherwise</returns>
    protected static bool ReadDeterministicFSValues(BaseResultsStatsMetaData rsm_data, ref string[] resultsLines, ref int currentLine)
    {
      ++currentLine;
      double fsValue;
      string[] valueLineEntries = resultsLines[currentLine].Split(ResultsStatistics.SEPERATOR);
      for(int i = 0; i < rsm_data.num_analysis_method; ++i)
      {
        double.TryParse(valueLineEntries[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fsValue);
        (rsm_data as ResultsStatisticsMetaData).method_fs_deterministic_mean_data.Add(fsValue);
      }
      ++currentLine;
      return true;
    }


  }

  /// <summary>
  /// Consolidation of the before and after reading of results into one class
  /// </summary>
  public abstract class BaseResultsStatsMetaData
  {
    public int num_rand_variables;
    public int num_samples;
    public int num_analysis_method;

    public List<SlideStatsSamples> method_fs_data = new List<SlideStatsSamples>();
    public List<SlideStatsSamples> prop_data = new List<SlideStatsSamples>();

    /// <summary>
    /// Use whether or not two names are equivalent for matching input distribution with samples
    /// </summary>
    /// <param name="name1"></param>
    /// <param name="name2"></param>
    /// <returns></returns>
    public static bool IsStatsNameEquivalent(string name1, string name2)
    {
      if(name1 == name2)
        return true;

      Dictionary<string, string> nameMap = new Dictionary<string, string>();
      
      nameMap.Add("CohesionDatum", "Cohesion");
      nameMap.Add("CohesionDepth", "Cohesion");
      nameMap.Add("Cohesion", "Cohesion");
      nameMap.Add("Cohesion1", "Cohesion");
      nameMap.Add("Phi1", "Phi");
      nameMap.Add("Phi", "Phi");

      nameMap.Add("AllowableStrengthMin", "AllowableStrengthMin");
      nameMap.Add("LongTermStrengthMin", "AllowableStrengthMin");
      nameMap.Add("TensileStrengthMin", "AllowableStrengthMin");

      nameMap.Add("AllowableStrength", "AllowableStrength");
      nameMap.Add("LongTermStrength", "AllowableStrength");
      nameMap.Add("TensileStrengthMax", "AllowableStrength");

      nameMap.Add("TensileCapacity", "AnchorCapacity");
      nameMap.Add("AnchorCapacity", "AnchorCapacity");

      nameMap.Add("ShaftWidth", "ShaftDiameter");
      nameMap.Add("ShaftDiameter", "ShaftDiameter");

      nameMap.Add("HorzCoefficient", "SeismicCoefficient");
      nameMap.Add("SeismicCoefficient", "SeismicCoefficient");

      return nameMap.ContainsKey(name1) && nameMap.ContainsKey(name2) && nameMap[name1] == nameMap[name2];
    }

  }

  public class ResultsStatisticsMetaData : BaseResultsStatsMetaData
  {
    private const string GLOBAL_MIN_PROB_FILE_NAME = "gmin_prob";
    private const string GLOBAL_MIN_PROB_RESPONSE_FILE_NAME = "gmin_prob_response";

    // The deterministic FS for every analysis method
    // Store deterministic values separately since it is not reported in a form that compatible with histogram displays
    public List<double> method_fs_deterministic_mean_data = new List<double>();
    public string sampling_method = ""; // SAMPLING_METHOD from Analysis.cpp

    public static string getGlobalMinFilename(string baseFilename)
    {
      return Results.getResultsFolderName(baseFilename) + GLOBAL_MIN_PROB_FILE_NAME + ".sl3p";
    }

    public static string getGlobalMinResponseFilename(string baseFilename)
    {
      return Results.getResultsFolderName(baseFilename) + GLOBAL_MIN_PROB_RESPONSE_FILE_NAME + ".sl3p";
    }

    /// <summary>
    /// Find the input distribution analysis corresponding with each output result (match prop_guid and name)
    /// </summary>
    /// <param name="p"></param>
    public void processAndMatchInputData(SlideProject p) 
    {
      // First, get distribution data for every distribution used in the project
      List<Tuple<StatsDistribution, string>> projectDistributionsWithID = new List<Tuple<StatsDistribution, string>>();
      foreach(MaterialData material in p.MaterialsLibrary)
      {
        List<StatsDistribution> materialDistributions = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(material, p);
        foreach(StatsDistribution stats_dist in materialDistributions)
        {
          // Properties with no distribution cannot match a sampled result, so they are left out.
          if(stats_dist.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
            projectDistributionsWithID.Add(new Tuple<StatsDistribution, string>(stats_dist, material.ID));
        }
      }

      // For each result distribution, add the correspondence
      foreach(SlideStatsSamples results_stats_dist in this.prop_data)
      {
        foreach(Tuple<StatsDistribution, string> project_stats_dist in projectDistributionsWithID)
        {
          if(results_stats_dist.get_prop_guid().Equals(project_stats_dist.Item2) && IsStatsNameEquivalent(results_stats_dist.get_name(), project_stats_dist.Item1.prop_name))
          {
            results_stats_dist.backing_class = project_stats_dist.Item1.backing_class;
            results_stats_dist.prop_name = results_stats_dist.get_name();
          }
        }
      }
    }
  }

  public class ResultsSensitivityMetaData : BaseResultsStatsMetaData
  {
    private const string GLOBAL_MIN_SENSITIVITY_FILE_NAME = "sensitivity";

    public static string getGlobalMinFilename(string baseFilename)
    {
      return Results.getResultsFolderName(baseFilename) + GLOBAL_MIN_SENSITIVITY_FILE_NAME + ".sl3p";
    }

    /// <summary>
    /// Find the input distribution analysis corresponding with each output result (match prop_guid and name)
    /// </summary>
    /// <param name="p"></param>
    public void processAndMatchInputData(SlideProject p)
    {
      // First, get distribution data for every distribution used in the project
      List<Tuple<StatsDistribution, string>> projectDistributionsWithID = new List<Tuple<StatsDistribution, string>>();
      foreach(MaterialData material in p.MaterialsLibrary)
      {
        List<StatsDistribution> materialDistributions = LORRAVIA.RFCStatsPropertyGetter.GetAllStatsProperties(material, p);
        foreach(StatsDistribution stats_dist in materialDistributions)
        {
          if(stats_dist.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
            projectDistributionsWithID.Add(new Tuple<StatsDistribution, string>(stats_dist, material.ID));
        }
      }

      // For each result distribution, add the correspondence
      foreach(SlideStatsSamples results_stats_dist in this.prop_data)
      {
        foreach(Tuple<StatsDistribution, string> project_stats_dist in projectDistributionsWithID)
        {
          if(results_stats_dist.get_prop_guid().Equals(project_stats_dist.Item2) && IsStatsNameEquivalent(results_stats_dist.get_name(), project_stats_dist.Item1.prop_name))
          {
            results_stats_dist.backing_class = project_stats_dist.Item1.backing_class;
            results_stats_dist.prop_name = results_stats_dist.get_name();
          }
        }
      }
    }
  }

  /// <summary>
  /// When fos_data is true, values below zero count as invalid surfaces and are left out of every
  /// statistic.
  /// </summary>
  public class SlideStatsSamples : StatsSamples
  {
    protected bool m_fos_data;
    protected string fs_kc_text; // Usually FS for Factor of Safety, but could be KC as well for HCM project for K-Critical, when creating Mohr-Coulomb strength failure envelopes from stats results

    public SlideStatsSamples(bool fos_data, string name, string fs_or_kc_text, string prop_guid ="") : base(name)
    {
      fs_kc_text = fs_or_kc_text;
      m_fos_data = fos_data;
      m_prop_guid = prop_guid;
      // FS samples are named "FS - <name>"; other samples keep the plain name.
      if(fos_data)
        m_name = string.Format("{0} - ", fs_kc_text);
      m_name += name;
    }

    public bool get_fos_data()
    {
      return m_fos_data;
    }

    /// <summary>
    /// Return the PF and RI for FS data (m_fos_data)
    /// if include_pf_ri = false, just return the best fit distribution
    /// </summary>
    /// <param name="displayFormat"></param>
    /// <param name="include_pf_ri"></param>
    /// <returns></returns>
    public string get_PF_RI_text(string displayFormat, bool include_pf_ri = true, Dictionary<StatsDistribution.StatsDistributionType, bool>  SelectedDistributions = null)
    {
      string str = "";
      if(m_fos_data)
      {
        // Failure means FS below 1.0; the reliability index uses the lognormal formula only when
        // the best fit is lognormal.
        double prob_failure = this.get_prob_failure(1.0);
        StatsDistribution.StatsDistributionType best_fit = this.get_best_fit_distribution(SelectedDistributions);
        bool is_lognormal = StatsDistribution.StatsDistributionType.STATISTICS_LOGNORMAL == best_fit;
        double reliability_index = get_reliability_index(is_lognormal);
        if(!include_pf_ri)
          str = string.Format("  (best fit={0} distribution)", LORRAVIA.EnumViewConverter.GetEnumDescription(best_fit));
        else if(prob_failure != Double.MaxValue && reliability_index != Double.MaxValue)
          str = string.Format("  (PF={0}% RI={1}, best fit={2} distribution)", LORRAVIA.Statistics.get_formatted_string(prob_failure, displayFormat),
            LORRAVIA.Statistics.get_formatted_string(reliability_index, displayFormat), LORRAVIA.EnumViewConverter.GetEnumDescription(best_fit));
      }
      return str;
    }

    public override string get_chart_footer_text(LORRAVIA.Statistics stats, bool is_highlight_only, bool is_input, string displayFormat, Dictionary<StatsDistribution.StatsDistributionType, bool> SelectedDistributions = null)
    {
      string ret = get_sampled_string(stats, displayFormat);
      if(is_highlight_only)
        ret += " (Highlighted Data Only)";
      else
        ret += get_PF_RI_text(displayFormat, true, SelectedDistributions);
      if(is_input)
        ret += get_input_string(this, displayFormat);
      return ret;
    }

    /// <summary>
    /// Compute a stat table with the following String format:
    /// Factor of safety mean: 10.3
    /// Factor of saftey standard deviation: 1.053
    /// Factor of safety minimum: 7.0
    /// Factor of safety maximum: 13.3
    /// Probability of Failure: 0.0000%
    /// (=0 failed surfaces / 66335 valid surfaces, 288 invalid surfaces)
    /// Reliability index: 8.535 (assuming normal distribution)
    /// Reliability index: 164 (assuming lognormal distribution)
    /// </summary>
    /// <param name="advanced_seismic_analysis"></param>
    /// <returns></returns>
    public string get_stats_table(bool advanced_seismic_analysis)
    {
      string val = "";
      string temp_val = "";
      if(m_data.Count > 0)
      {
        long out_count_failed;
        long out_count_valid;
        long out_count_invalid;
        LORRAVIA.Statistics fs_stats = new LORRAVIA.Statistics(true, true, 10116); // Use International format for reading file
        List<double> fs_valid_data;
        get_valid_data(out fs_valid_data);
        fs_stats.add_data(fs_valid_data);

        if(fs_stats.num_data > 0)
        {
          temp_val = string.Format("\n{0}, mean: {1:G6}", fs_kc_text, fs_stats.get_mean());
          val += temp_val;
          temp_val = string.Format("\n{0}, standard deviation: {1:G6}", fs_kc_text, fs_stats.get_std_dev());
          val += temp_val;
          temp_val = string.Format("\n{0}, minimum: {1:G6}", fs_kc_text, fs_stats.get_min());
          val += temp_val;
          temp_val = string.Format("\n{0}, maximum: {1:G6}", fs_kc_text, fs_stats.get_max());
          val += temp_val;
        }
        out_count_failed = 0;
        out_count_valid = 0;
        out_count_invalid = 0;
        // The probability of failure, reliability index and best fit lines are left out of the
        // table for advanced seismic analysis.
        if(!advanced_seismic_analysis)
        {
          double prob = this.get_prob_failure(1.0, ref out_count_failed, ref out_count_valid, ref out_count_invalid);
          if(prob != Double.MaxValue)
          {
            temp_val = string.Format("\nProbability of Failure: {0:G6}%", prob);
            val += temp_val;
          }
          else
            val += "\nProbability of Failure: Unavailable ";

          // The counts are written even when the probability is unavailable.
          temp_val = string.Format("(= {0} failed surfaces / {1} valid surfaces)", out_count_failed, out_count_valid);
          val += temp_val;
          if(out_count_invalid > 0)
          {
            temp_val = string.Format(", {0} invalid surfaces", out_count_invalid);
            val += temp_val;
          }

          StatsDistribution.StatsDistributionType best_fit = this.get_best_fit_distribution();
          double reliability_index = get_reliability_index(false);
          if(reliability_index != Double.MaxValue)
          {
            temp_val = string.Format("\nReliability index: {0:G6} (assuming normal distribution)", reliability_index);
            if(StatsDistribution.StatsDistributionType.STATISTICS_NORMAL == best_fit)
              temp_val += " * best fit = Normal";
            val += temp_val;
          }
          reliability_index = get_reliability_index(true);
          if(reliability_index != Double.MaxValue)
          {
            temp_val = string.Format("\n Reliability index: {0:G6} (assuming lognormal distribution)", reliability_index);
            if(StatsDistribution.StatsDistributionType.STATISTICS_LOGNORMAL == best_fit)
              temp_val += " * best fit = Lognormal";
            val += temp_val;
          }

          if(StatsDistribution.StatsDistributionType.STATISTICS_NORMAL != best_fit && StatsDistribution.StatsDistributionType.STATISTICS_LOGNORMAL != best_fit)
          {
            val += "\n* best fit = ";
            val += LORRAVIA.EnumViewConverter.GetEnumDescription(best_fit);
          }
        }
      }

      return val;
    }

    public StatsDistribution.StatsDistributionType get_best_fit_distribution(Dictionary<StatsDistribution.StatsDistributionType, bool> selectedDistributions = null)
    {
      if(!this.m_fos_data)
        return StatsDistribution.StatsDistributionType.STATISTICS_NONE;

      if(m_data.Count > 0)
      {
        LORRAVIA.Statistics temp_stats = new LORRAVIA.Statistics(true, true, 10116); // Use International format for reading file
        for(int i = 0; i < m_data.Count; ++i)
        {
          if(is_valid_sf(m_data.ElementAt(i)))
            temp_stats.add_data_point(m_data.ElementAt(i), false);
        }
        StatsDistribution dist = new StatsDistribution();
        temp_stats.fit_distribution_to_data(ref dist, selectedDistributions);
        return dist.dist;
      }
      return StatsDistribution.StatsDistributionType.STATISTICS_NONE;
    }

    /// <summary>
    /// Normal: (mean - 1)/stdv; mean 1.5 and stdv 0.25 give 2.0. Lognormal: COV=stdv/mean,
    /// s=sqrt(ln(1+COV^2)), RI=(ln(mean) - s^2/2)/s. MaxValue means unavailable.
    /// </summary>
    public double get_reliability_index(bool log_normal)
    {
      if(!this.m_fos_data)
        return double.MaxValue;

      if(m_data.Count > 0)
      {
        LORRAVIA.Statistics temp_stats = new LORRAVIA.Statistics(true, true, 10116); // Use International format for reading file
        for(int i = 0; i < m_data.Count; ++i)
        {
          if(is_valid_sf(m_data.ElementAt(i)))
            temp_stats.add_data_point(m_data.ElementAt(i), false);
        }
        double mean = temp_stats.get_mean();
        double stdv = temp_stats.get_std_dev();
        // The threshold is double machine epsilon; it guards against dividing by a zero spread or
        // taking ln of a zero mean.
        if(Math.Abs(mean) > 2.220446049250313e-16 && Math.Abs(stdv) > 2.220446049250313e-16)
        {
          if(log_normal)
          {
            double variation = stdv / mean;
            double sigma_ln_x = Math.Sqrt(Math.Log(1.0 + variation * variation));
            double reliability_index = (Math.Log(mean) - 0.5 * sigma_ln_x * sigma_ln_x) / (sigma_ln_x);
            return reliability_index;
          }
          else
            return (mean - 1.0) / stdv;
        }
      }

      return double.MaxValue;
    }

    /// <summary>
    /// Compute the Probability of Failure by counting the number of data values that failed
    /// a criteria, typically given as if (result_value < 1.0) failed.
    /// </summary>
    /// <param name="failed_criteria"></param>
    /// <returns>probabililty of failure as a percentage</returns>
    public double get_prob_failure(double failed_criteria)
    {
      long out_count_failed = 0;
      long out_count_valid = 0;
      long out_count_invalid = 0;
      return get_prob_failure(failed_criteria, ref out_count_failed, ref out_count_valid, ref out_count_invalid);
    }

    /// <summary>
    /// Percentage of valid values below failed_criteria; 3 below 1.0 out of 200 valid gives 1.5.
    /// Returns 100 when there are no valid values.
    /// </summary>
    public double get_prob_failure(double failed_criteria, ref long out_count_failed, ref long out_count_valid, ref long out_count_invalid)
    {
      // Only the invalid count is reset before the non-FS return; the other two counts keep the
      // caller's values on that path.
      out_count_invalid = 0;
      if(!m_fos_data)
        return double.MaxValue;

      long total = 0;
      long count = 0;

      for(int i = 0; i < m_data.Count; ++i)
      {
        double val = m_data.ElementAt(i);
        if(is_valid_sf(val))
        {
          ++total;
          if(val < failed_criteria)
            ++count;
        }
        else
          ++out_count_invalid;
      }

      out_count_failed = count;
      out_count_valid = total;

      if(total > 0)
        return (100.0 * count) / total;

      return 100.0;
    }

    public double get_mean_fos()
    {
      if(!m_fos_data)
        return double.MaxValue;
      
      if(m_data.Count > 0)
      {
        LORRAVIA.Statistics temp_stats = new LORRAVIA.Statistics(true, true, 10116); // Use International format for reading file
        for(int i = 0; i < m_data.Count; ++i)
        {
          if(is_valid_sf(m_data.ElementAt(i)))
            temp_stats.add_data_point(m_data.ElementAt(i), false);
        }
        return temp_stats.get_mean();
      }
      return double.MaxValue;
    }

    /// <summary>
    /// For non-FS data the output is the sample list itself, not a copy, so changes to it change
    /// the samples.
    /// </summary>
    public void get_valid_data(out List<double> data_out)
    {
      data_out = new List<double>();
      data_out.Capacity = m_data.Count;
      if(m_fos_data)
      {
        for(int i = 0; i < m_data.Count; ++i)
        {
          if(is_valid_sf(m_data.ElementAt(i)))
            data_out.Add(m_data.ElementAt(i));
        }
      }
      else
      {
        data_out = m_data;
      }
    }

    public override bool is_valid_data(int index)
    {
      return !m_fos_data || is_valid_sf(m_data.ElementAt(index));
    }

    /// <summary>
    /// Zero counts as valid; only negative values mark a failed or invalid surface.
    /// </summary>
    public bool is_valid_sf(double sf_to_check)
    {
      return sf_to_check >= 0;
    }
  }

  public class ColumnForces
  {
    public enum eColumnForces
    {
      [DescriptionWithFileLabelAttribute("Intercol. Vertical Shear, Z, Left Face", "Xx0")]
      VERTICAL_SHEAR_Z_LEFT,
      [DescriptionWithFileLabelAttribute("Intercol. Vertical Shear, Z, Right Face", "Xx1")]
      VERTICAL_SHEAR_Z_RIGHT,

      [DescriptionWithFileLabelAttribute("Intercol. Vertical Shear, Z, Near Face", "Xy0")]
      VERTICAL_SHEAR_Z_NEAR,
      [DescriptionWithFileLabelAttribute("Intercol. Vertical Shear, Z, Far Face", "Xy1")]
      VERTICAL_SHEAR_Z_FAR,


      [DescriptionWithFileLabelAttribute("Intercol. Horizontal Shear, Y, Left Face", "Hy0")]
      HORIZONTAL_SHEAR_Y_LEFT,
      [DescriptionWithFileLabelAttribute("Intercol. Horizontal Shear, Y, Right Face", "Hy1")]
      HORIZONTAL_SHEAR_Y_RIGHT,

      [DescriptionWithFileLabelAttribute("Intercol. Horizontal Shear, X, Near Face", "Hx0")]
      HORIZONTAL_SHEAR_X_NEAR,
      [DescriptionWithFileLabelAttribute("Intercol. Horizontal Shear, X, Far Face", "Hx1")]
      HORIZONTAL_SHEAR_X_FAR,


      [DescriptionWithFileLabelAttribute("Intercol. Normal, X, Left Face", "Ex0")]
      NORMAL_X_LEFT,
      [DescriptionWithFileLabelAttribute("Intercol. Normal, X, Right Face", "Ex1")]
      NORMAL_X_RIGHT,

      [DescriptionWithFileLabelAttribute("Intercol. Normal, Y, Near Face", "Ey0")]
      NORMAL_Y_NEAR,
      [DescriptionWithFileLabelAttribute("Intercol. Normal, Y, Far Face", "Ey1")]
      NORMAL_Y_FAR,

    };


    public double m_S;
    public double m_Sp;
    public double m_N;
    public double m_cohesion;
    public double m_tanphi;


    public bool b_interslice_forces_read;
    public double Xx0;
    public double Xx1;
    public double Xy0;
    public double Xy1;
    public double Hx0;
    public double Hx1;
    public double Hy0;
    public double Hy1;
    public double Ex0;
    public double Ex1;
    public double Ey0;
    public double Ey1;

    /// <summary>
    /// The interslice fields start at MaxValue as a not-read marker until read_interslice fills
    /// them.
    /// </summary>
    public ColumnForces()
    {
      m_S = 0.0;
      m_Sp = 0.0;
      m_N = 0.0;
      m_cohesion = 0.0;
      m_tanphi = 0.0;
      b_interslice_forces_read = false;
      Xx0 = double.MaxValue;
      Xx1 = double.MaxValue;
      Xy0 = double.MaxValue;
      Xy1 = double.MaxValue;
      Hx0 = double.MaxValue;
      Hx1 = double.MaxValue;
      Hy0 = double.MaxValue;
      Hy1 = double.MaxValue;
      Ex0 = double.MaxValue;
      Ex1 = double.MaxValue;
      Ey0 = double.MaxValue;
      Ey1 = double.MaxValue;
    }

    /// <summary>
    /// The reads must follow the order in the file: S, Sp, N, cohesion, tan phi.
    /// </summary>
    public void read(BinIdxReader reader)
    {
      reader.Read(out this.m_S);
      reader.Read(out this.m_Sp);
      reader.Read(out this.m_N);
      reader.Read(out this.m_cohesion);
      reader.Read(out this.m_tanphi);
    }

    /// <summary>
    /// Reads the twelve interslice values in the same order as the enum above and marks them as
    /// read.
    /// </summary>
    public void read_interslice(BinIdxReader reader)
    {
      this.b_interslice_forces_read = true;
      reader.Read(out this.Xx0);
      reader.Read(out this.Xx1);
      reader.Read(out this.Xy0);
      reader.Read(out this.Xy1);
      reader.Read(out this.Hx0);
      reader.Read(out this.Hx1);
      reader.Read(out this.Hy0);
      reader.Read(out this.Hy1);
      reader.Read(out this.Ex0);
      reader.Read(out this.Ex1);
      reader.Read(out this.Ey0);
      reader.Read(out this.Ey1);
    }
  }
}
