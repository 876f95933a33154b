/*
 * Wraps one lambda/FS result set as a chart dimension, so that evaluation contexts can hold it
 * next to other dimensions. The label comes from the display-name table, looked up by the wrapped
 * data's type. Two dimensions are equal when their wrapped data compare equal with ==. The ratio
 * and best-fit subclasses only accept another object of their own subclass as equal.
 */
using LORRAVIA;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class DataTypeLambdaFSDimension : IGraphableEvaluationContextDimension
	{
		public DataTypeLambdaFSDimension(LambdaFSData data)
		{
			sample_data = data;
		}
		/// <summary>
		/// Copies the reference to the wrapped data, so both dimensions share one data object.
		/// </summary>
		public DataTypeLambdaFSDimension(DataTypeLambdaFSDimension other)
		{
			sample_data = other.sample_data;
		}
		public LambdaFSData sample_data { get; set; }

		public LambdaFSData get_data()
		{
			return sample_data;
		}

		/// <summary>
		/// When other is not a DataTypeLambdaFSDimension, the cast yields null, and the result is
		/// true only if sample_data is also null.
		/// </summary>
		public virtual bool Equals(IGraphableEvaluationContextDimension other)
		{
			return sample_data == (other as DataTypeLambdaFSDimension)?.sample_data;
		}

		/// <summary>
		/// Requires sample_data to be set; a null sample_data throws here.
		/// </summary>
		public string Label => LambdaFSData.DataTypeToDisplayName[sample_data.data_type];
	}

	public class DataTypeLambdaFSRatioDimension : DataTypeLambdaFSDimension
	{
		public DataTypeLambdaFSRatioDimension(LambdaFSRatioData data) : base(data) { }
		public DataTypeLambdaFSRatioDimension(DataTypeLambdaFSRatioDimension other) : base(other) { }

		/// <summary>
		/// A plain DataTypeLambdaFSDimension argument casts to null here, so it never matches
		/// unless sample_data is null. This holds even though the base Equals would accept this
		/// object the other way round.
		/// </summary>
		public override bool Equals(IGraphableEvaluationContextDimension other)
		{
			return sample_data == (other as DataTypeLambdaFSRatioDimension)?.sample_data;
		}
	}

	public class DataTypeLambdaFSBestFitDimension : DataTypeLambdaFSDimension
	{
		public DataTypeLambdaFSBestFitDimension(LambdaFSBestFitData data) : base(data) { }
		public DataTypeLambdaFSBestFitDimension(DataTypeLambdaFSBestFitDimension other) : base(other) { }

		public override bool Equals(IGraphableEvaluationContextDimension other)
		{
			return sample_data == (other as DataTypeLambdaFSBestFitDimension)?.sample_data;
		}
	}
}
