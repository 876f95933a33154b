/*
 * A graph node that holds a list of display entities and takes the visualization role, with no
 * original or clean entity of its own.
 */
using System.Collections.Generic;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class VisualizationNode : GeometryNode
    {
        private List<Entity> _displayGeoms;
       
        public VisualizationNode(string uid, string name, List<Entity> display_geoms, LabelModel label, CAD3DGraph graph)
            : base(uid: uid, name: name, origEnt: null, cleanEnt: null, label: label, graph: graph, requiresSubEntities: false, initializeLater: false)
        {
            FileLabel = "VisualizationNode";
            // Keeps the caller's list reference, so later edits to that list appear through
            // DisplayGeoms.
            _displayGeoms = display_geoms;
            Role = CAD3DGraph.VISUALIZATION_ROLE;
        }

        public List<Entity> DisplayGeoms
        {
            get
            {
                return _displayGeoms;
            }
            set
            {
                _displayGeoms = value;
            }
        }

    }
}
