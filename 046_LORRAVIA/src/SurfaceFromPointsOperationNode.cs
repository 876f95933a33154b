/*
 * Turns a set of 3D points into a mesh surface and attaches it to the graph as a derived child
 * node. perform clears the node's children, then builds the surface with BuildSurface only when no
 * geometry was supplied or cached. On the GUI thread where possible, it wraps the mesh in a
 * DerivedGeometryNode that copies its role and first applied property from the first original
 * node. BuildSurface removes duplicate points, optionally thins them by grid binning or random
 * sampling, and rejects degenerate sets. It then interpolates or triangulates and finally cleans
 * the mesh, checking for cancellation at 10% and 90% progress.
 */
using EyeshotExtensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using Geom = devDept.Geometry;
using Eyeshot = devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;


namespace LORRAVIA
{
    public class SurfaceFromPointsOperationNode : OperationNode
    {

        readonly RFCBackgroundWorker bw;
        readonly List<GeometryNode> originals;
        readonly List<Geom.Point3D> points;
        /// <summary>
        /// Not readonly because perform fills it lazily; a null value means the surface must still
        /// be built from points.
        /// </summary>
        Eyeshot.Entity originalGeometry;

        public bool interpolateOn { get; protected set; }
        public bool extrapolateOn { get; protected set; }
        public SurfaceInterpolationMethod interpMethod { get; protected set; }
        public SurfaceResolutionType resolutionType { get; protected set; }
        public PointCloudSimplificationParameters PCSimplificationParameters { get; protected set; }


        /// <summary>
        /// Parents are registered only when originalNodes is non-null; growParents reserves room
        /// for them before each addParent call.
        /// </summary>
        public SurfaceFromPointsOperationNode(string uid, string name, List<GeometryNode> originalNodes, List<Geom.Point3D> points, Eyeshot.Entity newGeom, bool interpolateOn, bool extrapolateOn, SurfaceInterpolationMethod interpMethod, SurfaceResolutionType resolutionType, PointCloudSimplificationParameters pcSimplification, RFCBackgroundWorker bw, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            FileLabel = "SurfaceFromPointsOperationNode";
            NodeType += "SurfaceFromPointsOperation";
            if (originalNodes != null)
            {
                originals = originalNodes;
                growParents(originalNodes.Count);
                foreach (GeometryNode node in originalNodes)
                    addParent(node);
            }
            this.originalGeometry = newGeom;
            this.points = points;
            this.interpolateOn = interpolateOn;
            this.extrapolateOn = extrapolateOn;
            this.interpMethod = interpMethod;
            this.resolutionType = resolutionType;
            PCSimplificationParameters = pcSimplification;
            this.bw = bw;
        }

