// Stand-in for devDept.Eyeshot.GfxEnvironmentParams (outside library not served by any registry): the base of the
// arguments of the draw calls: the render context and the viewport drawn in.
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class GfxEnvironmentParams
    {
        public RenderContextBase RenderContext { get; set; }

        public Viewport Viewport { get; set; }
    }
}
