using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using LambdaFSData = global::Slide3.LambdaFSData;
using LambdaFSBestFitData = global::Slide3.LambdaFSBestFitData;
using LambdaFSRatioData = global::Slide3.LambdaFSRatioData;
using ResultsStatistics = global::Slide3.ResultsStatistics;
using ResultsStatisticsMetaData = global::Slide3.ResultsStatisticsMetaData;
using SlideStatsSamples = global::Slide3.SlideStatsSamples;

namespace Tests.Slide3
{
    /// <summary>
    /// 030's readers of the engine's results files, on small files written into a temporary
    /// folder laid out as the engine lays it (the results folder beside the project file, named
    /// after it): the lambda-FS minima of a GLE run (LambdaFSData) and the probabilistic results
    /// of the global minimum (ResultsStatistics.ReadGlobalMinStatistics). The instance reads
    /// (ReadStatisticsResults, ReadSensitivityResults) end in processAndMatchInputData, which
    /// takes the SlideProject (WPF fields), so the file is read through the static reader. A
    /// random variable block (its distribution is read by file label) and the lookup of a
    /// method's samples (GetStatsSamplesByAnalysis, by the method's description) go through
    /// EnumViewConverter, an IValueConverter of PresentationFramework, and do not run under Mono.
    /// </summary>
    public class Slide3ResultsReaderTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tslide-results-" + Guid.NewGuid().ToString("N"));

