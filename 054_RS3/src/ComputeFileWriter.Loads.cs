/*
 * Writes the load part of one stage to the compute file writer fw. Each LoadGeometryNode leaf of
 * the model graph whose load duration covers the stage is turned into text lines. Face loads
 * become element tractions, placed on a soil element or a liner chosen from mesh faces, lining
 * layers and joint remapping. Edge loads become line tractions and vertex loads become nodal
 * forces. All lines are gathered in two lists during the loop and written afterwards, followed by
 * any tractions stored in stage_to_rm_load for the stage. The face path also passes a load line
 * for a later stage s_next to setLoadOnElementRemoval, and the eID field is saved on entry and put
 * back on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using Tooler;
using Dallatix.RTree;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Called with one stage s; sjt may be null, and then face node IDs are written without
        /// joint remapping. Lines are built per load node and flushed to fw only at the end, in
        /// three blocks: tractions, forces, then stored removal tractions for s.
        /// </summary>
        private void write_loads(Stage s, StagedJointTracker sjt)
        {
            RS3Project proj = project;
            // Saved so the field can be put back at the end and holds the same value after this
            // method as before it; the face branch below works with its own local eID.
            int old_eID = eID;
            // Only leaves of the model graph are searched, and OfType drops every leaf that is not
            // a LoadGeometryNode.
            List<LoadGeometryNode> lgs = proj.RS3ModelGraph.getLeaves().OfType<LoadGeometryNode>().ToList();

            // ss gathers traction lines from both face and edge loads.
            List<string> ss = new List<string>();
            // facess gathers the nodal force lines from vertex loads, written under the forces:
            // heading.
            List<string> facess = new List<string>();
            foreach (LoadGeometryNode lgn in lgs)
            {

                // The load conditions come from the property applied by the node's parent
                // operation, read as a PropertyApplicatorNode; the same parent also supplies the
                // stage duration read next.
                RS3LoadConditions lc = (lgn.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;

                // Copy of the interpolated non-uniform load map keyed with a 0.0001 point
                // tolerance, passed to getLoadOnFaceAsString for face loads; two source points
                // within that tolerance of each other make this constructor throw, because the
                // copy rejects duplicate keys.
                Dictionary<Point3D, double> load_pts_to_ms = new Dictionary<Point3D, double>(lc.NonUniformLoad.interpolated, new PointEqualityComparer(0.0001));
                BoundaryApplicationDuration duration = (lgn.ParentOperation as PropertyApplicatorNode).Duration;
                // Loads are skipped for stages that proj.lessThan places before the installation
                // stage or after the removal stage. Example: installed at stage 2 and removed at
                // stage 5, stages 1 and 6 are skipped while stage 3 is processed.
                if (proj.lessThan(s, duration.InstallationStage) || proj.lessThan(duration.RemovalStage, s))
                {
                    continue;
                }

                // Stays at the origin unless the load is an elevation load; it is passed to
                // getLoadOnFaceAsString for every face.
                Point3D direction_to_max = new Point3D(0, 0, 0);
                Vector3D gravity_dir = project.AnalysisSetting.GravityDirection.Clone() as Vector3D;
                // Negated so it points opposite to the analysis gravity direction; this vector is
                // used to find the elevation point and is passed on to face load evaluation.
                gravity_dir.Negate();

                // Filled only for non-uniform and elevation loads; keyed by Point3D's own equality
                // with no tolerance, so the edge and vertex branches find a load point only at an
                // exactly equal node position.
                Dictionary<Point3D, LoadPoint> loadpts_dict = new Dictionary<Point3D, LoadPoint>();
                // Same points mapped to their magnitudes, used only to build the face
                // interpolator.
                Dictionary<Point3D, double> loadpts_interpolator = new Dictionary<Point3D, double>();
                // Left as a default BCInterpolator unless the load is a NonUniformLoad applied on
                // faces.
                BCInterpolator bcinterp = new BCInterpolator();
                if (lc.Load is NonUniformLoad)
                {
                    // For any load type other than NON_UNIFORM or ELEVATION this list stays empty,
                    // and so do both maps.
                    List<LoadPoint> load_points = new List<LoadPoint>();
                    if (lc.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM)
                    {
                        load_points = (lc.Load as NonUniformLoad).Points.ToList();
                    }
                    else if (lc.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                    {
                        var el = lc.Load as ElevationLoad;
                        // For elevation loads direction_to_max is taken from the load points and
                        // the upward vector, before the points are copied.
                        direction_to_max = LoadGeometryNode.getMaximumElevationPtOnLoadPoints(gravity_dir, el.Points);
                        load_points = el.Points.ToList();
                    }

                    foreach (LORRAVIA.LoadPoint lp in load_points)
                    {
                        // Dictionary.Add throws when two load points have equal positions, so each
                        // load point position must be distinct.
                        loadpts_dict.Add(lp.Point, lp);
                        loadpts_interpolator.Add(lp.Point, lp.Magnitude);
                    }

                    // The interpolator is built only for face-level loads; edges and vertices use
                    // loadpts_dict directly.
                    if (lgn.AppliedOn == EntityLevel.FACE)
                    {
                        bcinterp = new BCInterpolator(loadpts_interpolator);
                    }
                }

                EntityLevel entityLevel = lgn.AppliedOn;
                switch (entityLevel)
                {
                    // A continue inside this switch moves on to the next load geometry node, not
                    // just out of the switch.
                    case EntityLevel.FACE:
                        {
                            List<List<List<int>>> face_nids;
                            List<Vector3D> face_normals;
                            // No faces found, or an empty face list, moves on to the next load
                            // node without writing anything.
                            if (!femsh.GetFacesAndNormalsOn(lgn, out face_nids, out face_normals))
                                continue;
                            if (!face_nids.Any())
                                continue;

                            // face_nids[il] and face_normals[il] describe the same face group, so
                            // the two lists must line up by index.
                            for (int il = 0; il < face_nids.Count; il++)
                            {

                                // One load direction per face group, worked out from the load
                                // conditions and the group normal.
                                Vector3D load_dir = LoadGeometryNode.getLoadDirection(lc, face_normals[il],true/*getNormalDirection:*/);

                                // Each nids is the node ID list of one mesh face; the continue
                                // statements below skip only that face.
                                foreach (List<int> nids in face_nids[il])
                                {

                                    var eID = -1;
                                    // Mesh elements sharing this face: one for a face on the mesh
                                    // border, more for an inner face.
                                    List<int> els = femsh.FaceNodeIDs_To_AdjElementIDs[nids];

                                    // A face is written only when this boundary sub-entity lookup
                                    // succeeds; otherwise nothing is emitted for it.
                                    if (project.GeomGraph.GetSubentitiesOnBoundary(lgn, out var id_to_cads))
                                    {
                                        var str_uids = id_to_cads?.Select(p => p.Key);


                                        // A projected load uses the UIDs of its parent operation's
                                        // parents instead of the sub-entity keys to decide which
                                        // side of the boundary is loaded.
                                        if (lgn.IsProjectedLoad())
                                        {
                                            var parent_cad = (lgn.ParentOperation.Parents);
                                            str_uids = parent_cad.Select(p => p.UID);
                                        }
                                        BoundaryOnSide side = new BoundaryOnSide(femsh, str_uids ,sjt: sjt);
                                        // If all (i.e. either 4 or 3) of the face node IDs exist in a single element, but that element is not on a boundary that has a load property, do not apply loads (but such elements do exist if liners/interfaces exist).
                                        if (side.GetElementOnSide(els).Any())
                                        {
                                            // dt, the first element found on the loaded side, is
                                            // the one whose material at stage s is checked next.
                                            var dt = side.GetElementOnSide(els).First();
                                            string geom3d = femsh.ElementID_To_GeometryUID[dt];
                                            var initial_3d = project.GeomGraph.getNodeFromID(geom3d) as GeometryNode;
                                            var ieprop = initial_3d.AppliedProperties[s] as MaterialProperty;
                                            // True when the element's geometry has no material
                                            // property at s or has an ExcavationMaterial, so the
                                            // element counts as excavated in this stage.
                                            var is_excavation_here = ieprop == null || ieprop is LORRAVIA.ExcavationMaterial;

                                            // Reports whether an element of els is not excavated
                                            // at s and writes an element ID into the local eID,
                                            // which is later printed on the traction line.
                                            bool is_not_excavated = getNonExcavatedElementID(els, s, out eID,sjt:sjt,bc:lgn);
                                            

                                            // Also fills three lists of lining elements on the
                                            // face; only the void and excavation lists are used
                                            // below.
                                            bool is_lining_present = (femsh.SupportElements.
                                                GetLoadApplicableLiningElements(nids, s,duration.InstallationStage,out List<ILiningElement> lelems_void, out  List<ILiningElement> lelems_excav, out List<ILiningElement> lelems_struct));

                                            // With neither soil present nor lining present, this
                                            // face gets no load.
                                            if (!is_not_excavated && !is_lining_present)
                                            {
                                                continue;
                                            }
                                            else
                                            {

                                                List<ILiningElement> lelems = lelems_void.Concat(lelems_excav).ToList();
                                                // Sorting by ascending layer makes First the lowest
                                                // layer and Last the highest, which the liner
                                                // choices below depend on.
                                                lelems.Sort((x, y) => x.layer.CompareTo(y.layer));
                                                // Liner interface elements attached to a void, or
                                                // whose remove stage is not after their install
                                                // stage, are dropped from the candidates.
                                                lelems.RemoveAll(l => l is LinerInterfaceElement lie && (lie.isAttachedToVoid || project.lessThanOrEqual(lie.remove_stage, lie.install_stage)));

                                                var has_liner = lelems.Any(le => le is LinerElement);

                                                var act_nidss = new List<int>();
                                                LinerElement linerelem = null;


                                                // Soil still present and no lining left between it
                                                // and the face: the load goes on the soil element
                                                // itself.
                                                if (is_not_excavated && !lelems.Any()) //no void between the noninstalled soil element and the structural element
                                                {

                                                    // Each face node is replaced by the active solid
                                                    // joint node for (node, eID) when the tracker has
                                                    // one; otherwise, or when sjt is null, the node
                                                    // stays as it is.
                                                    act_nidss = nids.Select(nid => sjt != null && sjt.GetActiveSolidJointNode((nid, eID), out int actid) ? actid : nid).ToList();

                                                }
                                                else if (!is_not_excavated && has_liner)
                                                {

                                                    // Element excavated but a liner is present: the load
                                                    // moves onto a liner. A null or invalid liner normal
                                                    // skips this face.
                                                    var faceNormal = lelems.First(le => le is LinerElement)?.normal.Clone() as Vector3D;
                                                    if (faceNormal == null || !faceNormal.IsValid())
                                                        continue;

                                                    // A positive dot product of liner normal and load
                                                    // direction picks the lowest-layer liner, otherwise
                                                    // the highest. Example: normal (0,0,1) and load
                                                    // direction (0,0,-1) give -1, so the last liner is
                                                    // used.
                                                    var lelem = Vector3D.Dot(faceNormal, load_dir) > 0 ? lelems.First(le => le is LinerElement) : lelems.Last(le => le is LinerElement);
                                                    eID = lelem.eID;

                                                    // The liner's own node list is used directly,
                                                    // without joint remapping.
                                                    act_nidss = lelem.nIDs;

                                                    linerelem = lelem as LinerElement;
                                                }
                                                else if (!has_liner)
                                                {
                                                    // Reached when no liner remains, either with soil
                                                    // present and only interface elements left or with
                                                    // the element excavated and no liner; such faces are
                                                    // not written.
                                                    continue;
                                                }
                                                else
                                                {
                                                    // Remaining case, soil present together with a
                                                    // liner. de_facto_load holds isIntoElement for the
                                                    // face, dt and the first liner's normal, and decides
                                                    // which end of the layer order is loaded.
                                                    bool de_facto_load = isIntoElement(nids, dt, normal: lelems.First(le => le is LinerElement)?.normal.Clone() as Vector3D);
                                                    ILiningElement l1 = lelems.First(), l2 = lelems.Last();
                                                    var geom3d_lining = femsh.ElementID_To_GeometryUID[l1.eID_applied_on];
                                                    var initial = project.GeomGraph.getNodeFromID(geom3d_lining) as GeometryNode;
                                                    var ieprop_lining = initial.AppliedProperties[s] as MaterialProperty;
                                                    // The same excavation test as for dt, applied to the
                                                    // element the lowest-layer lining is attached to.
                                                    var is_excavation_here_lin = ieprop_lining == null || ieprop_lining is LORRAVIA.ExcavationMaterial;
                                                    // Default node list of joint-remapped face nodes on
                                                    // the soil element, kept when none of the cases
                                                    // below picks a liner.
                                                    act_nidss = nids.Select(nid => sjt != null && sjt.GetActiveSolidJointNode((nid, eID), out int actid) ? actid : nid).ToList();

                                                    // Face with a single adjacent element: de_facto_load
                                                    // true makes the lowest layer l1, otherwise the
                                                    // highest; the chosen liner is l1 if it is a liner,
                                                    // else l2, else none.
                                                    if (els.Count == 1)
                                                    {
                                                        l1 = de_facto_load ? lelems.First() : lelems.Last();
                                                        l2 = de_facto_load ? lelems.Last() : lelems.First();
                                                        linerelem = l1 is LinerElement ? l1 as LinerElement : l2 is LinerElement ? l2 as LinerElement : null;
                                                    }
                                                    else if (is_excavation_here && is_excavation_here_lin)
                                                    {
                                                        // Both the soil element and the lining's host
                                                        // element are excavated: the load moves to l1 if it
                                                        // is a liner, otherwise to l2 if that one is.
                                                        if (l1 is LinerElement)
                                                        {
                                                            eID = l1.eID;
                                                            act_nidss = l1.nIDs;
                                                            linerelem = l1 as LinerElement;
                                                        }
                                                        else if (l2 is LinerElement)
                                                        {
                                                            eID = l2.eID;
                                                            act_nidss = l2.nIDs;
                                                            linerelem = l2 as LinerElement;
                                                        }
                                                    }
                                                    else if (is_excavation_here ^ is_excavation_here_lin && !(dt == l1.eID_applied_on) && is_excavation_here)
                                                    {
                                                        l1 = de_facto_load ? lelems.Last() : lelems.First();
                                                        l2 = de_facto_load ? lelems.First() : lelems.Last();
                                                        linerelem = l1 is LinerElement ? l1 as LinerElement : l2 is LinerElement ? l2 as LinerElement : null;
                                                    }
                                                    // Whenever a liner was chosen, eID and the node list
                                                    // switch to it, with nodes from getUpdatedNIDs at
                                                    // stage s rather than the raw liner nodes.
                                                    if (linerelem != null)
                                                    {
                                                        eID = linerelem.eID;
                                                        act_nidss = getUpdatedNIDs(linerelem, s).ToList();
                                                    }

                                                }
                                                // An empty node list leaves nothing to write for
                                                // this face.
                                                if (!act_nidss.Any())
                                                {
                                                    continue;
                                                }
                                                // IDs are written 1-based. Example: eID 41 with
                                                // nodes 7, 8 and 9 gives "e: 42 numnodes: 3 n: 8 9
                                                // 10".
                                                string line = "e: " + (eID + 1) + " numnodes: " + act_nidss.Count + " n:";

                                                for (int k = 0; k < act_nidss.Count; k++)
                                                {
                                                    line += " " + (act_nidss[k] + 1);
                                                }

                                                // Keeps the element and node prefix without the
                                                // stress values of s, so that another stage's values
                                                // can be appended to it for the removal line.
                                                string forces_line = string.Copy(line);

                                                // The last argument is always true here, because
                                                // faces with neither soil nor lining were skipped
                                                // earlier; has_val_at_s tells whether the load has a
                                                // value at s.
                                                bool has_val_at_s = getLoadOnFaceAsString(s, nids, duration, lgn, lc, load_dir, load_pts_to_ms, bcinterp, gravity_dir, direction_to_max, is_not_excavated || is_lining_present, out string load_stress);
                                                line += load_stress;

                                                // At the removal stage a face is left out when
                                                // rm_load_to_nids holds, for this load node, a
                                                // recorded node list whose entries all appear in
                                                // nids; Intersect counts distinct IDs. Example:
                                                // recorded {3,4,5} against nids {5,4,3} matches, so
                                                // no traction line is added.
                                                if (!(s == duration.RemovalStage && rm_load_to_nids.TryGetValue(lgn.UID,out var lnids) && lnids.Any(lnidx => lnidx.Intersect(nids).Count() == lnidx.Count)))
                                                {
                                                    
                                                    if (has_val_at_s)
                                                    {
                                                        // tractions
                                                        ss.Add(line);
                                                    }

                                                    // A removal-time line is prepared only at the
                                                    // installation stage and only when the load has a
                                                    // value there.
                                                    if (s == duration.InstallationStage && has_val_at_s)
                                                    {

                                                        // s_next is the liner's remove stage when the load
                                                        // sits on a liner, otherwise the result of
                                                        // getNextExcavatedStage for element eID after s,
                                                        // with Stage.AFTER_LAST passed in.
                                                        var s_next = linerelem != null ? linerelem.remove_stage : getNextExcavatedStage(eID, s, Stage.AFTER_LAST);
                                                        // No removal line is set when s_next lies after the
                                                        // load's own removal stage, as ordered by
                                                        // project.lessThanOrEqual.
                                                        if (project.lessThanOrEqual(s_next, duration.RemovalStage))
                                                        {
                                                            var newduration =
                                                                new BoundaryApplicationDuration(duration.InstallationStage,
                                                                    s_next);
                                                            // Evaluates the load at s_next with a duration
                                                            // ending at s_next, and appends the result to the
                                                            // copied prefix.
                                                            getLoadOnFaceAsString(s_next, nids, newduration, lgn, lc, load_dir, load_pts_to_ms, bcinterp, gravity_dir, direction_to_max, is_not_excavated || is_lining_present, out string load_stress_new);
                                                            forces_line += load_stress_new;

                                                            // Records the complete line under this load node's
                                                            // UID together with its node list and s_next.
                                                            setLoadOnElementRemoval(lgn.UID, act_nidss, s_next, forces_line);
                                                        }

                                                    }

                                                }

                                            }

                                        }
                                    }

                                }
                            }

                            break;
                        }

                    // Edge loads become "line" traction entries with per-node or uniform
                    // components.
                    case EntityLevel.EDGE:
                        {
                            List<List<List<int>>> entity_edgenidss = null;
                            List<Vector3D> normals = null;
                            // With no edges found, continue moves on to the next load node.
                            if (!femsh.GetEdgesAndNormalsOn(lgn, out entity_edgenidss, out normals))
                                continue;
                            for (int il = 0; il < entity_edgenidss.Count; il++)
                            {
                                Vector3D load_dir = LoadGeometryNode.getLoadDirection(lc, normals[il], true/*getNormalDirection:*/);
                                // Maps each distinct node in this edge group to its mesh position;
                                // a node shared by two edges is added once.
                                Dictionary<int, Point3D> nid_to_load_pt = new Dictionary<int, Point3D>();
                                for (int k = 0; k < entity_edgenidss[il].Count; k++)
                                {
                                    foreach (var nid in entity_edgenidss[il][k])
                                    {
                                        if (!nid_to_load_pt.ContainsKey(nid))
                                        {
                                            Point3D pt = femsh.Nodes[nid];
                                            nid_to_load_pt.Add(nid, pt);
                                        }
                                    }
                                }

                                var load_pts = new HashSet<LoadPoint>();
                                // Only load points whose position equals a node position exactly
                                // are collected; with none, the non-uniform and elevation cases
                                // below write nothing for this group.
                                if (lc.Load is NonUniformLoad)
                                {
                                    foreach (var d in nid_to_load_pt)
                                    {
                                        if (loadpts_dict.ContainsKey(d.Value))
                                        {
                                            load_pts.Add(loadpts_dict[d.Value]);
                                        }
                                    }
                                }

                                for (int m = 0; m < entity_edgenidss[il].Count(); m++)
                                {
                                    List<int> nidin = entity_edgenidss[il][m];

                                    // found becomes true once a face next to the edge has an
                                    // element that getNonExcavatedElementID reports as not
                                    // excavated at s; the loop stops at the first such face.
                                    bool found = false;
                                    foreach (var facenidss in femsh.EdgeNodeIDs_To_AdjFaceNodeIDs[nidin])
                                    {
                                        if (found)
                                            break;
                                        var els = femsh.FaceNodeIDs_To_AdjElementIDs[facenidss];
                                        found = getNonExcavatedElementID(els, s, out _);
                                    }

                                    bool has_val_s = false;

                                    // Node IDs are written 1-based after the node count.
                                    string tractions_line = "line  numnodes: " + nidin.Count() + " n:";

                                    foreach (var nid in nidin)
                                    {
                                        tractions_line += " " + (nid + 1);
                                    }

                                    double tx = 0.0, ty = 0.0, tz = 0.0;

                                    // SPRING loads write nothing here; has_val_s stays false, so
                                    // the line is dropped.
                                    switch (lc.LoadTypeIndex)
                                    {
                                        case LoadConditions.LoadType.SPRING:
                                            break;
                                        case LoadConditions.LoadType.UNIFORM:
                                            // Returns whether the load has a value at s and the
                                            // factor to scale it by; found is passed as the
                                            // not-excavated flag and 0.0 as the last argument.
                                            var (has_val, stage_factor) = lc.getChangeInStageFactor(s, duration.InstallationStage, duration.RemovalStage,
                                                found, /* hardcodedchanges_stageid*/ 0.0);
                                            has_val_s = has_val;
                                            if (has_val_s)
                                            {
                                                //magnitude magnification by sf

                                                var uniform_load = lc.Load as UniformLoad;

                                                var magnitude = stage_factor;

                                                // Traction is magnitude times direction component
                                                // times stage factor. Example: magnitude 10,
                                                // direction (0,0,-1) and factor 0.5 give tz -5 and
                                                // zero for tx and ty.
                                                tx = uniform_load.Magnitude * load_dir.X * magnitude;
                                                ty = uniform_load.Magnitude * load_dir.Y * magnitude;
                                                tz = uniform_load.Magnitude * load_dir.Z * magnitude;

                                                tractions_line +=
                                                    " tx: " + tx +
                                                    " ty: " + ty +
                                                    " tz: " + tz;

                                            }

                                            break;
                                        case LoadConditions.LoadType.NON_UNIFORM:
                                            // The has_val and stage_factor declared in the UNIFORM
                                            // section are reused here, since all sections of a
                                            // switch block share one scope.
                                            if (load_pts.Count()>=1)
                                            {
                                                (has_val, stage_factor) = lc.getChangeInStageFactor(s, duration.InstallationStage, duration.RemovalStage,
                                                    found, /* hardcodedchanges_stageid*/ 0.0);
                                                has_val_s = has_val;
                                                if (has_val_s)
                                                {
                                                    var magnitude = stage_factor;

                                                    // p1 and p2 are the first and last entries in the
                                                    // set's enumeration; with a single matching load
                                                    // point they are the same point.
                                                    var p1 = load_pts.First().Point;
                                                    var p2 = load_pts.Last().Point;

                                                    var m1 = load_pts.First().Magnitude;
                                                    var m2 = load_pts.Last().Magnitude;

                                                    for (int i = 0; i < nidin.Count(); i++)
                                                    {
                                                        var n = nidin[i];
                                                        var pt = nid_to_load_pt[n];

                                                        double dpt;
                                                        // Coincident end points, including the single-point
                                                        // case, give the constant m1 for every node.
                                                        if (p2.DistanceTo(p1) < 1.490116119385e-08)
                                                        {
                                                            dpt = m1;
                                                        }
                                                        else
                                                        {
                                                            // Magnitude varies linearly with unsigned distance
                                                            // from p1. Example: m1 10, m2 20, p1 to p2 distance
                                                            // 4, node 1 from p1 gives 10 + 1 x 10 / 4 = 12.5.
                                                            dpt = m1 + pt.DistanceTo(p1) * (m2 - m1) / p2.DistanceTo(p1);
                                                        }

                                                        tx = dpt * load_dir.X * magnitude;
                                                        ty = dpt * load_dir.Y * magnitude;
                                                        tz = dpt * load_dir.Z * magnitude;

                                                        // Per-node components carry the node's 1-based
                                                        // position within the edge: tx1, ty1, tz1, then tx2
                                                        // and so on.
                                                        tractions_line +=
                                                            " tx" + (i + 1) + ": " + tx +
                                                            " ty" + (i + 1) + ": " + ty +
                                                            " tz" + (i + 1) + ": " + tz +
                                                            " ";
                                                    }
                                                }
                                            }
                                            break;
                                        case LoadConditions.LoadType.ELEVATION:
                                            // Elevation loads on edges use the same interpolation
                                            // between matching load points as non-uniform loads.
                                            if (load_pts.Count() >= 1)
                                            {
                                                (has_val, stage_factor) = lc.getChangeInStageFactor(s, duration.InstallationStage, duration.RemovalStage,
                                                    found, /* hardcodedchanges_stageid*/ 0.0);
                                                has_val_s = has_val;
                                                if (has_val_s)
                                                {
                                                    var magnitude = stage_factor;

                                                    var p1 = load_pts.First().Point;
                                                    var p2 = load_pts.Last().Point;

                                                    var m1 = load_pts.First().Magnitude;
                                                    var m2 = load_pts.Last().Magnitude;

                                                    for (int i = 0; i < nidin.Count(); i++)
                                                    {
                                                        var n = nidin[i];
                                                        var pt = nid_to_load_pt[n];

                                                        double dpt;
                                                        if (p2.DistanceTo(p1) < 1.490116119385e-08)
                                                        {
                                                            dpt = m1;
                                                        }
                                                        else
                                                        {
                                                            dpt = m1 + pt.DistanceTo(p1) * (m2 - m1) /
                                                                  p2.DistanceTo(p1);
                                                        }
                                                        tx = dpt * load_dir.X * magnitude;
                                                        ty = dpt * load_dir.Y * magnitude;
                                                        tz = dpt * load_dir.Z * magnitude;

                                                        tractions_line +=
                                                            " tx" + (i + 1) + ": " + tx +
                                                            " ty" + (i + 1) + ": " + ty +
                                                            " tz" + (i + 1) + ": " + tz +
                                                            " ";
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    // Only lines for which the load has a value at s are added to
                                    // the traction list.
                                    if (has_val_s)
                                    {
                                        ss.Add(tractions_line);
                                    }

                                }
                            }

                            break;
                        }

                    // Vertex loads become nodal force lines; when the node lookup fails the branch
                    // simply ends for this load.
                    case EntityLevel.VERTEX:
                        {
                            List<int> entity_nids = null;
                            List<Vector3D> node_normals = null;
                            if (femsh.GetNodesAndNormalsOn(lgn, out entity_nids, out node_normals))
                            {
                                for (int k = 0; k < entity_nids.Count; k++)
                                {
                                    int p = entity_nids[k];
                                    Point3D pt = femsh.Nodes[p];
                                    var p_e_idx = femsh.GetElementsConnectedToNode(p).ToList();
                                    var is_not_excavated = false;

                                    // is_not_excavated comes from getNonExcavatedElementID over
                                    // every element connected to the node.
                                    is_not_excavated = getNonExcavatedElementID(p_e_idx, s, out _);

                                    // The node ID is written 1-based.
                                    string line = "n: " + (p + 1);
                                    bool has_val_s = false;
                                    double fx = 0.0, fy = 0.0, fz = 0.0;

                                    var load_dir = LoadGeometryNode.getLoadDirection(lc, node_normals[k], true/*getNormalDirection:*/);

                                    switch (lc.LoadTypeIndex)
                                    {
                                        case LoadConditions.LoadType.SPRING:
                                            break;
                                        case LoadConditions.LoadType.UNIFORM:
                                            // Uniform force is magnitude times direction component
                                            // times stage factor, as for edge tractions.
                                            var (has_val, stage_factor) = lc.getChangeInStageFactor(s, duration.InstallationStage, duration.RemovalStage, is_not_excavated, 0.0);
                                            has_val_s = has_val;
                                            if (has_val_s)
                                            {
                                                var uniform_load = lc.Load as UniformLoad;

                                                var magnitude = stage_factor;

                                                fx = uniform_load.Magnitude * load_dir.X * magnitude;
                                                fy = uniform_load.Magnitude * load_dir.Y * magnitude;
                                                fz = uniform_load.Magnitude * load_dir.Z * magnitude;

                                                line += " fx: " + fx +
                                                        " fy: " + fy +
                                                        " fz: " + fz;
                                            }
                                            break;
                                        case LoadConditions.LoadType.NON_UNIFORM:
                                            // Non-uniform and elevation forces need a load point
                                            // at exactly this node's position; other nodes write
                                            // nothing.
                                            if (loadpts_dict.ContainsKey(pt))
                                            {
                                                LoadPoint load_pt = loadpts_dict[pt];

                                                (has_val, stage_factor) = lc.getChangeInStageFactor(s, duration.InstallationStage, duration.RemovalStage,
                                                    is_not_excavated, 0.0);
                                                has_val_s = has_val;
                                                if (has_val_s)
                                                {

                                                    // The force uses that load point's own magnitude,
                                                    // not an interpolated value.
                                                    var pt_load = load_pt.Magnitude;
                                                    var magnitude = stage_factor;

                                                    fx = pt_load * load_dir.X * magnitude;
                                                    fy = pt_load * load_dir.Y * magnitude;
                                                    fz = pt_load * load_dir.Z * magnitude;

                                                    line +=
                                                    " fx: " + fx +
                                                    " fy: " + fy +
                                                    " fz: " + fz;
                                                }
                                            }
                                            break;
                                        case LoadConditions.LoadType.ELEVATION:
                                            if (loadpts_dict.ContainsKey(pt))
                                            {
                                                LoadPoint load_pt = loadpts_dict[pt];

                                                (has_val, stage_factor) = lc.getChangeInStageFactor(s, duration.InstallationStage, duration.RemovalStage,
                                                    is_not_excavated, 0.0);
                                                has_val_s = has_val;
                                                if (has_val_s)
                                                {
                                                    var magnitude = stage_factor;

                                                    var pt_load = load_pt.Magnitude;
                                                    fx = pt_load * load_dir.X * magnitude;
                                                    fy = pt_load * load_dir.Y * magnitude;
                                                    fz = pt_load * load_dir.Z * magnitude;

                                                    line +=
                                                    " fx: " + fx +
                                                    " fy: " + fy +
                                                    " fz: " + fz;
                                                }
                                            }
                                            break;
                                    }

                                    // Force lines go to facess and are written under the forces:
                                    // heading.
                                    if (has_val_s)
                                    {
                                        facess.Add(line);
                                    }
                                }


                            }
                            break;
                        }
                }
            }

            // Each block is written only when it has lines, and ends with two empty lines.
            if (ss.Any())
            {
                fw.WriteLine("tractions:");
                    foreach (var s1 in ss)
                    {
                        fw.WriteLine(s1);
                    }


                fw.WriteLine("");
                fw.WriteLine("");
            }

            if (facess.Any())
            {
                fw.WriteLine("forces:");
                foreach (var s2 in facess)
                {
                    fw.WriteLine(s2);
                }


                fw.WriteLine("");
                fw.WriteLine("");
            }

            // Removal tractions stored for this stage are written last, as a separate tractions
            // block.
            if (stage_to_rm_load.ContainsKey(s) && stage_to_rm_load[s].Any())
            {
                fw.WriteLine("tractions:");
                foreach (var s2 in stage_to_rm_load[s])
                {
                    fw.WriteLine(s2);
                }


                fw.WriteLine("");
                fw.WriteLine("");
            }

            // Puts back the field value saved on entry.
            eID = old_eID;
        }
    }
}
