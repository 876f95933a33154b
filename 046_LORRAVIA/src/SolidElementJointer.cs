/*
 * Keeps a staged record of joint nodes (extra node ids that shadow mesh nodes on jointed faces)
 * and of jointed solid elements for a finite element mesh, with one jGeometryNode per solid id
 * held in the outer jointer together with a map from jointer uid to those solid ids. Faces are
 * jointed with AddJointFace or AddNonManifoldJointFace, cross-solid links with AddJointConnection,
 * and PostProcess then builds per-stage indices of what is new or removed. Per stage,
 * NumberJointedNodes gives joint nodes their numbers before FinalizeJointedElements reads them
 * back into each JointedSolidElement. Every staging is a half-open range, active when install ≤ s
 * < remove as judged by the project's lessThan and lessThanOrEqual. Loading reads the solids and
 * the jointer map, calls initialize, reads the edge map, and only then rebuilds the joint-to-mesh
 * map and runs PostProcess.
 */
using Deswik.Entities.Cad;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static LORRAVIA.Mesher3D;

namespace LORRAVIA
{
    #region SolidModelling

    /// <summary>
    /// This class is used to introduce new joint nodes on the edges and faces 
    /// of a finite element mesh subject to a prescribed solid model. Once 
    /// introduced, you can use them as required to try and mimmick the effects
    /// of the geometry on the mesh -- In this case, this means Solid Elements. 
    /// 
    /// Solid Element Jointing is really "Smart Element Removal" and "Smart 
    /// Element Generation". Though, really, it's the same thing, we have to
    /// call it jointing when optimizing and mesh quality is a concern. (Smart 
    /// elment removal does not have to be based on the geometry ... )
    /// </summary>
    [Obsolete]
    public class SolidElementJointer : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Stores the project, mesh and CAD graph and starts the joint id counter at jID_start;
        /// _jID_init keeps that starting value. The node-list keyed maps use
        /// IntOrderEqualityComparer, so keys are matched by that comparer rather than by list
        /// reference, and they are sized from the mesh's face counts.
        /// </summary>
        public SolidElementJointer(IStagedProject proj, CAD3DGraph geom, Mesher3D m, int jID_start)
        {
            this._project = proj;
            this._femesh = m;
            this._cadgraph = geom;
            this.jID = jID_start;
            this._jID_init = jID_start;
            // Starts empty; only UpdateNumberedJointNodeIDToMeshNodeID fills it, which happens
            // after a load.
            this.JointNodeIDToMeshNodeID = new Dictionary<int, int>();

            // Initialize everything. 
            _faceNodeIDsToFaceID = new Dictionary<IReadOnlyList<int>, HashSet<(string, int)>>(
                _femesh.FaceNodeIDs_To_AdjElementIDs.Count(), new IntOrderEqualityComparer());
            // Edge key (a node id list) to the jFace records that use that edge; initialize
            // replaces this map, so anything stored before initialize runs is lost.
            _edgeToJFace = new Dictionary<IReadOnlyList<int>, HashSet<jFace>>(
                _femesh.FaceID_To_FaceNodeIDs.Count(), new IntOrderEqualityComparer());
            _edgeClosure = new HashSet<IReadOnlyList<int>>(new IntOrderEqualityComparer());
            _closedNodeIDs = new HashSet<int>();
        }
        /// <summary>
        /// An Implementation of the serializable interface to write out a SolidElementJointer.
        /// </summary>
        /// <param name="shObject"></param>
        /// <param name="shDoc"></param>
        /// <returns></returns>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Write order is fixed and fromSerialObject reads in exactly this order: the jID
            // counter, the solids, the jointer-to-solid map, then the edge-to-face map.
            // _faceNodeIDsToFaceID is not written because initialize rebuilds it from the mesh.
            shObject.Write(jID);

            // Each solid is written as its key followed by its own record; the child record begins
            // with the same id again, so the id appears twice in the stream.
            shObject.Write(_jointedSolids.Count);
            foreach (var jGNkvp in _jointedSolids)
            {
                shObject.Write(jGNkvp.Key);
                jGNkvp.Value.toSerialObject(shObject, shDoc);
            }

            // Each jointer uid is followed by a count and then the solid ids it jointed.
            shObject.Write(_jointerToJointedSolids.Count);
            foreach (var kvp in _jointerToJointedSolids)
            {
                shObject.Write(kvp.Key);
                shObject.Write(kvp.Value.Count);
                foreach (var v in kvp.Value)
                {
                    shObject.Write(v);
                }
            }

            // Each edge is written as a node count and node ids, then a count of jFace records,
            // each of which writes 16 values.
            shObject.Write(this._edgeToJFace.Count);
            foreach (var ej in this._edgeToJFace)
            {
                var e = ej.Key;

                shObject.Write(e.Count);
                foreach (var n in e)
                {
                    shObject.Write(n);
                }

                var jfs = ej.Value;
                shObject.Write(jfs.Count);
                foreach (var jf in jfs)
                {
                    jf.toSerialObject(shObject, shDoc);
                }
            }

