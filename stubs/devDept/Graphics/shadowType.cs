// Stand-in for devDept.Graphics.shadowType (outside library not served by any registry): the shadow modes.

namespace devDept.Graphics
{
    public enum shadowType
    {
        None,
        Blended,
        Realistic,
    }
}
