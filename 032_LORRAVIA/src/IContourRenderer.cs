using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using LORRAVIA.Contour;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for contour surface drawing, based on BlockEntity.
    /// </summary>
    public interface IContourRenderer
    {
        /// <summary>
        /// Coordinate what pieces of data should be up to the GPU for drawing
        /// of contourned surfaces.
        /// </summary>
        /// <param name="data">Context data offered by EyeShot for initialization.</param>
        /// <param name="draw_data">For passing out the draw data.</param>
        void Compile(CompileParams data,ref EntityGraphicsData draw_data, LORRAVIAContourMesh mesh,
            bool shaded, bool draw_contour_lines, bool allow_values_greater_than_max,
            bool allow_values_less_than_min,bool compile_base_function=false);

        /// <summary>
        /// Upload the shader (part of the contour rendering algorithm) to the GPU. 
        /// </summary>
        void SetShader(DrawParams data);

        /// <summary>
        /// Sorted surface drawing
        /// </summary>
        void Render(RenderParams data,DrawWorks draw_works,LORRAVIAContourMesh mesh,
            CADMaterialShadingSettings settings);
        /// <summary>
        /// Cached surface drawing
        /// </summary>
        void Draw(DrawParams data,BaseDrawFunction draw_function,CADMaterialShadingSettings settings);

        /// <summary>
        /// Free up the GPU memory associated with the draw data.
        /// </summary>
        void Dispose();
        /// <summary>
        /// Uninitialize the renderer as if it contained no data.  Usually used just before
        /// the destruction of the renderer.  No GPU memory should be associated with this renderer
        /// when this method is complete.
        /// </summary>
        void Clear();
        /// <summary>
        /// Takes its state from another renderer behind the same interface.
        /// </summary>
        void Copy(IContourRenderer other);
        /// <summary>
        /// Draws only the outline of the contour mesh, using the given shading settings.
        /// </summary>
        void DrawContourOutline(DrawParams data,CADMaterialShadingSettings settings,LORRAVIAContourMesh mesh);

        /// <summary>
        /// Lets callers find GPU resources that are no longer valid, for example before drawing
        /// from cached data.
        /// </summary>
        bool AreAllResourcesValid();
    }
}
