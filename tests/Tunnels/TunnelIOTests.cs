using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using TunnelDesigner;
using TunnelProfilerModel;
using Xunit;

namespace Tests.Tunnels
{
    /// <summary>
    /// The tunnel entity file beside a project (044 TunnelIO): SaveDesign hands SaveEntities the
    /// document whose ArbitraryData the tunnel models filled under their "&lt;!Tunnel&gt;" keys
    /// (paths, profile curves), and LoadDesign reads them back through LoadEntities before the
    /// models look them up by the same keys. Both make a devDept Model, a WinForms control that
    /// Mono creates only on an X display (the tests run under xvfb-run).
    /// </summary>
    public class TunnelIOTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tunnel-io-" + Guid.NewGuid().ToString("N"));

        public TunnelIOTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static void AssertSameCurve(ICurve expected, ICurve actual)
        {
            Assert.IsType(expected.GetType(), actual);
            Assert.Equal(expected.Domain.t0, actual.Domain.t0, 9);
            Assert.Equal(expected.Domain.t1, actual.Domain.t1, 9);
            for (int i = 0; i <= 10; i++)
            {
                double t = expected.Domain.t0 + (expected.Domain.t1 - expected.Domain.t0) * i / 10;
                Assert.Equal(0, expected.PointAt(t).DistanceTo(actual.PointAt(t)), 9);
            }
        }

        [Fact]
        public void Tunnel_entities_come_back_under_their_keys()
        {
            // A drawn path rounded at its corner (a NURBS curve), the profile's outer curve (NURBS)
            // and a straight extrusion path (a linear path).
            ICurve path = PathSmoothingUtility.PieceWiseRoundedPath(
                new[] { new Point3D(0, 0, 0), new Point3D(50, 0, 0), new Point3D(50, 50, 0) }, 1, 1, 5, 5);
            Curve outer;
            using (var profile = new TunnelProfileModel())
            {
                profile.useParameters(new SquareCavernProp(), out string errMsg);
                outer = profile.OuterCurve;
            }
            var saved = new Dictionary<string, ICurve>
            {
                ["<!Tunnel>7_fullPath"] = path,
                ["<!Tunnel>7_outerCurve2D"] = outer,
                ["<!Tunnel>9_fullPath"] = new LinearPath(new Point3D(0, 0, 0), new Point3D(0, 40, 0)),
            };
            var xDoc = new XDocumentWithMetadata();
            foreach (var item in saved)
                xDoc.ArbitraryData[item.Key] = ((Entity)item.Value).Clone();
            // Only tunnel entities go to the file.
            xDoc.ArbitraryData["<!DFN>1_fracture"] = new Line(0, 0, 0, 1, 1, 1);
            xDoc.ArbitraryData["<!Tunnel>7_name"] = "not an entity";
            string file = TunnelIO.GetTunnelEntFileLocation(Path.Combine(_dir, "site.rs3"));

            Assert.True(TunnelIO.SaveEntities(xDoc, file));

            var loaded = new XDocumentWithMetadata();
            TunnelIO.LoadEntities(loaded, file);
            Assert.Equal(saved.Keys.OrderBy(k => k), loaded.ArbitraryData.Keys.OrderBy(k => k));
            foreach (var item in saved)
            {
                AssertSameCurve(item.Value, (ICurve)loaded.ArbitraryData[item.Key]);
                Assert.Equal("", ((Entity)loaded.ArbitraryData[item.Key]).MaterialName);
            }
        }

        [Fact]
        public void Missing_folder_or_file_saves_and_loads_nothing()
        {
            var xDoc = new XDocumentWithMetadata();
            xDoc.ArbitraryData["<!Tunnel>7_path"] = new Line(0, 0, 0, 10, 0, 0);
            string missing = Path.Combine(_dir, "gone", "site.rs3_ents_tunnel");

            Assert.False(TunnelIO.SaveEntities(xDoc, missing));
            Assert.False(File.Exists(missing));

            // A project without tunnels has no entity file: the document is left as it was.
            TunnelIO.LoadEntities(xDoc, missing);
            Assert.Equal(new[] { "<!Tunnel>7_path" }, xDoc.ArbitraryData.Keys);
        }
    }
}
