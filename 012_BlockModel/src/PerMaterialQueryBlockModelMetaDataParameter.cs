/*
 * Swaps the base class's block model query for a per-material numeric query. That query reads a
 * target double data type together with a string data type naming each block's material, keyed by
 * the property's ID. It is built on first use from the block model data the delegate returns, then
 * reused on every later call.
 */
using System;
using LORRAVIA;
using LORRAVIA.Serialization;
using LORRAVIA.PropertyDefinitions;

//BlockModelMetaDataParameter for Supporting Material Specific Queries
namespace BlockModel
{
    public class PerMaterialQueryBlockModelMetaDataParameter : BlockModelMetaDataParameter
    {
        private readonly BMFunctionObtainDelegate _bmFuncObtainer;
        private readonly PropertyData _propertyData;
        private readonly DataTypeNameSet.DataTypeName _targetDTName, _materialDTName;
        private IContineousNumericValueHavingBlockModelQuery _query;//save it so we don't have to constantly regenerate the same numbers

        public PerMaterialQueryBlockModelMetaDataParameter(string name, DataTypeNameSet.DataTypeName dtName, Func<bool, bool> blockModelParamExistsFunc, double defaultValue, BMFunctionObtainDelegate bmFuncObtainer, PropertyData propData, DataTypeNameSet.DataTypeName materialDTName, bool disableBMParameters) : base(name, dtName, blockModelParamExistsFunc, defaultValue, bmFuncObtainer, disableBMParameters)
        {
            _targetDTName = dtName;
            _materialDTName = materialDTName;
            _propertyData = propData;
            this._bmFuncObtainer = bmFuncObtainer;
        }

        protected override IContineousNumericValueHavingBlockModelQuery GetBlockModelQuery()
        {
            // Built once; later calls return this query even if the delegate would now return
            // different block model data.
            if(_query == null) //if wew haven't already made a query...
            {
                var bmData = _bmFuncObtainer();
                // TryGetDataType returns null for a missing name or a different element type, and
                // that null is passed straight into the query.
                _query = new NumericPerMaterialQuery(bmData.BlockModelNew, bmData.BlockModelNew.TryGetDataType<double>(_targetDTName), bmData.BlockModelNew.TryGetDataType<string>(_materialDTName), _propertyData.ID);
            }
            return _query;
        }
    }
}
