using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA.StageFactors;
using System.Collections.Specialized;
using EyeshotExtensions;

namespace LORRAVIA
{
    /// <summary>
    /// Underlying graph node for solid, point cloud, and surface mesh geometries in the CAD scene. Manipulative node operations in the model operate on this class.
    /// </summary>
    public abstract partial class GeometryNode : CAD3DNode
        , IViewIndependentEntityWrapper
        , ISelectableEntityModel
        , ISelectableModel
        , IEntityContainer
        , IProxy<ISelectableModel>
        , IGeometryModel
        , IEquatable<IViewIndependentEntityWrapper>
        , IGraphGeometryNode
        , IGeomProperty
        , IAreaProperty
        , IVolumeProperty
        , IExtentProperty
        , IVisibilityOverrideSource
    {
        public delegate void IsImplicitlyLoadedChangedEventHandler(GeometryNode sender);
        public event IsImplicitlyLoadedChangedEventHandler IsImplicitlyLoadedChanged;

        /// <summary>
        /// Returns whether this <see cref="GeometryNode"/> is implicitly loaded.
        /// Conditions: 
        /// - If this is the pour geometry in a <see cref="PourOperationNode"/> and any of its input geometries are not hidden from tree
        /// - If this geometry is an input to an operation and is not hidden from tree
        /// </summary>
        public bool IsImplicitlyLoaded
        {
            get
            {
                // The getter has a side effect: it refreshes the cached flag and raises
                // IsImplicitlyLoadedChanged only when the graph's answer differs from the last
                // value read.
                bool shouldBeLoaded = GeomGraph.is_node_immediately_required(this);
                if (shouldBeLoaded == _is_implicitly_loaded)
                    return shouldBeLoaded;
                _is_implicitly_loaded = shouldBeLoaded;
                IsImplicitlyLoadedChanged?.Invoke(this);
                return shouldBeLoaded;
            }
        }

        private bool _is_implicitly_loaded = false;

        private bool _force_load_into_memory = false;

        public bool hide_from_visibility_tree;

        /// <summary>
        /// Used to indicate whether a non-geometry dependent node like Image Loader node is
        /// forced to be loaded in the 3D graph
        /// </summary>
        public bool ForceLoadIntoMemory
        {
            get { return _force_load_into_memory; }
            set
            {
                if (_force_load_into_memory == value) return;
                _force_load_into_memory = value;
                RaisePropertyChanged(nameof(ForceLoadIntoMemory));
            }
        }

        /// <summary>
        /// Dictionary used to associate a node texture on a per stage basis
        /// </summary>
        protected ReferencedStageDictionary<string> _nodeTextures;

        /// <summary>
        /// Dictionary used to associate a node texture on a per stage basis
        /// </summary>
        protected ReferencedStageDictionary<List<TextureInfo>> _appliedImageTextures;

        /// <summary>
        /// The offset of the graph when this node was disconnected.
        /// This is important, for example, in the case of <see cref="GeometryNode"/>s that wraps
        /// an <see cref="EntityOperators.Map.ExplicitUDE"/>, as the <see cref="OriginalEntity"/> is dependent on the
        /// <see cref="CAD3DGraph.GlobalOffset"/>
        /// </summary>
        private Vector3D _globalOffsetWhenDisconnected = null;

        /// <summary>
        /// Subentity list attached to node
        /// </summary>
        protected SubEntityList _subentity;

        /// <summary>
        /// List for maintaining sub entities
        /// </summary>
        protected List<Entity> _cleanEntities;

        /// <summary>
        /// Flag indicating whether the geometry is a point, polyline, surface or solid
        /// </summary>
        public EntityLevel EntityLevel { get { return _entityLevel; } private set { if (_entityLevel != value) { _entityLevel = value; } } }

        private EntityLevel _entityLevel;

        /// <summary>
        /// Flag indicates whether the surface is planar or not. Closed surface ignores such thing by default.
        /// </summary>
        private bool? _isOpenSurfacePlanar;

        /// <summary>
        /// Applied properties
        /// </summary>
        protected StageDictionary<PropertyData> _appliedProperties;

        /// <summary>
        /// Geometry node that defines the texture associated with this node
        /// </summary>
        public const string NODE_TEXTURE = "NodeTexture";

        /// <summary>
        /// Applied image texture
        /// </summary>
        public const string APPLIED_IMAGE_TEXTURE = "AppliedImageTexture";

        /// <summary>
        /// This geometry node's applied properties
        /// </summary>
        public const string APPLIED_PROPERTIES = "AppliedProperties";

        public GeometryNode(string uid, string name, Entity clean, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater)
            : this(uid, name, clean, (LabelModel)null, graph, requiresSubEntities, initializeLater) { }

        /// <summary>
        /// Constructor for a geometry node
        /// </summary>
        /// <param name="uid">Unique id of the geometry node</param>
        /// <param name="name">Label name the node will show in tree view</param>
        /// <param name="origEnt">Unmodified model space entity</param>
        /// <param name="cleanEnt">Model space entity where the global domain offset's been removed</param>
        /// <param name="graph">Graph to which the node belongs</param>
        /// <param name="requiresSubEntities">Should the node support graph edges</param>
        /// <param name="initializeLater">Should the initialization of this node be delayed</param>
        public GeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater = false)
            : this(uid, name, origEnt, cleanEnt, null, graph, requiresSubEntities, initializeLater) { }

        /// <summary>
        /// Constructor for a geometry node with a label; the clean entity is taken from origEnt
        /// (with the global domain offset removed) when cleanEnt is null.
        /// </summary>
        public GeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : this(uid, name, getCleanEntityListFromOriginalOrClean(origEnt, cleanEnt, graph), label != null ? new List<LabelModel>() { label } : null, graph, requiresSubEntities, initializeLater, components, udes) { }

