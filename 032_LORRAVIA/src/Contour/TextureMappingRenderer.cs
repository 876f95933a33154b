using devDept.Eyeshot;
using devDept.Graphics;
using EntityOperators;
using LORRAVIA.Properties;
using OpenGL;
using System;
using System.Text;

namespace LORRAVIA.Contour
{
    class CustomShader : GLShader 
    {
        public CustomShader(string vertex_code, string fragment_code) : base(vertex_code, fragment_code)
        {
        }

        public override void SetParameters(object shaderParams)
        {
            ContourRangeShaderParameters parameter = (ContourRangeShaderParameters)shaderParams;
            // Uniforms can only be set while the shader is enabled, so the shader is enabled first
            // and disabled again afterwards.
            if (!Enable(parameter.renderContext))
                throw new System.InvalidOperationException("Setting shader parameters failed.");
            
            OpenGL.gl.Uniform2f(GetUniformLocation(ContourRangeShaderParameters.RangeParameterName),
                (float)parameter.Range.X, (float)parameter.Range.Y);
            // The count passed here must equal INTERVAL_VALUES_ARRAY_SIZE.
            OpenGL.gl.Uniform1fv.Invoke(GetUniformLocation(ContourRangeShaderParameters.IntervalLineValuesParameterName), 210, parameter.IntervalValues);
            OpenGL.gl.Uniform1i.Invoke(GetUniformLocation(ContourRangeShaderParameters.ContourLinesDrawOption), parameter.DrawContourLinesOption);
            OpenGL.gl.Uniform1i.Invoke(GetUniformLocation(ContourRangeShaderParameters.AllowValuesGreaterThanMaxParameterName), parameter.AllowValuesGreaterThanMax);
            OpenGL.gl.Uniform1i.Invoke(GetUniformLocation(ContourRangeShaderParameters.AllowValuesLessThanMinParameterName), parameter.AllowValuesLessThanMin);
            OpenGL.gl.ActiveTexture(OpenGL.gl.TEXTURE0);
            // Leaves texture unit 0 with no 1D texture bound.
            OpenGL.gl.BindTexture(OpenGL.gl.TEXTURE_1D, 0);
            Disable(parameter.renderContext);
        }
    }

    class TextureMappingRenderer : IContourRenderer
    {
        bool _prev_texture_1D_state;
        bool _texture_created;
        Texture _texture;
        CustomShader _shader;
        BaseRenderFunction _base_render_func;
        
        public TextureMappingRenderer(Texture contour_range_texture, BaseRenderFunction base_render_func)
        {
            _texture = contour_range_texture;
            _base_render_func = base_render_func;
        }

        public void Clear()
        {
            Dispose();
        }

        /// <summary>
        /// Initialize or update GPU-side buffers for texture mapping geometry.
        /// This method manages OpenGL buffer objects (VBO/VAO) for efficient rendering
        /// by either updating existing GPU buffers or creating new ones.
        /// </summary>
        /// <param name="data">
        /// Set of supplied parameters for compilation - RenderContext, ShaderParams, Material, etc.
        /// These are used to ensure proper rendering context and configuration.
        /// </param>
        /// <param name="draw_data">
        /// The actual rendering data (Vertices Normals DrawingMatrices... etc.) describing the mesh.
        /// Passed by reference to potentially update or create the buffer handle.
        /// </param>
        /// <param name="mesh">
        /// Contour mesh providing triangles, vertices, normals and texture coordinates.
        /// </param>
        /// <param name="shaded">
        /// Whether shading is enabled for this contour mesh.
        /// Controls whether lighting calculations are performed in the shader.
        /// </param>
        /// <param name="draw_contour_lines">
        /// Whether to display contour lines on the mesh surface.
        /// If true, contour lines are rendered; otherwise only the texture is shown.
        /// </param>
        /// <param name="allow_values_greater_than_max">
        /// Flag to allow values greater than the maximum range value.
        /// If false, values exceeding max may be clamped or rendered differently.
        /// </param>
        /// <param name="allow_values_less_than_min">
        /// Flag to allow values less than the minimum range value.
        /// If false, values below min may be clamped or rendered differently.
        /// </param>
        /// <param name="compile_base_function">
        /// Not used by this renderer.
        /// </param>
        /// <exception cref="InvalidOperationException">Thrown when shader compilation fails.</exception>
        public void Compile(CompileParams data, ref EntityGraphicsData draw_data, LORRAVIAContourMesh mesh, bool shaded,
            bool draw_contour_lines, bool allow_values_greater_than_max, bool allow_values_less_than_min, bool compile_base_function = false)
        {
            // The shader is compiled once. Later calls with different flags keep the first shader
            // and its parameters.
            if (_shader == null && !CompileCustomShader(data, shaded, draw_contour_lines,
                allow_values_greater_than_max, allow_values_less_than_min))
                throw new System.InvalidOperationException("Shader compilation failed.");

            // The texture reference is added once, matching the single release in Dispose.
            if (!_texture_created)
            {
                _texture.CreateTexture(data.RenderContext);
                _texture_created = true;
            }
            VBOParamsTexture texture_vertices = GraphicsUtility.CreateVBOForTexturedTriangles(mesh.Triangles, mesh.Vertices, mesh.Normals, mesh.TextureCoords);

            // Valid buffers are updated in place. Otherwise new buffers are compiled.
            if (draw_data.IsValid())
                data.RenderContext.UpdateVBO(draw_data, GraphicsUtility.DrawTrianglesWithTextureCoordinates, texture_vertices);
            else
                data.RenderContext.CompileVBO(draw_data, GraphicsUtility.DrawTrianglesWithTextureCoordinates, texture_vertices, true);
        }

