/*
 * A minimal shader pair that CheckIsShaderAllowed compiles as a probe; if compilation throws,
 * IsShaderAllowed is cleared. It has no parameters to set.
 */
using devDept.Graphics;

namespace LORRAVIA
{
    public class TestShader : GLShader
    {
        static private string _vertexCode = @"
    void main()
    {
        gl_Position = ftransform();
    }";

        static private string _fragmentCode = @"
    void main()
    {
        gl_FragColor = vec4(1.0, 0.0, 0.0, 0.0);
    }";

        public TestShader() : base(_vertexCode, _fragmentCode)
        {
        }

        public override void SetParameters(object shaderParams)
        {

        }
    }
}
