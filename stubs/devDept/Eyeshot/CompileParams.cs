// Stand-in for devDept.Eyeshot.CompileParams (outside library not served by any registry): the arguments of an entity's graphics compile: the render context of the viewport control compiling.
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class CompileParams
    {
        public CompileParams(Environment environment)
        {
            RenderContext = environment?.renderContext;
        }

        public RenderContextBase RenderContext { get; set; }
    }
}
