namespace BlockModelSerializerManaged
{
	/// <summary>
	/// The (i, j, k) position of one block in a block model file.
	/// </summary>
	public struct Index
	{
		public Index(int i, int j, int k)
		{
			this.i = i;
			this.j = j;
			this.k = k;
		}

		public int i;
		public int j;
		public int k;
	}
}
