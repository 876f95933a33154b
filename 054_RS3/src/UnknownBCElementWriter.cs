/*
 * Writes staged boundary elements for nodal and seepage groundwater conditions into the compute
 * file. Subclasses choose which conditions apply, map each one to mesh faces or edges, and find
 * the solid elements those touch. Each new element hangs on one solid element and records initial
 * and updated node ids. activeElements carries these across stages: WriteNewElements adds them at
 * the installation stage, UpdateElements rewrites node ids when the solid element they depend on
 * changed, and RemoveElements switches them to the removal material at their removal stage. The
 * caller's element counter moves forward only for elements actually written.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RS3
{
    internal abstract class UnknownBCElementWriter : ElementWriterBase
    {
        #region Properties
        /// <summary>
        /// The groundwater boundary condition leaves of the model graph, ordered by entity level.
        /// </summary>
        protected readonly GWBCGeometryNode[] gWBCs;
        /// <summary>
        /// Gives the solid elements that touch one mapped geometry, filtered by the boundary side;
        /// returns false to skip that geometry.
        /// </summary>
        protected abstract bool getConnectedSolidElementIDs(List<int> geom, ComputeFileWriter.BoundaryOnSide bos, out IReadOnlyList<int> eids);
        /// <summary>
        /// The boundary conditions this writer makes elements for.
        /// </summary>
        protected abstract bool getGWBCGeometryNodes(out IEnumerable<GWBCGeometryNode> gns);
        /// <summary>
        /// The mesh node ids of the faces or edges a boundary condition lies on, one list each.
        /// </summary>
        protected abstract bool getMappedGeometriesFromMesh(GWBCGeometryNode gn, out List<List<int>> geoms);
        #endregion //Properties

        #region IWriter
        public bool WriteNewElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated_ses, StagedJointTracker sjt, ref int element_id)
        {//input new es added to current stage. if they depend on joint node from elements in previous stages they know where to get it from usually.
            // Any missing prerequisite makes the whole stage fail and nothing is written.
            if (fw == null || Proj == null || FEMesh == null || propID2UsedID == null || uID2GN == null ||
                !getGWBCGeometryNodes(out var gns))
                return false;
            var entries = new List<string>();
            foreach (var gn in gns)
            {
                if (!(gn.ParentOperation is PropertyApplicatorNode pan))
                    continue;
                var bc = pan.AppliedProperty as GWBCData;
                if (bc == null)
                    continue;
                // The condition's property index must map to a used property id, otherwise the
                // condition is skipped.
                var i = indexOfUsedProperty(bc);
                if (!propID2UsedID.TryGetValue(i, out var pid))
                    continue;
                if (!bc.is_nodal && !bc.is_seepage)
                    continue;
                var d = pan.Duration;
                // The installation stage must be set. RemoveElements matches on the removal
                // stage, so one that is never set leaves the element active for good.
                if (d == null || d.InstallationStage == null || !d.InstallationStage.Equals(s))
                    continue;
                var uids = gn.ParentOperation.Parents.Select(p => p.UID);
                // The boundary side is built from the UIDs of the geometry the condition was
                // applied to, together with the joint tracker.
                var bos = new ComputeFileWriter.BoundaryOnSide(FEMesh, uids, sjt);
                if (!getMappedGeometriesFromMesh(gn, out var geos))
                    continue;

                var edges = new HashSet<(int, int, int)>(); // triangle edge node ids & e
                foreach (var geo in geos)
                {
                    if (!getConnectedSolidElementIDs(geo, bos, out var eids))
                        continue;
                    var neids = eids; // connected by face by default
                    // On an edge, several solid elements can share it, so one element not yet
                    // paired with this edge is picked.
                    if (gn.AppliedOn == EntityLevel.EDGE && !getElementConnectedByEdge(geo, edges, eids, out neids))
                        continue;
                    if (gn.AppliedOn == EntityLevel.EDGE)
                        edges.Add((geo[0], geo[1], neids.First())); // to avoid adding duplicate elements
                    var e = new StagedElement(element_id, d.InstallationStage, d.RemovalStage);
                    e.UpdateDependency(neids.First());
                    // The new element's id is the running counter, so an id already active means
                    // it was written before and is skipped.
                    if (activeElements.ContainsKey(e.ID))
                        continue;
                    ElementBase ue = null;
                    updated_ses?.TryGetValue(e.DependentElementID, out ue);
                    foreach (var nid in geo)
                    {
                        var u_nid = -1;
                        var ues = ue != null && ue.GetUpdatedByNodeID(nid, out u_nid);
                        // Each node starts out mapped to the id the dependent solid element uses
                        // after its last update, or to itself if that element was not updated.
                        e.SetInitialByNodeID(nid, ues ? u_nid : nid);
                        e.SetUpdatedByNodeID(nid, ues ? u_nid : nid);
                    }
                    // Where the joint tracker knows an active joint node for this node and solid
                    // element, that node replaces the plain mesh node in the written entry.
                    var nids = geo.Select(nid => sjt != null && sjt.GetActiveSolidJointNode((nid, e.DependentElementID), out var sid) ? sid : nid).ToList();
                    var entry = writeAddElement(nids, e, pid);
                    if (string.IsNullOrEmpty(entry))
                        continue;
                    entries.Add(entry);
                    activeElements.Add(e.ID, e);
                    // The counter advances only after a written entry, so skipped geometries use
                    // no ids.
                    ++element_id;
                }
            }
            if (entries.Any())
            {
                fw.WriteLine("add elements:");
                foreach (var entry in entries)
                    fw.WriteLine(entry);
                fw.WriteLine(); // empty line
            }
            return true;
        }
        public bool UpdateElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated_ses)
        {
            if (fw == null || s == null || activeElements == null)
                return false;
            if (updated_ses == null || !updated_ses.Any() || !activeElements.Any())
                return true;
            var entries = new List<string>();
            foreach (var e in activeElements.Values)
            {
                // Only elements whose solid element was updated this stage are checked.
                if (!updated_ses.TryGetValue(e.DependentElementID, out var ue))
                    continue;

                var uns = ue.GetInitialAndUpdated();
                // An empty update list for any dependent element ends the method with false before
                // anything is written.
                if (uns == null || !uns.Any())
                    return false;

                var nids = new List<int>();
                foreach (var un in uns)
                {
                    var n = un.Item1;
                    var oid = un.Item2;
                    var upd = un.Item3;
                    int rid = default, rupd = default;
                    if (!e.GetInitialByNodeID(n, out rid) || !e.GetUpdatedByNodeID(n, out rupd))
                        continue;
                    // Nodes whose ids did not change are left out, so an element with no changed
                    // nodes writes no entry.
                    if (oid == rid && upd == rupd)
                        continue;
                    nids.AddRange(new[] { oid, upd });
                    // Stored ids are replaced so the next stage compares against the values just
                    // written.
                    e.SetInitialByNodeID(un.Item1, oid);
                    e.SetUpdatedByNodeID(un.Item1, upd);
                }
                if (nids.Any())
                    entries.Add(e.ID.ChangeElement(nids, IdxBase));
            }
            if (entries.Any())
            {
                fw.WriteLine(ComputeFileWriter.Sections.CHANGE_ELEMENT_NODES.StringOf());
                foreach (var entry in entries)
                    fw.Write(entry);
                fw.WriteLine(); // empty line
            }
            return true;
        }
        public bool RemoveElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated_ses)
        {
            if (fw == null || s == null || activeElements == null)
                return false;
            // The -1 property gives the material text used to switch elements off; without it
            // nothing is removed.
            if (!describeMaterialProperty(-1, out var m)) // remove property
                return false;
            var es = activeElements.Values.Where(element => element.RemovalStage == s).ToArray();
            if (!es.Any())
                return true;
            // Removed elements leave activeElements here, so later stages no longer update them.
            foreach (var e in es)
                _ = activeElements.Remove(e.ID);
            fw.WriteLine("change element material:");
            var entry = "e: ";
            // Ids are written with the index base, e.g. ids 4 and 7 with base 1 give "e: 5,8"
            // followed by the material.
            for (int i = 0; i < es.Length; ++i)
            {
                entry += (es[i].ID + IdxBase).ToString();
                entry += i < es.Length - 1 ? "," : "";
            }
            entry += " " + m;
            fw.WriteLine(entry);
            fw.WriteLine();// empty line
            return true;
        }
        #endregion // IWriter
        protected string writeAddElement(IList<int> nids, StagedElement element, int property_id)
        {
            // An empty string tells the caller to skip this element without using an id.
            if (!describeElementType(nids, out var t) ||
                !describeMaterialProperty(property_id, out var p) ||
                element == null)
                return "";
            var entry = $"{element.ID + IdxBase} {t}";
            var e = "nodes: [";
            int _nid = default;
            for (int i = 0; i < nids.Count; ++i)
            {
                // Each node is written by its updated id where the element has one, shifted by the
                // index base, e.g. nodes 3 and 4 with base 1 give [4,5].
                var nid = element.GetUpdatedByNodeID(nids[i], out _nid) ? _nid : nids[i];
                e += (nid + IdxBase).ToString() + (i < nids.Count - 1 ? "," : "");
            }
            e += "] ";
            entry += e;
            entry += p;
            return entry;
        }

        protected bool getGroundWaterBoundaryConditionGeometryNodeByType(GWBCType type, out IEnumerable<GWBCGeometryNode> gns)
        {
            var a = gWBCs?.Where(bc => (bc?.ParentOperation as PropertyApplicatorNode)?.AppliedProperty is GWBCData d && d.type == type);
            gns = a;
            // Returns false only when there are no boundary-condition nodes at all; an empty
            // filtered set still returns true.
            return a != null;
        }

        /// <summary>find which geometries are connected by edge and which and can be excluded from building new element using new geometry</summary>
        /// <param name="edge">geometry that is building an element which adjacent to it by edge is asked</param>
        /// <param name="usedCnx">exluded elements and node combinations for new elements</param>
        /// <param name="eIDs">found elements ids</param>
        protected bool getElementConnectedByEdge(IReadOnlyList<int> edge, HashSet<(int, int, int)> usedCnx, IReadOnlyList<int> es, out IReadOnlyList<int> eIDs)
        {
            eIDs = es;
            // With fewer than two candidates the list is returned as given, including an empty
            // one.
            if (eIDs.Count() < 2)
                return true;
            foreach (var eID in eIDs)
            {
                var cnx = (edge[0], edge[1], eID);
                if (usedCnx.Contains(cnx))
                    continue;
                // Keeps the first candidate not yet paired with this edge; when every candidate is
                // already used, the full candidate list is returned unchanged.
                eIDs = new List<int>() { eID };
                break;
            }
            return eIDs.Any();
        }
        #region Constructor
        /// <summary>
        /// Leaves of the model graph are ordered by AppliedOn; the array is null when the project
        /// has no model graph.
        /// </summary>
        protected UnknownBCElementWriter(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id) : base(proj, idx_base, prop_id_to_used_id) => gWBCs = proj.RS3ModelGraph?.getLeaves(false)?.OfType<GWBCGeometryNode>()?.OrderBy(gn => gn.AppliedOn)?.ToArray();
        #endregion
    }
}
