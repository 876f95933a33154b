// Stand-in for OpenGL.gl (outside library not served by any registry): the OpenGL call wrapper. No OpenGL
// context exists here, so every call does nothing (queries answer zeros) and the constants hold the standard
// OpenGL values. The OpenGL 1.3+ entry points are delegates, as in the wrapper they stand in for.
namespace OpenGL
{
    public static class gl
    {
        #region Constants (standard OpenGL values)

        public const uint POINTS = 0x0000;
        public const uint GL_POINTS = 0x0000;
        public const uint LINES = 0x0001;
        public const uint GL_LINES = 0x0001;
        public const uint LINE_LOOP = 0x0002;
        public const uint GL_LINE_LOOP = 0x0002;
        public const uint GL_TRIANGLES = 0x0004;

        public const uint CURRENT_BIT = 0x00000001;
        public const uint GL_CURRENT_BIT = 0x00000001;
        public const uint GL_POINT_BIT = 0x00000002;
        public const uint GL_LINE_BIT = 0x00000004;
        public const uint POLYGON_BIT = 0x00000008;
        public const uint GL_POLYGON_BIT = 0x00000008;
        public const uint GL_LIGHTING_BIT = 0x00000040;
        public const uint ENABLE_BIT = 0x00002000;
        public const uint GL_ENABLE_BIT = 0x00002000;
        public const uint GL_STENCIL_BUFFER_BIT = 0x00000400;

        public const uint GL_ZERO = 0x0000;
        public const uint GL_EQUAL = 0x0202;
        public const uint GL_ALWAYS = 0x0207;
        public const uint GL_KEEP = 0x1E00;
        public const uint GL_REPLACE = 0x1E01;
        public const uint GL_INVERT = 0x150A;

        public const uint FRONT_AND_BACK = 0x0408;
        public const uint GL_FRONT_AND_BACK = 0x0408;
        public const uint GL_LINE_WIDTH = 0x0B21;
        public const uint CULL_FACE = 0x0B44;
        public const uint LIGHTING = 0x0B50;
        public const uint GL_LIGHTING = 0x0B50;
        public const uint GL_COLOR_MATERIAL = 0x0B57;
        public const uint DEPTH_TEST = 0x0B71;
        public const uint GL_STENCIL_TEST = 0x0B90;
        public const uint VIEWPORT = 0x0BA2;
        public const uint TEXTURE_1D = 0x0DE0;
        public const uint GL_AMBIENT_AND_DIFFUSE = 0x1602;
        public const uint MODELVIEW = 0x1700;
        public const uint PROJECTION = 0x1701;
        public const uint LINE = 0x1B01;
        public const uint GL_FILL = 0x1B02;
        public const uint GL_POLYGON_OFFSET_FILL = 0x8037;
        public const uint TEXTURE0 = 0x84C0;

        #endregion

        #region Entry points loaded at run time (OpenGL 1.3 and later)

        public delegate void ActiveTextureDelegate(uint texture);
        public delegate void Uniform1fDelegate(int location, float v0);
        public delegate void Uniform2fDelegate(int location, float v0, float v1);
        public delegate void Uniform1iDelegate(int location, int v0);
        public delegate void Uniform1fvDelegate(int location, int count, float[] value);
        public delegate void Uniform3fvDelegate(int location, int count, float[] value);

        public static ActiveTextureDelegate ActiveTexture = texture => { };
        public static Uniform1fDelegate Uniform1f = (location, v0) => { };
        public static Uniform2fDelegate Uniform2f = (location, v0, v1) => { };
        public static Uniform1iDelegate Uniform1i = (location, v0) => { };
        public static Uniform1fvDelegate Uniform1fv = (location, count, value) => { };
        public static Uniform3fvDelegate Uniform3fv = (location, count, value) => { };

        #endregion

        #region OpenGL 1.1 calls (no context: nothing happens)

        public static void Begin(uint mode) { }
        public static void Begin(BeginMode mode) { }
        public static void Begin(PrimitiveType mode) { }
        public static void End() { }

        public static void Vertex2d(double x, double y) { }
        public static void Vertex2i(int x, int y) { }
        public static void Vertex3d(double x, double y, double z) { }

        public static void Color3f(float red, float green, float blue) { }
        public static void Color3fv(float[] v) { }
        public static void Color3ub(byte red, byte green, byte blue) { }
        public static void Color4d(double red, double green, double blue, double alpha) { }
        public static void Color4fv(float[] v) { }
        public static void Color4ub(byte red, byte green, byte blue, byte alpha) { }
        public static void ColorMask(bool red, bool green, bool blue, bool alpha) { }
        public static void Materialfv(uint face, uint pname, float[] parameters) { }

        public static void Enable(uint cap) { }
        public static void Enable(EnableCap cap) { }
        public static void Disable(uint cap) { }
        public static void Disable(EnableCap cap) { }

        public static void PushAttrib(uint mask) { }
        public static void PushAttrib(AttribMask mask) { }
        public static void PopAttrib() { }

        public static void MatrixMode(uint mode) { }
        public static void LoadIdentity() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Ortho(double left, double right, double bottom, double top, double zNear, double zFar) { }

        public static void LineWidth(float width) { }
        public static void PointSize(float size) { }
        public static void PolygonMode(uint face, uint mode) { }
        public static void PolygonMode(MaterialFace face, PolygonMode mode) { }
        public static void PolygonOffset(float factor, float units) { }

        public static void Rect(int x1, int y1, int x2, int y2) { }
        public static void Rectd(double x1, double y1, double x2, double y2) { }

        public static void Clear(uint mask) { }
        public static void StencilFunc(uint func, int reference, uint mask) { }
        public static void StencilOp(uint fail, uint zfail, uint zpass) { }
        public static void BindTexture(uint target, uint texture) { }

        /// <summary>Reads double state values; with no context every value reads as zero.</summary>
        public static void GetDoublev(uint pname, double[] parameters)
        {
            // Asked for VIEWPORT, OpenGL fills in the x, y, width and height of the current
            // viewport, but here all four come back as 0, so any size or scale worked out from
            // them is zero.
            if (parameters != null)
                System.Array.Clear(parameters, 0, parameters.Length);
        }

        /// <summary>Reads float state values; with no context every value reads as zero.</summary>
        public static float[] GetFloatv(uint pname, int count)
        {
            // In either overload, asking for GL_LINE_WIDTH or GL_POINT_SIZE gives 0 here, whereas
            // OpenGL reports the current width or size, which is 1 until it is set. A width read
            // here and passed back to LineWidth would be 0, a value OpenGL itself rejects with
            // GL_INVALID_VALUE.
            return new float[count];
        }

        public static float[] GetFloatv(GetParameter pname, int count)
        {
            return new float[count];
        }

        #endregion
    }
}
