/*
 * A barrier geometry node that also reports rock path results. Both constructors set the barrier
 * role and save label and apply the given property data to all stages. The first constructor also
 * links a parent operation node when one is given. The two IntersectResult methods look up this
 * node's UID in a path's barrier-impact map. They report whether the path hit the barrier, at
 * which path points, and whether the rock came to rest against it.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using RF3Engine;


namespace Rocfall3
{
    public class BarrierNode : PrimitiveGeomNode, Results.IResultCollector
    {
        /// <summary>
        /// The label the node is saved under (the node reader's case for it).
        /// </summary>
        public const string FILELABEL = "BarrierNode";

        #region Constructors
        public BarrierNode(string uid, string name, Entity meshEntity, BarrierData propData, BarrierParameters parameters, OperationNode opNode, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, meshEntity, null, graph, true, initializeLater, parameters)
        {
            if (opNode != null)
            {
                // A parent slot and link are added only when an operation node is supplied. The
                // second constructor does neither.
                growParents(1);
                ParentOperation = opNode;
            }

            Role = Rocfall3ModelGraph.BARRIER_ROLE;

            FileLabel = FILELABEL;

            ApplyPropertyForAllStages(propData);
        }

        public BarrierNode(string uid, string name, Entity meshEntity, BarrierData propData, BarrierParameters parameters, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, meshEntity, null, graph, true, initializeLater, parameters)
        {
            Role = Rocfall3ModelGraph.BARRIER_ROLE;

            FileLabel = FILELABEL;

            ApplyPropertyForAllStages(propData);
        }

        #endregion
        #region - BarrierParameters / BarrierProperty / Parameter Accessors
        public BarrierParameters barrierParameters { get => GeometryPrimitiveParameters as BarrierParameters; }
        public void ApplyNewParameters(BarrierParameters newParams) { barrierParameters?.copy_settings(newParams); }
        /// <summary>
        /// This uses only the first entry of AppliedProperties. It is null when that collection is
        /// empty or the entry is not BarrierData.
        /// </summary>
        public BarrierData BarrierProperty { get => AppliedProperties.FirstOrDefault().Value as BarrierData; }

        #endregion

        #region - Results / Intersect Result
        string Results.IResultCollector.UUID { get => base.UID; }
        public string CollectorName { get => base.Name; }

        /// <summary>
        /// Calculates if this barrier got impacted during the simulation
        /// </summary>
        /// <param name="path"></param>
        public bool IntersectResult(InterpolatedRockPath path, out IList<int> intersectionIndicies)
        {
            bool intersect = false;
            intersectionIndicies = null;
            // If any link in this chain is null, the method returns false and leaves the indices
            // null.
            if (path?.PathResult?.path?.barrier_id_str_to_events_map != null)
            {
                List<RF3Engine.BarrierImpactDataWrapper<devDept.Geometry.Point3D, devDept.Geometry.Vector3D, devDept.Geometry.IndexTriangle, devDept.Geometry.Quaternion, Results.ResultsMatrix>> events = null;
                // The result is true whenever the map holds this UID. If the stored list is null,
                // the method returns true while the indices stay null.
                intersect = path.PathResult.path.barrier_id_str_to_events_map.TryGetValue(UID, out events);
                if (events != null)
                {
                    intersectionIndicies = new List<int>();
                    for (int i = 0; i < events.Count; i++)
                    {
                        // One index is added per event, in event order, each taken from the
                        // event's path_point_index.
                        intersectionIndicies.Add((int)events[i].path_point_index);
                    }
                }
            }

            return intersect;
        }

        public bool IntersectResultIsRetained(InterpolatedRockPath path, out bool isRetained)
        {
            bool intersect = false;
            isRetained = false;
            if (path?.PathResult?.path?.barrier_id_str_to_events_map != null)
            {
                List<RF3Engine.BarrierImpactDataWrapper<devDept.Geometry.Point3D, devDept.Geometry.Vector3D, devDept.Geometry.IndexTriangle, devDept.Geometry.Quaternion, Results.ResultsMatrix>> events = null;
                intersect = path.PathResult.path.barrier_id_str_to_events_map.TryGetValue(UID, out events);
                if (events != null)
                {
                    var intersectionIndicies = new List<int>();
                    for (int i = 0; i < events.Count; i++)
                    {
                        int indx = (int)events[i].path_point_index;
                        /// retain status got hit by a bug where it used to add 1 to the path. so now, with old paths, the indicies are -1 too high.
                        /// we just capture this here...
                        if (path.AnalysisType == Rocfall3ProjectSettings.RockfallAnalysisType.RIGID_BODY)
                            indx--;
                        // The rock counts as retained when the event sits on the second-to-last
                        // point, that point is a BARRIER event, and the final point is END. For
                        // example, with 10 points the event index must be 8, point 8 must be
                        // BARRIER and point 9 END. isRetained is overwritten on every pass, so the
                        // last event in the list decides it.
                        if ((indx == path.PathPoints.Count - 2) && (path.PathPoints[indx].eventType == PathTracingStateWrapper.BARRIER) && path.PathPoints[indx + 1].eventType == PathTracingStateWrapper.END)
                        {
                            isRetained = true;
                        }
                        else isRetained = false;

                    }
                }
            }

            // The hit flag is returned separately from the retained flag, so a path can hit the
            // barrier without being retained.
            return intersect;
        }
        #endregion
    }
}
