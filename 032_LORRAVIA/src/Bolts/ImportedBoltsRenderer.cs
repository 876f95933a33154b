/*
 * Applies a bolt view's colour and line weight to its single viewed entity and switches that
 * entity's visibility, invalidating the viewport layout when one exists.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA;

namespace LORRAVIA.Bolts
{
    public class ImportedBoltsRenderer : IViewEntitiesRenderable
    {
        float _lineWeight;
        public float LineWeight { set => _lineWeight = value; }

        public ImportedBoltsRenderer( float lineWeight)
        {
            _lineWeight = lineWeight;
        }

        /// <summary>
        /// Reports the view's own visibility flag, not any individual entity's.
        /// </summary>
        public bool AnyEntitiesVisible(GeometryViewModel view)
        {
            return view.IsVisible;
        }

        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view)
        {
            return view.ViewedGeometryList.Where((c)=> c.Entity.Visible && c.Entity.Selectable).Select((c)=> c.Entity);
        }

        /// <summary>
        /// Only views implementing IGroupedBoltsRenderable are coloured; a non-empty colour from
        /// GetCustomBehaviorColor replaces the property colour. Setting both methods to byEntity
        /// makes the entity's own colour and weight take effect.
        /// </summary>
        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage)
        {
            if (view is not IGroupedBoltsRenderable)
            {
                return;
            }
            var boltColour = (view as IGroupedBoltsRenderable).GetAssignedBoltPropertyColor();
            Color overrideColor = view.GetCustomBehaviorColor(out int _);
            if (overrideColor != Color.Empty)
            {
                boltColour = overrideColor;
            }

            if (view.ViewedGeometry != null)
            {
                view.ViewedGeometry.Entity.LineWeightMethod = colorMethodType.byEntity;
                view.ViewedGeometry.Entity.LineWeight = _lineWeight;
                view.ViewedGeometry.Entity.ColorMethod = colorMethodType.byEntity;
                view.ViewedGeometry.Entity.Color = boltColour;
            }
            viewContext.ViewportLayout?.Invalidate();
        }

        /// <summary>
        /// A view without viewed geometry is left unchanged; the viewport is only invalidated when
        /// invalidViewport is true.
        /// </summary>
        public void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view, bool visible, bool invalidViewport)
        {
            if (view.ViewedGeometry == null)
            {
                return;
            }

            view.ViewedGeometry.Entity.Visible = visible;
            if (invalidViewport)
            {
                viewContext.ViewportLayout?.Invalidate();
            }
        }
    }
}
