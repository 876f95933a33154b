namespace LORRAVIA
{
	/****************************************************************************************************
	 * Context for a line whose end points are within the cross box
	 ***************************************************************************************************/
	public class EndPointIntersectionContext : EntityIntersectionContext
	{
		/// <summary>
		/// True when the matched end point is the line's first point, false for its last.
		/// </summary>
		public bool IsFirstPoint { get; private set; }

		public EndPointIntersectionContext(RFC2DEntity entity, bool isFirstPoint)
			: base(entity)
		{
			IsFirstPoint = isFirstPoint;
		}
	}

}
