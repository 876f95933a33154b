// Stand-in for devDept.Graphics.depthStencilStateType (outside library not served by any registry): the depth and stencil states of a render context.

namespace devDept.Graphics
{
    public enum depthStencilStateType
    {
        None,
        defaultFor3D,
        DepthDisabled,
        DepthTestFalse_DepthWriteFalse_StencilIgnore,
    }
}
