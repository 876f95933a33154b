/*
 * Operation that produces reversed copies of its parent curves. Each perform clears earlier
 * children. It then clones each parent's clean entity, reverses the clone and adds it as a derived
 * child, leaving the parents' geometry untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class ReverseCurveNode:OperationNode
    {
        public ReverseCurveNode(string uid, string name, IList<GeometryNode> curves, CAD3DGraph graph) : base (uid, name, graph)
        {
            NodeType += "ReverseCurve";
            FileLabel = "ReverseCurveNode";
            foreach (GeometryNode node in curves)
            {
                addParent(node);
            }
        }

        public override bool perform()
        {
            // remove the children
            clearChildren();

            // get the clean geometry
            var clean_geom = Parents.Select(gn => (gn as GeometryNode).CleanEntity as ICurve).ToList();
            // reverse and add back
            foreach(var g in clean_geom)
            {
                // Each parent must be a GeometryNode whose clean entity is an ICurve. Otherwise
                // the cast above yields null and this clone step fails.
                ICurve rev_curve = (g as Entity).Clone() as ICurve;
                rev_curve.Reverse();
                // The child's name is derived from the source node with 'reversed' appended.
                string node_name = NameUtility.AppendedName(null, (g as Entity).EntityData as GeometryNode, "reversed", "node", "_");
                GeometryNode node = new DerivedGeometryNode(System.Guid.NewGuid().ToString(), node_name, null, rev_curve as Entity, this, GeomGraph, true, false, null, null);
                addChild(node);
            }

            return true;
        }
    }
}
