// Stand-in for devDept.Graphics.GLShader (outside library not served by any registry): a GLSL shader program; with no graphics device nothing is compiled or enabled.

namespace devDept.Graphics
{
    public abstract class GLShader
    {
        protected string vertexCode;

        protected string fragmentCode;

        protected GLShader()
        {
        }

        protected GLShader(string vertexCode, string fragmentCode)
        {
            this.vertexCode = vertexCode;
            this.fragmentCode = fragmentCode;
        }

        /// <summary>Compiles the program; there is no graphics device, so it never compiles.</summary>
        public bool Compile(RenderContextBase renderContext)
        {
            return false;
        }

        /// <summary>Makes the program current; there is no compiled program, so it never becomes current.</summary>
        public bool Enable(RenderContextBase renderContext)
        {
            return false;
        }

        public void Disable(RenderContextBase renderContext)
        {
        }

        /// <summary>The location of a uniform; there is no program, so none is found (-1, as OpenGL reports).</summary>
        protected int GetUniformLocation(string name)
        {
            return -1;
        }

        public abstract void SetParameters(object shaderParams);
    }
}
