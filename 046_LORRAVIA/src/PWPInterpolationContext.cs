/*
 * Builds an interpolator from a point set's settings and points, then returns interpolated values
 * at arbitrary positions. The first interpolate_at call creates the interpolator lazily, using the
 * bounds passed to it. Later calls reuse that interpolator. If initialization fails, every query
 * returns double.MaxValue.
 */
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;

using LORRAVIAInterpolation;

namespace LORRAVIA
{
    public class PWPInterpolationContext
    {
        public PWPInterpolationContext(PWPPointSetData data)
        {
            Data = data;
            initialize();
        }

        public PWPPointSetData Data { private set; get; }
        void initialize()
        {
            _offset = null;
            _interpolatorCreated = false;
            _interpolatorReady = false;
            _interpolator = null;
        }

        /// <summary>
        /// Point coordinates are shifted by _offset before they are handed over, and queries
        /// subtract the same offset, so both stay in one frame. With the zero offset set here,
        /// points pass through unchanged.
        /// </summary>
        public void createInterpolator(Point3D minPoint, Point3D maxPoint)
        {
            _interpolator = new LORRAVIAInterpolation.Interpolator(
                 Data.Is3D,
                 Data.Plane2D_type,
                 Data.InterpolationMethod,
                 minPoint, maxPoint
                 );

            // store our offset for later calcs
            _offset = new Vector3D(0.0, 0.0, 0.0);

            var used_points = Data.points.Select(
                ip => new InterpolationPoint(ip.X - _offset.X, ip.Y - _offset.Y, ip.Z - _offset.Z, ip.CommonValue)
                ).ToList();
            // _interpolatorReady records whether initialization succeeded. Queries check this flag
            // rather than the created flag.
            _interpolatorReady = _interpolator.InitializeInterpolation(used_points);

            _interpolatorCreated = true;
        }

        public double interpolate_at(Point3D pt, Point3D minPoint, Point3D maxPoint)
        {
            // minPoint and maxPoint only matter on this first call. Once _interpolatorCreated is
            // set, later bounds are ignored.
            if(!_interpolatorCreated)
            {
                _interpolatorReady = false;
                createInterpolator(minPoint, maxPoint);
            }

            // double.MaxValue is the 'no value' result returned when the interpolator did not
            // initialize.
            double nullValue = double.MaxValue;
            if (_interpolatorReady)
            {
                Point3D used_pt;
                if(_offset == null)
                {
                    used_pt = pt; 
                }
                else
                {
                    used_pt = pt - _offset;
                }
                return _interpolator.InterpolateAtPoint(used_pt);
            }
            return nullValue;
        }


        private Vector3D _offset;
        private bool _interpolatorCreated;
        private bool _interpolatorReady;
        private Interpolator _interpolator;
    }
}
