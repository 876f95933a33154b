/*
 * A stress ribbon query whose flow lines are traced through stresses interpolated inside a stress
 * grid box field point node, which is found in the geometry graph by UID. The box, an inverse of
 * its transformation and the interpolator are resolved in the constructor and again on access
 * while the box is still missing, since the node may not exist yet during file reading. Points are
 * mapped into the box's local frame before the domain test and voxel indexing. A per-line voxel
 * visit count ends a line once it leaves the same voxel a second time, and resetConditions clears
 * it between lines.
 */
using devDept.Geometry;
using EntityOperators.Map;
using GeneralLib;
using LORRAVIA;
using System;
using System.Collections.Generic;
using static LORRAVIA.FlowLineQueryNode;

namespace Examine3
{
    public class StressRibbonQueryNode : LORRAVIA.StressRibbonQueryNode
    {
        /// <summary>
        /// Backing field for Transform; null stands for an identity transformation, so points are
        /// used as given.
        /// </summary>
        private Transformation transform = null;

        // Need to store this for when we reread the file. We can't grab the reference at read-time because field
        // point nodes are set to load after the flow lines are read.
        //Because we need to store this for multiple file versions, it's made within this class.

        /// <summary>
        /// The field point node of the solid that is being "flown" across.
        /// </summary>
        private StressGridBoxFieldPointNode stressGridBox = null;
        /// <summary>
        /// The key used to find the stress grid box in the geometry graph.
        /// </summary>
        public string stressGridBoxUID { get; set; }

        /// <summary>
        /// The interpolator used to retrieving results at any x, y, or z coordinate within the volume of the field point node.
        /// </summary>
        private StressGridBoxInterpolator _interpolator = null;

        /// <summary>
        /// Used within the criteria of isInsideDomain when performing the analysis.
        /// </summary>
        protected Dictionary<Tuple<int, int, int>, int> voxelsVisited = new Dictionary<Tuple<int, int, int>, int>();

        /// <summary>
        /// Sets the bounds and box UID, then tries to resolve the box at once; if the box is not
        /// yet in the graph, the fields stay null until Transform or StressGridBox is read.
        /// </summary>
        public StressRibbonQueryNode(string uid, Point3D min, Point3D max, string sgUID, string name, List<Point3D> vertices, SampleType sampleGenerationLocation, int numSamples,
            IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LabelModel label, Examine3ModelGraph graph, bool initializeLater)
        : base(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize,
            label, graph,
            0, initializeLater)
        {

            Min = min;
            Max = max;
            stressGridBoxUID = sgUID;
            initializeStressGridBoxAndInterpolator();
        }
        /// <summary>
        /// MajorMagnitudes is replaced only when MajMags is non-null; a null argument leaves the
        /// value set by the other constructor.
        /// </summary>
        public StressRibbonQueryNode(string uid, Point3D min, Point3D max, string sgUID, string name, List<Point3D> vertices, SampleType sampleGenerationLocation, int numSamples,
           IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LabelModel label, Examine3ModelGraph graph, bool initializeLater, double[] MajMags)
       : this(uid, min, max, sgUID, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, graph, initializeLater)
        {
            if (MajMags != null)
            {
                MajorMagnitudes = MajMags;
            }
        }

        /// <summary>
        /// This is meant to be used after reading the file because the field point node and Examine3 Project may not be available
        /// when in the constructor.
        /// </summary>
        public void initializeStressGridBoxAndInterpolator()
        {
            // Scans every geometry node without stopping at a match, so if several nodes share the
            // UID the last one wins; with no match, every field is left as it was.
            foreach (GeometryNode node in GeomGraph.GeometryNodeEnumerator)
            {
                if (node.UID == stressGridBoxUID)
                {
                    stressGridBox = node as StressGridBoxFieldPointNode;
                    //We don't want to have to transform everything, just to remove the transformation because the transform is identity.
                    if (stressGridBox.IsTransformed())
                    {
                        // The inverse of the box's transformation maps global flow-line points
                        // into the box's own frame, where its corners are defined.
                        Transformation inverseTransform = stressGridBox.getTransformationMatrix();
                        inverseTransform.Invert();
                        Transform = inverseTransform;
                    }
                    else
                    {
                        // An identity transform is stored as null, so callers skip TransformBy
                        // altogether.
                        Transform = null;
                    }
                    // A new interpolator is built for the box just found, replacing any earlier
                    // one.
                    _interpolator = new Examine3StressGridBoxInterpolator(StressGridBox);
                }
            }
        }

        /// <summary>
        /// Requests exactly the six stress components that getStresses interpolates.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add((ulong)SOLID_DATA_TYPES.SIGMA_XX);
            requiredSolidDataTypes.Add((ulong)SOLID_DATA_TYPES.SIGMA_YY);
            requiredSolidDataTypes.Add((ulong)SOLID_DATA_TYPES.SIGMA_ZZ);
            requiredSolidDataTypes.Add((ulong)SOLID_DATA_TYPES.SIGMA_XY);
            requiredSolidDataTypes.Add((ulong)SOLID_DATA_TYPES.SIGMA_YZ);
            requiredSolidDataTypes.Add((ulong)SOLID_DATA_TYPES.SIGMA_XZ);
        }

