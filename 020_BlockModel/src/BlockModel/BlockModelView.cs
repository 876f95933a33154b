/*
 * Abstract view of a BlockModelNode that draws the node's blocks as one Eyeshot entity per named
 * subset, held in _entitiesOfMaterials under the subset's key. The rendering method picked in
 * ViewOptions selects a shared builder from a static table. Entities are built in parallel inside
 * a long action, shifted by the project's global offset, swapped into the viewed geometry list and
 * coloured from the property data whose unique ID equals the key. Colour-change events of that
 * property data are unhooked before the dictionary is replaced and hooked again after, so each
 * event recolours one current entity. Subclasses supply the subsets and handle node renames, and
 * detach undoes every hookup made in the constructor.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;
using LORRAVIA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace BlockModel
{
    /// <summary>
    /// Represents a view on a <see cref="BlockModelNode" />.
    /// </summary>
    public abstract class BlockModelView : GeometryNodeView, IGenericViewOptionsProvider 
    {
        /// <summary>
        /// Looks up the project's property data by unique ID, for colouring and for colour-change
        /// subscriptions.
        /// </summary>
        private readonly IPropertyDataInquirer _inquirer;
        /// <summary>
        /// Replaced as a whole on every rebuild, and filled during construction by
        /// BuildGeometryEntities.
        /// </summary>
        private Dictionary<string, Entity> _entitiesOfMaterials;

        #region View Option Properties

        public BlockModelViewOptions ViewOptions { get;private set; }

        public ViewOptionsBase ViewOptionsAsBase { get { return ViewOptions; } }


        private const RenderingMethod DEFAULT_RENDERING_METHOD = RenderingMethod.FACES_AS_MESH;



        #endregion

        #region Constructor/Destructor/Finalizer
        /// <summary>
        /// The options must be ready before the build, because the rendering method is read back
        /// from them.
        /// </summary>
        public BlockModelView(GeometryNode selected_geometry, CADProjectViewContext context, ILabelFactory labelFactory, IPropertyDataInquirer inquirer)
            : base(selected_geometry, context, context, labelFactory, (devDept.Eyeshot.Entities.Entity)null, true)
        {
            _inquirer = inquirer;
            ViewOptions = new BlockModelViewOptions();
            ViewOptions.RenderingMethods = sRenderingMethods;
            ViewOptions.RenderingMethod = sRenderingMethods.First();
            // The point size spinner is shown only for the two point cloud methods.
            ViewOptions.ShowPointSizeSpinEdit = sPointCloudRenderingMethods.Contains(ViewOptions.RenderingMethod);
            // Subscribed after the initial values are set, so those assignments do not start a
            // rebuild.
            ViewOptions.PropertyChanged += OnViewOptionPropertyChanged;

            RenderingMethod method;
            // BuildGeometryEntities does not read this argument; it casts GeometryNode itself.
            BlockModelNode node = selected_geometry as BlockModelNode;

            //// Retreieve rendering method from options.
            if (!GetRenderingMethodFromViewOptions(out method))
            {
                // Fallback when the description has no mapping; the options handler is already
                // attached at this point.
                ViewOptions.RenderingMethod = RenderingMethod.FACES_AS_MESH.GetDescription();
                method = RenderingMethod.FACES_AS_MESH;
            }


            // Forwards this view's property changes to the context listener; detach removes it
            // again.
            base.PropertyChanged += base.CADContext.GeometryNodeViewPropertyChangedEventListener.OnPropertyChanged;



            // Builds, colours and checks the entities, and may show the external-intersection
            // warning while the view is still being constructed.
            BuildGeometryEntities(node, method);
            

            // ReSharper disable once VirtualMemberCallInConstructor
            base.Node.PropertyChangedExtended += OnGeometryNodePropertyChanged;
            this.PropertyChangedExtended += OnGeometryViewPropertyChanged;
        }

        /// <summary>
        /// Reverses the constructor by taking the entities out of the viewport and removing each
        /// handler it attached.
        /// </summary>
        public override void detach()
        {
            base.detach();

            // Remove entities from context.
            if (ViewedGeometryList != null)
            {
                RemoveViewedEntitiesFromViewport();
                ((devDept.Eyeshot.Environment)this.CADContext.ViewportLayout).Invalidate();
            }

            base.PropertyChanged -= base.CADContext.GeometryNodeViewPropertyChangedEventListener.OnPropertyChanged;

            ViewOptions.PropertyChanged -= OnViewOptionPropertyChanged;

            base.Node.PropertyChangedExtended -= OnGeometryNodePropertyChanged;
            this.PropertyChangedExtended -= OnGeometryViewPropertyChanged;

            // Stops the property data of the current materials from calling into this detached
            // view.
            DetachPropertyDataPropertyChangedEvent();
        }
        #endregion

        #region ViewedGeometryList's Entity Creation
        /// <summary>
        /// Builds one entity per (key, subset) pair with the builder for method and stores them as
        /// the new _entitiesOfMaterials. It leaves ViewedGeometryList alone, so callers swap the
        /// entities in afterwards. It returns true, and a method with no builder throws from
        /// GetEntityBuilder.
        /// </summary>
        protected bool BuildEntitiesFromBlockModel(IBlockModelQuery allBlocks, IEnumerable<(string, IIndexableBlockModelQuery)> stringIndexable, IBlockModelCoordinateSystemNamedWithNamedBlockPositions coords, RenderingMethod method)
        {
            // Entities move by minus the global offset, e.g. offset (1000, 2000, 0) moves a block
            // at (1005, 2003, 10) to (5, 3, 10); a missing offset gives no shift.
            Vector3D offset = (Vector3D)(this.CADContext.CADProject.GeomGraph.GlobalOffset ?? new Vector3D(0, 0, 0));
            var entsDict = new Dictionary<string, Entity>();
            // Fetched before the long action, so an unknown method throws before any work starts.
            var builder=GetEntityBuilder(method);
            ILongActionHandler lah = (this.CADContext.CADProject as Project).LongActionHandler;
            lah.SetupLongAction("Creating geometry for each block model material", true);
            lah.DoLongAction((sender, args) =>
            {
                object lockObject = new object();
                // One task per subset; the same builder instance serves every task at once.
                Parallel.ForEach(stringIndexable, map =>
                {
                    Entity e= builder.BuildEntityByProeprtyData(allBlocks, map, coords);
                    e.Translate(-offset.X, -offset.Y, -offset.Z);
                    // Dictionary is not thread safe, so inserts are serialised; a repeated key
                    // makes Add throw.
                    lock (lockObject)
                    {
                        entsDict.Add(map.Item1, e);
                    }
                });
            });


            // Detaching from the old materials before the swap and attaching to the new ones after
            // keeps colour events tied to the entities now stored.
            DetachPropertyDataPropertyChangedEvent();
            this._entitiesOfMaterials = entsDict;
            AttachPropertyDataPropertyChangedEvent();


            return true;
        }

        /// <summary>
        /// Each of the three enum values has an entry in sEntityBuildersDict.
        /// </summary>
        private IEntityBuilder GetEntityBuilder(RenderingMethod method)
        {
            if (!sEntityBuildersDict.TryGetValue(method, out IEntityBuilder builder))
            {
                throw new Exception("Undefined rendering method.");
            }

            return builder;
        }

        /// <summary>
        /// Pairs each material key of bm with its property data and skips keys the inquirer does
        /// not know. It returns false when bm or its map is null, leaving md2bs null, or when
        /// nothing matched, leaving md2bs empty.
        /// </summary>
        private bool GetMaterialDataToBlocks( BlockModelWithMaterial bm, out List<(LORRAVIA.PropertyData, List<MaterialBlock>)> md2bs)
        {
            md2bs = null;
            var mb = bm?.MaterialToBlocks;

            if (mb == null) return false;
            var props = this._inquirer.InquryAllPropertyDataInUniqueID(CADContext.CADProject);
            md2bs = new List<(LORRAVIA.PropertyData, List<MaterialBlock>)>(mb.Count);
            foreach (var kvp in mb)
            {
                if (props.TryGetValue(kvp.Key, out LORRAVIA.PropertyData pd))
                {
                    md2bs.Add((pd, kvp.Value));
                }
            }

            return md2bs.Any();
        }

        /// <summary>
        /// Takes the entities of the current ViewedGeometryList out of the viewport; callers check
        /// the list first.
        /// </summary>
        private void RemoveViewedEntitiesFromViewport()
        {
            ((IList<Entity>)((devDept.Eyeshot.Environment)this.CADContext.ViewportLayout).Entities).RemoveRange(this.ViewedGeometryList.Select<GeometryComponentViewModel, Entity>((Func<GeometryComponentViewModel, Entity>)(c => c?.Entity)).WhereInstanced<Entity>());
        }
        #endregion

        #region Coloring
        /// <summary>
        /// Recolours each material entity from its property data colour through
        /// getTranslucentColor. Materials with missing or null property data keep their current
        /// colour, and nothing happens while no entities are viewed.
        /// </summary>
        protected override void applyPropertyColour()
        {
            if (ViewedGeometryList == null || ViewedGeometryList.Count == 0)
            {
                return;
            }


            var props = this._inquirer.InquryAllPropertyDataInUniqueID(CADContext.CADProject);
            foreach (var kvp in this._entitiesOfMaterials)
            {
                if (props.TryGetValue(kvp.Key, out LORRAVIA.PropertyData pd))
                {
                    if (pd == null) continue;

                    kvp.Value.Color = this.getTranslucentColor(LORRAVIA.ColourManagement.ConvertColour(pd.Colour), opacity: TRANSULUCENT_OPACITY);
                }
            }

            CADContext?.ViewportLayout.Invalidate();
        }
        private const int TRANSULUCENT_OPACITY = -1;
        #endregion

        #region Change Rendering Methods
        /// <summary>
        /// One shared builder per rendering method, called from the parallel loop in
        /// BuildEntitiesFromBlockModel.
        /// </summary>
        private static readonly Dictionary<RenderingMethod, IEntityBuilder> sEntityBuildersDict = new Dictionary<RenderingMethod, IEntityBuilder>()
        {
            {RenderingMethod.FACES_AS_MESH, new BlockFacesAsMeshBuilder() }
            , {RenderingMethod.FACES_AS_POINT_CLOUD, new BlockFacesAsPointCloudBuilder() }
            , {RenderingMethod.CENTROID_AS_POINT_CLOUD, new BlockCentroidAsPointCloudBuilder() }
        };
        /// <summary>
        /// The Description strings are the option texts and the keys of the lookup tables below, so
        /// they must stay distinct.
        /// </summary>
        public enum RenderingMethod {
            [System.ComponentModel.Description("Faces as Mesh")]
            FACES_AS_MESH, 
            [System.ComponentModel.Description("Faces as Point Cloud")]
            FACES_AS_POINT_CLOUD, 
            [System.ComponentModel.Description("Centroid as Point Cloud")]
            CENTROID_AS_POINT_CLOUD, 
        }

        /// <summary>
        /// Choices offered in the options; the constructor takes the first one as the initial
        /// method.
        /// </summary>
        static ObservableCollection<string> sRenderingMethods = new ObservableCollection<string>()
        {
            RenderingMethod.FACES_AS_MESH.GetDescription()
            , RenderingMethod.FACES_AS_POINT_CLOUD.GetDescription()
            , RenderingMethod.CENTROID_AS_POINT_CLOUD.GetDescription(),
        };

        /// <summary>
        /// Maps a chosen description back to its enum value; a description missing here makes the
        /// caller fall back to FACES_AS_MESH.
        /// </summary>
        static Dictionary<string, RenderingMethod> sRenderingMethodDescriptionMapper = new Dictionary<string, RenderingMethod>()
        {
              {RenderingMethod.FACES_AS_MESH.GetDescription(), RenderingMethod.FACES_AS_MESH }
            , {RenderingMethod.FACES_AS_POINT_CLOUD.GetDescription(), RenderingMethod.FACES_AS_POINT_CLOUD }
            , {RenderingMethod.CENTROID_AS_POINT_CLOUD.GetDescription(), RenderingMethod.CENTROID_AS_POINT_CLOUD }
        };
        /// <summary>
        /// Descriptions of the methods that yield point clouds, which show the point size spinner
        /// and take a point size.
        /// </summary>
        private static readonly HashSet<string> sPointCloudRenderingMethods = new HashSet<string>()
        {
            RenderingMethod.FACES_AS_POINT_CLOUD.GetDescription()
            , RenderingMethod.CENTROID_AS_POINT_CLOUD.GetDescription(),
        };
        /// <summary>
        /// Only rendering method and point size changes are handled; other option changes are
        /// ignored.
        /// </summary>
        private void OnViewOptionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(BlockModelViewOptions.RenderingMethod):
                    RenderingMethodChanged();
                    break;
                case nameof(BlockModelViewOptions.PointSize):
                    ResetPointCloudsPointSize();
                    break;
            }
        }
        /// <summary>
        /// Rebuilds every entity for the new method and swaps them into the viewed list. It then
        /// sets the point size for point clouds or recolours for the mesh method.
        /// </summary>
        private void RenderingMethodChanged()
        {
            Console.WriteLine("Rendering method is changed.");

            //// Retreive rendering method from options.
            if (!GetRenderingMethodFromViewOptions(out RenderingMethod method))
            {
                ViewOptions.RenderingMethod = RenderingMethod.FACES_AS_MESH.GetDescription();
                method = RenderingMethod.FACES_AS_MESH;
            }

            
            var node=this.GeometryNode as  BlockModelNode;
            var stringIndexable = GetStringIndexable();
            if (!BuildEntitiesFromBlockModel(node.bmNew, stringIndexable, node.bmNew.Coordinates, method))
            {
                MessageBox.Show("Geometry entities creation failed.", "Error", MessageBoxButton.OK);
                clearViewedGeometryList();
                return;
            }

            // The old entities leave the viewport before the list is pointed at the new ones.
            if (ViewedGeometryList != null && ViewedGeometryList.Any())
            {
                RemoveViewedEntitiesFromViewport();
            }

            this.setViewedGeometryEntityList(this._entitiesOfMaterials.Values);

            // Recomputed because the spinner depends on the newly chosen method.
            ViewOptions.ShowPointSizeSpinEdit = sPointCloudRenderingMethods.Contains(ViewOptions.RenderingMethod);

            if (ViewOptions.ShowPointSizeSpinEdit)
            {
                ResetPointCloudsPointSize();
            }
            else
            {
                this.applyPropertyColour();
            }
        }
        /// <summary>
        /// Fails for any option text that is not one of the three descriptions.
        /// </summary>
        protected bool GetRenderingMethodFromViewOptions(out RenderingMethod method)
            => sRenderingMethodDescriptionMapper.TryGetValue(ViewOptions.RenderingMethod, out method);
        /// <summary>
        /// Supplies the (key, subset) pairs to draw; each key becomes a dictionary key and is
        /// looked up as a property data unique ID.
        /// </summary>
        protected abstract IEnumerable<(string, IIndexableBlockModelQuery)> GetStringIndexable();

        /// <summary>
        /// Called with the node's new name whenever the node is renamed.
        /// </summary>
        protected abstract void ChangeStrengthFunctionName(string functionName);

        #endregion

        #region Event Handling

        protected override void OnGeometryNodePropertyChanged( object sender, PropertyChangedExtendedEventArgs args)
        { 
            // A transparency change recolours every entity; a rename is passed on to the subclass.
            if (args.PropertyName == TRANSPARENCY)
            {
                this.applyPropertyColour();
                return;
            }

            if (args.PropertyName == nameof(Node.Name))
            {
                ChangeStrengthFunctionName(this.GeometryNode.Name);
            }

        }

        private void OnGeometryViewPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Transparency set on the view itself also recolours every entity.
            if (args.PropertyName == TRANSPARENCY)
            {
                this.applyPropertyColour();
            }
        }

        /// <summary>
        /// Initial build path: unlike RenderingMethodChanged it always recolours, announces the new
        /// list and runs the external-intersection check.
        /// </summary>
        protected void BuildGeometryEntities(BlockModelNode node, RenderingMethod method)
        {
            BlockModelNode modelAsNode= this.GeometryNode as BlockModelNode;
            var stringIndexable = GetStringIndexable();
            if (!BuildEntitiesFromBlockModel(modelAsNode.bmNew, stringIndexable, modelAsNode.bmNew.Coordinates, method))
            {  
                return;
            }

            if (ViewedGeometryList.Any())
            {
                RemoveViewedEntitiesFromViewport();
            }

            this.setViewedGeometryEntityList(this._entitiesOfMaterials.Values);

            //Coloring to new entities
            this.applyPropertyColour();
            OnRaiseViewedGeometryListPropertyChanged();

            this.CheckAndWarnExternalIntersection();
        }

        public void CheckAndWarnExternalIntersection()
        {
            // The warning is modal and appears on every call that finds no overlap.
            if (!DoesBlockModelIntersectExternal())
            {
                MessageBox.Show("Warning: Block Model geometry does not intersect with the external. As a result it will not be projected on the external and will not be used in the engine computation.");
            }

        }

        /// <summary>
        /// Axis-aligned box overlap test between the union of all entity boxes and the external
        /// shell's box. Boxes that only touch still count as overlapping: with model X in [0, 10]
        /// and external X in [10, 20], 10 &gt;= 0 and 10 &lt;= 10 both hold.
        /// </summary>
        public bool DoesBlockModelIntersectExternal()
        {
            this.CADContext.CAD3DProject.GeomGraph.BoundingBoxOfExternalShell(out Point3D ext_bmin, out Point3D ext_bmax);

            // If no entity has a box, both corners stay at the origin, so the test checks whether
            // the external box contains the origin.
            Point3D bmModel_bmin = new Point3D(), bmModel_bmax = bmModel_bmin;
            bool isFirstBox = true;
            foreach (var entity in _entitiesOfMaterials.Values)
            {
                // A box is computed on demand, and entities still without one are left out.
                if (entity.BoxMin == null || entity.BoxMax == null) { entity.UpdateBoundingBox((TraversalParams)null); }
                if (entity.BoxMin == null || entity.BoxMax == null) { continue; }
                if (isFirstBox)
                {
                    isFirstBox = false;
                    // The first usable box seeds both corners before the running minimum and
                    // maximum.
                    bmModel_bmin = new Point3D(entity.BoxMin.X, entity.BoxMin.Y, entity.BoxMin.Z);
                    bmModel_bmax = new Point3D(entity.BoxMax.X, entity.BoxMax.Y, entity.BoxMax.Z);
                }
                bmModel_bmin.X = bmModel_bmin.X < entity.BoxMin.X ? bmModel_bmin.X : entity.BoxMin.X;
                bmModel_bmin.Y = bmModel_bmin.Y < entity.BoxMin.Y ? bmModel_bmin.Y : entity.BoxMin.Y;
                bmModel_bmin.Z = bmModel_bmin.Z < entity.BoxMin.Z ? bmModel_bmin.Z : entity.BoxMin.Z;
                
                bmModel_bmax.X = bmModel_bmax.X > entity.BoxMax.X ? bmModel_bmax.X : entity.BoxMax.X;
                bmModel_bmax.Y = bmModel_bmax.Y > entity.BoxMax.Y ? bmModel_bmax.Y : entity.BoxMax.Y;
                bmModel_bmax.Z = bmModel_bmax.Z > entity.BoxMax.Z ? bmModel_bmax.Z : entity.BoxMax.Z;
            }

            return (ext_bmax.X >= bmModel_bmin.X && ext_bmin.X <= bmModel_bmax.X) &&
                (ext_bmax.Y >= bmModel_bmin.Y && ext_bmin.Y <= bmModel_bmax.Y) &&
                (ext_bmax.Z >= bmModel_bmin.Z && ext_bmin.Z <= bmModel_bmax.Z);
        }

        public void OnRaiseViewedGeometryListPropertyChanged()
        {
            this.RaisePropertyChanged(nameof(BlockModelView.ViewedGeometryList), this);
        }

        /// <summary>
        /// Per-material visibility keyed like _entitiesOfMaterials; materials without an entry
        /// follow the overall flag.
        /// </summary>
        public Dictionary<string, bool> MaterialVisibilityDict = new Dictionary<string, bool>();

        /// <summary>
        /// When b is true and the material has an entry, the entry decides; otherwise b decides,
        /// and the component must also be explicitly visible. E.g. b true with entry false hides
        /// the entity, and b false hides it whatever the entry says.
        /// </summary>
        protected override void updateViewedEntityVisibilityAll(bool b, bool invalidateViewportLayout = true)
        {
            if (ViewedGeometryList == null) { return; }

            foreach (var entity in ViewedGeometryList)
            {
                if (entity?.Entity != null)
                {
                    var visibility = true;
                    // Reverse lookup by entity reference, linear in the number of materials; with
                    // no match the key is null, so the entity follows b.
                    var materialName = _entitiesOfMaterials.Where(e => e.Value == entity.Entity).FirstOrDefault().Key;
                    var isMatVisible = !string.IsNullOrEmpty(materialName) && this.MaterialVisibilityDict.TryGetValue(materialName, out visibility);

                    entity.Entity.Visible = ((b && isMatVisible) ? visibility : b) && entity.IsExplicitlyVisible;
                }
            }

            if (invalidateViewportLayout)
            {
                this.CADContext?.ViewportLayout?.InvalidateViewport();
            }
        }

        protected override void SelectionModel_IsHighlightedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            // updates all entities of this geometry.
            this.updateViewedEntityVisibility();
            ((devDept.Eyeshot.Environment)this.CADContext.ViewportLayout).Invalidate();
        }

        protected override void SelectionModel_IsSelectedChangedEvent(object sender, ValueChangedEventArgs<bool> args)
        {
            // Components are deselected only when the selection is cleared; visibility is
            // refreshed either way.
            if (args.NewValue == false)
            {
                this.deselectComponents();
            }

            this.updateViewedEntityVisibility();
            ((devDept.Eyeshot.Environment)this.CADContext.ViewportLayout).Invalidate();
        }


        /// <summary>
        /// The point size is applied as LineWeight to each point cloud entity, and the viewport is
        /// regenerated so it takes effect.
        /// </summary>
        private void ResetPointCloudsPointSize()
        {
            foreach (var geometryComponentViewModel in this.ViewedGeometryList)
            {
                if ((geometryComponentViewModel?.Entity as RFCFastPointCloud) is RFCFastPointCloud pc)
                {
                    pc.LineWeight = this.ViewOptions.PointSize;
                }

                this.RefreshViewportLayout();
            }
        }

        private void RefreshViewportLayout(bool regenEntities = true)
        {
            if (regenEntities)
            {
                this.CADContext.ViewportLayout.Entities.Regen();
            }

            this.CADContext.ViewportLayout.Invalidate();
        }

        /// <summary>
        /// Lazily pairs each key with its entity from the dictionary that is current at the time of
        /// the call.
        /// </summary>
        public IEnumerable<(string ,Entity)> GetEntitiesOfMaterials()
        {
            return this._entitiesOfMaterials.Select(x => (x.Key, x.Value));
        }

        /// <summary>
        /// Moves the entities by old minus new offset, matching the minus-offset shift applied at
        /// build time. E.g. an offset going from 100 to 150 moves every entity by -50.
        /// </summary>
        protected override void GeometryModel_OffsetChangedEvent(object sender, ValueChangedEventArgs<Vector3D> args)
        {
            if (args.NewValue != null && args.OldValue != null)
            {
                Vector3D offset = args.OldValue - args.NewValue;

                foreach (var entity in ViewedGeometryList)
                {
                    if (entity?.Entity != null)
                    {
                        entity.Entity.Translate(offset);
                        // The box is refreshed so the intersection check sees the moved entity.
                        entity.Entity.UpdateBoundingBoxSafe();
                    }
                }

                this.CADContext?.ViewportLayout.Invalidate();
            }
        }
        #endregion

        #region Property Data Changed Event
        /// <summary>
        /// Unhooks only the property data found for the current keys, and does nothing while no
        /// entities exist.
        /// </summary>
        private void DetachPropertyDataPropertyChangedEvent()
        {
            if (this._entitiesOfMaterials == null || !this._entitiesOfMaterials.Any())
            {
                return;
            }

            var props = this._inquirer.InquryAllPropertyDataInUniqueID(CADContext.CADProject);
            foreach (var kvp in this._entitiesOfMaterials)
            {
                if (props.TryGetValue(kvp.Key, out PropertyData pd))
                {
                    if (pd == null) continue;
                    pd.PropertyChanged -= this.OnHandlePropertyDataPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Hooks the same set that DetachPropertyDataPropertyChangedEvent unhooks, so the two calls
        /// stay balanced around a dictionary swap.
        /// </summary>
        private void AttachPropertyDataPropertyChangedEvent()
        {
            if (this._entitiesOfMaterials == null || !this._entitiesOfMaterials.Any())
            {
                return;
            }

            var props = this._inquirer.InquryAllPropertyDataInUniqueID(CADContext.CADProject);
            foreach (var kvp in this._entitiesOfMaterials)
            {
                if (props.TryGetValue(kvp.Key, out PropertyData pd))
                {
                    if (pd == null) continue;
                    pd.PropertyChanged += this.OnHandlePropertyDataPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only Colour changes matter: the entity for that property data is recoloured and a
        /// ViewedGeometryList change is raised.
        /// </summary>
        private void OnHandlePropertyDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (sender is PropertyData pd && args.PropertyName == nameof(PropertyData.Colour))
            {
                this.OnChangeMeshColorByProperty(pd);
                this.RaisePropertyChanged(nameof(this.ViewedGeometryList));
            }
        }

        /// <summary>
        /// Matches by prop.ID, the same unique ID used as the dictionary key, so property data
        /// without an entity is ignored.
        /// </summary>
        private void OnChangeMeshColorByProperty(PropertyData prop)
        {
            if (_entitiesOfMaterials.TryGetValue(prop.ID, out Entity entity))
            {
                entity.Color = this.getTranslucentColor(LORRAVIA.ColourManagement.ConvertColour(prop.Colour), opacity: TRANSULUCENT_OPACITY);

                CADContext?.ViewportLayout.Invalidate();
            }
        }
        #endregion
    }
}
