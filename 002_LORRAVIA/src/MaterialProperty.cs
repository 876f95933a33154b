/*
 * Abstract material property that records which of three kinds a material is and exposes the kind
 * through isDerivedMaterial. Both constructors pass their arguments to PropertyData and then set
 * the kind to standard, so no subclass starts derived or user defined.
 */
using Serilog;
using Serilog.Core;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class MaterialProperty : PropertyData, IImportableProperty
    {
        public const string NO_MATERIAL_NAME = "No Material";

        /// <summary>
        /// Each kind carries a display text and a file label through its attribute.
        /// </summary>
        protected enum MaterialType
        {
            [DescriptionWithFileLabel("Standard Material", "StandardMaterial")]
            STANDARD_MATERIAL,
            [DescriptionWithFileLabel("Derived Material", "DerivedMaterial")]
            DERIVED_MATERIAL,
            [DescriptionWithFileLabel("User Defined Material", "UserDefinedMaterial")]
            USER_DEFINED_MATERIAL,
        }

        /// <summary>
        /// This class only ever assigns STANDARD_MATERIAL or DERIVED_MATERIAL here.
        /// </summary>
        protected MaterialType material_type;

        /// <summary>
        /// Returns true iff material is NO_MATERIAL.
        /// </summary>
        public bool isExcavated { get { return Name == NO_MATERIAL_NAME; } }
        /// <summary>
        /// A fixed label that does not depend on the material's name or kind.
        /// </summary>
        public string DisplayNameOfType { get { return "Material"; } }

        public bool isDerivedMaterial
        {
            get { return material_type == MaterialType.DERIVED_MATERIAL; }
            // Setting false turns a derived material back into a standard one; other kinds stay.
            set { if (value) material_type = MaterialType.DERIVED_MATERIAL; else if (material_type == MaterialType.DERIVED_MATERIAL) material_type = MaterialType.STANDARD_MATERIAL; }
        }

        public MaterialProperty(string name, Color colour, string propertyType, IStagedProject project)
            : base(name, colour, propertyType, project)
        {
            // Runs after the base constructor, so the kind is standard even if the base work has
            // finished.
            material_type = MaterialType.STANDARD_MATERIAL;
        }
        public MaterialProperty(string propertyType, IStagedProject project)
            : base(propertyType, project)
        {
            material_type = MaterialType.STANDARD_MATERIAL;
        }
    }
}
