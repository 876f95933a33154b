using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Interface for something like a tunnel which has an internal structure
    /// where a list of 3D elements is generated
    /// (tunnel block or mesh generator as an example)
    /// </summary>
    public interface IMesh3D : IMesher3D, ISerialHierarchicalConvertible,
        IJointedMesher3D, ISupportElementGenerator
    {
        DischargeElementGenerator DischargeElements { get; }
        void postComputefile();
    }

    /// <summary>
    /// Anything which generates support elements
    /// </summary>
    public interface ISupportElementGenerator
    {
        SupportElementGenerator SupportElements { get; }
        void detach();
        void attach();
    }

    /// <summary>
    /// General Surface and Anistropic Joint Encapsulation
    /// </summary>
    public interface IMultiYieldGeneralSurfaceStrength
    {
        List<MaterialData> ConstructJoints(RS3Project proj);
        /// <summary>
        /// Chooses whether the joints come from a dip and dip direction or from a surface.
        /// </summary>
        eAnisotropyDefinition anisotropyDefinition { get; }
        string BaseMaterialID { get; }
        List<GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints { get; }
        bool IsImplicitSSRMaterial { get; set; }
    }
    /// <summary>
    /// A special bolt element
    /// </summary>
    public interface IBoltElement : ISupportElement, IStagedElement, IElement, ISerialHierarchicalConvertible
    {
        int bID { get; }
        List<Point3D> nodes { get; }
        /// <summary>
        /// Unlike the other members this id is settable so it can be assigned when elements are
        /// numbered.
        /// </summary>
        int eID { get; set; } //internal id
        List<int> e_cxn { get; }
    }


    /// <summary>
    /// A special lining element
    /// </summary>
    public interface ILiningElement : IJointElement, IStagedElement, IElement, ISupportElement, ISerialHierarchicalConvertible
    {
        string uID_lgn { get; }
        int layer { get; }
        Vector3D normal { get; }
        List<int> nIDs { get; set; }
        IReadOnlyList<int> nIDs_unjointed { get; }
        IReadOnlyList<int> nIDs_internal { get; }
        int eID_cxn { get; }
        int eID_applied_on { get; }
        int eID_base { get; }

        bool IsComplete();
        /// <summary>
        /// Interface node triples are stored for each stage; stages without data fall back to an
        /// earlier stage through the lookup below.
        /// </summary>
        void AddInterfaceNodeStaging(IStagedProject p, IReadOnlyDictionary<Stage, IReadOnlyList<(int i, int j, int l)>> s);
        IReadOnlyList<(int i, int j, int l)> GetInterfaceNodeStaging(Stage s);
        /// <summary>
        /// The stage that data was actually taken from is returned through s_prev.
        /// </summary>
        IReadOnlyList<(int i, int j, int l)> GetPrevInterfaceNodeStaging(IStagedProject p, Stage s, out Stage s_prev);

        /// <summary>
        /// Maps node ids to node ids for a stage where the joint nodes are duplicated.
        /// </summary>
        void AddJointNodeStaging(Stage s, IDictionary<int, int> n2n);
        IDictionary<int, int> GetJointNodeStaging(Stage s);
    }

    /// <summary>
    /// A special pfp element
    /// </summary>
    public interface IPFPElement : ISupportElement, IStagedElement, IElement, ISerialHierarchicalConvertible
    {
        int pID { get; }
        List<Point3D> nodes { get; }
        List<int> e_cxn { get; }
    }

    /// <summary>
    /// Any bolt which has an adjustable diameter need to support this interface
    /// </summary>
    public interface IBoltDiameter
    {
        double Diameter { get; set; }
    }

    public interface IFiniteElementInterpolator
    {
        //used to determine if an element should be interpolated
        bool getIsElementInstalledInThisStage(int elementID);
        double getInterpolatedValue(ulong dataType, int elementID, Point3D location);
    }

    /// <summary>
    /// A spherical coordinate system map
    /// </summary>
    public interface ICoordinateFrameSource
    {
        string Name { get; }
        /// <summary>
        /// The face node lookup is keyed by a name and an index, giving lists of node lists for
        /// each face.
        /// </summary>
        DefinedCoordinates getFrameForNodeID(int meshNodeID,
            IReadOnlyDictionary<(string, int), List<List<int>>> faceIDToFaceNodeIDs, Vector3D surfaceNormal);
    }

    internal interface ISolverDataWritable
    {
        string WriteFormatedData(AnalysisSettings analysis);
    }
    /// <summary>
    /// An object which is allowed to use plastic region option
    /// </summary>
    public interface IPlasticRegion
    {
        bool IsExcept { get; }
        IReadOnlyList<string> AssociatedNodeIDs { get; }
        /// <summary>
        /// Nodes are stored by string id; the remove call reports whether the id was present.
        /// </summary>
        void AddAssociatedNodeID(string nodeID);
        bool RemoveAssociatedNodeID(string nodeID);
    }

    public interface INodesInStage
    {
        int getNodeAt(int index);
    }
    /// <summary>
    /// Base interface for delayed node visible
    /// </summary>
    public interface INodedEntity
    {
        bool ShowNodes { get; set; }
        bool Visible { get; set; }
        System.Drawing.Color EdgeColor { get; set; }
    }
    /// <summary>
    /// Discharge Section Geometry
    /// </summary>
    public interface IDischargeSectionGeometry
    {
        /// <summary>
        /// Returns the discharge section
        /// </summary>
        LORRAVIA.GeometryNode DischargeSectionNode { get; }
    }
    /// <summary>
    /// Any operation on surface/joint has this
    ///  </summary>
    public interface IDischargeSectionOperation
    {
        /// <summary>
        /// Returns the discharge property, if using a discharge section
        /// </summary>
        LORRAVIA.PropertyData WaterProperty { get; }
    }
    public interface IMaterialStiffnessWithFormulas
    {
        /// <summary>
        /// The whole array is replaced through the setter, not changed in place through this
        /// interface.
        /// </summary>
        StiffnessFormula[] Formulas { get; set; }
    }

    public interface IMaterialStiffnessWithUnloading
    {
        /// <summary>
        /// Loading and unloading stiffness are handled as separate data sets.
        /// </summary>
        StiffnessData GetLoadingData();
        StiffnessData GetUnloadingData();
    }
}
