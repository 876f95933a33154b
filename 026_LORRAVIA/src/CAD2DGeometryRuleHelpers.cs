/*
 * Static helpers shared by the 2D geometry rules. They split polylines where they cross each other
 * or themselves, drop collinear or repeated vertices, cut an open polyline into the runs of edges
 * that lie inside a polygon, and test whether a polyline is inside, crossing or outside a polygon.
 * Clipping builds range copies with Helper_CreatePolylineCopyButOnlyWithVertexRange and wraps each
 * copy in a new node through CreateNewNodeFromPolyline. It hands the caller maps from old to new
 * vertex indices. The inside tests class an edge by its midpoint, and the containment check builds
 * its failure text with get_err_msg_for_polygon_check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace LORRAVIA
{
    public static class CAD2DGeometryRuleHelpers
    {
        /// <summary>
        /// Only polylines that are Intersecting2DPolyline take part; any other Polyline2D in the
        /// list is skipped and left unchanged. Each one is wrapped with a null second argument and
        /// passed on to IntersectPolylinePoints, which creates the mapper returned here.
        /// </summary>
        public static void IntersectPolylines(List<Polyline2D> polylines, double eps, out VertexIntersectionMapper intersectionMapper)
        {
            List<PolylineIntersectionPoints> intersectingPolylines = new List<PolylineIntersectionPoints>(polylines.Count);

            foreach (Polyline2D poly in polylines)
            {
                Intersecting2DPolyline intersectPoly = poly as Intersecting2DPolyline;
                if (intersectPoly != null)
                {
                    intersectingPolylines.Add(new PolylineIntersectionPoints(intersectPoly, null));
                }
            }

            IntersectPolylinePoints(intersectingPolylines, eps, out intersectionMapper);
        }

        public static void IntersectPolylinePoints(List<PolylineIntersectionPoints> intersectingPolylines, double eps, out VertexIntersectionMapper intersectionMapper, ConnectedVertices vertexConnections = null)
        {
            // A fresh mapper is made per call: every intersection found below is recorded in it,
            // and both the rebuild step and vertexConnections read it afterwards.
            intersectionMapper = new VertexIntersectionMapper();
            var polylineIntersector = new LORRAVIAPolylineIntersector();

            // intersect lines against their own polylines
            foreach (var intersectPoly in intersectingPolylines)
            {
                // Self-intersection is checked for open polylines only; polygons take part only in
                // the pairwise pass below.
                if (intersectPoly.Poly.IsPolygon == false)
                    polylineIntersector.intersect(intersectPoly, eps, intersectionMapper);
            }

            // Each unordered pair is intersected once because j starts at i + 1, so n polylines
            // give n(n-1)/2 calls, e.g. 6 for 4 polylines; with fewer than 2 polylines no pair is
            // tested.
            for (int i = 0; i < intersectingPolylines.Count - 1; ++i)
            {
                for (int j = i + 1; j < intersectingPolylines.Count; ++j)
                {
                    polylineIntersector.intersect(intersectingPolylines[i], intersectingPolylines[j], eps, intersectionMapper, false);
                }
            }

            // Rebuilding starts only after all self and pairwise intersections have been recorded,
            // so each polyline is recreated from the complete mapper rather than from the pairs
            // handled so far.
            foreach (var intersectPoly in intersectingPolylines)
            {
                intersectPoly.RecreatePoly(intersectionMapper);
            }

            // Vertex connections are updated only when a ConnectedVertices instance is passed.
            vertexConnections?.AddVertexConnections(intersectionMapper);
        }


        /// <summary>
        /// Drops vertices that lie on the line between their neighbours. Returns false when a
        /// polygon would be left with fewer than 3 vertices; pts then holds nothing usable. Each
        /// vertex is taken once (PointsForDrawing, without the closing vertex that Points repeats
        /// for a polygon), since the neighbours wrap around below.
        /// </summary>
        public static bool get_simplified_polyline(Polyline2D poly_src, out List<LORRAVIA2DPoint> pts)
        {
            int count = poly_src.PointsForDrawing.Count;
            pts = new List<LORRAVIA2DPoint>(count);
            // With fewer than 3 vertices no vertex has two distinct neighbours to test, so an open
            // polyline is returned as a plain copy and a polygon is rejected.
            if (count < 3)
            {
                if (!poly_src.IsPolygon)
                {
                    for (int i = 0; i < poly_src.PointsForDrawing.Count; i++)
                    {
                        pts.Add(poly_src.PointsForDrawing.ElementAt(i));
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }

            var keepVertices = new Dictionary<int, bool>(count);
            int remainingVertices = 0;

            int first_vertex_idx = 0;
            int last_vertex_idx = CollectionUtil.UpperBound(poly_src.PointsForDrawing);

            for (int i = 0; i < count; i++)
            {
                if (poly_src.IsPolygon == false)
                {
                    // The two ends of an open polyline are always kept; only a polygon wraps
                    // around to find neighbours for its first and last vertex.
                    if (i == first_vertex_idx || i == last_vertex_idx)
                    {
                        keepVertices[i] = true;
                        remainingVertices++;
                        continue;
                    }
                }

                // Neighbours come from the original list, not from the vertices kept so far, so a
                // collinear run goes as a whole: for an open (0,0),(1,0),(2,0),(3,0), the middle
                // two are each tested against their own neighbours and, when CheckPointOnLine
                // reports them on the line, only the two ends remain.
                var prevPt = (i == first_vertex_idx) ? poly_src.PointsForDrawing.ElementAt(last_vertex_idx) : poly_src.PointsForDrawing.ElementAt(i - 1);
                var cPt = poly_src.PointsForDrawing.ElementAt(i);
                var nPt = (i < last_vertex_idx) ? poly_src.PointsForDrawing.ElementAt(i + 1) : poly_src.PointsForDrawing.ElementAt(0);

                double percent = double.NaN;
                // When the two neighbours compare equal there is no line to test against, and the
                // vertex is kept.
                if ((prevPt != nPt) && BCGeometry.CheckPointOnLine(cPt, prevPt, nPt, ref percent))
                {
                    keepVertices[i] = false;
                }
                else
                {
                    keepVertices[i] = true;
                    remainingVertices++;
                }
            }

            // Only a polygon is rejected for having too few kept vertices; an open polyline always
            // keeps at least its two ends.
            if ((remainingVertices < 3) && poly_src.IsPolygon)
            {
                return false;
            }

            for (int i = 0; i <= last_vertex_idx; i++)
            {
                if (keepVertices[i])
                {
                    pts.Add(poly_src.PointsForDrawing.ElementAt(i));
                }
            }
            return true;
        }

        public static void RemoveDuplicateVertices(Polyline2D polyline2D, double eps)
        {
            var points = polyline2D.Points;
            var newPts = new List<LORRAVIA2DPoint>(points.Count);
            newPts.Add(points[0]);

            // Each point is compared with its original predecessor, not with the last point kept,
            // so a drifting run collapses: with eps 0.1 and x values 0, 0.08, 0.16, both later
            // points are dropped when IsEqualTo counts points within eps as equal, even though
            // 0.16 lies 0.16 from the kept 0.
            for (int i = 1; i < points.Count; ++i)
            {
                if (!points[i - 1].IsEqualTo(points[i], eps))
                {
                    newPts.Add(points[i]);
                }
            }

            // For a polygon, the first point is compared with the last remaining point,
            // and the last point is dropped when they match: Points ends with the closing
            // vertex (the first point again), so that one or a last vertex equal to the first.
            if (polyline2D.IsPolygon && newPts.Count > 1 && newPts.First().IsEqualTo(newPts[newPts.Count - 1], eps))
            {
                newPts.RemoveLast();
            }

            // The polyline is replaced only when something was removed; a polygon's closing
            // vertex is not one of its vertices.
            if (newPts.Count != points.Count - (polyline2D.IsPolygon ? 1 : 0))
            {
                // Example: a polygon stored as 5 Points (4 vertices plus the closing one) with no
                // repeats leaves newPts at 4, which equals 5 - 1, so the polyline is not touched.
                polyline2D.SetNewPolyline(newPts);
            }
        }

        public static Polyline2D Helper_CreatePolylineCopyButOnlyWithVertexRange(Polyline2D poly_src, int from_v1, int to_v2)
        {
            // The copy is the same kind as the source: an Intersecting2DPolyline stays one, and
            // every other source becomes a LORRAVIA2DPolyline.
            var poly_out =
                (poly_src is Intersecting2DPolyline) ? (new Intersecting2DPolyline(false) as Polyline2D) : (new LORRAVIA2DPolyline(false) as Polyline2D);

            var listPtr = new List<LORRAVIA2DPoint>(poly_src.Points);
            // Trailing points are removed first so that from_v1 and to_v2 still name source
            // positions; the result holds source points from_v1 through to_v2 inclusive. E.g. 6
            // points with from_v1 1 and to_v2 3 lose indices 5 and 4, then the front point,
            // leaving 1, 2, 3.
            for (int i = CollectionUtil.UpperBound(poly_src.Points); i > to_v2; i--)
            {
                listPtr.RemoveAt(i);
            }

            for (int i = 0; i < from_v1; i++)
            {
                listPtr.RemoveAt(0);
            }
            poly_out.SetNewPolyline(listPtr);

            return poly_out;
        }

        public static Polyline2DNode CreateNewNodeFromPolyline(System.Type nodeType, Polyline2D newPoly, string nodeName, CAD2DProject project)
        {
            try
            {
                // The node type needs a public constructor taking (polyline, name, project);
                // otherwise Activator throws, the exception is swallowed and null is returned.
                // Null is also returned when the instance is not a Polyline2DNode or when the
                // constructor itself throws.
                Polyline2DNode newNode = Activator.CreateInstance(nodeType, new object[] { newPoly, nodeName, project }) as Polyline2DNode;
                if (newNode != null)
                {
                    return newNode;
                }
            }
            catch (System.Exception) { }
            return null;
        }

        public static void Helper_ClipPolylineToPolygon(Polyline2DNode nodeToClip, Polyline2D polyToClipTo, CAD2DProject project, double eps, ref List<Polyline2DNode> new_resulting_polys, ref List<(Polyline2DNode, Polyline2DNode, Dictionary<int, int>)> remapInfo)
        {
            var points = nodeToClip.Polyline.Points;

            // edgeInside[i] describes the edge from vertex i to vertex i + 1; a polygon also gets
            // the closing edge from its last vertex back to 0.
            var edgeInside = new List<bool>(nodeToClip.Polyline.Points.Count);
            var newPolys = new List<Polyline2D>();
            bool find_first_outside_edge = false;
            for (int i = 0; i < points.Count; ++i)
            {
                int advIndex = i + 1;
                if (i == CollectionUtil.UpperBound(points))
                {
                    if (!nodeToClip.Polyline.IsPolygon)
                    {
                        continue;
                    }
                    else
                    {
                        advIndex = 0;
                    }
                }
                // An edge is classed by its midpoint only and no crossing point is inserted here,
                // so an edge that is partly inside counts wholly on the side of its midpoint.
                var inside = BCGeometry.InsidePolygon(LORRAVIA2DPoint.AverageOf(points[i], points[advIndex]), polyToClipTo, default(BCGeometry.eBCEdgeFlags), eps);
                edgeInside.Add(inside);
                find_first_outside_edge |= !inside;
            }

            // A polyline with no outside edge is left whole and adds nothing to either output
            // list.
            if (!find_first_outside_edge)
                return;

            var vertexRemap = new List<Dictionary<int, int>>();
            // newPolys is filled only in this branch, for an open polyline, where each run of
            // consecutive inside edges becomes one new polyline.
            if (!nodeToClip.Polyline.IsPolygon)
            {
                int v_start = -1, v_end = -1;
                // Closes the current run, if there is one: it copies vertices v_start..v_end, maps
                // each source index to its position in the copy and resets both markers to -1.
                void tryCreateNewPoly()
                {
                    if ((v_start != -1) && (v_end != -1))
                    {
                        var newPoly = CAD2DGeometryRuleHelpers.Helper_CreatePolylineCopyButOnlyWithVertexRange(nodeToClip.Polyline, v_start, v_end);
                        newPolys.Add(newPoly);

                        var vRemap = new Dictionary<int, int>();
                        for (int i = 0; i <= v_end - v_start; ++i)
                        {
                            vRemap[v_start + i] = i;
                        }
                        vertexRemap.Add(vRemap);

                        v_start = -1;
                        v_end = -1;
                    }
                }

                // Example: edgeInside [T,T,F,T] yields vertices 0..2 when edge 2 is reached (map
                // 0→0, 1→1, 2→2) and, after the loop, vertices 3..4 (map 3→0, 4→1).
                for (int i = 0; i < edgeInside.Count; i++)
                {
                    if (edgeInside[i])
                    {
                        if (v_start == -1)
                        {
                            v_start = i;
                            v_end = i + 1;
                        }
                        else
                        {
                            v_end = i + 1;
                        }
                    }
                    else
                    {
                        tryCreateNewPoly();
                    }
                }
                // Closes a run that reaches the last edge, since no outside edge follows it.
                tryCreateNewPoly();
            }

            // newPolys and vertexRemap are filled together, so index i pairs a piece with its map;
            // a piece whose node cannot be created is dropped together with its map.
            for (int i = 0; i < newPolys.Count; i++)
            {
                var newPoly = newPolys[i];
                // Each new node has the same runtime type and name as the clipped node.
                var newPolyNode = CAD2DGeometryRuleHelpers.CreateNewNodeFromPolyline(nodeToClip.GetType(), newPoly, nodeToClip.Name, project);

                if (newPolyNode != null)
                {
                    new_resulting_polys.Add(newPolyNode);
                    var vRemap = vertexRemap[i];
                    remapInfo.Add((nodeToClip, newPolyNode, vRemap));
                }
            }
        }

        /// <summary>
        /// Example: with is_inside_check false and both nodes of the same type, the text reads
        /// "&lt;pEnt name&gt; cannot cross or be inside another &lt;pExternal name&gt;".
        /// </summary>
        private static string get_err_msg_for_polygon_check(bool is_inside_check, CADNode pEnt, CADNode pExternal)
        {
            StringBuilder str = new StringBuilder();
            if (is_inside_check)
            {
                str.Append($"{pEnt.Name} must be completely inside or cross ");
            }
            else
            {
                str.Append($"{pEnt.Name} cannot cross or be inside ");
            }
            if (pEnt.GetType() == pExternal.GetType())
            {
                str.Append("another ");
            }
            str.Append(pExternal.Name);
            return str.ToString();
        }

        /// <summary>
        /// Returns is_inside_check when poly crosses, lies inside or touches the edge of the
        /// external polygon, and !is_inside_check when it lies outside. The exception is
        /// skip_errors: a polyline with no contact whose tested midpoint is outside then returns
        /// false. error_msg is set when a not-inside check fails, or when an inside check fails and
        /// skip_errors is false.
        /// </summary>
        public static bool Helper_InsideOrCrossingPolygon(Polyline2DNode externalNode, Polyline2D pSimplifiedExternal, Polyline2DNode poly, double eps, bool is_inside_check, bool skip_errors, out string error_msg)
        {
            var externalPoints = pSimplifiedExternal.Points;
            var pointsInPoly = poly.Polyline.Points;
            error_msg = "";

            if (poly != null)
            {
                // A node tested against itself passes.
                if (Object.ReferenceEquals(poly, externalNode))
                {
                    return true;
                }

                bool can_intersect = false;
                double percent_p = 0, percent_e = 0;
                // The edges of poly are consecutive pairs of its Points, ending at the upper
                // bound, while the edges of the external polygon wrap from its last point back to
                // index 0.
                for (var p_idx = 0; p_idx < CollectionUtil.UpperBound(pointsInPoly); p_idx++)
                {
                    var p1 = pointsInPoly.ElementAt(p_idx);
                    var p2 = pointsInPoly.ElementAt(p_idx + 1);
                    for (var e_idx = 0; e_idx < externalPoints.Count; e_idx++)
                    {
                        int nEdgeAdv = (e_idx < CollectionUtil.UpperBound(externalPoints)) ? e_idx + 1 : 0;

                        if (BCGeometry.CanLinesIntersect(p1.X, p1.Y, p2.X, p2.Y, externalPoints[e_idx].X, externalPoints[e_idx].Y, externalPoints[nEdgeAdv].X, externalPoints[nEdgeAdv].Y, out percent_p, out percent_e))
                        {
                            can_intersect = true;
                            // A percent_p strictly between 0 and 1 counts as a crossing and
                            // decides at once; a contact at exactly 0 or 1 only sets
                            // can_intersect.
                            if (percent_p > 0 && percent_p < 1)
                            {
                                if (!is_inside_check)
                                {
                                    error_msg = CAD2DGeometryRuleHelpers.get_err_msg_for_polygon_check(is_inside_check, poly, externalNode);
                                }
                                return is_inside_check;
                            }
                        }
                    }
                }

                if (can_intersect)
                {
                    // After a contact without a crossing, the first poly edge whose midpoint is
                    // inside or on the external boundary makes poly count as inside.
                    for (int p_idx = 0; p_idx < CollectionUtil.UpperBound(pointsInPoly); p_idx++)
                    {
                        LORRAVIA2DPoint avg = LORRAVIA2DPoint.AverageOf(pointsInPoly.ElementAt(p_idx), pointsInPoly.ElementAt(p_idx + 1));
                        if (BCGeometry.InsidePolygon(avg.X, avg.Y, externalPoints, BCGeometry.eBCEdgeFlags.INSIDE | BCGeometry.eBCEdgeFlags.EDGE, eps))
                        {
                            if (!is_inside_check)
                            {
                                error_msg = CAD2DGeometryRuleHelpers.get_err_msg_for_polygon_check(is_inside_check, poly, externalNode);
                            }
                            return is_inside_check;
                        }
                    }
                }
                else
                {
                    // With no contact at all, the midpoint of the first edge decides for the whole
                    // polyline, so poly must have at least two points here.
                    LORRAVIA2DPoint avg = LORRAVIA2DPoint.AverageOf(pointsInPoly.ElementAt(0), pointsInPoly.ElementAt(1));
                    if (BCGeometry.InsidePolygon(avg.X, avg.Y, externalPoints, BCGeometry.eBCEdgeFlags.INSIDE | BCGeometry.eBCEdgeFlags.EDGE, eps))
                    {
                        if (!is_inside_check)
                        {
                            error_msg = CAD2DGeometryRuleHelpers.get_err_msg_for_polygon_check(is_inside_check, poly, externalNode);
                        }
                        return is_inside_check;
                    }
                    else
                    {
                        // With skip_errors, an outside polyline returns false here, before any
                        // error message is built.
                        if (skip_errors)
                            return false;
                    }
                }

                if (is_inside_check && !skip_errors)
                {
                    error_msg = CAD2DGeometryRuleHelpers.get_err_msg_for_polygon_check(is_inside_check, poly, externalNode);
                }

                // Reached when no tested midpoint was inside: lying outside satisfies only the
                // not-inside check.
                return !is_inside_check;
            }
            return false;
        }
    }
}
