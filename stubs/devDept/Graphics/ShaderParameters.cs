// Stand-in for devDept.Graphics.ShaderParameters (outside library not served by any registry): the parameters handed to a shader program, as plain state.

namespace devDept.Graphics
{
    public class ShaderParameters
    {
        public ShaderParameters()
        {
        }

        public ShaderParameters(RenderContextBase renderContext)
        {
            this.renderContext = renderContext;
        }

        public RenderContextBase renderContext;

        public bool Lighting { get; set; } = true;

        public bool Texture1D { get; set; }
    }
}
