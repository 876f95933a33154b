using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading.Tasks;
using LORRAVIA;
using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using devDept.Geometry;
using System.Collections.Concurrent;
using static Rocfall3.Results;
using Vector3D = devDept.Geometry.Vector3D;
using Point3D = devDept.Geometry.Point3D;

/*!
 * \file BarrierResultsNode.cs
 * \addtogroup Rocfall
 * @{
 * \mainpage
 * \brief This class is for virtual barrier data and calculations
 */


namespace Rocfall3
{
    /// <summary>
    /// Result node for a virtual barrier along a polyline; it derives impact records and heights
    /// over the barrier from the project's cached rock paths.
    /// </summary>
    public class BarrierResultsNode : QueryNode
    {
        public const string NodeFileLabel = "BarrierResultNode";
        public BarrierResultsOptions Options { get; set; }

        public BarrierResultsModel barrierResultsModel { get; private set; }

        public IList<BarrierResultsContainer> BarrierImpactResults { get { return barrierResultsModel.BarrierImpactResults; } }

        public Dictionary<HeightOverBarrierPoint3D,int> rockIDToHeightOverBarrierMap { get { return barrierResultsModel.rockIDToHeightOverBarrierMap; } }

        public string barrierNodeID { get; private set; }

        /// <summary>
        /// Looked up by UID on every access; it is null when the barrier node is gone, and every
        /// builder then returns early.
        /// </summary>
        public BarrierNode Barrier_Node { get
            {
                return proj.Rocfall3ModelGraph.Nodes.Where(x => x.UID == barrierNodeID).FirstOrDefault() as BarrierNode;
            }
        }

        public List<Point3D> polyline_points { get; private set; }

        private readonly Rocfall3Project proj;

        public BarrierResultsNode(string barrierNodeID_, BarrierResultsOptions options, string uid, string name, CAD3DGraph graph, bool initializeLater, Rocfall3Project p, List<Point3D> points): base(uid, name, (Entity)null, (Entity)null, graph, -1, true, initializeLater){
            barrierNodeID = barrierNodeID_;
            Options = options;
            proj = p;
            polyline_points = points;
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;
            rebuildResultModel();
        }

        /// <summary>
        /// Restores a saved node and reuses the loaded results model instead of recomputing it.
        /// </summary>
        public BarrierResultsNode(BarrierResultsNodeData nodeData, string uid, string name, CAD3DGraph graph, bool initializeLater, Rocfall3Project p)
        : base(uid, name, (Entity)null, (Entity)null, graph, -1, true, initializeLater)
        {
            barrierNodeID = nodeData.barrierNodeID;
            Options = nodeData.Options;
            proj = p;
            polyline_points = nodeData.polyline_points;
            barrierResultsModel = nodeData.resultsModel;
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;
        }


        public void clearResultModel()
        {
            barrierResultsModel = new BarrierResultsModel(proj, Name);
        }
        /// <summary>
        /// Order matters: containers must exist before angles and heights are filled in.
        /// </summary>
        public void rebuildResultModel()
        {
            clearResultModel();
            CreateBarrierContainers();
            initNonResultTypes();
            initHeightOverBarrier();
        }


        public void CreateBarrierContainers()
        {
            // safety check for clean compile
            if (Barrier_Node == null)
                return;
            for (int ri = 0; ri < proj.CachedResults.RawResults.Count; ri++)
            {
                ComputedResults res = proj.CachedResults.RawResults.ElementAt(ri);
                // create new container
                InterpolatedRockPath path = res.interpolatedData;
                path.AnalysisType = proj.ProjectSettings.AnalysisType; // 2D analysis is not parabolic

                IList<int> indices;
                if (!Barrier_Node.IntersectResult(path, out indices))
                {
                    continue;
                }

                // The impact position is the first path point that the barrier reports as
                // intersected.
                BarrierResultsContainer container = new BarrierResultsContainer(ri, path.PathPoints[indices.First()].position);

                // set impact velocity for bc
                if (path.AnalysisType == Rocfall3ProjectSettings.RockfallAnalysisType.RIGID_BODY)
                {
                    container.ImpactVelocity = path.PathPoints[indices.First()].velocity;
                }
                else
                {
                    // On a lumped-mass path (which starts with an added start point) the velocity
                    // is taken one point before the hit, or two points for files saved before
                    // version 1.009; the hit index must therefore be at least k.
                    int k = (LORRAVIA.Workspace.This.ActiveProject as Rocfall3Project).file_saved_version < 1.009 ? 2 : 1;
                    container.ImpactVelocity = path.PathPoints[indices.First() - k].velocity;
                }

                // move all barrier results into one list
                foreach (IResultType<double> info in ResultType.GetAllBarrierResultTypes())
                {
                    // get collected result for barrier
                    double? n = res.interpolatedData.GetType<double?>(ResultType.BuildCollectedResultOverType(Barrier_Node, info))[0];
                    if (n.HasValue)
                    {
                        container.Results[info] = n.Value;
                    }
                }
                BarrierImpactResults.Add(container);
            }
        }

