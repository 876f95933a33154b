/*
 * Study region marking where higher order elements are used, drawn as a dash-dot outline of weight
 * 5 in opaque colour (204, 0, 150). Its colour property defaults to transparent and is applied for
 * all stages. GetNewNode makes a copy with a fresh GUID in the same graph and gives it this node's
 * clean entity.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace RS3
{
    public class HigherOrderElementsRegionNode : GeometryNode, IStudyRegionNode
    {
        public PrimitiveParameters Params { get; set; }
        public StipplePattern Pattern { get; set; }
        public float LineWeight { get; set; }
        public Color Colour { get; set; }

        public HigherOrderElementsRegionNode(string uid, string name, Entity ent, RS3ModelGraph graph) :
            base(uid, name, null, ent, graph, false, false)
        {
            NodeType += "HigherOrderRegion";
            FileLabel = "HigherOrderElementsRegion";
            Role = RS3ModelGraph.HIGHER_ORDER_ELEMENTS_REGION_ROLE;
            ColourPropertyData color = new ColourPropertyData("n/a", Colors.Transparent);
            // The transparent colour is set as the default before it is applied, so every stage
            // starts from it.
            AppliedProperties.SetDefaultValue(color);
            ApplyPropertyForAllStages(color);
            Pattern = StipplePattern.DASH_DOT;
            LineWeight = 5.0f;
            Colour = Color.FromArgb(255, 204, 0, 150);
        }

        public IStudyRegionNode GetNewNode()
        {
            HigherOrderElementsRegionNode node = new HigherOrderElementsRegionNode(Guid.NewGuid().ToString(), Name, null, GeomGraph as RS3ModelGraph);
            node.setCleanEntity(this.CleanEntity, true, false);
            return node;
        }
    }
}
