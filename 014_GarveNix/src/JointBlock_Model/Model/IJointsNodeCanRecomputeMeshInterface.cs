namespace JointBlock_Model.Model
{
    /// <summary>
    /// A joints node whose joint meshes an action can change, and which keeps them with the
    /// recomputation manager so undo and redo bring back the meshes of each side of the action.
    /// </summary>
    public interface IJointsNodeCanRecomputeMeshInterface
    {
        string nodeID { get; }

        /// <summary>
        /// Hands the manager the node's current joint meshes, unless it holds them already.
        /// </summary>
        void RegisterDataRepositoryIfAbsent(JointsNodeMeshRecomputationManager manager);

        /// <summary>
        /// After an action is done: true when the action changed the node's joint meshes, which
        /// the manager then keeps for the action.
        /// </summary>
        bool TryMeshRecomputationOnDo(JointsNodeMeshRecomputationManager manager);

        /// <summary>
        /// After an action is undone or redone: the node takes back the meshes of that side of
        /// the action.
        /// </summary>
        void MeshComputationOnUndoRedo(JointsNodeMeshRecomputationManager manager);
    }
}
