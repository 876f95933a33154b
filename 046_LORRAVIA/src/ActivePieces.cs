/*
 * Keeps the user's current selection and stored selection groups for a CAD view, and the list of
 * active graph nodes. Hits from the guide and tree-view changes come in through the modify and
 * select methods. Entity pieces are added to a delayed observable set directly. Geometry nodes
 * only get their IsSelected flag set and reach the set through OnGeometrySelectionChanged, which
 * AttachNewNodes wires to each node. When the set finalizes a batch, per-level face, edge, vertex
 * and node lists are rebuilt for property pages. Named selection groups can be written to and
 * rebuilt from an archive table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GeneralLib;
using System.Collections.Specialized;
using System.Windows;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using devDept.Serialization;
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA.IO;
namespace LORRAVIA
{
    /// <summary>
    /// MVVP design pattern:
    /// Provide a join between the CM-2 (view Independent) Graphs and the WPF overlays: 
    /// 1. Which objects Have been selected by the user  (SelectedGeometry)
    /// 2. Which objects will ultimately Update CM-2 State  (ActiveNodeList)
    /// 
    /// A. The User has selected a number of objects that transcend properties pages.  
    ///    This selection can be transferred to the property page of the object and the
    ///    associated overlay visualizer.
    /// </summary>
    public class ActivePieces : PropertyChangedRaiser
    {
        /// <summary>
        /// The constructor wires the selection set's CollectionFinalized to the sub-list rebuild
        /// and the active list's CollectionChanged to ActiveNode upkeep. _activeNodeList already
        /// exists here because field initializers run before the constructor body. The role is set
        /// through its setter, so it is stored as "Geology".
        /// </summary>
        public ActivePieces(string proj_id = "")
        {
            _selected_geometries = new DelayedObservableHashSet<IViewIndependentEntityWrapper>();
            _selected_geometries.CollectionFinalized += OnSelectionFinalized;
            _activeNodeList.CollectionChanged += OnActiveNodeListContentsChanged;
            Guide = new CADGuide(proj_id);
            PropertyChangedExtended += OnActiveNodeListChanged;
            RoleForCADInteraction = "Geology";
        }
        public event EventHandler<SelectionGroup> SelectionGroupAdded;
        public event EventHandler<SelectionGroup> SelectionGroupRemoved;
        /// <summary>
        /// Stored selection groups, keyed by each group's id; the same id is used as the archive
        /// key.
        /// </summary>
        Dictionary<string, SelectionGroup> _stored_selections = new Dictionary<string, SelectionGroup>();
        /// <summary>
        /// save_selection treats a null result from this lookup as an unknown id.
        /// </summary>
        public SelectionGroup selection_group_by_id(string id)
        {
            return _stored_selections.Get(id);
        }
        /// <summary>
        /// Copies the keys into a new array, so callers can add or remove groups while iterating
        /// it.
        /// </summary>
        public string[] selection_group_ids => _stored_selections.Keys.ToArray();
        /// <summary>
        /// The table is dropped and recreated first, so groups removed since the last save do not
        /// survive in the archive.
        /// </summary>
        public void save_in_archive(string table_key, LORRAVIA.IO.Archiver archive)
        {
            archive.remove_arbitrary_value_table(table_key);
            archive.create_key_value_storage(table_key);
            foreach (var group in _stored_selections.Values)
            {
                //全体で持っている selection groups のそれぞれについて流れは：
                //id の保存
                //内容の uid の保存
                //内容の piece の保存 が必要となる。
                //保存形式はバイト列の頭から name, uids 数, pieces 数, uids, pieces の uid, level, ref_id の順。
                //@param: uids は保存したい色々なデータにある uid をすべて波の皮を剥いた形で入れる。
                //@param: piece はデータにある pieces も同じ。
                var data =  
                      group.name    .GetBytes()
                .Concat(BitConverter.GetBytes(group.uids.Count))
                .Concat(BitConverter.GetBytes(group.pieces.Count))
                .Concat(group.uids          .GetBytes())
                .Concat(group.pieces.Select(p => p.Node?.UID ?? "").GetBytes())
                .Concat(group.pieces.Select(p => (int)p.EntityLevel).GetBytes())
                .Concat(group.pieces.Select(p => p.RefID)      .GetBytes());

                // The three per-piece sequences each enumerate group.pieces, which is unchanged in
                // between, so the i-th uid, level and ref id written belong to the same piece. A
                // piece with no Node is written with an empty uid.
                archive.add_key_value_to_storage(table_key, group.id, data.ToArray());
            }
        }

        /// <summary>
        /// Rebuilds each stored group from its byte record by reading fields in the order
        /// save_in_archive wrote them, using the GeomGraph of the given project to resolve uids.
        /// Nothing happens when the table does not exist.
        /// </summary>
        public void load_from_archive(CAD3DProject project, string table_key, LORRAVIA.IO.Archiver archive)
        {
            if (!archive.exist_key_value_storage(table_key)) return;
            foreach ((string key, byte[] data) in archive.get_all_key_value_pairs(table_key)) {
                //data と model から、
                //各データの形式に合った元々の入力を取り出す。
                //そこから id, name が取り出される
                int p = 0, q = 0;
                // q returns the number of bytes the name took, and p advances by that amount
                // before the two Int32 counts, which take 4 bytes each.
                var name = data.ToString(0, out q); p += q;
                //　残った配置を追って、残りの uid, pieces: id, h', ref_id を取り出す
                var uids_length = BitConverter.ToInt32(data, p); p += 4;
                var pieces_length = BitConverter.ToInt32(data, p); p += 4;
                var uids = data.ToStringArray(out q, p, uids_length);           p += q;
                var uid_to_element = data.ToStringArray(out q, p, pieces_length).ToArray(); p += q;
                // Each per-piece Int32 array takes pieces_length * 4 bytes; for 3 pieces the level
                // array takes 12 bytes and the ref id array starts 12 bytes later.
                var entity_level_to_element = data.ToInt32Array(p, pieces_length*4).ToArray(); p+= pieces_length * 4;
                var ref_id_to_element = data.ToInt32Array(p, pieces_length * 4).ToArray(); p += pieces_length * 4;
                // Re-registers the group under its archived key, so the id stays stable and
                // SelectionGroupAdded fires for every loaded group.
                add_selection_group(name, key);
                // Pieces whose stored uid no longer resolves to a node in the graph are dropped,
                // so a reloaded group can hold fewer pieces than were saved.
                var pieces = Enumerable.Range(0, pieces_length).Where(i => project.GeomGraph.getGraphGeometryNodeFromID(uid_to_element[i]) != null).Select(i => new EntityPiece(project.GeomGraph.getGraphGeometryNodeFromID(uid_to_element[i]), (EntityLevel)entity_level_to_element[i], ref_id_to_element[i]));
                //グラフから uid を使って、select する。
                var displayable_uids = uids.Select(project.GeomGraph.getGraphGeometryNodeFromID).OfType<IViewIndependentEntityWrapper>();
                //更に h' を使って、詳しい選択された pices を選び出す
                //新しい Selection Group に保存する。

                save_selection(key, displayable_uids.Concat(pieces), false);
            }
        }

        /// <summary>
        /// An empty id gets a fresh Guid. An id that already exists is overwritten by a new empty
        /// group, and SelectionGroupAdded fires again. The id actually used is returned.
        /// </summary>
        public string add_selection_group(string name, string id = "")
        {
            id = id.Length == 0 ? Guid.NewGuid().ToString() : id;
            var group = new SelectionGroup(id) { name = name, uids = new HashSet<string>(), pieces = new HashSet<EntityPiece>() };
            _stored_selections[id] = group;
            SelectionGroupAdded?.Invoke(this, group);
            return id;
        }
        /// <summary>
        /// Ids with no stored group are ignored. add=false clears the group first. GeometryNodes
        /// add only their UID, EntityPieces are kept whole, and any other element type is skipped.
        /// Both targets are HashSets, so repeats collapse.
        /// </summary>
        public void save_selection(string id, IEnumerable<IViewIndependentEntityWrapper> elements, bool add)
        {
            var stored_selection = _stored_selections.Get(id);
            if (stored_selection == null) return;
            if (!add)
            {
                stored_selection.uids.Clear();
                stored_selection.pieces.Clear();
            }
            stored_selection.uids  .AddRange(elements.OfType<GeometryNode>().Select(gn => gn.UID));
            stored_selection.pieces.AddRange(elements.OfType<EntityPiece>());
        }
        /// <summary>
        /// Finds the group's key by comparing values with ==. When nothing matches, FirstOrDefault
        /// yields a default pair whose Key is null, so the method returns without raising
        /// SelectionGroupRemoved.
        /// </summary>
        public void remove_selection(SelectionGroup group)
        {
            var id = _stored_selections.FirstOrDefault(x => x.Value == group).Key;
            if (id == null) return;
            _stored_selections.Remove(id);
            SelectionGroupRemoved?.Invoke(this, group);
        }
        
        /// <summary>
        /// A named group that holds node UIDs and entity pieces. Only name raises change
        /// notifications; uids and pieces are plain sets that add_selection_group creates empty.
        /// </summary>
        public class SelectionGroup : PropertyChangedRaiser
        {
            public SelectionGroup(string id)
            {
                this.id = id;
            }
            public enum EntityType
            {
                GeometryNode,
                EntityPiece,
            }
            public string id { get; }
            string _name;
            public string name 
            {
                get => _name;
                set 
                {
                    // Skips the notification when the name is unchanged.
                    if (_name == value) return;
                    _name = value;
                    RaisePropertyChanged(nameof(name));
                } 
            }
            public HashSet<string> uids { get; set;  }
            public HashSet<EntityPiece> pieces { get; set; }
        }



        // Selected Geometry
        public const string SUB_ENTITY_VIEW_CHANGED = "Sub Entity View Changed";
        /* A1.*/
        // Geometry Selection
        private List<CAD3DNode> _previewResetNodes;
        /// <summary>
        /// The live selection. It holds EntityPieces added here and nodes added by
        /// OnGeometrySelectionChanged. Its finalize event drives CreateSubCollections.
        /// </summary>
        DelayedObservableHashSet<IViewIndependentEntityWrapper> 
            _selected_geometries;//モデルツリーのチェック状態とか。
                                 /* A2.*/
        IReadOnlyList<IViewIndependentEntityWrapper> _selectedFaces;
        /// <summary>
        /// These per-level lists stay null until the first CreateSubCollections call. After that,
        /// each rebuild replaces them with new lists instead of changing them in place.
        /// </summary>
        IReadOnlyList<IViewIndependentEntityWrapper> _selectedEdges;
        IReadOnlyList<IViewIndependentEntityWrapper> _selectedVertices;
        IReadOnlyList<IViewIndependentEntityWrapper> _selectedNodes;

        // Active Nodes
        DelayedObservableCollection<CAD3DNode> _activeNodeList = new DelayedObservableCollection<CAD3DNode>();
        /// <summary>
        /// Set only through the ActiveNode setter. It is non-null only while the active list holds
        /// exactly one node.
        /// </summary>
        CAD3DNode _activeNode = null;
        ReadOnlyDelayedObservableCollection<CAD3DNode> _roActiveNodeList;

        // this is the role that we are working on.
        string _role_for_cad_interaction = "";
        /// <summary>
        /// Bit filter checked with HasFlag against the hit piece's level in
        /// modifyGeometrySelectionWithHit. It starts at ANY.
        /// </summary>
        protected EntityLevel _entityLevelSelectionFilter = EntityLevel.ANY;

        /// <summary>
        /// ProxiedSubject values are de-duplicated first, so several proxies of one subject are
        /// applied once. ForceNotification on the set is then called after the whole batch.
        /// </summary>
        public void select(IEnumerable<ISelectableEntityModel> selectables, bool select, object selectionChangedContext)
        {
            select_or_deselect(getDistinctSelectableSubjects(selectables), select, selectionChangedContext);
            _selected_geometries.ForceNotification();
        }
        protected IEnumerable<ISelectableModel> getDistinctSelectableSubjects(IEnumerable<ISelectableEntityModel> selectables)
        {
            return selectables.Select(s => s.ProxiedSubject).Distinct();
        }
        private void select_or_deselect(IEnumerable<ISelectableModel> selectables, bool select, object selectionChangedContext)
        {
            if (selectables == null) return;
            // Rejects the selection set itself as input, since the loop below would change that
            // set while enumerating it. ClearSelection passes a ToArray copy, so it is not
            // rejected.
            if (_selected_geometries == selectables || SelectedGeometry == selectables) return;
            // EntityPieces are collected and applied with one AddRange or RemoveRange. Nodes and
            // other selectables only get setIsSelected and do not touch the set here.
            var pieces_list = new List<EntityPiece>();
            foreach (var s in selectables){
                if (s is EntityPiece p) {
                    pieces_list.Add(p);
                } else if (s is GeometryNode n) {
                    n.setIsSelected(select, selectionChangedContext);
                } else if (s != null) {
                    s.setIsSelected(select, selectionChangedContext);
                }
            }
            if (select) {
                _selected_geometries.AddRange(pieces_list);
            } else {
                _selected_geometries.RemoveRange(pieces_list);
            }
           
        }
        /// <summary>
        /// Single-item form of the method above, with the same routing: pieces go into or out of
        /// the set, and everything else gets setIsSelected.
        /// </summary>
        private void select_or_deselect(ISelectableModel selectable, bool select, object selectionChangedContext)
        {
            if (selectable == null) return;
            if (selectable is EntityPiece p)
            {
                if (select) {
                    _selected_geometries.Add(p);
                } else {
                    _selected_geometries.Remove(p);
                }
            } else if(selectable is GeometryNode n) {
                n.setIsSelected(select, selectionChangedContext);
            } else {
                selectable.setIsSelected(select, selectionChangedContext);
            }
        }

        /// <summary>
        /// Pieces are split into to-add and to-remove lists before anything changes, so each
        /// membership test sees the set as it was on entry. Nodes and other selectables flip their
        /// own IsSelected.
        /// </summary>
        private void toggle(IEnumerable<ISelectableModel> selectables, object selectionChangedContext)
        {
            if (selectables == null) return;
            if (_selected_geometries == selectables || SelectedGeometry == selectables) return;
            var list = new List<EntityPiece>();
            var list2 = new List<EntityPiece>();
            foreach (var s in selectables){
                if (s is EntityPiece p)
                {
                    if (_selected_geometries.Contains(p)) {
                        list2.Add(p);
                    } else {
                        list.Add(p);
                    }
                } else if (s is GeometryNode n) {
                    n.setIsSelected(!n.IsSelected, selectionChangedContext);
                } else if (s != null) {
                    s.setIsSelected(!s.IsSelected, selectionChangedContext);
                }
            }
            _selected_geometries.AddRange(list);
            _selected_geometries.RemoveRange(list2);
        }
        /// <summary>
        /// Single-item toggle. A piece is added when absent and removed when present; any other
        /// selectable inverts IsSelected.
        /// </summary>
        private void toggle(ISelectableModel selectable, object selectionChangedContext)
        {
            if (selectable == null) return;
            if (selectable is EntityPiece p){
                if (!_selected_geometries.Contains(p)) {
                    _selected_geometries.Add(p);
                } else {
                    _selected_geometries.Remove(p);
                }
            } else if (selectable is GeometryNode n) {
                n.setIsSelected(!n.IsSelected, selectionChangedContext);
            } else {
                selectable.setIsSelected(!selectable.IsSelected, selectionChangedContext);
            }
        }
        /// <summary>
        /// Applies a selection behaviour to the guide's current hit piece. SET clears the whole
        /// selection first, even when nothing is hit or the filter rejects the hit.
        /// ForceNotification runs on every path.
        /// </summary>
        public void modifyGeometrySelectionWithHit(SelectionBehaviour selectionBehaviour, object selectionChangedContext, bool doubleClickSelect)
        {
            if (selectionBehaviour == SelectionBehaviour.SET) {
                ClearSelection(selectionChangedContext);
            }
            if (HitPiece != null){
                // The hit passes when its level is in the filter, or when the filter includes ANY
                // and the hit is an EntityPiece.
                if (EntityLevelSelectionFilter.HasFlag(HitPiece.EntityLevel) || (EntityLevelSelectionFilter.HasFlag(EntityLevel.ANY) && HitPiece is EntityPiece)){
                    ISelectableModel subject;
                    // A double click on a piece acts on its whole ViewIndependentNode instead of
                    // the piece.
                    if (doubleClickSelect && HitPiece is EntityPiece) subject = HitPiece.ViewIndependentNode;
                    else subject = HitPiece.ProxiedSubject;
                    switch (selectionBehaviour){
                    case SelectionBehaviour.SET:
                        select_or_deselect(subject, true, selectionChangedContext);
                        break;
                    case SelectionBehaviour.UNSET:
                        select_or_deselect(subject, false, selectionChangedContext);
                        break;
                        // Adds connected colinear edges for an edge hit or same-component faces
                        // for a face hit, without clearing first. For other levels
                        // component_pieces stays null and select_or_deselect returns at its null
                        // check.
                        case SelectionBehaviour.COMPONENT:
                            if (!(HitPiece is EntityPiece p)) break;
                            List<EntityPiece> component_pieces = null;
                            if (p.EntityLevel == EntityLevel.EDGE) {
                                component_pieces = Geometer.GetConnectedColinearEdges(p);
                            } else if (p.EntityLevel == EntityLevel.FACE) {
                                component_pieces = Geometer.GetFacesOfTheSameComponent(p);
                            }
                            //IEnumerable<ISelectableEntityModel> → IEnumerable<ISelectableModel>
                            select_or_deselect(component_pieces?.Select(pc => (ISelectableEntityModel)pc)?.ToArray(), true, selectionChangedContext);
                        break;
                    case SelectionBehaviour.TOGGLE:
                        // A double click with TOGGLE selects the whole node instead of flipping
                        // it.
                        if (doubleClickSelect && HitPiece is EntityPiece) {
                            select_or_deselect(subject, true, selectionChangedContext);
                        } else { 
                            toggle(subject, selectionChangedContext);
                        }
                        break;
                    }
                }
            }
            _selected_geometries.ForceNotification();
        }
        /// <summary>
        /// Bulk form for a set of selectables. Unlike the hit form, SET here does not clear the
        /// existing selection first. COMPONENT and any other behaviour match no case and change
        /// nothing.
        /// </summary>
        public void modifyGeometrySelectionWithHit(SelectionBehaviour selectionBehaviour, IEnumerable<ISelectableEntityModel> selectables, object selectionChangedContext)
        {
            if (selectables == null) return;
            var set1 = getDistinctSelectableSubjects(selectables);

            switch (selectionBehaviour)
            {
                case SelectionBehaviour.SET:
                    select_or_deselect(set1, true, selectionChangedContext);
                    _selected_geometries.ForceNotification();
                    break;
                case SelectionBehaviour.UNSET:
                    select_or_deselect(set1, false, selectionChangedContext);
                    _selected_geometries.ForceNotification();
                    break;
                case SelectionBehaviour.TOGGLE:
                    toggle(set1, selectionChangedContext);
                    _selected_geometries.ForceNotification();
                    break;
            }
        }

        /// <summary>
        /// Groups pieces under their node UID. It returns null for null input and skips null pieces
        /// and pieces whose UID is null or empty. For example, faces 3 and 7 of node "A" give one
        /// key "A" holding both pieces.
        /// </summary>
        public KeyedHashset<string, EntityPiece> EntityPiecesPerGeometryNodeUID(IEnumerable<EntityPiece> pcs)
        {
            if (pcs == null) return null;
            var gnode_edge_dict = new KeyedHashset<string, EntityPiece>();
            foreach (var sel in pcs) {
                var entity = sel?.ViewIndependentNode.UID;
                if (!string.IsNullOrEmpty(entity)){
                    gnode_edge_dict.Add(entity, sel); 
                }
            }
            return gnode_edge_dict;
        }

        //converts the selected edges into their reference ids, and return it as a list.
        //This provides a cleaner parse of the input that is not proxied anywhere.
        //the node is the input
        public IEnumerable<int> GetSelectedPieceIDsForNode(EntityLevel level, string nodeUID)
        {
            // Stays null for any level other than FACE, EDGE or VERTEX.
            IEnumerable<int> list = null;
            IReadOnlyList<IViewIndependentEntityWrapper> sel = null;
            switch (level){
                case EntityLevel.FACE:
                    sel = SelectedFaces;
                    break;
                case EntityLevel.EDGE:
                    sel = SelectedEdges;
                    break;
                case EntityLevel.VERTEX:
                    sel = SelectedVertices;
                    break;
            }
            // The sub-list is also null before the first CreateSubCollections, which also leaves
            // the result null.
            if (sel != null){
                // The query is lazy but bound to the list instance read above. Since rebuilds swap
                // in new lists, enumerating later still reflects the selection at call time. Note
                // that it matches on p.Node.UID.
                list = sel.Where(iview => (iview as EntityPiece) is EntityPiece p && p.Node.UID == nodeUID).Select(iview => (iview as EntityPiece).RefID);
            }
            return list;
        }
        //converts the selected faces into their bounding edges, and return it as a list.
        //This provides a cleaner parse of the input that is not proxied anywhere.
        //the node is the input
        public List<EntityPiece> BoundingEdgesFromSelected()
        {
            // Returns null when no faces are selected. It returns an empty list when none of the
            // owning nodes has the mesh maps needed below.
            var edgeSel = SelectedFaces;
            if (edgeSel == null || edgeSel.Count == 0)
            {
                return null;
            }
            var gnode_edge_dict = EntityPiecesPerGeometryNodeUID(SelectedFaces.Select(fpc => fpc as EntityPiece));
            var edge_sels = new List<EntityPiece>();
            foreach (var gn_pcs_pair in gnode_edge_dict){
                var pieces_hashset = gn_pcs_pair.Value; //面.
                // For each node, the selected face RefIDs are mapped back to mesh triangle indices
                // through MTtoFace.GetReverse. The union of triangles then goes to
                // GetContourEdges.
                if (pieces_hashset.Count < 1) {continue;}
                var gnode = pieces_hashset.First()?.ViewIndependentNode; //面から Node.
                var sub = gnode?.Sub; //Node が持つ mesh

                if ( sub == null ||  sub.MTtoFace == null || sub.Mesh == null || sub.EdgeVertsToEdgeID == null){
                    continue;
                }
                var tris = new HashSet<int>();
                foreach (var pieces in pieces_hashset) { //注目面集合の面から h.
                    if (sub.MTtoFace.GetReverse(pieces.RefID, out var faceReferers)){ //sub-mesh から triangle-indices に戻す.
                        foreach (var rf in faceReferers) { //trianlge-index.
                            // For example, faces with RefIDs 2 and 5 mapping to triangles {10,11}
                            // and {12} give tris = {10,11,12}. The HashSet drops triangles reached
                            // twice.
                            tris.Add(rf);
                        }
                    }
                }
                // Contour edges come back as vertex-index pairs (Item1, Item2). A failed call
                // skips only this node.
                var success = MeshUtility.Edge.GetContourEdges(tris.Select(mtid => sub.Mesh.Ts[mtid]).ToArray(), out var contour_edge_indices);
                if (!success) continue;
                
                foreach (var edge in contour_edge_indices) {
                    if (!MeshUtility.IsInvalid(edge)){
                        // The vertex pair is turned into the node's edge index. A negative result
                        // means no matching edge, and no piece is produced for it.
                        var index = SubEntityUtility.GetEdgeIndexFromVertexIndices(sub.EdgeVertsToEdgeID, edge.Item1, edge.Item2);
                        if (index >= 0){
                            edge_sels.Add(new EntityPiece(gnode, EntityLevel.EDGE, index));
                        }
                    }
                }
            }
            return edge_sels;
        }
        /// <summary>
        /// Follows the same per-node triangle and contour steps as BoundingEdgesFromSelected, but
        /// returns vertex pieces instead of edge pieces.
        /// </summary>
        public List<EntityPiece> BoundingVertsFromSelectedFaces()
        {
            var edgeSel = SelectedFaces;
            if (edgeSel == null || edgeSel.Count == 0)
            {
                return null;
            }
            var gnode_edge_dict = EntityPiecesPerGeometryNodeUID(SelectedFaces.Select(fpc => fpc as EntityPiece));
            var edge_sels = new List<EntityPiece>();
            foreach (var gn_pcs_pair in gnode_edge_dict){
                var pieces_hashset = gn_pcs_pair.Value;
                if (pieces_hashset.Count < 1) continue;
                var gnode = pieces_hashset.First()?.ViewIndependentNode;
                var sub = gnode?.Sub;

                if (sub == null || sub.MTtoFace == null || sub.Mesh == null || sub.EdgeVertsToEdgeID == null){
                    continue;
                }
                var tris = new HashSet<int>();
                foreach (var pieces in pieces_hashset){
                    if (sub.MTtoFace.GetReverse(pieces.RefID, out var faceReferers)){
                        foreach (var rf in faceReferers){
                            tris.Add(rf);
                        }
                    }
                }
                var success = MeshUtility.Edge.GetContourEdges(tris.Select(mtid => sub.Mesh.Ts[mtid]).ToArray(), out var contour_edge_indices);
                if (!success) continue;
                
                // Both ends of every contour pair are flattened and de-duplicated; pairs (1,2),
                // (2,3) and (3,1) give vertices 1, 2 and 3. Indices outside Mesh.Vs are skipped.
                foreach (var i in contour_edge_indices.SelectMany(ue => new int[] { ue.Item1, ue.Item2 }).Distinct()) {
                    if (sub.Mesh.Vs.IsValidIndex(i)){
                        edge_sels.Add(new EntityPiece(gnode, EntityLevel.VERTEX, i));
                    }
                }
            }
            return edge_sels;
        }
        public void ClearSelection(object selectionChangedContext)
        {
            // Deselects a snapshot of everything currently selected. The ToArray copy gets past
            // the self-check in select_or_deselect, and the loop never walks the live set.
            select_or_deselect(_selected_geometries.ToArray(), false, selectionChangedContext);
        }
        /// <summary>
        /// Use to pass the events (Captured in GraphOpenGLCADControl) back to the Observer (MainWindow).
        /// This is a bidirectional path, otherwise, We would just make ActivePieces and observe
        /// SelectionChangedEvent on its own.
        /// </summary>
        public event SelectionStateChangedEventHandler SelectionStateChangedEvent;
        /// <summary>
        /// Sends a selection event to listener, presumably MainWindow
        /// </summary>
        /// <param name="args"></param>
        public void reportSelectionEvent(SelectionStateChangedEventArgs args)
        {
            // Forwards the args unchanged, with this object as sender.
            SelectionStateChangedEvent?.Invoke(this, args);
        }
        /// <summary>
        /// Subscribers attach straight to the selection set's CollectionChanged, with nothing in
        /// between.
        /// </summary>
        public event NotifyCollectionChangedEventHandler SelectionChanged
        {
            add
            {
                _selected_geometries.CollectionChanged += value;
            }
            remove
            {
                _selected_geometries.CollectionChanged -= value;
            }
        }
        public event NotifyCollectionFinalized SelectionFinalized
        {
            add
            {
                _selected_geometries.CollectionFinalized += value;
            }
            remove
            {
                _selected_geometries.CollectionFinalized -= value;
            }
        }
        /// <summary>
        /// The sub-lists are rebuilt before SUB_ENTITY_VIEW_CHANGED is raised, so listeners that
        /// read SelectedFaces and the rest in response see the new contents.
        /// </summary>
        void OnSelectionFinalized(object sender)
        {
            CreateSubCollections();
            RaisePropertyChanged(SUB_ENTITY_VIEW_CHANGED);
        }

        /// <summary>
        /// Handler for a node's IsSelectedChangedEvent, wired in AttachNewNodes. The sender must be
        /// an IViewIndependentEntityWrapper. Only an entry that actually entered or left the set
        /// changes the active list, and then only when its level is ENTITY, so repeated events add
        /// no duplicate active nodes.
        /// </summary>
        public void OnGeometrySelectionChanged(object sender, ValueChangedEventArgs<bool> args)
        {
            var ent = sender as IViewIndependentEntityWrapper;
            if (ent.IsSelected){
                if (_selected_geometries.Add(ent))
                {
                    if (ent.EntityLevel == EntityLevel.ENTITY)
                    {
                        _activeNodeList.Add(ent.ViewIndependentNode);
                    }
                }
            }else{
                if (_selected_geometries.Remove(ent))
                {
                    if (ent.EntityLevel == EntityLevel.ENTITY)
                    {
                        _activeNodeList.Remove(ent.ViewIndependentNode);
                    }
                }
            }
        }

        /// <summary>
        /// The handler is detached before IsSelected is cleared, so clearing does not route through
        /// OnGeometrySelectionChanged. Entries tied to the node are therefore removed here by hand.
        /// </summary>
        void DetachRemovedNodes(IEnumerable<CAD3DNode> removedNodes)
        {
            // Matching entries are collected first and removed after the loop, because removing
            // inside the foreach over _selected_geometries would change the set while it is
            // enumerated.
            var removedSelectedNodes = new HashSet<IViewIndependentEntityWrapper>();
            foreach (var rm in removedNodes)
            {
                if (rm is GeometryNode gn) {
                    gn.IsSelectedChangedEvent -= OnGeometrySelectionChanged;
                    gn.IsSelected = false;

                    foreach (var sel in _selected_geometries){
                        if (sel.ViewIndependentNode == gn){
                            removedSelectedNodes.Add(sel);
                        }
                    }
                }
            }
            foreach (var remSelNode in removedSelectedNodes){
                _selected_geometries.Remove(remSelNode);
            }
            // Null entries are skipped when leaving the active list.
            foreach (var rm in removedNodes){
                if (rm != null){
                    _activeNodeList.Remove(rm);
                }
            }
        }

        /// <summary>
        /// Subscribes each new GeometryNode so its selection changes reach
        /// OnGeometrySelectionChanged. Other node types are not wired.
        /// </summary>
        void AttachNewNodes(IEnumerable<CAD3DNode> newNodes)
        {
            foreach (var n in newNodes){
                if (n is GeometryNode gn) {
                    gn.IsSelectedChangedEvent += OnGeometrySelectionChanged;
                }
            }
            return;
        }

        /// <summary>
        /// Runs before the node collection changes. For Reset it snapshots the current contents so
        /// that OnNodesCollectionChanged can diff against them. For other actions except Move it
        /// detaches the old items now.
        /// </summary>
        public void OnNodesPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Reset){
                _previewResetNodes = new List<CAD3DNode>((sender as System.Collections.IEnumerable).Cast<CAD3DNode>());

            }else if (args.OldItems != null && args.Action != NotifyCollectionChangedAction.Move){
                DetachRemovedNodes(args.OldItems.Cast<CAD3DNode>());
            }
        }

        //Should maintain that it doesn't overlap with that on DataMinerGraphSpace,
        //becauase we only want to keep track of the "Active Nodes" that the user sees on the TreeView
        public void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // After a Reset, nodes absent from the snapshot count as added, and nodes present in
            // both are taken out of the snapshot. Whatever is left counts as removed. Before [A,B]
            // and after [B,C] gives added C and removed A.
            if (args.Action == NotifyCollectionChangedAction.Reset){
                var added = new List<CAD3DNode>();
                foreach (var newNode in (sender as System.Collections.IEnumerable).Cast<CAD3DNode>().ToList()){
                    // If no preview snapshot was taken, every current node counts as added and
                    // none as removed.
                    if (_previewResetNodes == null || !_previewResetNodes.Contains(newNode)){
                        added.Add(newNode);

                    }else if (_previewResetNodes != null){
                        _previewResetNodes.Remove(newNode);
                    }
                }
                var removed = new List<CAD3DNode>();
                if (_previewResetNodes != null){
                    removed.AddRange(_previewResetNodes);
                    // The snapshot is cleared so the next Reset starts fresh.
                    _previewResetNodes = null;
                }
                AttachNewNodes(added);
                DetachRemovedNodes(removed);
            }else if (args.NewItems != null && args.Action != NotifyCollectionChangedAction.Move) {
                AttachNewNodes(args.NewItems.Cast<CAD3DNode>());
            }
        }

        /// <summary>
        /// Rebuilds each per-level list from the selection set and raises its property right after.
        /// Each list becomes a new instance, so references obtained earlier keep their old
        /// contents. A null set yields four empty lists.
        /// </summary>
        protected void CreateSubCollections()
        {
            _selectedFaces = new List<IViewIndependentEntityWrapper>();
            if (_selected_geometries != null)
            {
                if (_selected_geometries.Any(v => v.EntityLevel == EntityLevel.FACE))
                {
                    _selectedFaces = _selected_geometries.Where(v => v.EntityLevel == EntityLevel.FACE).ToList();
                }
            }
            RaisePropertyChanged("SelectedFaces");

            _selectedEdges = new List<IViewIndependentEntityWrapper>();
            if (_selected_geometries != null){
                if (_selected_geometries.Any(v => v.EntityLevel == EntityLevel.EDGE)){
                    _selectedEdges = _selected_geometries.Where(v => v.EntityLevel == EntityLevel.EDGE).ToList();
                }
            }
            RaisePropertyChanged("SelectedEdges");

            _selectedVertices = new List<IViewIndependentEntityWrapper>();
            if (_selected_geometries != null){
                if (_selected_geometries.Any(v => v.EntityLevel == EntityLevel.VERTEX)){
                    _selectedVertices = _selected_geometries.Where(v => v.EntityLevel == EntityLevel.VERTEX).ToList();
                }
            }
            RaisePropertyChanged("SelectedVertices");

            _selectedNodes = new List<IViewIndependentEntityWrapper>();
            if (_selected_geometries != null){
                // Nodes are picked by type, GeometryNode, rather than by EntityLevel as the other
                // three lists are.
                if (_selected_geometries.Any(v =>v is GeometryNode)){
                    _selectedNodes = _selected_geometries.Where(v => v is GeometryNode).ToList();
                }
            }
            RaisePropertyChanged("SelectedNodes");
        }
        public IReadOnlyCollection<IViewIndependentEntityWrapper> SelectedGeometry
        {
            get { return _selected_geometries; }
        }
        public IReadOnlyList<IViewIndependentEntityWrapper> SelectedFaces
        {
            get { return _selectedFaces; }
        }
        public IReadOnlyList<IViewIndependentEntityWrapper> SelectedEdges
        {
            get { return _selectedEdges; }
        }
        public IReadOnlyList<IViewIndependentEntityWrapper> SelectedVertices 
        {
            get { return _selectedVertices; }
        }
        public IReadOnlyList<IViewIndependentEntityWrapper> SelectedNodes
        {
            get { return _selectedNodes; }
        }

        public void clearActiveNodes()
        {
            // OperationNodes are captured before Clear so they can be told they are inactive
            // afterwards. Other node types get no notice.
            var ractiveNodes = _activeNodeList.OfType<OperationNode>().ToList();
            _activeNodeList.Clear();
            foreach (var ractiveNode in ractiveNodes) { ractiveNode.RaiseIsActiveChanged(false); }
        }

        /// <summary>
        /// GeometryNodes go through their selected flag. Any other node joins the active list once
        /// and must be an OperationNode, since the cast below throws InvalidCastException
        /// otherwise.
        /// </summary>
        public void addNodeToSelection(CAD3DNode node, object selectionChangedContext)
        {
            if (node is GeometryNode gn){
                gn.setIsSelected(true, selectionChangedContext);
            }else{
                if (!_activeNodeList.Contains(node))
                {
                    _activeNodeList.Add(node);
                    ((OperationNode)node).RaiseIsActiveChanged(true);
                }
            }
        }

        public void removeNodeFromSelection(CAD3DNode node, object selectionChangedContext)
        {
            // Unlike addNodeToSelection, non-OperationNodes are removed here without being
            // notified, rather than failing a cast.
            if (node is GeometryNode gn){
                gn.setIsSelected(false, selectionChangedContext);
            }else{
                _activeNodeList.Remove(node);
                if ((node is OperationNode node2))
                {
                    node2.RaiseIsActiveChanged(false);
                }
            }
        }

        public void toggleActiveNodes()
        {
            // Raises an ActiveNode change with the same old and new value, so listeners refresh
            // without the node changing.
            RaisePropertyChanged("ActiveNode", ActiveNode, ActiveNode);
        }

        public CAD3DNode ActiveNode
        {
            get { return _activeNode; }
            private set
            {
                // Raises only on a real change and passes both old and new values.
                if (_activeNode != value)
                {
                    CAD3DNode old = _activeNode;
                    _activeNode = value;
                    RaisePropertyChanged("ActiveNode", old, value);
                }
            }
        }

        public ReadOnlyDelayedObservableCollection<CAD3DNode> ActiveNodeList
        {
            get
            {
                // The read-only wrapper over _activeNodeList is created on first access and reused
                // afterwards.
                if (_roActiveNodeList == null){
                    _roActiveNodeList = new ReadOnlyDelayedObservableCollection<CAD3DNode>(_activeNodeList);
                }
                return _roActiveNodeList;
            }
        }

        public void OnActiveNodeListContentsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // ActiveNode is the only element when the list holds exactly one node. With 0 or 2 or
            // more nodes it becomes null.
            if (ActiveNodeList.Count == 1){
                ActiveNode = ActiveNodeList[0];
            }else{
                ActiveNode = null;
            }
            RaisePropertyChanged("ActiveNodeListCollection");
        }

        /// <summary>
        /// Subscribed to this object's own PropertyChangedExtended in the constructor. It applies
        /// the same one-node rule when a change named "ActiveNodeList" is raised.
        /// </summary>
        public void OnActiveNodeListChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveNodeList")
            {
                if (ActiveNodeList.Count == 1)
                {
                    ActiveNode = ActiveNodeList[0];
                }
                else
                {
                    ActiveNode = null;
                }
            }
        }


        /// <summary>
        /// Display tab names are mapped to CAD3DGraph role constants, and "Geology" is stored
        /// literally. Unknown strings are stored as given. Null is ignored and the previous role
        /// kept.
        /// </summary>
        public string RoleForCADInteraction
        {
            get { return _role_for_cad_interaction; }
            set
            {
                if (value != null)
                {
                    switch (value)
                    {
                        case "Geology":
                            _role_for_cad_interaction = "Geology";
                            break;
                        case "Excavations":
                            _role_for_cad_interaction = CAD3DGraph.EXCAVATION_ROLE;
                            break;
                        case "Support":
                            _role_for_cad_interaction = CAD3DGraph.SUPPORT_TAB_ROLE;
                            break;
                        case "Groundwater":
                            _role_for_cad_interaction = CAD3DGraph.WATERSURFACE_ROLE;
                            break;
                        case "Seismic Data":
                            _role_for_cad_interaction = CAD3DGraph.SEISMIC_DATA_ROLE;
                            break;
                        case "Loads":
                            _role_for_cad_interaction = CAD3DGraph.LOAD_ROLE;
                            break;
                        case "Restraints":
                            _role_for_cad_interaction = CAD3DGraph.DISPLACEMENT_ROLE;
                            break;
                        case "Dynamic":
                            _role_for_cad_interaction = CAD3DGraph.DYNAMIC_BC_ROLE;
                            break;
                        case "Mesh":
                            _role_for_cad_interaction = CAD3DGraph.MESH_ROLE;
                            break;
                        case "Compute":
                            _role_for_cad_interaction = CAD3DGraph.COMPUTE_TAB;
                            break;
                        case "Results":
                            _role_for_cad_interaction = CAD3DGraph.QUERY_ROLE;
                            break;
                        default:
                            _role_for_cad_interaction = value;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new list on each read. The DISPLACEMENT_ROLE gives "Geology" plus
        /// EXCAVATION_ROLE. Every other role gives itself plus CONSTRUCTION_ROLE.
        /// </summary>
        public List<String> RolesForCADInteraction
        {
            get
            {
                List<String> rv = new List<string>();
                if(RoleForCADInteraction == CAD3DGraph.DISPLACEMENT_ROLE)
                {
                    rv.Add("Geology");
                    rv.Add(CAD3DGraph.EXCAVATION_ROLE);
                }
                else
                {
                    rv.Add(RoleForCADInteraction);
                    rv.Add(CAD3DGraph.CONSTRUCTION_ROLE);
                }
                return rv;
            }
        }

        public CADGuide Guide { get; private set; }

        /// <summary>
        /// The node behind the guide's current piece, or null when there is no guide or no guide
        /// piece.
        /// </summary>
        public GeometryNode HitNode
        {
            get
            {
                if (Guide != null) if (Guide.GuidePiece != null) return Guide.GuidePiece.ViewIndependentNode;
                return null;
            }
        }

        /// <summary>
        /// The piece under the cursor as tracked by the guide. modifyGeometrySelectionWithHit reads
        /// it.
        /// </summary>
        public ISelectableEntityModel HitPiece
        {
            get
            {
                return Guide?.GuidePiece;
            }
        }

        public devDept.Geometry.Point3D HitPoint
        {
            get
            {
                return Guide?.GuidePoint;
            }
        }

        /// <summary>
        /// Raises a change with the old and new values, and only when the filter actually changes.
        /// </summary>
        public EntityLevel EntityLevelSelectionFilter
        {
            get { return _entityLevelSelectionFilter; }
            set
            {
                if (_entityLevelSelectionFilter != value)
                {
                    EntityLevel old = _entityLevelSelectionFilter;
                    _entityLevelSelectionFilter = value;
                    RaisePropertyChanged("EntityLevelSelectionFilter", old, value);
                }
            }
        }
    }
}
