using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.ComponentModel;
using System.Threading.Tasks;

using CADViewerComProtocol;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DevExpress.Mvvm.UI.Interactivity;
using EntityOperators;
using MathNet.Numerics.LinearAlgebra.Double;
using BlockModel;

#nullable enable

namespace LORRAVIA
{
    // Refer to: https://learn.microsoft.com/en-us/dotnet/api/system.componentmodel.typeconverter?view=net-6.0
    // View options should be wrapped in an ExpandableObjectConverter so that the properties show up in a grid in the property window.
    [TypeConverter(typeof(ExpandableObjectConverter))]
    // Use this attribute to change the name of BlockModelViewOptions displayed on the view properties window.
    [DisplayName("View Options")]
    public class BlockModelViewOptions : ViewOptionsBase
    {
        [Category("View Options")]
        [DisplayName("Rendering Methods")]
        public ObservableCollection<string> RenderingMethods
        {
            get => _renderingMethods;
            set
            {
                if (_renderingMethods != value)
                {
                    _renderingMethods = value;
                    RaisePropertyChanged("RenderingMethods");
                }
            }
        }

        public string RenderingMethod
        {
            get => _renderingMethod;
            set
            {
                if (_renderingMethod != value)
                {
                    _renderingMethod = value;
                    RaisePropertyChanged("RenderingMethod");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Point Size")]
        public float PointSize
        {
            get => _pointSize;
            set
            {
                if (!_pointSize.Equals(value))
                {
                    _pointSize = value;
                    RaisePropertyChanged("PointSize");
                }
            }
        }

        public bool ShowPointSizeSpinEdit
        {
            get => _showPointSizeSpinEdit;
            set
            {
                if (_showPointSizeSpinEdit != value)
                {
                    _showPointSizeSpinEdit = value;
                    RaisePropertyChanged("ShowPointSizeSpinEdit");
                }
            }
        }

        private ObservableCollection<string>? _renderingMethods;
        private string? _renderingMethod;

        // The point cloud entity size can be adjusted by modify its LineWeight.
        private float _pointSize = 3f;
        private bool _showPointSizeSpinEdit;
    }

    public abstract class BlockModelView : GeometryNodeView, IGenericViewOptionsProvider
    {
        
        // Block model geometry can be represented in different methods.
        public enum RenderingMethod
        {
            [Description("Faces as Mesh")]
            FACES_AS_MESH,

            [Description("Faces as Point Cloud")]
            FACES_AS_POINT_CLOUD,

            [Description("Centroid as Point Cloud")]
            CENTROID_AS_POINT_CLOUD
        }

        // Build block model geometry as a collection of entity where the block model is filtered by its material properties.
        // Block model geometry will be built in using a "builder" corresponding to the rendering method selected by user. 
        private bool BuildEntitiesFromBlockModel(BlockModel.BlockModelWithMaterial bm, RenderingMethod method, out IEnumerable<(string MatID, Entity Entity)>? ents)
        {
            ents = null;
            if (!GetMaterialDataToBlocks(bm, out var m2bs)                  // Get property data and corresponding material blocks in pair.
                || (bm?.Parameters is not BlockModel.BlockModelParameters parameters))
            {
                return false;
            }
            (string, Entity)[] mat_id_and_ent = new (string, Entity)[m2bs!.Count];
            var builder = GetEntityBuilder(method);
            var cad_project = CADContext!.CADProject as LORRAVIA.Project;
            // A missing global offset is treated as zero so the translation below is always
            // defined.
            Vector3D? offset = CADContext.CADProject!.GeomGraph.GlobalOffset ?? new Vector3D(0,0,0);
            var handler = cad_project!.LongActionHandler;

            handler.SetupLongAction("Creating geometry for each block model material", true);
            handler.DoLongAction((sender, args) =>
            {
                var object_lock = new object();
                int completed = 0;
                var bw = sender as RFCBackgroundWorker;
                // Each material group is built independently and writes only its own array slot,
                // so results keep the order of the material list without locking.
                Parallel.For(0, m2bs.Count, region =>
                {
                    var (material_data, block_list) = m2bs[region];
                    Entity? ent = builder.BuildEntityByProeprtyData((material_data, block_list), parameters);
                    // Entities are shifted by minus the global offset so they sit in the same
                    // local frame as the rest of the viewed geometry.
                    ent?.Translate(-offset.X, -offset.Y, -offset.Z);
                    mat_id_and_ent[region] = (material_data.ID, ent!);
                    // The counter and progress report share a lock because several workers finish
                    // concurrently; with 4 groups the reported values are 0, 25, 50, 75.
                    lock (object_lock)
                    {
                        bw?.ReportProgress((int)(completed++ * 100.0 / m2bs.Count));
                    }
                });
            });

            ents = mat_id_and_ent;
            // Success requires every material group to yield an entity; one failed builder makes
            // the whole build fail even though the partial array is still returned.
            return ents.All(ent => ent.Entity is not null);
        }

        // Return the proper builder according to the rendering method. Different builder has its own logic to build entity.
        private IEntityBuilder GetEntityBuilder(RenderingMethod method)
        {
            if(!sEntityBuildersDict.TryGetValue(method, out var builder))
            {
                throw new Exception("Undefined rendering method.");
            }
            return builder;
        }

        // Group material blocks by the their material property data. It's used to assign material color to block.
        private bool GetMaterialDataToBlocks(BlockModel.BlockModelWithMaterial? bm, out List<(PropertyData Material, List<BlockModel.MaterialBlock> Blocks)>? md2bs)
        {
            md2bs = null;
            // Returns false when the block model has no material-to-blocks map, so callers never
            // receive an empty list on this path.
            if(bm?.MaterialToBlocks is not EntityOperators.Map.KeyedList<string, BlockModel.MaterialBlock> m2bs)
            {
                return false;
            }
            // Obtain material property data with unique ID.
            var id2Material = _inquirer.InquryAllPropertyDataInUniqueID(CADContext!.CADProject!);

            md2bs = new(m2bs.Count);
            foreach (var material_blocks in m2bs)
            {
                // Blocks whose material ID has no matching property data are dropped and get no
                // entity or colour.
                if (id2Material.TryGetValue(material_blocks.Key, out var material_data))
                {
                    md2bs.Add((material_data, material_blocks.Value));
                }    
            }
            // An empty result counts as failure, so a model with no recognised materials builds
            // nothing.
            return md2bs!.Any();
        }

        // Override the default to take translucency into account.
        protected override void applyPropertyColour()
        {
            if (ViewedGeometryList == null || ViewedGeometryList.Count == 0)
            {
                return;
            }

            var id2Material = _inquirer.InquryAllPropertyDataInUniqueID(CADContext!.CADProject!);
            // Colours are matched by material ID, so this relies on the entities list having been
            // built from the same model as the viewed list.
            foreach (var (material_id, ent) in _entitiesOfMaterials!)
            {
                if (id2Material.TryGetValue(material_id, out var material_data) && material_data is not null)
                {
                    ent!.Color = getTranslucentColor(ColourManagement.ConvertColour(material_data.Colour), TRANSULUCENT_OPACITY);
                }
            }
            CADContext?.ViewportLayout.Invalidate();
        }
        
        // A block model can be represented in different rendering method.
        // When user selects a rendering method, we need to remove current geometry and rebuild new geometries by the selected rendering method.
        private void OnViewOptionPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "RenderingMethod")
            {
                System.Console.WriteLine("Rendering method is changed.");
                if (!GetRenderingMethodFromViewOptions(out var new_rendering_method))
                {
                    // An unrecognised description falls back to the mesh method and writes it
                    // back, keeping the options panel and the geometry in agreement.
                    ViewOptions.RenderingMethod = RenderingMethod.FACES_AS_MESH.GetDescription();
                    new_rendering_method = RenderingMethod.FACES_AS_MESH;
                }

                var node = GeometryNode as BlockModelNode;
                if (ViewedGeometryList?.Any() == true)
                {
                    CADContext!.ViewportLayout.Entities.RemoveRange(ViewedGeometryList);
                }
                if (!BuildEntitiesFromBlockModel(node!.BlockModel, new_rendering_method, out _entitiesOfMaterials))
                {
                    System.Windows.MessageBox.Show("Geometry entities creation failed.", "Error", System.Windows.MessageBoxButton.OK);
                    // On failure the viewed list is emptied so no stale entities from the previous
                    // method remain displayed.
                    ViewedGeometryList!.Clear();
                    CADContext?.ViewportLayout.Invalidate();
                    return;
                }
                ViewedGeometryList = _entitiesOfMaterials!.Select(e => e.Entity).ToList();
                // The point size control is shown only for point cloud methods; mesh entities get
                // colour instead, since point clouds carry their own colour array.
                ViewOptions.ShowPointSizeSpinEdit = sPointCloudRenderingMethods.Contains(ViewOptions.RenderingMethod);
                if (ViewOptions.ShowPointSizeSpinEdit)
                {
                    ResetPointCloudsPointSize();
                }
                else
                {
                    applyPropertyColour();
                }
            }
            else if(args.PropertyName == "PointSize")
            {
                ResetPointCloudsPointSize();
            }
        }

        protected bool GetRenderingMethodFromViewOptions(out RenderingMethod method) => sRenderingMethodDescriptionMapper.TryGetValue(ViewOptions.RenderingMethod!, out method);

        protected override void OnGeometryNodePropertyChanged(object? sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == TRANSPARENCY)
            {
                applyPropertyColour();
            }
            // Handle the event that the name is changed. It needs to update function name to corresponding name.
            else if(args.PropertyName == "Name")
            {
                ChangeStrengthFunctionName((GeometryNode as CADNode).Name);
            }
        }

