// Stand-in for devDept.Graphics.RenderContextBase (outside library not served by any registry): the render context handed to draw calls. No graphics device exists here, so every draw and state call does nothing; the current state reads as the defaults.
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Geometry;

namespace devDept.Graphics
{

    public abstract class RenderContextBase
    {
        /// <summary>The callback that fills a vertex buffer when it is compiled.</summary>
        public delegate void CompileVBOCallback(RenderContextBase renderContext, object parameters);

        protected RenderContextBase()
        {
            CurrentMaterial = new Material();
            CurrentBackMaterial = new Material();
            CurrentWireColor = Color.Black;
            CurrentLineWidth = 1f;
        }

        #region Current state

        public Material CurrentMaterial { get; }

        public Material CurrentBackMaterial { get; }

        public Color CurrentWireColor { get; private set; }

        public float CurrentLineWidth { get; private set; }

        public shaderType CurrentShader { get; private set; }

        /// <summary>The current model-view matrix (column-major 4x4); with no device it is the identity.</summary>
        public double[] CurrentModelViewMatrix()
        {
            // In this stub this always returns a new identity array, whereas the library returns
            // the matrix currently set, so MultMatrixModelView, PushMatrices and PopMatrices never
            // change what is read here.
            return Identity();
        }

        /// <summary>The current projection matrix (column-major 4x4); with no device it is the identity.</summary>
        public double[] CurrentProjectionMatrix()
        {
            return Identity();
        }

        private static double[] Identity()
        {
            return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        }

        #endregion

        #region State changes (kept as plain state where read back, otherwise nothing happens)

        public void SetColorWireframe(Color color, bool setState = true)
        {
            CurrentWireColor = color;
        }

        public void SetLineSize(float size, bool setState = true, bool force = false)
        {
            CurrentLineWidth = size;
        }

        public void SetMaterial(Color front, Color back, Color ambient, Color specular, float shininess, bool setState = false)
        {
            CurrentMaterial.Diffuse = front;
            CurrentMaterial.Ambient = ambient;
            CurrentMaterial.Specular = specular;
            CurrentMaterial.Shininess = shininess;
            CurrentBackMaterial.Diffuse = back;
        }

        public void SetMaterialFrontDiffuse(Color color, bool setState = false)
        {
            CurrentMaterial.Diffuse = color;
        }

        public void SetMaterialBackDiffuse(Color color, bool setState = false)
        {
            CurrentBackMaterial.Diffuse = color;
        }

        public void SetMaterialFrontAndBackDiffuse(Color color, bool setState = false)
        {
            CurrentMaterial.Diffuse = color;
            CurrentBackMaterial.Diffuse = color;
        }

        public void SetShader(shaderType shader, ShaderParameters parameters = null, bool force = false)
        {
            CurrentShader = shader;
        }

        public void SetState(depthStencilStateType state) { }

        public void SetState(rasterizerStateType state) { }

        public void SetState(blendStateType state) { }

        public void PushDepthStencilState() { }

        public void PopDepthStencilState() { }

        public void PushRasterizerState() { }

        public void PopRasterizerState() { }

        public void PushMatrices() { }

        public void PopMatrices() { }

        public void PushProjection() { }

        public void PopProjection() { }

        public void MultMatrixModelView(Transformation transformation) { }

        public void SetProjectionMatrix(double[] projection) { }

        public void SetViewport(int[] viewFrame, float minZ, float maxZ) { }

        public void EnableLineStipple(bool enable) { }

        public void SetLineStipple(int factor, ushort pattern, Camera camera) { }

        public void SetTexture(TextureBase texture) { }

        public void CloseTexture(bool setState) { }

        /// <summary>Makes a 1D texture from colours; there is no device, so no texture is made.</summary>
        public TextureBase CreateTexture1D(Color[] colors, textureFilteringFunctionType minFilter, textureFilteringFunctionType magFilter, bool clamp)
        {
            // In this stub this always returns null, unlike the library, which builds a texture
            // from the colours, so callers must cope with a null texture.
            return null;
        }

        #endregion

        #region Drawing (nothing is drawn)

        public bool IsDirect3D => false;

    public void EnableXOR(bool enable) { }

    /// <summary>
    /// In this stub the callback is never invoked, while the library calls it to fill the buffers,
    /// so code inside compile callbacks does not run here.
    /// </summary>
    public void Compile(EntityGraphicsData data, CompileVBOCallback callback, object parameters) { }

    public void CompileVBO(EntityGraphicsData data, CompileVBOCallback callback, object parameters, bool setState = false) { }

        public void UpdateVBO(EntityGraphicsData data, CompileVBOCallback callback, object parameters) { }

    public void Draw(EntityGraphicsData data, primitiveType primitive) { }

        public void DrawLine(Point3D p1, Point3D p2) { }

        /// <summary>A line between two screen points.</summary>
        public void DrawLine(Point2D p1, Point2D p2) { }

        public void DrawLines(IList<Point3D> points) { }

        public void DrawLines(IList<Point3D> points, float[] colors) { }

        public void DrawLines(IList<Point3D> points, IList<Color> colors) { }

        public void DrawLineStrip(IList<Point3D> points) { }

        /// <summary>A polyline through screen points.</summary>
        public void DrawLineStrip(IEnumerable<Point2D> points) { }

    public void DrawLineLoop(IList<Point3D> points) { }

    public void DrawQuad(RectangleF rectangle) { }

        public void DrawPoints(IList<Point3D> points) { }

        public void DrawTriangles(IList<Point3D> points, Vector3D normal) { }

        public void DrawTriangles(IList<Point3D> points, IList<Vector3D> normals) { }

        public void DrawTriangles(IList<Point3D> points, IList<Vector3D> normals, IList<PointF> textureCoordinates) { }

        public void DrawMulticolorPlainTriangles(IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<Vector3D> normals, byte alpha = 255) { }

        public void DrawMulticolorSmoothTriangles(IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<Vector3D> normals, byte alpha = 255) { }

        public void EndDrawBufferedLines() { }

        #endregion
    }
}
