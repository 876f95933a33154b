using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// A dimension of strings stored as 16-bit codes. The code table goes into the file with the
	/// dimension (as JSON with "stringToInt" and "intToString"), so the file can be read back
	/// without it.
	/// </summary>
	public abstract class DimHandlerSimpleImplInt16WithStringMap : DimHandlerSimpleImpl<short>
	{
		private readonly List<string> _indexToString;
		private readonly Dictionary<string, short> _stringToIndex;

		protected DimHandlerSimpleImplInt16WithStringMap(List<string> indexToString, Dictionary<string, short> stringToIndex, string dataName) : base(dataName, INT16_VALUES)
		{
			_indexToString = indexToString;
			_stringToIndex = stringToIndex;
		}

		public override string Arbitrary
		{
			get
			{
				var map = new JObject();
				map["stringToInt"] = JObject.FromObject(_stringToIndex);
				map["intToString"] = JArray.FromObject(_indexToString);
				return map.ToString(Newtonsoft.Json.Formatting.None);
			}
		}

		protected override void Write(BinaryWriter writer, short data)
		{
			writer.Write(data);
		}

		protected override short Read(BinaryReader reader)
		{
			return reader.ReadInt16();
		}
	}
}
