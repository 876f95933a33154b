/*
 * Creates the graph's nodes and keeps a per-axis bounding-box index of the graph's geometry in
 * step with the node collection. Operation nodes are attached to their parent nodes and performed.
 * Only on success are they added to NodesWritable together with their children; a failed operation
 * is detached again. Plain geometry nodes are built, given a role and added directly. The
 * collection-changed and role-changed handlers then add nodes to or remove them from six
 * coordinate maps, and call updateGlobalOffset whenever the box may have moved. The rest of the
 * file builds partition and set-external actions and relays deletion and creation notices to
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Deswik.Entities.Cad;
using Eyeshot = devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Deswik.Serialization;
using devDept.Graphics;
using System.ComponentModel.Design.Serialization;
using IGLUtil;
using Newtonsoft.Json;
using Mesh3DInterop;

namespace LORRAVIA {
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection {
        /// <summary>
        /// Builds a liner boundary-condition operation over the given parents, performs it, and on
        /// success registers the operation and its children. It returns null when the registration
        /// throws; when perform fails it still returns the unperformed node.
        /// </summary>
        public LinerBCOperationNode addLinerBC(IList<GeometryNode> parents, IList<EntityPiece> geometry, PropertyData appliedProperty,
                                BoundaryApplicationDuration duration)
        {
            LinerBCOperationNode linerBC = null;
            // Copies the caller's geometry into a list the node owns, so a null geometry argument
            // becomes an empty list instead of failing.
            List<EntityPiece> gps = new List<EntityPiece>(3);
            if (geometry != null)
                gps.AddRange(geometry);
            // The display name wraps the property name in angle brackets, so a property named
            // "Steel" gives "<Steel>"; appliedProperty must not be null.
            LinerBCOperationNode linerBCNode = new LinerBCOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">",
                                                        parents, gps, appliedProperty, duration, this);
            // Parents are attached before perform so the operation can reach them while it runs;
            // the failure branch below undoes this.
            foreach (GeometryNode gn in parents)
                gn.attachOperation(linerBCNode);
            bool result = linerBCNode.perform();
            linerBC = linerBCNode;
            if (result) {
                try {
                    // One slot for the operation itself plus one per child; the count decides
                    // whether the additions are bracketed as a long node-list operation.
                    bool needLongNodeListOperation = getShouldBeginLongNodeListOperation(1 + linerBCNode.Children.Count);
                    if (needLongNodeListOperation)
                        beginLongNodeListOperation();
                    // The operation is added before its children, so collection-changed handlers
                    // see the parent first.
                    NodesWritable.Add(linerBCNode);
                    foreach (BoundaryApplicationGeometryNode child in linerBCNode.Children) {
                        NodesWritable.Add(child);
                    }
                    if (needLongNodeListOperation)
                        endLongNodeListOperation();
                } catch (Exception e) {
                    string s = e.Message;
                    // A failure while adding nodes is absorbed here and reported to the caller
                    // only as a null result.
                    linerBC = null;
                }
            } else {
                //failed to perform
                foreach (GeometryNode gn in parents) {
                    gn.detachOperation(linerBCNode);
                }
            }
            return linerBC;
        }

        public PersistentJointSurfaceOperationNode addPersistentJointSurfaceOperationNode(IEnumerable<GeometryNode> gns, InterfaceData interfaceProperty,
            Stage instage, Stage rmvstage, out string log)
        {
            log = null;
            // A null stage for removal is allowed; only the node set, the interface property and
            // the stage for insertion are required.
            if (gns == null || interfaceProperty == null || instage == null) return null;
            // Parents are not attached here, unlike the other operation builders; the node
            // receives a snapshot array of gns.
            PersistentJointSurfaceOperationNode node = new PersistentJointSurfaceOperationNode(Guid.NewGuid().ToString(),
                                                "<joint surfaces>",
                                                gns.ToArray(),
                                                interfaceProperty,
                                                instage,    //in-stage
                                                rmvstage,    //remove-stage
                                                this);
            bool result = node.perform();
            if (result) {
                // The size passed to the long-operation check is twice the child count; the
                // operation node itself is not counted.
                bool needLongNodeListOperation = getShouldBeginLongNodeListOperation(node.Children.Count * 2);
                if (needLongNodeListOperation)
                    beginLongNodeListOperation();
                NodesWritable.Add(node);
                foreach (CAD3DNode child in node.Children) {
                    NodesWritable.Add(child);
                }
                if (needLongNodeListOperation)
                    endLongNodeListOperation();
            } 
            // log is never set to anything but null in this method, whatever the outcome.
            if (!result)
                return null;
            return node;
        }

        public virtual SSRGeomNode addSSR(Eyeshot.Entities.Entity origEnt, Eyeshot.Entities.Entity cleanEnt,
            string name, string role, PropertyData appliedProperty, bool initializeLater)
        {
            SSRGeomNode ssr = null;
            string guid = System.Guid.NewGuid().ToString();
            // The name is registered under the new guid and made unique among the graph's node
            // names before the node is built.
            string uniqueName = NodeNames.AddOrMakeUniqueName(guid, name);
            // appliedProperty is passed through an "as" cast, so any property that is not
            // SSRSettings arrives as null.
            ssr = new SSRGeomNode(guid, uniqueName, origEnt, cleanEnt, null, this, initializeLater, null, null, appliedProperty as SSRSettings);
            // Role is set only after construction, so anything reacting to Role sees the node
            // already created.
            ssr.Role = role;
            NodesWritable.Add(ssr);
            return ssr;
        }

        public virtual SSRExcludeGeomNode addExcludeSSR(Eyeshot.Entities.Entity origEnt, Eyeshot.Entities.Entity cleanEnt,
        string name, string role, PropertyData appliedProperty, bool initializeLater)
        {
            SSRExcludeGeomNode ssr = null;
            string guid = System.Guid.NewGuid().ToString();
            string uniqueName = NodeNames.AddOrMakeUniqueName(guid, name);
            // Same construction as addSSR, but it yields the exclude variant of the node.
            ssr = new SSRExcludeGeomNode(guid, uniqueName, origEnt, cleanEnt, null, this, initializeLater, null, null, appliedProperty as SSRSettings);
            ssr.Role = role;
            NodesWritable.Add(ssr);
            return ssr;
        }

        public virtual WaterSurfaceByLocationNode addWaterSurfaceByLocationNode(WaterSurfaceByLocationData data)
        {
            var borehole = new BoreholeContainer();
            // Subtracting GlobalOffset moves the input points into the graph's local coordinates
            // before interpolation.
            var pts = data.points.Select(p => p - GlobalOffset).ToList();
            var def = DefaultPropertyData;
            borehole.BoreholeSettings.InterpolationMode = data.interpolation_method;
            borehole.BoreholeSettings.SurfaceResolution = data.resolution_method;
            bool forWaterSurface = true;
            // The flag marks this interpolation as being for a water surface rather than a
            // borehole surface.
            SurfaceInterpolation interpolation = new SurfaceInterpolation(borehole, forWaterSurface);
            Point3D globalOffSetCorrectedMinWithZ;
            Point3D globalOffSetCorrectedMaxWithZ;
            // The shell's minimum and maximum corners, with Z, bound the interpolated surface and
            // control extrapolation together with is_extrapolate_on.
            BoundingBoxOfExternalShell(out globalOffSetCorrectedMinWithZ, out globalOffSetCorrectedMaxWithZ);
            var mesh = interpolation.MainInterpolation_(pts, data.is_extrapolate_on, globalOffSetCorrectedMinWithZ, globalOffSetCorrectedMaxWithZ, null);
            var role = WATERSURFACE_ROLE;
            // The node is not initialized later (false); it takes the interpolated mesh directly
            // and gets the water surface role.
            WaterSurfaceByLocationNode node = new WaterSurfaceByLocationNode(System.Guid.NewGuid().ToString(), data.Name, mesh, this, false);
            node.Role = role;
            // The same data object is applied to every stage.
            node.ApplyPropertyForAllStages(data);
            NodesWritable.Add(node);
            return node;
        }

        /// <summary>
        /// Create a new node of a Water Surface with data
        /// </summary>
        public WaterSurfaceOperationNode addWaterSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log)
        {
            WaterSurfaceOperationNode node = new WaterSurfaceOperationNode(System.Guid.NewGuid().ToString(),
                                                "<water surface>",
                                                surface,
                                                options,
                                                this, isParentDeletable);
            // The surface is attached before perform and detached again if perform fails, so a
            // failed call leaves no link on the surface.
            surface.attachOperation(node);
            bool result = node.perform();
            if (result) {
                bool needLongNodeListOperation = getShouldBeginLongNodeListOperation(1 + node.Children.Count);
                if (needLongNodeListOperation)
                    beginLongNodeListOperation();
                NodesWritable.Add(node);
                foreach (CAD3DNode child in node.Children) {
                    NodesWritable.Add(child);
                }
                if (needLongNodeListOperation)
                    endLongNodeListOperation();
                // On success log is an empty string; on failure it carries the node's own log, and
                // the method returns null.
                log = "";
            } else {
                log = node.Log;
                surface.detachOperation(node);
            }
            if (!result)
                return null;
            return node;
        }

        public virtual PWPPointSetNode addWP_InterpolationSet(Eyeshot.Entities.Entity origEnt, Eyeshot.Entities.Entity cleanEnt, string name, string role, PropertyData appliedProperty)
        {           
            // The node is named after appliedProperty, not after the name argument, which this
            // method does not read.
            PWPPointSetNode node = new PWPPointSetNode(System.Guid.NewGuid().ToString(),
                                            appliedProperty.Name,
                                            origEnt, cleanEnt, this);
          
            node.Role = role;
            node.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(node);
            return node;
        }

		/// <summary>
		/// The four slope-limit builders differ only in the display name given to the node. None of
		/// them brackets the additions as a long node-list operation.
		/// </summary>
		public SlopeLimitOperationNode addSlopeLimitSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log) {
			SlopeLimitOperationNode node = new SlopeLimitOperationNode(System.Guid.NewGuid().ToString(),
				"<slope limit surface>", surface, options, this, isParentDeletable);
			// Attach, perform, then register or detach, in the same order as addWaterSurface.
			surface.attachOperation(node);
			bool result = node.perform();
			if (result) {
				NodesWritable.Add(node);
				foreach (CAD3DNode child in node.Children) {
					NodesWritable.Add(child);
				}
				log = "";
			} else {
                log = node.Log;
				surface.detachOperation(node);
			}
			if (!result)
				return null;
			return node;
		}

		/// <summary>
		/// Same flow as addSlopeLimitSurface with the z-limit display name.
		/// </summary>
		public SlopeLimitOperationNode addSlopeLimitZLimitedSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log) {
			SlopeLimitOperationNode node = new SlopeLimitOperationNode(System.Guid.NewGuid().ToString(),
				"<slope limit z limit surface>", surface, options, this, isParentDeletable);
			surface.attachOperation(node);
			bool result = node.perform();
			if (result) {
				NodesWritable.Add(node);
				foreach (CAD3DNode child in node.Children) {
					NodesWritable.Add(child);
				}
				log = "";
			} else {
                log = node.Log;
				surface.detachOperation(node);
			}
			if (!result)
				return null;
			return node;
		}

		/// <summary>
		/// Same flow as addSlopeLimitSurface with the non-projection display name.
		/// </summary>
		public SlopeLimitOperationNode addSlopeLimitNonProjectionSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log) {
			SlopeLimitOperationNode node = new SlopeLimitOperationNode(System.Guid.NewGuid().ToString(),
				"<slope limit non projection surface>", surface, options, this, isParentDeletable);
			surface.attachOperation(node);
			bool result = node.perform();
			if (result) {
				NodesWritable.Add(node);
				foreach (CAD3DNode child in node.Children) {
					NodesWritable.Add(child);
				}
				log = "";
			} else {
                log = node.Log;
				surface.detachOperation(node);
			}
			if (!result)
				return null;
			return node;
		}

		/// <summary>
		/// Same flow as addSlopeLimitSurface with the entity display name.
		/// </summary>
		public SlopeLimitOperationNode addSlopeLimitEntity(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log) {
			SlopeLimitOperationNode node = new SlopeLimitOperationNode(System.Guid.NewGuid().ToString(),
				"<slope limit entity>", surface, options, this, isParentDeletable);
			surface.attachOperation(node);
			bool result = node.perform();
			if (result) {
				NodesWritable.Add(node);
				foreach (CAD3DNode child in node.Children) {
					NodesWritable.Add(child);
				}
				log = "";
			} else {
                log = node.Log;
				surface.detachOperation(node);
			}
			if (!result)
				return null;
			return node;
		}

		/// <summary>
		/// The name is used exactly as given, with no uniqueness check, unlike addSSR.
		/// </summary>
		public SlopeLimitAreaNode addSlopeLimitArea(Eyeshot.Entities.Entity origEnt, Eyeshot.Entities.Entity cleanEnt,
			string name, string role, PropertyData appliedProperty, bool initializeLater) {
			SlopeLimitAreaNode ssr = null;
			ssr = new SlopeLimitAreaNode(System.Guid.NewGuid().ToString(), name, origEnt, cleanEnt, null, this, initializeLater, null);
			ssr.Role = role;
            // The property is applied to all stages before the node enters the collection, so the
            // add handlers see its final properties.
            ssr.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(ssr);
			return ssr;
		}

		/// <summary>
		/// Same as addSlopeLimitArea, producing the auto-area node type.
		/// </summary>
		public SlopeLimitAutoAreaNode addSlopeLimitAutoArea(Eyeshot.Entities.Entity origEnt, Eyeshot.Entities.Entity cleanEnt,
			string name, string role, PropertyData appliedProperty, bool initializeLater) {
			SlopeLimitAutoAreaNode ssr = null;
			ssr = new SlopeLimitAutoAreaNode(System.Guid.NewGuid().ToString(), name, origEnt, cleanEnt, null, this, initializeLater, null);
			ssr.Role = role;
            ssr.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(ssr);
			return ssr;
		}

        /// <summary>
        /// Handles the nodes that are about to leave the collection. It unsubscribes them and takes
        /// their boxes out of the index. When a node that leaves came from a transformation,
        /// related geometry that no surviving transformation covers is put back into the index.
        /// </summary>
        protected void OnNodesPreviewCollectionChangedForGeometry(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {
            HashSet<GeometryNode> removed = null;
            // On Reset every node currently in Nodes counts as removed; otherwise only OldItems
            // count. If this handler runs before the change, Nodes still holds the old contents.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                removed = new HashSet<GeometryNode>(Nodes.OfType<GeometryNode>());
            else if (args.OldItems != null)
                removed = new HashSet<GeometryNode>(args.OldItems.OfType<GeometryNode>());
            bool boundingBoxMayChange = false;
            if (removed != null) {
                // Memo of whether a node has a transformation below it that is not being removed.
                // It stores false results as well as true ones, so each node is searched at most
                // once per event.
                var hasTransformDescendant = new Dictionary<CAD3DNode, bool>();
                var removedTransformationNodes = new HashSet<CAD3DNode>();
                Predicate<CAD3DNode> getHasTransformDescendant = null;
                var missParentGeometries = new HashSet<CAD3DNode>();
                if (!LoadingNodesFromFileForBoundingBox) {
                    // Recursive check: any direct child that is a surviving TransformationNode
                    // gives true; otherwise the first child whose own subtree has one gives true,
                    // and if none does, the node is memoized as false.
                    getHasTransformDescendant = delegate (CAD3DNode n) {
                        bool result = false;
                        if (!hasTransformDescendant.TryGetValue(n, out result)) {
                            if (n.Children.Any(c => c is TransformationNode && !removedTransformationNodes.Contains(c))) {
                                result = true;
                                hasTransformDescendant.Add(n, result);
                            } else {
                                foreach (var c in n.Children) {
                                    result = getHasTransformDescendant(c);
                                    if (result) {
                                        hasTransformDescendant.Add(n, result);
                                        break;
                                    }
                                }
                            }
                        }
                        if (!hasTransformDescendant.ContainsKey(n)) {
                            hasTransformDescendant.Add(n, result);
                        }
                        return result;
                    };
                    // The set of removed transformations is filled before the predicate is first
                    // called, because the predicate reads this set lazily. Filling it later would
                    // count vanishing transformations as survivors.
                    foreach (GeometryNode gn in removed) {
                        if (gn.ParentOperation is TransformationNode && !removedTransformationNodes.Contains(gn.ParentOperation)) {
                            removedTransformationNodes.Add(gn.ParentOperation);
                        }
                    }
                }
                foreach (GeometryNode gn in removed) {
                    // Handlers are unsubscribed even while loading from file, so removed nodes
                    // stop feeding role and property events to this graph.
                    gn.PropertyChangePreview -= OnPreviewGeometryNodeChanged;
                    gn.PropertyChangedExtended -= OnGeometryNodeChanged;

                    if (!LoadingNodesFromFileForBoundingBox) {
                        // Results are OR-ed so that one affected node is enough to trigger a
                        // global offset update at the end.
                        boundingBoxMayChange |= RemoveFromBoundingBoxOfEntireGraph(gn);
                        if (gn.ParentOperation is TransformationNode) {
                            // if gn disappears, its siblings that are geometry nodes will become missing parent.
                            IDNodeMap dict = new IDNodeMap();
                            // Gathers every node related to the transformation into an id-keyed
                            // map. Nodes that are not themselves leaving and have no surviving
                            // transformation below them are queued.
                            gn.ParentOperation.collectAncestorSubtree(dict);
                            foreach (var kv in dict) {
                                if (!removed.Contains<CAD3DNode>(kv.Value) && !missParentGeometries.Contains(kv.Value)) {
                                    if (!getHasTransformDescendant(kv.Value)) {
                                        missParentGeometries.Add(kv.Value);
                                    }
                                }
                            }
                        }
                    }
                }
                // The queued nodes go back into the index; only GeometryNode entries qualify,
                // other node types in the map are skipped.
                foreach (CAD3DNode gn in missParentGeometries) {
                    if (gn is GeometryNode) {
                        boundingBoxMayChange |= AddToBoundingBoxOfEntireGraph(gn as GeometryNode);
                    }
                }
            }
            if (boundingBoxMayChange)
                updateGlobalOffset();
        }

        /// <summary>
        /// Mirror of the preview handler for nodes that have been added: geometry is subscribed and
        /// indexed, and related nodes under a new transformation are taken out of the index.
        /// </summary>
        protected void OnNodesCollectionChangedForGeometry(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {
            List<CAD3DNode> added = null;
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                added = (sender as System.Collections.IEnumerable).OfType<CAD3DNode>().ToList();
            else if (args.NewItems != null)
                added = args.NewItems.OfType<CAD3DNode>().ToList();
            bool boundingBoxMayChange = false;
            if (added != null) {
                // if the added node is transform node, its siblings might gain global offset different from others and become missing parent
                HashSet<CAD3DNode> missParentGeometries = new HashSet<CAD3DNode>();

                foreach (CAD3DNode node in added) {
                    GeometryNode gn = node as GeometryNode;
                    if (gn != null) {
                        // While loading from file, added geometry is neither subscribed nor
                        // indexed here.
                        if (!LoadingNodesFromFileForBoundingBox) {
                            gn.PropertyChangePreview += OnPreviewGeometryNodeChanged;
                            gn.PropertyChangedExtended += OnGeometryNodeChanged;
                            boundingBoxMayChange |= AddToBoundingBoxOfEntireGraph(gn);
                        }
                    } else if (node is TransformationNode && !LoadingNodesFromFileForBoundingBox) {
                        // For an added transformation, every node in its related subtree is queued
                        // for removal from the index, including ones already being added in this
                        // batch.
                        IDNodeMap dict = new IDNodeMap();
                        node.collectAncestorSubtree(dict);
                        foreach (var kv in dict) {
                            if (!missParentGeometries.Contains(kv.Value))
                                missParentGeometries.Add(kv.Value);
                        }
                    }
                }
                foreach (CAD3DNode gn in missParentGeometries) {
                    if (gn is GeometryNode) {
                        boundingBoxMayChange |= RemoveFromBoundingBoxOfEntireGraph(gn as GeometryNode);
                    }
                }
            }
            if (boundingBoxMayChange)
                updateGlobalOffset();
        }

        // return true if offset changed
        private bool updateGlobalOffset() {
            bool offsetChanged = false;
            // A derived graph can forbid offset changes entirely; the method then reports no
            // change.
            if (!CanAlterGlobalOffset())
                return offsetChanged;

            if (!IsDormant && BoxMin != null && BoxMax != null) {
                Vector3D offset = GlobalOffset;
                Vector3D newOffset = new Vector3D(Point3D.Origin, 0.5 * (BoxMin + BoxMax));
                newOffset.Z = 0.0;
                if (1000000 < (newOffset - offset).LengthSquared && External == null) {
                    GlobalOffset = newOffset;
                    offsetChanged = true;
                }
            }
            return offsetChanged;
        }

        public virtual bool getNotifyUpdateOnOriginalFromClean { get { return false; } }

        /// <summary>
        /// Handles a role change by taking the node out of the index, but only when the change
        /// flips whether the node qualifies for the bounding box. The removal itself checks the
        /// node's current role, so it removes only if the node qualified before the change. This
        /// holds when the preview is raised before Role is updated.
        /// </summary>
        private void OnPreviewGeometryNodeChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "Role")    // Role changed from or to this.Role
            {
                GeometryNode node = sender as GeometryNode;
                string oldRole = args.OldValue as string;
                bool hasParent = CanUpdateBoundingBox(node.Children, oldRole);
                string newRole = args.NewValue as string;
                bool hasParent2 = CanUpdateBoundingBox(node.Children, newRole);
                bool boundingBoxMayChange = false;
                if (hasParent != hasParent2) {
                    boundingBoxMayChange = RemoveFromBoundingBoxOfEntireGraph(node);
                }
                if (boundingBoxMayChange)
                    updateGlobalOffset();
            }
        }

        /// <summary>
        /// Re-raises applied-property changes as GeometryNodeAppliedProperty, with the old and new
        /// values taken from the event's property tuple, but not while the graph is dormant.
        /// </summary>
        private void OnGeometryNodeChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "AppliedProperties") {
                if (!IsDormant) {
                    object oldV = args.Properties[args.PropertyName].Item1;
                    object newV = args.Properties[args.PropertyName].Item2;
                    RaisePropertyChanged("GeometryNodeAppliedProperty", oldV, newV);
                }
            } else if (args.PropertyName == "Role") {
                GeometryNode node = sender as GeometryNode;
                string oldRole = args.OldValue as string;
                bool hasParent = CanUpdateBoundingBox(node.Children, oldRole);
                string newRole = args.NewValue as string;
                bool hasParent2 = CanUpdateBoundingBox(node.Children, newRole);
                bool boundingBoxMayChange = false;
                if (hasParent != hasParent2) {
                    boundingBoxMayChange = AddToBoundingBoxOfEntireGraph(node);
                }
                if (boundingBoxMayChange)
                    updateGlobalOffset();
            }
        }
        /// <summary>
        /// Indexes the node's box corners, shifted by GlobalOffset, into six maps: min and max for
        /// each of X, Y and Z. Each map is keyed by the coordinate value, and nodes with an equal
        /// coordinate share one list. It returns true whenever the node qualifies, even if it was
        /// already indexed.
        /// </summary>
        public virtual bool AddToBoundingBoxOfEntireGraph(GeometryNode node) {
            bool updateRequired = false;
            if (node != null && CanUpdateBoundingBox(node.Children, node.Role) && node.CleanEntity != null) {
                // Regenerating fills in a missing BoxMin or BoxMax before the corners are read.
                if (node.CleanEntity.BoxMin == null || node.CleanEntity.BoxMax == null)
                    node.CleanEntity.Regen(0.0);
                List<GeometryNode> nodes;
                Point3D corrMin = node.CleanEntity.BoxMin + GlobalOffset;
                Point3D corrMax = node.CleanEntity.BoxMax + GlobalOffset;
                // min
                if (!_sortedBoxMinX.TryGetValue(corrMin.X, out nodes)) {
                    nodes = new List<GeometryNode>();
                    _sortedBoxMinX.Add(corrMin.X, nodes);
                }
                // The Contains check keeps a node from appearing twice under one key when it is
                // added again.
                if (!nodes.Contains(node))
                    nodes.Add(node);
                if (!_sortedBoxMinY.TryGetValue(corrMin.Y, out nodes)) {
                    nodes = new List<GeometryNode>();
                    _sortedBoxMinY.Add(corrMin.Y, nodes);
                }
                if (!nodes.Contains(node))
                    nodes.Add(node);
                if (!_sortedBoxMinZ.TryGetValue(corrMin.Z, out nodes)) {
                    nodes = new List<GeometryNode>();
                    _sortedBoxMinZ.Add(corrMin.Z, nodes);
                }
                if (!nodes.Contains(node))
                    nodes.Add(node);
                // max
                if (!_sortedBoxMaxX.TryGetValue(corrMax.X, out nodes)) {
                    nodes = new List<GeometryNode>();
                    _sortedBoxMaxX.Add(corrMax.X, nodes);
                }
                if (!nodes.Contains(node))
                    nodes.Add(node);
                if (!_sortedBoxMaxY.TryGetValue(corrMax.Y, out nodes)) {
                    nodes = new List<GeometryNode>();
                    _sortedBoxMaxY.Add(corrMax.Y, nodes);
                }
                if (!nodes.Contains(node))
                    nodes.Add(node);
                if (!_sortedBoxMaxZ.TryGetValue(corrMax.Z, out nodes)) {
                    nodes = new List<GeometryNode>();
                    _sortedBoxMaxZ.Add(corrMax.Z, nodes);
                }
                if (!nodes.Contains(node))
                    nodes.Add(node);
                updateRequired = true;
            }
            return updateRequired;
        }
        /// <summary>
        /// Reverses AddToBoundingBoxOfEntireGraph. It finds the node's entries only if its box and
        /// GlobalOffset produce the same coordinate keys as when it was added. A key whose list
        /// becomes empty is dropped from its map.
        /// </summary>
        public virtual bool RemoveFromBoundingBoxOfEntireGraph(GeometryNode node) {
            bool updateRequired = false;
            if (node != null && CanUpdateBoundingBox(node.Children, node.Role) && node.CleanEntity != null) {
                if (node.CleanEntity.BoxMin == null || node.CleanEntity.BoxMax == null)
                    node.CleanEntity.Regen(0.0);
                List<GeometryNode> nodes = null;
                Point3D corrMin = node.CleanEntity.BoxMin + GlobalOffset;
                Point3D corrMax = node.CleanEntity.BoxMax + GlobalOffset;
                // min
                if (_sortedBoxMinX.TryGetValue(corrMin.X, out nodes)) {
                    nodes.Remove(node);
                    if (!nodes.Any())
                        _sortedBoxMinX.Remove(corrMin.X);
                }
                if (_sortedBoxMinY.TryGetValue(corrMin.Y, out nodes)) {
                    nodes.Remove(node);
                    if (!nodes.Any())
                        _sortedBoxMinY.Remove(corrMin.Y);
                }
                if (_sortedBoxMinZ.TryGetValue(corrMin.Z, out nodes)) {
                    nodes.Remove(node);
                    if (!nodes.Any())
                        _sortedBoxMinZ.Remove(corrMin.Z);
                }
                // max
                if (_sortedBoxMaxX.TryGetValue(corrMax.X, out nodes)) {
                    nodes.Remove(node);
                    if (!nodes.Any())
                        _sortedBoxMaxX.Remove(corrMax.X);
                }
                if (_sortedBoxMaxY.TryGetValue(corrMax.Y, out nodes)) {
                    nodes.Remove(node);
                    if (!nodes.Any())
                        _sortedBoxMaxY.Remove(corrMax.Y);
                }
                if (_sortedBoxMaxZ.TryGetValue(corrMax.Z, out nodes)) {
                    nodes.Remove(node);
                    if (!nodes.Any())
                        _sortedBoxMaxZ.Remove(corrMax.Z);
                }

                updateRequired = true;
            }
            return updateRequired;
        }

        /// <summary>
        /// Does nothing in this class; derived graphs may supply the computation.
        /// </summary>
        public virtual void computeBoundingBox() { }

        /// <summary>
        /// Wraps each non-null entity in a tuple with the name "Preview N", a null PropertyData and
        /// a null label. N counts only non-null entities, so [a, null, b] gives "Preview 1" and
        /// "Preview 2". The input is enumerated twice: once to size the list and once to fill it.
        /// </summary>
        public static List<Tuple<Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> getEntitiesWithData(
            IEnumerable<Eyeshot.Entities.Entity> entities) {
            PropertyData p = null;
            int count = 0;
            var ents = new List<Tuple<Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>(entities.Count());
            foreach (var e in entities) {
                if (e == null)
                    continue;
                count += 1;
                ents.Add(new Tuple<Eyeshot.Entities.Entity, string, PropertyData, LabelModel>( 
                    e, "Preview " + count.ToString(), p, null));
            }
            return ents;
        }


        #region Virtual
        /// <summary>
        /// Geometry transformation is refused by default; derived graphs can opt in.
        /// </summary>
        public virtual bool CanTransformNode(GeometryNode g) { return false; }
        #endregion Virtual

        public bool CanDivide() {
            IEnumerable<GeometryNode> unused;
            // Dividing needs a usable External setting and at least one qualifying geometry node.
            return IsExternalValidForDivide() && HasGeometryForDivide(out unused);
        }

        public bool HasGeometryForDivide(out IEnumerable<GeometryNode> gns) {
            // The filter is lazy and runs again on every enumeration; gns is null when the graph
            // has no geometry enumerator.
            gns = GeometryNodeEnumerator?.Where(gn => IsQualifiedForDivide(gn));
            return gns != null && gns.Any();
        }

        /// <summary>
        /// True only when External is a geometry-less node; that case switches the partition
        /// actions below to their virtual form.
        /// </summary>
        public bool IsExternalGeometryLess { get { return External is GeometryLessNode; } }

        public bool IsExternalValidForDivide() {
            // divide all always divides with External = null
            return External != null || canDivideWithoutExternal;
        }

        /// <summary>
        /// Picks the virtual partition action for a geometry-less External and the ordinary one
        /// otherwise, passing the inactive node lists through.
        /// </summary>
        public PartitionExternalAction CreatePartitionExternalAction(IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null) {
            if (IsExternalGeometryLess)
                return new PartitionVirtualExternalAction(this, inactv_exps, inactv_spls);
            return new PartitionExternalAction(this, inactv_exps, inactv_spls);
        }

        /// <summary>
        /// Without a geometry-less External, a divide-all splitter creates the base action, and a
        /// strata splitter adds a strata action. The strata action is chained into the base
        /// action's PreActions, becomes the result alone if there is no base action, and is not
        /// added if PreActions is null. With neither kind of splitter the result is null.
        /// </summary>
        public PartitionExternalAction CreateChainedPartitionExternalAction(IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls=null) {
            PartitionExternalAction exa = null;
            if (!IsExternalGeometryLess) {
                if (DivideAllOperationNode.AnySplitter(this))
                    exa = new PartitionExternalAction(this, inactv_exps, inactv_spls);
                if (DivideByStrataBoundaryOperation.AnySplitter(this)) {
                    var exa2 = new PartitionExternalByStrataAction(this, inactv_exps, inactv_spls);
                    if (exa == null)
                        exa = exa2;
                    else if(exa.PreActions!= null)
                        exa.PreActions.Add(exa2);
                }
            } else
                exa = new PartitionVirtualExternalAction(this, inactv_exps, inactv_spls);
            return exa;
        }

        /// <summary>
        /// Builds the action and, when the new External is null, appends a post-action that clears
        /// the External state.
        /// </summary>
        public virtual SetExternalAction CreateSetExternalAction(Project project, GeometryNode newVal, bool removeDivided = true) {
            SetExternalAction a = new SetExternalAction(project, this, newVal, removeDivided);
            addClearExternalPostAction(a, newVal);
            return a;
        }

        protected void addClearExternalPostAction(SetExternalAction action, GeometryNode newVal) {
            if (newVal == null)
                action.PostActions.Add(new ClearExternalPostAction(this));
        }

        /// <summary>
        /// Each PostProcess method raises its event only when it has subscribers.
        /// </summary>
        public void PostProcessNodeDeleted(GeometryNode node) {
            RaiseGeometryNodeDeleted?.Invoke(this, node);
        }

        /// <summary>
        /// Unlike the load-operation versions below, this raises even for an empty list.
        /// </summary>
        public void PostProcessNodesDeleted(IList<GeometryNode> nodes) {
            RaiseGeometryNodesDeleted?.Invoke(this, nodes);
        }
        
        public void PostProcessLoadOperationNodeDeleted(LoadOperationNode node) {
            RaiseLoadOperationNodeDeleted?.Invoke(this, node);
        }

        public void PostProcessLoadOperationNodesDeleted(IList<LoadOperationNode> nodes) {
            // An empty list raises nothing, so subscribers never receive empty batches.
            if(nodes.Any())
                RaiseLoadOperationNodesDeleted?.Invoke(this, nodes);
        }

        public void PostProcessLoadOperationNodesCreated(IList<LoadOperationNode> nodes) {
            if (nodes.Any())
                RaiseLoadOperationNodesCreated?.Invoke(this, nodes);
        }
    }
}
