/*
 * Finds the boundary loops ("holes") of a triangle mesh and fills polygonal holes through the
 * geometry backend interop. The constructor fixes a length scale, taken from the caller or from
 * the mesh's bounding box. findHoles asks Geometer for the boundary loops and stores them as
 * vertex index lists. filterOuterHole, filterHolesAtIndices and clear then edit that list. The
 * static fill methods flatten points into coordinate lists, call the backend and rebuild a Mesh
 * from the flat vertex and index lists it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// for tracking and filling holes in surfaces
    /// </summary>
    public class HoleFinder
    {
        /// <summary>
        /// vertices in 3D space
        /// </summary>
        public Mesh InputMesh { get; private set; }

        /// <summary>
        /// ordered list of CONNECTED hole indices; index i in this list corresponds to hole_i
        /// (alternative: pt ---> hole_index)
        /// </summary>
        public List<List<int>>? ConnectedHoleVertexIndices { get; private set; }

        /// <summary>
        /// locations of vertices 
        /// </summary>
        public List<List<Point3D>> ConnectedHoleVertices =>
            ConnectedHoleVertexIndices?.Select(chi => chi?.Select(vi => InputMesh?.Vertices[vi]).ToList()).ToList();

        /// <summary>
        /// Length scale that filterOuterHole divides perimeter differences by, so its 0.1 threshold
        /// is relative to model size.
        /// </summary>
        double _domainSize;

        #region public methods

        /// <summary>
        /// input
        /// </summary>
        public HoleFinder(Mesh inputMesh, double domainSize = -1)
        {
            InputMesh = inputMesh;
            // A domain size of zero or less, including the default -1, means the size is computed
            // as the bounding-box diagonal of the vertices.
            if (0 < domainSize)
            {
                _domainSize = domainSize;
            }
            else
            {
                // Extremes start inverted so that the first vertex read replaces both corners.
                Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                // Only vertices referenced by a triangle count; a vertex used by no triangle does
                // not widen the box.
                for (int ti = 0; ti < InputMesh.Triangles.Length; ++ti)
                {
                    int[] vi = new[]
                    {
                        InputMesh.Triangles[ti].V1, InputMesh.Triangles[ti].V2, InputMesh.Triangles[ti].V3
                    };
                    for (int i = 0; i < 3; ++i)
                    {
                        min.X = Math.Min(min.X, InputMesh.Vertices[vi[i]].X);
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        min.Y = Math.Min(min.Y, InputMesh.Vertices[vi[i]].Y);
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        min.Z = Math.Min(min.Z, InputMesh.Vertices[vi[i]].Z);
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        max.X = Math.Max(max.X, InputMesh.Vertices[vi[i]].X);
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        max.Y = Math.Max(max.Y, InputMesh.Vertices[vi[i]].Y);
                    }

                    for (int i = 0; i < 3; ++i)
                    {
                        max.Z = Math.Max(max.Z, InputMesh.Vertices[vi[i]].Z);
                    }
                }

                // Example: vertices spanning (0,0,0) to (3,4,0) give a domain size of 5.
                _domainSize = min.DistanceTo(max);
            }
        }

        /// <summary>
        /// get indices of bounding curves
        /// </summary>
        public void findHoles()
        {
            // Replaces any earlier result, so filters applied before this call are lost.
            ConnectedHoleVertexIndices =
                Geometer.getBoundingCurveVertexIndices(InputMesh.Vertices, InputMesh.Triangles);
        }

        /// <summary>
        /// (input is 3d model with surface)
        /// we have a hole corresponding to the outer boundary for all surfaces. the hole with the largest perimeter is
        /// removed when it exceeds the next largest perimeter by more than a tenth of the domain size.
        /// </summary>
        public void filterOuterHole()
        {
            // Before findHoles has run there is nothing to filter.
            if (ConnectedHoleVertexIndices == null)
            {
                return;
            }

            // A single loop is taken to be the outer boundary and removed, leaving no holes.
            if (ConnectedHoleVertexIndices.Count == 1)
            {
                // this would be the outer boundary so filter it
                ConnectedHoleVertexIndices.Clear();
                return;
            }

            if (1 < ConnectedHoleVertexIndices.Count)
            {
                List<List<Point3D>> holes = ConnectedHoleVertices;
                int maxIndex = -1;
                double max = double.MinValue;
                double max2 = double.MinValue;
                // One pass keeps the largest and second-largest perimeters; a new maximum demotes
                // the old one to second. Ties go to the second branch, so two equal largest
                // perimeters give a difference of 0 and nothing is removed.
                for (int i = 0; i < holes.Count; ++i)
                {
                    double thisPerimeter = getPerimeter(holes[i]);
                    if (max < thisPerimeter)
                    {
                        max2 = max;
                        maxIndex = i;
                        max = thisPerimeter;
                    }
                    else if (max2 < thisPerimeter)
                    {
                        max2 = thisPerimeter;
                    }
                }

                // Example: perimeters 10, 40 and 35 give max 40 and max2 35. With a domain size of
                // 100 the fraction is 0.05 and no loop is removed. With a domain size of 20 it is
                // 0.25, so loop 1 is removed.
                double perimeterFracDifference = (max - max2) / _domainSize;
                if (0.1d < perimeterFracDifference)
                {
                    ConnectedHoleVertexIndices.RemoveAt(maxIndex);
                }
            }
        }

        public void filterHolesAtIndices(List<int> indicesToRemove)
        {
            // Removes from the last entry backwards so that, for ascending indices, earlier
            // removals do not shift the positions still to be removed.
            for (int i = indicesToRemove.Count - 1; 0 <= i; --i)
            {
                ConnectedHoleVertexIndices.RemoveAt(indicesToRemove[i]);
            }
        }

        /// <summary>
        /// Treats the points as a closed loop; the modulo adds the edge from the last point back to
        /// the first. A unit square of 4 points gives 4. An empty or one-point list gives 0.
        /// </summary>
        public static double getPerimeter(List<Point3D> vertices)
        {
            double perimeter = 0;
            for (int i = 0; i < vertices.Count; ++i)
            {
                double d = Point3D.Distance(vertices[i], vertices[(i + 1) % vertices.Count]);
                perimeter += d;
            }

            return perimeter;
        }

        #endregion

        public void clear()
        {
            ConnectedHoleVertexIndices.Clear();
        }

        /// <summary>
        /// Returns true only when the backend reports success and a mesh was built from its output.
        /// On failure, including any exception from the backend, surface stays null.
        /// </summary>
        public static bool fillPolyline(bool doFairing, IList<Point3D> vertices, out Mesh surface)
        {
            surface = null;
            Geometry_Backend_Interop.InteropPolylineFillHole? iholes = null;

            // Flattens the points into consecutive x, y, z triples, the layout the interop
            // constructor takes.
            IList<double> iVertices = new List<double>(3 * vertices.Count);
            for (int i = 0; i < vertices.Count; ++i)
            {
                iVertices.Add(vertices[i].X);
                iVertices.Add(vertices[i].Y);
                iVertices.Add(vertices[i].Z);
            }

            iholes = new Geometry_Backend_Interop.InteropPolylineFillHole(iVertices);

            bool stat = false;
            if (iholes != null)
            {
                List<double> ownFaceVertices = new List<double>();
                List<int> ownFaceIndices = new List<int>();

                try
                {
                    // The backend fills the two lists with flat vertex coordinates and face
                    // indices, which Geometer turns into the output mesh.
                    stat = iholes.fillHole(doFairing, ownFaceVertices, ownFaceIndices);
                }
                catch (Exception e)
                {
                    stat = false;
                }

                if (stat)
                {
                    surface = Geometer.getMeshFromFaces(ownFaceVertices, ownFaceIndices);
                }
            }

            return surface != null;
        }

        /// <summary>
        /// Fills the hole in a whole mesh next to the edge from v0 to v1, passing the fairing flag
        /// and continuity order to the backend. The result is the backend's status, not a test of
        /// the output mesh. withoutHole stays null when that status is false or an exception
        /// occurs.
        /// </summary>
        public static bool fillHoleAtEdge(bool doFairing, int parametricContinuity, Point3D v0, Point3D v1,
            Mesh withHole, out Mesh withoutHole)
        {
            withoutHole = null;
            Geometry_Backend_Interop.InteropTriangleMeshFillHoles? iholes = null;
            Geometer.getFacesFromMesh(withHole, out var ownFaceVertices, out var ownFaceIndices);
            iholes = new Geometry_Backend_Interop.InteropTriangleMeshFillHoles(ownFaceVertices, ownFaceIndices);

            bool stat = false;
            if (iholes != null)
            {
                List<double> newMeshVertices = new List<double>();
                List<int> newMeshIndices = new List<int>();
                try
                {
                    stat = iholes.fillHoleAtEdge(doFairing, parametricContinuity, v0.X, v0.Y, v0.Z, v1.X, v1.Y, v1.Z,
                        newMeshVertices, newMeshIndices);
                }
                catch (Exception e)
                {
                    stat = false;
                }

                if (stat)
                {
                    withoutHole = Geometer.getMeshFromFaces(newMeshVertices, newMeshIndices);
                }
            }

            return stat;
        }
    }
}
