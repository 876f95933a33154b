namespace BlockModelSerializerManaged
{
	/// <summary>
	/// Hands the writer the blocks to write, one index at a time: TestNextIndex moves to the next
	/// block and tells whether there is one, GetNextIndex returns it.
	/// </summary>
	public abstract class BlockModelGlobalIndexSetMan
	{
		public abstract Index GetNextIndex();
		public abstract bool TestNextIndex();
	}
}
