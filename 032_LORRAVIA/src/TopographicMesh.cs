using System;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Dallatix;
using OpenGL;


namespace LORRAVIA
{
    /// <summary>
    /// Mesh drawn with its own GLSL shader, which shades by elevation between the mesh's lowest and
    /// highest Z and draws contour lines at a set spacing.
    /// </summary>
    public class TopographicMesh : Mesh
    {
        /// <summary>Shader for the mesh</summary>
        private TopographicShader shader;

        /// <summary>Number of colors expected by the shader as determined by
        /// the GLSL code.  This simplifies the code at the expense of
        /// giving limited flexibility in adjusting the numbers of countour
        /// intervals.  If that flexibility is needed in the future, then
        /// this must be read from the GLSL code.</summary>
        private const Int32 _numColorsInShaderColorArray = 50;

        /// <summary>Floats in shader colour array = numColorsInShaderColorArray * 3.</summary>
        private const Int32 _numFloatsInShaderColorArray = _numColorsInShaderColorArray * 3;

        private TopoGraphicAnnotationViewOptions _options;
        private ContourRange _contourRange;

        /// <summary>Array of colours for the shader.  Each value is in the 
        /// range 0.0 to 1.0.  The array has length _numFloatsInShaderColorArray.</summary>
        private readonly float[] _colourArrayForShader = new float[_numFloatsInShaderColorArray];

        /// <summary>Minimum z vertex value for use in the shader.</summary>
        private double _minZ;

        /// <summary>Maximum z vertex value for use in the shader.</summary>
        private double _maxZ;

        /// <summary>Shader parameters.</summary>
        private TopographicShaderParams shaderParams;


        /// <summary>
        /// Infinite smoothing angle means every edge counts as smooth, so normals are shared and
        /// the surface has no creases.
        /// </summary>
        public TopographicMesh(TopoGraphicAnnotationViewOptions options, ContourRange contourRange) : base(natureType.Smooth)
        {
            _contourRange = contourRange;
            _options = options;
            SmoothingAngle = Double.PositiveInfinity;
            shader = new TopographicShader();
        }


        public override Point3D[] Vertices
        {
            get { return base.Vertices; }
            // Any new vertex set recomputes the Z range and colour table so the shader never works
            // from a stale elevation range.
            set
            {
                base.Vertices = value;
                RefreshAllData();
            }
        }


        private void RefreshGeometryData()
        {
            // Leaves the previous Z range in place when there are no vertices, which also avoids
            // calling Min and Max on an empty sequence.
            if (Vertices != null)
            {
                // The bounding box is preferred over a scan of every vertex; the scan is used only
                // when no box has been computed yet.
                if (BoxMax != null && BoxMin != null)
                {
                    _minZ = BoxMin.Z;
                    _maxZ = BoxMax.Z;
                }
                else
                {
                    _minZ = (float)Vertices.Min(x => x.Z);
                    _maxZ = (float)Vertices.Max(x => x.Z);
                }
            }
        }

        /// <summary>
        /// Geometry must be refreshed first, because the colour table and shader parameters are
        /// built from _minZ and _maxZ.
        /// </summary>
        public void RefreshAllData()
        {
            RefreshGeometryData();
            RefreshNonGeometricElements();
        }

        public void RefreshNonGeometricElements()
        {
            // Set up array of colors in float format for use in the shader.
            if (_options.ShowColors)
            {
                // Samples the contour colour range at the bottom of each of the 50 equal Z slices,
                // e.g. Z from 100 to 200 gives dz = 2 and samples at 100, 102, … 198.
                float z = Convert.ToSingle(_minZ);
                float dz = (float)(_maxZ - _minZ) / _numColorsInShaderColorArray;
                for (Int32 i = 0; i < _numColorsInShaderColorArray; ++i)
                {
                    // GetColourForValue, from ContourRange, gives the mid-point for each block of colours.
                    var color = _contourRange.getColourForValue(z);
                    // The colours go from 0 - 1 in the shader.
                    _colourArrayForShader[i * 3] = color.R / 255.0f; // R, G, B.
                    _colourArrayForShader[i * 3 + 1] = color.G / 255.0f;
                    _colourArrayForShader[i * 3 + 2] = color.B / 255.0f;
                    // dz is zero for a flat mesh, so every slot gets the colour for that single
                    // height.
                    z += dz;
                }
            }
            else // Just paint it grey, and not the array of color floats.
            {
                // All-zero floats are black in the shader; the comment above says grey, so any
                // greying is left to the GLSL code.
                for (int i = 0; i < _colourArrayForShader.Length; i++)
                {
                    _colourArrayForShader[i] = 0.0f;
                }
            }
            // Contour frequency is the inverse of the line spacing. With Spacing 10 and 5 minors
            // per major, the minor spacing is 2 and the interval is 0.5. A NumMinorBetweenMajor of
            // zero gives an infinite interval.
            if (_options.UseMinorLines)
                shaderParams = new TopographicShaderParams(1.0f / ((float)_options.Spacing / (float)_options.NumMinorBetweenMajor), 1.0f, (float)(_minZ), (float)(_maxZ), _options.NumMinorBetweenMajor, (float)_options.Offset, _colourArrayForShader, null);
            else
                shaderParams = new TopographicShaderParams(1.0f / (float)_options.Spacing / 1.0f, 1.0f, (float)(_minZ), (float)(_maxZ), 1, (float)_options.Offset, _colourArrayForShader, null);
        }