        public Slide3ResultsReaderTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return path;
        }

        #region Lambda FS minima

        private static readonly string[] LambdaFile =
        {
            "Lambda FS minima",
            "* SurfaceID and VarID",
            "Surface1 min2, lambdax",
            "",
            "Iteration, Value",
            "1, 0.25",
            "2, 0.5",
            "3, abc",
            "",
            "* SurfaceID and Ratio",
            "Surface1 min2, MvF, Force, Moment",
            "",
            "Iteration, Data, Force, Moment",
            "1, 1.1, 2.2, 3.3",
            "",
            "* SurfaceID and FitLine",
            "Surface1 min2, aprime, MxmFx",
            "",
            "Iteration, Data1, Data2",
            "1, 0.1, 0.2",
            "2, 0.3, 0.4",
        };

        /// <summary>
        /// The project's results folder gives the file; each block becomes a series of its kind,
        /// the surface name keeps only its first word unless multiple minima are read, and a value
        /// that does not parse is read as 0.
        /// </summary>
        [Fact]
        public void LambdaFS_ReadsEachBlockFromTheProjectsResultsFolder()
        {
            Write(Path.Combine("slope", "lambda_fos.sl3p"), LambdaFile);
            string project = Path.Combine(_folder, "slope.slide3m2");

            Assert.True(LambdaFSData.ReadLambdaFSResults(project, false, out string log, out List<LambdaFSData> series));
            Assert.Null(log);

            Assert.Equal(3, series.Count);
            Assert.Equal(new[] { typeof(LambdaFSData), typeof(LambdaFSRatioData), typeof(LambdaFSBestFitData) }, series.Select(s => s.GetType()).ToArray());
            Assert.All(series, s => Assert.Equal("Surface1", s.surface_name));

            Assert.Equal("lambdax", series[0].data_type);
            Assert.Equal(new[] { 0.25, 0.5, 0.0 }, series[0].data);

            var ratio = (LambdaFSRatioData)series[1];
            Assert.Equal("MvF", ratio.data_type);
            Assert.Equal(new[] { 1.1 }, ratio.data);
            Assert.Equal(new[] { 2.2 }, ratio.force_data);
            Assert.Equal(new[] { 3.3 }, ratio.moment_data);

            var fit = (LambdaFSBestFitData)series[2];
            Assert.Equal(new[] { "aprime", "MxmFx" }, new[] { fit.data_type, fit.data_type2 });
            Assert.Equal(new[] { 0.1, 0.3 }, fit.data);
            Assert.Equal(new[] { 0.2, 0.4 }, fit.data2);

            Assert.True(LambdaFSData.ReadLambdaFSData(out series, true, LambdaFSData.getGlobalMinFilename(Path.Combine(_folder, "slope"))));
            Assert.All(series, s => Assert.Equal("Surface1 min2", s.surface_name));
        }

        /// <summary>
        /// A block whose header has the wrong number of fields ends the read as failed, with the
        /// blocks before it kept; no file (no GLE run yet) fails with the log the program shows.
        /// </summary>
        [Fact]
        public void LambdaFS_FailsOnAMalformedBlockOrNoFile()
        {
            string[] bad = LambdaFile.ToArray();
            bad[10] = "Surface1, MvF";
            string path = Write("bad_lambda_fos.sl3p", bad);

            Assert.False(LambdaFSData.ReadLambdaFSData(out List<LambdaFSData> series, false, path));
            Assert.Single(series);
            Assert.Equal("lambdax", series[0].data_type);

            Assert.False(LambdaFSData.ReadLambdaFSResults(Path.Combine(_folder, "unrun.slide3m2"), false, out string log, out series));
            Assert.Equal("Error reading stats results", log);
            Assert.Empty(series);
        }

        /// <summary>
        /// The engine writes decimal points; on a machine whose culture writes decimal commas the
        /// same values are read.
        /// </summary>
        [Fact]
        public void LambdaFS_ReadsDecimalPointsUnderACommaCulture()
        {
            string path = Write("lambda_fos.sl3p", LambdaFile);
            TestCulture.In("de-DE", () =>
            {
                Assert.True(LambdaFSData.ReadLambdaFSData(out List<LambdaFSData> series, false, path));
                Assert.Equal(new[] { 0.25, 0.5, 0.0 }, series[0].data);
                Assert.Equal(new[] { 3.3 }, ((LambdaFSRatioData)series[1]).moment_data);
                Assert.Equal(new[] { 0.2, 0.4 }, ((LambdaFSBestFitData)series[2]).data2);
            });
        }

        #endregion

        #region Global minimum statistics

        private static readonly string[] StatsFile =
        {
            "* #random variables, #samples, #analysis methods, sampling method",
            "0, 3, 2, LatinHypercube",
            "",
            "* Analysis name(s)",
            "Bishop Simplified",
            "Spencer",
            "",
            "* FS per method per sample",
            "1, 1.2, 1.3",
            "2, -1, 1.1",
            "3, 0.9, 1.0",
            "",
            "* FS per method for deterministic data",
            "0, 1.15, 1.25",
        };

        /// <summary>
        /// The counts and sampling method, one FS series per analysis method in the order named,
        /// each sample row spread over them, and the deterministic FS of each method. A negative
        /// FS is an invalid surface and stays out of the probability of failure.
        /// </summary>
        [Fact]
        public void GlobalMinStatistics_ReadsCountsMethodsVariablesAndSamples()
        {
            string path = Write(Path.Combine("slope", "gmin_prob.sl3p"), StatsFile);
            Assert.Equal(path, ResultsStatisticsMetaData.getGlobalMinFilename(Path.Combine(_folder, "slope")));
            var data = new ResultsStatisticsMetaData();

            Assert.True(ResultsStatistics.ReadGlobalMinStatistics(data, path));

            Assert.Equal(new[] { 0, 3, 2 }, new[] { data.num_rand_variables, data.num_samples, data.num_analysis_method });
            Assert.Equal("LatinHypercube", data.sampling_method);
            Assert.Equal(new[] { "FS - Bishop Simplified", "FS - Spencer" }, data.method_fs_data.Select(s => s.get_name()).ToArray());

            Assert.Equal(new[] { "Bishop Simplified", "Spencer" }, data.method_fs_data.Select(s => s.get_name_raw()).ToArray());
            SlideStatsSamples bishop = data.method_fs_data[0];
            SlideStatsSamples spencer = data.method_fs_data[1];
            Assert.Equal(new[] { 1.2, -1, 0.9 }, bishop.get_all_data());
            Assert.Equal(new[] { 1.3, 1.1, 1.0 }, spencer.get_all_data());
            Assert.Equal(50.0, bishop.get_prob_failure(1.0));
            Assert.Equal(0.0, spencer.get_prob_failure(1.0));
            Assert.Empty(data.prop_data);

            Assert.Equal(new[] { 1.15, 1.25 }, data.method_fs_deterministic_mean_data);
        }

        /// <summary>
        /// A sample row short of a method's FS, or a count line without the sampling method, fails
        /// the read; so does a file that is not there.
        /// </summary>
        [Fact]
        public void GlobalMinStatistics_FailsOnBadLinesOrNoFile()
        {
            string[] shortRow = StatsFile.ToArray();
            shortRow[9] = "2, 1.4";
            Assert.False(ResultsStatistics.ReadGlobalMinStatistics(new ResultsStatisticsMetaData(), Write("short_row.sl3p", shortRow)));

            string[] shortCounts = StatsFile.ToArray();
            shortCounts[1] = "0, 3, 2";
            Assert.False(ResultsStatistics.ReadGlobalMinStatistics(new ResultsStatisticsMetaData(), Write("short_counts.sl3p", shortCounts)));

            Assert.False(ResultsStatistics.ReadGlobalMinStatistics(new ResultsStatisticsMetaData(), Path.Combine(_folder, "gmin_prob.sl3p")));
        }

        #endregion
    }
}
