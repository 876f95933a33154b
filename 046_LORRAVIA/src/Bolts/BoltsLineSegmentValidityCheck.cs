/*
 * Marks each line segment valid or invalid against an external shell mesh. The shell is built from
 * the project or passed in, and both constructors index it once in an R-tree. Validation
 * classifies two query points per segment with a fast winding number test, and the loop reads them
 * in pairs as head then tail. If any point cannot be classified, the whole batch fails and Log is
 * set.
 */
using Deswik.Entities.Cad;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IGLUtil;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Bolts
{
    public class BoltsLineSegmentValidityCheck : LineSegmentStructuralElementValidityCheck
    {
        private readonly Mesh _shell;
        private readonly RTreeQueryableMesh _queryMesh;

        public BoltsLineSegmentValidityCheck(CAD3DProject proj)
        {
            bool isoptSucceed = LineSegmentExternalShellMeshBuilder.BuildExternalShellMeshFromProject(proj, out _shell,
                out var errmsg);
            // The builder's error message is not used; a failed build always throws a generic
            // exception.
            if (!isoptSucceed)
                throw new Exception("Cannot build shell mesh from externals in the project.");
            _queryMesh = new RTreeQueryableMesh(_shell);
        }
        
        public BoltsLineSegmentValidityCheck(Mesh externalShell)
        {
            // A shell with no vertices or no triangles cannot be indexed or classified, so it is
            // rejected here.
            if (externalShell == null || externalShell.Vertices.Empty() || externalShell.Triangles.Empty())
                throw new ArgumentException("External shell mesh is null or has no vertices or triangles.");
            _shell = externalShell;
            _queryMesh = new RTreeQueryableMesh(_shell);
        }

        public override bool TryValidateLineSegments(IEnumerable<LineSegmentStructuralElementGeometry> segments, 
            out List<bool> validities)
        {
            if (segments == null) throw new ArgumentNullException(nameof(segments));
            var segList = segments.ToList();
            validities = new List<bool>(segList.Count);
            // Empty input succeeds with an empty list and skips the winding number setup.
            if (segList.Count == 0)
                return true;
            var queryPTs = GetQueryPoints(segList).ToArray();
            var fcnRunner = new FastWindingNumber();
            // One Unknown side fails every segment: the method returns false and validities stays
            // empty.
            if (!fcnRunner.Initialize(_shell.Triangles, _shell.Vertices, WindingNumberBase.Topology.Unknown) ||
                !fcnRunner.Run(queryPTs) || !fcnRunner.Sidedness(out var sideness) ||
                sideness.Any(s=> s == WindingNumberBase.Side.Unknown))
            {
                Log = "Query sidedness in Fast Winding Number fails.";
                return false; // Cannot determine within shell or not.
            }

            // Segment k reads head side 2k and tail side 2k+1, so the third segment uses indices 4
            // and 5.
            int curSidenessIdx = 0;
            foreach (var seg in segList)
            {
                var headValidity = SegmentHeadValid(sideness[curSidenessIdx], queryPTs[curSidenessIdx]);
                var tailValidity = SegmentTailValid(sideness[curSidenessIdx + 1]);
                // A segment passes if either end passes.
                validities.Add(headValidity | tailValidity);
                curSidenessIdx += 2;
            }
            return true; 
        }

        private bool SegmentHeadValid(WindingNumberBase.Side sideness, Point3D headPos)
        {
            // The R-tree lookup runs only when the winding test reports the head as outside.
            return sideness == WindingNumberBase.Side.OnSurface || sideness == WindingNumberBase.Side.Inside
                || IntersectedOnRTreeQueryMesh(headPos);// faster check then query RTree.
        }

        private bool IntersectedOnRTreeQueryMesh(Point3D pt)
        {
            // Any hit for the box around the point counts as touching the shell.
            Rectangle pointMBB = GetRectangleAroundTarget(pt);
            return _queryMesh.GetRTreeHitsBox(pointMBB).Any();
        }
        
        private static bool SegmentTailValid(WindingNumberBase.Side sideness)
        {
            // The tail must be strictly inside; lying on the surface does not count.
            return sideness == WindingNumberBase.Side.Inside;
        }
    }
}
