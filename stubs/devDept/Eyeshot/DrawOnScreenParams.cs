// Stand-in for devDept.Eyeshot.DrawOnScreenParams (outside library not served by any registry): the arguments of an entity's on-screen draw call.

namespace devDept.Eyeshot
{
    public class DrawOnScreenParams : DrawParams
    {
    }
}
