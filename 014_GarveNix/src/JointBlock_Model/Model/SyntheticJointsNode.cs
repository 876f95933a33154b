using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using JointGenerator;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// A synthetic joint set: its property, where it is generated, and one joint mesh per
    /// generated joint. The meshes are read at once when a project opens: the results' joints
    /// are matched to them while it loads.
    /// </summary>
    public class SyntheticJointsNode : GeometryNode, IJointsNodeCanRecomputeMeshInterface, LORRAVIA.DataModel.IAmRequiredImmediately
    {
        public const string NodeFileLabel = "SyntheticJointsNode";

        public SyntheticJointsNode(string uid, string name, IEnumerable<Entity> jointMeshes, SyntheticJointData data, SyntheticJointParameters parameters, CAD3DGraph graph)
            : base(uid, name, jointMeshes ?? new List<Entity>(), null, graph, false, false)
        {
            FileLabel = NodeFileLabel;
            SyntheticJointData = data;
            syntheticJointParameters = parameters;
        }

        public SyntheticJointData SyntheticJointData { get; private set; }

        public SyntheticJointParameters syntheticJointParameters { get; private set; }

        /// <summary>
        /// One definition per joint mesh of the set, named by the set's property and the joint's
        /// place in the set.
        /// </summary>
        public List<JointDefinition> GetJointDefinitionList()
        {
            var definitions = new List<JointDefinition>(CleanEntities.Count);
            for (int i = 0; i < CleanEntities.Count; i++)
            {
                definitions.Add(new JointDefinition(string.Format("{0}-{1}", SyntheticJointData?.ID ?? UID, i + 1), JointDefinition.eJointType.SyntheticJoint));
            }
            return definitions;
        }

        #region IJointsNodeCanRecomputeMeshInterface
        public string nodeID => UID;

        public void RegisterDataRepositoryIfAbsent(JointsNodeMeshRecomputationManager manager)
        {
            manager.RegisterIfAbsent(this);
        }

        public bool TryMeshRecomputationOnDo(JointsNodeMeshRecomputationManager manager)
        {
            return manager.TryKeepChangedMeshes(this);
        }

        public void MeshComputationOnUndoRedo(JointsNodeMeshRecomputationManager manager)
        {
            manager.RestoreMeshes(this);
        }
        #endregion
    }
}
