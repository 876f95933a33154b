/*
 * Lists eight kinds of item, Load through None, with implicit values 0 to 7 in declaration order.
 * Each carries two strings through LORRAVIA.DescriptionWithFileLabelAttribute, and for DyanmicBC
 * both strings read "Dynamic" rather than the member name.
 */
namespace TunnelDesigner
{
    public enum BCSType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Load", "Load")]
        Load,
        [LORRAVIA.DescriptionWithFileLabelAttribute("GWBC", "GWBC")]
        GWBC,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Bolt", "Bolt")]
        Bolt,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Dynamic", "Dynamic")]
        DyanmicBC,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Beam", "Beam")]
        Beam,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Pile", "Pile")]
        Pile,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Liner", "Liner")]
        Liner,
        [LORRAVIA.DescriptionWithFileLabelAttribute("None", "None")]
        None,
    }
}
