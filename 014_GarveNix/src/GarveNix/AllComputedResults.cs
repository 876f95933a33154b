
/*
 * Concrete results container; stores the project that base-class lookups read.
 */
namespace GarveNix {
    public class AllComputedResults : ComputedResultsBase {
		public AllComputedResults(GarveNixProject proj) {
			proj_ = proj;
		}
    }
}
