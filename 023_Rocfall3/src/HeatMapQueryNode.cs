/*
 * A query node kind that sets its file label to a fixed tag when built and whose mesh intersection
 * step does nothing; everything else comes from the base node.
 */
using devDept.Geometry;
using LORRAVIA;

namespace Rocfall3
{
    public class HeatMapQueryNode : SurfaceQueryNode
    {
        public const string NodeFileLabel = "HeatMapNode";

        #region Constructors
        public HeatMapQueryNode(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, label, graph, -1, false, initializeLater)
        {
            FileLabel = NodeFileLabel;

        }


        #endregion

        public override void IntersectWithMesh()
        {
        }
    }
}
