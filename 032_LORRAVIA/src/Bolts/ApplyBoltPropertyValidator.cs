/*
 * Checks that a node and property pair is an imported bolt node with bolt data, returning both
 * casts; a failed cast leaves null.
 */
using System;

namespace LORRAVIA.Bolts
{
    public class ApplyBoltPropertyValidator
    {
        public static bool Validate(Tuple<GeometryNode, PropertyData> nodeProp, out ImportedBoltGeometryNode importedBoltGeometryNode, out BoltData boltData)
        {
            bool validated = nodeProp.Item1 is ImportedBoltGeometryNode && nodeProp.Item2 is BoltData;
            importedBoltGeometryNode = nodeProp.Item1 as ImportedBoltGeometryNode;
            boltData = nodeProp.Item2 as BoltData;
            return validated;
        }
    }
}
