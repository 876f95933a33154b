// Stand-in for devDept.Eyeshot.RenderParams (outside library not served by any registry): the arguments of an entity's render call.

namespace devDept.Eyeshot
{
    public class RenderParams : DrawParams
    {
    }
}
