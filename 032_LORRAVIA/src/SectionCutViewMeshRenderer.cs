/*
 * Renders and shows or hides the entities in a geometry view's viewed list, skipping null
 * components and null entities. For a SectionCutNodeView it gives every entity one node-level
 * colour from GetCustomBehaviorColor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using devDept.Graphics;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class SectionCutViewMeshRenderer : IViewEntitiesRenderable
    {
        public bool AnyEntitiesVisible(GeometryViewModel view)
        {
            if(view.ViewedGeometryList != null)
            {
                return view.ViewedGeometryList.Any(c => c?.Entity != null && c.Entity.Visible);
            }
            return false;
        }

        /// <summary>
        /// The query is lazy, so visibility is tested when the sequence is enumerated, not when
        /// this method returns.
        /// </summary>
        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view)
        {
            return view.ViewedGeometryList.Where((c) => c?.Entity != null && c.Entity.Visible).Select((c) => c.Entity);
        }

        /// <summary>
        /// Every entity gets the same colour: Color.Empty unless the node is highlighted or
        /// selected, so per-source colours are not applied on this path. A material is updated only
        /// when the viewport layout holds one under the entity's material name.
        /// </summary>
        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage)
        {
            var view_sectioncutview = view as SectionCutNodeView;
            if(view_sectioncutview == null)
            {
                return;
            }

            if (view_sectioncutview.ViewedGeometryList == null) return;

            foreach(var component in view_sectioncutview.ViewedGeometryList)
            {
                var entity = component?.Entity;
                if(entity != null)
                {
                    // Obtain the colour to give the entity.
                    Color color = view_sectioncutview.GetCustomBehaviorColor(out int transparencyValue);
                     
                    entity.Color = view_sectioncutview.getTranslucentColor(color, -1, entity is ICurve);
                    if (RenderingUtility.GetMaterialFromViewportLayoutByName(viewContext?.ViewportLayout, entity.MaterialName, out Material material))
                    {
                        RenderingUtility.SetMaterialForShading(viewContext, material, color, transparencyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Visible on every non-null entity. The viewport is redrawn only when invalidViewport
        /// is true and a layout exists.
        /// </summary>
        public void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view, bool visible, bool invalidViewport)
        {
            foreach (var viewedGeometry in view.ViewedGeometryList)
            {
                if(viewedGeometry?.Entity != null)
                {
                    viewedGeometry.Entity.Visible = visible;
                }
            }
            if (invalidViewport)
            {
                viewContext?.ViewportLayout?.InvalidateViewport();
            }
        }
    }
}