        public void initNonResultTypes()
        {
            // safety check for clean compile
            if (Barrier_Node == null)
                return;
            //initializes impact angle so it can be used in results
            // initializes impact height so it can be used later
            int lineSeg = 0;
            double xprime = 0, yprime = 0;
            // lineSeg, xprime and yprime carry over between rocks as the starting state for the
            // projection.
            foreach (BarrierResultsContainer result in BarrierImpactResults)
            {
                //xprime and yprime are checkedpoint projected onto polyline
                Bucket3DPolyLine.CheckPointOnPolyLine(result.Position, polyline_points, out lineSeg, out xprime, out yprime, double.NaN);
                result.ImpactHeight = yprime;

                double impactAngle;
                FindNormalOnPolyline(result.Position, polyline_points, result.ImpactVelocity,
                        Barrier_Node.barrierParameters.angleFromVertical, out impactAngle, double.NaN);

                // Folds the angle into [-90, 90]: 120 becomes 60 and -150 becomes -30.
                if (impactAngle > 90)
                {
                    impactAngle = 180 - impactAngle;
                }
                else if (impactAngle < -90)
                {
                    impactAngle = -180 - impactAngle;
                }
                result.ImpactAngle = impactAngle;
            }
        }

        public void initHeightOverBarrier()
        {
            // safety check for clean compile
            if (Barrier_Node == null)
                return;

            // Tolerance comes from the 2D extent of the polyline and is used both for intersection
            // and for the near-zero height marker.
            double eps = BCGeometry.GetEpsilon(polyline_points.Select(x => point(x)).ToList());

            // Degrees to radians: 30 degrees gives about 0.5236.
            double angleFromVerticalInRad = 0.017453292519943295 * Barrier_Node.barrierParameters.angleFromVertical;
            rockIDToHeightOverBarrierMap.Clear();
            // Runs over rocks in parallel, so every write to the shared map happens under a lock.
            Parallel.ForEach(proj.CachedResults.RawResults, result =>
            {
                // TOTAL HEIGHT DONE HERE

                // Intersect result with barrier line segements

                InterpolatedRockPath path = result.interpolatedData;
                path.AnalysisType = proj.ProjectSettings.AnalysisType;
                HeightOverBarrierPoint3D rockIntersect = null;
                double totalHeight = double.NaN;
                bool wasIntersection = false;
                // Each rock keeps only the last barrier segment it crossed, because the break
                // leaves only the inner loop.
                for (int i = 0; i < polyline_points.Count - 1; i++)
                {
                    // The barrier top edge is the segment shifted by a vector tilted by the lean
                    // angle, with length constantHeight.
                    var barrier_normal =
                        Bucket3DPolyLine.rotateVectorAboutVector(
                            new Vector3D(polyline_points[i], polyline_points[i + 1]),
                            angleFromVerticalInRad,
                            Barrier_Node.barrierParameters.constantHeight);
                    for (int j = 0; j < path.PathPoints.Count - 1; j++)
                    {
                        var rotatedPointI = polyline_points[i] + barrier_normal;
                        var rotatedPointIPlus1 = polyline_points[i + 1] + barrier_normal;
                        LORRAVIA.LORRAVIA2DPoint projectedPoint = new LORRAVIA.LORRAVIA2DPoint();
                        double p = 0, q = 0; //used by linesegment intersect
                        if (BCGeometry.LineIntersection(
                            point(path.PathPoints[j].position), point(path.PathPoints[j + 1].position),
                            point(rotatedPointI), point(rotatedPointIPlus1), out projectedPoint, out p, eps, out q) == 1)
                        {
                            // linear interpolate for intersect z value - 3d intersection
                            // this is done twice here to give us height of intersection and height of barrier
                            double x0 = path.PathPoints[j].position.X, y0 = path.PathPoints[j].position.Y, z0 = path.PathPoints[j].position.Z;
                            double x1 = path.PathPoints[j + 1].position.X, y1 = path.PathPoints[j + 1].position.Y, z1 = path.PathPoints[j + 1].position.Z;
                            double xs = projectedPoint.X, ys = projectedPoint.Y;
                            // Interpolates along X when the path step is nearly parallel to X,
                            // which avoids dividing by a near-zero Y difference.
                            if (Math.Abs(y1 - y0) < eps)
                            {
                                totalHeight = z0 + (xs - x0) * (z1-z0) / (x1 - x0);
                            }
                            else
                            {
                                totalHeight = z0 + (ys - y0) * (z1 - z0) / (y1 - y0); //third coordinate between
                            }

                            double barrierHeightHere = double.NaN;
                            if (Math.Abs(rotatedPointIPlus1.Y - rotatedPointI.Y) < eps)
                            {
                                barrierHeightHere = rotatedPointI.Z + (xs - rotatedPointI.X) * (rotatedPointIPlus1.Z - rotatedPointI.Z) / (rotatedPointIPlus1.X - rotatedPointI.X);
                            }
                            else
                            {
                                barrierHeightHere = rotatedPointI.Z + (ys - rotatedPointI.Y) * (rotatedPointIPlus1.Z - rotatedPointI.Z) / (rotatedPointIPlus1.Y - rotatedPointI.Y);
                            }

                            // point for key in barrier height dictionary
                            rockIntersect = new HeightOverBarrierPoint3D(xs, ys, totalHeight, totalHeight - barrierHeightHere);

                            // From here on, totalHeight is the height above the barrier top, not
                            // the absolute Z.
                            totalHeight -= barrierHeightHere;
                            // now do line-plane intersection on infinite barrier plane segment
                            Point3D pointPlaneHeightIntersect = new Point3D();
                            wasIntersection = Geometer.linePlaneIntersection(path.PathPoints[j].position, path.PathPoints[j + 1].position,
                                new Plane(polyline_points[i], polyline_points[i + 1], rotatedPointI),
                                out pointPlaneHeightIntersect);
                            break;
                        }
                    }
                }
                // catch null vals
                if (double.IsNaN(totalHeight) || rockIntersect == null)
                    return;


                // Rocks that clear the barrier top are recorded with their real positive height.
                if (totalHeight > 0)
                {
                    lock (rockIDToHeightOverBarrierMap)
                    {
                        rockIDToHeightOverBarrierMap.Add(rockIntersect, result.pathResult.rock_id);
                    }
                    return;
                }

                //also return for rocks that stop on a segment
                IList<int> indices;
                // Rocks that hit the barrier are not recorded here.
                if (Barrier_Node.IntersectResult(path, out indices))
                {
                    return;
                }


                // A rock that crossed the barrier plane below the top edge without hitting the
                // barrier is recorded with height eps, so it is counted but shows as almost zero.
                if (wasIntersection)
                {
                    rockIntersect.HeightOver = eps; //nearly zero so it shows this but not any difference
                    lock (rockIDToHeightOverBarrierMap)
                    {
                        rockIDToHeightOverBarrierMap.Add(rockIntersect, result.pathResult.rock_id);
                    }
                    return;
                }

            });
        }

