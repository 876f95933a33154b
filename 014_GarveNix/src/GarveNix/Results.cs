/*
 * Defines the catalogue of block result types and their display metadata. Each result type is a
 * static instance that pairs a display name, an engine name and a unit type with a delegate. The
 * delegate reads one value from a ComputedBlock, taken either from its kinematic results or from
 * its statistical results. Callers reach the types only through the IResultType interfaces, and
 * the CustomMinMax variants also expose a fixed value range through ICustomMaxMinResultType.
 * GetAllNumericResultTypes and GetAllProbabilisticResultTypes enumerate subsets of these
 * instances, while the header tuples and constants give labels with their unit types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BlockKinematicEngine.Statistics;
using LORRAVIA;
using devDept.Geometry;
using JointBlock_Model.Model.Results;

namespace GarveNix
{
    public static class Results
    {
        /// <summary>
        /// These labels are const, so their values are copied into calling code at compile time;
        /// callers in other assemblies must be rebuilt after a label changes.
        /// </summary>
        public const string SLIDING_DIRECTION_TREND = "Sliding Direction Trend";
        public const string SLIDING_DIRECTION_PLUNGE = "Sliding Direction Plunge";
        public const string IS_REMOVABLE = "Removable?";
        public const string IS_FS_LESS_THAN_DESIGN_FOS = "FS < Design FOS?";
        public const string NUMBER_OF_JOINTS = "# of Joints";
        public const string IS_COMBINED_BLOCK = "Is Combined Block?";
        public const string NUMBER_OF_MERGED_BLOCKS = "Number of Merged Blocks";

        public enum ResultGroup
        {
            [DescriptionWithFileLabel("Blocks", "Blocks")]
            BLOCKS,
            [DescriptionWithFileLabel("Joints", "Joints")]
            JOINTS

        };

        /// <summary>
        /// Given a result group, return the icon path for that group
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ResultGroupTypeToIcon(ResultGroup type)
        {
            // BLOCKS and JOINTS map to the same icon: either one gives
            // "/GarveNix/Icons/results/results_data.ico". A value outside the enum, which a cast
            // can produce, gives "".
            string icon_prefix = "/GarveNix/Icons/results/";

            switch (type)
            {
                case ResultGroup.BLOCKS:
                    icon_prefix += "results_data.ico";
                    break;
                case ResultGroup.JOINTS:
                    icon_prefix += "results_data.ico";
                    break;
                default:
                    icon_prefix = "";
                    break;
            }

            return icon_prefix;
        }

        /// <summary>
        /// Returns "" for every group, code and unit system, so result data type codes get an empty
        /// unit label from chartingDataTypeUnits.
        /// </summary>
        public static string DataTypeUnits(ResultGroup material, ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.LONG)
        {
            return "";
        }

        /// <summary>
        /// Each tuple pairs a label with the unit type its values are measured in.
        /// </summary>
        public static Tuple<string, Unit.UnitType> AREA_HEADER = new Tuple<string, Unit.UnitType>("Area", Unit.UnitType.AREA);
        public static Tuple<string, Unit.UnitType> NORMAL_FORCE_HEADER = new Tuple<string, Unit.UnitType>("Normal Force", Unit.UnitType.FORCE);
        public static Tuple<string, Unit.UnitType> SHEAR_STRENGTH_HEADER = new Tuple<string, Unit.UnitType>("Shear Strength", Unit.UnitType.PRESSURE);
        public static Tuple<string, Unit.UnitType> SHEAR_STRENGTH_WAVINESS_HEADER = new Tuple<string, Unit.UnitType>("Shear Strength (Waviness)", Unit.UnitType.PRESSURE);
        public static Tuple<string, Unit.UnitType> TRACE_LENGTH_HEADER = new Tuple<string, Unit.UnitType>("Trace Length", Unit.UnitType.LENGTH);
        public static Tuple<string, Unit.UnitType> PERSISTENCE_HEADER = new Tuple<string, Unit.UnitType>("Persistence", Unit.UnitType.LENGTH);
        public static Tuple<string, Unit.UnitType> WATER_PRESSURE_HEADER = new Tuple<string, Unit.UnitType>("Water Pressure", Unit.UnitType.PRESSURE);
        public static Tuple<string, Unit.UnitType> DIP_DIRECTION_HEADER = new Tuple<string, Unit.UnitType>("Dip Direction", Unit.UnitType.ANGLE);
        public static Tuple<string, Unit.UnitType> DIP_DIRECTION_SHORT_HEADER = new Tuple<string, Unit.UnitType>("Dip Dir", Unit.UnitType.ANGLE);
        public static Tuple<string, Unit.UnitType> DIP_HEADER = new Tuple<string, Unit.UnitType>("Dip", Unit.UnitType.ANGLE);

        public static ResultGroup DEFAULT_RESULT_GROUP = ResultGroup.BLOCKS;

        /// <summary>
        /// The constructor is protected, so instances are created through subclasses. The instances
        /// defined here are held in the static readonly fields below.
        /// </summary>
        public abstract class ResultType
        {
            public readonly string _name;
            public string Name => _name;

            public readonly string _engineName;
            public string EngineName => _engineName;

            public readonly Unit.UnitType _unitType;
            public Unit.UnitType UnitType => _unitType;
            /// <summary>
            /// Fixed ranges handed to the CustomMinMax types: factor of safety spans 0 to 5, and
            /// probability of failure spans 0 to 1.
            /// </summary>
            private const double MIN_FS_RANGE_VAL = 0;
            private const double MAX_FS_RANGE_VAL = 5;

            private const double MIN_PROB_FAILURE_RANGE_VAL = 0;
            private const double MAX_PROB_FAILURE_RANGE_VAL = 1;

            /// <summary>
            /// Value returned by the summary result types when a block has no statistical results,
            /// so such blocks read as 0.
            /// </summary>
            private const double BAD_VALUE = 0;

            protected ResultType (string name, string engineName, Unit.UnitType unitType)
            {
                _name = name;
                _engineName = engineName;
                _unitType = unitType;
            }

            public override string ToString()
            {
                return _name;
            }

            /// <summary>
            /// Lazy iterator over nine per-block types; RandomColor, BlockFailureMode,
            /// BlockSlidingDirection and ProbabilityOfFailure are not included. Each enumeration
            /// yields the same static instances.
            /// </summary>
            public static IEnumerable<IResultType> GetAllNumericResultTypes()
            {
                yield return BlockFactorOfSafety;
                yield return BlockWeight;
                yield return BlockVolume;
                yield return BlockDrivingForce;
                yield return BlockResistingForce;
                yield return BlockRequiredSupportPressure;
                yield return BlockFailedDepth;
                yield return BlockSlopeFaceArea;
                yield return FailureIteration;
            }

            /// <summary>
            /// Lazy iterator over seven types: the six summary types and ProbabilityOfFailure.
            /// </summary>
            public static IEnumerable<IResultType> GetAllProbabilisticResultTypes()
            {
                yield return BlockMinFactorOfSafety;
                yield return BlockMaxWeight;
                yield return BlockMaxRequiredSupportPressure;
                yield return BlockMaxFailedDepth;
                yield return ProbabilityOfFailure;
                yield return TotalFailed;
                yield return TotalRemovable;
            }

            //Per-Block INFORMATION
            public static readonly IResultType<Color> RandomColor = new ConstantResultType<Color>("Random Color", "RandomColor", Unit.UnitType.UNITLESS, p => p.RandomColor);
            /// <summary>
            /// A block without kinematic results gets double.MaxValue here, unlike the 0 used by
            /// the other per-block types. Its range is fixed at 0 to 5.
            /// </summary>
            public static readonly IResultType<double> BlockFactorOfSafety = new CustomMinMaxConstantResultType<double>("Factor of Safety", "FactorOfSafety", Unit.UnitType.UNITLESS,p => p.KinematicBlockResults?.FactorOfSafety ?? double.MaxValue, MIN_FS_RANGE_VAL, MAX_FS_RANGE_VAL);
            public static readonly IResultType<double> BlockWeight = new ConstantResultType<double>("Weight", "Weight", Unit.UnitType.FORCE, p => p.KinematicBlockResults?.Weight ?? 0);
            public static readonly IResultType<double> BlockVolume = new ConstantResultType<double>("Volume", "Volume", Unit.UnitType.VOLUME, p => p.KinematicBlockResults?.Volume ?? 0);
            public static readonly IResultType<double> BlockDrivingForce = new ConstantResultType<double>("Driving Force", "DrivingForce", Unit.UnitType.FORCE, p => p.KinematicBlockResults?.DrivingForce ?? 0);
            public static readonly IResultType<double> BlockResistingForce = new ConstantResultType<double>("Resisting Force", "ResistingForce", Unit.UnitType.FORCE, p => p.KinematicBlockResults?.ResistingForce ?? 0);
            /// <summary>
            /// Counts the sliding joints, so a block with two sliding joints gives 2. Missing
            /// results or a missing joint array give 0.
            /// </summary>
            public static readonly IResultType<int> BlockFailureMode = new ConstantResultType<int>("Failure Mode", "SlidingJoints", Unit.UnitType.UNITLESS, p => p.KinematicBlockResults?.SlidingJoints?.Length ?? 0);
            /// <summary>
            /// Falls back to the zero vector when the block has no kinematic results.
            /// </summary>
            public static readonly IResultType<Vector3D> BlockSlidingDirection = new ConstantResultType<Vector3D>("Sliding Direction", "SlidingDirection", Unit.UnitType.LENGTH, p => p.KinematicBlockResults?.SlidingDirection ?? new Vector3D(0,0,0));
            public static readonly IResultType<double> BlockRequiredSupportPressure = new ConstantResultType<double>("Required Support Pressure", "RequiredSupportPressure", Unit.UnitType.PRESSURE, p => p.KinematicBlockResults?.RequiredSupportPressure ?? 0);
            public static readonly IResultType<double> BlockFailedDepth = new ConstantResultType<double>("Failure Depth", "FailedDepth", Unit.UnitType.LENGTH, p => p.KinematicBlockResults?.FailedDepth ?? 0);
            public static readonly IResultType<double> BlockSlopeFaceArea = new ConstantResultType<double>("Slope Face Area", "FreeFaceArea", Unit.UnitType.AREA, p => p.KinematicBlockResults?.FreeFaceArea ?? 0);
            public static readonly IResultType<int> FailureIteration = new ConstantResultType<int>("Failure Iteration", "FailureIteration", Unit.UnitType.UNITLESS, p => p.KinematicBlockResults?.FailureIteration ?? 0);
            public static readonly IResultType<double> ProbabilityOfFailure = new CustomMinMaxConstantResultType<double>("Probability Of Failure", "ProbabilityOfFailure", Unit.UnitType.UNITLESS, p => p.KinematicBlockResults?.ProbabilityOfFailure ?? 0, MIN_PROB_FAILURE_RANGE_VAL, MAX_PROB_FAILURE_RANGE_VAL);

            //Summary Information
            public static readonly IResultType<double> BlockMinFactorOfSafety = new CustomMinMaxConstantResultType<double>("Min. Factor of Safety", "FactorOfSafety", Unit.UnitType.UNITLESS, p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "FactorOfSafety"), MIN_FS_RANGE_VAL, MAX_FS_RANGE_VAL);
            public static readonly IResultType<double> BlockMaxWeight = new ConstantResultType<double>("Max. Weight", "Weight", Unit.UnitType.FORCE, p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "Weight"));
            public static readonly IResultType<double> BlockMaxRequiredSupportPressure = new ConstantResultType<double>("Max. Support Pressure", "RequiredSupportPressure", Unit.UnitType.PRESSURE, p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "RequiredSupportPressure"));
            public static readonly IResultType<double> BlockMaxFailedDepth = new ConstantResultType<double>("Max. Failure Depth", "FailedDepth", Unit.UnitType.LENGTH, p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "FailedDepth"));

            /// <summary>
            /// Counts of failing and removable samples for the block, returned as double; missing
            /// statistics give BAD_VALUE.
            /// </summary>
            public static readonly IResultType<double> TotalFailed = new ConstantResultType<double>("Total Failed", "IsFailing", Unit.UnitType.UNITLESS, p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetNumFailing(p.BlockID));
            public static readonly IResultType<double> TotalRemovable = new ConstantResultType<double>("Total Removable", "IsRemovable", Unit.UnitType.UNITLESS, p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetNumRemovable(p.BlockID));
        }

        /// <summary>
        /// Computes the value from the block alone, through the delegate given at construction. The
        /// class is private, so outside code reaches it only through IResultType&lt;T&gt;.
        /// </summary>
        private class ConstantResultType<T> : ResultType, IResultType<T>
        {
            public delegate T ComputeDataForBlock(ComputedBlock block);
            private readonly ComputeDataForBlock _computeFunction;

            public ConstantResultType(string name, string engineName, Unit.UnitType unitType, ComputeDataForBlock computeDataFunction) : base(name, engineName, unitType)
            {
                _computeFunction = computeDataFunction;
            }
            //For prob vs. non-prob
            public T ComputeDataOnResult(ComputedBlock block)
            {
                return _computeFunction(block);
            }
        }

        /// <summary>
        /// Unlike ConstantResultType, this type takes the statistical results as an argument on
        /// each call instead of reading them from the block.
        /// </summary>
        private class StatsResultType<T> : ResultType, IStatsResultType<T>
        {
            public delegate T ComputeStatsDataForBlock(ComputedBlock block, StatisticalResults results);
            private readonly ComputeStatsDataForBlock _computeFunction;

            public StatsResultType(string name, string engineName, Unit.UnitType unitType, ComputeStatsDataForBlock computeDataFunction) : base(name, engineName, unitType)
            {
                _computeFunction = computeDataFunction;
            }

            public T ComputeDataOnResult(ComputedBlock block, StatisticalResults statsResults)
            {
                return _computeFunction(block, statsResults);
            }
        }

        /// <summary>
        /// Adds a fixed min and max to a constant result type. The bounds are set in the
        /// constructor and are only read afterwards.
        /// </summary>
        private class CustomMinMaxConstantResultType<T> : ConstantResultType<T>, ICustomMaxMinResultType
        {
            private double _customMin;
            private double _customMax;
            
            public CustomMinMaxConstantResultType(string name, string engineName, Unit.UnitType unitType, ComputeDataForBlock computeDataFunction, double customMin, double customMax) : base(name, engineName, unitType, computeDataFunction)
            {
                _customMin = customMin;
                _customMax = customMax;
            }

            public double getCustomMax()
            {
                return _customMax;
            }

            public double getCustomMin()
            {
                return _customMin;
            }
        }

        /// <summary>
        /// Gives the statistics-based result type the same fixed min and max, set once in the
        /// constructor.
        /// </summary>
        private class CustomMinMaxStatsResultType<T> : StatsResultType<T>, ICustomMaxMinResultType
        {
            private double _customMin;
            private double _customMax;

            public CustomMinMaxStatsResultType(string name, string engineName, Unit.UnitType unitType, ComputeStatsDataForBlock computeDataFunction, double customMin, double customMax) : base(name, engineName, unitType, computeDataFunction)
            {
                _customMin = customMin;
                _customMax = customMax;
            }

            public double getCustomMax()
            {
                return _customMax;
            }

            public double getCustomMin()
            {
                return _customMin;
            }
        }

        /// <summary>
        /// Lets a caller test whether a result type has a fixed value range and, if so, read its
        /// bounds.
        /// </summary>
        public interface ICustomMaxMinResultType
        {
            double getCustomMax();
            double getCustomMin();
        }

        public interface IResultType
        {
            string Name { get; }
            string EngineName { get; }
            Unit.UnitType UnitType { get; }
        }

        /// <summary>
        /// Covariant in T, so for reference types an IResultType&lt;Derived&gt; can be used as an
        /// IResultType&lt;Base&gt;. Value types such as double do not take part in this conversion.
        /// </summary>
        public interface IResultType<out T> : IResultType
        {
            T ComputeDataOnResult(ComputedBlock block);
        }

        public interface IStatsResultType<out T> : IResultType
        {
            T ComputeDataOnResult(ComputedBlock block, StatisticalResults statsResults);
        }
    }


}
