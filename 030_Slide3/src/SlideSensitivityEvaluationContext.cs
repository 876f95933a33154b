/*
 * Sensitivity chart context. It pairs an FS dimension for one analysis type with a property
 * sensitivity dimension, and implements the graphable-context interface directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class SlideSensitivityEvaluationContext : LORRAVIA.StatsEvaluationContext, LORRAVIA.IGraphableEvaluationContext
	{
		/// <summary>
		/// DataType starts null, so the caller must set it before reading ChartTitle.
		/// </summary>
		public SlideSensitivityEvaluationContext(SlideProject proj, SlideAnalysisTypes analysis_type) : base(proj)
		{
			DataType = null;
			DataType2 = new DataTypeSlideSensitivityDimension(proj, STATS_CHARTING_TYPE.STATS_PLOT_FS, analysis_type);
		}

		/// <summary>
		/// Copies dimension references, so both contexts share the same dimension objects.
		/// </summary>
		public SlideSensitivityEvaluationContext(SlideSensitivityEvaluationContext other) : base(other)
		{
			DataType = other.DataType;
			DataType2 = other.DataType2;
		}

		/// <summary>
		/// These properties hide the base class's DataType2 and DataType with new. Code that holds
		/// this object as a StatsEvaluationContext reads the base properties, not these.
		/// </summary>
		public new LORRAVIA.DataTypeStatsDimension DataType2 { get; set; }

		public new DataTypeSlideSensitivityDimension DataType { get; set; }

		public virtual IEnumerable<LORRAVIA.IGraphableEvaluationContextDimension> Dimensions
		{
			get
			{
				var retVal = new List<LORRAVIA.IGraphableEvaluationContextDimension>(this.NumDimensions);

				// Same order as the lambda/FS context: DataType2 comes first, and null entries are
				// kept.
				retVal.Add(DataType2);
				retVal.Add(DataType);

				return retVal;
			}
		}
		public virtual int NumDimensions
		{
			get
			{
				return 2;
			}
		}

		public virtual LORRAVIA.IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
		{
			var dims = this.Dimensions;
			if (dimensionIndex < dims.Count())
			{
				return dims.ElementAt(dimensionIndex);
			}

			return null;
		}

		public virtual String Label
		{
			get
			{
				return "";
			}
		}

		public virtual String ChartTitle
		{
			get
			{
				// Uses DataType without a null check, so this throws while DataType is unset.
				return String.Format("Sensitivity Plot of {0}", this.DataType.Label);
			}
		}
	}
}
