/*
 * Declares the contract of a 3D mesher: Mesh builds the mesh, and the rest of the interface
 * exposes its nodes, elements and lookup tables between geometry IDs, which pair a uid with a
 * face, edge or vertex id, and mesh node and element IDs. Queries walk this connectivity: the
 * elements around a node, face or element, the faces and edges within an element, and the mesh
 * faces, edges or nodes lying on a boundary application node. Quality data comes as read-only
 * collections of names, ranges and measures.
 */
using System;
using System.IO;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Dallatix.RTree;
using System.Collections.ObjectModel;
namespace LORRAVIA
{
    /// <summary>
    /// Interface for MeshData, allows for exposure of mesh terms, settings, nodes, elements etc. Abstracted to allow for multi-threading support.
    /// </summary>
    public interface IMesher3D: ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Returns a bool and hands back an error message; both optional arguments default to null,
        /// so a caller can leave out the geometry arguments and the worker.
        /// </summary>
        bool Mesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null);

        /// <summary>
        /// Reads from a binary stream using a version number and an ID-to-object map, alongside the
        /// hierarchical serialization inherited from ISerialHierarchicalConvertible.
        /// </summary>
        void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap);

        MeshSettings Settings { get; }

        bool HasMidSideNodes { get; }
        bool IsGraded { get; }
        int NumCornersPerElement { get; }
        int NumCornersPerFace { get; }

        int NumNodesPerElement { get; }
        int NumFacesPerElement { get; }

        bool IsEmpty();

        int GetNumberNodes(Stage s);

        int GetNumberElements(Stage s);
        IReadOnlyList<Point3D> Nodes { get; }

        IReadOnlyList<IReadOnlyList<int>> Elements { get; }

        /// <summary>
        /// An R-tree holding integer items, so spatial lookups return element indices.
        /// </summary>
        RTree<int> ElementsQ { get; }

        /// <summary>
        /// Keyed by Point3D, so a lookup depends on Point3D's own equality and hashing.
        /// </summary>
        IReadOnlyDictionary<Point3D, int> Vertex_To_NodeIdx { get; }

        IReadOnlyDictionary<(string uid, int vid), int> VertexID_To_NodeID { get; }

        IReadOnlyDictionary<int, List<int>> NodeID_To_EdgeID { get; }

        IReadOnlyDictionary<int, string> ElementID_To_GeometryUID { get; }

        /// <summary>
        /// The keys are List&lt;int&gt; instances, so a lookup uses the dictionary's comparer,
        /// which for List&lt;int&gt; defaults to reference identity.
        /// </summary>
        IReadOnlyDictionary<List<int>, List<int>> FaceNodeIDs_To_AdjElementIDs { get; }

        IReadOnlyDictionary<(string uid, int fid), List<List<int>>> FaceID_To_FaceNodeIDs { get; }

        IReadOnlyDictionary<(string uid, int eid), List<List<int>>> EdgeID_To_EdgeNodeIDs { get; }

        IReadOnlyDictionary<List<int>, List<List<int>>> EdgeNodeIDs_To_AdjFaceNodeIDs { get; }

        IReadOnlyDictionary<string, HashSet<int>> GeometryUID_To_ElementIDs { get; }

        string GetGeometryNodeUID(int eID);

        IReadOnlyList<int> GetElement(int eID);

        IReadOnlyList<int> GetMeshElements(string uid);

        IReadOnlyList<int> GetElementsConnectedToNode(Point3D pt);

        IReadOnlyList<int> GetElementsConnectedToNode(int nodeID);

        IReadOnlyList<int> GetElementsOnBoundaryFacesConnectedToEdge(List<int> nodeIDs);

        IReadOnlyList<int> GetElementsConnectedToFace(List<int> nodeID);
        IReadOnlyList<int> GetElementsConnectedToElement(int eID);
        Point3D GetElementCentre(int eIdx);
        IEnumerable<int> GetElementCorners(int eIdx);

        IReadOnlyList<IReadOnlyList<int>> GetFacesInElement(int eIdx, int nid = -1);
        IReadOnlyList<IReadOnlyList<int>> GetEdgesInElement(int eIdx, int nid = -1);

        /// <summary>
        /// Edge queries on a face accept either a list of node lists or a single node list.
        /// </summary>
        IReadOnlyList<IReadOnlyList<int>> GetBoundingEdgesInFace(List<List<int>> face);
        IReadOnlyList<IReadOnlyList<int>> GetEdgesInFace(List<List<int>> face);
        IReadOnlyList<IReadOnlyList<int>> GetEdgesInFace(List<int> face);

        /// <summary>
        /// Takes a read-only node list and returns a mutable IList.
        /// </summary>
        IList<int> ReverseFaceNodeOrder(IReadOnlyList<int> nIDs);

        bool IsMeshNode(int nIdx);

        bool IsInsideElement(int eIdx, Point3D p);

        double EstimateEdgeLen(Entity volume);

        Mesh GetMeshEntityForFElement(int elementIndex);

        /// <summary>
        /// The GetXOn methods each take a BoundaryApplicationGeometryNode, return a bool, and hand
        /// back their results through out parameters.
        /// </summary>
        bool GetFacesOn(BoundaryApplicationGeometryNode gn, out List<List<int>> faces);

        bool GetFacesAndNormalsOn(BoundaryApplicationGeometryNode gn, out List<List<List<int>>> faces, out List<Vector3D> normals);

        /// <summary>
        /// This overload also returns sub-entity piece indices and (uid, fid) face IDs.
        /// </summary>
        bool GetFacesAndNormalsOn(BoundaryApplicationGeometryNode gn, out List<List<List<int>>> faces, out List<Vector3D> normals, out List<int> subEntityPieceIdx,
            out List<(string uid, int fid)> faceID);

        bool GetEdgesOn(BoundaryApplicationGeometryNode gn, out List<List<int>> edges);

        /// <summary>
        /// based_on_selected_faces defaults to false, both here and in GetNodesAndNormalsOn.
        /// </summary>
        bool GetEdgesAndNormalsOn(BoundaryApplicationGeometryNode gn, out List<List<List<int>>> edges, out List<Vector3D> normals, bool based_on_selected_faces = false);

        /// <summary>
        /// Unlike its neighbours, this takes a plain GeometryNode.
        /// </summary>
        bool GetNodesInVolume(GeometryNode gn, out List<int> nodes);
        bool GetNodesAndNormalsOn(BoundaryApplicationGeometryNode gn, out List<int> vertices, out List<Vector3D> normals, bool based_on_selected_faces = false);

        ReadOnlyCollection<string> QualityName { get; }

        ReadOnlyCollection<Tuple<double, double>> QualityRange { get; }
        /// <summary>
        /// Has the same type as QualityRange, pairs of doubles.
        /// </summary>
        ReadOnlyCollection<Tuple<double, double>> DefaultQualityRange { get; }

        ReadOnlyCollection<ReadOnlyCollection<double>> QualityMeasure { get; }
        /// <summary>
        /// Takes a quality index i together with a minimum and a maximum.
        /// </summary>
        IReadOnlyList<int> GetElementsByQualityMeasure(int i, double min, double max);

        double MinElementSize { get; }
    }
}