        public override string getUnitsName()
        {
            // Units label uses the short form of the project's stress unit.
            return Examine3Graph.Examine3Proj.Units.stress(Units.LabelLength.SHORT);
        }

        public Examine3ModelGraph Examine3Graph
        {
            get { return GeomGraph as Examine3ModelGraph; }
        }

        /// <summary>
        /// The minimum point of the query's bounding box.
        /// </summary>
        public Point3D Min { get; protected set; }
        /// <summary>
        /// The maximum point of the query's bounding box.
        /// </summary>
        public Point3D Max { get; protected set; }

        protected override PropertyData getMaterialAtElement(int elementID, object evaluationContext)
        {
            return null;
        }

        protected override IReadOnlyList<int> getElementIDNeighbourIDs(int elementID)
        {
            return null;
        }

        /// <summary>
        /// This is an inverse transformation matrix meant to transform the global coordinates of flow-lines into relative ones
        /// of the stress ribbon.
        /// </summary>
        public Transformation Transform
        {
            // Reading Transform while the box is unresolved rescans the graph first, so the value
            // returned reflects the box if it has appeared since construction.
            get
            {
                if (stressGridBox == null)
                {
                    initializeStressGridBoxAndInterpolator();
                }
                return transform;
            }
            set
            {
                transform = value;
            }
        }

        /// <summary>
        /// The Field Point Node geometry that the stress ribbon we're flowing across.
        /// </summary>
        public StressGridBoxFieldPointNode StressGridBox
        {
            get
            {
                // Each access with no box found repeats the full graph scan.
                if (stressGridBox == null)
                {
                    initializeStressGridBoxAndInterpolator();
                }
                return stressGridBox;
            }
        }

        #region Override abstract methods

