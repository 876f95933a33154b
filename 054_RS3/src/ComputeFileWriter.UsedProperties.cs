using LORRAVIA;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using EntityOperators;
using Tooler;
using System.Runtime.CompilerServices;
using CM2Util;

#if BLOCKMODEL
using BlockMesherStrategies;
#endif

namespace RS3 {
    public partial class ComputeFileWriter {
        private void initialize_used_properties(bool initializeStressForRu, bool isResults=false) {
            RS3Project p = this.project;

            usedSolidMaterials = get_used_solid_materials(p,isResults).ToList();
            foreach (MaterialData mat in usedSolidMaterials)
            {
                if (is_material_anisotropic_surface(mat))
                {
                    var general = mat.Strength as GeneralizedAnisotropicStrength;
                    if (general != null)
                    {
                        var points = _anisotropic_functions[general.SelectedFunctionID].DataPoints.WhereInstanced<GeneralizedAnisotropicPoint>();
                        foreach (var point in points)
                        {
                            if (!usedAnisotropicSurfaceID.ContainsKey(point.SurfaceID))
                            {
                                usedAnisotropicSurfaceID.Add(point.SurfaceID, usedAnisotropicSurfaceID.Count);
                            }
                        }
                    }
                    else
                    {
                        var aniso = mat.Strength as AnisotropicLinearStrength;
                        if (aniso != null)
                        {
                            if (!usedAnisotropicSurfaceID.ContainsKey(aniso.SelectedSurfID))
                            {
                                usedAnisotropicSurfaceID.Add(aniso.SelectedSurfID, usedAnisotropicSurfaceID.Count);
                            }
                            continue;
                        }

                        var snowden = mat.Strength as SnowdenAnisotropicLinearStrength;
                        if(snowden!= null)
                        {
                            if (!usedAnisotropicSurfaceID.ContainsKey(snowden.SelectedSurfID))
                            {
                                usedAnisotropicSurfaceID.Add(snowden.SelectedSurfID, usedAnisotropicSurfaceID.Count);
                            }
                        }
                    }
                }
            }

            // we need to keep track of materials base on multi-yield
            usedSolidBaseMaterials = new List<Tuple<MaterialData, MaterialData>>();
            foreach (var mat_1 in usedSolidMaterials)
            {
                IMultiYieldGeneralSurfaceStrength multiStr = mat_1.Strength as IMultiYieldGeneralSurfaceStrength;
                if (multiStr != null)
                {
                    var base_mat = multiStr.ConstructJoints(project);
                    if(base_mat != null)
                        foreach(var mat_2 in base_mat)
                        {
                            usedSolidBaseMaterials.Add(new Tuple<MaterialData, MaterialData>(mat_1,mat_2));
                        }
                }
            }

            ssrAreas = p.RS3ModelGraph.getSSRAreaLeaves();
            if (!ssrAreas.Any()) {
                ssrAreas = p.RS3ModelGraph.getSSRExclusionAreaLeaves();
            }
            if (p.SSRSetting.SRF_is_on && ssrAreas.Any()) {
                var matTreeOffset = usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x=>x.Item2)).ToList().Count;
                var materialNeedCopy = new List<MaterialData>();
                foreach (var mat in usedSolidMaterials) {
                    if (mat.IsBlockModel) continue;
                    materialNeedCopy.Add(mat);

                    MaterialData ssrMat = new MaterialData(project);
                    ssrMat.copyProperties(mat);
                    ssrMat.Strength.IsPlastic = false;
                    if (mat?.Strength is IMultiYieldGeneralSurfaceStrength) {
                        (ssrMat.Strength as IMultiYieldGeneralSurfaceStrength).IsImplicitSSRMaterial = true;
                    }
                    var kvp = new Tuple<int, MaterialData>(materialNeedCopy.IndexOf(mat) + matTreeOffset, ssrMat);
                    usedSolidMaterials_to_ssrSolidMaterials.Add(mat, kvp);
                }
            }

