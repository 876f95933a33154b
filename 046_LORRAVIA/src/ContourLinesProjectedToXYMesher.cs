/*
 * Turns a set of contour curves into a triangle mesh that carries height as Z. The curves are
 * sampled into 3D points and may be thinned. The points are projected to XY to build a boundary,
 * and the curve segments go to an external mesher as constraint edges. Each 2D vertex the mesher
 * returns gets its Z back, either by an exact XY lookup or by inverse-distance interpolation from
 * the ten nearest sampled points. An optional brim extends the surface to a rectangle around the
 * samples' bounding box, and fills the area outside their convex hull with interpolated points. A
 * background worker, when given, gets progress between 20 and 80, and cancelling it at any stage
 * makes the method return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using BackgroundWorker = System.ComponentModel.BackgroundWorker;
using Triangle = LORRAVIA.Triangle;
using Line = devDept.Eyeshot.Entities.Line;
using devDept.Geometry;

namespace LORRAVIA
{
    public static class ContourLinesProjectedToXYMesher
    {
        /// <summary>
        /// The result has no vertices or triangles when bc_mesher is null. The method expects the
        /// input curves to span a nonzero extent in X or Y, because the scale below divides by that
        /// extent.
        /// </summary>
        public static Mesh RunContourLinesProjectedToXYMesher(List<ICurve> lines_, IV1BCMesher bc_mesher, bool addBrim, double meshingDensity, double filterMinDist, RFCBackgroundWorker bw)
        {
            // The grid step and the brim margin are given as fractions of the larger XY extent,
            // and are converted to model units once that extent is known.
            double edge_dist = 0.02;
            double morphingThreshold = 0.15;
            List<LinearPath> linePathCopies = new List<LinearPath>();
            List<Point3D> filteredPoints = new List<Point3D>();
            List<Point3D> edgeCornerPoints = new List<Point3D>();
            foreach (var contour in lines_)
            {
                // These coarse samples, a fifth of each curve's length apart, are used only to
                // size the bounding box.
                edgeCornerPoints.AddRange(contour.GetPointsByLength(contour.Length() / 5.0));
            }
            Point3D min;
            Point3D max;
            Utility.BoundingBox(edgeCornerPoints, out min, out max);
            double worldLength = 1.0;
            double localLength = Math.Max(max.X - min.X, max.Y - min.Y);
            // Example: if the larger extent is 50, the scale is 0.02, so edge_dist becomes 1.0 and
            // morphingThreshold becomes 7.5. That is a 2% grid step and a 15% margin.
            double localToWorldScale = worldLength / localLength;
            edge_dist /= localToWorldScale;
            morphingThreshold /= localToWorldScale;

            // Each input curve becomes a LinearPath copy, so later sampling treats all curve kinds
            // alike. A Line becomes a two-point path listed end point first, and any other curve
            // is sampled every meshingDensity along its length.
            foreach (var line_ in lines_)
            {
                var lP = line_ as LinearPath;
                if (lP != null)
                {
                    linePathCopies.Add((LinearPath)lP.Clone());
                }
                else if (line_ as Line != null)
                {
                    Line l = line_ as Line;
                    linePathCopies.Add(new LinearPath(new Point3D[] { l.EndPoint, l.StartPoint }));
                }
                else
                {
                    var points = new LinearPath(line_.GetPointsByLength(meshingDensity));
                    linePathCopies.Add(points);
                }
            }

            foreach (var line in linePathCopies)
            {
                // Each segment of the copy is sampled at meshingDensity, and these points are the
                // raw height data.
                Point3D[] ps = line.GetPointsByLengthPerSegment(meshingDensity);
                filteredPoints.AddRange(ps);
            }

            HashSet<Point3D> psAfterFiltering;
            // With filterMinDist zero or less no thinning happens, and in both branches the
            // HashSet drops points that compare equal.
            if(filterMinDist > 0)
            {
                if (bw != null && bw.CancellationPending)
                {
                    return null;
                }
                bw?.ReportProgress(20, "filtering geometry");
                psAfterFiltering = new HashSet<Point3D>(FilterClosePoints(filteredPoints, filterMinDist));
            } else
            {
                psAfterFiltering = new HashSet<Point3D>(filteredPoints);
            }

            if (bw != null && bw.CancellationPending)
            {
                return null;
            }
            bw?.ReportProgress(40, "cleaning edges");
            var boundaryPoints = new List<Point2D>();
            foreach (var p in psAfterFiltering)
            {
                boundaryPoints.Add(new Point2D(p.X, p.Y));
            }

           

            // Without a brim, the convex hull of the XY-projected points is the mesh boundary.
            // With a brim, the hull marks the region that already has data.
            var polyLine = UtilityEx.ConvexHull2D(boundaryPoints);
            var plV2D = new List<Point2D>();
            foreach (var v in polyLine.Vertices)
            {
                plV2D.Add(new Point2D(v.X, v.Y));
            }
            var polygon = new Polygon2D(plV2D);
            polygon.UpdateBoundingRect();

            // The bounding box is recomputed from the filtered points, so the brim rectangle
            // follows the data that is actually meshed.
            Utility.BoundingBox(psAfterFiltering.ToList(), out min, out max);

            var inputPoints = new List<Point3D>();
            var boundaryPoly = new List<Point3D>();
            if (addBrim)
            {
                bw?.ReportProgress(40, "Adding Edge");
                


                // This is only an estimate of the number of grid cells, used for progress
                // reporting. For example, a 65 by 65 rectangle with a step of 1 gives 4225.
                int numTotalPoints = (int)((max.X + morphingThreshold - (min.X - morphingThreshold)) * (max.Y + morphingThreshold - (min.Y - morphingThreshold)) / edge_dist / edge_dist);
                int cnt = 0;
                // The snapshot is taken before any brim points are added, so every brim Z is
                // interpolated from contour samples and never from other brim points.
                var psAfterFilteringASList = psAfterFiltering.ToList();
                // Walks a grid inset by one step from the margin rectangle. Cells outside the hull
                // become free interior points for the mesher, and they are also added to the set
                // used for the later Z lookup.
                for (double i = min.X - morphingThreshold + edge_dist; i < max.X + morphingThreshold - edge_dist; i += edge_dist)
                {
                    for (double j = min.Y - morphingThreshold + edge_dist; j < max.Y + morphingThreshold - edge_dist; j += edge_dist)
                    {
                        if (!polygon.IsPointInside(new Point2D(i, j)))
                        {
                            var p = ExtrapolatePoint(psAfterFilteringASList, i, j);
                            psAfterFiltering.Add(p);
                            inputPoints.Add(p);
                        }
                        cnt++;
                        // Progress is reported about every twentieth of the estimated cell count,
                        // or on every cell if that is less than one, and is mapped onto 40 to 60.
                        // Cancellation is checked at the same moments.
                        if (cnt % Math.Max(numTotalPoints / 20, 1) == 0)
                        {
                            int prog = (int)(40 + (double)cnt / (double)numTotalPoints * 20);
                            if (bw != null && bw.CancellationPending)
                            {
                                return null;
                            }
                            bw?.ReportProgress(prog, "Adding Edge");
                        }

                    }
                }
                // Traces the outer rectangle: the bottom edge left to right, the right edge
                // upward, the top edge right to left, then the left edge downward. Each vertex
                // gets an interpolated Z.
                for (double i = min.X - morphingThreshold; i <= max.X + morphingThreshold; i += edge_dist)
                {
                    boundaryPoly.Add(ExtrapolatePoint(psAfterFilteringASList, i, min.Y - morphingThreshold));
                }
                for (double j = min.Y - morphingThreshold; j <= max.Y + morphingThreshold; j += edge_dist)
                {
                    boundaryPoly.Add(ExtrapolatePoint(psAfterFilteringASList, max.X + morphingThreshold, j));
                }
                for (double i = max.X + morphingThreshold; i >= min.X - morphingThreshold; i -= edge_dist)
                {
                    boundaryPoly.Add(ExtrapolatePoint(psAfterFilteringASList, i, max.Y + morphingThreshold));
                }
                for (double j = max.Y + morphingThreshold; j >= min.Y - morphingThreshold; j -= edge_dist)
                {
                    boundaryPoly.Add(ExtrapolatePoint(psAfterFilteringASList, min.X - morphingThreshold, j));
                }
                boundaryPoly.Add(boundaryPoly.First()); //need to "close" the boundary polygon
            } else
            {
                // Without a brim, the hull vertices themselves form the boundary and no free
                // interior points are passed to the mesher.
                boundaryPoly.AddRange(polyLine.Vertices);
            }

            if (bw != null && bw.CancellationPending)
            {
                return null;
            }
            bw?.ReportProgress(60, "Setting up geometry for meshing");

            var allMeshEdgeVertices_ = new List<Point3D>();
            var meshEdgeVertices_ = new List<LinearPath>();
            var notAllMeshVerticesAndEdgeVertices_ = new HashSet<Point3D>();
            foreach (var path in linePathCopies)
            {
                // Each path is resampled exactly as before, so its points can be matched by
                // equality against the filtered set.
                var ps = path.GetPointsByLengthPerSegment(meshingDensity);
                for (int i = 0; i < ps.Count() - 1; i++)
                {
                    // A segment becomes a constraint edge only if at least one of its ends
                    // survived filtering, plus one more condition. Either the path is closed and
                    // the segment touches its start or end point, or at least one end has not been
                    // used by an earlier edge. A segment whose two ends were both already taken,
                    // such as a repeated one, is therefore skipped.
                    if ((path.IsClosed && (psAfterFiltering.Contains(ps[i]) || psAfterFiltering.Contains(ps[i+1]))
                       && (ps[i] == path.EndPoint || ps[i + 1] == path.EndPoint || ps[i] == path.StartPoint || ps[i+1] == path.StartPoint))
                       || ((!notAllMeshVerticesAndEdgeVertices_.Contains(ps[i]) || !notAllMeshVerticesAndEdgeVertices_.Contains(ps[i+1])) 
                       && (psAfterFiltering.Contains(ps[i]) || psAfterFiltering.Contains(ps[i+1]))))
                    {
                        allMeshEdgeVertices_.Add(ps[i]);
                        allMeshEdgeVertices_.Add(ps[i + 1]);
                        notAllMeshVerticesAndEdgeVertices_.Add(ps[i + 1]);
                        notAllMeshVerticesAndEdgeVertices_.Add(ps[i]);
                        var meshEdgeVert = new List<Point3D>();
                        meshEdgeVert.Add(ps[i]);
                        meshEdgeVert.Add(ps[i + 1]);
                        meshEdgeVertices_.Add(new LinearPath(meshEdgeVert));
                        // Each two-point edge is stored with X increasing, reversing it when
                        // needed.
                        if (ps[i].X > ps[i + 1].X)
                        {
                            meshEdgeVertices_.Last().Reverse();
                        }
                    }
                }
            }



            // Maps an XY position to the 3D point whose Z an output vertex should keep. Later
            // loops overwrite earlier ones, so edge vertices take precedence over filtered points,
            // and filtered points over boundary points.
            var acts = new Dictionary<Point2D, Point3D>();
            var listPsAfterFiltering = psAfterFiltering.ToList();
            foreach (var p in boundaryPoly)
            {
                acts[new Point2D(p.X, p.Y)] = p;
            }
            foreach (var p in listPsAfterFiltering)
            {
                acts[new Point2D(p.X, p.Y)] = p;
            }
            foreach (var p in allMeshEdgeVertices_)
            {
                acts[new Point2D(p.X, p.Y)] = p;
            }

            var tris = new List<IndexTriangle>();
            var verts = new List<Point3D>();

            linePathCopies.Clear();
            // The list handed to the mesher holds the closed boundary first, then every constraint
            // edge.
            var LP = new LinearPath(boundaryPoly);
            linePathCopies.Add(LP);
            linePathCopies.AddRange(meshEdgeVertices_);

            if (bw != null && bw.CancellationPending)
            {
                return null;
            }
            bw?.ReportProgress(80, "meshing geometry");
            var exportPoints = new double[0];
            var exportTriangles = new int[0];


            if (bc_mesher != null)
            {
                // inputPoints carries the brim grid points, and it is empty when there is no brim.
                bc_mesher.set(linePathCopies, inputPoints, bw);
                if (bw != null && bw.CancellationPending)
                {
                    return null;
                }
                exportPoints = bc_mesher.GetVerts();
                exportTriangles = bc_mesher.GetTriangles();
            }

            Mesh ret = new Mesh(Mesh.natureType.ColorPlain, Mesh.edgeStyleType.None);
            // The mesher's output is a flat array of X and Y values. The first four vertices
            // (eight values) are skipped, and the triangle indices are shifted down by four below
            // to match.
            for (int i = 0; i < exportPoints.Count(); i += 2)
            {
                double z = 0;
                if (i >= 8)
                {
                    // An exact XY match restores the original Z. Any other vertex, such as one
                    // inserted by the mesher, gets its Z interpolated from the filtered points.
                    if(!acts.ContainsKey(new Point2D(exportPoints[i], exportPoints[i + 1])))
                        z = ExtrapolatePoint(listPsAfterFiltering, exportPoints[i], exportPoints[i + 1]).Z;
                    else
                        z = acts[new Point2D(exportPoints[i], exportPoints[i + 1])].Z; 
                    verts.Add(new Point3D(exportPoints[i], exportPoints[i + 1], z));
                }
            }
            for (int i = 0; i < exportTriangles.Count(); i += 3)
            {
                tris.Add(new IndexTriangle(exportTriangles[i] - 4, exportTriangles[i + 1] - 4, exportTriangles[i + 2] - 4));
            }

            ret.Triangles = tris.ToArray();
            ret.Vertices = verts.ToArray();
            ret.Regen(0);
            return ret;
        }

        /// <summary>
        /// Inverse-distance weighting, with each weight equal to 1 divided by the squared XY
        /// distance. A data point closer than 1e-9 in squared distance is returned as is, which
        /// also avoids dividing by zero. Example: Z 0 at squared distance 1 and Z 10 at squared
        /// distance 4 give (0 + 2.5) / (1 + 0.25) = 2.
        /// </summary>
        private static Point3D inverseDistancePointInterpolation(List<Point3D> dataSet, double x, double y)
        {
            double numerator = 0.0;
            double denom = 0.0;

            var p1 = new Point2D(x, y);
            var exitThreshold = 1.0 * Math.Pow(10, -9);
            foreach (var i_ in dataSet)
            {
                var pointI = new Point2D(i_.X, i_.Y);
                var pointDist = Point2D.DistanceSquared(p1, pointI);
                if (pointDist < exitThreshold)
                    return i_;
                numerator += (1.0 / pointDist) * ((Point3D)i_).Z;
                denom += 1.0 / pointDist;
            }
            return new Point3D(x, y, numerator / denom);
        }
        /// <summary>
        /// Sorts the whole set by squared XY distance to (x, y) and keeps the closest numPoints, or
        /// every point if there are fewer. The cost of each call therefore grows with the size of
        /// the whole set.
        /// </summary>
        private static List<Point3D> makeSet(List<Point3D> dataSet, int numPoints, double x, double y)
        {
            return dataSet.OrderBy((Point3D o) =>
            {
                var p0 = new Point2D(x, y);
                var p1 = new Point2D(o.X, o.Y);
                return Point2D.DistanceSquared(p0, p1);
            }).ToList().GetRange(0, Math.Min(numPoints, dataSet.Count));
        }

        /// <summary>
        /// Estimates Z at (x, y) from the ten nearest points in XY. The result has the query's XY
        /// unless the query coincides with a data point.
        /// </summary>
        private static Point3D ExtrapolatePoint(List<Point3D> points, double x, double y)
        {
            return inverseDistancePointInterpolation(makeSet(points, 10, x, y), x, y);
        }

        /// <summary>
        /// Sorts the caller's list by X in place, then keeps a point only if no already kept point
        /// lies within minFilterDistance in 3D. Kept points stay ordered by X, so the backward scan
        /// can stop as soon as the X gap alone reaches the limit. Example with a limit of 1: points
        /// at X 0, 0.5 and 2, with equal Y and Z, keep 0 and 2.
        /// </summary>
        private static List<Point3D> FilterClosePoints(List<Point3D> psToFilter, double minFilterDistance)
        {
            psToFilter.Sort(Comparer<Point3D>.Create((x, y) => x.X > y.X ? 1 : (x.X < y.X ? -1 : 0)));

            var retpoints = new List<Point3D>();
            for (int i = 0; i < psToFilter.Count; i++)
            {
                var p1 = psToFilter[i];
                bool isFar = false;
                for (int j = retpoints.Count - 1; j >= 0 && Math.Abs(retpoints[j].X - p1.X) < minFilterDistance; j--)
                {
                    if (retpoints[j].DistanceTo(p1) < minFilterDistance)
                    {
                        // Here isFar means p1 is within the limit of a kept point, so p1 is
                        // dropped.
                        isFar = true; break;
                    }
                }
                if (!isFar)
                {
                    retpoints.Add(p1);
                }
            }
            return retpoints;
        }
    }
}
