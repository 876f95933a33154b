/*
 * Implements the curve-editing commands of the 2D control: extend a line, polyline, circular arc,
 * elliptical arc or spline to a boundary, trim, chamfer, fillet, mirror and offset. Each extend
 * method follows one pattern. It builds a probe from the chosen end (a ray extensionLength long,
 * or the whole circle or ellipse). It intersects the probe with the boundary and retries against a
 * lengthened copy from GetExtendedBoundary when nothing is hit. GetClosestPoint then chooses the
 * hit nearest the old end. The other commands read selection state from _ActiveEntities,
 * _ActivePoints, _ActiveEntity and _ActiveEntityIndex, and hand results on through AddEntity or
 * EditedEntitiesEvent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CADModelSpace;
using devDept.Geometry;

namespace CADModelSpace2D
{
    public partial class CAD2DControl : CADControl
    {
        #region Methods

        /// <summary>
        /// Gets the extended boundary curve for extend operation.
        /// </summary>
        /// <param name="boundary">The boundary.</param>
        /// <returns>ICurve.</returns>
        private devDept.Eyeshot.Entities.ICurve GetExtendedBoundary(devDept.Eyeshot.Entities.ICurve boundary)
        {
            // Only a Line boundary is lengthened; any other curve type comes back unchanged, so
            // the retry in the extend methods can only find new hits for line boundaries.
            if (boundary is devDept.Eyeshot.Entities.Line)
            {
                // Works on a new Line so the boundary entity held by the caller keeps its length.
                devDept.Eyeshot.Entities.Line extendedBoundary = new devDept.Eyeshot.Entities.Line(boundary.StartPoint, boundary.EndPoint);
                Vector3D direction1 = new Vector3D(extendedBoundary.StartPoint, extendedBoundary.EndPoint);
                direction1.Normalize();
                // The end is pushed forward first, then the start is pushed back along the
                // reversed direction. For example, (0,0)-(10,0) with extensionLength 5 becomes
                // (-5,0)-(15,0).
                extendedBoundary.EndPoint += direction1 * extensionLength;
                Vector3D direction2 = new Vector3D(extendedBoundary.EndPoint, extendedBoundary.StartPoint);
                direction2.Normalize();
                extendedBoundary.StartPoint += direction2 * extensionLength;
                boundary = extendedBoundary;
            }
            return boundary;
        }

        /// <summary>
        /// Gets the closest point.
        /// </summary>
        /// <param name="point3D">The point3 d.</param>
        /// <param name="intersetionPoints">The intersetion points.</param>
        /// <returns>Point3D.</returns>
        private Point3D GetClosestPoint(Point3D point3D, Point3D[] intersetionPoints)
        {
            // Squared distances order points the same way as real distances, so the square root is
            // never needed.
            double minDistance = double.MaxValue;
            Point3D clossestPoint = null;
            foreach (Point3D point in intersetionPoints)
            {
                var distance = Point3D.DistanceSquared(point3D, point);
                // A candidate equal to the end being moved is skipped, so an end already lying on
                // the boundary moves to another hit instead of staying put. For example, from
                // (0,0) with hits (3,0), (0,0) and (1,1), the point (0,0) is skipped and (1,1)
                // wins with 2 < 9.
                if (distance < minDistance && !point3D.Equals(point))
                {
                    minDistance = distance;
                    clossestPoint = point;
                }
            }
            // When the array is empty or every point equals point3D, point3D itself is returned,
            // so callers that assign the result directly to geometry keep the end where it is.
            return clossestPoint ?? point3D;
        }

        /// <summary>
        /// Extends the line.
        /// </summary>
        /// <param name="lineCurve">The line curve.</param>
        /// <param name="boundary">The boundary.</param>
        /// <param name="nearStart">if set to <c>true</c> [near start].</param>
        /// <param name="extendedEntity">The extended entity.</param>
        /// <returns><c>true</c> if ExtendLine, <c>false</c> otherwise.</returns>
        private bool ExtendLine(devDept.Eyeshot.Entities.ICurve lineCurve, devDept.Eyeshot.Entities.ICurve boundary,
            bool nearStart, out devDept.Eyeshot.Entities.Entity extendedEntity)
        {
            extendedEntity = null;
            // The curve is expected to be a Line; the probe below is built from its two end
            // points.
            var line = lineCurve as devDept.Eyeshot.Entities.Line;
            devDept.Eyeshot.Entities.Line offsetLine = null;
            Vector3D direction = null;
            if (nearStart)
            {
                // The probe starts as a zero-length line on the chosen end, and its direction
                // points outward, from the opposite end through this one.
                offsetLine = new devDept.Eyeshot.Entities.Line(line.StartPoint, line.StartPoint);
                direction = new Vector3D(line.EndPoint, line.StartPoint);
            }
            else
            {
                offsetLine = new devDept.Eyeshot.Entities.Line(line.EndPoint, line.EndPoint);
                direction = new Vector3D(line.StartPoint, line.EndPoint);
            }

            direction.Normalize();
            // Grows the probe to extensionLength. For example, line (0,0)-(10,0) extended at its
            // end with extensionLength 100 gives the probe (10,0)-(110,0).
            offsetLine.EndPoint += direction * extensionLength;

            var intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(boundary, offsetLine);
            if (intersecitonPoints.Length == 0)
            {
                // Second try against a lengthened boundary, so a line boundary that stops short of
                // the probe can still be reached.
                intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(GetExtendedBoundary(boundary), offsetLine);
            }

            if (intersecitonPoints.Length != 0)
            {
                if (nearStart)
                {
                    // The passed line object is moved in place; the entity handed back below is a
                    // clone of it with the layer name copied from the input.
                    line.StartPoint = GetClosestPoint(line.StartPoint, intersecitonPoints);
                }
                else
                {
                    line.EndPoint = GetClosestPoint(line.EndPoint, intersecitonPoints);
                }

                extendedEntity = line.Clone() as devDept.Eyeshot.Entities.Entity;
                extendedEntity.LayerName = ((devDept.Eyeshot.Entities.Entity)lineCurve).LayerName;
                return true;
            }
            // No hit on either try leaves the line as it was and extendedEntity null.
            return false;
        }

        /// <summary>
        /// Extends the line.
        /// </summary>
        /// <param name="lineCurve">The line curve.</param>
        /// <param name="boundary">The boundary.</param>
        /// <param name="nearStart">if set to <c>true</c> [near start].</param>
        /// <param name="extendedEntity">The extended entity.</param>
        /// <returns><c>true</c> if ExtendLine, <c>false</c> otherwise.</returns>
        private bool ExtendPolyLine(devDept.Eyeshot.Entities.ICurve lineCurve, devDept.Eyeshot.Entities.ICurve boundary,
            bool nearStart, out devDept.Eyeshot.Entities.Entity extendedEntity)
        {
            extendedEntity = null;
            // The polyline is taken from the second active entity, not from lineCurve; lineCurve
            // is read only for its layer name. At least two vertices are needed for the direction
            // below.
            var polyline = _ActiveEntities[1] as devDept.Eyeshot.Entities.LinearPath;
            var vertices = polyline.Vertices;
            devDept.Eyeshot.Entities.Line offsetLine = new devDept.Eyeshot.Entities.Line(polyline.StartPoint, polyline.StartPoint);
            // The outward direction follows the end segment, from its neighbouring vertex through
            // the end vertex, so the ray continues the first or last segment straight on.
            Vector3D direction = new Vector3D(polyline.Vertices[1], polyline.StartPoint);
            if (!nearStart)
            {
                offsetLine = new devDept.Eyeshot.Entities.Line(polyline.EndPoint, polyline.EndPoint);
                direction = new Vector3D(polyline.Vertices[polyline.Vertices.Length - 2], polyline.EndPoint);
            }

            direction.Normalize();
            offsetLine.EndPoint += direction * extensionLength;

            var intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(boundary, offsetLine);
            if (intersecitonPoints.Length == 0)
            {
                intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(GetExtendedBoundary(boundary), offsetLine);
            }

            if (intersecitonPoints.Length != 0)
            {
                if (nearStart)
                {
                    // Only the first or last vertex is replaced; the inner vertices and the vertex
                    // count stay the same.
                    vertices[0] = GetClosestPoint(polyline.StartPoint, intersecitonPoints);
                }
                else
                {
                    vertices[vertices.Length - 1] = GetClosestPoint(polyline.EndPoint, intersecitonPoints);
                }
                // The edited array is assigned back to Vertices before cloning so the clone
                // carries the moved end.
                polyline.Vertices = vertices;
                extendedEntity = polyline.Clone() as devDept.Eyeshot.Entities.Entity;
                extendedEntity.LayerName = ((devDept.Eyeshot.Entities.Entity)lineCurve).LayerName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Extends the circular arc.
        /// </summary>
        /// <param name="arcCurve">The arc curve.</param>
        /// <param name="boundary">The boundary.</param>
        /// <param name="nearStart">if set to <c>true</c> [near start].</param>
        /// <param name="newArc">The new arc.</param>
        /// <returns><c>true</c> if ExtendCircularArc, <c>false</c> otherwise.</returns>
        private bool ExtendCircularArc(devDept.Eyeshot.Entities.ICurve arcCurve, devDept.Eyeshot.Entities.ICurve boundary,
            bool nearStart, out devDept.Eyeshot.Entities.Entity newArc)
        {
            var arc = arcCurve as devDept.Eyeshot.Entities.Arc;
            // The probe is the full circle through the arc, so a hit anywhere on the arc's circle
            // counts, including points beyond either end.
            devDept.Eyeshot.Entities.Circle offsetCircular = new devDept.Eyeshot.Entities.Circle(arc.Plane, arc.Center, arc.Radius);

            var intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(boundary, offsetCircular);
            if (intersecitonPoints.Length == 0)
            {
                intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(GetExtendedBoundary(boundary), offsetCircular);
            }

            if (intersecitonPoints.Length != 0)
            {
                if (nearStart)
                {
                    // For the start case the original end point is kept and becomes angle 0 of the
                    // new arc, so the new arc runs from the old end to the new point.
                    var newStartPoint = GetClosestPoint(arc.StartPoint, intersecitonPoints);
                    Vector3D axisY = new Vector3D(arc.Center, arc.EndPoint);
                    axisY.Normalize();
                    Vector3D axisX = Vector3D.Cross(Vector3D.AxisZ, axisY);
                    axisX.Normalize();
                    // The plane is centred on the arc centre. Its first direction points to the
                    // kept end and its second is the Z axis crossed with that, so angle 0 lies on
                    // the kept end.
                    Plane plane = new Plane(arc.Center, axisY, axisX);

                    Vector2D v1 = new Vector2D(arc.Center, arc.EndPoint);
                    v1.Normalize();

                    Vector2D v2 = new Vector2D(arc.Center, newStartPoint);
                    v2.Normalize();

                    // The sweep is the signed angle between the two radii projected onto XY. For
                    // example, centre (0,0), kept end (1,0) and new point (0,1) give +π/2, a
                    // quarter arc from (1,0) to (0,1).
                    var angle = Vector2D.SignedAngleBetween(v1, v2);

                    newArc = new devDept.Eyeshot.Entities.Arc(plane, plane.Origin, arc.Radius, 0, angle);
                    newArc.LayerName = ((devDept.Eyeshot.Entities.Entity)arcCurve).LayerName;
                }
                else
                {
                    // Mirror image of the start case: the original start point is kept as angle 0
                    // and the sweep runs to the new end point.
                    var newEndPoint = GetClosestPoint(arc.EndPoint, intersecitonPoints);
                    Vector3D axisY = new Vector3D(arc.Center, arc.StartPoint);
                    axisY.Normalize();
                    Vector3D axisX = Vector3D.Cross(Vector3D.AxisZ, axisY);
                    axisX.Normalize();
                    Plane plane = new Plane(arc.Center, axisY, axisX);

                    Vector2D v1 = new Vector2D(arc.Center, arc.StartPoint);
                    v1.Normalize();

                    Vector2D v2 = new Vector2D(arc.Center, newEndPoint);
                    v2.Normalize();

                    var angle = Vector2D.SignedAngleBetween(v1, v2);

                    newArc = new devDept.Eyeshot.Entities.Arc(plane, plane.Origin, arc.Radius, 0, angle);
                    newArc.LayerName = ((devDept.Eyeshot.Entities.Entity)arcCurve).LayerName;
                }

                return true;
            }
            // No intersection on either try leaves newArc null and reports failure.
            newArc = null;
            return false;
        }

        /// <summary>
        /// Extends the elliptical arc.
        /// </summary>
        /// <param name="ellipticalArcCurve">The elliptical arc curve.</param>
        /// <param name="boundary">The boundary.</param>
        /// <param name="start">if set to <c>true</c> [start].</param>
        /// <param name="newArc">The new arc.</param>
        /// <returns><c>true</c> if ExtendEllipticalArc, <c>false</c> otherwise.</returns>
        private bool ExtendEllipticalArc(devDept.Eyeshot.Entities.ICurve ellipticalArcCurve, devDept.Eyeshot.Entities.ICurve boundary,
          bool start, out devDept.Eyeshot.Entities.Entity newArc)
        {
            var ellipticArc = ellipticalArcCurve as devDept.Eyeshot.Entities.EllipticalArc;
            // As with the circle, the probe is the complete ellipse carrying the arc, so hits past
            // either end are found.
            devDept.Eyeshot.Entities.Ellipse ellipse = new devDept.Eyeshot.Entities.Ellipse(ellipticArc.Plane, ellipticArc.Center,
                ellipticArc.RadiusX, ellipticArc.RadiusY);

            var intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(boundary, ellipse);
            if (intersecitonPoints.Length == 0)
            {
                intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(GetExtendedBoundary(boundary), ellipse);
            }
            newArc = null;
            if (intersecitonPoints.Length != 0)
            {
                var plane = ellipticArc.Plane;
                if (start)
                {
                    var newStartPoint = GetClosestPoint(ellipticArc.StartPoint, intersecitonPoints);
                    // The first candidate runs from the kept end to the new start with the last
                    // argument false.
                    newArc = new devDept.Eyeshot.Entities.EllipticalArc(plane, ellipticArc.Center, ellipticArc.RadiusX,
                        ellipticArc.RadiusY, ellipticArc.EndPoint, newStartPoint, false);

                    (newArc as devDept.Eyeshot.Entities.EllipticalArc).ClosestPointTo(ellipticArc.StartPoint, out double t);
                    var testPoint = (newArc as devDept.Eyeshot.Entities.EllipticalArc).PointAt(t);
                    // The check projects the old start onto the candidate. If it lies more than
                    // 0.1 (in drawing units) away, the candidate is rebuilt with the last argument
                    // true. The second candidate is used without a further check.
                    if (testPoint.DistanceTo(ellipticArc.StartPoint) > 0.1)
                    {
                        newArc = new devDept.Eyeshot.Entities.EllipticalArc(plane, ellipticArc.Center, ellipticArc.RadiusX,
                            ellipticArc.RadiusY, ellipticArc.EndPoint, newStartPoint, true);
                    }
                    newArc.LayerName = ((devDept.Eyeshot.Entities.Entity)ellipticalArcCurve).LayerName;
                }
                else
                {
                    var newEndPointt = GetClosestPoint(ellipticArc.EndPoint, intersecitonPoints);
                    // Same two-candidate build as the start case, here keeping the original start
                    // point and moving the end.
                    newArc = new devDept.Eyeshot.Entities.EllipticalArc(plane, ellipticArc.Center, ellipticArc.RadiusX,
                              ellipticArc.RadiusY, ellipticArc.StartPoint, newEndPointt, false);


                    (newArc as devDept.Eyeshot.Entities.EllipticalArc).ClosestPointTo(ellipticArc.EndPoint, out double t);
                    var testPoint = (newArc as devDept.Eyeshot.Entities.EllipticalArc).PointAt(t);
                    // A candidate whose nearest point to the old end is within 0.1 is kept;
                    // otherwise the variant built with the last argument true replaces it.
                    if (testPoint.DistanceTo(ellipticArc.EndPoint) > 0.1)
                    {
                        newArc = new devDept.Eyeshot.Entities.EllipticalArc(plane, ellipticArc.Center, ellipticArc.RadiusX,
                            ellipticArc.RadiusY, ellipticArc.StartPoint, newEndPointt, true);
                    }

                }

                if (newArc != null)
                {
                    newArc.LayerName = ((devDept.Eyeshot.Entities.Entity)ellipticalArcCurve).LayerName;
                    return true;
                }
            }
            // Without any intersection newArc stays null from the assignment above and the method
            // fails.
            return false;
        }


        /// <summary>
        /// Extends the spline.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <param name="boundary">The boundary.</param>
        /// <param name="nearStart">if set to <c>true</c> [near start].</param>
        /// <param name="newCurve">The new curve.</param>
        /// <returns><c>true</c> if ExtendSpline, <c>false</c> otherwise.</returns>
        private bool ExtendSpline(devDept.Eyeshot.Entities.ICurve curve, devDept.Eyeshot.Entities.ICurve boundary, bool nearStart, out devDept.Eyeshot.Entities.Entity newCurve)
        {
            var spline = curve as devDept.Eyeshot.Entities.Curve;
            devDept.Eyeshot.Entities.Line offsetLine = null;
            Vector3D direction = null;
            if (nearStart)
            {
                offsetLine = new devDept.Eyeshot.Entities.Line(curve.StartPoint, curve.StartPoint);
                // The start tangent points into the curve, so it is negated to send the probe
                // outward past the start; the end tangent already points outward.
                direction = curve.StartTangent;
                direction.Normalize();
                direction.Negate();
                offsetLine.EndPoint += direction * extensionLength;
            }
            else
            {
                offsetLine = new devDept.Eyeshot.Entities.Line(curve.EndPoint, curve.EndPoint);
                direction = curve.EndTangent;
                direction.Normalize();
                offsetLine.EndPoint += direction * extensionLength;
            }

            // Probe and retry work exactly as for a line, but the ray follows the tangent at the
            // chosen end instead of a chord.
            var intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(boundary, offsetLine);
            if (intersecitonPoints.Length == 0)
            {
                intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(GetExtendedBoundary(boundary), offsetLine);
            }

            if (intersecitonPoints.Length != 0)
            {
                // The spline is rebuilt from control points only, with the same degree. The hit
                // point becomes the new first or last control point.
                var controlPoints = spline.ControlPoints.ToList();
                List<Point3D> newControlPoints = new List<Point3D>();
                if (nearStart)
                {
                    newControlPoints.Add(GetClosestPoint(curve.StartPoint, intersecitonPoints));
                    foreach (var point in controlPoints)
                    {
                        // Copies are made so the new curve shares no Point3D instances with the
                        // old spline.
                        Point3D addPoint = new Point3D(point.X, point.Y, point.Z);
                        // Every control point equal (by Point3D.Equals) to the curve's start is
                        // dropped. When one such point exists the count stays the same; when none
                        // does, the new curve has one more control point.
                        if (!addPoint.Equals(spline.StartPoint))
                        {
                            newControlPoints.Add(addPoint);
                        }
                    }
                }
                else
                {
                    foreach (var point in controlPoints)
                    {
                        Point3D addPoint = new Point3D(point.X, point.Y, point.Z);
                        // Same filtering at the far end: control points equal to the old end point
                        // are removed before the hit point is appended.
                        if (!addPoint.Equals(spline.EndPoint))
                        {
                            newControlPoints.Add(addPoint);
                        }
                    }
                    newControlPoints.Add(GetClosestPoint(curve.EndPoint, intersecitonPoints));
                }
                // The result comes from the constructor's handling of the given degree and control
                // points, not from the old spline's knots.
                newCurve = new devDept.Eyeshot.Entities.Curve(spline.Degree, newControlPoints);

                if (newCurve != null)
                {
                    newCurve.LayerName = spline.LayerName;
                    return true;
                }
            }
            newCurve = null;
            return false;
        }

        /// <summary>
        /// Trims the entity.
        /// </summary>
        private void TrimEntity()
        {
            // Needs two selections. The second selected entity is the one split into pieces; the
            // first is the curve it is cut against.
            if (_ActiveEntities.Count() < 2)
            {
                return;
            }

            var entity = _ActiveEntities[0];
            var trimBoundaryEntity = _ActiveEntities[1];
            // A pick point is also required; it marks which piece of the second curve is removed.
            if (!(entity is devDept.Eyeshot.Entities.ICurve) || !(trimBoundaryEntity is devDept.Eyeshot.Entities.ICurve) || !_ActivePoints.Any())
            {
                return;
            }

            var entityCurve = entity as devDept.Eyeshot.Entities.ICurve;
            var boundaryCurve = trimBoundaryEntity as devDept.Eyeshot.Entities.ICurve;

            var intersecitonPoints = devDept.Eyeshot.Entities.Curve.Intersection(entityCurve, boundaryCurve);

            // No crossing between the two curves ends the command and clears the selection.
            if (intersecitonPoints.Length == 0 || _ActivePoints.Count <= 0)
            {
                ClearAllPreviousCommandData();
                return;
            }

            List<double> parameters = new List<double>();

            for (int i = 0; i < intersecitonPoints.Length; i++)
            {
                // Each intersection's s parameter is collected; after sorting they are compared
                // with t1, the parameter of the pick point on the second curve.
                var pt = intersecitonPoints[i] as InterPoint;
                var s = pt.s;
                parameters.Add(s);
            }

            var tolerance = 1.0;
            devDept.Eyeshot.Entities.ICurve[] items = null;
            if (parameters != null)
            {
                parameters.Sort();
                boundaryCurve.ClosestPointTo(_ActivePoints[0], out double t1);
                // The tolerance is the pick point's distance from the second curve plus one
                // thousandth of it. For example, a pick 2.0 units away gives 2.002, just wide
                // enough to catch the piece under the pick.
                tolerance = Point3D.Distance(_ActivePoints[0], boundaryCurve.PointAt(t1));
                tolerance += tolerance / 1000;
                // A pick before the first crossing splits the curve only at that crossing.
                if (t1 <= parameters[0])
                {
                    boundaryCurve.SplitBy(new[] { boundaryCurve.PointAt(parameters[0]) }, ref items);
                }
                else
                if (t1 > parameters[parameters.Count - 1])
                {
                    // A pick after the last crossing splits only at the last crossing.
                    boundaryCurve.SplitBy(new[] { boundaryCurve.PointAt(parameters[parameters.Count - 1]) }, ref items);
                }
                else
                {
                    // Otherwise the pick lies between two consecutive crossings, and the curve is
                    // split at both. For example, with parameters [2,5] and t1 = 3, the split is
                    // at 2 and 5.
                    for (int i = 0; i < parameters.Count - 1; i++)
                    {
                        if (t1 > parameters[i] && t1 <= parameters[i + 1])
                        {
                            boundaryCurve.SplitBy(new[] { boundaryCurve.PointAt(parameters[i]), boundaryCurve.PointAt(parameters[i + 1]) }, ref items);
                        }
                    }
                }
            }

            var hasTrimmed = false;

            IList<devDept.Eyeshot.Entities.Entity> trimmedEntities = new List<devDept.Eyeshot.Entities.Entity>(items.Count());
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                item.ClosestPointTo(_ActivePoints[0], out double t);
                // A piece is kept when the pick's closest parameter falls outside the piece's
                // domain or its closest point is farther than the tolerance. The piece containing
                // the pick's projection sits within the tolerance and is dropped.
                if (t < item.Domain.t0 || t > item.Domain.t1 ||
                    Point3D.Distance(_ActivePoints[0], item.PointAt(t)) > tolerance)
                {
                    (item as devDept.Eyeshot.Entities.Entity).LayerName = trimBoundaryEntity.LayerName;
                    // Kept pieces take the layer of the entity they come from.
                    trimmedEntities.Add(item as devDept.Eyeshot.Entities.Entity);
                    hasTrimmed = true;
                }
            }
            if (hasTrimmed && trimmedEntities.Any())
            {
                // Only the first remaining piece inherits the EntityData of the split entity.
                trimmedEntities.First().EntityData = trimBoundaryEntity.EntityData;
                List<Tuple<IList<devDept.Eyeshot.Entities.Entity>, devDept.Eyeshot.Entities.Entity>> editEntity =
                    new List<Tuple<IList<devDept.Eyeshot.Entities.Entity>, devDept.Eyeshot.Entities.Entity>>
                    { new Tuple<IList<devDept.Eyeshot.Entities.Entity>, devDept.Eyeshot.Entities.Entity>(trimmedEntities, trimBoundaryEntity)};

                // Listeners receive the kept pieces paired with the entity they replace; this
                // method does not change Entities itself.
                EditedEntitiesEvent?.Invoke(this, new EditedEntitiesEventArg(editEntity));
            }
            // Selection and command state are reset whether or not anything was trimmed.
            ClearAllPreviousCommandData();
        }

        /// <summary>
        /// Applies the chamfer.
        /// </summary>
        private void CreateChamferEntity()
        {
            // The method is called repeatedly while the command runs. The first call with a
            // highlighted entity stores it as the first selection, resets the index and returns.
            if (!_ActiveEntities.Any() && _ActiveEntityIndex != -1)
            {
                _ActiveEntities.Add(Entities[_ActiveEntityIndex]);
                _ActiveEntityIndex = -1;
                return;
            }

            if (_ActiveEntities.Count() == 1)
            {
                // While only one entity is selected, a mark and a prompt are drawn at the mouse.
                // The text Y is flipped against the control height and offset by 5 pixels.
                DrawSelectionMark(_MouseLocation);
                renderContext.EnableXOR(false);
                DrawText(_MouseLocation.X + 5, this.Size.Height - _MouseLocation.Y + 5, "Select entity to trim", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);
            }

            // A highlighted entity at this point becomes the second selection, so the chamfer
            // below can run in the same call.
            if (_ActiveEntities.Count() == 1 && _ActiveEntityIndex != -1)
            {
                _ActiveEntities.Add(Entities[_ActiveEntityIndex]);
            }

            if (_ActiveEntities.Count() == 2)
            {
                var entity1 = _ActiveEntities[0];
                var entity2 = _ActiveEntities[1];
                devDept.Eyeshot.Entities.Line chamferLine = null;
                // The chamfer distance reuses the filletRadius field.
                var chamferLength = filletRadius;
                // The four calls try every combination of the two boolean flags, (false,false),
                // (false,true), (true,false) and (true,true), and stop at the first success. Only
                // the new chamfer line is added, on the active layer.
                if (devDept.Eyeshot.Entities.Curve.Chamfer((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, chamferLength, false, false, true, true, ref chamferLine))
                {
                    AddEntity(chamferLine, ActiveLayer.Name);
                }
                else if (devDept.Eyeshot.Entities.Curve.Chamfer((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, chamferLength, false, true, true, true, ref chamferLine))
                {
                    AddEntity(chamferLine, ActiveLayer.Name);
                }
                else if (devDept.Eyeshot.Entities.Curve.Chamfer((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, chamferLength, true, false, true, true, ref chamferLine))
                {
                    AddEntity(chamferLine, ActiveLayer.Name);
                }
                else if (devDept.Eyeshot.Entities.Curve.Chamfer((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, chamferLength, true, true, true, true, ref chamferLine))
                {
                    AddEntity(chamferLine, ActiveLayer.Name);
                }
                // Reached whenever two entities are selected, so a failed chamfer also resets the
                // selection.
                ClearAllPreviousCommandData();
            }
        }

        /// <summary>
        /// Applies the fillet.
        /// </summary>
        private void CreateFilletEntity()
        {
            if (_ActiveEntities.Count() < 2)
            {
                return;
            }
            var entity1 = _ActiveEntities[0];
            var entity2 = _ActiveEntities[1];

            if (entity1 is devDept.Eyeshot.Entities.Line && entity2 is devDept.Eyeshot.Entities.Line)
            {
                var line1 = entity1 as devDept.Eyeshot.Entities.Line;
                var line2 = entity2 as devDept.Eyeshot.Entities.Line;
                // Two parallel lines are rejected before Fillet is called, and the command is
                // reset.
                if (Vector3D.AreParallel(line1.Direction, line2.Direction))
                {
                    ClearAllPreviousCommandData();
                    return;
                }
            }

            devDept.Eyeshot.Entities.Arc filletArc = null;
            try
            {
                // Like the chamfer, the flag combinations are tried in order until one gives an
                // arc, which is added to the active layer.
                if (devDept.Eyeshot.Entities.Curve.Fillet((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, filletRadius, false, false, true, true, out filletArc))
                {
                    AddEntity(filletArc, ActiveLayer.Name);
                }

                else if (devDept.Eyeshot.Entities.Curve.Fillet((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, filletRadius, false, true, true, true, out filletArc))
                {
                    AddEntity(filletArc, ActiveLayer.Name);
                }
                else if (devDept.Eyeshot.Entities.Curve.Fillet((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, filletRadius, true, false, true, true, out filletArc))
                {
                    AddEntity(filletArc, ActiveLayer.Name);
                }
                else if (devDept.Eyeshot.Entities.Curve.Fillet((devDept.Eyeshot.Entities.ICurve)entity1, (devDept.Eyeshot.Entities.ICurve)entity2, filletRadius, true, true, true, true, out filletArc))
                {
                    AddEntity(filletArc, ActiveLayer.Name);
                }
            }
            catch
            {
                //Completely Ignore
            }
            // Exceptions from Fillet are swallowed, and this reset runs on success, failure and
            // exception alike.
            ClearAllPreviousCommandData();
        }

        /// <summary>
        /// Applies the mirror.
        /// </summary>
        private void CreateMirrorEntity()
        {
            // Needs the two points of the mirror line and a selected entity.
            if (_ActivePoints.Count < 2 || _ActiveEntity == null)
            {
                return;
            }

            // The two points are swapped when the second lies left of or below the first. For
            // example, (5,0) then (0,0) becomes (0,0) then (5,0).
            if (_ActivePoints[1].X < _ActivePoints[0].X || _ActivePoints[1].Y < _ActivePoints[0].Y)
            {
                Point3D p1 = _ActivePoints[0];
                Point3D p2 = _ActivePoints[1];
                Utility.Swap(ref p1, ref p2);
                _ActivePoints[0] = p1;
                _ActivePoints[1] = p2;
            }

            var dir1 = new Vector3D(_ActivePoints[0], _ActivePoints[1]);
            // The mirror plane holds the picked line and the Z axis, so reflecting in it mirrors
            // the entity across that line in the XY drawing plane.
            Plane plane = new Plane(_ActivePoints[0], dir1, Vector3D.AxisZ);
            // A clone is mirrored and added, so the original entity stays in place.
            devDept.Eyeshot.Entities.Entity copiedEntity = _ActiveEntity.Clone() as devDept.Eyeshot.Entities.Entity;
            Mirror mirror = new Mirror(plane);
            copiedEntity.TransformBy(mirror);
            AddEntity(copiedEntity, ActiveLayer.Name);
            ClearAllPreviousCommandData();
        }

        /// <summary>
        /// Applies the offset.
        /// </summary>
        private void CreateOffsetEntity()
        {
            if (_ActiveEntity != null && _ActiveEntity is devDept.Eyeshot.Entities.ICurve)
            {
                // With no point picked yet, the offset is only previewed. The mode switches to
                // point picking, a prompt is drawn, and the curve offset through the cursor is
                // drawn but not added.
                if (_ActivePoints.Count == 0)
                {
                    _MouseDownMode = MouseDownMode.POINT;

                    DrawText(_MouseLocation.X + 5, this.Size.Height - _MouseLocation.Y + 5, "Side to offset", new Font("Tahoma", 8.25F), TextColor, ContentAlignment.BottomLeft);

                    devDept.Eyeshot.Entities.ICurve dummy = OffsetSelectedICurve(_CurrentPosition);

                    DrawCurveOrBlockRef(dummy as devDept.Eyeshot.Entities.Entity);
                    _ActivePoints.Clear();
                }
                else
                {
                    // Once a point exists, the offset through the current position is added on the
                    // active layer.
                    var newCurve = OffsetSelectedICurve(_CurrentPosition);
                    AddEntity(newCurve as devDept.Eyeshot.Entities.Entity, ActiveLayer.Name);
                }
            }
        }

        /// <summary>
        /// Offsets the selected i curve.
        /// </summary>
        /// <param name="pt">The pt.</param>
        /// <returns>ICurve.</returns>
        private devDept.Eyeshot.Entities.ICurve OffsetSelectedICurve(Point3D pt)
        {
            if (_ActiveEntity == null)
            {
                return null;
            }

            // A clone is offset so the selected entity itself is never changed.
            devDept.Eyeshot.Entities.ICurve curve = _ActiveEntity.Clone() as devDept.Eyeshot.Entities.ICurve;

            curve.Project(pt, out double t);
            // The offset distance is the cursor's distance from its projection on the curve, so
            // the result passes through the cursor.
            var distance = curve.PointAt(t).DistanceTo(pt);

            if (curve.IsClosed)
            {
                var region = new devDept.Eyeshot.Entities.Region(curve);

                // Closed curves are offset as a region with round corners and a tolerance of 0.01,
                // and the resulting pieces are wrapped in a CompositeCurve.
                var offset = new devDept.Eyeshot.Entities.CompositeCurve(region.QuickOffset(distance, devDept.Eyeshot.Entities.cornerType.Round, 0.01));
                offset.Project(pt, out t);

                // The sign of the distance does not say which side the cursor is on. If the first
                // result misses the cursor by more than 1e-3, the opposite offset is used without
                // a further check.
                if (offset.PointAt(t).DistanceTo(pt) > 1e-3)
                {
                    offset = new devDept.Eyeshot.Entities.CompositeCurve(region.QuickOffset(-distance, devDept.Eyeshot.Entities.cornerType.Round, 0.01));
                }

                return offset;
            }
            else
            {
                // Open curves are offset in the XY plane about the Z axis.
                devDept.Eyeshot.Entities.ICurve offset = curve.Offset(distance, Vector3D.AxisZ, 0.01, true);

                offset.Project(pt, out t);

                // Same side test as for closed curves. For example, a cursor 3 units above a
                // horizontal line first gives distance 3; if that offset lies below, the cursor is
                // 6 away and -3 is used instead.
                if (offset.PointAt(t).DistanceTo(pt) > 1e-3)
                {
                    offset = curve.Offset(-distance, Vector3D.AxisZ, 0.01, true);
                }
                return offset;
            }
        }

        #endregion Methods
    }
}
