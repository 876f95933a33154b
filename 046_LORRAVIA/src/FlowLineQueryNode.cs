using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// An abstract class that is created from PolylineQueryNode to store
    /// the information required to draw flow lines.
    /// </summary>
    public abstract class FlowLineQueryNode : PolylineQueryNode
    {
       /// <summary>
        /// An enum of flow integration methods accepted by the flow line querynode framework.
        /// </summary>
        public enum IntegrationMethod
        {
            /// <summary>
            /// The Runge-Kutta method for integrating ODEs with adaptive step size. Implemented
            /// according to Numerical Recipes prescription.
            /// </summary>
            [DescriptionWithFileLabel("Runge Kutta Adaptive", "RUNGE_KUTTA_ADAPTIVE")]
            RUNGE_KUTTA_ADAPTIVE,
            /// <summary>
            /// The Runge-Kutta method for integrating ODEs with constant step size. Implemented
            /// according to Numerical Recipes prescription.
            /// </summary>
            [DescriptionWithFileLabel("Runge Kutta Constant", "RUNGE_KUTTA_CONSTANT")]
            RUNGE_KUTTA_CONSTANT,
            /// <summary>
            /// Forward euler method for integrating ODEs with constant step size. Implemented
            /// according to Numerical Recipes prescription.
            /// </summary>
            [DescriptionWithFileLabel("Euler Constant", "EULER_CONSTANT")]
            EULER_CONSTANT
        };

        /// <summary>
        /// Default step used by getStepSizeToUse when UseCustomStepSize is false; CustomStepSize is
        /// then ignored.
        /// </summary>
        public const double DEFAULT_STEP_SIZE = 0.1;
        public const int MAX_NUM_REBOUNDS = 10;
        public const int RELATIVE_MAX_ITERATION = 100;

        [Obsolete]
        public Action NotifyReconstructView;

        /// <summary>
        /// An array of 3 double values that represents the square root of the major magnitudes for the material point at each sample location.
        /// Convenient to have for post processing.
        /// i.e. 5,2,0 where 5,2 applied to FOS, 0 means not applicable (i.e. negative)
        /// </summary>
        public double[] MajorMagnitudes { get; set; }


        /// <summary>
        /// //Do not include units here, the file title
        /// </summary>
        public string FileTitle { get; protected set; }
        /// <summary>
        /// Subtitle corresponds to units 
        /// </summary>
        public string SubTitle { get; protected set; }

        public override bool getUsesVariableDataType()
        {
            return false;
        }

        public IntegrationMethod FlowIntegrationMethod { get; set; }
        public bool UseCustomStepSize { get; set; }
        public double CustomStepSize { get; set; }
        /// <summary>
        /// Get the Step Size to Use
        /// </summary>
        /// <returns></returns>
        protected double getStepSizeToUse()
        {
            if (!UseCustomStepSize)
            {
                return DEFAULT_STEP_SIZE;
            }
            return CustomStepSize;
        }
        /// <summary>
        /// An abstract class used to store derivative function results internally and
        /// also taking into account multithreading.
        /// </summary>
        public abstract class DerivativeAtPoint
        {
            /// <summary>
            /// The derivative vector.
            /// </summary>
            public abstract Vector3D Derivative { get; set; }
            /// <summary>
            /// Inverts the derivative ( i.e. multiplies by -1)
            /// </summary>
            public abstract void flip();
        }


        /// <summary>
        /// Current derivative components (_p) and the previous step's components (_o);
        /// derivativeFlipCheck compares the two to keep the traced direction consistent.
        /// </summary>
        protected double _d1_p;
        protected double _d2_p;
        protected double _d3_p;

        protected double _d1_o;
        protected double _d2_o;
        protected double _d3_o;

        protected virtual void setDerivative(DerivativeAtPoint d)
        {
            _d1_p = d.Derivative.X;
            _d2_p = d.Derivative.Y;
            _d3_p = d.Derivative.Z;
        }
        /// <summary>
        /// n is the direction index from StartFlowLine: 0 keeps the sampled derivative, 1 negates
        /// it so the second pass traces backwards from the same start point.
        /// </summary>
        protected virtual void setInitialDerivative(DerivativeAtPoint d, int n)
        {
            setDerivative(d);
            if (n == 1)
            {
                _d1_p = -_d1_p;
                _d2_p = -_d2_p;
                _d3_p = -_d3_p;
            }
        }
        /// <summary>
        /// A direction field can report either sign at a sample, so when the new derivative points
        /// against the previous one (negative dot product) it is negated, and d is flipped too so
        /// the stored sample agrees with the path taken.
        /// </summary>
        protected virtual void derivativeFlipCheck(DerivativeAtPoint d)
        {
            //flip the derivative to be consistent with the integration direction
            if (Vector3D.Dot(new Vector3D(_d1_o, _d2_o, _d3_o), new Vector3D(_d1_p, _d2_p, _d3_p)) < 0)
            {
                _d1_p = -_d1_p;
                _d2_p = -_d2_p;
                _d3_p = -_d3_p;
                d.flip();
            }
        }
        /// <summary>
        /// Must run before each integration step so derivativeFlipCheck compares against the
        /// derivative at the start of that step.
        /// </summary>
        protected virtual void setTempDerivative()
        {
            _d1_o = _d1_p;
            _d2_o = _d2_p;
            _d3_o = _d3_p;
        }


        /// <summary>
        /// Stores a FlowLine from start to finish, starting at Vector3D x00 to the flowlineList
        /// </summary>
        /// <param name="flowLineList"></param>
        /// <param name="x00"></param>
        /// <param name="evaluationContext"></param>
        public void StartFlowLine(List<List<Tuple<Point3D,DerivativeAtPoint>>> flowLineList, Point3D x00, Object evaluationContext)
        {
            // The start point is recorded once and shared by both directions; forward samples are
            // appended after it and backward samples are inserted before it, so the finished list
            // runs from the backward end to the forward end.
            if (!initialCheckPassed())
                return;

            bool goodLook;
            int n, nstp;
            double htry, hdid, hnext;
            Point3D xi, xt;
            Vector3D dxdt ;
            Point3D startingVector = new Point3D(x00.X, x00.Y, x00.Z);
            List<Tuple<Point3D, DerivativeAtPoint>> currentFlowLine = new List<Tuple<Point3D, DerivativeAtPoint>>();

            DerivativeAtPoint d = null;
            
            //Find the initial derivative at where you start. If the location is outside the domain, don't start the flow line
            if (getNextDerivative(startingVector, out d, evaluationContext))
            {
                currentFlowLine.Add(Tuple.Create(startingVector, d));
            }
            else
            {
                return;
            }

            double step = getStepSize();
            // n caps the steps per direction; the loop stops once nstp exceeds n, so up to n + 1
            // steps can be taken.
            n = getMaxIterations(step);

            //Start twice, once going forward and once going backwards
            int numDirections = getNumDirectionsToStartIn();
            for (int j = 0; j < numDirections; j++)
            {
                // Subclasses reset per-direction state here before tracing direction j.
                resetConditions(j);
                htry = getHtry(step);


                xt = xi = startingVector;
                DerivativeAtPoint temp = null;
                // The derivative is sampled again so each direction starts from its own
                // DerivativeAtPoint object.
                goodLook = getNextDerivative(xi, out temp, evaluationContext);
                
                if (goodLook)
                {
                    setInitialDerivative(temp, j);


                    nstp = 0;
                    // insertionIndex points at the sample added last (end of list going forward,
                    // index 0 going backward) and is passed to checkPassed.
                    int insertionIndex = 0;
                    while (goodLook)
                    {
                        // checkPassed gets the previous point xt and the new point xi and can end
                        // this direction before the next step.
                        if (!checkPassed(currentFlowLine, insertionIndex, xt, xi))
                        {
                            break;
                        }

                        xt = xi;
                        nstp++;


                        setTempDerivative();
                        switch (FlowIntegrationMethod)
                        {
                            case IntegrationMethod.RUNGE_KUTTA_ADAPTIVE:

                                dxdt = new Vector3D(_d1_p, _d2_p, _d3_p);
                                // Adaptive stepping can change htry on each accepted step;
                                // updateHtry lets the subclass adjust or limit it.
                                if (Adaptive_Runge_Kutta4(ref xi, ref dxdt, htry, out hdid, out hnext, evaluationContext))
                                {
                                    htry = hnext;
                                    htry = updateHtry(htry, step);
                                    DerivativeAtPoint nextDerivative = null;
                                    goodLook = getNextDerivative(xi, out nextDerivative, evaluationContext);

                                    if (goodLook)
                                    {
                                        setDerivative(nextDerivative);
                                        derivativeFlipCheck(nextDerivative);
                                        Point3D currentVector = new Point3D(xi.X, xi.Y, xi.Z);
                                        if (j == 0)
                                        {
                                            currentFlowLine.Add(Tuple.Create(currentVector, nextDerivative));
                                            insertionIndex = currentFlowLine.Count - 1;
                                        }
                                        else
                                        {
                                            currentFlowLine.Insert(0, Tuple.Create(currentVector, nextDerivative));
                                            insertionIndex = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    goodLook = false;
                                }
                                break;

                            case IntegrationMethod.RUNGE_KUTTA_CONSTANT:

                                dxdt = new Vector3D(_d1_p, _d2_p, _d3_p);
                                if (Runge_Kutta4(ref xi, dxdt,step, evaluationContext))
                                {
                                    DerivativeAtPoint nextDerivative = null;
                                    goodLook = getNextDerivative(xi, out nextDerivative, evaluationContext);

                                    if (goodLook)
                                    {
                                        setDerivative(nextDerivative);
                                        derivativeFlipCheck(nextDerivative);
                                        Point3D currentVector = new Point3D(xi.X, xi.Y, xi.Z);
                                        if (j == 0)
                                        {
                                            currentFlowLine.Add(Tuple.Create(currentVector, nextDerivative));
                                            insertionIndex = currentFlowLine.Count - 1;
                                        }
                                        else
                                        {
                                            currentFlowLine.Insert(0, Tuple.Create(currentVector, nextDerivative));
                                            insertionIndex = 0;
                                        }
     
                                    }
                                }
                                else
                                {
                                    goodLook = false;
                                }
                                break;

                            case IntegrationMethod.EULER_CONSTANT:
                                // Forward Euler: x += h * dx/dt, e.g. derivative (1, 0, 0) with
                                // step 0.1 moves x by 0.1.
                                xi = new Point3D(xi.X + _d1_p * step,
                                                 xi.Y + _d2_p * step,
                                                 xi.Z + _d3_p * step);

                                DerivativeAtPoint nextDerv = null;
                                goodLook = getNextDerivative(xi, out nextDerv, evaluationContext);

                                if (goodLook)
                                {
                                    setDerivative(nextDerv);
                                    derivativeFlipCheck(nextDerv);
                                    Point3D currentVector = new Point3D(xi.X, xi.Y, xi.Z);
                                    if (j == 0)
                                    {
                                        currentFlowLine.Add(Tuple.Create(currentVector, nextDerv));
                                        insertionIndex = currentFlowLine.Count - 1;
                                    }
                                    else
                                    {
                                        currentFlowLine.Insert(0, Tuple.Create(currentVector, nextDerv));
                                        insertionIndex = 0;
                                    }

                                }
                                else
                                {
                                    goodLook = false;
                                }
                                break;
                        }

                        //Stop Flow line if nothing was added
                        if(insertionIndex == currentFlowLine.Count)
                        {
                            goodLook = false;
                        }

                        //Stop Flow line if iteration > max iteration
                        if (nstp > n)
                            goodLook = false;
                    }
                }
            }

            // The line is added even when a direction ends after zero steps, so a line holding
            // only the start point is possible.
            flowLineList.Add(currentFlowLine);
        }
        protected abstract void resetConditions(int n);
        protected abstract bool checkPassed(List<Tuple<Point3D,DerivativeAtPoint>> currentFlowline, int currentSampleIndex, Point3D x_o, Point3D x_p);

        /// <summary>
        /// Returns the number of desired flow lines 
        /// </summary>
        /// <returns></returns>
        protected abstract int getNumDirectionsToStartIn();

        protected abstract double getStepSize();
        protected abstract int getMaxIterations(double step);
        protected abstract double getHtry(double step);
        protected abstract double updateHtry(double htry, double step);
        /// <summary>
        /// Adaptive_Runge_Kutta4 is utilized when adaptive stepping is desired.
        /// You can optionally supply the flow line with evaluation context to pass into the derivative function.
        /// </summary>
        /// <param name="x">position q at time t</param>
        /// <param name="dxdt">derivative value at q</param>
        /// <param name="htry">the initial estimate of time step</param>
        /// <param name="hdid">the used time step</param>
        /// <param name="hnext">the recommended time step</param>
        /// <param name="evaluationContext">optional evaluation context</param>
        /// <returns></returns>
        protected bool Adaptive_Runge_Kutta4(ref Point3D x, ref Vector3D dxdt, double htry, out double hdid,
                                                    out double hnext, Object evaluationContext)
        {
            // Step doubling: two half steps are compared with one full step; the difference gives
            // the error estimate used to accept the step or shrink h.
            bool OK = true;
            int i;
            double h2, temp, errmax, h, xscal;
            double TINY = 1e-5;
            Point3D xi, xsav;
            Vector3D dxsav, dysav;

            // xscal is the largest absolute coordinate, at least TINY, so the error is relative to
            // the position's magnitude and never divided by zero.
            xscal = TINY;
            xi = new Point3D(x.X, x.Y, x.Z);
            xsav = new Point3D(x.X, x.Y, x.Z);
            dxsav = new Vector3D(dxdt.X, dxdt.Y, dxdt.Z);
            dysav = new Vector3D(dxdt.X, dxdt.Y, dxdt.Z);
            for (i = 0; i < 3; i++)
            {
                temp = Math.Abs(x[i]);
                if (xscal < temp) xscal = temp;
            }
            h = htry;
            hnext = htry;
            hdid = 0;
            while (OK)
            {
                h2 = 0.5 * h;
                OK = false;
                // A failed derivative sets OK to false and continue exits the while loop, so the
                // method returns false and x may be left partly advanced.
                if (!Runge_Kutta4(ref x, dxdt, h2, evaluationContext)) continue;
                // The derivative at the midpoint is needed before the second half step.
                if (!Derivs(x, ref dxdt, evaluationContext)) continue;
                if (!Runge_Kutta4(ref x, dxdt, h2, evaluationContext)) continue;
                if (!Runge_Kutta4(ref xi, dxsav, h, evaluationContext)) continue;

                OK = true;
                errmax = 0;
                xi = x - xi;
                for (i = 0; i < 3; i++)
                {
                    temp = Math.Abs(xi[i] / xscal);
                    if (errmax < temp)
                        errmax = temp;
                }
                // Dividing by TINY makes 1e-5 the relative tolerance; errmax <= 1 means the step
                // is accepted.
                errmax /= TINY;
                if (errmax <= 1)
                {
                    hdid = h;
                    // Growth uses the -0.2 power and is capped at 4x: below errmax 6e-4 the step
                    // grows by exactly 4 times; e.g. errmax 0.5 gives about 0.9 * 1.149 * h =
                    // 1.03h.
                    hnext = (errmax > 6.0E-04) ? 0.9 * h * Math.Exp(-0.20 * Math.Log(errmax)) : 4.0 * h;
                    break;
                }
                // Rejected steps shrink by the -0.25 power, e.g. errmax 16 gives 0.9 * 0.5 * h =
                // 0.45h, then everything is restored from the saved copies and retried.
                h = 0.9 * h * Math.Exp(-0.25 * Math.Log(errmax));

                

                xi = xsav;
                x = xsav;
                dxsav = dysav;
                dxdt = dysav;
            }
            if (OK)
            {
                // Richardson extrapolation: xi holds the two-halves minus one-full difference, and
                // adding about 1/15 of it cancels the leading error term.
                x = x + 0.06666666 * xi;
            }

            return OK;
        }

        /// <summary>
        /// Performs the Runge Kutta 4 with a constant step size 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="dxdt"></param>
        /// <param name="h"></param>
        /// <param name="evaluationContext"></param>
        /// <returns></returns>
        protected bool Runge_Kutta4(ref Point3D x, Vector3D dxdt, double h, Object evaluationContext)
        {
            // Classic fourth-order Runge-Kutta: x += h/6 * (k1 + 2*k2 + 2*k3 + k4).
            // secondDerivative ends up holding k2 + k3 so it can be doubled once.
            bool worked = false;
            double hh, h6;
            Vector3D secondDerivative = new Vector3D(dxdt.X, dxdt.Y, dxdt.Z);
            Vector3D thirdDerivative = new Vector3D(dxdt.X, dxdt.Y, dxdt.Z);
            hh = h * 0.50;
            h6 = h / 6.0;
            // thirdDerivative starts as a copy of dxdt because Derivs only overwrites it when the
            // sample succeeds.
            Point3D xt = x + hh * dxdt;
            if (Derivs(xt, ref thirdDerivative, evaluationContext))
            {
                xt = x + hh * thirdDerivative;
                if (Derivs(xt, ref secondDerivative, evaluationContext))
                {
                    xt = x + h * (secondDerivative);

                    secondDerivative += thirdDerivative;
                    // Any failed sample leaves x unchanged and returns false.
                    if (Derivs(xt, ref thirdDerivative, evaluationContext))
                    {
                        worked = true;
                        x = x + h6 * (dxdt + thirdDerivative + 2.0 * secondDerivative);
                    }

                }
            }
            return worked;
        }
        /// <summary>
        /// Evaluates the derivative vector at the xt point
        /// </summary>
        /// <param name="xt"></param>
        /// <param name="dxt"></param>
        /// <returns></returns>
        protected bool Derivs(Point3D xt, ref Vector3D dxt, Object evaluationContext)
        {
            // dxt is left unchanged when the point is outside the domain or has no derivative.
            DerivativeAtPoint d = null;
            bool goodLook = getNextDerivative(xt, out d, evaluationContext);
            if (goodLook)
            {
                dxt = getDerivativeVector(d, dxt);
            }

            return goodLook;
        }

        /// <summary>
        /// Stores the next derivative and returns true if nothing went wrong with finding the derivative
        /// </summary>
        /// <param name="deriv"></param>
        /// <returns></returns>
        protected bool getNextDerivative(Point3D sampleLocation, out DerivativeAtPoint deriv, Object evaluationContext)
        {
            bool goodLook = false;
            deriv = null;

            // evaluationContext is cast to IGraphableEvaluationContext, so a context of any other
            // type throws InvalidCastException.
            if (isInsideDomain(sampleLocation, (IGraphableEvaluationContext)evaluationContext))
            {
                deriv = getDerivativeAtPoint(sampleLocation, evaluationContext);
                if (deriv != null)
                {
                    goodLook = true;
                }
            }

            return goodLook;
        }

        /// <summary>
        /// Returns the DerivativeAtPoint for the top level derivative function
        /// </summary>
        /// <param name="xt"></param>
        /// <param name="evaluationContext"></param>
        /// <returns></returns>
        protected abstract DerivativeAtPoint getDerivativeAtPoint(Point3D location, Object evaluationContext);
        /// <summary>
        /// Determine if a point is inside the domain. If it is not, no reason to keep tracing the flow line
        /// </summary>
        /// <param name="deriv">the derivative at the sample that is currently assessed</param>
        /// <returns>true if are inside the the point</returns>
        protected abstract bool isInsideDomain(Point3D location, IGraphableEvaluationContext evaluationContext);
        /// <summary>
        /// Get the derivative vector from the DerivativeAtPoint class
        /// </summary>
        /// <param name="deriv"></param>
        /// <param name="dxt"></param>
        /// <returns></returns>
        protected abstract Vector3D getDerivativeVector(DerivativeAtPoint deriv, Vector3D dxt);



        /// <summary>
        /// Returns true if the flow line sample table is valid. If the table is not valid (i.e. zero), the flowline querynode is not going to try to draw anything.
        /// </summary>
        /// <returns></returns>
        protected abstract bool initialCheckPassed();

        /// <summary>
        /// Get Material at the given point
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        protected abstract PropertyData getMaterialAtElement(int elementID, Object evaluationContext = null);

        /// <summary>
        /// Get the element IDs of the neighbouring elements of the given element ID (provide the adjacency table that relates an element to its neighbour)
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        protected abstract IReadOnlyList<int> getElementIDNeighbourIDs(int elementID);

        [Obsolete("Use RFC.PolylineQueryNode.Rediscretize instead")]

        public override void Rediscretize(PolylineQueryNode.SampleType sampletype, int num) => base.Rediscretize(sampletype, num);


        public FlowLineQueryNode(string uid, string name, List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, CAD3DGraph graph, int resultMaterial, bool initializeLater) : this(uid, name, vertices, sampleGenerationLocation, numSamples,
            integrationMethod, useCustomStepSize, customStepSize, null, graph, resultMaterial, initializeLater)
        {

        }
        public FlowLineQueryNode(string uid, string name, List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize,LabelModel label, CAD3DGraph graph,
             int resultMaterial, bool initializeLater) :
            base(uid, name, vertices, sampleGenerationLocation, numSamples,label,graph,resultMaterial,initializeLater)
        {
            // The title comes from the node name and the subtitle from the subclass's units, so
            // getUnitsName runs during construction before derived constructors.
            FileTitle = name;
            SubTitle = getUnitsName();
            FlowIntegrationMethod = integrationMethod;
            UseCustomStepSize = useCustomStepSize;
            CustomStepSize = customStepSize;
            RequiresLabels = false;



        }
        public abstract string getUnitsName();

        [Obsolete]
        public void ForceUpdateView()
        {
        }

        public virtual void SetElementID(int si, IGraphableEvaluationContext ctxt)
        {
        }
    }
}
