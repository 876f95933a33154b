using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using BlockModel;

namespace LORRAVIA
{
    /// <summary>
    /// A Generalized Anisotropic point.  Wraps the lowest level RFC object
    /// </summary>
    public class RS3GeneralizedAnisotropicPoint : GeneralizedAnisotropicPoint
    {
        /// <summary>
        /// Can be null; the metadata lambdas capture this field, so a point with other block model
        /// data needs a new instance, as cloneData does.
        /// </summary>
        private readonly BlockModelFunctionData _bmFuncData;

        /// <summary>
        /// Provides whether the block model is set and exists
        /// </summary>
        public bool BlockModelExists { get => _bmFuncData?.BlockModelNew != null; }

        /// <summary>
        /// Provides whether block model dip values exists
        /// </summary>
        public bool BlockModelDipExists { get => BlockModelHelperFunctions.BlockDataExists(_dip.metaData); }

        /// <summary>
        /// Provides whether block model dip direction values exists
        /// </summary>
        public bool BlockModelDipDirectionExists { get => BlockModelHelperFunctions.BlockDataExists(_dipDir.metaData); }

        /// <summary>
        /// Retrieves the current dip provider, either block model or standard parameters
        /// depending on state
        /// </summary>
        /// <returns></returns>
        protected override DynamicProperty<double> GetCurrentDipProvider()
        {
            // The provider is chosen again on each call, so a change to UseBlockModelDip takes
            // effect on the next read.
            if (BlockModelHelperFunctions.UseBlockData(_dip.metaData))
            {
                _dip.UpdatedProvider(BlockModelHelperFunctions.BuildBlockModelDataProviderFromMeta(_dip.metaData));
            }
            else
            {
                _dip.UpdatedProvider(_dipStandardProvider);
            }

            return _dip;
        }

        /// <summary>
        /// Retrieves the current dip direction, either block model or standard parameters
        /// depending on state
        /// </summary>
        /// <returns></returns>
        protected override DynamicProperty<double> GetCurrentDipDirProvider()
        {
            if (BlockModelHelperFunctions.UseBlockData(_dipDir.metaData))
            {
                _dipDir.UpdatedProvider(BlockModelHelperFunctions.BuildBlockModelDataProviderFromMeta(_dipDir.metaData));
            }
            else
            {
                _dipDir.UpdatedProvider(_dipDirectionStandardProvider);
            }

            return _dipDir;
        }

        /// <summary>
        /// inheritted construct
        /// </summary>
        public RS3GeneralizedAnisotropicPoint(BlockModelFunctionData bmFuncData)
        {
            _bmFuncData = bmFuncData;

            // Must run after _bmFuncData is set, because the metadata lambdas built in
            // restoreDefault read it.
            restoreDefault();
        }

        /// <summary>
        /// inheritted
        /// </summary>
        /// <param name="xStageFactors"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // The saved flags are read before base.fromXML; the current value is the default when
            // an element is missing.
            _dip.metaData.OfType<UseBlockModelParamMeta>().First<UseBlockModelParamMeta>().useBlockModelParam = xStageFactors.Item("UseBlockModelDip", _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            _dipDir.metaData.OfType<UseBlockModelParamMeta>().First<UseBlockModelParamMeta>().useBlockModelParam = xStageFactors.Item("UseBlockModelDipDirection", _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);

            base.fromXML(xStageFactors, xDoc);
        }

        /// <summary>
        /// inheritted
        /// </summary>
        /// <param name="xStageFactors"></param>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("UseBlockModelDip", _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
            xStageFactors.Item("UseBlockModelDipDirection", _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);

            return base.toXML(xStageFactors, xDoc);
        }

