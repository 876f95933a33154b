/*
 * Represents a graph operation holding a LinearPath. The constructor links the node under a parent
 * GeometryNode. perform replaces its children with a single new DerivedGeometryNode built from the
 * path, named childName and given a fresh GUID id.
 */
using System;
using devDept.Eyeshot.Entities;

using Deswik.Entities.Cad;
using Deswik.Duf;
using Deswik.Entities;
using Deswik.Entities.Cad;
using Deswik.Serialization;
using devDept.Eyeshot;
using devDept.Geometry;

namespace LORRAVIA
{
    public class PathNode : OperationNode
    {
        public LinearPath path { get; set; }
        public string childName { get; set; }

        public PathNode(string uid, string name, GeometryNode prnt, LinearPath lp,
            string childName1, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            // The base NodeType value is extended with "Path" rather than replaced.
            NodeType += "Path";
            addParent(prnt);
            path = lp;
            childName = childName1;
        }

        public override bool perform()
        {
            // Clearing first keeps repeated perform calls from stacking several derived children.
            clearChildren();
            GeometryNode new_child = new DerivedGeometryNode(Guid.NewGuid().ToString(), childName, null, path, this, GeomGraph);
            addChild(new_child);
            return true;
        }
    }
}
