/*
 * Plastic region subtype with the exclude role, node type suffix and file label, drawn dashed at
 * weight 5 in opaque colour (204, 154, 27). GetNewNode copies it with a fresh GUID, this node's
 * clean entity and its IsExcept flag. It then rebuilds the copy's original entity from that clean
 * entity.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace RS3
{
    /// <summary>
    /// Drawn the same way as the include region; the IsExcept flag tells the two kinds apart.
    /// </summary>
    public class PlasticExcludeRegionNode : PlasticRegionNode
    {

        public PlasticExcludeRegionNode(string uid, string name, Entity ent, RS3ModelGraph graph, bool isExcept) :
            base(uid, name, ent, graph, isExcept)
        {
            NodeType += "PlasticExcludeRegion";
            FileLabel = "PlasticExcludeRegionNode";
            Role = RS3ModelGraph.PLASTIC_EXCLUDE_REGION_ROLE;
            Pattern = StipplePattern.DASH;
            LineWeight = 5.0f;
            Colour = Color.FromArgb(255, 204, 154, 27);
        }
        public override IStudyRegionNode GetNewNode()
        {
            PlasticExcludeRegionNode node = new PlasticExcludeRegionNode(Guid.NewGuid().ToString(), Name, null, GeomGraph as RS3ModelGraph, IsExcept);
            node.setCleanEntity(this.CleanEntity, true, false);
            node.updateOriginalEntityFromClean(false);
            return node;
        }
    }
}
