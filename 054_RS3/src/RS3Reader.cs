/*
 * Reads parts of an XML project into the reader's state: custom support colors go into
 * SupportData.customColors, and a mesh refinement becomes a node stored by its UID in idToNode,
 * with its settings added to cad_project. Color entries missing any of their four children, and
 * refinements without a UID, are skipped.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using System.Linq;
using System.Xml.Linq;
using RFCCollections;
using RS2InterOp;
using Tooler;
using CM2Interop;
using Point = System.Drawing.Point;

namespace RS3
{
    public partial class RS3Reader : Reader
    {
        //Reads the custom colors used in the Support Properties
        private void ReadCustomColors(ref XElement xCust)
        {
            foreach (XElement c in xCust.Elements("Color"))
            {
                XElement Neg = c.Element("Negative");
                XElement Pos = c.Element("Positive");
                XElement Alpha = c.Element("Alpha");
                XElement ID = c.Element("ID");
                // An entry is added only when all four children exist; the alpha text is parsed as
                // a 16-bit integer and widened into the tuple's int slot.
                if (Neg != null && Pos != null && Alpha != null && ID != null)
                {
                    SupportData.customColors.Add(new Tuple<OxyPlot.OxyColor, OxyPlot.OxyColor, int, int>(
                        LORRAVIA.SupportColor.FromHexString(Neg.Value),
                        LORRAVIA.SupportColor.FromHexString(Pos.Value), Int16.Parse(Alpha.Value), Int32.Parse(ID.Value)));
                }
            }
        }

        private void ReadMeshingSettings(XElement xe)
        {
            var refine = xe.Element("MeshRefinement");
            if (refine != null)
            {
                var uid = refine.Attribute("UID");
                if ((uid != null))
                {
                    var Name = refine.Attribute("Name")?.Value;
                    var cleanEntity = ReadEntity(refine);
                    var isFromGlobal = bool.Parse(refine.Attribute("IsGenerated")?.Value);

                    var node = LORRAVIA.MeshRefinementNode.ReadOrMake(uid.Value, Name,
                                cleanEntity, isFromGlobal, cad_project.GeomGraph);
                    // The indexer overwrites any node already stored under this UID.
                    idToNode[uid.Value] = node;

                    var set = refine.Element("Settings");
                    if (set != null)
                    {
                        var rs_set = RS2.MeshRefinementSettings.Deserialize(set); 
                        // If the project already holds a property with this name, the node is
                        // detached from it and that property is removed; the new settings then
                        // take the node as an associate and are added.
                        if (cad_project.Contains(rs_set.Name))
                        {
                            (cad_project[rs_set.Name] as PropertyData).RemoveAssociate(node);
                            cad_project.Remove(rs_set.Name);
                        }
                        rs_set.AddAssociate(node);
                        cad_project.Add(rs_set);
                    }
                }
            }
        }
    }
}
