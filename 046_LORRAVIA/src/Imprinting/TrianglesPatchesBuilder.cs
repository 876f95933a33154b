/*
 * Builds connected triangle patches from a candidate set, along with a map from each triangle to
 * its patch. Subclasses override BuildTrianglePatches to change how candidates are grouped while
 * reusing BuildTriangleToPatchMap.
 */
using System.Collections.Generic;

namespace LORRAVIA.Imprinting
{
    public class TrianglesPatchesBuilder
    {
        public virtual void BuildTrianglePatches(SurfaceProcessParameters parameters,
            HashSet<int> candidates,
            out List<ConnectedTrianglesPatch> patches,
            out Dictionary<int, ConnectedTrianglesPatch> trianglesPatchesMap)
        {
            // In this base version one creator runs over all candidates, so patches are whole
            // connected components and never overlap.
            patches = new List<ConnectedTrianglesPatch>();
            trianglesPatchesMap = new Dictionary<int, ConnectedTrianglesPatch>();
            var patchBuilder = new ConnectedTrianglesPatchCreator(parameters.Intersection.EtchersExclusive,
                parameters.Intersection.EtchersExclusive.Connectivity);
            patches.AddRange(patchBuilder.BuildPatches(candidates));
            BuildTriangleToPatchMap(patches,trianglesPatchesMap);
        }

        protected void BuildTriangleToPatchMap(List<ConnectedTrianglesPatch> patches, Dictionary<int, ConnectedTrianglesPatch> trianglesPatchesMap)
        {
            foreach (var patch in patches)
            {
                foreach (var triangleIdx in patch.TrianglesInPatch)
                {
                    // When patches overlap, as in the per-node subclass, the first patch listed
                    // keeps the triangle and later ones are ignored for it.
                    if (!trianglesPatchesMap.ContainsKey(triangleIdx))
                    {
                        trianglesPatchesMap.Add(triangleIdx,patch);
                    }
                }
            }
        }
    }
}