        /// <summary>
        /// Instanced to NaN volume. See ApproximateVolume().
        /// </summary>
        protected double _volume = Double.NaN;

        /// <summary>
        /// The type of entity represented by this node, updated on any entity change
        /// </summary>
        private string _entityType = ENTITY_TYPE_NONE;

        private readonly List<LabelModel> _labels = new List<LabelModel>();

        public const string ENTITY_TYPE_NONE = "N/A";
        private const string ENTITY_TYPE_VERTEX = "Vertex";
        private const string ENTITY_TYPE_POLYLINE = "Polyline";
        private const string ENTITY_TYPE_SURFACE = "Surface";
        private const string ENTITY_TYPE_VOLUME = "Volume";
        public const string ENTITY_TYPE_MIXED = "Mixed";

        /// <summary>
        /// Constructor for a geometry node
        /// </summary>
        /// <param name="uid">Unique id of the geometry node</param>
        /// <param name="name">Label name the node will show in tree view</param>
        /// <param name="clean">Model space entity where the global domain offset's been removed</param>
        /// <param name="label">Label associated with this node</param>
        /// <param name="graph">Graph to which the node belongs</param>
        /// <param name="requiresSubEntities">Should the node support graph edges</param>
        public GeometryNode(string uid, string name, Entity clean, LabelModel label, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : base(uid, name, graph)
        {
            // Appends to the type name set by the base constructor, so subclasses that append
            // further build on "…Geom".
            NodeType += "Geom";
            _appliedProperties = new StageDictionary<PropertyData>(graph.StagedProject, graph.GetDefaultProperty(this));

            if (label != null)
                Labels.Add(label);

            // The entity is cloned on construction, so the caller's entity is never stored
            // directly or given this node as its EntityData.
            setCleanEntity(clean, true);
            // This is to fix the issue where non-BODY entities (e.g. point clouds) with entMat material name
            // would wrongly be assigned to the unintended material that is also named entMat. Typically this
            // material is useful when retrieiving entities created in V8i or V10.1
            PatchMaterialName();
            EntityLevel = EntityLevel.ENTITY;

            // Subscribes to graph offset changes so the clean entities follow every later shift of
            // the global origin.
            addKeyedEventHandler(OnGraphGlobalOffsetChanged);

            if (requiresSubEntities)
                Sub = new SubEntityList(this, initializeLater, components: components, udes: udes);

            // Textures start with no value for any stage; the stages come from _stagedProject,
            // which is set up by the base constructor.
            this._nodeTextures = new ReferencedStageDictionary<String>(_stagedProject, null);
            this._appliedImageTextures = new ReferencedStageDictionary<List<TextureInfo>>(_stagedProject, null);
        }

        /// <summary>
        /// Constructor for a geometry node with multiple clean entities
        /// </summary>
        /// <param name="uid">Unique id of the geometry node</param>
        /// <param name="name">Label name the node will show in tree view</param>
        /// <param name="cleans">Model space entities where the global domain offset's been removed</param>
        /// <param name="labels">Labels associated with this node</param>
        /// <param name="graph">Graph to which the node belongs</param>
        /// <param name="requiresSubEntities">Should the node support graph edges</param>
        public GeometryNode(string uid, string name, IEnumerable<Entity> cleans, IEnumerable<LabelModel> labels, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : base(uid, name, graph)
        {
            NodeType += "Geom";
            _appliedProperties = new StageDictionary<PropertyData>(graph.StagedProject, graph.GetDefaultProperty(this));

            if (labels != null)
                Labels.AddRange(labels);

            // Unlike the single-entity constructor, all given entities are cloned and stored in
            // order, and a Reset notification is raised.
            setCleanEntityList(cleans, true);
            // This is to fix the issue where non-BODY entities (e.g. point clouds) with entMat material name
            // would wrongly be assigned to the unintended material that is also named entMat. Typically this
            // material is useful when retrieiving entities created in V8i or V10.1
            PatchMaterialName();
            EntityLevel = EntityLevel.ENTITY;

            addKeyedEventHandler(OnGraphGlobalOffsetChanged);

            if (requiresSubEntities)
                Sub = new SubEntityList(this, initializeLater, components: components, udes: udes);

            this._nodeTextures = new ReferencedStageDictionary<string>(_stagedProject, null);
            this._appliedImageTextures = new ReferencedStageDictionary<List<TextureInfo>>(_stagedProject, null);
        }

        /// <summary>
        /// Dictionary used to associate a node texture on a per stage basis
        /// </summary>
        public ReferencedStageDictionary<String> NodeTextures { get { return _nodeTextures; } }

        /// <summary>
        /// Dictionary used to associate a node texture on a per stage basis
        /// </summary>
        public ReferencedStageDictionary<List<TextureInfo>> AppliedImageTextures { get { return _appliedImageTextures; } }

        public override void DisconnectListeners()
        {
            // The offset is captured before listeners are removed, so that a change made while
            // disconnected can still be applied on reconnect.
            _globalOffsetWhenDisconnected = GeomGraph?.GlobalOffset;
            base.DisconnectListeners();
            rmvKeyedEventHandler(OnGraphGlobalOffsetChanged);
        }

        public override void ReconnectListeners()
        {
            // Read before base.ReconnectListeners and before the field is cleared, because the
            // saved offset is needed afterwards to catch up the clean entities.
            var oldOffset = _globalOffsetWhenDisconnected;
            base.ReconnectListeners();
            _globalOffsetWhenDisconnected = null;

            // Any offset change missed while disconnected is applied here; if nothing was saved or
            // there are no clean entities, the entities are left as they are.
            if (oldOffset != null && getAreAnyCleanEntities())
            {
                updateCleanEntitiesWithGlobalOffset(oldOffset, GeomGraph.GlobalOffset);
            }

            // The handler is attached only after the catch-up translation, so the same offset
            // change is not applied twice.
            addKeyedEventHandler(OnGraphGlobalOffsetChanged);
        }

        private void PatchMaterialName()
        {
            if (CleanEntity != null && CleanEntity.MaterialName != null && CleanEntity.MaterialName == "entMat")
                CleanEntity.MaterialName = UID;
        }

        #region Event Handlers

        public virtual void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET && getAreAnyCleanEntities())
            {
                var oldOffset = args.OldValue as Vector3D;
                var newOffset = GeomGraph.GlobalOffset;
                updateCleanEntitiesWithGlobalOffset(oldOffset, newOffset);
            }
        }