        public void Copy(IContourRenderer other)
        {
            if (other is TextureMappingRenderer)
            {
                TextureMappingRenderer otherTextureMapping = other as TextureMappingRenderer;
                if (otherTextureMapping._texture == null || otherTextureMapping._shader == null)
                    throw new System.ArgumentNullException("Copy failed because the source Texture Mapping Renderer has one or more null variables.");
                // The texture and shader are shared without adding a texture reference.
                _texture = otherTextureMapping._texture;
                _shader = otherTextureMapping._shader;
            }
        }

        public void Dispose()
        {
            _base_render_func = null;
            _texture?.Dispose();
            _texture = null;
        }

        public void Draw(DrawParams data, BaseDrawFunction draw_function, CADMaterialShadingSettings settings)
        {
            data.RenderContext.PushRasterizerState();
            // The cull state applies only to the base render and is restored right after it.
            data.RenderContext.SetState(rasterizerStateType.CullFaceCounterClockwise);

            if (data is RenderParams)
            {
                _base_render_func?.Invoke(data as RenderParams);
            }
            
            data.RenderContext.PopRasterizerState();

            // Perform cleanups after the final render operation
            // Variable "data.ShaderParams != null" is for deferred rendering.
            if (data.ShaderParams != null && !data.Selected)
            {
                data.RenderContext.CloseTexture(false);
                data.ShaderParams.Texture1D = _prev_texture_1D_state;
            }

            // Must be application inside Draw() because of some behind the scene texture mapping! 
            data.RenderContext.SetShader(data.RenderContext.CurrentShader, data.ShaderParams);
        }

        public void DrawContourOutline(DrawParams data, CADMaterialShadingSettings settings, LORRAVIAContourMesh mesh)
        {
        }

        public void Render(RenderParams data, DrawWorks draw_works, LORRAVIAContourMesh mesh, CADMaterialShadingSettings settings)
        {
            // Nothing is drawn before compilation or after Dispose.
            if (_shader == null || _texture == null)
                return;

            _shader.Enable(data.RenderContext);
            if (data.ShaderParams != null && !data.Selected)
            {
                WeakReference<TextureBase> weakRef = _texture.GetTexture();
                if (weakRef == null || !weakRef.TryGetTarget(out TextureBase texture))
                {
                    return;
                }
                data.RenderContext.SetTexture(texture);
            }
            Draw(data, null, settings);   // this->Draw(data, baseDrawFunction, settings) needs to be called to draw Triangles on top of it.
            if ((draw_works & DrawWorks.CONTOUR_OUTLINE) != 0)
            {
                DrawContourOutline(data, settings, mesh);
            }
        }

        public void SetShader(DrawParams data)
        {
            // This must run before Draw, which restores the saved flag.
            _prev_texture_1D_state = data.ShaderParams.Texture1D;
            _shader?.Enable(data.RenderContext);
        }

        public Texture GetTexture()
        {
            return _texture;
        }

        private bool CompileCustomShader(CompileParams data, bool shading, bool draw_contour_lines, bool allow_values_greater_than_max, bool allow_values_less_than_min)
        {
            try
            {
                _shader = BuildShader(shading);
                if (!_shader.Compile(data.RenderContext))
                    return false;

                ContourRangeShaderParameters shader_params = new ContourRangeShaderParameters(data.RenderContext,
                    _texture.GetNormalizer().TexCoordinateRange, _texture.GetColoursCount(), draw_contour_lines,
                    allow_values_greater_than_max, allow_values_less_than_min);

                _shader.SetParameters(shader_params);
            }
            catch (Exception)
            {
                // Any failure returns false, and Compile then throws InvalidOperationException.
                return false;
            }

            return true;
        }

        CustomShader BuildShader(bool shading)
        {
            string vertex_code = ConvertByteArrayToString(shading ? Resources.PhongVertexShader : Resources.ContourVertexShader);
            string fragment_code = ConvertByteArrayToString(shading ? Resources.PhongFragmentShader : Resources.ContourFragmentShader);
            return new CustomShader(vertex_code, fragment_code);
        }

        private static string ConvertByteArrayToString(byte[] shader_code_bytes)
        {
            string result = null;
            try
            {
                result = Encoding.UTF8.GetString(shader_code_bytes);
            }
            catch (Exception e)
            {
                // On failure this returns null.
                Console.WriteLine("{0} Exception caught in Byte Array Conversion.", e);
            }
            return result;
        }

        public bool AreAllResourcesValid()
        {
            // The shader is not part of this check.
            return _texture != null && _base_render_func != null;
        }
    }
}
