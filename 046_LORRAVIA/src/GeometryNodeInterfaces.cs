/*
 * Declares small capability interfaces: access to a wrapped GeometryNode, checks for modification,
 * propagation and constraints, texture application, preview-node creation, a pool of temporary
 * nodes, polyline drawing data, stacked transformations, and distributed start and end points.
 * Each interface holds only signatures, so all behaviour lives in the classes that implement them.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for objects exposing a GeometryNode.
    /// </summary>
    public interface IGeometryNode
    {
        /// <summary>
        /// IGeometryNode and IGeometryNodeWrapper declare the same property, so one public
        /// GeometryNode getter satisfies both interfaces.
        /// </summary>
        GeometryNode GeometryNode { get; }
    }

    /// <summary>
    /// Interface for objects wrapping a GeometryNode.
    /// </summary>
    public interface IGeometryNodeWrapper
    {
        GeometryNode GeometryNode { get; }
    }

    public interface ICanNodeBeModified
    {
        bool CanNodeBeModified();
    }

    public interface IPropagatable
    {
        bool CanPropagate();
    }

    public interface IFacePreservable
    {
        bool HasConstraints();
    }

    public interface IApplyTextureWhenSetAsViewedGeometry
    {
        bool ApplyTextureWhenSetAsViewedGeometry { get; }
    }

    /// <summary>
    /// Internal, unlike its neighbours, so only this assembly can implement or call it; both
    /// methods take the project, stage and texture ID, and OnApplyTextureOnNode adds an undo flag.
    /// </summary>
    internal interface INodeTextureApplicable
    {
        bool TextureApplicableOnNode(CAD3DProject project, Stage stage, string textureID);
        void OnApplyTextureOnNode(CAD3DProject project, Stage stage, string textureID, bool undo);
    }

    public interface IPreviewGeometryNodeCreatable
    {
        /// <summary>
        /// Takes the uid, name, entity, label and graph, plus optional colour, transparency and
        /// line weight overrides, each enabled by its own flag.
        /// </summary>
        PreviewGeometryNode CreatePreviewGeometryNode(string uid, string name, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater, bool useInputColour, bool useInputTransparency, double inputTransparency, bool useCustomLineWeight, double customLineWeight);
    }

    public interface INodesPoolForTemporaryGeometry
    {
        List<PrimitiveGeomNode> NodesPool { get; }
    }

    /// <summary>
    /// Interface for nodes drawn as polylines.
    /// </summary>
    public interface IPolyline
    {
        Entity DrawnPolyline { get; }
        string NodeName { get; }
        string NodeRole { get; }
        List<object> UI_Pointer { get; }
        bool PlanarPolyline { get; }
        Plane DrawingPlane { get; }

        void OnUndoRedoSync(object sender, PropertyChangedExtendedEventArgs args);
    }

    /// <summary>
    /// Interface for nodes holding a list of transformations.
    /// </summary>
    public interface IApplyTransformation
    {
        /// <summary>
        /// The list has a public setter besides AddTransformation and RemoveTransformation, so it
        /// can be replaced without going through those methods.
        /// </summary>
        List<Transformation> Transformations { get; set; }

        Transformation getTransformationMatrix();
        void AddTransformation(Transformation transf);
        void RemoveTransformation();
        void ReconstructEntities();
    }

    public interface IApplyTransformationView
    {
        void SignalTransformation();
    }

    public interface IDistributedPoints
    {
        IReadOnlyList<Point3D> StartLocations { get; set; }
    }

    /// <summary>
    /// Extends IDistributedPoints by adding end locations to the start locations.
    /// </summary>
    public interface IDistributedEdges : IDistributedPoints
    {
        IReadOnlyList<Point3D> EndLocations { get; set; }
    }
}
