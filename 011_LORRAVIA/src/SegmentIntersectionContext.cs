namespace LORRAVIA
{
	/****************************************************************************************************
	 * Context for a segment of an entity that the cross box meets
	 ***************************************************************************************************/
	public class SegmentIntersectionContext : EntityIntersectionContext
	{
		/// <summary>
		/// Index of the segment, which starts at the vertex of the same index.
		/// </summary>
		public int SegmentIndex { get; private set; }

		public SegmentIntersectionContext(RFC2DEntity entity, int segmentIndex)
			: base(entity)
		{
			SegmentIndex = segmentIndex;
		}
	}
}
