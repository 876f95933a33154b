/*
 * Defines the graph node for a DFN control volume: a geometry node built from a cleaned entity,
 * given a file label and role, and a transparent colour property named after the node for every
 * stage.
 */
using System.Security.AccessControl;
using DFN3DModel;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using LORRAVIA;
using EntityOperators;
using Xceed.Wpf.Toolkit;
using devDept.Eyeshot.Translators;

namespace RS3
{
    public class DFNControlVolumeNode : GeometryNode
    {
        public DFNControlVolumeNode(string uid, string name, Entity cleanEnt, CAD3DGraph graph) : base (uid, name, null, cleanEnt, graph, false, false)
        {
            FileLabel = "DFNControlVolumeNode";
            Role = "DFN Control Volume";

            var colorData = new ColourPropertyData(name, System.Windows.Media.Colors.Transparent);
            ApplyPropertyForAllStages(colorData);
        }
    }
}
