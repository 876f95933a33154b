/*
 * Builds a view of a visualization node by copying each of its display geometries into the view's
 * own entity list. Contour surface meshes become LORRAVIAContourMesh entities that draw contours;
 * every other entity is cloned. When the viewport layout changes, those contour meshes recompute
 * their contours. Colouring pairs each viewed entity with the source display geometry at the same
 * index, overrides the colour for highlight or selection, and writes the result into the entity's
 * shading material.
 */
using System.Drawing;
using RFCCollections;
using LORRAVIA.UserInterface;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using DevExpress.Xpf.Grid;

namespace LORRAVIA {
    public class VisualizationNodeView : GeometryNodeView {
        public VisualizationNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, Entity viewedGeometry = null) : base(geometry, stageContext, cadContext, labelFactory, viewedGeometry, true) {
            foreach (Entity entity in
                      (geometry as VisualizationNode).DisplayGeoms) {
                // The exact type test means a subclass of ContourSurfaceMesh is cloned rather than
                // wrapped.
                if (entity.GetType() == typeof( ContourSurfaceMesh)) {
                    LORRAVIAContourMesh contourMesh = new LORRAVIAContourMesh(stageContext as CADProjectViewContext, this, null);
                    // The source mesh is copied before Regen so the regeneration works on the
                    // copied data; contours are switched on only afterwards.
                    contourMesh.CopyFrom(entity as ContourSurfaceMesh);
                    contourMesh.Regen(0);
                    contourMesh.DrawContours = true;
                    addInViewedGeometryList(contourMesh);
                }
                else {
                    Entity newEntity = entity.Clone() as Entity;
                    addInViewedGeometryList(newEntity);
                }
            }
            Transparency = 1.0;
            // Materials are created after the transparency is set and all viewed entities have
            // been added.
            createMaterialForGeometry();
        }

        protected override void OnViewportLayoutChanged(object sender, PropertyChangedExtendedEventArgs args) { 
	        base.OnViewportLayoutChanged(sender, args);
            foreach(GeometryComponentViewModel geometryComponent in ViewedGeometryList) { 
	            if (geometryComponent?.Entity != null) { 
		            // Only exact LORRAVIAContourMesh entities refresh their contours, and entries
		            // with no entity are skipped.
		            if (geometryComponent.Entity.GetType() == typeof(LORRAVIAContourMesh)) { 
			            (geometryComponent.Entity as LORRAVIAContourMesh).UpdateContours();  
		            }
	            }
            }
        }

        protected override void applyPropertyColour() { 
            
            VisualizationNode node = GeometryNode as VisualizationNode;
            var transparency = converted_transparency();
            for (int i = 0; i < ViewedGeometryList.Count; i++) {
                if (ViewedGeometryList[i]?.Entity != null) {
                    // Relies on DisplayGeoms lining up index by index with ViewedGeometryList.
                    // Highlight wins over selection; otherwise the source geometry's colour is
                    // kept.
                    Color currentColour = node.DisplayGeoms[i].Color;
                    if (GeometryNode.IsHighlighted)
                        currentColour = ColourManagement.HIGHLIGHT_COLOUR;
                    else if (GeometryNode.IsSelected)
                        currentColour = ColourManagement.SELECTED_COLOUR; 
                
                    Entity	entity = ViewedGeometryList[i].Entity;
                    entity.Color = this.getTranslucentColor(currentColour, -1,
                        entity is ICurve);
                    string materialName = entity.MaterialName;
                    Material material = this.getMaterialForShading(materialName);
                    // An entity whose material name resolves to no material gets only the entity
                    // colour.
                    if (material != null) {
                        this.setMaterialForShading(material, currentColour, transparency);
                    }
                }
            }
            

        }
    }
}
