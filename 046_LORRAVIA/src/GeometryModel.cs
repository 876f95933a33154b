using Deswik.Duf;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for objects exposing a single entity.
    /// </summary>
    public interface IEntityContainer
    {
        /// <summary>
        /// The single entity the object exposes.
        /// </summary>
        Entity Entity { get; }
    }

    /// <summary>
    /// Interface for GeometryModelNode. Concrete implementation
    /// of geometry exposed as an IEntityContainer and providing a shared
    /// source of entities throughout our project.
    /// </summary>
    public interface IGeometryModel : IEntityContainer
    {
        /// <summary>
        /// The entity list is read-only, and changes are announced through
        /// GeometryListChangedEvent.
        /// </summary>
        IReadOnlyList<Entity> Entities { get; }
        event NotifyCollectionChangedEventHandler GeometryListChangedEvent;
        /// <summary>
        /// Raised when the offset vector changes, carrying the value type Vector3D.
        /// </summary>
        event ValueChangedEventHandler<Vector3D> OffsetChangedEvent;
    }

    /// <summary>
    /// Interface for geometry nodes within the graph.
    /// </summary>
    public interface IGraphGeometryNode : IGeometryModel
    {
        string UID { get; }
        string Name { get; }
        string Role { get; }

        /// <summary>
        /// By default the lookup considers internal geometry. Pass false to skip it.
        /// </summary>
        List<IGraphGeometryNode> GetNextParentGeometry(bool consider_internal = true);
        List<IGraphGeometryNode> GetNextChildGeometry(bool consider_internal = true);

        SubEntityList Sub { get; }
        /// <summary>
        /// Materials are listed per stage, so each stage can have its own property.
        /// </summary>
        IReadOnlyList<KeyValuePair<Stage, PropertyData>> Materials { get; }

        /// <summary>
        /// Collection that holds this node, usable to resolve other nodes by UID.
        /// </summary>
        IGraphGeometryNodeCollection getContainingCollection();
    }

    public interface IGraphGeometryNodeCollection
    {
        IGraphGeometryNode getGraphGeometryNodeFromID(string uid);
    }

    public interface IPersistentSurface : IGraphGeometryNode
    {
        /// <summary>
        /// Builds a new surface from the mesh, with the previous surface passed in for reference.
        /// </summary>
        IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev);
    }
}
