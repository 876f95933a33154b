using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Serialization;

using LORRAVIA;
using System.Xml.Linq;

namespace RS3
{
    /// <summary>
    /// Traces a flow line through the tetrahedral mesh by following the interpolated fluid
    /// velocity. ElementID tracks the tetrahedron currently holding the trace point, and the trace
    /// stops once the line keeps rebounding in one spot.
    /// </summary>
    public class FluidFlowQueryNode : FlowLineQueryNode
    {        
        /// <summary>
        /// Counts direction reversals seen near first_rebound_pt. It is reset in initialCheckPassed
        /// and again whenever a reversal happens away from that point.
        /// </summary>
        protected int num_rebound;
        protected Point3D first_rebound_pt;

        /// <summary>
        /// This overload passes a null label to the main constructor.
        /// </summary>
        public FluidFlowQueryNode(string uid, string name,
            List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, FlowLineQueryNode.IntegrationMethod integrationMethod,
            bool useCustomStepSize, double customStepSize,
            RS3ModelGraph graph, bool initializeLater)
            : this(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod,
                   useCustomStepSize, customStepSize, null, graph, initializeLater)
        {
            FileLabel = "FluidFlowQueryNode";
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="uid">Unique ID for this Node.</param>
        /// <param name="name">Name for this node</param>
        /// <param name="vertices">Vertices for this flowline query definition</param>
        /// <param name="sampleGenerationLocation">Where to generate the Sample Locations from</param>
        /// <param name="numSamples">The number of samples to create along the line if numSamples > 1</param>
        /// <param name="integrationMethod">Integration method to use</param>
        /// <param name="useCustomStepSize">True to use a custom step size</param>
        /// <param name="customStepSize">Custom Step size to use if useCustomStepSize is true</param>
        /// <param name="label">Label Model for the final flowline plot</param>
        /// <param name="graph">RS3 Model Graph that this node belongs to</param>
        /// <param name="initializeLater">True if sample locations should not be initialized right away, False otherwise</param>
        public FluidFlowQueryNode(string uid, string name,
            List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, FlowLineQueryNode.IntegrationMethod integrationMethod,
            bool useCustomStepSize, double customStepSize,
            LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod,
                    useCustomStepSize, customStepSize, label, graph, 0, initializeLater)
        {
            FileLabel = "FluidFlowQueryNode";
        }

        public RS3ModelGraph RS3Graph
        {
            get
            {
                return GeomGraph as RS3ModelGraph;
            }
        }

        /// <summary>
        /// Flow lines are reported in flux units, using the long label form.
        /// </summary>
        public override string getUnitsName()
        {
            return RS3Graph.RS3Proj.Units.flux(Units.LabelLength.LONG);
        }

        /// <summary>
        /// Get the list of required Solid Data Types to generate this Operation
        /// </summary>
        /// <param name="requiredSolidDataTypes">List of required Solid Data Types to populate</param>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            // Only the velocity magnitude is requested, although getDerivativeAtPoint also reads
            // the X, Y and Z velocity components.
            requiredSolidDataTypes.Add((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL);
        }

        protected override int getNumDirectionsToStartIn()
        {
             // Flow lines are traced in one direction only, along the velocity.
             return 1;
        }

        /// <summary>
        /// Yields null when the element has no material at the evaluation stage. Callers treat such
        /// elements as outside the flow domain.
        /// </summary>
        protected override PropertyData getMaterialAtElement(int elementID, object evaluationContext)
        {
            PropertyData material = null;
            RS3LocalEvaluationContext context = (RS3LocalEvaluationContext)evaluationContext;
            RS3Graph.RS3Proj.CachedResults.getElementMaterialAtStage(context.StageAndSRF.Stage, elementID, out material);
            return material;
        }

        /// <summary>
        /// Gets neighbouring element IDs
        /// </summary>
        /// <param name="elementID">Element ID</param>
        /// <returns>Neighbouring element IDs</returns>
        protected override IReadOnlyList<int> getElementIDNeighbourIDs(int elementID)
        {
            // The mesh indexes elements from zero, but ElementID counts from one. The call
            // subtracts one and the result adds one back to each neighbour.
            return (RS3Graph.FEMeshNode.Msh).GetElementsConnectedToElement(elementID - 1).Select(e => e + 1).ToList();
        }

        protected override bool initialCheckPassed()
        {
            // Rebound tracking and the start element are reset so a new trace carries no state
            // over from the last one.
            num_rebound = 0;
            first_rebound_pt = null;
            InitialElementID = ElementID;

            // A bounding volume whose min and max corners coincide is degenerate, so the trace is
            // refused. The distance is cast to float before it is compared with double epsilon.
            if ((float)(Math.Abs(((Entity)BoundingVolume).BoxMin.DistanceTo(((Entity)BoundingVolume).BoxMax) - 0)) < 2.220446049250313e-16)
            {
                return false;
            }
            return true;
        }

        protected override void resetConditions(int n)
        {
            // The first attempt, with n equal to zero, keeps the current element. Each retry goes
            // back to the element the trace started in.
            if (n > 0)
            {
                //if we need to retry, set the element ids to be the initial one
                ElementID = InitialElementID;
                //set back the initial tetra element id to the start at reset
            }
        }

        /// <summary>
        /// Runs specific check for the flowlines, which ends when the checks are not passed.
        /// </summary>
        /// <param name="currentFlowline">Current flowline as a list of points and derivatives</param>
        /// <param name="currentSampleIndex">Index of the iteration along the flowline</param>
        /// <returns>Returns true if all checks or successful and the iteration continues, false otherwise.</returns>
        protected override bool checkPassed(List<Tuple<Point3D, FlowLineQueryNode.DerivativeAtPoint>> currentFlowline,
            int currentSampleIndex, Point3D a, Point3D __)
        {
            int pointCount = currentFlowline.Count;
            // Two consecutive segments need at least three points.
            if (2 < pointCount)
            {
                int index = currentFlowline.Count - 1;
                int index1 = currentFlowline.Count - 2;
                int index2 = currentFlowline.Count - 3;
                Vector3D lastSegment = new Vector3D(currentFlowline[index1].Item1, currentFlowline[index].Item1);
                Vector3D previousSegment = new Vector3D(currentFlowline[index2].Item1, currentFlowline[index1].Item1);
                // A negative dot product means the new segment turns back by more than 90 degrees
                // from the previous one.
                if (Vector3D.Dot(previousSegment, lastSegment) < 0.0)
                {
                    if (num_rebound == 0)
                    {
                        // The index used is the sample index and not the last point of the line.
                        // It is assumed to refer to the current end of the line.
                        first_rebound_pt = currentFlowline[currentSampleIndex].Item1;
                        num_rebound++;
                    }
                    else
                    {
                        double dist = Point3D.DistanceSquared(currentFlowline[currentSampleIndex].Item1, first_rebound_pt);
                        // The squared distance is compared with 0.1 squared, which is a radius of
                        // 0.1 model units around the first rebound.
                        if (dist < 0.1 * 0.1)
                        {
                            num_rebound++;
                            // Ten rebounds within that radius count as oscillation in place, and
                            // the trace ends.
                            if (10 <= num_rebound)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A rebound away from the first rebound point resets the count, but
                            // first_rebound_pt itself stays unchanged.
                            num_rebound = 0;
                        }
                    }
                }
            }
            return true;
        }

        protected override double getStepSize()
        {
            return getStepSizeToUse();
        }

        protected override int getMaxIterations(double step)
        {
            double boxDiag = ((Entity)BoundingVolume).BoxMin.DistanceTo(((Entity)BoundingVolume).BoxMax);
            // Allows up to 100 bounding-box diagonals of travel. For example, a diagonal of 50
            // with a step of 0.5 gives 10000 iterations.
            int maxIter = (int)(100 * (boxDiag / step));
            return maxIter;
        }

        protected override double getHtry(double step)
        {
             // The first trial step is one hundredth of the step. updateHtry never changes it.
             double fraction = 100;
            return step/fraction;
        }

        protected override double updateHtry(double htry, double step)
        {
            return htry;
        }

        /// <summary>
        /// Checks if the given point is in the current FE tet element or moves to a new
        /// tet to check if inside
        /// </summary>
        /// <param name="location">Location to check</param>
        protected override bool isInsideDomain(Point3D location, LORRAVIA.IGraphableEvaluationContext evaluationContext)
        {
            // A negative ID means no element with material was found, for example by SetElementID.
            if (ElementID < 0)
                return false;

            Mesh curElem = Geometer.getTetElementAsMeshEntity(FEMesh.Nodes, FEMesh.Elements, ElementID - 1);
            int newID = ElementID;
            int correctID = -1;
            GeometricContainment containment = Geometer.InsideMesh(location, curElem);

            // A point strictly inside needs material to count. A point on a face or vertex is
            // accepted without a material check.
            if (containment == GeometricContainment.INTERIOR && getMaterialAtElement(newID, evaluationContext) != null)
            {
                correctID = newID;
            }
            else if (containment == GeometricContainment.BOUNDARY)
            {
                correctID = newID;
            }

            if (correctID == -1)
            {
                // Only the immediate neighbours of the current element are searched. A point more
                // than one element away is not located.
                var neighboursIDs = getElementIDNeighbourIDs(newID);
                for (int n = 0; n < neighboursIDs.Count; n++)
                {
                    Mesh neighbourElem = Geometer.getTetElementAsMeshEntity(FEMesh.Nodes, FEMesh.Elements, neighboursIDs[n] - 1);
                    GeometricContainment neighbourContainment = Geometer.InsideMesh(location, neighbourElem);
                    if (neighbourContainment == GeometricContainment.INTERIOR)
                    {
                        if (getMaterialAtElement(neighboursIDs[n], evaluationContext) != null)
                        {                            
                            correctID = neighboursIDs[n];
                            break;
                        }
                    }
                    else if (neighbourContainment == GeometricContainment.BOUNDARY)
                    {                        
                        correctID = neighboursIDs[n];                       
                        break;
                    }
                }
            }

            // If no neighbour fits, a point inside the current element stays there even when that
            // element has no material.
            if (containment == GeometricContainment.INTERIOR && correctID == -1) //go back to original
            {
                correctID = newID;
            }
            ElementID = correctID;
            
            bool insideDomain = true;
            
            // A point outside every candidate element still counts as inside while it lies within
            // the bounding volume, and ElementID stays at -1.
            if (correctID == -1)
            {
                insideDomain = false;   
                if(BoundingVolume.IsPointInside(location))
                {
                    insideDomain = true;
                }               
            }            

            return insideDomain;
        }

        /// <summary>
        /// Stores the ID of the tetra element currently checking for flow path
        /// </summary>
        public int ElementID { get; protected set; }

        /// <summary>
        /// Stores the ID of the initial tetra element checking for flow path
        /// </summary>
        public int InitialElementID { get; protected set; }

        public override void SetElementID(int si, IGraphableEvaluationContext ctxt)
        {
            int eID = -1;
            // Takes the first candidate element for the sample that is valid and has material. If
            // none qualifies, ElementID becomes -1.
            for (int n = 0; n < this.SampleLocations[si].Item2.Count; n++)
            {
                int sampleeID = SampleLocations[si].Item2[n];
                if (sampleeID != -1 && getMaterialAtElement(sampleeID, ctxt) != null)
                {
                    eID = sampleeID;
                    break;
                }
            }
            ElementID = eID;
        }
                
        protected override Vector3D getDerivativeVector(DerivativeAtPoint deriv, Vector3D temp_deriv)
        {
            // temp_deriv is not used, and a fresh vector is returned so the stored derivative is
            // never aliased.
            return new Vector3D(deriv.Derivative.X, deriv.Derivative.Y, deriv.Derivative.Z);
        }

        /// <summary>
        /// Structure derivative at a point in 3D (X, Y and Z) with the requested variable solid results value
        /// </summary>
        public class FluidFlowDerivativeAtPoint : DerivativeAtPoint
        {
            public override Vector3D Derivative { get; set; }
            public double magnitude { get; set; }
            
            /// <summary>
            /// Negates the components of the Derivative vector in place. magnitude is left
            /// unchanged.
            /// </summary>
            public override void flip()
            {
                Derivative.X = -Derivative.X;
                Derivative.Y = -Derivative.Y;
                Derivative.Z = -Derivative.Z;
            }


        }

        /// <summary>
        /// Gets the FluidFlowDerivative at the requested location
        /// </summary>
        /// <param name="location">A point in 3D to get the derivative at</param>
        /// <returns>FluidFlow derivative at the requested points and variable solid data reuslts value</returns>
        protected override DerivativeAtPoint getDerivativeAtPoint(Point3D location, object evaluationContext)
        {            
            FluidFlowDerivativeAtPoint derivative = null;
            // The interpolator may update eID to the element it actually used, and that value is
            // written back to ElementID.
            int eID = ElementID;
            RS3LocalEvaluationContext context = ((RS3LocalEvaluationContext)evaluationContext);
            RS3Project project = RS3Graph.RS3Proj;
            IMesh3D mesh = project.RS3ModelGraph.FEMeshNode.Msh;
            var results = project.CachedResults.getResultsForStageAndSRF(
                false, null, context.StageAndSRF.Stage, context.StageAndSRF.SRF);
            // With no results for this stage and SRF, null is returned and the trace gets no
            // derivative.
            if (results != null)
            {
                var reses = results.Solids;

                double derivX = (double)Interpolator.getSolidValAtLocation(mesh, reses, null, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_FLUX, location, ref eID);
                double derivY = (double)Interpolator.getSolidValAtLocation(mesh, reses, null, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX, location, ref eID);
                double derivZ = (double)Interpolator.getSolidValAtLocation(mesh, reses, null, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX, location, ref eID);

                double magnitude = (double)Interpolator.getSolidValAtLocation(mesh, reses, null, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL, location, ref eID);

                ElementID = eID;

                // double.MaxValue in X is treated as the interpolator's marker for no value, so no
                // derivative is made. Y and Z are not checked.
                if (Math.Abs(derivX) != double.MaxValue)
                {
                    derivative = new FluidFlowDerivativeAtPoint();
                    derivative.Derivative = new Vector3D(derivX, derivY, derivZ);
                    derivative.magnitude = magnitude;
                }
            }

            return derivative;
        }

    }
}
