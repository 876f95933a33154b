/*
 * Operation that turns a stored solid into a new geometry under its parent. Each perform drops
 * earlier children and adds one derived node named 'Reprofiled Tunnel' that wraps reprofile under
 * a fresh GUID, so repeated runs never pile up results.
 */
using System;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class ReprofileNode:OperationNode
    {
        public ReprofileNode(string uid, string name, GeometryNode prnt, Solid repro, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType += "Reprofile";
            addParent(prnt);
            reprofile = repro;

        }

        public Solid reprofile { get; set; }

        public override bool perform()
        {
            // remove the children
            clearChildren();
            GeometryNode node = new DerivedGeometryNode(System.Guid.NewGuid().ToString(), "Reprofiled Tunnel",null, reprofile, this, GeomGraph, true, false, null, null);
            addChild(node);
            return true;
        }
    }
}
