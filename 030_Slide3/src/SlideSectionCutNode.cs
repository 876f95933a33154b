/*
 * A section cut node that records whether its cut geometry includes a surface result node, either
 * found by scanning the graph or passed in directly.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace Slide3
{
    public class SlideSectionCutNode : SectionCutNode
    {
        private bool _isSurfaceResultCut;

        /// <summary>
        /// Constructor for SectionCutNode.
        /// </summary>
        public SlideSectionCutNode(string uid, string name, GuidePlane cutPlane, List<string> cutGeomNodeIDS, LabelModel label,
            CAD3DGraph graph) :
            base(uid, name, cutPlane, cutGeomNodeIDS, label, graph)
        {
            FileLabel = "SlideSectionCutNode";
            _isSurfaceResultCut = false;
            // Stops at the first ID whose node's exact type is SurfaceResultNode. IDs missing from
            // the graph are skipped, and a subclass of SurfaceResultNode does not count.
            foreach (string nodeGuid in _cutGeometryNodeIDS)
            {
                if (graph.hasNode(nodeGuid))
                {
                    _isSurfaceResultCut = (graph.getNodeFromID(nodeGuid).GetType() == typeof(SurfaceResultNode));
                }
                if (_isSurfaceResultCut)
                    break;
            }
        }
        /// <summary>
        /// Takes the flag as given, with no graph scan.
        /// </summary>
        public SlideSectionCutNode(string uid, string name, GuidePlane cutPlane, List<string> cutGeomNodeIDS, bool isSurfaceResultCut, LabelModel label,
                    CAD3DGraph graph) :
                    base(uid, name, cutPlane, cutGeomNodeIDS, label, graph)
        {
            FileLabel = "SlideSectionCutNode";
            _isSurfaceResultCut = isSurfaceResultCut;

        }
        public bool IsSurfaceResultCut { get { return _isSurfaceResultCut; } }

    }
}