        public override bool perform()
        {
            bool retVal = false;
            // Clearing first makes a repeated perform replace the earlier derived surface instead
            // of adding a second child.
            RFCBackgroundWorker.RunOnGUIIfPossible(() => clearChildren(), bw);
            if (originalGeometry == null)
            {
                // A successful build is cached here, so later perform calls reuse it; a null
                // result stays null, and the next call builds again.
                originalGeometry = BuildSurface(points, interpolateOn, extrapolateOn, interpMethod, resolutionType, bw, PCSimplificationParameters);
            }
            RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                if (originalGeometry != null)
                {
                    DerivedGeometryNode g = new DerivedGeometryNode(Guid.NewGuid().ToString(), "Surface", originalGeometry, null, this, GeomGraph, true, false);
                    if (originals != null && originals.Any())
                    {
                        // Role and property come only from the first original node, fetched again
                        // from the graph by its UID.
                        GeometryNode ogn = GeomGraph.getNodeFromID(originals[0].UID) as GeometryNode;
                        g.Role = ogn.Role;
                        // Applies the first of the node's ordered applied properties, or the
                        // default value when it has none.
                        g.ApplyPropertyForAllStages(ogn.AppliedProperties.OrderedValues().FirstOrDefault());
                    }
                    this.addChild(g);
                    retVal = true;
                }
                else
                {
                    retVal = false;
                    // Marks the worker's result as failed so its caller can see that no surface
                    // was produced.
                    this.bw.Result = false;
                }
            }, bw);
            return retVal;
        }

        /// <summary>
        /// Pipeline: deduplicate, simplify, validate, then interpolate or triangulate, then clean.
        /// Returns null on cancellation, on invalid input or on any exception, because the catch
        /// discards whatever mesh was built so far.
        /// </summary>
        public static Eyeshot.Mesh BuildSurface(IList<Geom.Point3D> points, bool interpolateOn, bool extrapolateOn, SurfaceInterpolationMethod inerpMethod, SurfaceResolutionType resolutionType, BackgroundWorker bw, PointCloudSimplificationParameters pcSimplificationParameters)
        {
            Eyeshot.Mesh newGeom = null;

            try
            {
                // Duplicate vertices are removed before thinning, so grid averaging and random
                // sampling never count the same point twice.
                points = SimplifyPointCloud(Geom.Utility.GetUniqueVertices(points), pcSimplificationParameters);
            
                // SimplifyPointCloud returns null for empty input or for an unknown method, and
                // this check treats both as no surface.
                if (points == null || !PointsValidForSurfaceConstruction(points))
                {
                    return null;
                }
                if (interpolateOn)
                {
                    // A true result means the work was cancelled, so the build ends with null;
                    // otherwise progress is reported as 10%.
                    if (bw.CheckCancellationAndUpdateProgress(10, "interpolating surface"))
                    {
                        return null;
                    }
                    BoreholeContainer boreholeContainer = new BoreholeContainer();
                    boreholeContainer.BoreholeSettings.InterpolationMode = inerpMethod;
                    boreholeContainer.BoreholeSettings.SurfaceResolution = resolutionType;
                    bool existsInMainThread = true;
                    SurfaceInterpolation interp = new SurfaceInterpolation(boreholeContainer, existsInMainThread);
                    // Uses the borehole interpolation settings set just above, with extrapolation
                    // beyond the points controlled by extrapolateOn.
                    newGeom = interp.MainInterpolation_(points.ToList(), extrapolateOn, null, null, bw);
                }
                else
                {
                    if (bw.CheckCancellationAndUpdateProgress(10, "triangulating surface"))
                    {
                        return null;
                    }
                    newGeom = Geom.UtilityEx.Triangulate(points);
                }
                if (bw.CheckCancellationAndUpdateProgress(90, "cleaning surface"))
                {
                    return null;
                }
                // clean up to prevent topological errors in the surface triangulation.
                newGeom = EntityOperators.MeshUtility.CleanMesh(newGeom, true);
            }
            catch (Exception) { newGeom = null; }
            return newGeom;
        }

        /// <summary>
        /// Returns true only if some point is at least eps from the first point and is not
        /// collinear with it and the first such direction. For example, (0,0,0), (1,0,0) and
        /// (2,0,0) give A=(1,0,0) and B=(2,0,0), whose cross product is zero, so the result is
        /// false. Adding (0,1,0) gives a cross of (0,0,1), so the result is true.
        /// </summary>
        public static bool PointsValidForSurfaceConstruction(IList<Geom.Point3D> pts, double eps = 1e-06)
        {
            if (pts == null)
            {
                return false;
            }

            Geom.Point3D i = pts[0];

            Geom.Vector3D A = null;
            foreach (Geom.Point3D p in pts)
            {
                // The first point at least eps away from pts[0] fixes direction A; every later
                // point is tested against it.
                if (CustomVector.AbsDist(i, p) >= eps)
                {
                    A = new Geom.Vector3D(i, p);
                    break;
                }
            }

            foreach (Geom.Point3D p in pts)
            {
                // Points that coincide with the first point are skipped. If every point coincides,
                // A stays null, no point is tested, and the result is false.
                if (CustomVector.AbsDist(i, p) < eps)
                {
                    continue;
                }

                Geom.Vector3D B = new Geom.Vector3D(i, p);
                if (!Geom.Vector3D.Cross(A, B).IsZero)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on the simplification method; both branches receive a non-empty sequence
        /// because of the guard below.
        /// </summary>
        public static List<Geom.Point3D> SimplifyPointCloud(IEnumerable<Geom.Point3D> points, PointCloudSimplificationParameters pcSimplificationParameters)
        {
            if (points == null || !points.Any())
                return null;

            // With no parameters or simplification off, the points are returned as a copied list
            // and are not thinned.
            if (pcSimplificationParameters == null || !pcSimplificationParameters.UseSimplification)
                return points.ToList();

            if (pcSimplificationParameters.Method == ePCSimplificationMethod.GridBasedSimplification)
                return ToNearestGridPoints(points, pcSimplificationParameters.GridSize);

            if (pcSimplificationParameters.Method == ePCSimplificationMethod.RandomSampling)
                return RandomSamples(points, pcSimplificationParameters.RandSamplingNumPointsToKeep);

            return null;
        }

        /// <summary>
        /// Orders the points by one random key each and keeps the first npts. If npts is greater
        /// than or equal to the count, all points are returned in random order; if npts is zero or
        /// negative, the list is empty.
        /// </summary>
        public static List<Geom.Point3D> RandomSamples(IEnumerable<Geom.Point3D> pts, int npts)
        {
            Random rand = new Random();
            if ((pts == null))
            {
                return null;
            }

            IOrderedEnumerable<Geom.Point3D> shuffled = pts.OrderBy(pt => rand.NextDouble());
            if ((shuffled == null))
            {
                return null;
            }

            IEnumerable<Geom.Point3D> n_pts = shuffled.Take(npts);
            if ((n_pts == null))
            {
                return null;
            }

            return n_pts.ToList();
        }

        /// <summary>
        /// Puts every point into the grid cell given by NearestBin and returns one point per cell,
        /// computed with CustomVector.Average over that cell's entries.
        /// </summary>
        public static List<Geom.Point3D> ToNearestGridPoints(IEnumerable<Geom.Point3D> pts, double grid_size)
        {
            if (pts == null || !pts.Any())
            {
                return null;
            }

            // A non-positive grid size turns off binning, and a copy of the input is returned
            // unchanged.
            if (grid_size <= 0)
            {
                return pts.ToList();
            }
            KeyedList<(int, int, int), Geom.Point3D> bin_to_point = new KeyedList<(int, int, int), Geom.Point3D>();

            foreach (Geom.Point3D pt in pts)
            {
                bin_to_point.Add(SurfaceFromPointsOperationNode.NearestBin(pt, grid_size), pt);
            }

            return bin_to_point.Values.Select(pt => CustomVector.Average(pt.WhereInstanced())).ToList();
        }

        /// <summary>
        /// Adding half a cell before Floor rounds each coordinate to the nearest multiple of
        /// grid_size, so cell k covers [k·g − g/2, k·g + g/2). With g=2, x=2.9 gives floor(1.95)=1,
        /// x=3.1 gives floor(2.05)=2, and x=−0.9 gives floor(0.05)=0. A null point or a
        /// non-positive size maps to (0,0,0).
        /// </summary>
        public static (int, int, int) NearestBin(Geom.Point3D pt, double grid_size)
        {
            if (pt == null || grid_size <= 0)
            {
                return (0, 0, 0);
            }

            double grid_size_half = grid_size / 2.0;
            int x = (int)Math.Floor((pt.X + grid_size_half) / grid_size);
            int y = (int)Math.Floor((pt.Y + grid_size_half) / grid_size);
            int z = (int)Math.Floor((pt.Z + grid_size_half) / grid_size);
            return (x, y, z);
        }
    }
}
