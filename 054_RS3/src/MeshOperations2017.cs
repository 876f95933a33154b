/*
 * Holds the deprecated 2017 meshing path. MeshOperationNode2017 reuses the base node's workflow
 * but builds a TetMesh2017 mesher and tags the mesh name as deprecated. CreateMeshAction2017
 * passes Do and Undo straight to the base action and only swaps in the 2017 operation node.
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

namespace RS3
{
    [Obsolete("MeshOperation2017 is deprecated")]
    public class MeshOperationNode2017 : MeshOperationNode
    {
        [Obsolete("MeshOperation2017 is deprecated")]
        public MeshOperationNode2017(string uid, string name, IList<GeometryNode> volumes, MeshSettings options, RS3Project proj, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, volumes, options, proj, gpa, bw)
        {
            FileLabel = "MeshOperationNode2017";
        }
        /// <summary>
        /// Only the getter is overridden, so mesh names from this node end in " 2017 (Deprecated)"
        /// whatever the base constructor assigned.
        /// </summary>
        protected override string _nameTag { get => " 2017 (Deprecated)"; }
        protected override LORRAVIA.Mesher3D setup_mesh()
        {
            Log = "";
            if (_volumes == null) return null;
            List<GeometryNode> checked_v = (from gn in _volumes
                                            where gn != null && !string.Equals(gn.Role, CAD3DGraph.CONSTRUCTION_ROLE)
                                            select GeomGraph.GetMapped(gn) into rtn
                                            where rtn != null
                                            select rtn
                                           ).ToList();
            // Volume filtering matches the base class. Cast throws if any refinement node is not a
            // MeshRefinementNode, whereas the base class silently skips such nodes with OfType.
            var mesh_refinement = (GeomGraph is RS3ModelGraph) ? (GeomGraph as RS3ModelGraph).MeshRefinementNodes.Cast<MeshRefinementNode>().ToList() : null;
            return new TetMesh2017(_proj, _proj, _proj.GeomGraph, checked_v, _meshSettings, _proj.MeshPreProcessing, mesh_refinement);
        }
    }
    [Obsolete("CreateMeshAction2017 is deprecated")]
    public class CreateMeshAction2017 : CreateMeshAction
    {
        [Obsolete("CreateMeshAction2017 is deprecated")]
        public CreateMeshAction2017(RS3Project proj, MeshSettings options) : base(proj, options) { }
        [Obsolete("CreateMeshAction2017 is deprecated")]
        public override bool Do()
        {
            return base.Do();
        }
        [Obsolete("CreateMeshAction2017 is deprecated")]
        public override bool Undo()
        {
            return base.Undo();
        }

        [Obsolete("CreateMeshAction2017 is deprecated")]
        protected override MeshOperationNode get_mesh_operation_node()
        {
            // Returns null when there is no graph, project, volume list or mesh options, so the
            // caller gets no operation to run.
            if (_graph == null || _graph.RS3Proj == null) return null;
            IList<GeometryNode> gns = _graph.getExternalVolumeLeaves();
            if (gns == null || _meshOptions == null) return null;
            MeshOperationNode op = null;
            // The node is built on the GUI thread when possible, using the external volume leaves
            // of the graph.
            RFCBackgroundWorker.RunOnGUIIfPossible(() => {
                op = new MeshOperationNode2017(Guid.NewGuid().ToString(), "<mesh>", gns, _meshOptions, _graph.RS3Proj, GeomArgs, Worker);
            }, Worker);
            return op;
        }
    }
}
