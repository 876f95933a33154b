/*
 * Marks a preview node type for snapping bolts as non-meshable and taggable. The constructor
 * forwards every argument to PreviewGeometryNode except label, which it accepts but does not pass
 * on.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA.Bolts
{
    public class PreviewSnappingBoltsGeometryNode : PreviewGeometryNode, INonMeshableGeometryNode, ITaggable
    {
        public PreviewSnappingBoltsGeometryNode(string uid, string name, Entity cleanEnt, LabelModel label,
            CAD3DGraph graph, bool initializeLater, bool useInputColour, bool useInputTransparency = false,
            double inputTransparency = 0.15, bool useCustomLineWeight = false, double customLineWeight = 2)
            : base(uid, name, cleanEnt, graph, initializeLater, useInputColour, useInputTransparency,
                inputTransparency, useCustomLineWeight, customLineWeight)
        {
        }
    }
}
