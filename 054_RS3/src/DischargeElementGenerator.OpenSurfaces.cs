using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public partial class DischargeElementGenerator
    {
        /// <summary>
        /// Finds the volume elements cut by each discharge section surface. Every triangle of a
        /// section surface gives one section: the elements whose nodes lie on both sides of the
        /// triangle's plane and whose centre falls inside the triangle, with that plane and an
        /// area ratio of 1. Each surface is one group. The last section and group IDs used are
        /// handed back so the boundary sections can be numbered after these.
        /// </summary>
        /// <param name="init_sectionID">The last section ID used (0 when there is none).</param>
        /// <param name="init_groupID">The number of groups made (the next group ID).</param>
        protected List<Tuple<string, int, List<Tuple<int, List<int>, PlaneEquation, double>>>>
            GetDischargeSectionElements(out int init_sectionID, out int init_groupID)
        {
            var res = new List<Tuple<string, int, List<Tuple<int, List<int>, PlaneEquation, double>>>>();
            int section_id = 0;

            var sections = _geometry_graph.GeometryNodeEnumerator.OfType<DischargeSectionGeometryNode>().ToList();
            var nodes = _m3D.Nodes;
            var elements = _m3D.Elements;

            foreach (DischargeSectionGeometryNode section in sections)
            {
                var surface = section.CleanEntity == null ? null : Geometer.ConvertToMesh(section.CleanEntity);
                if (surface?.Triangles == null || !surface.Triangles.Any())
                    continue;

                var p_res = new List<Tuple<int, List<int>, PlaneEquation, double>>();
                foreach (IndexTriangle tri in surface.Triangles)
                {
                    Point3D a = surface.Vertices[tri.V1];
                    Point3D b = surface.Vertices[tri.V2];
                    Point3D c = surface.Vertices[tri.V3];
                    var plane = new Plane(a, b, c);
                    Point2D a2 = plane.Project(a), b2 = plane.Project(b), c2 = plane.Project(c);

                    var elems = new List<int>();
                    for (int e = 0; e < elements.Count; e++)
                    {
                        var element_nodes = elements[e];
                        if (element_nodes == null || element_nodes.Count == 0)
                            continue;

                        // The element is cut only when its nodes are on both sides of the plane.
                        bool below = false, above = false;
                        foreach (int nid in element_nodes)
                        {
                            double d = plane.DistanceTo(nodes[nid]);
                            below |= d < 0;
                            above |= d > 0;
                        }
                        if (!(below && above))
                            continue;

                        Point2D centre = plane.Project(_m3D.GetElementCentre(e));
                        if (Utility.PointInTriangle(centre.X, centre.Y, a2.X, a2.Y, b2.X, b2.Y, c2.X, c2.Y))
                            elems.Add(e + 1);
                    }

                    if (elems.Any())
                    {
                        section_id++;
                        p_res.Add(Tuple.Create(section_id, elems, plane.Equation, 1.0));
                    }
                }

                if (p_res.Any())
                    res.Add(Tuple.Create(section.UID, res.Count, p_res));
            }

            init_sectionID = section_id;
            init_groupID = res.Count;

            storeDischargeSectionElements(res);
            return res;
        }
    }
}
