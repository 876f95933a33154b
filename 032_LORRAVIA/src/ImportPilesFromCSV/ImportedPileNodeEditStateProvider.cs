using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.ImportStructuralElementsFromCSV;
using LORRAVIA.Piles;

namespace LORRAVIA.ImportPilesFromCSV
{
    public class ImportedPileNodeEditStateProvider : ILineSegmentNodeEditStateProvider
    {
        public LineSegmentNodeEditState GetInitialState(LineSegmentStructuralElementGeometryNode node)
        {
            // Returns null for nodes that are not imported piles, so callers must handle a null
            // state.
            if (!(node is ImportedPileGeometryNode typedNode))
                return null;

            return new LineSegmentNodeEditState(typedNode.Property.StagingSettings.InstallStage,
                                                typedNode.Property.StagingSettings.RemovalStage,
                                                typedNode.Property.ImportedPileData, typedNode.PFPAppProps.AutoRemoveInExcavated);
        }

        /// <summary>
        ///     Casts elements to PFPData, and then cast them to PropertyData.
        ///     This will also filter out all objects that are not of type PFPData.
        /// </summary>
        public IReadOnlyList<PropertyData> Filter(IEnumerable source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Items that are not PFPData are dropped silently. An empty list is valid output.
            return source.OfType<PFPData>().Cast<PropertyData>().ToList();
        }

        public string PropertyLabel => "Pile Property:";
    }
}
