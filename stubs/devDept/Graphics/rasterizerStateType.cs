// Stand-in for devDept.Graphics.rasterizerStateType (outside library not served by any registry): the rasterizer states of a render context, combinable.

namespace devDept.Graphics
{
    [System.Flags]
    public enum rasterizerStateType
    {
        FillModeSolid = 1,
        DoubleSided = 2,
        CullFaceCounterClockwise = 4,
        AntialiasedLineSmooth = 8,
        ScissorEnabled = 16,
    }
}
