/*
 * Finds groups of mesh vertices and triangles that lie within a tolerance of each other without
 * sharing a vertex, and remeshes the area around such a group. The constructor fixes the domain
 * size and the tolerance. findCloseFeatures then puts every used vertex and every triangle into an
 * R-tree as a padded box. Each new piece is tested through areFeaturesClose against the earlier
 * pieces whose boxes it overlaps, and close pieces are merged into shared sets. Closeness means
 * that the padded solids built by getPaddedPieceGeometry intersect. Each resulting group can be
 * passed to the static repairSmallFeature.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using Dallatix.RTree;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class SmallFeatureFinder
    {
        private GeometrySettings _geomSettings;

        private Mesh _mesh;
        /// <summary>
        /// Indices taken from these lists are also looked up in _mesh.Vertices and _mesh.Triangles,
        /// so both sources must number vertices and triangles alike.
        /// </summary>
        private IReadOnlyList<Point3D> _vertices;
        private IReadOnlyList<int[]> _triangles;

        /// <summary>
        /// -1.0 marks a value not supplied by the caller; the constructor passes these fields by
        /// reference to InvalidParts.calculateDomainSizeAndTolerance.
        /// </summary>
        private double _domainSize = -1.0;
        private double _tolerance = -1.0;
        private double _toleranceSq = -1.0;

        private bool _isEntitySmall;
        public Mesh InputMesh { get { return _mesh; } }
        public bool IsEntitySmall { get { return _isEntitySmall; } private set { _isEntitySmall = value; } }
        /// <summary>
        /// Null until findCloseFeatures runs; each set holds one group of pieces judged close.
        /// </summary>
        public List<HashSet<EntityFinder.FoundPiece>> ClosePieces { get; private set; }

        public SmallFeatureFinder(Mesh mesh, IReadOnlyList<Point3D> vertices, IReadOnlyList<int[]> triangles, GeometrySettings geomSettings, double domainSize = -1.0, double tolerance = -1.0) {
            _mesh = mesh;
            _vertices = vertices;
            _triangles = triangles;
            _geomSettings = geomSettings;
            _domainSize = domainSize;
            _tolerance = tolerance;
            // The domain size, the tolerance and the small-entity flag come back through the ref
            // arguments; the tolerance is the padding used for every box and solid below.
            InvalidParts.calculateDomainSizeAndTolerance(_vertices, _triangles, _geomSettings.RepairSettings.RelativeRemeshTolerance, ref _domainSize, ref _tolerance, ref _isEntitySmall);
            _toleranceSq = _tolerance * _tolerance;
        }

        // independent process because it runs on the raw mesh instead of the cleaned deswik entity
        public List<HashSet<EntityFinder.FoundPiece>> findCloseFeatures() {
            // Distinct groups, held by reference: HashSet<T> keeps default reference equality, so
            // a group can grow in place and Remove finds that exact object.
            var hashsetcollection = new HashSet<HashSet<EntityFinder.FoundPiece>>();
            // Maps each grouped piece to the group it currently belongs to; it is kept in step
            // with hashsetcollection on every merge.
            var map = new Dictionary<EntityFinder.FoundPiece, HashSet<EntityFinder.FoundPiece>>();
            // Holds the padded boxes of pieces already processed, so each new piece is tested only
            // against earlier ones and each pair at most once.
            var tree = new RTree<EntityFinder.FoundPiece>();
            // Only vertices referenced by some triangle become pieces, each index once.
            var allVertexIndices = new HashSet<int>();
            foreach (int[] tri in _triangles) {
                foreach (int ti in tri) {
                    if (!allVertexIndices.Contains(ti)) {
                        allVertexIndices.Add(ti);
                    }
                }
            }

            foreach (int vi in allVertexIndices) {
                // A cube of side 2 * tolerance around the vertex; e.g. a vertex at (1, 2, 3) with
                // tolerance 0.1 gives corners (0.9, 1.9, 2.9) and (1.1, 2.1, 3.1).
                var lowCorner = new Point3D(_vertices[vi].X - _tolerance, _vertices[vi].Y - _tolerance, _vertices[vi].Z - _tolerance);
                var highCorner = new Point3D(_vertices[vi].X + _tolerance, _vertices[vi].Y + _tolerance, _vertices[vi].Z + _tolerance);
                // Rectangle takes the x and y bounds first and the z bounds last.
                var rect = new Rectangle(lowCorner.X, lowCorner.Y, highCorner.X, highCorner.Y, lowCorner.Z, highCorner.Z);
                var intersecting = tree.Intersects(rect);
                var tempFP = EntityFinder.FoundPiece.createMeshVertex(vi);
                foreach (var intpiece in intersecting) {
                    // The box query is only a coarse filter; areFeaturesClose makes the real
                    // decision.
                    if (areFeaturesClose(tempFP, intpiece)) {
                        HashSet<EntityFinder.FoundPiece> currentSet;
                        // An earlier piece that has no group yet starts its own group before the
                        // new piece joins it.
                        if (!map.TryGetValue(intpiece, out currentSet)) {
                            currentSet = new HashSet<EntityFinder.FoundPiece>();
                            currentSet.Add(intpiece);
                            hashsetcollection.Add(currentSet);
                            map.Add(intpiece, currentSet);
                        }
                        HashSet<EntityFinder.FoundPiece> otherSet;
                        // If the new piece already joined a group through an earlier candidate in
                        // this loop, the two groups are merged into currentSet and every member is
                        // repointed; e.g. vertex V joins {A, Q} via A, then B has no group, so {B}
                        // is created, absorbs {A, Q, V}, and {A, Q} is dropped from the
                        // collection.
                        if (map.TryGetValue(tempFP, out otherSet)) {
                            currentSet.UnionWith(otherSet);
                            // When both variables name the same group, the union does nothing and
                            // the group must stay in the collection.
                            if (!ReferenceEquals(otherSet, currentSet)) hashsetcollection.Remove(otherSet);
                            foreach (var pieceInOtherSet in otherSet) {
                                map[pieceInOtherSet] = currentSet;
                            }
                        } else {
                            currentSet.Add(tempFP);
                            map.Add(tempFP, currentSet);
                        }
                    }
                }
                // Added only after the query, so a piece is never compared with itself.
                tree.Add(rect, tempFP);
            }

            // Triangles go into the same tree, so each triangle is compared with every vertex and
            // every earlier triangle.
            for (int ti = 0; ti < _triangles.Count; ti++) {
                // Axis-aligned bounds of the three corners, padded by tolerance below; e.g.
                // corners (0,0,0), (2,1,0) and (1,3,1) give low (0,0,0) and high (2,3,1). The
                // start values are the extreme doubles so the first Min and Max replace them.
                var lowCorner = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                var highCorner = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                for (int vi = 0; vi < 3; vi++) {
                    lowCorner.X = System.Math.Min(lowCorner.X, _vertices[_triangles[ti][vi]].X);
                }
                for (int vi = 0; vi < 3; vi++) {
                    lowCorner.Y = System.Math.Min(lowCorner.Y, _vertices[_triangles[ti][vi]].Y);
                }
                for (int vi = 0; vi < 3; vi++) {
                    lowCorner.Z = System.Math.Min(lowCorner.Z, _vertices[_triangles[ti][vi]].Z);
                }
                for (int vi = 0; vi < 3; vi++) {
                    highCorner.X = System.Math.Max(highCorner.X, _vertices[_triangles[ti][vi]].X);
                }
                for (int vi = 0; vi < 3; vi++) {
                    highCorner.Y = System.Math.Max(highCorner.Y, _vertices[_triangles[ti][vi]].Y);
                }
                for (int vi = 0; vi < 3; vi++) {
                    highCorner.Z = System.Math.Max(highCorner.Z, _vertices[_triangles[ti][vi]].Z);
                }
                var rect = new Rectangle(lowCorner.X - _tolerance, lowCorner.Y - _tolerance, highCorner.X + _tolerance, highCorner.Y + _tolerance, lowCorner.Z - _tolerance, highCorner.Z + _tolerance);
                var intersecting = tree.Intersects(rect);
                var tempFP = EntityFinder.FoundPiece.createMeshTriangle(ti);
                foreach (var intpiece in intersecting) {
                    // Pieces that share any vertex index are rejected inside areFeaturesClose, so
                    // connected neighbours are not reported as close.
                    if (areFeaturesClose(tempFP, intpiece)) {
                        HashSet<EntityFinder.FoundPiece> currentSet;
                        // Same grouping and merging as in the vertex pass.
                        if (!map.TryGetValue(intpiece, out currentSet)) {
                            currentSet = new HashSet<EntityFinder.FoundPiece>();
                            currentSet.Add(intpiece);
                            hashsetcollection.Add(currentSet);
                            map.Add(intpiece, currentSet);
                        }
                        HashSet<EntityFinder.FoundPiece> otherSet;
                        if (map.TryGetValue(tempFP, out otherSet)) {
                            // there's another set, combine and make sure everything from the other set is referenced correctly
                            currentSet.UnionWith(otherSet);
                            if (!ReferenceEquals(otherSet, currentSet)) hashsetcollection.Remove(otherSet);
                            foreach (var pieceInOtherSet in otherSet) {
                                map[pieceInOtherSet] = currentSet;
                            }
                        } else {
                            currentSet.Add(tempFP);
                            map.Add(tempFP, currentSet);
                        }
                    }
                }
                tree.Add(rect, tempFP);
            }

            // Near-degenerate triangles are added as single-piece groups, so they reach the
            // collapse step even when nothing was found close to them.
            mergeWithDegenerateTriangles(hashsetcollection);

            // Maps each vertex index to the indices of the triangles that use it, read from
            // InputMesh.Triangles.
            var vertexToTriangles = new Dictionary<int, HashSet<int>>();
            for (int ti = 0; ti < InputMesh.Triangles.Length; ti++) {
                foreach (int vi in new int[] { InputMesh.Triangles[ti].V1, InputMesh.Triangles[ti].V2, InputMesh.Triangles[ti].V3 }) {
                    HashSet<int> triangles;
                    if (!vertexToTriangles.TryGetValue(vi, out triangles)) {
                        triangles = new HashSet<int>();
                        vertexToTriangles.Add(vi, triangles);
                    }
                    triangles.Add(ti);
                }
            }

            #region Lambda Functions
            // Returns a piece's vertices plus every vertex of the triangles touching them; e.g. a
            // vertex 0 used by triangles (0,1,2) and (0,2,3) yields {0, 1, 2, 3}.
            var vertexWithAdjacentVertices = new System.Func<EntityFinder.FoundPiece, HashSet<int>>((piece) => {
                var vertices = piece.getMeshVertexIndices(_mesh);
                var otherVertices = new HashSet<int>();
                foreach (int vi in vertices) {
                    HashSet<int> adjacentTris;
                    if (vertexToTriangles.TryGetValue(vi, out adjacentTris)) {
                        foreach (int ati in adjacentTris) {
                            otherVertices.Add(InputMesh.Triangles[ati].V1);
                            otherVertices.Add(InputMesh.Triangles[ati].V2);
                            otherVertices.Add(InputMesh.Triangles[ati].V3);
                        }
                    }
                }
                vertices.UnionWith(otherVertices);
                return vertices;
            });
            #endregion

            // The collection is passed by ref, so it may be replaced; the collapse is given the
            // neighbourhood function above to relate sets.
            EntityToFix.collapseAdjacentSets(ref hashsetcollection, vertexWithAdjacentVertices);
            // The result is stored for clear() and is also returned.
            ClosePieces = hashsetcollection.ToList();
            return ClosePieces;
        }

        /// <summary>
        /// Pieces that share a mesh vertex are connected rather than close and return false at
        /// once. Otherwise they count as close only when both padded solids exist, their bounding
        /// boxes overlap, the concatenated meshes pass BasicCleanUp, and some triangle in the
        /// result intersects another.
        /// </summary>
        public bool areFeaturesClose(EntityFinder.FoundPiece p0, EntityFinder.FoundPiece p1) {
            var mergedVerts = p0.getMeshVertexIndices(_mesh);
            var otherVerts = p1.getMeshVertexIndices(_mesh);
            mergedVerts.IntersectWith(otherVerts);
            if (mergedVerts.Any()) {
                return false;
            }

            bool areClose = false;
            // Either solid may be null (a short edge, a degenerate triangle or a failed build),
            // which leaves the result false.
            var mesh0 = getPaddedPieceGeometry(p0);
            var mesh1 = getPaddedPieceGeometry(p1);
            if (mesh0 != null && mesh1 != null && Utility.DoOverlap(mesh0.BoxMin, mesh0.BoxMax, mesh1.BoxMin, mesh1.BoxMax)) {
                Misc.Concat(new List<Mesh>(2) { mesh0, mesh1 }, out List<IndexTriangle> combinedTris, out List<Point3D> combinedPts);
                // A failed clean-up counts as not close.
                if (Repair.BasicCleanUp(combinedTris, out combinedTris, combinedPts, out combinedPts, null, out var newToOldMap)) {
                    if (Intersect.IsAnyTriangleIntersecting(combinedTris, combinedPts, out var intsectTriIndices)) {
                        areClose = true;
                    }
                } else {
                    return false;
                }
            }

            return areClose;
        }

        /// <summary>
        /// Builds a closed solid reaching about tolerance beyond the piece; it returns null for a
        /// piece type not handled here and whenever the shape cannot be built.
        /// </summary>
        private Mesh getPaddedPieceGeometry(EntityFinder.FoundPiece p) {
            Mesh result = null;
            switch (p.PieceType) {
                case EntityFinder.FoundPieceType.MESH_VERTEX: {
                        // Vertex: an axis-aligned cube of side 2 * tolerance centred on the point.
                        var center = _mesh.Vertices[p.VertexIndex];
                        var lowCorner = new Point3D(center.X - _tolerance, center.Y - _tolerance, center.Z - _tolerance);
                        var highCorner = new Point3D(center.X + _tolerance, center.Y + _tolerance, center.Z + _tolerance);
                        result = Geometer.getMeshBox(lowCorner, highCorner);
                    } break;
                case EntityFinder.FoundPieceType.MESH_EDGE: {
                        var curveStart = _mesh.Vertices[p.MeshEdgeVertex0Index];
                        var curveEnd = _mesh.Vertices[p.MeshEdgeVertex1Index];
                        var curveLength = Point3D.Distance(curveStart, curveEnd);

                        if (5.0 * _tolerance < curveLength) { // for curves that are small, they will merge with adjacent triangles and other curves anyway
                            try {
                                // The box runs along +X from 2 * tolerance to length - 2 *
                                // tolerance with a square cross-section of side 2 * tolerance, so
                                // it stops short of both end vertices; e.g. length 10 with
                                // tolerance 1 gives x from 2 to 8 and y and z from -1 to 1.
                                var lowCorner = new Point3D(2.0 * _tolerance, -_tolerance, -_tolerance);
                                var highCorner = new Point3D(curveLength - 2.0 * _tolerance, _tolerance, _tolerance);
                                result = Geometer.getMeshBox(lowCorner, highCorner);

                                var xaxis = new Vector3D(curveLength, 0.0, 0.0);
                                var edgeDir = new Vector3D(curveStart, curveEnd);

                                // Rotating about the cross product turns +X onto the edge. A zero
                                // cross product means the edge is parallel to X, which needs no
                                // rotation, or a mirror in X when the edge points the other way.
                                var cross = Vector3D.Cross(xaxis, edgeDir);
                                if (0.0 < cross.LengthSquared) {
                                    var angle = Geometer.getRotationAngle(xaxis, edgeDir);
                                    result.Rotate(angle, cross);
                                } else if (Vector3D.Dot(xaxis, edgeDir) < 0.0) { // this can happen if the two vectors are parallel but pointing in opposite directions
                                    result.Scale(-1.0, 1.0, 1.0);
                                }

                                // Moves the aligned box so that its local origin sits on the edge
                                // start.
                                result.Translate(curveStart.X, curveStart.Y, curveStart.Z);
                            } catch {
                                result = null;
                            }
                        }
                    } break;
                case EntityFinder.FoundPieceType.MESH_TRIANGLE: {
                        // Each edge is shifted outward in the triangle's plane by tolerance, and
                        // consecutive shifted edges are intersected to get the corners of a larger
                        // triangle.
                        var origTri = new Point3D[] { _mesh.Vertices[_mesh.Triangles[p.TriangleIndex].V1], _mesh.Vertices[_mesh.Triangles[p.TriangleIndex].V2], _mesh.Vertices[_mesh.Triangles[p.TriangleIndex].V3] };
                        var halves = new Segment3D[3];
                        bool weird = false;
                        for (int i = 0; i < 3; i++) {
                            int vi0 = i;
                            int vi1 = (i + 1) % 3;
                            int vi2 = (i + 2) % 3;
                            var from = new Vector3D(origTri[vi0], origTri[vi1]);
                            var cross = new Vector3D(origTri[vi0], origTri[vi2]);
                            // from × cross is the face normal; crossing the edge with it gives an
                            // in-plane direction perpendicular to the edge and away from the third
                            // corner, e.g. edge (1,0,0) with the third corner along (0,1,0) gives
                            // normal (0,0,1) and offset (0,-1,0).
                            var towardCenter = Vector3D.Cross(from, cross);

                            var offsetDir = Vector3D.Cross(from, towardCenter);
                            // Normalize fails on a zero vector, which happens when the corners are
                            // collinear or coincident; such a triangle gets no solid.
                            if (!offsetDir.Normalize()) {
                                weird = true;
                                break;
                            }
                            var firstPoint = origTri[vi0] + _tolerance * offsetDir;
                            var secondPoint = firstPoint + from;
                            halves[i] = new Segment3D(firstPoint, secondPoint);
                        }
                        Point3D[] intersects = null;
                        if (!weird) {
                            intersects = new Point3D[3];
                            for (int i = 0; i < 3; i++) {
                                // Corner i is where shifted edge i meets shifted edge i + 1; a
                                // failed intersection abandons the solid.
                                if (!Segment3D.Intersection(halves[i], halves[(i + 1) % 3], true, out Point3D intPoint, out _)) {
                                    weird = true;
                                    break;
                                }
                                intersects[i] = intPoint;
                            }
                        }
                        if (!weird) {
                            // offset it
                            var triPrism = new Mesh(3, 1, Mesh.natureType.Smooth);

                            triPrism.Vertices = intersects;
                            triPrism.Triangles = new IndexTriangle[] { new IndexTriangle(0, 1, 2) };
                            var faceNormal = new Vector3D(intersects[0], intersects[1], intersects[2]);
                            faceNormal.Normalize();

                            // Shifting back by tolerance and then extruding by 2 * tolerance gives
                            // a prism centred on the triangle's plane; e.g. tolerance 0.1 spans
                            // -0.1 to +0.1 along the normal.
                            triPrism.Translate(-1.0 * _tolerance * faceNormal);
                            triPrism.ExtrudePlanar(2.0 * _tolerance * faceNormal);
                            result = triPrism;
                        }
                    } break;
            }

            return result;
        }

        /// <summary>
        /// Adds one single-piece group for each distinct triangle index reported as
        /// near-degenerate, even if that triangle already sits in another group. A null result adds
        /// nothing.
        /// </summary>
        private void mergeWithDegenerateTriangles(HashSet<HashSet<EntityFinder.FoundPiece>> sets) {
            var degenerateTris = NearDegenerateTriangleFinder.Get(InputMesh.Triangles, InputMesh.Vertices, 0.01, 35.0);

            if (degenerateTris != null) {
                foreach (var deg in new HashSet<int>(degenerateTris)) {
                    var degenFP = EntityFinder.FoundPiece.createMeshTriangle(deg);
                    var newDegSet = new HashSet<EntityFinder.FoundPiece> { degenFP };
                    sets.Add(newDegSet);
                }
            }
        }

        /// <summary>
        /// ClosePieces is null until findCloseFeatures has run, so calling this first throws.
        /// </summary>
        public void clear() {
            ClosePieces.Clear();
        }

        /// <summary>
        /// Remeshes the triangles of toOperateOn that touch any vertex of closePieces while holding
        /// every other triangle fixed. It returns true with goodMesh set only when the mesher
        /// succeeds with zero error and warning codes; otherwise goodMesh stays null.
        /// </summary>
        public static bool repairSmallFeature(GeometrySettings settings, HashSet<EntityFinder.FoundPiece> closePieces, Mesh originalMesh, Mesh toOperateOn, out Mesh goodMesh) {
            bool didWork = false;
            goodMesh = null;

            double domainSize = -1.0;
            double tolerance = -1.0;
            var makesSTLSmall = false;
            // The domain size is recomputed from originalMesh, and the mesher settings below scale
            // from it.
            InvalidParts.calculateDomainSizeAndTolerance(originalMesh.Vertices, originalMesh.Triangles.Select(tri => new int[] { tri.V1, tri.V2, tri.V3 }).ToArray(), settings.RepairSettings.RelativeRemeshTolerance, ref domainSize, ref tolerance, ref makesSTLSmall);

            // We need to find what is a close triangle and pass around to it in the localized volume fix.
            // When we no longer get such obviously close things, we can stop fixing.

            var mapDown = new KeyedHashset<int, int>(toOperateOn.Triangles.Length);
            // Identity map from each triangle index to itself, handed to the mesher as Idx2Colr.
            for (int i = 0; i < toOperateOn.Triangles.Length; i++) {
                mapDown.Add(i, i);
            }

            // close pieces is assuming the deswik entity is in the same order as the mesh
            var pieceIndices = new HashSet<int>();
            foreach (var piece in closePieces) {
                var cps = piece.getMeshVertexIndices(originalMesh);
                pieceIndices.UnionWith(cps);
            }

            var insideTris = new HashSet<int>();
            var outsideTris = new HashSet<int>();
            // A triangle is fixed if any one of its corners belongs to a piece; all other
            // triangles become face constraints that the mesher must keep.
            for (int ti = 0; ti < toOperateOn.Triangles.Length; ti++) {
                var tri = toOperateOn.Triangles[ti];
                if (pieceIndices.Contains(tri.V1) || pieceIndices.Contains(tri.V2) || pieceIndices.Contains(tri.V3)) {
                    insideTris.Add(ti);
                } else {
                    outsideTris.Add(ti);
                }
            }
            var toFixTris = insideTris.Select(ti => toOperateOn.Triangles[ti]).ToList();

            var partSettings = new CM2Util.VolumeSkin.PartitionSettings(CM2Util.VolumeSkin.PartitionSettings.Quality.Default, settings.IntersectSettings, settings.RemeshSettings, settings.VolumeMeshSettings, enable_interrupt: false);
            partSettings.ISet.ToleranceOption = IntersectSettings.ToleranceOptions.Custom;
            // The intersection tolerance and the size bounds scale with domain size; e.g. a
            // relative tolerance of 0.001 and a domain size of 100 give Tol = 0.3, while MaxH
            // equals the domain size itself.
            partSettings.ISet.Tol = 3.0 * settings.RepairSettings.RelativeRemeshTolerance * domainSize;
            partSettings.RSet.MinH = settings.RepairSettings.RelativeRemeshEdgeLength * domainSize;
            partSettings.RSet.MaxH = domainSize;

            // Boundary loops of the region to fix become soft edge constraints, one edge per
            // consecutive index pair including last back to first; e.g. loop [4, 7, 9] yields (4,
            // 7), (7, 9) and (9, 4). Pairs that repeat one index are skipped.
            var curveSegments = Geometer.getBoundingCurveVertexIndices(toOperateOn.Vertices, toFixTris);
            var beaded = new HashSet<System.ValueTuple<int, int>>();
            foreach (var curve in curveSegments) {
                for (int i = 0; i < curve.Count; i++) {
                    var nextSeg = (curve[i], curve[(i + 1) % curve.Count]);
                    if (nextSeg.Item1 != nextSeg.Item2) {
                        beaded.Add(nextSeg);
                    }
                }
            }

            // RepairMesher's idx2colr is useless, but we'll keep the code in case we change our minds.
            var repairMesher = new RepairMesher(toOperateOn.Triangles, toOperateOn.Vertices, partSettings.RSet) {
                Idx2Colr = mapDown,
                FaceConstraints = outsideTris,
                SoftEdgeConstraints = beaded
            };

            // Run returning true is not enough on its own; a non-zero ECode or WCode also counts
            // as failure.
            didWork = repairMesher.Run();
            if (didWork && repairMesher.ECode == 0 && repairMesher.WCode == 0) {

                var newtopo = repairMesher.OMTs?.ToList();
                var newvert = repairMesher.OPts?.ToList();
                var map_new2old = repairMesher.Colr2Idx;

                var local_goodMesh = new Mesh(newvert.Count, newtopo.Count, Mesh.natureType.Smooth);

                local_goodMesh.Vertices = newvert.ToArray();
                local_goodMesh.Triangles = newtopo.ToArray();

                local_goodMesh.Regen(0.0);

                goodMesh = local_goodMesh;
            } else {
                didWork = false;
            }

            return didWork;
        }
    }
}
