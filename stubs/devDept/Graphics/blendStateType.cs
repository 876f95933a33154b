// Stand-in for devDept.Graphics.blendStateType (outside library not served by any registry): the blend states of a render context.

namespace devDept.Graphics
{
    public enum blendStateType
    {
        Default,
        BlendAlpha,
        Transparency,
        DepthReadOnly,
    }
}
