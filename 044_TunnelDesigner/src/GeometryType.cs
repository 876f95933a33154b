/*
 * Two geometry kinds, PROFILE and PATH, each described by its own name.
 */
namespace TunnelDesigner
{
    public enum GeometryType
    {
        [System.ComponentModel.Description("PROFILE")]
        PROFILE,
        [System.ComponentModel.Description("PATH")]
        PATH,
    }
}
