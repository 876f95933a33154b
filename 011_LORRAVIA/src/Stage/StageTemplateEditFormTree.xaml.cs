/*
 * Lists four stage template variants: Full, NameOnly, NumberOnly and Min.
 */
using DevExpress.Xpf.Bars;

namespace LORRAVIA.Stage
{
    public enum StageTemplateTypes
    {
        Full,
        NameOnly,
        NumberOnly,
        Min
    }
}
