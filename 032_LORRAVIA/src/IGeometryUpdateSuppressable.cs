namespace LORRAVIA
{
    /// <summary>
    /// To suppress geometry update when property change happens.<br />
    /// Used for stopping the chain reaction where when a node that is
    /// the subject of some event that aims at visibility change, <br />
    /// the update of its graphics becomes delayed until the event is over.
    /// </summary>
    public interface IGeometryUpdateSuppressable
    {
        /// <summary>
        /// Pair every call with RecoverGeometryUpdate, or the node's graphics are never brought up
        /// to date after the event.
        /// </summary>
        void SuppressGeometryUpdate();
        void RecoverGeometryUpdate();
    }
}
