// Stand-in for devDept.Eyeshot.GfxDrawForSelectionParams (outside library not served by any registry): the arguments of an entity's draw-for-selection call.

namespace devDept.Eyeshot
{
    public class GfxDrawForSelectionParams : DrawParams
    {
    }
}
