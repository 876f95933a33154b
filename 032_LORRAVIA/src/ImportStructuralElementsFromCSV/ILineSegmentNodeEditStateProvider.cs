using System.Collections.Generic;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Converts feature properties to a list of property data
    /// </summary>
    public interface ILineSegmentNodeEditStateProvider
    {
        /// <summary>
        /// Gives the starting edit state for a node, before any user changes.
        /// </summary>
        LineSegmentNodeEditState GetInitialState(LineSegmentStructuralElementGeometryNode node);
        /// <summary>
        /// Takes an untyped sequence and returns only the property data the provider accepts.
        /// </summary>
        IReadOnlyList<PropertyData> Filter(System.Collections.IEnumerable source);

        string PropertyLabel { get; }
    }
}
