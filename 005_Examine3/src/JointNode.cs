using EntityOperators.Map;
using EntityOperators;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using System.ComponentModel;
using System.Collections.Generic;
using devDept.Geometry;
using System.Linq;
using IGLUtil;

namespace Examine3
{
    public enum eJointEdgeConditions
    {
        [DescriptionWithFileLabel("Closed", "Closed")]
        CLOSED,

        [DescriptionWithFileLabel("Open", "Open")]
        OPEN
    }

    public partial class JointNode : GeometryNode, IAdditionalFaceConstraint, IAdditionalMeshConstraint, LORRAVIA.DataModel.IAmRequiredImmediately
    {
        private eJointEdgeConditions _jointEdgeConditions;
        private List<Point3D> _jointMeshNodes;
        private List<IndexTriangle> _jointMeshTriangles;
        private Examine3ModelGraph _examine3Graph;

        /// <summary>
        /// For each triangle of the joint mesh, the UID of the volume that contains it.
        /// </summary>
        public string[] TriangleIndexToUID { get; set; }

        public eJointEdgeConditions JointEdgeConditions
        {
            get { return _jointEdgeConditions; }
            set
            {
                if (_jointEdgeConditions != value)
                {
                    _jointEdgeConditions = value;
                    RaisePropertyChanged("JointEdgeConditions");
                }
            }
        }

        public List<Point3D> JointMeshNodes
        {
            get { return _jointMeshNodes; }
            set
            {
                if (_jointMeshNodes != value)
                {
                    _jointMeshNodes = value;
                    RaisePropertyChanged("JointMeshNodes");
                }
            }
        }
        // CleanJointMeshNodes builds an entirely new list from the current nodes on every access;
        // it should only ever be read and never modified.
        public List<Point3D> CleanJointMeshNodes
        {
            get
            {
                var nodes = _jointMeshNodes;
                if (nodes == null)
                    return null;

                return nodes.ToList();
            }
        }

        public List<IndexTriangle> JointMeshTriangles
        {
            get { return _jointMeshTriangles; }
            set
            {
                if (_jointMeshTriangles != value)
                {
                    _jointMeshTriangles = value;
                    RaisePropertyChanged("JointMeshTriangles");
                }
            }
        }

        /// <summary>
        /// opNode may be null; the node then simply has no parent operation.
        /// </summary>
        public JointNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode opNode, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, null, graph, true, initializeLater)
        {
            _examine3Graph = graph as Examine3ModelGraph;
            if (opNode != null)
            {
                growParents(1);
                ParentOperation = opNode;
            }
            Role = CAD3DGraph.JOINTSURFACE_ROLE;
            FileLabel = "JointNode";

            // Any change to CleanEntity triggers a rebuild of the shared surface mesh.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ReconstructFromOriginalEntityChange);
        }

