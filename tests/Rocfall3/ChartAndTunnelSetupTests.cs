using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Rocfall3;
using TunnelProfilerModel;
using Xunit;
using static Rocfall3.Results;

namespace Tests.Rocfall3
{
    /// <summary>
    /// Two set-ups of 023 that run before anything is drawn: the collector chart's axis label
    /// (CollectorChartSetupModel, as the chart window asks for it on opening), and the tunnel
    /// profile that TunnelProfileAction turns into the linear paths of the rockfall model.
    /// </summary>
    public class ChartAndTunnelSetupTests
    {
        private class Collector : IResultCollector
        {
            public string UUID => "collector-1";
            public string CollectorName => "Collector 1";

            public bool IntersectResult(InterpolatedRockPath path, out IList<int> intersectionIndicies)
            {
                intersectionIndicies = new List<int>();
                return false;
            }

            public bool IntersectResultIsRetained(InterpolatedRockPath path, out bool isRetained)
            {
                isRetained = false;
                return false;
            }
        }

        [Fact]
        public void CollectorChart_BeforeAResultTypeIsPicked_IsLabelledWithTheFirstListedType()
        {
            var chart = new CollectorChartSetupModel(new[] { new Collector() });
            var units = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

            Assert.StartsWith("Total Kinetic Energy on Collector 1 (", chart.GetValueLabel(units));
        }

        [Fact]
        public void TunnelProfile_AlongNegativeY_StandsInTheXZPlane()
        {
            // Square cavern: crown radius 14, walls 16 apart, corners 18 below the crown top.
            using (var profile = new TunnelProfileModel())
            {
                profile.useParameters(new SquareCavernProp(), out string errMsg);
                Assert.Equal("", errMsg);
                var orientation = new LinearDirection();
                orientation.fromVector(0, -1, 0);

                LinearPath outer = TunnelProfileAction.OrientProfileAsLinearPath(profile, orientation, Point3D.Origin, new Point3D(0, 10, 0)).Item1;

                // The profile turned half a turn about the vertical, then moved 10 along Y.
                Assert.NotEmpty(outer.Vertices);
                Assert.All(outer.Vertices, p =>
                {
                    Assert.Equal(10, p.Y, 9);
                    Assert.InRange(p.X, -8 - 1e-9, 8 + 1e-9);
                    Assert.InRange(p.Z, -4 - 1e-9, 14 + 1e-9);
                });
            }
        }
    }
}