        private void OnGeometryViewPropertyChanged(object? sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == TRANSPARENCY)
            {
                applyPropertyColour();
            }
        }

        protected void BuildGeometryEntities(BlockModelNode node, RenderingMethod method)
        {
            if (!BuildEntitiesFromBlockModel(node.BlockModel, method, out _entitiesOfMaterials))
            {
                return;
            }
            // Old entities are removed from the viewport before the list is replaced; if the
            // rebuild fails, the previous geometry is left untouched.
            if (ViewedGeometryList.Any())
            {
                CADContext!.ViewportLayout.Entities.RemoveRange(ViewedGeometryList);
            }
            ViewedGeometryList = _entitiesOfMaterials!.Select(e => e.Entity).ToList();

            applyPropertyColour();
        }

        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            if (GetEntities is not List<Entity>  ents)
            {
                return;
            }
            foreach (var ent in ents)
            {
                if (ent is null)
                    continue;
                var visibility = true;
                // Entities are matched back to their material by reference; an entity not found
                // yields a default tuple with a null ID.
                var material_name = _entitiesOfMaterials!.Where(e => e.Entity == ent).FirstOrDefault().MatID;
                bool contains = !string.IsNullOrEmpty(material_name) && MaterialVisibilityDict.TryGetValue(material_name, out visibility);
                // When hiding, everything is hidden; when showing, a material listed in the
                // visibility map uses its own flag and unlisted ones are shown.
                ent.Visible = (!b || !contains) ? b : visibility;
            }

