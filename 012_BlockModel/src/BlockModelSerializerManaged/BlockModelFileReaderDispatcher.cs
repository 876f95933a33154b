using System.Collections.Generic;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// Chooses, from a file's header, the handlers that receive the values read. A dimension no
	/// handler is named after is skipped.
	/// </summary>
	public abstract class BlockModelFileReaderDispatcher
	{
		public abstract List<DimHandler> dispatchHandlers(BlockModelHeader bmHeader);
	}
}
