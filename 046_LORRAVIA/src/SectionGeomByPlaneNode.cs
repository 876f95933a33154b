/*
 * Cuts one surface node with each of several plane nodes and publishes every resulting section
 * curve as a derived child geometry node. The constructor stores the surface and the planes and
 * registers each as a parent. perform discards the previous children and rebuilds them from the
 * parents' current clean entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;

namespace LORRAVIA
{
    public class SectionGeomByPlaneNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        protected GeometryNode _surface;
        protected List<GeometryNode> _planes = new List<GeometryNode>();
        public SectionGeomByPlaneNode(string uid, string name, GeometryNode surf, IList<GeometryNode> planes, CAD3DGraph graph) 
            : base(uid, name, graph)
        {
            NodeType += "SectionGeomByPlaneNode";
            FileLabel = "SectionGeomByPlaneNode";

            /// Set surface
            if (surf != null)
            {
                _surface = surf;
                addParent(_surface);
            }

            /// Set planes
            if (planes!=null)
            {
                _planes.AddRange(planes);
                foreach (GeometryNode plane in planes)
                    addParent(plane);
            }
        }

        public override bool perform()
        {
            // Clearing first means each run replaces the earlier sections instead of adding to
            // them.
            clearChildren();
            int num_planes = _planes.Count();
            for (int idx = 0; idx < num_planes; idx++)
            {
                GeometryNode plane = _planes[idx];
                Plane p = plane.CleanEntity.GetPlane();
                ICurve[] trace = Geometer.getSectionCurves(_surface.CleanEntity, p);

                for(int i = 0; i < trace.Count(); i++)
                {
                    LinearPath p1 = trace[i] as LinearPath;
                    p1 = p1.RemoveColinearPolylineEdges();
                    // Paths that come back null after colinear-edge removal produce no child; the
                    // child that is kept still holds the original trace curve, not the simplified
                    // path.
                    if (p1 == null)
                        continue;

                    // The number restarts at 1 for each plane; e.g. surface "S" cut by plane "P"
                    // names its second curve "S_section_2_by_P".
                    GeometryNode section = new DerivedGeometryNode(Guid.NewGuid().ToString(), _surface.Name + "_section_" + (i + 1).ToString() + "_by_" + plane.Name, trace[i] as Entity, trace[i] as Entity, this, GeomGraph, true);
                    // Each section takes the surface's role and properties.
                    section.Role = _surface.Role;
                    section.ApplyProperties(_surface);
                    addChild(section);

                }
            }
            return true;
        }
    }
}
