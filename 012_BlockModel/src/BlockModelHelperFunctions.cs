using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.PropertyDefinitions;
#nullable enable
namespace BlockModel
{
    public static class BlockModelHelperFunctions
    {
        /// <summary>
        /// indicates whether a property should be block model dependent, 
        /// a.k.a it is the right kind of property and the block model is parameter value enabled. 
        /// </summary>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public static bool UseBlockData(this IEnumerable<MetaData>? metaData) 
        {
            // Only the first meta entry of each type is read. A missing entry counts as false, so
            // block data is used only when all three checks pass.
            var blockModelExists = metaData?.OfType<BlockModelProviderMeta>()?.FirstOrDefault()?.blockModelExists ?? false;
            var disabled = metaData?.OfType<BlockModelParamExistsMeta>()?.FirstOrDefault()?.disabled ?? false;
            var blockModelParamExists = metaData?.OfType<BlockModelParamExistsMeta>()?.FirstOrDefault()?.blockModelParamExists(disabled) ?? false;
            var useBlockModelParam = metaData?.OfType<UseBlockModelParamMeta>()?.FirstOrDefault()?.useBlockModelParam ?? false;
            return blockModelExists&&blockModelParamExists&&useBlockModelParam;
        }

        /// <summary>
        /// indicates whether the block model exists and is parameter value enabled. 
        /// </summary>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public static bool BlockDataExists(IEnumerable<MetaData>? metaData) 
        {
            var blockModelExists = metaData?.OfType<BlockModelProviderMeta>()?.FirstOrDefault()?.blockModelExists ?? false;
            // The disabled flag is read from the same meta and passed back into its own existence
            // check.
            var disabled = metaData?.OfType<BlockModelParamExistsMeta>()?.FirstOrDefault()?.disabled ?? false;
            var blockModelParamExists = metaData?.OfType<BlockModelParamExistsMeta>()?.FirstOrDefault()?.blockModelParamExists(disabled) ?? false;
            return blockModelExists && blockModelParamExists;
        }
 

        /// <summary>
        /// Get the IContineousNumericValueHavingBlockModelQuery of BlockModelProviderMeta. 
        /// if it doesn't exist then return null. 
        /// </summary>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public static IContineousNumericValueHavingBlockModelQuery? GetBlockModelContineousNumericValueHavingBlockModelQuery(IEnumerable<MetaData>? metaData) => metaData?.OfType<BlockModelProviderMeta>()?.FirstOrDefault()?.GetBlockModelDataType.Invoke() as IContineousNumericValueHavingBlockModelQuery;
        
        /// <summary>
        /// If the BlockModelProviderMeta is available then it creates a BlockModelDataProvider and returns it. 
        /// </summary>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public static BlockModelDataProvider? BuildBlockModelDataProviderFromMeta(this IEnumerable<MetaData>? metaData) 
        {  
            // GetBlockModelDataType is called again on each use, so the provider wraps whatever
            // data type is current at this moment.
            return metaData?.OfType<BlockModelProviderMeta>()?.FirstOrDefault()?.GetBlockModelDataType.Invoke() is IContineousNumericValueHavingBlockModelQuery query ? new BlockModelDataProvider(query) : null;
        }

        /// <summary>
        /// Trys to get the BlockModelDataType from the block model parameter.
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="dtName"></param>
        /// <returns></returns>
        public static BlockModelDataType<double>? TryGetDataTypeFromBlockModelTypeNames(BlockModelFunctionData? funcData, DataTypeNameSet.DataTypeName dtName) => funcData?.BlockModelNew?.TryGetDataType<double>(dtName);

        /// <summary>
        /// Checks if the block model data for the name exists and is not disabled
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="dtName"></param>
        /// <returns></returns>
        public static bool BlockModelParametersExist(BlockModelFunctionData? funcData, DataTypeNameSet.DataTypeName dtName, bool disabled) => !disabled && funcData?.BlockModelNew?.TryGetDataType(dtName) != null;


        /// <summary>
        /// Create a BlockModelDataProvider from the IContineousNumericValueHavingBlockModelQuery. 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static BlockModelDataProvider? BuildBlockModelDataProviderFromNumericQuery(IContineousNumericValueHavingBlockModelQuery? query) => query is null ? null : new BlockModelDataProvider(query);
    }

    public class BlockModelProviderMeta : MetaData, IBlockModelExistsMeat
    {
        public Func<BlockModelDataType<double>> GetBlockModelDataType;

        public BlockModelProviderMeta(Func<BlockModelDataType<double>> GetBlockModelDataType)
        { 
            this.GetBlockModelDataType = GetBlockModelDataType;
        }

        /// <summary>
        /// Runs the provider delegate on every read, so this value can change over time and is
        /// never cached.
        /// </summary>
        public bool blockModelExists => GetBlockModelDataType.Invoke() != null;
    }

    public class BlockModelDataProvider : DataProvider<double>, IStringProvidingDataProvider
    {
        private IContineousNumericValueHavingBlockModelQuery? DataType;

        public BlockModelDataProvider(IContineousNumericValueHavingBlockModelQuery? DataType)
        {
            this.DataType = DataType;
        }
        /// <summary>
        /// With no context given, the property takes the mean value of the block data.
        /// </summary>
        public override double GetUnderDefaultContext() => Mean;


        public string BlockParameterInfoString => $"Min: {Min.ToString("0.#")}, Max: {Max.ToString("0.#")}, Mean: {Mean.ToString("0.#")}";

        /// <summary>
        /// These assume a query was supplied. With a null query, the builder methods return no
        /// provider at all, but direct construction with null fails here.
        /// </summary>
        public double Mean => DataType!.mean();
        public double Min => DataType!.min();
        public double Max => DataType!.max();
        public string InfoString => $"{this.BlockParameterInfoString}";
    }

    public class BlockModelDataTypeNames : DataTypeNameSet
    {
        public const string DipName = "Dip";
        public const string DipDirName = "Dip Direction";
        public const string UCSName = "UCS";
        public const string GSIName = "GSI";
        public const string MIName = "mi";
        public const string DName = "Disturbance";
        public const string CohesionName = "Cohesion";
        public const string PhiName = "Friction Angle";
        /// <summary>
        /// Material has no public name constant, unlike the numeric rock properties.
        /// </summary>
        public DataTypeName Material = BuildName("Material");
        public DataTypeName Dip = BuildName(DipName);
        public DataTypeName DipDirection = BuildName(DipDirName);
        public DataTypeName UCS = BuildName(UCSName);
        public DataTypeName GSI = BuildName(GSIName);
        public DataTypeName MI = BuildName(MIName);
        public DataTypeName D = BuildName(DName);
        public DataTypeName Cohesion = BuildName(CohesionName);
        public DataTypeName Phi = BuildName(PhiName);
    }
}