        /// <summary>
        /// The point is cloned so the caller's location is not moved by the transformation. Each
        /// axis accepts either corner order with inclusive bounds: with Corner0.X = 5 and Corner1.X
        /// = -5, x = 0 fails the first clause and passes the second.
        /// </summary>
        protected override bool isInsideDomain(Point3D location, IGraphableEvaluationContext a)
        {
            bool toReturn = false;

            Point3D aboutToCheck = location.Clone() as Point3D;
            if (Transform != null)
            {
                aboutToCheck.TransformBy(Transform);
            }

            StressGridBoxFieldPointNode box = StressGridBox;

            PrimitiveBoxParameters param = box.GeometryPrimitiveParameters as PrimitiveBoxParameters;

            double x = aboutToCheck.X;
            double y = aboutToCheck.Y;
            double z = aboutToCheck.Z;

            if (
                x >= param.Corner0.X && x <= param.Corner1.X ||
                x <= param.Corner0.X && x >= param.Corner1.X
              )
            {
                if (
                    y >= param.Corner0.Y && y <= param.Corner1.Y ||
                    y <= param.Corner0.Y && y >= param.Corner1.Y
                  )
                {
                    if (
                        z >= param.Corner0.Z && z <= param.Corner1.Z ||
                        z <= param.Corner0.Z && z >= param.Corner1.Z
                      )
                    {
                        toReturn = true;
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Performs the math to find the voxel index (as represented by x index, y index, and z index) that an x, y, and z coordinate lies within.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected Tuple<int, int, int> getStressBoxVoxelIndex(Point3D location)
        {
            // Each index is the distance from Corner0 along the axis, divided by the box size on
            // that axis, times the grid spacing, made positive and truncated. For example, an
            // offset of 6 with SizeOfX() = 10 and GridSpacingX = 4 gives 6/10*4 = 2.4, index 2.
            // The abs lets points on either side of Corner0 give positive indices.
            Point3D aboutToCheck = location.Clone() as Point3D;
            if (Transform != null)
            {
                aboutToCheck.TransformBy(Transform);
            }

            PrimitiveBoxParameters box = StressGridBox.BoxParameters;

            int gridX = (int)Math.Abs((aboutToCheck.X - box.Corner0.X) / box.SizeOfX() * StressGridBox.GridSpacingX);
            int gridY = (int)Math.Abs((aboutToCheck.Y - box.Corner0.Y) / box.SizeOfY() * StressGridBox.GridSpacingY);
            int gridZ = (int)Math.Abs((aboutToCheck.Z - box.Corner0.Z) / box.SizeOfZ() * StressGridBox.GridSpacingZ);

            return new Tuple<int, int, int>(gridX, gridY, gridZ);
        }

        protected override bool initialCheckPassed()
        {
            return true;
        }

        protected override void resetConditions(int a)
        {
            // Visits are cleared so each new line starts with no voxels counted.
            voxelsVisited.Clear();
        }

        /// <summary>
        /// Only steps that cross into another voxel are counted, against the voxel being left. If a
        /// line leaves voxel (1,0,0) once, its count becomes 1 and the step passes; if it later
        /// leaves (1,0,0) again, the count reaches 2 and the step fails, which stops lines that
        /// loop back through a cell.
        /// </summary>
        protected override bool checkPassed(List<Tuple<Point3D, DerivativeAtPoint>> a, int __, Point3D x_o, Point3D x_p)
        {
            if (x_o != x_p)
            {
                Tuple<int, int, int> o_tuple = getStressBoxVoxelIndex(x_o);
                Tuple<int, int, int> p_tuple = getStressBoxVoxelIndex(x_p);

                if (o_tuple.Item1 != p_tuple.Item1 || o_tuple.Item2 != p_tuple.Item2 || o_tuple.Item3 != p_tuple.Item3)
                {
                    if (voxelsVisited.ContainsKey(o_tuple))
                    {
                        voxelsVisited[o_tuple]++;
                        if (voxelsVisited[o_tuple] >= 2)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        voxelsVisited.Add(o_tuple, 1);
                    }
                }
            }
            return true;
        }

        protected override double getStepSize()
        {
            // Runge-Kutta methods use the base class step size; any other method uses a thousandth
            // of the box diagonal, e.g. sides 3, 4 and 12 give a diagonal of 13 and a step of
            // 0.013.
            if (FlowIntegrationMethod == IntegrationMethod.RUNGE_KUTTA_CONSTANT || FlowIntegrationMethod == IntegrationMethod.RUNGE_KUTTA_ADAPTIVE)
            {
                return getStepSizeToUse();
            }
            double X = StressGridBox.BoxMax.X - StressGridBox.BoxMin.X;
            double Y = StressGridBox.BoxMax.Y - StressGridBox.BoxMin.Y;
            double Z = StressGridBox.BoxMax.Z - StressGridBox.BoxMin.Z;

            return Math.Sqrt(X * X + Y * Y + Z * Z) / 1000;
        }
        protected override int getMaxIterations(double step)
        {
            double X = StressGridBox.BoxMax.X - StressGridBox.BoxMin.X;
            double Y = StressGridBox.BoxMax.Y - StressGridBox.BoxMin.Y;
            double Z = StressGridBox.BoxMax.Z - StressGridBox.BoxMin.Z;

            // Allows ten diagonal lengths of travel: with the default step of diagonal/1000 this
            // gives 13/0.013*10 = 10000 iterations.
            return (int)(Math.Sqrt(X * X + Y * Y + Z * Z) / step * 10);
        }
        protected override double getHtry(double step)
        {
            return step;
        }
        /// <summary>
        /// Caps the trial step at the base step, so an adaptive scheme can shrink it but never grow
        /// it beyond step.
        /// </summary>
        protected override double updateHtry(double htry, double step)
        {
            if (htry > step)
            {
                return step;
            }
            return htry;
        }

        /// <summary>
        /// Returns null when the stage has no results or any interpolated component is NaN. The
        /// interpolator is initialised for this box and the context's stage on every call, and the
        /// location is passed to it untransformed. The tuple holds xx, yy, zz, then yz, xz, xy,
        /// which is not the order they are computed in.
        /// </summary>
        protected override Tuple<double, double, double, double, double, double> getStresses(Point3D location, object evaluationContext)
        {
            Tuple<double, double, double, double, double, double> toReturn = null;
            Examine3LocalEvaluationContext context = (Examine3LocalEvaluationContext)evaluationContext;
            Examine3Project p = Examine3Graph.Examine3Proj;
            ResultsForStage resultForStage = p.CachedResults.getResultsForStage(false, null, context.Stage.Stage, null);
            Stage s = context.Stage.Stage;

            if (resultForStage != null)
            {
                _interpolator.InitializeInterpolationForStage(StressGridBox.UID, p, s);
                _interpolator.StageToInterpolate = s;

                double xx = getResultForDataType(SOLID_DATA_TYPES.SIGMA_XX, location, _interpolator);
                double yy = getResultForDataType(SOLID_DATA_TYPES.SIGMA_YY, location, _interpolator);
                double zz = getResultForDataType(SOLID_DATA_TYPES.SIGMA_ZZ, location, _interpolator);

                double xy = getResultForDataType(SOLID_DATA_TYPES.SIGMA_XY, location, _interpolator);
                double xz = getResultForDataType(SOLID_DATA_TYPES.SIGMA_XZ, location, _interpolator);
                double yz = getResultForDataType(SOLID_DATA_TYPES.SIGMA_YZ, location, _interpolator);

                if (!xx.IsNaN() &&
                    !yy.IsNaN() &&
                    !zz.IsNaN() &&
                    !xy.IsNaN() &&
                    !yz.IsNaN() &&
                    !xz.IsNaN())
                {
                    toReturn = new Tuple<double, double, double, double, double, double>(xx, yy, zz, yz, xz, xy);
                }
            }

            return toReturn;
        }
        #endregion

        /// <summary>
        /// The data type is stored on the shared interpolator before interpolating, so calls that
        /// use the same interpolator for different data types must not overlap.
        /// </summary>
        public double getResultForDataType(SOLID_DATA_TYPES dataType, Point3D p, StressGridBoxInterpolator i)
        {
            i.DataTypeToInterpolate = (ulong)dataType;

            return i.InterpolateAtPoint(p);
        }
    }
}
