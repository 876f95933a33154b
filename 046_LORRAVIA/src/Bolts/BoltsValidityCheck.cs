/*
 * Checks each bolt's two endpoints against a closed external shell mesh, either built from a
 * project's external geometry or passed in. An R-tree over the shell answers small box queries.
 * TryValidateBolts flattens the bolts into start/end points and runs one fast winding number query
 * over all of them. It then reads the sidedness results two at a time, one pair per bolt. A bolt
 * passes if its start is inside or on the shell, or its tiny surrounding box hits the R-tree, or
 * if its end lies on the surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IGLUtil;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace LORRAVIA.Bolts
{
    public class BoltsValidityCheck
    {
        public string Log { get; private set; } = string.Empty;
        /// <summary>
        /// Shell handed to the winding-number query; both constructors set it and the R-tree below
        /// is built from it.
        /// </summary>
        private readonly Mesh _shell;

        private readonly RTreeQueryableMesh _queryMesh;
        /// <summary>
        /// Half-width of the cube built around a start point, so the cube spans 2E-5 along each
        /// axis.
        /// </summary>
        private const double RECTANGLE_RANGE = 1E-5;

        public BoltsValidityCheck(CAD3DProject proj)
        {
            if (!ExternalsShellMeshBuilder.BuildExternalShellMeshFromProject(proj, out _shell, out var log))
            {
                throw new Exception("Cannot build shell mesh from externals in the project.");
            }
            _queryMesh = new RTreeQueryableMesh(_shell);
        }

        public BoltsValidityCheck(Mesh externalShell)
        {
            if (externalShell == null || externalShell.Vertices.Empty() || externalShell.Triangles.Empty())
            {
                throw new ArgumentException("External Shell mesh is null or has no vertices or triangles.");
            }

            _shell = externalShell;
            _queryMesh = new RTreeQueryableMesh(_shell);
        }

        /// <summary>
        /// Every 2 consecutive points in enumerable will be used as bolts (P1, P2), (P3, P4), ...
        /// </summary>
        public bool TryValidateBolts(IEnumerable<ImportedBoltGeometryData> bolts, out List<bool> validities)
        {
            if (bolts == null)
            {
                throw new ArgumentNullException("Bolts list is null.");
            }

            validities = new List<bool>();
            // Holds 2n points for n bolts: index 2k is bolt k's start and 2k+1 its end; the loop
            // below depends on this order.
            var queryPointsArray = GetQueryPoints(bolts).ToArray();
            FastWindingNumber fastWindingNumber = new FastWindingNumber();

            // Any failing step or any Unknown side fails the whole batch, returning false with
            // validities left empty.
            if (!(fastWindingNumber.Initialize(_shell.Triangles, _shell.Vertices, FastWindingNumber.Topology.Unknown)
                  && fastWindingNumber.Run(queryPointsArray) &&
                  fastWindingNumber.Sidedness(out var sidenesses) &&
                  !sidenesses.Any(s => s == WindingNumberBase.Side.Unknown)))
            {
                Log = "Query sideness in Fast Winding Number fails.";
                return false;
            }

            // Moves two per bolt, so bolt 1 reads sidenesses[2] for its start and sidenesses[3]
            // for its end.
            var querySidenessCursor = 0;
            // Enumerates bolts a second time; it must yield the same bolts in the same order as
            // GetQueryPoints did.
            foreach (var bolt in bolts)
            {
                // Short-circuits, so the end is only checked when the start fails.
                validities.Add(BoltHeadValid(sidenesses[querySidenessCursor], queryPointsArray[querySidenessCursor])
                               || BoltTailValid(sidenesses[querySidenessCursor + 1]));
                querySidenessCursor += 2;
            }

            return true;
        }

        private static IEnumerable<Point3D> GetQueryPoints(IEnumerable<ImportedBoltGeometryData> bolts)
        {
            foreach (var bolt in bolts)
            {
                yield return bolt.Start;
                yield return bolt.End;
            }
        }

        /// <summary>
        /// The box test catches starts the winding number puts outside but that lie within 1E-5 of
        /// an R-tree entry of the shell.
        /// </summary>
        private bool BoltHeadValid(WindingNumberBase.Side sideness, Point3D boltHeadPos)
        {
            return sideness == WindingNumberBase.Side.Inside || sideness == WindingNumberBase.Side.OnSurface
                                                               || IntersectedOnRTreeQueryMesh(boltHeadPos);
        }

        private bool IntersectedOnRTreeQueryMesh(Point3D pt)
        {
            var rect = GetRectangleAroundTarget(pt);
            return _queryMesh.GetRTreeHitsBox(rect).Any();
        }

        private static Dallatix.RTree.Rectangle GetRectangleAroundTarget(Point3D pt)
        {
            // Arguments go in the order x min, y min, x max, y max, z min, z max.
            return new Dallatix.RTree.Rectangle(
                pt.X - RECTANGLE_RANGE, pt.Y - RECTANGLE_RANGE, pt.X + RECTANGLE_RANGE,
                pt.Y + RECTANGLE_RANGE, pt.Z - RECTANGLE_RANGE, pt.Z + RECTANGLE_RANGE
            );
        }

        /// <summary>
        /// Only an exact OnSurface result counts; an end that is Inside does not pass.
        /// </summary>
        private static bool BoltTailValid(WindingNumberBase.Side sideness)
        {
            return sideness == WindingNumberBase.Side.OnSurface;
        }
    }
}
