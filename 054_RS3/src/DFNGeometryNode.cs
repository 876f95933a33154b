/*
 * Represents one generated DFN surface as a derived geometry node under a DFN operation node, with
 * the joint-surface role. The constructor sets a transparent "No DFN" colour as the default, then
 * applies the given interface data only between the parent operation's install and remove stages.
 * InterfaceProperty reads back the first interface data among the applied properties.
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
    public class DFNGeometryNode : DerivedGeometryNode
    {
        public DFNGeometryNode(string uid, string name, DFNOperationNode parent, RS3Project proj, Entity e, InterfaceData jprop) :
            base(uid, name, null, e, parent, proj.GeomGraph)
        {
            FileLabel = "DFNGeometryNode";
            this.NodeType += "DFNGeometryNode";
            Role = CAD3DGraph.JOINTSURFACE_ROLE;

            // If ParentOperation is not a DFNOperationNode, the null-conditional makes both stages
            // null before they are passed on.
            Stage instage = (ParentOperation as DFNOperationNode)?.AppliedSettings.InstallStage;
            Stage rmvstage = (ParentOperation as DFNOperationNode)?.AppliedSettings.RemoveStage;

            //apply joint properties
            ColourPropertyData colData = new ColourPropertyData("No DFN", System.Windows.Media.Colors.Transparent);
            AppliedProperties.SetDefaultValue(colData);
            if (jprop != null)
            {
                ApplyPropertyForStages(jprop, instage, rmvstage);
            }
        }
        public InterfaceData InterfaceProperty { 
            get
            {
                return AppliedProperties?.GetFirstOfType<InterfaceData>();
            } 
        }
    }
}
