/*
 * Applies colour, line weight and visibility to the viewed entity of a
 * LineSegmentStructuralElementNodeView. RenderViewGeometriesByMode uses the view's property colour
 * unless the view reports a highlight or selection colour. It writes that colour and the stored
 * weight to the entity as per-entity settings, then invalidates the viewport.
 * SetViewGeometriesVisibility only toggles the entity's Visible flag.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using System.Drawing;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// IViewEntitiesRenderable implementation of line segments e.g. for structural element geometry.
    /// Keeps LineWeight settable.
    /// </summary>
    public class LineSegmentStructuralElementRenderer : IViewEntitiesRenderable
    {
        private float _lineWeight;

        public float LineWeight
        {
            // Write-only; a new weight takes effect at the next RenderViewGeometriesByMode call.
            set { _lineWeight = value; }
        }

        public LineSegmentStructuralElementRenderer(float lineWeight)
        {
            _lineWeight = lineWeight;
        }

        /// <inheritdoc/>
        public bool AnyEntitiesVisible(GeometryViewModel view)
        {
            // Reports only the view's flag, not whether the entity itself is currently visible.
            return view.IsVisible;
        }

        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view)
        {
            return view.ViewedGeometryList
                .Where(c => c?.Entity != null && c.Entity.Visible && c.Entity.Selectable)
                .Select(c => c.Entity);
        }

        /// <inheritdoc/>
        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage)
        {
            // renderMode and stage are not read; views of another type, or with an empty geometry
            // list, are left as they are.
            if (view is not LineSegmentStructuralElementNodeView lineSegmentStructuralElementView || CollectionUtil.Empty(lineSegmentStructuralElementView.ViewedGeometryList))
                return;
                
            var baseColor = lineSegmentStructuralElementView.PropertyColor;

            var customBehaviorColor = view.GetCustomBehaviorColor(out int transparency);
            // Color.Empty means neither highlighted nor selected, so the property colour is kept.
            if (customBehaviorColor != System.Drawing.Color.Empty)
            {
                baseColor = customBehaviorColor;
            }

            // Only ViewedGeometry is styled; other entries of ViewedGeometryList are not changed
            // here.
            if (view.ViewedGeometry?.Entity != null)
            {
                view.ViewedGeometry.Entity.LineWeightMethod = colorMethodType.byEntity;
                view.ViewedGeometry.Entity.LineWeight = _lineWeight;
                view.ViewedGeometry.Entity.ColorMethod = colorMethodType.byEntity;
                view.ViewedGeometry.Entity.Color = baseColor;
            }

            viewContext.ViewportLayout?.Invalidate();
        }

        /// <inheritdoc/>
        public void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view, bool visible, bool invalidViewport)
        {
            if (view.ViewedGeometry?.Entity == null)
                return;
            view.ViewedGeometry.Entity.Visible = visible;
            // Callers can pass false to skip invalidation when several changes are made together.
            if (invalidViewport)
                viewContext.ViewportLayout?.Invalidate();
        }
    }
}
