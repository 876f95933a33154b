/*
 * Turns a set of volume geometry nodes into a finite-element mesh node inside the model graph.
 * MeshOperationNode builds a mesher from the volumes, preferably on the GUI thread, and runs the
 * meshing through the optional background worker. Back on the GUI thread it hangs one
 * MeshGeometryNode under itself as its only child and links each usable volume as a parent.
 * MeshGeometryNode keeps the mesher's result and derives a displayable surface Skin from its
 * boundary faces. MeshQualityOperationNode is a separate operation whose perform replaces its
 * children with one quality geometry node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

// Mathematics
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Point = devDept.Geometry.Point3D;
using Color = System.Drawing.Color;

using EntityOperators;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace RS3
{
    public class MeshOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        #region Fields
        /// <summary>
        /// Reset to empty by setup_mesh, then filled by the mesher's Mesh call through its out
        /// parameter.
        /// </summary>
        public string Log;

        protected MeshSettings _meshSettings;
        protected RS3Project _proj;
        protected IList<GeometryNode> _volumes;
        protected GeomProcArgs _gpa;
        protected RFCBackgroundWorker _bw;
        #endregion Fields

        #region Constructor
        #region WithGeomGraph
        public MeshOperationNode(string uid, string name, IList<GeometryNode> volumes, MeshSettings options,
            RS3Project proj, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, proj.RS3ModelGraph)
        {
            NodeType += "Mesh";
            FileLabel = "MeshOperationNode";
            _meshSettings = new MeshSettings(options);
            _proj = proj;
            _nameTag = "";
            _volumes = volumes;
            _gpa = gpa;
            _bw = bw;
        }
        #endregion WithGeomGraph
        #endregion Constructor

        #region Node Functions
        public override bool perform()
        {
            // The mesher is built on the GUI thread when possible, but Mesh itself runs outside
            // that wrapper.
            Mesher3D msh = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                msh = setup_mesh();
            }, _bw);
            // A null mesher, failed meshing or an empty result each return false before the graph
            // is touched.
            if (msh == null) return false;
            if (!msh.Mesh(out Log, _gpa, _bw) || msh.IsEmpty()) return false;
            return RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                // Graph edits run on the GUI thread, and clearing first lets the new mesh node
                // become the only child.
                clearChildren();
                string mesh_name = _proj?.MeshSetting?.IsHybrid == true ?
                    "Hybrid Mesh" :
                    _meshSettings.ElementType.ToString() + " FE Mesh" + _nameTag;
                MeshGeomNode = new MeshGeometryNode(Guid.NewGuid().ToString(), mesh_name, msh, this, _proj);
                // Batch mode is entered only when the volume count calls for it, and it is closed
                // after the loop.
                bool list_op = GeomGraph.getShouldBeginLongNodeListOperation(_volumes.Count);
                if (list_op) GeomGraph.beginLongNodeListOperation();
                foreach (var gn in _volumes)
                {
                    // Null and construction-role volumes are skipped, so they never become parents
                    // of this operation.
                    if (gn == null || CAD3DGraph.IsConstructionRole(gn.Role)) continue;
                    gn.addChild(this);
                    this.addParent(gn);
                }
                if (list_op) GeomGraph.endLongNodeListOperation();
                // Success needs at least one linked volume and exactly one mesh child; a list of
                // only construction volumes leaves Parents empty and returns false.
                return Parents != null && Parents.Count > 0 && Children != null && Children.Count == 1;
            }, _bw);
        }
        protected virtual Mesher3D setup_mesh()
        {

            Log = "";
            if (_volumes == null) return null;
            // Keeps non-null, non-construction volumes, swaps each for its mapped node in the
            // graph, and drops volumes that have no mapping.
            List<GeometryNode> checked_v = (from gn in _volumes
                                            where gn != null && !string.Equals(gn.Role, CAD3DGraph.CONSTRUCTION_ROLE)
                                            select GeomGraph.GetMapped(gn) into rtn
                                            where rtn != null
                                            select rtn
                                           ).ToList();
            // Refinement nodes are gathered only when the graph is an RS3ModelGraph; otherwise the
            // mesher gets null.
            var mesh_refinement = (GeomGraph is RS3ModelGraph) ? 
                  (GeomGraph as RS3ModelGraph).MeshRefinementNodes.OfType<IMeshRefinement>().ToList() : null;
            return new TetMesh2019(_proj, _proj, _proj.GeomGraph, checked_v, _meshSettings, _proj.MeshPreProcessing, mesh_refinement);

        }

        #endregion Node Functions

        #region Properties
        public MeshGeometryNode MeshGeomNode
        {
            get
            {
                // Yields null unless there is exactly one child and that child is a
                // MeshGeometryNode.
                if (Children == null || Children.Count != 1) return null;
                return Children[0] as MeshGeometryNode;
            }
            // With a child count other than one, children are cleared and a null placeholder is
            // added so setChild(0) can replace it. A null value then leaves no children. With
            // exactly one child, only a different, non-null value replaces it.
            protected set
            {
                CAD3DNode child = null;
                if (Children.Count != 1)
                {
                    clearChildren();
                    if (value != null) addChild(null);
                }
                else child = Children[0];
                if (child != value && value != null) setChild(0, value);
            }
        }
        /// <summary>
        /// The constructor assigns an empty tag, but a subclass that overrides only the getter
        /// returns its own text instead.
        /// </summary>
        protected virtual string _nameTag { get; set; }
        #endregion Properies

        public GeomProcArgs GetGPA()
        {
            return _gpa;
        }
    }
    public class MeshGeometryNode : DerivedGeometryNode, IUnusableGeometryNode, ITaggable
    {
        public MeshGeometryNode(string uid, string name, Mesher3D mesh, MeshOperationNode parent, RS3Project proj)
            : base(uid, name, null, null, parent, proj.RS3ModelGraph)
        {
            SetOnlyApplicableRole();
            FileLabel = "MeshGeometryNode";
            NodeType += "Mesh";
            Msh = mesh as IMesh3D;
            Skin = constructSkin(Msh?.FaceNodeIDs_To_AdjElementIDs.Keys.ToList().AsReadOnly(), Msh?.Nodes);
        }
        public IMesh3D Msh { get; private set; }
        public devDept.Eyeshot.Entities.Mesh Skin { get; private set; }

        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {

        }

        public void Clear() { Msh = null; Skin = null; }
        /// <summary>
        /// Unlike the constructor, Reset dereferences Msh without a null check, so m must implement
        /// IMesh3D.
        /// </summary>
        public void Reset(Mesher3D m) { Msh = m as IMesh3D; Skin = constructSkin(Msh.FaceNodeIDs_To_AdjElementIDs.Keys.ToList().AsReadOnly(), Msh.Nodes); }

        /// <summary>
        /// Builds a compact triangle mesh from face node-ID lists. Each distinct ID receives a new
        /// index in order of first appearance, with a cloned point. Faces [5,9,2] and [9,5,7] give
        /// 5→0, 9→1, 2→2, 7→3 and triangles (0,1,2) and (1,0,3). Every face must hold at least
        /// three IDs.
        /// </summary>
        public static EdgyMesh constructSkin(IReadOnlyList<List<int>> faces, IReadOnlyList<Point3D> vertices)
        {
            if (faces == null || vertices == null) return null;

            int num_faces = faces.Count();
            List<Point3D> points = new List<Point3D>(Convert.ToInt32(num_faces * 1.2));
            List<IndexTriangle> itris = new List<IndexTriangle>(num_faces);
            // Maps an original node ID to its index in points, so a node shared by several faces
            // is stored once.
            Dictionary<int, int> updtVal = new Dictionary<int, int>(Convert.ToInt32(num_faces * 1.2));

            foreach (var f in faces)
            {
                int n0, n1, n2;
                for (int i = 0; i < f.Count; i++)
                {
                    int n = f[i];
                    // Skin Updates
                    var cpy = (vertices[n] as Point3D).Clone() as Point3D;
                    if (!updtVal.ContainsKey(n))
                    {
                        updtVal.Add(n, points.Count());
                        points.Add(cpy);
                    }
                }
                // Only the first three IDs of a face form the triangle, although every ID in the
                // face still adds a vertex.
                n0 = updtVal[f[0]]; n1 = updtVal[f[1]]; n2 = updtVal[f[2]];
                // Mesh updates
                itris.Add(new IndexTriangle(n0, n1, n2));
            }
            // Yields null when nothing was collected, for example when faces is empty.
            if (!points.Any() || !itris.Any()) return null;

            devDept.Eyeshot.Entities.Mesh m = new devDept.Eyeshot.Entities.Mesh(points, itris);
            m.UpdateBoundingBox();
            // Bounding boxes are refreshed on both the inner mesh and its wrapper.
            EdgyMesh returnMesh = new EdgyMesh(m);
            returnMesh.UpdateBoundingBox();
            return returnMesh;
        }
    }

    public class MeshQualityOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        public MeshQualityOperationNode(MeshGeometryNode parent, CAD3DGraph graph) : base(Guid.NewGuid().ToString(), "<mesh quality>", graph)
        {
            FileLabel = "MeshQualityOperationNode";
            addParent(parent);
        }

        /// <summary>
        /// Any exception while rebuilding the child is caught and reported as false.
        /// </summary>
        public override bool perform()
        {
            try
            {
                clearChildren();
                MeshQualityGeometryNode mqgn = new MeshQualityGeometryNode("Mesh Quality", this, GeomGraph);
                addChild(mqgn);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public List<MeshQualityMetric> MeshMetrics { get; set; }
    }
}
