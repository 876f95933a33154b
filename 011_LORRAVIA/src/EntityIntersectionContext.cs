namespace LORRAVIA
{
	/****************************************************************************************************
	 * Context for an entity found by a cross box or a pick
	 ***************************************************************************************************/
	public class EntityIntersectionContext
	{
		public RFC2DEntity Entity { get; private set; }

		/// <summary>
		/// The node the entity draws.
		/// </summary>
		public CAD2DGeometryNode GeomNode => Entity?.Node;

		public EntityIntersectionContext(RFC2DEntity entity)
		{
			Entity = entity;
		}
	}
}
