/*
 * Holds a list of blocks and optional parameters, and stores them in a tagged binary layout where
 * each section starts with a marker string, "NULL" when the section is absent. Clone and CopyTo
 * reuse that layout: they serialise into a MemoryStream and deserialise into the target, so a copy
 * is as deep as the blocks' own Serialize methods make it. BlockModelWithMaterial appends a
 * material-to-index map after the base sections. EstimateRotationInXY is a standalone helper that
 * estimates the XY rotation of a point set.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Concurrent;

namespace BlockModel
{
	//--------------------------------------------------
	public class BlockModel<TBlock> : ICloneable
		where TBlock : BaseBlock, new()
	{
		public const string NullString = "NULL";

		public BlockModel(int cap = -1)
		{
			// A negative cap, the default, leaves the list's initial capacity to the runtime.
			Blocks = cap >= 0 ? new List<TBlock>(cap) : new List<TBlock>();
		}

		public void SetBlockSize( (double,double,double) size)
		{
			// Gives every block the same size by writing the tuple items in place.
			Blocks?.ForEach(block=>
			{
				block.Size.Item1 = size.Item1;
				block.Size.Item2 = size.Item2;
				block.Size.Item3 = size.Item3;
			});
		}

		public static bool EstimateRotationInXY(IEnumerable<Point3D> pts, out OrientedBoundingRect obr, out double rad, double is_zero_tolerance = 1e-9)
		{
			// Returns false with obr null and rad NaN for null or empty input, when the rectangle
			// cannot be built, or when it yields no axes.
			obr = null;
			rad = double.NaN;
			if (pts == null || !pts.Any())
			{
				return false;
			}

			try
			{
				obr = new OrientedBoundingRect((IList<Point2D>)pts.ToArray());
			}
			catch (Exception)
			{
				return false;
			}

			var axes = obr.GetAxis();
			if (axes == null || !axes.Any())
			{
				return false;
			}

			// As soon as any axis is longer than the tolerance, the XY angle of the first axis is
			// taken; if all axes are near zero, rad stays NaN and the method returns false.
			foreach (var axis in axes)
			{
				if (!(CustomVector.AbsDist(axis.AsPoint, Point2D.Origin) < is_zero_tolerance))
				{
					rad = new Vector3D(axes[0].X, axes[0].Y, 0).AngleInXY;
					break;
				}
			}
			return !double.IsNaN(rad);
		}

		//--------------------------------------------------

		public List<TBlock> Blocks {get; private set;}
		public IBlockModelParameters Parameters { get; set; }

		//--------------------------------------------------
		//IO-related

		public virtual void Serialize(BinaryWriter w)
		{
			if (w == null)
			{
				return;
			}

			// Layout: "NULL", or "Blocks" followed by the Int32 count and each block; then "NULL",
			// or the parameters' full type name followed by their own data.
			if (Blocks == null)
			{
				w.Write(NullString);
			}
			else
			{
				w.Write("Blocks");
				w.Write(Blocks.Count);
				foreach (var block in Blocks)
				{
					block.Serialize(w);
				}
			}

			if (Parameters == null)
			{
				w.Write(NullString);
			}
			else
			{
				w.Write(Parameters.GetType().FullName);
				Parameters.Serialize(w);
			}
		}
		public virtual void Deserialize(BinaryReader r)
		{
			if (r == null)
			{
				return;
			}
			// Any string other than "NULL" is taken as the block section tag; when it is "NULL",
			// Blocks keeps its current value.
			if (!r.ReadString().Equals(NullString))
			{
				var count = r.ReadInt32();
				Blocks = new List<TBlock>(count);
				for (var i = 0; i < count; i++)
				{
					var block = new TBlock();
					block.Deserialize(r);
					Blocks.Add(block);
				}
			}

			// Type.GetType returns null for a name it cannot resolve, such as the "NULL" marker,
			// and Parameters is then left unchanged. A resolved type needs a parameterless
			// constructor for Activator.
			var t = Type.GetType(r.ReadString());
			if (t != null && Activator.CreateInstance(t) is IBlockModelParameters param)
			{
				param.Deserialize(r);
				Parameters = param;
			}
		}

		public virtual object Clone()
		{
			// Capacity equals the block count; the blocks themselves are filled in by the
			// serialisation round trip in CopyTo.
			var bm = new BlockModel<TBlock>(Blocks == null ? 0 : Blocks.Count);
			CopyTo(bm);
			return bm;
		}

		public void CopyTo(BlockModel<TBlock> model)
		{
			if (model == null)
			{
				return;
			}
			// When Blocks is null the stream is null, which using accepts, and the target model is
			// left untouched.
			using (var stream = copyToStream())
			{
				model.readFromStream(stream);
			}
		}

		protected MemoryStream copyToStream()
		{
			if (Blocks == null)
			{
				return null;
			}

			// The initial capacity is one default block's serialized length times the count. E.g.
			// a MaterialBlock with empty Material takes 49 bytes (six doubles plus a one-byte
			// string length), so 100 blocks give 4900; the stream grows if the real data is
			// longer.
			var stream = new MemoryStream((int)sizeOfBlock() * Blocks.Count);
			// The writer is not disposed, because disposing it would also close the stream that is
			// returned.
			var writer = new BinaryWriter(stream);
			Serialize(writer);

			// Rewinds so the reader in readFromStream starts at the first byte.
			if (stream.Length > 0)
				stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		protected void readFromStream(MemoryStream stream)
		{
			if (stream != null)
			{
				Deserialize(new BinaryReader(stream));
			}
		}

		protected long sizeOfBlock()
		{
			// Measures how many bytes Serialize writes for a freshly constructed block.
			var writer = new BinaryWriter(new MemoryStream());
			new TBlock().Serialize(writer);
			return writer.BaseStream.Length;
		}
	}

	//--------------------------------------------------

	public class BlockModelWithMaterial : BlockModel<MaterialBlock>
	{
		public Dictionary<string, short> MaterialIDToIndex; //index-0 based

		public BlockModelWithMaterial(int cap = 0)
			: base(cap)
		{
		}

		/// <summary>
		/// Builds a new map on every access, adding each block under its Material string.
		/// </summary>
		public KeyedList<string, MaterialBlock> MaterialToBlocks
		{
			get
			{
				var map = new KeyedList<string, MaterialBlock>(0);

				foreach (var block in Blocks)
				{
					map.Add(block.Material, block);
				}
				return map;
			}
		}


		/// <summary>
		/// The material map is written after all base sections, so Deserialize reads the base data
		/// first; the Int16 values pair with ReadInt16.
		/// </summary>
		public override void Serialize(BinaryWriter w)
		{
			base.Serialize(w);
			if (w == null)
			{
				return;
			}
			if (MaterialIDToIndex == null)
			{
				w.Write(NullString);
			}
			else
			{
				w.Write("MaterialIDToIndex");
				w.Write(MaterialIDToIndex.Count);
				foreach (var pair in MaterialIDToIndex)
				{
					w.Write(pair.Key);
					w.Write(pair.Value);
				}
			}
		}

		public override void Deserialize(BinaryReader r)
		{
			base.Deserialize(r);
			if (r == null)
			{
				return;
			}

			if (!r.ReadString().Equals(NullString))
			{
				var count = r.ReadInt32();
				MaterialIDToIndex = new Dictionary<string, short>(count);
				for (var i = 0; i < count; i++)
				{
					var mat = r.ReadString();
					var index = r.ReadInt16();
					MaterialIDToIndex[mat] = index;
				}
			}
		}

		public override object Clone()
		{
			// Overridden so the clone is a BlockModelWithMaterial, and CopyTo's virtual
			// Deserialize call also restores MaterialIDToIndex.
			var bm = new BlockModelWithMaterial(Blocks == null ? 0 : Blocks.Count);
			CopyTo(bm);
			return bm;
		}
	}
}
