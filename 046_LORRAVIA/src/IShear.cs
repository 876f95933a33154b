/*
 * Contract for objects that supply an RFCPropertyTree through GetShearTree.
 */
namespace LORRAVIA
{
	public interface IShear
	{
		RFCPropertyTree GetShearTree();
	
	}

	
}
