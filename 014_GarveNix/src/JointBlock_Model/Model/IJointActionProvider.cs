/*
 * Extends the graph action provider with what joint actions need: the joint property library, the
 * lists of synthetic and measured joint data, and the discretization count, rotation angle and
 * sampling method. It also gives ways to add and look up the measured, synthetic and surface
 * joints nodes and the joint trace node.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// What the joint actions need: the joint properties and settings, and adding and finding the
    /// joints nodes.
    /// </summary>
    public interface IJointActionProvider : IGraphActionProvider
    {
        IList<PropertyData> JointPropertiesLibrary { get; }
        IList<SyntheticJointData> SyntheticJointDatas { get; }
        IList<MeasuredJointData> MeasuredJointDatas { get; }
        void SignalJointOverlayTableUpdate();
        int NumDiscretizations { get; }
        double RotationAngle { get; }
        StatisticsSettings.SamplingMethod SamplingMethod { get; }
        MeasuredJointsNode AddMeasuredJointNode(string name, MeasuredJointData data);
        IList<MeasuredJointsNode> GetMeasuredJointsNodes();
        SyntheticJointsNode AddSyntheticJointNode(string guid, string name, SyntheticJointData data, SyntheticJointParameters parameters);
        IList<SyntheticJointsNode> GetSyntheticJointsNodes();
        /// <summary>
        /// Returns the operation node it made and hands back a text log through the out parameter.
        /// </summary>
        JointSurfaceOperationNode AddJointSurfaceNode(IEnumerable<GeometryNode> gns, JointData interfaceProperty, out string log);
        IList<JointSurfaceGeometryNode> GetJointSurfaceNodes();
        bool TryGetIndividualMeasuredJointDataFromPropertyID(string propertyID, out PropertyData jointData);
        /// <summary>
        /// The per-stage trace properties are optional and default to null.
        /// </summary>
        JointTraceOperationNode AddJointTrace(IEnumerable<LinearPath> jointTraceList, Dictionary<Stage, JointTraceData> stage2JointTracePropertyDatas = null);
        JointTraceNode GetJointTraceNode();
    }
}
