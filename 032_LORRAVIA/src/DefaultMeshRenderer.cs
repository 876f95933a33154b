using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using static Render.SystemDefeinedTextures;

namespace LORRAVIA
{
    public partial class DefaultMeshRenderer : IViewEntitiesRenderable, IViewGeometriesExportable
    {
        /// <summary>
        /// Prefix for the system texture material name when the node is selected.
        /// </summary>
        private const string SELECTED_STATE = "selected_";
        /// <summary>
        /// Prefix used whenever the node is not selected.
        /// </summary>
        private const string HIGHLIGHTED_STAGE = "highlighted_";

        /// <summary>
        /// Keyed by description text, so a mode whose description is missing here throws
        /// KeyNotFoundException in RenderViewGeometriesByMode.
        /// </summary>
        private readonly Dictionary<string, MeshRenderMode.Mode> _supportedRenderModes = new Dictionary<string, MeshRenderMode.Mode>()
        {
            { MeshRenderMode.Mode.PROPERTY_COLOUR.GetDescription(), MeshRenderMode.Mode.PROPERTY_COLOUR },
            { MeshRenderMode.Mode.GROUP_COLOUR.GetDescription(), MeshRenderMode.Mode.GROUP_COLOUR },
            { MeshRenderMode.Mode.TEXTURE_MAPPING.GetDescription(), MeshRenderMode.Mode.TEXTURE_MAPPING }
        };
        public static readonly MeshRenderMode.Mode DefaultRenderMode = MeshRenderMode.Mode.PROPERTY_COLOUR;

        /// <summary>
        /// Alpha on the 0 to 255 scale, used for exports made without a view.
        /// </summary>
        public const int defaultTransparency = 38;
        
        /// <summary>
        /// Renders viewed geometries based on the specified node mesh rendering enum mode and 
        /// set entities colours and eyeshot materials based on applied material properties.
        /// </summary>
        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage)
        {
            if (viewContext?.ViewportLayout == null) { return; }
            
            MeshRenderMode.Mode meshRenderMode;

            // The lookup sits outside the try, so an unsupported mode propagates to the caller
            // instead of falling back.
            if (!_supportedRenderModes.TryGetValue(renderMode.Description, out meshRenderMode))
            {
                throw new KeyNotFoundException("Unsupported rendering mode.");
            }

            try
            {
                // Returning here still runs the finally block, so the viewport is invalidated even
                // when nothing was rendered.
                if (viewContext.CurrentStage != stage) { return; }

                switch (meshRenderMode)
                {
                    case MeshRenderMode.Mode.TEXTURE_MAPPING:
                        RenderViewGeometriesByTexture(viewContext, view, stage);
                        break;
                    case MeshRenderMode.Mode.PROPERTY_COLOUR:
                    // GROUP_COLOUR has no branch of its own and renders as property colour.
                    default:
                        RenderViewGeometriesByPropertyColour(viewContext, view, stage);
                        break;
                }
            }
            catch (Exception err)
            {
                // Fall back to rendering in property colour.
                Console.WriteLine(err.Message);
                // Any failure during texture rendering, such as a missing texture map or model,
                // ends in property colour. An exception from this fallback call is not caught.
                RenderViewGeometriesByPropertyColour(viewContext, view, stage);
            }
            finally
            {
                viewContext.ViewportLayout.InvalidateViewport();
            }
        }

        #region Private Methods

