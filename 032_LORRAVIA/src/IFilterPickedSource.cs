namespace LORRAVIA
{
    /// <summary>
    /// Used to protect not just the entities that user pick,<br />
    /// but also entities that QA and support team pick only, if filtering any selected entities shall take place.
    /// </summary>
    public interface IFilterPickedSource
    {
        /// <summary>
        /// The list and the viewport are asked separately, so an entity can stay in one and be
        /// filtered from the other.
        /// </summary>
        bool getShowInListJustPicked();
        bool getShowInViewportJustPicked();
    }
}
