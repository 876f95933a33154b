using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The limit equilibrium methods the engine computes, in the order the compute file lists
    /// them (bishop, janbu, spencer, gle). A result node stores its method as this index.
    /// </summary>
    public enum AnalysisMethod
    {
        [DescriptionWithFileLabel("Bishop Simplified", "Bishop")]
        BISHOP = 0,
        [DescriptionWithFileLabel("Janbu Simplified", "Janbu")]
        JANBU,
        [DescriptionWithFileLabel("Spencer", "Spencer")]
        SPENCER,
        [DescriptionWithFileLabel("GLE/Morgenstern-Price", "GLE")]
        GLE
    }
}
