using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA.Piles;

namespace LORRAVIA.ImportPilesFromCSV
{
    /// <summary>
    ///     Class to convert Line geometry vs ImportProperty table into pile/Import Property groups.
    /// </summary>
    /// <remarks>
    ///     It is assumed that the every ImportProperty in table is a unique instance.
    /// </remarks>
    public static class PileEntriesCreator
    {
        /// <summary>
        ///     Converts rows to ImportedPileEntries.
        /// </summary>
        /// <param name="rows">Row values.</param>
        /// <param name="stages">RFC document stages.</param>
        /// <param name="offset">Offset to apply to geometry start and end points.</param>
        /// <returns>List of ImportedPileEntries. IF the rows input is null or the stage input is null, this will return an empty list.</returns>
        public static List<ImportedPileEntry> GetPileEntriesFromRows(IReadOnlyList<(LineSegmentStructuralElementGeometry geom, object property, object install, object removal)> rows, IReadOnlyObservableCollection<Stage> stages, Vector3D offset)
        {
            // Null input produces an empty list rather than an error.
            if (rows == null || stages == null)
                return new List<ImportedPileEntry>();

            var groups = new List<ImportedPileEntry>();
            // Malformed rows are skipped silently: a null geometry, a property that is not
            // PFPData, or a value that is not a Stage. The result can therefore be shorter than
            // the input.
            foreach ((LineSegmentStructuralElementGeometry geom, object propObj, object installObj, object removalObj) in rows)
            {
                if (geom == null)
                    continue;

                if (!(propObj is PFPData pileProperty))
                    continue;

                if (!(installObj is Stage installStage))
                    continue;

                if (!(removalObj is Stage removalStage))
                    continue;

                // Each row gets its own ImportedPileProperty, so rows are grouped by property
                // instance only if equality is defined on more than the reference.
                var piledata = new ImportedPileProperty(stages, pileProperty, installStage, removalStage);
                var updatedGeom = ApplyOffset(geom, offset);

                groups.Add(new ImportedPileEntry(updatedGeom, piledata));
            }

            return groups;
        }

        /// <summary>
        ///     Applied offset to piles geometry, by translating both end starting and end points.
        /// </summary>
        /// <param name="geom">pile geometry.</param>
        /// <param name="offset">offset to apply.</param>
        /// <returns>Pile geometry with offset applied.</returns>
        private static LineSegmentStructuralElementGeometry ApplyOffset(LineSegmentStructuralElementGeometry geom, Vector3D offset)
        {
           
            // Returns a new geometry and leaves the input unchanged. For example, a start of (1,
            // 2, 3) with an offset of (10, 0, -1) becomes (11, 2, 2).
            return new LineSegmentStructuralElementGeometry(new Point3D(geom.StartX + offset.X, geom.StartY + offset.Y,geom.StartZ + offset.Z),
                                                            new Point3D(geom.EndX   + offset.X, geom.EndY   +offset.Y, geom.EndZ     + offset.Z));
        }
    }


    public static class ImportedPilesGroupsCreator
    {
        /// <summary>
        /// Groups geometries by property using the dictionary's key equality and keeps the input
        /// order within each group. Null input gives an empty dictionary.
        /// </summary>
        public static Dictionary<ImportedPileProperty, List<LineSegmentStructuralElementGeometry>> GetPilesGroups(IEnumerable<ImportedPileEntry> entries)
        {
            if (entries == null)
                return new Dictionary<ImportedPileProperty, List<LineSegmentStructuralElementGeometry>>();

            var groups = new Dictionary<ImportedPileProperty, List<LineSegmentStructuralElementGeometry>>();
            foreach (ImportedPileEntry entry in entries)
            {
                if (!groups.TryGetValue(entry.Property, out List<LineSegmentStructuralElementGeometry> geoms))
                {
                    geoms = new List<LineSegmentStructuralElementGeometry>();
                    groups.Add(entry.Property, geoms);
                }

                geoms.Add(entry.Geometry);
            }

            return groups;
        }
    }
}
