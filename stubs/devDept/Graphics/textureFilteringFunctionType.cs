// Stand-in for devDept.Graphics.textureFilteringFunctionType (outside library not served by any registry): the texture filters.

namespace devDept.Graphics
{
    public enum textureFilteringFunctionType
    {
        Nearest,
        Linear,
    }
}
