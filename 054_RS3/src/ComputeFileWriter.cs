/*
 * Writes the beam and bolt sections of a compute file one stage at a time: material-type blocks,
 * then add, delete and change-node element blocks, all appended in call order to the shared writer
 * fw. Material numbers come from positions in usedBeams and usedBolts. write_beams gives newly
 * installed elements and embedded beam nodes numbers from the running eID and nID counters, then
 * formats each element through write_add_beam_element. An element's number is assigned on its
 * install stage and read back on its removal stage, so stages must be written in order. Ids are
 * zero-based in memory and one-based in the output.
 */
using LORRAVIA;
using LORRAVIA.StateModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Beam elements grouped by the UID of their geometry node, then by an integer key;
        /// write_beams reads only key 0 of each lookup.
        /// </summary>
        IReadOnlyDictionary<string, ILookup<int, BeamElement>> beam_elements;
        IReadOnlyDictionary<string, ILookup<int, IBoltElement>> bolt_elements;

        List<DynamicLoadData> dynamic_load_props;
        int transmit_function_id;
        int transmit_element_id;
        Dictionary<string, int[]> dynamic_ids;

        /// <summary>
        /// Supplies substitute beam materials: write_beam_properties prints them after the used
        /// beams, and write_add_beam_element points an element at one of them when
        /// UseElasticBeamData returns true.
        /// </summary>
        ComputeFilePlasticStudyRegion _PlasticStudyRegion;
        bool _PlasticStudyRegionUsed;
        ComputeFileHigherOrderRegion _HigherOrderRegion;
        List<GWBCData> _transient_props;
        UnknownBCElementWriter _unknown_bc_plane_writer;
        UnknownBCElementWriter _unknown_bc_line_writer;
        Dictionary<GWBCData, StagedValueTracker> _gwbc_to_staged_factor_tracker_on_flux;
        SeepageElementWriter _Seepage_Element_Writer;
        IReadOnlyDictionary<string, ILookup<int, ILiningElement>> liner_elements;
        IReadOnlyDictionary<string, ILiningElement> liner_elements_uID;
        IReadOnlyDictionary<Stage, Dictionary<int, HashSet<InterfaceNode>>> new_interface_nodes;
        LoadPointSetBuilder load_pointset_builder;
        IReadOnlyDictionary<string, ILookup<int, IPFPElement>> pfp_elements;
        PWPPointSetBuilder pwp_pointset_builder;
        string fileName;
        /// <summary>
        /// Open writer that every write_ method here appends to; sections appear in the file in the
        /// order the methods are called.
        /// </summary>
        StreamWriter fw;

        const int IDX_BEGIN = 1;

        /// <summary>
        /// Next free node number, shared across calls and stages; write_beams hands out fresh
        /// numbers for embedded beam nodes from it, so it must keep counting from stage to stage.
        /// </summary>
        int nID;
        RS3Project project;
        StressBuilderForRU initial_stress_bulder_for_Ru;
        List<DisplacementGeometryNode> displacementBC;

        const int RESET_DISPLACEMENT_FLAG = 1;

        JointTractionProcessor _jtp;

        /// <summary>
        /// Writes the "beam material types:" block for stage s, three lines per material, followed
        /// by a blank line.
        /// </summary>
        void write_beam_properties(Stage s)
        {
            var first = project.Stages.First();

            // On later stages the block is written only when stage_to_usedBeams has an entry for
            // s; the first stage always writes every used beam.
            if (s != first && !stage_to_usedBeams.ContainsKey(s))
                return;

            // With no used beams, nothing is written, not even the header.
            if (!usedBeams.Any())
                return;

            fw.WriteLine("beam material types:");

            // The material number is the beam's index in usedBeams, so a beam keeps the same
            // number on every stage even when other beams are skipped.
            foreach (var b in usedBeams)
            {
                if (s != first && !stage_to_usedBeams[s].Contains(b))
                    continue;

                // On later stages only beams in this stage's list are written, but each still uses
                // its usedBeams index.
                var (bStr_1, bStr_2, bStr_3) = GetBeamProperty(s, b, usedBeams.IndexOf(b));
                fw.WriteLine(bStr_1);
                fw.WriteLine(bStr_2);
                fw.WriteLine(bStr_3);
            }

            // Substitute materials from the plastic study region are written after the used beams,
            // numbered from their own stored id rather than from usedBeams.
            foreach (var kvp in _PlasticStudyRegion.ElasticBeamData.Values)
            {
                var (bid, bProp) = kvp;
                var (bStr_1, bStr_2, bStr_3) = GetBeamProperty(s, bProp, bid);

                fw.WriteLine(bStr_1);
                fw.WriteLine(bStr_2);
                fw.WriteLine(bStr_3);
            }

            fw.WriteLine();
        }

        /// <summary>
        /// Builds the three lines of one beam material: a numbered header, the formulation (with
        /// pretension and, for non-truss beams, geometry) and the failure line. Stage-dependent
        /// values are read at stage s, so the same beam can print different numbers on different
        /// stages.
        /// </summary>
        Tuple<string, string, string> GetBeamProperty(Stage s, BeamData b, int bidx)
        {
            var project = this.project;

            // bidx is zero-based, so index 0 prints as "material 1:".
            string bStr_1 = "material " + (bidx + 1).ToString() + ":";
            string bStr_2 = " formulation:";
            string bStr_3 = " failure:";
            switch (b.BeamType)
            {
                case BeamType.STANDARD:
                    // rhoS is a mass density: unit weight divided by the gravity magnitude, e.g.
                    // 78.5 / 9.81 gives about 8.0.
                    bStr_2 += " isotropicBeam E: " + b.ModulusAtStage(s).ToString()
                        + " nu: " + b.PoissonRatioAtStage(s).ToString()
                        + " rhoS: " + (b.UnitWeightAtStage(s) / project.AnalysisSetting.GravityMagnitude()).ToString();
                    break;
                case BeamType.TRUSS:
                    bStr_2 += " strut E: " + b.ModulusAtStage(s).ToString()
                        + " nu: " + b.PoissonRatioAtStage(s).ToString()
                        + " rhoS: " + (b.UnitWeightAtStage(s) / project.AnalysisSetting.GravityMagnitude()).ToString()
                        + " area: " + b.AreaAtStage(s).ToString();
                    break;
            }

            // Without pretensioning the value is written as a literal 0.
            bStr_2 += " pretension: ";
            if (b.PreTensioning)
                bStr_2 += b.PreTensioningForce.ToString();
            else
                bStr_2 += "0";

            // Trusses carry their area on the formulation line, so only other beam types get the
            // second geometry line with area and both second moments.
            if (b.BeamType != BeamType.TRUSS)
            {
                bStr_2 += Environment.NewLine + " geometry:";
                bStr_2 += " Circle Area: " + b.AreaAtStage(s).ToString() + " Iy: " + b.IMinAtStage(s).ToString()
                    + " Iz: " + b.IMaxAtStage(s).ToString();
            }

            // Elastic beams write no strengths; plastic ones list peak and residual tensile and
            // compressive strengths, with shear strength only for standard beams.
            if (!b.IsPlasticMaterial)
            {
                bStr_3 += " Elastic";
            }
            else
            {
                bStr_3 += " plastic ";
                switch (b.BeamType)
                {
                    case BeamType.STANDARD:
                        bStr_3 += " tau: " + b.ShearStrengthAtStage(s).ToString()
                        + " Ty: " + b.PeakTensileStrengthAtStage(s).ToString()
                        + " Tyr: " + b.ResidualTensileStrengthAtStage(s).ToString()
                        + " Sy: " + b.PeakCompressiveStrengthAtStage(s).ToString()
                        + " Syr: " + b.ResidualCompressiveStrengthAtStage(s).ToString();
                        break;
                    case BeamType.TRUSS:
                        bStr_3 += " Ty: " + b.PeakTensileStrengthAtStage(s).ToString()
                            + " Tyr: " + b.ResidualTensileStrengthAtStage(s).ToString()
                            + " Sy: " + b.PeakCompressiveStrengthAtStage(s).ToString()
                            + " Syr: " + b.ResidualCompressiveStrengthAtStage(s).ToString();
                        break;
                }
            }

            // The body line is added only when the beam's own weight is included in the analysis.
            if (b.WeightInAnalysis)
                bStr_3 += Environment.NewLine + " body: 1";

            return Tuple.Create(bStr_1, bStr_2, bStr_3);
        }

        /// <summary>
        /// Formats one "add elements" line for beam element b and returns it with the (node number,
        /// position) pairs of its nodes. Reads b.eID and b.nIDs, which write_beams must set first.
        /// </summary>
        Tuple<string, List<Tuple<int, Point3D>>> write_add_beam_element(Stage s, BeamElement b, BeamData beam_prop, BeamApplicationProperties beam_app_prop)
        {
            var list_bNodes = new List<Tuple<int, Point3D>>();
            string eStr = "";

            // The material number defaults to the beam's usedBeams index, but the plastic study
            // region can replace it with one of its substitute ids.
            int beam_id_prop = usedBeams.IndexOf(beam_prop);
            if (_PlasticStudyRegion.UseElasticBeamData(beam_prop, b.nodes, out var alt_id))
                beam_id_prop = alt_id;

            // Only mesh-conforming elements report their nodes back; embedded elements return an
            // empty list.
            if (b.type == BeamElement.BeamElementType.MESHCONFORMING)
            {
                for (int ni = 0; ni < b.nIDs.Count(); ++ni)
                {
                    int nIdx = b.nIDs[ni];
                    Point3D point = b.nodes[ni];

                    list_bNodes.Add(new Tuple<int, Point3D>(nIdx, point));
                }

                // Example: eID 4 with nIDs [9,10] and usedBeams index 0 gives "5 type:
                // BEAM_SS_3D_L2_D_E nodes: [10,11] material: beam1 ".
                eStr += (b.eID + 1).ToString() + " ";
                // The node count is part of the type name, so a three-node element becomes
                // BEAM_SS_3D_L3_D_E.
                eStr += "type: BEAM_SS_3D_L" + b.nIDs.Count().ToString() + "_D_E ";
                eStr += "nodes: [";
                for (int i = 0; i < b.nIDs.Count; i++) eStr += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count - 1 ? "," : "");
                eStr += "] ";
                eStr += "material: beam" + (beam_id_prop + 1).ToString() + " ";

                // Only standard beams get a formulation and local axis; truss elements end after
                // the material.
                if (beam_prop.BeamType == BeamType.STANDARD)
                {
                    eStr += "formulation: ";
                    switch (beam_prop.ElementFormulation)
                    {
                        case BeamElementFormulation.BERNOULLI:
                            eStr += "Ber";
                            break;
                        case BeamElementFormulation.TIMOSHENKO:
                            eStr += "Tim";
                            break;
                    }

                    // The local y axis is worked out from the first two nodes and the element
                    // normal. This needs at least two nodes.
                    Vector3D yMinAxis = beam_app_prop.getBeamMinAxisDirection(b.nodes[0], b.nodes[1], b.normal);
                    eStr += " y_Vector: ";
                    eStr += yMinAxis.X.ToString() + " " + yMinAxis.Y.ToString() + " " + yMinAxis.Z.ToString();
                }
            }
            else if (b.type == BeamElement.BeamElementType.EMBEDDED)
            {
                // Embedded elements are written as individual piles with an explicit node count,
                // plus the same local y vector as standard beams, which again needs at least two
                // nodes.
                eStr += (b.eID + 1).ToString() + " ";
                eStr += "type: individual ";
                eStr += "material: pile" + (beam_id_prop + 1).ToString() + " ";
                eStr += "nNodes: " + (b.nIDs.Count).ToString() + " ";
                eStr += "nodes: [";
                for (int i = 0; i < b.nIDs.Count; i++) eStr += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count - 1 ? "," : "");
                eStr += "] ";

                Vector3D yMinAxis = beam_app_prop.getBeamMinAxisDirection(b.nodes[0], b.nodes[1], b.normal);

                eStr += "y_Vector: ";
                eStr += yMinAxis.X.ToString() + " " + yMinAxis.Y.ToString() + " " + yMinAxis.Z.ToString();
            }

            return new Tuple<string, List<Tuple<int, Point3D>>>(eStr, list_bNodes);
        }

        /// <summary>
        /// Writes the beam element changes for stage s: elements installed on s, elements removed
        /// on s, and node changes reported for beams on liners. Numbers new elements and embedded
        /// nodes as a side effect.
        /// </summary>
        void write_beams(Stage s)
        {
            // Nothing is written when there are no beam elements at all.
            if (beam_elements == null || !beam_elements.Any())
                return;

            var project = this.project;
            var feMesh = project.GetFEMesh;

            List<BeamGeometryNode> beam_Op_Nodes = project.RS3ModelGraph.getModelLeaves().OfType<BeamGeometryNode>().ToList();
            SortedDictionary<int, Point3D> sorted_beam_nodes = new SortedDictionary<int, Point3D>();

            List<string> beam_add = new List<string>();
            List<string> lining_chg = new List<string>();
            List<string> beam_remove = new List<string>();

            foreach (BeamGeometryNode opNode in beam_Op_Nodes)
            {
                var install_stage = (opNode.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                var remove_stage = (opNode.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;

                // Beams whose install-to-removal window does not contain s are skipped, as are
                // beams with no meshed elements.
                if (project.lessThan(s, install_stage) || project.lessThan(remove_stage, s))
                    continue;

                if (!beam_elements.ContainsKey(opNode.UID))
                    continue;

                var el_lookup = beam_elements[opNode.UID];

                Dictionary<int, Dictionary<int, int>> changingElementDirectionsNodeIDsChanged;
                // Updates this beam's elements on the liner for stage s and returns, per element
                // id, the node index map used for the "change element nodes" block.
                feMesh.SupportElements.UpdateBeamElementsOnLiner(opNode.UID, s, out changingElementDirectionsNodeIDsChanged);

                BeamData beamProps = (opNode.ParentOperation as BeamOperationNode).AppliedProperty as BeamData;

                // Only loop 0 is walked.
                int loop = 1;

                for (int loop_no = 0; loop_no < loop; ++loop_no)
                {
                    // Indexing an ILookup with a missing key gives an empty sequence, so a beam
                    // with no elements under key 0 adds nothing.
                    var eIds = el_lookup[loop_no];

                    var eIds_all = eIds.ToList();

                    foreach (BeamElement b in eIds_all)
                    {
                        // Only elements installed on exactly this stage are added; earlier ones
                        // already have numbers.
                        if (!b.install_stage.Equals(s))
                            continue;

                        // The element number is taken from the running eID counter and kept on the
                        // element, so the removal stage can refer to it later.
                        b.eID = eID;
                        eID += 1;

                        // Embedded elements get node numbers here rather than from the mesh.
                        if (b.type == BeamElement.BeamElementType.EMBEDDED)
                        {
                            b.nIDs.Clear();
                            for (int nI = 0; nI < b.nodes.Count(); ++nI)
                            {
                                // This local hides the field, which is why the counter is read and
                                // advanced through this.nID.
                                int nID = -1;

                                // The first element in the list, and every node after the first,
                                // takes a fresh number; an element's first node reuses the
                                // previous element's second node so consecutive elements join.
                                // Example with this.nID = 10: the first element gets 10,11, the
                                // next gets 11,12.
                                if (b == eIds_all.First() || nI != 0)
                                {
                                    nID = this.nID;
                                    this.nID++;
                                }
                                else
                                {
                                    int prevID = eIds_all.IndexOf(b);
                                    nID = eIds_all[prevID - 1].nIDs[1];
                                }

                                b.nIDs.Add(nID);
                            }
                        }

                        var (be, beNodes) = write_add_beam_element(s, b, beamProps, opNode.BeamAppProps);

                        beam_add.Add(be);

                        // A node shared by neighbouring elements is stored once, keyed by its node
                        // number, keeping the first position seen.
                        foreach (var pk in beNodes)
                            if (!sorted_beam_nodes.ContainsKey(pk.Item1))
                                sorted_beam_nodes.Add(pk.Item1, pk.Item2);

                    }
                }

                List<int> remove_element_ids = new List<int>();

                // A second pass collects elements whose removal stage is s, using the eID given on
                // their install stage.
                for (int loop_no = 0; loop_no < loop; ++loop_no)
                {
                    var eIds = el_lookup[loop_no];
                    var eIds_all = eIds.ToList();

                    foreach (BeamElement b in eIds_all)
                    {
                        if (!b.remove_stage.Equals(s))
                            continue;

                        remove_element_ids.Add(b.eID);
                    }
                }

                // All removals for this beam are written as one string.
                if (remove_element_ids.Any())
                {
                    var noStr = write_remove_elements(remove_element_ids);
                    beam_remove.Add(noStr);
                }


                // Each element whose node ids changed on the liner adds one entry.
                foreach (var kvp in changingElementDirectionsNodeIDsChanged)
                {
                    var elementID = kvp.Key;
                    var idxs = kvp.Value;

                    var nodesStr = write_change_lining_element(elementID, idxs);
                    lining_chg.Add(nodesStr);
                }
            }

            // Sections go out in the order add, delete, change, each with its header and a blank
            // line, and only when non-empty.
            if (beam_add.Any())
            {
                fw.WriteLine("add elements:");
                foreach (var str in beam_add) fw.WriteLine(str);
                fw.WriteLine();
            }

            if (beam_remove.Any())
            {
                fw.WriteLine("delete elements:");
                foreach (var str in beam_remove) fw.WriteLine(str);
                fw.WriteLine();
            }

            if (lining_chg.Any())
            {
                fw.WriteLine("change element nodes:");
                // Written with Write, so any line breaks come from the strings built by
                // write_change_lining_element.
                foreach (var nStr in lining_chg)
                    fw.Write(nStr);
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Writes the bolt material block and, if any bolt type needs one, the bolt interface
        /// material block. Runs only on the first stage, so bolt materials are defined once for the
        /// whole analysis.
        /// </summary>
        void write_bolt_properties(Stage s)
        {
            var first = project.Stages.First();

            if (!usedBolts.Any())
                return;

            // Later stages write nothing here, even when bolts are used.
            if (s != first)
                return;

            // Set by the cable, Swellex and tieback cases, the only ones that add an interface
            // material.
            bool hasInterface = false;

            string bStr = "bolt material types:";
            string intfStr = "bolt interface material types:";

            string boltN = "";
            string intfN = "";

            foreach (RS3BoltData boltProps in usedBolts)
            {
                // The bolt material number is the bolt's index in usedBolts plus one.
                boltN += "material " + (usedBolts.IndexOf(boltProps) + 1).ToString() + ":" + Environment.NewLine;
                boltN += " formulation:";

                switch (boltProps.BoltType)
                {
                    case BoltType.END_ANCHORED:
                        {
                            EndAnchoredBolt end = boltProps.BoltTypeProps as EndAnchoredBolt;
                            double area = end.getCrossSectionalArea();
                            // Capacities are divided by the cross-sectional area to give stresses,
                            // e.g. a capacity of 100 over area 0.0005 gives Ty 200000.
                            // contPretension is 1 only for constant-force bolts whose pretension
                            // magnitude exceeds the small threshold.
                            boltN += " strut E: " + end.Modulus.ToString()
                            + " nu: " + 0.ToString()
                            + " rhoS: " + 0.ToString()
                            + " area: " + area.ToString()
                            + " pretension: " + end.PreTensioningForce.ToString()
                            + " contPretension: " + ((end.IsConstantForce && Math.Abs(end.PreTensioningForce) > 1.490116119385e-08) ? 1 : 0).ToString()
                            + Environment.NewLine
                            + " failure: plastic Ty: " + (end.TensileCapacity / area).ToString()
                            + " Tyr: " + (end.TensileCapacityResidual / area).ToString()
                            + " Sy: " + 0.ToString()
                            + " Syr: " + 0.ToString()
                            + Environment.NewLine;
                            break;
                        }
                    case BoltType.FULLY_BONDED:
                        {
                            FullyBondedBolt full = boltProps.BoltTypeProps as FullyBondedBolt;
                            double area = full.getCrossSectionalArea();
                            boltN += " strut E: " + full.Modulus.ToString()
                            + " nu: " + 0.ToString()
                            + " rhoS: " + 0.ToString()
                            + " area: " + area.ToString()
                            + " pretension: " + full.PreTensioningForce.ToString()
                            + " contPretension: " + ((full.IsConstantForce && Math.Abs(full.PreTensioningForce) > 1.490116119385e-08) ? 1 : 0).ToString()
                            + Environment.NewLine
                            + " failure: plastic Ty: " + (full.TensileCapacity / area).ToString()
                            + " Tyr: " + (full.TensileCapacityResidual / area).ToString()
                            + " Sy: " + 0.ToString()
                            + " Syr: " + 0.ToString()
                            + Environment.NewLine;
                            break;
                        }
                    // Cable bolts always write zero pretension and contPretension, and add an
                    // interface material.
                    case BoltType.PLAIN_STRAND_CABLE:
                        {
                            PlainStrandCableBolt cable = boltProps.BoltTypeProps as PlainStrandCableBolt;
                            double area = cable.getCrossSectionalArea();
                            boltN += " strut E: " + cable.CableModulus.ToString()
                            + " nu: " + 0.ToString()
                            + " rhoS: " + 0.ToString()
                            + " area: " + area.ToString()
                            + " pretension: " + 0.ToString()
                            + " contPretension: " + (0).ToString()

                            + Environment.NewLine
                            + " failure: plastic Ty: " + (cable.CablePeak / area).ToString()
                            + " Tyr: " + (cable.ResidualCablePeak / area).ToString()
                            + " Sy: " + 0.ToString()
                            + " Syr: " + 0.ToString()
                            + Environment.NewLine;

                            // The interface material number comes from
                            // usedBoltMatIdx_to_usedBoltInterfaceIdx, keyed by the bolt's
                            // usedBolts index, so it can differ from the bolt material number.
                            var jointIdx = this.usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(boltProps)];

                            intfN += "material " + (jointIdx + 1).ToString() + ":" + Environment.NewLine;
                            intfN += " formulation:";
                            // ks is the cable stiffness only when shear stiffness is constant,
                            // otherwise 0. bulgeType is 0 without a bulge, else the bulge index
                            // plus one.
                            intfN += " joint kn: " + 0.ToString()
                                + " ks: " + (cable.IsConstantShearStiffness ? cable.Stiffness : 0.0).ToString()
                                + Environment.NewLine
                                + " failure: queenbolt diameter: " + cable.CableDiameter.ToString()
                                + " boreHoleDiameter: " + cable.BoreholeDiameter.ToString()
                                + " watercementratio: " + cable.WaterCementRatio.ToString()
                                + " bulgeType: " + (cable.HasBulge ? ((int)cable.BulgeTypeIndex + 1) : 0).ToString();
                            intfN += Environment.NewLine;

                            hasInterface = true;
                            break;
                        }
                    case BoltType.SWELLEX_BOLT:
                        {
                            // Swellex bolts use the bolt modulus and residual tensile capacity,
                            // with a bond-strength interface.
                            SwellexBolt swell = boltProps.BoltTypeProps as SwellexBolt;

                            double area = swell.getCrossSectionalArea();

                            boltN += " strut E: " + swell.BoltModulus.ToString()
                            + " nu: " + 0.ToString()
                            + " rhoS: " + 0.ToString()
                            + " area: " + area.ToString()
                            + " pretension: " + 0.ToString()
                            + " contPretension: " + ((swell.IsConstantForce && Math.Abs(swell.PreTensioningForce) > 1.490116119385e-08) ? 1 : 0).ToString()
                            + Environment.NewLine;

                            boltN += " failure: plastic Ty: " + (swell.TensileCapacity / area).ToString()
                                + " Tyr: " + (swell.ResidualTensileCapacity / area).ToString()
                                + " Sy: " + 0.ToString()
                                + " Syr: " + 0.ToString()
                                + Environment.NewLine;

                            var jointIdx = this.usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(boltProps)];

                            intfN += "material " + (jointIdx + 1).ToString() + ":" + Environment.NewLine;
                            intfN += " formulation:";
                            intfN += " joint kn: " + 0.ToString()
                                + " ks: " + swell.BondShearStiffness.ToString()
                                + Environment.NewLine
                                + " failure: shearbolt bondedstrength: " + swell.BondStrength.ToString()
                                + " resBondedStrength: " + swell.BondStrength.ToString();
                            intfN += Environment.NewLine;

                            hasInterface = true;
                            break;
                        }
                    case BoltType.TIEBACK_BOLT:
                        {
                            // Tieback bolts follow the Swellex layout, taking modulus and
                            // capacities from the tieback properties.
                            TieBackBolt tieback = boltProps.BoltTypeProps as TieBackBolt;

                            double area = tieback.getCrossSectionalArea();

                            boltN += " strut E: " + tieback.Modulus.ToString()
                            + " nu: " + 0.ToString()
                            + " rhoS: " + 0.ToString()
                            + " area: " + area.ToString()
                            + " pretension: " + 0.ToString()
                            + " contPretension: " + (
                            (tieback.IsConstantForce &&
                            Math.Abs(tieback.PreTensioningForce) > 1.490116119385e-08)
                            ? 1 : 0).ToString()
                            + Environment.NewLine;


                            boltN += " failure: plastic Ty: " + (tieback.TensileCapacity / area).ToString()
                                + " Tyr: " + (tieback.TensileCapacityResidual / area).ToString()
                                + " Sy: " + 0.ToString()
                                + " Syr: " + 0.ToString()
                                + Environment.NewLine;

                            var jointIdx = this.usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(boltProps)];

                            intfN += "material " + (jointIdx + 1).ToString() + ":" + Environment.NewLine;
                            intfN += " formulation:";
                            intfN += " joint kn: " + 0.ToString()
                                + " ks: " + tieback.BondShearStiffness.ToString()
                                + Environment.NewLine
                                + " failure: shearbolt bondedstrength: " + tieback.BondStrength.ToString()
                                + " resBondedStrength: " + tieback.BondStrength.ToString();
                            intfN += Environment.NewLine;

                            hasInterface = true;
                            break;
                        }
                }

            }

            // Each material entry already ends with a line break, so WriteLine leaves a blank line
            // after the block.
            fw.WriteLine(bStr);
            fw.WriteLine(boltN);
            // The interface header and materials are written only when at least one bolt added an
            // interface entry.
            if (hasInterface)
            {
                fw.WriteLine(intfStr);
                fw.WriteLine(intfN);
            }
        }
    }
}
