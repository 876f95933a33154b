// Stand-in for devDept.Graphics.shaderType (outside library not served by any registry): the built-in shader programs.

namespace devDept.Graphics
{
    public enum shaderType
    {
        NoLights,
        Phong,
        PhongNoTexture,
    }
}
