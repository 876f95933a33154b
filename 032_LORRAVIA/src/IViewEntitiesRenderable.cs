using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for providing options for view entity rendering,
    /// some of which could not originally be provided by the
    /// IEyeshot3DViewWrapper, due to ICADProjectViewHandler's lack
    /// of knowledge about derivative types of GeometryNodeView
    /// and GeometryViewModel.
    /// </summary>
    public interface IViewEntitiesRenderable
    {
        /// <summary>
        /// The stage is passed in, so one view can be rendered differently for each stage.
        /// </summary>
        void RenderViewGeometriesByMode(CADProjectViewContext viewContext,
                                        GeometryNodeView view, IRenderMode renderMode, Stage stage);

        /// <summary>
        /// Takes a GeometryViewModel, not a GeometryNodeView like the render call above.
        /// </summary>
        void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view,
                                         bool visible, bool invalidViewport);

        /// <summary>
        /// True if any entity of the view is visible, so fully hidden views can be told apart.
        /// </summary>
        bool AnyEntitiesVisible(GeometryViewModel view);

        /// <summary>
        /// Iterate over all selectable child entities contained and also
        /// return selectable entities themselves if appropriate.
        /// </summary>
        IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view);
    }
}
