/*
 * Groups two or three lambda/FS dimensions into one chart context. The dimensions come in a fixed
 * order: the second data type first, then the first, then the best-fit curve if one is set.
 * Indexing and the chart title rely on that order.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class LambdaFSEvaluationContext : IGraphableEvaluationContext
	{
		public LambdaFSEvaluationContext()
		{
			DataType = null;
			DataType2 = null;
			BestFitData = null;
		}

		/// <summary>
		/// Copies dimension references only, so the copy shares dimension objects with the
		/// original. all_dimensions is not copied.
		/// </summary>
		public LambdaFSEvaluationContext(LambdaFSEvaluationContext other)
		{
			DataType = other.DataType;
			DataType2 = other.DataType2;
			BestFitData = other.BestFitData;
		}

		public DataTypeLambdaFSBestFitDimension BestFitData { get; set; }

		public DataTypeLambdaFSDimension DataType2 { get; set; }

		public DataTypeLambdaFSDimension DataType { get; set; }

		public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
		{
			get
			{
				// DataType2 and DataType are always added, even when null. BestFitData is added
				// only when set, which keeps the count equal to NumDimensions.
				var retVal = new List<IGraphableEvaluationContextDimension>(this.NumDimensions);
				retVal.Add(DataType2);
				retVal.Add(DataType);
				if (BestFitData != null)
				{
					retVal.Add(BestFitData);
				}
				
				return retVal;
			}
		}
		public virtual int NumDimensions
		{
			get
			{
				if (BestFitData != null)
				{
					return 3;
				}
				return 2;
			}
		}

		/// <summary>
		/// An index at or past the count returns null. A negative index makes ElementAt throw.
		/// </summary>
		public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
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

		public List<DataTypeLambdaFSDimension> all_dimensions { get; set; }

		public virtual String ChartTitle
		{
			get
			{
				// With surface "S" and labels A for DataType2 and B for DataType, the title is "S:
				// A vs B". Null dimensions become empty text.
				return String.Format("{0}: {1} vs {2}", DataType?.sample_data.surface_name ?? String.Empty, DataType2?.Label ?? String.Empty, DataType?.Label ?? String.Empty);
			}
		}
	}

	public class LambdaFSRatioEvaluationContext : LambdaFSEvaluationContext
	{
		/// <summary>
		/// Leaves out DataType2 and always names Factor of Safety as the second quantity.
		/// </summary>
		public override string ChartTitle => String.Format("{0}: {1} vs Factor of Safety", DataType?.sample_data.surface_name ?? String.Empty, DataType?.Label ?? String.Empty); 
	}
}
