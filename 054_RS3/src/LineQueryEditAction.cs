/*
 * Undoable edit that replaces a polyline query's parameters and vertices. The caller sets
 * LineQuery, ParametersNew and VerticesNew before the first Do. That call records the query's
 * current parameters and vertices for Undo. For a query embedded on multiple surfaces, it also
 * traces the new polyline across each nearby surface and keeps the longest traced path as the
 * vertices to apply. Later Do calls reuse what the first successful one recorded.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using EntityOperators.Map;

using LORRAVIA;

using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class LineQueryEditAction : UndoableAction
    {
        private PolylineQueryNode _lineQuery;
        public LineQueryEditAction()
            : base("Edit Line Query")
        {
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        /// <summary>
        /// Gets and sets the line query to edit.
        /// </summary>
        public PolylineQueryNode LineQuery
        {
            get { return _lineQuery; }
            set
            {
                // Time query edits also mark results as affected; this setter never clears the
                // flag once set.
                if (value.Role == CAD3DGraph.TIME_QUERY_ROLE)
                {
                    Affects["Results"] = true;
                }

                _lineQuery = value;
            }
        }

        public PolylineParameters ParametersNew { get; set; }
        public List<Point3D> VerticesNew { get; set; }
        public List<Point3D> VerticesProjectedNew { get; private set; }
        /// <summary>
        /// Projected vertices, when a surface trace succeeded, take precedence over the vertices
        /// given by the caller.
        /// </summary>
        private List<Point3D> VerticesToUse => VerticesProjectedNew ?? VerticesNew;

        public PolylineParameters ParametersOld { get; private set; }
        public List<Point3D> VerticesOld { get; private set; }
        public bool HasExecuted { get; private set; }

        public override bool Do()
        {
            // HasExecuted becomes true only after a successful update, so a failed first Do
            // records the old state again on the next call.
            if (!HasExecuted)
            {
                ParametersOld = LineQuery.PolylineParams;
                VerticesOld = LineQuery.Path.Vertices.ToList();

                if (LineQuery is EmbeddedMultisurfaceLineQueryNode surfaceLineQuery)
                {
                    LinearPath path = getLongestOverlapOnSurfaces(surfaceLineQuery);

                    if (path is not null)
                    {
                        // Each vertex is copied into a new Point3D.
                        VerticesProjectedNew = path.Vertices.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList();
                    }
                }
            }

            bool bUpdateSuccessful = updateWithParameters(ParametersNew, VerticesToUse);
            if (bUpdateSuccessful)
            {
                HasExecuted = true;
            }
            return bUpdateSuccessful;
        }

        private LinearPath getLongestOverlapOnSurfaces(EmbeddedMultisurfaceLineQueryNode surfaceLineQuery)
        {
            // Starting at -1 lets any traced path, even one of zero length, replace the initial
            // null.
            double maxLength = -1;
            LinearPath longestPath = null;

            // Generate 3D polyline to trace geodesic on surface
            List<GeometryNode> surfaceGeometryNodes = surfaceLineQuery.getSurfaceGeometryNodes();
            LinearPath polyline3D = new LinearPath(VerticesNew);
            foreach (GeometryNode surface in surfaceGeometryNodes)
            {
                Mesh surfaceMesh = surface.Sub?.Mesh?.Input;
                if (surfaceMesh == null)
                {
                    surfaceMesh = Geometer.ConvertToMesh(surface.CleanEntity);
                }
                Vector3D surfaceDims = new Vector3D(surface.BoxMin, surface.BoxMax);
                Point3D pointBoxMax = surface.BoxMax + 0.1 * (surfaceDims);
                // The surface box is grown by 10% of its diagonal vector on each side; for
                // example, min (0,0,0) and max (10,20,0) become (-1,-2,0) and (11,22,0).
                Point3D pointBoxMin = surface.BoxMin - 0.1 * (surfaceDims);
                bool bUseSurface = true;
                foreach (Point3D vertex in VerticesNew)
                {
                    if (Geometer.IsInsideBoundingBox(vertex, pointBoxMin, pointBoxMax))
                    {
                        bUseSurface = false;
                        break;
                    }
                }

                // Surfaces whose grown box contains none of the new vertices are skipped.
                if (bUseSurface)
                {
                    continue;
                }

                GeodesicPatch geodesicPatch = new GeodesicPatch(surfaceMesh, surface.Sub?.FaceTree);
                geodesicPatch.RemoveDegenerateTriangles = true;
                geodesicPatch.RemoveUnusedVertices = true;
                try
                {
                    geodesicPatch.GeodesicPath(polyline3D, out _, out _, out LinearPath surfacePath);
                    if (surfacePath is not null)
                    {
                        var length = surfacePath.Length();
                        // Only a strictly longer path replaces the current one, so equal lengths
                        // keep the earlier surface.
                        if (maxLength < length)
                        {
                            maxLength = length;
                            longestPath = surfacePath;
                        }
                    }
                }
                catch (System.Exception)
                {
                    // continue trying other surfaces
                }
            }
            return longestPath;
        }

        public override bool Undo()
        {
            return updateWithParameters(ParametersOld, VerticesOld);
        }

        /// <summary>
        /// Updates the PolylineQueryNode according to the given polyline parameters and vertices.
        /// </summary>
        private bool updateWithParameters(PolylineParameters polylineParams, List<Point3D> vertices)
        {
            var success = false;
            // Null or empty vertex lists leave the query unchanged and return false.
            if (vertices != null && vertices.Any())
            {
                // The last argument is true only when the graph is an RS3ModelGraph with a
                // non-null FEMeshNode.
                LineQuery.UpdateGeometry(vertices, polylineParams, (LineQuery.GeomGraph as RS3ModelGraph)?.FEMeshNode is not null);
                LineQuery.ForceRecompute();
                LineQuery.SuggestEvaluateLabels();
                success = true;
            }
            return success;
        }
    }
}
