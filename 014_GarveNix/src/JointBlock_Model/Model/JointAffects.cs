namespace JointBlock_Model.Model
{
    /// <summary>
    /// The keys an undoable action sets in its Affects list when it changes joints.
    /// </summary>
    public static class JointAffects
    {
        /// <summary>
        /// The action changes what the joint traces were computed from.
        /// </summary>
        public const string AFFECTS_JOINT_TRACES = "JointTraces";

        /// <summary>
        /// The action changes the joint meshes, which the joint nodes keep for undo and redo.
        /// </summary>
        public const string AFFECTS_JOINT_MESH_COMPUTATIONS = "JointMeshComputations";

        /// <summary>
        /// The action changes what the joint overlay table shows.
        /// </summary>
        public const string AFFECTS_JOINT_OVERLAY = "JointOverlay";
    }
}
