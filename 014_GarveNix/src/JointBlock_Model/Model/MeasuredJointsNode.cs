using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using JointGenerator;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// The measured joints of the model: one joint mesh per measured joint of its data, in the
    /// data's order. The meshes are read at once when a project opens: the results' joints are
    /// matched to them while it loads.
    /// </summary>
    public class MeasuredJointsNode : GeometryNode, IJointsNodeCanRecomputeMeshInterface, LORRAVIA.DataModel.IAmRequiredImmediately
    {
        public const string NodeFileLabel = "MeasuredJointsNode";

        public MeasuredJointsNode(string uid, string name, IEnumerable<Entity> jointMeshes, MeasuredJointData data, CAD3DGraph graph)
            : base(uid, name, jointMeshes ?? new List<Entity>(), null, graph, false, false)
        {
            FileLabel = NodeFileLabel;
            measuredJointData = data;
        }

        public MeasuredJointData measuredJointData { get; private set; }

        /// <summary>
        /// One definition per measured joint, named by the measured joint's ID.
        /// </summary>
        public List<JointDefinition> GetJointDefinitionList()
        {
            return measuredJointData?.individualMeasuredJoints?.Select(j => new JointDefinition(j.ID, JointDefinition.eJointType.NormalJoint)).ToList()
                ?? new List<JointDefinition>();
        }

        /// <summary>
        /// Takes the project's current copy of the node's measured joint data, which an undone or
        /// redone property change may have replaced, so the joints are coloured by it.
        /// </summary>
        public void UpdateJointDataForRecoloring()
        {
            if (measuredJointData != null && GeomGraph?.StagedProject is CAD3DProject project &&
                project.KeyedPropertyLibrary.ReadOnlyTryGetValue(measuredJointData.ID, out PropertyData current) &&
                current is MeasuredJointData currentData)
            {
                measuredJointData = currentData;
            }
            RaisePropertyChanged("measuredJointData");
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
            UpdateJointDataForRecoloring();
        }
        #endregion
    }
}
