namespace LORRAVIA
{
    /// <summary>
    /// Intended to be used by GeometryViewModel in clean-up routine when pruning stages due to rollback.<br />
    /// Clean-up user registered on GeometryViewModel including its internal attribues, clean those that have been registered by CADProjectViewContext
    /// that deriving CLass CADGraphicsCache.
    /// </summary>
    public interface IViewContextRenderingResourcesCleanable
    {
        /// <summary>
        /// Takes the view context because the resources being cleaned were registered by it, not by
        /// the view.
        /// </summary>
        void CleanUp(CADProjectViewContext viewContext, GeometryViewModel view);
    }
}
