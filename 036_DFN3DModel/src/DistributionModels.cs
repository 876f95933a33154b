using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static MathNet.Numerics.Distributions.Normal;

namespace DFN3DModel
{
    /// <summary>
    /// Class to store univariate distribution parameters for a distribution model returning samples
    /// which have been truncated using min/max supporting values if appropriate
    /// </summary>
    public class DistributionModels
    {
        /// <summary>
        /// Dictionary to hold distribution models
        /// </summary>
        Dictionary<UnivariateDistributionType, IUnivariateDistributionModel> _Dist = new Dictionary<UnivariateDistributionType, IUnivariateDistributionModel>();
        /// <summary>
        /// Public constructor using distribution type and model parameters
        /// </summary>
        /// <param name="dtype">Distribution type</param>
        /// <param name="dparams">Distribution parameters</param>
        public DistributionModels(UnivariateDistributionType dtype, UnivariateParameters dparams)
        {
            AddOrSet(dtype, dparams);
        }
        /// <summary>
        /// Copy constructor: clones input models
        /// </summary>
        /// <param name="dm"></param>
        public DistributionModels(DistributionModels dm)
        {
            // Each model is rebuilt from its own Mean, StdDev, Min and Max, so the copy shares no
            // distribution instance with the source. An exponential copy is rebuilt from its mean,
            // so its rate becomes 1/mean, and a mean of zero or less gives rate 1.
            foreach (var kvp in dm._Dist)
            {
                UnivariateDistributionType t = kvp.Key;
                IUnivariateDistributionModel p = kvp.Value;

                switch (t)
                {
                    // An unrecognised type ends the whole copy, leaving later entries uncopied and
                    // Distribution unset.
                    default:
                        return;
                    case UnivariateDistributionType.NONE:
                        _Dist[t] = new NoneDistributionModel(p.Mean);
                        break;
                    case UnivariateDistributionType.UNIFORM:
                        _Dist[t] = new ContinuousUniformModel(p.Min, p.Max);
                        break;
                    case UnivariateDistributionType.NORMAL:
                        _Dist[t] = new NormalDistributionModel(p.Mean, p.StdDev, p.Min, p.Max);
                        break;
                    case UnivariateDistributionType.EXPONENTIAL:
                        _Dist[t] = new ExponentialDistributionModel(p.Mean, p.Min, p.Max);
                        break;
                    case UnivariateDistributionType.LOGNORMAL:
                        _Dist[t] = new LogNormalDistributionModel(p.Mean, p.StdDev, p.Min, p.Max);
                        break;
                }
            }
            // The source's selected type must have been copied; if the loop stopped early this
            // lookup throws KeyNotFoundException.
            Distribution = _Dist[dm.Distribution.Type];
        }
        
