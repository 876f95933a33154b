/*
 * Repairs defective triangle meshes held in a list of EntityToFix records in three passes, all
 * working on each record's FixedEntity as the current mesh. In the first pass, for each mesh,
 * components that contain anything besides near-degeneracies are cut out and remeshed locally
 * under boundary constraints, then refilled from the longest border of the cleaned patch.
 * Components made only of near-degeneracies go to SmallFeatureFinder on the mesh with those
 * cut-outs removed. The second pass fills each HOLE item not yet successful with HoleFinder, and
 * each fill builds on the mesh from the previous one. The last pass renames and cleans up entities
 * with a successful item and clears the fixed fields of the others. Cancellation through the
 * background worker, or any exception, ends the run with false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;
using EntityOperators.Map;
using static LORRAVIA.EntityFinder;

namespace LORRAVIA
{
    public static partial class GeometryRepair
    {
        /// <summary>
        /// Returns true when at least one item of any entity ends with Success set, and false on
        /// cancellation or any exception. In the false case, changes already made to FixedEntity
        /// and to the item flags stay as far as they got. The method can be called repeatedly on
        /// the same entities, because each run continues from the FixedEntity left by the one
        /// before.
        /// </summary>
        public static bool repair(GeometrySettings geomSettings, IList<EntityToFix> toFix, RFCBackgroundWorker bw)
        {
            bool retVal = false;

            try
            {
                // When meshFileLocation is non-null it is the path prefix for the STL and OBJ
                // snapshots of intermediate meshes written below, and additionalFilename is put in
                // front of the entity id in those file names.
                string meshFileLocation = null;
                string additionalFilename = null;

                // Cancellation is checked before any entity is touched and again between the
                // expensive steps below. Each check throws TaskCanceledException, which the catch
                // at the end turns into a false result.
                if (bw != null && bw.CancellationPending)
                {
                    throw new TaskCanceledException();
                }

                // Seeds the working copy: an entity with no FixedEntity yet starts from its
                // original geometry, with its own ID and Name, so the passes below can always read
                // and replace FixedEntity. An entity already repaired by an earlier call keeps
                // that result and is repaired further from it.
                foreach (EntityToFix eTF in toFix)
                {
                    if (eTF.FixedEntity == null)
                    {
                        Entity eFE = eTF.getOriginalGeometry();
                        eTF.FixedEntity = eFE;
                        eTF.FixedID = eTF.ID;
                        eTF.FixedName = eTF.Name;
                    }
                }

                // First pass. Only a Mesh working geometry is processed here; entities of any
                // other type go on unchanged to the hole pass and the clean-up.
                foreach (EntityToFix eTF in toFix)
                {
                    if (bw != null)
                    {
                        if (bw.CancellationPending)
                        {
                            throw new TaskCanceledException();
                        }
                        // The progress value is always 0; only the message text changes, here and
                        // at every later report.
                        bw.ReportProgress(0, "Removing non-degenerate defects on " + eTF.Name);
                    }

                    // All triangle and vertex indices in this block refer to badMesh, the working
                    // mesh as it was at the start of this pass. That includes the indices returned
                    // by getMeshVertexIndices and the triangle indices read from the
                    // vertices-to-triangles map.
                    Entity eFE = eTF.FixedEntity;
                    
                    if (eFE is Mesh badMesh)
                    {
                        //
                        // calculate domain size and tolerance for the repair algorithm
                        //
                        double maxSideLength = -1;
                        // Filled in by calculateDomainSizeAndTolerance through ref. maxSideLength
                        // scales every remesh length and tolerance below, and absTolerance is the
                        // distance used when matching remeshed border vertices to the outer
                        // boundary.
                        double absTolerance = -1;
                        bool isFlat = false;

                        // The triangles are passed as int[3] index triples built from V1, V2 and
                        // V3, in that order.
                        InvalidParts.calculateDomainSizeAndTolerance(badMesh.Vertices, badMesh.Triangles.Select(tri => new int[] { tri.V1, tri.V2, tri.V3 }).ToArray(),
                            geomSettings.RepairSettings.RelativeRemeshTolerance, ref maxSideLength, ref absTolerance, ref isFlat);
                        // Distance tolerance for the point-to-segment tests, scaled by the domain
                        // size. For example, a relative setting of 1e-6 and a maxSideLength of 10
                        // give 1000 * 1e-6 * 10 = 0.01.
                        double relativeSelfIntersectionTolerance = 1000 * geomSettings.RepairSettings.RelativeSelfIntersectionTolerance * maxSideLength;

                        if (bw != null && bw.CancellationPending)
                        {
                            throw new TaskCanceledException();
                        }

                        //
                        // find the boundary curve that defines the component
                        //
                        var boundary = new List<int>();
                        var boundaryVertexIndices = new HashSet<int>();
                        // Each entry is one closed loop of vertex indices along the open border of
                        // the whole mesh. The loop with the largest perimeter becomes the outer
                        // boundary that components are matched against.
                        var boundingCurveVertexIndices = Geometer.getBoundingCurveVertexIndices(badMesh.Vertices, badMesh.Triangles);
                        int maxBoundaryIndex = -1;
                        double maxBoundaryLength = -1;
                        // Sums each loop's perimeter, including the closing edge from the last
                        // vertex back to the first through the modulo. A unit-square loop of four
                        // vertices gives 1 + 1 + 1 + 1 = 4.
                        for (int bvii = 0; bvii < boundingCurveVertexIndices.Count; bvii++)
                        {
                            List<Point3D> boundaryVertices = boundingCurveVertexIndices[bvii].Select(vi => badMesh.Vertices[vi]).ToList();
                            double boundaryLength = 0;
                            for (int bvi = 0; bvi < boundaryVertices.Count; bvi++)
                            {
                                int bvn = (bvi + 1) % boundaryVertices.Count;
                                double boundaryLengthI = Point3D.Distance(boundaryVertices[bvi], boundaryVertices[bvn]);
                                boundaryLength += boundaryLengthI;
                            }
                            // The strict comparison keeps the first of several equally long loops.
                            // Because the starting value is -1, even a zero-length loop is chosen
                            // when it is the only one.
                            if (maxBoundaryLength < boundaryLength)
                            {
                                maxBoundaryIndex = bvii;
                                maxBoundaryLength = boundaryLength;
                            }
                        }
                        // A mesh with no border loop leaves maxBoundaryIndex at -1 and both
                        // boundary collections empty. No component then gets hard boundary
                        // vertices, so each one skips the remesh below and keeps its original
                        // triangles.
                        if (maxBoundaryIndex != -1)
                        {
                            // boundary keeps the loop order for the segment tests below, while
                            // boundaryVertexIndices gives fast membership checks on the same
                            // indices.
                            boundary.Capacity = boundingCurveVertexIndices[maxBoundaryIndex].Count;
                            foreach (int vi in boundingCurveVertexIndices[maxBoundaryIndex])
                            {
                                boundary.Add(vi);
                                boundaryVertexIndices.Add(vi);
                            }
                        }

                        if (bw != null && bw.CancellationPending)
                        {
                            throw new TaskCanceledException();
                        }

                        //
                        // remove the good triangles and export the remaining pieces
                        //
                        Dictionary<int, HashSet<int>> verticesToTriangles = eTF.getCurrentVerticesToTrianglesMap();
                        var indicesToOnlyFix = new List<int>();
                        var indicesToFixAndKeep = new List<int>();

                        var onlyFixPieces = new HashSet<FoundPiece>();
                        var fixAndKeepPieces = new HashSet<FoundPiece>();
                        // Debug export: for each component, writes every badMesh triangle with at
                        // least one vertex in the component to comp_<index>.stl.
                        if (meshFileLocation != null)
                        {
                            for (int iii = 0; iii < eTF.ItemsToFix.Count; iii++)
                            {
                                var componentVertexIndices = new HashSet<int>();
                                foreach (ItemToFix itemToFix in eTF.ItemsToFix[iii])
                                {
                                    foreach (FoundPiece pieceIn in itemToFix.GeometryIn.EntityPieces)
                                    {
                                        HashSet<int> itemVertexIndices = pieceIn.getMeshVertexIndices(badMesh);
                                        componentVertexIndices.UnionWith(itemVertexIndices);
                                    }
                                }
                                var componentTriangles = new List<IndexTriangle>();
                                foreach (IndexTriangle indexT in badMesh.Triangles)
                                {
                                    if (componentVertexIndices.Contains(indexT.V1) || componentVertexIndices.Contains(indexT.V2) || componentVertexIndices.Contains(indexT.V3))
                                    {
                                        componentTriangles.Add(indexT);
                                    }
                                }
                                GeometryImportExportModel.ExportSTL(badMesh.Vertices, componentTriangles, "comp_" + iii.ToString(), meshFileLocation + "comp_" + iii.ToString() + ".stl");
                            }
                        }

                        if (bw != null && bw.CancellationPending)
                        {
                            throw new TaskCanceledException();
                        }

                        // Splits the components by category. A component with at least one item
                        // that is not NEAR_DEGENERACY is cut out, remeshed and refilled. A
                        // component made only of near-degeneracies is left in the mesh, and its
                        // pieces are gathered into onlyFixPieces for the small-feature repair.
                        for (int iii = 0; iii < eTF.ItemsToFix.Count; iii++)
                        {
                            HashSet<ItemToFix> itemsToFix = eTF.ItemsToFix[iii];
                            // An empty item set has no item that differs from NEAR_DEGENERACY, so
                            // it falls into the only-fix group.
                            if (itemsToFix.Any(item => item.GeometryIn.Category != DirtynessCategory.NEAR_DEGENERACY))
                            {
                                indicesToFixAndKeep.Add(iii);
                                foreach (ItemToFix item in itemsToFix)
                                {
                                    fixAndKeepPieces.UnionWith(item.GeometryIn.EntityPieces);
                                }
                            }
                            else
                            {
                                indicesToOnlyFix.Add(iii);
                                foreach (ItemToFix item in itemsToFix)
                                {
                                    onlyFixPieces.UnionWith(item.GeometryIn.EntityPieces);
                                }
                            }
                        }

                        // indicesToRemove gathers the triangle indices cut out across all
                        // components. For each processed component, fixedDegeneracies records its
                        // index into ItemsToFix, whether its patch border leaves the matched
                        // boundary, and the polyline used to fill it.
                        HashSet<int> indicesToRemove = new HashSet<int>();
                        var cleanedComponentMeshes = new List<List<int>>();
                        var fixedDegeneracies = new List<Tuple<int, bool, List<Point3D>>>();
                        // Each fix-and-keep component is handled on its own against the unchanged
                        // badMesh, so the order of components does not affect which triangles are
                        // cut.
                        foreach (int indexOfOnlyFix in indicesToFixAndKeep)
                        {
                            // guidStr only makes this component's debug file names unique.
                            Guid guid = Guid.NewGuid();
                            string guidStr = guid.ToString();
                            HashSet<ItemToFix> itemsToFix = eTF.ItemsToFix[indexOfOnlyFix];
                            // Such a component adds nothing to indicesToRemove or
                            // fixedDegeneracies, and its hole item is still unsuccessful when the
                            // hole pass runs.
                            if (itemsToFix.Count == 1 && itemsToFix.Single().GeometryIn.Category == DirtynessCategory.HOLE)
                            {
                                // a component that is only a single hole is left for the hole filling
                                continue;
                            }
                            // Builds the component's vertex set as the union over all its items.
                            // HOLE items contribute only their own piece vertices. Every other
                            // item is widened by all vertices of all triangles touching one of its
                            // vertices.
                            HashSet<int> componentVertexIndices = new HashSet<int>();
                            foreach (ItemToFix itemToFix in itemsToFix)
                            {
                                var itemVertexIndices = new HashSet<int>();
                                foreach (FoundPiece pieceIn in itemToFix.GeometryIn.EntityPieces)
                                {
                                    HashSet<int> itemVertexIndices2 = pieceIn.getMeshVertexIndices(badMesh);
                                    itemVertexIndices.UnionWith(itemVertexIndices2);
                                }
                                if (itemToFix.GeometryIn.Category != DirtynessCategory.HOLE)
                                {
                                    var moreItemVertexIndices = new HashSet<int>();
                                    foreach (int ind in itemVertexIndices)
                                    {
                                        // A vertex missing from the map contributes no neighbours.
                                        if (verticesToTriangles.TryGetValue(ind, out HashSet<int> neighbourTriangleIndices))
                                        {
                                            foreach (int neighbourTriangleIndex in neighbourTriangleIndices)
                                            {
                                                moreItemVertexIndices.Add(badMesh.Triangles[neighbourTriangleIndex].V1);
                                                moreItemVertexIndices.Add(badMesh.Triangles[neighbourTriangleIndex].V2);
                                                moreItemVertexIndices.Add(badMesh.Triangles[neighbourTriangleIndex].V3);
                                            }
                                        }
                                    }
                                    // The ring is collected in a separate set because
                                    // itemVertexIndices cannot be changed while it is being
                                    // enumerated.
                                    itemVertexIndices.UnionWith(moreItemVertexIndices);
                                }
                                componentVertexIndices.UnionWith(itemVertexIndices);
                            }
                            // Keeps only the triangles whose three vertices are all in the
                            // component set. With the set {1,2,3,4}, triangle (1,2,3) is taken and
                            // (3,4,5) is not. So the widened ring decides how far the cut reaches,
                            // and its outermost triangles stay in the mesh.
                            HashSet<int> componentTriangleIndices = new HashSet<int>();
                            for (int cti = 0; cti < badMesh.Triangles.Length; cti++)
                            {
                                IndexTriangle componentTriangle = badMesh.Triangles[cti];
                                if (componentVertexIndices.Contains(componentTriangle.V1)
                                    && componentVertexIndices.Contains(componentTriangle.V2)
                                    && componentVertexIndices.Contains(componentTriangle.V3))
                                {
                                    componentTriangleIndices.Add(cti);
                                }
                            }
                            // These triangles are removed from the mesh built after this loop
                            // whether or not the remesh below succeeds. The fallback only changes
                            // which patch supplies the boundary used for filling.
                            indicesToRemove.UnionWith(componentTriangleIndices);
                            cleanedComponentMeshes.Add(componentTriangleIndices.ToList());
                            // The component's triangles as badMesh IndexTriangles. They are the
                            // remesh input and also the fallback patch.
                            List<IndexTriangle> componentTriangles = componentTriangleIndices.Select(ti => badMesh.Triangles[ti]).ToList();

                            if (bw != null && bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }

                            IReadOnlyList<Point3D> cleanedComponentVertices = null;
                            IReadOnlyList<IndexTriangle> cleanedComponentTriangles = null;
                            var hardComponentBoundary = new HashSet<int>();
                            var unmatchableComponentBoundary = new HashSet<int>();
                            var hardEdges = new HashSet<(int, int)>();
                            List<List<int>> boundaryVertexIndicesInRemesh = null;
                            // Remesh settings scaled to the domain. The intersection tolerance is
                            // RelativeRemeshTolerance * maxSideLength, and edge lengths run from
                            // 0.25 * RelativeRemeshEdgeLength * maxSideLength to
                            // RelativeRemeshEdgeLength * maxSideLength. A relative edge length of
                            // 0.05 with maxSideLength 20 gives 0.25 to 1.0.
                            var partitionSettings = new VolumeSkin.PartitionSettings(VolumeSkin.PartitionSettings.Quality.High, geomSettings.IntersectSettings, geomSettings.RemeshSettings, geomSettings.VolumeMeshSettings, false);
                            partitionSettings.ISet.ToleranceOption = IntersectSettings.ToleranceOptions.Custom;
                            partitionSettings.ISet.Tol = geomSettings.RepairSettings.RelativeRemeshTolerance * maxSideLength;
                            partitionSettings.RSet.AutoEdgeConstraints = false;
                            partitionSettings.RSet.AutoResolution = false;
                            partitionSettings.RSet.DepthOfNeighbour = 1;
                            partitionSettings.RSet.FP = RemeshSettings.FeaturePreservation.Medium;
                            partitionSettings.RSet.FullRemesh = true;
                            partitionSettings.RSet.LengthType = Metric.LengthType.Min;
                            partitionSettings.RSet.M = RemeshSettings.Mode.Custom;
                            partitionSettings.RSet.PatchAngleTol = 1.0;
                            partitionSettings.RSet.RelativeResolution = 100;
                            partitionSettings.RSet.RemeshDegenerate = false;
                            partitionSettings.RSet.RemeshPathological = true;
                            partitionSettings.RSet.Retry = false;
                            partitionSettings.RSet.Run = true;
                            partitionSettings.RSet.StrictEdgeConstraints = false;
                            partitionSettings.RSet.MinH = 0.25 * geomSettings.RepairSettings.RelativeRemeshEdgeLength * maxSideLength;
                            partitionSettings.RSet.MaxH = geomSettings.RepairSettings.RelativeRemeshEdgeLength * maxSideLength;
                            // AutoEdgeConstraints and StrictEdgeConstraints are assigned a second
                            // time here. The later values are the ones in force, so the remesher
                            // runs with strict edge constraints.
                            partitionSettings.RSet.AutoEdgeConstraints = false;
                            partitionSettings.RSet.StrictEdgeConstraints = true;
                            // Collects the directed edges of the component triangles so that a
                            // border edge can be looked up in either direction below.
                            var edgesInTriangles = new HashSet<(int, int)>();
                            foreach (IndexTriangle triangleToRemove in componentTriangles)
                            {
                                // determine which edges are composed of constraints and which are optional
                                (int, int) edge1 = (triangleToRemove.V1, triangleToRemove.V2);
                                edgesInTriangles.Add(edge1);
                                (int, int) edge2 = (triangleToRemove.V2, triangleToRemove.V3);
                                edgesInTriangles.Add(edge2);
                                (int, int) edge3 = (triangleToRemove.V3, triangleToRemove.V1);
                                edgesInTriangles.Add(edge3);
                            }
                            // Walks every border loop of the cut-out patch, edge by edge. A loop
                            // vertex not on the outer boundary is recorded as unmatchable. An edge
                            // with both ends on the outer boundary marks those ends as hard
                            // boundary vertices. Any other edge that belongs to a component
                            // triangle becomes a hard edge constraint.
                            foreach (List<int> componentBoundaryIndices in Geometer.getBoundingCurveVertexIndices(badMesh.Vertices, componentTriangles))
                            {
                                for (int bi = 0; bi < componentBoundaryIndices.Count; bi++)
                                {
                                    int boundaryVi1 = componentBoundaryIndices[bi];
                                    int boundaryVi2 = componentBoundaryIndices[(bi + 1) % componentBoundaryIndices.Count];
                                    // A loop that repeats a vertex would give a zero-length edge,
                                    // which is skipped. A single-vertex loop is an example, since
                                    // (0 + 1) % 1 == 0.
                                    if (boundaryVi1 == boundaryVi2)
                                    {
                                        continue;
                                    }
                                    // Each edge checks both of its ends, so a vertex shared by two
                                    // edges is tested twice; the sets absorb the duplicates.
                                    bool isBoundaryVertexIndex1 = boundaryVertexIndices.Contains(boundaryVi1);
                                    if (!isBoundaryVertexIndex1)
                                    {
                                        unmatchableComponentBoundary.Add(boundaryVi1);
                                    }
                                    bool isBoundaryVertexIndex2 = boundaryVertexIndices.Contains(boundaryVi2);
                                    if (!isBoundaryVertexIndex2)
                                    {
                                        unmatchableComponentBoundary.Add(boundaryVi2);
                                    }
                                    if (isBoundaryVertexIndex1 && isBoundaryVertexIndex2)
                                    {
                                        hardComponentBoundary.Add(boundaryVi1);
                                        hardComponentBoundary.Add(boundaryVi2);
                                    }
                                    else
                                    {
                                        // note that we use this logic instead of checking for optional edges with an isBoundaryVertexIndex check,
                                        // because the parts further away from the boundary may bulge out of the bounds determined by the boundary
                                        (int, int) edge = (boundaryVi1, boundaryVi2);
                                        // The edge is stored in loop direction even when only its
                                        // reverse occurs in a triangle.
                                        if (edgesInTriangles.Contains(edge) || edgesInTriangles.Contains((boundaryVi2, boundaryVi1)))
                                        {
                                            hardEdges.Add(edge);
                                        }
                                    }
                                }
                            }
                            bool success = false;
                            // Remeshing is tried only when at least two patch border vertices lie
                            // on the outer boundary. Otherwise success stays false and the
                            // component keeps its original triangles.
                            if (1 < hardComponentBoundary.Count)
                            {
                                // The remesher gets copies of all badMesh vertices, so its input
                                // triangles and the hard edges keep their badMesh indices.
                                // inputPoints can then be used to look up constraint vertices by
                                // those indices later.
                                var inputPoints = badMesh.Vertices.Select(v => new Point3D(v.X, v.Y, v.Z)).ToList();
                                var inputTriangles = componentTriangles.ToList();
                                HashSet<int> vertexConstraints = null;
                                // edgeConstraints refers to the same set as hardEdges. The
                                // acceptance checks below and the later trimming of maxBoundary
                                // therefore use the same edges.
                                HashSet<(int, int)> edgeConstraints = hardEdges;

                                // Identity colour map: input triangle i gets colour i.
                                KeyedHashset<int, int> colorMap = new KeyedHashset<int, int>();
                                for (var ti = 0; ti < inputTriangles.Count; ti++)
                                {
                                    colorMap.Add(ti, ti);
                                }
                                var remesher = new RepairMesher(inputTriangles, inputPoints, partitionSettings.RSet) { Idx2Colr = colorMap, FaceConstraints = vertexConstraints, HardEdgeConstraints = edgeConstraints };
                                // After a successful Run, OMTs holds the new triangles and OPts
                                // the points they index, numbered separately from badMesh.
                                success = remesher.Run(null);

                                if (bw != null && bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }

                                // temp_success tracks the acceptance checks. Any failed check ends
                                // in success = false and the fallback to the original triangles.
                                bool temp_success = true;
                                List<IndexTriangle> temp_cleanedComponentTriangles = null;
                                // enforce vertex constraints
                                if (success)
                                {
                                    var resultTriangleList = remesher.OMTs?.ToList();
                                    var resultVertexList = remesher.OPts?.ToList();
                                    var resultColorMap = remesher.Colr2Idx;
                                    // Without vertex constraints the remeshed triangles are taken
                                    // as they are. With constraints, each constraint must map to
                                    // exactly one triangle in Colr2Idx, and those triangles are
                                    // dropped from the result. A missing entry, more than one
                                    // triangle, or fewer result triangles than constraints rejects
                                    // the remesh.
                                    if (vertexConstraints == null)
                                    {
                                        temp_cleanedComponentTriangles = resultTriangleList;
                                    }
                                    else if (resultTriangleList.Count < vertexConstraints.Count)
                                    {
                                        temp_success = false;
                                    }
                                    else
                                    {
                                        temp_cleanedComponentTriangles = new List<IndexTriangle>(resultTriangleList.Count);
                                        var constraintCheckTriangles = new HashSet<int>();
                                        foreach (int vc in vertexConstraints)
                                        {
                                            if (resultColorMap.TryGetValue(vc, out HashSet<int> trianglesWithVertex))
                                            {
                                                if (trianglesWithVertex.Count != 1)
                                                {
                                                    temp_success = false;
                                                    break;
                                                }
                                                foreach (int triangleWithVertex in trianglesWithVertex)
                                                {
                                                    constraintCheckTriangles.Add(triangleWithVertex);
                                                }
                                            }
                                            else
                                            {
                                                temp_success = false;
                                                break;
                                            }
                                        }
                                        if (temp_success)
                                        {
                                            for (int rti = 0; rti < resultTriangleList.Count; rti++)
                                            {
                                                if (!constraintCheckTriangles.Contains(rti))
                                                {
                                                    temp_cleanedComponentTriangles.Add(resultTriangleList[rti]);
                                                }
                                            }
                                        }
                                    }

                                    // enforce edge constraints
                                    if (temp_success && edgeConstraints != null)
                                    {
                                        // Border loops of the remeshed patch, in result-vertex
                                        // indices. First check: every end point of a hard edge, at
                                        // its original position, must lie within
                                        // relativeSelfIntersectionTolerance of some segment of
                                        // these loops.
                                        boundaryVertexIndicesInRemesh = Geometer.getBoundingCurveVertexIndices(resultVertexList, resultTriangleList);
                                        var edgeConstraintVertices = new HashSet<int>();
                                        foreach (var (ec1, ec2) in edgeConstraints)
                                        {
                                            edgeConstraintVertices.Add(ec1);
                                            edgeConstraintVertices.Add(ec2);
                                        }
                                        foreach (int ecvi in edgeConstraintVertices)
                                        {
                                            bool isHardVertex = false;
                                            // The hard-edge vertex is looked up in inputPoints by
                                            // its badMesh index, so the test uses its position
                                            // before remeshing.
                                            Point3D ecv = inputPoints[ecvi];
                                            foreach (var resultBoundaryVertexIndices in boundaryVertexIndicesInRemesh)
                                            {
                                                for (int ii = 0; ii < resultBoundaryVertexIndices.Count; ii++)
                                                {
                                                    int ip1 = (ii + 1) % resultBoundaryVertexIndices.Count;
                                                    var boundarySegment = new Segment3D(resultVertexList[resultBoundaryVertexIndices[ii]], resultVertexList[resultBoundaryVertexIndices[ip1]]);
                                                    // The projection parameter is accepted only between
                                                    // 0 and 1, which means the closest point lies
                                                    // between the segment's ends. Segments that would
                                                    // match only through their extension are ignored.
                                                    var compParam = boundarySegment.Project(ecv);
                                                    if (0 <= compParam && compParam <= 1)
                                                    {
                                                        var compPt = boundarySegment.PointAt(compParam);
                                                        if (Point3D.Distance(ecv, compPt) < relativeSelfIntersectionTolerance)
                                                        {
                                                            isHardVertex = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (isHardVertex)
                                                {
                                                    break;
                                                }
                                            }
                                            // A single hard-edge vertex that no remeshed border
                                            // passes near rejects the whole remesh and clears the
                                            // loops found for it.
                                            if (!isHardVertex)
                                            {
                                                boundaryVertexIndicesInRemesh = null;
                                                temp_success = false;
                                                break;
                                            }
                                        }
                                        if (bw != null && bw.CancellationPending)
                                        {
                                            throw new TaskCanceledException();
                                        }

                                        if (temp_success)
                                        {
                                            // check that the result boundary vertices are hard vertices (i.e. that they are close to the original boundary)
                                            var edgePtIndices = new HashSet<int>();
                                            // Second check, the other direction: each remeshed
                                            // border vertex must lie within
                                            // relativeSelfIntersectionTolerance of some hard edge.
                                            // Failing that, it must lie within absTolerance of a
                                            // segment of the outer boundary. A vertex that meets
                                            // neither rejects the remesh.
                                            foreach (var bvs in boundaryVertexIndicesInRemesh)
                                            {
                                                foreach (int bv in bvs)
                                                {
                                                    edgePtIndices.Add(bv);
                                                }
                                            }
                                            foreach (int epti in edgePtIndices)
                                            {
                                                bool isHardVertex = false;
                                                Point3D boundaryPt = resultVertexList[epti];
                                                foreach (var (hc1, hc2) in hardEdges)
                                                {
                                                    var ecSeg = new Segment3D(inputPoints[hc1], inputPoints[hc2]);
                                                    var ecSegParameter = ecSeg.Project(boundaryPt);
                                                    if (0 <= ecSegParameter && ecSegParameter <= 1)
                                                    {
                                                        var ecPt = ecSeg.PointAt(ecSegParameter);
                                                        if (Point3D.Distance(boundaryPt, ecPt) < relativeSelfIntersectionTolerance)
                                                        {
                                                            isHardVertex = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (bw != null && bw.CancellationPending)
                                                {
                                                    throw new TaskCanceledException();
                                                }
                                                if (!isHardVertex)
                                                {
                                                    // Outer boundary segments use badMesh positions.
                                                    // With an empty boundary list this loop does not
                                                    // run, so the vertex counts as not matched.
                                                    for (int bi = 0; bi < boundary.Count; bi++)
                                                    {
                                                        int bv1 = boundary[bi];
                                                        int bv2 = boundary[(bi + 1) % boundary.Count];
                                                        var boundarySegment1 = new Segment3D(badMesh.Vertices[bv1], badMesh.Vertices[bv2]);
                                                        var compParam1 = boundarySegment1.Project(boundaryPt);
                                                        if (0 <= compParam1 && compParam1 <= 1)
                                                        {
                                                            var compPt1 = boundarySegment1.PointAt(compParam1);
                                                            if (Point3D.Distance(boundaryPt, compPt1) < absTolerance)
                                                            {
                                                                isHardVertex = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (bw != null && bw.CancellationPending)
                                                {
                                                    throw new TaskCanceledException();
                                                }

                                                if (!isHardVertex)
                                                {
                                                    boundaryVertexIndicesInRemesh = null;
                                                    temp_success = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Only a remesh that passes every check replaces the patch.
                                    // Its vertices are the remesher's own list, not
                                    // badMesh.Vertices, and the triangles index that list.
                                    if (temp_success)
                                    {
                                        cleanedComponentVertices = resultVertexList;
                                        cleanedComponentTriangles = temp_cleanedComponentTriangles;
                                        if (meshFileLocation != null)
                                        {
                                            // Debug export: chains the hard edges into polylines
                                            // and writes them as OBJ, next to STL files of the
                                            // remesh input and output.
                                            List<List<int>> hardEdgesBoundaries = Geometer.connectEdges(edgeConstraints.Select(edge => new Tuple<int, int>(edge.Item1, edge.Item2)).ToArray());
                                            var exportEdgeConstraints = new List<Point3D>();
                                            foreach (List<int> hardEdgesBoundaryVertexIndexes in hardEdgesBoundaries)
                                            {
                                                foreach (int vi in hardEdgesBoundaryVertexIndexes)
                                                {
                                                    exportEdgeConstraints.Add(badMesh.Vertices[vi]);
                                                }
                                            }
                                            GeometryImportExportModel.ExportOBJ(exportEdgeConstraints, "hard_edges", meshFileLocation + additionalFilename + "." + eTF.ID + "." + guidStr + ".hard_edges.obj");
                                            GeometryImportExportModel.ExportSTL(inputPoints, inputTriangles, "to_remove", meshFileLocation + additionalFilename + "." + eTF.ID + "." + guidStr + ".to_remove.stl");
                                            GeometryImportExportModel.ExportSTL(resultVertexList, resultTriangleList, "to_remove_cleaned", meshFileLocation + additionalFilename + "." + eTF.ID + "." + guidStr + ".to_remove_cleaned.stl");
                                        }
                                    }
                                    else
                                    {
                                        success = false;
                                    }
                                }
                            }
                            // This covers all three cases alike: remeshing skipped, Run failed, or
                            // the result rejected.
                            if (!success)
                            {
                                // fall back to the original triangles of the component
                                cleanedComponentVertices = badMesh.Vertices;
                                cleanedComponentTriangles = componentTriangles;
                            }

                            // find the longest boundary of the cleaned component
                            bool intersectsBoundary = false;
                            // Finds the border loops of the accepted patch, in the index space of
                            // cleanedComponentVertices. The longest by perimeter is picked the
                            // same way as for the outer boundary, and maxBoundary holds that
                            // loop's points.
                            var boundaryVertexIndicesSelection = Geometer.getBoundingCurveVertexIndices(cleanedComponentVertices, cleanedComponentTriangles);
                            int indexOfMaxBoundary = -1;
                            double maxBoundarySelectionLength = -1;
                            List<Point3D> maxBoundary = null;
                            for (int bvsi = 0; bvsi < boundaryVertexIndicesSelection.Count; bvsi++)
                            {
                                List<Point3D> boundaryVertices = boundaryVertexIndicesSelection[bvsi].Select(vi => cleanedComponentVertices[vi]).ToList();
                                double boundarySelectionLength = 0;
                                for (int bvi = 0; bvi < boundaryVertices.Count; bvi++)
                                {
                                    int bvn = (bvi + 1) % boundaryVertices.Count;
                                    double boundaryLengthI = Point3D.Distance(boundaryVertices[bvi], boundaryVertices[bvn]);
                                    boundarySelectionLength += boundaryLengthI;
                                }
                                // As with the outer boundary, the first of equal-length loops
                                // wins.
                                if (maxBoundarySelectionLength < boundarySelectionLength)
                                {
                                    indexOfMaxBoundary = bvsi;
                                    maxBoundarySelectionLength = boundarySelectionLength;
                                    maxBoundary = boundaryVertices;
                                }
                            }
                            if (bw != null && bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }
                            // A patch with no border loop falls back to the original component
                            // triangles and the search is repeated. If those have no border loop
                            // either, the thrown exception reaches the outer catch and repair
                            // returns false.
                            if (maxBoundary == null)
                            {
                                if (meshFileLocation != null)
                                {
                                    GeometryImportExportModel.ExportSTL(cleanedComponentVertices, cleanedComponentTriangles, "no_bound", meshFileLocation + additionalFilename + "." + eTF.ID + "." + guidStr + ".no_bound.stl");
                                }
                                // indexOfMaxBoundary is reset with the other values, so after this
                                // block it always refers to a loop of the fallback patch.
                                cleanedComponentVertices = badMesh.Vertices;
                                cleanedComponentTriangles = componentTriangles;
                                boundaryVertexIndicesSelection = Geometer.getBoundingCurveVertexIndices(cleanedComponentVertices, cleanedComponentTriangles);
                                indexOfMaxBoundary = -1;
                                maxBoundarySelectionLength = -1;
                                for (int bvsi = 0; bvsi < boundaryVertexIndicesSelection.Count; bvsi++)
                                {
                                    List<Point3D> boundaryVertices = boundaryVertexIndicesSelection[bvsi].Select(vi => cleanedComponentVertices[vi]).ToList();
                                    double boundarySelectionLength = 0;
                                    for (int bvi = 0; bvi < boundaryVertices.Count; bvi++)
                                    {
                                        int bvn = (bvi + 1) % boundaryVertices.Count;
                                        double boundaryLengthI = Point3D.Distance(boundaryVertices[bvi], boundaryVertices[bvn]);
                                        boundarySelectionLength += boundaryLengthI;
                                    }
                                    if (maxBoundarySelectionLength < boundarySelectionLength)
                                    {
                                        indexOfMaxBoundary = bvsi;
                                        maxBoundarySelectionLength = boundarySelectionLength;
                                        maxBoundary = boundaryVertices;
                                    }
                                }
                                if (bw != null && bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }
                                if (maxBoundary == null)
                                {
                                    throw new Exception("Component boundary not found");
                                }
                            }
                            // Removes from the loop every point that isPointOnEdge reports as
                            // INTERIOR to a hard edge, within relativeSelfIntersectionTolerance.
                            // The polyline kept for filling therefore excludes the points lying
                            // along hard edges.
                            List<int> riHardEdgeList = new List<int>();
                            // Indices are gathered from last to first, so the list is in
                            // descending order and each RemoveAt leaves the remaining indices
                            // valid. Removing 3 and then 1 from a five-point list deletes the
                            // intended points; removing 1 first would shift the old index 3 to 2.
                            for (int rb = maxBoundary.Count - 1; 0 <= rb; rb--)
                            {
                                Point3D pt = maxBoundary[rb];
                                bool onEdge = false;
                                foreach (var (hc1, hc2) in hardEdges)
                                {
                                    Point3D start = badMesh.Vertices[hc1];
                                    Point3D end = badMesh.Vertices[hc2];
                                    if (Geometer.isPointOnEdge(start, end, pt, relativeSelfIntersectionTolerance) == GeometricContainment.INTERIOR)
                                    {
                                        onEdge = true;
                                        break;
                                    }
                                }
                                if (onEdge)
                                {
                                    riHardEdgeList.Add(rb);
                                }
                            }
                            // maxBoundary is a separate list built by ToList, so removing points
                            // from it leaves boundaryVertexIndicesSelection intact for the next
                            // loop.
                            foreach (int rbi in riHardEdgeList)
                            {
                                maxBoundary.RemoveAt(rbi);
                            }
                            if (bw != null && bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }

                            // Walks the untrimmed longest loop. intersectsBoundary turns true as
                            // soon as one of its vertices coincides with no unmatchable patch
                            // border vertex. That flag later chooses polyline filling instead of
                            // filling at an edge.
                            foreach (int mvi in boundaryVertexIndicesSelection[indexOfMaxBoundary])
                            {
                                Point3D mv = cleanedComponentVertices[mvi];
                                bool isBoundaryVertex = false;
                                foreach (int bvi in unmatchableComponentBoundary)
                                {
                                    Point3D bv = badMesh.Vertices[bvi];
                                    // The squared distance is compared with about 2.2e-16, so only
                                    // near-exact coincidence counts as a match.
                                    if (Point3D.DistanceSquared(mv, bv) < 2.220446049250313e-16)
                                    {
                                        isBoundaryVertex = true;
                                        break;
                                    }
                                }
                                if (!isBoundaryVertex)
                                {
                                    intersectsBoundary = true;
                                    break;
                                }
                            }
                            if (bw != null && bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }

                            // Records, in component order, the ItemsToFix index, the flag and the
                            // trimmed polyline that the filling loop below reads.
                            fixedDegeneracies.Add(new Tuple<int, bool, List<Point3D>>(indexOfOnlyFix, intersectsBoundary, maxBoundary));
                        }
                        // Builds the mesh without the cut-out triangles. indicesToRemove holds
                        // only distinct, valid triangle indices, so this count is exact: 100
                        // triangles with 12 removed give 88.
                        int numFixedTriangles = badMesh.Triangles.Length - indicesToRemove.Count;
                        var withoutNonDegeneracies = new Mesh(badMesh.Vertices.Length, numFixedTriangles, Mesh.natureType.Smooth);
                        // All vertices are copied as new points and in the same order. The kept
                        // triangles, and the piece indices used by the small-feature repair,
                        // therefore still refer to the same positions. Vertices no longer used
                        // stay in the array.
                        withoutNonDegeneracies.Vertices = badMesh.Vertices.Select(v => new Point3D(v.X, v.Y, v.Z)).ToArray();
                        var remainingTriangles = new List<IndexTriangle>(numFixedTriangles);
                        for (int ti = 0; ti < badMesh.Triangles.Length; ti++)
                        {
                            if (!indicesToRemove.Contains(ti))
                            {
                                remainingTriangles.Add(new IndexTriangle(badMesh.Triangles[ti].V1, badMesh.Triangles[ti].V2, badMesh.Triangles[ti].V3));
                            }
                        }
                        withoutNonDegeneracies.Triangles = remainingTriangles.ToArray();
                        // Refreshes the new entity after its vertex and triangle arrays have been
                        // replaced.
                        withoutNonDegeneracies.Regen(0);
                        if (meshFileLocation != null)
                        {
                            GeometryImportExportModel.ExportSTL(withoutNonDegeneracies.Vertices, withoutNonDegeneracies.Triangles, "without_non_degen", meshFileLocation + additionalFilename + "." + eTF.ID + ".without_non_degen.stl");
                        }

                        // Pairs the filtered mesh with the fill records; the filling loop reads
                        // the records from here.
                        var anyDegeneracies = new Tuple<Mesh, List<Tuple<int, bool, List<Point3D>>>>(withoutNonDegeneracies, fixedDegeneracies);

                        if (bw != null)
                        {
                            if (bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }
                            // Counts the only-fix pieces, not components, in the progress text.
                            bw.ReportProgress(0, "Retriangulating " + onlyFixPieces.Count + " degeneracies on " + eTF.Name);
                        }

                        // The two debug exports each split a mesh into triangles touching the
                        // only-fix pieces and the rest: first the original mesh, then the filtered
                        // one.
                        if (onlyFixPieces.Any())
                        {
                            // there are small features to fix
                            if (meshFileLocation != null)
                            {
                                HashSet<int> cvis = new HashSet<int>();
                                foreach (FoundPiece fkp in onlyFixPieces)
                                {
                                    var ic = fkp.getMeshVertexIndices(badMesh);
                                    cvis.UnionWith(ic);
                                }
                                var onlyFixTriangleIndices = new HashSet<int>();
                                var remainingTriangleIndices = new HashSet<int>();
                                for (int ti = 0; ti < badMesh.Triangles.Length; ti++)
                                {
                                    IndexTriangle t = badMesh.Triangles[ti];
                                    if (cvis.Contains(t.V1) || cvis.Contains(t.V2) || cvis.Contains(t.V3))
                                    {
                                        onlyFixTriangleIndices.Add(ti);
                                    }
                                    else
                                    {
                                        remainingTriangleIndices.Add(ti);
                                    }
                                }
                                List<IndexTriangle> onlyFixTriangles = onlyFixTriangleIndices.Select(ti => badMesh.Triangles[ti]).ToList();
                                List<IndexTriangle> onlyNotFixTriangles = remainingTriangleIndices.Select(ti => badMesh.Triangles[ti]).ToList();
                                GeometryImportExportModel.ExportSTL(badMesh.Vertices, onlyNotFixTriangles, "remesh_keep_from_original", meshFileLocation + additionalFilename + "." + eTF.ID + ".remesh_keep_from_original.stl");
                                GeometryImportExportModel.ExportSTL(badMesh.Vertices, onlyFixTriangles, "remesh_fix_from_original", meshFileLocation + additionalFilename + "." + eTF.ID + ".remesh_fix_from_original.stl");
                            }
                            if (meshFileLocation != null)
                            {
                                HashSet<int> cvis = new HashSet<int>();
                                foreach (FoundPiece fkp in onlyFixPieces)
                                {
                                    var ic = fkp.getMeshVertexIndices(badMesh);
                                    cvis.UnionWith(ic);
                                }
                                var onlyFixTriangleIndices = new HashSet<int>();
                                var remainingTriangleIndices = new HashSet<int>();
                                for (int ti = 0; ti < withoutNonDegeneracies.Triangles.Length; ti++)
                                {
                                    IndexTriangle t = withoutNonDegeneracies.Triangles[ti];
                                    if (cvis.Contains(t.V1) || cvis.Contains(t.V2) || cvis.Contains(t.V3))
                                    {
                                        onlyFixTriangleIndices.Add(ti);
                                    }
                                    else
                                    {
                                        remainingTriangleIndices.Add(ti);
                                    }
                                }
                                List<IndexTriangle> onlyFixTriangles = onlyFixTriangleIndices.Select(ti => withoutNonDegeneracies.Triangles[ti]).ToList();
                                List<IndexTriangle> onlyNotFixTriangles = remainingTriangleIndices.Select(ti => withoutNonDegeneracies.Triangles[ti]).ToList();
                                GeometryImportExportModel.ExportSTL(withoutNonDegeneracies.Vertices, onlyNotFixTriangles, "remesh_keep_from_filtered", meshFileLocation + additionalFilename + "." + eTF.ID + ".remesh_keep_from_filtered.stl");
                                GeometryImportExportModel.ExportSTL(withoutNonDegeneracies.Vertices, onlyFixTriangles, "remesh_fix_from_filtered", meshFileLocation + additionalFilename + "." + eTF.ID + ".remesh_fix_from_filtered.stl");
                            }
                            if (bw != null && bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }

                            // Receives both the original mesh, against which the pieces' vertex
                            // indices were taken, and the filtered mesh. On success, repairedMesh
                            // becomes the working mesh. Then the near-degeneracy items of the
                            // only-fix components are marked successful and their logs cleared.
                            bool smallFeatureMeshRepaired = SmallFeatureFinder.repairSmallFeature(geomSettings, onlyFixPieces, badMesh, withoutNonDegeneracies, out Mesh repairedMesh);

                            if (bw != null && bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }
                            if (smallFeatureMeshRepaired)
                            {
                                // this mesh is repaired BUT the mesh doesn't necessarily lose the faults it had
                                if (meshFileLocation != null)
                                {
                                    GeometryImportExportModel.ExportSTL(repairedMesh.Vertices, repairedMesh.Triangles, "remesh_result", meshFileLocation + additionalFilename + "." + eTF.ID + ".remesh_result.stl");
                                }
                                // The cut-out components are refilled on this mesh below.
                                eTF.FixedEntity = repairedMesh;

                                foreach (int oosri in indicesToOnlyFix)
                                {
                                    foreach (ItemToFix os in eTF.ItemsToFix[oosri])
                                    {
                                        if (os.GeometryIn.Category == DirtynessCategory.NEAR_DEGENERACY)
                                        {
                                            os.Log = null;
                                            os.Success = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // On failure those items get a log message and Success false.
                                // FixedEntity keeps the mesh it had at the start of this pass, and
                                // the filling below runs on that mesh.
                                foreach (int ctfi in indicesToOnlyFix)
                                {
                                    foreach (ItemToFix ctf in eTF.ItemsToFix[ctfi])
                                    {
                                        if (ctf.GeometryIn.Category == DirtynessCategory.NEAR_DEGENERACY)
                                        {
                                            ctf.Log = "Failed to remove degeneracy";
                                            ctf.Success = false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no near-degeneracy components, the filtered mesh becomes the
                            // working mesh directly.
                            eTF.FixedEntity = withoutNonDegeneracies;
                        }

                        //
                        // fill the regions left by the removed defects
                        //
                        int fixedDegeneracyIndex = 0;
                        // Refills each cut-out component on the current working mesh, in recorded
                        // order. Components whose loop left the outer boundary are closed by
                        // triangulating the trimmed polyline. The others are filled by
                        // fillHoleAtEdge, seeded with the first two loop points, and a successful
                        // fill replaces the working mesh so the next component builds on it.
                        foreach (Tuple<int, bool, List<Point3D>> fixedDegeneracy in anyDegeneracies.Item2)
                        {
                            if (bw != null)
                            {
                                if (bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }
                                bw.ReportProgress(0, "Filling removed defect (" + (fixedDegeneracyIndex + 1) + " of " + anyDegeneracies.Item2.Count + ") on " + eTF.Name);
                            }
                            Mesh currentMesh = (Mesh)eTF.FixedEntity;
                            // Item2 is the intersectsBoundary flag computed for this component.
                            if (fixedDegeneracy.Item2)
                            {
                                if (meshFileLocation != null)
                                {
                                    GeometryImportExportModel.ExportOBJ(fixedDegeneracy.Item3, "before_hole_polyline", meshFileLocation + additionalFilename + "." + eTF.ID + ".hole_" + fixedDegeneracy.Item1 + ".before_hole_polyline.obj");
                                }
                                bool polylineFilled = HoleFinder.fillPolyline(true, fixedDegeneracy.Item3, out Mesh polylineMesh);
                                if (meshFileLocation != null)
                                {
                                    GeometryImportExportModel.ExportSTL(polylineMesh.Vertices, polylineMesh.Triangles, "after_hole_polyline", meshFileLocation + additionalFilename + "." + eTF.ID + ".hole_" + fixedDegeneracy.Item1 + ".after_hole_polyline.stl");
                                }
                                if (polylineFilled)
                                {
                                    // The polyline patch is merged into currentMesh itself, so
                                    // FixedEntity already holds the result and is not reassigned.
                                    currentMesh.MergeWith(polylineMesh, true, true);
                                }
                                if (bw != null && bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }
                            }
                            else
                            {
                                // The trimmed loop must still hold at least two points here,
                                // because its first two points locate the edge where filling
                                // starts.
                                bool holeFilled = HoleFinder.fillHoleAtEdge(true, geomSettings.RepairSettings.HoleParametricContinuity, fixedDegeneracy.Item3[0], fixedDegeneracy.Item3[1], currentMesh, out Mesh holeFilledMesh);
                                if (bw != null && bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }
                                // On failure the working mesh stays as it was and only the debug
                                // snapshot is written.
                                if (holeFilled)
                                {
                                    eTF.FixedEntity = holeFilledMesh;
                                }
                                else if (meshFileLocation != null)
                                {
                                    GeometryImportExportModel.ExportOBJ(fixedDegeneracy.Item3, "before_hole_mesh.boundary", meshFileLocation + additionalFilename + "." + eTF.ID + ".hole_" + fixedDegeneracy.Item1 + ".before_hole_mesh.boundary.obj");
                                    GeometryImportExportModel.ExportSTL(currentMesh.Vertices, currentMesh.Triangles, "before_hole_mesh.mesh", meshFileLocation + additionalFilename + "." + eTF.ID + ".hole_" + fixedDegeneracy.Item1 + ".before_hole_mesh.mesh.stl");
                                }
                            }
                            // Every item of the component is marked successful once its fill has
                            // been attempted, whichever path ran. These items are therefore
                            // skipped by the hole pass and count towards the result.
                            foreach (ItemToFix fixedItem in eTF.ItemsToFix[fixedDegeneracy.Item1])
                            {
                                fixedItem.Success = true;
                            }
                            fixedDegeneracyIndex++;
                        }
                    }
                }

                // Second pass: holes. For each entity whose current geometry is a mesh, counts the
                // HOLE items not yet successful to get the progress total, then fills them one by
                // one in ItemsToFix order.
                for (int hi = 0; hi < toFix.Count; hi++)
                {
                    EntityToFix eTF = toFix[hi];
                    if (bw != null && bw.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }

                    if (eTF.getCurrentGeometry() is Mesh)
                    {
                        int maxIterations = 0;
                        foreach (HashSet<ItemToFix> itemsToFix in eTF.ItemsToFix)
                        {
                            foreach (ItemToFix itemToFix in itemsToFix)
                            {
                                // Only unresolved holes count. Holes inside components refilled
                                // above have already been marked successful and are not filled
                                // again.
                                if (itemToFix.GeometryIn.Category == DirtynessCategory.HOLE && !itemToFix.Success)
                                {
                                    maxIterations++;
                                }
                            }
                        }
                        int holeIndex = 0;
                        foreach (HashSet<ItemToFix> itemsToFix in eTF.ItemsToFix)
                        {
                            foreach (ItemToFix itemToFix in itemsToFix)
                            {
                                // Read for each item, so each hole is filled on the mesh produced
                                // by the previous successful fill.
                                Entity eFElse = eTF.FixedEntity;
                                switch (itemToFix.GeometryIn.Category)
                                {
                                    case DirtynessCategory.HOLE:
                                        {
                                            if (!itemToFix.Success)
                                            {
                                                if (eFElse is Mesh meshToFill)
                                                {
                                                    if (bw != null)
                                                    {
                                                        if (bw.CancellationPending)
                                                        {
                                                            throw new TaskCanceledException();
                                                        }
                                                        bw.ReportProgress(0, "Filling hole (" + (holeIndex + 1) + " of " + maxIterations + ") on " + eTF.Name);
                                                    }
                                                    // The hole is located by the first two vertices of
                                                    // the item's recorded geometry. The smoothness and
                                                    // continuity options come straight from the repair
                                                    // settings.
                                                    bool fillSuccess = HoleFinder.fillHoleAtEdge(geomSettings.RepairSettings.FillHolesSmoothly, geomSettings.RepairSettings.HoleParametricContinuity, itemToFix.GeometryIn.Geometry.Vertices[0], itemToFix.GeometryIn.Geometry.Vertices[1], meshToFill, out Mesh filledMesh);

                                                    if (bw != null && bw.CancellationPending)
                                                    {
                                                        throw new TaskCanceledException();
                                                    }
                                                    if (fillSuccess)
                                                    {
                                                        eTF.FixedEntity = filledMesh;
                                                        itemToFix.Log = null;
                                                        itemToFix.Success = true;
                                                    }
                                                    else
                                                    {
                                                        itemToFix.Log = "Failed to fill hole";
                                                        itemToFix.Success = false;
                                                    }
                                                }
                                                // Counts attempted holes for the progress text only.
                                                // It also advances when the working geometry is not
                                                // a mesh.
                                                holeIndex++;
                                            }
                                            break;
                                        }
                                    // Non-hole categories are handled by the component pass, if at
                                    // all, so this pass skips them.
                                    case DirtynessCategory.NEAR_DEGENERACY:
                                        {
                                            break;
                                        }
                                    case DirtynessCategory.NEAR_FOLDING:
                                        {
                                            break;
                                        }
                                    case DirtynessCategory.SELF_INTERSECTION:
                                        {
                                            break;
                                        }
                                    case DirtynessCategory.NON_MANIFOLD:
                                        {
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                //
                // clean up any strange triangles
                //

                if (bw != null)
                {
                    if (bw.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    bw.ReportProgress(0, "Cleaning up");
                }
                // Third pass: decides each entity's outcome from its items' Success flags, as set
                // by the two passes above.
                foreach (EntityToFix eTF in toFix)
                {
                    bool any = false;
                    foreach (HashSet<ItemToFix> itemsToFix in eTF.ItemsToFix)
                    {
                        foreach (ItemToFix itemToFix in itemsToFix)
                        {
                            if (itemToFix.Success)
                            {
                                any = true;
                                break;
                            }
                        }
                        if (any)
                        {
                            break;
                        }
                    }
                    // An entity with any successful item gets a fresh FixedID and its mesh goes
                    // through BasicCleanUp. The cleaned arrays replace the old ones only when that
                    // call reports success, and Regen runs either way.
                    if (any)
                    {
                        Guid fixedGuid = Guid.NewGuid();
                        eTF.FixedID = fixedGuid.ToString();
                        // Derives the fixed name from Name with "repaired" appended, using the
                        // same helper as the "remeshed" naming in the second file.
                        eTF.FixedName = NameUtility.AppendedName(null, eTF.Name, "repaired", "node", "_");
                        if (eTF.FixedEntity is Mesh fixedEntityMesh)
                        {
                            if (CM2Util.Repair.BasicCleanUp(fixedEntityMesh.Triangles, out List<IndexTriangle> newTriangles, fixedEntityMesh.Vertices, out List<Point3D> newVertices, null, out KeyedHashset<int, int> newColorMap, null, true, true, true))
                            {
                                fixedEntityMesh.Triangles = newTriangles.ToArray();
                                fixedEntityMesh.Vertices = newVertices.ToArray();
                            }
                            fixedEntityMesh.Regen(0);
                            if (meshFileLocation != null)
                            {
                                GeometryImportExportModel.ExportSTL(fixedEntityMesh.Vertices, fixedEntityMesh.Triangles, "fixed", meshFileLocation + additionalFilename + "." + eTF.ID + ".fixed.stl");
                            }
                        }
                    }
                    else
                    {
                        // An entity with no successful item has all three fixed fields cleared,
                        // which discards any working mesh built above for it.
                        eTF.FixedID = null;
                        eTF.FixedName = null;
                        eTF.FixedEntity = null;
                    }
                    // OR-accumulates over the entities, so one repaired entity makes the whole
                    // call return true.
                    retVal |= any;
                }
            }
            catch (TaskCanceledException)
            {
                // A cancellation requested through bw arrives here and gives false, the same
                // result as any other exception caught below. Entities and items keep the changes
                // already made to them.
                retVal = false;
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