            // Write stage factor
            foreach (var mat_3 in usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)))
            {
                if (mat_3.ApplyStageFactors || mat_3.UseGWStageFactors)
                {
                    if (mat_3.StageFactors.StageValues.Any())
                    {
                        List<MaterialData> mats_with_stage_fac = GetParentMaterials(mat_3);
                        mats_with_stage_fac.Add(mat_3);
                        foreach (var kvp in mat_3.StageFactors.OrderedStageValues())
                        {
                            var stage = kvp.Key;
                            foreach (var used_mat in mats_with_stage_fac)
                            {
                                if (stage_to_usedSolidMaterial.ContainsKey(stage))
                                {
                                    stage_to_usedSolidMaterial[stage].Add(used_mat);
                                }
                                else
                                {
                                    stage_to_usedSolidMaterial.Add(stage, new HashSet<MaterialData> { used_mat });
                                }
                            }
                        }
                    }
                } else if (mat_3.ApplyUserDefinedMaterialStageFactors && mat_3.UserDefinedMaterialStageFactors.StageValues.Any())
                {
                    // Record the stages of materials that has been swapped in using userDefined stage factors.
                    foreach (var kvp in mat_3.UserDefinedMaterialStageFactors.OrderedStageValues())
                    {
                        HashSet<MaterialData> stage_mats;
                        if (!stage_to_usedSolidMaterial.TryGetValue(kvp.Key, out stage_mats))
                        {
                            stage_mats = new HashSet<MaterialData>();
                            stage_to_usedSolidMaterial.Add(kvp.Key, stage_mats);
                        }
                        stage_mats.Add(mat_3);
                    }
                } 
            }


            // Write liners
            var usedLinings = p.PropertyLibrary.Where(
                    q => p.GeomGraph.GeometryNodeEnumerator.OfType<LinerGeometryNode>().Any(
                        lgn => (((PropertyApplicatorNode)lgn.ParentOperation as LinerOperationNode).AppliedProperty.ID == q.ID)
                    )
                ).OfType<LiningData>().ToList();

            var usedLL = new HashSet<LinerLayerData>();
            var usedLI = new HashSet<InterfaceData>();

            var surfInterfaces = new HashSet<InterfaceData>();

            usedLinings.ForEach(l =>
            {
                foreach (var ci in l.Composition)
                {
                    var ll = ci.Item as LinerLayerData;
                    if (ll != null && !ll.IsRelativeStagingOn())
                        usedLL.Add(ci.Item as LinerLayerData);
                    else if (ci.Item is InterfaceData)
                        usedLI.Add(ci.Item as InterfaceData);
                }
            });

            // Add used surface interfaces
            foreach (var jn in p.GeomGraph.GeometryNodeEnumerator.OfType<JointSurfaceGeometryNode>().Where(jn => jn.InterfaceProperty != null))
            {
                usedLI.Add(jn.InterfaceProperty);
                surfInterfaces.Add(jn.InterfaceProperty);  
            }


            this.usedLinerLayers = usedLL.ToList();
            this.usedInterfaces = usedLI.ToList();

            if (p.SSRSetting.SRF_is_on && ssrAreas.Any()) {
                int interfaceTreeOffset = this.usedInterfaces.Count;

                foreach (var used_interface in surfInterfaces) {
                    var newInterface = new LORRAVIA.InterfaceData(used_interface, project);
                    newInterface.InterfaceTypeIndex = InterfaceType.MOHR_COULOMB;
                    var kvp = new Tuple<int, LORRAVIA.InterfaceData>(interfaceTreeOffset, newInterface);
                    usedInterfaceData_to_ssrInterfaceData.Add(used_interface, kvp);
                    interfaceTreeOffset++;
                }
            }

            this.usedRelativeLiners.Clear();

            var lgn_uid = p.GeomGraph.GeometryNodeEnumerator.OfType<LinerGeometryNode>().Where(
                lgn => 
                {
                    if ((lgn.ParentOperation as LinerOperationNode)?.AppliedProperty is LiningData lridat) 
                        return lridat.Composition.Any(c => (c.Item as LinerLayerData)?.IsRelativeStagingOn()==true);
                    return false;
                }).Select(
                    lgn => Tuple.Create(lgn.UID, ((PropertyApplicatorNode)lgn.ParentOperation as LinerOperationNode).AppliedProperty.ID)
                ).ToList();

            var propLib = p.PropertyLibrary.ToDictionary(cil => cil.ID);

            var globalLinerID = usedLinerLayers.Count;

            foreach (var (id, ie) in lgn_uid)
            {
                var node = p.GeomGraph.getNodeFromID(id);

                if (node != null && node is LinerGeometryNode lgn && lgn.ParentOperation is LinerOperationNode op && propLib.ContainsKey(ie) && propLib[ie] is LiningData ld)
                {
                    var parent_install = op.Duration.InstallationStage;
                    var parent_removal = op.Duration.RemovalStage;

                    var lastStage = p.Stages.Last();
                    
                    for (int i = 0; i < ld.Composition.Count; i++)
                    {
                        var ci = ld.Composition[i];
                        var ll = ci.Item as LinerLayerData;

                        if (ll != null)
                        {
                            var addStage = ci.InstallationStage(parent_install, parent_removal);
                            var removeStage = ci.RemovalStage(parent_install, parent_removal);

                            if (addStage == RS3Stage.BEFORE_FIRST || addStage == RS3Stage.AFTER_LAST) 
                                continue;

                            usedRelativeLiners.Add((addStage, id, ll, i, globalLinerID));

                            foreach (var key in ll.RelativeStageFactors.Keys)
                            {
                                if (key > 0)
                                {
                                    var kvpStage = project.plus(addStage, key);
                                    if (kvpStage == RS3Stage.BEFORE_FIRST || kvpStage == RS3Stage.AFTER_LAST || project.lessThanOrEqual(removeStage, kvpStage)) 
                                        continue;

                                    if (!stage_to_usedRelativeLiners.ContainsKey(kvpStage))
                                    {
                                        stage_to_usedRelativeLiners[kvpStage] = new HashSet<int>();
                                    }
                                    stage_to_usedRelativeLiners[kvpStage].Add(globalLinerID);
                                }
                            }
                            globalLinerID++;
                        }
                    }
                }
            }
            this.usedBolts = p.UsedProperties.OfType<RS3BoltData>().ToList();
            this.usedBeams = p.UsedProperties.OfType<LORRAVIA.BeamData>().ToList();
            this.usedForepolePile = p.UsedProperties.OfType<LORRAVIA.PFPData>().ToList();
            foreach (var pile in usedForepolePile)
            {
                if (!usedForepolePileIDs.ContainsKey(pile))
                {
                    usedForepolePileIDs.Add(pile, new List<int>());
                }
            }

            foreach (var bolt in usedBolts)
            {
                var bolt_index = usedBolts.IndexOf(bolt);
                if (bolt.BoltType == BoltType.TIEBACK_BOLT || bolt.BoltType == BoltType.SWELLEX_BOLT ||
                    bolt.BoltType == BoltType.PLAIN_STRAND_CABLE)
                {
                    if (!usedBoltMatIdx_to_usedBoltInterfaceIdx.ContainsKey(bolt_index))
                    {
                        var next_bolt_interface_idx = usedBoltMatIdx_to_usedBoltInterfaceIdx.Count();
                        usedBoltMatIdx_to_usedBoltInterfaceIdx.Add(bolt_index, next_bolt_interface_idx);
                    }
                }
            }

            foreach (var pile in usedForepolePile)
            {
                if (pile.StageProperties && pile.StageFactors.StageValues.Any())
                {
                    foreach (var kvp in pile.StageFactors.OrderedStageValues())
                    {
                        var stage = kvp.Key;
                        if (stage_to_usedPiles.ContainsKey(stage))
                        {
                            stage_to_usedPiles[stage].Add(pile);
                        }
                        else
                        {
                            stage_to_usedPiles.Add(stage, new List<PFPData> { pile });
                        }
                    }
                }
            }

            foreach (var beam in this.usedBeams)
            {
                if (beam.StageProperties && beam.StageFactors.StageValues.Any())
                {
                    foreach (var kvp in beam.StageFactors.OrderedStageValues())
                    {
                        var stage = kvp.Key;

                        if (stage_to_usedBeams.ContainsKey(stage))
                        {
                            stage_to_usedBeams[stage].Add(beam);
                        }
                        else
                        {
                            stage_to_usedBeams.Add(stage, new List<BeamData> { beam });
                        }
                    }
                }
            }

            foreach (var lr in this.usedLinerLayers)
            {
                if (lr.IsStagePropOn && lr.StageFactors.StageValues.Any())
                {
                    foreach (var kvp in lr.StageFactors.OrderedStageValues())
                    {
                        var stage = kvp.Key;

                        if (stage_to_usedLinerLayers.ContainsKey(stage))
                        {
                            stage_to_usedLinerLayers[stage].Add(lr);
                        }
                        else
                        {
                            stage_to_usedLinerLayers.Add(stage, new List<LinerLayerData> { lr });
                        }
                    }
                }
            }

            foreach (var inter in this.usedInterfaces)
            {
                if (inter.IsStaged && inter.StageFactors.StageValues.Any())
                {
                    foreach (var kvp in inter.StageFactors.OrderedStageValues())
                    {
                        var stage = kvp.Key;

                        if (stage_to_usedInterfaces.ContainsKey(stage))
                        {
                            stage_to_usedInterfaces[stage].Add(inter);
                        }
                        else
                        {
                            stage_to_usedInterfaces.Add(stage, new List<InterfaceData> { inter });
                        }
                    }
                }
            }

            if (initializeStressForRu)
            {
                var mesh = p.GetFEMesh;
                var globalList = p.RS3ModelGraph.FEMeshNode.Parents.First().Parents.Cast<GeometryNode>().ToList();
                var staged_ele = new HashSet<int>();
                foreach (var stage in p.Stages)
                {
                    foreach (var geoNode in globalList)
                    {
                        var prop = geoNode.AppliedProperties[stage];
                        var ph = project.GetPhreaticCondition(geoNode, stage);
                        if (ph != null && ph.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE && ph.UserDefinedType == PhreaticCondition.ParameterType.RU)
                        {
                            var eleIDs = mesh.GetMeshElements(geoNode.UID);
                            for (var i=0; i < eleIDs.Count();i ++) staged_ele.Add(eleIDs[i]);
                        }
                    }
                }

                List<int> used_elements_for_ru = staged_ele.ToList();
                initial_stress_bulder_for_Ru = new StressBuilderForRU(project);
                initial_stress_bulder_for_Ru.Configure(false, used_elements_for_ru);
            }

            usedGWBCProperties = p.UsedProperties.OfType<GWBCData>().ToList();
            foreach (GWBCGeometryNode gn in this.gwBC)
            {
                if (gn.AppliedOn == EntityLevel.FACE || gn.AppliedOn == EntityLevel.EDGE)
                {
                    var prop = ((gn.ParentOperation as PropertyApplicatorNode).AppliedProperty as GWBCData);
                    var pos = this.usedGWBCProperties.IndexOf(prop);

                    if (prop.type == GWBCType.UnknownElementFormulation || IsSeepageInfiltration(prop))
                    {
                        switch (gn.AppliedOn)
                        {
                            case EntityLevel.VERTEX:
                                continue;
                            case EntityLevel.FACE:
                                {
                                    if (usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.ContainsKey(pos))
                                        continue;
                                    var next_element_idx = usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.Count();
                                    usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.Add(pos, next_element_idx);
                                }
                                break;
                            case EntityLevel.EDGE:
                                {
                                    if (!usedGWBCLinePropIdx_to_usedWickDrainMatIdx.ContainsKey(pos))
                                    {
                                        var next_element_idx = usedGWBCLinePropIdx_to_usedWickDrainMatIdx.Count();
                                        usedGWBCLinePropIdx_to_usedWickDrainMatIdx.Add(pos, next_element_idx);
                                    }
                                }
                                break;
                        }
                    }
                }
            }


            string region_groupd_id;
            IReadOnlyList<GeometryNode> solid_regions, plain_regions;
            p.RS3ModelGraph.GetDominantPlasticRegion(out region_groupd_id, out solid_regions, out plain_regions);

            int in_regs_offset = usedSolidMaterials.Count() + usedSolidBaseMaterials.Count();
            var usedRelativeLinerStages = usedRelativeLiners.Select(lnr => Tuple.Create(lnr.Item5, lnr.Item3, lnr.Item1)).ToList();
            _PlasticStudyRegion = new ComputeFilePlasticStudyRegion(p, region_groupd_id, solid_regions, plain_regions, in_regs_offset, 
                usedSolidMaterials, this.usedInterfaces, this.usedLinerLayers, usedRelativeLinerStages, this.usedBeams);


            if (_IsHybridMesh){

                var higherOrderNodes = p.RS3ModelGraph.getLeaves().Cast<GeometryNode>().Where(n => n is HigherOrderElementsRegionNode).ToList();
                var dynamicBCNodes = p.RS3ModelGraph.getLeaves().Cast<GeometryNode>().Where(n => n is DynamicBCGeometryNode && p.DynamicSetting.is_dynamic_on).ToList();
                _HigherOrderRegion = new ComputeFileHigherOrderRegion(p, higherOrderNodes, dynamicBCNodes);
            }
           }
    }
}
