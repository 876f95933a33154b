/*
 * Keeps this graph's node lookups, listeners and geometry notifications in step with its node
 * collection, and loads or frees node geometry from the project database as nodes change. Nodes
 * added or removed through the collection update two ID maps and subscribe or unsubscribe change
 * listeners. The graph then re-raises only usable geometry nodes as Add and Remove events and
 * marks the children of external pieces as external. Other members build a bounding box and scale
 * factors, move entities by the global offset, resolve default properties through a role-based
 * chain, and order node subgraphs by a depth-first topological sort.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GeneralLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LORRAVIA.IO;
using UnitParsingConverter;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace LORRAVIA
{
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        /// <summary>
        /// On a Remove, walks two levels up from each removed geometry node: first to its parents,
        /// then to their parents that are geometry nodes. If any of those lacks its Sub, clean
        /// entity or original entity, all of them are read back from the project location. The
        /// Distinct steps collapse shared parents, so removing two children of one operation yields
        /// that operation once.
        /// </summary>
        void _load_parent_of_removed_geometries(object sender, NotifyCollectionChangedEventArgs e)
        {
            // p is assigned inside the condition, so it is only set once the event is known to be
            // a Remove with old items.
            ICAD3DProject p;
            if (e?.OldItems == null ||
                e.Action != NotifyCollectionChangedAction.Remove ||
                (p = StagedProject as ICAD3DProject) == null) return;

            var goingToDie = e.OldItems
                              .OfType<GeometryNode>()
                              .Where(gn => gn.Parents != null && gn.Parents.Any())
                              .SelectMany(gn => gn.Parents)
                              .Distinct()
                              .Where(op => op.Parents != null && op.Parents.Any())
                              .SelectMany(op => op.Parents)
                              .OfType<GeometryNode>()
                              .Distinct();
            // The query is deferred, so Any and the ToArray below each run the whole chain again
            // over e.OldItems.
            if (goingToDie == null || !goingToDie.Any(gn => gn.Sub == null || gn.CleanEntity == null || gn.OriginalEntity == null)) return;

            // Reads every collected node, not only the ones missing data.
            NodeGeometryDynamicLoadingFreeing.read(p.Location, goingToDie.ToArray(), true);
        }

        /// <summary>
        /// Does nothing unless the staged project is a Project, leaf loading on change is enabled,
        /// and a valid database exists at its location. The database is opened for this one read
        /// and disposed right after it.
        /// </summary>
        protected void _load_geometry_required(object sender, NotifyCollectionChangedEventArgs e)
        {
            Project p = StagedProject as Project;
            if (p == null) return;
            if (!load_leaf_nodes_when_changed) return;
            if (!Database.is_valid_database(p.Location)) return;

            using (Database db = Database.open_at(p.Location, false))
            {
                // Passes the whole graph so the helper decides which nodes must be loaded now.
                NodeGeometryDynamicLoadingFreeing.read_nodes_required_immediately(db, this, true);
            }
        }

        /// <summary>
        /// Does not remove explicitly loaded nodes that have not been persisted.
        /// </summary>
        public void release_nonpersistent_geometry_in_memory()
        {
            // Picks nodes that hold a clean entity but are not implicitly loaded, not force-loaded
            // and not IFacePreservable. ToArray takes a snapshot so the clearing below cannot
            // change the selection while it runs.
            var implicit_nodes = Nodes.OfType<GeometryNode>().Where(gn => gn.CleanEntity != null).Where(gn => !gn.IsImplicitlyLoaded && !gn.ForceLoadIntoMemory && !(gn is IFacePreservable)).ToArray();
            // Sub is cleared on every selected node before any clean entity is removed.
            Array.ForEach(implicit_nodes, gn => gn.Sub = null);
            // Cleared without cloning and without change notification, so no listeners react to
            // the release.
            Array.ForEach(implicit_nodes, gn => gn.setCleanEntity(null, clone: false, notifyOfChange: false));
        }

        public void fetch_nodes_in_memory()
        {
            Project p = StagedProject as Project;
            if (p == null) return;
            if (!Database.is_valid_database(p.Location)) return;

            // The reverse of the release: nodes with no clean entity that are implicitly loaded or
            // force-loaded. The query stays lazy and is enumerated inside read while the database
            // is open.
            IEnumerable<GeometryNode> implicit_nodes = Nodes.OfType<GeometryNode>().Where(gn => gn.CleanEntity == null).Where(gn => gn.IsImplicitlyLoaded || gn.ForceLoadIntoMemory);
            using (Database db = Database.open_at(p.Location, false))
            {
                NodeGeometryDynamicLoadingFreeing.read(db, this, implicit_nodes, true);
            }
        }

        public virtual BoreholeContainer borehole_container { get; }

        /// <summary>
        /// Works on clones of BoxMin and BoxMax. Any axis with equal min and max is widened by 5 on
        /// both sides, so a flat surface at Z = 100 gives a box from 95 to 105 on Z.
        /// </summary>
        public void GetCompleteBoundingBox(out Point3D boxMin, out Point3D boxMax)
        {
            boxMin = (Point3D)BoxMin.Clone();
            boxMax = (Point3D)BoxMax.Clone();

            // Add some width to 2D entities so they have some volume.
            if (boxMin.X.IsEqualTo(boxMax.X))
            {
                boxMin.X -= 5;
                boxMax.X += 5;
            }

            if (boxMin.Y.IsEqualTo(boxMax.Y))
            {
                boxMin.Y -= 5;
                boxMax.Y += 5;
            }

            if (boxMin.Z.IsEqualTo(boxMax.Z))
            {
                boxMin.Z -= 5;
                boxMax.Z += 5;
            }
        }

        public NameUtility NodeNames { get; private set; }

        /// <summary>
        /// A dormant graph is the old (hot) version of a graph that is no longer used.
        /// However it is still bound to models, so cannot be completely throw away.
        /// Changes to nodes within a dormant graph should therefore be ignored.
        /// </summary>
        public bool IsDormant { get; set; }

        public TemporaryGeometry TemporaryGeom { get; private set; }

        public IStagedProject StagedProject { get; private set; }

        public ILongActionHandler LongActionHandler { get; private set; }

        /// <summary>
        /// Base rule: only excavation and geology roles may update the bounding box, and the
        /// children are not looked at. Subclasses can override this.
        /// </summary>
        public virtual bool CanUpdateBoundingBox(IEnumerable<CAD3DNode> children, string role)
        {
            bool canUpdateBBox = false;

            if (IsExcavationRole(role) || IsGeologyRole(role))
            {
                canUpdateBBox = true;
            }
            return canUpdateBBox;
        }

        /// <summary>
        /// Returns true at the first node that affects the property, and false for an empty
        /// sequence.
        /// </summary>
        public virtual bool NodesAffect(IEnumerable<CAD3DNode> nodes, string property)
        {
            foreach (CAD3DNode n in nodes)
            {
                if (NodeAffects(n, property))
                    return true;
            }
            return false;
        }


        public PropertyData DefaultPropertyData
        {
            get { return DefaultPropertyData_; }
            set { DefaultPropertyData_ = value; }
        }

        public PropertyData GetCurrentDefaultProperty()
        {
            return DefaultPropertyData;
        }

        /// <summary>
        /// The role overload falls back to the current default; the node overload below goes
        /// through this one by role, so overriding it changes both.
        /// </summary>
        public virtual PropertyData GetDefaultProperty(string geometryRole)
        {
            return GetCurrentDefaultProperty();
        }

        public virtual PropertyData GetDefaultProperty(CAD3DNode node)
        {
            return GetDefaultProperty(node.Role);
        }

        /// <summary>
        /// Builds a new colour property on each call with " Property" appended to the label, so
        /// "Clay" becomes "Clay Property".
        /// </summary>
        public PropertyData GetDefaultProperty(string colorLabel, System.Windows.Media.Color colour)
        {
            return new ColourPropertyData(colorLabel + " Property", colour);
        }

        public virtual bool SettingNodeToConstructionAffectsMesh()
        {
            return false;
        }

        /// <summary>
        /// True if the material for any stage is a derived MaterialProperty. A null node or null
        /// material map gives false.
        /// </summary>
        public static bool UsesDerivedMaterial(IGraphGeometryNode ign)
        {
            var mats = ign?.Materials;

            if (mats == null) return false;

            foreach (KeyValuePair<Stage, PropertyData> kvp in mats)
            {
                if (kvp.Value is MaterialProperty mp && mp.isDerivedMaterial) return true;
            }

            return false;
        }

        public DischargeSectionData discharge_property
        {
            get { return discharge_property_; }
            set { discharge_property_ = value; }
        }

        public WaterSurfaceData borehole_water_settings
        {
            get { return borehole_water_settings_; }
            set { borehole_water_settings_ = value; }
        }

        protected virtual bool CanAlterGlobalOffset()
        {
            return true;
        }

        /// <summary>
        /// With copy set, the entity is cloned first so the caller's entity is left unmoved.
        /// Otherwise it is translated in place and the same instance is returned. The translation
        /// runs even when the offset is zero.
        /// </summary>
        public Entity ApplyGlobalOffset(Entity entity, bool copy)
        {
            if (entity == null) return null;
            entity = copy ? (Entity)entity.Clone() : entity;
            entity.Translate(GlobalOffset);
            return entity;
        }

        /// <summary>
        /// Inverse of ApplyGlobalOffset, with the same copy rule, except that a zero offset skips
        /// the translation.
        /// </summary>
        public Entity RemoveGlobalOffset(Entity entity, bool copy)
        {
            if (entity == null) return null;
            entity = copy ? (Entity)entity.Clone() : entity;
            if (!GlobalOffset.IsZero) entity.Translate(-1 * GlobalOffset); //`-1*GlobalOffset` seems to be more stable.
            return entity;
        }

        public Vector3D GlobalOffset
        {
            get { return _globalOffset; }
            // Raises a change carrying both the old and new value, and only when the value really
            // differs.
            private set
            {
                if (_globalOffset != value)
                {
                    Vector3D oldVal = _globalOffset;
                    _globalOffset = value;
                    RaisePropertyChanged(GLOBAL_OFFSET, oldVal, value);
                }
            }
        }

        /// <summary>
        /// Property name used for the offset change notification.
        /// </summary>
        public static string GLOBAL_OFFSET
        {
            get { return "GlobalOffset"; }
        }

        /// <summary>
        /// Loads a new global offset object into the Graph without notifying GUI controls. Use this when loading a
        /// project into the entity geometry display controls etc.
        /// </summary>
        public void loadGlobalOffsetWithoutNotify(Vector3D offset)
        {
            // Writes the backing field directly, so no PropertyChanged is raised and the private
            // setter's equality check is bypassed.
            _globalOffset = offset;
        }

        public Point3D BoxMin
        {
            // Takes the first key of each of the three min collections. If any one of them is
            // empty, the whole corner is the origin rather than a partial point.
            get
            {
                return _sortedBoxMinX.Any() && _sortedBoxMinY.Any() && _sortedBoxMinZ.Any() ? new Point3D(_sortedBoxMinX.First().Key, _sortedBoxMinY.First().Key, _sortedBoxMinZ.First().Key) : new Point3D(0, 0, 0);
            }
        }

        public Point3D BoxMax
        {
            // Mirror of BoxMin using the last key of each max collection, with the same origin
            // fallback.
            get
            {
                return _sortedBoxMaxX.Any() && _sortedBoxMaxY.Any() && _sortedBoxMaxZ.Any() ? new Point3D(_sortedBoxMaxX.Last().Key, _sortedBoxMaxY.Last().Key, _sortedBoxMaxZ.Last().Key) : new Point3D(0, 0, 0);
            }
        }

        public GeometrySettings GeomSettings { get; protected set; }

        public double ScaleFactor { get; protected set; }

        public double RelativeScaleFactor { get; protected set; }

        /// <summary>
        /// Recomputes the bounding box first so BoxMin and BoxMax are current. ScaleFactor depends
        /// on volume, and RelativeScaleFactor on the longest box edge over the largest magnitude.
        /// Only ScaleFactor raises a change, and only when raise is true.
        /// </summary>
        public void computeScaleFactors(bool raise = true)
        {
            computeBoundingBox();

            GetCompleteBoundingBox(out Point3D completeMin, out Point3D completeMax);
            double vol = Math.Abs(completeMax.X - completeMin.X) *
                         Math.Abs(completeMax.Y - completeMin.Y) *
                         Math.Abs(completeMax.Z - completeMin.Z);
            // Despite its name, maxvol is the longest edge of the unwidened box, not a volume.
            double maxvol = Math.Max(Math.Abs(BoxMax.X - BoxMin.X),
                                     Math.Abs(BoxMax.Y - BoxMin.Y));
            maxvol = Math.Max(maxvol, Math.Abs(BoxMax.Z - BoxMin.Z));

            // With a 30 by 30 by 30 box (vol 27000) the log term is 0 and ScaleFactor = 0.8^4 =
            // 0.4096; each factor of e^20 in volume adds 1 to the base. The volume is taken from
            // the widened box, so a flat axis does not make it zero.
            double newScaleFactor = Math.Pow(Math.Log(vol / 27000) / 20 + 0.8, 4);

            // Because of the fourth power the factor never goes negative. A volume below
            // 27000·e^-16 makes the base negative, so the factor grows again as the volume shrinks
            // further.
            ScaleFactor = newScaleFactor;

            // magLimit ends as the largest absolute value in Magnitudes.
            double magLimit = 0;
            foreach (double mag in Magnitudes.Values)
            {
                double maxMag = Math.Abs(mag);
                if (maxMag > magLimit)
                    magLimit = maxMag;
            }
            // No magnitudes, or all zero, falls back to 1 so the division below stays finite.
            if (magLimit == 0) magLimit = 1;

            // Example: longest edge 800 and largest magnitude 4 give 800 / 8 / 4 = 25.
            double newRelScaleFactor = maxvol / 8 / magLimit;
            RelativeScaleFactor = newRelScaleFactor;

            if (raise)
            {
                RaisePropertyChanged("ScaleFactor");
            }
        }

        public void ProjectPropertyChanged(string name)
        {
            RaisePropertyChanged(name);
        }

        /// <summary>
        /// Raises the pseudo-property "SuggestZoomFit" so listening views can refit themselves.
        /// </summary>
        public void suggestZoomFit()
        {
            RaisePropertyChanged("SuggestZoomFit"); // notify to keep view up to date (maybe not from hear...)
        }

        /// <summary>
        /// Goes through the ICollection interface of the writable collection to add a node that
        /// already exists.
        /// </summary>
        public void addExistingConnectedNode(CAD3DNode n)
        {
            ((ICollection<CAD3DNode>)NodesWritable).Add(n);
        }

        public ReadOnlySuppressablePreviewableObservableCollection<CAD3DNode> Nodes { get; }

        /// <summary>
        /// Looks only in the main ID map and returns null when the id is missing.
        /// </summary>
        public CAD3DNode getNodeFromID(string id)
        {
            CAD3DNode ret = null;
            this._idToNode.TryGetValue(id, out ret);
            return ret;
        }

        /// <summary>
        /// Checks the main map first, then the light map of splitter internal nodes. Returns null
        /// if neither holds the id.
        /// </summary>
        public IGraphGeometryNode getGraphGeometryNodeFromID(string id)
        {
            if (_idToNode.Contains(id)) return (IGraphGeometryNode)_idToNode[id];
            if (_idToNodeLight.Contains(id)) return _idToNodeLight[id];

            return null;
        }

        /// <summary>
        /// Only the main map is checked, so splitter internal nodes held in the light map report
        /// false.
        /// </summary>
        public bool hasNode(string id)
        {
            return _idToNode.Contains(id);
        }

        public void RefreshCollections()
        {
            foreach (var view in _nodeCollectionViews)
            {
                view.Refresh();
            }
        }

        /// <summary>
        /// Brings the ID maps, node listeners, registered views and geometry event subscribers up
        /// to date with a change to the writable node collection.
        /// </summary>
        private void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            IEnumerable<CAD3DNode> oldNodes = null;
            IEnumerable<CAD3DNode> newNodes = null;

            // On Reset, every node in the map counts as old and the whole collection counts as
            // new. Nodes that survive a reset are therefore detached and then reattached below.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                //NodesWritable.Reset is used by other methods
                oldNodes = _idToNode.ToValueList();
                newNodes = NodesWritable.ToList(); //make a copy because once we reset the Iditionary, the Nodes will change.
            }
            else
            {
                // Replace supplies both lists; Add and Remove supply one.
                if (args.OldItems != null)
                {
                    oldNodes = args.OldItems.Cast<CAD3DNode>();
                }
                if (args.NewItems != null)
                {
                    newNodes = args.NewItems.Cast<CAD3DNode>();
                }
            }

            if (oldNodes != null)
            {
                foreach (CAD3DNode n in oldNodes)
                {
                    // Only nodes actually removed from the map are unhooked, so a node not in the
                    // map is not detached twice.
                    if (_idToNode.Remove(n))
                    {
                        if (n is LeanExternalSplitterNode)
                        {
                            // A splitter's internal nodes live only in the light map, keyed by
                            // their UID.
                            var internalNodes = ((LeanExternalSplitterNode)n).InternalNodes;
                            if (internalNodes != null)
                            {
                                foreach (var internalNode in internalNodes)
                                {
                                    _idToNodeLight.Remove(internalNode.UID);
                                }
                            }
                        }

                        n.PropertyChangedExtended -= OnNodeChanged;
                        GeometryDisplayControl.removeNodeFromSelection(n, this);
                        n.DisconnectListeners();
                    }
                }
            }

            if (newNodes != null)
            {
                foreach (CAD3DNode n in newNodes)
                {
                    // Nodes already in the map are skipped, so none is subscribed twice.
                    if (!_idToNode.Contains(n))
                    {
                        _idToNode.Add(n);

                        if (n is LeanExternalSplitterNode)
                        {
                            var internalNodes = ((LeanExternalSplitterNode)n).InternalNodes;
                            if (internalNodes != null)
                            {
                                foreach (var internalNode in internalNodes)
                                {
                                    _idToNodeLight.Add(internalNode);
                                }
                            }
                        }

                        n.PropertyChangedExtended += OnNodeChanged;
                        n.ReconnectListeners();
                    }
                }
            }

            // While view updates are suppressed, views are not refreshed and no geometry events or
            // zoom hints are raised. The ID maps above are kept current either way.
            if (!SuppressViewUpdates)
            {
                foreach (var view in _nodeCollectionViews)
                {
                    view.Refresh();
                }

                var oldGeometryNodes = oldNodes?.Where(IsUsableGeometryNode).OfType<GeometryNode>().ToList() ?? new List<GeometryNode>();
                var newGeometryNodes = newNodes?.Where(IsUsableGeometryNode).OfType<GeometryNode>().ToList() ?? new List<GeometryNode>();

                // Only usable geometry nodes count. Example for a Reset where A stays, B is
                // dropped and C is new: the Add event carries [C] and the Remove event carries
                // [B]. Either list may be empty, and the sender is null.
                if (args.Action != NotifyCollectionChangedAction.Remove)
                {
                    var addedNodes = newGeometryNodes.Except(oldGeometryNodes).ToList();
                    var tmpargs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedNodes);
                    GeometryNodesCollectionChanged?.Invoke(null, tmpargs);
                }
                if (args.Action != NotifyCollectionChangedAction.Add)
                {
                    var removedNodes = oldGeometryNodes.Except(newGeometryNodes).ToList();
                    var tmpargs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedNodes);
                    GeometryNodesCollectionChanged?.Invoke(null, tmpargs);
                }
                suggestZoomFit(); //notify to keep view up to date (maybe not from here...)
            }

            // Dormant graphs skip the external-piece marking.
            if (!IsDormant)
            {
                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    // After a Reset the current Nodes are used. For a Remove, newNodes stays null,
                    // so nothing is marked.
                    newNodes = Nodes.ToList();
                }
                else if (args.NewItems != null)
                {
                    newNodes = args.NewItems.Cast<CAD3DNode>();
                }

                //Setup all nodes to be external to subgraph
                var external_nodes = newNodes?
                    .Where(n => GetIsExternalPiece(n))
                    .SelectMany(n => n.Children);

                // The children of each newly added external piece are marked as external.
                if (external_nodes != null && external_nodes.Any())
                {
                    updateIsExternalPiece(true, external_nodes.ToArray());
                }
            }
        }

        /// <summary>
        /// Reacts only to a Children change that carries a new value, and never on a dormant graph.
        /// </summary>
        private void OnNodeChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (IsDormant)
                return;

            if (args.PropertyName == "Children" && args.NewValue != null)
            {
                bool newChildIsExternal = GetIsExternalPiece(args.NewValue as CAD3DNode);
                // An operation node that is not itself external still counts as external if any of
                // its children is.
                if (!newChildIsExternal && args.NewValue is OperationNode opNode && opNode.Children != null)
                {
                    //Some boolean ops (like inter) have 2 children, but only 1 of them is external.
                    //We don't want to add the children of that internal child, so check for that case.
                    if (opNode.Children.Any(gn => GetIsExternalPiece(gn)))
                    {
                        newChildIsExternal = true;
                    }
                }

                //Setup all nodes to be external to subgraph
                if (!newChildIsExternal)
                {
                    // Otherwise the new child takes the sender's state: external under an external
                    // parent, internal under an internal one.
                    bool isExternal = GetIsExternalPiece(sender as CAD3DNode);
                    updateIsExternalPiece(isExternal, args.NewValue as CAD3DNode);
                }
            }
        }

        /// <summary>
        /// Views registered here are refreshed on every collection change and by
        /// RefreshCollections.
        /// </summary>
        protected void registerNodeCollectionView(ICollectionView nodeCollectionView)
        {
            _nodeCollectionViews.Add(nodeCollectionView);
        }

        public ActivePieces GeometryDisplayControl { get; }
        public NodeStageSelectionModel GeometryStagedSelection { get; }

        /// <summary>
        /// Each get builds a new snapshot view, so it does not track later node changes.
        /// </summary>
        public ICollectionView GeometryNodes
        {
            get
            {
                return new ListCollectionView(GeometryNodeEnumerator.ToArray());
            }
        }

        public IEnumerable<GeometryNode> GeometryNodeEnumerator
        {
            get
            {
                return Nodes.Where(n => IsUsableGeometryNode(n)).OfType<GeometryNode>();
            }
        }

        /// <summary>
        /// Usable means a non-discarded geometry node with no DiscardedOperationNode child. A node
        /// with null children is usable.
        /// </summary>
        private static bool IsUsableGeometryNode(CAD3DNode n)
        {
            if (n is GeometryNode && !(n is DiscardedGeometryNode))
            {
                if ((n as GeometryNode).Children != null)
                    return !(n as GeometryNode).Children.Any(c => c is DiscardedOperationNode);
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Usable geometry nodes that also implement IFaceMapped.
        /// </summary>
        public IEnumerable<IFaceMapped> FaceMapped
        {
            get
            {
				IEnumerable<GeometryNode> geoNodes = GeometryNodeEnumerator;
				return (geoNodes != null ? geoNodes.OfType<IFaceMapped>() : null);
			}
        }

        public ICollectionView GeometryNodesCurves
        {
            get; private set;
        }

        public virtual ICollectionView GeometryNodesSurfaces
        {
            get; protected set;
        }

        public virtual ICollectionView GeometryNodesVolumes
        {
            get; protected set;
        }

        public List<GeometryNode> getGeometryNodesPlanar()
        {
            // Geometry-role nodes whose open surface is planar, copied into a new list.
            return GeometryNodeEnumerator.Where(n => IsGeometryRole(n.Role) && n.IsOpenSurfacePlanar).ToList();
        }

        /// <summary>
        /// Depth-first topological sort over the subtrees of the given roots. Each node is added
        /// only after all of its children, so the raw order is children first, and reversing gives
        /// ancestors first. With includeEntireSubgraph false, the whole subtree is still walked for
        /// ordering, but only the roots themselves are output.
        /// </summary>
        public static void topoSort(IReadOnlyList<CAD3DNode> roots, bool includeEntireSubgraph, bool ancestorsFirst, out IList<CAD3DNode> sorted)
        {
            IDNodeMap originalNodes = null;
            if (!includeEntireSubgraph)
            {
                originalNodes = new IDNodeMap();
                foreach (CAD3DNode n in roots)
                {
                    originalNodes.Add(n);
                }
            }

            Action<CAD3DNode, IList<CAD3DNode>, Dictionary<CAD3DNode, ushort>> visit = null;
            visit = (CAD3DNode thisNode, IList<CAD3DNode> thisSorted, Dictionary<CAD3DNode, ushort> thisMarks) =>
            {
                // Marks: 0 unvisited, 1 in progress, 2 finished. Only unvisited nodes recurse, so
                // a node reached again through a cycle is skipped without error.
                if (thisMarks[thisNode] == 0)
                {
                    thisMarks[thisNode] = 1;
                    foreach (CAD3DNode child in thisNode.Children)
                    {
                        visit(child, thisSorted, thisMarks);
                    }

                    thisMarks[thisNode] = 2;

                    // Filtering by UID happens at output time, so non-root descendants still shape
                    // the order.
                    if (originalNodes == null || originalNodes.Contains(thisNode.UID))
                    {
                        thisSorted.Add(thisNode);
                    }
                }

                return;
            };

            IList<CAD3DNode> localSorted = new List<CAD3DNode>();
            IDNodeMap components = new IDNodeMap();
            const ushort NOT_MARKED = 0;

            Dictionary<CAD3DNode, ushort> marks = new Dictionary<CAD3DNode, ushort>();
            // Collects every root's subtree into one string-keyed map, and every collected node
            // starts unmarked.
            foreach (CAD3DNode n in roots)
            {
                n.collectSubtree(components);
            }

            foreach (KeyValuePair<string, CAD3DNode> entry in components)
            {
                marks[entry.Value] = NOT_MARKED;
            }

            // Runs the visit from each still-unmarked node, so all collected nodes are placed.
            foreach (KeyValuePair<string, CAD3DNode> entry in components)
            {
                if (marks[entry.Value] == NOT_MARKED)
                {
                    visit(entry.Value, localSorted, marks);
                }
            }

            if (ancestorsFirst)
            {
                sorted = localSorted.Reverse().ToList();
            }
            else
            {
                sorted = localSorted.ToList();
            }
        }

        /// <summary>
        /// Leaves are childless geometry nodes; discarded ones are left out unless includeDiscarded
        /// is true.
        /// </summary>
        public IEnumerable<CAD3DNode> getLeaves(bool includeDiscarded = false)
        {
            return Nodes.Where(n => !n.Children.Any() && n is GeometryNode && (includeDiscarded || !(n is DiscardedGeometryNode)));
        }
    }
}
