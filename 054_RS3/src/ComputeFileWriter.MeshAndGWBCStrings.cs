/*
 * Writes a finite-element mesh and its staged changes as text sections through the shared writer
 * `fw`, along with the strings for groundwater boundary conditions. `write_mesh` numbers nodes and
 * elements from the shared counters `nID` and `eID`, writing for each element its type, its
 * 1-based node list, a material index and any per-element strength data. `write_jointed_mesh`
 * continues `nID` for joint nodes added in a stage and writes the added nodes, their slave links
 * and the changed element nodes. The `gwbc_*` helpers only build strings for the caller to place.
 * `write_unknown_bc` hands the stage's elements to the plane and line writers, which share `eID`.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using devDept.Geometry;
using BlockModel;
using static RS3.ComputeFileWriterExtension;
using System.Text;
using EvviVik;
using EntityOperators;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Writes the NODES and ELEMENTS sections for one mesh; both IDs are pre-incremented, so
        /// the first node and element written get one more than the counter's value on entry.
        /// </summary>
        void write_mesh(MeshGeometryNode mesh_node)
        {
            IMesh3D mesh = mesh_node.Msh;
            // Keyed by material; the DISCRETE_FUNCTION branch below reads it with the indexer,
            // which throws if such a material has no entry.
            Dictionary<MaterialData, List<EvviVik.Interpolator>> interpolators = GetInterpolatorsForUsedMaterials();

            fw.WriteLine(Sections.NODES.StringOf());         
            foreach (Point3D p in mesh.Nodes)
            {
                fw.WriteLine((++nID) + "\t x: " + p.X + "\t y: " + p.Y + "\t z: " + p.Z);
            }

            fw.WriteLine();
            fw.WriteLine(Sections.ELEMENTS.StringOf());

            #region Stress Calculation Init
            // One builder per SHANSEP material, configured once and reused for every element of
            // that material; the SHANSEP branch looks it up by material, so a SHANSEP material
            // absent from usedSolidMaterials would fail there.
            var curMatToSBList = new Dictionary<MaterialData, StressBuilderForShansep>();
            foreach (var mat in usedSolidMaterials)
            {
                if (mat.Strength is ShansepStrength ss)
                {
                    var sb = new StressBuilderForShansep(project);
                    sb.Configure(ss);
                    curMatToSBList.Add(mat, sb);
                }
            }
            #endregion

            // Collects each material, at most once by ID, whose interpolation returned
            // double.MaxValue, so the log after the loop names it once however many elements
            // failed.
            var interpMatErrs = new List<MaterialData>();

            // print elements
            for (int i = 0; i < mesh.Elements.Count; i++)
            {
                var e = mesh.Elements[i];
                fw.Write((++eID) + " ");

                MaterialData mat = null; //used for materials
                int member_id = 0; //used for materials
                string elastic = ""; //used for block model materials

                // TET10 elements in a hybrid mesh that lie outside the higher-order region get the
                // 4H variant; any shape other than TET4 or TET10 aborts the write.
                if (mesh.Settings.ElementType == LORRAVIA.MeshSettings.ElementShape.TET4)
                    fw.Write("type: CON_CSF_3D_T4_D_E");
                else if (mesh.Settings.ElementType == LORRAVIA.MeshSettings.ElementShape.TET10)
                {
                    if (_IsHybridMesh && null != _HigherOrderRegion && true != _HigherOrderRegion.IsHigherOrderElement(i))
                        fw.Write("type: CON_CSF_3D_T10_D_E_4H");
                    else
                        fw.Write("type: CON_CSF_3D_T10_D_E");
                }
                else
                    throw new Exception("Error: unhandled element shape.");
                fw.Write(" nodes: [");
                // Mesh node indices are 0-based and written +1 with no trailing comma, e.g. nodes
                // 0,5,9,12 become "[1,6,10,13]".
                for (int j = 0; j < e.Count(); j++)
                    fw.Write((e[j] + 1) + (j < e.Count() - 1 ? "," : ""));
                fw.Write("] ");

                string mat_str = "material";

                // Elements with no geometry mapping keep mat null and member_id 0, so they are
                // written as "material: material0" with no strength data.
                if (mesh.ElementID_To_GeometryUID.ContainsKey(i))
                {
                    var node = project.RS3ModelGraph.getNodeFromID(mesh.GetGeometryNodeUID(i));
                    if (null == node || false == node is GeometryNode)
                        throw new Exception("Error: can not find material of element in Stage 1.");

                    // The material is always taken from the first stage; if it is not in
                    // usedSolidMaterials, mat stays null and member_id 0.
                    var mat_applied = (node as GeometryNode).AppliedProperties[this.project.Stages.First()] as MaterialData;
                    mat = usedSolidMaterials.Find(a => (a.ID == mat_applied.ID));
                    member_id = mat == null ? 0 : usedSolidMaterials.IndexOf(mat);

                    bool isblockmodel_case = false;
                    // Checks run in priority order: SSR elastic replacement, then the plastic
                    // study region's elastic material, then a block-model material in the elastic
                    // region; only the first match applies.
                    if (use_SSR_Elastic_Material(mat, mesh, i))
                    {
                        //replace the material to its decoated ssr material if it is not block model
                        if (false == mat.IsBlockModel)
                            member_id = usedSolidMaterials_to_ssrSolidMaterials[mat].Item1;
                        else
                            isblockmodel_case = true;
                    }
                    else if (_PlasticStudyRegion.UseElasticMaterial(mat, i, out int elastic_material_index))
                    {
                        // This index replaces the material's own; once set,
                        // _PlasticStudyRegionUsed stays true, so every later mapped element also
                        // gets an elastic flag.
                        member_id = elastic_material_index;
                        if (_PlasticStudyRegionUsed == false)
                            _PlasticStudyRegionUsed = true;
                    }
                    else if (mat?.IsBlockModel == true && _PlasticStudyRegion.IsInElasticRegion(i))
                    {
                        isblockmodel_case = true;
                        if (_PlasticStudyRegionUsed == false)
                            _PlasticStudyRegionUsed = true;
                    }

                    // The flag is built whenever SSR areas or the plastic study region are in use,
                    // but it is written only for block-model materials; it is 1 only when one of
                    // the branches above marked the element as a block-model elastic case.
                    if ((project.SSRSetting.SRF_is_on && ssrAreas.Any()) || _PlasticStudyRegionUsed)//in SSR, decoated elastic material will be used, need to add elastic for those do not get changed
                        elastic = "elastic: " + (isblockmodel_case ? 1 : 0); //has to output 1 or 0
                }

                // The index is 0-based and made 1-based only when a material was found, e.g. the
                // third used material (index 2) is written as material3; an SSR or plastic-region
                // index replacing it also gets this +1.
                if (mat != null)
                    member_id++;
                fw.Write($"material: {mat_str}{member_id}");
                if (mat?.IsBlockModel == true && false == string.IsNullOrEmpty(elastic))
                    fw.Write($" {elastic}");

                if (null != mat)
                {
                    #region Write Interpolated Strength Data
                    // Cohesion and friction angle are interpolated at the element centre: one
                    // interpolator writes c with phi 0, two write c and phi, and any other count
                    // writes nothing. A result of double.MaxValue is recorded as a failure, but
                    // the value is still written.
                    if (mat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                    {
                        var curInterpolators = interpolators[mat];
                        if (curInterpolators != null)
                        {
                            var interpPoint = femsh.GetElementCentre(i);

                            if (curInterpolators.Count == 1)
                            {
                                var c = curInterpolators[0].InterpolateAtPoint(interpPoint);

                                if (c == double.MaxValue && !interpMatErrs.Any(x => x.ID == mat.ID))
                                    interpMatErrs.Add(mat);

                                fw.Write(" c: " + c + " phi: 0");
                            }
                            else if (curInterpolators.Count == 2)
                            {
                                var c = curInterpolators[0].InterpolateAtPoint(interpPoint);
                                var phi = curInterpolators[1].InterpolateAtPoint(interpPoint);

                                if (c == double.MaxValue || phi == double.MaxValue)
                                    if (!interpMatErrs.Any(x => x.ID == mat.ID))
                                        interpMatErrs.Add(mat);

                                fw.Write(" c: " + c + " phi: " + phi);
                            }
                        }
                    }
                    #endregion





                    #region Write Stress related to Shansep
                    else if (mat.StrengthType == MaterialStrengthType.SHANSEP)
                    {
                        //Write Shansep OCR and Calculated Vertical Stress
                        var ss = mat.Strength as ShansepStrength;

                        // Computes the element's vertical stress and vertical extent. OCR is
                        // either a constant or read from the data points against depth (the
                        // vertical extent) or elevation (the Y centre of the element's first
                        // location), using either the OCR or the Pc column.
                        var sb = curMatToSBList[mat];
                        sb.calc_vertical_stress_shansep(i, 0, out double s_vert, out double vert_extent);
                        double shansep_OCR;
                        if (ss.StressHistoryTypeMethod == eStressHistoryTypeMethod.CONSTANT)
                            shansep_OCR = ss.Constant;
                        else
                        {
                            var curveList = new List<Tuple<double, double>>();
                            double inter_point = 0;
                            if (ss.StressHistoryTypeMethod == eStressHistoryTypeMethod.DEPTH)
                            {
                                inter_point = vert_extent;
                                curveList = ss.DataPoints.Select(x => new Tuple<double, double>(x.Depth, ss.StressHistoryType == eStressHistoryType.OVERCONSOLIDATION_RATIO ? x.OverconsolidationRatio : x.Pc)).ToList();
                                curveList.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                            }
                            else
                            {
                                inter_point = sb.Locations.Get(i).First().Centre.Y;
                                curveList = ss.DataPoints.Select(x => new Tuple<double, double>(x.Elevation, ss.StressHistoryType == eStressHistoryType.OVERCONSOLIDATION_RATIO ? x.OverconsolidationRatio : x.Pc)).ToList();
                                curveList.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                            }

                            // With no data points, OCR defaults to 1; outside the sorted range,
                            // the value of the nearest end point is used.
                            int numPoints = ss.DataPoints.Count();
                            if (numPoints > 0)
                            {
                                double computedValue = 0;
                                if (inter_point <= curveList[0].Item1)
                                    computedValue = curveList[0].Item2;
                                else if (inter_point >= curveList[numPoints - 1].Item1)
                                    computedValue = curveList[numPoints - 1].Item2;
                                else
                                {
                                    // Linear interpolation between the first point at or above the
                                    // target, e.g. points (0,2) and (10,4) at 2.5 give fraction
                                    // 0.25 and value 0.75*2+0.25*4 = 2.5.
                                    for (int j = 1; j < numPoints; j++)
                                    {
                                        if (inter_point <= curveList[j].Item1)
                                        {
                                            double denominator = (curveList[j].Item1 - curveList[j - 1].Item1);
                                            double numerator = (inter_point - curveList[j - 1].Item1);
                                            double fraction = 0;
                                            // Two points with the same abscissa give a zero
                                            // denominator; fraction then stays 0 and the earlier
                                            // point's value is used.
                                            if (denominator > 0)
                                                fraction = numerator / denominator;
                                            if (fraction > 1)
                                                fraction = 1;
                                            else if (fraction < 0)
                                                fraction = 0;

                                            computedValue = (1 - fraction) * curveList[j - 1].Item2 + fraction * curveList[j].Item2;
                                            break;
                                        }
                                    }
                                }
                                shansep_OCR = computedValue;
                            }
                            else
                                shansep_OCR = 1;
                        }

                        // OCR is floored at 1, e.g. an interpolated 0.8 is written as 1.
                        shansep_OCR = shansep_OCR > 1 ? shansep_OCR : 1;

                        // The vertical stress is written with its sign flipped.
                        fw.Write(" SHANSEP_OCR: " + shansep_OCR + " SHANSEP_Vertical_Stress: " + (s_vert * -1));
                    }
                    #endregion

                    // Each normal is normalized before writing, and its surface ID is written
                    // 1-based.
                    var gsns = get_anisotropic_surface_normals(mat, i);
                    if (gsns != null && gsns.Any())
                    {
                        foreach (var gsn in gsns)
                        {
                            var surface_id = gsn.Item1;
                            var vec = gsn.Item2;
                            vec.Normalize();

                            fw.Write($" SurfaceID: {surface_id + 1} vx: {vec.X} vy: {vec.Y} vz: {vec.Z}");
                        }
                    }
                }
                fw.WriteLine();
            }

            #region Write Failed Strength Errors to Log
            // The blank line closes the ELEMENTS section; the interpolation failures are then
            // reported once, both to the log and appended to Result.WarningMessage, with the
            // material names joined by commas.
            fw.WriteLine();
            if (interpMatErrs.Count() > 0)
            {
                Log.Error("ComputeFileWriter: material property {MaterialProperties} has a discrete function strength which failed to provide meaningful interpolated values to at least one element", string.Join(", ", interpMatErrs.Select(item => item.Name)));

                Result.WarningMessage += $"Warning: material property {string.Join(", ", interpMatErrs.Select(item => item.Name))} has a discrete function strength which failed to provide meaningful interpolated values to at least one element." + Environment.NewLine;
            }
            #endregion
        }

        /// <summary>
        /// Returns with updated_ses null when there is no jointer, stage or tracker, or when the
        /// stage has no jointer or no joint-node map, so callers must allow a null result.
        /// Otherwise each active joint node is given a global ID from nID: Skip drops the node, any
        /// other non-Error result keeps it and advances nID by one, and Error returns at once with
        /// nothing written, although nID keeps the increments already made.
        /// </summary>
        void write_jointed_mesh(Stage s, StagedJointTracker sjt, out Dictionary<int, ElementBase> updated_ses)
        {
            updated_ses = null;

            #region return nothing related to jointer
            StagedSolidJointer stageSolidJointer = (femsh as IJointedMesher3D)?.SolidJointer;
            if (null == stageSolidJointer?.Stage2SolidJointer || null == s || null == sjt)
                return;

            if (false == stageSolidJointer.Stage2SolidJointer.TryGetValue(s, out var solidJointer) || null == solidJointer?.NID2SolidJointNodes)
                return;
            #endregion

            var sjns = new List<SolidJointNode>();
            if (solidJointer.GetActiveJointNodes(out var newSJNodes))
            {
                foreach (var x in newSJNodes)
                {
                    switch (x.SetGlobalJID(nID, stageSolidJointer.CoupledSolidJointNodes))
                    {
                        case JointElementGenerator.Result.Error:
                            return;
                        case JointElementGenerator.Result.Skip:
                            break;
                        default:
                            sjns.Add(x);
                            nID++;
                            break;
                    }
                }
            }

            //get new element nodes in add nodes
            updated_ses = sjt.GetSolidElementNodeStaging(s);
            if (sjns.Any())
            {
                // Joint nodes are written in global-ID order, each at the coordinates of the
                // original mesh node it was split from.
                var sorted_sjns = sjns.OrderBy(sjn => sjn.GlobalJID);
                fw.WriteLine(Sections.ADD_NODES.StringOf());
                foreach (var sjn in sorted_sjns)
                    fw.Write(write_add_node(sjn.GlobalJID, femsh.Nodes[sjn.NID]));
                fw.WriteLine();

                // For each joint node, the search looks through its tets' node changes for an
                // entry whose initial node is the joint node's NID and whose previous and updated
                // nodes differ; that previous node becomes the slave.
                fw.WriteLine(Sections.SLAVE.StringOf());
                foreach (var sjn in sorted_sjns)
                {
                    var jid = sjn.GlobalJID;

                    int slave_nid = -1;
                    foreach (var teid in sjn.TetIDs)
                    {
                        if (updated_ses.TryGetValue(teid, out var t))
                        {
                            var get_np = t.GetInitialAndUpdated();
                            if (get_np != null && get_np.Any())
                                foreach (var np in get_np)
                                {
                                    var nid_initial = np.Item1;
                                    var nid_pre = np.Item2;
                                    var nid_updated = np.Item3;
                                    if (nid_pre != nid_updated && sjn.NID == nid_initial)
                                    {
                                        slave_nid = nid_pre;
                                        // This break leaves only the loop over node pairs, so a
                                        // match in a later tet overwrites an earlier one; a joint
                                        // node with no match gets no slave line.
                                        break;
                                    }
                                }
                        }
                    }

                    if (slave_nid >= 0)
                        fw.Write(write_add_slave_node(slave_nid, jid));
                }
                fw.WriteLine();
            }

            //change element nodes in change nodes
            if (updated_ses.Any())
            {
                fw.WriteLine(Sections.CHANGE_ELEMENT_NODES.StringOf());
                // Elements are written in ID order, each with its (previous, updated) pairs
                // flattened, e.g. pairs (3,8) and (4,9) become [3,8,4,9]; IDX_BEGIN is passed
                // through to ChangeElement.
                foreach (var e in updated_ses.OrderBy(kv => kv.Key))
                {
                    var deformed_nodes = e.Value?.GetInitialAndUpdated()?.SelectMany(np => { return new[] { np.Item2, np.Item3 }; })?.ToList();
                    fw.Write(e.Key.ChangeElement(deformed_nodes, IDX_BEGIN));
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Text written for a groundwater condition that has been removed: the pressure is left
        /// free.
        /// </summary>
        private string gwbc_res_removed_to_string()
        {
            return "p: free";
        }

        /// <summary>
        /// Builds the nodal groundwater condition text from its type and its value at stage s; a
        /// type not listed leaves an empty string. Nodal flow rates are written as a change: on
        /// install, the full value; on removal, the negative of the previous stage's value;
        /// otherwise the difference from the previous stage. For example, 3 then 5 gives "q: 2",
        /// and removing after 3 gives "q: -3".
        /// </summary>
        private string gwbc_nodal_to_string(Stage s, GWBCData dbc, bool is_install, bool is_remove)
        {
            var sp = "";

            var gwbc_user_id = 1;
            var t = dbc.type;
            var v = dbc.getValueAtStage(s);
            switch (t)
            {
                case GWBCType.None:
                    sp = "p: free";
                    break;
                case GWBCType.PorePressure:
                    sp = "u: " + v;
                    break;
                case GWBCType.PressureHead:
                    sp = "ph: " + v;
                    break;
                case GWBCType.TotalHead:
                    sp = "th: " + v;
                    break;
                case GWBCType.ZeroPressure:
                    sp = "p: " + v;
                    break;
                case GWBCType.Unknown:
                    sp = "p: unknown";
                    break;
                case GWBCType.NormalInfiltration:
                    sp = "p: unknown";
                    break;
                case GWBCType.NodalFlowRate:
                    {
                        bool is_seepage = dbc.NodalFlowRate.is_seepage;

                        sp = "unknownBC: ";
                        if (is_seepage)
                            sp += 1;
                        else
                            sp += 0;

                        if (is_install)
                            sp = sp + "  q: " + v;
                        else if (is_remove)
                        {
                            double vv = dbc.getValueAtStage(project.previous(s));
                            sp = sp + "  q: " + (-vv);
                        }
                        else
                        {
                            double prev_v = dbc.getValueAtStage(project.previous(s));
                            sp = sp + "  q: " + (v - prev_v);
                        }
                    }
                    break;
                case GWBCType.UnknownElementFormulation:
                    sp = "p: unknown";
                    break;
                case GWBCType.VerticalInfiltration:
                    sp = "p: unknown";
                    break;
                case GWBCType.Transient:
                    // For transient conditions, userID is the 1-based position of the matching ID
                    // in _transient_props; a transient nodal flow that is being removed yields an
                    // empty string.
                    GWBCData k = _transient_props.Find(i => i.ID == dbc.ID);
                    gwbc_user_id = _transient_props.IndexOf(k) + 1;

                    sp = "";

                    if (k?.is_nodal_flow == true)
                    {
                        if (is_remove)
                        {
                            sp = "";
                            return sp;
                        }

                        bool is_seepage = dbc.NodalFlowRate.is_seepage;

                        sp = "unknownBC: ";
                        if (is_seepage)
                            sp += 1;
                        else
                            sp += 0;
                        sp += "  ";
                    }

                    sp = sp + "userID: " + gwbc_user_id;

                    break;
            }

            return sp;
        }

        /// <summary>
        /// Builds the flux condition text for a face: the node count and the 1-based node IDs, then
        /// type-specific fields. It returns null when an input is missing or empty, and for
        /// Transient also when the ID is not found in _transient_props. Types not listed get only
        /// the node list.
        /// </summary>
        private string gwbc_flux_to_string(GWBCData dbc, List<int> node_ids, Vector3D direction, double magnitude)
        {
            if (null == dbc || null == node_ids || false == node_ids.Any() || null == direction)
                return null;

            Func<Vector3D, string> vector_to_string = (v) => string.Format(" qx: {0} qy: {1} qz: {2}", v.X, v.Y, v.Z);

            var sb = new StringBuilder();

            sb.Append(string.Format("numnodes: {0} n: ", node_ids.Count));
            sb.Append(string.Join(" ", node_ids.Select(node => node + 1)));

            var t = dbc.type;
            switch (t)
            {
                case GWBCType.NormalInfiltration:
                case GWBCType.VerticalInfiltration:
                    {
                        sb.Append(" UnknownBC: 0");
                        // Infiltration writes the flux as direction scaled by magnitude, e.g.
                        // (0,0,-1)*2 gives qz: -2.
                        sb.Append(vector_to_string(direction * magnitude));
                    }
                    break;
                case GWBCType.Transient:
                    {
                        if (null == _transient_props || false == _transient_props.Any())
                            return null;

                        int found_index = -1;
                        int counter = 0;
                        foreach (var tb in _transient_props.OfType<GWBCData>())
                        {
                            if (tb.ID == dbc.ID)
                            {
                                found_index = counter;
                                break;
                            }
                            counter++;
                        }

                        if (found_index == -1)
                            return null;

                        sb.Append(string.Format(" userID: {0}", found_index + 1));
                        // The transient flux writes the direction unscaled, with its userID taken
                        // as the 1-based position among the GWBCData entries of _transient_props.
                        sb.Append(vector_to_string(direction));
                    }
                    break;
            }

            return sb.ToString();
        }

        private void write_unknown_bc(Stage s, Dictionary<int, ElementBase> updated_ses, StagedJointTracker sjt)
        {
            // For each writer, removal runs before update and before new elements, and new
            // elements take IDs from the shared eID counter.
            _unknown_bc_plane_writer?.RemoveElements(fw, s, updated_ses);
            // Either writer may be null and is then skipped; plane elements are written before
            // line elements, so new plane elements take lower IDs.
            _unknown_bc_plane_writer?.UpdateElements(fw, s, updated_ses);
            _unknown_bc_plane_writer?.WriteNewElements(fw, s, updated_ses, sjt, ref eID);

            _unknown_bc_line_writer?.RemoveElements(fw, s, updated_ses);
            _unknown_bc_line_writer?.UpdateElements(fw, s, updated_ses);
            _unknown_bc_line_writer?.WriteNewElements(fw, s, updated_ses, sjt, ref eID);
        }
    }
}
