// Stand-in for QueryData, the native buffer of query points of the IGL backend (native library,
// not to be had). The stand-in computes nothing from queries, so it keeps none.
using System.Collections.Generic;

namespace IGL_Backend
{
    public struct QueryData
    {
        /// <summary>
        /// Would copy the points (x, y, z each) into a native buffer; the stand-in makes none and
        /// gives null.
        /// </summary>
        public static unsafe QueryData* Create(IList<double> points)
        {
            return null;
        }
    }
}
