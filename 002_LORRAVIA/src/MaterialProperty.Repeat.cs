/*
 * Base for material properties, where each material is one of three kinds. Both constructors start
 * it as standard. A material counts as excavated only by having the name NO_MATERIAL_NAME,
 * whatever its kind.
 */
using LORRAVIA.Colours;
using LORRAVIA.Exceptions;
using LORRAVIA.Globals;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class MaterialProperty : PropertyData, IImportableProperty
    {
        public const string NO_MATERIAL_NAME = "No Material";
        protected enum MaterialType
        {
            [DescriptionWithFileLabel("Standard Material", "StandardMaterial")]
            STANDARD_MATERIAL,
            [DescriptionWithFileLabel("Derived Material", "DerivedMaterial")]
            DERIVED_MATERIAL,
            [DescriptionWithFileLabel("User Defined Material", "UserDefinedMaterial")]
            USER_DEFINED_MATERIAL
        }

        /// <summary>
        /// new MaterialType() is the enum's zero value, STANDARD_MATERIAL, and the constructors
        /// assign it again.
        /// </summary>
        protected MaterialType material_type = new MaterialType();

        public bool isExcavated { get { return Name == NO_MATERIAL_NAME; } }

        public string DisplayNameOfType { get { return "Material"; } }
        public bool isDerivedMaterial { get { return material_type == MaterialType.DERIVED_MATERIAL; }
                                        // Setting true marks the material derived from any kind.
                                        // Setting false demotes only a derived material to
                                        // standard, so a user defined one keeps its kind.
                                        set { if (value) material_type = MaterialType.DERIVED_MATERIAL; else if (material_type == MaterialType.DERIVED_MATERIAL) material_type = MaterialType.STANDARD_MATERIAL; } }

        public MaterialProperty(string name, Color colour, string propertyType, IStagedProject project) : base(name, colour, propertyType, project)
        { material_type = MaterialType.STANDARD_MATERIAL; }

        public MaterialProperty(string propertyType, IStagedProject project) : base(propertyType, project)
        { material_type = MaterialType.STANDARD_MATERIAL; }
    }
}
