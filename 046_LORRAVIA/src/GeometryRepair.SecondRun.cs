/*
 * Drives the full repair of mesh entities. Each entity's original mesh is first re-triangulated,
 * then its defects are detected and repair is run again and again until it stops making progress.
 * Re-triangulation uses the CM2 utility layer in one of two ways. For excavations whose diameter
 * can be measured, it is a combined clean-up with intersection merging, retried without merging if
 * it yields nothing. Otherwise it is a plain remesh followed by a basic clean-up. The PRECLEAN
 * constants give the sizes, either as fractions of the diameter or as a resolution relative to the
 * mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;
using EntityOperators.Map;
using System.Windows;

namespace LORRAVIA
{
    public static partial class GeometryRepair
    {
        /// <summary>
        /// Intersection tolerance as a fraction of the excavation diameter: a diameter of 10 gives
        /// a tolerance of 0.1.
        /// </summary>
        public static readonly double PRECLEAN_RELATIVE_TOLERANCE_OF_DIAMETER = 0.01;
        /// <summary>
        /// Relative resolution used when no valid diameter is available. It goes with SetMinMaxH on
        /// the mesh vertices.
        /// </summary>
        public static readonly double PRECLEAN_RELATIVE_RESOLUTION_OF_DIAGONAL = 100;
        /// <summary>
        /// Smallest target edge length as a fraction of the diameter: a diameter of 10 gives MinH =
        /// 1.6.
        /// </summary>
        public static readonly double PRECLEAN_RELATIVE_EDGE_LENGTH_MIN_OF_DIAMETER = 0.16;
        /// <summary>
        /// Largest target edge length as a fraction of the diameter: a diameter of 10 gives MaxH =
        /// 4.0.
        /// </summary>
        public static readonly double PRECLEAN_RELATIVE_EDGE_LENGTH_MAX_OF_DIAMETER = 0.40;

        /// <summary>
        /// Returns true once any entity whose original geometry is a mesh has gone through defect
        /// detection, and false if the run is cancelled. Other exceptions are not caught here and
        /// propagate. The result does not tell whether the repair rounds improved anything.
        /// </summary>
        public static bool remeshAndIterativeRepair(GeometrySettings geomSettings, IList<EntityToFix> toFix, RFCBackgroundWorker bw)
        {
            bool retVal = false;
            try
            {
                // Caps the repair rounds at five per entity; a round that changes nothing ends
                // them sooner.
                int maxIterationsOfRepair = 5;

                //
                // remesh the component if it's bad
                //
                int numIssues = 0;
                // numIssues is shared by all entities and passed by ref to the detector. Progress
                // is judged only by whether a detection call changes its value.
                foreach (EntityToFix eTF in toFix)
                {
                    if (bw != null)
                    {
                        if (bw.CancellationPending)
                        {
                            throw new TaskCanceledException();
                        }
                        bw.ReportProgress(0, "Repairing " + eTF.Name);
                    }

                    // Starts from the original geometry, not from any earlier FixedEntity, so a
                    // previous repair result is replaced.
                    if (eTF.getOriginalGeometry() is Mesh badMesh)
                    {
                        bool isExcavation = false;
                        double diameter = Double.NaN;
                        // Only excavation entities try to measure a diameter, and the success of
                        // that measurement decides whether merging is used. For every other
                        // entity, diameter stays NaN.
                        if (eTF.Role == CAD3DGraph.EXCAVATION_ROLE)
                        {
                            if (bw != null)
                            {
                                if (bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }
                                bw.ReportProgress(0, "Determining size of Excavation " + eTF.Name);
                            }
                            isExcavation = eTF.getOriginalDiameter(out diameter);
                        }
                        // preCleanMesh returns null when its clean-up fails. An excavation then
                        // gets one more attempt without merging, still passing the measured
                        // diameter so the remesh is sized from it when it is valid.
                        Mesh preCleanedMesh = preCleanMesh(geomSettings, isExcavation, diameter, badMesh, bw);
                        if (preCleanedMesh == null)
                        {
                            if (isExcavation)
                            {
                                preCleanedMesh = preCleanMesh(geomSettings, false, diameter, badMesh, bw);
                            }
                        }
                        // On success the remeshed mesh becomes the working mesh, with a fresh id
                        // and a "remeshed" name. On failure FixedEntity is left as it was, and
                        // repair seeds it from the original geometry if it is empty.
                        if (preCleanedMesh != null)
                        {
                            eTF.FixedEntity = preCleanedMesh;
                            eTF.FixedID = Guid.NewGuid().ToString();
                            eTF.FixedName = NameUtility.AppendedName(null, eTF.Name, "remeshed", "node", "_");
                            eTF.updateCurrentGeometry();
                        }

                        if (bw != null)
                        {
                            if (bw.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }
                            bw.ReportProgress(0, "Identifying new defects on " + eTF.Name);
                        }
                        // Fills eTF.ItemsToFix; repair groups its work by these item sets.
                        InvalidParts.findItemsToFixInEntity(geomSettings, eTF, ref numIssues);

                        //
                        // iteratively repair the component
                        //
                        retVal = true;
                        // An entity with no detected items skips the repair rounds.
                        if (eTF.ItemsToFix.Any())
                        {
                            // Each round runs repair on this entity alone, then detects defects
                            // again. The loop stops when repair returns false, when detection
                            // leaves numIssues unchanged, or after maxIterationsOfRepair rounds.
                            for (int ri = 0; ri < maxIterationsOfRepair; ri++)
                            {
                                // Starts true and is cleared by either early-stop condition.
                                bool repairedSomething = true;

                                if (bw != null)
                                {
                                    if (bw.CancellationPending)
                                    {
                                        throw new TaskCanceledException();
                                    }
                                    bw.ReportProgress(0, "Repairing defects on " + eTF.Name + " (Iteration " + (ri + 1) + " of " + maxIterationsOfRepair + ")");
                                }
                                // repair continues from the FixedEntity left by pre-cleaning or by
                                // the previous round.
                                bool repaired = repair(geomSettings, new List<EntityToFix>() { eTF }, bw);
                                if (bw != null && bw.CancellationPending)
                                {
                                    throw new TaskCanceledException();
                                }
                                if (repaired)
                                {
                                    // Called between a successful repair and the next detection,
                                    // as after pre-cleaning above.
                                    eTF.updateCurrentGeometry();
                                    if (bw != null)
                                    {
                                        if (bw.CancellationPending)
                                        {
                                            throw new TaskCanceledException();
                                        }
                                        bw.ReportProgress(0, "Identifying new defects on " + eTF.Name);
                                    }
                                    int numIssuesPrior = numIssues;
                                    InvalidParts.findItemsToFixInEntity(geomSettings, eTF, ref numIssues);
                                    if (bw != null && bw.CancellationPending)
                                    {
                                        throw new TaskCanceledException();
                                    }

                                    if (numIssuesPrior == numIssues)
                                    {
                                        repairedSomething = false;
                                    }
                                }
                                else
                                {
                                    repairedSomething = false;
                                }
                                if (!repairedSomething)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Only cancellation is caught here. It gives false even when earlier entities were
                // fully processed.
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Re-triangulates toCleanMesh and returns a new smooth Mesh, or null when the chosen CM2
        /// routine reports failure. Points are shifted by their bounding-box centre before the call
        /// and shifted back in the result, so CM2 works on coordinates centred on the origin.
        /// doMerge chooses between the clean-up with intersection merging and the plain remesh.
        /// </summary>
        private static Mesh preCleanMesh(GeometrySettings suggestedGeometrySettings, bool doMerge, double diameter, Mesh toCleanMesh, RFCBackgroundWorker bw)
        {
            Mesh foundMesh = null;

            if (doMerge)
            {
                if (bw != null)
                {
                    if (bw.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    bw.ReportProgress(0, "Merging and re-triangulating geometry");
                }
                var badTriangles = toCleanMesh.Triangles.ToList();
                List<Point3D> badVertices = toCleanMesh.Vertices.ToList();
                Point3D offsetForCM2 = CM2Util.Misc.GetBoundingBoxCentre(badVertices);
                if (offsetForCM2 != null)
                {
                    badVertices = badVertices.Select(pt => pt - offsetForCM2).ToList();
                }
                List<IndexTriangle> outIndexTriangles;
                List<Point3D> outPoints;
                KeyedHashset<int, int> idx2Colr = null;
                KeyedHashset<int, int> colr2Idx;
                // Merging path: partition settings start from the caller's suggestions and are
                // then overridden. With a valid diameter, Tol and MinTol are both set to 0.01 of
                // the diameter, with no upper limit and at most three iterations. Edge lengths run
                // from 0.16 to 0.40 of the diameter.
                var partitionSettings = new VolumeSkin.PartitionSettings(suggestedGeometrySettings.PartitionExternalOption, suggestedGeometrySettings.IntersectSettings, suggestedGeometrySettings.RemeshSettings, suggestedGeometrySettings.VolumeMeshSettings, false);
                if (ApproximateExcavationDiameter.getIsValidDiameter(diameter))
                {
                    double tolerance = PRECLEAN_RELATIVE_TOLERANCE_OF_DIAMETER * diameter;
                    partitionSettings.ISet.ToleranceOption = IntersectSettings.ToleranceOptions.Custom;
                    partitionSettings.ISet.Tol = tolerance;
                    partitionSettings.ISet.MinTol = tolerance;
                    partitionSettings.ISet.MaxTol = double.MaxValue;
                    partitionSettings.ISet.MaxIterations = 3;
                    partitionSettings.RSet.FP = RemeshSettings.FeaturePreservation.Medium;
                    partitionSettings.RSet.M = RemeshSettings.Mode.Custom;
                    partitionSettings.RSet.AutoEdgeConstraints = false;
                    partitionSettings.RSet.AutoResolution = false;
                    partitionSettings.RSet.DepthOfNeighbour = 1;
                    partitionSettings.RSet.MinH = PRECLEAN_RELATIVE_EDGE_LENGTH_MIN_OF_DIAMETER * diameter;
                    partitionSettings.RSet.MaxH = PRECLEAN_RELATIVE_EDGE_LENGTH_MAX_OF_DIAMETER * diameter;
                    partitionSettings.RSet.FullRemesh = true;
                    partitionSettings.RSet.LengthType = Metric.LengthType.Min;
                    partitionSettings.RSet.PatchAngleTol = 1.0;
                    partitionSettings.RSet.RemeshDegenerate = false;
                    partitionSettings.RSet.RemeshPathological = true;
                    partitionSettings.RSet.Retry = false;
                    partitionSettings.RSet.Run = true;
                    partitionSettings.RSet.StrictEdgeConstraints = false;
                }
                else
                {
                    // Without a valid diameter the intersection settings stay as suggested, and
                    // the edge lengths come from SetMinMaxH on the unshifted vertices. That works
                    // because lengths do not depend on translation.
                    partitionSettings.RSet.FP = RemeshSettings.FeaturePreservation.Medium;
                    partitionSettings.RSet.M = RemeshSettings.Mode.Custom;
                    partitionSettings.RSet.AutoEdgeConstraints = false;
                    partitionSettings.RSet.AutoResolution = false;
                    partitionSettings.RSet.DepthOfNeighbour = 1;
                    partitionSettings.RSet.RelativeResolution = PRECLEAN_RELATIVE_RESOLUTION_OF_DIAGONAL;
                    partitionSettings.RSet.SetMinMaxH(toCleanMesh.Vertices, 1.414);
                    partitionSettings.RSet.FullRemesh = true;
                    partitionSettings.RSet.LengthType = Metric.LengthType.Min;
                    partitionSettings.RSet.PatchAngleTol = 1.0;
                    partitionSettings.RSet.RemeshDegenerate = false;
                    partitionSettings.RSet.RemeshPathological = true;
                    partitionSettings.RSet.Retry = false;
                    partitionSettings.RSet.Run = true;
                    partitionSettings.RSet.StrictEdgeConstraints = false;
                }

                // Progress callback built from bw and handed to the CM2 clean-up.
                Misc.UpdateProgressCallBack updateSomething = GeomProcArgs.ProgressUpdateCallBack(bw);
                // On failure foundMesh stays null. idx2Colr is null, so no input colours are
                // carried into the clean-up.
                if (CM2Util.Repair.CleanUp(badTriangles, out outIndexTriangles, badVertices, out outPoints, idx2Colr, out colr2Idx, partitionSettings, updateSomething))
                {
                    foundMesh = new Mesh(outPoints.Count, outIndexTriangles.Count, devDept.Eyeshot.Entities.Mesh.natureType.Smooth);
                    // Adds the offset back so the result sits where the input mesh did.
                    foundMesh.Vertices = outPoints.Select(v => v + offsetForCM2).ToArray();
                    foundMesh.Triangles = outIndexTriangles.ToArray();
                    foundMesh.Regen(0);
                }
            }
            else
            {
                if (bw != null)
                {
                    if (bw.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    bw.ReportProgress(0, "Re-triangulating geometry");
                }
                // Non-merging path: a standalone Remesh whose settings match the remesh part of
                // the merging path. It is sized by the diameter when valid and otherwise from the
                // vertices.
                var badTriangles = toCleanMesh.Triangles.ToList();
                List<Point3D> badVertices = toCleanMesh.Vertices.ToList();
                Point3D offsetForCM2 = CM2Util.Misc.GetBoundingBoxCentre(badVertices);
                if (offsetForCM2 != null)
                {
                    badVertices = badVertices.Select(pt => pt - offsetForCM2).ToList();
                }
                List<IndexTriangle> outIndexTriangles;
                List<Point3D> outPoints;
                KeyedHashset<int, int> idx2Colr = null;

                var remeshSettings = new RemeshSettings();
                if (ApproximateExcavationDiameter.getIsValidDiameter(diameter))
                {
                    remeshSettings.FP = RemeshSettings.FeaturePreservation.Medium;
                    remeshSettings.M = RemeshSettings.Mode.Custom;
                    remeshSettings.AutoEdgeConstraints = false;
                    remeshSettings.AutoResolution = false;
                    remeshSettings.DepthOfNeighbour = 1;
                    remeshSettings.MinH = PRECLEAN_RELATIVE_EDGE_LENGTH_MIN_OF_DIAMETER * diameter;
                    remeshSettings.MaxH = PRECLEAN_RELATIVE_EDGE_LENGTH_MAX_OF_DIAMETER * diameter;
                    remeshSettings.FullRemesh = true;
                    remeshSettings.LengthType = Metric.LengthType.Min;
                    remeshSettings.PatchAngleTol = 1.0;
                    remeshSettings.RemeshDegenerate = false;
                    remeshSettings.RemeshPathological = true;
                    remeshSettings.Retry = false;
                    remeshSettings.Run = true;
                    remeshSettings.StrictEdgeConstraints = false;
                }
                else
                {
                    remeshSettings.FP = RemeshSettings.FeaturePreservation.Medium;
                    remeshSettings.M = RemeshSettings.Mode.Custom;
                    remeshSettings.AutoEdgeConstraints = false;
                    remeshSettings.AutoResolution = false;
                    remeshSettings.DepthOfNeighbour = 1;
                    remeshSettings.RelativeResolution = PRECLEAN_RELATIVE_RESOLUTION_OF_DIAGONAL;
                    remeshSettings.SetMinMaxH(toCleanMesh.Vertices, 1.414);
                    remeshSettings.FullRemesh = true;
                    remeshSettings.LengthType = Metric.LengthType.Min;
                    remeshSettings.PatchAngleTol = 1.0;
                    remeshSettings.RemeshDegenerate = false;
                    remeshSettings.RemeshPathological = true;
                    remeshSettings.Retry = false;
                    remeshSettings.Run = true;
                    remeshSettings.StrictEdgeConstraints = false;
                }
                if (bw != null && bw.CancellationPending)
                {
                    throw new TaskCanceledException();
                }

                Messenger messenger = null;
                
                // Uses the shifted vertices, and the output points are shifted back in the same
                // way as in the merging path.
                var remesher = new Remesh(badTriangles, badVertices, remeshSettings) { Idx2Colr = idx2Colr };

                // Runs with a null messenger; on failure foundMesh stays null.
                bool remeshed = remesher.Run(messenger);
                if (bw != null && bw.CancellationPending)
                {
                    throw new TaskCanceledException();
                }
                if (remeshed)
                {
                    var outIndexTrianglesIter = remesher.OMTs?.ToList();
                    var outPointsIter = remesher.OPts?.ToList();

                    KeyedHashset<int, int> colr2IdxIter = remesher.Colr2Idx;
                    int connectivityIter = remesher.ECode;
                    int windingCodeIter = remesher.WCode;

                    KeyedHashset<int, int> idx2ColrIter = null;
                    if (bw != null && bw.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }

                    // BasicCleanUp post-processes the remesh output with the same three true flags
                    // used at the end of repair, and its colour-map output goes into idx2Colr. The
                    // mesh is built and shifted back only when this call succeeds.
                    if (CM2Util.Repair.BasicCleanUp(outIndexTrianglesIter, out outIndexTriangles, outPointsIter, out outPoints, idx2ColrIter, out idx2Colr, null, true, true, true))
                    {
                        foundMesh = new Mesh(outPoints.Count, outIndexTriangles.Count, devDept.Eyeshot.Entities.Mesh.natureType.Smooth);
                        foundMesh.Vertices = outPoints.Select(v => v + offsetForCM2).ToArray();
                        foundMesh.Triangles = outIndexTriangles.ToArray();
                        foundMesh.Regen(0);
                    }
                }
            }
            // A null result makes the caller retry without merging for an excavation, or keep
            // FixedEntity unchanged otherwise.
            return foundMesh;
        }
    }
}
