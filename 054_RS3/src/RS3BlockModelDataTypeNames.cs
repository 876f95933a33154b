using BlockModel;
using static BlockModel.DataTypeNameSet;
using System;

namespace RS3
{
    /// <summary>
    /// set of datatype names consistent with RS3 naming conventions
    /// These are strings lines up with GUI and RS3 functions which use block model values
    /// </summary>
    public class RS3BlockModelDataTypeNames : BlockModelDataTypeNames
    {
        /// <summary>
        /// Each name below is built from its string constant; these strings are the names stored in
        /// block model files.
        /// </summary>
        public RS3BlockModelDataTypeNames()
        {
        }
        //model datatypes that do not exist by default
        public DataTypeName UnitWeight = BuildName(UnitWeightName);
        public const string UnitWeightName = "Unit Weight";

        public DataTypeName PoissonRatio = BuildName(PoissonRatioName);
        public const string PoissonRatioName = "Poisson Ratio";

        public DataTypeName YoungsModulus = BuildName(YoungsModulusName);
        public const string YoungsModulusName = "Young's Modulus";

        public DataTypeName MCTensileStrength = BuildName(MCTensileStrengthName);
        public const string MCTensileStrengthName = "Tensile Strength";

        public DataTypeName MCResidualPhi = BuildName(MCResidualPhiName);
        public const string MCResidualPhiName = "Residual Friction Angle";

        public DataTypeName MCResidualCohesion = BuildName(MCResidualCohesionName);
        public const string MCResidualCohesionName = "Residual Cohesion";

        public DataTypeName MCResidualTensileStrength = BuildName(MCResidualTensileStrengthName);
        public const string MCResidualTensileStrengthName = "Residual Tensile Strength";

        public DataTypeName GHBResidualGSI = BuildName(GHBResidualGSIName);
        public const string GHBResidualGSIName = "Residual GSI";

        public DataTypeName GHBResidualMI = BuildName(GHBResidualMIName);
        public const string GHBResidualMIName = "Residual mi";

        public DataTypeName GHBResidualD = BuildName(GHBResidualDName);
        public const string GHBResidualDName = "Residual Disturbance";

    }
    /// <summary>
    /// Singleton for RS3BlockModelDataTypeNames so definitive list exists for all
    /// Data Types related
    /// </summary>
    public sealed class RS3BlockModelDataTypeNamesSingleton
    {
        /// <summary>
        /// Lazy gives one shared name set, created on first use in a thread-safe way.
        /// </summary>
        static readonly Lazy<RS3BlockModelDataTypeNames> lazy = new Lazy<RS3BlockModelDataTypeNames>(() => new RS3BlockModelDataTypeNames());

        public static RS3BlockModelDataTypeNames Instance { get { return lazy.Value; } }

        /// <summary>
        /// Private so the only instance is the one held by lazy.
        /// </summary>
        RS3BlockModelDataTypeNamesSingleton() { 
        }
    }
}
