/*
 * Parses CSV rows into MaterialBlock objects batch by batch. The Assign methods map columns to
 * location, size and material, and createTask builds the parsing work for one batch of lines. A
 * row becomes a block only if its material cell is non-empty and every registered numeric column
 * parses as a double.
 */
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using LORRAVIA;

namespace BlockModel
{
	public class BlockModelCSVParser: AsyncColumnAssignedCSVReader<MaterialBlock, double>
	{
		public int ColumnMaterial {get; private set;} = -1;

		public BlockModelCSVParser(string path, int batch_size = 100)
			: base(path, 6, batch_size, int.MaxValue)
		{
		}

		protected override Task<List<MaterialBlock>> createTask(IList<string> txts, int cap = 0)
		{
			// Returns null for an empty batch or when validateDelimiters fails; otherwise the task
			// is built but not started.
			if (txts == null || !txts.Any() || !validateDelimiters())
			{
				return null;
			}

			var tsk = new Task<List<MaterialBlock>>(()=> {
				var data = new List<MaterialBlock>(cap);
				foreach (var row in txts.Where(row => !string.IsNullOrEmpty(row)))
				{
					var split = row.Split(Delimiters);
					// Rows without a non-empty material cell are skipped before any number is
					// parsed.
					if (!split.IsValidIndex(ColumnMaterial) || string.IsNullOrEmpty(split[ColumnMaterial]))
					{
						continue;
					}

					var block = new MaterialBlock{Material = split[ColumnMaterial]};
					// All stops at the first missing or unparsable column, and the block is then
					// dropped. E.g. with a comma delimiter, material in column 6 and columns 0-5
					// mapped to X, Y, Z and the sizes, "10,20,5,2,2,2,ORE" gives a block at
					// (10,20,5) sized (2,2,2).
					var pass = _columnToMethod.All(
						kv =>
						{
							var val = double.NaN;
							var matched = split.IsValidIndex(kv.Item1) && double.TryParse(split[kv.Item1], out val);
							if (matched)
							{
								kv.Item2.Invoke(block, val);
							}
							return matched;
						});
					if (pass)
					{
						data.Add(block);
					}
				}
				return data;
			});
			return tsk;
		}

		/// <summary>
		/// Each Assign method registers a setter for one tuple item, which makes that column
		/// required in every row.
		/// </summary>
		public void AssignColumnToX(int col)
		{
			void update(MaterialBlock mb, double d)
			{mb.Location.Item1 = d;}
			assignColumnToUpdateMethod(col, update);
		}
		public void AssignColumnToY(int col)
		{
			void update(MaterialBlock mb, double d)
			{mb.Location.Item2 = d;}
			assignColumnToUpdateMethod(col, update);
		}
		public void AssignColumnToZ(int col)
		{
			void update(MaterialBlock mb, double d)
			{mb.Location.Item3 = d;}
			assignColumnToUpdateMethod(col, update);
		}
		public void AssignColumnToSizeX(int col)
		{
			void update(MaterialBlock mb, double d)
			{mb.Size.Item1 = d;}
			assignColumnToUpdateMethod(col, update);
		}
		public void AssignColumnToSizeY(int col)
		{
			void update(MaterialBlock mb, double d)
			{mb.Size.Item2 = d;}
			assignColumnToUpdateMethod(col, update);
		}
		public void AssignColumnToSizeZ(int col)
		{
			void update(MaterialBlock mb, double d)
			{mb.Size.Item3 = d;}
			assignColumnToUpdateMethod(col, update);
		}
		/// <summary>
		/// Material is kept apart from the numeric setters and is checked before them.
		/// </summary>
		public void AssignColumnToMaterial(int col)
		{
			ColumnMaterial = col;
		}
	}
}
