// Stand-in for devDept.Graphics.lightType (outside library not served by any registry): the light kinds.

namespace devDept.Graphics
{
    public enum lightType
    {
        Directional,
        Point,
        Spot,
    }
}
