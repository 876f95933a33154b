using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// The abstract base for node result contexts, which store the raw results for a collection of sample points
    /// </summary>
    public abstract class FieldPointNodeResultsContext
    {
        /// <summary>
        /// The CAD context of the node
        /// </summary>
        protected CADProjectViewContext _viewContext;
        /// <summary>
        /// The node
        /// </summary>
        protected FieldPointNode _parentNode;

        /// <summary>
        /// The node results computed according to their current settings
        /// </summary>
        public List<double> RawResults { get; private set; } = new List<double>();

        /// <summary>
        /// Constructs the abstract base for node result contexts
        /// </summary>
        /// <param name="viewContext">The CAD context of the node</param>
        /// <param name="parentNode">The node whose results are being constructed</param>
        public FieldPointNodeResultsContext(CADProjectViewContext viewContext, FieldPointNode parentNode)
        {
            // The view context and node are stored for the subclasses, which compute the results.
            _viewContext = viewContext;
            _parentNode = parentNode;
        }

        /// <summary>
        /// Recompute the raw results (RawResults) using the supplied context resolver
        /// </summary>
        /// <param name="contextResolver"></param>
        public abstract void RecomputeRawResults(IGraphableContextResolver contextResolver);
        /// <summary>
        /// Recompute the raw results (RawResults)
        /// </summary>
        public abstract void RecomputeRawResults();

        /// <summary>
        /// Get a copy of this context; should copy over all necessary settings from this FieldPointNodeResultsContext
        /// </summary>
        /// <returns></returns>
        public abstract FieldPointNodeResultsContext GetDeepCopy();
    }
}
