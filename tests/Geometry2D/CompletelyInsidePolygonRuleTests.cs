using System.Collections.Generic;
using System.Reflection;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry2D
{
    /// <summary>
    /// A 2D project's check rule (CompletelyInsidePolygonRule, 026) run the way CAD2DProject runs
    /// its rules before a database action: excavation boundaries must lie inside the external
    /// boundary (node types of 011).
    /// </summary>
    public class CompletelyInsidePolygonRuleTests
    {
        /// <summary>
        /// CAD2DProject with its abstract members; it sets up the one rule under test. The suite
        /// has no 2D project of its own that registers rules.
        /// </summary>
        private class ExcavationProject : CAD2DProject
        {
            private readonly CAD2DDatabase _database = new CAD2DDatabase();

            public ExcavationProject() : base("", true, null, "")
            {
            }

            public override CAD2DDatabase Database => _database;
            public override CAD2DTemporaryGeometry TemporaryGeometry => null;
            public override CAD2DProjectSettings ProjectSettings => null;

            protected override void SetupGeometryRules()
            {
                _geometryCheckRules.Add(new CompletelyInsidePolygonRule(
                    new List<TypeInfo> { typeof(ExternalNode).GetTypeInfo() },
                    new List<TypeInfo> { typeof(ExcavationBoundaryNode).GetTypeInfo() }));
            }
        }

        private readonly ExcavationProject _project = new ExcavationProject();

        /// <summary>
        /// A closed boundary as the drawing handlers of 011 make it.
        /// </summary>
        private static Intersecting2DPolyline Polygon(params double[] xy)
        {
            var points = new List<LORRAVIA2DPoint>();
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(new LORRAVIA2DPoint(xy[i], xy[i + 1]));
            return new Intersecting2DPolyline(points, true);
        }

        private ExcavationBoundaryNode AddExcavation(string name, Polyline2D polyline)
        {
            var node = new ExcavationBoundaryNode(polyline, name, null);
            _project.Database.AddNode(node);
            return node;
        }

        private void AddExternal(Polyline2D polyline)
        {
            _project.Database.AddNode(new ExternalNode(polyline, "External", null));
        }

        [Fact]
        public void ExcavationInsideTheExternal_Passes()
        {
            AddExternal(Polygon(0, 0, 10, 0, 10, 10, 0, 10));
            ExcavationBoundaryNode tunnel = AddExcavation("Tunnel", Polygon(2, 2, 4, 2, 4, 4, 2, 4));
            var errors = new List<RuleErrorMessage>();

            Assert.True(_project.CheckRules(new List<CADNode> { tunnel }, errors));
            Assert.Empty(errors);
        }

        /// <summary>
        /// An excavation with two edges on the external boundary, one of them ending at the
        /// external's first vertex: edges along the outline are allowed. Its first vertex is a
        /// re-entrant corner next to the external's notch, so leaving that vertex out would make
        /// an edge cut across the notch.
        /// </summary>
        [Fact]
        public void ExcavationSharingEdgesWithTheExternal_Passes()
        {
            AddExternal(Polygon(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10));
            ExcavationBoundaryNode pit = AddExcavation("Pit", Polygon(4, 4, 4, 9, 0, 9, 0, 0, 9, 0, 9, 4));
            var errors = new List<RuleErrorMessage>();

            Assert.True(_project.CheckRules(new List<CADNode> { pit }, errors));
            Assert.Empty(errors);
        }

        [Fact]
        public void VertexOutsideTheExternal_FailsAtThatVertex()
        {
            AddExternal(Polygon(0, 0, 10, 0, 10, 10, 0, 10));
            AddExcavation("Tunnel", Polygon(2, 2, 4, 2, 4, 4, 2, 4));
            ExcavationBoundaryNode shaft = AddExcavation("Shaft", Polygon(8, 8, 12, 8, 12, 9, 8, 9));
            var errors = new List<RuleErrorMessage>();

            Assert.False(_project.CheckRules(new List<CADNode> { shaft }, errors));

            RuleErrorMessage error = Assert.Single(errors);
            Assert.Equal("Shaft must be completely inside External", error.errorMessage);
            Assert.Same(shaft, Assert.Single(error.errorNodes));
            LORRAVIA2DPoint at = Assert.Single(error.errorPoints);
            Assert.Equal((12.0, 8.0), (at.X, at.Y));
        }

        /// <summary>
        /// All vertices inside a concave external boundary, but one edge cuts across its notch.
        /// </summary>
        [Fact]
        public void EdgeLeavingAConcaveExternal_Fails()
        {
            AddExternal(Polygon(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10));
            ExcavationBoundaryNode drift = AddExcavation("Drift", Polygon(3, 8, 8, 3, 8, 4));
            var errors = new List<RuleErrorMessage>();

            Assert.False(_project.CheckRules(new List<CADNode> { drift }, errors));
            Assert.Equal("Drift must be completely inside External", Assert.Single(errors).errorMessage);
        }

        /// <summary>
        /// A flat excavation (its vertices on one line, so it is not simplified) that cuts across
        /// the notch: the check works on a copy and the node keeps its three vertices.
        /// </summary>
        [Fact]
        public void FlatExcavationAcrossTheNotch_LeavesTheNodesPolylineUnchanged()
        {
            AddExternal(Polygon(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10));
            ExcavationBoundaryNode slot = AddExcavation("Slot", Polygon(3, 8, 8, 3, 4, 7));

            _project.CheckRules(new List<CADNode> { slot }, new List<RuleErrorMessage>());

            Assert.Equal(3, slot.Polyline.PointsForDrawing.Count);
        }
    }
}