        /// <summary>
        /// inheritted
        /// </summary>
        /// <returns></returns>
        public override GeneralizedAnisotropicPoint clone()
        {
            // The constructor already runs restoreDefault, so only the standard values and flags
            // are copied over; the block model data is shared with this point.
            RS3GeneralizedAnisotropicPoint rs3PointTmp = new RS3GeneralizedAnisotropicPoint(_bmFuncData);

            rs3PointTmp._dipStandardProvider.SetUnderDefaultContext(_dipStandardProvider.GetUnderDefaultContext());
            rs3PointTmp._dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

            rs3PointTmp._dipDirectionStandardProvider.SetUnderDefaultContext(_dipDirectionStandardProvider.GetUnderDefaultContext());
            rs3PointTmp._dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

            rs3PointTmp.A1 = A1;
            rs3PointTmp.A2 = A2;
            rs3PointTmp.B1 = B1;
            rs3PointTmp.B2 = B2;

            rs3PointTmp.SurfaceID = SurfaceID;
            rs3PointTmp.SurfaceName = SurfaceName;
            rs3PointTmp.MaterialID = MaterialID;
            rs3PointTmp.MaterialName = MaterialName;

            return rs3PointTmp;
        }

        /// <summary>
        /// Returns a clone with an updated BlockModelFunctionData (example, when BM disconnected)
        /// </summary>
        /// <param name="bm"></param>
        /// <returns></returns>
        public GeneralizedAnisotropicPoint cloneData(BlockModelFunctionData bm)
        {
            // Same copy as clone, but bound to the given block model data; the flags are copied
            // even if that model lacks the data.
            RS3GeneralizedAnisotropicPoint rs3PointTmp = new RS3GeneralizedAnisotropicPoint(bm);

            rs3PointTmp._dipStandardProvider.SetUnderDefaultContext(_dipStandardProvider.GetUnderDefaultContext());
            rs3PointTmp._dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

            rs3PointTmp._dipDirectionStandardProvider.SetUnderDefaultContext(_dipDirectionStandardProvider.GetUnderDefaultContext());
            rs3PointTmp._dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

            rs3PointTmp.A1 = A1;
            rs3PointTmp.A2 = A2;
            rs3PointTmp.B1 = B1;
            rs3PointTmp.B2 = B2;

            rs3PointTmp.SurfaceID = SurfaceID;
            rs3PointTmp.SurfaceName = SurfaceName;
            rs3PointTmp.MaterialID = MaterialID;
            rs3PointTmp.MaterialName = MaterialName;

            return rs3PointTmp;
        }

        /// <summary>
        /// Generates the MetaData for a BM parameter
        /// </summary>
        /// <returns></returns>
        private List<MetaData> GenerateBMParametersMetaData(DataTypeNameSet.DataTypeName dtName)
        {
            // Each parameter gets exactly one UseBlockModelParamMeta, off by default; every
            // OfType/First lookup relies on it being present, and First throws without it.
            return new List<MetaData>()
            {
                new BlockModelProviderMeta(() => BlockModelHelperFunctions.TryGetDataTypeFromBlockModelTypeNames(_bmFuncData, dtName)),
                new BlockModelParamExistsMeta
                {
                    blockModelParamExists = disabled => BlockModelHelperFunctions.BlockModelParametersExist(_bmFuncData, dtName, disabled)
                },
                new UseBlockModelParamMeta{ useBlockModelParam = false }
            };
        }

        /// <summary>
        /// inheritted
        /// </summary>
        public override void restoreDefault()
        {
            // base.restoreDefault runs first so that Dip and DipDir exist before metadata is added
            // to them.
            base.restoreDefault();

            //Add metadata
            Dip.metaData.AddRange(GenerateBMParametersMetaData(RS3.RS3BlockModelDataTypeNamesSingleton.Instance.Dip));
            // Starts on the standard provider, which matches the flag being false.
            Dip.UpdatedProvider(_dipStandardProvider);

            DipDir.metaData.AddRange(GenerateBMParametersMetaData(RS3.RS3BlockModelDataTypeNamesSingleton.Instance.DipDirection));
            DipDir.UpdatedProvider(_dipDirectionStandardProvider);
        }

        /// <summary>
        /// Gets or sets the property that indicates BM or Standard params are being used for DIP.  
        /// </summary>
        public bool UseBlockModelDip
        {
            get
            {
                return _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;
            }
            set
            {
                _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = value;
            }
        }

        /// <summary>
        /// Gets or sets the property that indicates BM or Standard params are being used for DIP_DIR
        /// </summary>
        public bool UseBlockModelDipDirection
        {
            get
            {
                return _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;
            }
            set
            {
                _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = value;
            }
        }
    }
}
