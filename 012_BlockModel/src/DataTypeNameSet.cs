using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockModel
{
	/// <summary>
	/// A class that is designed to build a set of datatypes. This is largely done
	/// so that names of data are standardized across the project when the project has
	/// multiple digital twins attempting to communicate.
	/// </summary>
	public abstract class DataTypeNameSet
	{
		/// <summary>
		/// Null until the constructor has run DumpSet.
		/// </summary>
		public IEnumerable<DataTypeName> GetAllNames => this.registeredNames.AsReadOnly();
		public DataTypeName NameFromString(String name)
		{
			return this.registeredNames.FirstOrDefault(x => x.Name == name);
		}
		/// <summary>
		/// Names register in a shared static helper until a subclass instance takes them. A
		/// duplicate discards every pending name before throwing.
		/// </summary>
		protected static DataTypeName BuildName(string nameToUse)
		{
			var impl = new DataTypeNameImpl(nameToUse);
			if (helper.registeredNamesString.Contains(nameToUse))
			{
				helper = new DataTypeNameBuilderHelper();
				throw new ArgumentException("Duplicate Names attempted to be added");
			}
			helper.registeredNamesString.Add(impl);
			helper.registeredNames.Add(impl);
			return impl;
		}
		/// <summary>
		/// This should be static across all datatypeNameSets.
		/// </summary>
		private static DataTypeNameBuilderHelper helper = new DataTypeNameBuilderHelper();
		private class DataTypeNameBuilderHelper
		{
			public HashSet<String> registeredNamesString;
			public List<DataTypeName> registeredNames;
			public DataTypeNameBuilderHelper()
			{
				this.registeredNamesString = new HashSet<String>();
				this.registeredNames = new List<DataTypeName>();
			}
			/// <summary>
			/// Hands over the pending list and starts a new helper, so each set gets only the names
			/// built since the last set.
			/// </summary>
			public void DumpSet(DataTypeNameSet toDumpTo)
			{
				toDumpTo.registeredNames = this.registeredNames;
				helper = new DataTypeNameBuilderHelper();
			}
		}
		protected List<DataTypeName> registeredNames;
		protected DataTypeNameSet()
		{
			helper.DumpSet(this);
		}
		public abstract class DataTypeName
		{
			public string Name { get; }
			/// <summary>
			/// Throws NullReferenceException when converting a null name, such as a failed
			/// NameFromString lookup.
			/// </summary>
			public static implicit operator string(DataTypeName data)
			{
				return data.Name;
			}
			protected DataTypeName(string name)
			{
				Name = name;
			}
		}

		private class DataTypeNameImpl : DataTypeName
		{
			public DataTypeNameImpl(String name) : base(name)
			{ }
		}
	}
}
