using System.Linq;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Shows and hides the external and the joints nodes, for example around the display of
    /// block results.
    /// </summary>
    public static class JointsVisibilityUtility
    {
        static bool IsJointsNode(GeometryNode gn)
        {
            return gn is MeasuredJointsNode || gn is SyntheticJointsNode || gn is JointSurfaceGeometryNode;
        }

        /// <summary>
        /// Hides each joints node that other nodes were derived from, so only the last one of a
        /// chain is seen.
        /// </summary>
        public static void HideNonLeafJointsNodes(CAD3DGraph graph)
        {
            if (graph == null)
                return;
            foreach (GeometryNode gn in graph.GeometryNodeEnumerator.Where(IsJointsNode).ToList())
            {
                if (gn.Children.Count > 0)
                    gn.IsVisibleOverride = false;
            }
        }

        /// <summary>
        /// Shows or hides the external and its volume leaves.
        /// </summary>
        public static void SetExternalVisibility(bool show, CAD3DGraph graph)
        {
            if (graph == null)
                return;
            if (graph.External != null)
                graph.External.IsVisibleOverride = show;
            foreach (GeometryNode gn in graph.getExternalVolumeLeaves())
                gn.IsVisibleOverride = show;
        }

        /// <summary>
        /// Shows or hides the joints nodes no other node was derived from.
        /// </summary>
        public static void SetJointVisibility(bool show, CAD3DGraph graph)
        {
            if (graph == null)
                return;
            foreach (GeometryNode gn in graph.GeometryNodeEnumerator.Where(IsJointsNode).ToList())
            {
                if (gn.Children.Count == 0)
                    gn.IsVisibleOverride = show;
            }
        }
    }
}
