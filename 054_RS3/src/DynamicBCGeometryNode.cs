/*
 * Dynamic boundary condition on a face, edge, vertex or whole entity, with mesh helpers that find
 * the lowest row of boundary nodes and give each node a length share. initAux must run first to
 * create empty working fields. initBottom then scans the boundary's faces for nodes at the minimum
 * Z and accumulates per-node lengths into area. link compares those bottom nodes with another
 * boundary's faces and records that boundary as the neighbour. bottomNodesToString prints the
 * bottom node ids shifted by an offset.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class DynamicBCGeometryNode : BoundaryApplicationGeometryNode
    {
        public DynamicBCGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, bool initializeLater)
            : base(uid, name, parent, applied_geometry, true, initializeLater)
        {
            FileLabel = "DynamicBCGeometryNode";
            // Any applied level other than face, edge or vertex is collapsed to the whole entity.
            if (this.AppliedOn != EntityLevel.FACE && this.AppliedOn != EntityLevel.EDGE && this.AppliedOn != EntityLevel.VERTEX)
            {
                this.AppliedOn = EntityLevel.ENTITY;
            }
            Role = CAD3DGraph.DYNAMIC_BC_ROLE;
        }
        public DynamicBCGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, true, initializeLater, null)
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
            // For dynamic BC data, the first parent is renamed to the description of the BC type,
            // so Parents must hold at least one node. The node then takes the property's name in
            // every case.
            if (p is DynamicBCData)
            {
                Parents[0].Name = (p as DynamicBCData).type.GetEnumDescription();
            }
            this.Name = p.Name;
        }

        /// <summary>
        /// Set by link and reset to null by initAux; it stays null until a matching face is found.
        /// </summary>
        public DynamicBCGeometryNode neighbor;
        public Vector3D neibhbor_normal;
        public Dictionary<int, double> area;
        public List<int> bottom_nodes;
        public bool g_ground;

        /// <summary>
        /// Must run before initBottom, which writes into area. It also clears the neighbour and
        /// sets the normal to the X axis.
        /// </summary>
        public void initAux()
        {
            neighbor = null;
            neibhbor_normal = new Vector3D(1, 0, 0);
            area = new System.Collections.Generic.Dictionary<int, double>();
            bottom_nodes = new List<int>();
        }

        /// <summary>
        /// Writes ids in list order, each shifted by indx_beg, comma separated with no spaces. For
        /// example, bottom_nodes [4, 7] with indx_beg 1 gives "[5,8]", and an empty list gives
        /// "[]".
        /// </summary>
        public string bottomNodesToString(int indx_beg)
        {
            string str = "[";
            for (int i = 0; i < bottom_nodes.Count(); i++)
            {
                str += (bottom_nodes[i] + indx_beg).ToString();
                if (i + 1 < bottom_nodes.Count())
                {
                    str += ",";
                }
            }
            str += "]";
            return str;
        }

        /// <summary>
        /// tri is read as groups of faces, each face a list of node ids. The first face sharing at
        /// least two nodes with bottom_nodes makes adj_node the neighbour with the given normal and
        /// returns true. With no match, the fields stay as they were and the result is false.
        /// </summary>
        public bool link(List<List<List<int>>> tri, DynamicBCGeometryNode adj_node, Vector3D normal)
        {
            foreach (List<List<int>> ls in tri)
            {
                foreach (List<int> face in ls)
                {
                    int c = 0;
                    foreach (int nid in face)
                    {
                        if (bottom_nodes.Contains(nid))
                        {
                            c += 1;
                        }
                    }
                    if (c >= 2)
                    {
                        this.neighbor = adj_node;
                        this.neibhbor_normal = normal;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums contributions, because a bottom node shared by several faces gets a share from
        /// each.
        /// </summary>
        private void add_area(double dist, int node_id)
        {
            if (area.ContainsKey(node_id))
            {
                area[node_id] += dist;
            }
            else
            {
                area[node_id] = dist;
            }
        }

        public void initBottom(IMesh3D mesh, List<List<List<int>>> tri)
        {
            // A set, so nodes shared by neighbouring faces are listed once.
            HashSet<int> bottomNodes = new HashSet<int>();
            var nodes = mesh.Nodes;
            // First pass: the lowest Z over every node of every face.
            double bottom_z = Double.MaxValue;
            foreach (List<List<int>> ls in tri)
            {
                foreach (List<int> face in ls)
                {
                    foreach (int nid in face)
                    {
                        var n = nodes[nid];
                        bottom_z = Math.Min(bottom_z, n.Z);
                    }
                }
            }

            List<int> tmp_bottom_nodes = new List<int>();
            foreach (List<List<int>> ls in tri)
            {
                foreach (List<int> face in ls)
                {
                    tmp_bottom_nodes.Clear();
                    foreach (int nid in face)
                    {
                        // Exact equality: only nodes whose Z equals the minimum exactly count as
                        // bottom nodes.
                        if (nodes[nid].Z == bottom_z)
                        {
                            tmp_bottom_nodes.Add(nid);
                        }
                    }

                    if (tmp_bottom_nodes.Count() >= 2)
                    {
                        // Two bottom nodes: each gets half their distance, so nodes 10 apart get 5
                        // each.
                        if (tmp_bottom_nodes.Count() == 2)
                        {
                            double dist = Point3D.Distance(mesh.Nodes[tmp_bottom_nodes[0]], mesh.Nodes[tmp_bottom_nodes[1]]) / 2;
                            add_area(dist, tmp_bottom_nodes[0]);
                            add_area(dist, tmp_bottom_nodes[1]);
                        }
                        else if (tmp_bottom_nodes.Count() == 3)
                        {
                            // Three bottom nodes: each gets two thirds of the distance between the
                            // first and third. For example, a distance of 6 gives 4 each.
                            double dist = 2 * Point3D.Distance(mesh.Nodes[tmp_bottom_nodes[0]], mesh.Nodes[tmp_bottom_nodes[2]]) / 3;
                            add_area(dist, tmp_bottom_nodes[0]);
                            add_area(dist, tmp_bottom_nodes[1]);
                            add_area(dist, tmp_bottom_nodes[2]);
                        }
                        else if (tmp_bottom_nodes.Count() == 6)
                        {
                            // Six bottom nodes: each gets a sixth of the distance between the
                            // first and third.
                            double dist = Point3D.Distance(mesh.Nodes[tmp_bottom_nodes[0]], mesh.Nodes[tmp_bottom_nodes[2]]) / 6;
                            add_area(dist, tmp_bottom_nodes[0]);
                            add_area(dist, tmp_bottom_nodes[1]);
                            add_area(dist, tmp_bottom_nodes[2]);
                            add_area(dist, tmp_bottom_nodes[3]);
                            add_area(dist, tmp_bottom_nodes[4]);
                            add_area(dist, tmp_bottom_nodes[5]);
                        }
                    }
                    // Nodes of faces whose count matched none of the cases above (one, four, five,
                    // seven or more) still join the bottom set, but no length is added for them.
                    foreach (int nid in tmp_bottom_nodes)
                    {
                        bottomNodes.Add(nid);
                    }
                }
            }

            // Replaces any earlier list. area is not cleared here, so a second call adds onto the
            // earlier sums.
            this.bottom_nodes = bottomNodes.ToList();
        }
    }
}
