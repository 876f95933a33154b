using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// What an Examine3 document view shows of its project: a view for each node of the geometry graph.
    /// </summary>
    public class Examine3ProjectViewContext : CADProjectViewContext
    {
        public Examine3ProjectViewContext(Project proj, ILabelFactory labelFactory) : base(proj, labelFactory)
        {
        }

        /// <summary>
        /// This start shows no results, so nothing is contoured.
        /// </summary>
        public override ContourRange CurrentContourRange => null;

        /// <summary>
        /// This start draws no overlay tables, so there is none to apply the settings to.
        /// </summary>
        public override void applySettingsToAllOverlayTables(OverlayTableSettings settings)
        {
        }

        /// <summary>
        /// Previews of an operation in progress get a temporary view; every other node a view
        /// that follows its group.
        /// </summary>
        public override GeometryNodeView getGeometryNodeView(GeometryNode geometry)
        {
            if (CADProject.GeomGraph.TemporaryGeom.CurrentPreviewList.Contains(geometry))
            {
                return new TemporaryNodeView(geometry, this, this, LabelFactory);
            }
            return new GroupableNodeView(geometry, this, this, LabelFactory);
        }
    }
}
