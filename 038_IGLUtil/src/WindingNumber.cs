/*
 * Computes winding numbers with the native InteropWindingNumber object and classifies query points
 * by side. initialize hands it the serialized mesh. run reads the points kept by Run(params
 * Point3D[]) and lets the native call fill a new list that becomes WindingNumbers, which Sidedness
 * maps through SideOfSurface.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using IGL_Interop;
namespace IGLUtil
{
    public class WindingNumber : WindingNumberBase
    {
        protected InteropWindingNumber _windingNumber;
        protected override bool initialize()
        {
            int[] _tris = IMTs.Serialize();
            double[] _vers = IPts.Serialize();
            if (_tris == null || !_tris.Any() || _vers == null || !_vers.Any())
                return false;

            _windingNumber = new InteropWindingNumber();
            _windingNumber.setMesh(_vers, _tris);
            return true;
        }

        protected override bool run()
        {
            if (_windingNumber == null)
                return false;

            // The native object takes the points themselves rather than QueryData, so this reads
            // _queryPoints, which Run(params Point3D[]) keeps.
            var _queryPts = this._queryPoints.Serialize();
            if (_queryPts == null || !_queryPts.Any())
                return false;

            _windingNumber.setQueries(_queryPts);
            // Earlier results are discarded here even when the calculation fails.
            return _windingNumber.calculateWindingNumber(WindingNumbers = new List<double>());
        }

        public override bool Sidedness(out List<Side> sides)
        {
            sides = null;
            if (Topo == Topology.Unknown)
                return false;

            // Example: with Closed topology and the default 0.01 tolerance, 0.505 gives OnSurface,
            // 0.8 gives Inside and 0.2 gives Outside; with Open topology the split is at 0.
            sides = WindingNumbers?.Select(wn => SideOfSurface(wn, Topo)).ToList();
            return sides != null && sides.Any();
        }
    }
}
