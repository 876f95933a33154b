using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA.Piles
{
    /// <summary>
    /// PilesValidityCheck caches the mesh and concatenated mesh to perform
    /// the validity checks for the PFP elements
    /// </summary>
    public class PilesValidityCheck : LineSegmentStructuralElementValidityCheck
    {
        private readonly Mesh _shellForFwn;
        private readonly RTreeQueryableMesh _shellQueryMesh;
        /// <summary>
        /// Kept after construction and exposed so callers reuse it instead of rebuilding the mesh.
        /// </summary>
        private readonly RTreeQueryableConcatenatedMesh _concatenatedMesh;
        private readonly IGLUtil.FastWindingNumber _fastWindingNumber;

        /// <summary>
        /// Only exposed after the constructor succeeds
        /// Exposing the cached concatenated mesh, so that the external
        /// method do not need to create a new ConcatenatedMesh
        /// </summary>
        public RTreeQueryableConcatenatedMesh ConcatenatedMesh => _concatenatedMesh;

        /// <summary>
        /// The shell and the concatenated mesh are built from the same project; either build
        /// failing throws InvalidOperationException.
        /// </summary>
        public PilesValidityCheck(CAD3DProject proj) : this(BuildShellFromProject(proj), BuildConcatenatedMeshFromProject(proj))
        {
        }

        public PilesValidityCheck(Mesh shell, RTreeQueryableConcatenatedMesh concatenatedMesh)
        {
            _shellForFwn = shell ?? throw new ArgumentNullException(nameof(shell));
            _shellQueryMesh = new RTreeQueryableMesh(_shellForFwn);

            _concatenatedMesh = concatenatedMesh ?? throw new ArgumentNullException(nameof(concatenatedMesh));

            _fastWindingNumber = new IGLUtil.FastWindingNumber();
            // Set up once per checker, so every later validation runs against this shell.
            if (!_fastWindingNumber.Initialize(_shellForFwn.Triangles, _shellForFwn.Vertices, IGLUtil.FastWindingNumber.Topology.Unknown))
            {
                throw new InvalidOperationException("Cannot initialize Fast Winding Number for external shell.");
            }
        }

        private static Mesh BuildShellFromProject(CAD3DProject proj)
        {
            if (proj == null)
            {
                throw new ArgumentNullException(nameof(proj));
            }

            if (!LineSegmentExternalShellMeshBuilder.BuildExternalShellMeshFromProject(proj, out Mesh shell, out _))
            {
                throw new InvalidOperationException("Cannot build shell mesh from externals in the project.");
            }

            return shell;
        }

        private static RTreeQueryableConcatenatedMesh BuildConcatenatedMeshFromProject(CAD3DProject proj)
        {
            if (proj == null)
            {
                throw new ArgumentNullException(nameof(proj));
            }

            var nonCONStructureVolumeNodes = proj.GeomGraph.getExternalVolumeLeaves()
                .Where(n => n.Role != CAD3DGraph.CONSTRUCTION_ROLE);

            if (!LORRAVIA.ConcatenatedMesh.TryBuildCleanConcatenatedMeshFromGeometryNodes(nonCONStructureVolumeNodes, out LORRAVIA.ConcatenatedMesh cleanConcatenatedMesh))
            {
                throw new InvalidOperationException("Cannot build concatenated mesh from project externals.");
            }

            return new RTreeQueryableConcatenatedMesh(cleanConcatenatedMesh);
        }

        /// <summary>
        /// Validation process starts here
        /// First validation: Check if the start point hits the external volumes
        /// Second validation: Check the sidedness of the end point against the external shell
        ///   - Use Fast Winding Number for sidedness check
        ///   - The end point may also be found on the shell
        /// Otherwise the SE is valid only if it intersects the external volumes at least once.
        /// </summary>
        public override bool TryValidateLineSegments(
            IEnumerable<LineSegmentStructuralElementGeometry> segments,
            out List<bool> validities)
        {
            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }

            var segmentList = segments.ToList();
            // An empty input returns true with an empty list, so callers still see a successful
            // check.
            validities = new List<bool>(segmentList.Count);

            if (segmentList.Count == 0)
            {
                return true;
            }

            Point3D[] queryPoints = GetQueryPoints(segmentList).ToArray();
            // One query point per segment, its end point, so sidedness[i] lines up with
            // segmentList[i].
            if (!_fastWindingNumber.Run(queryPoints)) return false;
            // Any point still in CURRENTLY_SETTING_UP fails the whole batch rather than just that
            // segment.
            if (!_fastWindingNumber.Sidedness(out List<IGLUtil.WindingNumberBase.Side> sidedness) || sidedness.Any(s => s == IGLUtil.WindingNumberBase.Side.Unknown)) return false;

            for (int i = 0; i < segmentList.Count; i++)
            {
                LineSegmentStructuralElementGeometry segment = segmentList[i];

                // The start counts as a hit when the box around it meets the concatenated mesh's
                // RTree.
                bool startHasMeshHit = PointHasRTreeHit(segment.Start, _concatenatedMesh);
                // An end counts as resolved if sidedness reports INSIDE or if its box touches the
                // shell.
                bool endInOrOnShell = sidedness[i] == IGLUtil.WindingNumberBase.Side.Inside || PointHasRTreeHit(segment.End, _shellQueryMesh);

                bool validity;
                if (!startHasMeshHit)
                {
                    validity = false;
                }
                else if (endInOrOnShell)
                {
                    validity = true;
                }
                else
                {
                    // Validity triggers on at least one intersection between vector and mesh
                    bool crossesMesh = LineSegmentConcatenatedMeshIntersectionFinder
                        .FindIntersections(segment, _concatenatedMesh, false, false)
                        .Count >= 1;

                    validity = crossesMesh;
                }

                validities.Add(validity);
            }

            return true;
        }

        protected static IEnumerable<Point3D> GetQueryPoints(
            List<LineSegmentStructuralElementGeometry> segments)
        {
            // We pass all endpoints to the Fast Winding Number Algorithm, for a sidedness check
            foreach (LineSegmentStructuralElementGeometry segment in segments)
            {
                yield return segment.End;
            }
        }

        /// <summary>
        /// Checks whether the rectangle around the point hits anything in the queryable's RTree
        /// </summary>
        private static bool PointHasRTreeHit(Point3D pt, IRTreeRectangleQueryable queryable)
        {
            // Box-based, so a near miss within the rectangle still counts as a hit.
            var queryRectangle = GetRectangleAroundTarget(pt);
            List<int> rtreeHits = queryable.GetRTreeHitsBox(queryRectangle);
            return rtreeHits is { Count: > 0 };
        }
    }
}
