using System;
using static System.Buffer;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using EntityOperators.Map;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.IO;
using LORRAVIA.Serialization;
using Dallatix.RTree;

namespace LORRAVIA {
    /// <summary>
    /// Base class exposing read-and-write public members of a 3D mesher.
    /// </summary>
    public abstract class Mesher3D : IMesher3D, ISerialHierarchicalConvertible {
        /// <summary>
        /// Last version of RS3DMESH to use a specific serialization format.  Updated to 2.013 (2017) / 3.006 (2018)
        /// </summary>
        public const double MESHER3D2017_FILE_VERSION = 2.013;

        /// <summary>
        /// Save Rs3dMesh file version (previously MESHER2017_FILE_VERSION)
        /// </summary>
        public const double MESHER3D_FILE_VERSION = 3.016;

        /// <summary>
        /// Metadata key under which the mesh file version is looked up on load.
        /// </summary>
        public const string MESHER3D_FILE_VERSION_LABEL = "MESHER3D_FILE_VERSION";


        /// <summary>
        /// Maps exact coordinates to a node index. After a serialized load, repeated coordinates
        /// keep the highest index.
        /// </summary>
        private Dictionary<Point3D, int> _vertex_to_nidx;

        #region Quality Attributes

        /// <summary>
        /// Persistent lazy-initialization backing for QualityName
        /// </summary>
        private ReadOnlyCollection<string> _roQualityName = null;

        /// <summary>
        /// Persistent lazy-initialization backing for QualityRange
        /// </summary>
        private ReadOnlyCollection<Tuple<double, double>> _roQualityRange = null;

        /// <summary>
        /// Persistent lazy-initialization backing for DefaultQualityRange
        /// </summary>
        private ReadOnlyCollection<Tuple<double, double>> _roDefaultQualityRange = null;

        /// <summary>
        /// Persistent lazy-initialization backing for QualityMeasure
        /// </summary>
        private ReadOnlyCollection<ReadOnlyCollection<double>> _roQualityMeasure = null;

        #endregion

        #region Member Variables

        /// <summary>
        /// Reference to the project using this mesher.
        /// </summary>
        protected Project _project;

        /// <summary>
        /// Reference to the Staged Project that this mesher object is tied to.
        /// </summary>
        protected IStagedProject _staged_project;

        /// <summary>
        /// CAD Geometry Graph referencing geometry decomposition tree
        /// </summary>
        protected CAD3DGraph _cad_graph;

        /// <summary>
        /// Options used for meshing
        /// </summary>
        protected MeshSettings _mesh_settings;

        /// <summary>
        /// List of geometry nodes that were meshed.
        /// </summary>
        /// <remarks>
        /// Updated once the geometry is meshed.
        /// </remarks>
        protected List<GeometryNode> _geometry_nodes;

        /// <summary>
        /// List of Node in 3D vector space
        /// </summary>
        protected List<Point3D> _nodes;

        /// <summary>
        /// List of list of Node IDs that make up an Element
        ///Eg. 
        ///        {   eID_1:[n_i, n_j, n_k1, .. , n_kn],
        ///            eID_2:[n_a, n_b, n_c1, .. , n_cn],
        ///         ... eId_3:[n_d, n_e, n_f1, .. , n_fn]}
        /// </summary>
        /// <remarks>
        /// i, j, k1..kn, a, b, c1..cn, d, e, f1..fn indicies specify unique Nodes in our Mesh
        /// List may not have a single datastructure as it may serve different elements at any given index
        /// Each index must be well defined. Review comments and warnings in <see cref="GeomProcArgs.ElementType"/> 
        /// against mesher method.
        /// </remarks>
        protected List<List<int>> _elements;

        /// <summary>
        /// Lookup table between element id and GeometryNode Id
        /// </summary> 
        protected Dictionary<int, string> _eID_to_uID;

        /// <summary>
        /// Lookup table between GeometryNode Id and element id (1-m mapping)
        /// </summary>
        protected Dictionary<string, HashSet<int>> _uID_to_eID;

        /// <summary>
        /// Lookup table between face and list of elements that contain such face
        /// </summary>
        [RedesignRequired("Cross product of first three nodes FaceNodeIDs are "
                          + "not necessarily oriented outward of solid element. "
                          + "This can be incorrectly used when other developers assume so.")]
        protected Dictionary<List<int>, List<int>> _face_to_eID;

        /// <summary>
        /// Lookup table between geometry face id and volume node face's node ids on boundary.
        /// </summary>
        /// <remarks>
        /// The nodeIDs may be dependent by the order of nodes due to cross product calculation. Hence, care must be taken when
        /// this is done. Either IEqualityComparer should used or reverse order searched. <see cref="IntOrderEqualityComparer"/>
        /// </remarks>
        [RedesignRequired("Cross product of first three nodes FaceNodeIDs are "+
                          "not necessarily oriented outward of solid element. "+ 
                          "This can be incorrectly used when other developers assume so.")]
        protected Dictionary<(string faceUID, int faceIDFilter), List<List<int>>> _fID_to_faces;

        /// <summary>
        /// Lookup table between:
        /// - edge of a face <see href="_fID_to_faces"/> and list of faces 
        /// that contain the particular mesh edge
        /// - edge of a geometry entity <see href="_geometry_uid_to_edgeids"/> and list of edges that 
        /// are boundary for the element connected to geometry entity.
        /// </summary>
        protected Dictionary<List<int>, List<List<int>>> _edge_to_faces;

        /// <summary>
        /// Lookup table between geometry edge id and volume node edge node node ids on boundary.
        /// </summary>
        protected Dictionary<(string edgeUID, int edgeIDFilter), List<List<int>>> _eID_to_edges;

        /// <summary>
        /// Lookup table between vertex and corner nodes on geometry boundary.
        /// </summary>
        protected Dictionary<(string vertexUID, int vertexIDFilter), int> _vID_to_nodeID;

        /// <summary>
        /// Lookup table between node id and element ids (1-m mapping)
        /// </summary>
        protected Dictionary<int, List<int>> _nID_to_eIDs;

        /// <summary>
        /// Quality measurements' Name
        /// </summary>
        protected List<string> _quality_name;

        /// <summary>
        /// Range of all sizing in each quality measurement for all elements.
        /// </summary>
        protected List<Tuple<double, double>> _quality_range;

        /// <summary>
        /// Quality measurements' measure for each element
        /// </summary>
        protected List<List<double>> _quality_measure;

        /// <summary>
        /// Default bounds for each quality run that the mesher uses.
        /// </summary>
        protected List<Tuple<double, double>> _default_quality_range;      

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiated class that implements this interface.
        /// Will also initialize the indexer.
        /// </summary>
        /// <param name="cad_geometry_graph">The geometry graph that holds the connectivity between the geometry.</param>
        protected Mesher3D(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, 
                                            MeshSettings mesh_options, IList<GeometryNode> geometry) {
            // Every list and lookup map starts non-null here, so loaders and queries can add to
            // them directly.
            _project = proj;
            _staged_project = staged_proj;
            _cad_graph = cad_geometry_graph;
            // The mesher holds its own MeshSettings instance rather than the caller's reference.
            _mesh_settings = new MeshSettings(mesh_options);

            // A null geometry list becomes an empty one. A new list is built, so later changes to
            // the caller's collection are not seen.
            _geometry_nodes = geometry == null ? new List<GeometryNode>() :
                                                     new List<GeometryNode>(geometry.ToList());

            _nodes = new List<Point3D>();
            _elements = new List<List<int>>();
            // The tree starts empty. construct_convenient_accessors fills it when its count
            // differs from Elements.Count.
            ElementsQ = new RTree<int>();

            // element accessors
            _eID_to_uID = new Dictionary<int, string>();
            _uID_to_eID = new Dictionary<string, HashSet<int>>();

            // With the comparer, face keys compare by content, in order. Without it, List<int>
            // keys would compare by reference, and a freshly built face list would never match a
            // stored one.
            _face_to_eID = new Dictionary<List<int>, List<int>>(new IntOrderEqualityComparer());
            _fID_to_faces = new Dictionary<ValueTuple<string, int>, List<List<int>>>();
            // Edge keys need the same content comparison as face keys.
            _edge_to_faces = new Dictionary<List<int>, List<List<int>>>(new IntOrderEqualityComparer());
            _eID_to_edges = new Dictionary<ValueTuple<string, int>, List<List<int>>>();

            _vID_to_nodeID = new Dictionary<ValueTuple<string, int>, int>();

            _vertex_to_nidx = new Dictionary<Point3D, int>();

            // work in progress queries accessors
            _nID_to_eIDs = new Dictionary<int, List<int>>();

            // quality
            _quality_name     = new List<string>();
            _quality_range    = new List<Tuple<double, double>>();
            _quality_measure  = new List<List<double>>();
            _default_quality_range = new List<Tuple<double, double>>();
        }

        #endregion

        #region Child Classes

        /// <summary>
        /// Compares integer sequences position by position, so order matters: {1,2,3} equals
        /// {1,2,3} but not {3,2,1} or {2,3,1}. The hash is the plain sum of the values and ignores
        /// order, so those three sequences all hash to 6 and only Equals tells them apart. A face
        /// or edge given with its nodes in another order is a different key.
        /// </summary>
        public class IntOrderEqualityComparer : IEqualityComparer<IEnumerable<int>>
        {
            public bool Equals(IEnumerable<int> s1, IEnumerable<int> s2)
            {
                // A null on either side gives false, even when both are null. Sequences of
                // different length are never equal.
                if (s1 == null || s2 == null || s1.Count() != s2.Count())
                {
                    return false;
                }
                bool ret = true;
                // For List<int> keys, Count() and ElementAt() are indexed reads. Any other
                // sequence is enumerated again on every call.
                for(int i = 0; i < s1.Count(); i++)
                {
                    ret &= s1.ElementAt(i) == s2.ElementAt(i);
                }
                return ret;
            }


            public int GetHashCode(IEnumerable<int> s)
            {
                int ret = 0;
                foreach (int i in s)
                {
                    // int.GetHashCode returns the value itself. The sum wraps silently on overflow
                    // in the default unchecked context, which only changes how keys spread over
                    // buckets.
                    ret += i.GetHashCode();
                }
                return ret;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Interface for each mesher to implement.
        /// Carries out meshing activity and stores all important features
        /// Updates the percent complete if there is a background worker
        /// </summary>
        /// <returns>true if successful</returns>
        public abstract bool Mesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null);

        /// <summary>
        /// Interface for each mesher to implement.
        /// Carries out preprocess for meshing and executed by mesher.
        /// Updates the percent complete if there is a background worker
        /// </summary>
        /// <returns>true if successful</returns>
        protected abstract bool PreMesh(out string errmsg, RFCBackgroundWorker bw = null);

        /// <summary>
        /// Interface for each mesher to implement.
        /// Carries out post-processing for meshing and executed by mesher.
        /// Updates the percent complete if there is a background worker
        /// </summary>
        /// <returns>true if successful</returns>
        protected abstract bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null);

        #endregion

        #region Element Topology

