using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Advanced options of the generalized anisotropic strength: how a column base crossed by
    /// several joint sets is handled, and whether the base material's strength is used where it
    /// is weaker than the bedding.
    /// </summary>
    public class GeneralizedAnisotropicAdvancedOptions : PropertyChangedRaiser, IXMLConvertible
    {
        public enum MultipleJointOption
        {
            [DescriptionWithFileLabel("Use Weakest Joint", "Weakest")]
            USE_WEAKEST = 0,
            [DescriptionWithFileLabel("Use Joint Closest in Orientation", "Closest")]
            USE_CLOSEST_ORIENTATION
        }

        public MultipleJointOption multiple_joint_option { get; set; } = MultipleJointOption.USE_WEAKEST;
        public bool use_base_material_strength { get; set; }

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            multiple_joint_option = x.Item("multiple_joint_option", multiple_joint_option);
            use_base_material_strength = x.Item("use_base_material_strength", use_base_material_strength);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("multiple_joint_option", multiple_joint_option);
            x.Item("use_base_material_strength", use_base_material_strength);
            return x;
        }
    }
}
