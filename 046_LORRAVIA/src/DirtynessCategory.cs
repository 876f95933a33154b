/*
 * Lists categories of geometry defects, each with a display text and a file label.
 */
namespace LORRAVIA
{
    public enum DirtynessCategory
    {
        [DescriptionWithFileLabel("Hole", "Hole")]
        HOLE,
        [DescriptionWithFileLabel("Near-Degeneracy", "NearDegeneracy")]
        NEAR_DEGENERACY,
        [DescriptionWithFileLabel("Near-Folding", "NearFolding")]
        NEAR_FOLDING,
        [DescriptionWithFileLabel("Self-Intersection", "SelfIntersection")]
        SELF_INTERSECTION,
        [DescriptionWithFileLabel("Non-Manifold", "NonManifold")]
        NON_MANIFOLD,
        /// <summary>
        /// With no explicit values, NUM_CATEGORIES takes 5, the number of categories before it.
        /// </summary>
        [DescriptionWithFileLabel("NumCategories", "NumCategories")]
        NUM_CATEGORIES
    }
}
