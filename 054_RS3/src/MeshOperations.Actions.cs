/*
 * Meshes the model as an undoable action. The constructor registers a boundary-condition
 * propagation step as a pre-action, and Do refuses to mesh unless that step reports success. On
 * the first Do, a MeshOperationNode is built on the GUI thread over the graph's external geometry
 * leaves and added with addMesh. On a later Do, as a redo, the stored node is put back into the
 * graph instead. Do and Undo both end by calling complete_create_refine_mesh, with false from Do
 * and true from Undo. ClearMeshEntitiesAction clears the results cache's mesh entities and
 * re-stores them on undo only if the cache held some when the action was created.
 */
using EntityOperators;
using System;
using System.Linq;
using LORRAVIA;
using CM2Util;

namespace RS3
{
    public class CreateMeshAction : UndoableAction, ICM2GeomProc, IAsyncAction, IMeshInvalidateAction
    {
        /// <summary>
        /// Null until the first successful Do; Do uses this null check to tell a first run from a
        /// redo, so the node is kept across Undo for reuse.
        /// </summary>
        public MeshOperationNode Op { get; protected set; }
        public RFCBackgroundWorker Worker { get; set; }
        public GeomProcArgs GeomArgs { get; set; }

        /// <summary>
        /// Added to PreActions in the constructor; Do reads its DoSucceed flag before meshing.
        /// </summary>
        private readonly PropagateBCOperations _bcPropagateOptions;

        private readonly RS3Project _proj;
        protected RS3ModelGraph _graph;
        protected MeshSettings _meshOptions;

        /// <summary>
        /// Chosen by GetBCPropagationFailureMessage when the project was saved by the current
        /// modeler version or a newer one; the second message is for older projects.
        /// </summary>
        private const string CURRENT_VERSION_BC_PROPAGATION_FAILURE_MESSAGE = "Unexpected mesh conflict handling Imprint Propagation. "
                + "Consider slight adjustment in mesh setting or imprint entities (Projected load/bolt)";

        private const string OLD_VERSION_BC_PROPAGATION_FAILURE_MESSAGE = "Mesh conflict occurred handling imprint propagation. "
                + "Consider updating the projected load entities by navigating to Loading > Define Projected Load > select loads to add/update";
        public CreateMeshAction(RS3Project proj, MeshSettings options) : base("Mesh the model")
        {
            _proj = proj;

            _bcPropagateOptions = new PropagateBCOperations(proj);

            //PropagateBCOperations needs to execute before
            PreActions.Add(_bcPropagateOptions);

            _graph = proj.RS3ModelGraph;
            _meshOptions = options;
            // GeomArgs is public and settable and is only read when get_mesh_operation_node builds
            // the node, so any change made before the first Do takes effect.
            GeomArgs = GetDefaultMeshProcArgs();

            // Creating a new mesh does not invalidate all the corresponding results
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool success = false;
            this.Log = "";

            // Create new Mesh
            if (Op == null)
            {
                // DoSucceed starts false and is set only by a completed Do of the propagation
                // action, so meshing also aborts if that pre-action never ran.
                if (!_bcPropagateOptions.DoSucceed)
                {
                    string FailureReason = GetBCPropagationFailureMessage();
                    Log = FailureReason;
                    return false;
                }

                // get_mesh_operation_node can return null; success then depends only on whether
                // addMesh returns a node.
                MeshOperationNode mesh_op = _graph.addMesh(get_mesh_operation_node(), out string log, Worker);
                this.Log = log;
                Op = mesh_op;

                success = (Op != null);
            }
            // Add existing mesh to graph (undid a prior undo)
            else
            {
                // Wrapped in a lambda so that RunOnGUIIfPossible can run the graph insertion on
                // the GUI thread.
                Func<bool> add_mesh = () => _graph.addExistingNode(Op);

                // Mesh is valid
                if (Op != null)
                {
                    // A redo re-adds the node only when its first child is a MeshGeometryNode
                    // holding a mesh; otherwise success stays false and the drawing cleanup below
                    // still runs.
                    if (Op?.Children?.Count > 0 && Op.Children.First() is MeshGeometryNode)
                    {
                        var meshGeomNode = (Op.Children.First() as MeshGeometryNode);

                        if (meshGeomNode?.Msh != null)
                        {
                            // this must be run on the GUI thread
                            success = RFCBackgroundWorker.RunOnGUIIfPossible(add_mesh, Worker);
                        }
                    }
                }
            }

            // call this even if success==false to get around some drawing problems
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => _graph.complete_create_refine_mesh(success, false)), Worker);

