// Stand-in for devDept.Eyeshot.DrawSilhouettesParams (outside library not served by any registry): the arguments of an entity's silhouette draw call.

namespace devDept.Eyeshot
{
    public class DrawSilhouettesParams : DrawParams
    {
    }
}
