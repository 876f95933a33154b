/*
 * Defines the results that can be computed for rockfall paths. Each ResultType pairs a display
 * name, file label and unit with a delegate that turns one InterpolatedRockPath into either a
 * per-point array or a single value repeated over the path. That output is wrapped as an
 * IComputedResultOnPath. Collector-based and reference-line variants are built on demand from the
 * base singletons, and the collector variants are cached in a static list keyed by collector UUID.
 * Around these sit enum mappings from engine path states to user-facing labels, helpers that build
 * result, log and compute-file paths from a project location, and save and load routines that
 * write the project's cached engine results or rebuild them through the shared geometry factory.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RF3Engine;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rocfall3
{
    /// <summary>
    /// Static holder with no per-project state. The only mutable storage is the collector-result
    /// cache inside ResultType, which lasts for the life of the process.
    /// </summary>
    public static class Results
    {
        public const string RESULTS_READ_PROPERTY_CHANGE = "ResultsRead";

        /// <summary>
        /// Project files are compared against these thresholds through file_saved_version.
        /// ResultsLoad refuses results saved before 1.006. ResultAtCollector shifts its index for
        /// some types when the file predates 1.009.
        /// </summary>
        public const double RESULTS_RIGID_BODY_ADDITION_VERSION              = 1.006;
        public const double RESULTS_CONSOLIDATED_DEFAULT_MATERIAL_VERSION    = 1.007;
        public const double RESULTS_BINARY_SERIALIZATION_VERSION             = 1.009;

        public static ResultGroup DEFAULT_RESULT_GROUP = ResultGroup.ROCKS;

        #region EDITABLE RECORD TYPE ENUMS

        /// <summary>
        /// This is not to be modified by rocfall users - Maintain for legacy support
        /// </summary>
        public enum DataStageType
        {
            /// <summary>
            /// Members carry fixed integer values. Reordering or inserting members would change the
            /// number each name maps to, and the summary asks for these to stay stable for legacy
            /// support.
            /// </summary>
            THIS = 0,
            REF = 1, //Stored on disk
            DIFF = 2,
        };

        /// <summary>
        /// This is not to be modified by rocfall users - Maintain for legacy support
        /// </summary>
        public enum FileTypes
        {
            FILE_RESULT_TYPE_1 = 0,
        };

        /// <summary>
        /// This is not to be modified by rocfall users - Maintain for legacy support
        /// </summary>
        public enum EngineError
        {
            /// <summary>
            /// NUM_ERRORS takes the value 2 by position, which equals the count of members before
            /// it.
            /// </summary>
            NONE = 0,
            NORESULTS,
            NUM_ERRORS,
        };

        public enum RangeReadiness
        {
            NOT_APPLICABLE = 0,
            NOT_YET_COMPUTED,
            RANGE_READY,
        };

        /// <summary>
        /// This is not to be modified by rocfall users - Maintain for legacy support
        /// </summary>
        public enum ResultGroup
        {
            /// <summary>
            /// Each group carries a display text and a file label through
            /// DescriptionWithFileLabelAttribute. NUM_RESULT_GROUPS gets the value 3 and has no
            /// attribute, so it counts the groups rather than naming one. The switches further down
            /// send it to their default branch.
            /// </summary>
            [DescriptionWithFileLabelAttribute(@"Rocks", "Rocks")]    ROCKS = 0,
            [DescriptionWithFileLabelAttribute(@"Barriers", "Barriers")]  BARRIERS,
            [DescriptionWithFileLabelAttribute(@"Berms", "Berms")]   BERMS,
            NUM_RESULT_GROUPS
        };

        /// <summary>
        /// Capacity comes from EnumUtil's count of FileTypes. The single entry maps
        /// FILE_RESULT_TYPE_1 to the prefix results1.
        /// </summary>
        public readonly static Dictionary<FileTypes, string> RESULTS_FILE_PREFIXES
                            = new Dictionary<FileTypes, string>(EnumUtil<FileTypes>.Count)
                            {
                                { FileTypes.FILE_RESULT_TYPE_1, @"results1" }
                            };

        /// <summary>
        /// Gives the generic engine wrappers build and extract delegates for Eyeshot Point3D,
        /// Vector3D, IndexTriangle, Quaternion and the local ResultsMatrix, so engine results are
        /// created as, and read back from, these types. ResultsLoad passes this same instance to
        /// both the lump-mass and the rigid-body compute-result wrappers.
        /// </summary>
        public static readonly GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> RF3EngineGeometryFactory = new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>(
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.BuildPoint3D((X, Y, Z) => { return new Point3D(X, Y, Z); }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.ExtractDataPoint3D((ref Point3D p, out double x, out double y, out double z) => { x = p.X; y = p.Y; z = p.Z; }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.BuildVector3D((X, Y, Z) => { return new Vector3D(X, Y, Z); }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.ExtractDataVector3D((ref Vector3D p, out double x, out double y, out double z) => { x = p.X; y = p.Y; z = p.Z; }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.BuildTriangle((V1, V2, V3) => { return new IndexTriangle(V1, V2, V3); }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.ExtractDataTriangle((ref IndexTriangle p, out int x, out int y, out int z) => { x = p.V1; y = p.V2; z = p.V3; }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.BuildQuaternion((X, Y, Z, W) => { return new Quaternion(X, Y, Z, W); }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.ExtractDataQuaternion((ref Quaternion p, out double x, out double y, out double z, out double w) => { x = p.X; y = p.Y; z = p.Z; w = p.W; }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.BuildMatrix3x3((X1, Y1, Z1, X2, Y2, Z2, X3, Y3, Z3) => { return new ResultsMatrix(X1, Y1, Z1, X2, Y2, Z2, X3, Y3, Z3); }),
            new GeometryFactory<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>.ExtractDataMatrix3x3((ref ResultsMatrix m, out double x1, out double y1, out double z1, out double x2, out double y2, out double z2, out double x3, out double y3, out double z3) => 
                    { 
                        // Extraction reads the ResultsMatrix properties X1 through Z3 in the same
                        // order in which the build delegate passes its nine arguments to the
                        // constructor.
                        x1 = m.X1; y1 = m.Y1; z1 = m.Z1;
                        x2 = m.X2; y2 = m.Y2; z2 = m.Z2;
                        x3 = m.X3; y3 = m.Y3; z3 = m.Z3;
                    }));

        #endregion

        #region Enum Extensions

        /// <summary>
        /// Maps the engine's end reason to the user-facing enum. Any value without its own case
        /// falls to Error, the same as the explicit error case.
        /// </summary>
        public static eUserFreindlyEndReason GetUserFreindlyEndReason(this PathEndReasonWrapper endReason)
        {
            switch (endReason)
            {
                case PathEndReasonWrapper.error:
                    return eUserFreindlyEndReason.Error;

                case PathEndReasonWrapper.timeLimitReached:
                    return eUserFreindlyEndReason.MaxComputeSteps;

                case PathEndReasonWrapper.edgeModel:
                    return eUserFreindlyEndReason.EdgeModel;

                case PathEndReasonWrapper.stopped:
                    return eUserFreindlyEndReason.Stopped;

                case PathEndReasonWrapper.barrier:
                    return eUserFreindlyEndReason.HitBarrier;
                default:
                    return eUserFreindlyEndReason.Error;
            }
        }

        /// <summary>
        /// Overload with the same name, for per-point tracing states; PathState uses it.
        /// OUTOFBOUNDS and any unlisted state both become END_ERROR, and CONTACT becomes SLIDING.
        /// </summary>
        public static ePathTracingStateUserFriendly GetUserFreindlyEndReason(this PathTracingStateWrapper pathState)
        {
            switch (pathState)
            {
                case PathTracingStateWrapper.BARRIER:
                    return ePathTracingStateUserFriendly.BARRIER_IMPACT;

                case PathTracingStateWrapper.OUTOFBOUNDS:
                    return ePathTracingStateUserFriendly.END_ERROR;

                case PathTracingStateWrapper.END:
                    return ePathTracingStateUserFriendly.END_SUCCESSFUL;

                case PathTracingStateWrapper.AIR:
                    return ePathTracingStateUserFriendly.PROJECTILE;

                case PathTracingStateWrapper.CONTACT:
                    return ePathTracingStateUserFriendly.SLIDING;

                case PathTracingStateWrapper.IMPACT:
                    return ePathTracingStateUserFriendly.SLOPE_IMPACT;

                case PathTracingStateWrapper.START:
                    return ePathTracingStateUserFriendly.START;
                default:
                    return ePathTracingStateUserFriendly.END_ERROR;
            }
        }

        /// <summary>
        /// True only for IMPACT and BARRIER. Every other state, including START and END, returns
        /// false.
        /// </summary>
        public static bool IsStateImpact(this PathTracingStateWrapper pathState)
        {
            switch (pathState)
            {
                case PathTracingStateWrapper.IMPACT:
                case PathTracingStateWrapper.BARRIER:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only CONTACT counts as sliding. AIR and both impact states return false.
        /// </summary>
        public static bool IsStateSlide(this PathTracingStateWrapper pathState)
        {
            switch (pathState)
            {
                case PathTracingStateWrapper.CONTACT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Display text and file label for each end reason. Members take the values 0 to 4 in
        /// declaration order, and the mapping above works by name, not by number.
        /// </summary>
        public enum eUserFreindlyEndReason
        {
            [DescriptionWithFileLabelAttribute(@"Error", "Rocks")]
            Error,
            [DescriptionWithFileLabelAttribute(@"Max Compute Steps", "MaxComputeSteps")]
            MaxComputeSteps,
            [DescriptionWithFileLabelAttribute(@"Edge of Model", "EdgeModel")]
            EdgeModel,
            [DescriptionWithFileLabelAttribute(@"Stopped", "Stopped")]
            Stopped,
            [DescriptionWithFileLabelAttribute(@"Hit Barrier", "HitBarrier")]
            HitBarrier,
        };

        /// <summary>
        /// SLIDING shows as Contact, the same text GetPathStateDescription returns for the raw
        /// CONTACT state, so both enums display the same words for a given state.
        /// </summary>
        public enum ePathTracingStateUserFriendly
        {
            [DescriptionWithFileLabelAttribute(@"Projectile", "Projectile")]
            PROJECTILE,
            [DescriptionWithFileLabelAttribute(@"Contact", "Sliding")]
            SLIDING,
            [DescriptionWithFileLabelAttribute(@"Slope Impact", "SlopeImpact")]
            SLOPE_IMPACT,
            [DescriptionWithFileLabelAttribute(@"Barrier Impact", "BarrierImpact")]
            BARRIER_IMPACT,
            [DescriptionWithFileLabelAttribute("End Successful", "EndSuccessful")]
            END_SUCCESSFUL,
            [DescriptionWithFileLabelAttribute("End Error", "EndError")]
            END_ERROR,
            [DescriptionWithFileLabelAttribute("Start", "Start")]
            START,
        };

        /// <summary>
        /// Common base for every result definition. It stores only the four descriptive values; the
        /// two nested generic subclasses add the compute delegate and decide whether the output
        /// varies per point or is one value for the path. The static fields below are singletons
        /// compared by reference in this class, for example in BuildRunoutResultOverReference and
        /// in the ResultAtCollector cache lookup. A new instance with the same name and label
        /// therefore does not match them.
        /// </summary>
        public abstract class ResultType
        {
            public readonly string _name;
            public readonly string _fileLabel;
            public readonly LORRAVIA.Unit.UnitType _unitType;
            public readonly bool _isSlowToCompute;

            /// <summary>
            /// Used only by BounceHeight. It pushes the vertical probe slightly above the mesh top
            /// and below its bottom, so a point lying exactly on a box face still falls inside the
            /// segment.
            /// </summary>
            private const double EPSILON = 1e-10;

            public string Name                      { get => _name; }
            public string FileLabel                 { get => _fileLabel; }
            public LORRAVIA.Unit.UnitType UnitType       { get => _unitType; }
            public bool isSlowToCompute             { get => _isSlowToCompute; }

            /// <summary>
            /// longRunningOperation ends up in isSlowToCompute. Among the types defined here, only
            /// BounceHeight passes true.
            /// </summary>
            protected ResultType(string name, string fileLabel, LORRAVIA.Unit.UnitType unitType, bool longRunningOperation = false)
            {
                _name = name;
                _fileLabel = fileLabel;
                _unitType = unitType;
                _isSlowToCompute = longRunningOperation;
            }

            /// <summary>
            /// One value per path point. Index 0 takes the magnitude of the path result's start
            /// velocity instead of point 0's own velocity; later indices take each point's velocity
            /// magnitude. The array is sized from PathPoints, so the write at index 0 needs at
            /// least one point.
            /// </summary>
            public static readonly IResultType<double> TranslationalVelocity = new VaryingOverPathResultType<double>(
                "Translational Velocity",
                "TranslationalVelocity",
                (path)=>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] data = new double[pathPoints.Count];
                    data[0] = path.PathResult.GetStartVelocity().Length;
                    for (int i = 1; i < pathPoints.Count; i++)
                    {
                        data[i] = pathPoints[i].velocity.Length;
                    }
                    return data;
                }, LORRAVIA.Unit.UnitType.LENGTH_PER_TIME);

            /// <summary>
            /// Angular speed per point: the length of each omega vector passed through ToDegrees.
            /// No start-velocity substitution is made at index 0 here.
            /// </summary>
            public static readonly IResultType<double> RotationalVelocity = new VaryingOverPathResultType<double>(
                "Rotational Velocity",
                "RotationalVelocity",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] data = new double[pathPoints.Count];
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        data[i] = pathPoints[i].omega.Length.ToDegrees();
                    }
                    return data;
                }, LORRAVIA.Unit.UnitType.ANGLE_PER_TIME);

            /// <summary>
            /// Single value, repeated by the constant wrapper once for each entry of PathPoints.
            /// </summary>
            public static readonly IResultType<double> Mass = new ConstantOverPathResultType<double>(
                "Mass",
                "Mass",
                (path) =>
                {
                    return path.PathResult.GetMass();
                }, LORRAVIA.Unit.UnitType.MASS);

            /// <summary>
            /// The same start-velocity magnitude that TranslationalVelocity places at index 0,
            /// given here as one value for the whole path.
            /// </summary>
            public static readonly IResultType<double> InitialVelocity = new ConstantOverPathResultType<double>(
                "Initial Velocity",
                "InitialVelocity",
                (path) =>
                {
                    return path.PathResult.GetStartVelocity().Length;
                }, LORRAVIA.Unit.UnitType.LENGTH_PER_TIME);

            public static readonly IResultType<double> TranslationalKineticEnergy = new VaryingOverPathResultType<double>(
                "Translational Kinetic Energy",
                "TranslationalKineticEnergy",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] data = new double[pathPoints.Count];
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        // Energy comes from the point's velocity and the path mass. GetMass is
                        // called again for every point, and the result is then rescaled by the
                        // unit system as the comment below describes.
                        data[i] = pathPoints[i].GetTranslationalKineticEnergy(path.PathResult.GetMass());

                        // For the two metric unit systems of a project (kPa and MPa) the energy is
                        // divided by 1000, so 2500 becomes 2.5; for the psf system it is divided
                        // by 32.174105, and other systems are left unscaled.
                        if (path.units.Unit_System == Units.UnitSystem.LORRAVIA_METRIC_KPA
                        || path.units.Unit_System == Units.UnitSystem.LORRAVIA_METRIC_MPA)
                        {
                            data[i] = data[i] / 1000.0;
                        }
                        else if(path.units.Unit_System == Units.UnitSystem.LORRAVIA_IMPERIAL_PSF)
                        {
                            data[i] = data[i] / 32.174105;
                        }
                    }
                    return data;
                }, LORRAVIA.Unit.UnitType.ENERGY);

            /// <summary>
            /// Adds the rotational and the translational energy arrays point by point. The lambda
            /// reads RotationalKineticEnergy when it runs, not when this field is initialised, so
            /// that field being declared further down does not leave it null here. Each component
            /// delegate applies its own unit-system scaling, and this sum adds none. Both inputs
            /// must have at least PathPoints.Count entries.
            /// </summary>
            public static readonly IResultType<double> TotalKineticEnergy = new VaryingOverPathResultType<double>(
                "Total Kinetic Energy",
                "TotalKineticEnergy",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] data = new double[pathPoints.Count];
                    var rotationalEnergy = path.GetType<double>(RotationalKineticEnergy);
                    var translationalEnergy = path.GetType<double>(TranslationalKineticEnergy);
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        data[i] = rotationalEnergy[i] + translationalEnergy[i];
                    }
                    return data;
                }, LORRAVIA.Unit.UnitType.ENERGY);

            /// <summary>
            /// The inertia source depends on the analysis wrapper. A lump-mass result exposes
            /// rock_inertia directly; a rigid-body result exposes a ResultsMatrix whose matrix
            /// array is passed. If the path result is neither, the entry keeps the array default of
            /// 0, and the scaling below leaves it at 0.
            /// </summary>
            public static readonly IResultType<double> RotationalKineticEnergy = new VaryingOverPathResultType<double>(
                "Rotational Kinetic Energy",
                "RotationalKineticEnergy",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] data = new double[pathPoints.Count];
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        var lmPathResult = path.PathResult as LMPathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>;
                        if (lmPathResult != null)
                        {
                            data[i] = pathPoints[i].GetRotationalKineticEnergy(lmPathResult.rock_inertia);
                        }
                        else
                        {
                            var rbPathResult = path.PathResult as RBPathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>;
                            if (rbPathResult != null)
                            {
                                data[i] = pathPoints[i].GetRotationalKineticEnergy(rbPathResult.rock_inertia.matrix);
                            }
                        }

                        // Same unit-system divisors as the translational energy, so the two
                        // energies match in scale when TotalKineticEnergy sums them. For example,
                        // 1500 becomes 1.5 under either metric system.
                        if (path.units.Unit_System == Units.UnitSystem.LORRAVIA_METRIC_KPA
                        || path.units.Unit_System == Units.UnitSystem.LORRAVIA_METRIC_MPA)
                        {
                            data[i] = data[i] / 1000.0;
                        }
                        else if (path.units.Unit_System == Units.UnitSystem.LORRAVIA_IMPERIAL_PSF)
                        {
                            data[i] = data[i] / 32.174105;
                        }
                    }
                    return data;
                }, LORRAVIA.Unit.UnitType.ENERGY);

            /// <summary>
            /// Height above the slope at each point. A vertical segment through the point's X and
            /// Y, spanning the whole mesh height, is tested against the slope mesh, and the
            /// intersection Z is subtracted from the point's Z. The mesh is fetched and its octree
            /// built on every call, and the type is flagged as slow to compute.
            /// </summary>
            public static readonly IResultType<double> BounceHeight = new VaryingOverPathResultType<double>(
                "Bounce Height",
                "BounceHeight",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] data = new double[pathPoints.Count];
                    // The mesh comes from whichever project Workspace reports as active when the
                    // delegate runs, not from the path.
                    Mesh surface = (Workspace.This.ActiveProject as Rocfall3Project).Rocfall3ModelGraph.slopeSurfaceProvider.GetMesh();
                    surface.BuildOctree();
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        // The probe runs from EPSILON above the mesh bounding box top down to
                        // EPSILON below its bottom, at the point's X and Y.
                        Segment3D segment = new Segment3D(new Point3D(pathPoints[i].position.X, pathPoints[i].position.Y, (surface as Entity).BoxMax.Z+EPSILON), new Point3D(pathPoints[i].position.X, pathPoints[i].position.Y, (surface as Entity).BoxMin.Z-EPSILON));
                        var hits = surface.FindClosestTriangle(null, segment);
                        if(hits.Any())
                        {
                            // Hits are ordered by Z ascending and the first one is taken, so the
                            // lowest intersection is used. For a point at Z 105 over a single hit
                            // at Z 100, the height is 5.
                            var highestHit = hits.OrderBy((hit) => { return hit.IntersectionPoint.Z; }).First().IntersectionPoint.Z;
                            data[i] = pathPoints[i].position.Z - highestHit;
                        }
                        else
                        {
                            // A point whose X and Y lie off the mesh gets 0 rather than a missing
                            // value.
                            data[i] = 0.0;
                        }
                    }

                    return data;
                }, LORRAVIA.Unit.UnitType.LENGTH, true);

            /// <summary>
            /// lastPoint is set once to the start and never moved. Each entry is therefore the
            /// horizontal distance from the first point, not a sum of step lengths. A point 3 east
            /// and 4 north of the start gives 5.
            /// </summary>
            public static readonly IResultType<double> RunoutDistanceXY = new VaryingOverPathResultType<double>(
                "Runout Distance (XY)",
                "RunoutDistanceXY",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] distances = new double[pathPoints.Count];
                    distances[0] = 0;

                    Point3D start = pathPoints[0].position;
                    Point2D lastPoint = new Point2D(start.X, start.Y);

                    // One Point2D is reused across the loop; its X and Y are overwritten before
                    // each distance call.
                    Point2D point = new Point2D();
                    for (int i = 1; i < pathPoints.Count; i++)
                    {
                        point.X = pathPoints[i].position.X;
                        point.Y = pathPoints[i].position.Y;
                        distances[i] = lastPoint.DistanceTo(point);
                    }

                    return distances;
                }, LORRAVIA.Unit.UnitType.LENGTH);

            /// <summary>
            /// Drop below the first point, computed as start Z minus current Z. A start at 100 and
            /// a point at 82 give 18; a point above the start gives a negative value.
            /// </summary>
            public static readonly IResultType<double> RunoutDistanceZ = new VaryingOverPathResultType<double>(
                "Runout Distance (Z)",
                "RunoutDistanceZ",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    var distances = new double[pathPoints.Count];
                    distances[0] = 0;

                    double start = pathPoints[0].position.Z;

                    for (int i = 1; i < pathPoints.Count; i++)
                    {
                        distances[i] = start - pathPoints[i].position.Z;
                    }

                    return distances;
                }, LORRAVIA.Unit.UnitType.LENGTH);

            public static readonly IResultType<double> RunoutDistanceTotal = new VaryingOverPathResultType<double>(
                "Runout Distance (Total)",
                "RunoutDistanceTotal",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] distances = new double[pathPoints.Count];
                    distances[0] = 0;

                    var start = pathPoints[0].position;

                    for(int i = 1; i < pathPoints.Count; i++)
                    {
                        distances[i] = pathPoints[i].position.DistanceTo(start);
                    }

                    return distances;
                }, LORRAVIA.Unit.UnitType.LENGTH);

            /// <summary>
            /// Horizontal distance between the first and last points only, ignoring the route
            /// between them. The start becomes a Point2D by explicit cast and the end by
            /// assignment.
            /// </summary>
            public static readonly IResultType<double> RunoutXYOfPath = new ConstantOverPathResultType<double>(
                "Runout Of Path (XY)",
                "RunoutXYOfPath",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    Point3D start = pathPoints[0].position;
                    Point2D lastPt = pathPoints.Last().position;
                    return ((Point2D)start).DistanceTo(lastPt);
                }, LORRAVIA.Unit.UnitType.LENGTH);

            /// <summary>
            /// First Z minus last Z, which is positive when the path ends lower than it started.
            /// </summary>
            public static readonly IResultType<double> RunoutZOfPath = new ConstantOverPathResultType<double>(
                "Runout Of Path (Z)",
                "RunoutZOfPath",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double start = pathPoints[0].position.Z;
                    double last = pathPoints.Last().position.Z;
                    return start - last;
                }, LORRAVIA.Unit.UnitType.LENGTH);

            /// <summary>
            /// 3D straight-line distance from the first point to the last point.
            /// </summary>
            public static readonly IResultType<double> RunoutTotalOfPath = new ConstantOverPathResultType<double>(
                "Runout Of Path (Total)",
                "RunoutTotalOfPath",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    Point3D start = pathPoints[0].position;
                    Point3D lastPt = pathPoints.Last().position;
                    return start.DistanceTo(lastPt);
                }, LORRAVIA.Unit.UnitType.LENGTH);
            
            /// <summary>
            /// Distance of each point from the path's reference point. When referencePt is null,
            /// the first point is used instead, and index 0 is then 0.
            /// </summary>
            public static readonly IResultType<double> EndpointDistanceFrom = new VaryingOverPathResultType<double>(
                "Endpoint Distance From",
                "EndpointDistanceFrom",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] distances = new double[pathPoints.Count];
                    Point3D referencePoint = path.referencePt ?? pathPoints[0].position;
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        distances[i] = pathPoints[i].position.DistanceTo(referencePoint);
                    }
                    return distances;
                }, LORRAVIA.Unit.UnitType.LENGTH);

            /// <summary>
            /// Maps each point's raw eventType through the tracing-state overload of
            /// GetUserFreindlyEndReason.
            /// </summary>
            public static readonly IResultType<ePathTracingStateUserFriendly> PathState = new VaryingOverPathResultType<ePathTracingStateUserFriendly>(
                "Path State",
                "PathState",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    ePathTracingStateUserFriendly[] output = new ePathTracingStateUserFriendly[pathPoints.Count];
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        output[i] = pathPoints[i].eventType.GetUserFreindlyEndReason();
                    }
                    return output;
                }, LORRAVIA.Unit.UnitType.UNITLESS);

            /// <summary>
            /// Reads the end reason from the underlying engine path rather than from the
            /// interpolated points, then maps it to the user-facing enum.
            /// </summary>
            public static readonly IResultType<eUserFreindlyEndReason> EndReason = new ConstantOverPathResultType<eUserFreindlyEndReason>(
                "End Reason",
                "EndReason",
                (path) =>
                {
                    return path.PathResult.path.end_reason.GetUserFreindlyEndReason();
                }, LORRAVIA.Unit.UnitType.UNITLESS);

            /// <summary>
            /// The same end reason, left as the raw engine enum.
            /// </summary>
            public static readonly IResultType<PathEndReasonWrapper> TestEndReasonDeveloper = new ConstantOverPathResultType<PathEndReasonWrapper>(
                "End Reason Developer",
                "TestEndReasonDeveloper",
                (path) =>
                {
                    return path.PathResult.path.end_reason;
                }, LORRAVIA.Unit.UnitType.UNITLESS);

            /// <summary>
            /// Same computation as EndpointDistanceFrom, stored under its own file label,
            /// InputDistribution.
            /// </summary>
            public static readonly IResultType<double> InputDistribution = new VaryingOverPathResultType<double>(
                "Endpoint Distance From",
                "InputDistribution",
                (path) =>
                {
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    double[] distances = new double[pathPoints.Count];
                    Point3D referencePoint = path.referencePt ?? pathPoints[0].position;
                    for (int i = 0; i < pathPoints.Count; i++)
                    {
                        distances[i] = pathPoints[i].position.DistanceTo(referencePoint);
                    }
                    return distances;
                }, LORRAVIA.Unit.UnitType.LENGTH);

            /// <summary>
            /// Time of the last raw engine path point, or 0 when that list is empty. It reads
            /// pathPoints on the engine path, not the interpolated PathPoints.
            /// </summary>
            public static readonly IResultType<double> TravelTimeOfPath = new ConstantOverPathResultType<double>(
                "Travel Time",
                "TravelTimeOfPath",
                (path) =>
                {
                    var last = path.PathResult.path.pathPoints.LastOrDefault();
                    return last != null ? last.time : 0;
                }, LORRAVIA.Unit.UnitType.TIME);

            /// <summary>
            /// Single static cache shared by all three collector builders. Nothing removes entries,
            /// so one definition per collector, and per wrapped result type for ResultAtCollector,
            /// is reused for the life of the process.
            /// </summary>
            private static List<IResultType> _cachedCollectorResultsTypeRefrences = new List<IResultType>();

            /// <summary>
            /// Looks up a cached DidInteractCollector by collector UUID, so repeated calls for one
            /// collector return the same instance. On a miss, a new one is created with the fixed
            /// name Test barrier and then cached.
            /// </summary>
            public static IResultType<eDidInteractWithCollector> BuildCollectedResult(IResultCollector collector)
            {
                var collectorResult = _cachedCollectorResultsTypeRefrences.OfType<DidInteractCollector>().
                    FirstOrDefault((x) => { return x.Collector.UUID == collector.UUID; });
                if (collectorResult == null)
                {
                    collectorResult = new DidInteractCollector(collector, "Test barrier");
                    _cachedCollectorResultsTypeRefrences.Add(collectorResult);
                }
                return collectorResult;
            }

            /// <summary>
            /// The cache is matched by UUID only. Once a definition for a barrier exists, the name
            /// passed on later calls is ignored and the first name remains.
            /// </summary>
            public static IResultType<eDidInteractWithBarrier> BuildCollectedResultForBarrier(IResultCollector collector, string name)
            {
                var collectorResult = _cachedCollectorResultsTypeRefrences.OfType<DidInteractWithBarrier>().
                    FirstOrDefault((x) => { return x.Barrier.UUID == collector.UUID; });
                if (collectorResult == null)
                {
                    collectorResult = new DidInteractWithBarrier(collector, name);
                    _cachedCollectorResultsTypeRefrences.Add(collectorResult);
                }
                return collectorResult;
            }

            /// <summary>
            /// Matches on UUID and on reference equality of the wrapped result type. The produced
            /// type is nullable so that a path missing the collector can yield null. Its name is
            /// copied from the wrapped result's Name.
            /// </summary>
            public static IResultType<T?> BuildCollectedResultOverType<T>(IResultCollector collector, IResultType<T> result) where T : struct
            {
                var collectorResult = _cachedCollectorResultsTypeRefrences.OfType<ResultAtCollector<T>>().
                    FirstOrDefault((x) => 
                    { 
                        return x.Collector.UUID == collector.UUID 
                        && x.CollectorResultType == result; 
                    });

                if (collectorResult == null)
                {
                    collectorResult = new ResultAtCollector<T>(collector, result,result.Name);
                    _cachedCollectorResultsTypeRefrences.Add(collectorResult);
                }
                return collectorResult;
            }

            /// <summary>
            /// Turns a runout-of-path type into one measured from the point where the path first
            /// crosses a reference polyline, instead of from the path start. The polyline comes
            /// from a LinearPath's vertices, or from a barrier's points with the geometry graph's
            /// GlobalOffset subtracted; any other node gives null. The points are captured once
            /// here, so later edits to the node do not reach the returned type. Other result types
            /// are returned unchanged. Each call creates a fresh instance that does not equal the
            /// singletons.
            /// </summary>
            public static IResultType<double> BuildRunoutResultOverReference(IResultType<double> result, PrimitiveGeomNode reference)
            {
                var referenceLine = new List<Point3D>();
                if(reference.CleanEntity is LinearPath)
                {
                    referenceLine = reference.getCleanEntityVertices().ToList();
                }
                else if(reference is BarrierNode barrierNode)
                {
                    referenceLine = barrierNode.barrierParameters.Points.Select((pt) => { return pt-((Workspace.This.ActiveProject) as Rocfall3Project).GeomGraph.GlobalOffset; }).ToList();
                }
                else
                {
                    return null;
                }

                // Each new type starts at NaN and keeps it when the path never crosses the
                // polyline in XY, so a missing crossing shows as NaN rather than 0. In this
                // variant the crossing is held as a Point2D before its distance to the last point
                // is taken.
                if (result == RunoutXYOfPath) return new ConstantOverPathResultType<double>("Runout Of Path (XY)","RunoutXYOfPath", (path) =>
                {
                    double runout = double.NaN;
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    var point3DPath = pathPoints.Select((pt) => { return pt.position; }).ToList();
                    Point2D intersectPoint = getFirstIntersection(referenceLine, point3DPath);
                    var lastPt = pathPoints.Last().position;
                    if (intersectPoint != null)
                    {
                        runout = lastPt.DistanceTo(intersectPoint);
                    }
                    return runout;
                }, LORRAVIA.Unit.UnitType.LENGTH);
                // Vertical gap between the last point and the 3D crossing, as an absolute value. A
                // crossing at Z 60 and an end at Z 45 give 15.
                if (result == RunoutZOfPath) return new ConstantOverPathResultType<double>("Runout Of Path (Z)", "RunoutZOfPath", (path) =>
                {
                    double runout = double.NaN;
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    var point3DPath = pathPoints.Select((pt) => { return pt.position; }).ToList();
                    Point3D intersectPoint = getFirstIntersection(referenceLine, point3DPath);
                    var lastPt = pathPoints.Last().position;
                    if (intersectPoint != null)
                    {
                        runout = Math.Abs(lastPt.Z - intersectPoint.Z);
                    }
                    return runout;
                }, LORRAVIA.Unit.UnitType.LENGTH);
                // 3D distance from the crossing point to the last path point.
                if (result == RunoutTotalOfPath) return new ConstantOverPathResultType<double>("Runout Of Path (Total)", "RunoutTotalOfPath", (path) =>
                {
                    double runout = double.NaN;
                    ReadOnlyCollection<PathPoint> pathPoints = path.PathPoints;
                    var point3DPath = pathPoints.Select((pt) => { return pt.position; }).ToList();
                    Point3D intersectPoint = getFirstIntersection(referenceLine, point3DPath);
                    var lastPt = pathPoints.Last().position;
                    if (intersectPoint != null)
                    {
                        runout = lastPt.DistanceTo(intersectPoint);
                    }
                    return runout;
                }, LORRAVIA.Unit.UnitType.LENGTH);
                return result;
            }

            /// <summary>
            /// CustomTypes is a read-only view over this list. Entries added to _customTypes
            /// through derived classes appear there, and in GetAllResultTypes, with no refresh
            /// step.
            /// </summary>
            protected static readonly List<IResultType> _customTypes = new List<IResultType>();
            public static readonly System.Collections.ObjectModel.ReadOnlyCollection<IResultType> CustomTypes = _customTypes.AsReadOnly();

            /// <summary>
            /// Per-point wrapper that keeps a reference to the array it receives. The indexer and
            /// both enumerators read that same array, and Length is the array's length.
            /// </summary>
            protected class VaryingOverPathResultOnPath<T> : IComputedResultOnPath<T>
            {
                private readonly T[] _data;
                public VaryingOverPathResultOnPath(T[] data)
                {
                    _data = data;
                }

                public int Length { get => _data.Length; }

                public T this[int index] { get => _data[index]; }

                /// <summary>
                /// The non-generic indexer returns the element boxed as object, for callers that
                /// hold only IComputedResultOnPath.
                /// </summary>
                object IComputedResultOnPath.this[int index] { get => this[index]; }

                public IEnumerator<T> GetEnumerator()
                {
                    return ((IEnumerable<T>)_data).GetEnumerator();
                }

                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return _data.GetEnumerator();
                }
            }

            /// <summary>
            /// Presents one value as a sequence of length entries without allocating an array.
            /// Every index returns the same value, and enumeration yields it length times.
            /// </summary>
            protected class ConstantOverPathResultOnPath<T> : IComputedResultOnPath<T>
            {
                private readonly T _data;
                private readonly int _length;
                public ConstantOverPathResultOnPath(T data, int length)
                {
                    _data = data;
                    // A negative length throws. Zero is accepted: it gives an empty enumeration,
                    // while the indexer still returns the value.
                    if (length < 0)
                    {
                        throw new ArgumentException("Provided length must be greater than 0");
                    }
                    _length = length;
                }

                public int Length { get => _length; }

                /// <summary>
                /// There is no bounds check, so any index, including a negative one or one past
                /// Length, returns the stored value.
                /// </summary>
                public T this[int index] { get => _data; }

                object IComputedResultOnPath.this[int index] { get => this[index]; }

                public IEnumerator<T> GetEnumerator()
                {
                    for(int i=0;i<_length;i++)
                    {
                        yield return _data;
                    }
                }

                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return GetEnumerator();
                }
            }

            #region static members

            /// <summary>
            /// Yields the eighteen built-in types in a fixed order, then the custom ones.
            /// getResultTypeByFileLabel walks this order and stops at the first label match.
            /// </summary>
            public static IEnumerable<IResultType> GetAllResultTypes()
            {
                yield return TranslationalVelocity;
                yield return RotationalVelocity;
                yield return Mass;
                yield return InitialVelocity;
                yield return TotalKineticEnergy;
                yield return TranslationalKineticEnergy;
                yield return RotationalKineticEnergy;
                yield return BounceHeight;
                yield return RunoutDistanceXY;
                yield return RunoutDistanceZ;
                yield return RunoutDistanceTotal;
                yield return EndpointDistanceFrom;
                yield return RunoutXYOfPath;
                yield return RunoutZOfPath;
                yield return RunoutTotalOfPath;
                yield return PathState;
                yield return EndReason;
                yield return TravelTimeOfPath;

                foreach(var customType in CustomTypes)
                {
                    yield return customType;
                }
            }

            /// <summary>
            /// Numeric subset that leaves out TotalKineticEnergy, RotationalKineticEnergy, the two
            /// enum-valued types and the custom types.
            /// </summary>
            public static IEnumerable<IResultType<double>> GetAllNumericResultTypes()
            {
                yield return TranslationalVelocity;
                yield return RotationalVelocity;
                yield return Mass;
                yield return InitialVelocity;
                yield return TranslationalKineticEnergy;
                yield return BounceHeight;
                yield return RunoutDistanceXY;
                yield return RunoutDistanceZ;
                yield return RunoutDistanceTotal;
                yield return EndpointDistanceFrom;
                yield return RunoutXYOfPath;
                yield return RunoutZOfPath;
                yield return RunoutTotalOfPath;
                yield return TravelTimeOfPath;

            }

            /// <summary>
            /// Energy and velocity types only. Four of these are the types ResultAtCollector moves
            /// back by an extra index for files older than 1.009; RotationalKineticEnergy is the
            /// fifth.
            /// </summary>
            public static IEnumerable<IResultType<double>> GetAllBarrierResultTypes()
            {
                yield return TotalKineticEnergy;
                yield return TranslationalKineticEnergy;
                yield return RotationalKineticEnergy;
                yield return TranslationalVelocity;
                yield return RotationalVelocity;
            }

            /// <summary>
            /// An unknown or null label falls back to TotalKineticEnergy instead of failing, so a
            /// stale label shows that type without any error.
            /// </summary>
            public static IResultType getResultTypeByFileLabel(string fileLabel)
            {
                foreach (var resultType in GetAllResultTypes())
                {
                    if (resultType.FileLabel == fileLabel) return resultType;
                }
                return ResultType.TotalKineticEnergy;
            }

            #endregion

            /// <summary>
            /// Returns the display name, not the file label.
            /// </summary>
            public override string ToString()
            {
                return _name;
            }

            /// <summary>
            /// The Description attributes supply the No and Yes display text.
            /// </summary>
            public enum eDidInteractWithCollector
            {
                [System.ComponentModel.Description(@"No")]
                No,
                [System.ComponentModel.Description(@"Yes")]
                Yes
            }
            /// <summary>
            /// Constant for each path: Yes when the collector reports any intersection with the
            /// path, No otherwise. The index list returned by IntersectResult is discarded.
            /// </summary>
            protected class DidInteractCollector : ConstantOverPathResultType<eDidInteractWithCollector>
            {
                public static string fileLabel = "DidInteractCollector";
                public IResultCollector Collector { get; }

                public DidInteractCollector(IResultCollector collector, string name) : 
                    base(name, fileLabel,
                                (path) =>
                                {
                                    return collector.IntersectResult(path, out _) ? eDidInteractWithCollector.Yes : eDidInteractWithCollector.No;
                                },
                        LORRAVIA.Unit.UnitType.UNITLESS)
                {
                    Collector = collector;
                }
            }

            public enum eDidInteractWithBarrier
            {
                [System.ComponentModel.Description(@"No")]
                No,
                [System.ComponentModel.Description(@"Retained")]
                Retained,
                [System.ComponentModel.Description(@"Passed Through")]
                Passed,
            }
            /// <summary>
            /// Three-way outcome. It is No when IntersectResultIsRetained reports no interaction;
            /// otherwise it is Retained or Passed, depending on its isRetained output.
            /// </summary>
            protected class DidInteractWithBarrier : ConstantOverPathResultType<eDidInteractWithBarrier>
            {
                public static string fileLabel = "DidInteractWithBarrier";
                public IResultCollector Barrier { get; }

                public DidInteractWithBarrier(IResultCollector barrier,string name) :
                    base(name,fileLabel,
                                (path) =>
                                {
                                    return barrier.IntersectResultIsRetained(path, out var isRetained) ? (isRetained ? eDidInteractWithBarrier.Retained : eDidInteractWithBarrier.Passed) : eDidInteractWithBarrier.No;
                                },
                        LORRAVIA.Unit.UnitType.UNITLESS)
                {
                    Barrier = barrier;
                }

            }

            /// <summary>
            /// Value of another result at the point where a path first meets the collector, given
            /// as one nullable value for the whole path.
            /// </summary>
            protected class ResultAtCollector<T> : ConstantOverPathResultType<T?> where T : struct
            {
                public static string fileLabel = "DidInteractWithBarrier";
                public IResultCollector Collector { get; }
                public IResultType CollectorResultType {get;}

                public ResultAtCollector(IResultCollector collector,IResultType<T> resultType,string name) :
                    base(name, fileLabel,
                                (path) =>
                                {
                                    if (collector.IntersectResult(path, out var indicies))
                                    {
                                        var pathDataofType = path.GetType<T>(resultType);
                                        // Only the first intersection index is used; any later
                                        // crossings are ignored.
                                        var index = indicies.First();
                                        // For rigid-body paths the index moves back by one. It
                                        // moves back by one more for the four energy and velocity
                                        // types when the project file predates 1.009. An
                                        // intersection at index 5 then reads entry 4, or entry 3
                                        // for those types in older files.
                                        if(path.AnalysisType==Rocfall3ProjectSettings.RockfallAnalysisType.RIGID_BODY)
                                        {
                                            //Kinetic energy and velocity don't have the same dimensinos as rigid body pathPoints
                                            index -= 1;
                                            //Berm intersect version move result indexer back by one for kinetic energy
                                            if(((Workspace.This.ActiveProject as Rocfall3Project).file_saved_version<Results.RESULTS_BINARY_SERIALIZATION_VERSION)
                                                && (resultType.Equals(TotalKineticEnergy) || resultType.Equals(TranslationalKineticEnergy) || resultType.Equals(TranslationalVelocity) || resultType.Equals(RotationalVelocity)))
                                            {
                                                index -= 1;
                                            }
                                        }
                                        // An out-of-range index, such as 0 shifted to -1, gives
                                        // null instead of throwing. Count() here is the LINQ count
                                        // over the computed data.
                                        if (index >= 0 && index < pathDataofType.Count())
                                        {
                                            return pathDataofType[index];
                                        }
                                        return null;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                },
                        resultType.UnitType)
                {
                    Collector = collector;
                    CollectorResultType=resultType;
                }

            }

            /// <summary>
            /// Result computed as one value per point. The delegate must return an array, and that
            /// array is wrapped by reference.
            /// </summary>
            protected class VaryingOverPathResultType<T> : ResultType, IResultType<T>
            {
                public delegate T[] ComputeDataOverPath(InterpolatedRockPath path);

                public readonly ComputeDataOverPath _computeDataFunction;


                public VaryingOverPathResultType(string name, string fileLabel, ComputeDataOverPath computeFunction, LORRAVIA.Unit.UnitType unitType,bool longRunningOperation=false) : base(name, fileLabel, unitType, longRunningOperation)
                {
                    _computeDataFunction = computeFunction;
                }

                public IComputedResultOnPath<T> ComputeDataOnResult(InterpolatedRockPath path)
                {
                    // The delegate runs on every call and nothing is cached here, so repeated
                    // calls recompute the whole array.
                    return new VaryingOverPathResultOnPath<T>(_computeDataFunction(path));
                }

                /// <summary>
                /// This explicit non-generic implementation forwards to the typed method, so
                /// callers holding only IResultType get the same wrapper.
                /// </summary>
                IComputedResultOnPath IResultType.ComputeDataOnResult(InterpolatedRockPath path)
                {
                    return ComputeDataOnResult(path);
                }
            }


            /// <summary>
            /// Result computed once per path and repeated over PathPoints.Count entries.
            /// isSlowToCompute is always false for these types.
            /// </summary>
            protected class ConstantOverPathResultType<T> : ResultType, IResultType<T>
            {
                public delegate T ComputeDataForPath(InterpolatedRockPath path);

                private readonly ComputeDataForPath _computeFunction;
                public ConstantOverPathResultType(string name, string fileLabel, ComputeDataForPath computeDataFunction, LORRAVIA.Unit.UnitType unitType) : base(name, fileLabel , unitType, false)
                {
                    _computeFunction = computeDataFunction;
                }

                public IComputedResultOnPath<T> ComputeDataOnResult(InterpolatedRockPath path)
                {
                    // The delegate runs once per call, before the wrapper is built, so the value
                    // stays fixed for that wrapper.
                    return new ConstantOverPathResultOnPath<T>(_computeFunction(path),path.PathPoints.Count);
                }

                IComputedResultOnPath IResultType.ComputeDataOnResult(InterpolatedRockPath path)
                {
                    return ComputeDataOnResult(path);
                }
            }


        }
        #endregion

        /// <summary>
        /// Untyped view of a result definition, which lets result types with different value types
        /// share one list, such as CustomTypes.
        /// </summary>
        public interface IResultType
        {
            string Name { get; }
            string FileLabel { get; }
            LORRAVIA.Unit.UnitType UnitType { get; }
            bool isSlowToCompute { get; }
            IComputedResultOnPath ComputeDataOnResult(InterpolatedRockPath path);
        }

        /// <summary>
        /// The out modifier makes the interface covariant. Covariance applies only to
        /// reference-type arguments, so results of double or of an enum gain nothing from it.
        /// </summary>
        public interface IResultType<out T> : IResultType
        {
            IComputedResultOnPath<T> ComputeDataOnResult(InterpolatedRockPath path);
        }

        /// <summary>
        /// The indexer returns object, so callers can read any result without knowing its element
        /// type.
        /// </summary>
        public interface IComputedResultOnPath : System.Collections.IEnumerable
        {
            object this[int index] { get; }
            int Length { get; }
        }

        /// <summary>
        /// The new typed indexer hides the object one. Implementers map the object version onto it
        /// explicitly, as both wrappers above do.
        /// </summary>
        public interface IComputedResultOnPath<out T> : IComputedResultOnPath, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<T>
        {
            new T this[int index] { get; }
        }

        /// <summary>
        /// Collectors are identified by UUID in the result cache. IntersectResult reports whether a
        /// path crosses the collector and gives the crossing indices. IntersectResultIsRetained
        /// reports an interaction, with isRetained telling which outcome applied.
        /// </summary>
        public interface IResultCollector
        {
            string UUID { get; }
            string CollectorName { get; }
            bool IntersectResult(InterpolatedRockPath path, out IList<int> intersectionIndicies);
            bool IntersectResultIsRetained(InterpolatedRockPath path, out bool isRetained);
        }

        #region GET/SET DATA

        /// <summary>
        /// Plain 3x3 holder passed through the geometry factory. RotationalKineticEnergy hands its
        /// matrix array to the path point as the rigid-body rock inertia.
        /// </summary>
        public class ResultsMatrix
        {
            public double[,] matrix = new double[3, 3];
            public ResultsMatrix(double x1, double y1, double z1,
                                 double x2, double y2, double z2,
                                 double x3, double y3, double z3)
            {
                // The first three constructor arguments fill row 0, the next three fill row 1 and
                // the last three fill row 2, across columns 0 to 2.
                matrix[0, 0] = x1; matrix[1, 0] = x2; matrix[2, 0] = x3;
                matrix[0, 1] = y1; matrix[1, 1] = y2; matrix[2, 1] = y3;
                matrix[0, 2] = z1; matrix[1, 2] = z2; matrix[2, 2] = z3;
            }

            /// <summary>
            /// Each getter reads one fixed cell. X1, Y1 and Z1 read column 0, from rows 0, 1 and 2.
            /// </summary>
            public double X1 { get { return matrix[0, 0]; } }
            public double Y1 { get { return matrix[1, 0]; } }
            public double Z1 { get { return matrix[2, 0]; } }

            public double X2 { get { return matrix[0, 1]; } }
            public double Y2 { get { return matrix[1, 1]; } }
            public double Z2 { get { return matrix[2, 1]; } }

            public double X3 { get { return matrix[0, 2]; } }
            public double Y3 { get { return matrix[1, 2]; } }
            public double Z3 { get { return matrix[2, 2]; } }
        }
        #endregion

        /// <summary>
        /// Only ROCKS gets an icon path. BARRIERS, BERMS and any other value return an empty
        /// string.
        /// </summary>
        public static string ResultGroupTypeToIcon(ResultGroup type)
        {
            string icon = "/Rocfall3/Icons/results/";
            switch (type)
            {
                case ResultGroup.ROCKS:
                    icon += @"results_data.ico";
                    break;
                case ResultGroup.BARRIERS:
                case ResultGroup.BERMS:
                default:
                    icon = "";
                    break;
            }
            return icon;
        }

        #region Helper

        /// <summary>
        /// The three real groups share the same predefined-name lookup, with the raw datatype cast
        /// to RESULT_DATA_TYPES. With include_units, a space and the short unit label are appended,
        /// so a group outside the three yields only the space and the units.
        /// </summary>
        public static string DataTypeToName(ResultGroup type, ulong datatype, Units units, bool include_units)
        {
            string result = "";
            switch (type)
            {
                case ResultGroup.ROCKS:
                case ResultGroup.BARRIERS:
                case ResultGroup.BERMS:
                    result = ResultsMetaData.predefinedResultDataTypeToName((RESULT_DATA_TYPES)datatype, false);
                    break;
                default:
                    break;
            }
            if (include_units)
            {
                result += " " + Results.DataTypeUnits(type, datatype, units, true, Units.LabelLength.SHORT);
            }
            return result;
        }

        /// <summary>
        /// For the three groups, unit text comes from ResultsMetaData using the caller's bracket
        /// and label-length choices. Any other group gives an empty string.
        /// </summary>
        public static string DataTypeUnits(ResultGroup material, ulong dataType, Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.SHORT)
        {
            string units_string = "";
            switch (material)
            {
                case ResultGroup.ROCKS:
                case ResultGroup.BARRIERS:
                case ResultGroup.BERMS:
                    units_string = ResultsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
                default:
                    break;
            }
            return units_string;
        }

        /// <summary>
        /// Same group check as DataTypeUnits, applied here to the icon path.
        /// </summary>
        public static string predefinedDataTypeToIcon(ResultGroup material, ulong dataType)
        {
            string result = "";
            switch (material)
            {
                case ResultGroup.ROCKS:
                case ResultGroup.BARRIERS:
                case ResultGroup.BERMS:
                    result = ResultsMetaData.predefinedDataTypeToIcon(dataType);
                    break;
                default:
                    break;
            }
            return result;
        }

        #endregion

        #region FILENAMES
        /// <summary>
        /// The engine log, error and CRC files sit inside the folder from getResultsFolderName,
        /// which already ends with a separator.
        /// </summary>
        public static string getEngineLogFilename(string baseFilename)
        {
            return getResultsFolderName(baseFilename) + @"engine.log";
        }

        public static string getEngineErrorFilename(string baseFilename)
        {
            return getResultsFolderName(baseFilename) + @"engine.err";
        }

        public static string getEngineCRCFilename(string baseFilename)
        {
            return getResultsFolderName(baseFilename) + @"engine.crc";
        }
        
        /// <summary>
        /// Splits at the last backslash into folder and name, then joins them again with
        /// .r3Dcomphelper appended. For example, work\slope becomes work\slope.r3Dcomphelper.
        /// </summary>
        public static string GetComputeHelperFilename(string baseFilename)
        {
            var projectFolder = baseFilename.Substring(0, baseFilename.LastIndexOf('\\') + 1);
            var projectName = baseFilename.Replace(projectFolder, "");
            return projectFolder + projectName+".r3Dcomphelper";
        }

        /// <summary>
        /// One text file per path number, with baseFilename treated as a folder and a fixed
        /// backslash separator. Path 7 under work\run gives work\run\7.txt.
        /// </summary>
        public static string getResultsFilename(int pathNum, string baseFilename)
        {
            return $"{baseFilename}\\{pathNum}.{"txt"}";
        }

        /// <summary>
        /// Applies ReplaceTrailingSpaceWithUnderscore to the base name and appends the platform
        /// directory separator, so callers can append file names directly.
        /// </summary>
        public static string getResultsFolderName(string baseFilename)
        {
            return $"{baseFilename.ReplaceTrailingSpaceWithUnderscore()}{Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// Returns a file in a folder next to the project, named after the project file without its
        /// extension, holding a file of the same name with .r3Dcompute. For example, work\slope.rf3
        /// gives work\slope\slope.r3Dcompute.
        /// </summary>
        public static string GetResultsFilePath(string projLocation)
        {
            return Alphaleonis.Win32.Filesystem.Path.Combine(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(projLocation),
                Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(projLocation),
                Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(projLocation) + ".r3Dcompute");
        }
        #endregion

        #region SAVE AND LOAD

        /// <summary>
        /// When the cached engine results are valid, writes them beside the project, creating the
        /// results folder first. Otherwise it deletes any existing results file, so no older
        /// results file remains. Always returns true; exceptions from the file calls or from
        /// Serialize are not caught here.
        /// </summary>
        public static bool ResultsSave(Rocfall3Project proj)
        {
            var filePath = GetResultsFilePath(proj.Location);
            if (proj.CachedResults.HasVaidResults())
            {
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(filePath)))
                {
                    Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(filePath));
                }
                proj.CachedResults.Result.Serialize(filePath);
            }
            else
            {
                if(Alphaleonis.Win32.Filesystem.File.Exists(filePath))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(filePath);
                }
            }

            return true;
        }


        /// <summary>
        /// Rebuilds the project's cached results from the results file. A missing file is not an
        /// error: the method returns true and leaves CachedResults as it was. Files from projects
        /// saved before 1.006 are refused with a warning, and any exception while loading returns
        /// false with an empty warning. The project's analysis type must already be set, because it
        /// picks the wrapper used to read the file.
        /// </summary>
        public static bool ResultsLoad(Rocfall3Project proj, out string warning)
        {
            var filePath = GetResultsFilePath(proj.Location);
            warning = string.Empty;
            if (Alphaleonis.Win32.Filesystem.File.Exists(filePath))
            {
                try
                {
                    // The version check runs before the file is opened, so outdated results are
                    // never parsed.
                    if (proj.file_saved_version < Results.RESULTS_RIGID_BODY_ADDITION_VERSION)
                    {
                        warning = @"The results are out of date with the new version (1.006+) of Rocfall3. Please re-compute for updated results.";
                        return false;
                    }
                    // LUMP_MASS reads through the lump-mass wrapper. Every other analysis type,
                    // including RIGID_BODY, uses the rigid-body wrapper, and both receive the
                    // saved file version.
                    if (proj.ProjectSettings.AnalysisType == Rocfall3ProjectSettings.RockfallAnalysisType.LUMP_MASS)
                    {
                        var cachedResult = new LMComputeResultsWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>(filePath, RF3EngineGeometryFactory,proj.file_saved_version);
                        proj.CachedResults.Result = cachedResult;
                    }
                    else
                    {
                        var cachedResult = new RBComputeResultsWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>(filePath, RF3EngineGeometryFactory,proj.file_saved_version);
                        proj.CachedResults.Result = cachedResult;

                    }
                }
                catch
                {
                    // The exception is swallowed and warning stays empty, so the caller sees a
                    // failure with no message.
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region COLLECTION COLLISIONS

        /// <summary>
        /// Registers GetPathStateDescription with EnumExtension as the description source for
        /// PathTracingStateWrapper values.
        /// </summary>
        public static void RegisterEnumDescriptions()
        {
            EnumExtension.RegisterEnumDescription<PathTracingStateWrapper>(GetPathStateDescription);
        }

        /// <summary>
        /// For each listed state, returns the same words as the ePathTracingStateUserFriendly
        /// attributes. A value of another type, or an unlisted state, gives an empty string.
        /// </summary>
        public static string GetPathStateDescription(object value)
        {
            if(value is PathTracingStateWrapper pathState)
            {
                switch (pathState)
                {
                    case PathTracingStateWrapper.AIR:
                        return "Projectile";
                    case PathTracingStateWrapper.CONTACT:
                        return "Contact";
                    case PathTracingStateWrapper.BARRIER:
                        return "Barrier Impact";
                    case PathTracingStateWrapper.OUTOFBOUNDS:
                        return "End Error";
                    case PathTracingStateWrapper.END:
                        return "End Successful";
                    case PathTracingStateWrapper.IMPACT:
                        return "Slope Impact";
                    case PathTracingStateWrapper.START:
                        return "Start";
                }
            }
            return "";
        }

        /// <summary>
        /// Scans the reference-line segments in order and, for each one, every rock-path segment in
        /// order, returning the first 3D point found. The result is the earliest crossing along the
        /// reference line, not necessarily along the rock path. A list with fewer than two points
        /// has no segments and gives null, as does a path that never crosses.
        /// </summary>
        public static Point3D getFirstIntersection(List<Point3D> referenceLine, List<Point3D> rockPath)
        {
            for (int refPtIndex = 0; refPtIndex < referenceLine.Count - 1; refPtIndex++)
            {
                // Segments are built as Segment2D, so only X and Y take part in this first test.
                Line refSeg = new Line(new Segment2D(referenceLine[refPtIndex], referenceLine[refPtIndex + 1]));
                for (int rockSegInd = 0; rockSegInd < rockPath.Count - 1; rockSegInd++)
                {
                    //Check 2d collision first
                    Line rockSeg = new Line(new Segment2D(rockPath[rockSegInd], rockPath[rockSegInd + 1]));
                    var collision = refSeg.IntersectWith(rockSeg).ToList();
                    if (!collision.Empty())
                    {
                        //Get 3D intersect Pt
                        //The rock path is 3D, while the reference path is only 2D
                        //So intersect the projection line of the 2D collision against the 3D rock path.
                        var rockSeg3D = new Line(new Segment3D(rockPath[rockSegInd], rockPath[rockSegInd + 1]));
                        // A vertical line at the 2D crossing, spanning the rock segment's start
                        // and end heights, is intersected with the 3D rock segment to recover the
                        // height at the crossing. If that 3D intersection comes back empty, the
                        // search moves on to the next segment pair.
                        var collisionVerticallyAsLine = new Line(collision.First().X, collision.First().Y,
                                                                 rockSeg3D.StartPoint.Z, collision.First().X, collision.First().Y,
                                                                 rockSeg3D.EndPoint.Z);
                        var intersection3D = rockSeg3D.IntersectWith(collisionVerticallyAsLine);
                        var collision3D = intersection3D.ToList();
                        if (!collision3D.Empty())
                        {
                            return collision3D.First();
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    };
    
}
