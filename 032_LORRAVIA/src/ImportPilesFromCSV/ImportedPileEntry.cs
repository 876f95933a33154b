using LORRAVIA.Piles;

namespace LORRAVIA.ImportPilesFromCSV
{
    //This class represents one row of bulk import file data, including the geometry itself, and the property.
    public class ImportedPileEntry
    {
        public LineSegmentStructuralElementGeometry Geometry { get; }
        public ImportedPileProperty Property { get;}

        public ImportedPileEntry(LineSegmentStructuralElementGeometry geometry, ImportedPileProperty property)
        {
            // Both parts are required, so an entry never holds a null geometry or a null property.
            Geometry = geometry ?? throw new System.ArgumentNullException(nameof(geometry));
            Property = property ?? throw new System.ArgumentNullException(nameof(property));
        }
    }
}
