using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// <para> EntityFinder is a helper class containing functions useful for performing a rubberband selection of Entities and pieces of Entities. </para>
    /// <para> Though its primary use is to enable rubberband selection, some of its functions could be used in the implementation of invert selection. </para>
    /// <para> Because rubberband selections are always inside a bounding box as determined by drag-select on a Viewport, the methods are grouped around processing an Entity against a bounding volume. </para>
    /// </summary>
    public class EntityFinder
    {
        /// <summary>
        /// the minimum squared distance, in pixels, that a mouse movement must cover to count as a drag
        /// </summary>
        public const double MIN_MOUSE_DRAG_DIST_SQ = 9.0;
        /// <summary>
        /// <para> Describes if the filter should return all Entities in a bounding volume </para>
        /// <para> or </para>
        /// <para> just the one that is closest to the Camera as defined by its Position and encapsulates a particular point seen on the screen. </para>
        /// </summary>
        public enum PointOfViewFilter
        {
            /// <summary> All entities within the bounding volume are included, such as is the case with some 3D modelling program selections. </summary>
            ALL_ENTITIES,
            /// <summary>
            /// <para> Only the one entity closest to the camera is included, such as is the case with most 3D modelling program selections, which are very similar to 3D scene walk-through games. </para>
            /// <para> The value of the Position property of the Camera object that is passed in the functions is important as a result. </para>
            /// </summary>
            CLOSEST_ENTITY
        };
        /// <summary>
        /// Describes if the Entity need be just crossing the bounding volume or fully contained in it.
        /// </summary>
        public enum IntersectionFilter
        {
            /// <summary> Entity need only be crossing the bounding volume. </summary>
            CROSSING_OR_CONTAINED,
            /// <summary> Entity must be fully contained in the bounding volume to be returned. </summary>
            CONTAINED
        };
        /// <summary>
        /// Describes the type of piece of an Entity (Path, Mesh, or Solid); or if that piece is a vertex, edge, or face.
        /// </summary>
        public enum FoundPieceType
        {
            /// <summary>
            /// The Entity is a Path and the piece is one of its edges. The PathEdgeIndex property is the index of the edge.
            /// </summary>
            [DescriptionWithFileLabel("Path Edge", "PATH_EDGE")]
            PATH_EDGE,
            /// <summary>
            /// The Entity is a Path and the piece is one of its vertices. The VertexIndex property is the index of the vertex.
            /// </summary>
            [DescriptionWithFileLabel("Path Vertex", "PATH_VERTEX")]
            PATH_VERTEX,
            /// <summary>
            /// The Entity is a Mesh and the piece is one of its face triangles. The TriangleIndex property is the index of the face.
            /// </summary>
            [DescriptionWithFileLabel("Mesh Triangle", "MESH_TRIANGLE")]
            MESH_TRIANGLE,
            /// <summary>
            /// The Entity is a Mesh and the piece is one of its edges. The MeshEdgeVertex0Index and MeshEdgeVertex1Index properties describe the indices of the vertices that make up the edge endpoints.
            /// </summary>
            [DescriptionWithFileLabel("Mesh Edge", "MESH_EDGE")]
            MESH_EDGE,
            /// <summary>
            /// The Entity is a Mesh and the piece is one of its vertices. The VertexIndex property is the index of the vertex.
            /// </summary>
            [DescriptionWithFileLabel("Mesh Vertex", "MESH_VERTEX")]
            MESH_VERTEX,
            /// <summary>
            /// The Entity is a Solid and the piece is one of its portion triangles. The PortionIndex property is the index of the Solid's Portion while the TriangleIndex property is the index of the face.
            /// </summary>
            [DescriptionWithFileLabel("Solid Portion Triangle", "SOLID_PORTION_TRIANGLE")]
            SOLID_PORTION_TRIANGLE,
            /// <summary>
            /// The Entity is a Solid and the piece is one of its portion edges. The PortionIndex property is the index of the Solid's Portion while the MeshEdgeVertex0Index and MeshEdgeVertex1Index properties describe the indices of the vertices that make up the edge endpoints.
            /// </summary>
            [DescriptionWithFileLabel("Solid Portion Edge", "SOLID_PORTION_EDGE")]
            SOLID_PORTION_EDGE,
            /// <summary>
            /// The Entity is a Solid and the piece is one of its portion vertices. The PortionIndex property is the index of the Solid's Portion while the VertexIndex property is the index of the vertex.
            /// </summary>
            [DescriptionWithFileLabel("Solid Portion Vertex", "SOLID_PORTION_VERTEX")]
            SOLID_PORTION_VERTEX
        }
        /// <summary>
        /// <para> Describes an Entity and a specific index of it that are being referred to. </para>
        /// <para> Can be used to indicate which portion of an Entity was found. </para>
        /// </summary>
        public class FoundPiece : IEquatable<FoundPiece>, ISerialHierarchicalConvertible
        {
            /// <summary>
            /// the type of piece of an Entity that this describes
            /// </summary>
            public FoundPieceType PieceType;
            /// <summary>
            /// the index of the Path edge that was found, if that is the type of piece this class describes
            /// </summary>
            public int PathEdgeIndex = -1;
            /// <summary>
            /// the vertex index of the first endpoint of a piece that was found, if that is the type of piece this class describes
            /// </summary>
            public int MeshEdgeVertex0Index = -1;
            /// <summary>
            /// the vertex index of the second endpoint of a piece that was found, if that is the type of piece this class describes
            /// </summary>
            public int MeshEdgeVertex1Index = -1;
            /// <summary>
            /// the index of the vertex that was found, if that is the type of piece this class describes
            /// </summary>
            public int VertexIndex = -1;
            /// <summary>
            /// the index of the triangle that was found, if that is the type of piece this class describes
            /// </summary>
            public int TriangleIndex = -1;
            /// <summary>
            /// the index of the Solid Portion that was found, if that is the type of piece this class describes
            /// </summary>
            public int PortionIndex = -1;
            /// <summary>
            /// create a Path Edge piece of an Entity being described
            /// </summary>
            /// <param name="edgeIndex">index of edge to describe</param>
            /// <returns>a new FoundPiece describing a Path Edge piece</returns>
            public static FoundPiece createPathEdge(int edgeIndex)
            {
                return new FoundPiece() { PieceType = FoundPieceType.PATH_EDGE, PathEdgeIndex = edgeIndex };
            }
            /// <summary>
            /// create a Path Vertex piece of an Entity being described
            /// </summary>
            /// <param name="vertexIndex">index of vertex to describe</param>
            /// <returns>a new FoundPiece describing a Path Vertex piece</returns>
            public static FoundPiece createPathVertex(int vertexIndex)
            {
                return new FoundPiece() { PieceType = FoundPieceType.PATH_VERTEX, VertexIndex = vertexIndex };
            }
            /// <summary>
            /// create a Mesh Triangle piece of an Entity being described
            /// </summary>
            /// <param name="triangleIndex">index of triangle (in topology) to describe</param>
            /// <returns>a new FoundPiece describing a Mesh Triangle piece</returns>
            public static FoundPiece createMeshTriangle(int triangleIndex)
            {
                return new FoundPiece() { PieceType = FoundPieceType.MESH_TRIANGLE, TriangleIndex = triangleIndex };
            }
            /// <summary>
            /// create a Mesh Edge piece of an Entity being described
            /// </summary>
            /// <param name="superEntity">the Mesh Entity upon which the edge index is based</param>
            /// <param name="triangleIndex">index of triangle (in topology) to describe</param>
            /// <param name="edgeIndex">index of edge of triangle edge to describe</param>
            /// <returns>a new FoundPiece describing a Mesh Edge piece</returns>
            public static FoundPiece createMeshEdgeFromTriangle(devDept.Eyeshot.Entities.Mesh superEntity, int triangleIndex, int edgeIndex)
            {
                FoundPiece ret = new FoundPiece() { PieceType = FoundPieceType.MESH_EDGE };
                Tuple<int, int> v = getMeshTriangleEdgeVertexIndices(superEntity, triangleIndex, edgeIndex);
                ret.MeshEdgeVertex0Index = v.Item1;
                ret.MeshEdgeVertex1Index = v.Item2;
                return ret;
            }
            /// <summary>
            /// create a Mesh Edge piece, indirectly, of an Entity being described
            /// </summary>
            /// <param name="edgeVertex0Index">the vertex index of the first endpoint of the Mesh Edge</param>
            /// <param name="edgeVertex1Index">the vertex index of the second endpoint of the Mesh Edge</param>
            /// <returns>a new FoundPiece describing a Mesh Edge piece</returns>
            public static FoundPiece createMeshEdgeFromVertices(int edgeVertex0Index, int edgeVertex1Index)
            {
                FoundPiece ret = new FoundPiece();
                ret.PieceType = FoundPieceType.MESH_EDGE;
                // The endpoint indices are stored smallest first, so the same edge reached from
                // either direction or from either neighbouring triangle compares equal and hashes
                // alike. For example, (7,3) is stored as (3,7).
                if (edgeVertex0Index < edgeVertex1Index)
                {
                    ret.MeshEdgeVertex0Index = edgeVertex0Index;
                    ret.MeshEdgeVertex1Index = edgeVertex1Index;
                }
                else
                {
                    ret.MeshEdgeVertex0Index = edgeVertex1Index;
                    ret.MeshEdgeVertex1Index = edgeVertex0Index;
                }
                return ret;
            }
            /// <summary>
            /// create a Mesh Vertex piece of an Entity being described
            /// </summary>
            /// <param name="vertexIndex">index of vertex to describe</param>
            /// <returns>a new FoundPiece describing a Mesh Vertex piece</returns>
            public static FoundPiece createMeshVertex(int vertexIndex)
            {
                return new FoundPiece() { PieceType = FoundPieceType.MESH_VERTEX, VertexIndex = vertexIndex };
            }
            /// <summary>
            /// create a Solid Portion Triangle piece of an Entity being described
            /// </summary>
            /// <param name="portionIndex">index of portion (in Portions) to describe</param>
            /// <param name="triangleIndex">index of triangle (in topology) to describe</param>
            /// <returns>a new FoundPiece describing a Solid Portion Triangle piece</returns>
            public static FoundPiece createSolidPortionTriangle(int portionIndex, int triangleIndex)
            {
                return new FoundPiece() { PieceType = FoundPieceType.SOLID_PORTION_TRIANGLE, PortionIndex = portionIndex, TriangleIndex = triangleIndex };
            }
            /// <summary>
            /// create a Solid Portion Edge piece of an Entity being described
            /// </summary>
            /// <param name="superEntity">the Solid Entity upon which the portion index and edge index are based</param>
            /// <param name="portionIndex">index of portion (in Portions) to describe</param>
            /// <param name="triangleIndex">index of triangle (in topology) to describe</param>
            /// <param name="edgeIndex">index of edge of triangle edge to describe</param>
            /// <returns>a new FoundPiece describing a Solid Portion Edge piece</returns>
            public static FoundPiece createSolidPortionEdgeFromTriangle(devDept.Eyeshot.Entities.Solid superEntity, int portionIndex, int triangleIndex, int edgeIndex)
            {
                FoundPiece ret = new FoundPiece() { PieceType = FoundPieceType.SOLID_PORTION_EDGE, PortionIndex = portionIndex };
                Tuple<int, int> v = getMeshTriangleEdgeVertexIndices(superEntity.Portions[portionIndex], triangleIndex, edgeIndex);
                ret.MeshEdgeVertex0Index = v.Item1;
                ret.MeshEdgeVertex1Index = v.Item2;
                return ret;
            }
            /// <summary>
            /// create a Solid Portion Edge piece, indirectly, of an Entity being described
            /// </summary>
            /// <param name="portionIndex">index of portion (in Portions) to describe</param>
            /// <param name="edgeVertex0Index">the vertex index of the first endpoint of the Solid Portion Edge</param>
            /// <param name="edgeVertex1Index">the vertex index of the second endpoint of the Solid Portion Edge</param>
            /// <returns>a new FoundPiece describing a Solid Portion Edge piece</returns>
            public static FoundPiece createSolidPortionEdgeFromVertices(int portionIndex, int edgeVertex0Index, int edgeVertex1Index)
            {
                // This factory keeps the endpoints in the order given, unlike
                // createMeshEdgeFromVertices. Callers must pass them smallest first to match edges
                // built from triangles.
                return new FoundPiece() { PieceType = FoundPieceType.SOLID_PORTION_EDGE, PortionIndex = portionIndex, MeshEdgeVertex0Index = edgeVertex0Index, MeshEdgeVertex1Index = edgeVertex1Index };
            }
            /// <summary>
            /// create a Solid Portion Vertex piece of an Entity being described
            /// </summary>
            /// <param name="portionIndex">index of portion (in Portions) to describe</param>
            /// <param name="triangleIndex">index of triangle (in topology) to describe</param>
            /// <param name="vertexIndex">index of the vertex (in the portion's Vertices) to describe</param>
            /// <returns>a new FoundPiece describing a Solid Portion Vertex piece</returns>
            public static FoundPiece createSolidPortionVertex(int portionIndex, int triangleIndex, int vertexIndex)
            {
                // triangleIndex is not stored. VertexIndex must be an index into the portion's
                // Vertices, because getPieceGeometry reads it that way.
                return new FoundPiece() { PieceType = FoundPieceType.SOLID_PORTION_VERTEX, PortionIndex = portionIndex, VertexIndex = vertexIndex };
            }
            /// <summary>
            /// get the piece of an Entity that this describes
            /// </summary>
            /// <param name="superEntity">the Entity that this describes</param>
            /// <returns>the piece of the Entity that this refers to</returns>
            public Entity getPieceGeometry(Entity superEntity)
            {
                Entity ret = null;
                switch (PieceType)
                {
                    case FoundPieceType.PATH_EDGE: // piece is an edge on a path
                        // Edge PathEdgeIndex joins vertices PathEdgeIndex and PathEdgeIndex+1, so
                        // the index must be at most Vertices.Length-2. EntityData keeps the index
                        // on the returned geometry.
                        ret = new LinearPath(new Point3D[] { superEntity.Vertices[PathEdgeIndex], superEntity.Vertices[PathEdgeIndex + 1] });
                        ret.EntityData = PathEdgeIndex;
                        break;
                    case FoundPieceType.PATH_VERTEX: // piece is a vertex on a path
                        ret = new Point(superEntity.Vertices[VertexIndex].X, superEntity.Vertices[VertexIndex].Y, superEntity.Vertices[VertexIndex].Z);
                        ret.EntityData = VertexIndex;
                        break;
                    case FoundPieceType.MESH_TRIANGLE: // piece is a triangle on a mesh
                        // The as casts assume superEntity has the type that PieceType names. Any
                        // other type gives null and the indexing that follows fails.
                        Mesh meshSuperEntity = superEntity as Mesh;
                        // A single triangle is rebuilt as a Solid that shares the mesh's whole
                        // vertex array, with only the chosen triangle.
                        ret = Solid.FromTriangles(meshSuperEntity.Vertices, new IndexTriangle[1]
                        {
                            new IndexTriangle(meshSuperEntity.Triangles[TriangleIndex].V1, meshSuperEntity.Triangles[TriangleIndex].V2, meshSuperEntity.Triangles[TriangleIndex].V3)
                        });
                        break;
                    case FoundPieceType.MESH_EDGE: // piece is an edge on a mesh
                        Mesh meshSuperEntity1 = superEntity as Mesh;
                        ret = new LinearPath(new Point3D[] { meshSuperEntity1.Vertices[MeshEdgeVertex0Index], meshSuperEntity1.Vertices[MeshEdgeVertex1Index] });
                        break;
                    case FoundPieceType.MESH_VERTEX: // piece is a vertex on a mesh
                        ret = new Point(superEntity.Vertices[VertexIndex].X, superEntity.Vertices[VertexIndex].Y, superEntity.Vertices[VertexIndex].Z);
                        break;
                    case FoundPieceType.SOLID_PORTION_TRIANGLE: // piece is a triangle on a portion of a solid
                        Solid.Portion psp = (superEntity as Solid).Portions[PortionIndex];
                        ret = Solid.FromTriangles(psp.Vertices, new IndexTriangle[1]
                        {
                            new IndexTriangle(psp.Triangles[TriangleIndex].V1, psp.Triangles[TriangleIndex].V2, psp.Triangles[TriangleIndex].V3)
                        });
                        break;
                    case FoundPieceType.SOLID_PORTION_EDGE: // piece is an edge on a portion of a solid
                        Solid.Portion psp1 = (superEntity as Solid).Portions[PortionIndex];
                        ret = new LinearPath(new Point3D[] { psp1.Vertices[MeshEdgeVertex0Index], psp1.Vertices[MeshEdgeVertex1Index] });
                        break;
                    case FoundPieceType.SOLID_PORTION_VERTEX: // piece is a vertex on a portion of a solid
                        Solid.Portion psp2 = (superEntity as Solid).Portions[PortionIndex];
                        ret = new Point(psp2.Vertices[VertexIndex].X, psp2.Vertices[VertexIndex].Y, psp2.Vertices[VertexIndex].Z);
                        break;
                }
                return ret;
            }
            /// <summary>
            /// get the indices of Mesh vertices that make up various equivalent FoundPieces
            /// </summary>
            /// <param name="meshSuperEntity">the Mesh entity relating to the Triangle, Edge, or Vertex this describes</param>
            /// <returns>the set of vertex indices of the Mesh that this piece refers to</returns>
            public HashSet<int> getMeshVertexIndices(Mesh meshSuperEntity)
            {
                HashSet<int> meshVs = new HashSet<int>();
                switch (PieceType)
                {
                    // Only mesh piece types add indices. For path or solid pieces, the set comes
                    // back empty.
                    case FoundPieceType.MESH_TRIANGLE:
                        meshVs.Add(meshSuperEntity.Triangles[TriangleIndex].V1);
                        meshVs.Add(meshSuperEntity.Triangles[TriangleIndex].V2);
                        meshVs.Add(meshSuperEntity.Triangles[TriangleIndex].V3);
                        break;
                    case FoundPieceType.MESH_EDGE:
                        meshVs.Add(MeshEdgeVertex0Index);
                        meshVs.Add(MeshEdgeVertex1Index);
                        break;
                    case FoundPieceType.MESH_VERTEX:
                        meshVs.Add(VertexIndex);
                        break;
                }
                return meshVs;
            }
            /// <summary>
            /// get the indices of vertices being specified in a triangle edge
            /// </summary>
            /// <param name="meshSuperEntity">the Mesh that contains the Triangle that contains the Edge this refers to</param>
            /// <param name="triangleIndex">the triangle of the Mesh that contains the edge this refers to</param>
            /// <param name="edgeIndex">the index of the edge</param>
            /// <returns>the mesh indices of the endpoints of the triangle edge</returns>
            public static Tuple<int, int> getMeshTriangleEdgeVertexIndices(devDept.Eyeshot.Entities.Mesh meshSuperEntity, int triangleIndex, int edgeIndex)
            {
                IndexTriangle tri = meshSuperEntity.Triangles[triangleIndex];
                int vertexIndex_v0 = -1;
                int vertexIndex_v1 = -1;
                // Edge 0 is V1 to V2, edge 1 is V2 to V3 and edge 2 is V3 to V1. Any other
                // edgeIndex leaves both ends at -1.
                switch (edgeIndex)
                {
                    case 0: vertexIndex_v0 = tri.V1; vertexIndex_v1 = tri.V2; break;
                    case 1: vertexIndex_v0 = tri.V2; vertexIndex_v1 = tri.V3; break;
                    case 2: vertexIndex_v0 = tri.V3; vertexIndex_v1 = tri.V1; break;
                }
                // The pair is ordered smallest first, matching createMeshEdgeFromVertices, so
                // triangles that share an edge give equal pieces.
                if (vertexIndex_v1 < vertexIndex_v0)
                {
                    int temp = vertexIndex_v0;
                    vertexIndex_v0 = vertexIndex_v1;
                    vertexIndex_v1 = temp;
                }
                return Tuple.Create<int, int>(vertexIndex_v0, vertexIndex_v1);
            }

            #region Equality
            /// <summary>
            /// determine whether an Object is equal to this FoundPiece. This uses the == C# operator.
            /// </summary>
            /// <param name="obj">an Object</param>
            /// <returns>true, if the object is equal; false, if not</returns>
            public override bool Equals(object obj)
            {
                bool ret = false;
                // Exact type equality is required, so a subclass instance is never equal to a
                // FoundPiece.
                if (obj == null || GetType() != obj.GetType())
                {
                    ret = false;
                }
                else
                {
                    ret = (this == (FoundPiece)obj);
                }
                return ret;
            }
            /// <summary>
            /// determine whether another FoundPiece is equal to this FoundPiece. This uses the == C# operator.
            /// </summary>
            /// <param name="other">a FoundPiece</param>
            /// <returns>true, if they're equal; false, if not</returns>
            public bool Equals(FoundPiece other)
            {
                return this == other;
            }

            /// <summary>
            /// get a hashcode for this instance of the FoundPiece class
            /// </summary>
            /// <returns>the integer hashcode</returns>
            public override int GetHashCode()
            {
                // make a unique hashcode for each compared field
                return PieceType.GetHashCode() + 37 * PathEdgeIndex + 43 * MeshEdgeVertex0Index + 47 * MeshEdgeVertex1Index + 17 * VertexIndex + 23 * TriangleIndex + 13 * PortionIndex;
            }
            /// <summary>
            /// overload of the equals to operator for FoundPieces, compares each field of the class to see if they're all equal
            /// </summary>
            /// <param name="p0">the first FoundPiece</param>
            /// <param name="p1">the other FoundPiece</param>
            /// <returns>true if they're equal; false, if not (if they're not equal)</returns>
            public static bool operator ==(FoundPiece p0, FoundPiece p1)
            {
                // Reference equality covers the case where both are null. Only one being null
                // gives false.
                if (ReferenceEquals(p0, p1))
                    return true;
                if (ReferenceEquals(p0, null) || ReferenceEquals(p1, null))
                    return false;
                return (p0.PieceType == p1.PieceType) && (p0.PathEdgeIndex == p1.PathEdgeIndex) &&
                    (p0.MeshEdgeVertex0Index == p1.MeshEdgeVertex0Index) && (p0.MeshEdgeVertex1Index == p1.MeshEdgeVertex1Index) &&
                    (p0.VertexIndex == p1.VertexIndex) && (p0.TriangleIndex == p1.TriangleIndex) && (p0.PortionIndex == p1.PortionIndex);
            }
            /// <summary>
            /// overload of the not equals to operator for FoundPieces, based on the result of the equals to operator
            /// </summary>
            /// <param name="p0">the first FoundPiece</param>
            /// <param name="p1">the other FoundPiece</param>
            /// <returns>true if they're not equal; false, if they are equal (if they're equal)</returns>
            public static bool operator !=(FoundPiece p0, FoundPiece p1)
            {
                return !(p0 == p1);
            }
            #endregion

            /// <summary>
            /// <para> Populates the members of this instance of the class from a SerialHierarchical XML-based element. </para>
            /// <para> Note that this method does not use all of the standard parameters. </para>
            /// </summary>
            /// <param name="shObject">The xml element from which to load the data from, often an element that was crafted by toSerialObject</param>
            /// <param name="shDoc">The SHDocument (unused)</param>
            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // Fields are read in exactly the order toSerialObject writes them, so the two
                // methods must change together.
                PieceType = shObject.ReadEnum<FoundPieceType>();
                PathEdgeIndex = shObject.ReadInt32();
                MeshEdgeVertex0Index = shObject.ReadInt32();
                MeshEdgeVertex1Index = shObject.ReadInt32();
                VertexIndex = shObject.ReadInt32();
                TriangleIndex = shObject.ReadInt32();
                PortionIndex = shObject.ReadInt32();
            }
            /// <summary>
            /// <para> Saves this class to a SerialHierarchical XML-based element that can be later given to fromSerialObject to get back the same values of this class. </para>
            /// <para> Note that this method does not use all of the parameters. </para>
            /// </summary>
            /// <param name="shObject">The XML element in which to store the member data of this class</param>
            /// <param name="shDoc">The SerialHierarchical document (unused)</param>
            /// <param name="cadProj">the project containing this instance of the class (unused)</param>
            /// <returns>The element that was passed into the method (with its data modified as a result of this method)</returns>
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, ICAD3DProject cadProj)
            {
                // All seven fields are always written, including the unused -1 values, so that
                // fromSerialObject can read a fixed layout.
                shObject.WriteEnum(PieceType);
                shObject.Write(PathEdgeIndex);
                shObject.Write(MeshEdgeVertex0Index);
                shObject.Write(MeshEdgeVertex1Index);
                shObject.Write(VertexIndex);
                shObject.Write(TriangleIndex);
                shObject.Write(PortionIndex);
                return shObject;
            }
            /// <summary>
            /// <para> Saves this class to a SerialHierarchical XML-based element that can be later given to fromSerialObject to get back the same values of this class. </para>
            /// <para> Note that this method exists for backwards compatibility and use of toSerialObject with all of its parameters is preferred. </para>
            /// </summary>
            /// <param name="shObject">The XML element in which to store the member data of this class</param>
            /// <param name="shDoc">The SerialHierarchical document (unused)</param>
            /// <returns>The element that was passed into the method (with its data modified as a result of this method)</returns>
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                return toSerialObject(shObject, shDoc, null); // calls the version of the method that has the project parameter
            }
        }
        /// <summary>
        /// a piece filter that accepts only vertex pieces (of Paths, Meshes and Solid Portions)
        /// </summary>
        /// <param name="p">the piece to test</param>
        /// <returns>true, if the piece is a vertex; false, if not</returns>
        public static bool VertexFilter(FoundPiece p)
        {
            bool ret = false;
            // Only the three vertex types pass. p must not be null.
            switch (p.PieceType)
            {
                case FoundPieceType.PATH_VERTEX:
                case FoundPieceType.MESH_VERTEX:
                case FoundPieceType.SOLID_PORTION_VERTEX:
                    ret = true;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Builds the bounding volume (a hexahedron Mesh between the camera's near and far planes) of a mouse drag rectangle, enlarged by a buffer, and the ray through the centre of the rectangle.
        /// </summary>
        /// <param name="mouseBufferBoxRadius">the number of pixels by which the drag rectangle is enlarged on each side</param>
        /// <param name="mouseFrom">the screen point where the drag started</param>
        /// <param name="mouseTo">the screen point where the drag ended</param>
        /// <param name="viewport">the Viewport on which the drag happened</param>
        /// <param name="mouseVolume">the resulting bounding volume, or null if the camera has no viewing direction</param>
        /// <param name="mouseRay">the resulting ray from the near plane to the far plane, or null if the camera has no viewing direction</param>
        public static void getMouseDragBoxVolumeAndRay(int mouseBufferBoxRadius, Point2D mouseFrom, Point2D mouseTo, devDept.Eyeshot.Viewport viewport, out Mesh mouseVolume, out devDept.Geometry.Vector3D mouseRay)
        {
            mouseVolume = null;
            mouseRay = null;
            // The drag corners are put in order first, so a drag in any direction gives min at the
            // top-left and max at the bottom-right in screen coordinates.
            Point2D dragMin = new Point2D(Math.Min(mouseFrom.X, mouseTo.X), Math.Min(mouseFrom.Y, mouseTo.Y));
            Point2D dragMax = new Point2D(Math.Max(mouseFrom.X, mouseTo.X), Math.Max(mouseFrom.Y, mouseTo.Y));
            // The buffer widens the rectangle on every side. A radius of 3 turns a drag from
            // (10,10) to (20,20) into a box from (7,7) to (23,23).
            Point2D boxMin = new Point2D(dragMin.X - mouseBufferBoxRadius, dragMin.Y - mouseBufferBoxRadius);
            Point2D boxMax = new Point2D(dragMax.X + mouseBufferBoxRadius, dragMax.Y + mouseBufferBoxRadius);
            // Normalize returns false for a zero-length vector, which means the camera location
            // and target coincide. In that case both outputs stay null.
            if (new devDept.Geometry.Vector3D(viewport.Camera.Location, viewport.Camera.Target).Normalize())
            {
                devDept.Geometry.Plane nearPlane = viewport.Camera.NearPlane;
                devDept.Geometry.Plane farPlane = viewport.Camera.FarPlane;
                Point3D[] corners = new Point3D[8];
                // The four screen corners are cast onto the near plane (indices 0 to 3) and then
                // the far plane (indices 4 to 7), in the same order. The face table below depends
                // on this order.
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMin.X, (int)boxMin.Y), nearPlane, out corners[0]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMax.X, (int)boxMin.Y), nearPlane, out corners[1]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMax.X, (int)boxMax.Y), nearPlane, out corners[2]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMin.X, (int)boxMax.Y), nearPlane, out corners[3]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMin.X, (int)boxMin.Y), farPlane, out corners[4]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMax.X, (int)boxMin.Y), farPlane, out corners[5]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMax.X, (int)boxMax.Y), farPlane, out corners[6]);
                viewport.ScreenToPlane(new System.Drawing.Point((int)boxMin.X, (int)boxMax.Y), farPlane, out corners[7]);
                // There are two triangles per side of the hexahedron, 12 in all, and their winding
                // sets the direction of each face normal. The contained-path test relies on those
                // normals to tell a touch from an exit.
                IndexTriangle[] faces =
                {
                    new IndexTriangle(0, 1, 2), new IndexTriangle(2, 3, 0), // near face
                    new IndexTriangle(4, 6, 5), new IndexTriangle(6, 4, 7), // far face
                    new IndexTriangle(1, 5, 6), new IndexTriangle(6, 2, 1),
                    new IndexTriangle(0, 7, 4), new IndexTriangle(7, 0, 3),
                    new IndexTriangle(0, 4, 1), new IndexTriangle(1, 4, 5),
                    new IndexTriangle(3, 2, 7), new IndexTriangle(7, 2, 6)
                };
                mouseVolume = new Mesh(Mesh.natureType.Plain);
                mouseVolume.Vertices = corners;
                mouseVolume.Triangles = faces;
                // Regen builds the normals and bounding box of the volume. findEntities and
                // volumeContains read BoxMin, BoxMax and Normals from it.
                mouseVolume.Regen(0.0);
                // The ray goes through the centre of the original drag, not of the buffered box.
                // The result is a vector from near to far whose length is the near-to-far depth at
                // that pixel.
                Point2D mouseCentre = 0.5 * (mouseFrom + mouseTo);
                Point3D rayStart;
                viewport.ScreenToPlane(new System.Drawing.Point((int)mouseCentre.X, (int)mouseCentre.Y), nearPlane, out rayStart);
                Point3D rayEnd;
                viewport.ScreenToPlane(new System.Drawing.Point((int)mouseCentre.X, (int)mouseCentre.Y), farPlane, out rayEnd);
                mouseRay = new devDept.Geometry.Vector3D(rayStart, rayEnd);
            }
        }
        /// <summary>
        /// <para> Includes Entities (points, paths, curves, regions, meshes and solids) that are within or, depending on the filter, crossing the bounding volume. </para>
        /// <para> Note that 'contained within' and 'inside' are equivalent terms and are used interchangably. </para>
        /// </summary>
        /// <param name="camera">the Camera from which the Viewport is viewing</param>
        /// <param name="pickBoxSize">the size of the rectangle on the screen that encapsulates the point of the PointOfViewFilter</param>
        /// <param name="rayDirection">the direction of the ray pointing from the location of the selection rectangle</param>
        /// <param name="volume">the bounding volume to search within — this is a Mesh of hexahedron shape on rubberband selection</param>
        /// <param name="entities">all the Entities that will be tested for being in the bounding volume</param>
        /// <param name="povFilter">whether to get all of the entities in the volume, or just the one closest to the Camera ('Position' property)</param>
        /// <param name="intersectionFilter">'CONTAINED' requires an Entity to be fully inside the bounding volume; 'CROSSING_OR_CONTAINED' also accepts Entities that only cross it</param>
        /// <param name="customFilter">an external function that can also refine the results of findEntities</param>
        /// <param name="hitPoint">the point in space where the closest entity that was found was hit</param>
        /// <returns>an EntityList of all the Entities that are in the bounding volume</returns>
        public static devDept.Eyeshot.EntityList findEntities(devDept.Eyeshot.Camera camera, int pickBoxSize, devDept.Geometry.Vector3D rayDirection, Mesh volume, IList<Entity> entities, PointOfViewFilter povFilter, IntersectionFilter intersectionFilter, Func<Entity, bool> customFilter, out devDept.Geometry.Point3D hitPoint)
        {
            devDept.Eyeshot.EntityList ret = null;
            // Point3D.MaxValue marks "nothing hit". It stays this way when no closest entity is
            // found or when all entities are returned.
            hitPoint = devDept.Geometry.Point3D.MaxValue;
            // Without a camera there is nothing to measure from, so the caller gets null rather
            // than an empty list.
            if (camera == null) // no camera to view from
            {
                return null;
            }
            devDept.Geometry.Point3D cameraLocation = camera.Location;
            devDept.Geometry.Vector3D cameraBearing = new devDept.Geometry.Vector3D(camera.Location, camera.Target);
            Entity closestToCameraEntity = null;
            double closestToCameraDistSq = double.MaxValue;
            devDept.Eyeshot.EntityList allEntities = null;
            // The full list is built only for ALL_ENTITIES. CLOSEST_ENTITY keeps just one
            // candidate and its distance.
            if (povFilter != PointOfViewFilter.CLOSEST_ENTITY)
            {
                allEntities = new devDept.Eyeshot.EntityList();
            }

            foreach (Entity ent in entities)
            {
                // check the bounding box, if asked for, for both volume and entity — useful because a bounding box is cheap to check against and there may be a lot of entities to check
                if (intersectionFilter == IntersectionFilter.CONTAINED)
                {
                    if (ent.BoxMin.X < volume.BoxMin.X || ent.BoxMin.Y < volume.BoxMin.Y || ent.BoxMin.Z < volume.BoxMin.Z)
                        continue;
                    if (volume.BoxMax.X < ent.BoxMax.X || volume.BoxMax.Y < ent.BoxMax.Y || volume.BoxMax.Z < ent.BoxMax.Z)
                        continue;
                }

                // check for overlapping boxes of entity and volume; get the common box between them
                devDept.Geometry.Point3D commonMin = null, commonMax = null;
                // An entity without a bounding box, or whose box misses the volume's box, gets no
                // common box and is skipped.
                if (ent.BoxMax != null && ent.BoxMin != null && devDept.Geometry.Utility.DoOverlap(ent.BoxMin, ent.BoxMax, volume.BoxMin, volume.BoxMax))
                {
                    devDept.Geometry.Utility.IntersectionBox(ent.BoxMin, ent.BoxMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                }
                if (commonMin == null || commonMax == null)
                    continue;

                // skip this entity if the rule set needs to be refined by an external callback
                if (!customFilter(ent))
                    continue;

                // the common min and max points are passed to the functions that decide whether some entity is within the mouse volume because they allow cheap box checks
                double distanceSqToEntitySoFar = double.MaxValue;
                devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                bool isContained = false;
                if (ent is devDept.Eyeshot.Entities.Point)
                {
                    devDept.Eyeshot.Entities.Point pt = ent as devDept.Eyeshot.Entities.Point;
                    isContained = volume.IsPointInside(pt.Position);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        // The distance is measured only for contained entities, so any entity that
                        // is not contained keeps double.MaxValue and can never become the closest.
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, pt, out hitPointTemp);
                    }
                }
                else if (ent is Bar)
                {
                    devDept.Eyeshot.Entities.Bar bar = (devDept.Eyeshot.Entities.Bar)ent;
                    // A Bar is tested as the straight segment between its end points.
                    LinearPath path = new LinearPath(new Point3D[] { bar.StartPoint, bar.EndPoint });
                    isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, path, out hitPointTemp);
                    }
                }
                else if (ent is devDept.Eyeshot.Entities.Line)
                {
                    devDept.Eyeshot.Entities.Line line = ent as devDept.Eyeshot.Entities.Line;
                    LinearPath path = new LinearPath(new Point3D[] { line.StartPoint, line.EndPoint });
                    isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, line, out hitPointTemp);
                    }
                }
                else if (ent is LinearPath)
                {
                    devDept.Eyeshot.Entities.LinearPath path = ent as devDept.Eyeshot.Entities.LinearPath;
                    isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, path, out hitPointTemp);
                    }
                }
                else if (ent is Arc)
                {
                    devDept.Eyeshot.Entities.Arc arc = ent as devDept.Eyeshot.Entities.Arc;
                    // The curve is sampled into 100 equal-length pieces, so the containment test
                    // works on a polyline of about 101 points, whatever the curve's size.
                    double minLengthPerSegment = arc.Length() / 100.0; // segment length heuristic - this changes dynamically
                    LinearPath path = new LinearPath(arc.GetPointsByLengthPerSegment(minLengthPerSegment));
                    isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, arc, out hitPointTemp);
                    }
                }
                else if (ent is Curve)
                {
                    devDept.Eyeshot.Entities.Curve curve = ent as devDept.Eyeshot.Entities.Curve;
                    double minLengthPerSegment = curve.Length() / 100.0; // segment length heuristic - this changes dynamically
                    LinearPath path = new LinearPath(curve.GetPointsByLengthPerSegment(minLengthPerSegment));
                    isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, curve, out hitPointTemp);
                    }
                }
                else if (ent is CompositeCurve)
                {
                    // The composite curve is tested one sub-curve at a time. Any one sub-curve
                    // qualifies it under CROSSING_OR_CONTAINED, and all of them must pass under
                    // CONTAINED.
                    devDept.Eyeshot.Entities.CompositeCurve cs = ent as devDept.Eyeshot.Entities.CompositeCurve;
                    bool flavorIsContained = false;
                    if (intersectionFilter == IntersectionFilter.CROSSING_OR_CONTAINED)
                    {
                        flavorIsContained = false;
                        for (int curveIndex = 0; curveIndex < cs.CurveList.Count; curveIndex++)
                        {
                            if (cs.CurveList[curveIndex] is LinearPath)
                            {
                                LinearPath path = cs.CurveList[curveIndex] as LinearPath;
                                if (volumeContains(volume, path, commonMin, commonMax, intersectionFilter)) // any bit must be within the mouse box to qualify
                                {
                                    flavorIsContained = true;
                                    break;
                                }
                            }
                            else if (cs.CurveList[curveIndex] is Line)
                            {
                                devDept.Eyeshot.Entities.Line line = cs.CurveList[curveIndex] as devDept.Eyeshot.Entities.Line;
                                LinearPath path = new LinearPath(new Point3D[] { line.StartPoint, line.EndPoint });
                                if (volumeContains(volume, path, commonMin, commonMax, intersectionFilter)) // any bit must be within the mouse box to qualify
                                {
                                    flavorIsContained = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Sub-curves that are neither a LinearPath nor a Line are tested
                                // with points sampled along the whole composite curve, not along
                                // that sub-curve.
                                double minLengthPerSegment = cs.Length() / 100.0; // segment length heuristic - this changes dynamically
                                LinearPath path = new LinearPath(cs.GetPointsByLengthPerSegment(minLengthPerSegment));
                                if (volumeContains(volume, path, commonMin, commonMax, intersectionFilter)) // any bit must be within the mouse box to qualify
                                {
                                    flavorIsContained = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (intersectionFilter == IntersectionFilter.CONTAINED)
                    {
                        flavorIsContained = true;
                        for (int curveIndex = 0; curveIndex < cs.CurveList.Count; curveIndex++)
                        {
                            if (cs.CurveList[curveIndex] is LinearPath)
                            {
                                LinearPath path = cs.CurveList[curveIndex] as LinearPath;
                                if (!volumeContains(volume, path, commonMin, commonMax, intersectionFilter)) // all parts must be within the mouse box to qualify
                                {
                                    flavorIsContained = false;
                                    break;
                                }
                            }
                            else if (cs.CurveList[curveIndex] is Line)
                            {
                                devDept.Eyeshot.Entities.Line line = cs.CurveList[curveIndex] as devDept.Eyeshot.Entities.Line;
                                LinearPath path = new LinearPath(new Point3D[] { line.StartPoint, line.EndPoint });
                                if (!volumeContains(volume, path, commonMin, commonMax, intersectionFilter)) // all parts must be within the mouse box to qualify
                                {
                                    flavorIsContained = false;
                                    break;
                                }
                            }
                            else
                            {
                                double minLengthPerSegment = cs.Length() / 100.0; // segment length heuristic - this changes dynamically
                                LinearPath path = new LinearPath(cs.GetPointsByLengthPerSegment(minLengthPerSegment));
                                if (!volumeContains(volume, path, commonMin, commonMax, intersectionFilter)) // all parts must be within the mouse box to qualify
                                {
                                    flavorIsContained = false;
                                    break;
                                }
                            }
                        }
                    }
                    isContained = flavorIsContained;
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, cs, out hitPointTemp);
                    }
                }
                else if (ent is Region)
                {
                    devDept.Eyeshot.Entities.Region surface = ent as devDept.Eyeshot.Entities.Region;
                    isContained = volumeContains(volume, (IFace)surface, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, surface, out hitPointTemp);
                    }
                }
                else if (ent is Mesh)
                {
                    devDept.Eyeshot.Entities.Mesh mesh = ent as devDept.Eyeshot.Entities.Mesh;
                    isContained = volumeContains(volume, (IFace)mesh, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, mesh, out hitPointTemp);
                    }
                }
                else if (ent is FemMesh)
                {
                    // FemMesh entities are not selected
                }
                else if (ent is Solid)
                {
                    devDept.Eyeshot.Entities.Solid solid = ent as devDept.Eyeshot.Entities.Solid;
                    // A Solid is converted to a Mesh so that the face overloads of volumeContains
                    // and minimumDistanceSq can be used. The conversion is done for every solid
                    // that reaches this point.
                    devDept.Eyeshot.Entities.Mesh solidAsMesh = MeshUtility.ConvertFromSolid(solid, true);
                    isContained = volumeContains(volume, (IFace)solidAsMesh, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, solidAsMesh, out hitPointTemp);
                    }
                }
                else if (ent is devDept.Eyeshot.Entities.Point)
                {
                    devDept.Eyeshot.Entities.Point pt_entity = ent as devDept.Eyeshot.Entities.Point;
                    isContained = volumeContains(volume, pt_entity, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, pt_entity, out hitPointTemp);
                    }
                }

                if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                {
                    if (isContained)
                    {
                        allEntities.Add(ent);
                    }
                }
                else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                {
                    closestToCameraDistSq = distanceSqToEntitySoFar;
                    closestToCameraEntity = ent;
                    hitPoint = hitPointTemp;
                }
            }

            if (povFilter == PointOfViewFilter.ALL_ENTITIES)
            {
                ret = allEntities;
            }
            else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY)
            {
                // CLOSEST_ENTITY always returns a list, which is empty when nothing was hit.
                ret = new devDept.Eyeshot.EntityList();
                if (closestToCameraEntity != null)
                {
                    ret.Add(closestToCameraEntity);
                }
            }
            return ret;
        }
        /// <summary>
        /// <para> Includes individual entity pieces that are in the bounding volume </para>
        /// <para> or </para>
        /// <para> just the ones that are facing the user at the desired 'point' as projected into the 'camera's' viewport </para>
        /// </summary>
        /// <param name="camera">the Camera from which the Viewport is viewing</param>
        /// <param name="pickBoxSize">the size of the rectangle on the screen that encapsulates the point of the PointOfViewFilter</param>
        /// <param name="rayDirection">the direction of the ray pointing from the location of the selection rectangle</param>
        /// <param name="volume">the bounding volume to search within — this is a Mesh of hexahedron shape on rubberband selection</param>
        /// <param name="entity">the entity that will be tested for inclusion of its pieces in the bounding volume</param>
        /// <param name="povFilter">whether to get all of the entities in the volume facing the camera or just the one entity piece closest to the Camera ('Position' property)</param>
        /// <param name="intersectionFilter">how to include Entities that are both inside the bounding volume as well as crossing the volume — 'CONTAINED', only get contained piece pieces. 'CROSSING_OR_CONTAINED', also include pieces that are not contained in the bounding volume, but intersect the volume, though including just the crossing pieces of an Entity</param>
        /// <param name="customFilter">an external function that can also refine the results of properties</param>
        /// <param name="hitPoint">the point in space where the closest entity piece that was found was hit</param>
        /// <returns>a list of all the entity pieces that match the bounding volume and point of view (camera) criteria</returns>
        public static List<FoundPiece> findPieces(devDept.Eyeshot.Camera camera, int pickBoxSize, devDept.Geometry.Vector3D rayDirection, Mesh volume, Entity entity, PointOfViewFilter povFilter, IntersectionFilter intersectionFilter, Func<FoundPiece, bool> customFilter, out devDept.Geometry.Point3D hitPoint)
        {
            List<FoundPiece> ret = new List<FoundPiece>();
            hitPoint = devDept.Geometry.Point3D.MaxValue;
            // Unlike findEntities, this has no null check, so camera must not be null.
            devDept.Geometry.Point3D cameraLocation = camera.Location;
            devDept.Geometry.Vector3D cameraBearing = new devDept.Geometry.Vector3D(camera.Location, camera.Target);
            FoundPiece closestToCameraEntity = null;
            double closestToCameraDistSq = double.MaxValue;
            List<FoundPiece> allEntities = null;
            if (povFilter != PointOfViewFilter.CLOSEST_ENTITY)
            {
                allEntities = new List<FoundPiece>();
            }

            if (entity is LinearPath)
            {
                LinearPath l = entity as LinearPath;
                // Edge i runs from vertex i to vertex i+1, so a path with n vertices has n-1
                // edges, and one with fewer than 2 vertices has none.
                for (int i = 0; i < l.Vertices.Length - 1; i++) // for all edges of the path — must have at least 2 points to find any edges
                {
                    Point3D pt0 = l.Vertices[i];
                    Point3D pt1 = l.Vertices[i + 1];
                    Point3D entity_MemberMin = new Point3D(Math.Min(pt0.X, pt1.X), Math.Min(pt0.Y, pt1.Y), Math.Min(pt0.Z, pt1.Z));
                    Point3D entity_MemberMax = new Point3D(Math.Max(pt0.X, pt1.X), Math.Max(pt0.Y, pt1.Y), Math.Max(pt0.Z, pt1.Z));
                    if (intersectionFilter == IntersectionFilter.CONTAINED)
                    {
                        if (entity_MemberMin.X < volume.BoxMin.X || entity_MemberMin.Y < volume.BoxMin.Y || entity_MemberMin.Z < volume.BoxMin.Z)
                            continue;
                        if (volume.BoxMax.X < entity_MemberMax.X || volume.BoxMax.Y < entity_MemberMax.Y || volume.BoxMax.Z < entity_MemberMax.Z)
                            continue;
                    }

                    Point3D commonMin = null, commonMax = null;
                    if (devDept.Geometry.Utility.DoOverlap(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax))
                        devDept.Geometry.Utility.IntersectionBox(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                    if (commonMin == null || commonMax == null)
                        continue;

                    // The piece is created before customFilter is called, because the filter
                    // judges the piece description, not the geometry.
                    FoundPiece eType = FoundPiece.createPathEdge(i);
                    // skip this entity if the rule set needs to be refined by an external callback
                    if (!customFilter(eType))
                        continue;
                    double distanceSqToEntitySoFar = double.MaxValue;
                    bool isContained = false;
                    devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                    LinearPath e = new LinearPath(new Point3D[] { pt0, pt1 });
                    isContained = volumeContains(volume, e, commonMin, commonMax, intersectionFilter);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, e, out hitPointTemp);
                    }

                    if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                    {
                        if (isContained)
                        {
                            allEntities.Add(eType);
                        }
                    }
                    else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                    {
                        closestToCameraDistSq = distanceSqToEntitySoFar;
                        closestToCameraEntity = eType;
                        hitPoint = hitPointTemp;
                    }
                }
                // Vertices are tested after edges, so under CLOSEST_ENTITY a vertex replaces an
                // edge only when it is strictly nearer.
                for (int i = 0; i < l.Vertices.Length; i++)
                {
                    Point3D vert = l.Vertices[i];
                    FoundPiece vType = FoundPiece.createPathVertex(i);
                    // skip this entity if the rule set needs to be refined by an external callback
                    if (!customFilter(vType))
                        continue;
                    double distanceSqToEntitySoFar = double.MaxValue;
                    bool isContained = false;
                    devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                    // A vertex is tested with IsPointInside alone, with no box test and no use of
                    // intersectionFilter.
                    isContained = volume.IsPointInside(vert);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, vert, out hitPointTemp);
                    }

                    if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                    {
                        if (isContained)
                        {
                            allEntities.Add(vType);
                        }
                    }
                    else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                    {
                        closestToCameraDistSq = distanceSqToEntitySoFar;
                        closestToCameraEntity = vType;
                        hitPoint = hitPointTemp;
                    }
                }
            }
            else if (entity is Line)
            {
                Line l = entity as Line;
                devDept.Geometry.Point3D pt0 = l.StartPoint;
                devDept.Geometry.Point3D pt1 = l.EndPoint;
                devDept.Geometry.Point3D entity_MemberMin = new devDept.Geometry.Point3D(Math.Min(pt0.X, pt1.X), Math.Min(pt0.Y, pt1.Y), Math.Min(pt0.Z, pt1.Z));
                devDept.Geometry.Point3D entity_MemberMax = new devDept.Geometry.Point3D(Math.Max(pt0.X, pt1.X), Math.Max(pt0.Y, pt1.Y), Math.Max(pt0.Z, pt1.Z));
                // A Line has one edge, so a failed CONTAINED box test skips only the edge and
                // leaves the two end-point vertices to be tested.
                bool everythingWithinMin = true;
                if (intersectionFilter == IntersectionFilter.CONTAINED)
                {
                    if (entity_MemberMin.X < volume.BoxMin.X || entity_MemberMin.Y < volume.BoxMin.Y || entity_MemberMin.Z < volume.BoxMin.Z
                        || volume.BoxMax.X < entity_MemberMax.X || volume.BoxMax.Y < entity_MemberMax.Y || volume.BoxMax.Z < entity_MemberMax.Z)
                        everythingWithinMin = false;
                }
                if (everythingWithinMin)
                {
                    devDept.Geometry.Point3D commonMin = null, commonMax = null;
                    if (devDept.Geometry.Utility.DoOverlap(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax))
                        devDept.Geometry.Utility.IntersectionBox(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                    if (commonMin != null && commonMax != null)
                    {
                        // A Line is described as a one-edge path. Edge 0 and vertices 0 and 1
                        // match what getPieceGeometry reads from the Line's Vertices.
                        FoundPiece eType = FoundPiece.createPathEdge(0);
                        // skip this entity if the rule set needs to be refined by an external callback
                        if (customFilter(eType))
                        {
                            double distanceSqToEntitySoFar = double.MaxValue;
                            bool isContained = false;
                            devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                            LinearPath e = new LinearPath(new Point3D[] { pt0, pt1 });
                            isContained = volumeContains(volume, e, commonMin, commonMax, intersectionFilter);
                            if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                            {
                                distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, e, out hitPointTemp);
                            }

                            if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                            {
                                if (isContained)
                                {
                                    allEntities.Add(eType);
                                }
                            }
                            else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                            {
                                closestToCameraDistSq = distanceSqToEntitySoFar;
                                closestToCameraEntity = eType;
                                hitPoint = hitPointTemp;
                            }
                        }
                    }
                }
                FoundPiece vType = FoundPiece.createPathVertex(0);
                // skip this entity if the rule set needs to be refined by an external callback
                if (customFilter(vType))
                {
                    double distanceSqToEntitySoFar = double.MaxValue;
                    bool isContained = false;
                    devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                    isContained = volume.IsPointInside(pt0);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, pt0, out hitPointTemp);
                    }

                    if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                    {
                        if (isContained)
                        {
                            allEntities.Add(vType);
                        }
                    }
                    else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                    {
                        closestToCameraDistSq = distanceSqToEntitySoFar;
                        closestToCameraEntity = vType;
                        hitPoint = hitPointTemp;
                    }
                }
                FoundPiece vType1 = FoundPiece.createPathVertex(1);
                // skip this entity if the rule set needs to be refined by an external callback
                if (customFilter(vType1))
                {
                    double distanceSqToEntitySoFar = double.MaxValue;
                    bool isContained = false;
                    devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                    isContained = volume.IsPointInside(pt1);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, pt1, out hitPointTemp);
                    }

                    if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                    {
                        if (isContained)
                        {
                            allEntities.Add(vType1);
                        }
                    }
                    else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                    {
                        closestToCameraDistSq = distanceSqToEntitySoFar;
                        closestToCameraEntity = vType1;
                        hitPoint = hitPointTemp;
                    }
                }
            }
            else if (entity is Mesh)
            {
                Mesh m = entity as Mesh;
                for (int i = 0; i < m.Triangles.Length; i++) // consider all mesh triangles
                {
                    IndexTriangle ta = m.Triangles[i];
                    Point3D pt0 = m.Vertices[ta.V1];
                    Point3D pt1 = m.Vertices[ta.V2];
                    Point3D pt2 = m.Vertices[ta.V3];
                    Point3D entity_MemberMin = new Point3D(Math.Min(pt0.X, Math.Min(pt1.X, pt2.X)), Math.Min(pt0.Y, Math.Min(pt1.Y, pt2.Y)), Math.Min(pt0.Z, Math.Min(pt1.Z, pt2.Z)));
                    Point3D entity_MemberMax = new Point3D(Math.Max(pt0.X, Math.Max(pt1.X, pt2.X)), Math.Max(pt0.Y, Math.Max(pt1.Y, pt2.Y)), Math.Max(pt0.Z, Math.Max(pt1.Z, pt2.Z)));
                    if (intersectionFilter == IntersectionFilter.CONTAINED)
                    {
                        if (entity_MemberMin.X < volume.BoxMin.X || entity_MemberMin.Y < volume.BoxMin.Y || entity_MemberMin.Z < volume.BoxMin.Z)
                            continue;
                        if (volume.BoxMax.X < entity_MemberMax.X || volume.BoxMax.Y < entity_MemberMax.Y || volume.BoxMax.Z < entity_MemberMax.Z)
                            continue;
                    }

                    Point3D commonMin = null, commonMax = null;
                    if (devDept.Geometry.Utility.DoOverlap(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax))
                        devDept.Geometry.Utility.IntersectionBox(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                    if (commonMin == null || commonMax == null)
                        continue;

                    FoundPiece fType = FoundPiece.createMeshTriangle(i);
                    // skip this entity if the rule set needs to be refined by an external callback
                    if (customFilter(fType))
                    {
                        double distanceSqToEntitySoFar = double.MaxValue;
                        bool isContained = false;
                        devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                        Mesh f = new Mesh(Mesh.natureType.Plain);
                        f.Vertices = new Point3D[3] { pt0, pt1, pt2 };
                        f.Triangles = new IndexTriangle[1] { new IndexTriangle(0, 1, 2) };
                        isContained = volumeContains(volume, (IFace)f, commonMin, commonMax, intersectionFilter);
                        if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                        {
                            distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, f, out hitPointTemp);
                        }

                        if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                        {
                            if (isContained)
                            {
                                allEntities.Add(fType);
                            }
                        }
                        else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                        {
                            closestToCameraDistSq = distanceSqToEntitySoFar;
                            closestToCameraEntity = fType;
                            hitPoint = hitPointTemp;
                        }
                    }
                }
                // Each triangle gives three edges, so an edge shared by two triangles can be added
                // twice under ALL_ENTITIES. FoundPiece equality treats the two entries as equal
                // because the endpoint indices are sorted.
                for (int i = 0; i < m.Triangles.Length; i++) // consider all mesh triangle edges — edges shared by two triangles get tested twice
                {
                    IndexTriangle ta = m.Triangles[i];
                    Point3D[] pts = { m.Vertices[ta.V1], m.Vertices[ta.V2], m.Vertices[ta.V3] };
                    for (int ptsIndex = 0; ptsIndex < 3; ptsIndex++)
                    {
                        Point3D pt0 = pts[ptsIndex];
                        Point3D pt1 = pts[(ptsIndex + 1) % 3];
                        Point3D entity_MemberMin = new Point3D(Math.Min(pt0.X, pt1.X), Math.Min(pt0.Y, pt1.Y), Math.Min(pt0.Z, pt1.Z));
                        Point3D entity_MemberMax = new Point3D(Math.Max(pt0.X, pt1.X), Math.Max(pt0.Y, pt1.Y), Math.Max(pt0.Z, pt1.Z));
                        if (intersectionFilter == IntersectionFilter.CONTAINED)
                        {
                            if (entity_MemberMin.X < volume.BoxMin.X || entity_MemberMin.Y < volume.BoxMin.Y || entity_MemberMin.Z < volume.BoxMin.Z)
                                continue;
                            if (volume.BoxMax.X < entity_MemberMax.X || volume.BoxMax.Y < entity_MemberMax.Y || volume.BoxMax.Z < entity_MemberMax.Z)
                                continue;
                        }

                        Point3D commonMin = null, commonMax = null;
                        if (devDept.Geometry.Utility.DoOverlap(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax))
                            devDept.Geometry.Utility.IntersectionBox(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                        if (commonMin == null || commonMax == null)
                            continue;

                        // Edge ptsIndex of triangle i runs from corner ptsIndex to corner
                        // (ptsIndex+1)%3, which matches the edge numbering in
                        // getMeshTriangleEdgeVertexIndices.
                        FoundPiece eType = FoundPiece.createMeshEdgeFromTriangle(m, i, ptsIndex);
                        // skip this entity if the rule set needs to be refined by an external callback
                        if (customFilter(eType))
                        {

                            double distanceSqToEntitySoFar = double.MaxValue;
                            bool isContained = false;
                            devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                            LinearPath path = new LinearPath(new Point3D[] { pt0, pt1 });
                            isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                            if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                            {
                                distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, path, out hitPointTemp);
                            }

                            if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                            {
                                if (isContained)
                                {
                                    allEntities.Add(eType);
                                }
                            }
                            else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                            {
                                closestToCameraDistSq = distanceSqToEntitySoFar;
                                closestToCameraEntity = eType;
                                hitPoint = hitPointTemp;
                            }
                        }
                    }
                }
                // Every mesh vertex is tested, including ones no triangle uses.
                for (int i = 0; i < m.Vertices.Length; i++)
                {
                    Point3D vert = m.Vertices[i];
                    FoundPiece vType = FoundPiece.createMeshVertex(i);
                    // skip this entity if the rule set needs to be refined by an external callback
                    if (!customFilter(vType))
                        continue;
                    double distanceSqToEntitySoFar = double.MaxValue;
                    bool isContained = false;
                    devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                    isContained = volume.IsPointInside(vert);
                    if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                    {
                        distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, vert, out hitPointTemp);
                    }

                    if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                    {
                        if (isContained)
                        {
                            allEntities.Add(vType);
                        }
                    }
                    else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                    {
                        closestToCameraDistSq = distanceSqToEntitySoFar;
                        closestToCameraEntity = vType;
                        hitPoint = hitPointTemp;
                    }
                }
            }
            else if (entity is Solid)
            {
                Solid s = entity as Solid;
                // Portions are handled in three passes (triangles, then edges, then vertices), so
                // for equal distances a triangle beats an edge and an edge beats a vertex.
                for (int p = 0; p < s.Portions.Count; p++)
                {
                    for (int i = 0; i < s.Portions[p].Triangles.Length; i++) // consider all mesh triangles
                    {
                        IndexTriangle ta = s.Portions[p].Triangles[i];
                        Point3D pt0 = s.Portions[p].Vertices[ta.V1];
                        Point3D pt1 = s.Portions[p].Vertices[ta.V2];
                        Point3D pt2 = s.Portions[p].Vertices[ta.V3];
                        Point3D entity_MemberMin = new Point3D(Math.Min(pt0.X, Math.Min(pt1.X, pt2.X)), Math.Min(pt0.Y, Math.Min(pt1.Y, pt2.Y)), Math.Min(pt0.Z, Math.Min(pt1.Z, pt2.Z)));
                        Point3D entity_MemberMax = new Point3D(Math.Max(pt0.X, Math.Max(pt1.X, pt2.X)), Math.Max(pt0.Y, Math.Max(pt1.Y, pt2.Y)), Math.Max(pt0.Z, Math.Max(pt1.Z, pt2.Z)));
                        if (intersectionFilter == IntersectionFilter.CONTAINED)
                        {
                            if (entity_MemberMin.X < volume.BoxMin.X || entity_MemberMin.Y < volume.BoxMin.Y || entity_MemberMin.Z < volume.BoxMin.Z)
                                continue;
                            if (volume.BoxMax.X < entity_MemberMax.X || volume.BoxMax.Y < entity_MemberMax.Y || volume.BoxMax.Z < entity_MemberMax.Z)
                                continue;
                        }

                        Point3D commonMin = null, commonMax = null;
                        if (devDept.Geometry.Utility.DoOverlap(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax))
                            devDept.Geometry.Utility.IntersectionBox(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                        if (commonMin == null || commonMax == null)
                            continue;

                        FoundPiece fType = FoundPiece.createSolidPortionTriangle(p, i);
                        // skip this entity if the rule set needs to be refined by an external callback
                        if (customFilter(fType))
                        {
                            double distanceSqToEntitySoFar = double.MaxValue;
                            bool isContained = false;
                            devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                            Mesh f = new Mesh(Mesh.natureType.Plain);
                            f.Vertices = new Point3D[3] { pt0, pt1, pt2 };
                            f.Triangles = new IndexTriangle[1] { new IndexTriangle(0, 1, 2) };
                            isContained = volumeContains(volume, (IFace)f, commonMin, commonMax, intersectionFilter);
                            if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                            {
                                distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, f, out hitPointTemp);
                            }

                            if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                            {
                                if (isContained)
                                {
                                    allEntities.Add(fType);
                                }
                            }
                            else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                            {
                                closestToCameraDistSq = distanceSqToEntitySoFar;
                                closestToCameraEntity = fType;
                                hitPoint = hitPointTemp;
                            }
                        }
                    }
                }
                for (int p = 0; p < s.Portions.Count; p++)
                {
                    for (int i = 0; i < s.Portions[p].Triangles.Length; i++) // consider all mesh triangle edges — edges shared by two triangles get tested twice
                    {
                        IndexTriangle ta = s.Portions[p].Triangles[i];
                        Point3D[] pts = { s.Portions[p].Vertices[ta.V1], s.Portions[p].Vertices[ta.V2], s.Portions[p].Vertices[ta.V3] };
                        for (int ptsIndex = 0; ptsIndex < 3; ptsIndex++)
                        {
                            Point3D pt0 = pts[ptsIndex];
                            Point3D pt1 = pts[(ptsIndex + 1) % 3];
                            Point3D entity_MemberMin = new Point3D(Math.Min(pt0.X, pt1.X), Math.Min(pt0.Y, pt1.Y), Math.Min(pt0.Z, pt1.Z));
                            Point3D entity_MemberMax = new Point3D(Math.Max(pt0.X, pt1.X), Math.Max(pt0.Y, pt1.Y), Math.Max(pt0.Z, pt1.Z));
                            if (intersectionFilter == IntersectionFilter.CONTAINED)
                            {
                                if (entity_MemberMin.X < volume.BoxMin.X || entity_MemberMin.Y < volume.BoxMin.Y || entity_MemberMin.Z < volume.BoxMin.Z)
                                    continue;
                                if (volume.BoxMax.X < entity_MemberMax.X || volume.BoxMax.Y < entity_MemberMax.Y || volume.BoxMax.Z < entity_MemberMax.Z)
                                    continue;
                            }

                            Point3D commonMin = null, commonMax = null;
                            if (devDept.Geometry.Utility.DoOverlap(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax))
                                devDept.Geometry.Utility.IntersectionBox(entity_MemberMin, entity_MemberMax, volume.BoxMin, volume.BoxMax, out commonMin, out commonMax);
                            if (commonMin == null || commonMax == null)
                                continue;

                            FoundPiece eType = FoundPiece.createSolidPortionEdgeFromTriangle(s, p, i, ptsIndex);
                            // skip this entity if the rule set needs to be refined by an external callback
                            if (customFilter(eType))
                            {
                                double distanceSqToEntitySoFar = double.MaxValue;
                                bool isContained = false;
                                devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                                LinearPath path = new LinearPath(new Point3D[] { pt0, pt1 });
                                isContained = volumeContains(volume, path, commonMin, commonMax, intersectionFilter);
                                if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                                {
                                    distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, path, out hitPointTemp);
                                }

                                if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                                {
                                    if (isContained)
                                    {
                                        allEntities.Add(eType);
                                    }
                                }
                                else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                                {
                                    closestToCameraDistSq = distanceSqToEntitySoFar;
                                    closestToCameraEntity = eType;
                                    hitPoint = hitPointTemp;
                                }
                            }
                        }
                    }
                }
                for (int p = 0; p < s.Portions.Count; p++)
                {
                    for (int i = 0; i < s.Portions[p].Triangles.Length; i++)
                    {
                        IndexTriangle ta = s.Portions[p].Triangles[i];
                        Point3D[] pts = { s.Portions[p].Vertices[ta.V1], s.Portions[p].Vertices[ta.V2], s.Portions[p].Vertices[ta.V3] };
                        for (int ptsIndex = 0; ptsIndex < 3; ptsIndex++)
                        {
                            Point3D pt = pts[ptsIndex];
                            // The vertex is taken from triangle corners, and the index passed to the
                            // factory is that corner's index into the portion's Vertices. A vertex
                            // shared by several triangles is tested once for each triangle.
                            FoundPiece vType = FoundPiece.createSolidPortionVertex(p, i, ptsIndex == 0 ? ta.V1 : (ptsIndex == 1 ? ta.V2 : ta.V3));
                            // skip this entity if the rule set needs to be refined by an external callback
                            if (!customFilter(vType))
                                continue;
                            double distanceSqToEntitySoFar = double.MaxValue;
                            bool isContained = false;
                            devDept.Geometry.Point3D hitPointTemp = devDept.Geometry.Point3D.MaxValue;
                            isContained = volume.IsPointInside(pt);
                            if (isContained && povFilter == PointOfViewFilter.CLOSEST_ENTITY)
                            {
                                distanceSqToEntitySoFar = minimumDistanceSq(camera, pickBoxSize, cameraLocation, rayDirection, pt, out hitPointTemp);
                            }

                            if (povFilter == PointOfViewFilter.ALL_ENTITIES)
                            {
                                if (isContained)
                                {
                                    allEntities.Add(vType);
                                }
                            }
                            else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY && distanceSqToEntitySoFar < closestToCameraDistSq)
                            {
                                closestToCameraDistSq = distanceSqToEntitySoFar;
                                closestToCameraEntity = vType;
                                hitPoint = hitPointTemp;
                            }
                        }
                    }
                }
            }
            // When the entity is not a LinearPath, Line, Mesh or Solid, nothing is tested and the
            // result is an empty list.
            if (povFilter == PointOfViewFilter.ALL_ENTITIES)
            {
                ret = allEntities;
            }
            else if (povFilter == PointOfViewFilter.CLOSEST_ENTITY)
            {
                ret = new List<FoundPiece>();
                if (closestToCameraEntity != null)
                    ret.Add(closestToCameraEntity);
            }
            return ret;
        }
        /// <summary>
        /// <para>Checks whether the mesh piece of a bounding volume contains a particular Entity's bounding box, or the bounding box just crosses it.</para>
        /// <para> 'Contained' also includes coincident edges of the Entity that overlay edges of the bounding volume. </para>
        /// </summary>
        /// <param name="volume">the mesh (presumably huge bounding volume) that must fully contain the Entity's bounding box</param>
        /// <param name="ent">the Entity that either encapsulates or is crossing the bounding volume</param>
        /// <param name="commonMin">the min point of the box common to the Entity and the bounding volume</param>
        /// <param name="commonMax">the max point of the box common to the Entity and the bounding volume</param>
        /// <param name="filter">'CONTAINED' requires the Entity to be fully inside the bounding volume; 'CROSSING_OR_CONTAINED' also accepts an Entity that only crosses it</param>
        /// <returns>whether the bounding volume contained the entity, or filters it based on if it just intersected with it and whether they want crossing entities to also be included too</returns>
        public static bool volumeContains(Mesh volume, Entity ent, Point3D commonMin, Point3D commonMax, IntersectionFilter filter)
        {
            // This dispatches on the runtime type to the matching overload. The type tests go in
            // the order LinearPath, IFace, Point, and anything else returns false.
            if (ent is LinearPath)
            {
                LinearPath path = ent as devDept.Eyeshot.Entities.LinearPath;
                return volumeContains(volume, path, commonMin, commonMax, filter);
            }
            else if (ent is IFace) // includes Mesh and Region
            {
                IFace mesh = ent as IFace;
                return volumeContains(volume, mesh, commonMin, commonMax, filter);
            }
            else if (ent is Point)
            {
                Point pt = ent as Point;
                return volumeContains(volume, pt, commonMin, commonMax, filter);
            }
            else
                return false;
        }
        /// <summary>
        /// <para>Checks whether the mesh piece of a bounding volume contains a particular LinearPath's bounding box, or the bounding box just crosses it.</para>
        /// <para>Flavor is LinearPath.</para>
        /// <para> 'Contained' also includes coincident edges of the Entity that overlay edges of the bounding volume. </para>
        /// </summary>
        /// <param name="volume">the mesh (presumably huge bounding volume) that must fully contain the Entity's bounding box</param>
        /// <param name="path">the LinearPath that either encapsulates or is crossing the bounding volume</param>
        /// <param name="commonMin">the min point of the box common to the Entity and the bounding volume</param>
        /// <param name="commonMax">the max point of the box common to the Entity and the bounding volume</param>
        /// <param name="filter">'CONTAINED' requires the Entity to be fully inside the bounding volume; 'CROSSING_OR_CONTAINED' also accepts an Entity that only crosses it</param>
        /// <returns>whether the bounding volume contained the entity, or filters it based on if it just intersected with it and whether they want crossing entities to also be included too</returns>
        public static bool volumeContains(Mesh volume, LinearPath path, Point3D commonMin, Point3D commonMax, IntersectionFilter filter)
        {
            bool ret = false;
            if (filter == IntersectionFilter.CONTAINED)
            {
                ret = true;
                // This is a cheap box test on every vertex, run before the more costly
                // point-in-mesh tests. A vertex outside the common box cannot be inside the
                // volume.
                foreach (Point3D p in path.Vertices)
                {
                    if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z
                        || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                    {
                        ret = false;
                        break;
                    }
                }
                // The point-in-mesh tests run only when every vertex passed the box test.
                if (ret)
                {
                    foreach (Point3D p in path.Vertices)
                    {
                        if (!volume.IsPointInside(p))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
                // look for a triangle edge that intersects with a segment of the path
                for (int pi = 0; ret && pi < path.Vertices.Length - 1; pi++)
                {
                    Segment3D seg = new Segment3D(path.Vertices[pi], path.Vertices[pi + 1]);
                    bool intersectsAny = false;
                    for (int i = 0; i < volume.Triangles.Length; i++)
                    {
                        IndexTriangle ta = volume.Triangles[i];
                        Point3D pointIntersection;
                        intersectsAny = seg.IntersectWith(volume.Vertices[ta.V1], volume.Vertices[ta.V2], volume.Vertices[ta.V3], out pointIntersection);
                        if (intersectsAny)
                        {
                            devDept.Geometry.Vector3D canExitVector = null;
                            // The squared tolerance is tiny, so only an intersection lying on the
                            // segment's start point counts as touching there. Any other crossing
                            // point leaves the triangle loop with intersectsAny still true.
                            if (Point3D.DistanceSquared(pointIntersection, seg.P0) < 4.930380657631324E-32) // use exitVector, the vector from outside the mesh to the edge that intersects the mesh
                            {
                                // The vector runs from the touching start point toward the far end
                                // of the segment. Its sign against the face normal says which side
                                // of that face the rest of the segment lies on.
                                canExitVector = new devDept.Geometry.Vector3D(seg.P0, seg.P1);
                            }
                            else if (Point3D.DistanceSquared(pointIntersection, seg.P1) < 4.930380657631324E-32) // use exitVector, the vector from outside the mesh to the edge that intersects the mesh
                            {
                                // When the far end is the touching point, the vector is built the
                                // other way round, so it still points from the touching end into
                                // the rest of the segment.
                                canExitVector = new devDept.Geometry.Vector3D(seg.P1, seg.P0);
                            }
                            else // the segment crosses the triangle away from its endpoints
                            {
                                // The segment crosses this face somewhere between its endpoints,
                                // so it cannot lie wholly inside the volume. Leaving with
                                // intersectsAny true marks the path as not contained.
                                break;
                            }
                            if (canExitVector.Normalize())
                            {
                                intersectsAny = false;
                                break;
                            }
                            // Normals are read per triangle index, so the volume must have normals
                            // computed, one per triangle. getMouseDragBoxVolumeAndRay does this
                            // through Regen before it returns the volume.
                            devDept.Geometry.Vector3D volumeNormal = volume.Normals[i];
                            double dotResult = devDept.Geometry.Vector3D.Dot(canExitVector, volumeNormal);
                            // A positive dot product means the segment leaves the touching point
                            // on the side the face normal points to. The touch then counts as a
                            // crossing and the path is rejected.
                            if (0.0 < dotResult)
                            {
                                break;
                            }
                            else
                            {
                                // A touch where the segment runs along or away from the face
                                // normal is not treated as a crossing, and the search moves on to
                                // the next face.
                                intersectsAny = false;
                            }
                        }
                    }
                    // One crossing segment is enough to reject the whole path under CONTAINED.
                    if (intersectsAny) // notice if any of the segments of the path are crossing any of the edges of the bounding volume
                    {
                        ret = false;
                        break;
                    }
                }
            }
            else if (filter == IntersectionFilter.CROSSING_OR_CONTAINED)
            {
                ret = false;
                // Under CROSSING_OR_CONTAINED, a single vertex inside the volume is enough.
                // Vertices outside the common box are skipped without calling IsPointInside.
                foreach (Point3D p in path.Vertices)
                {
                    if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                    {
                        continue;
                    }
                    if (volume.IsPointInside(p))
                    {
                        ret = true;
                        break;
                    }
                }
                // This runs only if no vertex was inside. It catches a path that passes through
                // the volume with both endpoints outside, for example a line drawn straight across
                // the drag box.
                for (int pi = 0; !ret && pi < path.Vertices.Length - 1; pi++)
                {
                    Segment3D seg = new Segment3D(path.Vertices[pi], path.Vertices[pi + 1]);
                    for (int i = 0; i < volume.Triangles.Length; i++)
                    {
                        IndexTriangle ta = volume.Triangles[i];
                        Point3D pointIntersection;
                        // Any hit between a segment and any face of the volume counts as crossing,
                        // with no direction check.
                        if (seg.IntersectWith(volume.Vertices[ta.V1], volume.Vertices[ta.V2], volume.Vertices[ta.V3], out pointIntersection))
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// <para>Checks whether the mesh piece of a bounding volume contains a particular Mesh's bounding box, or the bounding box just crosses it.</para>
        /// <para>Flavor is Mesh, but Region really.</para>
        /// <para> 'Contained' also includes coincident edges of the Entity that overlay edges of the bounding volume. </para>
        /// </summary>
        /// <param name="volume">the mesh (presumably huge bounding volume) that must fully contain the Entity's bounding box</param>
        /// <param name="mesh">the Triangle Surface that either encapsulates or is crossing the bounding volume</param>
        /// <param name="commonMin">the min point of the box common to the Entity and the bounding volume</param>
        /// <param name="commonMax">the max point of the box common to the Entity and the bounding volume</param>
        /// <param name="filter">'CONTAINED' requires the Entity to be fully inside the bounding volume; 'CROSSING_OR_CONTAINED' also accepts an Entity that only crosses it</param>
        /// <returns>whether the bounding volume contained the entity, or filters it based on if it just intersected with it and whether they want crossing entities to also be included too</returns>
        public static bool volumeContains(Mesh volume, IFace mesh, Point3D commonMin,
            Point3D commonMax, IntersectionFilter filter)
        {
            bool ret = false;
            if (filter == IntersectionFilter.CONTAINED)
            {
                ret = true;
                // These are box tests on every vertex of the face entity, the same cheap rejection
                // used for paths.
                foreach (Point3D p in ((Entity)mesh).Vertices)
                {
                    if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z
                        || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                    {
                        ret = false;
                        break;
                    }
                }
                // Every vertex must also lie inside the volume mesh for the face entity to stay
                // contained.
                foreach (Point3D p in ((Entity)mesh).Vertices)
                {
                    if (!volume.IsPointInside(p))
                    {
                        ret = false;
                        break;
                    }
                }
                // Only Mesh and Region give triangles here. Any other IFace leaves tris null.
                IndexTriangle[] tris = null;
                if (mesh is Mesh)
                {
                    tris = (mesh as devDept.Eyeshot.Entities.Mesh).Triangles;
                }
                else if (mesh is Region)
                {
                    tris = (mesh as devDept.Eyeshot.Entities.Region).Triangles;
                }
                // For each entity triangle, its plane is compared with every volume face, and the
                // loops stop as soon as ret is false.
                for (int ter = 0; ret && ter < tris.Length; ter++)
                {
                    IndexTriangle t1 = tris[ter];
                    Point3D[] pts1 = { ((Entity)mesh).Vertices[t1.V1], ((Entity)mesh).Vertices[t1.V2], ((Entity)mesh).Vertices[t1.V3] };

                    devDept.Geometry.Vector3D pt1AsVector = null;
                    if (mesh is Mesh)
                    {
                        // A Mesh gives one normal per triangle, indexed like Triangles. A Region
                        // gives a single plane normal for all of its triangles.
                        pt1AsVector = (mesh as devDept.Eyeshot.Entities.Mesh).Normals[ter];
                    }
                    else if (mesh is Region)
                    {
                        pt1AsVector = (mesh as devDept.Eyeshot.Entities.Region).Plane.AxisZ;
                    }
                    Plane pl1 = new Plane(pts1[0], pts1[1], pts1[2]);

                    // The entity triangle's corners are projected into its own plane's 2D
                    // coordinates, so intersection lines can be compared with its edges in 2D.
                    Point2D[] pt1AsProjected2d = { pl1.Project(pts1[0]), pl1.Project(pts1[1]), pl1.Project(pts1[2]) };
                    for (int tee = 0; ret && tee < volume.Triangles.Length; tee++)
                    {
                        IndexTriangle t0 = volume.Triangles[tee];
                        Point3D[] pts0 = { volume.Vertices[t0.V1], volume.Vertices[t0.V2], volume.Vertices[t0.V3] };
                        devDept.Geometry.Vector3D pt2AsVector = volume.Normals[tee];
                        Plane pl0 = new Plane(pts0[0], pts0[1], pts0[2]);
                        Point2D[] pt2AsProjected2d = { pl0.Project(pts0[0]), pl0.Project(pts0[1]), pl0.Project(pts0[2]) };
                        Segment3D intersectionResult;
                        // Each pair of planes is sorted into NoIntersection (parallel), Coincident
                        // (same plane) or Sloping (meeting along a line returned in
                        // intersectionResult).
                        planeIntersectionType result = Plane.Intersection(pl1, pl0, out intersectionResult);
                        if (result != planeIntersectionType.NoIntersection)
                        {
                            if (result == planeIntersectionType.Coincident)
                            {
                                // This flag starts false, so the coincident-plane rejection below
                                // is not taken as the code stands.
                                bool line0IsNonZero = false;
                                // The tolerance is double machine epsilon, about 2.22e-16. It is
                                // compared against a dot product of two normals, so only
                                // anti-parallel or perpendicular normals would pass.
                                if (line0IsNonZero && devDept.Geometry.Vector3D.Dot(pt1AsVector, pt2AsVector) <= 2.220446049250313E-16) // points of intersection go beyond planes in the same/pointing same direction
                                {
                                    ret = false;
                                    break;
                                }
                            }
                            else if (result == planeIntersectionType.Sloping)
                            {
                                // Both ends start at double.MaxValue, which marks "no endpoint
                                // found yet". The check at the next use relies on that marker in
                                // P0.X.
                                Segment2D commonEdge = new Segment2D(new Point2D(double.MaxValue, double.MaxValue), new Point2D(double.MaxValue, double.MaxValue));
                                // The line where the two planes meet is projected into the entity
                                // triangle's 2D plane, so it can be tested against the triangle's
                                // projected edges.
                                Segment2D isect = new Segment2D(pl1.Project(intersectionResult.P0), pl1.Project(intersectionResult.P1));
                                for (int ixn = 0; ixn < 3; ixn++)
                                {
                                    // Only edges of the entity triangle that lie along the
                                    // intersection line are examined further.
                                    if (Segment2D.AreCollinear(isect, new Segment2D(pt1AsProjected2d[ixn], pt1AsProjected2d[(ixn + 1) % 3])))
                                    {
                                        // The edge start is tested against the line through isect
                                        // using its slope. The division by (P1.X - P0.X) is
                                        // infinite or NaN for a vertical line in 2D. With the
                                        // tolerance this small, only an almost exact fit counts.
                                        // For example, a line through (0,0) and (2,2) passes the
                                        // point (1,1) with a residual of 0.
                                        bool contained1 = Math.Abs(isect.P0.Y + (pt1AsProjected2d[ixn].X - isect.P0.X) * (isect.P1.Y - isect.P0.Y) / (isect.P1.X - isect.P0.X) - pt1AsProjected2d[ixn].Y) < 2.220446049250313E-16;
                                        bool contained2 = Math.Abs(isect.P0.Y + (pt1AsProjected2d[(ixn + 1) % 3].X - isect.P0.X) * (isect.P1.Y - isect.P0.Y) / (isect.P1.X - isect.P0.X) - pt1AsProjected2d[(ixn + 1) % 3].Y) < 2.220446049250313E-16;
                                        if (contained1)
                                        {
                                            // With both edge ends on the line, the whole edge is
                                            // the common edge and the search stops.
                                            if (contained2) // both vertices must be found in line before a commonEdge is formed (otherwise it's either unknown or one found)
                                            {
                                                commonEdge.P0 = pt1AsProjected2d[ixn];
                                                commonEdge.P1 = pt1AsProjected2d[(ixn + 1) % 3];
                                                break;
                                            }
                                            // The first single matching vertex fills P0. A second,
                                            // different one fills P1 and ends the search.
                                            if (commonEdge.P0.X == double.MaxValue)
                                            {
                                                commonEdge.P0 = pt1AsProjected2d[ixn];
                                            }
                                            else if (commonEdge.P0 != pt1AsProjected2d[ixn])
                                            {
                                                commonEdge.P1 = pt1AsProjected2d[ixn];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (filter == IntersectionFilter.CROSSING_OR_CONTAINED)
            {
                ret = false;
                foreach (Point3D p in ((Entity)mesh).Vertices)
                {
                    if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z
                        || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                    {
                        continue;
                    }
                    if (volume.IsPointInside(p))
                    {
                        ret = true;
                        break;
                    }
                }
                // This covers a drag volume that sits inside the entity without any entity vertex
                // inside the volume, such as a small box dragged over the middle of a large closed
                // mesh. Only volume corners inside the common box are tested.
                foreach (Point3D p in volume.Vertices) // it's possible that the entire bounding volume goes within the entity
                {
                    if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z
                        || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                    {
                        continue;
                    }
                    // Each polygon mesh of the face entity is tested. The inner break leaves only
                    // this inner loop, so later volume corners are still tested after a hit, but
                    // ret stays true.
                    foreach (Mesh u in mesh.GetPolygonMeshes())
                    {
                        if (u.IsPointInside(p))
                        {
                            ret = true;
                            break;
                        }
                    }
                }
                // The diagonal of the volume's bounding box is used as the tolerance for the 2D
                // segment intersection below. For a box from (0,0,0) to (3,4,0), it is 5.
                double acc = volume.BoxMin.DistanceTo(volume.BoxMax);

                {
                    IndexTriangle[] tris = null;
                    if (mesh is Mesh)
                    {
                        tris = (mesh as devDept.Eyeshot.Entities.Mesh).Triangles;
                    }
                    else if (mesh is Region)
                    {
                        tris = (mesh as devDept.Eyeshot.Entities.Region).Triangles;
                    }
                    // If no vertex or corner test succeeded, every entity triangle is checked
                    // against every volume face for overlap. Both loops stop as soon as ret is
                    // true.
                    foreach (IndexTriangle t1 in tris) // the entity
                    {
                        if (ret)
                            break;
                        Point3D[] pts = { ((Entity)mesh).Vertices[t1.V1], ((Entity)mesh).Vertices[t1.V2], ((Entity)mesh).Vertices[t1.V3] };
                        Plane pl1 = new Plane(pts[0], pts[1], pts[2]);
                        Point2D[] pt1AsProjected2d = { pl1.Project(pts[0]), pl1.Project(pts[1]), pl1.Project(pts[2]) };
                        foreach (IndexTriangle t0 in volume.Triangles) // the bounding volume
                        {
                            if (ret)
                                break;
                            Point3D[] pts0 = { volume.Vertices[t0.V1], volume.Vertices[t0.V2], volume.Vertices[t0.V3] };
                            Plane pl0 = new Plane(pts0[0], pts0[1], pts0[2]);
                            // The volume triangle's corners are projected with the entity
                            // triangle's plane, not its own, so both triangles share one 2D frame
                            // for the coincident-plane tests.
                            Point2D[] pt2AsProjected2d = { pl1.Project(pts0[0]), pl1.Project(pts0[1]), pl1.Project(pts0[2]) };
                            Segment3D intersectionResult;
                            planeIntersectionType result = Plane.Intersection(pl1, pl0, out intersectionResult);
                            if (result != planeIntersectionType.NoIntersection)
                            {
                                if (result == planeIntersectionType.Coincident)
                                {
                                    // For coplanar triangles, overlap is found by a corner of
                                    // either triangle lying in the other, or by any pair of edges
                                    // crossing.
                                    for (int i = 0; i < 3; i++) // are any corners of the entity contained with the triangle
                                    {
                                        if (devDept.Geometry.Utility.PointInTriangle(pt1AsProjected2d[i].X, pt1AsProjected2d[i].Y, pt2AsProjected2d[0].X, pt2AsProjected2d[0].Y, pt2AsProjected2d[1].X, pt2AsProjected2d[1].Y, pt2AsProjected2d[2].X, pt2AsProjected2d[2].Y))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                    for (int i = 0; !ret && i < 3; i++) // are any corners of the triangle contained within the entity
                                    {
                                        if (devDept.Geometry.Utility.PointInTriangle(pt2AsProjected2d[i].X, pt2AsProjected2d[i].Y, pt1AsProjected2d[0].X, pt1AsProjected2d[0].Y, pt1AsProjected2d[1].X, pt1AsProjected2d[1].Y, pt1AsProjected2d[2].X, pt1AsProjected2d[2].Y))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                    for (int i = 0; !ret && i < 3; i++)
                                    {
                                        Segment2D line1 = new Segment2D(pt1AsProjected2d[i], pt1AsProjected2d[(i + 1) % 3]);
                                        for (int j = 0; !ret && j < 3; j++)
                                        {
                                            Segment2D line2 = new Segment2D(pt2AsProjected2d[j], pt2AsProjected2d[(j + 1) % 3]);
                                            Point2D pt0, pt1;
                                            // The tolerance passed here is the volume diagonal, so
                                            // on a large volume the intersection test is very
                                            // loose.
                                            if (Segment2D.Intersection(line1, line2, out pt0, out pt1, acc) != segmentIntersectionType.NoIntersection)
                                            {
                                                ret = true;
                                            }
                                        }
                                    }
                                }
                                else if (result == planeIntersectionType.Sloping)
                                {
                                    // For planes that meet along a line, the triangles overlap if
                                    // an edge of either one passes through the other.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        Point3D iPoint;
                                        Segment3D seg = new Segment3D(pts[i], pts[(i + 1) % 3]);
                                        if (seg.IntersectWith(pts0[0], pts0[1], pts0[2], out iPoint))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                    for (int i = 0; !ret && i < 3; i++)
                                    {
                                        Point3D iPoint;
                                        Segment3D seg = new Segment3D(pts0[i], pts0[(i + 1) % 3]);
                                        if (seg.IntersectWith(pts[0], pts[1], pts[2], out iPoint))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// <para>Checks whether the mesh piece of a bounding volume contains a particular Point, or the Point is just within the common box.</para>
        /// <para>Flavor is Point.</para>
        /// </summary>
        /// <param name="volume">the mesh (presumably huge bounding volume) that must fully contain the Entity's bounding box</param>
        /// <param name="pt_entity">the Point that must be contained within the mesh to be included</param>
        /// <param name="commonMin">the min point of the box common to the Entity and the bounding volume</param>
        /// <param name="commonMax">the max point of the box common to the Entity and the bounding volume</param>
        /// <param name="filter">'CONTAINED' requires the Entity to be fully inside the bounding volume; 'CROSSING_OR_CONTAINED' also accepts an Entity that only crosses it</param>
        /// <returns>whether the bounding volume contained the entity, or filters it based on if it just intersected with it and whether they want crossing entities to also be included too</returns>
        public static bool volumeContains(Mesh volume, devDept.Eyeshot.Entities.Point pt_entity, Point3D commonMin, Point3D commonMax, IntersectionFilter filter)
        {
            bool ret = false;
            if (filter == IntersectionFilter.CONTAINED)
            {
                // CONTAINED needs the point both inside the common box and inside the volume mesh.
                // Both checks run, and either one can clear ret.
                ret = true;
                Point3D p = pt_entity.Position;
                if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z
                    || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                {
                    ret = false;
                }
                if (!volume.IsPointInside(new Point3D(p.X, p.Y, p.Z)))
                {
                    ret = false;
                }
            }
            else if (filter == IntersectionFilter.CROSSING_OR_CONTAINED)
            {
                ret = false;
                Point3D p = pt_entity.Position;
                // Under CROSSING_OR_CONTAINED, a point outside the common box returns false at
                // once, without the point-in-mesh test. A point can only be contained, never
                // merely crossing.
                if (p.X < commonMin.X || p.Y < commonMin.Y || p.Z < commonMin.Z
                    || commonMax.X < p.X || commonMax.Y < p.Y || commonMax.Z < p.Z)
                {
                    return ret;
                }
                if (volume.IsPointInside(new Point3D(p.X, p.Y, p.Z)))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Find the minimum distance from the origin of the camera ray to the point that is on the camera's ray (forward) that is closest.
        /// Points behind the ray or outside of the pickBoxSize are not considered.
        /// </summary>
        /// <param name="camera">the Camera from which the Viewport is viewing</param>
        /// <param name="pickBoxSize">the size of the box in pixels to compare distance to the point closest to the ray</param>
        /// <param name="from">the origin of the ray</param>
        /// <param name="direction">the direction of the ray to test against, or to use to determine point closest to it</param>
        /// <param name="point">the Point in 3D space</param>
        /// <param name="hitPoint">the point itself, if it was hit</param>
        /// <returns>the squared distance from the ray origin to the point on the ray that is closest to the point being specified</returns>
        public static double minimumDistanceSq(devDept.Eyeshot.Camera camera, int pickBoxSize, devDept.Geometry.Point3D from,
            devDept.Geometry.Vector3D direction, devDept.Geometry.Point3D point, out devDept.Geometry.Point3D hitPoint)
        {
            double minDistanceSoFar = double.MaxValue;
            hitPoint = devDept.Geometry.Point3D.MaxValue;
            devDept.Geometry.Segment3D segment = new devDept.Geometry.Segment3D(from, from + direction);
            // Project gives the parameter along the ray of the point's foot. A negative value
            // means the point lies behind the ray origin and is ignored.
            double dist = segment.Project(point);
            if (0 <= dist)
            {
                devDept.Geometry.Point3D closest = segment.PointAt(dist);
                // The foot on the ray and the point are projected onto the camera plane, and their
                // squared separation is checked against pickBoxSize squared. For a pickBoxSize of
                // 5, the limit is 25.
                devDept.Geometry.Point3D[] closestScreenSpace = camera.ProjectToCameraPlane(new devDept.Geometry.Point3D[2] { closest, point });
                if (Point3D.DistanceSquared(closestScreenSpace[0], closestScreenSpace[1]) < pickBoxSize * pickBoxSize) // the point must lie within the pick box around the ray on the camera plane
                {
                    // The distance is measured from the ray origin to the foot on the ray, not to
                    // the point itself, so points at the same depth compare as equal.
                    double newMinDist = devDept.Geometry.Point3D.DistanceSquared(from, closest);
                    if (newMinDist < minDistanceSoFar)
                    {
                        minDistanceSoFar = newMinDist;
                        // This overload reports the point itself as the hit. The Point entity
                        // overload reports the foot on the ray instead.
                        hitPoint = point;
                    }
                }
            }
            return minDistanceSoFar;
        }
        /// <summary>
        /// Find the squared distance from the origin of the camera ray to the point of the curve that is closest to that origin.
        /// </summary>
        /// <param name="camera">the Camera from which the Viewport is viewing</param>
        /// <param name="pickBoxSize">the size of the box in pixels to compare distance to the point closest to the ray</param>
        /// <param name="from">the origin of the ray</param>
        /// <param name="direction">the direction of the ray to test against, or to use to determine point closest to it</param>
        /// <param name="curve">the Curve in 3D space</param>
        /// <param name="hitPoint">always Point3D.MaxValue for curves</param>
        /// <returns>the squared distance from the ray origin to the closest point of the curve</returns>
        public static double minimumDistanceSq(devDept.Eyeshot.Camera camera, int pickBoxSize, devDept.Geometry.Point3D from,
            devDept.Geometry.Vector3D direction, devDept.Eyeshot.Entities.ICurve curve, out devDept.Geometry.Point3D hitPoint)
        {
            hitPoint = devDept.Geometry.Point3D.MaxValue;
            double minDistanceSoFar = double.MaxValue;

            double t;
            // The nearest point on the curve to the ray origin is used. direction, camera and
            // pickBoxSize are not used, and hitPoint is always MaxValue.
            curve.ClosestPointTo(from, out t);
            devDept.Geometry.Point3D closest = curve.PointAt(t);
            return Point3D.DistanceSquared(from, closest);
        }
        /// <summary>
        /// Find the minimum distance from the origin of the camera ray to the point where the forward ray hits a triangle of the mesh.
        /// </summary>
        /// <param name="camera">the Camera from which the Viewport is viewing</param>
        /// <param name="pickBoxSize">the size of the box in pixels to compare distance to the point closest to the ray</param>
        /// <param name="from">the origin of the ray</param>
        /// <param name="direction">the direction of the ray to test against, or to use to determine point closest to it</param>
        /// <param name="mesh">the mesh in 3D space</param>
        /// <param name="hitPoint">the point where the ray hits the closest triangle</param>
        /// <returns>the squared distance from the ray origin to the closest hit on the mesh</returns>
        public static double minimumDistanceSq(devDept.Eyeshot.Camera camera, int pickBoxSize, devDept.Geometry.Point3D from,
            devDept.Geometry.Vector3D direction, devDept.Eyeshot.Entities.IFace mesh, out devDept.Geometry.Point3D hitPoint)
        {
            double minDistanceSoFar = double.MaxValue;
            devDept.Geometry.Point3D hit = devDept.Geometry.Point3D.MaxValue;
            devDept.Geometry.Point3D[] vs = ((Entity)mesh).Vertices;
            IndexTriangle[] tris = null;
            // Only Mesh and Region supply triangles here.
            if (mesh is Mesh)
            {
                tris = (mesh as devDept.Eyeshot.Entities.Mesh).Triangles;
            }
            else if (mesh is Region)
            {
                tris = (mesh as devDept.Eyeshot.Entities.Region).Triangles;
            }
            foreach (IndexTriangle t in tris)
            {
                devDept.Geometry.Point3D[] tps = { vs[t.V1], vs[t.V2], vs[t.V3] };
                devDept.Geometry.Plane plane = new Plane(tps[0], tps[1], tps[2]);
                devDept.Geometry.Point3D lpp;
                // Each triangle's plane is intersected with the infinite line through the ray. A
                // line parallel to the plane returns false and is skipped.
                if (devDept.Geometry.Utility.LinePlaneIntersection(from, from + direction, plane.Equation, out lpp)) // point that would be a collision point if the forward ray were to exit through that plane
                {
                    devDept.Geometry.Vector3D lppVector = new devDept.Geometry.Vector3D(from, lpp);
                    double mayCrossPlane = devDept.Geometry.Vector3D.Dot(direction, lppVector);
                    // A hit behind the ray origin is dropped by the sign of its dot product with
                    // the ray direction.
                    if (0.0 < mayCrossPlane) // the plane is hit in front of the ray origin
                    {
                        devDept.Geometry.Point2D[] projectedTri = { plane.Project(tps[0]), plane.Project(tps[1]), plane.Project(tps[2]) };
                        devDept.Geometry.Point2D projectedLPP = plane.Project(lpp);
                        // The hit must fall inside the triangle, which is checked in the plane's
                        // own 2D coordinates.
                        if (devDept.Geometry.Utility.PointInTriangle(projectedLPP.X, projectedLPP.Y, projectedTri[0].X, projectedTri[0].Y, projectedTri[1].X, projectedTri[1].Y, projectedTri[2].X, projectedTri[2].Y))
                        {
                            double lppDistSq = devDept.Geometry.Point3D.DistanceSquared(from, lpp);
                            if (lppDistSq < minDistanceSoFar)
                            {
                                minDistanceSoFar = lppDistSq;
                                hit = lpp;
                            }
                        }
                    }
                }
            }
            hitPoint = hit;
            return minDistanceSoFar;
        }
        /// <summary>
        /// Find the minimum distance from the origin of the camera ray to the point that is on the camera's ray (forward) that is closest.
        /// Points behind the ray or outside of the pickBoxSize are not considered.
        /// </summary>
        /// <param name="camera">the Camera from which the Viewport is viewing</param>
        /// <param name="pickBoxSize">the size of the box in pixels to compare distance to the point closest to the ray</param>
        /// <param name="from">the origin of the ray</param>
        /// <param name="direction">the direction of the ray to test against, or to use to determine point closest to it</param>
        /// <param name="pt_entity">the Eyeshot Entities.Point entity in 3D space</param>
        /// <param name="hitPoint">the point on the ray closest to the Point entity</param>
        /// <returns>the squared distance from the ray origin to the point on the ray that is closest to the point being specified</returns>
        public static double minimumDistanceSq(devDept.Eyeshot.Camera camera, int pickBoxSize, devDept.Geometry.Point3D from,
            devDept.Geometry.Vector3D direction, devDept.Eyeshot.Entities.Point pt_entity, out Point3D hitPoint)
        {
            double minDistanceSoFar = double.MaxValue;
            hitPoint = devDept.Geometry.Point3D.MaxValue;
            devDept.Geometry.Segment3D segment = new devDept.Geometry.Segment3D(from, from + direction);

            // The position is copied into a new Point3D, so the hitPoint returned never refers to
            // the entity's own Position object.
            Point3D point = new Point3D(pt_entity.Position.X, pt_entity.Position.Y, pt_entity.Position.Z);
            double dist = segment.Project(point);
            if (0 <= dist)
            {
                devDept.Geometry.Point3D closest = segment.PointAt(dist);
                devDept.Geometry.Point3D[] closestScreenSpace = camera.ProjectToCameraPlane(new devDept.Geometry.Point3D[2] { closest, point });
                if (Point3D.DistanceSquared(closestScreenSpace[0], closestScreenSpace[1]) < pickBoxSize * pickBoxSize) // the point must lie within the pick box around the ray on the camera plane
                {
                    double newMinDist = devDept.Geometry.Point3D.DistanceSquared(from, closest);
                    if (newMinDist < minDistanceSoFar)
                    {
                        minDistanceSoFar = newMinDist;
                        // For a Point entity, the hit point is the foot on the ray, not the
                        // entity's position.
                        hitPoint = closest;
                    }
                }
            }
            return minDistanceSoFar;
        }
    }
}