        /// <summary>
        /// Getter for the currently selected distribution
        /// </summary>
        public IUnivariateDistributionModel Distribution { get; private set; }
        /// <summary>
        /// Method to change current distribution
        /// </summary>
        /// <param name="t">Requested type</param>
        public void ChangeDistributionType(UnivariateDistributionType t)
        {
            // A set with no selected distribution cannot seed parameters for the new type, so the
            // request is ignored.
            if (Distribution == null)
                return;
            UnivariateParameters p = new UnivariateParameters();
            // Parameters are seeded from the current distribution only when the type has no model
            // yet. If the type already exists, AddOrSet keeps the stored model, and the default
            // parameters (Min and Max of -1) are never used.
            if (!_Dist.ContainsKey(t))
            {
                p.Mean = Distribution.Mean;
                p.StdDev = Distribution.StdDev;
                p.Min = Distribution.Min;
                p.Max = Distribution.Max;
            }
            AddOrSet(t, p);
        }
        /// <summary>
        /// Add or create a distribution
        /// </summary>
        /// <param name="t">Requested type</param>
        /// <param name="p">Distribution parameters</param>
        public void AddOrSet(UnivariateDistributionType t, UnivariateParameters p)
        {
            // This only ever adds a model and selects it. An existing model for the type is kept
            // unchanged, so calling it with new parameters does not update the stored model.
            switch (t)
            {
                // An unknown type leaves both the dictionary and the current selection unchanged.
                default:
                    return;
                case UnivariateDistributionType.NONE:
                    if (!_Dist.ContainsKey(t))
                        _Dist[t] = new NoneDistributionModel(p.Mean);
                    break;
                case UnivariateDistributionType.UNIFORM:
                    if (!_Dist.ContainsKey(t))
                        _Dist[t] = new ContinuousUniformModel(p.Min, p.Max);
                    break;
                case UnivariateDistributionType.NORMAL:
                    if (!_Dist.ContainsKey(t))
                        _Dist[t] = new NormalDistributionModel(p.Mean, p.StdDev, p.Min, p.Max);
                    break;
                case UnivariateDistributionType.EXPONENTIAL:
                    if (!_Dist.ContainsKey(t))
                        _Dist[t] = new ExponentialDistributionModel(p.Mean, p.Min, p.Max);
                    break;
                case UnivariateDistributionType.LOGNORMAL:
                    if (!_Dist.ContainsKey(t))
                        _Dist[t] = new LogNormalDistributionModel(p.Mean, p.StdDev, p.Min, p.Max);
                    break;
            }
            // Selection always follows the requested type, whether it was just created or already
            // present.
            Distribution = _Dist[t];
        }
        /// <summary>
        /// Read data from XML format
        /// </summary>
        /// <param name="xData">XML data element to read from</param>
        /// <param name="xDoc">Document in which the XML element resides</param>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The selected type falls back to the current selection, so Distribution must be
            // non-null before loading or this line throws.
            UnivariateDistributionType default_type = xData.Item("SelectedDistributionType", Distribution.Type);
            int num_dist = xData.Item("_DistCount", 0);  // doesn't actually matter
            // Loaded entries replace every existing model, so types absent from the file are
            // dropped.
            _Dist.Clear();
            XObjectElement xDist = xData.ObjectElement("DistType");
            if (xDist != null)
            {
                foreach (XObjectElement xItem in xDist.ObjectElements())
                {
                    IUnivariateDistributionModel d = null;
                    // The placeholder arguments are overwritten by each model's own fromXML, so
                    // they only need to be valid constructor values. Exponential(0) takes the mean
                    // of 0 or less path and yields rate 1; a log-normal needs a positive mean.
                    // Labels that match no case are skipped silently.
                    switch (xItem.ValueType)
                    {
                        case "None":
                            d = new NoneDistributionModel(0);
                            break;
                        case "ContinuousUniform":
                            d = new ContinuousUniformModel(0, 0);
                            break;
                        case "Normal":
                            d = new NormalDistributionModel(0, 0);
                            break;
                        case "Exponential":
                            d = new ExponentialDistributionModel(0);
                            break;
                        case "LogNormal":
                            d = new LogNormalDistributionModel(1, 0);
                            break;
                    }
                    if (d != null)
                    {
                        d.fromXML(xItem, xDoc);
                        // The key comes from the model's own Type and not from the XML label, so a
                        // later duplicate of one type overwrites an earlier one.
                        _Dist[d.Type] = d;
                    }
                }
            }
            // If the saved selection was not loaded, the first loaded model is used instead. If
            // nothing was loaded, the previous Distribution object stays selected even though it
            // is no longer in the dictionary.
            if (_Dist.ContainsKey(default_type))
            {
                Distribution = _Dist[default_type];
            }
            else if (_Dist.Any())
            {
                Distribution = _Dist.First().Value;
            }
        }
        /// <summary>
        /// Write to an XML container
        /// </summary>
        /// <param name="xData">Containing XML data</param>
        /// <param name="xDoc">Document in which the element is to reside</param>
        /// <returns>The newly added XElement</returns>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The count is written only for information. fromXML reads it but rebuilds the set
            // from the child elements.
            xData.Item("SelectedDistributionType", Distribution.Type);
            xData.Item("_DistCount", _Dist.Count);
            XObjectElement xDist = new XObjectElement("DistType", typeof(Dictionary<UnivariateDistributionType, IUnivariateDistributionModel>));
            foreach (var kvp in _Dist.Values)
            {
                Type vType = kvp.GetType();
                XObjectElement xElement = new XObjectElement("Distribution", vType);
                // The value type written here must match the labels that fromXML switches on. A
                // model with an empty FileLabel falls back to its CLR type name, which fromXML
                // does not recognise, so that model is lost when the file is read back.
                if (kvp.FileLabel == "")
                {
                    xElement.ValueType = kvp.GetType().ToString();
                }
                else
                {
                    xElement.ValueType = kvp.FileLabel;  // select based on the class type
                }
                xDist.Add(kvp.toXML(xElement, xDoc));
            }
            xData.Add(xDist);
            return xData;
        }
    }


    /// <summary>
    /// Class to store none distribution values
    /// </summary>
    public class NoneDistributionModel : IUnivariateDistributionModel
    {

        /// <summary>
        /// Constructor dependent on mean value only
        /// </summary>
        /// <param name="value"></param>
        public NoneDistributionModel(double value)
        {
            Mean = value;
        }
        /// <summary>
        /// Getter for the type
        /// </summary>
        public UnivariateDistributionType Type { get { return UnivariateDistributionType.NONE; } }
        /// <summary>
        /// Getter for filesname label
        /// </summary>
        public string FileLabel { get { return "None"; } }
        /// <summary>
        /// Getter for distribution mean
        /// </summary>
        public double Mean { get; private set; }
        /// <summary>
        /// Getter for distribution standard deviation
        /// </summary> 
        public double StdDev { get { return Math.Max(0.3 * Mean, 0.1); } }
        /// <summary>
        /// Getter for distribution minimum value
        /// </summary>
        public double Min { get { return Mean - 3.0 * StdDev; } }
        /// <summary>
        /// Getter for distribution maximum value
        /// </summary>
        public double Max { get { return Mean + 3.0 * StdDev; } }
        /// <summary>
        /// Update distribution mean
        /// </summary>
        public void UpdateMean(double v)
        {
            Mean = v;
        }
        /// <summary>
        /// Update distribution standard deviation
        /// </summary>
        public void UpdateStdDev(double a)
        {

        }
        /// <summary>
        /// Update distribution minimum value
        /// </summary>
        public void UpdateMin(double a)
        {

        }
        /// <summary>
        /// Update distribution maximum value
        /// </summary>
        public void UpdateMax(double a)
        {

        }
        /// <summary>
        /// How far the lower bound lies below the mean (Mean - Min).
        /// </summary>
        public double RelMin { get { return Mean - Min; } }
        /// <summary>
        /// How far the upper bound lies above the mean (Max - Mean).
        /// </summary>
        public double RelMax { get { return Max - Mean; } }
        /// <summary>
        /// Sets the lower bound relMin below the mean.
        /// </summary>
        public void UpdateRelativeMin(double relMin) { UpdateMin(Mean - relMin); }
        /// <summary>
        /// Sets the upper bound relMax above the mean.
        /// </summary>
        public void UpdateRelativeMax(double relMax) { UpdateMax(Mean + relMax); }
        /// <summary>
        /// Method to indicate the model is usable
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return true;
        }
        /// <summary>
        /// Method to return a truncated sample
        /// </summary>
        /// <returns></returns>
        public double GetTruncatedSample()
        {
            return Mean;
        }
        /// <summary>
        /// Method to return several truncated samples
        /// </summary>
        /// <param name="n">Sample set size</param>
        /// <returns></returns>
        public double[] GetTruncatedSamples(int n)
        {
            if (n < 1)
                return new double[] { };
            // This returns n copies of Mean, and n < 1 gives an empty array instead of an
            // exception.
            return Enumerable.Repeat(Mean, n).ToArray();
        }
        /// <summary>
        /// Method to read from XML container format
        /// </summary>
        /// <param name="xData">Input XML data</param>
        /// <param name="xDoc">Document the XML data resides within</param>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            Mean = xData.Item("Value", 0.0);
        }
        /// <summary>
        /// Method to write to XML container format
        /// </summary>
        /// <param name="xData">Output xml data</param>
        /// <param name="xDoc">Document the xml data should be written to</param>
        /// <returns>The updated XML element</returns>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("Value", Mean);
            return xData;
        }
    }
    /// <summary>
    /// Class to store continuous uniform distribution
    /// </summary>
    public class ContinuousUniformModel : IUnivariateDistributionModel
    {

        /// <summary>
        /// Create a distribution model
        /// </summary>
        /// <param name="min_support">Lowest support value</param>
        /// <param name="max_support">Highest support value</param>
        public ContinuousUniformModel(double min_support, double max_support)
        {
            U = new ContinuousUniform(min_support, max_support);
        }
        /// <summary>
        /// Getter for the distribution instance
        /// </summary>
        public ContinuousUniform U { get; private set; }
        /// <summary>
        /// Getter for the type
        /// </summary>
        public UnivariateDistributionType Type { get { return UnivariateDistributionType.UNIFORM; } }
        /// <summary>
        /// Getter for file label
        /// </summary>
        public string FileLabel { get { return "ContinuousUniform"; } }
        /// <summary>
        /// Getter for distribution mean
        /// </summary>
        public double Mean { get { return U.Mean; } }
        /// <summary>
        /// Getter for distribution standard deviation
        /// </summary>
        public double StdDev { get { return U.StdDev; } }
        /// <summary>
        /// Getter for distribution minimum value
        /// </summary>
        public double Min { get { return U.LowerBound; } }
        /// <summary>
        /// Getter for distribution maximum value
        /// </summary> 
        public double Max { get { return U.UpperBound; } }
        /// <summary>
        /// Update mean value
        /// </summary>
        public void UpdateMean(double a) {  }
        /// <summary>
        /// Update standard deviation value
        /// </summary>
        public void UpdateStdDev(double a) {  }
        /// <summary>
        /// Update minimum value
        /// </summary> 
        public void UpdateMin(double min) { U = new ContinuousUniform(min, U.UpperBound); }
        /// <summary>
        /// Update maximum value
        /// </summary>
        public void UpdateMax(double max) { U = new ContinuousUniform(U.LowerBound, max); }
        /// <summary>
        /// How far the lower bound lies below the mean (Mean - Min).
        /// </summary>
        public double RelMin { get { return Mean - Min; } }
        /// <summary>
        /// How far the upper bound lies above the mean (Max - Mean).
        /// </summary>
        public double RelMax { get { return Max - Mean; } }
        /// <summary>
        /// Sets the lower bound relMin below the mean.
        /// </summary>
        public void UpdateRelativeMin(double relMin) { UpdateMin(Mean - relMin); }
        /// <summary>
        /// Sets the upper bound relMax above the mean.
        /// </summary>
        public void UpdateRelativeMax(double relMax) { UpdateMax(Mean + relMax); }
        /// <summary>
        /// Check distribution is valid
        /// </summary>
        public bool IsValid() { return ContinuousUniform.IsValidParameterSet(U.LowerBound, U.UpperBound); }
        /// <summary>
        /// Get a truncated sample
        /// </summary>
        public double GetTruncatedSample() { return U.Sample(); }
        /// <summary>
        /// Get truncated sample set
        /// </summary>
        /// <param name="n"></param>
        public double[] GetTruncatedSamples(int n)
        {
            if (n < 1)
                return new double[] { };
            double[] s = new double[n];
            U.Samples(s);
            return s; 
        }
        /// <summary>
        /// Method to read from XML container format
        /// </summary>
        /// <param name="xData">Input XML data</param>
        /// <param name="xDoc">Document the XML data resides within</param>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            double lb = xData.Item("LowerBound", 0.0);
            // When the bounds are absent from the file, the default range is [0, 1].
            double ub = xData.Item("UpperBound", 1.0);
            U = new ContinuousUniform(lb, ub);
        }
        /// <summary>
        /// Method to write to XML container format
        /// </summary>
        /// <param name="xData">Output xml data</param>
        /// <param name="xDoc">Document the xml data should be written to</param>
        /// <returns>The updated XML element</returns>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("LowerBound", U.LowerBound);
            xData.Item("UpperBound", U.UpperBound);
            return xData;
        }
    }
    /// <summary>
    /// Class to store normal distribution model.
    /// Note: Normal distribution does not hold min/max values but they are handy to have and may also be used to initialise some random distributions
    /// </summary>
    public class NormalDistributionModel : IUnivariateDistributionModel
    {

        /// <summary>
        /// Create a distribution model
        /// </summary>
        /// <param name="mean">Distribution samples mean</param>
        /// <param name="stddev">Distribution samples standard deviation</param>
        public NormalDistributionModel(double mean, double stddev)
        {
            N = new Normal(mean, stddev);
            Min = mean - 3.0 * stddev;
            Max = mean + 3.0 * stddev;
        }
        /// <summary>
        /// Create a distribution model
        /// </summary>
        /// <param name="mean">Distribution samples mean</param>
        /// <param name="stddev">Distribution samples standard deviation</param>
        /// <param name="mindev">Minimum truncate value</param>
        /// <param name="maxdev">Maximum truncate value</param>
        public NormalDistributionModel(double mean, double stddev, double mindev, double maxdev) : this(mean, stddev)
        {
            Min = mindev;
            Max = maxdev;
        }
        /// <summary>
        /// Getter for the distribution instance
        /// </summary>
        public Normal N { get; private set; }
        /// <summary>
        /// Getter for the type
        /// </summary>
        public UnivariateDistributionType Type { get { return UnivariateDistributionType.NORMAL; } }
        /// <summary>
        /// Getter for file label
        /// </summary>
        public string FileLabel { get { return "Normal"; } }
        /// <summary>
        /// Getter for distribution mean
        /// </summary>
        public double Mean { get { return N.Mean; } }
        /// <summary>
        /// Getter for distribution standard deviation
        /// </summary> 
        public double StdDev { get { return N.StdDev; } }
        /// <summary>
        /// Getter for distribution minimum value (used for truncated samples)
        /// </summary>
        public double Min { get; private set; }
        /// <summary>
        /// Getter for distribution maximum value (used for truncated samples)
        /// </summary> 
        public double Max { get; private set; }
        /// <summary>
        /// Update mean value
        /// </summary>
        public void UpdateMean(double mu)
        {
            // A new Normal is built on every change because Math.NET instances are immutable. Min
            // and Max are not updated to follow the new mean.
            N = new Normal(mu, StdDev);
        }
        /// <summary>
        /// Update standard deviation value
        /// </summary>
        public void UpdateStdDev(double sigma)
        {
            N = new Normal(Mean, sigma);
        }
        /// <summary>
        /// Update minimum value
        /// </summary> 
        public void UpdateMin(double min)
        {
            Min = min;
        }
        /// <summary>
        /// Update maximum value
        /// </summary>
        public void UpdateMax(double max)
        {
            Max = max;
        }
        /// <summary>
        /// How far the lower bound lies below the mean (Mean - Min).
        /// </summary>
        public double RelMin { get { return Mean - Min; } }
        /// <summary>
        /// How far the upper bound lies above the mean (Max - Mean).
        /// </summary>
        public double RelMax { get { return Max - Mean; } }
        /// <summary>
        /// Sets the lower bound relMin below the mean.
        /// </summary>
        public void UpdateRelativeMin(double relMin) { UpdateMin(Mean - relMin); }
        /// <summary>
        /// Sets the upper bound relMax above the mean.
        /// </summary>
        public void UpdateRelativeMax(double relMax) { UpdateMax(Mean + relMax); }
        /// <summary>
        /// Check distribution is valid
        /// </summary>
        public bool IsValid()
        {
            // Beyond Math.NET's own check, both truncation bounds must be 0 or more, so a normal
            // model with a negative Min is reported as invalid.
            return IsValidParameterSet(N.Mean, N.StdDev) && Min >= 0.0 && Max >= 0;
        }
        /// <summary>
        /// Get a truncated sample
        /// </summary>
        public double GetTruncatedSample()
        {
            double s = N.Sample();
            return TruncateValue(s);
        }
        /// <summary>
        /// Get truncated sample set
        /// </summary>
        /// <param name="n"></param>
        public double[] GetTruncatedSamples(int n)
        {
            if (n < 1)
                return new double[] { };
            double[] s = new double[n];
            // Samples are clipped to the nearest bound instead of being redrawn. Values outside
            // the range therefore pile up at Min and Max and shift the sample mean.
            N.Samples(s);
            return s.Select(v => TruncateValue(v)).ToArray();
        }
        /// <summary>
        /// Method to read from XML container format
        /// </summary>
        /// <param name="xData">Input XML data</param>
        /// <param name="xDoc">Document the XML data resides within</param>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            double mean = xData.Item("Mean", 0.0);
            double stddev = xData.Item("Sigma", 0.0);
            double mindev = xData.Item("MinDev", 0.0);
            double maxdev = xData.Item("MaxDev", 0.0);
            // Sigma is read with a default of 0. Math.NET rejects a negative sigma, so a file
            // holding one throws here.
            N = new Normal(mean, stddev);
            Min = mindev;
            Max = maxdev;
        }
        /// <summary>
        /// Method to write to XML container format
        /// </summary>
        /// <param name="xData">Output xml data</param>
        /// <param name="xDoc">Document the xml data should be written to</param>
        /// <returns>The updated XML element</returns>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("Mean", Mean);
            xData.Item("Sigma", StdDev);
            xData.Item("MinDev", Min);
            xData.Item("MaxDev", Max);
            return xData;
        }
        /// <summary>
        /// Truncate a value in accordance with min/max
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private double TruncateValue(double s)
        {
            // The value is clipped to Min first and then to Max. If Min is greater than Max, every
            // sample returns Max.
            return Math.Min(Math.Max(Min, s), Max);
        }

    }
    /// <summary>
    /// Class to store exponential distribution data
    /// </summary>
    public class ExponentialDistributionModel : IUnivariateDistributionModel
    {
        /// <summary>
        /// Create a distribution model
        /// </summary>
        /// <param name="mean">Exponential distribution mean</param>
        public ExponentialDistributionModel(double mean)
        {
            // A mean of zero or less would give an infinite or negative rate, so it falls back to
            // rate 1, which is mean 1. A mean of 4 gives rate 0.25.
            double rate = mean <= 0 ? 1.0 : 1.0 / mean;
            E = new Exponential(rate);
        }
        /// <summary>
        /// Create a distribution model
        /// </summary>
        /// <param name="mean">Exponential distribution mean</param>
        /// <param name="minVal">Minimum truncation value</param>
        /// <param name="maxVal">Maximum truncation value</param>
        public ExponentialDistributionModel(double mean, double minVal, double maxVal) : this(mean)
        {
            Min = minVal;
            Max = maxVal;
        }
        /// <summary>
        /// Getter for the type
        /// </summary>
        public UnivariateDistributionType Type { get { return UnivariateDistributionType.EXPONENTIAL; } }
        /// <summary>
        /// Getter for the distribution instance
        /// </summary>
        public Exponential E { get; private set; }
        /// <summary>
        /// Label for the model on filename
        /// </summary>
        public string FileLabel { get { return "Exponential"; } }
        /// <summary>
        /// Distribution mean
        /// </summary>
        public double Mean { get { return E.Mean; } }
        /// <summary>
        /// Getter for distribution standard deviation
        /// </summary> 
        public double StdDev { get { return E.StdDev; } }
        /// <summary>
        /// Getter for distribution minimum value (used for truncated samples)
        /// </summary>
        public double Min { get; private set; }
        /// <summary>
        /// Getter for distribution maximum value (used for truncated samples)
        /// </summary> 
        public double Max { get; private set; }
        /// <summary>
        /// Update mean value
        /// </summary>
        public void UpdateMean(double mu)
        {
            double rate = mu <= 0 ? 1.0 : 1.0 / mu;
            E = new Exponential(rate);
        }

        /// <summary>
        /// Update standard deviation value
        /// </summary>
        public void UpdateStdDev(double a) { }

        /// <summary>
        /// Update minimum value
        /// </summary> 
        public void UpdateMin(double min)
        {
            Min = min;
        }
        /// <summary>
        /// Update maximum value
        /// </summary>
        public void UpdateMax(double max)
        {
            Max = max;
        }
        /// <summary>
        /// How far the lower bound lies below the mean (Mean - Min).
        /// </summary>
        public double RelMin { get { return Mean - Min; } }
        /// <summary>
        /// How far the upper bound lies above the mean (Max - Mean).
        /// </summary>
        public double RelMax { get { return Max - Mean; } }
        /// <summary>
        /// Sets the lower bound relMin below the mean.
        /// </summary>
        public void UpdateRelativeMin(double relMin) { UpdateMin(Mean - relMin); }
        /// <summary>
        /// Sets the upper bound relMax above the mean.
        /// </summary>
        public void UpdateRelativeMax(double relMax) { UpdateMax(Mean + relMax); }
        /// <summary>
        /// Check distribution is valid
        /// </summary>
        public bool IsValid()
        {
            return Exponential.IsValidParameterSet(E.Rate) && Min >= 0.0 && Max >= 0;
        }

        /// <summary>
        /// Get a truncated sample
        /// </summary>
        public double GetTruncatedSample()
        {
            double s = E.Sample();
            return TruncateValue(s);
        }
        /// <summary>
        /// Get truncated sample set
        /// </summary>
        /// <param name="n"></param>
        public double[] GetTruncatedSamples(int n)
        {
            if (n < 1)
                return new double[] { };
            double[] s = new double[n];
            E.Samples(s);
            return s.Select(v => TruncateValue(v)).ToArray();
        }
        /// <summary>
        /// Method to read from XML container format
        /// </summary>
        /// <param name="xData">Input XML data</param>
        /// <param name="xDoc">Document the XML data resides within</param>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The rate is stored directly, without the guard applied to a mean. A rate of 0, the
            // default when the element is missing, is passed to Math.NET as it stands.
            double rate = xData.Item("Rate", 0.0);
            double mindev = xData.Item("MinDev", 0.0);
            double maxdev = xData.Item("MaxDev", 0.0);
            E = new Exponential(rate);
            Min = mindev;
            Max = maxdev;
        }
        /// <summary>
        /// Method to write to XML container format
        /// </summary>
        /// <param name="xData">Output xml data</param>
        /// <param name="xDoc">Document the xml data should be written to</param>
        /// <returns>The updated XML element</returns>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("Rate", E.Rate);
            xData.Item("MinDev", Min);
            xData.Item("MaxDev", Max);
            return xData;
        }
        /// <summary>
        /// Truncate a value in accordance with min/max
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private double TruncateValue(double s)
        {
            return Math.Min(Math.Max(Min, s), Max);
        }
    }
    /// <summary>
    /// These are the parameter bag used to create models. Min and Max default to -1, which makes a
    /// new normal or exponential model fail IsValid until they are set.
    /// </summary>
    public class UnivariateParameters { 
        public UnivariateParameters() { }
        /// <summary>
        /// Parameters from a mean, a standard deviation and the bounds as offsets from the mean.
        /// </summary>
        public UnivariateParameters(double mean, double stdDev, double relMin, double relMax)
        {
            Mean = mean;
            StdDev = stdDev;
            Min = mean - relMin;
            Max = mean + relMax;
        }
        public double Mean { get; set; }
        public double StdDev { get; set; }
        public double Min { get; set; } = -1.0;
        public double Max { get; set; } = -1.0;
        /// <summary>
        /// How far the lower bound lies below the mean (Mean - Min).
        /// </summary>
        public double RelMin { get { return Mean - Min; } }
        /// <summary>
        /// How far the upper bound lies above the mean (Max - Mean).
        /// </summary>
        public double RelMax { get { return Max - Mean; } }

        /// <summary>
        /// A relative lower bound for a positive measurement (a length) of the given mean: not
        /// negative, and below the mean so that the lower bound stays above zero (at most 0.999 of
        /// the mean).
        /// </summary>
        public static double GetRelMinTruncated(double relMin, double mean)
        {
            return Math.Max(0.0, Math.Min(relMin, 0.999 * mean));
        }
        /// <summary>
        /// A relative upper bound: not negative.
        /// </summary>
        public static double GetRelMaxTruncated(double relMax)
        {
            return Math.Max(0.0, relMax);
        }
        /// <summary>
        /// A relative lower bound, not negative, that keeps the lower bound (mean - relMin) inside
        /// the limits.
        /// </summary>
        public static double GetRelMinInLimits(double relMin, double mean, DoubleInterval limits)
        {
            return Math.Max(0.0, Math.Min(relMin, mean - limits.Min));
        }
        /// <summary>
        /// A relative upper bound, not negative, that keeps the upper bound (mean + relMax) inside
        /// the limits.
        /// </summary>
        public static double GetRelMaxInLimits(double relMax, double mean, DoubleInterval limits)
        {
            return Math.Max(0.0, Math.Min(relMax, limits.Max - mean));
        }
    }
}
