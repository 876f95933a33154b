/*
 * Abstract base for renderers that draw a view's geometries for a render mode and stage.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public abstract class ViewMeshRenderer
    {
        public abstract void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage);
    }
}
