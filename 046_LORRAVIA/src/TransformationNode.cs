/*
 * Builds graph operation nodes that move geometry. TransformationNode applies one matrix to each
 * parent's clean entity and creates one child per parent, keeping the parent's kind of node where
 * it can. SubEntityTransformationNode moves only the selected vertices, edges or faces of a single
 * parent's mesh. Parents are attached in the constructors, and children are created only when
 * perform runs, which first clears any earlier children. The parameter classes record the inputs
 * of translate, rotate and scale as copied points and vectors.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class TransformationNode : OperationNode
    {
        /// <summary>
        /// Registers each geometry as a parent only; children are built later in perform, once
        /// every transformation has succeeded.
        /// </summary>
        public TransformationNode(string uid, string name, IList<GeometryNode> originalGeom, Transformation transf, CAD3DGraph graph, TransformationParameters parameters = null) : base(uid, name, graph)
        {
            NodeType += "Transformation";
            FileLabel = "TransformationNode";
            Transformation = transf;
            Parameters = parameters;

            if (originalGeom != null)
            {
                foreach (var geom in originalGeom)
                {
                    // Add parent but don't add child. Child needs to be added at the end
                    addParent(geom);
                }
            }
        }

        public Transformation Transformation { get; set; }

        public TransformationParameters Parameters { get; set; }

        /// <summary>
        /// Transforms a clone, so the source entity is left as it is. A null input, or any
        /// exception thrown by TransformBy, gives null, which perform treats as failure.
        /// </summary>
        public static Entity doTransform(Entity orig, Transformation transf)
        {
            if (orig == null) return null;
            Entity transformedEntity = orig.Clone() as Entity;
            try
            {
                transformedEntity.TransformBy(transf);
            }
            catch (Exception)
            {
                transformedEntity = null;
            }
            return transformedEntity;
        }

        public override bool perform()
        {            
            var returnStatus = true;

            // Complete the entire transformation before building the child nodes
            clearChildren();
            // First pass: every parent is transformed before any child is made. If any result is
            // null, the loop stops and perform returns false with no children. Every parent must
            // be a GeometryNode for the cast to hold.
            Entity[] transformedEntities = new Entity[Parents.Count];
            for (int i = 0; i < transformedEntities.Length; i++)
            {                
                transformedEntities[i] = doTransform(((GeometryNode)Parents[i]).CleanEntity, Transformation);
                if (transformedEntities[i] == null)
                {
                    returnStatus = false;
                    break;
                }
            }
            if(returnStatus)
            {
                // Second pass: one child per parent, in the same order as Parents.
                for (int i = 0; i < transformedEntities.Length; i++)
                {
                    var parentNode = Parents[i] as GeometryNode;
                    var parentType = Parents[i].GetType();
                    var childName = NameUtility.AppendedName(null, Parents[i], "prime", "node");
                    GeometryNode newChild = null;

                    // Non-groundwater parents: study region nodes reproduce their own type,
                    // annotations become an AnnotationNode with the parent's Params, and all
                    // others become a DerivedGeometryNode.
                    if (!CAD3DGraph.IsGroundwaterRole(Parents[i].Role))
                    {
                        // If parent is study region node, the new child node will also be a study region node
                        var reg = parentNode as IStudyRegionNode;
                        if (reg != null)
                        {
                            // GetNewNode takes no entity or operation, so the child receives the
                            // transformed entity and this node as its parent through explicit
                            // calls.
                            newChild = reg.GetNewNode() as GeometryNode;
                            newChild.setCleanEntity(transformedEntities[i], false, false);
                            newChild.addParent(this);
                        }
                        else if (Parents[i].Role == CAD3DGraph.ANNOTATION_ROLE)
                        {
                            newChild = new AnnotationNode(Guid.NewGuid().ToString(), childName, null,
                                transformedEntities[i], GeomGraph, (Parents[i] as AnnotationNode).Params);
                        }
                        else
                        {
                            newChild = new DerivedGeometryNode(Guid.NewGuid().ToString(), childName, null,
                                transformedEntities[i], this, GeomGraph, true, false);
                        }
                    }
                    else
                    {
                        // Groundwater roles: water surfaces placed by location become a
                        // WaterSurfaceGeometryNode, and any other type is reproduced by
                        // reflection.
                        if(Parents[i] is WaterSurfaceByLocationNode)
                        {
                            newChild = new WaterSurfaceGeometryNode(Guid.NewGuid().ToString(), childName, null,
                                transformedEntities[i], this, GeomGraph, false);
                        }
                        else
                        {
                            // Looks for a public constructor on the parent's concrete type taking
                            // (string, string, Entity, Entity, OperationNode, CAD3DGraph, bool).
                            // It is invoked with a new id, the child name, a null entity, the
                            // transformed entity, this node, the graph and false. A type without
                            // such a constructor makes perform return false.
                            var ctor = parentType.GetConstructor(new Type[] { typeof(string),
                            typeof(string), typeof(Entity), typeof(Entity), typeof(OperationNode), typeof(CAD3DGraph), typeof(bool)});

                            if (ctor == null)
                            {
                                return false;
                            }
                            else
                            {
                                var newObj = ctor.Invoke(new object[] { Guid.NewGuid().ToString(),
                                childName, null, transformedEntities[i], this, GeomGraph, false});
                                newChild = newObj as GeometryNode;
                            }
                        }                        
                    }
                    // A false return here or above keeps the children already added for earlier
                    // parents.
                    if (newChild == null)
                    {
                        return false;
                    }                    
                    // The role is copied from the parent after construction, and ApplyProperties
                    // then passes on the parent's properties.
                    newChild.Role = Parents[i].Role;
                    newChild.ApplyProperties(Parents[i] as GeometryNode);
                    addChild(newChild);                   
                }
            }
            return returnStatus;                                               
        }        
    }

    public abstract class TransformationParameters
    {
        public TransformationParameters()
        {
        }
    }

    public class TranslateParameters : TransformationParameters
    {
        /// <summary>
        /// Copies the points into new Point3D objects so later edits to the caller's points do not
        /// carry over; a null argument gives the origin.
        /// </summary>
        public TranslateParameters(Point3D fromPoint, Point3D toPoint)
        {
            FromPoint = fromPoint == null ? Point3D.Origin : new Point3D(fromPoint.X, fromPoint.Y, fromPoint.Z);
            ToPoint = toPoint == null ? Point3D.Origin : new Point3D(toPoint.X, toPoint.Y, toPoint.Z);
        }

        /// <summary>
        /// Builds new point objects rather than sharing the other's.
        /// </summary>
        public TranslateParameters(TranslateParameters other)
        {
            FromPoint = new Point3D(other.FromPoint.X, other.FromPoint.Y, other.FromPoint.Z);
            ToPoint = new Point3D(other.ToPoint.X, other.ToPoint.Y, other.ToPoint.Z);
        }

        public Point3D FromPoint { get; set; }

        public Point3D ToPoint { get; set; }
    }

    public class RotateParameters : TransformationParameters
    {
        /// <summary>
        /// Copies the fixed point and axis into new objects; Angle is stored as given, and
        /// AngleUnit records the unit it is in.
        /// </summary>
        public RotateParameters(Point3D fixedPoint, Vector3D axisVector, double angle,
            angularUnitsType angleUnit)
        {
            FixedPoint = new Point3D(fixedPoint.X, fixedPoint.Y, fixedPoint.Z);
            AxisVector = new Vector3D(axisVector.X, axisVector.Y, axisVector.Z);
            Angle = angle;
            AngleUnit = angleUnit;
        }

        public RotateParameters(RotateParameters other)
        {
            FixedPoint = new Point3D(other.FixedPoint.X, other.FixedPoint.Y, other.FixedPoint.Z);
            AxisVector = new Vector3D(other.AxisVector.X, other.AxisVector.Y, other.AxisVector.Z);
            Angle = other.Angle;
            AngleUnit = other.AngleUnit;
        }

        public Point3D FixedPoint { get; set; }

        public Vector3D AxisVector { get; set; }

        public double Angle { get; set; }

        public angularUnitsType AngleUnit { get; set; }
    }

    public class ScaleParameters : TransformationParameters
    {
        /// <summary>
        /// Copies the fixed point and scale vector into new objects so the parameters do not share
        /// them with the caller.
        /// </summary>
        public ScaleParameters(Point3D fixedPoint, Vector3D scaleVector)
        {
            FixedPoint = new Point3D(fixedPoint.X, fixedPoint.Y, fixedPoint.Z);
            ScaleVector = new Vector3D(scaleVector.X, scaleVector.Y, scaleVector.Z);
        }

        public ScaleParameters(ScaleParameters other)
        {
            FixedPoint = new Point3D(other.FixedPoint.X, other.FixedPoint.Y, other.FixedPoint.Z);
            ScaleVector = new Vector3D(other.ScaleVector.X, other.ScaleVector.Y, other.ScaleVector.Z);
        }

        public Point3D FixedPoint { get; set; }

        public Vector3D ScaleVector { get; set; }
    }

    public class SubEntityTransformationNode : OperationNode
    {
        /// <summary>
        /// Kept in parent slot 0, which the constructor creates with growParents(1) before
        /// assigning it.
        /// </summary>
        public GeometryNode OriginalGeomNode
        {
            get => Parents[0] as GeometryNode; 
            private set => setParent(0, value); 
        }

        public Transformation Transformation { get; private set; }

        /// <summary>
        /// Selected vertices, edges or faces whose positions are moved; setPieces replaces them
        /// before a later perform.
        /// </summary>
        public IList<EntityPiece> Pieces { get; private set; }

        public SubEntityTransformationNode(string uid, string name, GeometryNode originalGeomNode,
            IList<EntityPiece> originalGeom, Transformation transf, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType += "SubEntityTransformation";
            FileLabel = "SubEntityTransformationNode";
            // The slot must exist before the OriginalGeomNode setter calls setParent(0, …).
            growParents(1);
            OriginalGeomNode = originalGeomNode;
            Pieces = originalGeom;
            Transformation = transf;
        }

        public void setPieces(IList<EntityPiece> pieces)
        {
            Pieces = pieces;
        }

        public override bool perform()
        {
            clearChildren();
            // Works on a mesh made from the parent's clean entity, so every kind of piece reduces
            // to mesh vertex positions.
            var mesh = Geometer.ConvertToMesh(OriginalGeomNode.CleanEntity, null, false, true);
            // Associate the indices of the vertices of the new mesh with their positions on the original mesh
            var newsVertsOriginalsVertsIndices =
                new List<Tuple<Point3D, List<int>, Point3D>>();
            var newChildVertices = new List<Point3D>();

            // Build newChildVertices
            foreach (var piece in Pieces)
            {
                // Vertex pieces add their point, and edge pieces add every vertex of their
                // polyline. Face pieces add the positions of the vertices on that face, skipping
                // null positions. Entity-level pieces add nothing.
                switch (piece.EntityLevel)
                {
                    case EntityLevel.VERTEX:
                        newChildVertices.Add((piece.Entity as Point).Vertices[0]);
                        break;
                    case EntityLevel.EDGE:
                        foreach (var p in (piece.Entity as LinearPath).Vertices)
                        {
                            newChildVertices.Add(p);
                        }
                        break;
                    case EntityLevel.FACE:
                        var vertsInFace = piece.Node?.Sub?.GetVerticesOnFace(piece);
                        if (vertsInFace != null)
                        {
                            foreach (var vert in vertsInFace)
                            {
                                var firstVert = (vert.Entity as Point).Position;
                                if (firstVert == null)
                                {
                                    continue;
                                }
                                newChildVertices.Add(firstVert);
                            }
                        }
                        break;
                    case EntityLevel.ENTITY:
                        break;
                    case EntityLevel.ENTITY | EntityLevel.FACE:
                        break;
                }
            }

            // Removes duplicate positions. Each tuple holds one distinct selected position, the
            // indices of the mesh vertices matching it, and a running sum of their coordinates. A
            // point within the very small squared-distance threshold of one already kept is
            // dropped, so a vertex shared by two selected edges appears once.
            foreach (var child in newChildVertices)
            {
                var isFound = false;
                foreach (var p in newsVertsOriginalsVertsIndices)
                {
                    if (Point3D.DistanceSquared(p.Item1, child) < 4.930380657631324e-32)
                    {
                        isFound = true;
                        break;
                    }
                }

                if (isFound)
                {
                    continue;
                }
                else
                {
                    newsVertsOriginalsVertsIndices.Add(
                        Tuple.Create(child, new List<int>(), (Point3D)Point3D.Origin)
                    );
                }
            }

            // Each mesh vertex joins only the first tuple it matches, within its own small
            // squared-distance threshold, so no vertex is moved twice; vertices that match nothing
            // stay where they are.
            for (var i = 0; i < mesh.Vertices.Length; i++)
            {
                var meshVert = mesh.Vertices[i];
                foreach (var tup in newsVertsOriginalsVertsIndices)
                {
                    if (Point3D.DistanceSquared(tup.Item1, meshVert) < 1.9721522630525295e-31)
                    {
                        // it's in the piece
                        tup.Item2.Add(i);
                        tup.Item3.X += meshVert.X;
                        tup.Item3.Y += meshVert.Y;
                        tup.Item3.Z += meshVert.Z;
                        break;
                    }
                }
            }

            // Dividing the sum by the match count gives the mean position. For example, a selected
            // point that matched three coincident mesh vertices moves all three to one transformed
            // location, so they stay together.
            foreach (var tup in newsVertsOriginalsVertsIndices)
            {
                // Get the centroid of the piece in the original mesh.
                tup.Item3.X /= tup.Item2.Count;
                tup.Item3.Y /= tup.Item2.Count;
                tup.Item3.Z /= tup.Item2.Count;
                var newLoc = new Point3D(tup.Item3.X, tup.Item3.Y, tup.Item3.Z);
                newLoc.TransformBy(Transformation); // Apply this node's transformation to the centroid
                foreach (var indexOfVert in tup.Item2)
                {
                    mesh.Vertices[indexOfVert].X = newLoc.X;
                    mesh.Vertices[indexOfVert].Y = newLoc.Y;
                    mesh.Vertices[indexOfVert].Z = newLoc.Z;
                }
            }
            // Weld merges vertices that now share a position. The mesh is then regenerated and its
            // bounding box refreshed, both before and after CleanTriangles rebuilds the vertex and
            // triangle arrays.
            mesh.Weld();
            mesh.RegenMode = regenType.RegenAndCompile;
            mesh.Regen(0);
            Geometer.UpdateBoundingBox(mesh);
            Utility.CleanTriangles(mesh.Triangles, mesh.Vertices, out List<IndexTriangle> tris, out List<Point3D> verts);            
            mesh.Vertices = verts.ToArray();
            mesh.Triangles = tris.ToArray();                        
            mesh.Regen(0);
            Geometer.UpdateBoundingBox(mesh);
            // The child keeps the parent's role and properties and asks for sub-entities only when
            // the parent had them; this perform has no false return.
            var childName = NameUtility.AppendedName(null, OriginalGeomNode, "prime", "node");

            var newChild = new DerivedGeometryNode(Guid.NewGuid().ToString(), childName, null,
                mesh, this, GeomGraph, OriginalGeomNode.Sub != null, false);                        
            newChild.Role = OriginalGeomNode.Role;
            newChild.ApplyProperties(OriginalGeomNode);
            addChild(newChild);                                             
            return true;                          
        }
    }
}
