/*
 * Adds block-model support to an anisotropic strength point, so its dip and dip direction can come
 * from a project's block model instead of fixed values. restoreDefault rebuilds both properties
 * with metadata that reaches back into the owning SlideProject. The provider getters read that
 * metadata on each call to choose the block-model or standard provider. toXML and fromXML persist
 * the per-property use-block-model flags around the base serialization, and clone copies values,
 * flags, anisotropy factors and surface/material identity.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using System.ComponentModel;
using BlockModel;
using Slide3BlockModel;

namespace Slide3
{
  public class SlideGeneralizedAnisotropicPoint : GeneralizedAnisotropicPoint
  {
    /// <summary>
    /// Set by an `as` cast, so it is null when the constructor receives an IStagedProject that is
    /// not a SlideProject.
    /// </summary>
    private SlideProject _proj;

    public bool BlockModelExists => _proj.TempBlockModelStrengthFunction != null;

    #region block data

    public bool BlockModelDipExists => BlockModelHelperFunctions.BlockDataExists(_dip.metaData); // We don't have to check UseBlockModel, because if Useblockmodel is true BlockModelOption is also true

    /// <summary>
    /// Re-chooses the provider on every call, so a flag changed after construction takes effect the
    /// next time the provider is requested.
    /// </summary>
    protected override DynamicProperty<double> GetCurrentDipProvider()
    {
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
    /// Uses the same selection rule as the dip getter, but reads the dip-direction metadata.
    /// </summary>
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

    public bool BlockModelDipDirectionExists => BlockModelHelperFunctions.BlockDataExists(_dipDir.metaData); // We don't have to check UseBlockModel, because if Useblockmodel is true BlockModelOption is also true

    [DisplayName("Block Data")]
    [SubDialogPropertyAttribute("Select", "")]
    public object BlockModelDipDipDirOptions { get; }

    /// <summary>
    /// restoreDefault runs here, after _proj is assigned, because the metadata lambdas it builds
    /// capture _proj.
    /// </summary>
    public SlideGeneralizedAnisotropicPoint(IStagedProject proj)
    {
      _proj = proj as SlideProject;

      restoreDefault();
    }

    #endregion Block Model methods and properties

    #region Extraction/Serialization methods

    /// <summary>
    /// Each line takes the first UseBlockModelParamMeta entry, so LINQ's First throws
    /// InvalidOperationException if a property's metadata has none. The key names must match those
    /// written by toXML.
    /// </summary>
    public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
    {
      _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStageFactors.Item("UseBlockModelDip", _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
      _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = xStageFactors.Item("UseBlockModelDipDirection", _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam); ;

      base.fromXML(xStageFactors, xDoc);
    }

    /// <summary>
    /// Flags are written under two fixed keys, then the base class adds its own items to the same
    /// element.
    /// </summary>
    public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
    {

      xStageFactors.Item("UseBlockModelDip", _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);
      xStageFactors.Item("UseBlockModelDipDirection", _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam);

      return base.toXML(xStageFactors, xDoc);
    }

    #endregion Extraction/Serialization methods

    public override GeneralizedAnisotropicPoint clone()
    {
      // The constructor builds fresh Dip and DipDir properties with their own metadata and
      // providers; the lines below then carry over values and flags.
      SlideGeneralizedAnisotropicPoint p = new SlideGeneralizedAnisotropicPoint(_proj);

      // SetDip runs before the flag copy; the new instance's constructor has already set its flag
      // to false, so the copy must follow.
      p.SetDip(GetDip());
      p._dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = _dip.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

      p.SetDipDirection(GetDipDirection());
      p._dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam = _dipDir.metaData.OfType<UseBlockModelParamMeta>().First().useBlockModelParam;

      // A1, A2, B1 and B2 are copied as plain values; the fresh instance from the constructor does
      // not take them from this one.
      p.A1 = A1;
      p.A2 = A2;
      p.B1 = B1;
      p.B2 = B2;

      p.SurfaceID = SurfaceID;
      p.SurfaceName = SurfaceName;
      p.MaterialID = MaterialID;
      p.MaterialName = MaterialName;

      return p;
    }

    /// <summary>
    /// The block-model metadata is added only when _proj is a SlideProject; otherwise the base
    /// defaults stay in place.
    /// </summary>
    public override void restoreDefault()
    {
      base.restoreDefault();

      // Only initialise in this case. All other initialisation later.
      if (_proj != null)
      {
        // Override restoreDefult Dip

        Dip = new DynamicProperty<double>
        {
          metaData = new List<MetaData>
          {
                new DescriptionMeta() { name = "Dip" },
                new BlockModelProviderMeta(() =>
                    _proj.TempBlockModelStrengthFunction?.BlockModelNew?.TryGetDataType<double>
                    (Slide3BlockModelDataTypeNamesSingleton.Instance.Dip)),
                new BlockModelParamExistsMeta() { blockModelParamExists = (disabled) => _proj.IsBlockModelParameterEnabled(Slide3BlockModelDataTypeNamesSingleton.Instance.Dip, disabled) },
                new UseBlockModelParamMeta() { useBlockModelParam = false }
          }
        };

        // Both properties start on the standard provider; the block-model provider is chosen
        // later, by the getters, from the metadata flag.
        Dip.UpdatedProvider(_dipStandardProvider);


        // Override restoreDefult DipDir

        DipDir = new DynamicProperty<double>
        {
          metaData = new List<MetaData>
          {
                new DescriptionMeta() { name = "Dip Direction" },
                new BlockModelProviderMeta(() =>
                    _proj.TempBlockModelStrengthFunction?.BlockModelNew?.TryGetDataType<double>
                    (Slide3BlockModelDataTypeNamesSingleton.Instance.DipDirection)),
                new BlockModelParamExistsMeta() { blockModelParamExists = (disabled) => _proj.IsBlockModelParameterEnabled(Slide3BlockModelDataTypeNamesSingleton.Instance.DipDirection, disabled) },
                new UseBlockModelParamMeta() { useBlockModelParam = false }
          }
        };

        DipDir.UpdatedProvider(_dipDirectionStandardProvider);
      }
    }
  }
}
