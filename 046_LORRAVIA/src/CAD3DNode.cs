/*
 * Keeps a directed graph of CAD 3D nodes in which each node holds ordered, observable lists of
 * parents and children. Edits to those lists raise property-change notifications, and child edits
 * are also reported to the node's CAD3DGraph. Extension helpers collect ancestors or descendants
 * and wire geometry nodes into an operation node, optionally inside the graph's total suppression.
 * Another helper finds the volumes that share faces with a target through a
 * FaceColouredBoundaryMap. IDNodeMap and the comparer identify nodes by UID, and the traversals
 * carry visited sets so that shared nodes and cycles are not walked twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    public static class CAD3DNodeExtension
    {
        /// <summary>
        /// Callback that ConnectNodesToOperation runs on its extra node list once the links are in
        /// place and before suppression ends.
        /// </summary>
        public delegate void ProcessCAD3DNode(IEnumerable<CAD3DNode> ns);

        /// <summary>
        /// Children is created on first read and never returns null, so for a non-null node this is
        /// just an empty-children check; a null node is neither an end node nor a root node.
        /// </summary>
        public static bool IsEndNode(this CAD3DNode n)
        {
            return n?.Children != null && n.Children.Count == 0;
        }

        public static bool IsRootNode(this CAD3DNode n)
        {
            return n?.Parents != null && n.Parents.Count == 0;
        }

        /// <summary>
        /// The collection doubles as the visited set: a T that is already in it ends the walk,
        /// which stops repeats through shared nodes. Nodes that are not T are never recorded and
        /// are simply passed through. With T = GeometryNode and A -&gt; Op -&gt; B, the result is
        /// {A, B}.
        /// </summary>
        public static void CollectDescendants<T>(this CAD3DNode n, HashSet<T> collection)
            where T : CAD3DNode
        {
            if (n is null || collection is null || n is T && !collection.Add(n as T) || n.Children is null)
            {
                return;
            }
            foreach (var c in n.Children)
            {
                c.CollectDescendants(collection);
            }
        }

        /// <summary>
        /// Mirror of CollectDescendants that follows Parents instead of Children, with the same
        /// rule: only T nodes are recorded and checked against the set.
        /// </summary>
        public static void CollectAncestors<T>(this CAD3DNode n, HashSet<T> collection)
            where T : CAD3DNode
        {
            if (n is null || collection is null || n is T && !collection.Add(n as T) || n.Parents is null)
            {
                return;
            }
            foreach (var p in n.Parents)
            {
                p.CollectAncestors(collection);
            }
        }

        /// <summary>
        /// Returns the other volumes that share faces with the target. Every failure path returns
        /// an empty list: no usable face map, a failed CleanConcat, a target without face data, or
        /// a failed FID2FIDs. Faces are keyed as (volume UID, face id) pairs taken from
        /// Sub.MTtoFace.ReverseKeys.
        /// </summary>
        public static List<GeometryNode> GetConnectedVolumesUsingFaceMap(GeometryNode targetVolume, IEnumerable<GeometryNode> allVolumes, FaceColouredBoundaryMap faceMap = null)
        {
            var connectedVolumes = new HashSet<GeometryNode>();
            if (faceMap is null)
            {
                // A caller can pass one prebuilt map to reuse it across many targets; otherwise a
                // map is built here from all the volumes.
                faceMap = FaceColouredBoundaryMap.Create(allVolumes);
            }
            // The second null test covers Create returning null. CleanConcat must succeed because
            // its triangles and face lookup feed FID2FIDs below.
            if (faceMap is null || !faceMap.CleanConcat(out var cleanTriangles, out var cleanWeldedVertices, out var fid2UIDFID))
            {
                return connectedVolumes.ToList();
            }

            // Face ids are paired with the owning volume's UID, so equal face ids from different
            // volumes stay distinct.
            var targetVolumeFIDs = new HashSet<(string, int)>();
            var allVolumesFIDs = new HashSet<(string, int)>();
            if (targetVolume?.Sub?.MTtoFace?.ReverseKeys is null)
            {
                return connectedVolumes.ToList();
            }
            foreach (int tvFID in targetVolume.Sub.MTtoFace.ReverseKeys)
            {
                targetVolumeFIDs.Add((targetVolume.UID, tvFID));
            }
            if (!targetVolumeFIDs.Any())
            {
                return connectedVolumes.ToList();
            }
            // Volumes with no face data are skipped, so none of their faces can show up as
            // related.
            foreach (GeometryNode gn in allVolumes)
            {
                if (gn?.Sub?.MTtoFace?.ReverseKeys is null)
                {
                    continue;
                }
                var fids = new HashSet<int>();
                foreach (int fid in gn.Sub.MTtoFace.ReverseKeys)
                {
                    allVolumesFIDs.Add((gn.UID, fid));
                    fids.Add(fid);
                }
            }

            // targetFIDs is read below as a lookup from a (UID, face id) pair to its related
            // pairs.
            if (!faceMap.FID2FIDs(cleanTriangles, fid2UIDFID, out var targetFIDs, true, null, allVolumesFIDs))
            {
                return connectedVolumes.ToList();
            }
            var relatedFIDs = new HashSet<(string, int)>();
            foreach (var tfid in targetVolumeFIDs)
            {
                if (targetFIDs.TryGetValue(tfid, out var relateds))
                {
                    foreach (var related in relateds)
                    {
                        // Only the face's own pair is dropped. Other faces of the target may stay,
                        // because the target volume itself is excluded further down. Example:
                        // target "A" face 3 relates to (A,3), (B,7) and (A,5); relatedFIDs gets
                        // (B,7) and (A,5), the UID set is {A, B}, and the result is [B].
                        if (related.Item1 != targetVolume.UID || related.Item2 != tfid.Item2)
                        {
                            relatedFIDs.Add(related);
                        }
                    }
                }
            }
            var relatedUIDsSet = relatedFIDs.Select(_ => _.Item1).Distinct().ToHashSet();
            // Only volumes present in allVolumes can be returned, and the target is never
            // returned, even when it is related to itself.
            foreach (GeometryNode gn in allVolumes)
            {
                if (gn != targetVolume && relatedUIDsSet.Contains(gn.UID))
                {
                    connectedVolumes.Add(gn);
                }
            }
            return connectedVolumes.ToList();
        }
    }

    public static class OperationNodeExtension
    {
        /// <summary>
        /// Each non-null pgns node gets op attached and is added as a parent of op; each non-null
        /// cgns node becomes a child of op with op as its parent. Neither list is checked for
        /// duplicates. op needs a GeomGraph, because addChild reports to it. The result is true
        /// only when op ends with at least one parent and one child, and links that existed before
        /// this call also count.
        /// </summary>
        public static bool ConnectNodesToOperation(this OperationNode op, IEnumerable<GeometryNode> pgns, IEnumerable<GeometryNode> cgns, IEnumerable<CAD3DNode> nws, CAD3DNodeExtension.ProcessCAD3DNode d, CAD3DGraph g = null, bool suppression = true)
        {
            if (op is null || pgns is null || cgns is null)
            {
                return false;
            }
            // total suppression to avoid double invalidating of op
            if (suppression)
            {
                // Nothing is suppressed when g is null, even if suppression is true.
                g?.BeginTotalSuppression();
            }
            foreach (var p in pgns.Where(_ => _ is not null))
            {
                p.attachOperation(op);
                op.addParent(p);
            }
            foreach (var c in cgns.Where(_ => _ is not null))
            {
                op.addChild(c);
                c.addParent(op);
            }
            // d runs while suppression is still on, so any changes it makes fall under the same
            // suppression; nws may be null and is passed on as is.
            d?.Invoke(nws);
            if (suppression)
            {
                g?.EndTotalSuppression();
            }
            return (op.Children is not null && op.Children.Count > 0) && (op.Parents is not null && op.Parents.Count > 0);
        }
    }

    /// <summary>
    /// Two nodes are equal when their UIDs compare equal; two nulls are equal, and one null is
    /// never equal to a node.
    /// </summary>
    public class CAD3DNodeEqualityComparer : IEqualityComparer<CAD3DNode>
    {
        public bool Equals(CAD3DNode x, CAD3DNode y)
        {
            bool areEqual = false;
            if (x is null)
            {
                if (y is null) { areEqual = true; }
                else { areEqual = false; }
            }
            else if (y is null)
            {
                areEqual = false;
            }
            else
            {
                areEqual = 0 == x.UID.CompareTo(y.UID);
            }
            return areEqual;
        }

        /// <summary>
        /// The node and its UID must be non-null here, or a NullReferenceException is thrown.
        /// </summary>
        public int GetHashCode(CAD3DNode node)
        {
            return node.UID.GetHashCode();
        }
    }

    /// <summary>
    /// Dictionary from UID to node that doubles as the visited set for the subtree walks.
    /// </summary>
    public class IDNodeMap : Dictionary<string, CAD3DNode>
    {
        /// <summary>
        /// Unlike Dictionary.Add, a UID that is already present is not an error: the stored node is
        /// kept and false is returned.
        /// </summary>
        public bool Add(CAD3DNode node)
        {
            bool wasnt_there = false;

            if (!ContainsKey(node.UID))
            {
                base.Add(node.UID, node);
                wasnt_there = true;
            }
            return wasnt_there;
        }

        /// <summary>
        /// Removes whatever node is stored under this UID, even if it is a different object from
        /// the one passed in.
        /// </summary>
        public bool Remove(CAD3DNode node)
        {
            return Remove(node.UID);
        }

        public bool Contains(string uid)
        {
            return ContainsKey(uid);
        }

        public bool Contains(CAD3DNode node)
        {
            return ContainsKey(node.UID);
        }

        public IReadOnlyList<CAD3DNode> ToValueList()
        {
            return Values.ToList();
        }

        /// <summary>
        /// Cast throws InvalidCastException if any stored node is not a T.
        /// </summary>
        public IReadOnlyList<T> ToDerivedValueList<T>()
            where T : CAD3DNode
        {
            return Values.Cast<T>().ToList();
        }
    }

    /// <summary>
    /// Abstract graph node. Links go only through the add, set, remove and clear methods, and
    /// outside code sees them through read-only wrappers.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{GetType()} Name: {Name} UID: {UID} Role: {Role}")]
    public abstract class CAD3DNode : CADNode, IIdentifierModel
    {
        public static readonly string STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY = "StartingStage";
        /// <summary>
        /// The read-only wrappers are created lazily over the writable lists, so observers get
        /// change events but cannot modify the lists.
        /// </summary>
        private ReadOnlyObservableCollection<CAD3DNode> _roParents;
        private ObservableCollection<CAD3DNode> _parentsWritable = new();
        private ReadOnlyObservableCollection<CAD3DNode> _roChildren;
        private ObservableCollection<CAD3DNode> _childrenWritable = new();
        /// <summary>
        /// Writing this field directly skips the listener disconnect and reconnect that the
        /// GeomGraph setter performs.
        /// </summary>
        protected CAD3DGraph _geomGraph;
        // This is to check the subclasses if they are of the roles that are allowed in this func 
        protected delegate bool can_set_applicable_role(ICollection<string> roles);

        // This is to set the subclasses role according to which of their applicable roles it is
        protected delegate string role_retriever(ICollection<string> roles);

        public virtual bool CanEditNodeName { get; set; } = true;

        private string _nodeType = "Node";

        private string _role = "";

        /// <summary>
        /// New nodes start in the construction role. The rename handler is attached before the
        /// graph is set, and the graph goes through the GeomGraph setter so that listeners get
        /// connected; base receives null for the staged project when there is no graph.
        /// </summary>
        public CAD3DNode(string uid, string name, CAD3DGraph graph)
            : base(uid, name, graph?.StagedProject)
        {
            _role = CAD3DGraph.CONSTRUCTION_ROLE;
            IsDormant = false;
            PropertyChanged += NodePropertyChanged;
            if (graph is not null)
            {
                GeomGraph = graph;
            }
        }

        /// <summary>
        /// Explicit IIdentifierModel members that simply forward to the node's own UID and Name.
        /// </summary>
        string IIdentifierModel.UID
        {
            get
            {
                return UID;
            }
        }

        string IIdentifierModel.Name
        {
            get
            {
                return Name;
            }
        }

        private void NodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Name))
            {
                // Keeps the graph's name index in step with renames; a node without a graph has
                // no index to update.
                GeomGraph?.NodeNames.UpdateName(UID, Name);
            }
        }

        /// <summary>
        /// The key a keyed handler of this node is registered under: the node's UID with the
        /// handler's type and name, so each node holds one registration per handler.
        /// </summary>
        protected string generateDelegateKey(System.Reflection.MethodInfo method)
        {
            // Example: UID "n1" and method Foo declared on X.Y give "n1:X.Y.Foo".
            return UID + ":" + method?.DeclaringType?.FullName + "." + method?.Name;
        }

        /// <summary>
        /// The key depends only on the method, so a removal matches only when it passes a delegate
        /// for the same method as the one that was added.
        /// </summary>
        protected void addKeyedEventHandler(Action<object, PropertyChangedExtendedEventArgs> d)
        {
            GeomGraph?.AddListener(generateDelegateKey(d?.Method), d);
        }

        protected void rmvKeyedEventHandler(Action<object, PropertyChangedExtendedEventArgs> d)
        {
            GeomGraph?.RmvListener(generateDelegateKey(d?.Method));
        }

        /// <summary>
        /// Never null; repeated reads return the same wrapper instance.
        /// </summary>
        public ReadOnlyObservableCollection<CAD3DNode> Parents
        {
            get
            {
                if (_roParents is null)
                {
                    _roParents = new ReadOnlyObservableCollection<CAD3DNode>(_parentsWritable);
                }
                return _roParents;
            }
        }

        /// <summary>
        /// Pads with null slots up to newSize and never shrinks; addParent later fills the first
        /// null slot.
        /// </summary>
        protected virtual void growParents(int newSize)
        {
            for (int i = _parentsWritable.Count; i < newSize; i++)
            {
                _parentsWritable.Add(null);
            }
        }

        /// <summary>
        /// Fills the first null slot, or appends when there is none, so slots padded by growParents
        /// or cleared with setParent(i, null) get reused. Parents [A, null, B] plus C become [A, C,
        /// B]. The same parent can be added twice. Unlike addChild, nothing is reported to the
        /// graph.
        /// </summary>
        public virtual void addParent(CAD3DNode p)
        {
            int parentIndex = -1;
            for (int i = 0; i < _parentsWritable.Count; i++)
            {
                if (_parentsWritable[i] is null)
                {
                    parentIndex = i;
                    break;
                }
            }
            if (parentIndex == -1)
            {
                _parentsWritable.Add(p);
                parentIndex = _parentsWritable.Count - 1;
            }
            _parentsWritable[parentIndex] = p;
            RaisePropertyChanged(nameof(Parents), null, p);
        }

        /// <summary>
        /// index must already exist (ArgumentOutOfRangeException otherwise); call growParents first
        /// to make room. Passing null leaves an empty slot whose position is kept.
        /// </summary>
        public virtual void setParent(int index, CAD3DNode p)
        {
            CAD3DNode old = _parentsWritable[index];
            _parentsWritable[index] = p;
            RaisePropertyChanged(nameof(Parents), old, p);
        }

        /// <summary>
        /// Removes only the first occurrence, and RemoveAt shifts the later parents down, which
        /// changes their indices, unlike setParent(i, null).
        /// </summary>
        public virtual bool removeParent(CAD3DNode p)
        {
            bool hadIt = false;
            int found = _parentsWritable.IndexOf(p);
            if (found != -1)
            {
                _parentsWritable.RemoveAt(found);
                RaisePropertyChanged(nameof(Parents), p, null);
                hadIt = true;
            }
            return hadIt;
        }

        protected virtual void clearParents()
        {
            // The parents are copied before Clear so that each removed parent, including null
            // slots, can still be reported as the old value.
            var oldParents = new List<CAD3DNode>(Parents);
            _parentsWritable.Clear();
            foreach (var old in oldParents)
            {
                RaisePropertyChanged(nameof(Parents), old, null);
            }
        }

        /// <summary>
        /// Never null; built lazily like Parents.
        /// </summary>
        public ReadOnlyObservableCollection<CAD3DNode> Children
        {
            get
            {
                if (_roChildren is null)
                {
                    _roChildren = new ReadOnlyObservableCollection<CAD3DNode>(_childrenWritable);
                }
                return _roChildren;
            }
        }

        protected virtual void growChildren(int newSize)
        {
            for (int i = _childrenWritable.Count; i < newSize; i++)
            {
                _childrenWritable.Add(null);
            }
        }

        /// <summary>
        /// Same slot reuse as addParent, plus an Add report to GeomGraph. GeomGraph must be
        /// non-null here and in every child-editing method below.
        /// </summary>
        public virtual void addChild(CAD3DNode c)
        {
            int childIndex = -1;
            for (int i = 0; i < _childrenWritable.Count; i++)
            {
                if (_childrenWritable[i] is null)
                {
                    childIndex = i;
                    break;
                }
            }
            if (childIndex == -1)
            {
                _childrenWritable.Add(c);
                childIndex = _childrenWritable.Count - 1;
            }
            _childrenWritable[childIndex] = c;
            RaisePropertyChanged(nameof(Children), null, c);

            GeomGraph.HandleNodeChildrenChanged(this, NotifyCollectionChangedAction.Add, c);
        }

        /// <summary>
        /// The graph gets a Remove of the old child followed by an Add of the new one, even when
        /// either of them is null.
        /// </summary>
        protected virtual void setChild(int index, CAD3DNode c)
        {
            CAD3DNode old = _childrenWritable[index];
            _childrenWritable[index] = c;
            RaisePropertyChanged(nameof(Children), old, c);

            GeomGraph.HandleNodeChildrenChanged(this, NotifyCollectionChangedAction.Remove, old);
            GeomGraph.HandleNodeChildrenChanged(this, NotifyCollectionChangedAction.Add, c);
        }

        /// <summary>
        /// Removes only the first occurrence and shifts later children down, then reports the
        /// removal to the graph.
        /// </summary>
        public virtual bool removeChild(CAD3DNode c)
        {
            bool hadIt = false;
            int found = _childrenWritable.IndexOf(c);
            if (found != -1)
            {
                _childrenWritable.RemoveAt(found);
                RaisePropertyChanged(nameof(Children), c, null);

                GeomGraph.HandleNodeChildrenChanged(this, NotifyCollectionChangedAction.Remove, c);

                hadIt = true;
            }
            return hadIt;
        }

        /// <summary>
        /// Each old child gets its own property notification, but the graph receives a single
        /// Remove with a null item rather than one report per child.
        /// </summary>
        protected virtual void clearChildren()
        {
            var oldChildren = new List<CAD3DNode>(Children);
            _childrenWritable.Clear();
            foreach (var old in oldChildren)
            {
                RaisePropertyChanged(nameof(Children), old, null);
            }

            GeomGraph.HandleNodeChildrenChanged(this, NotifyCollectionChangedAction.Remove, null);
        }

        public string NodeType
        {
            get
            {
                return _nodeType;
            }
            // Notifies only on a real change; subclasses such as OperationNode extend the value
            // from their constructors.
            protected set
            {
                if (value != _nodeType)
                {
                    string old = _nodeType;
                    _nodeType = value;
                    RaisePropertyChanged(nameof(NodeType), old, value);
                }
            }
        }

        /// <summary>
        /// The label that names this node kind in saved files (NodeWriter writes it as the node's object label).
        /// </summary>
        public string FileLabel { get; protected set; }

        /// <summary>
        /// A null Role gives an empty string; an empty Role still gives the "Role:\t" prefix.
        /// </summary>
        public string getDescription()
        {
            return Role is null ? string.Empty : "Role:\t" + Role;
        }

        [SearchablePropertyAttribute(true, true)]
        public string Role
        {
            get
            {
                return _role;
            }
            set
            {
                if (value != _role)
                {
                    string old = _role;
                    // The preview is sent before the field changes, so preview listeners still see
                    // the old role in place.
                    PreviewPropertyChange(nameof(Role), old, value, null);
                    _role = value;
                    RaisePropertyChanged(nameof(Role), old, value);
                }
            }
        }

        /// <summary>
        /// Roles come from the graph, or are null when there is no graph. check decides whether
        /// they can be used and retriever picks one. A null or empty pick fails, and a good pick
        /// goes through the Role setter so that notifications fire.
        /// </summary>
        protected virtual bool set_applicable_role(can_set_applicable_role check, role_retriever retriever)
        {
            if (check is null || retriever is null)
            {
                return false;
            }

            var applicable_roles = GeomGraph?.GetApplicableRoles(this);
            if (!check(applicable_roles))
            {
                return false;
            }
            string applicable_role = retriever(applicable_roles);
            if (string.IsNullOrEmpty(applicable_role))
            {
                return false;
            }
            Role = applicable_role;
            return true;
        }

        /// <summary>
        /// Takes the first role when at least one applies; fails when there is no graph or the list
        /// is empty.
        /// </summary>
        public virtual bool SetFirstApplicableRole()
        {
            can_set_applicable_role check = roles => roles is not null && roles.Count > 0;
            role_retriever retriever = roles => roles.First();
            return set_applicable_role(check, retriever);
        }

        /// <summary>
        /// Succeeds only when exactly one role applies, so it never picks between several.
        /// </summary>
        public virtual bool SetOnlyApplicableRole()
        {
            can_set_applicable_role check = roles => roles is not null && roles.Count is 1;
            role_retriever retriever = roles => roles.First();
            return set_applicable_role(check, retriever);
        }

        public string GroupRole
        {
            get
            {
                return GetGroupRole();
            }
        }

        /// <summary>
        /// Subclasses can override this to report a group role that differs from Role.
        /// </summary>
        public virtual string GetGroupRole()
        {
            return Role;
        }


        /// <summary>
        /// Plain property that raises no change notification.
        /// </summary>
        public bool IsDormant { get; set; }

        public virtual bool CanShowTransparencyProperties {
            get {
                return true;
            }
        }

        public CAD3DGraph GeomGraph
        {
            get
            {
                return _geomGraph;
            }
            // Listeners are detached from the current graph before the switch and attached to the
            // new one afterwards, even when the same graph is set again.
            private set
            {
                DisconnectListeners();
                _geomGraph = value;
                connectListeners();
            }
        }

        public virtual void UpdateGeomGraph(CAD3DGraph g)
        {
            GeomGraph = g;
        }

        /// <summary>
        /// A node whose UID is already in the map stops the recursion, which ends repeats through
        /// shared children and cycles; collectAncestorSubtree does the same over Parents.
        /// </summary>
        public void collectSubtree(IDNodeMap nodes)
        {
            if (!nodes.Contains(this))
            {
                nodes.Add(this);
                if (Children is not null)
                {
                    foreach (CAD3DNode n in Children)
                    {
                        n.collectSubtree(nodes);
                    }
                }
            }
        }

        public void collectAncestorSubtree(IDNodeMap nodes)
        {
            if (!nodes.Contains(this))
            {
                nodes.Add(this);
                if (Parents is not null)
                {
                    foreach (CAD3DNode n in Parents)
                    {
                        n.collectAncestorSubtree(nodes);
                    }
                }
            }
        }

        public bool doesSubtreeContain(CAD3DNode n)
        {
            return doesSubtreeContain(n, new HashSet<CAD3DNode>());
        }

        /// <summary>
        /// The shared visited set lets each node be explored once across the whole search. A node
        /// always contains itself.
        /// </summary>
        public bool doesSubtreeContain(CAD3DNode n, HashSet<CAD3DNode> alreadyVisitted)
        {
            bool contains = false;
            if (n == this)
            {
                contains = true;
            }
            else if (Children is not null)
            {
                foreach (CAD3DNode c in Children)
                {
                    if (!alreadyVisitted.Contains(c))
                    {
                        alreadyVisitted.Add(c);
                        if (c.doesSubtreeContain(n, alreadyVisitted))
                        {
                            contains = true;
                            break;
                        }
                    }
                }
            }
            return contains;
        }

        /// <summary>
        /// The test runs on the start node first, so a matching start is returned; otherwise the
        /// nearest match by level is returned. The result is null when nothing matches, and a null
        /// relatives list is treated as having no relatives.
        /// </summary>
        public CAD3DNode breadthFirstSearch(bool forDescendants, Predicate<CAD3DNode> test)
        {
            CAD3DNode retVal = null;
            Func<CAD3DNode, IEnumerable<CAD3DNode>> relativesProvider;
            if (forDescendants)
            {
                relativesProvider = n => { return n.Children; };
            }
            else
            {
                relativesProvider = n => { return n.Parents; };
            }

            var tracked = new HashSet<CAD3DNode>();
            var reachable = new Queue<CAD3DNode>();
            reachable.Enqueue(this);
            tracked.Add(this);
            while (retVal is null && reachable.Any())
            {
                CAD3DNode front = reachable.Dequeue();
                if (test(front))
                {
                    retVal = front;
                    break;
                }
                var relatives = relativesProvider(front);
                if (relatives is not null)
                {
                    foreach (CAD3DNode relative in relatives)
                    {
                        if (!tracked.Contains(relative))
                        {
                            reachable.Enqueue(relative);
                            tracked.Add(relative);
                        }
                    }
                }
            }
            return retVal;
        }

        public CAD3DNode breadthFirstSearchAncestors(Predicate<CAD3DNode> test)
        {
            return breadthFirstSearch(false, test);
        }

        public CAD3DNode breadthFirstSearchDescendants(Predicate<CAD3DNode> test)
        {
            return breadthFirstSearch(true, test);
        }

        /// <summary>
        /// Starts from several roots at once; nodes are tested in queue order, so a match among the
        /// roots is found before any of their children.
        /// </summary>
        public static CAD3DNode breadthFirstSearchDescendants(IEnumerable<CAD3DNode> nodes, Predicate<CAD3DNode> test)
        {
            CAD3DNode retVal = null;
            var reachable = new Queue<CAD3DNode>();
            var tracked = new HashSet<CAD3DNode>();
            foreach (CAD3DNode cn in nodes)
            {
                reachable.Enqueue(cn);
                tracked.Add(cn);
            }
            while (retVal is null && reachable.Any())
            {
                CAD3DNode front = reachable.Dequeue();
                if (test(front))
                {
                    retVal = front;
                    break;
                }
                foreach (CAD3DNode child in front.Children)
                {
                    if (!tracked.Contains(child))
                    {
                        reachable.Enqueue(child);
                        tracked.Add(child);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Nodes are marked when pushed rather than when popped, and the last child pushed is
        /// popped first. With a root whose children are [A, B], the tests run on the root, then B
        /// and B's children, then A.
        /// </summary>
        public CAD3DNode depthFirstSearchDescendants(Predicate<CAD3DNode> test)
        {
            CAD3DNode retVal = null;
            var tracked = new HashSet<CAD3DNode>();
            var reachable = new Stack<CAD3DNode>();
            reachable.Push(this);
            tracked.Add(this);
            while (retVal is null && reachable.Any())
            {
                CAD3DNode front = reachable.Pop();
                if (test(front))
                {
                    retVal = front;
                    break;
                }
                foreach (CAD3DNode child in front.Children)
                {
                    if (!tracked.Contains(child))
                    {
                        reachable.Push(child);
                        tracked.Add(child);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Always true here; subclasses can override it with their own validity rules.
        /// </summary>
        public virtual bool IsValid()
        {
            return true;
        }
    }

    /// <summary>
    /// Operation node placed between its geometry parents and its geometry children.
    /// </summary>
    public abstract class OperationNode : CAD3DNode
    {
        public OperationNode(string uid, string name, CAD3DGraph graph) :
            base(uid, name, graph)
        {
            // The base type name "Node" becomes "NodeOp", and the role is set through the Role
            // setter, so the change is notified.
            NodeType = NodeType + "Op";
            Role = CAD3DGraph.OPERATION_ROLE;
        }

        public bool IsActive
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Lets outside code announce an activity change; the old value is given as the opposite of
        /// newVal.
        /// </summary>
        public void RaiseIsActiveChanged(bool newVal)
        {
            RaisePropertyChanged(nameof(IsActive), !newVal, newVal);
        }

        /// <summary>
        /// Left empty so that operations ignore stage changes.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        public override void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        public abstract bool perform();

        /// <summary>
        /// The base ignores childGeomUID and returns every non-null parent. Every parent must be a
        /// GeometryNode, or the foreach cast throws InvalidCastException; getGeometryChildrenOf has
        /// the same rule for children.
        /// </summary>
        public virtual List<IGraphGeometryNode> getGeometryParentsOf(string childGeomUID)
        {
            List<IGraphGeometryNode> geomParents = new List<IGraphGeometryNode>();
            if (Parents is not null)
            {
                foreach (GeometryNode g in Parents)
                {
                    if (g is not null)
                    {
                        geomParents.Add(g);
                    }
                }
            }
            return geomParents;
        }

        public virtual List<IGraphGeometryNode> getGeometryChildrenOf(string parentGeomUID)
        {
            List<IGraphGeometryNode> geomChildren = new List<IGraphGeometryNode>();
            if (Children is not null)
            {
                foreach (GeometryNode g in Children)
                {
                    if (g is not null)
                    {
                        geomChildren.Add(g);
                    }
                }
            }
            return geomChildren;
        }
    }
}
