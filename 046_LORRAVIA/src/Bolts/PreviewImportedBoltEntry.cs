/*
 * Pairs a bolt's geometry with its property data. The coordinate constructor builds the geometry
 * and delegates to the other constructor, which rejects null for either part. The geometry is
 * fixed once set, while BoltProperty can be replaced.
 */
using System;

namespace LORRAVIA.Bolts
{
    public class PreviewImportedBoltEntry
    {
        public ImportedBoltGeometryData GeometryData { get; private set; }
        public BoltData BoltProperty { get; set; }
        public PreviewImportedBoltEntry(double startX, double startY, double startZ, double endX, double endY,
            double endZ, BoltData property) : this(new ImportedBoltGeometryData(startX, startY, startZ, endX, endY, endZ), property)
        {

        }

        public PreviewImportedBoltEntry(ImportedBoltGeometryData geomData, BoltData property)
        {
            if (geomData == null || property == null)
            {
                throw new ArgumentNullException("Geometry Data and Bolt Data cannot be null.");
            }

            this.GeometryData = geomData;
            this.BoltProperty = property;
        }
    }
}
