// Stand-in for devDept.Eyeshot.RegenParams (outside library not served by any registry): the arguments of an entity's regeneration: the chordal deviation to tessellate with and the render context.
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class RegenParams
    {
        public RegenParams(double deviation, Environment environment)
        {
            Deviation = deviation;
            RenderContext = environment?.renderContext;
        }

        public double Deviation { get; set; }

        public RenderContextBase RenderContext { get; set; }
    }
}
