/*
 * Turns numeric chart data type codes into axis labels, unit strings and icon paths, and defines a
 * two-dimension evaluation context whose labels are built from them. Codes below 10000 belong to a
 * results material and are passed on to the Results methods. The six plot-by codes from 10001 to
 * 10006 are handled here by subtracting 10001 and switching on the resulting offset of 0 to 5. The
 * context pairs a stage dimension with a data type dimension, and each dimension compares by
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Examine3
{
	/// <summary>
	/// Helper methods for generating unit-aware labels for charting
	/// </summary>
	public class Examine3Charting
	{
		// Enum to uniquify primary and secondary data types in Results material.
		public enum SECONDARY_DATA_TYPE : int
		{
			// from anywhere above 4000 is fine
			SECONDARY_DATA_TYPE_BEGIN = 10000,
			/// <summary>
			/// Members without initializers count up from the base, so PLOT_BY_DISTANCE is 10001
			/// and PLOT_BY_Z_COORDINATE is 10006, and the switches below match on each member's
			/// offset from PLOT_BY_DISTANCE.
			/// </summary>
			PLOT_BY_DISTANCE,
			PLOT_BY_STAGES,
			PLOT_BY_TIME,
			PLOT_BY_X_COORDINATE,
			PLOT_BY_Y_COORDINATE,
			PLOT_BY_Z_COORDINATE
		};

		/// <summary>
		/// Returns the string associated with a numeric secondary data type
		/// </summary>
		/// <param name="units">Project units</param>
		/// <param name="dataType">Numeric type code</param>
		/// <param name="include_units">Whether or not to append units to the label</param>
		/// <returns>String associated with data type</returns>
		/// <seealso cref="SECONDARY_DATA_TYPE">SECONDARY_DATA_TYPE</seealso>
		public static string chartingDataTypeToName(Examine3LocalEvaluationContext.DataTypeDimension dataType, 
			LORRAVIA.Units units = null, bool include_units = false)
		{
			string base_name = null;
			string unit_text = null;

			// handle non-secondary types
			if (dataType.DataType < (ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
				return Results.DataTypeToName(dataType.ResultsMaterial, dataType.DataType, units, include_units);

			// strip the key offset
			ulong local_dataType = dataType.DataType - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE;

			// Each case label is a member minus PLOT_BY_DISTANCE, so offset 0 is Distance and
			// offset 5 is Z-Coordinate. For example, code 10003 gives 10003 - 10001 = 2, the Time
			// case. A code such as 10007, or the ulong.MaxValue of the global context, matches
			// nothing and yields an empty base name.
			switch (local_dataType)
			{
				case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					base_name = "Distance";
					break;
				case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_STAGES - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					base_name = "Stages";
					break;
				case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_TIME - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					base_name = "Time";
					break;
				case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					base_name = "X-Coordinate";
					break;
				case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					base_name = "Y-Coordinate";
					break;
				case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					base_name = "Z-Coordinate";
					break;
				default:
					base_name = "";
					break;
			}

			// Units are appended only when they are asked for and a units object is given, with
			// one space before them. Code 10003 gives Time followed by the bracketed time unit,
			// while Stages or an unmatched code gets an empty unit string and keeps the bare name.
			if (include_units && null != units)
			{
				// Add on units
				unit_text = chartingDataTypeUnits(dataType, units);
				if ("" != unit_text) {
					base_name = base_name + " " + unit_text;
				}
			}
			return base_name;
		}

		/// <summary>
		/// Returns the unit string associated with a numeric secondary data type
		/// </summary>
		/// <param name="units">Project units</param>
		/// <param name="dataType">Numeric type code</param>
		/// <param name="include_brackets">Whether or not to bracket the output with '[]'</param>
		/// <param name="label_length">The length of the units used</param>
		/// <returns></returns>
		/// <seealso cref="SECONDARY_DATA_TYPE">SECONDARY_DATA_TYPE</seealso>

		public static string chartingDataTypeUnits(Examine3LocalEvaluationContext.DataTypeDimension dataType, LORRAVIA.Units units, 
			bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.SHORT)
		{
			string retVal = null;

			// For primary codes the bracket and label-length options are passed to
			// Results.DataTypeUnits unchanged, and only the secondary branch adds its own
			// brackets.
			if (dataType.DataType < (ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
			{
				retVal = Results.DataTypeUnits(dataType.ResultsMaterial, dataType.DataType, units, include_brackets, label_length);
			}
			else {
				// strip the key offset
				ulong local_dataType = dataType.DataType - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE;

				// Time takes the description of the project's time unit, and Distance and the
				// three coordinates all take the project's length label at the requested length.
				// Stages has no unit and falls to the empty default. units is dereferenced in
				// these cases, so it must be non-null for secondary time and length codes.
				switch (local_dataType)
				{
					case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_TIME - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
						retVal = LORRAVIA.EnumViewConverter.GetEnumDescription(units.TimeUnit);
						break;
					case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					case (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE - (ulong)Examine3Charting.SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
						retVal = units.length(label_length);
						break;
					default:
						retVal = "";
						break;
				}
				// An empty result is left unbracketed, so unitless types return an empty string
				// rather than [].
				if (include_brackets && retVal != "")
				{
				retVal = "[" + retVal + "]";
				}
			}
			return retVal;
		}


		/// <summary>
		/// Get the icon for a given material and data type, including the predefined secondary ones.
		/// </summary>
		/// <param name="material"></param>
		/// <param name="dataType"></param>
		/// <returns>Icon resource path</returns>
		public static string chartingDataTypeToIcon(Results.Material material, ulong dataType)
		{
			string strIconPath = null;
			// There is no check against 10000 here, and only codes 10001 to 10006 land on a case.
			// Under C#'s default unchecked arithmetic, any other code, including every primary
			// one, gives a difference outside 0 to 5.
			ulong local_dataType = dataType - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE;;
			switch (local_dataType)
			{
				case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE :
					strIconPath = "/ScientificComputing;component/Icons/Entities/tool_measure.ico";
					break;
				case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_STAGES - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					strIconPath = "/ScientificComputing;component/Icons/Entities/tool_table.ico";
					break;
				case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_TIME - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					strIconPath = "/ScientificComputing;component/Icons/clock.ico";
					break;
				case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
				case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
				case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE - (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
					strIconPath = "/ScientificComputing;component/Icons/axes.ico";
					break;
				default:
					break;
			}

			// A null path sends the original, unshifted code and the material to
			// Results.predefinedDataTypeToIcon. The material is used only on this path.
			if (string.IsNullOrEmpty(strIconPath))
				strIconPath = Results.predefinedDataTypeToIcon(material, dataType);

			return strIconPath;
		}

		/// <summary>
		/// Filter a list of data types based on a unit string
		/// </summary>
		/// <param name="allDataTypes">List of data types to filter</param>
		/// <param name="unit_to_filter_by">The name of the unit to compare the types against</param>
		/// <param name="units">The project's units</param>
		/// <param name="matchingDataTypes">The filtered list of datatypes</param>
		public static void FilterByUnits(IEnumerable<Examine3LocalEvaluationContext.DataTypeDimension> allDataTypes,
			string unit_to_filter_by, LORRAVIA.Units units, IList<Examine3LocalEvaluationContext.DataTypeDimension> matchingDataTypes )
		{
			// Each type's getUnits, with no brackets and short labels, is compared by ordinal,
			// case-sensitive string equality. Matches are appended in input order after anything
			// matchingDataTypes already holds, with no duplicate check.
			foreach (Examine3LocalEvaluationContext.DataTypeDimension type in allDataTypes)
			{
				if (type.getUnits() == unit_to_filter_by)
				{
					matchingDataTypes.Add(type);
				}
			}
		}

		/// <summary>
		/// Filter a list of data types based on a unit string
		/// </summary>
		/// <param name="allDataTypes">List of data types to filter</param>
		/// <param name="unit_to_filter_by">The name of the unit to compare the types against</param>
		/// <param name="units">The project's units</param>
		/// <param name="matchingDataTypes">The filtered list of datatypes</param>
		public static void FilterByUnits(IEnumerable<Examine3LocalEvaluationContext.DataTypeDimension> allDataTypes,
			string unit_to_filter_by, LORRAVIA.Units units, ICollection<Examine3LocalEvaluationContext.DataTypeDimension> matchingDataTypes)
		{
			// This is the same filter for an ICollection target. A List argument binds to the
			// IList overload because IList<T> derives from ICollection<T>.
			foreach (Examine3LocalEvaluationContext.DataTypeDimension type in allDataTypes)
			{
				if (type.getUnits() == unit_to_filter_by)
				{
					matchingDataTypes.Add(type);
				}
			}
		}
	}


	/// <summary>
	/// Graphs a result against two dimensions: the stage pair at index 0 and the data type at index
	/// 1, in that order in both Dimensions and getDimension.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	public class Examine3LocalEvaluationContext : LORRAVIA.IGraphableEvaluationContext
	{
		public Examine3LocalEvaluationContext(Examine3Project proj)
		{
			Examine3Proj = proj;
			// Null stages and the ulong.MaxValue code make both dimension labels empty, because
			// that code matches no secondary case. The global context's Label is therefore just "
			// - ".
			Stage = new StageAndSRFDimension(proj, null, null);   // global
			DataType = new DataTypeDimension(proj, Results.Material.SOLIDS, ulong.MaxValue);  // global
		}

		// dimension for our x-axis or abscissa
		public StageAndSRFDimension Stage { get; private set; }
		public DataTypeDimension DataType { get; private set; }
	
		public class StageAndSRFDimension : LORRAVIA.IGraphableEvaluationContextDimension, IEquatable<LORRAVIA.IGraphableEvaluationContextDimension>
		{
			public StageAndSRFDimension(Examine3Project proj, LORRAVIA.Stage stage, LORRAVIA.Stage referenceStage /* null if none */)
			{
				Examine3Proj = proj;
				Stage = stage;
				ReferenceStage = referenceStage;
			}

			public Examine3Project Examine3Proj { get; private set; }
			public LORRAVIA.Stage Stage { get; set; }
			public LORRAVIA.Stage ReferenceStage { get; set; }
			/// <summary>
			/// The label is empty whenever Stage is null, even if ReferenceStage is set. With both
			/// set, it joins the two full names with a dash.
			/// </summary>
			public string Label {
				get
				{
					String retVal = "";
					if (Stage != null)
					{
						retVal = Stage.GetFullName(Examine3Proj.Units, false);
						if (ReferenceStage != null)
						{
							retVal += " - ";
							retVal += ReferenceStage.GetFullName(Examine3Proj.Units, false);
						}
					}
					return retVal;
				}
			}

			/// <summary>
			/// Two stage dimensions are equal when Stage and ReferenceStage both match under the
			/// Stage type's == operator. A dimension of any other kind, or null, is unequal.
			/// </summary>
			public bool Equals(LORRAVIA.IGraphableEvaluationContextDimension other)
			{
				bool retVal = false;
				StageAndSRFDimension otherDim = other as StageAndSRFDimension;
				if (otherDim != null)
				{
					retVal = this.Stage == otherDim.Stage && this.ReferenceStage == otherDim.ReferenceStage;
				}
				return retVal;
			}

			public override bool Equals(Object obj)
			{
				// The exact runtime type must match, so a subclass instance never equals a base
				// instance here.
				if (obj == null || !GetType().Equals(obj.GetType()))
				{
					return false;
				}
				else
				{
					StageAndSRFDimension other_dimension = (StageAndSRFDimension)obj;
					return this.Equals(other_dimension);
				}
			}

			public static bool operator ==(StageAndSRFDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
			{
				// The casts to Object keep this operator from calling itself. When either side is
				// null, the result is true only if both are null.
				if ((Object)v1 == null || (Object)v2 == null)
				{
					return Object.Equals(v1, v2);
				}
				else
					return v1.Equals(v2);
			}

			public static bool operator !=(StageAndSRFDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
			{
				// Here v1 == null goes through the overloaded == above, which is true for a null
				// v1, so the null cases still reach Object.Equals.
				if (v1 == null || (Object)v2 == null)
				{
					return !Object.Equals(v1, v2);
				}
				else
					return !v1.Equals(v2);
			}

			public override int GetHashCode()
			{
				// A null stage contributes 0, and the differing multipliers keep swapped Stage and
				// ReferenceStage values from usually hashing alike.
				int retVal = Stage != null ? 17 * Stage.GetHashCode() : 0;
				if (ReferenceStage != null)
				{
					retVal += 23 * ReferenceStage.GetHashCode();
				}
				return retVal;
			}
		}

		public class DataTypeDimension : LORRAVIA.IGraphableEvaluationContextDimension, IEquatable<LORRAVIA.IGraphableEvaluationContextDimension>
		{
			public DataTypeDimension(Examine3Project proj, Results.Material resultsMaterial, ulong dataType)
			{
				Examine3Proj = proj;
				DataType = dataType;
				ResultsMaterial = resultsMaterial;
			}

			public Examine3Project Examine3Proj { get; private set; }
			public Results.Material ResultsMaterial { get; set; }
			public UInt64 DataType { get; set; }
			/// <summary>
			/// The label is rebuilt on each read from the project's current units, as the data type
			/// name plus bracketed units.
			/// </summary>
			public string Label {
				get { 
					return Examine3Charting.chartingDataTypeToName(this, Examine3Proj.Units, true);
				}
			}

			/// <summary>
			/// This calls Results.DataTypeUnits directly for every code, so secondary codes are not
			/// routed through chartingDataTypeUnits.
			/// </summary>
			public string getUnits(bool includeBrackets = false, LORRAVIA.Units.LabelLength labelLength = LORRAVIA.Units.LabelLength.SHORT)
			{
				return Results.DataTypeUnits(this.ResultsMaterial, this.DataType, this.Examine3Proj.Units, includeBrackets, labelLength);
			}

			public bool Equals(LORRAVIA.IGraphableEvaluationContextDimension other)
			{
				bool retVal = false;
				DataTypeDimension otherDim = other as DataTypeDimension;
				if (otherDim != null)
				{
					// The same code under two materials gives two distinct dimensions.
					retVal = this.ResultsMaterial == otherDim.ResultsMaterial && this.DataType == otherDim.DataType;
				}
				return retVal;
			}

			public override bool Equals(Object obj)
			{
				if (obj == null || !GetType().Equals(obj.GetType()))
				{
					return false;
				}
				else
				{
					DataTypeDimension other_dimension = (DataTypeDimension)obj;
					return this.Equals(other_dimension);
				}
			}

			public static bool operator ==(DataTypeDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
			{
				if ((Object)v1 == null || (Object)v2 == null)
				{
					return Object.Equals(v1, v2);
				}
				else
					return v1.Equals(v2);
			}

			public static bool operator !=(DataTypeDimension v1, LORRAVIA.IGraphableEvaluationContextDimension v2)
			{
				if (v1 == null || (Object)v2 == null)
				{
					return !Object.Equals(v1, v2);
				}
				else
					return !v1.Equals(v2);
			}

			public override int GetHashCode()
			{
				return 17 * this.ResultsMaterial.GetHashCode() + 23 * this.DataType.GetHashCode();
			}
		}

		public Examine3Project Examine3Proj
		{
			get;
			private set;
		}

		public IEnumerable<LORRAVIA.IGraphableEvaluationContextDimension> Dimensions
		{

			get
			{
				// A new list is built on each read, in index order, so callers can change it
				// without affecting the context.
				return new List<LORRAVIA.IGraphableEvaluationContextDimension>(NumDimensions)
				{
				
				   this.Stage, this.DataType
				};
			}
		}

		public int NumDimensions
		{
			get { return 2; }
		}

		public LORRAVIA.IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
		{
			LORRAVIA.IGraphableEvaluationContextDimension retVal = null;
			// Any index other than 0 or 1 returns null rather than throwing.
			switch (dimensionIndex)
			{
				case 0:
					retVal = Stage;
					break;
				case 1:
					retVal = DataType;
					break;
			}
			return retVal;
		}
		
		public string Label
		{
			get { return DataType.Label + " - " + Stage.Label; }
		}

		/// <summary>
		/// A local query chart has no title of its own.
		/// </summary>
		public string ChartTitle
		{
			get { return string.Empty; }
		}
	};
}
