/*
 * Switches an external volume's view between block model projection rendering and default mesh
 * rendering. Decoration installs a projection renderer built from the projected entities and, for
 * views that accept alternative view options, attaches a display object that carries the renderer
 * and mode to fall back to. Removal trims the viewed geometry, detaches those options and restores
 * a default mesh renderer. The two paths set AllowEntityLevelUnmatchInSelection on and off in
 * step.
 */
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using LORRAVIA;
using System.Collections.Generic;

namespace BlockModel
{
    public class ExternalProjectionDecorator
    {
        public virtual void OnDecorateExternalWithProjection(GeometryNodeView externalView, List<Entity> projections, bool forceProjection)
        {
            // Unless forced, a view already showing the projection mode is left untouched; the
            // match relies on the exact description text.
            if (!forceProjection && externalView.RenderMode.Description == "By Block Model Projection")
            {
                return;
            }

            var renderer = new BlockModelProjectionRenderer(projections, externalView.CADContext, externalView);

            externalView.SetRenderer(
                new BlockModelProjectionRendererMode(),
                renderer,
                forceProjection
            );

            if (externalView is IAlternativeViewOptionsProvidable avDispProvidable)
            {
                // Read after SetRenderer, so it reflects the mode the view ends up in; in
                // projection mode the fallback is a fresh default mesh renderer and mode rather
                // than the view's current ones.
                bool isHandlingMode = externalView.RenderMode.Description == "By Block Model Projection";

                var exBMPrjDispObj = new ExternalBlockModelProjectionDisplay(
                    externalView,
                    renderer,
                    (isHandlingMode) ? new DefaultMeshRenderer() : externalView.ViewRenderer,
                    (isHandlingMode) ? new MeshRenderMode(DefaultMeshRenderer.DefaultRenderMode) : externalView.RenderMode,
                    () => { return true; }
                );

                avDispProvidable.AlternativeViewOptions = exBMPrjDispObj;

                //To make preview mesh have a chance to get selected/preselected, it has to be notified of its subentity
                //selection status
                externalView.SubEntityNonSelectableNotification = exBMPrjDispObj;
            }

            externalView.AllowEntityLevelUnmatchInSelection = true;
        }

        public static void OnRemoveProjectionFromExternal(GeometryNodeView externalView)
        {
            // Everything after the first viewed entry is removed: with four entries, three are
            // removed starting at index 1.
            int prevCount = externalView.ViewedGeometryList.Count - 1;
            externalView.removeRangeInViewedGeometryList(1, prevCount);
            if (externalView is IAlternativeViewOptionsProvidable avDispProvidable)
            {
                avDispProvidable.AlternativeViewOptions = null;
            }
            // Restores the default renderer with the two-argument overload, without the force flag
            // used when decorating.
            externalView.SetRenderer(
                new MeshRenderMode(DefaultMeshRenderer.DefaultRenderMode),
                new DefaultMeshRenderer());

            externalView.AllowEntityLevelUnmatchInSelection = false;
        }
    }
}