        /// <summary>
        /// Check if the view geometry should use system texture.
        /// </summary>
        private bool ViewUseSystemTexture(GeometryNodeView view, Stage stage)
        {
            // The indexer gives the property in force at this stage, or null where none is applied.
            var matProp = view.GeometryNode.AppliedProperties[stage] as MaterialProperty;
            // Construction nodes and derived materials use predefined system textures instead of
            // colours.
            return (view.GeometryNode.Role == CAD3DGraph.CONSTRUCTION_ROLE) || (matProp != null && matProp.isDerivedMaterial);
        }
        /// <summary>
        /// Set the system texture to the view geometries.
        /// </summary>
        private void SetViewGeometriesSystemTexture(CADProjectViewContext viewContext, GeometryNodeView view, Stage stage)
        {
            // The name is built as the state prefix plus the category, such as "selected_"
            // followed by the construction description, then resolved to a transparency variant.
            string materialID = "";
            if (view.SelectionModel.IsSelected)
            {
                materialID += SELECTED_STATE;
            }
            else
            {
                materialID += HIGHLIGHTED_STAGE;
            }
            var matProp = view.GeometryNode.AppliedProperties[stage] as MaterialProperty;
            // The construction role takes precedence over a derived material.
            if (view.GeometryNode.Role == CAD3DGraph.CONSTRUCTION_ROLE)
            {
                materialID += PredeinedTexturCategory.Construction.GetDescription();
            }
            else if (matProp != null && matProp.isDerivedMaterial)
            {
                materialID += PredeinedTexturCategory.DerivedMaterial.GetDescription();
            }
            // May return null when no variant exists, which then clears the entity's material
            // name.
            materialID = GetSystemTextureMaterialNameByTransparency(viewContext, materialID, view.Transparency);
            // Add the textured materials to the view triangles.
            if (view.ViewedGeometryList != null)
            {
                foreach (var geometry in view.ViewedGeometryList)
                {
                    if (geometry?.Entity != null)
                    {
                        geometry.Entity.MaterialName = materialID;
                    }
                }
            }

            viewContext.ViewportLayout?.Invalidate();
        }
        /// <summary>
        /// Get the system texture materials name by transparency value. If the texture with transparency
        /// does not exist, return the same material as the non transparent texture.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        /// <param name="transparency">The transparency.</param>
        /// <returns></returns>
        private string GetSystemTextureMaterialNameByTransparency(CADProjectViewContext viewContext, string materialName, double transparency)
        {
            if (viewContext.ViewportLayout.PredefinedTextures.IsNonTransparentTexture(materialName))
            {
                materialName = viewContext.ViewportLayout.PredefinedTextures.GetNonTransparentTexture(materialName)?.Name;
            }
            else if (viewContext.ViewportLayout.PredefinedTextures.IsTranslucentTexture(materialName))
            {
                materialName = viewContext.ViewportLayout.PredefinedTextures.GetTranslucentTextureByTransparencyValue(materialName, GetTransparencyScale(transparency))?.Name;
            }
            return materialName;
        }
        /// <summary>
        /// Gets the transparency scale (from 0 to 5) based on the transpenrancy (0.0 to 1.0).
        /// </summary>
        /// <param name="transparency">Transparency ratio.</param>
        /// <returns>Transparency scale.</returns>
        private static int GetTransparencyScale(double transparency)
        {
            // Dividing by 1.0 leaves the value unchanged; the input is already a 0 to 1 ratio.
            transparency /= 1.0;
            transparency *= 5;
            // Example: 0.5 gives 2.5, which Math.Round rounds to even, 2; 0.7 gives 3.5, which
            // rounds to 4.
            int scale = (int)Math.Round(transparency);

            // Clamps inputs outside 0 to 1 to the range 0 to 5.
            return Math.Max(0, Math.Min(scale, 5));
        }
        /// <summary>
        /// Renders the view geometries by property applied at the specified stage.
        /// </summary>
        private void RenderViewGeometriesByPropertyColour(CADProjectViewContext viewContext, GeometryNodeView view, Stage stage)
        {
            // System-textured nodes skip colour, alpha and label updates entirely.
            if (ViewUseSystemTexture(view, stage))
            {
                SetViewGeometriesSystemTexture(viewContext, view, stage);
                return;
            }
            // Set the colour of the node geometries to default applied property 
            // colour at the specified stage.
            Color colour = GetAppliedPropertyColour(view, stage);
            // Set alpha value for custom behaviour render. Passing a value below 0 indicates 
            // no alpha overrride.
            int alpha;
            // Check for overriden colour base on any custom behaviour colour settings. A colour of 
            // Color.Empty suggests no custom behaviour found. 
            var overriddenColor = GetViewGeometryCustomBehaviourColour(view, out alpha);
            // Override the default applied property colour.
            if (overriddenColor != Color.Empty)
            {
                colour = overriddenColor;
            }
            // Apply colour to view geometries.
            RenderViewGeometriesByColour(viewContext, view, colour, alpha);
            // Update the nodes label colour.
            view.UpdateLabelModels(colour);
            // Refresh the graphics context to reflect changes.
            viewContext.ViewportLayout.Invalidate();
        }
        /// <summary>
        /// The colour the view's custom behaviour (highlight, selection) asks for, or Color.Empty
        /// when none applies, with the alpha to draw it with.
        /// </summary>
        private static Color GetViewGeometryCustomBehaviourColour(GeometryNodeView view, out int alpha)
        {
            return view.GetCustomBehaviorColor(out alpha);
        }

