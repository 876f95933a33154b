/*
 * Base of the block hierarchy: a three-coordinate Location written and read as three doubles.
 * Derived classes extend the record by calling these methods first.
 */
using System.Collections.Concurrent;
using EntityOperators;
using System.IO;

namespace BlockModel
{
	public class Origin
	{
		public (double,double,double) Location = (0,0,0);

		public virtual void Serialize(BinaryWriter w)
        {
			if (w != null)
			{
				w.Write(this.Location.Item1);
				w.Write(this.Location.Item2);
				w.Write(this.Location.Item3);
			}
        }

		public virtual void Deserialize(BinaryReader r)
        {
			if (r != null)
			{
				this.Location.Item1 = r.ReadDouble();
				this.Location.Item2 = r.ReadDouble();
				this.Location.Item3 = r.ReadDouble();
			}
		}
	}
}