        /// <summary>
        /// Gives the signed angle in degrees between the impact velocity and the barrier normal,
        /// using the first segment that holds the point; it returns 0 when no segment does.
        /// </summary>
        public static void FindNormalOnPolyline(Point3D point, IList<Point3D> polyline_points, Vector3D impactVel, double angleFromVertical, out double angleImpact, double myEpsilon = double.NaN)
        {
            int i;
            double x_prime = 0, y_prime = 0;
            for (i = 0; i < polyline_points.Count - 1; i++)
            {
                if (Bucket3DPolyLine.CheckPoint3DOnLine(point, polyline_points[i], polyline_points[i + 1], out x_prime, out y_prime, myEpsilon))
                {
                    //vector from point(i) to point(i+1)
                    Vector3D first_vector_3D = new Vector3D(
                        new Point3D(polyline_points[i].X, polyline_points[i].Y, 0),
                        new Point3D(polyline_points[i + 1].X, polyline_points[i + 1].Y, 0));
                    // angleFromVertical = 0 -> barrier is on edge of rockway CW looking downhill
                    // angleFromVertical = 90 -> barrier leans into rockway 
                    // other is opposite
                    // with these angles, barrier normal is totally defined, +Z from barrier normal
                    // is congruent to impact velocity when barrier is hit

                    double theta = 0.017453292519943295 * (90 + angleFromVertical);
                    //rotate the vector about the vector it is on, then the angle we entered, with unit vertical component
                    Vector3D normal_vector = Bucket3DPolyLine.rotateVectorAboutVector(first_vector_3D, theta, 1);
                    //negate the components to get +Z congruence with impact z component
                    normal_vector.X *= -1;
                    normal_vector.Y *= -1;
                    normal_vector.Z *= -1;
                    normal_vector.Normalize();

                    //compare angle between surface normal and impact velocity
                    var result_vector = new Vector3D(impactVel.X, impactVel.Y, impactVel.Z);
                    result_vector.Normalize();

                    //impact angle equation
                    double resultAngle = Vector3D.Dot(result_vector, normal_vector) / (result_vector.Length * normal_vector.Length);

                    angleImpact = 180 / Math.PI * Math.Acos(resultAngle);

                    // if impactVel is below the barrier in Z, negate the value to show that it is below the barrier
                    if (((angleImpact < 90) && (impactVel.Z > normal_vector.Z)) || (angleImpact > 90 && impactVel.Z > -normal_vector.Z))
                    {
                        angleImpact = angleImpact * -1;
                    }

                    return;
                }
            }
            angleImpact = 0;
        }

        private static LORRAVIA.LORRAVIA2DPoint point(Point3D point)
        {
            return new LORRAVIA.LORRAVIA2DPoint(point.X, point.Y);
        }

        public override void IntersectWithMesh()
        {
           // currently not supported
           return;
        }
    }
}
