namespace LORRAVIA
{
	/****************************************************************************************************
	 * Context for an entity that lies wholly within the cross box
	 ***************************************************************************************************/
	public class CompletelyInsideEntityIntersectionContext : EntityIntersectionContext
	{
		public CompletelyInsideEntityIntersectionContext(RFC2DEntity entity)
			: base(entity)
		{
		}
	}
}
