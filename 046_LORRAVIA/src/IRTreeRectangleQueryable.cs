using Dallatix.RTree;
using System.Collections.Generic;

namespace LORRAVIA
{
	/// <summary>
	/// Interface for models that are queryable, via R-Tree, for potential hits of a given rectangular area.
	/// </summary>
	public interface IRTreeRectangleQueryable
	{
		/// <summary>
		/// The R-tree stores int payloads. GetRTreeHitsBox hands back those indices as candidates
		/// whose boxes touch the query rectangle, so each one still needs an exact geometric test.
		/// </summary>
		RTree<int> RTree { get; }

		/// <summary>
		/// Query potential segment hits of the <see cref="RfcLinePath"/>, in its index space, via the provided <see cref="Rectangle"/>.
		/// </summary>
		/// <param name="box">The <see cref="Rectangle"/> to use for the query.</param>
		/// <returns>A <see cref="List{Int32}"/> of indices into the given <see cref="RfcLinePath"/> as returned by <see cref="RTree"/>.</returns>
		List<int> GetRTreeHitsBox(Rectangle box);
	}
}
