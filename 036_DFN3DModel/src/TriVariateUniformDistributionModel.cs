/*
 * Models a point drawn uniformly from an axis-aligned box, using one independent uniform
 * distribution for each of X, Y and Z. The three distributions can be built from two corner
 * points, copied from another instance, or restored from XML. Each sample draws every coordinate
 * separately and combines them into a Point3D. Serialisation writes and reads the six bounds under
 * fixed keys.
 */
using devDept.Geometry;
using MathNet.Numerics.Distributions;
using LORRAVIA;

namespace DFN3DModel
{
    /// <summary>
    /// provides a random sample of a trivariate uniform distribution
    /// can be used for instance to set fracture center point, 
    /// where xy values are the known study area of the DFN, and z are the upper and lower bounds where the DFN is confined
    /// </summary>    
    public class TriVariateUniformDistributionModel
    {
        private ContinuousUniform _X;
        private ContinuousUniform _Y;
        private ContinuousUniform _Z;

        /// <summary>
        /// bmin gives the lower bounds and bmax the upper bounds, axis by axis. MathNet's
        /// ContinuousUniform throws if a lower bound is greater than its upper bound, so the
        /// corners must be ordered on each axis.
        /// </summary>
        public TriVariateUniformDistributionModel(Point3D bmin, Point3D bmax)
        {

            _X = new ContinuousUniform(bmin.X, bmax.X);
            _Y = new ContinuousUniform(bmin.Y, bmax.Y);
            _Z = new ContinuousUniform(bmin.Z, bmax.Z);
        }
        /// <summary>
        /// Builds new distributions from the source's bounds, so the copy holds its own
        /// distribution objects and does not share them with the original.
        /// </summary>
        public TriVariateUniformDistributionModel(TriVariateUniformDistributionModel t)

        {
            _X = new ContinuousUniform(t._X.LowerBound, t._X.UpperBound);
            _Y = new ContinuousUniform(t._Y.LowerBound, t._Y.UpperBound);
            _Z = new ContinuousUniform(t._Z.LowerBound, t._Z.UpperBound);
        }

        public string FileLabel { get { return "TriVariateUniform"; } }
        

        public Point3D GetSample()
        {
            var x = _X.Sample();
            var y = _Y.Sample();
            var z = _Z.Sample();
            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Returns an empty array when n is zero or negative. Otherwise it fills one array per axis
        /// in a batch and pairs the values by index, so point i is (xx[i], yy[i], zz[i]).
        /// </summary>
        public Point3D[] GetSamples(int n)
        {
            if (n < 1) return new Point3D[0];
            var xx = new double[n];
            var yy = new double[n];
            var zz = new double[n];

            _X.Samples(xx);
            _Y.Samples(yy);
            _Z.Samples(zz);

            var rr = new Point3D[n];

            for (int i = 0; i < n; i++)
            {
                rr[i] = new Point3D(xx[i], yy[i], zz[i]);
            }
            return rr;
        }


        #region XMLSerialisation

        /// <summary>
        /// Each missing bound falls back to the unit interval [0, 1]. All three distributions are
        /// replaced, so this overwrites whatever bounds the instance held before.
        /// </summary>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            var xlb = xData.Item("XLowerBound", 0.0);
            var xub = xData.Item("XUpperBound", 1.0);

            var ylb = xData.Item("YLowerBound", 0.0);
            var yub = xData.Item("YUpperBound", 1.0);

            var zlb = xData.Item("ZLowerBound", 0.0);
            var zub = xData.Item("ZUpperBound", 1.0);

            _X = new ContinuousUniform(xlb, xub);
            _Y = new ContinuousUniform(ylb, yub);
            _Z = new ContinuousUniform(zlb, zub);
        }

        /// <summary>
        /// Writes the same six keys that fromXML reads, then returns the element it was given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("XLowerBound", _X.LowerBound);
            xData.Item("XUpperBound", _X.UpperBound);
            xData.Item("YLowerBound", _Y.LowerBound);
            xData.Item("YUpperBound", _Y.UpperBound);
            xData.Item("ZLowerBound", _Z.LowerBound);
            xData.Item("ZUpperBound", _Z.UpperBound);

            return xData;
        }
        #endregion


    }
}
