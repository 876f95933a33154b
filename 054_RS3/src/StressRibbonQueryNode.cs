/*
 * Traces stress ribbons through a tetrahedral finite-element mesh by supplying the stress-specific
 * callbacks of the LORRAVIA base query node: units, required solid result types, stresses,
 * materials, step sizes and domain tests. The integration loop itself sits in the base class. This
 * subclass keeps one piece of shared state, ElementID, the 1-based element the current point is
 * taken to lie in. SetElementID seeds it from a sample, getStresses and isInsideDomain move it as
 * the point advances, and initialCheckPassed and resetConditions save and restore it. checkPassed
 * returns false for a line whose points keep turning back near one spot.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using static LORRAVIA.FlowLineQueryNode;

namespace RS3
{
    public class StressRibbonQueryNode : LORRAVIA.StressRibbonQueryNode
    {
        #region Constructors
        /// <summary>
        /// Same as the full constructor, with no label.
        /// </summary>
        public StressRibbonQueryNode(string uid, string name, List<Point3D> vertices, LORRAVIA.PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, LORRAVIA.FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, RS3ModelGraph graph, bool initializeLater)
            : this(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, null, graph, initializeLater)
        {
        }
        /// <summary>
        /// Passes everything to the base constructor, adding a fixed 0 for the base's extra integer
        /// argument. The graph must be an RS3ModelGraph because RS3Graph casts GeomGraph to that
        /// type.
        /// </summary>
        public StressRibbonQueryNode(string uid, string name, List<Point3D> vertices, LORRAVIA.PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, LORRAVIA.FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LORRAVIA.LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, graph, 0, initializeLater)
        {
        }

        #endregion

        public override string getUnitsName()
        {
            // Reports the project's stress unit in its short label form.
            return RS3Graph.RS3Proj.Units.stress(LORRAVIA.Units.LabelLength.SHORT);
        }

        /// <summary>
        /// Registers the same six solid result type IDs that getStresses passes to the
        /// interpolator; keep the two lists in step when changing either.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<UInt64> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add(12ul);
            requiredSolidDataTypes.Add(15ul);
            requiredSolidDataTypes.Add(17ul);
            requiredSolidDataTypes.Add(16ul);
            requiredSolidDataTypes.Add(14ul);
            requiredSolidDataTypes.Add(13ul);
            return;
        }
        public RS3ModelGraph RS3Graph
        {
            // The explicit cast throws InvalidCastException if GeomGraph is some other graph type.
            get { return (RS3ModelGraph)this.GeomGraph; }
        }
        /// <summary>
        /// Looks up the element's material at the context's stage, and callers treat a null result
        /// as an element with no material there. The context must be an RS3LocalEvaluationContext
        /// or the cast throws.
        /// </summary>
        protected override LORRAVIA.PropertyData getMaterialAtElement(int elementID, object evaluationContext)
        {
            LORRAVIA.PropertyData materialProps = null;
            RS3LocalEvaluationContext simEvalCtxt = (RS3LocalEvaluationContext)evaluationContext;
            RS3Graph.RS3Proj.CachedResults.getElementMaterialAtStage(simEvalCtxt.StageAndSRF.Stage, elementID, out materialProps);
            return materialProps;
        }
        protected override IReadOnlyList<int> getElementIDNeighbourIDs(int elementID)
        {
            // The mesher indexes elements from 0 while this node uses 1-based element IDs, so the
            // ID is lowered by one for the query and each neighbour is raised by one: for element
            // 8, index 7 is queried and a returned index 3 becomes 4.
            var feMesh = ((RS3ModelGraph)GeomGraph).FEMeshNode.Msh as LORRAVIA.IMesher3D;
            return feMesh.GetElementsConnectedToElement(elementID-1).Select(e=>{return e+1;}).ToList<int>();
        }

        /// <summary>
        /// Clears the rebound state used by checkPassed and saves the starting element for
        /// resetConditions. It rejects a bounding volume whose diagonal is shorter than
        /// NumericConstants.UTILITYEPSILONCLONE.
        /// </summary>
        protected override bool initialCheckPassed()
        {
            num_rebound = 0;
            first_rebound_pt = null;
            InitialElementID = ElementID;
            if (BoundingVolume.BoxMin.DistanceTo(BoundingVolume.BoxMax) < NumericConstants.UTILITYEPSILONCLONE)
                return false;
            return true;
        }
        /// <summary>
        /// For any n above 0 the element walk restarts at the element saved by initialCheckPassed;
        /// at n of 0, ElementID is left as it is.
        /// </summary>
        protected override void resetConditions(int n)
        {
            if (n > 0)
            {
                ElementID = InitialElementID;
            }
        }
        /// <summary>
        /// A line with fewer than three points always passes. Otherwise the last two steps are
        /// compared, and a negative dot product means the line has turned back on itself. The first
        /// reversal records the point at currentSampleIndex. Each later reversal within 0.1 of it
        /// (squared distance under 0.01) adds one. The line fails once the count reaches 10, which
        /// is the recorded reversal plus nine nearby ones.
        /// </summary>
        protected override bool checkPassed(List<Tuple<Point3D, DerivativeAtPoint>> currentFlowline, int currentSampleIndex, Point3D firstPoint, Point3D secondPoint)
        {
            int flowLineCount = currentFlowline.Count;

            if (flowLineCount > 2)
            {
                int j = currentFlowline.Count - 1;
                int i = currentFlowline.Count - 2;
                int h = currentFlowline.Count - 3;
                // _v runs from the second-last point to the last, and _v1 from the third-last to
                // the second-last.
                Vector3D _v = new Vector3D(currentFlowline[i].Item1, currentFlowline[j].Item1);
                Vector3D _v1 = new Vector3D(currentFlowline[h].Item1, currentFlowline[i].Item1);
                double dot = Vector3D.Dot(_v1, _v);
                if (dot < 0)
                {
                    if (num_rebound == 0)
                    {
                        first_rebound_pt = currentFlowline[currentSampleIndex].Item1;
                        num_rebound++; return true;
                    }

                    if (Point3D.DistanceSquared(currentFlowline[currentSampleIndex].Item1, first_rebound_pt) < 0.1 * 0.1)
                    {
                        num_rebound++;
                        if (num_rebound >= 10)
                        {
                            return false;
                        }

                    }
                    else
                    {
                        // A reversal away from the recorded point zeroes the count, so the next
                        // reversal records a new point and counting starts over.
                        num_rebound = 0;
                    }
                }
            }
            return true;
        }

        protected override double getStepSize()
        {
            return getStepSizeToUse();
        }


        /// <summary>
        /// Allows 100 steps per step length along the bounding-box diagonal: a diagonal of 50 with
        /// step 0.5 gives 100 × 100 = 10000 iterations. The cast to int drops any fraction.
        /// </summary>
        protected override int getMaxIterations(double step)
        {
            double dist = BoundingVolume.BoxMin.DistanceTo(BoundingVolume.BoxMax);
            return (int)(100 * (dist / step));
        }

        /// <summary>
        /// Interpolates the six stress components at the location from the cached solid results for
        /// the context's stage and SRF. eid is passed by reference through all six calls, so any
        /// element the interpolator moves to carries into the next call, and the last one becomes
        /// ElementID. Returns null when there are no results for that stage and SRF, or when sxx
        /// has magnitude double.MaxValue; only sxx is tested.
        /// </summary>
        protected override Tuple<double, double, double, double, double, double> getStresses(Point3D location, object evaluationContext)
        {
            Tuple<double, double, double, double, double, double> stresses = null;
            RS3LocalEvaluationContext simEvalCtxt = (RS3LocalEvaluationContext)evaluationContext;
            int eid = ElementID;
            RS3Project proj = RS3Graph.RS3Proj;
            IMesh3D mesh = proj.GetFEMesh;
            ResultsForStage results = proj.CachedResults.getResultsForStageAndSRF(false, null, simEvalCtxt.StageAndSRF.Stage, simEvalCtxt.StageAndSRF.SRF, null);
            if (results != null)
            {
                ResultsSolidsForStage solidResults = results.Solids;
                double sxx = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 12ul, location, ref eid);
                double syy = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 15ul, location, ref eid);
                double szz = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 17ul, location, ref eid);
                double sxy = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 16ul, location, ref eid);
                double szx = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 14ul, location, ref eid);
                double syz = Interpolator.getSolidValAtLocation(mesh, solidResults, null, 13ul, location, ref eid);
                ElementID = eid;
                if (Math.Abs(sxx) != double.MaxValue)
                    stresses = new Tuple<double, double, double, double, double, double>(sxx, syy, szz, sxy, szx, syz);
            }
            return stresses;
        }

        /// <summary>
        /// The trial step is a hundredth of the step, for example 0.02 for a step of 2. updateHtry
        /// returns it unchanged, so it keeps that size.
        /// </summary>
        protected override double getHtry(double step)
        {
            double sfactor = 100;
            return step / sfactor;
        }


        protected override double updateHtry(double htry, double step)
        {
            return htry;
        }

        /// <summary>
        /// Decides whether the location is still in the domain and moves ElementID to the element
        /// that holds it, trying the current element first and then its neighbours.
        /// </summary>
        protected override bool isInsideDomain(Point3D location, LORRAVIA.IGraphableEvaluationContext evaluationContext)
        {

            // A negative ElementID, such as the -1 set below or by SetElementID, ends the test at
            // once.
            if (ElementID < 0)
                return false;

            

            // Element arrays are 0-based, hence ElementID - 1.
            Mesh eltMesh = LORRAVIA.Geometer.getTetElementAsMeshEntity(FEMesh.Nodes, FEMesh.Elements, ElementID - 1);
            int eleID = ElementID;
            int properEleID = -1;

            // An interior point counts only if the element has material at this stage. A point on
            // the boundary is accepted without the material check.
            LORRAVIA.GeometricContainment eltContainment = LORRAVIA.Geometer.InsideMesh(location, eltMesh, -1);
            if (eltContainment == GeometricContainment.INTERIOR)
            {
                PropertyData materialAtLoc = getMaterialAtElement(eleID, evaluationContext);
                if ( materialAtLoc != null)
                {
                    properEleID = eleID;
                }
                
            }
            else if (eltContainment == GeometricContainment.BOUNDARY)
            {
                properEleID = eleID;
                
            }

           

            // When the current element does not qualify, its neighbours are tried in order under
            // the same rules, and the first match wins.
            if (properEleID == -1)
            {
                // Check if the location could be inside a neighbouring element
                IReadOnlyList<int> neigbourElementIDs = getElementIDNeighbourIDs(eleID);
                for (int i = 0; i < neigbourElementIDs.Count; ++i)
                {
                    Mesh neighbourEltMesh = LORRAVIA.Geometer.getTetElementAsMeshEntity(FEMesh.Nodes, FEMesh.Elements, neigbourElementIDs[i] - 1);
                    LORRAVIA.GeometricContainment containment = LORRAVIA.Geometer.InsideMesh(location, neighbourEltMesh, -1);
                    if (containment == GeometricContainment.INTERIOR)
                    {
                        if (getMaterialAtElement(neigbourElementIDs[i], evaluationContext) != null)
                        {
                            properEleID = neigbourElementIDs[i];
                            break;
                        }
                        continue;
                    }
                    else if (containment == GeometricContainment.BOUNDARY)
                    {
                        properEleID = neigbourElementIDs[i];
                        break;
                    }
                    continue;
                }
            }

            // If the point was inside the current element but neither it nor any neighbour
            // qualified, the current element is kept even though it has no material.
            if (eltContainment == GeometricContainment.INTERIOR && properEleID == -1)
                properEleID = eleID;


            // ElementID may become -1 here. The next call then returns false at its first test,
            // even when this call returns true.
            ElementID = properEleID;
            bool retVal = true;
            // With no element found, the point still counts as inside when it lies within the
            // bounding volume.
            if (properEleID == -1)
            {
                retVal = false;
                if (BoundingVolume.IsPointInside(location))
                    retVal = true;
            }

            return retVal;
        }

        #region MemberVariables
        public int ElementID { get; protected set; }
        public int InitialElementID { get; protected set; }
        protected int num_rebound;
        protected Point3D first_rebound_pt;
        #endregion

        /// <summary>
        /// Seeds ElementID from the candidate elements stored with sample si. It takes the first
        /// index that is not -1 and has material in the context; if none qualifies it sets -1,
        /// which makes isInsideDomain fail at once.
        /// </summary>
        public override void SetElementID(int si, LORRAVIA.IGraphableEvaluationContext ctxt)
        {
            int eleID = -1;
            for( int ei=0; ei < SampleLocations[si].Item2.Count; ei++  )
            {
                int eltIndex = SampleLocations[si].Item2[ei];
                if (eltIndex != -1 && getMaterialAtElement(eltIndex, ctxt) != null)
                {
                    eleID = eltIndex;
                    break;
                }

            }

            ElementID = eleID;
        }
    }
}
