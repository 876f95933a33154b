/*
 * Node view that shows its geometry as a translucent preview: its colour step sets a fixed
 * transparency, then tints each viewed entity's colour and, when a shading material is found for
 * that entity, updates the material from the entity's original colour and the converted
 * transparency.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class PreviewLoadForSelectedNodeView : VisualizationNodeView
    {

        public PreviewLoadForSelectedNodeView(GeometryNode geometry, StagedProjectViewContext stageContext,
            CADProjectViewContext cadContext, ILabelFactory labelFactory, Entity viewedGeometry = null) : base(geometry, stageContext, cadContext, labelFactory, viewedGeometry)
        {
        }

        protected override void applyPropertyColour()
        {
            Transparency = 0.1500000059604645;
            // The converted value is read once, after Transparency is set, so every material
            // updated below gets the same level.
            int currentTransparency = this.converted_transparency();
            if (ViewedGeometryList != null)
            {
                foreach (var viewableGeometry in ViewedGeometryList)
                {
                    if (viewableGeometry?.Entity != null)
                    {
                        // Saved before recolouring because the material update needs the untinted
                        // colour, not the translucent one.
                        System.Drawing.Color originalColor = viewableGeometry.Entity.Color;
                        // Curve entities are flagged to getTranslucentColor separately from other
                        // entity types.
                        viewableGeometry.Entity.Color = this.getTranslucentColor(originalColor, -1,
                            viewableGeometry.Entity is ICurve ? true : false);

                        var m = viewableGeometry.Entity.MaterialName;
                        var t = this.getMaterialForShading(m);
                        // Entities with no shading material keep only their recoloured
                        // Entity.Color.
                        if (t != null)
                        {
                            setMaterialForShading(t, originalColor,  currentTransparency);
                        }
                    }

                }
            }
        }
    }
}