        public override void Compile(CompileParams data)
        {
            base.Compile(data);
            // Shader parameters are rebuilt only once the shader has compiled, so there are
            // uniforms to send them to.
            if (shader.Compile(data.RenderContext))
            {
                RefreshAllData();
            }
        }

        protected override void Render(RenderParams data)
        {
            shader.Enable(data.RenderContext);
            shader.SetParameters(shaderParams);
            base.Render(data);

            // Restores the context's previous shader so entities drawn after this one are not
            // drawn with the topographic shader.
            data.RenderContext.SetShader(data.RenderContext.CurrentShader, data.ShaderParams, true);
        }

        protected override void Draw(DrawParams data)
        {
            shader.Enable(data.RenderContext);
            shader.SetParameters(shaderParams);
            base.Draw(data);

            data.RenderContext.SetShader(data.RenderContext.CurrentShader, data.ShaderParams, true);
        }

        /// <summary>
        /// Replaces the default shader selection so the base drawing code keeps this mesh's shader
        /// active.
        /// </summary>
        protected override void SetShader(DrawParams data)
        {
            shader.Enable(data.RenderContext);
        }


        /// <summary>Parameters for the shader.</summary>
        private class TopographicShaderParams : ShaderParameters
        {
            public readonly float interval;
            public readonly float lineWidth;
            public readonly float maxZ;
            public readonly float minZ;
            public readonly float offset;
            public readonly Int32 numMinorBetweenMajor;
            public readonly float[] colors;

            /// <summary>
            /// The colours array is stored by reference, so later refreshes that rewrite the mesh's
            /// array also change what these parameters hold.
            /// </summary>
            public TopographicShaderParams(float interval, float lineWidth, float minZ, float maxZ, int numMinorBetweenMajor,
                float offset, float[] colors, RenderContextBase shaderParams) : base(shaderParams)
            {
                this.lineWidth = lineWidth;
                this.interval = interval;
                this.minZ = minZ;
                this.maxZ = maxZ;
                this.offset = offset;
                this.numMinorBetweenMajor = numMinorBetweenMajor;
                this.colors = colors;
            }
        }

        private class TopographicShader : GLShader
        {
            public TopographicShader()
            {
                vertexCode = Properties.Resources.TopographicVertexShader;
                fragmentCode = Properties.Resources.TopographicFragmentShader;
            }

            public override void SetParameters(object shaderParams)
            {
                TopographicShaderParams param = (TopographicShaderParams)shaderParams;
                RenderContextBase context = param.renderContext;

                // Uniforms can only be set on the active program, so the shader is enabled around
                // the uploads and disabled afterwards.
                Enable(context);
                gl.Uniform1f(GetUniformLocation("gsize"), param.interval);
                gl.Uniform1f(GetUniformLocation("gwidth"), param.lineWidth);
                gl.Uniform1f(GetUniformLocation("minZ"), param.minZ);
                gl.Uniform1f(GetUniformLocation("maxZ"), param.maxZ);
                // Passed as a float, so the GLSL uniform must be declared as float, not int.
                gl.Uniform1f(GetUniformLocation("numMinBetweenMaj"), (float)param.numMinorBetweenMajor);
                gl.Uniform1f(GetUniformLocation("offset"), param.offset);

                gl.Uniform3fv(GetUniformLocation("colors"), _numColorsInShaderColorArray, param.colors);

                Disable(context);
            }
        }
    }
}
