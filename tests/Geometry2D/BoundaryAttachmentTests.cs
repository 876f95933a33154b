using System;
using System.Collections.Generic;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry2D
{
    /// <summary>
    /// Points of a boundary application pinned to a polyline node (026): a vertex and a point at
    /// the end of a segment are the same place.
    /// </summary>
    public class BoundaryAttachmentTests
    {
        [Fact]
        public void VertexMatchesTheEndOfTheSegmentLeadingToIt()
        {
            var points = new List<LORRAVIA2DPoint> { new LORRAVIA2DPoint(0, 0), new LORRAVIA2DPoint(4, 0), new LORRAVIA2DPoint(4, 3), new LORRAVIA2DPoint(0, 3) };
            var node = new ExcavationBoundaryNode(new Intersecting2DPolyline(points, false), "Line", null);
            var vertex2 = new BoundaryVertexAttachment(Tuple.Create<Polyline2DNode, int>(node, 2));

            Assert.True(vertex2.IsEqualTo(new BoundaryPointOnSegmentAttachment(Tuple.Create<Polyline2DNode, int>(node, 1), 1.0)));
            Assert.False(vertex2.IsEqualTo(new BoundaryPointOnSegmentAttachment(Tuple.Create<Polyline2DNode, int>(node, 3), 1.0)));
        }
    }
}
