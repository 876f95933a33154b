/*
 * Helpers for the RS2 exporter that turn 2D section polylines into boundary sections, with
 * geometry and formatting support. GeometryCleanUpAndProduceCorrectBoundaries indexes every vertex
 * in a UniqueVertexDictionary and splits crossing edges through
 * EdgeGroupInteractionAndRecordUnused and EdgeInteraction. It then chains the edges back into
 * polylines with ConvertEdgesToBoundaries and picks one closed loop as the external boundary.
 * WriteBoundary and WriteNewProjectSettings emit text through the shared _fw writer, whose
 * StartSection and EndSection calls must balance. Further helpers find a triangle lying inside a
 * region, translate boundaries, look up material indices, and convert 3D vectors to angles
 * measured from the section strike.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using CM2Util;
using DevExpress.Utils;
using EyeshotExtensions;
using LORRAVIA;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Matrix = devDept.Geometry.Matrix;
using Point = System.Windows.Point;
using Vector3D = devDept.Geometry.Vector3D;
using devDept.Geometry;
#endregion

namespace RS3
{
    /// <summary>
    /// Exporter class that writes RS2 file to export as single section
    /// </summary>
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// Converts RFC InterpolationMethod to RS2 RS2InterpolationMethods
        /// </summary>
        private RS2Interop.RS2InterpolationMethods RFCInterpolationMethodToRS2Interpolation(
            EvviVik.RFCInterpolationType method)
        {
            // Other interpolation types fall back to the same RS2 method as inverse distance, so every
            // input maps to a defined RS2 value.
            switch (method)
            {
                case EvviVik.RFCInterpolationType.InverseDistance:
                    return RS2Interop.RS2InterpolationMethods.ContourSearchDW2;
                default:
                    return RS2Interop.RS2InterpolationMethods.ContourSearchDW2;
            }
        }



        #region work in progress

        // For version 11 and earlier the rs2 file version was written as an int.  In version 11.002 we made a small incremental change and the project version became 11.002.  
        // But there was no change to the data format itself.  So when we convert from RSP2 to RS3, if the file version is 11.002, we will need to change the version 
        // to 11 so that RS3 will read it.
        public static double RS2_FILE_VERSION = 11.002;

        /// <summary>
        /// Writes the "new proj settings" section from _project.AnalysisSetting and always returns
        /// true. Load_Step_option is 0 when load_step_type is 0 or LoadFixed, and 1 otherwise.
        /// Load_Step_Number carries NumberLoadSteps only for LoadFixed and is 0 for every other
        /// type.
        /// </summary>
        private bool WriteNewProjectSettings()
        {
            AnalysisSettings settings = _project.AnalysisSetting;
            _fw.Write("\n");
            _fw.StartSection("new proj settings");

            int loadStepOption = settings.load_step_type == 0
                                 || settings.load_step_type.Equals(AnalysisSettings.LoadStepType.LoadFixed)
                                     ? 0
                                     : 1;

            _fw.Item("Load_Step_option", loadStepOption);
            _fw.Item("Iterations_min", settings.IterationsMin);
            _fw.Item("m_load_increment_initial", settings.LoadIncrementInitial);
            _fw.Item("m_load_increment_minimum", settings.LoadIncrementMin);
            _fw.Item("m_load_increment_maximum", settings.LoadIncrementMax);
            _fw.Item("m_iterations_track_convergence", settings.IterationsTrackConvergence);
            _fw.Item("m_scale_force_increment_down_val", settings.ScaleForceIncrementDownVal);
            _fw.Item("m_scale_force_increment_up_val", settings.ScaleForceIncrementUpVal);
            // Written as a fixed "no" and not read from the settings.
            _fw.Item("improved_yield_stress", "no");
            int loadStepNumber = (settings.load_step_type.Equals(AnalysisSettings.LoadStepType.LoadFixed)
                                             ? settings.NumberLoadSteps
                                             : 0);
            _fw.Item("Load_Step_Number", loadStepNumber);

            _fw.EndSection();
            return true;
        }

        /// <summary>
        /// Emits one "boundary N" section: a type string in quotes, a "dpoint array" of vertices,
        /// and empty discretization, traction and arc segment sections. A null boundary writes
        /// nothing. A non-null list must hold at least one point, because First and Last are called
        /// on it.
        /// </summary>
        private void WriteBoundary(int boundaryCounter, List<Point> boundary, string boundaryPurpose, bool isExternal)
        {
            if (boundary == null)
            {
                return;
            }

            _fw.StartSection("boundary " + boundaryCounter);

            _fw.Item("type", "\"" + boundaryPurpose + "\"");

            _fw.StartSection("vertices");
            _fw.StartSection("dpoint array");
            var start = boundary.First();
            var end = boundary.Last();
            // Point equality compares X and Y exactly. List.Remove deletes the first equal
            // element, which is index 0. The caller's list is modified and then starts at its
            // second vertex, but it still describes the same polygon without the repeated closing
            // point.
            if (isExternal && start == end)
            {
                boundary.Remove(end);
            }

            _fw.Item("num points", boundary.Count);

            for (int i = 0; i < boundary.Count; i++)
            {
                var x = boundary[i].X;
                var y = boundary[i].Y;
                // Keys run from 0 to Count - 1. Coordinates use the invariant culture, so the
                // decimal separator is always '.', and X and Y are joined by ", ".
                _fw.Item(i.ToString(), x.ToString(CultureInfo.InvariantCulture) + ", " + y.ToString(CultureInfo.InvariantCulture));
            }


            // The first call closes "dpoint array" and the second closes "vertices". The section
            // order must mirror the StartSection calls above.
            _fw.EndSection();
            _fw.EndSection();

            _fw.StartSection("segment vertex data");
            _fw.StartSection("discretizations");
            _fw.EndSection();

            _fw.StartSection("tractions");
            _fw.EndSection();

            _fw.StartSection("arc_segments");
            _fw.EndSection();
            _fw.EndSection();

            _fw.EndSection();

        }



        // currently not works fine to determine external and internal boundaries if the boundary has passthrough vertice
        private void GeometryCleanUpAndProduceCorrectBoundaries(List<List<Point>> boundaries,
                                                                out List<Point> externalBoundary,
                                                                out List<List<Point>> internalPaths)
        {
            // Both outputs are assigned before the null check, as out parameters require. A null
            // input therefore yields null for both.
            externalBoundary = null;
            internalPaths = null;
            if (boundaries == null)
            {
                return;
            }

            // make an external and several internal cut paths
            var dictionary = new UniqueVertexDictionary();

            var externalPath = new List<Tuple<int, int>>();

            var minX = double.MaxValue;
            var maxX = double.MinValue;
            var minY = double.MaxValue;
            var maxY = double.MinValue;
            // One pass collects the bounding box used by the fallback rectangle below. It also
            // registers every vertex, so the edges can be compared as index pairs.
            foreach (var boundary in boundaries)
            {
                foreach (var vertex in boundary)
                {
                    minX = Math.Min(minX, vertex.X);
                    maxX = Math.Max(maxX, vertex.X);
                    minY = Math.Min(minY, vertex.Y);
                    maxY = Math.Max(maxY, vertex.Y);
                    dictionary.Add(vertex);
                }
            }

            var boundaryEdges = new List<Tuple<Tuple<int, int>, bool>>();
            foreach (var boundary in boundaries)
            {
                var tempEdges = new List<Tuple<Tuple<int, int>, bool>>();
                // Consecutive points form edges, so a closed polyline must repeat its first point
                // for its closing edge to exist. Edges whose two ends map to the same index have
                // zero length and are skipped.
                for (int i = 0; i < boundary.Count - 1; ++i)
                {
                    var start = dictionary.IndexOf(boundary[i]);
                    var end = dictionary.IndexOf(boundary[i + 1]);
                    if (start == end)
                    {
                        continue;
                    }
                    tempEdges.Add(new Tuple<Tuple<int, int>, bool>(new Tuple<int, int>(start, end), false));
                }


                // Each new polyline's edges are split against all edges gathered so far. Shared
                // segments are appended to boundaryEdges with the flag true, and the new edges are
                // added only after this intersection step.
                EdgeGroupInteractionAndRecordUnused(dictionary, boundaryEdges, tempEdges);
                boundaryEdges.AddRange(tempEdges);
            }


            // Unflagged edges are candidates for the external outline. Flagged shared segments
            // become internal paths.
            externalPath = boundaryEdges.Where(t => !t.Item2).Select(t => t.Item1).ToList();
            var internalPathEdges = boundaryEdges.Where(t => t.Item2).Select(t => t.Item1).ToList();
            ConvertEdgesToBoundaries(dictionary, externalPath, out var externalPaths);

            var closedPath = new List<List<Point>>();
            foreach (var p in externalPaths)
            {
                // A chain counts as closed when ConvertEdgesToBoundaries brought it back to its
                // starting vertex.
                if (p.First().Equals(p.Last()))
                {
                    closedPath.Add(p);
                }
            }
            var contourTreeNode = new ContourTreeNode();
            foreach (var p in closedPath)
            {
                var node = new ContourTreeNode();
                node.Contour = p;
                contourTreeNode.AddContour(node);
            }
            if (contourTreeNode.InnerContourNodes.Any())
            {
                // Among the root's InnerContourNodes, the contour with the most vertices is
                // chosen. On a tie the comparison keeps node2, so the later node wins.
                externalBoundary = contourTreeNode.InnerContourNodes.Aggregate((node1, node2) => node1.Contour.Count > node2.Contour.Count ? node1 : node2).Contour;
            }

            if (externalBoundary == null)
            {
                // Fallback when no closed loop exists: the bounding box is traced as (minX,minY),
                // (maxX,minY), (maxX,maxY), (minX,maxY) and back to the first corner.
                var corner1 = new Point(minX, minY);
                var corner2 = new Point(maxX, minY);
                var corner3 = new Point(minX, maxY);
                var corner4 = new Point(maxX, maxY);
                externalBoundary = new List<Point>();
                externalBoundary.Add(corner1);
                externalBoundary.Add(corner2);
                externalBoundary.Add(corner4);
                externalBoundary.Add(corner3);
                externalBoundary.Add(corner1);
            }
            else
            {
                // Removal is by reference, so only the selected list leaves externalPaths.
                externalPaths.Remove(externalBoundary);
            }


            ConvertEdgesToBoundaries(dictionary, internalPathEdges, out var paths);
            // Every chain except the selected external boundary ends up as an internal path,
            // whether open or closed.
            paths.AddRange(externalPaths);
            internalPaths = paths;


        }
        
        /// <summary>
        /// Tries consecutive triples (p1, p2, p3) along the boundary and returns the first triple
        /// that passes all checks. It returns null for fewer than three points, and an empty list
        /// when no triple qualifies.
        /// </summary>
        private List<Point> GetTriangleInRegion(List<Point> boundary)
        {
            var triangle = new List<Point>();

            if (boundary.Count < 3)
            {
                return null;
            }
            
            
            for (int i = 0; i < boundary.Count - 2; i++)
            {
                var p1 = boundary[i];
                var p2 = boundary[i + 1];
                var p3 = boundary[i + 2];

                // can't be three points on one line
                if (Geometry2DHelper.AreThreePointsOnOneLine(p1,p2,p3))
                {
                    continue;
                }

                // inner points can't be out of boundary
                var innerPoint = new Point((p1.X + p3.X) / 2, (p1.Y + p3.Y) / 2);
                // The test point is the midpoint of p1 and p3. For example, p1 (0,0) and p3 (1,1)
                // give (0.5,0.5). The point is accepted only when IsPointInRegion returns a value
                // above zero.
                if (!(Geometry2DHelper.IsPointInRegion(innerPoint, boundary.ToArray()) > 0))
                {
                    continue;
                }

                // edge of triangle can't cross the boundary
                var innerNotInEdge = false;
                // The candidate is closed by repeating p1, matching the closed-ring form used for
                // the boundary. Any boundary vertex that scores exactly 1 against this triangle
                // rejects it.
                var triangleTemp = new List<Point>() { p1, p2, p3, p1 };
                foreach (var vertex in boundary)
                {
                    if (Geometry2DHelper.IsPointInRegion(vertex, triangleTemp.ToArray()) == 1)
                    {
                        innerNotInEdge = true;
                        break;
                    }
                }

                if (innerNotInEdge)
                {
                    continue;
                }

                triangle.Add(p1);
                triangle.Add(p2);
                triangle.Add(p3);

                break;
            }
            return triangle;
        }

        /// <summary>
        /// Finds a triangle built from one outer edge and one inner-boundary vertex, so the
        /// triangle bridges the outer ring and a hole. Without holes it delegates to
        /// GetTriangleInRegion. It returns null when the outer list has three or fewer points, and
        /// an empty list when no candidate passes.
        /// </summary>
        private List<Point> GetTriangleInContourRegion(List<Point> outerBoundary, List<List<Point>> innerBoundaries)
        {

            // if there is not inner boundary ,cut the outer boundary as a regular polygon
            if (innerBoundaries == null || innerBoundaries.Count == 0 || innerBoundaries.Sum(ib => ib.Count) == 0)
            {
                return GetTriangleInRegion(outerBoundary);
            }

          

            var triangle = new List<Point>();
            var allPoints = new List<Point>();
            // The edges come from consecutive pairs in each list. The closing edges of a ring
            // exist only if the lists repeat their first point.
            var allEdges = new List<Tuple<Point, Point>>();
            allPoints.AddRange(outerBoundary);
            for (int j = 0; j < outerBoundary.Count - 1; j++)
            {
                allEdges.Add(Tuple.Create(outerBoundary[j],outerBoundary[j+1]));
            }
            for(int i = 0; i < innerBoundaries.Count; i++ )
            {
                allPoints.AddRange(innerBoundaries[i]);
                for(int j = 0; j < innerBoundaries[i].Count - 1; j++)
                {
                    allEdges.Add(Tuple.Create(innerBoundaries[i][j], innerBoundaries[i][j + 1]));
                }
            }

            // A closed triangle with its first point repeated has four entries, so three or fewer
            // means there is no usable polygon.
            if (outerBoundary.Count <= 3)
            {
                return null;
            }

            // search the outer boundary

            for (int o = 0; o < outerBoundary.Count - 1; o++)
            {
                var po1 = outerBoundary[o];
                var po2 = outerBoundary[o + 1];

                for (int i = 0; i < innerBoundaries.Count; i++)
                {
                    var ib = innerBoundaries[i];

                    for (int j = 0; j < ib.Count; j++)
                    {
                        var pi = ib[j];

                        // can't be three points on one line
                        if (Geometry2DHelper.AreThreePointsOnOneLine(po1, po2, pi))
                        {
                            continue;
                        }

                        // edge of triangle can't cross the boundary

                        var innerNotInEdge = false;
                        var triangleTemp = new List<Point>() { po1, po2, pi, po1 };
                        // Vertices of the outer and all inner boundaries are tested, not only
                        // those of the outer ring.
                        foreach (var vertex in allPoints)
                        {
                            if (Geometry2DHelper.IsPointInRegion(vertex, triangleTemp.ToArray()) == 1)
                            {
                                innerNotInEdge = true;
                                break;
                            }
                        }

                        if (innerNotInEdge)
                        {
                            continue;
                        }

                        var e1 = Tuple.Create(po1, pi);
                        var e2 = Tuple.Create(po2, pi);
                        var interaction = false;
                        foreach(var edge in allEdges)
                        {
                            Tuple<Point, Point> c1, c2;
                            // Both new sides, outer-to-inner, must touch no existing edge. Any
                            // result other than None, including a shared endpoint,
                            // rejects the candidate.
                            if(Geometry2DHelper.EdgeInteraction(e1,edge,out _,out _,out c1)!= EdgesInteractState.None
                                || Geometry2DHelper.EdgeInteraction(e2,edge,out _, out _, out c2) != EdgesInteractState.None)
                            {
                                interaction = true;
                                break;
                            }
                        }

                        if (interaction)
                        {
                            continue;
                        }

                        triangle.Add(po1);
                        triangle.Add(po2);
                        triangle.Add(pi);

                        // Returns the first candidate found, searching outer edges in order and
                        // then inner vertices.
                        return triangle;
                    }
                }
            }

            return triangle;
        }

        /// <summary>
        /// Classifies a triangle against a boundary by its centroid and vertices. For example,
        /// (0,0), (3,0), (0,3) give the centroid (1,1). It returns -1 when the centroid scores
        /// below zero or any vertex scores -1. Otherwise it returns 1 when some vertex scores 1,
        /// and 0 when none does.
        /// </summary>
        private int IsTriangleInRegion(List<Point> triangle, List<Point> boundary)
        {
            var resultType = 0;
            var innerPoint = new Point()
            {
                X = (triangle[0].X + triangle[1].X + triangle[2].X) / 3,
                Y = (triangle[0].Y + triangle[1].Y + triangle[2].Y) / 3
            };

            if (Geometry2DHelper.IsPointInRegion(innerPoint, boundary.ToArray()) < 0)
            {
                return -1;
            }

            foreach (var vertex in triangle)
            {
                var interactType = Geometry2DHelper.IsPointInRegion(vertex, boundary.ToArray());
                if (interactType == -1)
                {
                    resultType = -1;
                    break;
                }
                if (interactType == 1)
                {
                    resultType = 1;
                }
            }

            return resultType;
        }

        /// <summary>
        /// Returns the 1-based position of the first item in the collection view whose properties
        /// equal the material, or -1 when none does. For example, a match on the third item returns
        /// 3. The view is enumerated in its current order, so its sorting and filtering decide the
        /// index.
        /// </summary>
        private int GetOneBasedMatIndexFromLst(MaterialData material, ICollectionView materialLibrary)
        {
            var index = 1;

            foreach (MaterialData item in materialLibrary)
            {
                if (material.IsPropertyEqual(item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }


        /// <summary>
        /// Direction-insensitive check: Tuple equality compares the items by value, so (2,5) also
        /// matches a stored (5,2).
        /// </summary>
        private bool ContainsEdge(List<Tuple<int, int>> edges, Tuple<int, int> edge)
        {
            var reverse = new Tuple<int, int>(edge.Item2, edge.Item1);
            if (edges.Contains(edge)
                || edges.Contains(reverse))

            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves the index pairs to points, runs Geometry2DHelper.EdgeInteraction, and converts
        /// every resulting piece back to index pairs. Piece endpoints are added to the dictionary,
        /// so new intersection points receive indices. The shared dictionary grows as a side effect
        /// that later callers rely on.
        /// </summary>
        public EdgesInteractState EdgeInteraction(UniqueVertexDictionary vertices, Tuple<int, int> edge1, Tuple<int, int> edge2, out List<Tuple<int, int>> edge1Segments, out List<Tuple<int, int>> edge2Segments,out Tuple<int, int> commonSegment)
        {
            edge1Segments = new List<Tuple<int, int>>();
            edge2Segments = new List<Tuple<int, int>>();
            commonSegment = null;
            Point p1 = vertices[edge1.Item1], p2 = vertices[edge1.Item2], p3 = vertices[edge2.Item1], p4 = vertices[edge2.Item2];
            var interactionType = Geometry2DHelper.EdgeInteraction(Tuple.Create(p1, p2), Tuple.Create(p3, p4), out var newEdge20, out var newEdge21, out Tuple<Point, Point> comSegment);
            foreach(var edge20 in newEdge20)
            {
                vertices.Add(edge20.Item1);
                vertices.Add(edge20.Item2);
                edge1Segments.Add(new Tuple<int, int>(vertices.IndexOf(edge20.Item1), vertices.IndexOf(edge20.Item2)));
            }

            foreach(var edge21 in newEdge21)
            {
                vertices.Add(edge21.Item1);
                vertices.Add(edge21.Item2);
                edge2Segments.Add(new Tuple<int, int>(vertices.IndexOf(edge21.Item1), vertices.IndexOf(edge21.Item2)));
            }
            if(comSegment != null)
            {
                vertices.Add(comSegment.Item1);
                vertices.Add(comSegment.Item2);
                commonSegment = new Tuple<int, int>(vertices.IndexOf(comSegment.Item1), vertices.IndexOf(comSegment.Item2));
            }
            return interactionType;
        }



        /// <summary>
        /// Compares each edge of edges2 with every edge of edges1. On an Intersect result, both
        /// edges are replaced by their pieces, or removed when there are none, and each piece keeps
        /// its parent's flag. Any common segment is appended to edges1 with the flag true. Other
        /// interaction states leave both lists unchanged.
        /// </summary>
        private void EdgeGroupInteractionAndRecordUnused(UniqueVertexDictionary vertices, List<Tuple<Tuple<int, int>, bool>> edges1, List<Tuple<Tuple<int, int>, bool>> edges2)
        {
            Tuple<Tuple<int, int>, bool> edge1, edge2;
            List<Tuple<int, int>> edge1Segments, edge2Segments;
            Tuple<int, int> commonSegment = null;

            for (int j = 0; j < edges2.Count; j++)
            {
                edge2 = edges2[j];
                for (int i = 0; i < edges1.Count; i++)
                {
                    edge1 = edges1[i];
                    var interactionType = EdgeInteraction(vertices, edge1.Item1, edge2.Item1, out edge1Segments, out edge2Segments, out commonSegment);
                    if (interactionType == EdgesInteractState.Intersect)
                    {
                        if (edge1Segments.Count != 0)
                        {
                            edges1.Remove(edge1);
                            var edge1Subs = edge1Segments.Select(e => new Tuple<Tuple<int, int>, bool>(e, edge1.Item2)).ToList();
                            edges1.AddRange(edge1Subs);
                            i--;
                        }                        
                        else
                        {
                            edges1.Remove(edge1);
                            i--;
                        }


                        if (edge2Segments.Count != 0)
                        {
                            edges2.Remove(edge2);
                            var edge2Subs = edge2Segments.Select(e => new Tuple<Tuple<int, int>, bool>(e, edge2.Item2)).ToList();
                            edges2.AddRange(edge2Subs);
                            // The replaced edge is gone and its pieces sit at the end of the list.
                            // Stepping j back makes the loop retry the edge that moved into slot
                            // j. The appended pieces are compared again later in the same pass.
                            j--;
                        }
                        else
                        {
                            edges2.Remove(edge2);
                            j--;
                        }

                        if(commonSegment == null)
                        {
                            break;
                        }

                        edges1.Add(Tuple.Create(commonSegment, true));
                        // After a replacement, edges2[j] has changed, so the inner scan stops and
                        // resumes with the next outer iteration.
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Greedily chains index edges into polylines, consuming the input list until it is empty.
        /// Each chain starts from the first remaining edge. It then repeatedly attaches any edge
        /// touching the tail and, failing that, the head, in either orientation, until no edge
        /// fits.
        /// </summary>
        private void ConvertEdgesToBoundaries(UniqueVertexDictionary vertices, List<Tuple<int, int>> edges, out List<List<Point>> boundaries)
        {
            boundaries = new List<List<Point>>();

            var boundariesInInt = new List<List<int>>();


            while (edges.Count > 0)
            {

                Deque<int> boundary = new Deque<int>();

                int headVertex;
                int tailVertex;

                headVertex = edges[0].Item1;
                tailVertex = edges[0].Item2;
                boundary.PushBack(edges[0].Item1);
                boundary.PushBack(edges[0].Item2);

                // Every outer iteration removes at least this seed edge, so the outer loop always
                // terminates.
                edges.Remove(edges[0]);

                while (edges.Count > 0)
                {
                    var arrayRenewed = false;
                    for (int i = 0; i < edges.Count; i++)
                    {
                        var edge = edges[i];
                        // For example, (0,1), (1,2), (2,0) grow the chain to 0,1 then 0,1,2 then
                        // 0,1,2,0. Its equal first and last points mark it as closed for the
                        // caller.
                        if (edge.Item1 == tailVertex)
                        {
                            boundary.PushBack(edge.Item2);
                            edges.Remove(edge);
                            i--;
                            tailVertex = edge.Item2;
                            arrayRenewed = true;
                            break;
                        }
                        if (edge.Item2 == tailVertex)
                        {
                            boundary.PushBack(edge.Item1);
                            edges.Remove(edge);
                            i--;
                            tailVertex = edge.Item1;
                            arrayRenewed = true;
                            break;
                        }
                        if (edge.Item1 == headVertex)
                        {
                            boundary.PushFront(edge.Item2);
                            edges.Remove(edge);
                            i--;
                            headVertex = edge.Item2;
                            arrayRenewed = true;
                            break;
                        }

                        if (edge.Item2 == headVertex)
                        {
                            boundary.PushFront(edge.Item1);
                            edges.Remove(edge);
                            i--;
                            headVertex = edge.Item1;
                            arrayRenewed = true;
                            break;
                        }

                    }

                    if (!arrayRenewed)
                    {
                        break;
                    }
                }


                boundariesInInt.Add(boundary.ToList());
            }

            foreach (var boundaryInInt in boundariesInInt)
            {
                var boundaryF = new List<Point>();
                foreach (var vertex in boundaryInInt)
                {
                    boundaryF.Add(vertices[vertex]);
                }
                boundaries.Add(boundaryF);
            }
        }
        /// <summary>
        /// Returns the component-wise minimum of X and Y, which need not be an actual vertex. For
        /// example, (2,5) and (4,1) give (2,1). With no vertices the result stays at
        /// (double.MaxValue, double.MaxValue).
        /// </summary>
        private Point FindBottomLeftCorner(List<List<Point>> boundaries)
        {

            Point bottomLeftCorner = new Point(double.MaxValue, double.MaxValue);
            foreach (var boundary in boundaries)
            {
                foreach (var vertex in boundary)
                {
                    bottomLeftCorner.X = vertex.X < bottomLeftCorner.X ? vertex.X : bottomLeftCorner.X;
                    bottomLeftCorner.Y = vertex.Y < bottomLeftCorner.Y ? vertex.Y : bottomLeftCorner.Y;
                }
            }

            return bottomLeftCorner;
        }

        /// <summary>
        /// Builds new lists and leaves the input unchanged. A null input gives an empty list.
        /// </summary>
        private List<List<Point>> TranslateBoundaries(List<List<Point>> boundaries, Point translate)
        {
            var translateBoundaries = new List<List<Point>>();
            if (boundaries != null)
            {
                foreach (var boundary in boundaries)
                {
                    translateBoundaries.Add(TranslateBoundary(boundary, translate));
                }
            }
            return translateBoundaries;
        }

        /// <summary>
        /// Adds the offset to each point. For example, (3,4) moved by (-2,-1) becomes (1,3). A null
        /// boundary yields an empty list.
        /// </summary>
        private List<Point> TranslateBoundary(List<Point> boundary, Point translate)
        {
            var translateBoundary = new List<Point>();
            if (boundary != null)
            {
                foreach (var vertex in boundary)
                {
                    var newVertex = new Point(vertex.X + translate.X, vertex.Y + translate.Y);
                    translateBoundary.Add(newVertex);
                }
            }
            return translateBoundary;
        }

        #endregion

        /// <summary>
        /// Turns a plane normal into an angle relative to the strike direction. Strike is converted
        /// from degrees to a unit vector (cos, sin, 0). It returns false with angle 0 when the
        /// cross product is shorter than 0.0001, which happens when the normal is nearly parallel
        /// to the strike.
        /// </summary>
        private bool PlaneNormalToAngleCCWFromHorizon(Vector3D normal, SingleSectionData section, out double angle)
        {
            var strikeRad = Math.PI * section.Strike / 180;
            var unitVectorStrike = new Vector3D(Math.Cos(strikeRad), Math.Sin(strikeRad), 0);
            // Flipping the normal to point upward makes opposite normals of the same plane give
            // the same angle.
            if (normal.Z < 0)
            {
                normal *= -1;
            }
            // For example, strike 0 gives (1,0,0). With normal (0,0,1), the cross product is
            // (0,-1,0), and its AngleFromXY is converted from radians to degrees below.
            var temp = Vector3D.Cross(unitVectorStrike, normal);
            if (temp.Length < 0.0001)
            {
                angle = 0;
                return false;
            }
            angle = temp.AngleFromXY;
            angle = angle * 180 / Math.PI;
            return true;
        }

        /// <summary>
        /// Measures a vector's angle within the plane perpendicular to the strike. It returns false
        /// with angle 0 when the vector is nearly parallel to the strike.
        /// </summary>
        private bool VectorToAngleCCWFromHorizon(Vector3D vect, SingleSectionData section, out double angle)
        {
            var strikeRad = Math.PI * section.Strike / 180;
            var eVec = new Vector3D(Math.Cos(strikeRad), Math.Sin(strikeRad), 0);
            // The double cross product removes the vector's component along the strike. The
            // divisions by eVec.Length are by 1, because eVec is a unit vector. For example,
            // strike 0 and vect (1,0,1) give (0,0,1). Against the horizon (0,-1,0), that is 90
            // degrees.
            var final = Vector3D.Cross(eVec, Vector3D.Cross(vect, eVec) / eVec.Length) / eVec.Length;
            if (final.Length < 0.0001)
            {
                angle = 0;
                return false;
            }
            // The horizontal reference is the strike vector rotated by -90 degrees in plan view.
            // AngleTo is unsigned, so downward vectors are measured the other way round, giving a
            // result between 0 and 360.
            var horizon = new Vector3D(eVec.Y, -eVec.X, 0);
            final.Normalize();
            horizon.Normalize();
            angle = horizon.AngleTo(final);
            if (final.Z < 0)
            {
                angle = 2 * Math.PI - angle;
            }
            angle = angle * 180 / Math.PI;
            return true;
        }


        #region Nested type: DelimitedStringBuilder

        /// <summary>
        /// Accumulates values, each preceded by the delimiter, so the text starts with it. For
        /// example, adding "a" and then "b" with ',' yields ",a,b".
        /// </summary>
        private class DelimitedStringBuilder
        {
            readonly char _delimiter;
            readonly StringBuilder _builder;

            public DelimitedStringBuilder(char delimiter)
            {
                _delimiter = delimiter;
                _builder = new StringBuilder();
            }

            public void Add(string s)
            {
                _builder.Append(_delimiter);
                _builder.Append(s);
            }

            public override string ToString()
            {
                return _builder.ToString();
            }

            /// <summary>
            /// Copies the existing text into a new builder before adding, so the left operand is
            /// left unchanged.
            /// </summary>
            public static DelimitedStringBuilder operator +(DelimitedStringBuilder builder, string other)
            {
                var result = new DelimitedStringBuilder(builder._delimiter);
                result._builder.Append(builder._builder);
                result.Add(other);
                return result;
            }

            public static DelimitedStringBuilder operator +(DelimitedStringBuilder builder, int other)
            {
                return builder + other.ToString();
            }

            public static DelimitedStringBuilder operator +(DelimitedStringBuilder builder, bool other)
            {
                // Booleans are written as 1 or 0.
                return builder + (other ? 1 : 0);
            }

            public static DelimitedStringBuilder operator +(DelimitedStringBuilder builder, double other)
            {
                // The parameterless ToString formats with the current culture, so the culture
                // decides the decimal separator.
                return builder + other.ToString();
            }
        }
        #endregion
    }
}
