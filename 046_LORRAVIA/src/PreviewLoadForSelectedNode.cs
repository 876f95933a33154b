/*
 * Visualization node that adds nothing to its base; it forwards the display entities, label and
 * graph.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class PreviewLoadForSelectedNode : VisualizationNode
    {
        public PreviewLoadForSelectedNode(string uid, string name, List<Entity> displayGeoms, LabelModel label, CAD3DGraph graph) : base(uid, name, displayGeoms, label, graph)
        {
        }
    }
}
