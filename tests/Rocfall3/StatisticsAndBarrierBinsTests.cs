using System;
using System.Collections.Generic;
using System.IO;
using devDept.Geometry;
using LORRAVIA;
using Rocfall3;
using Xunit;

namespace Tests.Rocfall3
{
    /// <summary>
    /// 023's statistics results file (ResultsStatistics.ReadStatistics) and the binning of barrier
    /// results along the barrier line. A random-variable block of the statistics file names its
    /// distribution by file label (EnumViewConverter, a WPF value converter) and
    /// BarrierResultsModel.BucketResults takes BarrierResultsOptions (WPF colours), so those run
    /// here only through their non-UI parts: the file's header block, and Bucket3DPolyLine, which
    /// BucketResults sorts every impact or crossing point with.
    /// </summary>
    public class StatisticsAndBarrierBinsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tmodels-r3stats-" + Guid.NewGuid().ToString("N"));

        public StatisticsAndBarrierBinsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteStats(params string[] lines)
        {
            string baseName = Path.Combine(_folder, "slope");
            // The statistics file sits in the results folder of the project.
            string file = ResultsStatisticsMetaData.getStatsFileName(baseName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void StatisticsFile_HeaderGivesVariablesSamplesAndMethod()
        {
            string file = WriteStats(
                "Rocfall3 statistics",
                "* #random variables, #samples, sampling method",
                "0,250, Latin Hypercube",
                "");
            var data = new ResultsStatisticsMetaData();

            Assert.True(ResultsStatistics.ReadStatistics(data, file));

            Assert.Equal(0, data.num_rand_variables);
            Assert.Equal(250, data.num_samples);
            Assert.Equal("Latin Hypercube", data.sampling_method);
            Assert.Empty(data.prop_data);
        }

        [Fact]
        public void StatisticsFile_MissingOrMalformed_IsNotRead()
        {
            string malformed = WriteStats(
                "* #random variables, #samples, sampling method",
                "1,250");

            Assert.False(ResultsStatistics.ReadStatistics(new ResultsStatisticsMetaData(), malformed));
            Assert.False(ResultsStatistics.ReadStatistics(new ResultsStatisticsMetaData(), Path.Combine(_folder, "none.r3stats")));
        }

        [Fact]
        public void BarrierBins_FollowTheDistanceAlongTheBarrierLine()
        {
            // A barrier line of two segments, 6 and 5 long (11 in all), cut into 5 bins of 2.2.
            var line = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(6, 0, 0), new Point3D(9, 4, 0) };
            var points = new List<Point3D>
            {
                new Point3D(1, 0, 3),    // 1 along: bin 0 (the height does not count)
                new Point3D(5.9, 0, 0),  // 5.9 along: bin 2
                new Point3D(7.5, 2, 0),  // middle of the second segment, 8.5 along: bin 3
                new Point3D(9, 4, 0),    // the far end (11): kept in the last bin
                new Point3D(-1, 5, 0),   // off the line: in no bin
            };

            List<int> bins = Bucket3DPolyLine.GetBucketsPointBelongsTo(points, line, 5, out double length);

            Assert.Equal(11, length, 9);
            Assert.Equal(new[] { 0, 2, 3, 4, -1 }, bins);
        }
    }
}
