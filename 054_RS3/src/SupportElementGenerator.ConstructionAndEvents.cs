/*
 * Keeps support elements (liners, bolts, PFP, beams) in step with the geometry graph. Event
 * handlers queue affected geometry nodes into per-kind pending sets. On removal they instead drop
 * cached elements and unhook handlers. ConstructSupportElements then drains the sets in a fixed
 * order (liners, bolts, PFP, beams) and refreshes bolt and PFP connectivity. The pending sets, the
 * UID-to-elements dictionaries, _m3D and the two jointers are shared by all of these paths, so
 * queuing must happen before ConstructSupportElements runs. GetElementOn separately maps a lining
 * element's face back to the one mesh element adjacent to it on a given boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.Specialized;
using LORRAVIA;
using EntityOperators.Map;

using devDept.Geometry;


namespace RS3
{
    public partial class SupportElementGenerator : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// True when jointing needs regenerating or any of the liner, bolt, PFP or beam pending
        /// sets is non-empty; pending interface nodes count only through RegenAllJointing.
        /// </summary>
        public bool RegenSupportElements
        {
            get { return RegenAllJointing || _regenLinerNodes.Any() || _regenBoltNodes.Any() || _regenPFPNodes.Any() || _regenBeamNodes.Any(); }
        }
        /// <summary>
        /// Replaces every pending set with a new one built from the current model leaves, so
        /// everything is rebuilt on the next ConstructSupportElements. It also raises
        /// _regenAllSupports, which that method uses to skip the connectivity update when no liners
        /// are pending.
        /// </summary>
        public void SetRegenAllSupports()
        {
            // Only liners reporting HasJoint are queued for interface regeneration, which in turn
            // makes RegenAllJointing true.
            _regenInterfaceNodes = new HashSet<GeometryNode>(_geometry_graph.getModelLeaves().OfType<LinerGeometryNode>().Where(n => n != null && n.HasJoint));
            _regenLinerNodes = new HashSet<LinerGeometryNode>(_geometry_graph.getModelLeaves().OfType<LinerGeometryNode>());
            _regenBoltNodes = new HashSet<IBoltNode>(_geometry_graph.getModelLeaves().OfType<IBoltNode>());
            _regenPFPNodes = new HashSet<PFPGeometryNode>(_geometry_graph.getModelLeaves().OfType<PFPGeometryNode>().ToList());
            _regenBeamNodes = new HashSet<BeamGeometryNode>(_geometry_graph.getModelLeaves().OfType<BeamGeometryNode>().ToList());
            _regenAllSupports = true;
        }
        
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (jointable nodes exist and
        /// PatchFix_SupportElementsUpToDate is false) or interface nodes are pending. Example:
        /// jointable nodes present, PatchFix true, interface set empty gives false.
        /// </summary>
        public bool RegenAllJointing 
        { get { return _geometry_graph.AnyIStrictlyJointableNode() && !PatchFix_SupportElementsUpToDate || ((_regenInterfaceNodes != null) && _regenInterfaceNodes.Any()); } }

        /// <summary>
        /// One-shot request: ConstructSupportElements clears it after a successful JointMesh, so
        /// the mesh is jointed at most once per time this is set.
        /// </summary>
        public bool AllowJointingMesh { get; set; } = false;

        /// <summary>
        /// When true, removes the jointable-node term from RegenAllJointing, leaving only pending
        /// interface nodes able to trigger a full liner rebuild.
        /// </summary>
        public bool PatchFix_SupportElementsUpToDate { get; set; } = false;
        /// <summary>
        /// Returns false only when mesh jointing fails; in that case nothing is rebuilt, the
        /// pending sets are left as they were and AllowJointingMesh stays true. On success errmsg
        /// is empty and all pending sets end up cleared.
        /// </summary>
        public bool ConstructSupportElements(out string errmsg)
        {
            errmsg = "";

            // Captured before the liner set is cleared below, so the connectivity decision at the
            // end still knows whether liners were pending.
            bool regenLinersExist = _regenLinerNodes.Any();
            // Must be read before _regenInterfaceNodes is cleared a few lines down, because
            // clearing it can change RegenAllJointing's result.
            bool regenJointing = RegenAllJointing;
            if (AllowJointingMesh)
            {
                if (!_solidJointer.JointMesh())
                {
                    errmsg = "Error jointing the mesh";
                    return false;
                }
                AllowJointingMesh = false;
            }
            // Interface joint IDs start just after the highest solid joint ID, or at the mesh node
            // count when MaxJID is negative. Example: MaxJID 499 gives 500; MaxJID -1 with 1200
            // mesh nodes gives 1200.
            int interfaceOffsetStart = _solidJointer.MaxJID() >= 0 ? _solidJointer.MaxJID() + 1 : _m3D.Nodes.Count;
            // The interface jointer is reset on every call, even when no liner is rebuilt, and the
            // pending interface set is emptied since its state is already folded into
            // regenJointing.
            _interfaceJointer.Clear(interfaceOffsetStart);
            _regenInterfaceNodes.Clear();

            List<LinerGeometryNode> linerNodesToRegen = new List<LinerGeometryNode>();
            // When jointing is stale, every liner leaf is rebuilt, not just the queued ones, and
            // in stage order.
            if (regenJointing)
            {
                var liners = new HashSet<LinerGeometryNode>(_geometry_graph.getModelLeaves().OfType<LinerGeometryNode>());
                linerNodesToRegen = liners.ToList();
                // Orders by start stage ascending; for equal starts, the liner with the later end
                // stage comes first. Example: A spans S1 to S3, B spans S1 to S2: starts tie, S3
                // is neither less than nor equal to S2, so -1 puts A first.
                linerNodesToRegen.Sort((LinerGeometryNode g1, LinerGeometryNode g2) =>
                {
                    Stage start1, end1;
                    StageIntervals.get_stages(g1, out start1, out end1);
                    Stage start2, end2;
                    StageIntervals.get_stages(g2, out start2, out end2);

                    if (_staged_project.lessThan(start1, start2))
                    {
                        return -1;
                    }
                    else if (_staged_project.lessThanOrEqual(start1, start2))
                    {
                        if (_staged_project.lessThan(end1, end2))
                        {
                            return 1;
                        }
                        else if (_staged_project.lessThanOrEqual(end1, end2))
                        {
                            return 0;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return 1;
                    }
                });
            }
            else if (_regenLinerNodes.Any())
            {
                // Without a jointing rebuild, only liners queued by events are rebuilt, in set
                // order.
                linerNodesToRegen = _regenLinerNodes.ToList();
            }
            if (linerNodesToRegen.Any())
            {
                foreach (LinerGeometryNode ln in linerNodesToRegen)
                {
                    constructLiningElements(ln);
                }

                // Cleared on both paths, so liners already covered by a full rebuild are not
                // rebuilt again next time.
                _regenLinerNodes.Clear();

                // Accessors are rebuilt once after all liners rather than once per liner.
                construct_support_accessors();
            }
            if (_regenBoltNodes.Any())
            {
                foreach (IBoltNode bn in _regenBoltNodes)
                {
                    // The result gates the subscription so the node's handler is attached only
                    // when constructBoltElements reports a first build; attaching on each rebuild
                    // would stack handlers and run bolt_PropertyChanged several times per change.
                    bool isFirstMade = constructBoltElements(bn);
                    if (isFirstMade)
                    {
                        if (bn is GeometryNode g) g.PropertyChanged += this.bolt_PropertyChanged;
                    }
                }
                _regenBoltNodes.Clear();
            }
            if (_regenPFPNodes.Any())
            {
                foreach (PFPGeometryNode pn in _regenPFPNodes)
                {
                    constructPFPElements(pn);
                }

                _regenPFPNodes.Clear();
            }
            if (_regenBeamNodes.Any())
            {
                foreach (BeamGeometryNode bn in _regenBeamNodes)
                {
                    constructBeamElements(bn);
                }

                _regenBeamNodes.Clear();
            }
            // Incremental runs always update connectivity; a run after SetRegenAllSupports does so
            // only if liners were pending. Example: full regen with no liner leaves skips it.
            if (!_regenAllSupports || regenLinersExist)
            {
                update_connectivity();
            }
            // Resets the full-regen flag so the next incremental run updates connectivity again.
            _regenAllSupports = false;
            return true;
        }
        /// <summary>
        /// Re-links every bolt and PFP leaf in the model, regardless of which ones were just
        /// rebuilt; it does nothing when there are none.
        /// </summary>
        void update_connectivity()
        {
            var bolt_nodes = _geometry_graph.getModelLeaves().OfType<IBoltNode>().ToList();
            var pile_nodes = _geometry_graph.getModelLeaves().OfType<PFPGeometryNode>().ToList();

            if (bolt_nodes.Any() || pile_nodes.Any())
            {
                foreach (IBoltNode bn in bolt_nodes)
                {
                    update_bolt_connectivity(bn);
                }
                foreach (PFPGeometryNode pn in pile_nodes)
                {
                    update_pile_connectivity(pn);
                }
            }
        }
        /// <summary>
        /// Ignored while the graph is dormant. Adds of support-role nodes are queued by kind, with
        /// liners whose lining data has an interface also queued for interface regeneration.
        /// Removes drop cached elements and unhook property handlers. Other actions such as Replace
        /// or Reset fall through without effect.
        /// </summary>
        private void geometryNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this._geometry_graph.IsDormant)
            {
                return;
            }
            bool changeOccurred = false;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems == null || e.NewItems.Count <= 0)
                {
                    return;
                }
                foreach (object obj in e.NewItems)
                {
                    if ((obj is BoundaryApplicationGeometryNode) && CAD3DGraph.IsSupportRole((obj as BoundaryApplicationGeometryNode).Role))
                    {
                        BoundaryApplicationGeometryNode node = obj as BoundaryApplicationGeometryNode;
                        if (node is LinerGeometryNode)
                        {
                            this._regenLinerNodes.Add(node as LinerGeometryNode);
                            // The interface flag comes from the LiningData applied by the node's
                            // parent operation.
                            if (((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).HasInterface)
                            {
                                this._regenInterfaceNodes.Add(node);
                            }
                        }
                        else if (node is IBoltNode)
                        {
                            this._regenBoltNodes.Add(node as IBoltNode);
                        }
                        else if (node is PFPGeometryNode)
                        {
                            this._regenPFPNodes.Add(node as PFPGeometryNode);
                        }
                        else if (node is BeamGeometryNode)
                        {
                            this._regenBeamNodes.Add(node as BeamGeometryNode);
                        }
                    }
                }
                // Additions only queue work for ConstructSupportElements, so the accessor rebuild
                // at the end is never reached from here.
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems == null || e.OldItems.Count <= 0)
                {
                    return;
                }
                foreach (object obj2 in e.OldItems)
                {
                    if ((obj2 is BoundaryApplicationGeometryNode) && CAD3DGraph.IsSupportRole((obj2 as BoundaryApplicationGeometryNode).Role))
                    {
                        BoundaryApplicationGeometryNode node2 = obj2 as BoundaryApplicationGeometryNode;
                        if (node2 is LinerGeometryNode)
                        {
                            if (this._linerUID_To_linerElements.ContainsKey(node2.UID))
                            {
                                this._linerUID_To_linerElements.Remove(node2.UID);
                                // Only a liner removal marks a change, because
                                // construct_support_accessors is otherwise rebuilt only after
                                // liner construction.
                                changeOccurred = true;
                            }
                            (node2 as LinerGeometryNode).PropertyChanged -= new PropertyChangedEventHandler(this.liner_PropertyChanged);
                            (((node2 as LinerGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).PropertyChanged -= new PropertyChangedEventHandler(this.liner_PropertyChanged);
                        }
                        else if (node2 is IBoltNode)
                        {
                            if (this._boltUID_To_boltElements.ContainsKey(node2.UID))
                            {
                                this._boltUID_To_boltElements.Remove(node2.UID);
                            }
                            IBoltNode bnode = node2 as IBoltNode;
                            // Removing a freshly created delegate still detaches the handler,
                            // because delegate removal matches on target and method.
                            node2.PropertyChanged -= new PropertyChangedEventHandler(this.bolt_PropertyChanged);
                            bnode.BoltProperty.PropertyChanged -= new PropertyChangedEventHandler(this.bolt_PropertyChanged);
                        }
                        else if (node2 is PFPGeometryNode)
                        {
                            if (this._pfpUID_To_pfpElements.ContainsKey(node2.UID))
                            {
                                this._pfpUID_To_pfpElements.Remove(node2.UID);
                            }
                            (node2 as PFPGeometryNode).PropertyChanged -= new PropertyChangedEventHandler(this.pfp_PropertyChanged);
                            (((node2 as PFPGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData).PropertyChanged -= new PropertyChangedEventHandler(this.pfp_PropertyChanged);
                        }
                        else if (node2 is BeamGeometryNode)
                        {
                            if (this._beamUID_To_beamElements.ContainsKey(node2.UID))
                            {
                                this._beamUID_To_beamElements.Remove(node2.UID);
                            }
                            (node2 as BeamGeometryNode).PropertyChanged -= new PropertyChangedEventHandler(this.beam_PropertyChanged);
                            (((node2 as BeamGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData).PropertyChanged -= new PropertyChangedEventHandler(this.beam_PropertyChanged);
                        }
                    }
                }
            }
            // Set only by removing a liner that had cached elements; a liner removal with no
            // cached entry skips this.
            if (changeOccurred)
            {
                this.construct_support_accessors();
            }
        }

        /// <summary>
        /// When a node's applied property switches between an ExcavationMaterial and a
        /// non-excavation MaterialProperty, every support is queued for regeneration.
        /// </summary>
        private void geometry_graph_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {

            if (args.PropertyName == "GeometryNodeAppliedProperty")
            {
                var firstProp = args.Properties[args.PropertyName].Item1;
                var secondProp = args.Properties[args.PropertyName].Item2;

                // The test is symmetric, so the order of Item1 and Item2 does not matter. Example:
                // ExcavationMaterial to a plain MaterialProperty queues all supports;
                // ExcavationMaterial to ExcavationMaterial does not, and neither does a change
                // where the other side is not a MaterialProperty.
                if (firstProp is ExcavationMaterial && (!(secondProp is ExcavationMaterial) && secondProp is MaterialProperty) ||
                    secondProp is ExcavationMaterial && (!(firstProp is ExcavationMaterial) && firstProp is MaterialProperty))
                {
                    // an excavation material changes to a geomaterial or vice versa:
                    this.SetRegenAllSupports();
                }
            }
        }
        

        // Regenerate liners when the applied properties or the lining properties change:
        private void liner_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Node-level path: only liners that already have cached elements can be requeued,
            // found by matching the sender's UID against the cached keys still in the graph.
            if (args.PropertyName == "AppliedProperties" && sender is LinerGeometryNode)
            {
                foreach (var kvp in this._linerUID_To_linerElements)
                {
                    if (this._geometry_graph.hasNode(kvp.Key))
                    {
                        var node = this._geometry_graph.getNodeFromID(kvp.Key);
                        if ((node as LinerGeometryNode).UID == (sender as LinerGeometryNode).UID)
                        {
                            this._regenLinerNodes.Add(node as LinerGeometryNode);
                            if ((((node as LinerGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).HasInterface)
                            {
                                this._regenInterfaceNodes.Add(node as LinerGeometryNode);
                            }
                        }
                    }
                }
            }
            else if (sender is LiningData)
            {
                // Property-level path: every cached liner whose applied LiningData has the
                // sender's ID is requeued, so one edit to shared lining data can queue many
                // liners.
                foreach (var kvp in this._linerUID_To_linerElements)
                {
                    if (this._geometry_graph.hasNode(kvp.Key))
                    {
                        var node = this._geometry_graph.getNodeFromID(kvp.Key);
                        // The lining data is read through the parent as a LinerOperationNode here,
                        // whereas the other paths read it through PropertyApplicatorNode.
                        var existingNodeProperties = (((LinerGeometryNode)node).ParentOperation as LinerOperationNode).AppliedProperty as LiningData;
                        var newPropertyData = (LiningData)sender;
                        if (existingNodeProperties.ID == newPropertyData.ID)
                        {
                            this._regenLinerNodes.Add(node as LinerGeometryNode);
                            if (newPropertyData.HasInterface)
                            {
                                this._regenInterfaceNodes.Add(node as LinerGeometryNode);
                            }
                        }
                    }
                }
            }
        }

        // Regenerate support when: 
        // - one of the properties changes, or 
        // - the applied properties change (for bolts)
        void bolt_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Both notifications trigger a requeue, but only for bolts with cached elements and
            // only while _facet_mesh is set.
            if (args.PropertyName == "BoltAppProps" || args.PropertyName == "AppliedProperties")
            // "AppliedProperties" is notification for the BoltGeometryNode
            // "BoltAppProps" is notification for BoundaryApplicationGeometryNode
            {
                if (sender is IBoltNode)
                {
                    foreach (var kvp in this._boltUID_To_boltElements)
                    {
                        if (this._geometry_graph.hasNode(kvp.Key))
                        {
                            var node = this._geometry_graph.getNodeFromID(kvp.Key);
                            // Matches on UID because the handler can be attached to several nodes
                            // sharing one method.
                            if ((node as IBoltNode).UID == (sender as IBoltNode).UID && _facet_mesh != null)
                            {
                                this._regenBoltNodes.Add(node as IBoltNode);
                            }
                        }
                    }
                }
            }
            else if (sender is BoltData)
            {
                foreach (var kvp in this._boltUID_To_boltElements)
                {
                    if (this._geometry_graph.hasNode(kvp.Key))
                    {
                        var node = this._geometry_graph.getNodeFromID(kvp.Key);
                        // Bolts are matched by the ID of their BoltProperty, so every bolt using
                        // the changed BoltData is queued.
                        BoltData nodeProp = (node as IBoltNode).BoltProperty;
                        if ((sender as BoltData).ID == nodeProp.ID && _facet_mesh != null)
                        {
                            this._regenBoltNodes.Add(node as IBoltNode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the bolt handler for PFP nodes: node-level changes requeue the matching cached
        /// node, PFPData changes requeue every cached node using that data ID, both only while
        /// _facet_mesh is set.
        /// </summary>
        void pfp_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "PFPAppProps" || args.PropertyName == "AppliedProperties")
            {
                if (sender is PFPGeometryNode)
                {
                    foreach (var kvp in this._pfpUID_To_pfpElements)
                    {
                        if (this._geometry_graph.hasNode(kvp.Key))
                        {
                            var node = this._geometry_graph.getNodeFromID(kvp.Key);
                            if ((node as PFPGeometryNode).UID == (sender as PFPGeometryNode).UID && _facet_mesh != null)
                            {
                                this._regenPFPNodes.Add(node as PFPGeometryNode);
                            }
                        }
                    }
                }
            }
            else if (sender is PFPData)
            {
                foreach (var kvp in this._pfpUID_To_pfpElements)
                {
                    if (this._geometry_graph.hasNode(kvp.Key))
                    {
                        var node = this._geometry_graph.getNodeFromID(kvp.Key);
                        var existingNodeProperties = (((PFPGeometryNode)node).ParentOperation as PFPOperationNode).AppliedProperty as PFPData;
                        var newPropertyData = (PFPData)sender;
                        if (existingNodeProperties.ID == newPropertyData.ID && _facet_mesh != null)
                        {
                            this._regenPFPNodes.Add(node as PFPGeometryNode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern for beams, except the node-level path queues without checking _facet_mesh.
        /// </summary>
        void beam_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "BeamAppProps" || args.PropertyName == "AppliedProperties")
            {
                if (sender is BeamGeometryNode)
                {
                    foreach (var kvp in this._beamUID_To_beamElements)
                    {
                        if (this._geometry_graph.hasNode(kvp.Key))
                        {
                            var node = this._geometry_graph.getNodeFromID(kvp.Key);
                            if ((node as BeamGeometryNode).UID == (sender as BeamGeometryNode).UID)
                            {
                                this._regenBeamNodes.Add(node as BeamGeometryNode);
                            }
                        }
                    }
                }
            }
            else if (sender is BeamData)
            {
                foreach (var kvp in this._beamUID_To_beamElements)
                {
                    if (this._geometry_graph.hasNode(kvp.Key))
                    {
                        var node = this._geometry_graph.getNodeFromID(kvp.Key);
                        var existingNodeProperties = (((BeamGeometryNode)node).ParentOperation as BeamOperationNode).AppliedProperty as BeamData;
                        var newPropertyData = (BeamData)sender;
                        if (existingNodeProperties.ID == newPropertyData.ID && _facet_mesh != null)
                        {
                            this._regenBeamNodes.Add(node as BeamGeometryNode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the cached list in place rather than removing the entry, so an existing beam
        /// keeps its dictionary slot. It then adds one element per node chain found on the beam
        /// when its data is mesh-conforming. If the data is not mesh-conforming or the lookup
        /// fails, the list stays empty. Handlers are attached only when a new dictionary entry is
        /// created.
        /// </summary>
        void constructBeamElements(BeamGeometryNode bmgn)
        {
            if (this._beamUID_To_beamElements.ContainsKey(bmgn.UID))
            {
                this._beamUID_To_beamElements[bmgn.UID].Clear();
            }
            BeamData bd = ((bmgn.ParentOperation as BeamOperationNode).AppliedProperty as BeamData);
            BoundaryApplicationDuration bad = (bmgn.ParentOperation as PropertyApplicatorNode).Duration;
            bool eventSubscriptionRequired = false;
            List<List<List<int>>> fnIDS_list = null;
            List<Vector3D> faceNormalsList = null;
            // Fixed at one row, so the loop body runs once and every element gets row 0.
            int numberOfRowsForBeam = 1;
            for (int row = 0; row < numberOfRowsForBeam; row++)
            {
                if (bd.MeshConforming && this._m3D.GetEdgesAndNormalsOn(bmgn, out fnIDS_list, out faceNormalsList, false))
                {
                    BeamElement.BeamElementType et = BeamElement.BeamElementType.MESHCONFORMING;
                    // fnIDS_list and faceNormalsList are parallel by index f; each face's chains
                    // of node IDs all take that face's normal.
                    for (int f = 0; f < fnIDS_list.Count; f++)
                    {
                        var fnIDS_temp = fnIDS_list[f];
                        var faceNormal = faceNormalsList[f];
                        foreach (List<int> fnIDS in fnIDS_temp)
                        {
                            List<Point3D> beam_nodes = new List<Point3D>(fnIDS.Count);
                            fnIDS.ForEach(i => beam_nodes.Add(this._m3D.Nodes[i].Clone() as Point3D));
                            // Each element carries its points, the node IDs, the installation and
                            // removal stages of the applied duration, and the face normal.
                            BeamElement be = new BeamElement(et, row, beam_nodes, fnIDS, bad.InstallationStage, bad.RemovalStage, faceNormal);
                            if (this._beamUID_To_beamElements.ContainsKey(bmgn.UID))
                            {
                                this._beamUID_To_beamElements[bmgn.UID].Add(be);
                            }
                            else
                            {
                                eventSubscriptionRequired = true;
                                this._beamUID_To_beamElements.Add(bmgn.UID, new List<BeamElement>() { be });
                            }
                        }
                    }
                }
            }
            // Connectivity is built even when no elements were created.
            constructBeamConnectivity(bmgn);
            // subscribe to events to update when property is changed:
            if (eventSubscriptionRequired)
            {
                // Subscribe to events to update when property is changed:
                bmgn.PropertyChanged += beam_PropertyChanged;
                // Both the node and its BeamData are watched, matching the two branches of
                // beam_PropertyChanged.
                bd.PropertyChanged += beam_PropertyChanged;
            }
        }
        // Get the element that lies on the boundary bgn (given by bgn_uid) 
        // and contains the face described by input LiningElement le. 
        int GetElementOn(string bgn_uid, ILiningElement le)
        {
            // Returns -1 on every failure path: missing mesh or graph, unknown boundary, failed
            // subentity lookup, face not found, or no single match.
            if (_m3D == null || _geometry_graph == null)
            {
                return -1;
            }
            BoundaryApplicationGeometryNode bgn = this._geometry_graph.getNodeFromID(bgn_uid) as BoundaryApplicationGeometryNode;
            if (bgn == null)
            {
                return -1;
            }
            // Collects the IDs of all mesh elements on every geometry subentity of the boundary.
            HashSet<int> boundary_eIDs = new HashSet<int>();
            KeyedHashset<string, EntityPiece> Allsubents;
            if (!this._geometry_graph.GetSubentitiesOnBoundary(bgn, out Allsubents))
            {
                return -1;
            }
            foreach (var gsUID in Allsubents?.Select(p => p.Key))
            {
                HashSet<int> eIDs;
                if (_m3D.GeometryUID_To_ElementIDs.TryGetValue(gsUID, out eIDs))
                {
                    boundary_eIDs.AddRange<int>(eIDs);
                }
            }
            // The unjointed node IDs are used since they are what the face-to-element map is keyed
            // by.
            IReadOnlyList<int> nIDs = le.nIDs_unjointed;
            List<int> rnIDs = _m3D.ReverseFaceNodeOrder(nIDs).ToList();
            List<int> adjIDs = new List<int>();
            // A face may be stored in either winding, so the node list is tried as given and then
            // reversed.
            if (!_m3D.FaceNodeIDs_To_AdjElementIDs.TryGetValue(nIDs.ToList(), out adjIDs) && !_m3D.FaceNodeIDs_To_AdjElementIDs.TryGetValue(rnIDs, out adjIDs))
            {
                return -1;
            }
            var intersectingIDs = adjIDs.Intersect(boundary_eIDs);
            // Exactly one adjacent element must lie on the boundary. Example: a face shared by
            // elements 10 and 11, with only 11 on the boundary, gives 11; if both or neither are
            // on it the result is -1.
            return intersectingIDs?.Count() == 1 ? intersectingIDs.First() : -1;
        }
    }
}
