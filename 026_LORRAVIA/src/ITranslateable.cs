using System.Collections.Generic;

namespace LORRAVIA {

    /// <summary>
    /// Translateable interface for translating geometries or leaving an offset copy behind
    /// </summary>
    public interface ITranslateable
    {
        /// <summary>
        /// Translate method.  Translates a shape a x and y off set.  This may be on a shape or a cloned shape
        /// </summary>
        /// <param name="offset">Vector of x and y offsets</param>
        /// <param name="showingIntersectedVertices">Indicates if the polygon shape is showing snapped vertices</param>
        void Translate(LORRAVIA2DVector offset,bool showingIntersectedVertices);

        /// <summary>
        /// Generates clones of the geometry node of which implements the LORRAVIA.ITranslateable interface
        /// This then surrenders ungoverned responsibility for that instance to the caller.
        /// The abstraction user must ensure that only one clone is generated and that the original item
        /// is in a restored state upon regaining its abstracted control from the app user.
        /// </summary>
        /// <returns></returns>
        IEnumerable<CAD2DGeometryNode> GenerateNodeClones();

        /// <summary>
        /// Resets the original geometry to its translated cloned value.  This also surrenders ungoverned
        /// responsibility for that instance to the caller.  If the LORRAVIA.ITranslatable abstraction uses a clone
        /// or clones, it is the union of those over-written original values that represent the actual value
        /// on a runtime restoration from cloned values.
        /// </summary>
        void RestoreFromClones();

        /// <summary>
        /// Reverts the original value when user escapes the translation.  If the abstraction user lets go of the
        /// instance, the abstraction must remove the LORRAVIA.ITranslateable abstraction from those instances such that any calls
        /// to this method should be a no-op.
        /// </summary>
        void ClearClonedNodes();

        /// <summary>
        /// This gets the rough center 
        /// </summary>
        /// <returns></returns>
        LORRAVIA2DPoint GetRoughCenter();

        /// <summary>
        /// Gets the original nodes that can translateable interface tracks
        /// </summary>
        /// <returns>A list of original nodes</returns>
        IList<CADNode> GetOriginalNodes();
    }


}
