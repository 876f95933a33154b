using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BlockModel;
using devDept.Geometry;
using RS3;
using Xunit;

namespace Tests.BlockModel
{
    /// <summary>
    /// The block model import as the importer wizard (020) runs it: the block centroids of a CSV
    /// file give the grid parameters (BlockModelEstimator), the parameters give the coordinate
    /// system (BuildCoords), and BlockModelCSVParser writes each row's values into the data type
    /// builders at the block index of its centroid.
    /// </summary>
    public class BlockModelImportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "bm-import-" + Guid.NewGuid().ToString("N"));

        public BlockModelImportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A grid of ni x nj x nk blocks of 10 x 5 x 2 m turned 30 degrees about the vertical:
        /// one row per block centroid, "X,Y,Z,Material,UCS" with a header line.
        /// </summary>
        private static List<(Point3D centroid, string material, double ucs)> Grid(int ni, int nj, int nk)
        {
            double a = 30 * Math.PI / 180;
            var rows = new List<(Point3D, string, double)>();
            for (int k = 0; k < nk; k++)
                for (int j = 0; j < nj; j++)
                    for (int i = 0; i < ni; i++)
                    {
                        double u = 100 + i * 10, v = 20 + j * 5;
                        var c = new Point3D(u * Math.Cos(a) - v * Math.Sin(a), u * Math.Sin(a) + v * Math.Cos(a), 50 + k * 2);
                        rows.Add((c, (i + j + k) % 2 == 0 ? "Granite" : "Schist", 100 + i + 10 * j + 100 * k));
                    }
            return rows;
        }

        private string WriteCsv(IEnumerable<string> lines)
        {
            string path = Path.Combine(_folder, "blocks.csv");
            File.WriteAllLines(path, new[] { "X,Y,Z,Material,UCS" }.Concat(lines), Encoding.UTF8);
            return path;
        }

        private static string Row(Point3D c, string material, string ucs)
        {
            return string.Join(",", c.X.ToString("R", CultureInfo.InvariantCulture), c.Y.ToString("R", CultureInfo.InvariantCulture),
                c.Z.ToString("R", CultureInfo.InvariantCulture), material, ucs);
        }

        /// <summary>
        /// The parse of CreateNewBlockModel: columns X, Y, Z at 0, 1, 2, Material at 3, UCS at 4,
        /// batches of 100 lines after the header, then the model from the builders.
        /// </summary>
        private static BlockModelNew Import(string csv, BlockModelParameters parameters, out BlockModelCSVParser parser)
        {
            var names = RS3BlockModelDataTypeNamesSingleton.Instance;
            var factory = new RS3BlockModelDataTypeFactory(names);
            var creators = factory.GetDataTypeBuilders(new[] { names.Material, names.UCS })
                .Select((c, n) => new BlockModelCSVParser.DataTypeBuilderToColumnIndex(3 + n, c)).ToList();
            var coords = BlockModelParameterSelectionViewModel.BuildCoords(parameters);
            parser = new BlockModelCSVParser(csv, 0, 1, 2, creators, coords, 100);
            parser.SetDelimiters(',');
            parser.NumberOfLinesToSkip = 1;
            parser.GetDataFromFile(new List<MaterialBlock>(), out string _);
            return new BlockModelNew(coords, new HashBasedIndexer(), creators.Select(x => x.creator.BuildDataType()));
        }

        [Fact]
        public void Csv_of_a_turned_grid_gives_its_parameters_and_every_block_its_values()
        {
            var rows = Grid(4, 3, 2);
            string csv = WriteCsv(rows.Select(r => Row(r.centroid, r.material, r.ucs.ToString(CultureInfo.InvariantCulture))));

            Assert.True(BlockModelEstimator.Estimate(rows.Select(r => r.centroid).ToList(), out var parameters, 0.001));
            Assert.Equal(30, parameters.RotationInXY * 180 / Math.PI, 6);
            Assert.Equal(10, parameters.MinBlockSizeI, 6);
            Assert.Equal(5, parameters.MinBlockSizeJ, 6);
            Assert.Equal(2, parameters.MinBlockSizeK, 6);
            Assert.Equal((4, 3, 2), (parameters.NumBlocksI, parameters.NumBlocksJ, parameters.NumBlocksK));

            var model = Import(csv, parameters, out var parser);

            Assert.False(parser.GetIndexError());
            Assert.Empty(parser.GetDataTypesWithInvalidNumericData());
            var names = RS3BlockModelDataTypeNamesSingleton.Instance;
            var material = (MaterialExample)model.TryGetDataType(names.Material);
            var ucs = (IValueHavingBlockModelQuery<double>)model.TryGetDataType(names.UCS);
            var indices = new HashSet<(int, int, int)>();
            foreach (var r in rows)
            {
                var index = model.Coordinates.WorldToIndex((r.centroid.X, r.centroid.Y, r.centroid.Z));
                indices.Add(index);
                Assert.Equal(r.material, material.GetValue(index));
                Assert.Equal(r.ucs, ucs.GetValue(index));
            }
            // One block a row: the centroids fall on distinct indices.
            Assert.Equal(rows.Count, indices.Count);
            Assert.Equal(rows.Count, model.IndicesInQuery().Count());
        }

        /// <summary>
        /// The wizard reads in batches of 100 lines, one task each, all writing into the same
        /// builders; every row must arrive whatever the batches' order.
        /// </summary>
        [Fact]
        public void A_file_of_many_batches_keeps_every_row()
        {
            var rows = Grid(20, 20, 10);
            string csv = WriteCsv(rows.Select(r => Row(r.centroid, r.material, r.ucs.ToString(CultureInfo.InvariantCulture))));
            Assert.True(BlockModelEstimator.Estimate(rows.Select(r => r.centroid).ToList(), out var parameters, 0.001));

            var model = Import(csv, parameters, out var parser);

            var names = RS3BlockModelDataTypeNamesSingleton.Instance;
            var material = (MaterialExample)model.TryGetDataType(names.Material);
            var ucs = (IValueHavingBlockModelQuery<double>)model.TryGetDataType(names.UCS);
            Assert.Equal(rows.Count, model.IndicesInQuery().Count());
            foreach (var r in rows)
            {
                var index = model.Coordinates.WorldToIndex((r.centroid.X, r.centroid.Y, r.centroid.Z));
                Assert.Equal(r.material, material.GetValue(index));
                Assert.Equal(r.ucs, ucs.GetValue(index));
            }
        }

        /// <summary>
        /// A row whose position does not parse is left out and flags the index error the wizard
        /// shows; a property cell that does not parse is left out and its column is named once;
        /// an empty property cell is only skipped.
        /// </summary>
        [Fact]
        public void Bad_rows_are_reported_and_left_out()
        {
            var rows = Grid(4, 3, 2);
            Assert.True(BlockModelEstimator.Estimate(rows.Select(r => r.centroid).ToList(), out var parameters, 0.001));
            var lines = rows.Select(r => Row(r.centroid, r.material, r.ucs.ToString(CultureInfo.InvariantCulture))).ToList();
            lines[1] = Row(rows[1].centroid, rows[1].material, "hard");
            lines[2] = Row(rows[2].centroid, rows[2].material, "soft");
            lines[3] = Row(rows[3].centroid, rows[3].material, "");
            lines[4] = "north" + lines[4].Substring(lines[4].IndexOf(','));
            string csv = WriteCsv(lines);

            var model = Import(csv, parameters, out var parser);

            Assert.True(parser.GetIndexError());
            Assert.Equal(new[] { RS3BlockModelDataTypeNames.UCSName }, parser.GetDataTypesWithInvalidNumericData());
            var names = RS3BlockModelDataTypeNamesSingleton.Instance;
            var material = (MaterialExample)model.TryGetDataType(names.Material);
            var ucs = (IValueHavingBlockModelQuery<double>)model.TryGetDataType(names.UCS);
            (int, int, int) At(int n) => model.Coordinates.WorldToIndex((rows[n].centroid.X, rows[n].centroid.Y, rows[n].centroid.Z));
            Assert.False(material.IsIndexInQuery(At(4)));
            Assert.False(ucs.TryGetValue(At(4), out _));
            foreach (int n in new[] { 1, 2, 3 })
            {
                Assert.Equal(rows[n].material, material.GetValue(At(n)));
                Assert.False(ucs.TryGetValue(At(n), out _));
            }
            Assert.Equal(rows[5].ucs, ucs.GetValue(At(5)));
        }

        [Fact]
        public void A_parser_built_from_the_path_alone_fails_without_throwing()
        {
            var parser = new BlockModelCSVParser(WriteCsv(new[] { "1,2,3,Granite,100" }));
            parser.SetDelimiters(',');

            Assert.False(parser.GetDataFromFile(new List<MaterialBlock>(), out string _));
        }

        [Fact]
        public void Estimate_without_points_fails()
        {
            Assert.False(BlockModelEstimator.Estimate(new List<Point3D>(), out _, 0.001));
        }

        /// <summary>
        /// One level of blocks gives no spacing in K, so the size cannot be estimated; the wizard
        /// then asks for the parameters instead of taking an infinite block size.
        /// </summary>
        [Fact]
        public void Estimate_of_a_single_level_fails()
        {
            var rows = Grid(4, 3, 1);
            Assert.False(BlockModelEstimator.Estimate(rows.Select(r => r.centroid).ToList(), out _, 0.001));
        }

        /// <summary>
        /// The parameter rows of the block model export keep one field per header under a culture
        /// whose decimal separator is a comma.
        /// </summary>
        [Fact]
        public void Parameter_csv_rows_line_up_with_their_headers_under_a_comma_culture()
        {
            TestCulture.In("de-DE", () =>
            {
                var parameters = new BlockModelParameters { RotationInXY = 0.5, MinBlockSizeI = 2.5, MinCentroidX = 1.25, MaxCornerZ = 7.5 };
                var lines = parameters.CreateCSVString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                for (int n = 0; n < lines.Length; n += 2)
                    Assert.Equal(lines[n].Split(',').Length, lines[n + 1].Split(',').Length);
                Assert.Contains("2.5", lines[1]);
            });
        }

        [Fact]
        public void Estimate_of_a_single_block_fails()
        {
            Assert.False(BlockModelEstimator.Estimate(new List<Point3D> { new Point3D(1, 2, 3) }, out _, 0.001));
        }
    }
}
