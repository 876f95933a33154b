using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// What the add and edit actions of the jointed block model need from the project and its
    /// graph.
    /// </summary>
    public interface IGraphActionProvider
    {
        bool AddPropertyData(PropertyData appliedProperty);
        bool UpdatePropertyData(PropertyData appliedProperty);
        bool RemovePropertyData(PropertyData appliedProperty);
        void RemoveMagnitudeFromGraph(string uid);
        void UpdateMagnitudeFromGraph(string uid, double magnitude);
        void ComputeScaleFactors(bool raisePropertyChanged);
        string AddOrMakeUniqueName(string uid, string name);
        bool AddExistingNode(OperationNode operationNode);
        bool AddExistingNode(GeometryNode geometryNode);
        bool RemoveSubTreeFromGraph(OperationNode operationNode);
        bool RemoveSubTreeFromGraph(GeometryNode geometryNode);
        string ActiveOperation { get; set; }
    }
}