        protected void updateCleanEntitiesWithGlobalOffset(Vector3D oldOffset, Vector3D newOffset)
        {
            // Leave the origEnt alone here since one cannot reliably approximate updated entity from the clean entities anyways
            // after change of offset has happened
            if (getAreAnyCleanEntities())
            {
                foreach (var ent in CleanEntities)
                {
                    if (ent == null)
                        continue;
                    // The entity moves by (old - new) so that clean + offset stays the same world
                    // position; e.g. old (100,0,0) and new (120,0,0) shift the clean entity by
                    // (-20,0,0).
                    ent.Translate(oldOffset - newOffset);
                    // Update AABB for entities after manually offsetting
                    ent.UpdateBoundingBoxSafe();
                }

                OffsetChangedEvent?.Invoke(this, new ValueChangedEventArgs<Vector3D>(oldOffset, newOffset));
            }
        }

        protected void updateOnGlobalOffsetChangeWithoutCleanEntity(Vector3D oldOffset, Vector3D newOffset)
        {
            OffsetChangedEvent?.Invoke(this, new ValueChangedEventArgs<Vector3D>(oldOffset, newOffset));
        }

        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (IsDormant)
                return;
            // Only stage removals are handled here; additions and other actions leave the applied
            // properties untouched.
            if (args.Action != NotifyCollectionChangedAction.Remove)
                return;
            List<Stage> changed_stages = new List<Stage>();
            if (args.OldItems != null)
            {
                changed_stages = args.OldItems.Cast<Stage>().ToList();
            }
            if (changed_stages.Count < 1)
                return;
            // Only the last removed stage is checked for carrying its value forward; earlier
            // removed stages in the same batch are simply dropped.
            Stage last_removed = changed_stages.Last();
            if (!_appliedProperties.ProjectContainsStage(last_removed))
                return;
            if (last_removed != Stage.AFTER_LAST)
            {
                // replace next stage value with current stage value before removing keys
                Stage nextStage = GeomGraph.StagedProject.next(last_removed);
                if (nextStage != Stage.AFTER_LAST)
                {
                    // Reads through AppliedProperties, so a subclass override of that property
                    // decides which values are compared.
                    PropertyData currentStageValue = AppliedProperties[last_removed];
                    PropertyData nextStageValue = AppliedProperties[nextStage];
                    // The next stage is updated only when both lookups return the same object.
                    if (currentStageValue == nextStageValue)
                        _appliedProperties.Update(nextStage, currentStageValue);
                }
            }
            // Removal runs after the carry-forward update, so the next stage already holds its own
            // key when the removed stage's key is dropped.
            _appliedProperties.RemoveKeys(changed_stages);
        }

        public override void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (IsDormant)
                return;
            switch (args.Action)
            {
                // Only Reset is handled; the stages listed in NewItems have their keys dropped
                // from the applied properties.
                case NotifyCollectionChangedAction.Reset:
                    List<Stage> new_changed_stages = new List<Stage>();
                    if (args.NewItems != null)
                    {
                        new_changed_stages = args.NewItems.Cast<Stage>().ToList();
                    }
                    _appliedProperties.RemoveKeys(new_changed_stages);
                    break;
            }
        }

        #endregion

        #region Sub-entity Methods

        /// <summary>
        /// Subentity list attached to node
        /// </summary>
        public SubEntityList Sub
        {
            get { return _subentity; }
            set
            {
                if (_subentity != value)
                    _subentity = value;
            }
        }

        /// <summary>
        /// Explicit entity created by applying the viewport offset to the <see cref="CleanEntity"/>.
        /// This entity is useful when generating graph connections as all entities
        /// must be in the same space to avoid perturbations due to the viewport shift.
        /// </summary>
        [Obsolete("Use CAD3DGraph.ApplyGlobalOffset instead")]
        public Entity OriginalEntity => GeomGraph.ApplyGlobalOffset(CleanEntity, true);

        /// <summary>
        /// Dormant all sub-entities, mainly for optimizing file save time
        /// </summary>
        public void SetSubEntityDormant(bool dormant)
        {
            if (Sub != null)
                Sub.IsDormant = dormant;
        }

        #endregion

        #region Clean Entity Methods

        /// <summary>
        /// Ensure that the clean entity capacity is greater than or equal to <c>size</c>
        /// </summary>
        /// <param name="size"></param>
        protected void instanceCleanEntities(int size)
        {
            // Only capacity grows here; Count never changes, so indexing still needs
            // reserveSpaceInCleanEntities.
            if (_cleanEntities == null)
                _cleanEntities = new List<Entity>(size);
            else if (_cleanEntities.Capacity < size)
                _cleanEntities.Capacity = size;
        }

        /// <summary>
        /// Ensure that there are <b><c>size</c></b> valid clean entities by padding the clean entities with null values where needed.
        /// </summary>
        /// <param name="size"></param>
        protected void reserveSpaceInCleanEntities(int size)
        {
            instanceCleanEntities(size);
            // Pads with nulls so that index size-1 can be assigned; e.g. with 1 entry and size 3,
            // two nulls are added.
            for (int i = _cleanEntities.Count; i < size; ++i)
                _cleanEntities.Add(null);
        }

        /// <summary>
        /// Ensure that the last clean entity is a non-null one.
        /// </summary>
        protected void trimTrailingSpaceInCleanEntities()
        {
            if (_cleanEntities != null)
            {
                // pos ends at one past the last non-null entry; e.g. [A, null, null] gives pos 1
                // and removes two entries, and an all-null list becomes empty.
                int pos = _cleanEntities.Count;
                for (int i = _cleanEntities.Count - 1; 0 <= i; --i)
                {
                    if (_cleanEntities[i] != null)
                        break;
                    pos--;
                }
                _cleanEntities.RemoveRange(pos, _cleanEntities.Count - pos);
            }
        }

        /// <summary>
        /// Model space geometry where the domain offset has been removed.
        /// </summary>
        public IReadOnlyList<Entity> CleanEntities => _cleanEntities;

        /// <summary>
        /// Convenience getter for the first clean entity or null if no such entity exists.
        /// </summary>
        public Entity CleanEntity => _cleanEntities?.FirstOrDefault();

        /// <summary>
        /// Query whether any clean entities exist.
        /// </summary>
        /// <returns>true if any clean entities exist</returns>
        public bool getAreAnyCleanEntities()
            => _cleanEntities != null && _cleanEntities.Any((e) => e != null);

        /// <summary>
        /// Query whether multiple clean entities exist.
        /// </summary>
        /// <returns>true if multiple clean entities exist</returns>
        public bool getAreMultipleCleanEntities()
            => _cleanEntities != null && 1 < _cleanEntities.Count;

        /// <summary>
        /// Get the specified clean entity.
        /// </summary>
        /// <param name="index">the index of the clean entity</param>
        /// <returns>the specified clean entity or null if the index is outside of the valid range</returns>
        public Entity getCleanEntityAt(int index)
            => _cleanEntities?.ElementAtOrDefault(index);

        /// <summary>
        /// Set the entity data of each entity in <code>ents</code> to <paramref name="node"/>.
        /// </summary>
        /// <param name="ents">the entities to update</param>
        /// <param name="node">the node to set in the EntityData field</param>
        public static void SetEntityData(IEnumerable<Entity> ents, GeometryNode node)
        {
            if (ents == null) return;
            foreach (var e in ents)
                SetEntityData(e, node);
        }

        /// <summary>
        /// Set the entity data of <code>ent</code> to <paramref name="node"/>.
        /// </summary>
        /// <param name="ent">the entity to update</param>
        /// <param name="node">the node to set in the EntityData field</param>
        public static void SetEntityData(Entity ent, GeometryNode node)
        {
            if (ent == null) return;
            ent.EntityData = node;
        }

        public static Entity setupEntityForCleanOrOriginal(Entity ent, bool clone, object entData)
        {
            if (ent == null) return null;
            Entity newEnt;
            if (clone)
            {
                // EntityRegen runs on the clone so the copy has its own regenerated data before it
                // is used.
                newEnt = (Entity)ent.Clone();
                newEnt.EntityRegen();
            }
            else newEnt = ent;
            newEnt.EntityData = entData;
            // Every stored entity is forced to colour by layer on the "Default" layer, whatever
            // the source entity had.
            newEnt.ColorMethod = colorMethodType.byLayer;
            newEnt.LayerName = "Default";
            // meshU1, meshU2 and meshE values are not handle by IFaceModel which is a blackbox in Eyeshot
            // consider optimizing this allows somewhat efficient conversion to triangles
            if (newEnt is devDept.Eyeshot.Entities.IFace)
                newEnt.EntityRegen();
            return newEnt;
        }

        /// <summary>
        /// Cleans <code>value</code> of any origin (world offset) and sets the value given as the result.
        /// </summary>
        /// <param name="value">the model space entity</param>
        /// <param name="clone">whether to make a clone of value</param>
        /// <param name="notifyOfChange">whether to notify of this change</param>
        public void setCleanEntity(Entity value, bool clone, bool notifyOfChange = true)
        {
            // The old value is read before the assignment so the Replace notification can carry
            // both values.
            var oldval = getCleanEntityAt(0);
            // Notification is suppressed here and raised once below, after trailing nulls are
            // trimmed.
            setCleanEntityAt(0, value, clone, false);
            // Setting a null at index 0 with no later entries leaves the list empty rather than
            // holding a single null.
            trimTrailingSpaceInCleanEntities();
            if (notifyOfChange)
                NotifyCleanEntityAssignment(0, oldval);
        }

        /// <summary>
        /// Cleans <code>value</code> of any origin (world offset) and sets the value given as the result.
        /// </summary>
        /// <param name="index">the index to update</param>
        /// <param name="value">the model space entity</param>
        /// <param name="clone">whether to make a clone of value</param>
        /// <param name="notifyOfChange">whether to notify of this change</param>
        public void setCleanEntityAt(int index, Entity value, bool clone, bool notifyOfChange = true)
        {
            var oldval = getCleanEntityAt(index);
            // Assigning past the end pads the gap with nulls, so CleanEntities may hold null
            // entries.
            reserveSpaceInCleanEntities(index + 1);
            _cleanEntities[index] = setupEntityForCleanOrOriginal(value, clone, this);
            setEntityType();
            if (notifyOfChange)
                NotifyCleanEntityAssignment(index, oldval);
        }

        /// <summary>
        /// Cleans each of the entities in <code>values</code> of any origin (world offset) and sets the values given as the result.
        /// </summary>
        /// <param name="values">the model space entities to assign</param>
        /// <param name="clone">whether to make a clone of each of the given values</param>
        /// <param name="notifyOfChange">whether to notify of this change</param>
        public virtual void setCleanEntityList(IEnumerable<Entity> values, bool clone, bool notifyOfChange = true)
        {
            // A null list sets the store to null, while an empty list leaves an empty store; both
            // give ENTITY_TYPE_NONE.
            if (values == null) _cleanEntities = null;
            else
            {
                _cleanEntities?.Clear();
                // values is enumerated twice, once for the count and once for the copy.
                instanceCleanEntities(values.Count());
                _cleanEntities.AddRange(values.Select((v) => setupEntityForCleanOrOriginal(v, clone, this)));
            }
            setEntityType();
            if (notifyOfChange)
                NotifyCleanEntityListAssignment();
        }

        protected void NotifyCleanEntityAssignment(int index, Entity oldval = null)
        {
            GeometryListChangedEvent?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                getCleanEntityAt(index), oldval, index));
        }

        protected void NotifyCleanEntityListAssignment()
        {
            GeometryListChangedEvent?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public static List<Entity> getCleanEntityListFromOriginalOrClean(Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
        {
            // Exactly one entity is always returned; when cleanEnt is null the offset is removed
            // from a clone of origEnt.
            return new List<Entity>() { cleanEnt == null ? graph.RemoveGlobalOffset(origEnt, true) : cleanEnt };
        }

        public event NotifyCollectionChangedEventHandler GeometryListChangedEvent;

        public event ValueChangedEventHandler<Vector3D> OffsetChangedEvent;

        #endregion

        #region Clean Entity Properties

        /// <summary>
        /// The globally offset entity belonging to this node
        /// </summary>
        public virtual Entity Entity => CleanEntity;

        /// <summary>
        /// The globally offset entities belonging to this node
        /// </summary>
        public virtual IReadOnlyList<Entity> Entities => CleanEntities;

        /// <summary>
        /// Area of this node if applicable
        /// </summary>
        [SearchablePropertyAttribute(true, true)]
        public double Area
        {
            get
            {
                var mesh = Sub?.Mesh;
                // NaN means no mesh is available, or the area computation threw.
                if (mesh?.Ts == null || mesh?.Vs == null)
                    return Double.NaN;
                try
                {
                    return new AreaProperties(mesh.Vs, mesh.Ts).Area;
                }
                catch (Exception)
                {
                }
                return Double.NaN;
            }
        }

        #region Volume

        /// <summary>
        /// Estimates volume from mesh of clean entity.
        /// </summary>
        [SearchablePropertyAttribute(true, true)]
        public double Volume
        {
            get
            {
                // NaN marks "not computed", so the volume is computed lazily on first read and
                // then cached; a result that is NaN again is recomputed on each read.
                if (Double.IsNaN(_volume))
                    ApproximateVolume();
                return _volume;
            }
            private set
            {
                _volume = value;
            }
        }

        /// <summary>
        /// Event handler for theme change
        /// </summary>
        public virtual void ThemeChange()
        {
        }

        public void UpdateVolume(double vol) => Volume = vol;

        /// <summary>
        /// This function locally mirrors the process used in CAD3DGraph.isGraphCreationValid.
        /// Importantly, "offsetting" the clean entities to create global entities actually
        /// alters the volume result.
        /// </summary>
        public virtual void ApproximateVolume()
        {
            // Reset first so that entities with no IFace leave the volume at NaN instead of 0.
            _volume = Double.NaN;

            if(getAreAnyCleanEntities())
            {
                foreach(var ent in CleanEntities)
                {
                    if (ent is IFace)
                    {
                        // Starts from 0 only when the first IFace is found; e.g. two IFace solids
                        // of 2.0 and 3.5 give 5.5.
                        if (_volume.IsNaN())
                            _volume = 0.0;
                        // Volume is taken from the clean, offset-free entities, because offsetting
                        // the entities changes the computed result.
                        _volume += Geometer.ConvertToMesh(ent, null, false, true).ApproximateVolume();
                    }
                }
            }
        }

        #endregion

        #region Extent

        /// <summary>
        /// The total distance from one end to another of this entity
        /// </summary>
        [SearchablePropertyAttribute(true, true)]
        public double Extent
        {
            get
            {
                // Only the first clean entity is measured; entities with no vertex array, such as
                // IFace, report NaN here.
                if (CleanEntity?.Vertices == null || CleanEntity.Vertices.Length == 0)
                    return Double.NaN;
                Point3D occMin, occMax;

                Utility.BoundingBox(CleanEntity.Vertices, out occMin, out occMax);
                if (occMin == null || occMax == null)
                    return Double.NaN;
                // The extent is the diagonal of the bounding box; e.g. corners (0,0,0) and (3,4,0)
                // give 5.
                return occMin.AbsDist(occMax);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Returns whether this geometry, if serialized, requires its original entity to be
        /// restored.
        /// This flag is important for determining whether we can use the clean entity when
        /// generating a ProjectSaveModel.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the original entity must be applied when serializing,
        /// otherwise <c>false</c>
        /// </returns>
        public virtual bool getShouldUseViewForExport() => false;

        #region IViewIndependentEntityWrapper Implementation

        public GeometryNode ViewIndependentNode => this;

        public bool Equals(IViewIndependentEntityWrapper input)
        {
            var node = input as GeometryNode;
            // Two nodes are equal only when the other is a GeometryNode with a non-empty UID equal
            // to this one's.
            return string.IsNullOrEmpty(node?.UID) == false && UID.Equals(node.UID);
        }

        #endregion

        #region Bounding Box and Center

        /// <summary>
        /// Center of global entity - used as a default custom translation anchor.
        /// </summary>
        [SearchablePropertyAttribute(isSearchableAsFinalProperty: false)]
        public Point3D Center
        {
            get
            {
                var occVertices = getCleanEntityVertices();
                var occMin = Geometer.getBoxMin(occVertices);
                var occMax = Geometer.getBoxMax(occVertices);
                // The midpoint of the bounding box of the first clean entity, not the centroid of
                // its vertices.
                return 0.5 * (occMin + occMax);
            }
        }

        /// <summary>
        /// Gets the vertices from the <see cref="CleanEntity"/>. If the CleanEntity
        /// Vertices array is null, then a conversion to an entity with vertices could
        /// be critical rather then defaulting to (0.0, 0.0, 0.0). For example,
        /// Eyeshot IFace objects store no upfront vertices which would bring up
        /// issues with any bounding box code.
        /// </summary>
        /// <returns>the set of vertices from the clean entity</returns>
        public Point3D[] getCleanEntityVertices()
        {
            Point3D[] vertices = null;
            if (CleanEntity != null)
            {
                if (CleanEntity.Vertices == null)
                {
                    // IFace entities keep no vertex array, so a mesh is built on each call to get
                    // them; other entities without vertices return null.
                    if (CleanEntity is IFace)
                        vertices = ((Entity)Geometer.ConvertToMesh(CleanEntity, null, false, true)).Vertices;
                }
                else
                {
                    vertices = CleanEntity.Vertices;
                }
            }
            return vertices;
        }

        public Point3D BoxMin => Geometer.getBoxMin(getCleanEntityVertices());

        public Point3D BoxMax => Geometer.getBoxMax(getCleanEntityVertices());

        #endregion

        #region Open/Closed Surface

        public bool IsClosed => !IsOpenSurface;

        [DisplayName("Is Open Surface")]
        [SearchablePropertyAttribute(true, true)]
        public bool IsOpenSurface => Geometer.IsOpenSurface(CleanEntity);

        public bool IsOpenSurfacePlanar
        {
            get
            {
                if (!_isOpenSurfacePlanar.HasValue)
                    _isOpenSurfacePlanar = Geometer.IsOpenSurfacePlanar(CleanEntity);
                return _isOpenSurfacePlanar.Value;
            }
        }

        #endregion

        /// <summary>
        /// The type of entity represented by this node, updated on any entity change
        /// </summary>
        [DisplayName("Entity Type")]
        [SearchablePropertyAttribute(true, true)]
        public string EntityType
        {
            get
            {
                return _entityType;
            }
            set
            {
                if (value != _entityType)
                {
                    string oldVal = _entityType;
                    _entityType = value;
                    RaisePropertyChanged(nameof(EntityType), oldVal, value);
                }
            }
        }

        private void setEntityType()
        {
            // clean entities can be null when deserializing
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (!getAreAnyCleanEntities())
            {
                EntityType = ENTITY_TYPE_NONE;
            }
            else if (CleanEntities.All((e) => e is PointCloud || e is FastPointCloud || e is Point || e is null))
            {
                EntityType = ENTITY_TYPE_VERTEX;
            }
            else if (CleanEntities.All((e) => e is LinearPath || e is null))
            {
                EntityType = ENTITY_TYPE_POLYLINE;
            }
            else if (CleanEntities.All((e) => e is IFace || e is null))
            {
                // The variable name is inverted: IsClosed true gives Volume, and an open IFace set
                // gives Surface.
                bool is_open_surface = IsClosed;
                EntityType = is_open_surface ? ENTITY_TYPE_VOLUME : ENTITY_TYPE_SURFACE;
            }
            else
            {
                EntityType = ENTITY_TYPE_MIXED;
            }
        }

        #region Reconciled API from RFC.

        public virtual Point3D getGloballyOffsetPoint(Point3D pt)
        {
            return pt + GeomGraph.GlobalOffset;
        }

        public virtual void updateOriginalEntityFromClean(bool notifyOfChange = false)
        {
            if (notifyOfChange)
                RaisePropertyChanged("OriginalEntity", null, GeomGraph.ApplyGlobalOffset(CleanEntity, copy: true));
        }

        public virtual void notifyCleanEntitiesChanged()
        {
            GeometryListChangedEvent?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion

        #region Parent/Children Operations

        public virtual OperationNode ParentOperation
        {
            get
            {
                OperationNode result = null;
                // Only the first parent is treated as the producing operation.
                if (0 < Parents.Count)
                    result = Parents[0] as OperationNode;
                return result;
            }
            protected set
            {
                setParent(0, value);
            }
        }

        public void attachOperation(OperationNode co)
        {
            addChild(co);
        }

        public void detachOperation(OperationNode co)
        {
            removeChild(co);
        }

        /// <summary>
        /// Gets the next family geometry, respecting children or parent relationships
        /// </summary>
        /// <param name="find_parent"><c>true</c> if we want to find next family geometry that
        /// are input to RecertifyOperations we want to find everything with the same internal root</param>
        /// <returns></returns>
        public List<IGraphGeometryNode> GetNextFamilyGeometry(bool find_parent, bool consider_internal = true)
        {
            if (find_parent) return GetNextParentGeometry(consider_internal);
            return GetNextChildGeometry(consider_internal);
        }

        /// <summary>
        /// Finds the parent entity in the graph of this geometry.
        /// </summary>
        /// <returns></returns>
        public virtual List<IGraphGeometryNode> GetNextParentGeometry(bool consider_internal = true)
        {
            var results = new List<IGraphGeometryNode>();

            var geoms = ParentOperation?.getGeometryParentsOf(consider_internal ? UID : null);
            if (geoms != null) results.AddRange(geoms);

            return results;
        }

        /// <summary>
        /// Finds the geometry resulting from this geometry's parent's operation.
        /// </summary>
        /// <returns></returns>
        public virtual List<IGraphGeometryNode> GetNextChildGeometry(bool consider_internal = true)
        {
            var results = new List<IGraphGeometryNode>();

            if (Children != null)
            {
                foreach (CAD3DNode node in Children)
                {
                    // Every child is cast to OperationNode; a child of any other type makes the
                    // cast throw.
                    var geoms = ((OperationNode)node)?.getGeometryChildrenOf(consider_internal ? UID : null);
                    if (geoms != null) results.AddRange(geoms);
                }
            }

            return results;
        }

        public IGraphGeometryNodeCollection getContainingCollection()
        {
            return GeomGraph;
        }

        #endregion

        #region IGraphGeometryNode Implementations

        string IGraphGeometryNode.UID => UID;

        string IGraphGeometryNode.Name => Name;

        #endregion

        #region IGeomProperty Implementations

        /// <summary>
        /// Returns the applied (staged) properties of the node.
        /// </summary>
        public virtual StageDictionary<PropertyData> AppliedProperties
        {
            get { return _appliedProperties; }
        }
    
        /// <summary>
        /// Overrides the current materials of this geometry node with a new set of staged materials
        /// </summary>
        /// <param name="newDictionary">applied properties of staged objects</param>
        public void OverrideAppliedProperties(StageDictionary<PropertyData> newDictionary)
        {
            _appliedProperties = newDictionary;
        }

        /// <summary>
        /// Returns all the properties of this geometry node that are applied (i.e. defined). ordered chronologically by stage
        /// </summary>
        /// <returns>Read-only list of stage-property pairs applied to this node.</returns>
        public IReadOnlyList<KeyValuePair<Stage, PropertyData>> Materials =>
            // cache the results to protect against concurrent enumeration exception
            _appliedProperties.OrderedStageValues().ToArray();

        /// <summary>
        /// Flushes and removes all this node's applied properties.
        /// </summary>
        public virtual void FlushProperties()
        {
            _appliedProperties.Clear();
        }

        /// <summary>
        /// Applies a new or replaces the specified materials in this geometry node's material dictionary. Can replace the root material assignment
        /// with this overload.
        /// </summary>
        /// <param name="s">Applies property to the given stage.</param>
        /// <param name="p">Property to apply to stage.</param>
        public virtual void ApplyProperty(Stage s, PropertyData p)
        {
            if (s == null)
                return;
            // Preview is raised before the dictionary changes so listeners can capture the prior
            // state.
            PreviewPropertyChange(APPLIED_PROPERTIES);
            // get old Material
            PropertyData old_mat = _appliedProperties[s];
            // set material
            if (p == null || p is ExcavationMaterial)
                p = GeomGraph.StagedProject.ExcavatedMaterialOb();
            // All assignments after stage s are cleared, so the new property holds from s through
            // the last stage.
            _appliedProperties.RemoveAfter(s);
            _appliedProperties.Add(s, p);
            // Compares references, so an equal but distinct object still raises the change.
            if (old_mat != p)
            {
                var startContext = new Dictionary<string, object> { { STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, s } };
                RaisePropertyChanged(APPLIED_PROPERTIES, old_mat, p, startContext);
            }
        }

        /// <summary>
        /// For use in Stack: Clone operations
        /// </summary>
        /// <param name="gn"></param>
        public virtual void ApplyProperties(GeometryNode gn)
        {
            ApplyProperties(gn?.AppliedProperties?.OrderedStageValues());
        }

        /// <summary>
        /// Apply properties to geometry node
        /// </summary>
        /// <param name="staged_props">staged property objects</param>
        public void ApplyProperties(IEnumerable<KeyValuePair<Stage, PropertyData>> staged_props)
        {
            if (staged_props == null) return;
            foreach (var staged_prop in staged_props)
            {
                ApplyProperty(staged_prop.Key, staged_prop.Value);
            }
        }

        public virtual void ApplyPropertyForAllStages(PropertyData p)
        {
            if (p == null || p is ExcavationMaterial)
                p = GeomGraph.StagedProject.ExcavatedMaterialOb();
            PreviewPropertyChange(APPLIED_PROPERTIES);

            // get root material
            PropertyData old_mat = _appliedProperties[GeomGraph.StagedProject.Stages[0]];
            // remove all stage-property overrides
            _appliedProperties = new StageDictionary<PropertyData>(GeomGraph.StagedProject, GeomGraph.GetDefaultProperty(this));
            _appliedProperties.Add(GeomGraph.StagedProject.Stages[0], p);

            if (p != null)
            {
                var startContext = new Dictionary<string, object> { { STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, GeomGraph.StagedProject.Stages[0] } };
                RaisePropertyChanged(APPLIED_PROPERTIES, old_mat, p, startContext);
            }
        }

        public virtual void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage)
        {
            PreviewPropertyChange(APPLIED_PROPERTIES);

            // get old Material
            PropertyData old_mat = _appliedProperties[start_stage];

            // set material
            if (p == null || p is ExcavationMaterial)
                p = GeomGraph.StagedProject.ExcavatedMaterialOb();
            // save end_stage material
            PropertyData end_stage_mat = null;
            // The end stage value is read before the range is cleared, because removing earlier
            // keys changes what that stage resolves to.
            if (end_stage != Stage.AFTER_LAST) end_stage_mat = _appliedProperties[end_stage];
            // remove all stages materials between stages given...
            for (Stage current_stage = start_stage; GeomGraph.StagedProject.lessThan(current_stage, end_stage);
                current_stage = GeomGraph.StagedProject.next(current_stage))
            {
                _appliedProperties.Remove(current_stage);
            }

            var prev_stage = GeomGraph.StagedProject.previous(start_stage);
            // The start key is skipped when the previous stage already resolves to the same
            // object, so no redundant key is added.
            if (prev_stage == Stage.BEFORE_FIRST || _appliedProperties[prev_stage] != p)
                _appliedProperties.Add(start_stage, p);

            // Re-adding the saved end stage value keeps stages from end_stage on unchanged after
            // the range was cleared.
            if (end_stage != Stage.AFTER_LAST) _appliedProperties.Add(end_stage, end_stage_mat); // hack. since we are removing keys before the end stage, must include the reference material before the end stage in the dictionary
            if (p != null)
            {
                var startContext = new Dictionary<string, object> { { STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, start_stage } };
                RaisePropertyChanged(APPLIED_PROPERTIES, old_mat, p, startContext);
            }
        }

        /// <summary>
        /// gets the first excavated stage for any construction operation
        /// </summary>
        /// <param name="project"></param>
        /// <param name="start_stage"></param>
        /// <param name="end_stage"></param>
        /// <returns></returns>
        public Stage get_first_excavated_stage(IStagedProject project, Stage start_stage, Stage end_stage)
        {
            Stage stage = Stage.AFTER_LAST;
            // 1. get all stages excavated materials for current node
            if (!project.lessThan(start_stage, end_stage))
                return stage;
            for (Stage current_stage = start_stage; project.lessThan(current_stage, end_stage); current_stage = project.next(current_stage))
            {
                // if stage material isnt ExcavationMaterial, continue
                if (!(AppliedProperties[current_stage] is ExcavationMaterial))
                    continue;

                stage = current_stage;
                break;
            }
            return stage;
        }
        #endregion //Material Properties

        #region Node Textures
        /// <summary>
        /// Assigns a node texture to a geometry node given a stage id
        /// </summary>
        /// <param name="stage">The Stage Id to assign the Node Texture ID to</param>
        /// <param name="nodeTextureID">The Node Texture ID</param>
        public void AssignNodeTexture(Stage stage, string nodeTextureID)
        {
            if (stage == null)
                throw new ArgumentException("Invalid stage.");

            // Only a changed texture id is stored and raised; assigning the same id again does
            // nothing.
            if (_nodeTextures[stage] != nodeTextureID)
            {
                _nodeTextures.Update(stage, nodeTextureID);

                RaisePropertyChanged(NODE_TEXTURE, nodeTextureID);
            }
        }

        /// <summary>
        /// Assigns a image texture to a geometry node given a stage id
        /// </summary>
        /// <param name="stage">The Stage Id to assign the Node Texture ID to</param>
        /// <param name="project">The CAD Project to fetch the Node Texture and Image Textures from</param>
        /// <param name="textureID">The Node Texture ID</param>
        public void AssignImageTexture(Stage stage, CAD3DProject project, String textureID)
        {
            if (stage == null)
                throw new ArgumentException("Invalid stage.");

            // The node texture for the stage must be assigned first, or the lookup fails and this
            // throws.
            var textureUID = _nodeTextures[stage];

            if (!project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(textureUID, out var texture))
                throw new Exception("Node Texture not found.");

            // The image texture is written onto the shared node texture model, not onto this node,
            // so every node using that texture sees it.
            var appliedTexture = texture.AppliedTexture = textureID;

            RaisePropertyChanged(APPLIED_IMAGE_TEXTURE, appliedTexture);
        }

        #endregion // Node Textures

        #region Selection
        /// <summary>
        /// Whether the model is currently selected
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => setIsSelected(value, selectionChangedContext: this);
        }

        public void setIsSelected(bool value, object selectionChangedContext)
        {
            // The field is written even if unchanged, but events and the display report fire only
            // on a real change.
            bool changed = _isSelected != value;
            _isSelected = value;
            if (changed)
            {
                IsSelectedChangedEvent?.Invoke(this, new ValueChangedEventArgs<bool>(!value, value));
                RaisePropertyChanged(nameof(IsSelected), !value, value);
                RaisePropertyChanged("IsNodeSelected", !value, value);
                // The display is told last, after the property events have gone out.
                GeomGraph.GeometryDisplayControl.reportSelectionEvent(new SelectionStateChangedEventArgs(this, selectionChangedContext));
            }
        }

        public event ValueChangedEventHandler<bool> IsSelectedChangedEvent;

        /// <summary>
        /// Writes the field with no events or display report, leaving anything bound to it stale.
        /// </summary>
        public void SetSelectionSilently(bool newValue) => _isSelected = newValue;

        private bool _isSelected = false;
        #endregion //Selection

        #region Highlighting
        /// <summary>
        /// Whether the model is currently highlighted
        /// </summary>
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                if (value != _isHighlighted)
                {
                    bool oldValue = _isHighlighted;
                    _isHighlighted = value;
                    IsHighlightedChangedEvent?.Invoke(this, new ValueChangedEventArgs<bool>(oldValue, value));
                    RaisePropertyChanged(nameof(IsHighlighted), !value, value);
                }
            }
        }

        public event ValueChangedEventHandler<bool> IsHighlightedChangedEvent;

        private bool _isHighlighted = false;
        #endregion // Highlighting

        #region IProxy<ISelectableModel> Members

        /// <summary>
        /// The model that the Proxy Object represents
        /// </summary>
        public ISelectableModel ProxiedSubject => this;

        /// <summary>
        /// Writes the field with no events, so listeners keep the old highlight state.
        /// </summary>
        public void SetHighlightSilently(bool newValue) => _isHighlighted = newValue;

        #endregion //IProxy<ISelectableModel> Members

        // Not really implemented but is here so exporting is possible despite this.
        public bool IsVisibleOverride
        {
            // The old value is always reported as false, and nothing is stored, so there is no
            // getter.
            set => IsVisibleOverrideEvent?.Invoke(this, new ValueChangedEventArgs<bool>(false, value));
        }

        public event ValueChangedEventHandler<bool> IsVisibleOverrideEvent;

        public List<LabelModel> Labels => _labels;

        #region CAD Node
        public static bool CanGeometryNodeBeModified(GeometryNode gn)
        {
            // Nodes that do not implement ICanNodeBeModified can always be modified; those that do
            // decide for themselves.
            return (gn is ICanNodeBeModified icnbm) ? icnbm.CanNodeBeModified() : !(gn is ICanNodeBeModified);
        }
        #endregion
    }
}
