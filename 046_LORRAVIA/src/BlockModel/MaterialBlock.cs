/*
 * Adds a material name to a block and writes it after Location and Size in the binary record.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.IO;

namespace BlockModel
{
	public class MaterialBlock: BaseBlock
	{
		public string Material = "";

		public override void Serialize(BinaryWriter w)
		{
			base.Serialize(w);
			w?.Write(Material);
		}

		public override void Deserialize(BinaryReader r)
		{
			base.Deserialize(r);
			if (r != null)
			{
				Material = r.ReadString();
			}
		}
	}
}
