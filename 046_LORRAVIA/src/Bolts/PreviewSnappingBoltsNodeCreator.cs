/*
 * Implements IPreviewGeometryNodeCreatable so callers holding only the interface can create
 * snapping-bolt preview nodes. It forwards all arguments unchanged, in the same order, to
 * PreviewSnappingBoltsGeometryNode.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA.Bolts
{
    public class PreviewSnappingBoltsNodeCreator : IPreviewGeometryNodeCreatable
    {
        public PreviewGeometryNode CreatePreviewGeometryNode(
            string uid, string name, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater,
            bool useInputColour, bool useInputTransparency, double inputTransparency, bool useCustomLineWeight,
            double customLineWeight)
        {
            return new PreviewSnappingBoltsGeometryNode(uid, name, cleanEnt, label, graph, initializeLater,
                useInputColour, useInputTransparency, inputTransparency, useCustomLineWeight, customLineWeight);
        }
    }
}
