/*
 * Checks that a node/property pair is an imported pile with PFP data and returns both cast values.
 */
using System;

namespace LORRAVIA.Piles
{
    public class ApplyPilePropertyValidator
    {
        public static bool Validate(
            Tuple<GeometryNode, PropertyData> nodeProp,
            out ImportedPileGeometryNode importedPileGeometryNode, 
            out PFPData pfpData)
        {
            // The result requires both type checks. Because the outputs use separate as casts, one
            // of them may be non-null even when the method returns false.
            bool bValidate = nodeProp.Item1 is ImportedPileGeometryNode && nodeProp.Item2 is PFPData;
            importedPileGeometryNode = nodeProp.Item1 as ImportedPileGeometryNode;
            pfpData = nodeProp.Item2 as PFPData;
            return bValidate;
        }
    }
}