            return shObject;
        }
        /// <summary>
        /// An Implementation of the serializable interface to read in a SolidElementJointer.
        /// </summary>
        /// <param name="shObject"></param>
        /// <param name="shDoc"></param>
        /// <returns></returns>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Restoring the counter lets joint ids created after a load continue from where the
            // saved run stopped rather than from jID_start.
            jID = shObject.ReadInt32();

            int N = shObject.ReadInt32();
            _jointedSolids = new Dictionary<string, jGeometryNode>(N);
            for (int i = 0; i < N; ++i)
            {
                string id = shObject.ReadString();
                // The key read here is passed to the constructor, but the child's fromSerialObject
                // reads its own copy of the id and overwrites gnid with it.
                jGeometryNode jgn = new jGeometryNode(this._project, this._femesh, id);
                jgn.fromSerialObject(shObject, shDoc);
                _jointedSolids[id] = jgn;
            }

            int M = shObject.ReadInt32();
            _jointerToJointedSolids = new Dictionary<string, HashSet<string>>(M);
            for (int i = 0; i < M; ++i)
            {
                string id = shObject.ReadString();
                int n = shObject.ReadInt32();

                var ids = new HashSet<string>();
                for (int j = 0; j < n; ++j)
                {
                    string vid = shObject.ReadString();
                    ids.Add(vid);
                }
                _jointerToJointedSolids[id] = ids;
            }

            // initialize must run here, before the edge map is read: it rebuilds the face lookup
            // from the current mesh and replaces _edgeToJFace, which would otherwise wipe the
            // edges read below.
            this.initialize();

            int O = shObject.ReadInt32();
            // Reallocated with the stored count as capacity and the same comparer, so loaded edge
            // lists match edges looked up later.
            _edgeToJFace = new Dictionary<IReadOnlyList<int>, HashSet<jFace>>(O, new IntOrderEqualityComparer());
            for (int k = 0; k < O; ++k)
            {
                int n = shObject.ReadInt32();
                var ei = new List<int>(n);
                for (int i = 0; i < n; ++i)
                {
                    int e = shObject.ReadInt32();
                    ei.Add(e);
                }

                int P = shObject.ReadInt32();
                var jfs = new HashSet<jFace>();
                for (int i = 0; i < P; ++i)
                {
                    // The project is passed in so the face can turn stored stage UIDs back into
                    // Stage objects.
                    jFace jf = new jFace(this._project, this._femesh);
                    jf.fromSerialObject(shObject, shDoc);
                    jfs.Add(jf);
                }

                this._edgeToJFace[ei] = jfs;
            }

            // Both steps depend on the solids read above: the map uses each joint node's stored
            // nID, and PostProcess fills the per-stage indices that HasNewJointNodes and
            // GetNewJointingInElements query.
            this.UpdateNumberedJointNodeIDToMeshNodeID();
            this.PostProcess();
        }
        /// <summary>
        /// Reads the same layout as the other overload from a raw BinaryReader, passing version and
        /// the id map down to every child record.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            jID = reader.ReadInt32();

            int N = reader.ReadInt32();
            _jointedSolids = new Dictionary<string, jGeometryNode>(N);
            for (int i = 0; i < N; ++i)
            {
                string id = reader.ReadString();
                jGeometryNode jgn = new jGeometryNode(this._project, this._femesh, id);
                jgn.fromSerialObject(reader, version, idToObjectMap);
                _jointedSolids[id] = jgn;
            }

            int M = reader.ReadInt32();
            _jointerToJointedSolids = new Dictionary<string, HashSet<string>>(M);
            for (int i = 0; i < M; ++i)
            {
                string id = reader.ReadString();
                int n = reader.ReadInt32();

                var ids = new HashSet<string>();
                for (int j = 0; j < n; ++j)
                {
                    string vid = reader.ReadString();
                    ids.Add(vid);
                }
                _jointerToJointedSolids[id] = ids;
            }

            this.initialize();

            int O = reader.ReadInt32();
            _edgeToJFace = new Dictionary<IReadOnlyList<int>, HashSet<jFace>>(O, new IntOrderEqualityComparer());
            for (int k = 0; k < O; ++k)
            {
                int n = reader.ReadInt32();
                var ei = new List<int>(n);
                for (int i = 0; i < n; ++i)
                {
                    int e = reader.ReadInt32();
                    ei.Add(e);
                }

                int P = reader.ReadInt32();
                var jfs = new HashSet<jFace>();
                for (int i = 0; i < P; ++i)
                {
                    jFace jf = new jFace(this._project, this._femesh);
                    jf.fromSerialObject(reader, version, idToObjectMap);
                    jfs.Add(jf);
                }

                this._edgeToJFace[ei] = jfs;
            }

            this.UpdateNumberedJointNodeIDToMeshNodeID();
            this.PostProcess();
        }

        /// <summary>
        /// Check to see if the mesher returned by the call to GetMesher() in 
        /// the next stage has new joint nodes for introduction. Useful for 
        /// controling some mesh optimization algorithms don't work on meshes 
        /// with mixed element orders. 
        /// </summary>
        /// <param name="s">The stage for which we want to know if there are 
        /// any newly jointed nodes.</param>
        /// <returns>False if this SolidElementJointer has [(nothing to joint) 
        /// or (has something to joint, but there are no new nodes for the 
        /// stage (if for example all the solids are already jointed in the 
        /// current or earlier stages))].</returns>
        internal bool HasNewJointNodes(Stage s)
        {
            // Each solid answers by whether its PostProcess index has an entry for stage s;
            // PostProcess adds an entry for every install stage it saw, even one whose set of new
            // nodes ends up empty.
            return this._jointedSolids.Values.Any(jg => jg.HasNewJointNodes(s));
        }
        /// <summary>
        /// Returns the jointed solid elements introduced in the given stage 
        /// by all the jointed solids. 
        /// </summary>
        /// <param name="s">The stage for which we want the newly jointed 
        /// elements.</param>
        /// <returns>An empty collection if this SolidElementJointer has 
        /// [(nothing to joint) or (has something to joint, but there are no 
        /// new elements for the stage)].</returns>
        internal IReadOnlyList<JointedSolidElement> GetNewJointingInElements(Stage s)
        {
            // Concatenates each solid's new elements for stage s; the same element id can appear
            // more than once when several solids jointed it.
            return this._jointedSolids.Values.SelectMany(jg =>
                jg.GetNewJointingInElements(s)).ToList();
        }

        /// <summary>
        /// Returns a map from element ids jointed in the stage to the uids 
        /// assigned to the solid element jointers used to introduce these 
        /// jointed solid elements. 
        /// 
        /// Returns false (and a null map) if no valid solid element jointer. 
        /// </summary>
        internal bool GetElementIDToJointerUIDs(
            Stage s, out KeyedHashset<int, string> tetid2uids)
        {
            // The map stays null and the result is false only when either dictionary is missing;
            // once both exist the result is true even if no element was found.
            tetid2uids = null;
            if (_jointerToJointedSolids == null || _jointedSolids == null)
            {
                return false;
            }
            tetid2uids = new KeyedHashset<int, string>();
            // Walks each jointer uid and the solid ids it covers; ids with no loaded solid are
            // skipped. An element reached through several jointers collects every one of their
            // uids.
            foreach (var kvp0 in this._jointerToJointedSolids)
            {
                var uid = kvp0.Key;
                foreach (var vj in kvp0.Value)
                {
                    if (this._jointedSolids.TryGetValue(vj, out jGeometryNode jgn))
                    {
                        foreach (var tet in jgn.GetNewJointingInElements(s)
                            .WhereInstanced())
                        {
                            // Keyed on the element id of each JointedSolidElement that the solid
                            // reports as new at stage s and that WhereInstanced passes.
                            tetid2uids.Add(tet.eID, uid);
                        }
                    }
                }
            }
            return tetid2uids != null;
        }
        /// <summary>
        /// Maps a numbered joint node id (JointNode.nID) to the mesh node it shadows (nID_dual);
        /// when two solids report the same number, the later solid in dictionary order wins.
        /// </summary>
        private Dictionary<int, int> JointNodeIDToMeshNodeID { get; set; }
        private void UpdateNumberedJointNodeIDToMeshNodeID()
        {
            // Cleared first so entries from an earlier load or numbering do not linger.
            this.JointNodeIDToMeshNodeID.Clear();
            foreach (var jgn in _jointedSolids.Values)
            {
                foreach (var kvp in jgn.GetJointNodeIDToMeshNodeID())
                {
                    this.JointNodeIDToMeshNodeID[kvp.Key] = kvp.Value;
                }
            }
        }
        /// <summary>
        /// Inverts the mesher's face map: each key of FaceID_To_FaceNodeIDs lists face node lists,
        /// and here each node list maps to the set of keys that list it. For example, if keys (a,1)
        /// and (b,4) both list face [3,7,9], the entry for [3,7,9] becomes {(a,1),(b,4)}.
        /// </summary>
        private void initialize()
        {
            _faceNodeIDsToFaceID = new Dictionary<IReadOnlyList<int>, HashSet<(string, int)>>(
                _femesh.FaceNodeIDs_To_AdjElementIDs.Count(), new IntOrderEqualityComparer());
            foreach (var kvp in _femesh.FaceID_To_FaceNodeIDs)
            {
                var fds = kvp.Key;
                foreach (var f in kvp.Value)
                {
                    // A node list already seen, as judged by IntOrderEqualityComparer, gains
                    // another key instead of starting a new set.
                    if (_faceNodeIDsToFaceID.ContainsKey(f))
                    {
                        _faceNodeIDsToFaceID[f].Add(fds);
                    }
                    else
                    {
                        _faceNodeIDsToFaceID.Add(f, new HashSet<(string, int)>() { fds });
                    }
                }
            }
            // Resets the edge map to an empty dictionary sized from the mesh, discarding any edges
            // held before the call.
            _edgeToJFace = new Dictionary<IReadOnlyList<int>, HashSet<jFace>>(
                   _femesh.FaceID_To_FaceNodeIDs.Count(), new IntOrderEqualityComparer());
        }
        /// <summary>
        /// Forwards to each solid so that its stage indices and its elements' install and remove
        /// maps are rebuilt.
        /// </summary>
        private void PostProcess()
        {
            foreach (var jgn in _jointedSolids.Values)
            {
                jgn.PostProcess();
            }
        }
        /// <summary>
        /// Next free joint id; it is saved and restored with the jointer.
        /// </summary>
        private int jID { get; set; }

        private IStagedProject _project;
        private Mesher3D _femesh;
        private CAD3DGraph _cadgraph;

        private HashSet<GeometryNode> _regenJointingNodes = new HashSet<GeometryNode>();

        /// <summary>
        /// Solid id to its joint record; the key is the same string as that record's gnid and as
        /// the solid name used in other solids' connection tuples.
        /// </summary>
        private Dictionary<string, jGeometryNode> _jointedSolids = new Dictionary<string, jGeometryNode>();
        /// <summary>
        /// Jointer uid to the set of solid ids it jointed; GetElementIDToJointerUIDs resolves these
        /// ids through _jointedSolids.
        /// </summary>
        private Dictionary<string, HashSet<string>> _jointerToJointedSolids = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Edge node list to the jFace records on that edge; set up by the constructor, reset by
        /// initialize and read back by fromSerialObject.
        /// </summary>
        private Dictionary<IReadOnlyList<int>, HashSet<jFace>> _edgeToJFace;

        /// <summary>
        /// Face node list to the (string, int) face keys from the mesher that list it, rebuilt by
        /// initialize.
        /// </summary>
        private Dictionary<IReadOnlyList<int>, HashSet<(string, int)>> _faceNodeIDsToFaceID;

        private HashSet<IReadOnlyList<int>> _edgeClosure;
        private HashSet<int> _closedNodeIDs;

        /// <summary>
        /// Holds the joint id the jointer was constructed with; jID moves on from it as joint nodes
        /// are made.
        /// </summary>
        int _jID_init = int.MinValue;

        /// <summary>
        /// A class for the representation, with enough aggregated and 
        /// staged topology represented, of finite element face in a 
        /// means for determining element removials and additions subject
        /// to a given solid model. 
        ///     
        /// It contains simple means for determining wether a face 
        /// lie on ($w\in\R$ OR $i\in\R$) 
        /// and (if it is on) by what cross-product we have to translate
        /// the element bound by the face to follow the geometry. 
        /// </summary>
        class jFace : System.IEquatable<jFace>, ISerialHierarchicalConvertible
        {
            /// <summary>
            /// gUID, fID and eID identify the face's solid, face and element; together with the
            /// stagings, the normal and the node tuple they decide equality.
            /// </summary>
            public string gUID { get; private set; }
            public int fID { get; private set; }
            public int eID { get; private set; }
            /// <summary>
            /// The face is staged over [in_stage, rm_stage); loading maps the sentinel UIDs back to
            /// Stage.BEFORE_FIRST and Stage.AFTER_LAST.
            /// </summary>
            public Stage in_stage { get; private set; }
            public Stage rm_stage { get; private set; }

            /// <summary>
            /// Item1 and Item2 are the jointed edge, Item3 the third vertex and Item4 a fourth
            /// node; both building constructors set Item4 to -1 and only loading can give it
            /// another value.
            /// </summary>
            public Tuple<int, int, int, int> nIDs { get; private set; }
            /// <summary>
            /// jnormal is scaled to unit length in the building constructors so GetPlane builds its
            /// plane from a unit normal.
            /// </summary>
            public Vector3D jnormal { get; private set; }
            /// <summary>
            /// cnormal and cangle start as a zero vector and -1 and have public setters; they are
            /// written out but not compared by Equals.
            /// </summary>
            public Vector3D cnormal { get; set; }
            public double cangle { get; set; }
            private IStagedProject proj { get; set; }
            private Mesher3D femesh { get; set; }
            /// <summary>
            /// Builds a face from edge e and third vertex eV3 over the given staging. The project
            /// is not stored here, so loading into this instance cannot resolve stage ids; the
            /// (IStagedProject, Mesher3D) constructor is the one the readers use.
            /// </summary>
            public jFace(Mesher3D m, string uid, int fid, int eid, Stage ins, Stage rms, Vector3D n, (int, int) e, int eV3)
            {
                this.gUID = uid;
                this.fID = fid;
                this.eID = eid;
                this.in_stage = ins;
                this.rm_stage = rms;
                this.jnormal = n;
                // The fourth slot is set to -1, which IsOnSidePlane skips by its range check.
                this.nIDs = new Tuple<int, int, int, int>(e.Item1, e.Item2, eV3, -1);
                this.femesh = m;

                jnormal.Normalize();

                cangle = -1;
                cnormal = new Vector3D();
            }
            /// <summary>
            /// Copies identity, staging, normal and the first three nodes from another face onto
            /// mesh m, but resets Item4 to -1 and cangle/cnormal to their defaults.
            /// </summary>
            public jFace(Mesher3D m, jFace f)
            {
                this.gUID = f.gUID;
                this.fID = f.fID;
                this.in_stage = f.in_stage;
                this.rm_stage = f.rm_stage;
                this.eID = f.eID;
                this.jnormal = f.jnormal;
                this.nIDs = new Tuple<int, int, int, int>(f.nIDs.Item1, f.nIDs.Item2, f.nIDs.Item3, -1);
                this.femesh = m;

                jnormal.Normalize();

                cangle = -1;
                cnormal = new Vector3D();
            }
            /// <summary>
            /// Empty shell for deserialization; every other field is filled by fromSerialObject,
            /// which needs the project stored here.
            /// </summary>
            public jFace(IStagedProject _proj, Mesher3D _m)
            {
                this.proj = _proj;
                this.femesh = _m;
            }
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // Sixteen values in fixed order: three ids, two stage UIDs, four node ids, the
                // three jnormal components, the three cnormal components and cangle.
                shObject.Write(this.gUID);
                shObject.Write(this.fID);
                shObject.Write(this.eID);
                shObject.Write(this.in_stage.UID);
                shObject.Write(this.rm_stage.UID);
                shObject.Write(this.nIDs.Item1);
                shObject.Write(this.nIDs.Item2);
                shObject.Write(this.nIDs.Item3);
                shObject.Write(this.nIDs.Item4);
                shObject.Write(this.jnormal.X);
                shObject.Write(this.jnormal.Y);
                shObject.Write(this.jnormal.Z);
                shObject.Write(this.cnormal.X);
                shObject.Write(this.cnormal.Y);
                shObject.Write(this.cnormal.Z);
                shObject.Write(this.cangle);

                return shObject;
            }
            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                this.gUID = shObject.ReadString();
                this.fID = shObject.ReadInt32();
                this.eID = shObject.ReadInt32();

                string in_stage_id = shObject.ReadString();
                string rm_stage_id = shObject.ReadString();
                // An install UID equal to BEFORE_FIRST's, or a remove UID equal to AFTER_LAST's,
                // maps to the sentinel; any other UID is searched among the project's stages, and
                // List.Find yields null when none matches.
                this.in_stage = ((in_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == in_stage_id));
                this.rm_stage = ((rm_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == rm_stage_id));

                // Item4 is restored as stored, so a loaded face can carry a fourth node that
                // freshly built faces do not have.
                int e0 = shObject.ReadInt32();
                int e1 = shObject.ReadInt32();
                int e2 = shObject.ReadInt32();
                int e3 = shObject.ReadInt32();
                this.nIDs = new Tuple<int, int, int, int>(e0, e1, e2, e3);

                double n0 = shObject.ReadDouble();
                double n1 = shObject.ReadDouble();
                double n2 = shObject.ReadDouble();
                this.jnormal = new Vector3D(n0, n1, n2);

                double c0 = shObject.ReadDouble();
                double c1 = shObject.ReadDouble();
                double c2 = shObject.ReadDouble();
                this.cnormal = new Vector3D(c0, c1, c2);

                this.cangle = shObject.ReadDouble();
            }
            /// <summary>
            /// Same field order as the other reader, read from a raw BinaryReader.
            /// </summary>
            public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
            {
                this.gUID = reader.ReadString();
                this.fID = reader.ReadInt32();
                this.eID = reader.ReadInt32();

                string in_stage_id = reader.ReadString();
                string rm_stage_id = reader.ReadString();
                this.in_stage = ((in_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == in_stage_id));
                this.rm_stage = ((rm_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == rm_stage_id));

                int e0 = reader.ReadInt32();
                int e1 = reader.ReadInt32();
                int e2 = reader.ReadInt32();
                int e3 = reader.ReadInt32();
                this.nIDs = new Tuple<int, int, int, int>(e0, e1, e2, e3);

                double n0 = reader.ReadDouble();
                double n1 = reader.ReadDouble();
                double n2 = reader.ReadDouble();
                this.jnormal = new Vector3D(n0, n1, n2);

                double c0 = reader.ReadDouble();
                double c1 = reader.ReadDouble();
                double c2 = reader.ReadDouble();
                this.cnormal = new Vector3D(c0, c1, c2);

                this.cangle = reader.ReadDouble();
            }
            /// <summary>
            /// The jointed edge as the first two node ids, in the order given at construction.
            /// </summary>
            public (int, int) GetJEdge()
            {
                return (nIDs.Item1, nIDs.Item2);
            }
            public int GetV3()
            {
                return nIDs.Item3;
            }
            /// <summary>
            /// Unit vector built from the mesh positions of the edge's first node and the third
            /// vertex, so it points across the face away from the edge.
            /// </summary>
            public Vector3D GetV3Dir()
            {
                Vector3D v = new Vector3D(femesh.Nodes[nIDs.Item1], femesh.Nodes[nIDs.Item3]);
                v.Normalize();
                return v;
            }
            /// <summary>
            /// Compares ids, both stages, the normal and the node tuple; stages and jnormal use ==,
            /// and Tuple equality compares the four ids by value. Example: two faces differing only
            /// in cangle are equal here.
            /// </summary>
            public bool Equals(jFace f)
            {
                bool ec = true;
                if (f == null)
                {
                    return false;
                }
                // Stages and jnormal are compared with ==, and the node tuple by value.
                return ec
                    && this.gUID == f.gUID
                    && this.fID == f.fID
                    && this.in_stage == f.in_stage
                    && this.rm_stage == f.rm_stage
                    && this.eID == f.eID
                    && this.jnormal == f.jnormal
                    && object.Equals(this.nIDs, f.nIDs);
            }
            /// <summary>
            /// Null and non-jFace objects are unequal; any other object goes through the typed
            /// Equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is jFace))
                {
                    return false;
                }
                else
                {
                    return Equals(obj as jFace);
                }
            }
            /// <summary>
            /// Sums the hash of each field, so the result does not depend on field order; it also
            /// draws on cangle and cnormal.
            /// </summary>
            public override int GetHashCode()
            {
                int _h = 0;
                _h += this.gUID.GetHashCode();
                _h += this.fID.GetHashCode();
                _h += in_stage.GetHashCode();
                _h += rm_stage.GetHashCode();
                _h += this.eID.GetHashCode();
                _h += this.jnormal.GetHashCode();
                _h += this.nIDs.GetHashCode();
                _h += this.cangle.GetHashCode();
                _h += cnormal.GetHashCode();

                return _h;
            }
            /// <summary>
            /// Plane through the mesh position of the edge's first node with the face's unit
            /// normal.
            /// </summary>
            public Plane GetPlane()
            {
                return new Plane(femesh.Nodes[nIDs.Item1], jnormal);
            }
            /// <summary>
            /// True as soon as any node in range lies at a non-negative DistanceTo from the plane;
            /// false when every in-range node is strictly negative or no node is in range. Example:
            /// nodes (4,9,12,-1) with distances -0.2 for node 4 and 0.0 for node 9 give true at
            /// node 9, and -1 is never looked up.
            /// </summary>
            public bool IsOnSidePlane(Plane pln)
            {
                List<int> nt = new List<int>();
                nt.Add(nIDs.Item1);
                nt.Add(nIDs.Item2);
                nt.Add(nIDs.Item3);
                nt.Add(nIDs.Item4);
                foreach (var nid in nt)
                {
                    // Skips -1 and any id past the mesh's node list so the index below stays in
                    // bounds.
                    if (nid < 0 || nid >= femesh.Nodes.Count)
                        continue;
                    var n = femesh.Nodes[nid];
                    if (pln.DistanceTo(n) >= 0)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// One solid's jointing state: joint nodes per mesh node, links to other solids' joint
        /// nodes, the jointed elements, and per-stage indices that PostProcess derives from them.
        /// </summary>
        class jGeometryNode : ISerialHierarchicalConvertible
        {
            /// <summary>
            /// Used only by AddNonManifoldJointFace and the five-argument useExistingJointNode:
            /// _fIDnID holds the (face, node) pairs of joint nodes it created, _nID2tetids every
            /// element id jointed at each node.
            /// </summary>
            protected HashSet<(int, int)> _fIDnID = new HashSet<(int, int)>();
            protected KeyedHashset<int, int> _nID2tetids = new KeyedHashset<int, int>();
            private IStagedProject proj;
            private Mesher3D femesh;

            /// <summary>
            /// Jointer uid to the list of (element id, mesh nodes jointed on it) entries; an entry
            /// is added only when addJointElement creates a new element record.
            /// </summary>
            private Dictionary<string, List<(int, List<int>)>> jointer_to_eID = new Dictionary<string, List<(int, List<int>)>>();
            /// <summary>
            /// Element id to its jointed records; addJointElement adds a new record only when its
            /// staging overlaps none of the existing ones, otherwise it merges into the overlapping
            /// ones.
            /// </summary>
            private SortedDictionary<int, List<JointedSolidElement>> eID_to_jointedElement = new SortedDictionary<int, List<JointedSolidElement>>();
            /// <summary>
            /// Mesh node to the joint ids created for it; a node can hold several joint ids for
            /// different stagings.
            /// </summary>
            private SortedDictionary<int, HashSet<int>> nID_to_jIDs = new SortedDictionary<int, HashSet<int>>();
            /// <summary>
            /// Inverse of nID_to_jIDs: joint id to the mesh node it shadows; PostProcess counts
            /// only joint ids present here.
            /// </summary>
            private SortedDictionary<int, int> jID_to_nID = new SortedDictionary<int, int>();
            /// <summary>
            /// Joint id to its JointNode; addJointNode never replaces an entry, so the first node
            /// stored under a joint id stays.
            /// </summary>
            private SortedDictionary<int, JointNode> jID_to_jnode = new SortedDictionary<int, JointNode>();
            /// <summary>
            /// Mesh node to (other solid id, joint id, install, remove) links to joint nodes owned
            /// by other solids.
            /// </summary>
            private SortedDictionary<int, HashSet<(string, int, Stage, Stage)>> nID_to_jCnx = new SortedDictionary<int, HashSet<(string, int, Stage, Stage)>>();
            /// <summary>
            /// Reverse of nID_to_jCnx: joint id to (solid id, mesh node, install, remove), written
            /// by AddJointConnection in the same step.
            /// </summary>
            private SortedDictionary<int, HashSet<(string, int, Stage, Stage)>> jID_to_nCnx = new SortedDictionary<int, HashSet<(string, int, Stage, Stage)>>();
            /// <summary>
            /// Mesh nodes whose joint nodes and links SetClosure removed; HasJointFace treats them
            /// as satisfied.
            /// </summary>
            private HashSet<int> nID_closed = new HashSet<int>();
            /// <summary>
            /// Stage to the elements with a joint that starts there and to those with one that ends
            /// there; both are filled by PostProcess.
            /// </summary>
            private Dictionary<Stage, HashSet<JointedSolidElement>> inStage_to_jointedElement = new Dictionary<Stage, HashSet<JointedSolidElement>>();
            private Dictionary<Stage, HashSet<JointedSolidElement>> rmStage_to_jointedElement = new Dictionary<Stage, HashSet<JointedSolidElement>>();
            /// <summary>
            /// Stage to the joint nodes that become new in that stage, filled by PostProcess and
            /// read by NumberJointedNodes and HasNewJointNodes.
            /// </summary>
            private Dictionary<Stage, HashSet<JointNode>> inStage_to_jointNode = new Dictionary<Stage, HashSet<JointNode>>();

            /// <summary>
            /// The project is needed for every stage comparison and the mesh for element node
            /// lists; uid becomes gnid.
            /// </summary>
            public jGeometryNode(IStagedProject p, Mesher3D m, string uid)
            {
                proj = p;
                femesh = m;
                gnid = uid;
            }
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // Layout: gnid, jointer_to_eID, eID_to_jointedElement, nID_to_jIDs, jID_to_nID,
                // jID_to_jnode, then both link maps. The stage indices, _fIDnID, _nID2tetids and
                // nID_closed are not written; the indices are rebuilt by PostProcess after a load.
                shObject.Write(gnid);

                shObject.Write(jointer_to_eID.Count);
                foreach (var j2e in jointer_to_eID)
                {
                    shObject.Write(j2e.Key);
                    shObject.Write(j2e.Value.Count);
                    foreach (var i2e in j2e.Value)
                    {
                        shObject.Write(i2e.Item1);

                        shObject.Write(i2e.Item2.Count);
                        foreach (var n in i2e.Item2)
                        {
                            shObject.Write(n);
                        }
                    }
                }

                // Each element id is followed by a count and its records, each of which writes
                // itself.
                shObject.Write(eID_to_jointedElement.Count);
                foreach (var e2jed in eID_to_jointedElement)
                {
                    shObject.Write(e2jed.Key);
                    shObject.Write(e2jed.Value.Count);
                    foreach (var jed in e2jed.Value)
                    {
                        jed.toSerialObject(shObject, shDoc);
                    }
                }

                shObject.Write(nID_to_jIDs.Count);
                foreach (var nID2jID in nID_to_jIDs)
                {
                    shObject.Write(nID2jID.Key);
                    shObject.Write(nID2jID.Value.Count);
                    foreach (var jID in nID2jID.Value)
                    {
                        shObject.Write(jID);
                    }
                }

                shObject.Write(jID_to_nID.Count);
                foreach (var jID2nID in jID_to_nID)
                {
                    shObject.Write(jID2nID.Key);
                    shObject.Write(jID2nID.Value);
                }

                shObject.Write(jID_to_jnode.Count);
                foreach (var jID2jN in jID_to_jnode)
                {
                    shObject.Write(jID2jN.Key);
                    jID2jN.Value.toSerialObject(shObject, shDoc);
                }

                shObject.Write(nID_to_jCnx.Count);
                foreach (var nid2cnx in nID_to_jCnx)
                {
                    shObject.Write(nid2cnx.Key);
                    shObject.Write(nid2cnx.Value.Count);
                    foreach (var cnx in nid2cnx.Value)
                    {
                        shObject.Write(cnx.Item1);
                        shObject.Write(cnx.Item2);

                        // Stages are written as UIDs and resolved against the project again when
                        // read.
                        shObject.Write(cnx.Item3.UID);
                        shObject.Write(cnx.Item4.UID);
                    }
                }

                shObject.Write(jID_to_nCnx.Count);
                foreach (var jid2cnx in jID_to_nCnx)
                {
                    shObject.Write(jid2cnx.Key);
                    shObject.Write(jid2cnx.Value.Count);
                    foreach (var cnx in jid2cnx.Value)
                    {
                        shObject.Write(cnx.Item1);
                        shObject.Write(cnx.Item2);

                        shObject.Write(cnx.Item3.UID);
                        shObject.Write(cnx.Item4.UID);
                    }
                }

                return shObject;
            }
            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // Reads the layout of toSerialObject in the same order; every map is replaced, not
                // merged.
                this.gnid = shObject.ReadString();

                int SS = shObject.ReadInt32();
                jointer_to_eID = new Dictionary<string, List<(int, List<int>)>>(SS);
                for (int i = 0; i < SS; ++i)
                {
                    string jname = shObject.ReadString();
                    int nEntries = shObject.ReadInt32();

                    jointer_to_eID[jname] = new List<(int, List<int>)>(nEntries);
                    for (int j = 0; j < nEntries; ++j)
                    {
                        int eid = shObject.ReadInt32();
                        int SSSS = shObject.ReadInt32();

                        var eV = new List<int>(SSSS);
                        for (int k = 0; k < SSSS; ++k)
                        {
                            int v = shObject.ReadInt32();
                            eV.Add(v);
                        }

                        jointer_to_eID[jname].Add((eid, eV));
                    }
                }

                // Each JointedSolidElement reads itself and runs its own PostProcess at the end of
                // its read, so its install and remove maps are ready before this node's
                // PostProcess runs.
                int S = shObject.ReadInt32();
                eID_to_jointedElement = new SortedDictionary<int, List<JointedSolidElement>>();
                for (int i = 0; i < S; ++i)
                {
                    int eldsID = shObject.ReadInt32();
                    int nElements = shObject.ReadInt32();

                    eID_to_jointedElement[eldsID] = new List<JointedSolidElement>(nElements);
                    for (int j = 0; j < nElements; ++j)
                    {
                        // Built with the project so stage UIDs resolve and its stage-keyed maps
                        // exist before reading.
                        JointedSolidElement e = new JointedSolidElement(proj);
                        e.fromSerialObject(shObject, shDoc);
                        eID_to_jointedElement[eldsID].Add(e);
                    }
                }

                int SSS = shObject.ReadInt32();
                nID_to_jIDs = new SortedDictionary<int, HashSet<int>>();
                for (int i = 0; i < SSS; ++i)
                {
                    int nldsID = shObject.ReadInt32();
                    int SSSS = shObject.ReadInt32();

                    HashSet<int> jIDs = new HashSet<int>();
                    for (int j = 0; j < SSSS; ++j)
                    {
                        int jID = shObject.ReadInt32();
                        jIDs.Add(jID);
                    }
                    // Add, unlike the indexer used for the other maps, throws if the same mesh
                    // node id appears twice in the stream.
                    nID_to_jIDs.Add(nldsID, jIDs);
                }

                int SSSSS = shObject.ReadInt32();
                jID_to_nID = new SortedDictionary<int, int>();
                for (int i = 0; i < SSSSS; ++i)
                {
                    int jID = shObject.ReadInt32();
                    int nID = shObject.ReadInt32();
                    jID_to_nID[jID] = nID;
                }

                int SSSSSS = shObject.ReadInt32();
                jID_to_jnode = new SortedDictionary<int, JointNode>();
                for (int i = 0; i < SSSSSS; ++i)
                {
                    int jnID = shObject.ReadInt32();
                    // Built with the project so its install, remove and connecting stage UIDs can
                    // be resolved.
                    JointNode jnode = new JointNode(proj);
                    jnode.fromSerialObject(shObject, shDoc);
                    jID_to_jnode[jnID] = jnode;
                }

                int s = shObject.ReadInt32();
                nID_to_jCnx = new SortedDictionary<int, HashSet<(string, int, Stage, Stage)>>();
                for (int i = 0; i < s; ++i)
                {
                    int nID = shObject.ReadInt32();
                    int ss = shObject.ReadInt32();
                    nID_to_jCnx[nID] = new HashSet<(string, int, Stage, Stage)>();
                    for (int j = 0; j < ss; ++j)
                    {
                        string gnid = shObject.ReadString();
                        int nid = shObject.ReadInt32();

                        string install_stage_id = shObject.ReadString();
                        string remove_stage_id = shObject.ReadString();
                        // The install UID may be the BEFORE_FIRST sentinel and the remove UID the
                        // AFTER_LAST sentinel; other UIDs are looked up in the project's stages
                        // and become null if absent.
                        Stage install_stage = ((install_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(st => st.UID == install_stage_id));
                        Stage remove_stage = ((remove_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList().Find(st => st.UID == remove_stage_id));

                        nID_to_jCnx[nID].Add((gnid, nid, install_stage, remove_stage));
                    }
                }

                int sss = shObject.ReadInt32();
                jID_to_nCnx = new SortedDictionary<int, HashSet<(string, int, Stage, Stage)>>();
                for (int i = 0; i < sss; ++i)
                {
                    int jID = shObject.ReadInt32();
                    int ss = shObject.ReadInt32();
                    jID_to_nCnx[jID] = new HashSet<(string, int, Stage, Stage)>();
                    for (int j = 0; j < ss; ++j)
                    {
                        string gnid = shObject.ReadString();
                        int nid = shObject.ReadInt32();

                        string ins_stage_id = shObject.ReadString();
                        string rm_stage_id = shObject.ReadString();
                        Stage ins_stage = ((ins_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(st => st.UID == ins_stage_id));
                        Stage rm_stage = ((rm_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList().Find(st => st.UID == rm_stage_id));

                        jID_to_nCnx[jID].Add((gnid, nid, ins_stage, rm_stage));
                    }
                }
            }
            /// <summary>
            /// Same layout and order as the other reader, taken from a raw BinaryReader with
            /// version and id map passed to the child records.
            /// </summary>
            public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
            {
                this.gnid = reader.ReadString();

                int SS = reader.ReadInt32();
                jointer_to_eID = new Dictionary<string, List<(int, List<int>)>>(SS);
                for (int i = 0; i < SS; ++i)
                {
                    string jname = reader.ReadString();
                    int nEntries = reader.ReadInt32();

                    jointer_to_eID[jname] = new List<(int, List<int>)>(nEntries);
                    for (int j = 0; j < nEntries; ++j)
                    {
                        int eid = reader.ReadInt32();
                        int SSSS = reader.ReadInt32();

                        var eV = new List<int>(SSSS);
                        for (int k = 0; k < SSSS; ++k)
                        {
                            int v = reader.ReadInt32();
                            eV.Add(v);
                        }

                        jointer_to_eID[jname].Add((eid, eV));
                    }
                }

                int S = reader.ReadInt32();
                eID_to_jointedElement = new SortedDictionary<int, List<JointedSolidElement>>();
                for (int i = 0; i < S; ++i)
                {
                    int eldsID = reader.ReadInt32();
                    int nElements = reader.ReadInt32();

                    eID_to_jointedElement[eldsID] = new List<JointedSolidElement>(nElements);
                    for (int j = 0; j < nElements; ++j)
                    {
                        JointedSolidElement e = new JointedSolidElement(proj);
                        e.fromSerialObject(reader, version, idToObjectMap);
                        eID_to_jointedElement[eldsID].Add(e);
                    }
                }

                int SSS = reader.ReadInt32();
                nID_to_jIDs = new SortedDictionary<int, HashSet<int>>();
                for (int i = 0; i < SSS; ++i)
                {
                    int nldsID = reader.ReadInt32();
                    int SSSS = reader.ReadInt32();

                    HashSet<int> jIDs = new HashSet<int>();
                    for (int j = 0; j < SSSS; ++j)
                    {
                        int jID = reader.ReadInt32();
                        jIDs.Add(jID);
                    }
                    nID_to_jIDs.Add(nldsID, jIDs);
                }

                int SSSSS = reader.ReadInt32();
                jID_to_nID = new SortedDictionary<int, int>();
                for (int i = 0; i < SSSSS; ++i)
                {
                    int jID = reader.ReadInt32();
                    int nID = reader.ReadInt32();
                    jID_to_nID[jID] = nID;
                }

                int SSSSSS = reader.ReadInt32();
                jID_to_jnode = new SortedDictionary<int, JointNode>();
                for (int i = 0; i < SSSSSS; ++i)
                {
                    int jnID = reader.ReadInt32();
                    JointNode jnode = new JointNode(proj);
                    jnode.fromSerialObject(reader, version, idToObjectMap);
                    jID_to_jnode[jnID] = jnode;
                }

                int s = reader.ReadInt32();
                nID_to_jCnx = new SortedDictionary<int, HashSet<(string, int, Stage, Stage)>>();
                for (int i = 0; i < s; ++i)
                {
                    int nID = reader.ReadInt32();
                    int ss = reader.ReadInt32();
                    nID_to_jCnx[nID] = new HashSet<(string, int, Stage, Stage)>();
                    for (int j = 0; j < ss; ++j)
                    {
                        string gnid = reader.ReadString();
                        int nid = reader.ReadInt32();

                        string install_stage_id = reader.ReadString();
                        string remove_stage_id = reader.ReadString();
                        Stage install_stage = ((install_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(st => st.UID == install_stage_id));
                        Stage remove_stage = ((remove_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList().Find(st => st.UID == remove_stage_id));

                        nID_to_jCnx[nID].Add((gnid, nid, install_stage, remove_stage));
                    }
                }

                int sss = reader.ReadInt32();
                jID_to_nCnx = new SortedDictionary<int, HashSet<(string, int, Stage, Stage)>>();
                for (int i = 0; i < sss; ++i)
                {
                    int jID = reader.ReadInt32();
                    int ss = reader.ReadInt32();
                    jID_to_nCnx[jID] = new HashSet<(string, int, Stage, Stage)>();
                    for (int j = 0; j < ss; ++j)
                    {
                        string gnid = reader.ReadString();
                        int nid = reader.ReadInt32();

                        string ins_stage_id = reader.ReadString();
                        string rm_stage_id = reader.ReadString();
                        Stage ins_stage = ((ins_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(st => st.UID == ins_stage_id));
                        Stage rm_stage = ((rm_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList().Find(st => st.UID == rm_stage_id));

                        jID_to_nCnx[jID].Add((gnid, nid, ins_stage, rm_stage));
                    }
                }
            }

            /// <summary>
            /// Solid id, matching this record's key in the jointer's _jointedSolids and the solid
            /// names stored in link tuples.
            /// </summary>
            public string gnid { get; private set; }

            /// <summary>
            /// For each element, every node it shares with the face gets a joint node: one already
            /// active at in_stage is reused and its staging extended, otherwise a new one takes the
            /// next id. Returns the next unused id, which the caller must pass on to keep ids
            /// unique. Example: start 100, element nodes {1,2,3,4}, face nodes {2,3,5} give nodes 2
            /// and 3 ids 100 and 101 and return 102.
            /// </summary>
            public int AddJointFace(int jID_start, string jgn_uid, Stage in_stage, Stage rm_stage, int faceID, List<List<int>> face, List<int> elements_to_joint)
            {
                // Flattens all polygons of the face into one node set so any element node on any
                // part of the face is found.
                var faceflat = new HashSet<int>(face.SelectMany(f => f));
                int jID = jID_start;
                foreach (var tid in elements_to_joint)
                {
                    IReadOnlyList<int> e = femesh.Elements[tid];
                    Dictionary<int, int> joint_nodes = new Dictionary<int, int>();
                    // Only element nodes that lie on the face are jointed; an element touching the
                    // face at no node adds nothing.
                    foreach (var iNID in e.Intersect(faceflat))
                    {
                        int iJID; JointNode jnode;
                        // A second element at the same node and stage finds the joint node made
                        // for the first one, so neighbours across the face share it.
                        if (!useExistingJointNode(iNID, in_stage, out iJID, out jnode))
                        {
                            // New joint nodes start unnumbered (nID -1) and shadow mesh node iNID.
                            var n = new JointNode(iNID, jID, in_stage, rm_stage, proj);
                            addJointNode(faceID, iNID, n);
                            iJID = jID;
                            jID++;
                        }
                        else
                        {
                            // Adding the staging can widen the node's range, since install_stage
                            // is its earliest install and remove_stage its latest remove.
                            jnode.AddStaging(in_stage, rm_stage, proj);
                            addJointNode(faceID, iNID, jnode);
                        }
                        joint_nodes[iNID] = iJID;
                    }
                    // An element is recorded under jgn_uid only when it got at least one joint
                    // node.
                    if (joint_nodes.Any())
                    {
                        addJointElement(jgn_uid, tid, joint_nodes, in_stage, rm_stage);
                    }
                }
                return jID;
            }
            /// <summary>
            /// Like AddJointFace, but nodes listed in nmvids are tagged with a (faceID, node) pair
            /// so that reuse of existing joint nodes follows the five-argument
            /// useExistingJointNode. Null nmvids returns jID_start with nothing changed.
            /// </summary>
            public int AddNonManifoldJointFace(
                int jID_start, string jgn_uid, Stage in_stage, Stage rm_stage, int faceID,
                List<List<int>> face, IEnumerable<int> elements_to_joint, HashSet<int> nmvids)
            {
                if (nmvids == null)
                {
                    return jID_start;
                }

                var faceflat = new HashSet<int>(face.SelectMany(f => f));
                int jID = jID_start;
                foreach (var tid in elements_to_joint)
                {
                    IReadOnlyList<int> e = femesh.Elements[tid];
                    var joint_nodes = new Dictionary<int, int>();
                    foreach (var iNID in e.Intersect(faceflat))
                    {
                        // Nodes not in nmvids keep MeshUtility.InvalidV2 as their pair.
                        var fnidpair = MeshUtility.InvalidV2;
                        if (nmvids.Contains(iNID))
                        {
                            fnidpair = (faceID, iNID);
                        }
                        if (!useExistingJointNode(iNID, in_stage, fnidpair, tid, out int iJID, out JointNode jnode))
                        {
                            var n = new JointNode(iNID, jID, in_stage, rm_stage, proj);
                            addJointNode(faceID, iNID, n);
                            iJID = jID;
                            jID++;
                            // The pair is recorded only for joint nodes created here, whichever
                            // pair it is.
                            _fIDnID.Add(fnidpair);
                        }
                        else
                        {
                            jnode.AddStaging(in_stage, rm_stage, proj);
                            addJointNode(faceID, iNID, jnode);
                        }
                        // Every element jointed at the node is remembered, including on reuse; the
                        // reuse check reads this for later elements.
                        _nID2tetids.Add(iNID, tid);
                        joint_nodes[iNID] = iJID;
                    }
                    if (joint_nodes.Any())
                    {
                        addJointElement(jgn_uid, tid, joint_nodes, in_stage, rm_stage);
                    }
                }
                return jID;
            }

            /// <summary>
            /// Records that element eID's mesh nodes are linked to joint ids owned by the solids
            /// named in nid_jid, over stages.Item1 to stages.Item2, and files the element for that
            /// range. An empty map returns at once.
            /// </summary>
            public void AddJointConnection(int eID, Dictionary<int, Tuple<int, string>> nid_jid, Tuple<Stage, Stage> stages)
            {
                if (!nid_jid.Any())
                {
                    return;
                }

                var in_stage = stages.Item1;
                var rm_stage = stages.Item2;

                // Does this overlap with any joint elements in this object? 
                // If so we need to make sure that their ranges overlap. 
                if (this.eID_to_jointedElement.ContainsKey(eID))
                {
                    // Example of the trim below: an existing record on [S2,S5) and a new link on
                    // [S1,S4) give S1<S2 and S2<S4, so the link is cut back to [S1,S2). Each
                    // existing record is checked in turn, so several can trim it.
                    foreach (var je in this.eID_to_jointedElement[eID])
                    {
                        var in_stage_existing = je.active_stages.Item1;
                        var rm_stage_existing = je.active_stages.Item2;

                        // When the new install stage lies strictly inside an existing record's
                        // range, the method returns without recording anything; an equal install
                        // stage matches neither branch and is recorded.
                        if (
                                this.proj.lessThan(in_stage_existing, in_stage)
                             && this.proj.lessThan(in_stage, rm_stage_existing)
                           )
                        {
                            // There is some overlap, so we do not have to do anything -- 
                            // since this is just a connection, we assume that the original
                            // pairing of nodes is the same.
                            return;
                        }
                        else if (
                            this.proj.lessThan(in_stage, in_stage_existing)
                         && this.proj.lessThan(in_stage_existing, rm_stage)
                           )
                        {
                            // Cut the connection's remove stage back to the install 
                            // stage of the existing jointed element.
                            rm_stage = in_stage_existing;
                        }
                    }
                }

                // Node to joint id for the element record built below.
                var joint_nodes = new Dictionary<int, int>();
                foreach (var kv_nid_jid in nid_jid)
                {
                    var nID = kv_nid_jid.Key;
                    var jID = kv_nid_jid.Value.Item1;
                    var gname = kv_nid_jid.Value.Item2;
                    if (!nID_to_jCnx.ContainsKey(nID))
                    {
                        nID_to_jCnx[nID] = new HashSet<(string, int, Stage, Stage)>();
                    }
                    if (!jID_to_nCnx.ContainsKey(jID))
                    {
                        jID_to_nCnx[jID] = new HashSet<(string, int, Stage, Stage)>();
                    }

                    // Record the connection in both directions for the staging 
                    // interval.
                    nID_to_jCnx[nID].Add((gname, jID, in_stage, rm_stage));
                    // Written in both directions in one step so GetActiveJointNodeN, which starts
                    // from a node, and GetActiveJointNodeJ, which starts from a joint id, see the
                    // same link.
                    jID_to_nCnx[jID].Add((gname, nID, in_stage, rm_stage));
                    joint_nodes[nID] = jID;
                }

                // Have to check if there are any existing jointed elements on the 
                // stage ...
                var eldsID = nid_jid.First().Value.Item2;
                // Null means the element was never jointed here and an empty list means no record
                // is active at in_stage; either way a new record is made, otherwise the first
                // active record takes the links.
                var jelems = this.getExistingJointedElements(eID, in_stage);
                if (jelems == null || !jelems.Any())
                {
                    // Don't care to make sure that this is the same set of nodes
                    // as it should be ... users beware. 
                    this.addJointElement(eldsID, eID, joint_nodes, in_stage, rm_stage);
                }
                else
                {
                    jelems.First().SetConnectedNodes(joint_nodes, in_stage, rm_stage);
                }
            }
            /// <summary>
            /// Reuses links already held for the element's nodes: gathers every link whose staging
            /// meets stages, then calls AddJointConnection once per distinct interval with the
            /// nodes whose links meet it. Returns false for an element id outside the mesh or when
            /// no link met the range.
            /// </summary>
            public bool SetJointingUsingExistingJointNodes(int eID, Tuple<Stage, Stage> stages)
            {
                //can't access non-existant tets 
                if (eID < 0 || eID >= femesh.Elements.Count)
                {
                    return false;
                }
                // Collects the pieces where each link meets the requested range; UniqueIntervals
                // below then yields the distinct intervals to record.
                var si = new StageIntervals(this.proj);
                var tmp = new List<(int, (string, int, Stage, Stage))>();
                foreach (var n in femesh.Elements[eID])
                {
                    if (nID_to_jCnx.ContainsKey(n))
                    {
                        foreach (var jt in nID_to_jCnx[n])
                        {
                            var intersected = si.Intersect(
                                stages.Item1, stages.Item2, jt.Item3, jt.Item4);
                            // A null result from Intersect means the link's staging and the
                            // requested range share no stages.
                            if (intersected != null)
                            {
                                si.AddStaging(intersected.Item1, intersected.Item2);
                                tmp.Add((n, jt));
                            }
                        }
                    }
                }
                // Each interval gets its own node-to-(joint id, solid) map, so a node whose links
                // differ by stage is recorded once per interval.
                foreach (var is1 in si.UniqueIntervals)
                {
                    Dictionary<int, Tuple<int, string>> njents = new Dictionary<int, Tuple<int, string>>();
                    foreach (var ent in tmp)
                    {
                        var n = ent.Item1;
                        var jt = ent.Item2;
                        var nJid = new Tuple<int, string>(jt.Item2, jt.Item1);
                        var jin_stage = jt.Item3;
                        var jrm_stage = jt.Item4;
                        if (si.Intersect(is1.Item1, is1.Item2, jin_stage, jrm_stage) != null)
                        {
                            njents.Add(n, nJid);
                        }
                    }
                    this.AddJointConnection(eID, njents, is1);
                }

                // True when at least one link of any element node met the requested range.
                return tmp.Any();
            }
            /// <summary>
            /// Unknown joint ids are ignored; the earliest connecting stage is the one PostProcess
            /// compares.
            /// </summary>
            public void SetJointNodeConnectingStage(int jID, Stage connecting_stage)
            {
                if (!this.jID_to_jnode.ContainsKey(jID))
                {
                    return;
                }

                this.jID_to_jnode[jID].AddConnectingStage(connecting_stage, proj);
            }

            /// <summary>
            /// Rebuilds the per-stage indices and must run after all jointing calls and after
            /// loading. A joint node counts as new at its install stage unless a link back to its
            /// node is active there; a node that had such a link counts as new at its earliest
            /// connecting stage instead, if that stage is some node's install stage.
            /// </summary>
            public void PostProcess()
            {
                // Collect the Joint Nodes that are new to a given stage. 
                //
                var inStg = new Dictionary<Stage, int>();
                var rmStg = new Dictionary<Stage, int>();
                // Counts joint nodes per install and remove stage; only the install keys decide
                // which stages get an entry below.
                foreach (var jn in this.jID_to_jnode.Values)
                {
                    if (!inStg.ContainsKey(jn.install_stage))
                        inStg[jn.install_stage] = 0;
                    if (!rmStg.ContainsKey(jn.remove_stage))
                        rmStg[jn.remove_stage] = 0;
                    inStg[jn.install_stage]++;
                    rmStg[jn.remove_stage]++;
                }
                // Every install stage seen gets an entry, even if no node qualifies, so
                // HasNewJointNodes is true for it.
                foreach (var kvp in inStg)
                {
                    var stg = kvp.Key;
                    var ccound = kvp.Value;
                    var njoints = new HashSet<JointNode>(Enumerable.Repeat(new JointNode(proj), ccound).ToList());
                    njoints.Clear();
                    foreach (var jn in this.jID_to_jnode)
                    {
                        var jID = jn.Key;
                        var njn = jn.Value;
                        if (jID_to_nID.ContainsKey(jID))
                        {
                            int nID = jID_to_nID[jID];
                            // Example: node 100 for mesh node 7 installed at S2 with no link
                            // active back to node 7 at S2 is new at S2.
                            if (njn.install_stage == stg && !this.HasConnectingJointNode(nID, jID, stg))
                            {
                                njoints.Add(njn);
                            }
                            else if (this.proj.lessThan(njn.install_stage, stg)
                                    && this.HasConnectingJointNode(nID, jID, njn.install_stage)
                                    && njn.connecting_stage != null
                                    && njn.connecting_stage == stg)
                            {
                                // Example: node 100 installed at S2 with a link to node 7 active
                                // at S2 and earliest connecting stage S3 is new at S3, provided S2
                                // comes before S3.
                                njoints.Add(njn);
                            }
                        }
                    }
                    // Overwrites the entry for this stage; entries for stages not seen in this run
                    // are left as they were.
                    this.inStage_to_jointNode[stg] = njoints;
                }

                // Make sure our jointed elements know how to return the node ids 
                // they need. 
                //
                foreach (var jes in this.eID_to_jointedElement.Values)
                {
                    // Each element's PostProcess must run first, because install_stages() and
                    // remove_stages() below read the maps it fills.
                    foreach (var je in jes)
                    {
                        je.PostProcess();
                    }
                }

                //
                // Now we can do the same thing for joint elements.... 
                //
                var jints = new Dictionary<Stage, int>();
                // Counts elements per install and remove stage taken from their rebuilt maps; each
                // stage seen gets an entry below.
                var isnstg = new Dictionary<Stage, int>();
                foreach (var njes in this.eID_to_jointedElement.Values)
                {
                    foreach (var nje in njes)
                    {
                        foreach (var st in nje.install_stages())
                        {
                            if (!jints.ContainsKey(st))
                                jints[st] = 0;
                            jints[st]++;
                        }
                        foreach (var st in nje.remove_stages())
                        {
                            if (!isnstg.ContainsKey(st))
                                isnstg[st] = 0;
                            isnstg[st]++;
                        }
                    }
                }
                // An element is listed under every stage at which any of its joint nodes starts,
                // so one element can appear under several stages.
                foreach (var kvp in jints)
                {
                    var stg = kvp.Key;
                    var ccound = kvp.Value;
                    var jie = new HashSet<JointedSolidElement>(Enumerable.Repeat(new JointedSolidElement(this.proj), ccound).ToList());
                    jie.Clear();
                    foreach (var njjes in this.eID_to_jointedElement.Values)
                    {
                        foreach (var njje in njjes)
                        {
                            if (njje.install_stages().Contains(stg))
                            {
                                jie.Add(njje);
                            }
                        }
                    }
                    this.inStage_to_jointedElement[stg] = jie;
                }
                // The same for removal: an element is listed under every stage at which any of its
                // joint nodes ends.
                foreach (var kvp in isnstg)
                {
                    Stage stg = kvp.Key;
                    int ccound = kvp.Value;
                    HashSet<JointedSolidElement> isn = new HashSet<JointedSolidElement>(Enumerable.Repeat(new JointedSolidElement(this.proj), ccound).ToList());
                    isn.Clear();
                    foreach (var njjes in this.eID_to_jointedElement.Values)
                    {
                        foreach (var njje in njjes)
                        {
                            if (njje.remove_stages().Contains(stg))
                            {
                                isn.Add(njje);
                            }
                        }
                    }
                    this.rmStage_to_jointedElement[stg] = isn;
                }
            }

            /// <summary>
            /// Gives joint nodes new at s consecutive numbers from nID_begin in set order and
            /// returns the next free number; PostProcess must have run. Example: begin 500 with
            /// three new nodes assigns 500, 501 and 502 and returns 503.
            /// </summary>
            public int NumberJointedNodes(Stage s, int nID_begin)
            {
                int counter = nID_begin;
                var jnodes = GetNewJointedNodes(s);
                foreach (var jnode in jnodes)
                {
                    // Overwrites any earlier number, so numbering a stage twice renumbers its
                    // nodes.
                    jnode.nID = counter;
                    counter++;
                }
                return counter;
            }
            /// <summary>
            /// For each element record active at s, works out the number every element node should
            /// use at s and stores it with SetNodeNumbers. NumberJointedNodes must already have run
            /// for s in every solid involved, since unnumbered joint nodes still report nID -1.
            /// </summary>
            public void FinalizeJointedElements(Stage s, IReadOnlyDictionary<string, jGeometryNode> jointedSolids)
            {
                foreach (var jeldss in eID_to_jointedElement.Values)
                {
                    foreach (var je in jeldss)
                    {
                        // The element must be on the stage
                        if (proj.lessThan(s, je.active_stages.Item1) ||
                            proj.lessThanOrEqual(je.active_stages.Item2, s))
                        {
                            continue;
                        }
                        var eID = je.eID;
                        // Walks the element's mesh nodes, so the result has one entry per node.
                        var e = femesh.Elements[eID];
                        Dictionary<int, int> d = new Dictionary<int, int>();
                        foreach (var nid in e)
                        {
                            // Both lookups are limited to what is active at stage s.
                            var jnode = getExistingJointNode(nid, s);
                            var jcnx = getJointNodeCnx(nid, s);

                            // i.e. The element hasn't been jointed at all.

                            if (jnode == null && jcnx == null)
                            {
                                // must point to itself for the assumption to 
                                // do the jointing
                                d[nid] = nid;
                            }
                            // Meaning there is only a jointnode for this gnode. 
                            else if (jnode != null && jcnx == null)
                            {
                                d[nid] = jnode.nID;
                            }
                            else
                            {
                                var otherg = jcnx.Item1;

                                //can't do anything if we don't have the joint geom...
                                if (!jointedSolids.ContainsKey(otherg)
                                    || !jointedSolids[otherg].IsJointNode(nid, s))
                                {
                                    // Fall back to the local joint node, or to the node itself
                                    // when there is none.
                                    d[nid] = jnode != null ? jnode.nID : nid;
                                    continue;
                                }
                                // Let the connected geometry resolve the active 
                                // joint node for this node.
                                jnode = jointedSolids[otherg].GetActiveJointNode(nid, s,
                                    jointedSolids, otherg);
                                // The other solid resolves the node by following its own links,
                                // recursing through further solids as needed.
                                d[nid] = jnode.nID;
                            }
                        }
                        // Replaces any numbering stored for this element and stage.
                        je.SetNodeNumbers(d, s);
                    }
                }
            }
            /// <summary>
            /// True when PostProcess listed any element under s as a removal stage.
            /// </summary>
            public bool HasJointsRemoved(Stage s)
            {
                return this.rmStage_to_jointedElement.ContainsKey(s);
            }
            /// <summary>
            /// Key presence only; the set for s can be empty.
            /// </summary>
            public bool HasNewJointNodes(Stage s)
            {
                return this.inStage_to_jointNode.ContainsKey(s);
            }
            /// <summary>
            /// Returns the number of the joint node active for the mesh node at the stage, or -1 if
            /// none; an unnumbered joint node also reports -1.
            /// </summary>
            public int GetJointNodeIdx(int nID, Stage in_stage)
            {
                var jnode = getExistingJointNode(nID, in_stage);
                if (jnode != null)
                {
                    return jnode.nID;
                }
                return -1;
            }
            /// <summary>
            /// Like GetJointNodeIdx but returns the internal joint id, which exists from creation,
            /// rather than the stage number.
            /// </summary>
            public int GetJointNodeInternalIdx(int nID, Stage in_stage)
            {
                var jnode = this.getExistingJointNode(nID, in_stage);
                if (jnode != null)
                {
                    return jnode.jID_internal;
                }
                return -1;
            }
            /// <summary>
            /// The earliest install and latest remove of the active joint node, or null if the node
            /// has none at that stage.
            /// </summary>
            public Tuple<Stage, Stage> GetJointNodeStaging(int nID, Stage in_stage)
            {
                var jnode = this.getExistingJointNode(nID, in_stage);
                if (jnode != null)
                {
                    return new Tuple<Stage, Stage>(jnode.install_stage, jnode.remove_stage);
                }
                return null;
            }
            /// <summary>
            /// Returns a copy, so callers cannot change the index; an unknown stage gives an empty
            /// list.
            /// </summary>
            public IReadOnlyList<JointNode> GetNewJointedNodes(Stage s)
            {
                var njn = new List<JointNode>();
                if (this.inStage_to_jointNode.ContainsKey(s))
                {
                    njn = this.inStage_to_jointNode[s].ToList();
                }
                return njn.AsReadOnly();
            }
            /// <summary>
            /// Copy of the elements PostProcess listed as starting a joint at s; empty for unknown
            /// stages.
            /// </summary>
            public IReadOnlyList<JointedSolidElement> GetNewJointingInElements(Stage s)
            {
                var njse = new List<JointedSolidElement>();
                if (this.inStage_to_jointedElement.ContainsKey(s))
                {
                    njse = this.inStage_to_jointedElement[s].ToList();
                }
                return njse.AsReadOnly();
            }
            /// <summary>
            /// Copy of the elements with a joint ending at s; empty for unknown stages.
            /// </summary>
            public IReadOnlyList<JointedSolidElement> GetRmJointingInElements(Stage s)
            {
                var rmJse = new List<JointedSolidElement>();
                if (this.rmStage_to_jointedElement.ContainsKey(s))
                {
                    rmJse = this.rmStage_to_jointedElement[s].ToList();
                }
                return rmJse.AsReadOnly();
            }
            /// <summary>
            /// True only when every face node is a joint node here, has an active link, or is
            /// closed at stage s; an empty face gives true.
            /// </summary>
            public bool HasJointFace(IReadOnlyList<int> f, Stage s)
            {
                bool rc = true;
                foreach (var n in f)
                {
                    rc &= IsJointNode(n, s)
                        || HasConnectingJointNode(n, s)
                        || IsClosedNode(n);
                }
                return rc;
            }
            /// <summary>
            /// Maps a face's mesh nodes to joint ids for stage s: a linked node uses the other
            /// solid's joint node, any other node its own joint node, and a node with neither stays
            /// as itself. Example: face [4,8,9] with node 4 on local joint 120, node 8 unjointed
            /// and node 9 linked to an unknown solid gives [120, 8].
            /// </summary>
            public IReadOnlyList<int> GetJointFace(
                IReadOnlyList<int> f, Stage s,
                IReadOnlyDictionary<string, jGeometryNode> jointedSolids)
            {
                var jf = new List<int>();
                foreach (var n in f)
                {
                    JointNode jnode;
                    // The link takes precedence over a local joint node on the same node.
                    if (HasConnectingJointNode(n, s))
                    {
                        var cjnid = getJointNodeCnx(n, s);
                        if (!jointedSolids.ContainsKey(cjnid.Item1)
                            || !jointedSolids[cjnid.Item1].IsJointNode(n, s))
                        {
                            // The node is left out of the result, so the returned face can be
                            // shorter than f.
                            continue;
                        }
                        jnode = jointedSolids[cjnid.Item1].getExistingJointNode(n, s);
                    }
                    else
                    {
                        jnode = this.getExistingJointNode(n, s);
                    }
                    if (jnode != null)
                    {
                        jf.Add(jnode.jID_internal);
                    }
                    else
                    {
                        // Unjointed nodes keep their mesh id, so the face mixes joint ids and mesh
                        // ids.
                        jf.Add(n);
                    }
                }
                return jf.AsReadOnly();
            }
            /// <summary>
            /// Dispatches on whether the id is a mesh node: mesh nodes are followed through node
            /// links, other ids through joint-id links.
            /// </summary>
            public JointNode GetActiveJointNode(
                int njID, Stage s,
                IReadOnlyDictionary<string, jGeometryNode> jointedSolids,
                string gnID)
            {
                if (femesh.IsMeshNode(njID))
                {
                    return GetActiveJointNodeN(njID, s, jointedSolids, gnID);
                }
                else
                {
                    return GetActiveJointNodeJ(njID, s, jointedSolids, gnID);
                }
            }
            /// <summary>
            /// Returns the first record in list order whose range contains s, or null if the
            /// element has no record here or none is active.
            /// </summary>
            public JointedSolidElement GetJointElement(int eID, Stage s)
            {
                if (!eID_to_jointedElement.ContainsKey(eID))
                {
                    return null;
                }
                foreach (var e in eID_to_jointedElement[eID])
                {
                    var in_stage = e.active_stages.Item1;
                    var rm_stage = e.active_stages.Item2;
                    if (proj.lessThanOrEqual(in_stage, s)
                        && proj.lessThan(s, rm_stage))
                    {
                        return e;
                    }
                }
                return null;
            }
            /// <summary>
            /// Builds number-to-mesh-node pairs for every joint node; nodes not yet numbered all
            /// carry nID -1 and share that key, so only the last of them stays.
            /// </summary>
            public Dictionary<int, int> GetJointNodeIDToMeshNodeID()
            {
                var jn2mid = new Dictionary<int, int>(this.jID_to_jnode.Count);
                foreach (var jn in this.jID_to_jnode.Values)
                {
                    jn2mid[jn.nID] = jn.nID_dual;
                }

                return jn2mid;
            }

            /// <summary>
            /// Drops the joint nodes and links on the given mesh nodes and marks the nodes closed.
            /// Element records and jointer_to_eID entries are left unchanged, so PostProcess only
            /// sees the change for joint nodes.
            /// </summary>
            public void SetClosure(IReadOnlyList<int> nodes)
            {
                foreach (var n in nodes)
                {
                    if (nID_to_jIDs.TryGetValue(n, out HashSet<int> jIDs))
                    {
                        foreach (var jID in jIDs)
                        {
                            // Removes the joint node from both joint-id maps so PostProcess and
                            // the lookups no longer find it.
                            this.jID_to_nID.Remove(jID);
                            this.jID_to_jnode.Remove(jID);
                        }
                        nID_to_jIDs.Remove(n);
                    }
                }
                foreach (var n in nodes)
                {
                    if (nID_to_jCnx.ContainsKey(n))
                    {
                        foreach (var cnx in nID_to_jCnx[n])
                        {
                            // The reverse entry is removed under the joint id held in the link, so
                            // that joint id loses all its reverse links.
                            this.jID_to_nCnx.Remove(cnx.Item2);
                        }
                        nID_to_jCnx.Remove(n);
                    }
                }
                foreach (var n in nodes)
                {
                    // Closed nodes make HasJointFace true for faces that use them.
                    this.nID_closed.Add(n);
                }
            }
            /// <summary>
            /// True when the node has either a local joint node or an active link at stage s.
            /// </summary>
            public bool IsNodeJointed(int nID, Stage s)
            {
                var jointNode = this.getExistingJointNode(nID, s);
                var jntCnx = this.getJointNodeCnx(nID, s);

                return (jointNode != null || jntCnx != null);
            }

            /// <summary>
            /// Local joint nodes only; links to other solids do not count.
            /// </summary>
            private bool IsJointNode(int nID, Stage s)
            {
                return this.getExistingJointNode(nID, s) != null;
            }
            private bool IsClosedNode(int nID)
            {
                return nID_closed.Contains(nID);
            }
            private bool HasConnectingJointNode(int nID, Stage s)
            {
                return this.getJointNodeCnx(nID, s) != null;
            }
            /// <summary>
            /// Reverse check: true when joint id jID has a link back to mesh node nID whose range
            /// contains s.
            /// </summary>
            private bool HasConnectingJointNode(int nID, int jID, Stage s)
            {
                if (jID_to_nCnx.ContainsKey(jID) && jID_to_nCnx[jID].Any())
                {
                    foreach (var t in jID_to_nCnx[jID])
                    {
                        var nm = t.Item1;
                        var rnID = t.Item2;
                        Stage in_stage = t.Item3;
                        Stage rm_stage = t.Item4;
                        if (nID == rnID
                            && proj.lessThanOrEqual(in_stage, s)
                            && proj.lessThan(s, rm_stage))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns the solid name and joint id of an active link for the node, or null; with
            /// several active links the last one in set order wins.
            /// </summary>
            private Tuple<string, int> getJointNodeCnx(int nID, Stage s)
            {
                Tuple<string, int> ret = null;
                if (nID_to_jCnx.ContainsKey(nID) && nID_to_jCnx[nID].Any())
                {
                    foreach (var t in nID_to_jCnx[nID])
                    {
                        var nm = t.Item1;
                        int rnID = t.Item2;
                        Stage in_stage = t.Item3;
                        Stage rm_stage = t.Item4;
                        if (proj.lessThanOrEqual(in_stage, s)
                            && proj.lessThan(s, rm_stage))
                        {
                            ret = new Tuple<string, int>(nm, rnID);
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Returns the first joint node of the mesh node whose range contains in_stage, with
            /// its internal id, so jointing a stage already covered reuses it.
            /// </summary>
            private bool useExistingJointNode(int nID, Stage in_stage, out int jid_to_use, out JointNode jnode_to_use)
            {
                jid_to_use = -1;
                jnode_to_use = null;
                if (nID_to_jIDs.TryGetValue(nID, out HashSet<int> jIDs))
                {
                    foreach (var jID in jIDs)
                    {
                        var jnode = jID_to_jnode[jID];
                        if (proj.lessThanOrEqual(jnode.install_stage, in_stage)
                           && proj.lessThan(in_stage, jnode.remove_stage))
                        {
                            jid_to_use = jnode.jID_internal;
                            jnode_to_use = jnode;
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// As the three-argument form, but when MeshUtility.IsInvalid reports the pair and
            /// _fIDnID does not hold it, the joint node is reused only if element tetid was already
            /// recorded at the node in _nID2tetids; otherwise the caller makes a new joint node.
            /// </summary>
            private bool useExistingJointNode(
                int nID, Stage in_stage, (int, int) nm_fidnid, int tetid,
                out int jid_to_use, out JointNode jnode_to_use)
            {
                jid_to_use = -1;
                jnode_to_use = null;
                if (nID_to_jIDs.TryGetValue(nID, out HashSet<int> jIDs))
                {
                    foreach (var jID in jIDs)
                    {
                        var jnode = jID_to_jnode[jID];
                        if (proj.lessThanOrEqual(jnode.install_stage, in_stage)
                           && proj.lessThan(in_stage, jnode.remove_stage))
                        {
                            if (MeshUtility.IsInvalid(nm_fidnid) && !_fIDnID.Contains(nm_fidnid))
                            {
                                if (!_nID2tetids.TryGetValue(nID, out var _tetids)
                                    || !_tetids.Contains(tetid))
                                {
                                    return false;
                                }
                            }
                            jid_to_use = jnode.jID_internal;
                            jnode_to_use = jnode;
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// Returns an active joint node of the mesh node at stage s, or null; with several
            /// active the last in set order wins.
            /// </summary>
            private JointNode getExistingJointNode(int nID, Stage s)
            {
                JointNode ret = null;
                if (nID_to_jIDs.TryGetValue(nID, out HashSet<int> jIDs)
                    && jIDs.Any())
                {
                    foreach (var jID in jIDs)
                    {
                        var jnode = jID_to_jnode[jID];
                        if (proj.lessThanOrEqual(jnode.install_stage, s) &&
                            proj.lessThan(s, jnode.remove_stage))
                        {
                            ret = jnode;
                        }
                    }
                }
                return ret;
            }
            /// <summary>
            /// Returns a list of the jointed solid elements in this object
            /// that are active at stage s. Returns null if the element has 
            /// never been jointed in this object.
            /// </summary>
            private IReadOnlyList<JointedSolidElement> getExistingJointedElements(int eID, Stage s)
            {
                // Records exist but none covers s gives an empty list rather than null, and
                // AddJointConnection treats both the same.
                if (!this.eID_to_jointedElement.ContainsKey(eID))
                {
                    return null;
                }
                var _je = new List<JointedSolidElement>();
                foreach (var je in this.eID_to_jointedElement[eID])
                {
                    if (proj.lessThanOrEqual(je.active_stages.Item1, s)
                        && proj.lessThan(s, je.active_stages.Item2))
                    {
                        _je.Add(je);
                    }
                }

                return _je.AsReadOnly();
            }
            /// <summary>
            /// Registers the joint node under its internal id; existing entries are kept, so a
            /// reused node only gains the mesh-node link. faceID is not used here.
            /// </summary>
            private void addJointNode(int faceID, int nID, JointNode jnode)
            {
                int jID = jnode.jID_internal;
                if (!nID_to_jIDs.TryGetValue(nID, out HashSet<int> jIDs))
                {
                    nID_to_jIDs.Add(nID, jIDs = new HashSet<int>());
                }
                jIDs.Add(jID);


                if (!jID_to_nID.ContainsKey(jID))
                {
                    jID_to_nID.Add(jID, nID);
                }
                if (!jID_to_jnode.ContainsKey(jID))
                {
                    jID_to_jnode.Add(jID, jnode);
                }
            }
            /// <summary>
            /// Files element eID under jointer jgn_uid: the first record for an element is always
            /// new; later ones are merged into every record whose staging overlaps, and only when
            /// none overlaps is a new record added.
            /// </summary>
            private void addJointElement(string jgn_uid, int eID, Dictionary<int, int> e_jnids, Stage in_stage, Stage rm_stage)
            {
                if (!jointer_to_eID.TryGetValue(jgn_uid, out List<(int, List<int>)> dom))
                {
                    this.jointer_to_eID.Add(jgn_uid, dom = new List<(int, List<int>)>());
                }
                var e = femesh.Elements[eID];
                // First time this element is jointed here: the new record and the jointer entry
                // are created together.
                if (!eID_to_jointedElement.TryGetValue(eID, out List<JointedSolidElement> jeldss))
                {
                    this.eID_to_jointedElement.Add(eID, jeldss = new List<JointedSolidElement>());
                    var newjeldss = new JointedSolidElement(proj, eID, e, e_jnids, in_stage, rm_stage);
                    jeldss.Add(newjeldss);
                    dom.Add((eID, e_jnids.Keys.ToList()));
                    return;
                }

                // Example: with a record on [S1,S3) and a new range [S2,S4) that DoStagesOverlap
                // reports as overlapping, the nodes are merged and the record widens to [S1,S4).
                StageIntervals si = new StageIntervals(proj);
                bool hu = true;
                foreach (var jeldes in jeldss)
                {
                    if (si.DoStagesOverlap(
                        jeldes.active_stages.Item1, jeldes.active_stages.Item2,
                        in_stage, rm_stage))
                    {
                        hu = false;
                        foreach (var ijn in e_jnids)
                        {
                            var n = ijn.Key;
                            var j = ijn.Value;
                            // A node already mapped to a different joint id in that record is left
                            // unchanged by AddJointNode.
                            jeldes.AddJointNode(n, j, in_stage, rm_stage);
                        }
                    }
                }
                // Only a non-overlapping range adds a jointer entry, so merged nodes are not
                // listed again in jointer_to_eID.
                if (hu)
                {
                    var newjeldss = new JointedSolidElement(proj, eID, e, e_jnids, in_stage, rm_stage);
                    eID_to_jointedElement[eID].Add(newjeldss);
                    dom.Add((eID, e_jnids.Keys.ToList()));
                }
            }

            /// <summary>
            /// Resolves joint id jID at stage s by following its reverse links into other solids,
            /// skipping the solid named gnID, and falls back to this solid's own joint node if none
            /// resolves. Later matching links overwrite earlier results.
            /// </summary>
            private JointNode GetActiveJointNodeJ(int jID, Stage s,
                IReadOnlyDictionary<string, jGeometryNode> jointedSolids,
                string gnID)
            {
                JointNode jnode = null;
                if (jID_to_nCnx.ContainsKey(jID))
                {
                    foreach (var c in this.jID_to_nCnx[jID])
                    {
                        var c_gnID = c.Item1;
                        var nID = c.Item2;
                        Stage in_stage = c.Item3;
                        Stage rm_stage = c.Item4;
                        if (proj.lessThanOrEqual(in_stage, s)
                            && proj.lessThan(s, rm_stage)
                            && jointedSolids.ContainsKey(c_gnID)
                            && c_gnID != gnID)
                        {
                            // The other solid must either own an active joint node for the node or
                            // hold a further link for it, or the link is ignored.
                            if (jointedSolids[c_gnID].IsJointNode(nID, s)
                                || jointedSolids[c_gnID].HasConnectingJointNode(nID, s))
                            {
                                if (jointedSolids[c_gnID].HasConnectingJointNode(nID, s))
                                {
                                    // The recursive call continues with the same joint id inside
                                    // the other solid and names this solid so the link back here
                                    // is skipped.
                                    jnode = jointedSolids[c_gnID].GetActiveJointNodeJ(jID, s, jointedSolids, gnID);
                                }
                                else if (jointedSolids[c_gnID].IsJointNode(nID, s))
                                {
                                    jnode = jointedSolids[c_gnID].getExistingJointNode(nID, s);
                                }
                            }
                        }
                    }
                }


                // The local joint node is used only when no link resolved and its own range
                // contains s.
                if (jnode == null && jID_to_jnode.ContainsKey(jID))
                {
                    var jid = jID_to_jnode[jID];
                    if (proj.lessThanOrEqual(jid.install_stage, s) && proj.lessThan(s, jid.remove_stage))
                    {
                        jnode = jid;
                    }
                }
                return jnode;
            }
            /// <summary>
            /// Resolves a mesh node at stage s through its node links into other solids, skipping
            /// gnID, then falls back to this solid's active joint node for the node.
            /// </summary>
            private JointNode GetActiveJointNodeN(int nID, Stage s,
                IReadOnlyDictionary<string, jGeometryNode> jointedSolids,
                string gnID)
            {
                JointNode jnode = null;
                if (nID_to_jCnx.ContainsKey(nID))
                {
                    foreach (var c in nID_to_jCnx[nID])
                    {
                        var c_gnID = c.Item1;
                        // The mesh node id itself is used to query the other solid, since that
                        // solid keys its joint nodes by mesh node.
                        var jID = nID;
                        Stage in_stage = c.Item3;
                        Stage rm_stage = c.Item4;
                        if (proj.lessThanOrEqual(in_stage, s)
                            && proj.lessThan(s, rm_stage)
                            && jointedSolids.ContainsKey(c_gnID)
                            && c_gnID != gnID)
                        {
                            if (jointedSolids[c_gnID].IsJointNode(jID, s)
                                || jointedSolids[c_gnID].HasConnectingJointNode(jID, s))
                            {
                                if (jointedSolids[c_gnID].HasConnectingJointNode(jID, s))
                                {
                                    jnode = jointedSolids[c_gnID].GetActiveJointNodeN(nID, s, jointedSolids, gnID);
                                }
                                else if (jointedSolids[c_gnID].IsJointNode(jID, s))
                                {
                                    jnode = jointedSolids[c_gnID].getExistingJointNode(jID, s);
                                }
                            }
                        }
                    }
                }
                // Null when the node has no joint node here or none is active at s.
                if (jnode == null && nID_to_jIDs.ContainsKey(nID))
                {
                    jnode = this.getExistingJointNode(nID, s);
                }
                return jnode;
            }

        }
        /// <summary>
        /// A joint node's identity and numbering, plus its install, remove and connecting stages
        /// kept as sets with sorted copies for ordered access.
        /// </summary>
        public class JointNode : ISerialHierarchicalConvertible
        {
            /// <summary>
            /// A fresh Guid string in the building constructor; loading restores the saved value.
            /// </summary>
            public string uID
            {
                get;
                private set;
            }
            /// <summary>
            /// Stage number assigned by NumberJointedNodes; -1 until then, which IsNumbered reports
            /// as unnumbered.
            /// </summary>
            public int nID { get; set; }
            /// <summary>
            /// The mesh node this joint node shadows, used by GetJointNodeIDToMeshNodeID.
            /// </summary>
            public int nID_dual { get; private set; }
            /// <summary>
            /// Id taken from the jID counter when the node was made; it keys the solid's joint-id
            /// maps.
            /// </summary>
            public int jID_internal { get; private set; }


            /// <summary>
            /// The earliest install stage after sorting, or null with none; with stagings [S1,S2)
            /// and [S4,S6) the node reports S1.
            /// </summary>
            public Stage install_stage /*feeding the joint element filler*/
            {
                get
                {
                    if (this.install_stages != null && this.install_stages.Any())
                    {
                        return this.install_stages.First();
                    }
                    return null;
                }
            }
            /// <summary>
            /// The latest remove stage after sorting, so the node counts as active from its
            /// earliest install to its latest remove, gaps included.
            /// </summary>
            public Stage remove_stage /*feeding the joint element filler*/
            {
                get
                {
                    if (this.remove_stages != null && this.remove_stages.Any())
                    {
                        return this.remove_stages.Last();
                    }
                    return null;
                }
            }
            /// <summary>
            /// Earliest connecting stage, or null; PostProcess compares it with each install stage.
            /// </summary>
            public Stage connecting_stage /*"solidifing" in-situ jnode forming*/
            {
                get
                {
                    if (this.connecting_stages != null && this.connecting_stages.Any())
                    {
                        return this.connecting_stages.First();
                    }
                    return null;
                }
            }
            /// <summary>
            /// The sets hold the stages; each change rebuilds the matching list and sorts it in
            /// project order.
            /// </summary>
            private HashSet<Stage> _install_stages { get; set; }
            private HashSet<Stage> _remove_stages { get; set; }
            private HashSet<Stage> _connecting_stages { get; set; }

            // Setups up a consistent accessor (internal).
            private List<Stage> install_stages = new List<Stage>();
            /// <summary>
            /// Sorted copies of the remove and connecting sets, rebuilt after every change.
            /// </summary>
            private List<Stage> remove_stages = new List<Stage>();
            private List<Stage> connecting_stages = new List<Stage>();
            /// <summary>
            /// Set only by the project-taking constructor; the reading methods use it to resolve
            /// stage UIDs and to sort.
            /// </summary>
            private IStagedProject proj;

            /// <summary>
            /// Starts unnumbered with a new uid; initialize must run before AddStaging so the sets
            /// exist. The project parameter is used for sorting here but is not stored in the
            /// field.
            /// </summary>
            public JointNode(int _nID, int _jID, Stage in_stage, Stage rm_stage, IStagedProject proj)
            {
                this.nID = -1;
                this.jID_internal = _jID;
                this.nID_dual = _nID;
                this.uID = Guid.NewGuid().ToString();
                this.initialize();
                this.AddStaging(in_stage, rm_stage, proj);
            }
            /// <summary>
            /// Shell for loading; fromSerialObject fills every value.
            /// </summary>
            public JointNode(IStagedProject _proj)
            {
                this.proj = _proj;
                this.initialize();
            }
            /// <summary>
            /// Adds one install and one remove stage; repeats are absorbed by the sets. The sort
            /// returns -1 when x is before y, 1 when x is not at or before y, and 0 otherwise, so
            /// adding S3 then S1 gives [S1, S3] and install_stage S1.
            /// </summary>
            public void AddStaging(Stage in_stage, Stage rm_stage, IStagedProject proj)
            {
                if (_install_stages == null)
                {
                    this._install_stages = new HashSet<Stage>() { in_stage };
                }
                else
                {
                    _install_stages.Add(in_stage);
                }
                if (_remove_stages == null)
                {
                    this._remove_stages = new HashSet<Stage>() { rm_stage };
                }
                else
                {
                    _remove_stages.Add(rm_stage);
                }

                this.install_stages = _install_stages.ToList();
                this.install_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
                this.remove_stages = _remove_stages.ToList();
                this.remove_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
            }
            /// <summary>
            /// Removes the given install and remove stages independently, so a node can end with
            /// unpaired stages; the sets always exist after construction.
            /// </summary>
            public void RmStaging(Stage in_stage, Stage rm_stage, IStagedProject proj)
            {
                if (_install_stages != null && _install_stages.Contains(in_stage))
                {
                    this._install_stages.Remove(in_stage);
                }
                if (_remove_stages != null && _remove_stages.Contains(rm_stage))
                {
                    this._remove_stages.Remove(rm_stage);
                }

                this.install_stages = _install_stages.ToList();
                this.install_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
                this.remove_stages = _remove_stages.ToList();
                this.remove_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
            }
            /// <summary>
            /// Adds a connecting stage and re-sorts so connecting_stage stays the earliest.
            /// </summary>
            public void AddConnectingStage(Stage cnx_stage, IStagedProject proj)
            {
                if (_connecting_stages == null)
                {
                    this._connecting_stages = new HashSet<Stage>() { cnx_stage };
                }
                else
                {
                    _connecting_stages.Add(cnx_stage);
                }

                this.connecting_stages = _connecting_stages.ToList();
                this.connecting_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
            }
            /// <summary>
            /// Removing a stage that is not held changes nothing, but the list is still rebuilt.
            /// </summary>
            public void RmConnectingStage(Stage cnx_stage, IStagedProject proj)
            {
                if (_connecting_stages != null)
                {
                    this._connecting_stages.Remove(cnx_stage);
                }

                this.connecting_stages = _connecting_stages.ToList();
                this.connecting_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
            }

            /// <summary>
            /// Numbers start at 0, so -1 marks an unnumbered node.
            /// </summary>
            public bool IsNumbered()
            {
                return this.nID >= 0;
            }
            /// <summary>
            /// An Implementation of the serializable interface to write out a JointNode.
            /// </summary>
            /// <param name="shObject"></param>
            /// <param name="shDoc"></param>
            /// <returns></returns>
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // Writes uid, the three ids, then each stage set as a count and UIDs; set order is
                // not sorted here, and reading sorts again.
                shObject.Write(this.uID);
                shObject.Write(this.nID);
                shObject.Write(this.nID_dual);
                shObject.Write(this.jID_internal);

                shObject.Write(this._install_stages.Count);
                foreach (var st in this._install_stages)
                {
                    shObject.Write(st.UID);
                }
                shObject.Write(this._remove_stages.Count);
                foreach (var st in this._remove_stages)
                {
                    shObject.Write(st.UID);
                }
                shObject.Write(this._connecting_stages.Count);
                foreach (var st in this._connecting_stages)
                {
                    shObject.Write(st.UID);
                }

                return shObject;
            }
            /// <summary>
            /// An Implementation of the serializable interface to read in a JointNode.
            /// </summary>
            /// <param name="shObject"></param>
            /// <param name="shDoc"></param>
            /// <returns></returns>
            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // Read in the same order as written; stages are added to the existing sets, so
                // reading into a node that already holds stages merges them.
                this.uID = shObject.ReadString();
                this.nID = shObject.ReadInt32();
                this.nID_dual = shObject.ReadInt32();
                this.jID_internal = shObject.ReadInt32();

                int N = shObject.ReadInt32();
                for (int i = 0; i < N; ++i)
                {
                    string sid = shObject.ReadString();
                    // Either sentinel is recognised in any of the three lists; other UIDs are
                    // looked up in the project and become null if absent.
                    var st = sid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                         sid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                         this.proj.Stages.ToList().Find(s => s.UID == sid);
                    this._install_stages.Add(st);
                }
                N = shObject.ReadInt32();
                for (int i = 0; i < N; ++i)
                {
                    string sid = shObject.ReadString();
                    var st = sid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                         sid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                         this.proj.Stages.ToList().Find(s => s.UID == sid);
                    this._remove_stages.Add(st);
                }
                N = shObject.ReadInt32();
                for (int i = 0; i < N; ++i)
                {
                    string sid = shObject.ReadString();
                    var st = sid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                         sid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                         this.proj.Stages.ToList().Find(s => s.UID == sid);
                    this._connecting_stages.Add(st);
                }

                // Rebuilds the sorted lists so install_stage, remove_stage and connecting_stage
                // reflect the loaded sets.
                this.install_stages = this._install_stages.ToList();
                this.install_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
                this.remove_stages = this._remove_stages.ToList();
                this.remove_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
                this.connecting_stages = this._connecting_stages.ToList();
                this.connecting_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
            }
            /// <summary>
            /// Same reading as the other overload, from a raw BinaryReader.
            /// </summary>
            public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
            {
                this.uID = reader.ReadString();
                this.nID = reader.ReadInt32();
                this.nID_dual = reader.ReadInt32();
                this.jID_internal = reader.ReadInt32();

                int N = reader.ReadInt32();
                for (int i = 0; i < N; ++i)
                {
                    string sid = reader.ReadString();
                    var st = sid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                         sid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                         this.proj.Stages.ToList().Find(s => s.UID == sid);
                    this._install_stages.Add(st);
                }
                N = reader.ReadInt32();
                for (int i = 0; i < N; ++i)
                {
                    string sid = reader.ReadString();
                    var st = sid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                         sid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                         this.proj.Stages.ToList().Find(s => s.UID == sid);
                    this._remove_stages.Add(st);
                }
                N = reader.ReadInt32();
                for (int i = 0; i < N; ++i)
                {
                    string sid = reader.ReadString();
                    var st = sid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                         sid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                         this.proj.Stages.ToList().Find(s => s.UID == sid);
                    this._connecting_stages.Add(st);
                }

                this.install_stages = this._install_stages.ToList();
                this.install_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
                this.remove_stages = this._remove_stages.ToList();
                this.remove_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));
                this.connecting_stages = this._connecting_stages.ToList();
                this.connecting_stages.Sort(
                    (x, y) => proj.lessThan(x, y) ? -1 : (!proj.lessThanOrEqual(x, y) ? 1 : 0));

            }

            /// <summary>
            /// Only creates sets that do not exist yet, so calling it again keeps stages already
            /// held.
            /// </summary>
            private void initialize()
            {
                if (_install_stages == null)
                {
                    _install_stages = new HashSet<Stage>();
                }
                if (_remove_stages == null)
                {
                    _remove_stages = new HashSet<Stage>();
                }
                if (_connecting_stages == null)
                {
                    _connecting_stages = new HashSet<Stage>();
                }
            }

        }
        /// <summary>
        /// One element's jointing over a stage range: its own joint nodes, joint nodes linked from
        /// other solids, per-stage install and remove maps, and per-stage node numbering.
        /// </summary>
        internal class JointedSolidElement : ISerialHierarchicalConvertible
        {
            /// <summary>
            /// uID is a new Guid string per built record; eID is the mesh element it describes.
            /// </summary>
            public string uID { get; private set; }
            public int eID { get; private set; }
            /// <summary>
            /// Returns the numbering stored for stage s when there is one, otherwise a copy of the
            /// element's mesh nodes.
            /// </summary>
            public IReadOnlyList<int> nIDs(Stage s)
            {
                var nids = new List<int>(this.nIDs_unjointed);
                if (this.stage_to_jnumbered.ContainsKey(s))
                {
                    nids = this.stage_to_jnumbered[s].Values.ToList();
                }
                return nids;
            }
            /// <summary>
            /// Overall range [install, remove) of the record, widened by every AddJointNode and
            /// SetConnectedNodes call.
            /// </summary>
            public Tuple<Stage, Stage> active_stages { get; private set; }

            /// <summary>
            /// Stages at which any joint node of the element starts; empty between a change and the
            /// next PostProcess, because the change clears the map.
            /// </summary>
            public HashSet<Stage> install_stages()
            {
                return new HashSet<Stage>(this.install_nID_jID.Keys.ToList());
            }
            /// <summary>
            /// Stages at which any joint node of the element ends, from the same
            /// cleared-and-rebuilt map.
            /// </summary>
            public HashSet<Stage> remove_stages()
            {
                return new HashSet<Stage>(this.remove_nID_jID.Keys.ToList());
            }

            // Keyed on stage which is in the order stage imposes on the project. 
            // Each dictionary is a map from nID in the refrenced within this
            // instance to the number that gets assigned by the element filler.  
            private IReadOnlyList<int> nIDs_unjointed { get; set; }
            /// <summary>
            /// Stage-ordered through StageComparer; each entry maps mesh node to the number written
            /// by SetNodeNumbers.
            /// </summary>
            private SortedDictionary<Stage, Dictionary<int, int>> stage_to_jnumbered { get; set; }
            /// <summary>
            /// Stage to mesh node to joint id for joints starting there; remove_nID_jID does the
            /// same for joints ending there.
            /// </summary>
            private Dictionary<Stage, Dictionary<int, int>> install_nID_jID { get; set; }
            private Dictionary<Stage, Dictionary<int, int>> remove_nID_jID { get; set; }

            /// <summary>
            /// Mesh node to (joint id, install, remove) for this element's own joint nodes.
            /// </summary>
            private Dictionary<int, Tuple<int, Stage, Stage>> nIDs_internal { get; set; }
            /// <summary>
            /// Mesh node to (joint id, install, remove) for joints linked from other solids; one
            /// entry per node.
            /// </summary>
            private Dictionary<int, Tuple<int, Stage, Stage>> nIDs_internal_cnx { get; set; }
            private IStagedProject proj { get; set; }

            /// <summary>
            /// Chains to the project constructor so the stage maps exist; every given node starts
            /// with the element's own staging.
            /// </summary>
            public JointedSolidElement(IStagedProject _proj, int _eID, IReadOnlyList<int> _ujnodes, Dictionary<int, int> _nIDs, Stage _install, Stage _remove) : this(_proj)
            {
                uID = Guid.NewGuid().ToString();
                eID = _eID;
                active_stages = new Tuple<Stage, Stage>(_install, _remove);
                nIDs_unjointed = _ujnodes;
                // The values of _nIDs are joint ids; the keys are mesh nodes of the element.
                nIDs_internal = new Dictionary<int, Tuple<int, Stage, Stage>>(_nIDs.Count);

                foreach (var kvp in _nIDs)
                {
                    nIDs_internal[kvp.Key] = new Tuple<int, Stage, Stage>(kvp.Value, _install, _remove);
                }
                nIDs_internal_cnx = new Dictionary<int, Tuple<int, Stage, Stage>>();
            }
            /// <summary>
            /// Creates the stage-keyed maps; loading relies on them existing before it fills them.
            /// </summary>
            public JointedSolidElement(IStagedProject _proj)
            {
                proj = _proj;
                install_nID_jID = new Dictionary<Stage, Dictionary<int, int>>();
                remove_nID_jID = new Dictionary<Stage, Dictionary<int, int>>();
                stage_to_jnumbered = new SortedDictionary<Stage, Dictionary<int, int>>(new StageComparer(proj));
            }
            /// <summary>
            /// Ignores a node already held under a different joint id; otherwise widens that node's
            /// staging, widens active_stages and clears the derived maps so PostProcess must run
            /// again.
            /// </summary>
            public void AddJointNode(int nid, int jid, Stage in_stage, Stage rm_stage)
            {
                if (nIDs_internal.ContainsKey(nid))
                {
                    if (nIDs_internal[nid].Item1 != jid)
                    {
                        return;
                    }
                }
                var is_t = in_stage;
                var rm_t = rm_stage;
                if (nIDs_internal.ContainsKey(nid))
                {
                    var _is_t = nIDs_internal[nid].Item2;
                    var _rm_t = nIDs_internal[nid].Item3;
                    // Keeps the earlier install and the later remove. Example: held (100, S2, S4)
                    // and a call with (100, S1, S3) becomes (100, S1, S4).
                    is_t = proj.lessThan(is_t, _is_t) ? is_t : _is_t;
                    rm_t = proj.lessThan(_rm_t, rm_t) ? rm_t : _rm_t;
                }

                // A node not yet held is stored with the given staging as is.
                this.nIDs_internal[nid] = new Tuple<int, Stage, Stage>(jid, is_t, rm_t);

                // These are now not valid, invalidate the accessors, and reconstruct them 
                // on demand.
                this.updateActiveStages(in_stage, rm_stage);
                // Clearing also drops stage_to_jnumbered, so every stage must be numbered again
                // after a change.
                this.clearConvienentAccessors();
            }
            /// <summary>
            /// Stores each linked joint id with the given staging; a later call for the same node
            /// replaces the earlier link.
            /// </summary>
            public void SetConnectedNodes(Dictionary<int, int> e_jnids, Stage in_stage, Stage rm_stage)
            {
                foreach (var kvp in e_jnids)
                {
                    this.nIDs_internal_cnx[kvp.Key] =
                        new Tuple<int, Stage, Stage>(kvp.Value, in_stage, rm_stage);
                }

                // These are now not valid, invalidate the accessors, and reconstruct them 
                // on demand.
                this.updateActiveStages(in_stage, rm_stage);
                this.clearConvienentAccessors();
            }

            /// <summary>Nodes are only active on the previous element nodes intersected with the new node
            /// stage, unless the stages don't overlap (contribute disinct geometry). If the stages don't
            /// overlap, both the joint node staging and the connection staging are kept as they are.
            /// </summary>
            public void PostProcess()
            {
                // Adds entries on top of what the install and remove maps hold; they are empty
                // after any change because of clearConvienentAccessors.
                foreach (var kvp in this.nIDs_internal)
                {
                    var nID = kvp.Key;
                    var jID = kvp.Value.Item1;
                    var j_stg1 = kvp.Value.Item2;
                    var j_stg2 = kvp.Value.Item3;

                    // We also have to update the staging of the internal jointnodes if there 
                    // are connecting jointnodes.
                    if (this.nIDs_internal_cnx.ContainsKey(nID))
                    {
                        // The linked joint id and its staging for the same mesh node.
                        var cnx1 = nIDs_internal_cnx[nID].Item1;
                        var cnx_stg1 = nIDs_internal_cnx[nID].Item2;
                        var cnx_stg2 = nIDs_internal_cnx[nID].Item3;
                        var si = new StageIntervals(this.proj);
                        // Example: own [S1,S5) and link [S3,S7); if Intersect gives [S3,S5) and
                        // Difference gives [S1,S3), the link's joint starts at S3 and the own
                        // joint covers S1 to S3.
                        if (si.DoStagesOverlap(j_stg1, j_stg2, cnx_stg1, cnx_stg2))
                        {
                            //...when there is an overlap in staging, we know we 
                            //can update the jointnode staging to pick up the 
                            // intersecting node stagings from the cnx set.
                            Tuple<Stage, Stage> inter = si.Intersect(j_stg1, j_stg2, cnx_stg1, cnx_stg2);
                            // The overlapping part is assigned to the linked joint id.
                            this.updateJointNodeStaging(nID, cnx1, inter.Item1, inter.Item2);
                            //...while also making sure that we update the jointnodes that deviate by there being a set-difference
                            foreach (var diff in si.Difference(j_stg1, j_stg2, cnx_stg1, cnx_stg2))
                            {
                                // Each remaining piece of the own staging keeps the own joint id.
                                this.updateJointNodeStaging(nID, jID, diff.Item1, diff.Item2);
                            }
                        }
                        else
                        {
                            //...when the staging does not overlap we keep both 
                            //stagings as they are.
                            this.updateJointNodeStaging(nID, jID, j_stg1, j_stg2);
                            // Without overlap each joint keeps its full staging, so the node
                            // appears under both install stages.
                            this.updateJointNodeStaging(nID, cnx1, cnx_stg1, cnx_stg2);
                        }
                    }
                    else
                    {
                        // A node with no link keeps its own staging unchanged.
                        this.updateJointNodeStaging(nID, jID, j_stg1, j_stg2);
                    }
                }
            }

            // Act conservatively on in and add the staging
            private void updateActiveStages(Stage in_stage, Stage rm_stage)
            {
                /* Match the widest width we have either in the active stages or with the passed
                  * new staging.
                  */
                var ins = proj.lessThan(in_stage, this.active_stages.Item1) ?
                    in_stage : this.active_stages.Item1;
                // Takes the earlier install and the later remove. Example: active [S2,S4) and new
                // [S1,S3) give [S1,S4).
                var rs = proj.lessThan(this.active_stages.Item2, rm_stage) ?
                    rm_stage : this.active_stages.Item2;
                this.active_stages = new Tuple<Stage, Stage>(ins, rs);
            }
            /// <summary>
            /// Files the node under both its install and its remove stage; a later write for the
            /// same stage and node replaces the joint id.
            /// </summary>
            private void updateJointNodeStaging(int nID, int jID, Stage install_stage, Stage remove_stage)
            {
                if (!this.install_nID_jID.ContainsKey(install_stage))
                {
                    this.install_nID_jID[install_stage] = new Dictionary<int, int>();
                }
                if (!this.remove_nID_jID.ContainsKey(remove_stage))
                {
                    this.remove_nID_jID[remove_stage] = new Dictionary<int, int>();
                }

                // The install map is what install_stages() and getNewJointNodePairs read, and the
                // remove map is what remove_stages() and getRmJointNodePairs read.
                this.install_nID_jID[install_stage][nID] = jID;
                this.remove_nID_jID[remove_stage][nID] = jID;
            }
            /// <summary>
            /// Clears the install, remove and numbering maps; the node maps they are derived from
            /// stay.
            /// </summary>
            private void clearConvienentAccessors()
            {
                this.install_nID_jID.Clear();
                this.remove_nID_jID.Clear();
                this.stage_to_jnumbered.Clear();
            }
            /// <summary>
            /// Replaces the numbering for stage s with d, kept by reference, so later changes to d
            /// show up here.
            /// </summary>
            public void SetNodeNumbers(Dictionary<int, int> jnumbered, Stage s)
            {
                if (stage_to_jnumbered.ContainsKey(s))
                {
                    var jnmd = stage_to_jnumbered[s];
                    foreach (var kvp in jnumbered)
                    {
                        var prevjID = jnmd[kvp.Key];
                        var jID = kvp.Value;
                    }
                }
                stage_to_jnumbered[s] = jnumbered;
            }
            /// <summary>
            /// Flat list of (mesh node, number) pairs for nodes whose joint starts at s and whose
            /// number at s differs from the node id. Example: install map at S2 {7:100} and
            /// numbering at S2 {7:512, 8:8} give [7, 512]; node 8 maps to itself and is skipped.
            /// </summary>
            public IReadOnlyList<int> getNewJointNodePairs(Stage s)
            {
                var jpairs = new List<int>();
                if (this.install_nID_jID.ContainsKey(s) && this.install_nID_jID[s].Any()
                    && this.stage_to_jnumbered.ContainsKey(s) && this.stage_to_jnumbered[s].Any())
                {
                    var jid2nid = this.install_nID_jID[s]; // jID to nID
                    var nid2jnid = this.stage_to_jnumbered[s]; // nID to jnid (to get matching key)
                    foreach (var kvpjeind in jid2nid)
                    {
                        // A node numbered as itself was not jointed at s, so it makes no pair.
                        if (nid2jnid.ContainsKey(kvpjeind.Key) && kvpjeind.Key != nid2jnid[kvpjeind.Key])
                        {
                            jpairs.Add(kvpjeind.Key);
                            jpairs.Add(nid2jnid[kvpjeind.Key]);
                        }
                    }
                }
                return jpairs.AsReadOnly();
            }
            /// <summary>
            /// Pairs for joints ending at s, numbered from the stage that proj.previous returns, in
            /// (number, mesh node) order. Example: remove map at S4 {7:100} and numbering at the
            /// previous stage {7:512} give [512, 7].
            /// </summary>
            public IReadOnlyList<int> getRmJointNodePairs(Stage s)
            {
                // The previous stage's numbering is used because that is the last stage in which
                // the removed joint was active.
                var p = this.proj.previous(s);
                var jpairs = new List<int>();
                if (this.remove_nID_jID.ContainsKey(s) && this.remove_nID_jID[s].Any()
                    && this.stage_to_jnumbered.ContainsKey(p) && this.stage_to_jnumbered[p].Any())
                {
                    var jid2nid = this.remove_nID_jID[s]; // jID to nID
                    var nid2jnid = this.stage_to_jnumbered[p]; // nID to jnid (to get matching key)
                    foreach (var kvpjeind in jid2nid)
                    {
                        if (nid2jnid.ContainsKey(kvpjeind.Key) && kvpjeind.Key != nid2jnid[kvpjeind.Key])
                        {
                            jpairs.Add(nid2jnid[kvpjeind.Key]);
                            jpairs.Add(kvpjeind.Key);
                        }
                    }
                }
                return jpairs.AsReadOnly();
            }
            /// <summary>
            /// Writes uid, element id, the range's stage UIDs, the mesh nodes, the numbering per
            /// stage, then both node maps; the install and remove maps are not written.
            /// </summary>
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                shObject.Write(this.uID);
                shObject.Write(this.eID);

                // The range is written as UIDs; reading maps BEFORE_FIRST and AFTER_LAST back to
                // the sentinels.
                shObject.Write(active_stages.Item1.UID);
                shObject.Write(active_stages.Item2.UID);

                shObject.Write(this.nIDs_unjointed.Count);
                foreach (var n in this.nIDs_unjointed)
                {
                    shObject.Write(n);
                }

                // Written in StageComparer order; reading keys each map by the resolved Stage.
                shObject.Write(this.stage_to_jnumbered.Count);
                foreach (var kvps2nid in this.stage_to_jnumbered)
                {
                    var s = kvps2nid.Key;
                    var d = kvps2nid.Value;
                    shObject.Write(s.UID);
                    shObject.Write(d.Count);
                    foreach (var kvp in d)
                    {
                        shObject.Write(kvp.Key);
                        shObject.Write(kvp.Value);
                    }
                }

                shObject.Write(this.nIDs_internal.Count);
                foreach (var kvp in this.nIDs_internal)
                {
                    shObject.Write(kvp.Key);
                    shObject.Write(kvp.Value.Item1);
                    shObject.Write(kvp.Value.Item2.UID);
                    shObject.Write(kvp.Value.Item3.UID);
                }
                shObject.Write(this.nIDs_internal_cnx.Count);
                foreach (var kvp in this.nIDs_internal_cnx)
                {
                    shObject.Write(kvp.Key);
                    shObject.Write(kvp.Value.Item1);
                    shObject.Write(kvp.Value.Item2.UID);
                    shObject.Write(kvp.Value.Item3.UID);
                }

                return shObject;
            }
            /// <summary>
            /// Reads the layout of toSerialObject in the same order and finishes with PostProcess.
            /// </summary>
            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                this.uID = shObject.ReadString();
                this.eID = shObject.ReadInt32();

                var instage_id = shObject.ReadString();
                var rmstage_id = shObject.ReadString();
                // Only the BEFORE_FIRST sentinel is recognised for install and only AFTER_LAST for
                // remove; other UIDs not in the project give null.
                var instage = instage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                    this.proj.Stages.ToList().Find(s => s.UID == instage_id);
                var rmstage = rmstage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                    this.proj.Stages.ToList().Find(s => s.UID == rmstage_id);
                this.active_stages = new Tuple<Stage, Stage>(instage, rmstage);

                int C = shObject.ReadInt32();
                var ns = new List<int>(C);
                for (int i = 0; i < C; ++i)
                {
                    int n = shObject.ReadInt32();
                    ns.Add(n);
                }
                this.nIDs_unjointed = ns;

                C = shObject.ReadInt32();
                // A fresh comparer is bound to this record's project so loaded stages sort in
                // project order.
                this.stage_to_jnumbered = new SortedDictionary<Stage, Dictionary<int, int>>(new StageComparer(this.proj));
                for (int i = 0; i < C; ++i)
                {
                    var s_uid = shObject.ReadString();
                    // Numbering stages recognise only the BEFORE_FIRST sentinel; other UIDs are
                    // looked up among the project's stages.
                    var s = s_uid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                        this.proj.Stages.ToList().Find(st => st.UID == s_uid);

                    int CC = shObject.ReadInt32();
                    this.stage_to_jnumbered[s] = new Dictionary<int, int>(CC);
                    for (int j = 0; j < CC; ++j)
                    {
                        int _nid = shObject.ReadInt32();
                        int __jnid = shObject.ReadInt32();
                        this.stage_to_jnumbered[s][_nid] = __jnid;
                    }
                }

                // Each own joint node is read as node, joint id and two stage UIDs, then the
                // linked nodes in the same form.
                C = shObject.ReadInt32();
                this.nIDs_internal = new Dictionary<int, Tuple<int, Stage, Stage>>(C);
                for (int i = 0; i < C; ++i)
                {
                    var nid = shObject.ReadInt32();
                    var jid = shObject.ReadInt32();
                    var s_in = shObject.ReadString();
                    var s_rm = shObject.ReadString();
                    var ss_in = s_in == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                        this.proj.Stages.ToList().Find(s => s.UID == s_in);
                    var ss_rm = s_rm == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                        this.proj.Stages.ToList().Find(s => s.UID == s_rm);
                    this.nIDs_internal[nid] = new Tuple<int, Stage, Stage>(jid, ss_in, ss_rm);
                }

                C = shObject.ReadInt32();
                this.nIDs_internal_cnx = new Dictionary<int, Tuple<int, Stage, Stage>>(C);
                for (int i = 0; i < C; ++i)
                {
                    var nid = shObject.ReadInt32();
                    var jid = shObject.ReadInt32();
                    var s_in = shObject.ReadString();
                    var s_rm = shObject.ReadString();
                    var ss_in = s_in == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                        this.proj.Stages.ToList().Find(s => s.UID == s_in);
                    var ss_rm = s_rm == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                        this.proj.Stages.ToList().Find(s => s.UID == s_rm);
                    this.nIDs_internal_cnx[nid] = new Tuple<int, Stage, Stage>(jid, ss_in, ss_rm);
                }

                // Rebuilds the install and remove maps from the loaded node maps, since they are
                // not part of the stream.
                this.PostProcess();
            }

            public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
            {

            }
        }


    }
    #endregion SolidModelling
}
