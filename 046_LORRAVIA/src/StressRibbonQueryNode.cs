/*
 * Traces stress ribbons as flow lines whose direction is the major principal stress direction.
 * That direction is computed at each point from six stress components, which a subclass supplies
 * through getStresses. Each evaluated point also records the intermediate principal direction in
 * o1..o3. The fields oo1..oo3 hold the value copied at the last setInitialDerivative or
 * setTempDerivative call. When derivativeFlipCheck finds the new intermediate direction pointing
 * against the stored one, it negates both that direction and the major direction. This keeps the
 * ribbon's orientation continuous along the line even though principal directions carry no fixed
 * sign.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA
{
    public abstract class StressRibbonQueryNode : FlowLineQueryNode
    {
        /// <summary>
        /// Intermediate principal direction at the current point, written by setOrthogonalValues.
        /// </summary>
        protected double o1, o2, o3;
        /// <summary>
        /// Intermediate direction saved from the previous accepted state; derivativeFlipCheck
        /// compares the current one against it.
        /// </summary>
        protected double oo1, oo2, oo3;

        public StressRibbonQueryNode(string uid, string name, List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, CAD3DGraph graph,
            int resultMaterial, bool initializeLater) :
            this(uid, name, vertices, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, null,
                graph, resultMaterial, initializeLater)
        {
        }

        public StressRibbonQueryNode(string uid, string name, List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, LabelModel label, CAD3DGraph graph,
            int resultMaterial, bool initializeLater) :
            base(uid, name, vertices, sampleGenerationLocation, numSamples, 
                integrationMethod, useCustomStepSize, customStepSize, label, graph, 
                resultMaterial, initializeLater)
        {
            FileLabel = "StressRibbonQueryNode";
        }

        protected override int getNumDirectionsToStartIn()
        {
            return 2;
        }

        protected override void setDerivative(DerivativeAtPoint s)
        {
            base.setDerivative(s);
            setOrthogonalValues(s);
        }

        protected override void setInitialDerivative(DerivativeAtPoint s, int n)
        {
            base.setInitialDerivative(s, n);
            setOrthogonalValues(s);
            // Copying o into oo at once means the first flip check compares against the starting
            // orientation itself.
            oo1 = o1; oo2 = o2; oo3 = o3;
        }

        protected override void derivativeFlipCheck(DerivativeAtPoint s)
        {
            base.derivativeFlipCheck(s);

            // Example: with oo = (0,1,0) and o = (0,-1,0), the dot product is -1. So o becomes
            // (0,1,0), and s.flip() negates the major direction as well.
            if (Vector3D.Dot(new Vector3D(oo1,oo2,oo3), new Vector3D(o1,o2,o3)) < 0)
            {
                o1 = -o1;
                o2 = -o2;
                o3 = -o3;
                s.flip();
            }
        }

        protected void setOrthogonalValues(DerivativeAtPoint s)
        {
            // Requires s to be a StressRibbonDerivativeAtPoint, as getDerivativeAtPoint produces.
            // Any other type leaves sRD null and the next line throws.
            var sRD = s as StressRibbonDerivativeAtPoint;

            o1 = sRD.stressPrincipalIntermedDir.X;
            o2 = sRD.stressPrincipalIntermedDir.Y;
            o3 = sRD.stressPrincipalIntermedDir.Z;
        }

        protected override void setTempDerivative()
        {
            base.setTempDerivative();
            oo1 = o1; oo2 = o2; oo3 = o3;
        }

        protected override Vector3D getDerivativeVector(DerivativeAtPoint deriv, Vector3D dxt)
        {
            // A negative dot product means the major direction is more than 90 degrees from the
            // step dxt. In that case it is flipped in place on deriv, and a copy is returned.
            double dotProduct = Vector3D.Dot(dxt, deriv.Derivative);

            if (dotProduct < 0)
            {
                deriv.flip();
            }

            return new Vector3D(deriv.Derivative.X, deriv.Derivative.Y, deriv.Derivative.Z);
        }

        protected override DerivativeAtPoint getDerivativeAtPoint(Point3D location, object evaluationContext)
        {
            StressRibbonDerivativeAtPoint resultValue = null;
            // When the stress tuple is null, the method returns null, so no derivative exists at
            // this location.
            var stresses = getStresses(location, evaluationContext);
            if (stresses != null)
            {
                Stress3D stressTensor = new Stress3D(stresses.Item1, stresses.Item2, stresses.Item3, stresses.Item4, stresses.Item5, stresses.Item6);

                double s1, s2, s3;
                Vector3D s1Vec, s2Vec, s3Vec;

                // The three results are stored below as major, intermediate and minor, in the
                // order GetPrincipalStresses returns them.
                stressTensor.GetPrincipalStresses(out s1, out s2, out s3, out s1Vec, out s2Vec, out s3Vec);

                resultValue = new StressRibbonDerivativeAtPoint();

                resultValue.stressPrincipalMajorMagn = s1;
                resultValue.stressPrincipalIntermedMagn = s2;
                resultValue.stressPrincipalMinorMagn = s3;
                resultValue.stressPrincipalMajorDir = s1Vec;
                resultValue.stressPrincipalIntermedDir = s2Vec;
                resultValue.stressPrincipalMinorDir = s3Vec;
            }

            return resultValue;
        }

        protected abstract Tuple<double, double, double, double, double, double> getStresses(Point3D location, object evaluationContext);

        #region Inner Classes

        public class StressRibbonDerivativeAtPoint : DerivativeAtPoint
        {
            public double stressPrincipalMajorMagn { get; set; }
            public double stressPrincipalIntermedMagn { get; set; }
            public double stressPrincipalMinorMagn { get; set; }
            public Vector3D stressPrincipalMajorDir { get; set; }
            public Vector3D stressPrincipalIntermedDir { get; set; }
            public Vector3D stressPrincipalMinorDir { get; set; }
            /// <summary>
            /// The major principal direction serves as the flow direction. The getter returns a new
            /// vector and the setter discards any assignment, so changes must go through the stress
            /// properties or flip.
            /// </summary>
            public override Vector3D Derivative
            {
                get
                {
                    return new Vector3D(stressPrincipalMajorDir.X, stressPrincipalMajorDir.Y, stressPrincipalMajorDir.Z);
                } 
                set {; } 
            }

            /// <summary>
            /// Negates only the major direction, in place. The intermediate and minor directions
            /// keep their sign, and derivativeFlipCheck negates o1..o3 itself.
            /// </summary>
            public override void flip()
            {
                stressPrincipalMajorDir.X = -stressPrincipalMajorDir.X;
                stressPrincipalMajorDir.Y = -stressPrincipalMajorDir.Y;
                stressPrincipalMajorDir.Z = -stressPrincipalMajorDir.Z;
            }
        }

        #endregion
    }
}
