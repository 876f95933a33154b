/*
 * Models one volume in a tree built by cutting a solid with splitter geometry. Each node holds an
 * Eyeshot entity, a role, per-stage material pairs, links to its parent volume and parent
 * splitter, and its child volumes. split makes inside and outside children by boolean operations,
 * and predefinedSplit makes children straight from predivided pieces. Every node adds itself to a
 * shared IDNodeLightMap when constructed. toSerialObject writes that whole map, and
 * fromSerialObject reads it back in two passes, creating nodes first and linking them second. The
 * caller links parent splitters afterwards through connectToParentSplitterAfterReading, using the
 * UID mapping that the reader fills.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;


namespace LORRAVIA
{
    /// <summary>
    /// A node is both a graph node, with parent and child links, and a geometry container whose
    /// content is the single Entity.
    /// </summary>
    public class ExternalSplitNodeLight : IGraphGeometryNode, IGeometryModel, IEntityContainer
    {
        private List<Entity> _entities;

        public string UID { get; private set; }
        public string Name { get; private set; }
        public Entity Entity { get; }
        public IReadOnlyList<Entity> Entities
        {
            get
            {
                // The list is built lazily on first access and holds exactly the one Entity, which
                // may be null for nodes read without geometry.
                if (_entities == null) { _entities = new List<Entity>(1) { Entity }; }
                return _entities;
            }
        }

        public event NotifyCollectionChangedEventHandler GeometryListChangedEvent;
        public event ValueChangedEventHandler<Vector3D> OffsetChangedEvent; 


        public string Role { get; private set; }
        public double DomainVolume { get; private set; }

        private ExternalSplitNodeLight _parentVolume;
        public ExternalSplitNodeLight ParentVolume
        {
            get { return _parentVolume; }
            private set
            {
                if (value != _parentVolume)
                {
                    var old = _parentVolume;
                    _parentVolume = value;
                }
            }
        }

        private GeometryNode _parentSplitter;
        public GeometryNode ParentSplitter
        {
            get { return _parentSplitter; }
            private set
            {
                if (value != _parentSplitter)
                {
                    var old = _parentSplitter;
                    _parentSplitter = value;
                }
            }
        }

        /// <summary>
        /// These are ordered stage-to-property pairs. split copies them into children, so the
        /// parent's list must be final before the child loops run.
        /// </summary>
        private List<KeyValuePair<Stage, PropertyData>> _materials;

        /// <summary>
        /// Returns a read-only wrapper over the live list, so later applyMaterials calls show
        /// through to anyone holding it.
        /// </summary>
        public IReadOnlyList<KeyValuePair<Stage, PropertyData>> Materials { get { return _materials.AsReadOnly(); } }

        /// <summary>
        /// Replaces the whole list rather than merging. If other is this node's own Materials, the
        /// clear would empty it before the copy.
        /// </summary>
        private void applyMaterials(IEnumerable<KeyValuePair<Stage, PropertyData>> other)
        {
            _materials.Clear();
            _materials.AddRange(other);
        }

        private List<ExternalSplitNodeLight> _children;

        /// <summary>
        /// This is null until a split, a predefined split or reading assigns a list. An assigned
        /// list can still be empty, and both cases count as a leaf elsewhere.
        /// </summary>
        public IReadOnlyList<ExternalSplitNodeLight> Children { get { return _children; } }

        protected SubEntityList _subentity;
        public SubEntityList Sub
        {
            get { return _subentity; }
            protected set
            {
                if (_subentity != value)
                {
                    _subentity = value;
                }
            }
        }

        /// <summary>
        /// Returns zero, one or two entries, with the parent volume first and then the parent
        /// splitter.
        /// </summary>
        public List<IGraphGeometryNode> GetNextParentGeometry(bool consider_internal = true)
        {
            List<IGraphGeometryNode> ret = new List<IGraphGeometryNode>();
            if (ParentVolume != null)
                ret.Add(ParentVolume);

            if (ParentSplitter != null)
                ret.Add(ParentSplitter);

            return ret;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching Children.
        /// </summary>
        public List<IGraphGeometryNode> GetNextChildGeometry(bool consider_internal = true)
        {
            if (Children == null)
                return new List<IGraphGeometryNode>();
            return new List<IGraphGeometryNode>(Children);
        }

        /// <summary>
        /// Tessellates the solid and sums the volume over its vertices and triangles.
        /// </summary>
        private static double GetVolume(Solid solid_in)
        {
            var mesh = solid_in.ConvertFromSolid();
            VolumeProperties props = new VolumeProperties();
            props.Add(mesh.Vertices, mesh.Triangles);
            return props.Volume;
        }


        /// <summary>
        /// Cuts this node's solid with the splitter. Intersection pieces become "^" children and
        /// difference pieces become "-" children. Returns true only when both sets are non-empty
        /// and children were created.
        /// </summary>
        public bool split(GeometryNode splitter, IEnumerable<Stage> stages) // It may be good to make this asynchronous in the future for performance
        {
            bool ret = false;

            Solid externalSplitter = Geometer.ConvertToSolid(splitter.CleanEntity);

            // A splitter that cannot become a solid ends the call before _children is touched.
            if (externalSplitter == null)
                return ret;
            // All children share this node's lean prefix, so each child UID becomes that prefix, a
            // dot and a new GUID.
            var uid = getLeanExternalSplitterNodeUID();

            // The child list is replaced here, before the geometry checks. A false return after
            // this point leaves the node with an empty child list.
            _children = new List<ExternalSplitNodeLight>();

            Solid fromSolid = Geometer.ConvertToSolid(this.Entity);

            fromSolid.Regen(0);
            externalSplitter.Regen(0);
            // This result serves only as a gate: when nothing overlaps, the method returns false
            // without computing the real parts.
            Solid[] intersectParts = Solid.Intersection(fromSolid, externalSplitter, 0);
            if (intersectParts == null || !intersectParts.Any())
                return ret;

            Solid[] differenceParts = null;
            Solid[] intersection = null;
            // For an open surface, the first difference keeps the part on one side. The clone's
            // normal is then flipped and the difference repeated, and that second result is used
            // as the "intersection" side.
            if (Geometer.IsOpenSurface(externalSplitter))
            {
                var temp = splitter.CleanEntity.Clone() as Solid;
                temp.Regen(0);
                // A failed boolean is treated as no result. With differenceParts null, the child
                // block below is skipped and the method returns false.
                try { differenceParts = Solid.Difference(fromSolid, temp, 0.0); }
                catch (System.Exception) { differenceParts = null; }
                temp.FlipNormal();
                try { intersection = Solid.Difference(fromSolid, temp, 0.0); }
                catch (System.Exception) { intersection = null; }
            }
            else
            {
                // A closed splitter uses the custom intersection for the inside pieces and a plain
                // difference for the outside pieces.
                intersection = EntityOperators.CustomIntersection.Intersection(fromSolid, externalSplitter);
                try { differenceParts = Solid.Difference(fromSolid, externalSplitter, 0.0); }
                catch (System.Exception) { differenceParts = null; }
            }

            double fromVolume = 0;
            double intersectionVolume = 0;
            // With exactly one inside piece and a predivided splitter, the volumes are compared.
            // fromVolume holds the splitter's volume and intersectionVolume holds this node's
            // volume.
            if (intersection != null && 1 == intersection.Length && splitter.Role == CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED)
            {
                fromVolume = GetVolume(splitter.CleanEntity as Solid);
                intersectionVolume = GetVolume(fromSolid);
                // The tolerance is 5% of this node's volume. For example, node 100 and splitter 97
                // differ by 3, which is under 5, so this node takes the splitter's materials. Node
                // 100 and splitter 90 differ by 10, so nothing changes.
                if (Math.Abs(intersectionVolume - fromVolume) < (intersectionVolume * 0.05))
                {
                    // This changes the parent's own Materials before the loops, so every child
                    // below inherits the splitter's stage values.
                    applyMaterials(splitter.AppliedProperties.OrderedStageValues());

                }

            }
            // Children are created only when both inside and outside pieces exist. A splitter that
            // fully contains or misses the solid therefore yields no children.
            if (intersection != null && intersection.Length > 0
                && differenceParts != null && differenceParts.Length > 0)
            {

                for (int ii = 0; ii < intersection.Length; ii++)
                {
                    var part = intersection[ii];
                    string power;
                    // Excavation wins: an inside piece is an excavation if either this node or the
                    // splitter is one. Otherwise the piece keeps this node's role.
                    if (Role == CAD3DGraph.EXCAVATION_ROLE || splitter.Role == CAD3DGraph.EXCAVATION_ROLE)
                    {
                        power = CAD3DGraph.EXCAVATION_ROLE;
                    }
                    else
                    {
                        power = Role;
                    }
                    string newUID = System.Guid.NewGuid().ToString();
                    // Inside children get names like "(A)_^_(B)_1", numbered from 1 in result
                    // order.
                    string name = "(" + this.Name + ")_^_(" + splitter.Name + ")_" + (1 + ii);
                    // The lean prefix is passed, so the constructor stores uid plus a dot plus
                    // newUID. The constructor also registers the child in _nodeCollection.
                    var child = new ExternalSplitNodeLight(_nodeCollection, uid, newUID, name, part, power, null, this, splitter, true, false);

                    List<KeyValuePair<Stage, PropertyData>> stvec = new List<KeyValuePair<Stage, PropertyData>>();
                    // This lookup lets derived materials on the splitter be replaced by this
                    // node's material for the same stage.
                    Dictionary<Stage, PropertyData> baseMatl = Materials.ToDictionary(kv => kv.Key, kv => kv.Value);

                    BoreholeSurfaceNode bs = splitter as BoreholeSurfaceNode;
                    if (bs == null)
                    {
                        // this code was from legacy, sketchy and not ideal
                        if (((splitter.CleanEntity) as Solid).IsClosed)
                        {
                            // For a closed non-borehole splitter, each of the splitter's stage
                            // values is used. A derived MaterialProperty is swapped for the
                            // parent's material at that stage, and any other value is copied as
                            // is.
                            foreach (var vv in splitter.AppliedProperties.OrderedStageValues())
                            {
                                MaterialProperty asMaterial = vv.Value as MaterialProperty;
                                if (asMaterial != null)
                                {
                                    if (asMaterial.isDerivedMaterial)
                                    {
                                        PropertyData derStMat = baseMatl[vv.Key];
                                        stvec.Add(new KeyValuePair<Stage, PropertyData>(vv.Key, derStMat));
                                    }
                                    else
                                    {
                                        stvec.Add(vv);

                                    }
                                }
                                else
                                {
                                    stvec.Add(vv);
                                }
                            }
                        }
                        else  // we have an open surface
                        {
                            // nothing to really do, use non-borehole values, legacy, sketchy code
                            stvec.AddRange(Materials);
                        }
                    }
                    else
                    {
                        // For a borehole splitter, every requested stage gets the positive-side
                        // material, whatever the parent had.
                        stvec.AddRange(stages.Select(s => new KeyValuePair<Stage, PropertyData>(s, bs.MaterialPositive)));
                    }

                    child.applyMaterials(stvec);

                    _children.Add(child);

                }

                // Outside pieces always keep this node's role. Their names use "_-_" instead of
                // "_^_".
                for (int ii = 0; ii < differenceParts.Length; ii++)
                {
                    string childUID = System.Guid.NewGuid().ToString();
                    string name = "(" + this.Name + ")_-_(" + splitter.Name + ")_" + (1 + ii);
                    var part = differenceParts[ii];
                    var child = new ExternalSplitNodeLight(_nodeCollection, uid, childUID, name, part, Role, null, this, splitter, true, false);

                    BoreholeSurfaceNode bs = splitter as BoreholeSurfaceNode;
                    if (bs == null)
                    {
                        // Outside children copy the parent's Materials, including any adopted at
                        // the volume check above.
                        child.applyMaterials(Materials);
                    }
                    else
                    {
                        // Borehole splitters give outside pieces the negative-side material for
                        // every requested stage.
                        child.applyMaterials(stages.Select(s => new KeyValuePair<Stage, PropertyData>(s, bs.MaterialNegative)));
                    }

                    _children.Add(child);

                }

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Makes one child for each predivided piece that converts to a mesh. With no splitters it
        /// returns false and leaves Children as it was.
        /// </summary>
        public bool predefinedSplit(IEnumerable<PredividedExternalPieceNode> splitters)
        {
            bool ret = false;
            if (splitters.Any())
            {
                var uid = getLeanExternalSplitterNodeUID();
                _children = new List<ExternalSplitNodeLight>(splitters.Count());
                // The parent entity is regenerated once before the pieces are converted.
                Entity.Regen(0);
                foreach (var splitter in splitters)
                {
                    Mesh meshPiece = Geometer.ConvertToMesh(splitter.CleanEntity);
                    // Pieces that fail mesh conversion are skipped. The method still returns true,
                    // even if no child was made.
                    if (meshPiece != null)
                    {
                        string newUID = System.Guid.NewGuid().ToString();
                        string name = "Predefined_" + splitter.Name;
                        // The child takes the piece's stage values and sub-entity list. The
                        // constructor copies that list through BuildFrom rather than sharing it.
                        var child = new ExternalSplitNodeLight(_nodeCollection, uid, newUID, name, meshPiece, Role, splitter.AppliedProperties.OrderedStageValues().ToArray(), this, splitter, true, false,
                            null, null, splitter.Sub);
                        _children.Add(child);
                    }
                }
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Adds this node and then its descendants in pre-order. Nodes already in the map are not
        /// added again, but their children are still visited.
        /// </summary>
        public void collectSubtree(IDNodeLightMap nodes)
        {
            if (!nodes.Contains(this))
                nodes.Add(this);

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.collectSubtree(nodes);
                }
            }
        }

        /// <summary>
        /// A leaf counts as 1, and an empty child list also gives 1. For example, a root with one
        /// child that has one child of its own gives 1 + (1 + 1) = 3.
        /// </summary>
        public int getDepth()
        {
            int ret = 1;
            if (Children != null)
            {
                int mm = 0;
                foreach (var child in Children)
                {
                    var depth = child.getDepth();
                    if (mm < depth)
                    {
                        mm = depth;
                    }
                }
                ret += mm;
            }

            return ret;
        }

        /// <summary>
        /// Leaves reachable from several roots appear once, because the HashSet removes repeats.
        /// The list order follows the set's enumeration, not visit order.
        /// </summary>
        public static List<ExternalSplitNodeLight> getLeaves(IEnumerable<ExternalSplitNodeLight> roots)
        {
            var temp = new HashSet<ExternalSplitNodeLight>();
            foreach (var root in roots)
            {
                accumulateLeaves(root, temp);
            }

            return temp.ToList();
        }

        public static List<ExternalSplitNodeLight> getLeaves(ExternalSplitNodeLight root)
        {
            var temp = new HashSet<ExternalSplitNodeLight>();
            accumulateLeaves(root, temp);

            return temp.ToList();
        }


        /// <summary>
        /// A node with a null or empty Children list is a leaf. Otherwise only its descendants'
        /// leaves are collected, never the node itself.
        /// </summary>
        public static void accumulateLeaves(ExternalSplitNodeLight root, HashSet<ExternalSplitNodeLight> leaves)
        {
            if (root.Children == null || !root.Children.Any())
            {
                leaves.Add(root);
            }
            else
            {
                foreach (var child in root.Children)
                {
                    accumulateLeaves(child, leaves);
                }
            }
        }
        /// <summary>
        /// This is the shared map that holds every node built with it. Children created by split
        /// and predefinedSplit use the same map.
        /// </summary>
        private IDNodeLightMap _nodeCollection;

        /// <summary>
        /// With a lean prefix, the stored UID becomes prefix plus a dot plus uid. With null, uid is
        /// taken as given, which is how the reader passes already-composite UIDs.
        /// </summary>
        public ExternalSplitNodeLight(IDNodeLightMap nodeCollection, string leanExternalSplitterNodeUID, string uid, string name, Entity geometry, string role,
            IReadOnlyList<KeyValuePair<Stage, PropertyData>> materials,
            ExternalSplitNodeLight parentVolume, GeometryNode parentSplitter, bool requiresSubEntities, bool initializeLater,
            KeyedHashset<int, int> components = null, UserDefinedEdges udes = null, SubEntityList sub = null)
        {
            _nodeCollection = nodeCollection;
            if (leanExternalSplitterNodeUID == null)
            {
                UID = uid;
            }
            else
            {
                UID = getUID(leanExternalSplitterNodeUID, uid);
            }
            this.Name = name;
            Entity = geometry;
            Role = role;
            // The node is registered in the collection before its sub-entities, parents and
            // materials are set.
            _nodeCollection.Add(this);
            if (requiresSubEntities && sub == null)
            {
                // With no sub list supplied, a fresh one is built from components and udes.
                // initializeLater is passed through to that list.
                Sub = new SubEntityList(this, initializeLater, components, udes);
            }

            ParentVolume = parentVolume;
            ParentSplitter = parentSplitter;
            // A supplied sub list is copied into a new list built for this node, and the new list
            // is then made active by clearing IsDormant.
            if (requiresSubEntities && sub != null)
            {
                Sub = new SubEntityList(this, true, components, udes);
                Sub.BuildFrom(sub);
                Sub.IsDormant = false;
            }

            // Materials are stored as a copy. Null gives an empty list.
            _materials = new List<KeyValuePair<Stage, PropertyData>>();
            if (materials != null)
                _materials.AddRange(materials);
        }

        /// <summary>
        /// Second-pass linking after reading. Sub is kept dormant while the parent link changes,
        /// then its earlier dormant flag, held in autoInitialize, is restored.
        /// </summary>
        public void connectToOtherLightNodesAfterReading(ExternalSplitNodeLight parentVolume, List<ExternalSplitNodeLight> children)
        {
            bool autoInitialize = false;
            if (Sub != null)
            {
                autoInitialize = Sub.IsDormant;
                Sub.IsDormant = true;
            }

            ParentVolume = parentVolume;
            if (Sub != null)
            {
                Sub.IsDormant = autoInitialize;
            }

            // A null children argument stays null rather than becoming an empty list. The caller's
            // list is copied.
            if (children == null)
                _children = null;
            else
                _children = new List<ExternalSplitNodeLight>(children);
        }

        /// <summary>
        /// Uses the same dormancy save-and-restore as the parent-volume link. It is called by code
        /// outside this reader, once splitter nodes exist.
        /// </summary>
        public void connectToParentSplitterAfterReading(GeometryNode parentSplitter)
        {
            bool autoInitialize = false;
            if (Sub != null)
            {
                autoInitialize = Sub.IsDormant;
                Sub.IsDormant = true;
            }

            ParentSplitter = parentSplitter;

            if (Sub != null)
            {
                Sub.IsDormant = autoInitialize;
            }
        }

        /// <summary>
        /// Builds a composite UID, for example lean "A" and uid "b" give "A.b".
        /// </summary>
        public static string getUID(string leanExternalSplitterNodeUID, string uid)
        {
            return leanExternalSplitterNodeUID + "." + uid;
        }

        public string getLeanExternalSplitterNodeUID()
        {
            return getLeanExternalSplitterNodeUID(UID);
        }

        /// <summary>
        /// Returns the text before the first dot, for example "A.b.c" gives "A". It returns null
        /// when there is no dot, which the reader uses to tell bare UIDs from composite ones.
        /// </summary>
        public static string getLeanExternalSplitterNodeUID(string lightNodeUID)
        {
            string ret = null;

            int ind = lightNodeUID.IndexOf(".");
            if (0 <= ind)
            {
                ret = lightNodeUID.Substring(0, ind);
            }
            return ret;
        }

        public string getSplittedGeometryNodeUID()
        {
            return getSplittedGeometryNodeUID(UID);
        }

        /// <summary>
        /// Returns the text after the first dot, for example "A.b.c" gives "b.c". It returns null
        /// when there is no dot.
        /// </summary>
        public static string getSplittedGeometryNodeUID(string lightNodeUID)
        {
            string ret = null;

            int ind = lightNodeUID.IndexOf(".");
            if (0 <= ind)
            {
                ret = lightNodeUID.Substring(ind + 1);
            }
            return ret;
        }

        public IGraphGeometryNodeCollection getContainingCollection()
        {
            return _nodeCollection;
        }

        /// <summary>
        /// Writes every node in the map as a count followed by fixed-order records.
        /// fromSerialObject reads the same fields in the same order, so both must change together.
        /// </summary>
        public static SerialHierarchicalObjectElement toSerialObject(ICAD3DProject project, IDNodeLightMap graphLight,
            SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            string excavatedMaterialId = null;
            // Stage materials matching this ID are written as the null marker, so they read back
            // as null data.
            if (shDoc.ArbitraryData.ContainsKey("EXCAVATED_MATERIAL_ID"))
                excavatedMaterialId = shDoc.ArbitraryData["EXCAVATED_MATERIAL_ID"] as string;

            int firstItem = graphLight.Count;
            shObject.Write(firstItem);
            foreach (var node in graphLight)
            {
                shObject.Write(node.UID);
                shObject.Write(node.Name);
                shObject.Write(node.Role);

                int numStages = node.Materials.Count;
                shObject.Write(numStages);
                foreach (var stageMat in node.Materials)
                {
                    shObject.Write(stageMat.Key.UID);
                    if (stageMat.Value == null || excavatedMaterialId == stageMat.Value.ID)
                    {
                        // The marker string stands in for any missing value. The reader compares
                        // against the same literal, so both must stay identical.
                        shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                    }
                    else
                    {
                        shObject.Write(stageMat.Value.ID);
                    }
                }

                if (node.ParentVolume == null)
                {
                    shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                }
                else
                {
                    shObject.Write(node.ParentVolume.UID);
                }

                if (node.ParentSplitter == null)
                {
                    shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                }
                else
                {
                    shObject.Write(node.ParentSplitter.UID);
                }

                // A null child list is written as the marker. A non-null list, even an empty one,
                // is written as "Children", a count and the UIDs.
                if (node.Children == null)
                {
                    shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                }
                else
                {
                    shObject.Write("Children");
                    int numChildren = node.Children.Count;
                    shObject.Write(numChildren);
                    foreach (var child in node.Children)
                    {
                        shObject.Write(child.UID);
                    }
                }

                if (node.Entity == null)
                {
                    shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                }
                else
                {
                    shObject.Write("Geometry");
                    EyeshotBinWriter wr = new EyeshotBinWriter(shDoc, shObject, project);
                    // The entity is written as a one-element array, and the reader takes element
                    // 0.
                    wr.WriteElements(new Entity[] { node.Entity });
                }

                if (node.Sub == null)
                {
                    // -1 means no sub list. Otherwise the reader treats that first int as the sub
                    // list's first item.
                    shObject.Write(-1);
                }
                else
                {
                    node.Sub.toSerialObject(shObject, shDoc);
                }
            }

            return shObject;
        }

        /// <summary>
        /// Reads nodes written by toSerialObject. Bare UIDs get the given lean prefix. The parent
        /// splitter UID of each node is recorded in lightNodeUIDToParentSplitterUID for the caller
        /// to resolve.
        /// </summary>
        public static void fromSerialObject(IDNodeLightMap graphLight, SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc, string leanExternalSplitterNodeUID,
            Dictionary<string, string> lightNodeUIDToParentSplitterUID)
        {
            int count = shObject.ReadInt32();
            // Parent and child UIDs are held here until all nodes exist, because a node can refer
            // to nodes that appear later in the stream.
            var nodeToParentVolumeAndChildren = new Dictionary<string, Tuple<string, List<string>>>(count);
            for (int i = 0; i < count; i++)
            {
                string uid = shObject.ReadString();
                // A UID already containing a dot is kept, and one without a dot is prefixed.
                if (getLeanExternalSplitterNodeUID(uid) == null)
                {
                    uid = getUID(leanExternalSplitterNodeUID, uid);
                }

                string name = shObject.ReadString();
                string role = shObject.ReadString();

                int numStages = shObject.ReadInt32();
                var materials = new List<KeyValuePair<Stage, PropertyData>>(numStages);
                for (int ii = 0; ii < numStages; ii++)
                {
                    Stage stage = null;
                    string stageUID = shObject.ReadString();
                    object obj;
                    // Stages and materials are resolved through ArbitraryData. An unknown stage
                    // drops the pair, while an unknown or marker material keeps the stage with
                    // null data.
                    if (shDoc.ArbitraryData.TryGetValue(stageUID, out obj))
                    {
                        stage = (Stage)obj;
                    }
                    PropertyData data = null;
                    string materialUID = shObject.ReadString();
                    if (materialUID != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"
                        && shDoc.ArbitraryData.TryGetValue(materialUID, out obj))
                    {
                        data = (PropertyData)obj;
                    }

                    if (stage != null)
                    {
                        materials.Add(new KeyValuePair<Stage, PropertyData>(stage, data));
                    }
                }

                string parentVolumeUID = shObject.ReadString();
                // The marker is left unprefixed so the second pass can still recognize it.
                if (parentVolumeUID != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" && getLeanExternalSplitterNodeUID(parentVolumeUID) == null)
                {
                    parentVolumeUID = getUID(leanExternalSplitterNodeUID, parentVolumeUID);
                }

                string parentSplitterUID = shObject.ReadString();
                if (parentSplitterUID == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                {
                    parentSplitterUID = null;
                }

                // Dictionary.Add throws if a UID repeats in the stream.
                lightNodeUIDToParentSplitterUID.Add(uid, parentSplitterUID);

                string mark = shObject.ReadString();
                List<string> childrenUIDs = null;
                if (mark != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                {
                    int numChildren = shObject.ReadInt32();
                    childrenUIDs = new List<string>(numChildren);
                    for (int j = 0; j < numChildren; j++)
                    {
                        string childUID = shObject.ReadString();
                        if (childUID != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"
                            && getLeanExternalSplitterNodeUID(childUID) == null)
                        {
                            childUID = getUID(leanExternalSplitterNodeUID, childUID);
                        }
                        childrenUIDs.Add(childUID);
                    }
                }

                nodeToParentVolumeAndChildren.Add(uid, Tuple.Create(parentVolumeUID, childrenUIDs));

                string geoMarker = shObject.ReadString();
                Entity entity;
                if (geoMarker == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                {
                    entity = null;
                }
                else
                {
                    EyeshotBinReader rd = new EyeshotBinReader(shDoc, shObject);
                    var earr = rd.LoadElements();
                    entity = earr[0];
                }

                int firstItem = shObject.ReadInt32();
                SubEntityList sub;
                // For a non-null sub list, the sub reader gets its first int and the entity's
                // IFace check through ArbitraryData. These entries exist only during that call,
                // and Add throws if either key is already present.
                if (firstItem == -1)
                {
                    sub = null;
                }
                else
                {
                    sub = new SubEntityList(null, true);
                    shDoc.ArbitraryData.Add("REQUIRES_SUBENTITIES", entity is IFace);
                    shDoc.ArbitraryData.Add("FirstItem", firstItem);
                    sub.fromSerialObject(shObject, shDoc);
                    shDoc.ArbitraryData.Remove("FirstItem");
                    shDoc.ArbitraryData.Remove("REQUIRES_SUBENTITIES");
                }

                // The node registers itself in graphLight through the constructor, with no parent
                // links yet. The null lean prefix keeps the already-composite uid.
                var node = new ExternalSplitNodeLight(graphLight, null, uid, name, entity,
                    role, materials, null, null, (sub != null), false,
                    null, null, sub);

            }

            // Second pass: links parent volumes and children. Parent or child UIDs not found in
            // graphLight are skipped without error.
            foreach (var kv in nodeToParentVolumeAndChildren)
            {
                if (graphLight.Contains(kv.Key))
                {
                    var node = graphLight[kv.Key];
                    ExternalSplitNodeLight parentVolume = null;
                    if (kv.Value.Item1 != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"
                        && graphLight.Contains(kv.Value.Item1))
                    {
                        parentVolume = graphLight[kv.Value.Item1];
                    }

                    List<ExternalSplitNodeLight> children;
                    if (kv.Value.Item2 == null)
                    {
                        children = null;
                    }
                    else
                    {
                        children = new List<ExternalSplitNodeLight>(kv.Value.Item2.Count);
                        foreach (var UID in kv.Value.Item2)
                        {
                            if (graphLight.Contains(UID))
                            {
                                var child = graphLight[UID];
                                children.Add(child);
                            }
                        }
                    }

                    node.connectToOtherLightNodesAfterReading(parentVolume, children);
                }
            }
        }
    }
}
