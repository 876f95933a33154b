/*
 * Writes the geometry blocks of a Slide section export file: anisotropic surfaces, weak layers,
 * slope, exterior, anchors and forces. Each block starts with a label line and normally ends with
 * a blank line. Points arrive in 2D section coordinates and are written either as 1-based indices
 * into the shared UniqueVertexDictionary or as raw coordinates. 3D data, such as anisotropic
 * surface orientation and load direction, is brought into the section frame through the section's
 * 2D-to-3D transform and its inverse. CalculateSlopeAndExterior uses CalculateSlopeLimits to pick
 * the slope run of the external boundary, and its lists feed WriteSlope, WriteExterior and
 * GetSlopeLimitsFromCompletelyInside3DLimit. Anisotropic surface IDs persist in
 * _lstAnisoSurfaceIDs and _dictAnisoUIDtoID across calls.
 */
using Geometer = LORRAVIA.Geometer;
using NormalSectionData = LORRAVIA.NormalSectionData;
using RockProjectData = LORRAVIA.RockProjectData;
using SectionDataNode = LORRAVIA.SectionDataNode;
using SectionPlaneMaterial = LORRAVIA.SectionPlaneMaterial;
using SimpleFileReader = LORRAVIA.SimpleFileReader;
using SimpleFileWriter = LORRAVIA.SimpleFileWriter;
using SoilMaterial = LORRAVIA.SoilMaterial;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : LORRAVIA.PlanarSectionExporter
    {
        /// <summary>
        /// Writes one entry per anisotropic surface: its vertex indices, its ID and, for each
        /// segment between consecutive points, the orientation of the mesh face that segment lies
        /// on. Returns false as soon as a segment's face cannot be found or an entry has no points,
        /// which can leave a partly written entry in the file. A null list writes nothing and
        /// succeeds.
        /// </summary>
        private bool WriteAnisotropicSurfaces(SimpleFileWriter fileWriter, List<Tuple<LORRAVIA.GeometryNode, List<Point>>> anisotropicSurfaces, LORRAVIA.UniqueVertexDictionary vertexDict, SlideSectionPlaneNodeData singleSectionData)
        {
            // Null means there are no surfaces to export, which is not treated as an error.
            if (anisotropicSurfaces is null)
                return true;

            fileWriter.WriteLine("3d anisotropic surfaces:");
            LORRAVIA.PropertyData anisopertyData;
            foreach (var item in anisotropicSurfaces)
            {
                // Only these two node kinds carry the property whose ID is mapped at the end of
                // the loop; any other node is skipped without writing anything.
                if (item.Item1 is LORRAVIA.AnisotropicSurfaceGeometryNode)
                    anisopertyData = (item.Item1 as LORRAVIA.AnisotropicSurfaceGeometryNode).current_property;
                else if (item.Item1 is LORRAVIA.AnisotropicSurfaceByLocationNode)
                    anisopertyData = (item.Item1 as LORRAVIA.AnisotropicSurfaceByLocationNode).current_property;
                else
                    continue;

                string uid = item.Item1.UID;
                // The same UID always maps to the same number, so a surface seen in several calls
                // keeps one ID.
                int id = GenerateAnisotropicSurfaceID(uid);

                // The surface's 3D mesh is used below to find which triangle each section segment
                // lies on.
                var mesh = LORRAVIA.Geometer.ConvertToMesh(item.Item1.CleanEntity);
                var Dips = new List<double>();
                var dip_directions = new List<double>();
                fileWriter.Write("  ");
                fileWriter.Write("unique_id: " + uid + "  vertices: [");
                // Vertices are written as 1-based indices, and each segment between point i and
                // i+1 gets one dip and one direction, so n points give n-1 orientation values.
                for (int i = 0; i < item.Item2.Count; i++)
                {
                    var point = item.Item2[i];
                    if (i < item.Item2.Count - 1)
                    {
                        //for a single cutplane, write out the plane dip and dip direction
                        var XF = singleSectionData.Get2DWorldSpaceTo3DTransform();
                        var pt1 = new devDept.Geometry.Point3D(point.X, point.Y, 0);
                        pt1.TransformBy(XF);
                        var NextPt = item.Item2[i + 1];
                        var pt2 = new devDept.Geometry.Point3D(NextPt.X, NextPt.Y, 0);
                        pt2.TransformBy(XF);
                        // The segment midpoint is the single lookup point matched against the mesh
                        // for this segment.
                        var faceVertex = 0.5 * (pt1 + pt2);
                        devDept.Geometry.Plane pl = null;
                        int triIdx = 0;
                        // Three tests are tried in turn: IsFaceVertex, then IsOnFaceEdge, then
                        // IsOnFace. The first that succeeds supplies the triangle whose plane
                        // gives the orientation.
                        if (EntityOperators.MeshUtility.IsFaceVertex(faceVertex, mesh.Vertices, mesh.Triangles, ref triIdx))
                        {
                            pl = new devDept.Geometry.Plane(mesh.Vertices[mesh.Triangles[triIdx].V1],
                                mesh.Vertices[mesh.Triangles[triIdx].V2], mesh.Vertices[mesh.Triangles[triIdx].V3]);
                        }
                        else
                        {
                            int vertIdx = 0;
                            devDept.Geometry.Point3D EdgeCenter = null;
                            if (EntityOperators.MeshUtility.IsOnFaceEdge(faceVertex, mesh.Vertices, mesh.Triangles, ref vertIdx, ref EdgeCenter))
                            {
                                //find the triangle with the smallest index values
                                var lstGoodTri = mesh.Triangles.Where(o => o.V1 == vertIdx || o.V2 == vertIdx || o.V3 == vertIdx).ToList();
                                var first = lstGoodTri.FirstOrDefault();
                                foreach (var tri in lstGoodTri)
                                {
                                    int sum = first.V1 + first.V2 + first.V3;
                                    int this_sum = tri.V1 + tri.V2 + tri.V3;
                                    if (this_sum < sum)
                                    {
                                        first = tri;
                                    }
                                }
                                pl = new devDept.Geometry.Plane(mesh.Vertices[first.V1],
                                    mesh.Vertices[first.V2], mesh.Vertices[first.V3]);

                            }
                            else
                            {
                                int faceIndex = 0;
                                devDept.Geometry.Point3D faceCenter = null;
                                if (EntityOperators.MeshUtility.IsOnFace(faceVertex, mesh.Vertices, mesh.Triangles, ref faceIndex, ref faceCenter))
                                {
                                    pl = new devDept.Geometry.Plane(mesh.Vertices[mesh.Triangles[faceIndex].V1],
                                        mesh.Vertices[mesh.Triangles[faceIndex].V2], mesh.Vertices[mesh.Triangles[faceIndex].V3]);
                                }
                            }
                        }
                        if (pl != null)
                        {
                            // The plane equation's X, Y and Z coefficients form its normal.
                            // toTrendPlunge turns that normal into two angles in radians, which
                            // are converted here to degrees, with 90 added to the second to give
                            // the dip direction.
                            var trend = LORRAVIA.LinearDirection.toTrendPlunge(pl.Equation.X, pl.Equation.Y, pl.Equation.Z);
                            double plunge = trend.X * 180 / Math.PI;
                            double dip_direction = trend.Y * 180 / Math.PI + 90;

                            Dips.Add(plunge);
                            dip_directions.Add(dip_direction);
                        }
                        else
                        {
                            //if for some reason we can not get this figured out, we need to skip this and let the user know that we have a problem
                            return false;
                        }
                    }
                    // IndexOf is 0-based, while the file numbers vertices from 1.
                    int rf_index = vertexDict.IndexOf(point) + 1;
                    fileWriter.Write(rf_index.ToString());

                    // Puts a comma between indices, with none after the last.
                    if (i != item.Item2.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("] id: " + id.ToString() + "\n");

                // A list with no points expects -1 segments, so this check fails and the surface
                // is rejected. Otherwise it confirms there is one value in each angle list per
                // segment before the lists are indexed below.
                if (item.Item2.Count - 1 != dip_directions.Count || dip_directions.Count != Dips.Count)
                {
                    return false;
                }

                for (int i = 0; i < item.Item2.Count - 1; i++)
                {
                    // Writes one line per segment, numbered from 0, taking both angle lists by
                    // segment index.
                    fileWriter.Write("    " + i.ToString() + "  dip: " + dip_directions[i].ToString() + "  dir: " + Dips[i].ToString() + "\n");
                }

                // Records which file ID the surface's property ended up with, keyed by the
                // property's own ID.
                _dictAnisoUIDtoID[anisopertyData.ID] = id;

                id++;
            }
            // This blank line ends the block.
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Hands out 1-based IDs per UID. A known UID gets its stored ID; a new UID gets one more
        /// than the number of stored UIDs. Example: UIDs A, B, A give 1, 2, 1. This method only
        /// adds entries, so a new ID never repeats an earlier one.
        /// </summary>
        private int GenerateAnisotropicSurfaceID(string uid)
        {
            int id;
            if (_lstAnisoSurfaceIDs.ContainsKey(uid))
            {
                id = _lstAnisoSurfaceIDs[uid];
            }
            else
            {
                id = _lstAnisoSurfaceIDs.Count + 1;
                _lstAnisoSurfaceIDs[uid] = id;
            }
            return id;
        }

        /// <summary>
        /// Writes each weak layer as a numbered entry with a fresh GUID, its vertex indices as
        /// given, its material as soilN and its suppress flag. IDs count from 1 in list order and
        /// restart on each call. A null list writes nothing, and the method always returns true.
        /// </summary>
        private bool WriteWeakLayers(SimpleFileWriter fileWriter, List<Tuple<List<int>, int, bool>> weakLayers)
        {
            if (weakLayers is null)
                return true;

            int id = 1;
            fileWriter.WriteLine("weak layers:");
            foreach (var item in weakLayers)
            {
                fileWriter.Write("  ");
                fileWriter.Write(id.ToString() + " unique_id: {" + Guid.NewGuid().ToString() + "} vertices: [");

                var lstIndices = item.Item1;
                var matid = item.Item2;
                // The suppress field is 1 for true and 0 for false.
                int ns = item.Item3 ? 1 : 0;

                for (int i = 0; i < lstIndices.Count; i++)
                {
                    fileWriter.Write(lstIndices[i].ToString());
                    if (i != lstIndices.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("] ");
                fileWriter.Write(" id: " + id.ToString() + " mat: soil" + matid.ToString() + " suppress: " + ns.ToString() + "\n");
                id++;
            }
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Splits the external boundary into the slope and the exterior, both as 1-based
        /// vertex-dictionary indices. The slope is the run of boundary vertices from the left limit
        /// to the right limit; the exterior is every boundary vertex. The two limit points are also
        /// returned as one pair. Returns false when either limit index is out of range.
        /// </summary>
        private bool CalculateSlopeAndExterior(List<Point> externalBoundary, LORRAVIA.UniqueVertexDictionary vertexDict, out List<int> slope, out List<Tuple<Point, Point>> slopeLimits, out List<int> exterior)
        {
            slope = new List<int>();
            slopeLimits = new List<Tuple<Point, Point>>();
            exterior = new List<int>();

            // Works on a copy, so the caller's list keeps its closing point.
            var boundary = new List<Point>(externalBoundary);
            // A closed ring repeats its first point at the end. Dropping it keeps each vertex
            // once, so the wrap-around walk below meets no duplicate. An empty boundary makes
            // First throw here.
            if (boundary.First().Equals(boundary.Last()))
                boundary.RemoveAt(boundary.Count - 1);

            CalculateSlopeLimits(boundary, out var leftLimit, out var rightLimit, out var leftIndex, out var rightIndex);
            slopeLimits.Add(Tuple.Create(leftLimit, rightLimit));

            // The walk direction depends on winding: forward through the list for a clockwise
            // ring, backward otherwise.
            bool clockwise = LORRAVIA.Geometry2DHelper.is_clock_wise(boundary);
            int d = clockwise ? 1 : -1;
            var i = leftIndex;
            var count = boundary.Count;
            // CalculateSlopeLimits leaves the indices at -1 for an empty boundary.
            if (i < 0 || i >= count || rightIndex < 0 || rightIndex >= count)
                return false;

            // Walks from the left index toward the right index with wrap-around. Example: with 6
            // points, leftIndex 4, rightIndex 1 and a clockwise ring, it visits 4, 5 and 0, then
            // adds 1 after the loop.
            while (i != rightIndex)
            {
                slope.Add(vertexDict.IndexOf(boundary[i]) + 1);
                i += d;
                if (i >= count)
                    i = 0;
                else if (i < 0)
                    i = count - 1;
            }
            // The loop stops before the right index, so that vertex is added here. When the left
            // and right indices are equal, the slope holds only this vertex.
            slope.Add(vertexDict.IndexOf(boundary[rightIndex]) + 1);

            foreach (var point in boundary)
            {
                int rfIndex = vertexDict.IndexOf(point) + 1;
                exterior.Add(rfIndex);
            }

            // Reversing a clockwise ring makes the exterior run counter-clockwise whatever the
            // input winding.
            if (clockwise)
                exterior.Reverse();
            return true;
        }

        /// <summary>
        /// Looks among the nodes for the selected slope limit of Extents type and intersects its
        /// polyline with the slope polyline. The first such node that crosses the slope at exactly
        /// two distinct points gives the limits, in the order found along the slope. If no node
        /// qualifies, the out points stay at default and the method returns false.
        /// </summary>
        private bool GetSlopeLimitsFromCompletelyInside3DLimit(List<Tuple<LORRAVIA.GeometryNode, List<Point>>> nodes, List<int> slope, LORRAVIA.UniqueVertexDictionary vertexDict, out Point leftLimit, out Point rightLimit)
        {
            leftLimit = default;
            rightLimit = default;

            // Intersection points within the comparer's tolerance count as one, so a crossing at a
            // shared segment end is not counted twice.
            var PointComparer = new EntityOperators.Point3DComparer(8, EntityOperators.Point3DComparer.ComparisonMethod.Euclidean);
            foreach (var item in nodes)
            {
                if (!(item.Item1 is LORRAVIA.SlopeLimitGeometryNode node))
                    continue;
                if (node.current_property.LimitType != LORRAVIA.SlopeLimitData.SlopeLimitType.Extents)
                    continue;
                if (_selectedSlopeLimitID != node.current_property.ID)
                    continue;

                var intersectPts = new List<devDept.Geometry.Point3D>();
                // slope holds 1-based indices, hence the -1 when reading vertexDict. Both loops
                // start at 1 so each point pairs with its predecessor to form a segment.
                for (int i = 1; i < slope.Count; i++)
                {
                    for (int j = 1; j < item.Item2.Count; j++)
                    {
                        var intersectVCoord = new LORRAVIA.SingleItemBuffer<double>();
                        var intersectHCoord = new LORRAVIA.SingleItemBuffer<double>();
                        var intersectOnFirstSegment = new LORRAVIA.SingleItemBuffer<double>();
                        var result = LORRAVIA.Geometer.LineIntersection(
                            vertexDict[slope[i - 1] - 1].X, vertexDict[slope[i - 1] - 1].Y, vertexDict[slope[i] - 1].X, vertexDict[slope[i] - 1].Y,
                            item.Item2[j - 1].X, item.Item2[j - 1].Y, item.Item2[j].X, item.Item2[j].Y,
                            intersectVCoord, intersectHCoord, intersectOnFirstSegment);
                        // Only the value returned for the slope segment must lie between 0 and 1;
                        // the limit segment gets no such check here.
                        if (result != LORRAVIA.Geometer.LineType.Nomatch && intersectOnFirstSegment.Value >= 0 && intersectOnFirstSegment.Value <= 1)
                        {
                            var intersectPt = new devDept.Geometry.Point3D(intersectVCoord.Value, intersectHCoord.Value);
                            if (!intersectPts.Any(p => PointComparer.Equals(intersectPt, p)))
                            {
                                intersectPts.Add(intersectPt);
                            }
                        }
                    }
                }

                // Any other count, such as one crossing or three, makes this node unusable, and
                // the search moves on to the next node.
                if (intersectPts.Count == 2)
                {
                    leftLimit = new Point(intersectPts[0].X, intersectPts[0].Y);
                    rightLimit = new Point(intersectPts[1].X, intersectPts[1].Y);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the slope ends from the boundary. It first finds the points with the smallest and
        /// largest X. Then, for each side, it takes the highest point lying within 5 degrees of
        /// straight up from that extreme point. A null or empty boundary gives default points and
        /// -1 indices.
        /// </summary>
        private void CalculateSlopeLimits(List<Point> boundary, out Point leftLimit, out Point rightLimit, out int leftIndex, out int rightIndex)
        {
            leftLimit = default;
            rightLimit = default;
            leftIndex = rightIndex = -1;

            if (boundary is null || boundary.Count <= 0)
                return;

            var left = boundary.First();
            var right = boundary.First();
            leftIndex = rightIndex = 0;
            // Ties on X keep the earliest point. The first point starts as both extremes, and
            // else-if is enough because left.X never exceeds right.X.
            for (int i = 0; i < boundary.Count; i++)
            {
                var point = boundary[i];
                if (point.X < left.X)
                {
                    left = point;
                    leftIndex = i;
                }
                else if (point.X > right.X)
                {
                    right = point;
                    rightIndex = i;
                }
            }

            leftLimit = left;
            rightLimit = right;

            // The angle is always measured from the original extreme point, while height is
            // compared with the current limit, so the limit ends at the highest qualifying point.
            // Example: with left at (0,0), the point (0.05,10) is about 0.3 degrees off vertical
            // and becomes the limit, while (2,10) is about 11 degrees off and is ignored.
            for (int i = 0; i < boundary.Count; i++)
            {
                var point = boundary[i];
                if (point.Y > leftLimit.Y)
                {
                    var v = point - left;
                    // Vector.AngleBetween gives signed degrees, so the test accepts up to 5
                    // degrees on either side of vertical.
                    double angle = Vector.AngleBetween(new Vector(0, 1), v);
                    if (angle > -5 && angle < 5)
                    {
                        leftLimit = point;
                        leftIndex = i;
                        // A point taken as the left limit is not also tested for the right side.
                        continue;
                    }
                }
                if (point.Y > rightLimit.Y)
                {
                    var v = point - right;
                    double angle = Vector.AngleBetween(new Vector(0, 1), v);
                    if (angle > -5 && angle < 5)
                    {
                        rightLimit = point;
                        rightIndex = i;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the slope as a single entry numbered 1 that lists its vertex indices. A null list
        /// writes nothing, and the result is true either way.
        /// </summary>
        private bool WriteSlope(SimpleFileWriter fileWriter, List<int> slope)
        {
            if (slope != null)
            {
                fileWriter.WriteLine("slope:");
                fileWriter.Write("  1 vertices: [");
                for (int i = 0; i < slope.Count; i++)
                {
                    fileWriter.Write(string.Format("{0}",slope[i]));

                    if (i != slope.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");
                fileWriter.WriteLine("");
            }

            return true;
        }

        /// <summary>
        /// Writes the exterior as entry 1 with its vertex indices in the order given; it always
        /// returns true.
        /// </summary>
        private bool WriteExterior(SimpleFileWriter fileWriter, List<int> exterior)
        {
            fileWriter.WriteLine("exterior:");
            fileWriter.Write("  1 vertices: [");
            for (int i = 0; i < exterior.Count; i++)
            {
                fileWriter.Write(exterior[i].ToString());

                if (i != exterior.Count - 1)
                {
                    fileWriter.Write(",");
                }
            }
            fileWriter.Write("]\n");
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Writes one line per anchor with the end points of its 2D polyline, the anchor material
        /// number and a fresh GUID. A null list sets FailureReason and returns false. An entry
        /// whose node, parent operation or property is of another type is skipped without using up
        /// an ID.
        /// </summary>
        private bool WriteAnchors(SimpleFileWriter fileWriter, List<Tuple<LORRAVIA.GeometryNode, List<Point>>> anchors)
        {
            if (anchors != null)
            {
                // Cast throws if the library holds anything other than SlideBoltData.
                List<SlideBoltData> prop_library = new List<SlideBoltData>(_project.BoltPropsLibrary.Cast<SlideBoltData>());
                fileWriter.WriteLine("anchors:");
                int id = 1;
                foreach (var item in anchors)
                {
                    var geometryNode = item.Item1 as SlideBoltGeometryNode;
                    var opNode = geometryNode?.ParentOperation as SlideBoltOperationNode;
                    var property = opNode?.AppliedProperty as SlideBoltData;

                    if (geometryNode != null && opNode != null && property != null)
                    {
                        fileWriter.Write("  " + id.ToString());
                        // Only the first and last points are written, so each anchor goes out as
                        // one straight segment.
                        fileWriter.Write(" x1: " + item.Item2.First().X.ToString());
                        fileWriter.Write(" y1: " + item.Item2.First().Y.ToString());
                        fileWriter.Write(" x2: " + item.Item2.Last().X.ToString());
                        fileWriter.Write(" y2: " + item.Item2.Last().Y.ToString());
                        // The material number is the property's 1-based position in the library; a
                        // property not found there gives -1 + 1 = 0.
                        fileWriter.Write(" material: anchor" + (prop_library.IndexOf(property) + 1).ToString());
                        fileWriter.Write(" group_id: -1");
                        fileWriter.Write(" index_in_group: -1");
                        fileWriter.Write(" guid: " + Guid.NewGuid().ToString());
                        fileWriter.WriteLine("");
                        id++;
                    }
                }
                fileWriter.WriteLine("");
                return true;
            }
            FailureReason = "Error: Unable to export due to inability to write supports.";
            return false;
        }

        /// <summary>
        /// Writes the forces block. Each load node's pieces are cut by the section plane and
        /// written in 2D: vertex-applied loads become distributed loads (type 0), and
        /// entity-applied loads become point loads (type 1). A null list or section sets
        /// FailureReason and returns false. A transform that cannot be inverted is logged in
        /// _issues and returns true, with no force lines and no closing blank line.
        /// </summary>
        private bool WriteLoads(SimpleFileWriter fileWriter, SlideSectionPlaneNodeData section, List<LORRAVIA.GeometryNode> loads)
        {
            if (loads != null && section != null)
            {
                fileWriter.WriteLine("forces:");
                // The section plane is the world XY plane moved by the section's 3D
                // transformation.
                var xf = section.get_transformation3();
                var pl = new devDept.Geometry.Plane(devDept.Geometry.Point3D.Origin, devDept.Geometry.Vector3D.AxisZ);
                pl.TransformBy(xf);

                // Once inverted, c maps 3D points into the section's 2D space. The clone is what
                // gets inverted, so the transform obtained from the section stays as it was.
                var c = (section.Get2DWorldSpaceTo3DTransform()).Clone() as devDept.Geometry.Transformation;
                // The columns are the plane's axes, so this matrix takes plane-local directions to
                // world. Its inverse takes world load directions into the plane's axes. The zero
                // translation means only rotation applies.
                double[,] m00 = {
                        { pl.AxisX.X, pl.AxisY.X, pl.AxisZ.X, 0 },
                        { pl.AxisX.Y, pl.AxisY.Y, pl.AxisZ.Y, 0 },
                        { pl.AxisX.Z, pl.AxisY.Z, pl.AxisZ.Z, 0 },
                        { 0, 0, 0, 1 } };

                double[,] m00_inv;
                try
                {
                    m00_inv = devDept.Geometry.Matrix.Inverse4(m00);
                }
                catch (Exception)
                {
                    _issues.Add("Loads", "Loads are not imported because cutting plane's transformation matrix cannot be inverted.");
                    return true;
                }
                try
                {
                    c.Invert();
                }
                catch (Exception)
                {
                    _issues.Add("Loads", "Loads are not imported because cutting plane's transformation matrix cannot be inverted.");
                    return true;
                }

                int id = 1;
                foreach (var item in loads)
                {
                    var geometryNode = item as LORRAVIA.LoadGeometryNode;
                    var opNode = geometryNode?.ParentOperation as LORRAVIA.LoadOperationNode;
                    var property = opNode?.AppliedProperty as SlideLoadConditions;

                    List<LORRAVIA.LoadPoint> LoadPoints = null;

                    if (geometryNode != null && opNode != null && property != null)
                    {
                        // Loads of Shear or Direction type are not written. For a Uniform load the
                        // magnitude is read from its UniformLoad; for any other type it stays 0.
                        if (property.LoadTypeIndex != LORRAVIA.LoadConditions.LoadType.Shear && property.LoadTypeIndex != LORRAVIA.LoadConditions.LoadType.Direction)
                        {
                            double mag = 0;
                            if (property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Uniform)
                            {
                                var uniform_load = property.Load as LORRAVIA.UniformLoad;
                                if (uniform_load != null)
                                    mag = uniform_load.Magnitude;
                            }
                            else if (property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Shear || property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Direction)
                            {
                                var nonuniform = property.Load as LORRAVIA.NonUniformLoad;
                                LoadPoints = (nonuniform.Points).ToList();
                            }

                            // SubEntityPieceIdx holds the indexes into SubEntityPieces of the
                            // pieces this node applies to.
                            var piecesAppliedTo = geometryNode.SubEntityPieceIdx;
                            var entireEntityPieces = opNode.SubEntityPieces;
                            for (int i = 0; i < piecesAppliedTo.Count; i++)
                            {
                                var piece = entireEntityPieces[piecesAppliedTo[i]];
                                var ent = piece.Entity as devDept.Eyeshot.Entities.Entity;
                                var direction = LORRAVIA.LoadGeometryNode.getLoadDirection(property, piece);
                                // The translation part of the matrix is zero, so w = 1 does not
                                // shift the direction.
                                double[] v = { direction.X, direction.Y, direction.Z, 1 };
                                double[] rotv = devDept.Geometry.Matrix.Multiply4x(m00_inv, v);
                                // Only the in-plane components are kept; any part along the plane
                                // normal is dropped before normalizing.
                                var direction2d = new devDept.Geometry.Vector2D(rotv[0], rotv[1]);
                                direction2d.Normalize();
                                // The angle is measured from the section's +X axis in degrees and
                                // moved into the range 0 to 360. Example: a local direction of
                                // (0,-1) gives -90, which is written as 270.
                                var angle_degree = devDept.Geometry.Vector2D.SignedAngleBetween(new devDept.Geometry.Vector2D(1, 0), direction2d) * 180 / Math.PI;
                                if (angle_degree < 0)
                                    angle_degree += 360;

                                if (geometryNode.AppliedOn == LORRAVIA.EntityLevel.Vertex)
                                {
                                    // The piece is cut by the section plane. Each resulting curve
                                    // is handled as a LinearPath and gives one distributed load
                                    // from its first vertex to its last.
                                    var curves = LORRAVIA.Geometer.getSectionCurves(ent, pl, -1);

                                    foreach (var curve in curves)
                                    {
                                        var linear_path = curve as devDept.Eyeshot.Entities.LinearPath;
                                        var pt_start = linear_path.Vertices.First();
                                        var pt_end = linear_path.Vertices.Last();
                                        var mag1 = mag;
                                        var mag2 = mag;

                                        if (property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Shear || property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Direction)
                                        {
                                            mag1 = GetMagnitudeAtPoint(pt_start, piece, LoadPoints);
                                            mag2 = GetMagnitudeAtPoint(pt_end, piece, LoadPoints);
                                        }

                                        //transform the curve matrix back to 2d
                                        linear_path.TransformBy(c);
                                        // The path has just been moved into 2D, so its end points
                                        // are read again to get section coordinates.
                                        pt_start = linear_path.Vertices.First();
                                        pt_end = linear_path.Vertices.Last();

                                        fileWriter.Write("  " + id.ToString());
                                        fileWriter.Write(" type: 0");
                                        fileWriter.Write(" x1: " + pt_start.X.ToString());
                                        fileWriter.Write(" y1: " + pt_start.Y.ToString());
                                        fileWriter.Write(" x2: " + pt_end.X.ToString());
                                        fileWriter.Write(" y2: " + pt_end.Y.ToString());
                                        fileWriter.Write(" angle: " + angle_degree.ToString());
                                        // "load" takes the end magnitude and "load2" the start
                                        // magnitude; for a uniform load both hold the same value.
                                        fileWriter.Write(" load: " + mag2.ToString());
                                        fileWriter.Write(" load2: " + mag1.ToString());
                                        // stage2 is 1 when IsLoadExcessPP is set and 0 otherwise.
                                        fileWriter.Write(" stage2: " + (property.IsLoadExcessPP ? 1 : 0).ToString());
                                        fileWriter.Write(" design_standard_option: 0");
                                        fileWriter.Write(" guid: {" + Guid.NewGuid().ToString() + "}\n");
                                        id++;
                                    }
                                }
                                else if (geometryNode.AppliedOn == LORRAVIA.EntityLevel.Entity)
                                {
                                    // For a load on a whole entity, the segment from its first
                                    // vertex to its last is intersected with the section plane.
                                    // The plane is given by its origin and two points along its
                                    // axes. Each intersection becomes one point load, and an
                                    // entity that is not a LinearPath writes nothing.
                                    var linear_path = ent as devDept.Eyeshot.Entities.LinearPath;
                                    var origin = pl.Origin;
                                    var x_plus_origin = pl.Origin + pl.AxisX;
                                    var y_plus_origin = pl.Origin + pl.AxisY;
                                    if (linear_path != null)
                                    {
                                        var p1 = linear_path.Vertices.First();
                                        var p2 = linear_path.Vertices.Last();
                                        var intersections = new List<devDept.Geometry.Point3D>();

                                        var result = LORRAVIA.Geometer.lineSegmentPlaneIntersection(p1, p2, origin, x_plus_origin, y_plus_origin, intersections);
                                        if (result != LORRAVIA.LineSegmentPlaneIntersectionType.NoIntersection)
                                        {
                                            foreach (var item1 in intersections)
                                            {
                                                // A new point is built and transformed, so the entry
                                                // in the intersection list keeps its 3D value.
                                                var point = new devDept.Geometry.Point3D(item1.X, item1.Y, item1.Z);
                                                double mag1 = mag;
                                                if (property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Shear || property.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.Direction)
                                                {
                                                    mag1 = GetMagnitudeAtPoint(point, piece, LoadPoints);
                                                }

                                                //transform the curve matrix back to 2d
                                                point.TransformBy(c);

                                                fileWriter.Write("  " + id.ToString());
                                                fileWriter.Write(" type: 1");
                                                fileWriter.Write(" x1: " + point.X.ToString());
                                                fileWriter.Write(" y1: " + point.Y.ToString());
                                                fileWriter.Write(" angle: " + angle_degree.ToString());
                                                fileWriter.Write(" load: " + mag1.ToString());
                                                fileWriter.Write(" stage2: " + (property.IsLoadExcessPP ? 1 : 0).ToString());
                                                fileWriter.Write(" design_standard_option: 0");
                                                fileWriter.Write(" guid: {" + Guid.NewGuid().ToString() + "}\n");
                                                id++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // This blank line ends the forces block.
                fileWriter.WriteLine("");
                return true;
            }
            FailureReason = "Error: Unable to export due to inability to write loads.";
            return false;
        }
    }
}
