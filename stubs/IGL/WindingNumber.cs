// Stand-in for WindingNumber, the native (exact) winding number of the IGL backend (native library,
// not to be had): it takes a mesh and query points and computes nothing; a calculation reports
// failure.
using System.Collections.Generic;

namespace IGL_Backend
{
    public struct WindingNumber
    {
        public static unsafe WindingNumber* Construct(WindingNumber* self)
        {
            *self = default(WindingNumber);
            return self;
        }

        public static unsafe void Destruct(WindingNumber* self)
        {
        }

        /// <summary>
        /// Forgets the mesh and the queries.
        /// </summary>
        public static unsafe void Clear(WindingNumber* self)
        {
        }

        public static unsafe void SetMesh(WindingNumber* self, IList<double> vertices, IList<int> triangles)
        {
        }

        public static unsafe void SetQueries(WindingNumber* self, IList<double> queries)
        {
        }

        /// <summary>
        /// Would add the winding number at each query point to the list; not available, so the
        /// list is left as it is and the result is false.
        /// </summary>
        public static unsafe bool Calculate(WindingNumber* self, IList<double> windingNumbers)
        {
            return false;
        }
    }
}
