namespace LORRAVIA
{
	/****************************************************************************************************
	 * Context for a vertex of an entity that lies within the cross box
	 ***************************************************************************************************/
	public class VertexIntersectionContext : EntityIntersectionContext
	{
		/// <summary>
		/// Index of the vertex in the entity's polyline.
		/// </summary>
		public int VertexIndex { get; private set; }

		public VertexIntersectionContext(RFC2DEntity entity, int vertexIndex)
			: base(entity)
		{
			VertexIndex = vertexIndex;
		}
	}
}
