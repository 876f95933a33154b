/*
 * Stores a rock material and its water source: a phreatic condition in Hydraulic, plus the water
 * grid and water surface UIDs and a groundwater method. restoreDefaults, copyProperties and the
 * XML methods each handle all four of these water fields. WaterManager clears them when a water
 * node is removed. It saves copies made with the copy constructor and later writes those copies
 * back.
 */
using System.Collections.Generic;
using System.Windows.Media;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A rock material of the jointed block model and the water it takes: a water grid, a water
    /// surface or no water.
    /// </summary>
    public class MaterialData : MaterialProperty
    {
        public const string FILELABEL = "Material Property";

        #region Static
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 167, 147, 195),
            Color.FromArgb(255, 226, 234, 142),
            Color.FromArgb(255, 243, 240, 243),
            Color.FromArgb(255, 225, 145, 201),
            Color.FromArgb(255, 208, 162, 107)
        };

        public static double BLEND_MAX_FACTOR => 0.7;

        public static double BLEND_STEP_SIZE => 0.2;
        #endregion

        #region Constructors
        public MaterialData(IStagedProject project, string name, Color colour) : base(name, colour, "Material", project)
        {
            FileLabel = FILELABEL;
        }

        public MaterialData(IStagedProject project) : base("Material", project)
        {
            FileLabel = FILELABEL;
        }

        /// <summary>
        /// A copy with the same ID, so it can later be written back over the original.
        /// </summary>
        public MaterialData(MaterialData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // WaterManager.SaveMaterials makes these copies, and RestoreMaterials hands them back
            // through ChangePropertyData.
            copyFrom(other);
        }
        #endregion

        #region Properties
        /// <summary>
        /// This is get-only and created with the material, so it is never null. Copying and loading
        /// change its contents instead of replacing it.
        /// </summary>
        public HydraulicData Hydraulic { get; } = new HydraulicData();

        /// <summary>
        /// The UID of the water grid the material takes its water from.
        /// </summary>
        public string WaterGridID { get; set; } = string.Empty;

        /// <summary>
        /// The UID of the water surface the material takes its water from.
        /// </summary>
        public string WaterSurfaceID { get; set; } = string.Empty;

        /// <summary>
        /// This is kept together with the water IDs: restoreDefaults and
        /// WaterManager.RemoveReferenceToWater both reset it to NONE when they clear them.
        /// </summary>
        public GroundwaterSettings.GroundwaterMethod groundwaterMethod { get; set; }
        #endregion

        /// <summary>
        /// A new material takes no water.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            // These are the same four fields WaterManager.RemoveReferenceToWater clears, so a new
            // material and one whose water node was removed end in the same state.
            groundwaterMethod = GroundwaterSettings.GroundwaterMethod.NONE;
            Hydraulic.Phreatic = new PhreaticCondition();
            WaterGridID = string.Empty;
            WaterSurfaceID = string.Empty;
        }

        public override void copyProperties(PropertyData other)
        {
            MaterialData m = other as MaterialData;
            if (m == null)
                return;

            // When the source is derived, the derived flag is set. Otherwise the material type is
            // set to the standard type.
            if (m.isDerivedMaterial)
                isDerivedMaterial = true;
            else
                material_type = MaterialType.STANDARD_MATERIAL;
            Hydraulic.copyFrom(m.Hydraulic);
            // Null IDs in the source become empty strings, so the copy holds no null ID to compare
            // against node UIDs or to write out.
            WaterGridID = m.WaterGridID ?? string.Empty;
            WaterSurfaceID = m.WaterSurfaceID ?? string.Empty;
            groundwaterMethod = m.groundwaterMethod;
        }

        #region save and load
        public override void fromXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMaterialData, xDoc);
            // The flag can only be raised to true from the file here, not lowered.
            if (xMaterialData.Item("isDerivedMaterial", isDerivedMaterial))
                isDerivedMaterial = true;
            WaterGridID = xMaterialData.Item("WaterGridID", WaterGridID);
            WaterSurfaceID = xMaterialData.Item("WaterSurfaceID", WaterSurfaceID);
            groundwaterMethod = xMaterialData.Item("groundwaterMethod", groundwaterMethod);
            // A file with no Hydraulic element leaves the current phreatic condition in place.
            XObjectElement xHydraulic = xMaterialData.ObjectElement("Hydraulic");
            if (xHydraulic != null)
                Hydraulic.fromXML(xHydraulic, xDoc);
        }

        public override XObjectElement toXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xMaterialData, xDoc);
            xMaterialData.Item("isDerivedMaterial", isDerivedMaterial);
            // Null IDs are written as empty strings, matching the empty default the properties
            // start with.
            xMaterialData.Item("WaterGridID", WaterGridID ?? string.Empty);
            xMaterialData.Item("WaterSurfaceID", WaterSurfaceID ?? string.Empty);
            xMaterialData.Item("groundwaterMethod", groundwaterMethod);
            // Hydraulic is always written as a nested element; when its condition is null the
            // element is empty and loads back as the default.
            xMaterialData.Add(Hydraulic.toXML(new XObjectElement("Hydraulic", typeof(HydraulicData)), xDoc));
            return xMaterialData;
        }
        #endregion
    }
}
