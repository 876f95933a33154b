/*
 * Turns a wick drain property into point locations on a mesh and attaches one geometry leaf node
 * per applied geometry. perform builds a regular XY grid over the property's region polygon and
 * keeps the points inside it. It then drops each point vertically onto the face pieces of
 * SubEntityPieces and stores the surviving points in the property's PointLocations before creating
 * the children. The grid step comes from the spacing values or from the region's extent divided by
 * the point counts, and grid lines stay aligned with GridOrigin. Points are changed in place in
 * the list, and those that hit no triangle are discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

namespace RS3
{
    public class WickDrainOperationNode : PropertyApplicatorNode
    {
        public WickDrainOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            this.FileLabel = "WickDrainOperationNode";
            // The applied property must be a WickDrainAppProperties, because otherwise the cast
            // gives null and this line throws; the region points are copied into a new list.
            this.RegionLocations = new List<Point3D>((appliedProperty as WickDrainAppProperties).RegionPointLocations);
        }
        public List<Point3D> RegionLocations
        {
            get;
            private set;
        }

        public override bool perform()
        {
            // Existing children are cleared first, so repeated calls do not stack leaf nodes from
            // earlier runs.
            this.clearChildren();

            var appProps = this.AppliedProperty as WickDrainAppProperties;

            //Find wick drain points
            List<Point3D> intersectedGridPoints = new List<Point3D>();
            get_intersect_points_with_mesh(ref intersectedGridPoints, appProps, SubEntityPieces);
            appProps.PointLocations = intersectedGridPoints;
            //Create a node for each face that this node touches
            foreach (var appliedGeom in this.AppliedGeometry)
            {
                // Each leaf gets a fresh GUID as its uid and shares the property object whose
                // PointLocations was just replaced.
                var uid = Guid.NewGuid().ToString();
                WickDrainGeometryNode leaf = new WickDrainGeometryNode(uid, this.AppliedProperty.Name, this, appliedGeom, appProps, true);
                this.addChild(leaf);
            }
            
            base.GeomGraph.computeScaleFactors(true);
            return true;
        }


        /// <summary>
        /// Finds all the intersection points of the wick drains with the mesh
        /// </summary>
        /// <param name="intersectedPoints">The points to wick drain intersections</param>
        public static void get_intersect_points_with_mesh(ref List<Point3D> intersectedPoints, WickDrainAppProperties wickDrainAppProps, List<EntityPiece> subEntityPieces)
        {
            // The grid is computed from a new WickDrainAppProperties built from the passed one,
            // and the mesh step gets its own list of pieces. The steps must run in this order,
            // because the second only moves and removes points that the first added.
            WickDrainAppProperties props = new WickDrainAppProperties(wickDrainAppProps, null);
            var mhf = new List<EntityPiece>(subEntityPieces);

            //Find spacing points
            find_spacing_points(ref intersectedPoints, props);

            intersect_points_with_mesh(ref intersectedPoints, mhf);
        }

        /// <summary>
        /// Finds the grid points that lie inside the region
        /// </summary>
        /// <param name="intersectedPoints">The points to wick drain intersections</param>
        public static void find_spacing_points(ref List<Point3D> intersectedPoints, WickDrainAppProperties props)
        {
            Point2D minBoundaryPoint2D = new Point2D(double.MaxValue, double.MaxValue);
            Point2D maxBoundaryPoint2D = new Point2D(double.MinValue, double.MinValue);
            double minZ = double.MaxValue;
            foreach (Point3D point in props.RegionPointLocations)
            {
                //Make sure we have the smallest possible region to look at for points
                if (point.X < minBoundaryPoint2D.X) { minBoundaryPoint2D.X = point.X; }
                if (point.X > maxBoundaryPoint2D.X) { maxBoundaryPoint2D.X = point.X; }
                if (point.Y < minBoundaryPoint2D.Y) { minBoundaryPoint2D.Y = point.Y; }
                if (point.Y > maxBoundaryPoint2D.Y) { maxBoundaryPoint2D.Y = point.Y; }

                minZ = point.Z < minZ ? point.Z : minZ;
            }

            double spacingX = props.SpacingX;
            double spacingY = props.SpacingY;
            if (!props.UseSpacing)
            {
                // When counts are used, spacing is the extent divided by the count: X from 0 to 10
                // with NumPointsX = 4 gives 2.5, so a grid aligned at 0 can place up to five
                // columns (0, 2.5, 5, 7.5, 10) before the polygon test.
                spacingX = ((maxBoundaryPoint2D.X - minBoundaryPoint2D.X) / props.NumPointsX);
                spacingY = ((maxBoundaryPoint2D.Y - minBoundaryPoint2D.Y) / props.NumPointsY);
            }

            double distFromOriginX = props.GridOrigin.X - minBoundaryPoint2D.X;

            // This is the signed fractional part of the distance to GridOrigin, scaled by the
            // spacing, so the first column lands on a grid line through the origin. With min X 0,
            // origin X 7 and spacing 2, the distance gives 3.5 spacings, fraction 0.5 and offset
            // 1, so the columns are 1, 3, 5, 7. The cast truncates toward zero, so an origin at -3
            // gives offset -1, which is left of the region's box.
            double modWorldX = spacingX * (((distFromOriginX / spacingX) - (int)(distFromOriginX / spacingX)));
            double xOffsetWorld = minBoundaryPoint2D.X + modWorldX;


            double distFromOriginY = props.GridOrigin.Y - minBoundaryPoint2D.Y;

            double modWorldY = spacingY * (((distFromOriginY / spacingY) - (int)(distFromOriginY / spacingY)));
            double yOffsetWorld = minBoundaryPoint2D.Y + modWorldY;


            Point2D boundaryPointToCheck = new Point2D();
            boundaryPointToCheck.X = xOffsetWorld;
            boundaryPointToCheck.Y = yOffsetWorld;
            // Rows and columns step from the aligned start up to and including the maximum bound;
            // each point inside the polygon is kept at the region's lowest Z, the height from
            // which the downward ray starts.
            while (boundaryPointToCheck.Y <= maxBoundaryPoint2D.Y)
            {
                boundaryPointToCheck.X = xOffsetWorld;
                while (boundaryPointToCheck.X <= maxBoundaryPoint2D.X)
                {
                    if (Utility.PointInPolygon(boundaryPointToCheck, props.RegionPointLocations.ToArray()))
                    {
                        Point3D intersectedPoint = new Point3D(boundaryPointToCheck.X, boundaryPointToCheck.Y, minZ);

                        intersectedPoints.Add(intersectedPoint);
                    }

                    boundaryPointToCheck.X += spacingX;
                }

                boundaryPointToCheck.Y += spacingY;
            }
        }

        public static void intersect_points_with_mesh(ref List<Point3D> intersectedPoints, List<EntityPiece> subEntityPieces)
        {
            var rtree = new Dallatix.RTree.RTree<int>();
            var faceSubEntityPieces = new List<EntityPiece>();
            foreach (var piece in subEntityPieces)
            {
                if(piece.EntityLevel == EntityLevel.FACE)
                {
                    faceSubEntityPieces.Add(piece);
                }

            }
            Mesh combinedMesh = null;
            if(faceSubEntityPieces.Count > 0)
            {
                // Only FACE-level pieces whose entity is an IFace are converted and merged into
                // one mesh, and the tree is built from that mesh, so the indices it returns are
                // used as triangle indices into combinedMesh.
                combinedMesh = EntityOperators.MeshUtility.CombineMesh(faceSubEntityPieces.Where(face => face.Entity is IFace).Select(face => Geometer.ConvertToMesh(face.Entity)).ToList());
                rtree = RTreeUtility.BuildTree(combinedMesh);
            }


            foreach (Point3D gridPoint in intersectedPoints)
            {
                bool foundIntersectionPoint = false;

                Point3D pt = gridPoint;


                Point3D lower = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                Point3D upper = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                // The query box collapses to the grid point in X and Y and spans Z from
                // double.MinValue up to the point's Z, so it covers only the vertical line at or
                // below the point; the Min/Max against the seed values simply yield pt's
                // coordinates.
                lower.X = Math.Min(lower.X, pt.X);
                lower.Y = Math.Min(lower.Y, pt.Y);
                lower.Z = double.MinValue;
                upper.X = Math.Max(upper.X, pt.X);
                upper.Y = Math.Max(upper.Y, pt.Y);
                upper.Z = Math.Max(upper.Z, pt.Z);
                Mesh mesh = combinedMesh;
                var triIndices = rtree.Intersects(new Dallatix.RTree.Rectangle(lower.X, lower.Y, upper.X, upper.Y, lower.Z, upper.Z));
                if(triIndices.Count != 0)
                {
                    Vector3D direction = new Vector3D(0, 0, -1.0);
                    foundIntersectionPoint = get_intersect_point(gridPoint, direction, mesh, triIndices);
                }

                //If we didn't find any intersections, we'll label this special so we can get rid of it later
                if (!foundIntersectionPoint)
                {
                    // double.MaxValue marks a miss. Because the points are objects held in the
                    // list, this change and the Z set inside get_intersect_point are both seen by
                    // the removal loop below.
                    gridPoint.Z = double.MaxValue;
                }
            }

            //Remove the invalid points
            for (int i = intersectedPoints.Count - 1; i >= 0; i--)
            {
                if (intersectedPoints[i].Z == double.MaxValue) { intersectedPoints.RemoveAt(i); }
            }
        }

        /// <summary>
        /// Calculates the intersection point for a three point polygon and ray
        /// </summary>
        /// <param name="location">The point that's emitting the ray</param>
        /// <param name="gravity">The direction of the ray</param>
        /// <param name="mesh">The mesh to intersect</param>
        /// <param name="potentialIntersectedThisFaces">The triangles that could potentially be intersected</param>
        /// <returns>True if this point intersects the mesh</returns>
        public static bool get_intersect_point(Point3D location, Vector3D gravity, Mesh mesh, List<int> potentialIntersectedThisFaces)
        {
            if (location == null || location == null || gravity == null || mesh == null || potentialIntersectedThisFaces == null)
            {
                return false;
            }

            bool foundIntersectionPoint = false;           

            //Point3D copy so we don't modify the original point
            Point3D copyPoint = new Point3D();
            // The ray is cast from this copy, so changing location.Z below never moves the ray
            // origin for later triangles.
            copyPoint = (location).Clone() as Point3D;
            foreach (var intersectedTri in potentialIntersectedThisFaces)
            {
                if (intersectedTri != -1)
                {
                    IndexTriangle tri = mesh.Triangles[intersectedTri];

                    Point3D[] vertices = mesh.Vertices;
                    Point3D[] triPoints = new Point3D[3] { vertices[tri.V1], vertices[tri.V2], vertices[tri.V3] };
                    
                    Plane plane = new Plane(triPoints[0], triPoints[1], triPoints[2]);
                    //Find our intersection point
                    Point3D intersectionPoint;
                    if (Utility.LinePlaneIntersection(copyPoint, copyPoint + gravity, plane.Equation, out intersectionPoint))
                    {
                        //Cast ray down, like gravity
                        Vector3D rayDown = new Vector3D(copyPoint, intersectionPoint);
                        var rayDotGrav = Vector3D.Dot(gravity, rayDown);
                        // A non-negative dot product means the plane hit lies at or along the
                        // gravity direction from the start, which is at or below the point for (0,
                        // 0, -1); hits behind the start are skipped.
                        if (0 <= rayDotGrav)
                        {	//	Or else it's above the piece
                            List<Point3D> triPointsAndInt = triPoints.ToList();
                            triPointsAndInt.Add(intersectionPoint);
                            //Check to see if we found an intersection point within the plane
                            if (LORRAVIA.RTreeUtility.ArePointsInTriangle(triPointsAndInt, plane))
                            {
                                if (!foundIntersectionPoint)
                                {
                                    //Create a point at the closest triangle
                                    location.Z = intersectionPoint.Z;
                                }
                                else
                                {
                                    // Among several hit triangles the highest Z wins: hits at Z 2
                                    // and 5 leave location.Z at 5, the first surface a downward
                                    // ray meets.
                                    location.Z = location.Z < intersectionPoint.Z ? intersectionPoint.Z : location.Z;
                                }
                                foundIntersectionPoint = true;
                            }
                        }
                    }
                }
            }

            return foundIntersectionPoint;
        }
    }
}
