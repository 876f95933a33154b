/*
 * Specializes the LORRAVIA boundary remesher so that copies made through Create are of this same
 * type, and judges success only by whether ECode is zero.
 */
using System.Collections.Generic;

using devDept.Geometry;
using CM2Util;

namespace Examine3
{
    public class Examine3BoundaryRemesher : LORRAVIA.BoundaryRemesher
    {
        public Examine3BoundaryRemesher(ColouredMesh cm, RemeshSettings rset) :
            base(cm, rset)
        { }
        public Examine3BoundaryRemesher(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts,
                                        RemeshSettings rset) :
            base(mts, pts, rset)
        { }

        public override Remesh Create(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset)
        {
            return new Examine3BoundaryRemesher(mts, pts, rset);
        }

        /// <summary>
        /// Sets retval to whether ECode is zero and returns that same value; the messenger is not
        /// used.
        /// </summary>
        protected override bool check_error(out bool retval, Messenger msg = null)
        {
            return retval = (ECode == 0);
        }
    }
}
