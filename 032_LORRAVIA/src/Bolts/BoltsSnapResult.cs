/*
 * Holds a snapping outcome: the number of unsnapped bolts, the snapped bolts' geometry data, and a
 * list of location-found flags.
 */
using System.Collections.Generic;

namespace LORRAVIA.Bolts
{
    public class BoltsSnapResult
    {
        public int UnsnappedBoltsNum { get; set; }
        public List<ImportedBoltGeometryData> SnappedBoltsData { get; } = new List<ImportedBoltGeometryData>();
        public List<bool> SnappingLocationFound { get; } = new List<bool>();
    }
}