        /// <summary>
        /// Whether the elements carry mid-side nodes.
        /// </summary>
        public abstract bool HasMidSideNodes { get; }

        /// <summary>
        /// Whether the mesh is graded.
        /// </summary>
        public abstract bool IsGraded { get; }

        /// <summary>
        /// The number of leading entries in an element list that are corners.
        /// GetElementsConnectedToElement walks only these.
        /// </summary>
        public abstract int NumCornersPerElement { get; }

        public abstract int NumCornersPerFace { get; }

        /// <summary>
        /// toSerialObject writes this many entries for every element.
        /// </summary>
        public abstract int NumNodesPerElement { get; }

        public abstract int NumFacesPerElement { get; }

        public abstract int NumTrianglesPerElement { get; }

        public abstract Point3D GetElementCentre(int eIdx);

        public abstract IEnumerable<int> GetElementCorners(int eIdx);

        public abstract IReadOnlyList<IReadOnlyList<int>> GetFacesInElement(int eIdx, int nid = -1);

        public abstract IReadOnlyList<IReadOnlyList<int>> GetEdgesInElement(int eIdx, int nid = -1);

        public abstract IReadOnlyList<IReadOnlyList<int>> GetBoundingEdgesInFace(List<List<int>> face);

        public abstract IReadOnlyList<IReadOnlyList<int>> GetEdgesInFace(List<List<int>> face);

        public abstract IReadOnlyList<IReadOnlyList<int>> GetEdgesInFace(List<int> face);

        public abstract IList<int> ReverseFaceNodeOrder(IReadOnlyList<int> nIDs);

        public abstract bool IsMeshNode(int nIdx);

        public abstract bool IsInsideElement(int eIdx, Point3D p);

        public abstract double EstimateEdgeLen(Entity volume);

        public abstract Mesh GetMeshEntityForFElement(int elementIndex);

        public abstract IReadOnlyList<Tuple<int, int, int>> GetElementTriangulation(int eIdx);

        /// <summary>
        /// construct_convenient_accessors takes the smallest min over all elements and then its
        /// square root.
        /// </summary>
        protected abstract void getElementSize(int eIdx, out double min, out double max);

        protected abstract void getLocalElementSize(int eIdx, out double min, out double max);

        /// <summary>
        /// Called after the spatial tree and _minHeight are settled.
        /// </summary>
        protected abstract void construct_edge_maps();

        #endregion

        #region Metadata related

        public abstract void addMeshFileVersion(SerialHierarchicalDocumentWithMetadata shDoc);

        /// <summary>
        /// Concrete mesher method should utilize both <see cref="ISerialHierarchicalConvertible.toSerialObject"/>
        /// and <see cref="addMeshFileVersion"/>
        /// </summary>
        /// <remarks>
        /// To uses this correctly, call
        /// <see href="ISerialHierarchicalConvertible.toSerialObject"/>
        /// on <see cref="IDataGroupKeyedCollection{tKey}"></see> at one time by using 
        /// <see cref="SerialHierarchicalDocumentWithMetadata.save(string, bool, bool)"/>.
        /// Otherwise metadata added by this method may not correctly recorded in Datagroups.
        /// </remarks>
        /// <param name="shMesh"></param>
        /// <param name="shDoc"></param>
        /// <returns></returns>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shMesh,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The version metadata is recorded first, because the loader uses it to choose the
            // element layout and to decide whether the spatial index is present.
            addMeshFileVersion(shDoc);

            // The write order below is the read order of both fromSerialObject overloads and must
            // change together with them: settings, nodes, elements, face map, face-to-element map,
            // per-element geometry IDs, edge map, edge-to-face map, vertex map, quality names,
            // ranges, measures, spatial index and minimum height.
            _mesh_settings.toSerialObject(shMesh, shDoc);
            // write each node
            shMesh.Write(_nodes.Count);
            foreach (Point3D p in _nodes) {
                shMesh.Write(p.X);
                shMesh.Write(p.Y);
                shMesh.Write(p.Z);
            }

            // write each element
            shMesh.Write(_elements.Count);
            // The per-element node count is written once for all elements. Every element must hold
            // at least NumNodesPerElement entries, and extra entries are not written. Loading
            // rebuilds only 4- and 10-node elements.
            shMesh.Write(NumNodesPerElement);
            foreach (List<int> e in _elements) {
                for (int i = 0; i < NumNodesPerElement; i++) {
                    shMesh.Write(e[i]);
                }
            }

            // write each (face_id : hollow_face) map
            shMesh.Write(_fID_to_faces.Count);
            foreach (KeyValuePair<ValueTuple<string, int>, List<List<int>>> kvp in _fID_to_faces) {
                shMesh.Write(kvp.Key.Item1);
                shMesh.Write(kvp.Key.Item2);
                shMesh.Write(kvp.Value.Count);
                foreach (List<int> face in kvp.Value) {
                    shMesh.Write(face.Count);
                    foreach (int nID in face) {
                        shMesh.Write(nID);
                    }
                }
            }

            // write each (face hollow : element_id) map
            shMesh.Write(_face_to_eID.Count);
            foreach (KeyValuePair<List<int>, List<int>> kvp in _face_to_eID) {
                shMesh.Write(kvp.Key.Count);
                foreach (int nID in kvp.Key) {
                    shMesh.Write(nID);
                }
                shMesh.Write(kvp.Value.Count);
                foreach (int e_id in kvp.Value) {
                    shMesh.Write(e_id);
                }
            }

            // write each element's corresponding GeometryNode ID
            for (int eIdx = 0; eIdx < this.Elements.Count; ++eIdx) {
                // One ID is written per element index, in order, because the reader expects one
                // fixed-size record per element. An element without a mapping reuses the first
                // mapping's ID. With an empty map, First() throws InvalidOperationException.
                if (_eID_to_uID.ContainsKey(eIdx)) {
                    shMesh.Write(_eID_to_uID[eIdx]);
                } else {
                    shMesh.Write(_eID_to_uID.First().Value);
                }
            }

            // write each (edge_id : edge) map
            shMesh.Write(_eID_to_edges.Count);
            foreach (KeyValuePair<ValueTuple<string, int>, List<List<int>>> kvp in _eID_to_edges) {
                shMesh.Write(kvp.Key.Item1);
                shMesh.Write(kvp.Key.Item2);
                shMesh.Write(kvp.Value.Count);
                foreach (List<int> edge in kvp.Value) {
                    shMesh.Write(edge.Count);
                    foreach (int nID in edge) {
                        shMesh.Write(nID);
                    }
                }
            }


            // write each (hollow_edge : hollow_face) map, needed for lines
            shMesh.Write(_edge_to_faces.Count);
            foreach (KeyValuePair<List<int>, List<List<int>>> kvp in _edge_to_faces) {
                shMesh.Write(kvp.Key.Count);
                foreach (int nID in kvp.Key) {
                    shMesh.Write(nID);
                }
                shMesh.Write(kvp.Value.Count);
                foreach (List<int> face in kvp.Value) {
                    shMesh.Write(face.Count);
                    foreach (int nID in face) {
                        shMesh.Write(nID);
                    }
                }
            }

            // write each (vertex : node id) map
            shMesh.Write(_vID_to_nodeID.Count);
            foreach (KeyValuePair<ValueTuple<string, int>, int> kvp in _vID_to_nodeID) {
                shMesh.Write(kvp.Key.Item1);
                shMesh.Write(kvp.Key.Item2);
                shMesh.Write(kvp.Value);
            }

            // write number of quality measures
            shMesh.Write(_quality_name.Count);

            // write the name of the quality measures
            foreach (string qName in _quality_name) {
                shMesh.Write(qName);
            }

            // write the ranges of the quality measures
            foreach (Tuple<double, double> qRange in _quality_range) {
                // Ranges carry no count of their own. The reader expects exactly one range per
                // quality name.
                shMesh.Write(qRange.Item1);
                shMesh.Write(qRange.Item2);
            }

            // write quality measures for each element
            for (int eIdx = 0; eIdx < _quality_measure.Count; eIdx++) {
                foreach (double qm in _quality_measure[eIdx]) {
                    shMesh.Write(qm);
                }
            }

            if (ElementsQ != null) {
                // Querying with the tree's own bounds returns every stored element ID. Boxes are
                // recomputed from the first four nodes of each element, not read back from the
                // tree.
                List<int> connectedElemIDs = ElementsQ.Intersects(ElementsQ.getBounds());
                IReadOnlyList<Point3D> nodes = Nodes;

                shMesh.Write(connectedElemIDs.Count);
                foreach (int elemID in connectedElemIDs) {
                    IReadOnlyList<int> elemNodeIDs = Elements[elemID];
                    Utility.ComputeBoundingBox(
                        new List<Point3D>() {nodes[elemNodeIDs[0]], nodes[elemNodeIDs[1]],
                                                nodes[elemNodeIDs[2]], nodes[elemNodeIDs[3]]}, 
                        out Point3D min, out Point3D max);

                    // All minima are written before the maxima. The loaders rebuild each box as
                    // Rectangle(minX, minY, maxX, maxY, minZ, maxZ).
                    shMesh.Write(min.X);
                    shMesh.Write(min.Y);
                    shMesh.Write(min.Z);

                    shMesh.Write(max.X);
                    shMesh.Write(max.Y);
                    shMesh.Write(max.Z);

                    shMesh.Write(elemID);
                }
            }

            // write data structures
            shMesh.Write(_minHeight);

            return shMesh;
        }

        #endregion

        public virtual void from_query_settings(MeshDataStoreForLoading settings) {
            // The mesh settings arrive as a serialized blob and are decoded through a temporary
            // document into the existing Settings instance.
            SerialHierarchicalDocumentWithMetadata temp_shDoc = new SerialHierarchicalDocumentWithMetadata();
            MemoryStream stream = new MemoryStream(settings.raw_mesh_settings);
            SerialHierarchicalObjectElement mesh_settings_root = temp_shDoc.beginLoad(stream, "mesh_settings", out string _);
            Settings.fromSerialObject(mesh_settings_root, temp_shDoc);
            temp_shDoc.endLoad(false);

            // Only the node list is materialized into a new list; the other collections are taken
            // as supplied.
            _nodes = settings.nodes.ToList();
            _elements = settings.elements;

            _fID_to_faces = settings.face_id_to_face_node_ids;
            _uID_to_eID   = settings.uid_to_edge_id;
            _eID_to_uID   = settings.edge_id_to_uid;
            _eID_to_edges = settings.edge_id_to_edge_node_ids;
            _vID_to_nodeID = settings.vertex_id_to_node_id;

            _nID_to_eIDs             = settings.node_id_to_edge_ids;
            _face_to_eID             = settings.face_nodeid_to_adj_elementids;
            _edge_to_faces           = settings.edge_node_ids_to_adj_face_node_ids;
            _vertex_to_nidx          = settings.point_to_node_idx;

            // An empty index in settings leaves the current tree in place.
            // construct_convenient_accessors rebuilds it when its count differs from
            // Elements.Count.
            if (settings.elementsq.Any()) {
                ElementsQ = new RTree<int>();
                foreach ((double, double, double, double, double, double, int) kdv in settings.elementsq) {
                    // The tuple holds min X, Y, Z, then max X, Y, Z, then the element ID, the
                    // order toSerialObject writes. Rectangle takes the x and y bounds before z.
                    Rectangle box = new Rectangle(kdv.Item1, kdv.Item2, kdv.Item4, kdv.Item5, kdv.Item3, kdv.Item6);
                    ElementsQ.Add(box, kdv.Item7);
                }
            }

            _quality_measure = settings.quality_measure;
            _quality_name    = settings.quality_name;
            _quality_range   = settings.quality_range.Select(qr => {
                return new Tuple<double, double>(qr.Item1, qr.Item2);
            }).ToList();
            _default_quality_range = settings.quality_default_range.Select(qr => {
                return new Tuple<double, double>(qr.Item1, qr.Item2);
            }).ToList();

            // A negative value makes construct_convenient_accessors compute the minimum height
            // again.
            _minHeight = settings.min_height;
            // Runs synchronously here, unlike in the serialized loaders, which wrap it in a long
            // action.
            construct_convenient_accessors();
        }