        private void ReconstructFromOriginalEntityChange(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(CleanEntity))
                ConstructJointMesh();
        }

        public void ConstructJointMesh()
        {
            // The rebuild is shared through the graph's SurfaceMesh; nothing happens when the
            // graph is not an Examine3ModelGraph or it has no surface mesh.
            _examine3Graph?.SurfaceMesh?.BeginConstructMesh();
        }

        // NOTE: This should realistically only be called from one place...
        /// <summary>
        /// Inserts the data required to construct a valid geometry associated with the fieldface identified by this node's UID into this <see cref="CADNode"/>
        /// </summary>
        public void UpdateGeoemtry(
            KeyedHashset<(string, int), (int, int, int)> fid2tri,
            KeyedHashset<(int, int), int> e2fs,
            IList<Point3D> ipts,
            IEnumerable<System.Tuple<Mesh, string>> mesh_uids
        ) {
            // triangles of this node
            List<IndexTriangle> new_mesh_triangles;
            // index conversion of the points of the selected surface
            int[] ipt_cvt = null;

            // Each early return leaves the previous joint mesh and TriangleIndexToUID untouched.
            if (fid2tri == null || ipts == null || mesh_uids == null)
                return;

            // Only entries whose key is valid and names this node's UID contribute triangles.
            var matches = fid2tri.Where(kv => !kv.Key.IsInvalid() && kv.Key.Item1 == UID);
            if (!matches.Any())
                return;

            // select all mesh triangles and their points from the intersection
            new_mesh_triangles = matches.SelectMany(kv => kv.Value)
                .Distinct()
                .Where(tri => ipts.IsValidIndex(tri.Item1, tri.Item2, tri.Item3))
                .Select(tri => new IndexTriangle(tri.Item1, tri.Item2, tri.Item3)).ToList();


            // When no triangle has all three indices inside ipts, nothing is stored.
            if (!new_mesh_triangles.Any())
                return;

            HashSet<(int, int)> nonman_edges;
            if (!MeshUtility.Edge.FindNonManifoldEdges(new_mesh_triangles, e2fs, out nonman_edges))
                return;

            // find valid triangles/points to save memory
            List<IndexTriangle> tris = new_mesh_triangles;
            List<Point3D> pts = null;
            if (!
                Filter.FilterOutUnusedVertices(
                    new_mesh_triangles, ipts,
                    out tris, out pts, out ipt_cvt
                )
            )
                return;

            HashSet<(int, int)> fuzzy_edges = new HashSet<(int, int)>();
            // Non-manifold edges come in terms of the original point indices and are converted
            // into the filtered numbering before they are kept.
            foreach (var e in nonman_edges.Where(e => ipt_cvt.IsValidIndex(e.Item1, e.Item2)))
            {
                if (!MeshUtility.Edge.IsEdgeValid(ipt_cvt[e.Item1], ipt_cvt[e.Item2], true))
                    continue;
                // The edge is stored in the same ordering that the partition lookup uses, so a
                // differently ordered pair would never match.
                var ce = MeshUtility.Edge.Ordered(ipt_cvt[e.Item1], ipt_cvt[e.Item2], false);
                if (!MeshUtility.IsInvalid(ce))
                    fuzzy_edges.Add(ce); // added since filtering is done on ce (note the ordering matters!)
            }

            // obtain information about which mesh node lies inside which volume

            KeyedList<string, WindingNumberBase> wns;
            // Builds one winding-number inside test per volume mesh, keyed by UID.
            if (!mesh_uids.UID2WN<CM2Util.Boolean.IsInsideVolumeCheck>(out wns))
                return;

            // compute surface triangles v. volume mesh partition
            string[] tri_p;

            // tri_p gives, for each triangle, the UID of the volume that contains it.
            if (!LORRAVIA.SurfaceImprinter.Partitions(tris, pts, fuzzy_edges, wns, UID, out tri_p))
                return;

            // store local arrays of triangles and nodes for this parent node
            TriangleIndexToUID = tri_p;
            // Orientation is applied after partitioning; because each triangle keeps its position
            // in the list, TriangleIndexToUID still lines up.
            tris.OrientTriangles(0); // required (otherwise partition scheme can be broken; see comment inside IGLUtil.TriangleTriangleAdjacency Face() constructor responsible for computing shared edges).
            // construct the mesh of the clean entity
            _jointMeshTriangles = tris;
            // convenient to have clean and dirty mesh for just computing radii of joint
            _jointMeshNodes = pts;
        }

        /// <summary>
        /// Clears through the backing fields, so listeners are not told that the mesh is gone.
        /// </summary>
        public void ResetJointMesh()
        {
            _jointMeshNodes = null;
            _jointMeshTriangles = null;
        }

        #region overrides
        /// <summary>
        /// Used in <see cref="EntityOperators.MeshUtility"/> if a <see cref="string"/> is desired as opposed to an
        /// <see cref="int"/> or some other <see cref="IAdditionalFaceConstraint"/> for this method.
        /// </summary>
        string IAdditionalMeshConstraint.UID => UID;
        #endregion
    }
}