            if (invalidateViewportLayout)
            {
                CADContext?.ViewportLayout?.InvalidateViewport();
            }
        }

        protected override void SelectionModel_IsHighlightedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            updateViewedEntityVisibility();
            CADContext!.ViewportLayout.Invalidate();
        }
        protected override void SelectionModel_IsSelectedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            updateViewedEntityVisibility();
            CADContext!.ViewportLayout.Invalidate();
        }

        private void ResetPointCloudsPointSize()
        {
            foreach (var ent in ViewedGeometryList)
            {
                if (ent is RFCFastPointCloud pc)
                {
                    // Point size is applied through LineWeight, which the point cloud entity uses
                    // as its rendered point size.
                    pc.LineWeight = ViewOptions.PointSize;
                }
                RefreshViewportLayout();
            }
        }
            
        private void RefreshViewportLayout(bool regenEntities = true)
        {
            if (regenEntities)
            {
                CADContext!.ViewportLayout.Entities.Regen();
            }
            CADContext!.ViewportLayout.Invalidate();
        }

        // There is not better general method to identify that a collection of entity is which of the block model's entities.
        // The collection may be rendered in different method or some of the entity may be selected and partially visible.
        public List<(string MatID, Entity Entity)>? GetEntitiesOfMaterials() => _entitiesOfMaterials?.ToList();
        
        protected override void GeometryModel_OffsetChangedEvent(object sender, ValueChangedEventArgs<Vector3D> args)
        {
            // When user changes the offset, geometry in the view must be translated accordingly.
            if (args.NewValue is not null && args.OldValue is not null)
            {
                // Moving from the old to the new offset shifts entities by old minus new; e.g. old
                // (10,0,0) to new (15,0,0) translates by (-5,0,0).
                var offset = args.OldValue - args.NewValue;
                foreach (var ent in ViewedGeometryList)
                {
                    ent.Translate(offset);
                    // Bounding boxes are refreshed after translation so picking and zoom extents
                    // match the moved geometry.
                    EyeshotExtensions.EntityExtension.UpdateBoundingBoxSafe(ent, null, false);
                }
                CADContext?.ViewportLayout.Invalidate();
            }
        }

        // Change underlined function name (in a BlockModelNode) when player changes the geometry node's name.
        protected abstract void ChangeStrengthFunctionName(string functionName);

        public BlockModelView(GeometryNode selected_geometry, CADProjectViewContext context, ILabelFactory labelFactory, IPropertyDataInquirer inquirer)
                             : base(selected_geometry, context, context, labelFactory, null)
        {
            _inquirer = inquirer;

            ViewOptions = new BlockModelViewOptions();
            ViewOptions.RenderingMethods = sRenderingMethods;
            // The first listed method, the mesh method, is the initial choice, and the handler is
            // attached before any later change is made.
            ViewOptions.RenderingMethod = sRenderingMethods.First();
            ViewOptions.ShowPointSizeSpinEdit = sPointCloudRenderingMethods.Contains(ViewOptions.RenderingMethod);
            ((PropertyChangedRaiser)ViewOptions).PropertyChanged += OnViewOptionPropertyChanged;

            // The rendering method can be restored by view options.
            var node = GeometryNode as BlockModelNode;
            // The fallback below sets the option after the handler is attached, so an unknown
            // method would also trigger a rebuild through that handler.
            if (!GetRenderingMethodFromViewOptions(out var rendering_method))
            {
                ViewOptions.RenderingMethod = RenderingMethod.FACES_AS_MESH.GetDescription();
                rendering_method = RenderingMethod.FACES_AS_MESH; 
            }
            
            // Build geometry panel by BlockModelNode
            BuildGeometryEntities(node!, rendering_method);

            ((PropertyChangedRaiser)Node).PropertyChangedExtended += OnGeometryNodePropertyChanged;
            PropertyChangedExtended += OnGeometryViewPropertyChanged;
        }

        public override void detach()
        {
            base.detach();
            // Entities are removed from the viewport and every handler is detached so a detached
            // view stops reacting to option and node changes.
            CADContext!.ViewportLayout.Entities.RemoveRange(GetEntities);
            CADContext.ViewportLayout.Invalidate();

            ((PropertyChangedRaiser)ViewOptions).PropertyChanged -= OnViewOptionPropertyChanged;
            ((PropertyChangedRaiser)Node).PropertyChangedExtended -= OnGeometryNodePropertyChanged;
            PropertyChangedExtended -= OnGeometryViewPropertyChanged;
        }

        /// <summary>
        /// Every enum value must have an entry here, or the builder lookup throws.
        /// </summary>
        private static readonly Dictionary<RenderingMethod, IEntityBuilder> sEntityBuildersDict = new Dictionary<RenderingMethod, IEntityBuilder>()
        {
            { RenderingMethod.FACES_AS_MESH, new BlockFacesAsMeshBuilder() },
            { RenderingMethod.FACES_AS_POINT_CLOUD, new BlockFacesAsPointCloudBuilder() },
            { RenderingMethod.CENTROID_AS_POINT_CLOUD, new BlockCentroidAsPointCloudBuilder() }
        };

        // Define all vailabe rendering methods. When player changes this property in view options panel, the block model will be rebuilt according to the new assigned method.
        private static ObservableCollection<string> sRenderingMethods = new ObservableCollection<string>() {
                                                                                RenderingMethod.FACES_AS_MESH.GetDescription(),
                                                                                RenderingMethod.FACES_AS_POINT_CLOUD.GetDescription(),
                                                                                RenderingMethod.CENTROID_AS_POINT_CLOUD.GetDescription()};
        /// <summary>
        /// Descriptions are the keys shown in the options panel; this map, the list and the point
        /// cloud set must use the same descriptions.
        /// </summary>
        private static Dictionary<string, RenderingMethod> sRenderingMethodDescriptionMapper = new()
        {
                { RenderingMethod.FACES_AS_MESH.GetDescription(), RenderingMethod.FACES_AS_MESH },
                { RenderingMethod.FACES_AS_POINT_CLOUD.GetDescription(), RenderingMethod.FACES_AS_POINT_CLOUD },
                { RenderingMethod.CENTROID_AS_POINT_CLOUD.GetDescription(), RenderingMethod.CENTROID_AS_POINT_CLOUD }
        };

        private static readonly HashSet<string> sPointCloudRenderingMethods = new()
        {
            RenderingMethod.FACES_AS_POINT_CLOUD.GetDescription(),
            RenderingMethod.CENTROID_AS_POINT_CLOUD.GetDescription()
        };

        private const RenderingMethod DEFAULT_RENDERING_METHOD = RenderingMethod.FACES_AS_MESH;
        private const int TRANSULUCENT_OPACITY = -1;
        public Dictionary<string, bool> MaterialVisibilityDict = new();
        private IEnumerable<(string MatID, Entity Entity)>? _entitiesOfMaterials;
        private readonly IPropertyDataInquirer _inquirer;
        public BlockModelViewOptions ViewOptions { get; private set; }
        public ViewOptionsBase ViewOptionsAsBase { get => ViewOptions; }
    }

    // This class provides building strategy that all blocks in a material block group is merged into a mesh by their faces data. 
    class BlockFacesAsMeshBuilder : IEntityBuilder
    {
        public Entity? BuildEntityByProeprtyData((PropertyData Material, List<BlockModel.MaterialBlock> Blocks) mat_and_blocks, BlockModel.BlockModelParameters parameters)
        {
            if (parameters is null)
            {
                return null;
            }

            var I = new Point3D(parameters.VectorI.i, parameters.VectorI.j, parameters.VectorI.k);
            var J = new Point3D(parameters.VectorJ.i, parameters.VectorJ.j, parameters.VectorJ.k);
            var K = new Point3D(parameters.VectorK.i, parameters.VectorK.j, parameters.VectorK.k);
            // A mesh is returned only when construction succeeds; otherwise the result is null and
            // the whole build for the view fails.
            Entity? mesh_entity = BlockUtility.ConstructMesh(mat_and_blocks.Blocks, I, J, K, out var mesh) ? mesh : null;
            if (mesh_entity is not null)
            {
                // Colour per entity lets the translucent material colour assigned later take
                // effect.
                mesh_entity.ColorMethod = colorMethodType.byEntity;
            }
            return mesh_entity;
        }
    }

    // This class provides building strategy that all blocks in a material block group merge all faces data into a point cloud. 
    class BlockFacesAsPointCloudBuilder : IEntityBuilder
    {
        public Entity? BuildEntityByProeprtyData((PropertyData Material, List<BlockModel.MaterialBlock> Blocks) mat_and_blocks, BlockModel.BlockModelParameters parameters)
        {
            if (parameters is null)
            {
                return null;
            }

            var I = new Point3D(parameters.VectorI.i, parameters.VectorI.j, parameters.VectorI.k);
            var J = new Point3D(parameters.VectorJ.i, parameters.VectorJ.j, parameters.VectorJ.k);
            var K = new Point3D(parameters.VectorK.i, parameters.VectorK.j, parameters.VectorK.k);
            // Points are taken only from boundary faces, so interior faces shared between blocks
            // add no points.
            if(!BlockUtility.GetPointsFromBoundaryFaces(mat_and_blocks.Blocks, I, J, K, out var pts))
            {
                return null;
            }
            return PointCloudBuildingUtility.BuildColouredPointCloud(pts, ColourManagement.ConvertColour(mat_and_blocks.Material.Colour));
        }
    }

    // This class provides building strategy that all blocks in a material block group merge their centroid data into a point cloud. The centroid is the center of mass of the region.
    class BlockCentroidAsPointCloudBuilder : IEntityBuilder
    {
        public Entity? BuildEntityByProeprtyData((PropertyData Material, List<BlockModel.MaterialBlock> Blocks) mat_and_blocks, BlockModel.BlockModelParameters parameters)
        {
            // Unlike the other builders, this one does not check the parameters, because centroids
            // need no axis vectors.
            return PointCloudBuildingUtility.BuildColouredPointCloud(mat_and_blocks.Blocks?.Select(b => b.Block.Centroid),
                                                                          ColourManagement.ConvertColour(mat_and_blocks.Material.Colour));
        }
    }

    static class PointCloudBuildingUtility
    {
        // Build a point cloud entity which can be added to an Eyeshot control which can be rendered without color error.
        // The method to build entity is based on the characteristic of the specific Eyeshot version.
        // The point cloud entity can be further colored by adding a color array or assigning its Color property with overloaded color method (by index).
        public static Entity? BuildColouredPointCloud(IEnumerable<Point3D>? pts, Color colour)
        {
            // The colour array repeats one RGB triple per point, so its length is three times the
            // point count, e.g. 4 points give 12 bytes.
            var color_array = Enumerable.Repeat(new byte[] { colour.R, colour.G, colour.B }, pts.Count()).SelectMany(c => c).ToArray();
            // Coordinates are flattened and narrowed to float, matching the three-values-per-point
            // layout of the colour array.
            return new RFCFastPointCloud(pts.Serialize().Select(d => (float)d).ToArray(), color_array)
            {
                LineWeightMethod = colorMethodType.byEntity,
                ColorArray = color_array
            };
        }
    }
    
    public class BlockModelViewCreateEventHandler : INodeCreatedHandleable, INodePropertyAssignmentChangedHandleable, IMaterialDefinitionChangedHandleable
    {
        public BlockModelViewCreateEventHandler(IBlockModelViewCreatable identifier, IFunctionInquirer inquirer)
        {
            _identifier = identifier;
            _inquirer = inquirer;
        }
        // Create a block model geometry node for new material (e.g., build a new block model node and corresponding view).
        // The node is created so that the new material can be added to the block model function and persist in the save file.
        public void HandleMaterialDefinitionChanged(ICAD3DProject proj, PropertyData newProp, PropertyData oldProp)
        {
            if(!_identifier.IsCreatableOnMaterialDefinitionChanged(proj, newProp, oldProp))
            {
                return;
            }
            CreateBlockModelNode(proj.GeomGraph, newProp);
        }

        // Create a block model geometry node for all new nodes which has a proper material assigned (e.g., build a new block model node and corresponding view).
        // The node is created so that the new material can be added to the block model function and persist in the save file.
        public void HandleNodesCreated(CAD3DGraph graph, IEnumerable<GeometryNode> nodes)
        {
            if(!_identifier.IsCreatableOnGeometryNodesCreated(graph.StagedProject, nodes, out var new_materials))
            {
                return;
            }
            foreach (var m in new_materials)
            {
                CreateBlockModelNode(graph, m);
            }
        }

        // Create a block model geometry node for material which is assigned by player (e.g., build a new block model node and corresponding view).
        // The node is created so that the new material can be added to the block model function and persist in the save file.
        public void HandlePropertyChanged(ICAD3DProject proj, GeometryNode target, PropertyData newProp, PropertyData oldProp)
        {
            if (!_identifier.IsCreatableOnPropertyAssignmentChanged(proj, newProp, oldProp))
            {
                return;
            }
            CreateBlockModelNode(proj.GeomGraph, newProp);
        }

        // Get the BlockModelNode from the underlined project, then use it to build a new geometry node for a new material. If geometry node is to be created for multiple material, block model node won't be created repeatedly.
        private void CreateBlockModelNode(CAD3DGraph graph, PropertyData prop)
        {
            // Without a block model material function in the project, no node is created.
            if (!_inquirer.InqueryMaterialFunction(graph.StagedProject, out var bmmfi))
            {
                return;
            }
            // The node is keyed by the function ID, so repeated material events reuse one block
            // model node instead of creating duplicates.
            if (!graph.hasNode(bmmfi.ID))
            {
                graph.CreateNewBlockModelNode(bmmfi);
            }
        }

        private readonly IBlockModelViewCreatable _identifier;
        private readonly IFunctionInquirer _inquirer;
    }
}
