/*
 * Bundles the settings for geometry operations: simplify and repair settings, a partition quality
 * option, and remesh, intersect and tetra settings, each sub-group in its own object. Constructors
 * create every sub-object before restoreDefaults or copyFrom run, because both of those call into
 * the existing instances instead of replacing them. Serialization writes each sub-settings block
 * behind a label, where a sentinel label marks a null block, and reading follows the same order.
 * The document's version metadata decides whether an old leading flag is skipped and whether a
 * simplify block follows.
 */
using CM2Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORRAVIA
{
  /// <summary>
  /// A collection of settings that can be configured for geometry operations
  /// </summary>
  public class GeometrySettings : PropertyChangedRaiser, ISerialHierarchicalConvertible
  {
      private GeometrySimplifySettings _simplifySettings;
      private GeometryRepairSettings _repairSettings;
      private VolumeSkin.PartitionSettings.Quality _partitionExternalOption;

      public const string GEOMETRY_SETTINGS_VERSION_LABEL = "GEOMETRY_SETTINGS_VERSION";
      /// <summary>
      /// Files whose stored version is missing or below this value are read with the older layout
      /// that begins with an extra boolean.
      /// </summary>
      public const double GEOMETRY_SETTINGS_VERSION = 1.001;

    public GeometrySettings()
    {
        SimplifySettings = new GeometrySimplifySettings();
        RepairSettings = new GeometryRepairSettings();
        RemeshSettings = new RemeshSettings();
        IntersectSettings = new IntersectSettings(IntersectSettings.Mode.Once);
        VolumeMeshSettings = new TetraSettings();

        restoreDefaults();
    }

      /// <summary>
      /// SimplifySettings starts at defaults and gets other's values from copyFrom; the other four
      /// sub-objects are built from other's and then copied again by copyFrom, so other and all its
      /// sub-objects must be non-null.
      /// </summary>
      public GeometrySettings(GeometrySettings other)
      {
          SimplifySettings = new GeometrySimplifySettings();
          RepairSettings = new GeometryRepairSettings(other.RepairSettings);
          RemeshSettings = new RemeshSettings(other.RemeshSettings);
          IntersectSettings = new IntersectSettings(other.IntersectSettings);
          VolumeMeshSettings = new TetraSettings(other.VolumeMeshSettings);
          copyFrom(other);
      }

      public GeometrySimplifySettings SimplifySettings
      {
          get { return _simplifySettings; }
          set
          {
              // References are compared, so assigning a different instance raises the event even
              // if its values match, and edits made inside the current instance raise nothing
              // here.
              if (_simplifySettings != value)
              {
                  var old = _simplifySettings;
                  _simplifySettings = value;
                  RaisePropertyChanged(nameof(SimplifySettings), old, value);
              }
          }
      }

      public GeometryRepairSettings RepairSettings
      {
          get { return _repairSettings; }
          set
          {
              if (_repairSettings != value)
              {
                  var old = _repairSettings;
                  _repairSettings = value;
                  RaisePropertyChanged(nameof(RepairSettings), old, value);
              }
          }
      }

      public VolumeSkin.PartitionSettings.Quality PartitionExternalOption
      {
          get { return _partitionExternalOption; }
          set
          {
              if (_partitionExternalOption != value)
              {
                  var old = _partitionExternalOption;
                  _partitionExternalOption = value;
                  RaisePropertyChanged(nameof(PartitionExternalOption), old, value);
              }
          }
      }

      /// <summary>
      /// These three have no change notification; outside the class hierarchy they can only be
      /// mutated in place.
      /// </summary>
      public RemeshSettings RemeshSettings { get; protected set; }
      public IntersectSettings IntersectSettings { get; protected set; }
      public TetraSettings VolumeMeshSettings { get; protected set; }

      /// <summary>
      /// Values are copied into the existing sub-objects rather than sharing other's instances, so
      /// later edits to other do not reach this one.
      /// </summary>
      public virtual void copyFrom(GeometrySettings other)
      {
          SimplifySettings.copyFrom(other.SimplifySettings);
          RepairSettings.copyFrom(other.RepairSettings);
          PartitionExternalOption = other.PartitionExternalOption;
          RemeshSettings.Copy(other.RemeshSettings);
          IntersectSettings.Copy(other.IntersectSettings);
          VolumeMeshSettings.Copy(other.VolumeMeshSettings);
      }

      public virtual void restoreDefaults()
      {
          SimplifySettings.restoreDefaults();
          RepairSettings.restoreDefaults();
          PartitionExternalOption = VolumeSkin.PartitionSettings.Quality.High;
          RemeshSettings.RestoreDefaults();
          IntersectSettings.restoreDefaults();
          VolumeMeshSettings.restoreDefaults();
      }

      public void fromSerialObject(SerialHierarchicalObjectElement shObject,
          SerialHierarchicalDocumentWithMetadata shDoc)
      {
          // if version number not available then this is the first version, 
          //	which had a different structure
          var shObjectVersion = shDoc.getVersionMetadata(GEOMETRY_SETTINGS_VERSION_LABEL);
          // Example: a stored version of 1.0 is below 1.001, so the leading boolean is read and
          // dropped, while a file saved at 1.001 has no such boolean to skip.
          if(shObjectVersion.IsNaN() || shObjectVersion < GEOMETRY_SETTINGS_VERSION)
          {
              _ = shObject.ReadBoolean(); // fillHolesSmootly
          }

          var itemLabel = shObject.ReadString();

          // A sentinel label means the block was written as null; any other label means the
          // block's data follows at once.
          if (itemLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
          {
              RepairSettings = null;
          }
          else
          {
              // Repair values are loaded into the existing instance, while the remesh, intersect
              // and tetra blocks below replace their properties with newly read objects.
              RepairSettings.fromSerialObject(shObject, shDoc);
          }

          PartitionExternalOption = CM2SettingsFileIO.ReadPartitionSettingsQuality(shObject);

          itemLabel = shObject.ReadString();
          if (itemLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
          {
              RemeshSettings = null;
          }
          else
          {
              RemeshSettings = CM2SettingsFileIO.ReadRemeshSettings(shObject, shDoc);
          }

          itemLabel = shObject.ReadString();
          if (itemLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
          {
              IntersectSettings = null;
          }
          else
          {
              IntersectSettings = CM2SettingsFileIO.ReadIntersectSettings(shObject, shDoc);
          }

          itemLabel = shObject.ReadString();
          if (itemLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
          {
              VolumeMeshSettings = null;
          }
          else
          {
              VolumeMeshSettings = CM2SettingsFileIO.ReadTetraSettings(shObject, shDoc);
          }

          // this is placed last to allow reading old format files as-is
          var shObjectVersion2 = shDoc.getVersionMetadata(GEOMETRY_SETTINGS_VERSION_LABEL);
          // Only versions 1.0 and above carry a simplify block at the end; for older or missing
          // versions SimplifySettings keeps its current values.
          if (1.0 <= shObjectVersion2)
          {
              itemLabel = shObject.ReadString();

              if (itemLabel == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
              {
                  // Unlike the other blocks, a null simplify block becomes fresh default settings
                  // rather than null.
                  SimplifySettings = new GeometrySimplifySettings();
              }
              else
              {
                  SimplifySettings.fromSerialObject(shObject, shDoc);
              }
          }
      }

      public SerialHierarchicalObjectElement toSerialObject(
          SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
      {
          // The writer always uses the current layout, with no leading boolean and the simplify
          // block last, matching the version checks in fromSerialObject.
          shDoc.addVersionMetadata(GEOMETRY_SETTINGS_VERSION_LABEL, GEOMETRY_SETTINGS_VERSION, "F3");

          // The non-null label text is not checked on read; only equality with the sentinel
          // matters.
          var itemLabel = RepairSettings == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : "RepairSettings";
          shObject.Write(itemLabel);
          if (RepairSettings != null)
          {
              RepairSettings.toSerialObject(shObject, shDoc);
          }

          CM2SettingsFileIO.WritePartitionSettingsQuality(PartitionExternalOption, shObject);

          itemLabel = RemeshSettings == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : "RemeshSettings";
          shObject.Write(itemLabel);
          if (RemeshSettings != null)
          {
              CM2SettingsFileIO.WriteRemeshSettings(RemeshSettings, shObject, shDoc);
          }

          itemLabel = IntersectSettings == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : "IntersectSettings";
          shObject.Write(itemLabel);
          if (IntersectSettings != null)
          {
              CM2SettingsFileIO.WriteIntersectSettings(IntersectSettings, shObject, shDoc);
          }

          itemLabel = VolumeMeshSettings == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : "VolumeMeshSettings";
          shObject.Write(itemLabel);
          if (VolumeMeshSettings != null)
          {
              CM2SettingsFileIO.WriteTetraSettings(VolumeMeshSettings, shObject, shDoc);
          }

          // this is written here to permit reading with settings that do not have this member
          itemLabel = SimplifySettings == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : "SimplifySettings";
          shObject.Write(itemLabel);
          if (SimplifySettings != null)
          {
              SimplifySettings.toSerialObject(shObject, shDoc);
          }

          return shObject;
      }
  }
}
