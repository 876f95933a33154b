/*
 * Keeps only the candidate triangles whose source triangle in the concatenated mesh carries
 * exactly one color, dropping faces shared by two or more imprinters. It always reports success.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    // Basically, the SharedFacesFilter filters out the faces that are shared between 2 or more
    // imprinters.
    public class SharedFacesFilter : IImprintingSurfaceFilterable
    {
        public FilterResult Filter(SurfaceProcessParameters parameters, HashSet<int> candidates)
        {
            return FilterResult.MakeSucceedResult(candidates.Where(c => TriangleHasSingleColor(parameters, c)).ToHashSet());
        }

        private bool TriangleHasSingleColor(SurfaceProcessParameters parameters, int triangleIdx)
        {
            // The candidate is mapped to its index before the etchers-exclusive step, where the
            // color lookup is keyed.
            int oldIndex = parameters.Intersection.EtchersExclusive.NewToOldTriangleMap[triangleIdx];

            // For example, old index 5 with colors {2, 3} has a count of 2 and is dropped.
            return parameters.ConcatenatedMesh.IndexToColorMap[oldIndex].Count == 1;
        }
    }
}
