// Stand-in for FastWindingNumber, the native fast winding number of the IGL backend (native
// library, not to be had): it takes a mesh and queries and computes nothing; a calculation reports
// failure.
using System.Collections.Generic;

namespace IGL_Backend
{
    public struct FastWindingNumber
    {
        public static unsafe FastWindingNumber* Construct(FastWindingNumber* self)
        {
            *self = default(FastWindingNumber);
            return self;
        }

        public static unsafe void Destruct(FastWindingNumber* self)
        {
        }

        public static unsafe void SetMesh(FastWindingNumber* self, IList<double> vertices, IList<int> triangles)
        {
        }

        public static unsafe void SetQueries(FastWindingNumber* self, QueryData* queries)
        {
        }

        /// <summary>
        /// The winding number of the mesh at each query point; not available, so false.
        /// </summary>
        public static unsafe bool Calculate(FastWindingNumber* self)
        {
            return false;
        }

        /// <summary>
        /// Copies the numbers of the last calculation into the array; there are none, so it is left
        /// as it is.
        /// </summary>
        public static unsafe void GetWindingNumbers(FastWindingNumber* self, double[] windingNumbers)
        {
        }
    }
}
