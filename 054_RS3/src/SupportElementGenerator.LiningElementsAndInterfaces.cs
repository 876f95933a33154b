using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    /// <summary>
    /// This class is used to assist LOP calculation. It translate from user inputs to LiningElements and InterfaceElements.
    /// SupportIntegration also has capability of assisting underground analysis. 
    /// However these are mainly used to assist RS3 LOP calculation, since RS2Interop is optimized for many analyses.
    /// </summary>
    public partial class SupportElementGenerator : LORRAVIA.ISerialHierarchicalConvertible
    {
        #region nodes_to_lining_elements and operations

        /// <summary>
        /// Given the location of the head of liner and head connectivity provided by user and original 
        /// face connectivity, this function does its best to attach the head of liner to nodes on the
        /// loaded face if the inital attachment does not already work
        /// </summary>
        /// <param name="lpt">Location of head of liner as provided by user</param>
        /// <param name="faces">All loaded faces</param>
        /// <param name="fTree">R-tree of all loaded faces</param>
        /// <returns>Modified head connectivity</returns>
        private List<int> CorrectFaceAttachment(Point3D lpt, List<List<int>> faces, Dallatix.RTree.RTree<int> fTree)
        {
            var ptL = lpt.Clone() as Point3D;
            if (!faces.Any())
                return new List<int>();

            // Bound the search by the box that holds both the face tree and the liner point. Each
            // step's reach is then a fraction of that box's diagonal, so the last step always
            // covers the whole box.
            var b = fTree.getBounds();
            var bmax = b.getMaximumArray();
            var bmin = b.getMinimumArray();
            Point3D minPoint, maxPoint;
            devDept.Geometry.Utility.BoundingBox(new List<Point3D>()
            {
                new Point3D(bmin),
                new Point3D(bmax),
                ptL
            }, out minPoint, out maxPoint);
            var totalLength = minPoint.DistanceTo(maxPoint);
            var number_of_iter = 25;
            var minDist = -1.0;
            var index = -1;
            var rigWorked = false;
            // The search box grows in 25 equal steps. For example, with a diagonal of 50 the reach
            // is 2, 4, ... 50. The loop stops at the first step whose box holds a face no farther
            // than that step's reach.
            for (var i = 1; i <= number_of_iter; i++)
            {
                var eps = i * totalLength / number_of_iter;
                var minP = ptL - new Point3D(eps, eps, eps);
                var maxP = ptL + new Point3D(eps, eps, eps);
                var rect = new Dallatix.RTree.Rectangle(minP.X, minP.Y, maxP.X, maxP.Y, minP.Z, maxP.Z);
                var intSect = fTree.Intersects(rect);
                if (!intSect.Any()) continue;
                foreach (var iface in intSect)
                {
                    var face = faces[iface];
                    var indT = new IndexTriangle(face[0], face[1], face[2]);
                    Point3D pExt;
                    var res = FindDistanceFromTriangle(indT, lpt, out pExt);
                    // A face inside the box can still lie farther than eps because the box is a
                    // cube around the point. Such a face is skipped so that a closer face can win
                    // at a later step.
                    if (res.Item1 > eps) continue;
                    // Within one step the nearest face wins; on a tie the face met first is kept.
                    if (minDist >= 0 && !(res.Item1 < minDist)) continue;
                    index = iface;
                    minDist = res.Item1;
                    rigWorked = true;
                }
                if (rigWorked)
                    break;
            }
            // No face came within any reach. An empty list tells the caller to keep the original
            // connectivity.
            if (!rigWorked)
                return new List<int>();

            return faces[index];
        }

        // A way to correspond an external point to triangle which is nearby
        private Tuple<double, double> FindDistanceFromTriangle(IndexTriangle triangle, Point3D p, out Point3D q)
        {
            // Calling this function sets _ReminderMsg, even when the point turns out to be far
            // from the triangle.
            _ReminderMsg = true;
            var nodes = _m3D.Nodes;
            double surfDist;
            // If the point projects inside the triangle, the distance is taken to the face itself,
            // and both tuple entries are that distance. Note that q is set to p here, not to the
            // foot point on the face.
            if (IsClosestToTriangleFace(nodes[triangle.V1], nodes[triangle.V2], nodes[triangle.V3], p, out surfDist))
            {
                q = p;
                return new Tuple<double, double>(surfDist, surfDist);
            }
            var e1 = new Segment3D(nodes[triangle.V1], nodes[triangle.V2]);
            var e2 = new Segment3D(nodes[triangle.V2], nodes[triangle.V3]);
            var e3 = new Segment3D(nodes[triangle.V3], nodes[triangle.V1]);
            var edgePt1 = e1.PointAt(e1.ClosestPointTo(p));
            var edgePt2 = e2.PointAt(e2.ClosestPointTo(p));
            var edgePt3 = e3.PointAt(e3.ClosestPointTo(p));
            var distS1 = edgePt1.DistanceTo(p);
            var distS2 = edgePt2.DistanceTo(p);
            var distS3 = edgePt3.DistanceTo(p);
            // Otherwise the nearest edge wins. Item2 holds the nearest of the other two edge
            // distances. If all three edges are equally near, edge 1 is kept and Item2 equals
            // Item1.
            var Sdist = distS1;
            var Sdist2 = distS1;
            q = edgePt1;
            if (distS2 < Sdist && distS2 <= distS3)
            {
                Sdist = distS2;
                Sdist2 = Math.Min(distS1, distS3);
                q = edgePt2;
            }
            else if (distS3 < Sdist && distS3 <= distS2)
            {
                Sdist = distS3;
                Sdist2 = Math.Min(distS1, distS2);
                q = edgePt3;
            }
            return new Tuple<double, double>(Sdist, Sdist2);
        }

        private bool IsClosestToTriangleFace(Point3D a, Point3D b, Point3D c, Point3D p, out double dist)
        {
            try
            {
                // The triangle and the point are projected onto the triangle's own plane, and only
                // X and Y of the projections are tested. The inside test therefore relies on the
                // projected X and Y coordinates.
                var pl = new Plane(a, b, c);
                var pa = pl.Project(a);
                var pb = pl.Project(b);
                var pc = pl.Project(c);
                var pp = pl.Project(p);
                if (devDept.Geometry.Utility.PointInTriangle(pp.X, pp.Y, pa.X, pa.Y, pb.X, pb.Y, pc.X, pc.Y))
                {
                    // Reflecting p through the plane gives a segment that crosses the face at the
                    // foot of the perpendicular. If that segment has zero length, p already lies
                    // on the plane.
                    var pRef = pl.Reflect(p);
                    var lin = new Segment3D(p, pRef);
                    if (lin.Length <= 0)
                    {
                        dist = 0;
                        return true;
                    }
                    var tri = new Mesh(new Point3D[] { a, b, c }, new IndexTriangle[] { new IndexTriangle(0, 1, 2) });
                    var hT = tri.FindClosestTriangle(null, lin);
                    if (hT.Any())
                    {
                        var surfPt = hT.First().IntersectionPoint;
                        dist = p.DistanceTo(surfPt);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                dist = double.MaxValue;
                return false;
            }

            dist = double.MaxValue;
            return false;
        }

        /// <summary>
        /// Get the point of the first intersection in a list of mesh triangles based on user input.
        /// If this point is not exactly the same as user-designated one, and the user-designated one is within the eps, 
        /// then make sure that the first intersection point will have the same coordinates as user-designated one.
        /// Otherwise, perhaps the solid  does not have a face where the user designated.
        /// </summary>
        private bool GetPointOnBoundaryFace(IReadOnlyList<HitTriangle> tri, Point3D startpt, Vector3D v,
            double eps_len, List<List<int>> faces, Dallatix.RTree.RTree<int> faceRTree,
            out Dictionary<int, List<int>> corrected_head_cnx, out IList<HitTriangle> corrected_tri)
        {
            var mesh = _facet_mesh;

            corrected_head_cnx = new Dictionary<int, List<int>>();
            corrected_tri = new List<HitTriangle>();

            var mindist = new Tuple<int, double>(-1, double.MaxValue);
            double eps_len_sqrd;
            int ithit;
            double curr_distsq;
            {
                for (ithit = 0; ithit < tri.Count(); ithit++)
                {
                    curr_distsq = Point3D.DistanceSquared(tri[ithit].IntersectionPoint, startpt);
                    if (mindist.Item1 < 0 || curr_distsq < mindist.Item2)
                    {
                        mindist = new Tuple<int, double>(ithit, curr_distsq);
                    }
                }
                if (mindist.Item1 >= 0 && mindist.Item1 < tri.Count())
                {
                    // Keep the nearest hit and every hit listed after it; this assumes the hits
                    // are ordered along the ray, so any hits before the nearest one are dropped.
                    corrected_tri = new List<HitTriangle>(tri.ToList().GetRange(mindist.Item1, tri.Count() - mindist.Item1));
                }

                if (mindist.Item1 < 0 || !corrected_tri.Any())
                {
                    return false;
                }
            }

            var triInd = corrected_tri.First().TriangleIndex;

            var origTri = mesh.Triangles[triInd].Clone() as IndexTriangle;
            var firstT = new Point3D[] { mesh.Vertices[origTri.V1].Clone() as Point3D, mesh.Vertices[origTri.V2].Clone() as Point3D, mesh.Vertices[origTri.V3].Clone() as Point3D };
            // Check whether the hit triangle matches a loaded face. If it does not, the head
            // connectivity is re-attached by a nearest-face search and stored under this triangle
            // index.
            if (!IsFaceAttachmentOK(firstT, faces, faceRTree))
            {
                var newConn = CorrectFaceAttachment(startpt, faces, faceRTree);
                if (newConn.Any())
                {
                    corrected_head_cnx[triInd] = newConn;
                }
            }

            eps_len_sqrd = eps_len * eps_len;
            // Only when the kept hit lies farther than eps_len from the user point do we look
            // sideways for a nearer triangle. The comparison uses squared distances, so eps_len is
            // squared first.
            if (Point3D.DistanceSquared(corrected_tri.First().IntersectionPoint, startpt) > eps_len_sqrd)
            {
                // try to do smarter work first
                var xax = v.Clone() as Vector3D;
                // Build two unit axes at right angles to v. Short segments along them, centred on
                // the user point, can hit a triangle that the ray along v missed.
                xax.PerpendicularTo(v);
                xax.Normalize();
                var yax = Vector3D.Cross(v, xax);
                yax.Normalize();
                var axes = new List<Vector3D>();
                axes.Add(xax);
                axes.Add(yax);
                var worked = false;
                foreach (var axis in axes)
                {
                    var minP = startpt - eps_len * axis;
                    var maxP = startpt + eps_len * axis;
                    var seg = new Segment3D(minP, maxP);
                    var nT = mesh.FindClosestTriangle(null, seg);
                    if (nT.Any() && Point3D.DistanceSquared(nT.First().IntersectionPoint, startpt) <= eps_len_sqrd)
                    {
                        // A sideways hit within eps_len goes to the front of the list, so callers
                        // that read First() get this hit.
                        corrected_tri.Insert(0, nT.First());
                        worked = true;
                        break;
                    }
                }

                // Neither axis found a triangle within eps_len, so the point is treated as not
                // lying on a boundary face.
                if (!worked)
                    return false;
            }
            return true;
        }

        private Mesh construct_facet_mesh()
        {
            if (_m3D == null || _m3D.IsEmpty())
                return null;

            var nodes = new List<Point3D>(_m3D.Nodes.Count());
            var triangles = new List<IndexTriangle>(_m3D.Elements.Count());
            foreach (var nd in _m3D.Nodes)
            {
                nodes.Add(nd.Clone() as Point3D);
            }
            for (int i = 0; i < _m3D.Elements.Count(); i++)
            {
                foreach (var ind in _m3D.GetElementTriangulation(i))
                {
                    triangles.Add(new IndexTriangle(ind.Item1, ind.Item2, ind.Item3));
                }
            }
            var mesh = new Mesh(nodes, triangles);
            // The octree is built once here. FindClosestTriangle calls on the cached mesh depend
            // on it.
            mesh.Regen(0);
            mesh.BuildOctree(1000);
            return mesh;
        }

        private Mesh _facet_m3D;

        private Mesh _facet_mesh
        {
            // The facet mesh is built lazily on first use and then cached. If construction returns
            // null because the mesh is empty, it is attempted again on the next access.
            get
            {
                if (_facet_m3D == null)
                    _facet_m3D = construct_facet_mesh();
                return _facet_m3D;
            }
        }

        #endregion

        #region object for interface node handling

        /// <summary>
        /// Populates and returns the next available node ID in interface node map
        /// </summary>
        /// <param name="lnr">Liner geometry to which iterface is to be broken and inserted</param>
        /// <param name="liner_prop">Liner property to which iterface is to be broken and inserted</param>
        /// <param name="layer_i">Layer which is to be broken and inserted</param>
        /// <param name="s">Stage for which interface is to be broken, generally user enters just one identifying stage</param>
        /// <param name="nID_begin">Base node number which is to be populated</param>
        /// <returns>The next available node ID after population of broken interfaces</returns>
        public int NumberInterfaceNodesAndElements(LORRAVIA.LinerGeometryNode lnr, LORRAVIA.LiningData liner_prop, int layer_i, LORRAVIA.Stage s, int nID_begin)
        {
            var new_nid_base = nID_begin;

            // if the node is not in liner element look-up, then return
            // if the interface is not available return as is
            var lnr_uid = lnr.UID;
            // Without lining elements for this liner, or without an interface on its property, no
            // node IDs are used and the base comes back unchanged.
            if (!_linerUID_To_linerElements.ContainsKey(lnr_uid) || !liner_prop.HasInterface)
                return new_nid_base;

            // break iterface and generate interface nodes
            new_nid_base = _interfaceJointer.NumberInterfaceNodes(lnr_uid, layer_i, s, nID_begin);

            // set node values for each of these elements
            SetLiningElementNIDs(lnr, liner_prop, layer_i, s, _linerUID_To_linerElements[lnr_uid]);

            return new_nid_base;
        }

        /// <summary>
        /// Updates nIDs for liner elements for all nIDs for liner elements corresponding to nodes where interface is active
        /// </summary>
        /// <param name="lnr">Liner geometry node whose nodes are to be updated</param>
        /// <param name="liner_prop">Liner property node whose nodes are to be updated</param>
        /// <param name="layer_i">Layer which is to be updated</param>
        /// <param name="s">Stage for which interface is to be updated</param>
        /// <param name="les">Liner element list for the liner with uid lnr_uid</param>
        public void SetLiningElementNIDs(LORRAVIA.LinerGeometryNode lnr, LORRAVIA.LiningData liner_prop, int layer_i, LORRAVIA.Stage s, IList<ILiningElement> les)
        {
            var lnr_uid = lnr.UID;

            var install_stage = (lnr.ParentOperation as LORRAVIA.PropertyApplicatorNode).Duration.InstallationStage;
            var remove_stage = (lnr.ParentOperation as LORRAVIA.PropertyApplicatorNode).Duration.RemovalStage;

            var last_active_inter_layer = liner_prop.GetLastActiveInterfaceLayer(s, install_stage, remove_stage);
            const int invalidid = -1;
            foreach (var le in les)
            {
                // Only elements of the given layer that are installed at stage s are renumbered.
                // All others keep their current nIDs.
                if (le.layer != layer_i)
                {
                    continue;
                }
                if (le.install_stage != s)
                {
                    continue;
                }
                // nIDs_internal holds two node rows of equal length. Indexes below n_elem_nodes
                // are the near side and the rest are the far side. For example, a 6-node interface
                // has 3 per side.
                var n_elem_nodes = le.nIDs_internal.Count / 2;
                var n_mesh_nodes_count = _m3D.Nodes.Count;
                var new_nodes = new List<int>();
                for (var j = 0; j < le.nIDs_internal.Count; j++)
                {
                    var curnode = le.nIDs_internal[j];
                    // indicate this node will not be affected by interface
                    if (_m3D.IsMeshNode(curnode))
                    {
                        new_nodes.Add(curnode);
                        continue;
                    }

                    bool is_on_solid = (le as LinerElement is LinerElement && (le as LinerElement).isOnSolid);
                    bool is_before_inter = (le as LinerInterfaceElement is LinerInterfaceElement && !(le as LinerInterfaceElement).isAfterInterface
                        && j < n_elem_nodes);
                    // The far side of an interface element is treated like a solid-attached node
                    // only on the last active interface layer, and only when the element ends the
                    // interface.
                    bool is_after_inter = (le as LinerInterfaceElement is LinerInterfaceElement && layer_i == last_active_inter_layer &&
                        j >= n_elem_nodes && (le as LinerInterfaceElement).isEndInterface);
                    bool is_on_inter = is_before_inter || is_after_inter;
                    var newval = invalidid;
                    if (is_on_solid || is_on_inter)
                    {
                        int solid_jid;
                        // if the node is new node i.e it is greater than mesh count, it is corresponding interface node
                        if (!_solidJointer.Mesher.IsMeshNode(curnode))
                        {
                            var activeNode = _interfaceJointer.GetActiveJointNode(lnr_uid, layer_i, curnode, s);
                            solid_jid = (activeNode == null) ? curnode : activeNode.nID;
                        }
                        else
                        {
                            solid_jid = LORRAVIA.StagedSolidJointerExtension.GetActiveJointNode(_solidJointer, lnr_uid, le.nIDs_internal[j], s);
                        }

                        // get the global ID assuming nIDs are local ID - global ID
                        newval = solid_jid;

                        LORRAVIA.SolidJointNode jn;
                        // Map the local joint ID to the global one when a mapping exists.
                        // Otherwise the local ID is used as it is.
                        if (_interfaceJointer.LocalJID2SolidJointNode != null && _interfaceJointer.LocalJID2SolidJointNode.TryGetValue(newval, out jn))
                            newval = jn.GlobalJID;
                    }
                    else
                    {
                        var inode = default(InterfaceNode);
                        if ((le is LinerInterfaceElement) && curnode >= n_mesh_nodes_count)
                        {
                            if (j < n_elem_nodes)
                            {
                                // Near-side nodes of an interface element take their joint node
                                // from the previous interface layer, while far-side nodes take it
                                // from this layer.
                                var prev_layer = _interfaceJointer.GetPreviousInterfaceLayer(lnr_uid, layer_i, le.nIDs_unjointed, s);
                                inode = _interfaceJointer.GetActiveJointNode(lnr_uid, prev_layer, curnode, s);
                            }
                            else
                            {
                                inode = _interfaceJointer.GetActiveJointNode(lnr_uid, layer_i, curnode, s);
                            }

                        }
                        else
                        {
                            int last_inter2;
                            _interfaceJointer.IsAfterInterface(lnr_uid, layer_i, s, out last_inter2);
                            // An interface element always uses its own layer. Other elements use
                            // the last interface layer reported by IsAfterInterface.
                            last_inter2 = (le is LinerInterfaceElement) ? layer_i : last_inter2;

                            if (liner_prop.IsInterface(last_inter2))
                                inode = _interfaceJointer.GetActiveJointNode(lnr_uid, last_inter2, curnode, s);
                        }

                        // With no joint node the original node is kept. A joint node with a
                        // negative ID, or one inside the mesh node range, is dropped from the list
                        // altogether.
                        if (inode == null)
                        {
                            new_nodes.Add(curnode);
                            continue;
                        }
                        if (inode.nID < 0 || inode.nID < _m3D.Nodes.Count())
                            continue;

                        // if any joint nodes happen to be mesh node, we do not need to store it
                        newval = inode.nID;
                    }

                    if (newval != invalidid)
                        new_nodes.Add(newval);
                }
                // A copy is assigned, so later edits to new_nodes cannot change the element.
                le.nIDs = new List<int>(new_nodes);
            }
        }

        /// <summary>
        /// Returns the interface nodes which are new at this stage
        /// </summary>
        public IReadOnlyList<InterfaceNode> GetNewInterfaceNodes(string lnr_uid, LORRAVIA.Stage s)
        {
            return _interfaceJointer.GetNewInterfaceNodes(lnr_uid, s);
        }

        /// <summary>
        /// Returns interface nodes added after mesh was generated and whitespace removed
        /// This is generally used for hex to tet conversion of RS2 in output type SetElementNeighbours for addins
        /// </summary>
        public IReadOnlyList<InterfaceNode> GetAddedInterfaceNodes()
        {
            return _interfaceJointer.GetAddedInterfaceNodes();
        }

        public void InitializeInterfaceNodes()
        {
            if (_interfaceJointer == null)
                return;
            _interfaceJointer.ClearNodeNumbers();
        }

        /// <summary>
        /// Returns the liner element number given its UID
        /// </summary>
        public int GetLinerElementNumber(List<int> face_id, string liner_element_uid)
        {
            var face_ids = get_face_identifier(face_id);
            // Faces are looked up by their sorted corner nodes, so any node order in face_id finds
            // the same entry. -1 means no element was found.
            if (_face_to_liningElement == null || !_face_to_liningElement.ContainsKey(face_ids))
                return -1;

            var le = _face_to_liningElement[face_ids].Find(l => l.uID == liner_element_uid);
            if (le != null)
                return le.eID;
            return -1;
        }
        #endregion

        /// <summary>
        /// Access the liner elements applicable for this stage, and also give the results of dumped/removed elements.
        /// </summary>
        public bool GetLoadApplicableLiningElements(List<int> face, LORRAVIA.Stage stage, LORRAVIA.Stage stage_benchmark,
            out List<ILiningElement> new_liners, out List<ILiningElement> active_liners, out List<ILiningElement> rmd_liners)
        {
            new_liners = new List<ILiningElement>();
            active_liners = new List<ILiningElement>();
            rmd_liners = new List<ILiningElement>();
            var face_ids = get_face_identifier(face);
            if (_face_to_liningElement == null || !_face_to_liningElement.Any() || !_face_to_liningElement.ContainsKey(face_ids))
                return false;

            // Only elements installed by stage_benchmark are considered. "Active" means installed
            // strictly before the stage and removed strictly after it, so new and removed elements
            // do not appear twice in the active list.
            var ordered_liners = _face_to_liningElement[face_ids].Where(le => _staged_project.lessThanOrEqual(le.install_stage, stage_benchmark));

            new_liners = ordered_liners.Where(le => LORRAVIA.IStagedProjectExtension.StagesAreEqual(_staged_project, stage, le.install_stage)).ToList();
            active_liners = ordered_liners.Where(le => _staged_project.lessThan(le.install_stage, stage) &&
                _staged_project.lessThan(stage, le.remove_stage)).ToList();
            rmd_liners = ordered_liners.Where(le => LORRAVIA.IStagedProjectExtension.StagesAreEqual(_staged_project, stage, le.remove_stage)).ToList();
            // Sort new and active elements by layer so that callers see them from the inner layer
            // outward. Removed elements are not sorted.
            new_liners.Sort((x, y) => x.layer.CompareTo(y.layer));
            active_liners.Sort((x, y) => x.layer.CompareTo(y.layer));

            // temporarily ignore interface elements because we do not generate coupling beams on liner elements
            if (!new_liners.Any(le => le is LinerElement)
                && !active_liners.Any(le => le is LinerElement)
                && !rmd_liners.Any(le => le is LinerElement))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Update beam element staging for this stage based on current liner staging. 
        /// The dictionary beam_chg contains which beam element nodes changed from which base staging index.
        /// </summary>
        public void UpdateBeamElementsOnLiner(string bm_uid, LORRAVIA.Stage s,
            out Dictionary<int, Dictionary<int, int>> beam_chg)
        {
            beam_chg = new Dictionary<int, Dictionary<int, int>>();

            if (!_beamUID_To_beamElements.ContainsKey(bm_uid))
                return;

            foreach (var be in _beamUID_To_beamElements[bm_uid])
            {
                List<(string, LinerElement)> lm2le;
                be.DoBeamLinerConnection(_nids_to_liningElement, out lm2le);
                foreach (var tup_lm_le in lm2le)
                {
                    var lm_uid = tup_lm_le.Item1;
                    var le = tup_lm_le.Item2;
                    Dictionary<int, int> lm_chg;
                    GetLiningElementStaging(lm_uid, le, s, out lm_chg);
                    if (lm_chg.Any())
                    {
                        if (!beam_chg.ContainsKey(be.eID))
                        {
                            beam_chg[be.eID] = new Dictionary<int, int>();
                        }
                        // Only node changes that touch this beam's own nodes are recorded. Staging
                        // is added once for each connected lining element, each time with the
                        // beam's accumulated map.
                        foreach (var kv in lm_chg)
                            if (be.nIDs.Contains(kv.Key))
                                beam_chg[be.eID][kv.Key] = kv.Value;
                        be.AddStaging(s, beam_chg[be.eID]);
                    }
                }
            }
        }

        /// <summary>
        /// retrieve staging of lining element for a given stage: the value of staging changes based on previous interface layers.
        /// Also includes staging of head nodes and other nodes
        /// </summary>
        public void GetLiningElementStaging(string lnr_uid, ILiningElement le, LORRAVIA.Stage s,
            out Dictionary<int, int> n2n)
        {
            n2n = GetStagingByInterfaces(lnr_uid, le, s);

            // now deal with nodes not affected by interface
            var joint_node_staging = le.GetJointNodeStaging(s);
            foreach (var kv in joint_node_staging)
            {
                // Joint-node staging is applied after the interface staging, so it wins for any
                // node that appears in both.
                n2n[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// retrieve staging of interface nodes for a given stage: the value of staging changes based on previous interface layers
        /// </summary>
        public Dictionary<int, int> GetStagingByInterfaces(string lnr_uid, ILiningElement le, LORRAVIA.Stage s)
        {
            var n2n = new Dictionary<int, int>();

            var new_staged_inodes = le.GetInterfaceNodeStaging(s);
            if (!new_staged_inodes.Any())
                return n2n;

            // these staging results are based on global interface nodes, which are extended from beginning of interface
            n2n = _interfaceJointer.GetNodeChangeID(lnr_uid, le, s, new_staged_inodes);

            // get the previous layer's staging to adjust index
            LORRAVIA.Stage tmp_s;
            var prev_staged_inodes = le.GetPrevInterfaceNodeStaging(_staged_project, s, out tmp_s);
            if (!prev_staged_inodes.Any())
                return n2n;

            // if no previous layer, just return current staging
            var prev_nodemap = _interfaceJointer.GetNodeChangeID(lnr_uid, le, tmp_s, prev_staged_inodes);
            var tmp = new Dictionary<int, int>();
            foreach (var kv in n2n)
            {
                var key = kv.Key;
                var val = kv.Value;
                if (prev_nodemap.ContainsKey(key))
                {
                    key = prev_nodemap[key];
                }
                tmp[key] = val;
            }

            // If the translation leaves nothing, the untranslated map is returned.
            if (tmp.Any())
                n2n = tmp;

            return n2n;

        }

        public bool GetSlaveNodeID(string lnr_uid, LORRAVIA.Stage s, InterfaceNode jn, out int sID)
        {
            return _interfaceJointer.GetSlaveNodeID(lnr_uid, s, jn, out sID);
        }

        private void constructLiningElements(LORRAVIA.LinerGeometryNode lnr)
        {
            // Clear stale elements of a liner before it is regenerated.
            if (_linerUID_To_linerElements.ContainsKey(lnr.UID))
            {
                _linerUID_To_linerElements[lnr.UID].Clear();
            }

            var lnr_prop = (lnr.ParentOperation as LORRAVIA.LinerOperationNode)?.AppliedProperty as LORRAVIA.LiningData;
            if (lnr_prop == null)
                return;
            var rs3_prj = _staged_project as RS3Project;
            if (rs3_prj == null)
                return;
            
            var le_gen = new LiningElementGenerator(rs3_prj, _m3D, _interfaceJointer, _solidJointer, lnr, _linerUID_To_linerElements);

            var generated_ok = le_gen.ConstructLiningElements();
            // Change handlers are attached only after a successful build. Each successful call
            // attaches them again.
            if (generated_ok)
            {
                lnr.PropertyChanged += liner_PropertyChanged;
                lnr_prop.PropertyChanged += liner_PropertyChanged;
            }
        }

        private IReadOnlyList<int> get_face_identifier(IReadOnlyList<int> support_face)
        {
            var cnxPerFace = _m3D.NumCornersPerFace;
            // Only the first NumCornersPerFace IDs identify a face, and sorting makes the key
            // independent of node order. The input must hold at least that many IDs, or GetRange
            // throws.
            var face = new List<int>(support_face.ToList().GetRange(0, cnxPerFace));
            face.Sort();
            return face;
        }

        private void construct_support_accessors()
        {
            if (_linerUID_To_linerElements.Any())
            {
                // The comparer must match faces by their contents, because each key is a fresh
                // list.
                _face_to_liningElement = new Dictionary<IReadOnlyList<int>, List<ILiningElement>>(new LORRAVIA.Mesher3D.IntOrderEqualityComparer());
                _nids_to_liningElement = new Dictionary<int, Dictionary<string, List<ILiningElement>>>();

                foreach (var kv in _linerUID_To_linerElements)
                {
                    var lnr_uid = kv.Key;
                    var lns = kv.Value;
                    foreach (var d in lns)
                    {
                        var face = get_face_identifier(d.nIDs_unjointed);
                        if (d is LinerElement || d is LinerInterfaceElement)
                        {
                            if (_face_to_liningElement.ContainsKey(face))
                            {
                                _face_to_liningElement[face].Add(d);
                            }
                            else
                            {
                                _face_to_liningElement.Add(face, new List<ILiningElement> { d });
                            }

                            //Add elements attached to nodes for quick lookup:

                            //This dictionary is used to assign interface and into new brand element when mesh modification occures like excavation.
                            //This adds the element neihbours:
                            foreach (var d_nid in d.nIDs_unjointed)
                            {
                                if (!_nids_to_liningElement.ContainsKey(d_nid))
                                {
                                    _nids_to_liningElement[d_nid] = new Dictionary<string, List<ILiningElement>>();
                                }
                                if (!_nids_to_liningElement[d_nid].ContainsKey(lnr_uid))
                                {
                                    _nids_to_liningElement[d_nid][lnr_uid] = new List<ILiningElement>();
                                }
                                _nids_to_liningElement[d_nid][lnr_uid].Add(d);
                            }
                        }
                    }
                }


            }
            else // clear everything
            {
                // This branch runs only when no liners exist. Both accessors are created with the
                // generator and only ever replaced by new ones, so they are never null here.
                _face_to_liningElement.Clear();
                _nids_to_liningElement.Clear();
            }
        }

    }
}
