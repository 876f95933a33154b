using MathNet.Numerics.Distributions;
using LORRAVIA;
using System;
using System.Linq;

namespace DFN3DModel
{
	/// <summary>
	/// This class is an implementation of the IUnivariateDistributionModel for the LogNormal distribution available in the MathNet.Numerics.Distributions
	/// </summary>
	public class LogNormalDistributionModel : IUnivariateDistributionModel
	{
		/// <summary>
		/// Mean and sigma describe the log-normal variable itself, not its logarithm; variance is
		/// sigma squared. Min and Max stay 0 here, so truncated samples are all 0 until bounds are
		/// set.
		/// </summary>
		public LogNormalDistributionModel(double mean, double sigma)
		{
			var vari = sigma * sigma;
			L = MathNet.Numerics.Distributions.LogNormal.WithMeanVariance(mean, vari);
		}

		public LogNormalDistributionModel(double mean, double sigma, double minVal, double maxVal):
			this(mean, sigma)
		{
			Min = minVal;
			Max = maxVal;
		}

		#region Public properties

		public UnivariateDistributionType Type {
			get { return UnivariateDistributionType.LOGNORMAL; }
		}

		public LogNormal L { get; private set; }

		public string FileLabel {
			get { return "LogNormal"; }
		}

		public double Mean {
			get { return L.Mean; }
		}
		public double StdDev {
			get { return L.StdDev; }
		}

		public double Min { get; private set; }

		public double Max { get; private set; }

		#endregion /// Public properties

		#region Operations

		public void UpdateMean(double mean)
		{
			// The variance is kept while the mean changes.
			L = MathNet.Numerics.Distributions.LogNormal.WithMeanVariance(mean, L.Variance);
		}

		public void UpdateStdDev(double sigma)
		{
			var vari = sigma * sigma;
			L = MathNet.Numerics.Distributions.LogNormal.WithMeanVariance(L.Mean, vari);
		}

		public void UpdateMin(double min)
		{
			Min = min;
		}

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
		public bool IsValid()
		{
			// Bounds must be non-negative because log-normal samples are positive; Min not
			// exceeding Max is not checked.
			return LogNormal.IsValidParameterSet(L.Mu, L.Sigma) && Min >= 0.0 && Max >= 0.0;
		}

		private double TruncateValue(double s)
		{
			// Clamps to [Min, Max]; if Min exceeds Max every sample becomes Max.
			return Math.Min(Math.Max(Min, s), Max);
		}

		public double GetTruncatedSample()
		{
			var s = L.Sample();
			return this.TruncateValue(s);
		}

		public double[] GetTruncatedSamples(int n)
		{
			// Zero or negative counts give an empty array.
			if (n < 1)
				return new double[0];

			var res = new double[n];
			L.Samples(res);
			return res.Select(s => this.TruncateValue(s)).ToArray();
		}

		public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
		{
			var mean = xData.Item("Mean", 0.0);
			var sigma = xData.Item("Sigma", 0.0);
			// Bounds are stored under MinDev and MaxDev; toXML must use the same keys.
			var min = xData.Item("MinDev", 0.0);
			var max = xData.Item("MaxDev", 0.0);

			var vari = sigma * sigma;
			L = MathNet.Numerics.Distributions.LogNormal.WithMeanVariance(mean, vari);
			Min = min;
			Max = max;
		}

		public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
		{
			xData.Item("Mean", Mean);
			xData.Item("Sigma", StdDev);
			xData.Item("MinDev", Min);
			xData.Item("MaxDev", Max);
			return xData;
		}

		#endregion /// Opertaions
	}
}
