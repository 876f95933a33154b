using System.Collections.Generic;
using System.Linq;
using System;

using LORRAVIA.PropertyDefinitions;
using LORRAVIA.Serialization;

namespace BlockModel
{    //A class that contains a standard provider but operates like a dynamic provider: this is to support an overridable underlying provider type
     //In this case it's to support the BlockModel specific providers derived off the same base blockmodel input to these to minimize model recreation.
    public class BlockModelMetaDataParameter
    {
        //stores the alternative provider if the block model parameter is to be used, then can be assigned properly in Source
        private DynamicProperty<double> _provider;

        //Kind of pointless to have these getter/setters, but isolates our custom provider from client calls to the Dynamic Provider's Source.
        public double GetValue() { return _standardProvider.Value; }
        /// <summary>
        /// The new value reaches the dynamic provider only when underDefaultContext is true;
        /// otherwise it shows up the next time Source is read.
        /// </summary>
        public void SetValue(double value, bool underDefaultContext = false)
        {
            _standardProvider.Value = value;
            if (underDefaultContext == true)
            {
                Source.UpdatedProvider(_standardProvider);
            }
        }

        private readonly StandardProvider<double> _standardProvider = new StandardProvider<double>();

        //if we're to use the block model, then we generate a new block model provider for the image and store it in the temp. 
        //We don't need to worry about deletion since memory management handles this when we dereference it
        public DynamicProperty<double> Source
        {
            get
            {
                // Every read of Source re-decides between block data and the fixed value, so a
                // change to the metadata flag takes effect on the next get.
                if (BlockModelHelperFunctions.UseBlockData(_provider.metaData) == true)
                {
                    var query = GetBlockModelQuery();
                    // A new block model provider is built on each read in this branch; subclasses
                    // can avoid rebuilding the query by caching it in GetBlockModelQuery.
                    _provider.UpdatedProvider(BlockModelHelperFunctions.BuildBlockModelDataProviderFromNumericQuery(query));
                }
                else
                {
                    _provider.UpdatedProvider(_standardProvider);
                }
                return _provider;
            }
            // Replacing the provider also replaces its metadata, so the properties below then read
            // whatever metadata the new provider carries.
            set { if (_provider != value) { _provider = value; } }
        }

        //Construct all the metadata needed for the block model parameters
        public BlockModelMetaDataParameter(string name, DataTypeNameSet.DataTypeName dtName, Func<bool, bool> blockModelParamExistsFunc,double defaultValue, BMFunctionObtainDelegate bmFuncObtainer, bool disabled)
        {
            // The metadata must be in place before SetValue, because SetValue pushes the standard
            // provider into this same dynamic provider.
            _provider = new DynamicProperty<double>()
            {
                metaData = CreatBlockModelParametersMetaData(name, dtName, blockModelParamExistsFunc, bmFuncObtainer, disabled)
            };
            SetValue(defaultValue, true);
        }



        private static List<MetaData> CreatBlockModelParametersMetaData(string name, DataTypeNameSet.DataTypeName dtName, Func<bool, bool> blockModelParamExistsFunc, BMFunctionObtainDelegate bmFuncObtainer, bool disabled)
        {
            // The properties below find each entry by type with First, so this list must keep
            // exactly these meta types or they throw.
            var metadata = new List<MetaData>
            {
                new DescriptionMeta() { name = name },
                new BlockModelProviderMeta(() => BlockModelHelperFunctions.TryGetDataTypeFromBlockModelTypeNames(bmFuncObtainer(), dtName)),
                new BlockModelParamExistsMeta()
                {
                    disabled = disabled,
                    blockModelParamExists = (bool a) => {
                       // The disabled flag is passed in so the callback can report that the
                       // parameter does not exist while it is disabled.
                       return blockModelParamExistsFunc(a);
                    }
                },
                new UseBlockModelParamMeta() { useBlockModelParam = false}
            };

            return metadata;
        }



        public bool UseBlockModelParameterMeta { 
            get { return _provider.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;}
            set { _provider.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = value;}
        }
        public bool DisableBlockModelParameter
        {
            get { return _provider.metaData.OfType<BlockModelParamExistsMeta>().First().disabled; }
            set { _provider.metaData.OfType<BlockModelParamExistsMeta>().First().disabled = value; }
        }

        public bool BlockModelParameterExist
        {
            get
            {
                // Unlike the properties above, this tolerates missing metadata and reports false
                // instead of throwing.
                var isDisabled = _provider.metaData?.OfType<BlockModelParamExistsMeta>()?.FirstOrDefault()?.disabled ?? false;
                return _provider.metaData?.OfType<BlockModelParamExistsMeta>()?.FirstOrDefault()?.blockModelParamExists.Invoke(isDisabled) ?? false;
            }
        }

        //regular blockmodelparameters can use the function as defined in BlockModelHelperFunctions
        protected virtual IContineousNumericValueHavingBlockModelQuery GetBlockModelQuery()
        {
            return BlockModelHelperFunctions.GetBlockModelContineousNumericValueHavingBlockModelQuery(this._provider.metaData);
        }

        public delegate BlockModelFunctionData BMFunctionObtainDelegate();
    }
}
