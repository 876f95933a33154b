/*
 * Runs the winding-number wrapper through a recording subclass whose initialize plugs in its own
 * interop object. The fact then checks that two query points sent after Initialize each come back
 * with a winding number of 1, and so are reported as inside.
 */
using System.Collections.Generic;
using devDept.Geometry;
using IGL_Interop;
using IGLUtil;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The exact winding number (038) over its native object (040). The native library is not
    /// here, so a recording object stands in for it and gives 1 for each query point sent to it.
    /// </summary>
    public class WindingNumberTests
    {
        class RecordingInteropWindingNumber : InteropWindingNumber
        {
            IList<double> _queries;

            public override void setQueries(IList<double> queries) => _queries = queries;

            public override bool calculateWindingNumber(IList<double> windingNumbers)
            {
                // Queries arrive as flat X, Y, Z triples, so Count / 3 is the point count; two
                // points give six values and therefore two results.
                for (int i = 0; i < _queries.Count / 3; i++)
                    windingNumbers.Add(1.0);
                return true;
            }
        }

        class RecordingWindingNumber : WindingNumber
        {
            protected override bool initialize()
            {
                // Setting _windingNumber here makes every later query go to the recording object.
                _windingNumber = new RecordingInteropWindingNumber();
                return true;
            }
        }

        [Fact]
        public void Run_WithQueryPointsAfterInitialize_SendsThePointsAndKeepsOneNumberEach()
        {
            var wn = new RecordingWindingNumber();
            var pts = new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(0, 0, 1) };
            var tris = new[] { new IndexTriangle(0, 2, 1), new IndexTriangle(0, 1, 3), new IndexTriangle(0, 3, 2), new IndexTriangle(1, 2, 3) };
            Assert.True(wn.Initialize(tris, pts, WindingNumberBase.Topology.Closed));

            Assert.True(wn.Run(new Point3D(0.1, 0.1, 0.1), new Point3D(0.2, 0.1, 0.1)));
            Assert.Equal(new[] { 1.0, 1.0 }, wn.WindingNumbers);
            // Both numbers are 1.0, so both points count as inside the closed mesh.
            Assert.True(wn.ArePoints(WindingNumberBase.Side.Inside));
        }
    }
}