        /// <summary>
        /// Retrives node's applied property colour at the specified stage.
        /// </summary>
        /// <returns>A color structure from the node's applied correct stage material property.</returns>
        private Color GetAppliedPropertyColour(GeometryNodeView view, Stage stage)
        {
            // Used when no property is applied at this stage.
            Color colour = view.GetDefaultPropertyColor();
            // Retrieve geometry node property respective to the current stage, set colour and material name.
            if (view.GeometryNode.AppliedProperties.TryGetValue(stage, out PropertyData p))
            {
                colour = p.Colour.ToDrawingColor();
            }
            // The -1 argument and the curve flag are passed straight to the view's translucency
            // rule.
            return view.getTranslucentColor(colour, -1, view.ViewedGeometry?.Entity is ICurve);
        }
       
        /// <summary>
        /// Renders the view geometries by colour (RGB).
        /// </summary>
        private void RenderViewGeometriesByColour(CADProjectViewContext viewContext, GeometryNodeView view, Color colour, int transparencyValue)
        {
            if (view.ViewedGeometryList != null)
            {
                for (int i = 0; i < view.ViewedGeometryList.Count; i++)
                {
                    Entity ent = view.ViewedGeometryList[i]?.Entity;
                    if (ent != null)
                    {
                        ent.Color = colour;
                        ent.MaterialName = view.getMaterialName(i);
                        // Update current eyeshot material colour.
                        Material m = GetMaterialForShading(viewContext, ent.MaterialName);
                        if (m != null)
                        {
                            // An alpha outside 0 to 255 falls back to the view's transparency, for
                            // example 0.5 gives 127. The result is written back to the parameter,
                            // so later entities reuse it.
                            transparencyValue = (transparencyValue < 0 || transparencyValue > 255) ? RenderingUtility.ConvertedViewTransparency(view) : transparencyValue;
                            // Materials are shared by name, so this changes the shading of every
                            // entity using the material.
                            SetMaterialForShading(viewContext, m, colour, transparencyValue);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Retrives the local eyeshot solids model material by name.
        /// </summary>
        private Material GetMaterialForShading(CADProjectViewContext viewContext, string materialName)
        {
            // Null or empty names yield null without touching the dictionary.
            if (string.IsNullOrEmpty(materialName))
            {
                return null;
            }
            viewContext.ViewportLayout.Materials.TryGetValue(materialName, out Material material);
            return material;
        }
        /// <summary>
        /// Sets the viewports eyeshot solid model eyeshot material shading colour.
        /// </summary>
        /// <param name="viewContext">The current view context.</param>
        /// <param name="material">Material object.</param>
        /// <param name="colour">Material colour.</param>
        /// <param name="transparency">Colour transparency.</param>
        public void SetMaterialForShading(CADProjectViewContext viewContext, Material material, Color colour, int transparency = -1)
        {
            // Without display settings the material gets half-intensity colour and grey specular.
            // The default alpha of -1 gives full opacity; otherwise callers pass 0 to 255.
            RenderingUtility.SetMaterialForShading(viewContext, material, colour, transparency);
        }
        /// <summary>
        /// Renders the view geometries by texture at the specified stage.
        /// </summary>
        private void RenderViewGeometriesByTexture(CADProjectViewContext viewContext, GeometryNodeView view, Stage stage)
        {
            // Retrieve geometry node texture map at the specified stage.
            string textureMapID = view.GeometryNode.NodeTextures[stage];
            if (string.IsNullOrEmpty(textureMapID))
            {
                throw new KeyNotFoundException("Node Texture Mapping Model undefined at stage " + stage.Name);
            }
            // Retrieve node texture mapping model from the global project models.
            if (!viewContext.CAD3DProject.NodeTextureModels.TryGetNodeTextureMappingModelByUID(textureMapID, out NodeTextureMappingModel textureMappingModel))
            {
                throw new KeyNotFoundException("Node Texture Mapping Model not exist.");
            }
            // Get customized colour and transparency
            int overridenAlpha;
            var overridenColor = GetViewGeometryCustomBehaviourColour(view, out overridenAlpha);
            bool applyCustomBehaviourColour = overridenColor != Color.Empty;
            // A behaviour colour gives the material its own ID, the texture ID plus "_" plus the
            // colour name, so tinting does not alter the plain texture material.
            string matID = GetTextureMaterialID(textureMappingModel.AppliedTexture, applyCustomBehaviourColour, overridenColor);
            // Apply the texture to the eyeshot model.
            // Check if the material has already existed. This would happen if the texture mapping was previously applied to the node.
            if (!viewContext.ViewportLayout.Materials.TryGetValue(matID, out Material material))
            {
                // Retrieve texture model of the current node. Create an eyeshot material with the retrieved texture.
                if (!viewContext.CAD3DProject.Textures.TryGetTextureByID(textureMappingModel.AppliedTexture, out TextureModel texture))
                {
                    throw new KeyNotFoundException("Textur Model not exist.");
                }
                material = new Material(matID, texture.Image);
                // Add to the models material collection.
                viewContext.ViewportLayout.Materials.Add(material);
            }
            // Update the material transparency.
            if (material != null && view != null && !applyCustomBehaviourColour)
            {
                // Alpha is 255 times the view transparency, for example 0.4 gives 102. This is
                // skipped when a behaviour colour sets the shading instead.
                material.Diffuse = Color.FromArgb((int)(255 * view.Transparency), Color.White);
            }
            // Add the textured materials to the view triangles.
            if (view.ViewedGeometryList != null)
            {
                foreach (var geometry in view.ViewedGeometryList)
                {
                    if (geometry?.Entity is Mesh mesh)
                    {
                        // Cubic mapping is applied first; the texture coordinates are then
                        // replaced with the stored per-vertex ones, expanded per triangle.
                        mesh.ApplyMaterial(matID, textureMappingType.Cubic, 1, 1);
                        mesh.TextureCoords = TextureCoordinatesConverter.ConvertVertexTexCoordsToMeshTriangularTexCoords(mesh, textureMappingModel.TextureCoordinates);
                    }
                }
            }

            if (applyCustomBehaviourColour)
            {
                // Same 0 to 255 rule as colour rendering, falling back to the view transparency.
                overridenAlpha = (overridenAlpha < 0 || overridenAlpha > 255) ? RenderingUtility.ConvertedViewTransparency(view) : overridenAlpha;
                SetMaterialForShading(viewContext, material, overridenColor, overridenAlpha);
            }
        }
        /// <summary>
        /// Get material ID for texture. If the material behaviour colour should be applied, a unique id is returned,
        /// otherwise, the texture id is returned.
        /// </summary>
        private string GetTextureMaterialID(string textureID, bool applyCustomBehaviourColour, Color behaviourColour)
        {
            if (!applyCustomBehaviourColour)
            {
                return textureID;
            }
            // Color.Name gives a known colour's name or the hex ARGB value, so each distinct tint
            // gets a distinct material.
            return textureID + "_" + behaviourColour.Name;
        }
        /// <summary>
        /// Gets the texture coordinate by mesh nature type. If the count diffrence between nodeTextureModelTexCoords and mesh.TextureCoords
        /// is different, aka the mesh is triangulated, modify the TexCoords based on the mesh type.
        /// </summary>
        /// <param name="nodeTextureModelTexCoords">The node texture model tex coords.</param>
        /// <param name="mesh">The mesh.</param>
        /// <returns></returns>
        public static PointF[] CreateTextureCoordinateByMeshNatureType(PointF[] nodeTextureModelTexCoords, Mesh mesh)
        {
            // Equal lengths mean the coordinates already match the mesh layout and are returned as
            // is.
            if (mesh.TextureCoords != null && nodeTextureModelTexCoords.Length == mesh.TextureCoords.Length)
            {
                return nodeTextureModelTexCoords;
            }
            // For RichPlain meshes whose coordinates are indexed per vertex, each triangle corner
            // gets its vertex's coordinate. This writes into the mesh's own array, which must hold
            // three entries per triangle.
            if (mesh.MeshNature == Mesh.natureType.RichPlain && mesh.TextureCoords != null && nodeTextureModelTexCoords.Length == mesh.Vertices.Length)
            {
                var newTextureCoor = mesh.TextureCoords;
                for (int i = 0; i < mesh.Triangles.Length; i++)
                {
                    newTextureCoor[i * 3] = nodeTextureModelTexCoords[mesh.Triangles[i].V1];
                    newTextureCoor[i * 3 + 1] = nodeTextureModelTexCoords[mesh.Triangles[i].V2];
                    newTextureCoor[i * 3 + 2] = nodeTextureModelTexCoords[mesh.Triangles[i].V3];
                }

                return newTextureCoor;
            }
            // Any other combination leaves the mesh's coordinates, possibly null, unchanged.
            return mesh.TextureCoords;
        }

        public void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view, bool visible, bool invalidViewport)
        {
            // Throws if ViewedGeometryList is null, unlike the other methods that check it.
            foreach (var geometry in view.ViewedGeometryList)
            {
                if (geometry?.Entity != null)
                {
                    geometry.Entity.Visible = visible;
                }
            }
            if (invalidViewport)
            {
                viewContext?.ViewportLayout?.InvalidateViewport();
            }
        }
        /// <summary>
        /// Gets viewed geometries to export based on the stage applied property colour.
        /// </summary>
        /// <param name="view">Geometry node view.</param>
        /// <returns>Entites to export.</returns>
        public IEnumerable<ExportableViewedGeometry> GetViewedGeometriesToExport(GeometryNodeView view)
        {
            List<ExportableViewedGeometry> exportableGeometries = new List<ExportableViewedGeometry>();
            var viewContext = view.CADContext;
            // Export colour uses the current stage's property colour with the view transparency as
            // alpha, not any custom behaviour colour.
            Color geomPropColour = ConvertWindowsMediaColorToDrawingColor(view.GeometryNode.AppliedProperties[viewContext.CurrentStage].Colour, RenderingUtility.ConvertedViewTransparency(view));
            EntityDataGeometryNodeWrapper geometryNodeWrapper = new EntityDataGeometryNodeWrapper(view.GeometryNode);
            foreach (var geometry in view.ViewedGeometryList)
            {
                // Entities are not null-checked here, so every geometry must have one.
                ExportableViewedGeometry exportableGeometry = GetExportableGeometry(geometry.Entity, viewContext, geometryNodeWrapper, geomPropColour);
                exportableGeometries.Add(exportableGeometry);
            }
            return exportableGeometries;
        }

        public IEnumerable<ExportableViewedGeometry> GetViewedGeometriesToExport(GeometryNode node, CADProjectViewContext projViewContext)
        {
            List<ExportableViewedGeometry> exportableGeometries = new List<ExportableViewedGeometry>();
            // Exporting without a view uses the fixed default alpha.
            Color geomPropColour = ConvertWindowsMediaColorToDrawingColor(node.AppliedProperties[projViewContext.CurrentStage].Colour, defaultTransparency);
            EntityDataGeometryNodeWrapper geometryNodeWrapper = new EntityDataGeometryNodeWrapper(node);
            ExportableViewedGeometry exportableGeometry = GetExportableGeometry(node.Entity, projViewContext, geometryNodeWrapper, geomPropColour);
            exportableGeometries.Add(exportableGeometry);
            return exportableGeometries;
        }

        private static Color ConvertWindowsMediaColorToDrawingColor(System.Windows.Media.Color color, int alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        private static ExportableViewedGeometry GetExportableGeometry(Entity entity, CADProjectViewContext viewContext, EntityDataGeometryNodeWrapper wrappedData, Color targetColor)
        {
            // Passes the graph's global offset, so export coordinates can account for it.
            return ExportableViewedGeometry.CreateExportableGeometry(entity, viewContext.ViewportLayout.Materials, viewContext.CAD3DProject.GeomGraph.GlobalOffset, wrappedData, targetColor);
        }

        /// <summary>
        /// Checks if any entities are visible in the view.
        /// </summary>
        /// <param name="view">Geometry view.</param>
        /// <returns>True if any entites are visible otherwise false.</returns>
        public bool AnyEntitiesVisible(GeometryViewModel view)
        {
            if (view.ViewedGeometryList != null)
            {
                // Null geometries or entities count as not visible.
                return view.ViewedGeometryList.Any(c => c?.Entity != null && c.Entity.Visible);
            }
            return false;
        }
        /// <summary>
        /// Gets selectable and visible entities in the view.
        /// </summary>
        /// <param name="view">Geometry view.</param>
        /// <returns>Entites that are selectable and visible.</returns>
        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view)
        {
            // Throws on a null list; visible entities count as selectable, as no other filter is
            // applied.
            return view.ViewedGeometryList
                .Where(c => c?.Entity != null && c.Entity.Visible)
                .Select(c => c.Entity);
        }
        #endregion
    }
}
