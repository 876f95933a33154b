/*
 * Cuts a plane through a geometry graph's model and fills the inherited MeshEntity with the cut's
 * triangles. If there is no finite-element mesh, the cut is the plane's section of the
 * bounding-volume box, triangulated as one planar polygon. If that section fails, a square sized
 * from the graph extents stands in for it. If there is a mesh, each tetrahedron the plane touches
 * adds its cross-section polygon through SurfaceQueryNode.addElementIntersection, which also
 * records the element of each triangle in _triangleElementIDs. SetPlane stores a new plane and
 * then reruns one of these paths, and both paths end by raising GeometryUpdated; the static
 * getPreviewPlane builds section meshes for several transformed boxes without touching node state.
 */
namespace LORRAVIA
{
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Dallatix.RTree;
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class PlaneQueryNode : SurfaceQueryNode
    {
        /// <summary>
        /// Defines the cut; replaced by SetPlane and read through the Plane property by every
        /// intersection method.
        /// </summary>
        protected Plane _plane;
        /// <summary>
        /// Forwards a null label list to the list-taking constructor.
        /// </summary>
        public PlaneQueryNode(Plane plane, string uid, string name, CAD3DGraph graph, int resultMaterial, bool initializeLater):
            this(plane, uid, name, (List<LabelModel>)null, graph, resultMaterial, initializeLater)
        {
        }

        public PlaneQueryNode(Plane plane, string uid, string name, LabelModel label, CAD3DGraph graph, int resultMaterial, bool initializeLater) :
            this(plane, uid, name, new List<LabelModel>() { label }, graph, resultMaterial, initializeLater)
        {
        }

        public PlaneQueryNode(Plane plane, string uid, string name, List<LabelModel> labels, CAD3DGraph graph, int resultMaterial, bool initializeLater):
            base(uid, name, labels, graph, resultMaterial, false, initializeLater)
        {
            FileLabel = "PlaneQueryNode";
            _plane = plane;
        }

        public Plane Plane
        {
            get { return _plane; }
        }

        /// <summary>
        /// True runs IntersectWithMesh, which starts with the bounding-volume step anyway; false
        /// only refreshes and triangulates the box section, even when an FE mesh exists.
        /// </summary>
        public void SetPlane(Plane plane, bool intersectWithMesh)
        {
            this._plane = plane;
            if (intersectWithMesh)
            {
                IntersectWithMesh();
            }
            else
            {
                IntersectWithBoundingVolume(true);
            }
        }

        /// <summary>
        ///     Computes the intersection of the plane with the Mesh bounding volume and displays it with the mesh entity.
        /// </summary>    
        public virtual void IntersectWithBoundingVolume(bool computeTriangles)
        {
            // Clearing first means a null BoundingVolume or an empty section leaves _outline
            // empty, so the fallback square below takes over.
            this.MeshEntity.Vertices = new Point3D[] { };
            this.MeshEntity.Triangles = new IndexTriangle[] { };
            _outline.Clear();
            _triangleElementIDs.Clear();
            if (BoundingVolume != null)
            {
                ICurve[] intersectionCurves = Geometer.getMeshBox(this.BoundingVolume.BoxMin, this.BoundingVolume.BoxMax).Section(this.Plane, 2.220446049250313e-16); 
                if (intersectionCurves != null && intersectionCurves.Length > 0)
                {
                    // Chains the section curves into one ordered point loop used as the outline
                    // polygon.
                    _outline = Geometer.connectEdges(intersectionCurves);
                }
            }

            // Fewer than three points cannot bound a polygon, so a square centred on the plane
            // origin is used; a graph box diagonal of 20 gives a 20 by 20 square.
            if (_outline == null || _outline.Count < 3)
            {
                double diagonalSize = GeomGraph.BoxMin.DistanceTo(GeomGraph.BoxMax);
                _outline = getBackupOutline(Plane, diagonalSize);
            }

            // With computeTriangles false only _outline is refreshed and the entity is left empty.
            if (computeTriangles)
            {
                Mesh planarMesh = Mesh.CreatePlanar(this._outline);

                this.MeshEntity.Vertices = planarMesh.Vertices;
                this.MeshEntity.Triangles = planarMesh.Triangles;
                this.MeshEntity.Regen(0);

                GeometryUpdated?.Invoke(this, null);
            }
        }

        public static List<Point3D> getBackupOutline(Plane plane, double diagonalSize)
        {
            // Half the diagonal is the square's half-width along each plane axis, so the side
            // equals diagonalSize.
            double expansionFactor = 0.5 * diagonalSize;
           
            // the expansionFactor is zero if the mesh has one node
            if (expansionFactor < 1.490116119385e-08)
            {
                // A fixed half-width of 10, so a side of 20, when the graph extent is zero or
                // nearly so.
                expansionFactor = 10.0;
            }

            Vector3D xAxisTimes = expansionFactor * plane.AxisX;
            Vector3D yAxisTimes = expansionFactor * plane.AxisY;
          
            // Corners go (-,-), (-,+), (+,+), (+,-) in plane axes, one consistent winding around
            // the origin.
            return new List<Point3D>
            {
                plane.Origin - xAxisTimes - yAxisTimes,
                plane.Origin - xAxisTimes + yAxisTimes,
                plane.Origin + xAxisTimes + yAxisTimes,
                plane.Origin + xAxisTimes - yAxisTimes
            };
        }


        /// <summary>
        /// For each index i, the plane is moved into box i's frame by the inverse of
        /// transformations[i], sectioned against boundMin[i]/boundMax[i], and the loop is moved
        /// back with transformations[i]. A null entry means box i is already in world coordinates.
        /// boundMin and boundMax need at least transformations.Count entries.
        /// </summary>
        public static List<devDept.Eyeshot.Entities.Entity> getPreviewPlane(Point3D center, Vector3D normal, List<Point3D> boundMin, List<Point3D> boundMax, List<Transformation> transformations )
        {
            List<devDept.Eyeshot.Entities.Entity> entities = new List<devDept.Eyeshot.Entities.Entity>();

            try
            {
                for (int i = 0; i < transformations.Count; i++)
                {
                    Plane newPlane = new Plane(center, normal);
                    if (transformations[i] != null)
                    {
                        // The inverse is taken on a clone because transformations[i] itself is
                        // applied forward to the points below.
                        Transformation invertedTransformation = transformations[i].Clone() as Transformation;
                        invertedTransformation.Invert();
                        newPlane.TransformBy(invertedTransformation);
                    }
                    ICurve[] curves = Geometer.getMeshBox(boundMin[i], boundMax[i]).Section(newPlane, 2.220446049250313e-16);
                    // A box the plane misses adds no entity, so the list can be shorter than
                    // transformations.
                    if (curves != null && curves.Length > 0)
                    {
                        List<Point3D> points = Geometer.connectEdges(curves);
                        if (transformations[i] != null)
                        {
                            points.ForEach(x => x.TransformBy(transformations[i]));
                        }
                        entities.Add(devDept.Eyeshot.Entities.Mesh.CreatePlanar(points));
                    }
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
                // Any exception makes the whole result null instead of a partial list, so callers
                // must handle null.
                entities = null;
            }

            return entities;
        }


        public override void IntersectWithMesh()
        {
            // Triangulates the box section only when there is no FE mesh; otherwise it just resets
            // state before the element cut replaces the entity geometry.
            IntersectWithBoundingVolume(this.FEMesh == null);
            double tolerance = 1e-6; // tolerance value to avoid floating point errors...

            if (this.FEMesh != null)
            {
                List<int> relevantElementIndices = null;

                // Without the ElementsQ spatial index every element is tested; with it, only
                // elements the index reports as crossing the plane equation are tested.
                if (FEMesh.ElementsQ == null)
                {
                    relevantElementIndices = new List<int>();
                    for(int i = 0; i<FEMesh.Elements.Count; i++)
                    {
                        relevantElementIndices.Add(i);
                    }
                }
                else
                {
                    PlaneEquation planeEquation1 = Plane.Equation;
                    RTreePlane searchPlane = new RTreePlane(planeEquation1.X, planeEquation1.Y, planeEquation1.Z, planeEquation1.D);
                    relevantElementIndices = FEMesh.ElementsQ.Intersects(searchPlane);
                }

                List<Point3D> intersectionVertices = new List<Point3D>();
                List<IndexTriangle> intersectionTriangles = new List<IndexTriangle>();

                IReadOnlyList<Point3D> nodes = FEMesh.Nodes;
                IReadOnlyList<IReadOnlyList<int>> elements = FEMesh.Elements;

                // for each element, look at the vertices of the tetrahedron and skip it when
                // all of them lie strictly on one side of the plane; otherwise compute where the plane cuts it

                foreach (int e in relevantElementIndices)
                {
                    // Only the first four node indices of each element are read, as tetrahedron
                    // corners.
                    tetrahedron T = new tetrahedron(nodes[elements[e][0]],nodes[elements[e][1]],nodes[elements[e][2]],nodes[elements[e][3]]);

                    List<int> verticesParticipatingInIntersection = new List<int>();
                    Boolean pointOnOneSide = false;
                    Boolean pointOnOtherSide = false;
                    for(int i=0; i<4; i++)
                    {
                        double distance = Plane.DistanceTo(T.vertices()[i]);

                        // A vertex meeting both limits lies on the plane within tolerance.
                        // Distances 0.5, 0.2, -0.3, 1e-7 set both side flags and list only vertex
                        // 3 as on-plane.
                        bool minLimit = -tolerance <= distance;
                        bool maxLimit = (distance <= tolerance);

                        if (minLimit)
                        {
                            pointOnOneSide = true;
                        }
                        if (maxLimit)
                        {
                            pointOnOtherSide = true;
                        }
                        if(minLimit && maxLimit)
                        {
                            verticesParticipatingInIntersection.Add(i);
                        }

                    }

                    // If all distances exceed 1e-6, pointOnOtherSide stays false and the element
                    // is skipped.
                    if(!(pointOnOneSide && pointOnOtherSide))
                    {
                        // all the vertices of this element are entirely on one side of the plane
                        continue;
                    }

                    List<Point3D> intersectionPoints = null;
                    // With at most two vertices on the plane, the plane crosses the interior or
                    // touches an edge or corner, so the general tetrahedron cut supplies the
                    // polygon.
                    if (verticesParticipatingInIntersection.Count <= 2)
                    {
                        intersectionPoints = T.IntersectWithPlane(Plane);
                    }
                    else if (verticesParticipatingInIntersection.Count == 3)
                    {
                        // the 3 vertices form a triangle
                        intersectionPoints = new List<Point3D> { T.vertices()[verticesParticipatingInIntersection[0]], T.vertices()[verticesParticipatingInIntersection[1]], T.vertices()[verticesParticipatingInIntersection[2]] };
                    }
                    else if (verticesParticipatingInIntersection.Count == 4)
                    {
                        // must project the face onto a 2D plane to compute the convex hull

                        // convert the 4 vertices to 2d 
                        Point2D[] vertices = new Point2D[verticesParticipatingInIntersection.Count];
                        for (int i = 0; i < verticesParticipatingInIntersection.Count; i++)
                        {
                            vertices[i] = Plane.Project(T.vertices()[i]); 
                        }

                        // connect the points to create the planar intersection, computing the convex hull maintains the winding order
                        Point2D[] convexHull = null;
                        try
                        {
                            // Any of the three caught exceptions leaves an empty point list, so
                            // that element contributes nothing.
                            convexHull = UtilityEx.ConvexHull2D(vertices, true);
                        }
                        catch (OutOfMemoryException) {
                            convexHull = null;
                        }
                        catch (ArgumentOutOfRangeException) {
                            convexHull = null;
                        }
                        catch (NullReferenceException) {
                            convexHull = null;
                        }

                        // project the 2d points to 3d based on our plane
                        intersectionPoints = new List<Point3D>();
                        if (convexHull != null)
                        {
                            for(int i=0; i<convexHull.Length; i++)
                            {
                                Point3D worldPoint = Plane.PointAt(convexHull[i]);
                                intersectionPoints.Add(worldPoint);
                            }
                        }
                    }

                    if (intersectionPoints != null && intersectionPoints.Count > 0)
                    {
                        // Element IDs are passed as e+1, so they are one-based.
                        SurfaceQueryNode.addElementIntersection(e+1, intersectionPoints, intersectionVertices, intersectionTriangles, FEMesh, _triangleElementIDs);
                    }
                }
              
                // Replaces the bounding-volume geometry with the triangles gathered from all cut
                // elements.
                this.MeshEntity.Vertices = intersectionVertices.ToArray();
                this.MeshEntity.Triangles = intersectionTriangles.ToArray();
                this.MeshEntity.Regen(0);

                GeometryUpdated?.Invoke(this, null);
            }
        }
    }
}
