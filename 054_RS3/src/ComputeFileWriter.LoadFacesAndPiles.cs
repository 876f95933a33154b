/*
 * Turns boundary loads, pile and forepole elements and seismic loading into text lines of a
 * stage's compute file, and picks the mesh elements that boundaries act on. Face loads are
 * resolved by load type into traction components per face node. Ponded water taken from a water
 * surface is computed as a signed change in pore pressure between the previous stage and the
 * current one. Element helpers keep the elements next to a face that are not excavated at the
 * stage, can narrow them to one side of a boundary, and record removal entries with their node
 * lists. Pile material ids are assigned while the first stage's pile properties are written and
 * are stored in usedForepolePileIDs, where the element lines look them up.
 */
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        #region Loads
        /// <summary>
        /// Builds the traction text for one mesh face whose node ids are t, and returns whether the
        /// load acts at stage s. res stays empty when it returns false. A uniform load gives one
        /// tx/ty/tz triple for the whole face; the other types give one numbered triple per face
        /// node. Each component is a magnitude times the matching direction component, scaled by
        /// the stage factor for every type except ponded water.
        /// </summary>
        private bool getLoadOnFaceAsString(Stage s, List<int> t, BoundaryApplicationDuration d, LoadGeometryNode lgn,
            RS3LoadConditions lbc, Vector3D loadDirVec, Dictionary<Point3D, double> interpolated__,
            BCInterpolator NonUnifLoadInterpolator, Vector3D gravity, Point3D max_elevation_point,
            bool hasValidElement, out string res)
        {
            // The components are shared across nodes, and each per-node branch sets them before
            // they are appended.
            double magnitude = 0;
            double tx = 0;
            double ty = 0;
            double tz = 0;
            res = "";
            bool applied = false;

            // A load type with no case here leaves applied false and res empty.
            switch (lbc.LoadTypeIndex)
            {
                case LoadConditions.LoadType.UNIFORM:
                    {
                        // Item1 says whether the load acts at this stage and Item2 is the factor
                        // that scales it. For example, magnitude 10, direction (0,0,-1) and factor
                        // 0.5 give tx 0, ty 0 and tz -5.
                        Tuple<bool, double> change = lbc.getChangeInStageFactor(s, d.InstallationStage, d.RemovalStage, hasValidElement, 0);
                        applied = change.Item1;
                        if (applied)
                        {
                            double factor = change.Item2;
                            UniformLoad uniform = lbc.Load as UniformLoad;
                            tx = uniform.Magnitude * loadDirVec.X * factor;
                            ty = uniform.Magnitude * loadDirVec.Y * factor;
                            tz = uniform.Magnitude * loadDirVec.Z * factor;
                            // The components are unnumbered because every node of the face gets
                            // the same traction.
                            res += " tx: " + tx.ToString() + " ty: " + ty.ToString() + " tz: " + tz.ToString();
                        }
                        break;
                    }
                case LoadConditions.LoadType.NON_UNIFORM:
                    {
                        Tuple<bool, double> change = lbc.getChangeInStageFactor(s, d.InstallationStage, d.RemovalStage, hasValidElement, 0);
                        applied = change.Item1;
                        if (applied)
                        {
                            double factor = change.Item2;
                            // Face nodes are numbered from 1 in the output, so the third node of t
                            // is written as tx3, ty3 and tz3.
                            for (int k = 0; k < t.Count(); k++)
                            {
                                Point3D node = femsh.Nodes[t[k]];
                                // Precomputed interpolated values are used first; the TIN
                                // interpolation is only a fallback. A node that neither gives
                                // gets a zero traction.
                                tx = ty = tz = 0;
                                if (interpolated__.ContainsKey(node))
                                {
                                    magnitude = interpolated__[node];
                                    tx = magnitude * loadDirVec.X * factor;
                                    ty = magnitude * loadDirVec.Y * factor;
                                    tz = magnitude * loadDirVec.Z * factor;
                                }
                                else if (NonUnifLoadInterpolator.Interpolate_TINTriangulation(node, out magnitude, -1))
                                {
                                    tx = magnitude * loadDirVec.X * factor;
                                    ty = magnitude * loadDirVec.Y * factor;
                                    tz = magnitude * loadDirVec.Z * factor;
                                }
                                res += " tx" + (k + 1).ToString() + ": " + tx.ToString() +
                                       " ty" + (k + 1).ToString() + ": " + ty.ToString() +
                                       " tz" + (k + 1).ToString() + ": " + tz.ToString() + " ";
                            }
                        }
                        break;
                    }
                case LoadConditions.LoadType.PONDED_WATER:
                    {
                        // Ponded water is either derived from a water surface, which returns
                        // pressures that are already signed changes for this stage, or given
                        // directly. When given directly, each node's pressure is the staged value
                        // at the node's elevation times the pore fluid weight.
                        PondedWaterLoad ponded = lbc.Load as PondedWaterLoad;
                        Dictionary<int, double> pressures = new Dictionary<int, double>();
                        if (ponded.isDerived())
                        {
                            // An empty result means the water brings no change at this stage, so
                            // the load is reported as not applied.
                            pressures = GetDerivedPondedWaterLoad(project, lgn, s, t);
                            if (pressures.Any())
                            {
                                applied = true;
                            }
                            if (!applied)
                            {
                                break;
                            }
                        }
                        else
                        {
                            double fluidWeight = project.GWSetting.PoreFluidWeight;
                            // A single node that fails the stage check drops the whole face: the
                            // loop stops, res stays empty and false is returned, even if earlier
                            // nodes already got pressures.
                            bool notApplied = false;
                            for (int v = 0; v < t.Count(); v++)
                            {
                                int nid = t[v];
                                Point3D node = femsh.Nodes[nid];
                                double elevation = project.GetElevationForLocation(node);
                                Tuple<bool, double> change = lbc.getChangeInStagedPondedWater(s, d.InstallationStage, d.RemovalStage, hasValidElement, elevation);
                                if (!change.Item1)
                                {
                                    notApplied = true;
                                    break;
                                }
                                double pressure = change.Item2;
                                pressure *= fluidWeight;
                                // Dictionary.Add throws on a repeated key, so t must not list the
                                // same node id twice.
                                pressures.Add(nid, pressure);
                            }
                            if (notApplied)
                            {
                                break;
                            }
                            applied = true;
                        }

                        // Nodes without a pressure are skipped, but the counter still advances, so
                        // each written number keeps the node's position in t. No stage factor is
                        // applied to these pressures.
                        for (int k = 0; k < t.Count(); k++)
                        {
                            if (pressures.ContainsKey(t[k]))
                            {
                                tx = pressures[t[k]] * loadDirVec.X;
                                ty = pressures[t[k]] * loadDirVec.Y;
                                tz = pressures[t[k]] * loadDirVec.Z;
                                res += " tx" + (k + 1).ToString() + ": " + tx.ToString() +
                                       " ty" + (k + 1).ToString() + ": " + ty.ToString() +
                                       " tz" + (k + 1).ToString() + ": " + tz.ToString() + " ";
                            }
                        }
                        break;
                    }
                case LoadConditions.LoadType.ELEVATION:
                    {
                        Tuple<bool, double> change = lbc.getChangeInStageFactor(s, d.InstallationStage, d.RemovalStage, hasValidElement, 0);
                        applied = change.Item1;
                        if (applied)
                        {
                            double factor = change.Item2;
                            ElevationLoad elevationLoad = lbc.Load as ElevationLoad;
                            for (int k = 0; k < t.Count(); k++)
                            {
                                Point3D node = femsh.Nodes[t[k]];
                                // Unlike the uniform case, the magnitude is recomputed for each
                                // node from the top magnitude, the change per unit length, gravity
                                // and max_elevation_point, so nodes at different positions can get
                                // different tractions.
                                double elevationMagnitude = LoadGeometryNode.getElevationMagnitude(elevationLoad.TopElevationMagnitude,
                                    elevationLoad.DeltaElevationPerUnitLength, gravity, max_elevation_point, node);
                                tx = elevationMagnitude * loadDirVec.X * factor;
                                ty = elevationMagnitude * loadDirVec.Y * factor;
                                tz = elevationMagnitude * loadDirVec.Z * factor;
                                res += " tx" + (k + 1).ToString() + ": " + tx.ToString() +
                                       " ty" + (k + 1).ToString() + ": " + ty.ToString() +
                                       " tz" + (k + 1).ToString() + ": " + tz.ToString() + " ";
                            }
                        }
                        break;
                    }
            }
            return applied;
        }

        /// <summary>
        /// Picks the element from eIDs that a boundary acts on at stage s: one whose geometry
        /// carries a material other than excavation at that stage. It returns false with eID -1 for
        /// BEFORE_FIRST and AFTER_LAST, when no element qualifies, or when the boundary pieces
        /// can't be found. Otherwise it takes the first surviving candidate in eIDs order and
        /// returns true only if that id indexes femsh.Elements.
        /// </summary>
        private bool getNonExcavatedElementID(List<int> eIDs, Stage s, out int eID, StagedJointTracker sjt = null, BoundaryApplicationGeometryNode bc = null)
        {
            eID = -1;
            if (s == RS3Stage.BEFORE_FIRST || s == RS3Stage.AFTER_LAST)
            {
                return false;
            }

            List<int> candidates = new List<int>();
            foreach (int id in eIDs)
            {
                // Elements with no geometry mapping, or whose geometry node can't be found, are
                // dropped without notice.
                if (femsh.ElementID_To_GeometryUID.ContainsKey(id))
                {
                    string uid = femsh.ElementID_To_GeometryUID[id];
                    if (project.GeomGraph.getNodeFromID(uid) != null)
                    {
                        MaterialProperty material = (project.GeomGraph.getNodeFromID(uid) as GeometryNode).AppliedProperties[s] as MaterialProperty;
                        // The material is null when the property applied at s is not a
                        // MaterialProperty. Both that case and an excavation material exclude the
                        // element, so an element excavated at s never gets the boundary.
                        if (material != null && !(material is ExcavationMaterial))
                        {
                            candidates.Add(id);
                        }
                    }
                }
            }

            // Two or more candidates, such as elements on both sides of a face, are narrowed
            // through BoundaryOnSide. With fewer candidates, or without sjt and bc, the first
            // candidate is kept.
            if (candidates.Count >= 2 && sjt != null && bc != null)
            {
                KeyedHashset<string, EntityPiece> pieces;
                if (!project.GeomGraph.GetSubentitiesOnBoundary(bc, out pieces))
                {
                    return false;
                }
                IEnumerable<string> boundaryUIDs = pieces?.Select(p => p.Key);
                LoadGeometryNode loadNode = bc as LoadGeometryNode;
                if (loadNode != null && loadNode.IsProjectedLoad())
                {
                    // For a projected load, the UIDs of its parent operation's parents replace the
                    // boundary pieces, so the side is judged against those parent geometries.
                    boundaryUIDs = loadNode.ParentOperation.Parents.Select(p => p.UID);
                }
                BoundaryOnSide onSide = new BoundaryOnSide(femsh, boundaryUIDs, sjt);
                candidates = onSide.GetElementOnSide(candidates).ToList();
            }

            if (!candidates.Any())
            {
                return false;
            }
            eID = candidates.First();
            // The range check is the last gate: an id outside 0 to Elements.Count-1 still sets eID
            // but returns false.
            return 0 <= eID && eID < femsh.Elements.Count;
        }

        /// <summary>
        /// Finds the first stage from s0 to s1 at which the element's geometry is excavated, by
        /// passing the question to its GeometryNode. AFTER_LAST is also the answer when the element
        /// has no geometry mapping, when its node is missing, or when the node is not in a geometry
        /// role.
        /// </summary>
        private Stage getNextExcavatedStage(int eID, Stage s0, Stage s1)
        {
            if (femsh?.ElementID_To_GeometryUID?.ContainsKey(eID) != true)
            {
                return Stage.AFTER_LAST;
            }
            string uid = femsh.ElementID_To_GeometryUID[eID];
            if (project?.GeomGraph?.getNodeFromID(uid) == null)
            {
                return Stage.AFTER_LAST;
            }
            CAD3DNode node = project.GeomGraph.getNodeFromID(uid);
            if (!(node is GeometryNode) || !CAD3DGraph.IsGeometryRole(node.Role))
            {
                return Stage.AFTER_LAST;
            }
            return (node as GeometryNode).get_first_excavated_stage(project, s0, s1);
        }

        /// <summary>
        /// Records load_rm under stage s and the node list under the load node's UID. Both maps
        /// create their lists on first use and append without checking for duplicates, so calling
        /// this twice records the entry twice.
        /// </summary>
        private void setLoadOnElementRemoval(string lgn_uid, IReadOnlyList<int> nids, Stage s, string load_rm)
        {
            if (!stage_to_rm_load.ContainsKey(s))
            {
                stage_to_rm_load[s] = new List<string>();
            }
            if (!rm_load_to_nids.ContainsKey(lgn_uid))
            {
                rm_load_to_nids[lgn_uid] = new List<IReadOnlyList<int>>();
            }
            stage_to_rm_load[s].Add(load_rm);
            rm_load_to_nids[lgn_uid].Add(nids);
        }

        /// <summary>
        /// Tells whether normal points from the face towards element eID. The face centre is the
        /// mean of the face's node positions, and the result is true when the angle to the
        /// face-to-element direction is under 90 degrees. Example: face centre (0,0,0), element
        /// centre (0,0,1) and normal (0,0,2) give a dot product of 1, so true. A normal lying in
        /// the face plane gives 0, so false.
        /// </summary>
        private bool isIntoElement(IList<int> face, int eID, Vector3D normal)
        {
            Point3D elementCentre = femsh.GetElementCentre(eID);
            Point3D faceCentre = new Point3D(0, 0, 0);
            foreach (int nid in face)
            {
                faceCentre += femsh.Nodes[nid];
            }
            // Math.Max keeps an empty face from dividing by zero; its centre is then the origin.
            faceCentre /= Math.Max(1, face.Count);
            Vector3D toElement = new Vector3D(faceCentre, elementCentre);
            toElement.Normalize();
            normal.Normalize();
            return Vector3D.Dot(toElement, normal) > 0;
        }

        /// <summary>
        /// Returns le's node ids in their own order, each replaced by its staged id at s when the
        /// staging map has one. For example, nIDs [4,7] with staging {7→12} give [4,12].
        /// </summary>
        private IList<int> getUpdatedNIDs(ILiningElement le, Stage s)
        {
            Dictionary<int, int> stagedNIDs;
            femsh.SupportElements.GetLiningElementStaging(le.uID_lgn, le, s, out stagedNIDs);
            List<int> nids = new List<int>();
            foreach (int nid in le.nIDs)
            {
                int updated = stagedNIDs.ContainsKey(nid) ? stagedNIDs[nid] : nid;
                nids.Add(updated);
            }
            return nids;
        }

        /// <summary>
        /// Works out the ponded-water pressures derived from a water surface as the change at stage
        /// s, by comparing whether the water is active at s and at the previous stage. Water
        /// switching on adds the pore pressures and water switching off subtracts them. Water
        /// active at both stages is added at the installation stage and subtracted at the removal
        /// stage. Every other case returns an empty dictionary, which getLoadOnFaceAsString reads
        /// as no load.
        /// </summary>
        public static Dictionary<int, double> GetDerivedPondedWaterLoad(RS3Project proj, LoadGeometryNode lgn, Stage s, List<int> nodes)
        {
            Dictionary<int, double> pressures = new Dictionary<int, double>();
            RS3LoadConditions conditions = (lgn.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;
            BoundaryApplicationDuration duration = (lgn.ParentOperation as PropertyApplicatorNode).Duration;
            // Stages outside the span from installation to removal, with both ends included, give
            // no change.
            if (proj.lessThan(s, duration.InstallationStage) || proj.lessThan(duration.RemovalStage, s))
            {
                return pressures;
            }
            if (conditions.PondedWaterLoad == null || !conditions.PondedWaterLoad.isDerived())
            {
                return pressures;
            }

            string waterID = conditions.PondedWaterLoad.attached_to_water_node_id;
            GeometryNode water = proj.GeomGraph.getNodeFromID(waterID) as GeometryNode;
            // && binds tighter than ||, so this returns empty when there are no nodes or when the
            // water node is neither of the two surface types.
            if (!nodes.Any() || !(water is WaterSurfaceGeometryNode) && !(water is WaterSurfaceByLocationNode))
            {
                return pressures;
            }

            Stage previous = proj.previous(s);
            bool wasActive = proj.isWaterActive(water, previous);
            bool isActive = proj.isWaterActive(water, s);
            // Example: a load installed at stage 1 and removed at stage 4, with water active from
            // stage 2 on. Stage 1 gives nothing because the water is inactive. Stage 2 adds the
            // pressures because the water switched on. Stage 3 gives nothing. Stage 4 subtracts
            // the pressures at removal.
            if (!isActive && wasActive)
            {
                // At the installation stage nothing has been added yet, so there is nothing to
                // subtract.
                if (s == duration.InstallationStage)
                {
                    return pressures;
                }
                pressures = GetPorePressureFromWaterSurface(proj, water, nodes, null);
                // The keys are copied first so the loop does not enumerate the dictionary whose
                // values it rewrites.
                foreach (int nid in pressures.Keys.ToList())
                {
                    pressures[nid] = -pressures[nid];
                }
            }
            else if (isActive && !wasActive)
            {
                // Water that appears at the removal stage would be taken off at that same stage,
                // so nothing is added.
                if (s == duration.RemovalStage)
                {
                    return pressures;
                }
                pressures = GetPorePressureFromWaterSurface(proj, water, nodes, null);
            }
            else if (isActive)
            {
                if (s == duration.InstallationStage)
                {
                    pressures = GetPorePressureFromWaterSurface(proj, water, nodes, null);
                }
                else if (s == duration.RemovalStage)
                {
                    pressures = GetPorePressureFromWaterSurface(proj, water, nodes, null);
                    foreach (int nid in pressures.Keys.ToList())
                    {
                        pressures[nid] = -pressures[nid];
                    }
                }
            }
            return pressures;
        }
        #endregion

        #region getPiles
        /// <summary>
        /// Builds the compute file line describing the pile element p with the pile property pfp_prop.
        /// Returns the line together with the node ids and locations of a beam pile element.
        /// </summary>
        private Tuple<string, List<Tuple<int, Point3D>>> write_add_pfp_element(Stage s, IPFPElement p, PFPData pfp_prop,
            PFPApplicationProperties pfp_app_prop,
            Point3D pfpHeadLocation, Point3D pfpEndLocation, bool isEndBearingSpring)
        {

            // Only beam elements fill load; interface and connection elements return their line
            // with an empty list. Every id written to the line is the 0-based mesh id plus one.
            List<Tuple<int, Point3D>> load = new List<Tuple<int, Point3D>>();
            string line = "";
            //If the connection element is a beam element, we'll add it directly to the file. 
            //Otherwise it should be taken care of elsewhere
            if (p is PFPElement)
            {
                for (int i = 0; i < p.nIDs.Count(); i++)
                {
                    int nodeid = p.nIDs[i];
                    Point3D np = p.nodes[i];
                    load.Add(new Tuple<int, Point3D>(nodeid, np));
                }

                line += (p.eID + 1).ToString() + " ";
                // The type name carries the node count, so a two-node beam is written as
                // BEAM_SS_3D_L2_D_E.
                line += "type: BEAM_SS_3D_L" + p.nIDs.Count().ToString() + "_D_E ";
                line += "nodes: [";
                for (int i = 0; i < p.nIDs.Count; i++)
                {
                    // Ids are separated by commas with none after the last one; for example,
                    // 0-based ids 4 and 9 give nodes: [5,10].
                    line += (p.nIDs[i] + 1).ToString() + (i < p.nIDs.Count - 1 ? "," : "");
                }
                line += "] ";

                // The beam material number is the material's 0-based position in usedBeams plus
                // one. The plastic study region can supply an elastic beam id for these nodes
                // instead, and doing so flags that the region was used.
                var beam_id = usedBeams.IndexOf(pfp_prop.BeamMaterial);
                if (_PlasticStudyRegion.UseElasticBeamData(pfp_prop.BeamMaterial, p.nodes, out int i_beam_id_p))
                {
                    beam_id = i_beam_id_p;
                    if(!_PlasticStudyRegionUsed)
                    {
                        _PlasticStudyRegionUsed = true;
                    }
                }

                line += "material: beam" + (beam_id + 1).ToString() + " ";

                // Only STANDARD beams get a formulation (Ber or Tim) and the y_Vector from
                // getBeamMinAxisDirection; the line for other beam types ends after the material.
                if (pfp_prop.BeamMaterial.BeamType == BeamType.STANDARD)
                {
                    line += "formulation: ";
                    switch (pfp_prop.BeamMaterial.ElementFormulation)
                    {
                        case BeamElementFormulation.BERNOULLI:
                            line += "Ber";
                            break;
                        case BeamElementFormulation.TIMOSHENKO:
                            line += "Tim";
                            break;
                    }
                    Vector3D yV = pfp_app_prop.getBeamMinAxisDirection(pfpHeadLocation, pfpEndLocation, null);
                    line += " y_Vector: ";
                    line = line + yV.X.ToString() + " " + yV.Y.ToString() + " " + yV.Z.ToString();
                }


                line += Environment.NewLine;
            }
            else if (p is PFPInterfaceElement)
            {
                if ((p as PFPInterfaceElement).type == PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL)
                {
                    int interface_pile_id = -1;
                    //assuming that each PFPData is used only for piles or grout
                    interface_pile_id = usedForepolePileIDs[pfp_prop].First();

                    line += (p.eID + 1).ToString() + " ";
                    line += "type: individual ";
                    line += "material: pile" + (interface_pile_id + 1).ToString() + " ";
                    // e is the first connected element, written 1-based.
                    line += "e: " + (p.e_cxn.First() + 1).ToString() + " ";

                    //it takes the nIDs of the interfaces as its own node ids.
                    //these are used when assigning displacements
                    line += "nNodes: " + p.nIDs.Count().ToString() + " ";
                    line += "nodes: [";
                    for (int i = 0; i < p.nIDs.Count; i++)
                    {
                        line += (p.nIDs[i] + 1).ToString() + (i < p.nIDs.Count - 1 ? "," : "");
                    }
                    line += "] ";
                    Point3D s_l = pfpHeadLocation;
                    Point3D e_l = pfpEndLocation;
                    // Tmax is the traction limit at this element's position, worked out by
                    // get_pfp_element_traction.
                    double Tmax = get_pfp_element_traction(s, p, pfp_prop, s_l, e_l, isEndBearingSpring);

                    line += "Tmax: " + Tmax.ToString() + " ";
                    line += "iGroup: " + 1 + " ";
                    Vector3D yV = pfp_app_prop.getBeamMinAxisDirection(pfpHeadLocation, pfpEndLocation, null);
                    line += "y_Vector: ";
                    line = line + yV.X.ToString() + " " + yV.Y.ToString() + " " + yV.Z.ToString();
                    line += Environment.NewLine;
                }
                else
                {
                    int interface_pile_id = -1;
                    if (usedForepolePileIDs.ContainsKey(pfp_prop))
                    {
                        // Index 0 is the skin joint material. Index 1 is the base material, which
                        // write_pile_properties adds only for properties with IsPile set, so an
                        // end-bearing spring needs such a property for index 1 to exist.
                        interface_pile_id = (!isEndBearingSpring) ? usedForepolePileIDs[pfp_prop][0] : usedForepolePileIDs[pfp_prop][1];
                    }

                    line += (p.eID + 1).ToString() + " ";
                    line += "type: spring ";
                    line += "material: pile" + (interface_pile_id + 1).ToString() + " ";
                    line += "e: " + (p.e_cxn.First() + 1).ToString() + " ";
                    line += "nodes: " + (p.nIDs.First() + 1).ToString() + " ";
                    //it takes the nIDs of the interfaces as its own node ids.
                    //these are used when assigning displacements
                    Vector3D xV = new Vector3D(pfpHeadLocation, pfpEndLocation);
                    // The spring's x axis is the unit direction from pile head to pile end; for
                    // example, head (0,0,0) and end (0,0,-5) give x: 0 0 -1.
                    xV.Normalize();
                    line += "x: " + xV.X.ToString() + " " + xV.Y.ToString() + " " + xV.Z.ToString() + " ";
                    line += "length: " + (p as PFPInterfaceElement).length.ToString() + " ";

                    Point3D s_l = pfpHeadLocation;
                    Point3D e_l = pfpEndLocation;
                    var Tmax = get_pfp_element_traction(s, p, pfp_prop, s_l, e_l, isEndBearingSpring);

                    line += "Tmax: " + Tmax.ToString() + " ";
                    line += "iGroup: " + 1 + " ";
                    line += Environment.NewLine;
                }
            }
            else if (p is PFPConnectionElement connectionElement)
            {
                int interface_pile_id = -1;
                //assuming that each PFPData is only used for piles
                interface_pile_id = usedForepolePileIDs[pfp_prop].First();

                line += (p.eID + 1).ToString() + " ";
                line += "type: " + (pfp_prop.Connection == ConnectionType.HINGED ? "hinge" : "rigid") + " ";
                line += "material: pile" + (interface_pile_id + 1).ToString() + " ";
                // A liner element found for the connection face takes precedence over the first
                // connected element; a result of 0 or less falls back to e_cxn.
                var match_liner = femsh.SupportElements.GetLinerElementNumber(connectionElement.face_cnx, connectionElement.linerlayer_or_interface_guid);
                if(match_liner>0)
                    line += "e: " + (match_liner +1).ToString() + " ";
                else
                    line += "e: " + (p.e_cxn.First() + 1).ToString() + " ";
                line += "nodes: " + (p.nIDs.First() + 1).ToString() + " ";
                // fixity follows the type: 0 for a hinge and 1 for a rigid connection.
                line += "fixity: " + (pfp_prop.Connection == ConnectionType.HINGED ? "0" : "1") + " ";
                line += Environment.NewLine;
            }
            return new Tuple<string, List<Tuple<int, Point3D>>>(line, load);
        }

        /// <summary>
        /// this method areturns the maximum pile traction which will be used when writing an Abaqus compute file.
        /// Returns the maximum interaction between two FEM formulations at a node
        /// </summary>
        private double get_pfp_element_traction(Stage s, IPFPElement p, PFPData pfp_prop, Point3D pfpHeadLocation,
                                                Point3D pfpEndLocation, bool isEndBearingSpring)
        {
            double Tmx = 0;

            //quits if not a piecewise linear element.
            if (!(p is PFPInterfaceElement))
            {
                return Tmx;
            }
            PFPInterfaceElement piecewiseLinearElement = p as PFPInterfaceElement;

            // End-bearing springs get 1 under both the linear and the multilinear rule. C-phi skin
            // resistance gives 0 here, and its cohesion and angle are written in the pile material
            // instead.
            switch (pfp_prop.SkinResistance)
            {
                case SkinResistanceType.LINEAR:
                    //varies linearly from top to bottom, so this is an appropriate assumption to get the maximum
                    double top_trac = pfp_prop.MaxTractionTopAtStage(s);
                    double bot_trac = pfp_prop.MaxTractionBottomAtStage(s);

                    //find the average location of this element
                    Point3D elem_loc = p.nodes.First();
                    // An individual element is placed at the midpoint of its first two nodes and a
                    // spring at its first node; any other type keeps the first node.
                    if (piecewiseLinearElement.type == PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL)
                    {
                        Point3D local_p1 = p.nodes[0];
                        Point3D local_p2 = p.nodes[1];
                        elem_loc = (local_p1 + local_p2) / 2;
                    }
                    else if (piecewiseLinearElement.type == PFPInterfaceElement.PFPInterfaceType.SPRING)
                    {
                        elem_loc = p.nodes.First();
                    }
                    if (isEndBearingSpring)
                    {
                        Tmx = 1.0;
                    }
                    else
                    {
                        // Skin traction runs linearly from bot_trac at the pile end to top_trac at
                        // the head, by distance from the end. Example: top 10, bottom 4, a pile 8
                        // long and an element 2 from the end give (10-4)*2/8+4 = 5.5. Head and end
                        // must be distinct points, since a zero length gives NaN or infinity in
                        // double division.
                        Tmx = ((top_trac - bot_trac) * elem_loc.DistanceTo(pfpEndLocation) /
                        pfpHeadLocation.DistanceTo(pfpEndLocation)) + bot_trac;
                    }

                    break;
                case SkinResistanceType.CANDPHI:
                    Tmx = 0.0;
                    break;
                case SkinResistanceType.MULTILINEAR:
                    //find the average location of this element
                    Point3D local_p = p.nodes.First();

                    if (piecewiseLinearElement.type == PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL)
                    {
                        Point3D local_p1 = p.nodes[0];
                        Point3D local_p2 = p.nodes[1];
                        local_p = (local_p1 + local_p2) / 2;
                    }
                    else if (piecewiseLinearElement.type == PFPInterfaceElement.PFPInterfaceType.SPRING)
                    {
                        local_p = p.nodes.First();
                    }
                    // Unlike the linear rule, distance here is measured from the pile head. The
                    // multilinear value at that distance is then scaled by the stage's multilinear
                    // factor.
                    double elemDistance = local_p.DistanceTo(pfpHeadLocation);

                    if (isEndBearingSpring)
                    {
                        Tmx = 1;
                    }
                    else
                    {
                        Tmx = PiecewiseLinearInterpolation.interpolatePieceWiseLinearFunction(pfp_prop.MultiLinearProps, elemDistance) * pfp_prop.StageFactors[s].MultiLinear_MultiLinear;
                    }
                    break;
            }
            return Tmx;
        }
        /// <summary>
        /// Writes the pile joint materials for stage s. At the first stage every property in
        /// usedForepolePile is written and numbered in turn: each gets a skin material id and, when
        /// IsPile is set, a base material id right after it, both stored in usedForepolePileIDs.
        /// Later stages write only the properties listed for that stage and reuse the stored ids.
        /// Example: piles A and B, then a non-pile C, get ids 0 and 1, 2 and 3, and 4, written as
        /// material 1 to 5.
        /// </summary>
        private void write_pile_properties(Stage s)
        {
            int pileID = 0;
            #region properties approach 1
            Stage s_first = project.Stages.First();
            //since the engineering properties are defined at the beginning of the compute file,
            //all interfaces are created at once for the first compute file. This creates a very large file.
            if (s != s_first)
            {
                // After the first stage, a stage with no pile entry writes nothing, which also
                // ensures that stage_to_usedPiles[s] exists in the loop below.
                if (!stage_to_usedPiles.ContainsKey(s))
                {
                    return;
                }
            }

            if (!usedForepolePile.Any())
            {
                return;
            }

            fw.WriteLine("pile material types:");

            foreach (PFPData prop in usedForepolePile)
            {
                if (s == s_first || stage_to_usedPiles[s].Contains(prop))
                {

                    if (s != s_first)
                    {
                        pileID = usedForepolePileIDs[prop][0];
                    }

                    string sline = "material " + (pileID + 1).ToString() + ":";
                    string sline_p1 = " formulation: joint";
                    sline_p1 = sline_p1 + " kn: " + prop.NormalStiffnessAtStage(s).ToString() +
                        " ks: " + prop.ShearStiffnessAtStage(s).ToString();

                    //in pile 1 add the skin resistance information.
                    //Resistance of the soil at the skin of the pile

                    string sline_p2 = " failure:";
                    double perimeter = 0;
                    // A perimeter under 1e-9 counts as unset and is replaced by 2*sqrt of the beam
                    // area; for example, area 0.04 gives 2*0.2 = 0.4.
                    if(prop.CAndPhiExposedPerimeterAtStage(s) < 1e-9)
                    {
                        perimeter = 2 * Math.Sqrt(prop.BeamMaterial.Area);
                    }
                    else
                    {
                        perimeter = prop.CAndPhiExposedPerimeterAtStage(s);
                    }
                    switch (prop.SkinResistance)
                    {
                        case SkinResistanceType.LINEAR:
                            //in pile 1 add the skin resistance information.
                            //Resistance of the soil at the skin of the pile

                            sline_p2 = sline_p2 + " Linear" +
                                       "  perimeter: " + perimeter.ToString();

                            break;

                        case SkinResistanceType.CANDPHI:
                            sline_p2 = sline_p2 + " Mohr" +
                                    "  cohesion: " + prop.CohesionAtStage(s).ToString() + " angle: " + prop.FrictionAngleAtStage(s).ToString() +
                                    " cutOff: " + (prop.HasShearResistanceCutoff? prop.ShearResistanceCutoffAtStage(s) : 0).ToString() +
                                    " cohesion_res: " + prop.ResidualCohesionAtStage(s).ToString()
                                    + " angle_res: " + prop.ResidualFrictionAngleAtStage(s).ToString() +
                                    " perimeter: " + perimeter.ToString();
                            break;
                        case SkinResistanceType.MULTILINEAR:

                            sline_p2 = sline_p2 + " Multi_Linear" +
                                       "  perimeter: " + perimeter.ToString();
                            break;
                        default:
                            break;
                    }
                    
                    //Resistance assumed at the pile tip
                    if (s == s_first)
                    {
                        // Ids are assigned only at the first stage, and this Add needs
                        // usedForepolePileIDs to already hold a list for prop.
                        usedForepolePileIDs[prop].Add(pileID);
                        pileID++;

                    }
                    if (prop.IsPile)
                    {
                        if (s != s_first)
                        {
                            pileID = usedForepolePileIDs[prop][1];
                        }

                        // The base material uses the base normal stiffness with the same shear
                        // stiffness as the skin joint, and writes the base force resistance as
                        // both the capacity and the residual capacity.
                        sline_p2 = sline_p2 + Environment.NewLine + "material " + (pileID + 1).ToString() + ":" +
                                            Environment.NewLine + " formulation: joint" +
                                            " kn: " + prop.BaseNormalStiffnessAtStage(s).ToString() +
                                            " ks: " + prop.ShearStiffnessAtStage(s).ToString() + Environment.NewLine +
                                            " failure: base" +
                                            " baseCapacity: " + prop.BaseForceResistanceAtStage(s).ToString() +
                                            " baseCapacityRes: " + prop.BaseForceResistanceAtStage(s).ToString() +
                                            " area: " + prop.BeamMaterial.AreaAtStage(s).ToString();

                        if (s == s_first)
                        {
                            usedForepolePileIDs[prop].Add(pileID);
                            pileID++;
                        }
                    }

                    // Three writes are made per property: the material header, the joint stiffness
                    // line and the failure line, which for piles also holds the whole base
                    // material block.
                    fw.WriteLine(sline);
                    fw.WriteLine(sline_p1);
                    fw.WriteLine(sline_p2);
                }
            }
            fw.WriteLine();
            #endregion
        }

        /// <summary>
        /// Writes the seismic vector for stage s when its length is above 1e-10 and the seismic
        /// start stage has been reached. Even then it is written only at the start stage itself, or
        /// at stages listed in the stage factors when those are used, since &amp;&amp; binds
        /// tighter than ||. Every other stage gets no seismic line.
        /// </summary>
        private void write_seismic_loading(Stage s)
        {
            RS3SeismicLoading sl = project.SeismicLoad;
            Vector3D seis_vec = sl.SeismicVector(s);

            if (Math.Abs(seis_vec.Length) > 1e-10
                && project.lessThanOrEqual(sl.StartStage, s))
            {
                if (s == sl.StartStage
                    || sl.UseStageFactors && sl.StageFactors.ProjectContainsStage(s))
                {                  
                    fw.WriteLine("seismic:  " + seis_vec.X.ToString() + " " + seis_vec.Y.ToString() + " " + seis_vec.Z.ToString());
                }
            }
        }
        #endregion
    }
}
