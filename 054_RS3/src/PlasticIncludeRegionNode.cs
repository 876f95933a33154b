/*
 * Plastic region subtype with the include role, node type suffix and file label; its pattern,
 * weight and colour match the exclude node. GetNewNode builds a copy with a new GUID, sets this
 * node's clean entity on it, and regenerates the copy's original entity from it.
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
    /// Plastic region drawn with dashes. The copy keeps the IsExcept flag.
    /// </summary>
    public class PlasticIncludeRegionNode : PlasticRegionNode
    {
        /// <summary>
        /// IsExcept comes from the caller and is not fixed by this type.
        /// </summary>
        public PlasticIncludeRegionNode(string uid, string name, Entity ent, RS3ModelGraph graph, bool isExcept) :
            base(uid, name, ent, graph, isExcept)
        {
            NodeType += "PlasticIncludeRegion";
            FileLabel = "PlasticIncludeRegionNode";
            Role = RS3ModelGraph.PLASTIC_INCLUDE_REGION_ROLE;
            Pattern = StipplePattern.DASH;
            LineWeight = 5.0f;
            Colour = Color.FromArgb(255, 204, 154, 27);
        }
        public override IStudyRegionNode GetNewNode()
        {
            PlasticIncludeRegionNode node = new PlasticIncludeRegionNode(Guid.NewGuid().ToString(), Name, null, GeomGraph as RS3ModelGraph, IsExcept);
            node.setCleanEntity(this.CleanEntity, true, false);
            node.updateOriginalEntityFromClean(false);
            return node;
        }
    }
}