        /// <summary>
        /// Reads in Mesh into Project based on SerialHierarchicalObjectElement mesh root element.
        /// 
        /// After reading handler, preparing mesh is also handled to start additional thread to finish mesh related dependent procedures. 
        /// It's strongly recommended to not touch or access mesh nor its dependents' data out of LongAction thread, and classes' defined methods.
        /// 
        /// For Serialization of Meshes, <see cref="from_query_settings"/>
        /// </summary>
        /// <param name="shMesh">Root of Mesh SerialHierarchicalObjectElement</param>
        /// <param name="shDoc">Project's Serial Hierarchical Document</param>
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shMesh, SerialHierarchicalDocumentWithMetadata shDoc) {
            // This version decides both the layout probe and the 2.012 cutoff for the spatial
            // index.
            double rs3dmesh_file_version = shDoc.getVersionMetadata(MESHER3D_FILE_VERSION_LABEL);

            _mesh_settings.fromSerialObject(shMesh, shDoc);

            _project.LongActionHandler.SetupLongAction("Loading Mesh", true, false);

            _project.LongActionHandler.DoLongAction((sender, e) => {
                RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
                bool didLoadResultInDuplicateFaceNodeIDs = false;

                /*
                 * Read each node
                 */
                bw.ReportProgress(1, "Reading nodes");
                int nodeCount = shMesh.ReadInt32();              
                if (nodeCount < 0) {
                    throw new InvalidDataException("Invalid node count in mesh data.");
                }
                const int sizeof_double = 8;
                // The checked product turns an oversized count into an OverflowException instead
                // of a wrapped, too-small byte count. Each node is three 8-byte doubles, so 100
                // nodes take 2400 bytes; the largest count that fits is 89,478,485.
                int point_bytes = checked(nodeCount * 3 * sizeof_double);
                // A short read is rejected here, before BlockCopy.
                byte[] point_data = shMesh.ReadBytes(point_bytes);
                if (point_data.Length != point_bytes) {
                    throw new InvalidDataException("Mesh data ended before all nodes were read.");
                }
                // nodeCount * 3 cannot overflow here, because nodeCount * 24 has already passed
                // the checked product.
                double[] points = new double[nodeCount * 3];
                // BlockCopy copies raw bytes, so the doubles are taken in the host's byte order.
                BlockCopy(point_data, 0, points, 0, point_bytes);

                // The constructor always creates _nodes, so nodes read here are appended after any
                // already present. Element indices are then validated against the combined count.
                if (_nodes == null) // this might have already been set by FIRM3D before calling base method
                {
                    _nodes = new List<Point3D>(nodeCount);
                }
                // Setting Capacity below the current Count throws ArgumentOutOfRangeException, so
                // a pre-filled list may hold at most nodeCount nodes.
                _nodes.Capacity = nodeCount;
                for (int nIdx = 0, iter = 0; nIdx < nodeCount; ++nIdx, iter += 3) {
                    _nodes.Add(new Point3D(points[iter], points[iter + 1], points[iter + 2]));
                }

                /*
                 * Read each element
                 */
                bw.ReportProgress(15, "Reading elements");
                int elementCount = shMesh.ReadInt32();
                int elemNodeCount = shMesh.ReadInt32();
                if (elementCount < 0 || elemNodeCount < 0) {
                    throw new InvalidDataException("Invalid element count in mesh data.");
                }
                const int sizeof_int = 4;
                // Same guard for elements: 1000 ten-node elements take 40,000 bytes.
                int element_bytes = checked(elementCount * elemNodeCount * sizeof_int);
                byte[] element_data = shMesh.ReadBytes(element_bytes);
                if (element_data.Length != element_bytes) {
                    throw new InvalidDataException("Mesh data ended before all elements were read.");
                }
                int[] elements = new int[elementCount * elemNodeCount];
                BlockCopy(element_data, 0, elements, 0, element_bytes);
                // Indices are validated before the probe and before any element is built, since
                // both index _nodes with these values. A bad index aborts the load with
                // InvalidDataException.
                CheckNodeIndices(elements, _nodes.Count);

                if (_elements == null) // this might have already been set by FIRM2D/3D before calling base method
                {
                    _elements = new List<List<int>>(elementCount);
                }
                // The same Capacity rule applies: a pre-filled list may hold at most elementCount
                // elements.
                _elements.Capacity = elementCount;

                double t_file_version = rs3dmesh_file_version;
                // Files stamped exactly 2.005 may hold quadratic elements in either node layout.
                // The first element is probed: if any three of its first four entries lie on one
                // line, the file is read with the older layout (t_file_version 2.004). In the
                // older layout the corners sit at offsets 0, 2, 4 and 9 (see the remap below), so
                // the first four entries are not all corners. In the newer layout they are the
                // four corners. The length check keeps the probe inside the array.
                if (rs3dmesh_file_version == 2.005 && elements.Length >= 4) {
                    int first_tet_idx = 0;
                    int[] first_tet =  new int[4] {
                        elements[first_tet_idx + 0], elements[first_tet_idx + 1],
                        elements[first_tet_idx + 2], elements[first_tet_idx + 3]
                    };

                    for (int i = 0; i < first_tet.Count(); ++i) {
                        for (int j = 0; j < first_tet.Count(); ++j) {
                            for (int k = 0; k < first_tet.Count(); ++k) {
                                // Check that its not triangle with two points are the same
                                if ((i != j) && (k != j) && (i != k)) {
                                    // Cannot have all points on a line  L
                                    Point3D tpt1 = _nodes[first_tet[i]];
                                    Point3D tpt3 = _nodes[first_tet[k]];
                                    Point3D tpt2 = _nodes[first_tet[j]];
                                    if (Segment3D.AreCollinear(new Segment3D(tpt1, tpt2), new Segment3D(tpt2, tpt3))) {

                                        t_file_version = 2.004;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                for (int eIdx = 0, iter = 0; eIdx < elementCount; ++eIdx, iter += elemNodeCount) {
                    switch (elemNodeCount) {
                        case 4: // Tetra
                            _elements.Add(new List<int>() {
                            elements[iter], elements[iter + 1], 
                            elements[iter + 2], elements[iter + 3] });
                ; break;
                        case 10: // Quadratic Tetra
                            // Older layout: offsets 0, 2, 4 and 9 move to the first four
                            // positions, followed by 1, 3, 5, 6, 7 and 8. For file entries 10..19
                            // the stored list is [10, 12, 14, 19, 11, 13, 15, 16, 17, 18]. Later
                            // code reads the first four entries of every element as its corners.
                            if (t_file_version < 2.005) {
                                _elements.Add(new List<int>() {
                            elements[iter], elements[iter + 2], elements[iter + 4], elements[iter + 9],
                            elements[iter + 1], elements[iter + 3], elements[iter + 5], elements[iter + 6], elements[iter + 7], elements[iter + 8] });
                            } else {
                                _elements.Add(new List<int>() {
                                elements[iter], elements[iter + 1], elements[iter + 2], elements[iter + 3], elements[iter + 4],
                                elements[iter + 5], elements[iter + 6], elements[iter + 7], elements[iter + 8], elements[iter + 9]});
                            }
                            break;
                        // Elements with any other node count are skipped, so Elements.Count can
                        // end up smaller than elementCount. The geometry-ID and quality sections
                        // below are sized by Elements.Count.
                        default:
                            break;
                    }
                }

                /*
                 * Read each (face_id : hollow_face) map
                 */
                bw.ReportProgress(40, "Reading face-element map");
                int faceCount = shMesh.ReadInt32();
                _fID_to_faces = new Dictionary<ValueTuple<string, int>, List<List<int>>>();
                for (int i = 0; i < faceCount; ++i) {
                    string uID = shMesh.ReadString();
                    int fIdx = shMesh.ReadInt32();
                    int faceArraySize = shMesh.ReadInt32();
                    List<List<int>> faceNodes = new List<List<int>>();
                    for (int k = 0; k < faceArraySize; ++k) {
                        int nodeArraySize = shMesh.ReadInt32();
                        List<int> nodeIDs = new List<int>();
                        for (int l = 0; l < nodeArraySize; ++l) {
                            int nodeID = shMesh.ReadInt32();
                            nodeIDs.Add(nodeID);
                        }
                        faceNodes.Add(nodeIDs);
                    }
                    // Add throws ArgumentException on a repeated (uid, index) key, which aborts
                    // the load.
                    _fID_to_faces.Add((uID, fIdx), faceNodes);
                }

                /*
                 * Read each (face hollow : element_id) map
                 */
                int faceHollowCount = shMesh.ReadInt32();
                _face_to_eID = new Dictionary<List<int>, List<int>>(
                                        new IntOrderEqualityComparer());
                for (int i = 0; i < faceHollowCount; ++i) {
                    int nodeArraySize = shMesh.ReadInt32();
                    List<int> faceHollow = new List<int>();
                    for (int k = 0; k < nodeArraySize; ++k) {
                        int nodeID = shMesh.ReadInt32();
                        faceHollow.Add(nodeID);
                    }
                    int elementArraySize = shMesh.ReadInt32();
                    List<int> elementArray = new List<int>();
                    for (int k = 0; k < elementArraySize; ++k) {
                        int eID = shMesh.ReadInt32();
                        elementArray.Add(eID);
                    }

                    // Keys compare with the order-sensitive comparer. A repeated face keeps its
                    // first element list; later ones are dropped and only raise the duplicate
                    // flag.
                    if (!_face_to_eID.ContainsKey(faceHollow)) {
                        _face_to_eID.Add(faceHollow, elementArray);
                    } else {
                        didLoadResultInDuplicateFaceNodeIDs = true;
                    }
                }

                /*
                 * Read each element's corresponding GeometryNode ID
                 */
                bw.ReportProgress(60, "Reading geometry node mapping");
                // noOfLeaves only sets the initial capacity of the reverse map.
                int noOfLeaves = _cad_graph.getVolumeLeaves().Count();
                // Each element has a fixed 37-byte record. The first byte is skipped and the next
                // 36 are decoded as ASCII, so 1000 elements take 37,000 bytes. Records only line
                // up if every stored ID is exactly 36 characters long. The record count follows
                // Elements.Count, which must equal the count the writer used.
                int geomNodeSize = 37 * Elements.Count;  // 36 for Guid.ToString, 1 for viewcontainer index
                byte[] buffer = new byte[36];
                // If fewer bytes come back than requested, BlockCopy below throws
                // ArgumentException when it runs past the end of the array.
                byte[] all_geom_node = shMesh.ReadBytes(geomNodeSize);

                _eID_to_uID = new Dictionary<int, string>(Elements.Count);
                _uID_to_eID = new Dictionary<string, HashSet<int>>(noOfLeaves);
                for (int eIdx = 0, iter = 0; eIdx < Elements.Count; ++eIdx) {
                    // The offset iter + 1 skips the leading byte of the record, and iter moves on
                    // by 37 at the end of each pass.
                    BlockCopy(all_geom_node, iter + 1, buffer, 0, 36);
                    String uID = System.Text.Encoding.ASCII.GetString(buffer);
                    _eID_to_uID.Add(eIdx, uID);
                    if (!_uID_to_eID.ContainsKey(uID)) {
                        _uID_to_eID.Add(uID, new HashSet<int>());
                    }
                    _uID_to_eID[uID].Add(eIdx);
                    iter += 37;
                }

                /*
                 * Read each (edge_id : edge) map
                 */
                bw.ReportProgress(70, "Reading edge mapping");
                int edgeCount = shMesh.ReadInt32();
                _eID_to_edges = new Dictionary<ValueTuple<string, int>, List<List<int>>>();
                for (int i = 0; i < edgeCount; ++i) {
                    string uID = shMesh.ReadString();
                    int eIdx = shMesh.ReadInt32();
                    int edgeArraySize = shMesh.ReadInt32();
                    List<List<int>> edgeNodes = new List<List<int>>();
                    for (int k = 0; k < edgeArraySize; ++k) {
                        int nodeArraySize = shMesh.ReadInt32();
                        List<int> nodeIDs = new List<int>();
                        for (int l = 0; l < nodeArraySize; ++l) {
                            int nodeID = shMesh.ReadInt32();
                            nodeIDs.Add(nodeID);
                        }
                        edgeNodes.Add(nodeIDs);
                    }
                    _eID_to_edges.Add((uID, eIdx), edgeNodes);
                }

                /*
                 * Read each (hollow_edge : hollow_face) map, needed for lines
                 */
                int edgeHollowCount = shMesh.ReadInt32();
                _edge_to_faces = new Dictionary<List<int>, List<List<int>>>(
                                                    new IntOrderEqualityComparer());
                for (int i = 0; i < edgeHollowCount; ++i) {
                    int nodeArraySize = shMesh.ReadInt32();
                    List<int> edgeHollow = new List<int>();
                    for (int k = 0; k < nodeArraySize; ++k) {
                        int nodeID = shMesh.ReadInt32();
                        edgeHollow.Add(nodeID);
                    }
                    int faceArraySize = shMesh.ReadInt32();
                    List<List<int>> faceNodes = new List<List<int>>();
                    for (int k = 0; k < faceArraySize; ++k) {
                        int nodeArraySize1 = shMesh.ReadInt32();
                        List<int> nodeIDs = new List<int>();
                        for (int l = 0; l < nodeArraySize1; ++l) {
                            int nodeID = shMesh.ReadInt32();
                            nodeIDs.Add(nodeID);
                        }
                        faceNodes.Add(nodeIDs);
                    }

                    // A repeated edge key keeps its first face list; later ones only raise the
                    // duplicate flag.
                    if (!_edge_to_faces.ContainsKey(edgeHollow)) {
                        _edge_to_faces.Add(edgeHollow, faceNodes);
                    } else {
                        didLoadResultInDuplicateFaceNodeIDs = true;
                    }
                }

                /* 
                 * Read each (point : node id) map, needed for points
                 */
                bw.ReportProgress(80, "Reading vertex mapping");
                int vertexCount = shMesh.ReadInt32();
                _vID_to_nodeID = new Dictionary<ValueTuple<string, int>, int>();
                for (int i = 0; i < vertexCount; ++i) {
                    string uID = shMesh.ReadString();
                    int ptIdx = shMesh.ReadInt32();
                    int nodeID = shMesh.ReadInt32();
                    // A repeated (uid, index) vertex key throws ArgumentException.
                    _vID_to_nodeID.Add((uID, ptIdx), nodeID);
                }

                /*
                 *  Read each element's name,
                 */
                bw.ReportProgress(90, "Reading mesh quality stats");
                // read number of quality measures
                int num_quality_measures = shMesh.ReadInt32();
                _quality_name = new List<string>();
                for (int i = 0; i < num_quality_measures; ++i) {
                    string name = shMesh.ReadString();
                    _quality_name.Add(name);
                }

                _quality_range = new List<Tuple<double, double>>();
                for (int i = 0; i < num_quality_measures; ++i) {
                    double minQ = shMesh.ReadDouble();
                    double maxQ = shMesh.ReadDouble();
                    _quality_range.Add(Tuple.Create(minQ, maxQ));
                }

                // Exactly num_quality_measures values are read per element, in element order,
                // matching the writer's per-element loop. A different element count shifts every
                // later read.
                _quality_measure = new List<List<double>>(Elements.Count);
                for (int eIdx = 0; eIdx < Elements.Count; ++eIdx) {
                    List<double> measures = new List<double>(_quality_range.Count);
                    for (int i = 0; i < num_quality_measures; ++i) {
                        double measure = shMesh.ReadDouble();
                        measures.Add(measure);
                    }
                    _quality_measure.Add(measures);
                }

                // Called only after names, ranges and measures are rebuilt, so implementations see
                // the loaded values.
                SetQualityDefaults();

                /*
                 * Minimal Acceleration Structures for V2020
                 */
                _vertex_to_nidx = new Dictionary<Point3D, int>(_nodes.Count);
                for (int nIdx = 0; nIdx < _nodes.Count; ++nIdx) {
                    // On repeated coordinates the later index overwrites the earlier one, so each
                    // distinct point maps to its highest node index.
                    if (_vertex_to_nidx.ContainsKey(_nodes[nIdx])) {
                        _vertex_to_nidx[_nodes[nIdx]] = nIdx;
                    }  else {
                        _vertex_to_nidx.Add(_nodes[nIdx], nIdx);
                    }
                   
                }

                bw.ReportProgress(100, "");
            });

            // This block runs outside the background action and reads the spatial index and
            // minimum height that follow the quality data. Files older than 2.012 end before it,
            // leaving the tree and _minHeight unchanged. The elem_id range check uses
            // Elements.Count, so the elements must already be loaded when it runs.
            if (rs3dmesh_file_version >= 2.012) {
                if (ElementsQ == null) {
                    ElementsQ = new RTree<int>();
                }

                int kdv_count = shMesh.ReadInt32();
                for (int i = 0; i < kdv_count; i++) {
                    double min_X = shMesh.ReadDouble();
                    double min_Y = shMesh.ReadDouble();
                    double min_Z = shMesh.ReadDouble();

                    double max_X = shMesh.ReadDouble();
                    double max_Y = shMesh.ReadDouble();
                    double max_Z = shMesh.ReadDouble();

                    int elem_id = shMesh.ReadInt32();
                    if (elem_id < 0 || elem_id >= Elements.Count) {
                        throw new InvalidDataException("Element index out of range in mesh data.");
                    }

                    // Rectangle takes the x and y bounds before the z bounds, while the stream
                    // stores all three minima before the maxima.
                    Rectangle box = new Rectangle(min_X, min_Y, max_X, max_Y, min_Z, max_Z);
                    ElementsQ.Add(box, elem_id);
                }

                _minHeight = shMesh.ReadDouble();
            }

            // Accessors are built in a second long action after loading.
            // construct_convenient_accessors rebuilds the tree only when its count differs from
            // Elements.Count, and recomputes _minHeight only while it is negative.
            _project.LongActionHandler.SetupLongAction("Preparing Mesh", false, false);
            _project.LongActionHandler.DoLongAction((sender, e) => {
                // construct tets that do not have any attributes assigned at the end of load
                construct_convenient_accessors();
            });
        }

        /// <summary>
        /// FIRM3D Specific calls for LongAction  
        /// </summary>
        /// <remarks>
        /// Updated for c766 Mesh3D
        /// Currently used By FIRM3D and Obsoleted fromSerialObject 
        /// </remarks>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        /// <param name="idToObjectMap"></param>
        public virtual void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap){
            double rs3dmesh_file_version = version;
            // Streams at 2.006 or later carry their own mesh version as a double. Earlier streams
            // use the outer version for both.
            if (version >= 2.006) {
                // from here, these rs3d_meshes are versioned themselves
                rs3dmesh_file_version = reader.ReadDouble();
            }

            _mesh_settings.fromSerialObject(reader, version, idToObjectMap);

            _project.LongActionHandler.SetupLongAction("Loading Mesh", true, false);


            _project.LongActionHandler.DoLongAction((sender, e) =>
            {
                RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
                bool didLoadResultInDuplicateFaceNodeIDs = false;

                /*
                 * Read each node
                 */
                bw.ReportProgress(1, "Reading nodes");
                int nodeCount = reader.ReadInt32();
                if (nodeCount < 0) {
                    throw new InvalidDataException("Invalid node count in mesh data.");
                }
                const int sizeof_double = 8;
                // Same overflow guard as the other overload: 24 bytes per node.
                int point_bytes = checked(nodeCount * 3 * sizeof_double);
                byte[] point_data = reader.ReadBytes(point_bytes);
                if (point_data.Length != point_bytes) {
                    throw new InvalidDataException("Mesh data ended before all nodes were read.");
                }
                double[] points = new double[nodeCount * 3];
                BlockCopy(point_data, 0, points, 0, point_bytes);

                if (_nodes == null) // this might have already been set by FRIM3D before calling base method
                {
                    _nodes = new List<Point3D>(nodeCount);
                }
                _nodes.Capacity = nodeCount;
                for (int nIdx = 0, iter = 0; nIdx < nodeCount; ++nIdx, iter += 3) {
                    _nodes.Add(new Point3D(points[iter], points[iter + 1], points[iter + 2]));
                }

                /*
                 * Read each element
                 */
                bw.ReportProgress(15, "Reading elements");
                int elementCount = reader.ReadInt32();
                int elemNodeCount = reader.ReadInt32();
                if (elementCount < 0 || elemNodeCount < 0) {
                    throw new InvalidDataException("Invalid element count in mesh data.");
                }
                const int sizeof_int = 4;
                int element_bytes = checked(elementCount * elemNodeCount * sizeof_int);
                byte[] element_data = reader.ReadBytes(element_bytes);
                if (element_data.Length != element_bytes) {
                    throw new InvalidDataException("Mesh data ended before all elements were read.");
                }
                int[] elements = new int[elementCount * elemNodeCount];
                BlockCopy(element_data, 0, elements, 0, element_bytes);
                CheckNodeIndices(elements, _nodes.Count);

                if (_elements == null) // this might have already been set by FRIM3D before calling base method
                {
                    _elements = new List<List<int>>(elementCount);
                }
                _elements.Capacity = elementCount;

                double t_version = rs3dmesh_file_version;

                // Same first-element probe for files stamped exactly 2.005.
                if (rs3dmesh_file_version == 2.005 && elements.Length >= 4) {
                    int first_tet_idx = 0;
                    int[] first_tet = new int[4] {
                                elements[first_tet_idx + 0], elements[first_tet_idx + 1],
                                elements[first_tet_idx + 2], elements[first_tet_idx + 3]
                            };

                    for (int i = 0; i < first_tet.Count(); ++i) {
                        for (int j = 0; j < first_tet.Count(); ++j) {
                            for (int k = 0; k < first_tet.Count(); ++k) {
                                // Check that its not triangle with two points are the same
                                if ((i != j) && (k != j) && (i != k)) {
                                    // Cannot have all points on a line  L
                                    Point3D tpt1 = _nodes[first_tet[i]];
                                    Point3D tpt3 = _nodes[first_tet[k]];
                                    Point3D tpt2 = _nodes[first_tet[j]];
                                    if (Segment3D.AreCollinear(new Segment3D(tpt1, tpt2), new Segment3D(tpt2, tpt3))) {

                                        t_version = 2.004;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                for (int eIdx = 0, iter = 0; eIdx < elementCount; ++eIdx, iter += elemNodeCount) {
                    switch (elemNodeCount) {
                        case 4: // Tetra
                            _elements.Add(new List<int>() {
                                    elements[iter], elements[iter + 1],
                                    elements[iter + 2], elements[iter + 3] });
                            ; break;
                        case 10: // Quadratic Tetra
                            // Older layout: offsets 0, 2, 4 and 9 become the corner positions,
                            // followed by the other six.
                            if (t_version < 2.005) {

                                _elements.Add(new List<int>() {
                                    elements[iter],       elements[iter + 2], elements[iter + 4], elements[iter + 9],
                                    elements[iter + 1], elements[iter + 3],     elements[iter + 5], elements[iter + 6],
                                    elements[iter + 7], elements[iter + 8] });
                            } else {

                                _elements.Add(new List<int>() {
                                    elements[iter],   elements[iter + 1], elements[iter + 2], elements[iter + 3],
                                    elements[iter + 4], elements[iter + 5], elements[iter + 6], elements[iter + 7],
                                    elements[iter + 8], elements[iter + 9]});

                            }
                            break;
                        default:
                            break;
                    }
                }

                /*
                 * Read each (face_id : hollow_face) map
                 */
                bw.ReportProgress(40, "Reading face-element map");
                int faceCount = reader.ReadInt32();
                _fID_to_faces = new Dictionary<(string faceUID, int faceIDFilter), List<List<int>>>();
                for (int i = 0; i < faceCount; ++i) {
                    string uID = reader.ReadString();
                    int fIdx = reader.ReadInt32();
                    int faceArraySize = reader.ReadInt32();
                    List<List<int>> faceNodes = new List<List<int>>();
                    for (int k = 0; k < faceArraySize; ++k) {
                        int nodeArraySize = reader.ReadInt32();
                        List<int> nodeIDs = new List<int>();
                        for (int l = 0; l < nodeArraySize; ++l) {
                            int nodeID = reader.ReadInt32();
                            nodeIDs.Add(nodeID);
                        }
                        faceNodes.Add(nodeIDs);
                    }
                    _fID_to_faces.Add((uID, fIdx), faceNodes);
                }

                /*
                 * Read each (face hollow : element_id) map
                 */
                int faceHollowCount = reader.ReadInt32();
                _face_to_eID = new Dictionary<List<int>, List<int>>(
                                            new IntOrderEqualityComparer());
                for (int i = 0; i < faceHollowCount; ++i) {
                    int nodeArraySize = reader.ReadInt32();
                    List<int> faceHollow = new List<int>();
                    for (int k = 0; k < nodeArraySize; ++k) {
                        int nodeID = reader.ReadInt32();
                        faceHollow.Add(nodeID);
                    }
                    int elementArraySize = reader.ReadInt32();
                    List<int> elementArray = new List<int>();
                    for (int k = 0; k < elementArraySize; ++k) {
                        int eID = reader.ReadInt32();
                        elementArray.Add(eID);
                    }

                    // A repeated face keeps its first element list; later ones only raise the
                    // duplicate flag.
                    if (!_face_to_eID.ContainsKey(faceHollow)) {
                        _face_to_eID.Add(faceHollow, elementArray);
                    } else {
                        didLoadResultInDuplicateFaceNodeIDs = true;
                    }
                }

                /*
                 * Read each element's corresponding GeometryNode ID
                 */
                bw.ReportProgress(60, "Reading geometry node mapping");
                // Uses the same 37-byte record per element as the other overload: one skipped
                // byte, then 36 ASCII bytes.
                int geomNodeSize = 37 * Elements.Count;  // 36 for Guid.ToString, 1 for viewcontainer index
                byte[] buffer = new byte[36];
                byte[] all_geom_node = reader.ReadBytes(geomNodeSize);

                _eID_to_uID = new Dictionary<int, string>(Elements.Count);
                _uID_to_eID = new Dictionary<string, HashSet<int>>(Elements.Count);
                for (int eIdx = 0, iter = 0; eIdx < Elements.Count; ++eIdx) {
                    BlockCopy(all_geom_node, iter + 1, buffer, 0, 36);
                    String uID = System.Text.Encoding.ASCII.GetString(buffer);
                    _eID_to_uID.Add(eIdx, uID);
                    if (!_uID_to_eID.ContainsKey(uID)) {
                        _uID_to_eID.Add(uID, new HashSet<int>());
                    }
                    _uID_to_eID[uID].Add(eIdx);
                    iter += 37;
                }

                /*
                 * Read each (edge_id : edge) map
                 */
                bw.ReportProgress(70, "Reading edge mapping");
                int edgeCount = reader.ReadInt32();
                _eID_to_edges = new Dictionary<(string edgeUID, int edgeIDFilter), List<List<int>>>();
                for (int i = 0; i < edgeCount; ++i) {
                    string uID = reader.ReadString();
                    int eIdx = reader.ReadInt32();
                    int edgeArraySize = reader.ReadInt32();
                    List<List<int>> edgeNodes = new List<List<int>>();
                    for (int k = 0; k < edgeArraySize; ++k) {
                        int nodeArraySize = reader.ReadInt32();
                        List<int> nodeIDs = new List<int>();
                        for (int l = 0; l < nodeArraySize; ++l) {
                            int nodeID = reader.ReadInt32();
                            nodeIDs.Add(nodeID);
                        }
                        edgeNodes.Add(nodeIDs);
                    }
                    _eID_to_edges.Add((uID, eIdx), edgeNodes);
                }

                /*
                 * Read each (hollow_edge : hollow_face) map, needed for lines
                 */
                int edgeHollowCount = reader.ReadInt32();
                _edge_to_faces = new Dictionary<List<int>, List<List<int>>>(
                                                    new IntOrderEqualityComparer());
                for (int i = 0; i < edgeHollowCount; ++i) {
                    int nodeArraySize = reader.ReadInt32();
                    List<int> edgeHollow = new List<int>();
                    for (int k = 0; k < nodeArraySize; ++k) {
                        int nodeID = reader.ReadInt32();
                        edgeHollow.Add(nodeID);
                    }
                    int faceArraySize = reader.ReadInt32();
                    List<List<int>> faceNodes = new List<List<int>>();
                    for (int k = 0; k < faceArraySize; ++k) {
                        int nodeArraySize1 = reader.ReadInt32();
                        List<int> nodeIDs = new List<int>();
                        for (int l = 0; l < nodeArraySize1; ++l) {
                            int nodeID = reader.ReadInt32();
                            nodeIDs.Add(nodeID);
                        }
                        faceNodes.Add(nodeIDs);
                    }

                    if (!_edge_to_faces.ContainsKey(edgeHollow)) {
                        _edge_to_faces.Add(edgeHollow, faceNodes);
                    } else {
                        didLoadResultInDuplicateFaceNodeIDs = true;
                    }
                }

                /* 
                 * Read each (point : node id) map, needed for points
                 */
                bw.ReportProgress(80, "Reading vertex mapping");
                int vertexCount = reader.ReadInt32();
                _vID_to_nodeID = new Dictionary<(string vertexUID, int vertexIDFilter), int>();
                for (int i = 0; i < vertexCount; ++i) {
                    string uID = reader.ReadString();
                    int ptIdx = reader.ReadInt32();
                    int nodeID = reader.ReadInt32();
                    _vID_to_nodeID.Add((uID, ptIdx), nodeID);
                }

                /*
                 *  Read each element's name,
                 */
                bw.ReportProgress(90, "Reading mesh quality stats");
                // read number of quality measures
                int num_quality_measures = reader.ReadInt32();
                _quality_name = new List<string>();
                for (int i = 0; i < num_quality_measures; ++i) {
                    string name = reader.ReadString();
                    _quality_name.Add(name);
                }

                _quality_range = new List<Tuple<double, double>>();
                for (int i = 0; i < num_quality_measures; ++i) {
                    double minQ = reader.ReadDouble();
                    double maxQ = reader.ReadDouble();
                    _quality_range.Add(Tuple.Create(minQ, maxQ));
                }

                _quality_measure = new List<List<double>>(Elements.Count);
                for (int eIdx = 0; eIdx < Elements.Count; ++eIdx) {
                    List<double> measures = new List<double>(_quality_range.Count);
                    for (int i = 0; i < num_quality_measures; ++i) {
                        double measure = reader.ReadDouble();
                        measures.Add(measure);
                    }
                    _quality_measure.Add(measures);
                }

                _vertex_to_nidx = new Dictionary<Point3D, int>(_nodes.Count);
                for (int nIdx = 0; nIdx < _nodes.Count; ++nIdx) {
                    // The highest node index wins for repeated coordinates.
                    if(_vertex_to_nidx.ContainsKey(_nodes[nIdx])) {
                        _vertex_to_nidx[_nodes[nIdx]] = nIdx;
                    } else {
                        _vertex_to_nidx.Add(_nodes[nIdx], nIdx);
                    }
                    
                }

                bw.ReportProgress(100, "");
            });

            _project.LongActionHandler.SetupLongAction("Preparing Mesh", false, false);
            _project.LongActionHandler.DoLongAction((sender, e) => {
                // construct tets that do not have any attributes assigned at the end of load
                construct_convenient_accessors();
            });
        }

        /// <summary>
        /// Indicates if the mesh is empty (i.e., no nodes and no elements).  If it is empty, then we don't need to
        /// perform certain checks - like recalculating element quality, updating xtet->tet mappings, ...
        /// This function can only be called after the mesh has been instantiated.
        /// </summary>
        /// <returns>True if empty, false otherwise</returns>
        public bool IsEmpty() {
            // A null or empty node list counts as empty, as does a null or empty element list.
            return (_nodes == null || _nodes.Count == 0 || _elements == null || _elements.Count == 0);
        }

        /// <summary>
        /// Mesh settings
        /// </summary>
        public MeshSettings Settings {
            get {
                return _mesh_settings;
            }
        }

        /// <summary>
        /// Both branches return the same count; the stage is not used.
        /// </summary>
        public int GetNumberNodes(Stage s) {
            if (s == null) {
                // Probably incorrect appropriate action if stage is not specified
                return Nodes.Count();
            } else {
                return Nodes.Count();
            }
        }

        public int GetNumberElements(Stage s) {
            if (s == null) {
                // Probably incorrect appropriate action if stage is not specified
                return ElementID_To_GeometryUID.Count();
            } else {
                return ElementID_To_GeometryUID.Count();
            }
        }

        public IReadOnlyList<Point3D> Nodes {
            get {
                // AsReadOnly wraps the list _nodes refers to now. A wrapper taken before _nodes is
                // replaced keeps showing the old list.
                return _nodes.AsReadOnly();
            }
        }

        public IReadOnlyList<IReadOnlyList<int>> Elements {
            get {
                return _elements.AsReadOnly();
            }
        }

        public RTree<int> ElementsQ { get; protected set; }

        public IReadOnlyDictionary<int, string> ElementID_To_GeometryUID
        {
            get
            {
                return _eID_to_uID;
            }
        }

        public IReadOnlyDictionary<string, HashSet<int>> GeometryUID_To_ElementIDs {
            get {
                // The HashSet values are the sets the mesher itself holds.
                return _uID_to_eID;
            }
        }

        [RedesignRequired("Cross product of first three nodes FaceNodeIDs are " +
                  "not necessarily oriented outward of solid element. " +
                  "This can be incorrectly used when other developers assume so.")]
        public IReadOnlyDictionary<(string uid, int fid), List<List<int>>> 
            FaceID_To_FaceNodeIDs {
            get {
                return _fID_to_faces;
            }
        }

        [RedesignRequired("Cross product of first three nodes FaceNodeIDs are " +
                  "not necessarily oriented outward of solid element. " +
                  "This can be incorrectly used when other developers assume so.")]
        public IReadOnlyDictionary<List<int>, List<int>> FaceNodeIDs_To_AdjElementIDs {
            get {
                // Keys compare by content in stored order, so lookups must use the same node
                // order.
                return _face_to_eID;
            }
        }

        public IReadOnlyDictionary<(string uid, int eid), List<List<int>>> 
                                                             EdgeID_To_EdgeNodeIDs
        {
            get
            {
                return _eID_to_edges;
            }
        }

        public IReadOnlyDictionary<List<int>, List<List<int>>> 
                                                   EdgeNodeIDs_To_AdjFaceNodeIDs {
            get {
                return _edge_to_faces;
            }
        }

        public IReadOnlyDictionary<(string uid, int vid), int> VertexID_To_NodeID {
            get {
                return _vID_to_nodeID;
            }
        }

        public IReadOnlyDictionary<int, List<int>> NodeID_To_EdgeID {
            get {
                // Returns the node-to-element cache that GetElementsConnectedToNode fills on
                // demand. It holds only nodes that have already been queried.
                return _nID_to_eIDs;
            }
        }

        public IReadOnlyDictionary<Point3D, int> Vertex_To_NodeIdx {
            get {
                return _vertex_to_nidx;
            }
        }

        public string GetGeometryNodeUID(int eID) {
            // Returns null for element IDs with no geometry mapping.
            if (!_eID_to_uID.ContainsKey(eID)) {
                return null;
            }
            return _eID_to_uID[eID];
        }

        /// <summary>
        /// Accessor for element using eID, which is equivalent to index to <see cref="Elements"/>.
        /// </summary>
        /// <param name="eID"></param>
        /// <returns>List of unique indicies in <see cref="Nodes"/></returns>
        public IReadOnlyList<int> GetElement(int eID) {
            // Out-of-range IDs and IDs without a geometry mapping give an empty list rather than
            // an exception.
            if (eID < 0 || Elements.Count() <= eID ||
                !_eID_to_uID.ContainsKey(eID)) {
                return new List<int>();
            }
            return Elements[eID];
        }

        #region Spatial Search

        public IReadOnlyList<int> GetMeshElements(string uid) {
            // Returns null for an unknown uid, otherwise a new list in HashSet order.
            if (!_uID_to_eID.ContainsKey(uid)) {
                return null;
            }
            return _uID_to_eID[uid].ToList();
        }

        public IReadOnlyList<int> GetElementsConnectedToNode(Point3D pt) {
            if (pt == null) {
                return null;
            }

            // The search half-width is a tenth of the minimum element size, or 1e-6 before that
            // size is known. With _minHeight 0.5 the search cube is 0.1 wide. Every element whose
            // box touches the cube is returned, not only elements that have pt as a node.
            double tol = _minHeight>0 ? _minHeight / 10 : 1e-6;
            Point3D min = pt - new Point3D(tol, tol, tol);
            Point3D max = pt + new Point3D(tol, tol, tol);
            Rectangle box = new Rectangle(min.X, min.Y, max.X, max.Y, min.Z, max.Z);
            return ElementsQ.Intersects(box);
        }

        public IReadOnlyList<int> GetElementsConnectedToNode(int nodeID) {
            // The cached list is returned as is, and later calls get the same instance.
            if (_nID_to_eIDs.ContainsKey(nodeID)) {
                return _nID_to_eIDs[nodeID];
            }
            
            // Nodes[nodeID] throws ArgumentOutOfRangeException for an invalid ID. A candidate is
            // kept when nodeID appears anywhere in its node list, mid-side positions included.
            IReadOnlyList<int> candidates = GetElementsConnectedToNode(Nodes[nodeID]);
            List<int> valids = new List<int>(candidates.Count);
            foreach (int c_elem_id in candidates) {
                if (Elements[c_elem_id].Contains(nodeID)) {
                    valids.Add(c_elem_id);
                }
            }
            _nID_to_eIDs[nodeID] = valids.Distinct().ToList();
            return _nID_to_eIDs[nodeID];
        }

        public IReadOnlyList<int> GetElementsOnBoundaryFacesConnectedToEdge(List<int> nodeIDs)
        {
            // The edge key must match the stored node order.
            if (!EdgeNodeIDs_To_AdjFaceNodeIDs.ContainsKey(nodeIDs)) {
                return null;
            }
            List<int> elemIDs = new List<int>();
            foreach (List<int> face in EdgeNodeIDs_To_AdjFaceNodeIDs[nodeIDs]) {
                // Faces missing from the face-to-element map are skipped. An element reached
                // through several faces appears only once in the result.
                if (FaceNodeIDs_To_AdjElementIDs.ContainsKey(face)) {
                    elemIDs.AddRange(FaceNodeIDs_To_AdjElementIDs[face]);
                }
            }
            return elemIDs.Distinct().ToList();
        }

        public IReadOnlyList<int> GetElementsConnectedToFace(List<int> nodeID) {
            // Returns the stored list itself, or null when the face key is not found in that node
            // order.
            if (!FaceNodeIDs_To_AdjElementIDs.TryGetValue(nodeID, out List<int> elementIDs)) {
                return null;
            }
            return elementIDs;
        }

        /// <summary>
        /// Returns the elements that are adjacent to the element.  Two elements that share the same node are considered adjacent  
        /// for this method.  
        /// </summary>
        /// <param name="eID"></param>
        /// <returns></returns>
        public IReadOnlyList<int> GetElementsConnectedToElement(int eID) {
            HashSet<int> connectedIDs = new HashSet<int>();
            // Only the corner positions are visited. The result includes eID itself, since its own
            // corners belong to it. Elements[eID] throws for an invalid ID.
            for (int i = 0; i < NumCornersPerElement; i++) {
                foreach (int eid in GetElementsConnectedToNode(Elements[eID][i])) {
                    connectedIDs.Add(eid);
                }
            }
            return connectedIDs.ToList();
        }
        #endregion

        #region Faces and Normal Queries

        #region Specific Stage

        public bool GetFacesOn(BoundaryApplicationGeometryNode gn, out List<List<int>> faces) {
            faces = new List<List<int>>();
            // The inner call's result is returned even when no face was found; faces is then
            // empty.
            bool gotFacesOn = GetFacesAndNormalsOn(gn, out List<List<List<int>>> _faces, out List<Vector3D> _);
            if (_faces.Any()) {
                faces = _faces.SelectMany(f => f).ToList();
            }
            return gotFacesOn;
        }

        public bool GetFacesAndNormalsOn(BoundaryApplicationGeometryNode gn, 
            out List<List<List<int>>> faces, out List<Vector3D> normals) {
            return GetFacesAndNormalsOn(gn, out faces, out normals,
                out _, out _);
        }

        /// <summary>
        /// Gets face-element indicies in Mesher3D that are based on geometry and 
        /// the normals to the respective faces that can't be retreived beforehand on geometry.
        /// </summary>
        /// <remarks>
        /// Special care must be taken to note that the order of nodes in the face map doesn't
        /// correspond to direction of the normal.
        /// 
        /// Multiple face node ids returned correspond to same face defined in geometry.
        /// May be refactored to not perform multiple same faced defintions.
        /// </remarks>
        /// <param name="gn">Geometry Node to do query on</param>
        /// <param name="faces">Indicies for face nodes of mesher3d defined at <see cref="FaceID_To_FaceNodeIDs"/></param>
        /// <param name="normals">List of vectors that represent a normal away from inside an element to outside
        /// to the respective face node ids in <paramref name="faces"/></param>
        /// <param name="subEntityPieceIdx">Gets the idx for the sub-entity piece that the 
        /// face node indices are defined on, in <paramref name="gn"/>.</param>
        /// <param name="faceID">Gets the unique identifiers for the face node indices.</param>
        /// <returns></returns>
        public bool GetFacesAndNormalsOn(BoundaryApplicationGeometryNode gn,
            out List<List<List<int>>> faces, out List<Vector3D> normals,
            out List<int> subEntityPieceIdx, out List<(string uid, int fid)> faceID) {
            faces = new List<List<List<int>>>();
            normals = new List<Vector3D>();
            subEntityPieceIdx = new List<int>();
            faceID = new List<(string uid, int fid)>();

            // Only face-level model leaves are handled. Every other node returns false with empty
            // outputs.
            if (gn.AppliedOn != EntityLevel.FACE ||
                !_cad_graph.IsModelLeaf(gn)) {
                return false;
            }

            if (!_cad_graph.GetSubentitiesOnBoundary(gn, out List<EntityPiece> subEntities, 
                                                        out List<int> subEIds)) {
                return false;
            }

            List<(string, int faceRefID)> uidRefIDs = new List<(string uid, int faceRefID)>(subEntities.Count);
            List<Vector3D> temp_normals = new List<Vector3D>();
            List<int> temp_subpieceidx = new List<int>();

            // Out-of-range sub-entity indices and non-face pieces are skipped. IDs, normals and
            // piece indices are added together, so they stay aligned by position.
            foreach (int subEId in subEIds) {
                if (subEId >= 0 && subEntities.Count > subEId &&
                    subEntities[subEId] is EntityPiece subEntityPc) {
                    if (subEntityPc.EntityLevel == EntityLevel.FACE) {
                        int refFaceId = subEntityPc.RefID;
                        uidRefIDs.Add((subEntityPc.ViewIndependentNode.UID, refFaceId));
                        // get normals read in, mesher id to geometry id mapping done later
                        temp_normals.Add(subEntityPc.GetNormal(null, null));
                        temp_subpieceidx.Add(subEId);
                    }
                }
            }

            // stored geometry id mapping to mesher id
            Dictionary<(string faceUID, int faceIDFilter), List<List<int>>> face_ci_to_facemap = _fID_to_faces;

            // There is no faces in the draw list for this face geometry node
            if (!face_ci_to_facemap.Any()) {
                return false;
            }

            // remove invalid unique id, misssing face in CAD-Mesher exchange
            faces = new List<List<List<int>>>(uidRefIDs.Count);
            normals = new List<Vector3D>(temp_normals.Count);
            subEntityPieceIdx = new List<int>(temp_subpieceidx.Count);
            faceID = new List<(string uid, int faceRefID)>(uidRefIDs.Count);
            // Pairs absent from the face map are dropped together with their normal and piece
            // index, keeping all four outputs aligned. The result is true whenever they align,
            // even when all four are empty.
            for (int i = 0; i < uidRefIDs.Count; ++i) {
                var uid_faceid_pair = uidRefIDs[i];
                if (face_ci_to_facemap.ContainsKey(uid_faceid_pair)) {
                    faces.Add(face_ci_to_facemap[uid_faceid_pair]);
                    normals.Add(temp_normals[i]);
                    subEntityPieceIdx.Add(temp_subpieceidx[i]);
                    faceID.Add(uid_faceid_pair);
                }
            }

            return faces.Count == normals.Count && faces.Count == 
                                                subEntityPieceIdx.Count && 
                                                faces.Count == faceID.Count;
        }

        public bool GetEdgesOn(BoundaryApplicationGeometryNode gn, 
            out List<List<int>> edges) {
            // edges stays null when the inner call fails. A true result needs at least one edge.
            edges = null;
            if (GetEdgesAndNormalsOn(gn, out List<List<List<int>>> t_edges,
                                      out List<Vector3D> _)) {
                edges = t_edges.SelectMany(f => f).ToList();
            }

            return edges != null && edges.Any();
        }

        /// <summary>
        /// Gets edge-element indicies in Mesher3D that are based on geometry and 
        /// the tangents to the respective edges read from geometry.
        /// </summary>
        /// <remarks>
        /// Multiple edge node ids returned correspond to same edge defined in geometry.
        /// May be refactored to not perform multiple same edge definitions
        /// </remarks>
        /// <param name="gn"></param>
        /// <param name="edges"></param>
        /// <param name="normals"></param>
        /// <remarks> c760 quality of life </remarks>
        /// <returns></returns>
        public bool GetEdgesAndNormalsOn(BoundaryApplicationGeometryNode gn, 
            out List<List<List<int>>> edges, out List<Vector3D> normals,
            bool based_on_selected_faces = false) {
            edges = null;
            normals = null;
            // Only edge-level model leaves with a non-empty edge map are handled.
            if (gn == null || gn.AppliedOn != EntityLevel.EDGE ||
                !_cad_graph.IsModelLeaf(gn) || 
                _eID_to_edges == null || !_eID_to_edges.Any()) {
                return false;
            }

            // Get edges
            if (_cad_graph == null ||
                !_cad_graph.GetSubentitiesOnBoundary(gn, out KeyedHashset<string, EntityPiece> subEntities)) {
                return false;
            }

            string nonedge_geom_node_str = "";

            edges  = new List<List<List<int>>>();
            normals = new List<Vector3D>();

            foreach ( var kvp in subEntities) {
                IEnumerable<EntityPiece> surfaces = kvp.Value.Where(pc => {
                    return pc.EntityLevel == EntityLevel.FACE;
                });

                // With based_on_selected_faces, normals are taken against the face pieces found
                // under the same key. When the flag is off or there are no face pieces, null is
                // passed instead.
                HashSet<int> selectedFaceIDs = based_on_selected_faces && surfaces.Any() ? 
                                                                            new HashSet<int>(surfaces.Select(pc => pc.RefID)) : null;

                foreach (EntityPiece pc in kvp.Value.Where(pc => {
                    return !String.IsNullOrEmpty(pc?.ViewIndependentNode?.UID) && pc.EntityLevel == EntityLevel.EDGE;
                })) {
                    var normal = pc.GetNormal(null, selectedFaceIDs);
                    // Pieces with a null or zero normal are skipped, so edges and normals stay
                    // paired.
                    if (normal == null || normal.IsZero) {
                        continue;
                    }
                    var edge_id = (pc.ViewIndependentNode.UID, pc.RefID);
                    // Edges with no mesh mapping are skipped, and their IDs are gathered in
                    // nonedge_geom_node_str.
                    if (!_eID_to_edges.TryGetValue(edge_id, out var nodeIds)) {
                        nonedge_geom_node_str += "(" + edge_id.UID + ", "+ edge_id.RefID + ")\n";
                        continue;
                    }
                    edges.Add(nodeIds);
                    normals.Add(normal);
                }
            }

            // True only when at least one edge was mapped.
            return edges.Count == normals.Count && edges.Any();
        }

        /// <summary>
        /// Gets a list of unique mesh nodes connected to nodes from the mesh of a particular geometry node id.
        /// Not currently sorted.
        /// </summary>
        /// <param name="gn">Geometry node handle</param>
        /// <returns>list of unique points as node ids in mesh</returns>
        public bool GetNodesInVolume(GeometryNode gn, out List<int> nodes) {
            nodes = new List<int>();
            var children = gn.Children.Where(c => {
                return CAD3DGraph.IsGeometryRole(c.Role);
            }).ToList();
            // Only nodes without geometry-role children are handled.
            if (children.Count != 0) {
                return false;
            }

            if (!GeometryUID_To_ElementIDs.ContainsKey(gn.UID)) {
                return false;
            }
            HashSet<int> elements = GeometryUID_To_ElementIDs[gn.UID];
            HashSet<int> t_vertices = new HashSet<int>();

            foreach (int elementIdx in elements) {
                // Element IDs past the end of Elements are skipped. Every node of each element is
                // collected, mid-side nodes included, in HashSet order.
                if (elementIdx >= Elements.Count()) {
                    continue;
                }
                foreach (int node in Elements[elementIdx]) {
                    t_vertices.Add(node);
                }
            }
            nodes = t_vertices.ToList();
            return true;
        }

        /// <summary>
        /// Gets a list of vertices and normals of the elements adjacent to the vertices included by the geometry node.
        /// </summary>
        /// <remarks>
        /// Mangagement procedure for GetEdgesAndNormalsOn()
        /// </remarks>
        /// <param name="gn"></param>
        /// <param name="vertices"></param>
        /// <param name="normals"></param>
        /// <param name="based_on_selected_faces"></param>
        /// <returns></returns>
        public bool GetNodesAndNormalsOn(BoundaryApplicationGeometryNode gn,
            out List<int> vertices, out List<Vector3D> normals,
            bool based_on_selected_faces = false) {
            vertices = null;
            normals = null;
            // Only vertex-level model leaves with a non-empty vertex map are handled.
            if (gn == null || gn.AppliedOn != EntityLevel.VERTEX ||
                !_cad_graph.IsModelLeaf(gn) ||
                _vID_to_nodeID == null || !_vID_to_nodeID.Any()) {
                return false;
            }

            // get edges
            if (_cad_graph == null || 
                    !_cad_graph.GetSubentitiesOnBoundary(gn, out KeyedHashset<string, EntityPiece> subEntities)) {
                return false;
            }

            string nonvert_geom_node_str = "";

            vertices = new List<int>();
            normals = new List<Vector3D>();

            foreach (var kvp in subEntities) {
                IEnumerable<EntityPiece> surfaces = kvp.Value.Where(pc => {
                    return pc.EntityLevel == EntityLevel.FACE;
                });

                HashSet<int> selectedFaceIDs = based_on_selected_faces && surfaces.Any() ?
                                               new HashSet<int>(surfaces.Select(pc => pc.RefID)) : null;

                foreach (EntityPiece pc in kvp.Value.Where(pc => {
                    return !String.IsNullOrEmpty(pc?.ViewIndependentNode?.UID) && pc.EntityLevel == EntityLevel.VERTEX;
                })) {   // t745, V-SurfBound
                    var normal = pc.GetNormal(null, selectedFaceIDs);
                    if (normal == null || normal.IsZero) {
                        continue;
                    }
                    var vertex_id = (pc.ViewIndependentNode.UID, pc.RefID);
                    // Vertices with no mesh node are skipped, and their IDs are gathered in
                    // nonvert_geom_node_str.
                    if (!_vID_to_nodeID.TryGetValue(vertex_id, out int nodeId)) {
                        nonvert_geom_node_str += "(" + vertex_id.UID + ", " + vertex_id.RefID + ")\n";
                        continue;
                    }
                    vertices.Add(nodeId);
                    normals.Add(normal);
                }
            }

            // True only when at least one vertex was mapped.
            return vertices.Count == normals.Count && vertices.Any();
        }
        #endregion Specific Stage

        #endregion Faces and Normal Queries

        #region Quality 

        public ReadOnlyCollection<string> QualityName {
            get {
                // The wrapper is built on first access and reused afterwards. It wraps the list
                // _quality_name refers to at that moment.
                _roQualityName = _roQualityName ?? new ReadOnlyCollection<string>(_quality_name);
                return _roQualityName;
            }
        }

        public ReadOnlyCollection<Tuple<double, double>> QualityRange {
            get {
                _roQualityRange = _roQualityRange ?? new ReadOnlyCollection<Tuple<double, double>>(_quality_range);
                return _roQualityRange;
            }
        }

        public ReadOnlyCollection<Tuple<double, double>> DefaultQualityRange {
            get {
                _roDefaultQualityRange = _roDefaultQualityRange ?? new ReadOnlyCollection<Tuple<double, double>>(_default_quality_range);
                return _roDefaultQualityRange;
            }
        }

        public ReadOnlyCollection<ReadOnlyCollection<double>> QualityMeasure {
            get {
                // Rows are wrapped once on first access. The outer list is copied with ToArray, so
                // rows added afterwards are not included.
                _roQualityMeasure = _roQualityMeasure ?? 
                                            new ReadOnlyCollection<ReadOnlyCollection<double>>(
                                                _quality_measure.Select(l => new ReadOnlyCollection<double>(l)).ToArray()
                                              );
                return _roQualityMeasure;
            }
        }

        /// <summary>
        /// Return a list of element indices whose quality measure i lies inclusively in [min, max]
        /// </summary>
        /// <param name="i">Which quality measure will be queried</param>
        /// <param name="min">Lowest bound of desired quality measure</param>
        /// <param name="max">Highest bound of desired quality measure</param>
        /// <returns>
        /// List of Element indices whose quality measure i lies inclusively in [min, max]
        /// </returns>
        public IReadOnlyList<int> GetElementsByQualityMeasure(int i, double min, double max) {
            List<int> measure_indices = new List<int>();
            // i must be a valid measure index in every row, or ArgumentOutOfRangeException is
            // thrown. Both bounds are inclusive, min greater than max gives an empty list, and NaN
            // measures never match.
            for (int elem_idx = 0; elem_idx < _quality_measure.Count; ++elem_idx) {
                if (min <= _quality_measure[elem_idx][i] &&
                    _quality_measure[elem_idx][i] <= max) {
                    measure_indices.Add(elem_idx);
                }
            }
            return measure_indices;
        }

        #endregion Quality

        #region Size Related
        public double MinElementSize {
            get {
                // Reports 0 until the size has been computed, and also when it is NaN.
                return _minHeight > 0 ? _minHeight : 0;
            }
        }

        /// <summary>
        /// -1 marks the size as not computed. construct_convenient_accessors fills it in while it
        /// is negative.
        /// </summary>
        protected double _minHeight = -1;
        // default for minHeight set at load
        #endregion 

        #region Methods

        private static void CheckNodeIndices(int[] nodeIDs, int nodeCount) {
            // Any ID outside [0, nodeCount) aborts the load.
            foreach (int nID in nodeIDs) {
                if (nID < 0 || nID >= nodeCount) {
                    throw new InvalidDataException("Element node index out of range in mesh data.");
                }
            }
        }

        protected void construct_element_lookup() {
            // A fresh tree replaces the old one. Each box covers the element's first four nodes,
            // its corner positions, so every element needs at least four entries.
            ElementsQ = new RTree<int>();
            IReadOnlyList<Point3D> nodes = Nodes;
            for (int elem_id = 0; elem_id < _elements.Count; ++elem_id) {
                IReadOnlyList<int> elemNodeIDs = _elements[elem_id];
                Utility.ComputeBoundingBox(
                            new List<Point3D>() {nodes[elemNodeIDs[0]], nodes[elemNodeIDs[1]],
                                                nodes[elemNodeIDs[2]], nodes[elemNodeIDs[3]]},
                        out Point3D min, out Point3D max);
                Rectangle box = new Rectangle(min.X, min.Y, max.X, max.Y, min.Z, max.Z);
                ElementsQ.Add(box, elem_id);
            }
        }

        protected void construct_convenient_accessors() {
            // The two tasks write different fields (ElementsQ and _minHeight) and run in parallel.
            // construct_edge_maps runs only after both have finished, so it can rely on both.
            var elem_lookup = Task.Factory.StartNew(() => {
                // A tree already loaded with one entry per element is kept.
                if (ElementsQ.Count != Elements.Count()) {
                    construct_element_lookup();
                }
            });

            // determing minimum height of tets
            var min_height_job = Task.Factory.StartNew(() => {
                if (_minHeight < 0) {
                    for (int elem_idx = 0; elem_idx < Elements.Count(); ++elem_idx) {

                        getElementSize(elem_idx, out double minHeight, out double maxHeight);
                        // The -1 sentinel is replaced by the first element's value; after that the
                        // smaller value is kept.
                        _minHeight = (_minHeight < 0) ? minHeight : Math.Min(_minHeight, minHeight);

                    }
                    // The square root is taken once, after the loop, so a smallest reported value
                    // of 0.04 gives 0.2. With no elements the value stays -1 and its root is NaN.
                    // NaN is never below zero, so it is not recomputed later, and MinElementSize
                    // reports 0.
                    _minHeight = Math.Sqrt(_minHeight);
                }
            });

            Task.WaitAll(elem_lookup, min_height_job);
            construct_edge_maps();
        }

        /// <summary>
        /// Fetches specific quality range to represent more representative range since
        /// any FIRM3d file doesnt reserve a specified desired outcome for each quality.
        /// 
        /// User can adjust with Quality Form.
        /// </summary>
        protected abstract void SetQualityDefaults();

        public static void swap_edge_pts<T>(List<T> e)
            where T : ICloneable {
            // Lists with fewer than two items are left unchanged. Only positions 0 and 1 are
            // swapped, and both are stored as clones.
            if (e.Count < 2)
                return;
            T temp = (T)e[0].Clone(); e[0] = (T)e[1].Clone(); e[1] = temp;
        }

        public static void RemoveBySwap<T>(List<T> list, int index) {
            // Removes in constant time without keeping order: the last item moves into index, so
            // [a,b,c,d] with index 1 becomes [a,d,c]. When index is the last position, that item
            // is just removed. An empty list throws ArgumentOutOfRangeException.
            list[index] = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }

        public static List<List<IndexTriangle>> GetFacesAsIndices(Mesh m, double angle_tol) {
            Dictionary<int, List<IndexTriangle>> face_ids = new Dictionary<int, List<IndexTriangle>>();
            Dictionary<int, int> tri_to_fidx = new Dictionary<int, int>();
            for (int t_idx = 0; t_idx < m.Triangles.Count(); ++t_idx) {
                // Triangles already assigned to a face are filtered out, so a triangle belongs to
                // at most one face. A new face is recorded only when some triangles are still
                // unassigned.
                var facet_tri = m.GetFaceTriangles(t_idx, angle_tol).Where(t => !tri_to_fidx.ContainsKey(t)).ToList();

                if (facet_tri.Any()) {
                    // Face indices run 0, 1, 2 and so on, in order of discovery.
                    int f_idx = face_ids.Count();
                    var face = facet_tri.Select(t => m.Triangles[t]).ToList();
                    face_ids.Add(f_idx, face);
                    foreach (int t_i in facet_tri) {
                        tri_to_fidx.Add(t_i, f_idx);
                    }
                }
            }
            return face_ids.Values.ToList();
        }

        public static List<Region> GetFacesAsPolygons(Mesh m, double angle_tol) {
            List<List<IndexTriangle>> facesAsIndices = GetFacesAsIndices(m, angle_tol);
            double tol = Geometer.getTolerance(m);
            List<Region> facesAsRegions = new List<Region>(facesAsIndices.Count());

            foreach (List<IndexTriangle> fis in facesAsIndices) {
                Mesh f_mesh = new Mesh(m.Vertices, fis);
                List<ICurve> lines = Geometer.getBoundingCurves(f_mesh);
                if (lines.Any()) {
                    // Only the first bounding curve is used to fit the plane, and only when it is
                    // a LinearPath. Faces with no curves, or with a different first curve, produce
                    // no region.
                    if (lines.First() is LinearPath lp_) {
                        bool region_valid = false;
                        try { // Error might have been due to unordered mesh
                            Plane f_plane = Utility.FitPlane(((LinearPath)(lines.First() as LinearPath)).Vertices);
                            Region region = new Region(lines, f_plane);
                            region.Regen(tol);
                            facesAsRegions.Add(region);
                            region_valid = true;
                        } catch (Exception) {

                        }
                        // Any exception from plane fitting or region building leaves region_valid
                        // false and leads to the per-triangle fallback.
                        if (!region_valid) {
                            // The fallback makes one closed triangular region per triangle,
                            // repeating the first vertex to close the path. Vertices are cloned,
                            // so the regions do not share the mesh's points.
                            foreach (var tri in fis) {
                                Region region = new Region(
                                    new LinearPath(new Point3D[] {
                                        (m.Vertices[tri.V1] as Point3D).Clone() as Point3D,
                                        (m.Vertices[tri.V2] as Point3D).Clone() as Point3D,
                                        (m.Vertices[tri.V3] as Point3D).Clone() as Point3D,
                                        (m.Vertices[tri.V1] as Point3D).Clone() as Point3D}));

                                region.Regen(tol);
                                facesAsRegions.Add(region);
                            }
                        }
                    }
                }
            }
            return facesAsRegions;
        }

        /// <summary>
        /// Estimates the minimum, maximum, and rms element size for 3 node triangles from geometry in the current project.
        /// </summary>
        /// <param name="min_size">Minimium element size.</param>
        /// <param name="max_size">Maximium element size.</param>
        /// <param name="rms_size">RMS element size.</param>
        public static void EstimateElementSize(IList<GeometryNode> geometry_nodes, out double min_size, out double max_size, out double rms_size) {
            min_size = -1;
            max_size = -1;
            rms_size = 0;
            int num_nodes = 0;
            foreach (GeometryNode gn in geometry_nodes)
            {            
                // Use the geometry bounding box and a target face count to perturb the tessellation chord height
                gn.CleanEntity.UpdateBoundingBox(null);
                // The chord height is 1% of the bounding box diagonal, so a diagonal of 250 gives
                // 2.5. Only the Brep conversion uses it.
                double chord_height = gn.CleanEntity.BoxSize.Diagonal / 100; // Hardcoded target face ratio

                // Total perimiter of all the triangle faces of the geometry
                Mesh mesh = null;
                if (gn.CleanEntity is Solid)
                    mesh = (gn.CleanEntity as Solid).ConvertToMesh();
                else if (gn.CleanEntity is Brep)
                    mesh = (gn.CleanEntity as Brep).ConvertToMesh(chord_height, chord_height);
                else if (gn.CleanEntity is Mesh)
                    mesh = (gn.CleanEntity as Mesh);

                // Entities that are not a Solid, Brep or Mesh are skipped.
                if (mesh == null)
                    continue;

                foreach (IndexTriangle it in mesh.Triangles) {
                    // Squared edge lengths are compared here; square roots are taken once at the
                    // end.
                    double a12 = Point3D.DistanceSquared(mesh.Vertices[it.V1], mesh.Vertices[it.V2]);
                    double a13 = Point3D.DistanceSquared(mesh.Vertices[it.V2], mesh.Vertices[it.V3]);
                    double a23 = Point3D.DistanceSquared(mesh.Vertices[it.V3], mesh.Vertices[it.V1]);
                    double current_min = Math.Min(a12, Math.Min(a13, a23));
                    double current_max = Math.Max(a12, Math.Max(a13, a23));
                    min_size = min_size < 0 ? current_min : Math.Min(min_size, current_min);
                    max_size = max_size < 0 ? current_max : Math.Max(max_size, current_max);
                    rms_size += a12 + a13 + a23;
                    // Three edges are counted per triangle, so rms is the root mean square of edge
                    // lengths. A 3-4-5 triangle gives squares 9, 16 and 25: min 3, max 5, rms
                    // sqrt(50/3) ≈ 4.08.
                    num_nodes += 3;
                }
            }
            // With no triangles, min and max stay -1 and their square roots are NaN, while rms is
            // 0.
            min_size = Math.Sqrt(min_size);
            max_size = Math.Sqrt(max_size);
            rms_size = num_nodes == 0 ? 0 : Math.Sqrt(rms_size / num_nodes);
        }

        #endregion
    }
}
