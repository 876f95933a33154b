/*
 * Pairs one bolt's geometry with its imported property and applies the given translation to the
 * geometry when the entry is built.
 */
using LORRAVIA.Bolts;
using devDept.Geometry;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public class ImportedBoltEntry
    {
        public ImportedBoltGeometryData GeomData { get; set; }

        public ImportedBoltProperty BoltProperty { get; }

        public ImportedBoltEntry(ImportedBoltGeometryData geomData, ImportedBoltProperty boltProp, Translation translation)
        {
            GeomData = geomData;
            GeomData.ApplyOffset(translation);
            BoltProperty = boltProp;
        }
    }
}
