/*
 * Defines the geometry node for a dynamic boundary condition and the per-node data used to couple
 * stacked boundary surfaces. After initAux resets that data, initBottom scans the given element
 * faces of a mesh, keeps the nodes at the lowest Z as bottom_nodes and sums a length or area share
 * for each into area. link then records an adjacent node as neighbor when one of its faces shares
 * at least two nodes with bottom_nodes, and bottomNodesToString prints those nodes with an index
 * offset.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Serialization;
using EntityOperators;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class DynamicBCGeometryNode : BoundaryApplicationGeometryNode
    {
        public DynamicBCGeometryNode(string uid, string name, PropertyApplicatorNode parent, 
            Tuple<Entity, EntityLevel, List<int>> applied_geometry, bool initializeLater) : base(uid, name,
            parent, applied_geometry, true, initializeLater)
        {
            FileLabel = "DynamicBCGeometryNode";
            // Only internal edge, boundary edge and face levels are kept; any other level falls
            // back to EntityLevel.CURRENT.
            if (AppliedOn != EntityLevel.INTERNAL_EDGE && AppliedOn != EntityLevel.BOUNDARY_EDGE && AppliedOn != EntityLevel.FACE)
            {
                AppliedOn = EntityLevel.CURRENT;
            }
            Role = CAD3DGraph.DYNAMIC_BC_ROLE;
        }

        public DynamicBCGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity,
            EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, true, initializeLater)
        {
            FileLabel = "DynamicBCGeometryNode";
            Role = CAD3DGraph.DYNAMIC_BC_ROLE;
        }
        
        public override void ApplyProperty(Stage s, PropertyData p)
        {
            base.ApplyProperty(s, p);
        }

        public override void ApplyPropertyForAllStages(PropertyData p)
        {
            base.ApplyPropertyForAllStages(p);
            // For DynamicBCData, the first parent is renamed to the description of the data's
            // type; the node itself then always takes the property's name.
            if(p is DynamicBCData)
            {
                Parents[0].Name = EnumViewConverter.GetEnumDescription((p as DynamicBCData).type);
            }
            Name = p.Name;
        }

        #region dynamic stuff
        public DynamicBCGeometryNode neighbor;
        public Vector3D neibhbor_normal;
        public Dictionary<int, double> area;
        public List<int> bottom_nodes;
        public bool g_ground;

        /// <summary>
        /// Must run before initBottom and link: add_area writes into area and link reads
        /// bottom_nodes.
        /// </summary>
        public void initAux()
        {
            neighbor = null;
            neibhbor_normal = new Vector3D(1, 0, 0);
            area = new Dictionary<int, double>();
            bottom_nodes = new List<int>();
        }
        public string bottomNodesToString(int indx_beg)
        {
            // Example: bottom_nodes [0, 4, 7] with indx_beg 1 gives "[1,5,8]"; an empty list gives
            // "[]".
            string str = "[";
            for (int i = 0; i < bottom_nodes.Count(); i++)
            {
                str += (bottom_nodes[i] + indx_beg).ToString();
                if (i + 1 < bottom_nodes.Count()) { str += ","; }
            }
            str += "]";
            return str;
        }

        //set neighbor is surface is the other surface
        // N+1 can touch one or more of N's triangle faces -> no other way of linking
        public bool link(List<List<List<int>>> tri, DynamicBCGeometryNode adj_node, Vector3D normal)
        {
            //for trianlges in my bottom
            foreach (var curr_tri in tri)
            {
                // Each e is one face's node ID list; the first face with two or more IDs in
                // bottom_nodes sets the neighbor and ends the search, so later matching faces are
                // not looked at.
                foreach (var e in curr_tri)
                {
                    int common_nods = 0;
                    //if at leas 2 nodes common
                    foreach (var et in e)
                    {
                        if (bottom_nodes.Contains(et)) { common_nods += 1; }
                    }
                    if (common_nods >= 2)
                    {
                        neighbor = adj_node;
                        neibhbor_normal = normal;
                        return true;
                    }

                }
            }
            // No face shares two nodes: neighbor and neibhbor_normal keep their previous values.
            return false;
        }

        /// <summary>
        /// Shares add up per node, so a node touched by several faces gets their sum, e.g. 0.5 then
        /// 0.75 gives 1.25.
        /// </summary>
        private void add_area(double dist, int node_id)
        {
            if (area.ContainsKey(node_id))
            {
                area[node_id] += dist;
                return;
            }
            area[node_id] = dist;
        }

        public void initBottom(IMesh3D mesh, List<List<List<int>>> tri)
        {
            HashSet<int> bottom = new HashSet<int>();
            var nodes = mesh.Nodes;
            // The first pass finds the lowest Z over every node of every face; nodes are then
            // compared to it exactly, so only nodes at exactly that Z count as bottom.
            double min_z = double.MaxValue;
            List<int> common;
            foreach (var curr_tri in tri)
            {
                foreach (var e in curr_tri)
                {
                    foreach (var et in e)//over all nodes
                    {
                        Point3D p = nodes[et];
                        min_z = Math.Min(min_z, p.Z);
                    }
                }
            }

            common = new List<int>();
            //for each triangle
            foreach (var curr_tri in tri) // curr_tri is pairs of N per Element
            {
                //for each triangle's N
                foreach (var e in curr_tri) // e is N
                {
                    common.Clear();
                    //for each elements' N
                    foreach (var et in e) // et is node id
                    {
                        if (nodes[et].Z == min_z)
                        {
                            common.Add(et);
                        }
                    }

                    if (common.Count() >= 2)// linear = two nodes, tetra = three node, quad = 6 nodes
                    {
                        // Two bottom nodes: each gets half the edge length, e.g. nodes 4 units
                        // apart give 2 to each.
                        if (common.Count == 2)
                        {
                            double dist = Point3D.Distance(mesh.Nodes[common[0]], mesh.Nodes[common[1]]) / 2.0;
                            add_area(dist, common[0]);
                            add_area(dist, common[1]);
                        }
                        else if (common.Count == 3)
                        {
                            // Three bottom nodes: each gets two thirds of the distance between the
                            // first and third, e.g. distance 3 gives 2 to each of the three.
                            double tri_area = 2.0 * Point3D.Distance(mesh.Nodes[common[0]], mesh.Nodes[common[2]]) / 3.0;
                            add_area(tri_area, common[0]);
                            add_area(tri_area, common[1]);
                            add_area(tri_area, common[2]);
                        }
                        else if (common.Count == 6)
                        {
                            // Six bottom nodes: each gets one sixth of the distance between the
                            // first and third, e.g. distance 6 gives 1 to each.
                            double quad_area = Point3D.Distance(mesh.Nodes[common[0]], mesh.Nodes[common[2]]) / 6.0;
                            add_area(quad_area, common[0]);
                            add_area(quad_area, common[1]);
                            add_area(quad_area, common[2]);
                            add_area(quad_area, common[3]);
                            add_area(quad_area, common[4]);
                            add_area(quad_area, common[5]);
                        }
                    }
                    // A face with one bottom node, or with a count other than 2, 3 or 6, adds no
                    // area, but its bottom nodes still join the set.
                    foreach (var c in common)
                    {
                        bottom.Add(c);
                    }
                }
            }
            // The HashSet drops nodes repeated across faces; the list order follows the set's
            // enumeration.
            bottom_nodes = bottom.ToList();
        }

        #endregion


    }
}
