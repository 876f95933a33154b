/*
 * Builds the finite-element parts of pile and PFP supports. constructPFPElements walks each
 * start/end line of a PFP geometry node and discretizes it against the mesh faces of its host
 * piece. It stores PFP elements, interface elements and liner connection elements in one list
 * under the node's UID. update_pile_connectivity later rebuilds only the connection elements in
 * that list, so constructPFPElements must have run for the node first. The remaining helpers read
 * mesh lookups such as geometry-to-element maps and triangle-to-element indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;
using System.ComponentModel;
using LORRAVIA;
using Dallatix.RTree;
using Serilog;

namespace RS3
{
    public partial class SupportElementGenerator : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Rebuilds the element list for one PFP geometry node, and an existing list is emptied
        /// rather than removed. For each PFP index i, it appends that line's PFP elements first,
        /// then their interface elements, then the connection elements. A line whose discretization
        /// fails adds nothing.
        /// </summary>
        private void constructPFPElements(PFPGeometryNode pgn)
        {
            if (PFPUID_To_PFPElements.ContainsKey(pgn.UID))
            {
                _pfpUID_To_pfpElements[pgn.UID].Clear();
            }

            PFPData pfp_data = ((PFPOperationNode)pgn.ParentOperation).AppliedProperty as PFPData;
            BoundaryApplicationDuration duration = ((PFPOperationNode)pgn.ParentOperation).Duration;

            // Cached for efficiency
            var cached_face_tree_data = new Dictionary<ValueTuple<string, int>, Tuple<List<List<int>>, RTree<int>>>();


            // Becomes true only when this call creates the list entry for pgn.UID. An entry that
            // already existed and was emptied above does not set it, so the event handlers are
            // subscribed only on the first build.
            bool hasLinks = false;
            for (int i = 0; i < pgn.StartLocations.Count; i++)
            {
                int pieceID = pgn.PFPIndexToPieceIndex[i];
                var piece = ((PFPOperationNode)pgn.ParentOperation).SubEntityPieces[pieceID];

                Vector3D piece_normal = piece.GetNormal(null, null).Clone() as Vector3D;
                piece_normal.Normalize();

                var key_pair = new ValueTuple<string, int>(piece.ViewIndependentNode.UID, piece.RefID);
                List<List<int>> pieceFaceNodeIDs = new List<List<int>>();
                RTree<int> pieceFaceTree = new RTree<int>();
                // Face node lists and their R-tree are built once per (node UID, RefID) pair
                // within this call. A face that is absent from the mesh leaves both empty for the
                // discretization.
                if (cached_face_tree_data.ContainsKey(key_pair))
                {
                    pieceFaceNodeIDs = cached_face_tree_data[key_pair].Item1;
                    pieceFaceTree = cached_face_tree_data[key_pair].Item2;
                }
                else if (_m3D.FaceID_To_FaceNodeIDs.ContainsKey(key_pair))
                {
                    pieceFaceNodeIDs = _m3D.FaceID_To_FaceNodeIDs[key_pair];
                    pieceFaceTree = GetFaceRTree(pieceFaceNodeIDs);

                    cached_face_tree_data[key_pair] = new Tuple<List<List<int>>, RTree<int>>(pieceFaceNodeIDs, pieceFaceTree);
                }

                Tuple<Point3D, Point3D> location = new Tuple<Point3D, Point3D>(pgn.StartLocations[i], pgn.EndLocations[i]);
                Point3D start = location.Item1.Clone() as Point3D;
                Point3D end = location.Item2.Clone() as Point3D;
                Vector3D pfp_normal = new Vector3D(location.Item1, location.Item2);
                pfp_normal.Normalize();

                List<int> pfp_refNodes = new List<int>();
                List<int> elemIDs = new List<int>();
                List<List<Point3D>> discretePointLocs = new List<List<Point3D>>();
                string logStr;
                // On success, this gives the reference nodes, one element ID per segment and one
                // point list per segment along the line from start to end.
                bool success = discretizeLinearSupport(location, pieceFaceNodeIDs, pieceFaceTree, duration,
                    LinearSupportHeadType.BOUNDARY, out pfp_refNodes, out elemIDs, out discretePointLocs, out logStr);

                if (success)
                {
                    if (_m3D.HasMidSideNodes)
                    {
                        // if quadratic mesh, then add some midside nodes for quadratic beam
                        for (int j = 0; j < discretePointLocs.Count; j++)
                        {
                            List<Point3D> locs = discretePointLocs[j];
                            int numLocs = locs.Count;
                            // The midpoint of the first and last points is appended at the end of
                            // the list. For example, points (0,0,0) and (0,0,2) gain (0,0,1) as a
                            // third entry.
                            Point3D avgLoc = (locs.First() + locs.Last()) / 2.0;

                            discretePointLocs[j].Add(avgLoc);
                        }
                    }

                    IList<PFPConnectionElement> cxnElems = new List<PFPConnectionElement>();
                    List<PFPInterfaceElement> interfaceElems = new List<PFPInterfaceElement>();

                    for (int j = 0; j < discretePointLocs.Count(); j++)
                    {
                        List<Point3D> discrete_linear_elem_locs = discretePointLocs[j];
                        List<int> pID_cxn = new List<int> { elemIDs[discretePointLocs.IndexOf(discrete_linear_elem_locs)] };

                        // Each segment starts from the duration's removal stage. When auto-removal
                        // in excavated zones is on, isExcavatedInDuration supplies the stage
                        // instead.
                        Stage removal_stage = duration.RemovalStage;
                        if (pgn.PFPAppProps.AutoRemoveInExcavated)
                        {
                            isExcavatedInDuration(pID_cxn, duration, out removal_stage);
                        }

                        var pfp = new PFPElement(i, pID_cxn, discrete_linear_elem_locs, duration.InstallationStage,
                            removal_stage);

                        if (_pfpUID_To_pfpElements.ContainsKey(pgn.UID))
                        {
                            _pfpUID_To_pfpElements[pgn.UID].Add(pfp);
                        }
                        else
                        {
                            hasLinks = true;
                            _pfpUID_To_pfpElements.Add(pgn.UID, new List<IPFPElement> { pfp });
                        }

                        // Link PFP to node
                        var pfp_interface = new PFPInterfaceElement(pfp,
                            PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL, -1.0,
                            PFPInterfaceElement.PFPSpringLocation.BEGIN);
                        interfaceElems.Add(pfp_interface);

                        // add endspring when pile
                        if (j == discretePointLocs.Count - 1 && pfp_data.IsPile)
                        {
                            double endSpringStiffness = 0.0;

                            var pfp_interface2 = new PFPInterfaceElement(pfp,
                                PFPInterfaceElement.PFPInterfaceType.SPRING, endSpringStiffness,
                                PFPInterfaceElement.PFPSpringLocation.END);
                            interfaceElems.Add(pfp_interface2);
                        }

                        // Add connection to liner at top of PFP only
                        if (j == 0 && pfp_data.Connection != ConnectionType.FREE)
                        {
                            string linerUID = NoLinerUID;

                            // Stay within installation stage of PFP element
                            var durationWithRemovalStage =
                                new BoundaryApplicationDuration(duration.InstallationStage, removal_stage);

                            List<ILiningElement> adjLining; 
                            List<Tuple<LinerInterfaceElement, BoundaryApplicationDuration>> adjJDs;
                            // The liner search uses the line's direction and the reference nodes
                            // of the whole discretization. It is limited to the window from the
                            // PFP's installation stage to its removal stage.
                            if (doesLinerExist(pfp_refNodes, durationWithRemovalStage, pfp_normal,
                                pfp_data.LiningConnection, out adjLining, out adjJDs))
                            {
                                foreach (ILiningElement liner in adjLining)
                                {
                                    linerUID = liner.uID;
                                    // pick lowest remove stage because stage of jd < stage of liner
                                    removal_stage =
                                        _staged_project.lessThan(liner.remove_stage, removal_stage)
                                            ? liner.remove_stage
                                            : removal_stage;

                                    // removal_stage carries over from one liner to the next, so
                                    // each connection uses the lowest stage seen so far. With a
                                    // PFP removal stage of 5 and liners removed at 3 and then 4,
                                    // both connections get 3.
                                    cxnElems.Add(new PFPConnectionElement(pfp, linerUID, pfp_refNodes, liner.install_stage, removal_stage));
                                }
                            }
                        }
                    }

                    if (interfaceElems.Any())
                    {
                        // Interface and connection elements join the list only after every PFP
                        // element of this line has been added.
                        interfaceElems.ForEach(p_interface => { _pfpUID_To_pfpElements[pgn.UID].Add(p_interface); } );
                    }
                    if (cxnElems.Any())
                    {
                        _pfpUID_To_pfpElements[pgn.UID].AddRange(cxnElems);
                    }
                }
            }

            if (hasLinks)
            {
                // only subscribe once to propogate changes to nested pp in PFP
                pgn.PropertyChanged += new PropertyChangedEventHandler(pfp_PropertyChanged);
                pfp_data.PropertyChanged += new PropertyChangedEventHandler(pfp_PropertyChanged);
            }
        }

        /// <summary>
        /// Refreshes liner connections for a node that constructPFPElements has built, and does
        /// nothing if the node has no list or its connection is FREE. Elements are grouped by pID,
        /// and in each group that holds a connection element all connection elements are replaced
        /// by fresh ones. The groups are then flattened back, so the list ends up ordered by pID
        /// group in first-seen order. A group whose liners are no longer found loses its
        /// connections, and a group that had none gets none.
        /// </summary>
        private void update_pile_connectivity(PFPGeometryNode pgn)
        {
            if (!_pfpUID_To_pfpElements.ContainsKey(pgn.UID))
            {
                return;
            }

            PFPData pfp_data = ((PFPOperationNode) pgn.ParentOperation).AppliedProperty as PFPData;
            BoundaryApplicationDuration duration = ((PFPOperationNode)pgn.ParentOperation).Duration;
            if (pfp_data.Connection != ConnectionType.FREE)
            {
                // Set up groupings
                var list_of_grouped_pfpIDs = _pfpUID_To_pfpElements[pgn.UID]
                    .GroupBy(p => p.pID)
                    .Select(q => q.ToList())
                    .ToList();

                foreach (List<IPFPElement> group in list_of_grouped_pfpIDs)
                {
                    if (group.Any(p => p is PFPConnectionElement))
                    {
                        var pile_conn_elem = group.First(p => p is PFPConnectionElement) as PFPConnectionElement;
                        
                        // The direction comes from the start and end locations at the connection
                        // element's pID, and the liner search reuses the face nodes stored on that
                        // element.
                        var normals_vec = new Vector3D(pgn.StartLocations[pile_conn_elem.pID], pgn.EndLocations[pile_conn_elem.pID]);
                        normals_vec.Normalize();

                        Stage removal_stage = duration.RemovalStage;
                        if (pgn.PFPAppProps.AutoRemoveInExcavated)
                        {
                            isExcavatedInDuration(pile_conn_elem.e_cxn, duration, out removal_stage);
                        }

                        var cxnElems = new List<PFPConnectionElement>();

                        string linerUID = NoLinerUID;

                        // Stay within installation stage of PFP element
                        var durationWithRemovalStage =
                            new BoundaryApplicationDuration(duration.InstallationStage, removal_stage);

                        List<ILiningElement> adjLining; 
                        List<Tuple<LinerInterfaceElement, BoundaryApplicationDuration>> adjJDs;
                        if (doesLinerExist(pile_conn_elem.face_cnx, durationWithRemovalStage, normals_vec,
                            pfp_data.LiningConnection, out adjLining, out adjJDs))
                        {
                            foreach (ILiningElement liner in adjLining)
                            {
                                linerUID = liner.uID;
                                // pick lowest remove stage because stage of jd < stage of liner
                                removal_stage =
                                    _staged_project.lessThan(liner.remove_stage, removal_stage)
                                        ? liner.remove_stage
                                        : removal_stage;

                                cxnElems.Add(new PFPConnectionElement(pile_conn_elem.pfp_element, linerUID, pile_conn_elem.face_cnx, liner.install_stage, removal_stage));
                            }
                        }

                        group.RemoveAll(p => p is PFPConnectionElement);
                        group.AddRange(cxnElems);
                    }
                }

                _pfpUID_To_pfpElements[pgn.UID] = list_of_grouped_pfpIDs.SelectMany(x => x).ToList();
            }
        }

        private bool HasGeometryElements(string id)
        {
            return _m3D.GeometryUID_To_ElementIDs.ContainsKey(id);
        }

        private IEnumerable<int> GetGeometryElementIDs(string id)
        {
            return _m3D.GeometryUID_To_ElementIDs[id];
        }

        /// <summary>
        /// Maps a hit triangle to its element by floored division. For example, triangle 25 with 12
        /// triangles per element gives element 2.
        /// </summary>
        private int GetElementIndexFromHit(devDept.Eyeshot.Entities.HitTriangle hitTriangle)
        {
            return Convert.ToInt32(Math.Floor(Convert.ToDouble(hitTriangle.TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement)));
        }

        /// <summary>
        /// Uses the same computation as GetElementIndexFromHit.
        /// </summary>
        private int GetElementIndexFromTriangle(devDept.Eyeshot.Entities.HitTriangle hitTriangle)
        {
            return Convert.ToInt32(Math.Floor(Convert.ToDouble(hitTriangle.TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement)));
        }

        /// <summary>
        /// NONE takes the next implicit value, 2.
        /// </summary>
        private enum LinearSupportHeadType
        {
            BOUNDARY = 0, INTERNAL = 1, NONE
        }
    }
}