            return success;
        }


        /// <summary>
        /// Removes Op and its whole subtree, and passes true to complete_create_refine_mesh where
        /// Do passes false, so the graph can tell an undo from a create.
        /// </summary>
        public override bool Undo()
        {
            bool success = true;
            this.Log = "";

            // Remove Mesh from graph
            success = _graph.removeSubTreeFromGraph(Op);
            if (!success)
                this.Log = "Failed to remove Mesh";

            _graph.complete_create_refine_mesh(success, true);

            return success;
        }

        /// <summary>
        /// Returns null when the graph, its project, the geometry leaves or the mesh settings are
        /// missing. The node is constructed inside the GUI-thread closure, assigned to the captured
        /// op, and returned after that call.
        /// </summary>
        protected virtual MeshOperationNode get_mesh_operation_node()
        {
            if (_graph == null || _graph.RS3Proj == null)
                return null;

            // Get GeometryNodes
            GeometryNode[] gns = _graph.getExternalGeometryLeaves()?.ToArray();
            if (gns == null || _meshOptions == null)
                return null;

            MeshOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                // Create MeshOperationNode
                op = new MeshOperationNode(Guid.NewGuid().ToString(),
                                           "<mesh>",
                                           gns,
                                           _meshOptions,
                                           _graph.RS3Proj,
                                           GeomArgs,
                                           Worker);
            }), Worker);

            return op;
        }

        /// <summary>
        /// Get the default settings for the boundary remesher
        /// </summary>
        public static BoundaryRemesherSettings GetDefaultBoundaryRemesherSettings()
        {
            // Remeshing runs in full with low feature preservation, the optimisation level at
            // 10, and vertex constraints added automatically.
            BoundaryRemesherSettings r = new BoundaryRemesherSettings(RemeshSettings.Mode.Full,
                                                                      RemeshSettings.FeaturePreservation.Low)
            {
                Remesher = new CM2Interop.CM2RemeshCLI()
            };
            r.OptimLevel = 10;
            r.ShapeQuality = 1.0;
            r.AutoVertConstraints = true;
            return r;
        }

        /// <summary>
        /// Get the default args for the mesh GeomProc
        /// </summary>
        public static MeshProcArgs GetDefaultMeshProcArgs()
        {
            // Each call builds a new BoundaryRemesherSettings through
            // GetDefaultBoundaryRemesherSettings, so callers can change the returned args without
            // affecting other instances.
            return new MeshProcArgs(GetDefaultBoundaryRemesherSettings(),
                                    VolumeSkin.PartitionSettings.Quality.Low,
                                    null, // use defaults
                                    null, // use defaults
                                    null); // use defaults
        }


        private string GetBCPropagationFailureMessage()
        {
            // Example: if the project version equals the current one, CompareTo gives 0 and the
            // current message is used; if the project version is older, CompareTo is positive and
            // the older-version message is returned.
            if (RS3Project.CurrentModelerVersion.CompareTo(_proj.ModelerVersion) <= 0)
                return CURRENT_VERSION_BC_PROPAGATION_FAILURE_MESSAGE;

            return OLD_VERSION_BC_PROPAGATION_FAILURE_MESSAGE;
        }

    }

    /// <summary>
    /// The constructor takes a snapshot of whether the cache holds stored mesh entities, not Do, so
    /// that flag reflects the state when the action was created.
    /// </summary>
    public class ClearMeshEntitiesAction : UndoableAction
    {
        private ResultsCache _resultsCache;
        private bool _hasStoredMeshEntitiesOnResults;
        public ClearMeshEntitiesAction(ResultsCache resultsCache) : base("Clear Mesh Entities")
        {
            _resultsCache = resultsCache;
            _hasStoredMeshEntitiesOnResults = _resultsCache.getHasStoredMeshEntities();
            Affects.Add("Mesh", false);
            // for clearing of boundary entities
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool success = true;
            this.Log = "";
            _resultsCache.clearMeshEntities();

            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            this.Log = "";

            // Entities are re-stored only when the constructor saw stored ones, so a cache that
            // was empty before Do stays empty after Undo.
            if (_hasStoredMeshEntitiesOnResults)
            {
                string log;
                _resultsCache.storeMeshEntities(out log);
                this.Log = log;
            }

            return success;
        }

    }
}
