namespace LORRAVIA
{
    /// <summary>
    /// Interface for INodeSearchTerm, contains ENUM for kind, default is SoftCompare for string values.
    /// </summary>
    public interface INodeSearchTerm
    {
        /// <summary>
        /// Selects how a search term is compared against stage dictionary nodes.
        /// </summary>
        NodeSearchTermKind Kind { get; }
    }
}
