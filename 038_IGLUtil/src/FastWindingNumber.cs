/*
 * Computes winding numbers of query points against a triangle mesh through the native
 * InteropFastWindingNumber object and classifies each point by side. Initialize in the base class
 * stores the mesh and calls initialize, which hands the serialized mesh to the native object. Run
 * then sets QueryData and calls run, which fills WindingNumbers for Sidedness to read.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using IGL_Interop;

namespace IGLUtil
{
    public class FastWindingNumber : WindingNumberBase
    {
        protected InteropFastWindingNumber _fastWindingNumber;
        protected override bool initialize()
        {
            int[] _tris = IMTs.Serialize();
            double[] _vers = IPts.Serialize();
            if (_tris == null || !_tris.Any() || _vers == null || !_vers.Any())
                return false;

            _fastWindingNumber = new InteropFastWindingNumber();
            _fastWindingNumber.setMesh(_vers, _tris);
            return true;
        }

        protected override bool run()
        {
            if (_fastWindingNumber == null || QueryData == null)
                return false;

            _fastWindingNumber.setQueries(QueryData);
            if (!_fastWindingNumber.calculateWindingNumber())
                return false;

            // The output buffer holds one value per query, sized from QueryData, so the native
            // side has room for NumQueries values.
            var _wns = new double[NumQueries];
            _fastWindingNumber.getWindingNumbers(_wns);

            WindingNumbers = _wns;
            return true;
        }

        public override bool Sidedness(out List<Side> sides)
        {
            sides = null;
            if (Topo == Topology.Unknown)
                return false;

            sides = WindingNumbers?.Select(wn => SideOfSurface(wn, Topo)).ToList();
            return sides != null && sides.Any();
        }
    }
}
