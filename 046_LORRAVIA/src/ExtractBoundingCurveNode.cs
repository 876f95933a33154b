/*
 * Operation node whose parents are surfaces and whose children are the boundary curves extracted
 * from them. Each perform discards the previous children and regenerates them. Every parent is
 * converted to a mesh, and each of its bounding curves becomes a new derived geometry node with a
 * fresh id that inherits the parent's role and properties.
 */
using System;
using System.Collections.Generic;
using CM2Util;
using EntityOperators;
using EntityOperators.Map;
using UnitParsingConverter;

namespace LORRAVIA
{
    /// <summary>
    /// An operation node to extract the bounding curves of a surface or polyface mesh to a line.
    /// </summary>
    public class ExtractBoundingCurveNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        public ExtractBoundingCurveNode(string uid, string name, IList<GeometryNode> surfs, CAD3DGraph graph) : base(uid, name, graph)
        {
            this.NodeType += "ExtractBoundingCurve";
            FileLabel = "ExtractBoundingCurveNode";
            foreach(var surf in surfs) addParent(surf);
        }        

        public override bool perform()
        {
            // Clearing first means a repeated perform replaces the curves instead of adding
            // duplicates.
            clearChildren();
            foreach(GeometryNode surf in Parents)
            {
                // Parents that cannot be converted to a mesh are skipped without failing the
                // perform.
                var mesh = Geometer.ConvertToMesh(surf.CleanEntity);
                if(mesh != null)
                {
                    var bcs = Geometer.getBoundingCurves(mesh);
                    for (int i = 0; i < bcs.Count; i++)
                    {
                        // Names are numbered from 1 for each surface, so a surface named Wall
                        // yields Wall_extract_1, Wall_extract_2 and so on.
                        var gn = new DerivedGeometryNode(Guid.NewGuid().ToString(), surf.Name + "_extract_" + (i + 1).ToString(), null,
                            bcs[i] as devDept.Eyeshot.Entities.Entity, this, GeomGraph, true, false, null);
                        gn.Role = surf.Role;
                        gn.ApplyProperties(surf);
                        addChild(gn);
                    }
                }  
            }
            // Returns true even when no curves are produced.
            return true;
        }
    }
}
