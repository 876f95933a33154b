/*
 * Writes the material sections of one stage's compute file: wick drain plane and line types, plate
 * materials for liner layers, and joint materials for interfaces. Each material becomes text lines
 * sent to the shared writer fw: a "material N: name" line, a " formulation:" line with stiffness
 * and geometry values, and a " failure:" line with the constitutive model. Liner values are
 * evaluated either at the absolute stage through stage factors, or through the number of stages
 * since the liner was installed. The instance's used-property lists and stage maps decide which
 * materials appear. In those liner and wick writers, the first stage writes every used item, while
 * later stages write only the items their maps list.
 */
using LORRAVIA;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Graphics;
using System.Runtime.InteropServices;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        #region WriteLiningProperty
        //wickplane properties will be created for each GWBC material property that will be in use
        void write_wick_drain_unknownBC_properties(Stage s)
        {
            // Later stages return at once and write nothing, so the wick types written in the
            // first stage are the only ones the file gets.
            if(s != project.Stages.First())
            {
                return; //wick material properties are initial
            }
            // A null project, model graph or leaf list makes gwbc_nodes null instead of throwing,
            // and the checks below treat null as having no nodes.
            IEnumerable<GWBCGeometryNode> gwbc_nodes = project?.RS3ModelGraph?.getLeaves(false)?.OfType<GWBCGeometryNode>();
            // Keeps end nodes whose parent operation is a PropertyApplicatorNode applying GWBCData
            // that counts as seepage infiltration. The query is lazy, so each Any() call below
            // runs it again.
            var gwbc_seepage_infiltration_nodes = gwbc_nodes?.Where(bc => bc.IsEndNode() && (bc.ParentOperation as PropertyApplicatorNode)?.AppliedProperty is GWBCData gwbcData && IsSeepageInfiltration(gwbcData));

            // A null gwbc_seepage_infiltration_nodes counts as having no seepage infiltration
            // nodes. When both maps are empty and there are no
            // seepage infiltration nodes, nothing is written, not even a header.
            if (!usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.Any()
                && !usedGWBCLinePropIdx_to_usedWickDrainMatIdx.Any()
                && (gwbc_seepage_infiltration_nodes == null || !gwbc_seepage_infiltration_nodes.Any()))
            {
                return;
            }

            // Each tuple holds the three output lines of one material, in the order name,
            // formulation and failure.
            List<Tuple<string, string, string>> wickplanetypes = new List<Tuple<string, string, string>>();
            List<Tuple<string, string, string>> wicklinetypes = new List<Tuple<string, string, string>>();

            // A plane property qualifies when its type is UnknownElementFormulation or it is
            // seepage infiltration; other entries of the map produce nothing.
            foreach (var prop_idx in this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx)
            {
                GWBCData wickdrain = this.usedGWBCProperties[prop_idx.Key];
                if (wickdrain.type == GWBCType.UnknownElementFormulation
                    || IsSeepageInfiltration(wickdrain))
                {
                    string name = "material ";
                    string formulation = " formulation:";
                    string constitutive_model = " failure:";
                    // The material number is the mapped wick drain index plus one, found through
                    // the property's position in usedGWBCProperties. A map value of 0 gives
                    // "material 1:".
                    name += (this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx[this.usedGWBCProperties.IndexOf(wickdrain)]+1).ToString() + ":";
                    // Thickness and pressure are always 0, so wickplane materials differ only in
                    // their number; the line reads " formulation: wickplane thickness: 0 pressure:
                    // 0".
                    formulation += " wickplane" + " thickness: " + 0
                        + " pressure: " + 0;
                    constitutive_model += " Elastic";
                    wickplanetypes.Add(new Tuple<string, string, string>(name, formulation, constitutive_model));
                }
            }

            // wickplane to gee wickdrain like those with seepage infiltration
            if (gwbc_seepage_infiltration_nodes != null
                && gwbc_seepage_infiltration_nodes.Any()
                && !wickplanetypes.Any())
            {
                // This fallback applies when seepage infiltration nodes exist but no plane
                // property qualified above. It adds one wickplane material numbered 1, so the
                // wickplane section is still written.
                const string name = "material 1:";
                const string formulation = " formulation: wickplane thickness: 0 pressure: 0";
                const string constitutive_model = " failure: Elastic";

                wickplanetypes.Add(new Tuple<string, string, string>(name, formulation, constitutive_model));
            }

            foreach (var prop_idx in this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx)
            {
                GWBCData wickdrain = this.usedGWBCProperties[prop_idx.Key];
                // Line properties qualify only with UnknownElementFormulation; seepage
                // infiltration alone adds no wickline.
                if (wickdrain.type == GWBCType.UnknownElementFormulation)
                {
                    
                    string name = "material ";
                    string formulation = " formulation:";
                    string constitutive_model = " failure:";
                    name += (this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx[this.usedGWBCProperties.IndexOf(wickdrain)]+1).ToString() + ":";
                    formulation += " wickline" + " diameter: " + 0
                        + " pressure: " + 0;
                    constitutive_model += " Elastic";
                    wicklinetypes.Add(new Tuple<string, string, string>(name, formulation, constitutive_model));
                }
            }

            // A section is written only when it has entries: a header, three lines per material
            // and a blank separator. The plane section always comes before the line section.
            if (wickplanetypes.Any())
            {
                fw.WriteLine("wickplane types:");
                for (int i = 0; i < wickplanetypes.Count(); i++)
                {
                    fw.WriteLine(wickplanetypes[i].Item1);
                    fw.WriteLine(wickplanetypes[i].Item2);
                    fw.WriteLine(wickplanetypes[i].Item3);
                }
                fw.WriteLine();
            }


            if (wicklinetypes.Any())
            {
                fw.WriteLine("wickline types:");
                for (int i = 0; i < wicklinetypes.Count(); i++)
                {
                    fw.WriteLine(wicklinetypes[i].Item1);
                    fw.WriteLine(wicklinetypes[i].Item2);
                    fw.WriteLine(wicklinetypes[i].Item3);
                }
                fw.WriteLine();
            }
        }

        //each liner layer used will have a liner material property
        //each relative liner layer used in each stage will have a liner relative material property
        void write_lining_properties(Stage s)
        {
            // Order matters here. write_liner_properties_with_relative_staging writes the "plate
            // material types:" header only when write_linerlayer_properties did not, so the latter
            // must run first. Unlike ||, the |= operator evaluates every call, so all four writers
            // run even after one has produced output.
            bool haditems = false;
            //global liner layers are defined in all stages
            haditems |= write_linerlayer_properties(s);

            //other than initial stage, any layer defined at a given stage will contain a relative liner
            haditems |= write_liner_properties_with_relative_staging(s);

            //plastic region
            haditems |= write_plastic_region_liner_properties(s);
            // The two plastic region writers print no header of their own; their records follow
            // whatever header the calls above wrote.
            haditems |= write_plastic_region_relative_liner_properties(s);

            // One blank line closes the whole plate block, and only when at least one writer wrote
            // something.
            if (haditems)
            {
                fw.WriteLine();
            }
        }
        bool write_linerlayer_properties(Stage s)
        {
            // A later stage writes only when it has an entry in stage_to_usedLinerLayers; the
            // first stage always passes this gate.
            if (s != project.Stages.First() && !stage_to_usedLinerLayers.ContainsKey(s))
            {
                return false;
            }

            // Once the gate passes and some layer is used, the header is written and true is
            // returned. This happens even if, in a later stage, no layer is in that stage's set.
            bool hasItems = usedLinerLayers.Any();

            if (!hasItems)
            {
                return false;
            }

            fw.WriteLine("plate material types:");
            foreach (var layerdata in usedLinerLayers)
            {
                // The material number is the layer's position in usedLinerLayers, not a count of
                // written layers, so a layer keeps one number in every stage. Example: the third
                // used layer, present in stage 4, is written as "material 3: ...".
                if (s == project.Stages.First() || stage_to_usedLinerLayers[s].Contains(layerdata))
                {
                    (string name, string formulation, string constitutive_model) = GetLinerProperty(s, layerdata, usedLinerLayers.IndexOf(layerdata));
                    fw.WriteLine(name);
                    fw.WriteLine(formulation);
                    fw.WriteLine(constitutive_model);
                }
            }
            return true;
        }
        /// <summary>
        /// Builds one liner layer's lines at absolute stage s, reading every staged value through
        /// StageFactors and IsStagePropOn. Spaces in the name become underscores, and a non-empty
        /// suffix is added after another underscore. Example: index 0, name "Shot crete" and suffix
        /// "Plastic" give "material 1: Shot_crete_Plastic". A layer type outside the three cases
        /// leaves formulation and failure with only their prefixes.
        /// </summary>
        Tuple<string, string, string> GetLinerProperty(Stage s, LinerLayerData layerdata, int linerlayeridx, string name_suffix = "")
        {
            //move pplate to material section
            var project = this.project;
            string name = "material " + (linerlayeridx + 1) + ": " + layerdata.Name.Replace(" ", "_") + (string.IsNullOrEmpty(name_suffix) ? "" : "_" + name_suffix);
            string formulation = " formulation:";
            string constitutive_model = " failure:";
            switch (layerdata.LayerType)
            {
                case LinerLayerType.STANDARD:
                    // The as cast gives null unless LayerTypeProps is a StandardLinerLayer, so the
                    // props object must agree with LayerType. rhoS is unit weight divided by the
                    // gravity magnitude; for example, 24 with gravity 9.81 gives about 2.45.
                    var layer_props = layerdata.LayerTypeProps as StandardLinerLayer;
                    //calculate E, nu, thickness, Mohr params based on stage factors and their map
                    formulation += " isotropicPlate E: " + layer_props.ElasticYoungsModulusAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " nu: " + layer_props.ElasticPoissonsRatioAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " rhoS: " + (layer_props.Unit_weight / project.AnalysisSetting.GravityMagnitude());

                    // Thickness plates write one thickness value. Otherwise the section is written
                    // as area plus moment of inertia, so exactly one of the two geometry forms
                    // appears.
                    if (layer_props.Is_geometry_thickness)
                    {
                        formulation += " thickness: " + layer_props.getThickness(s, layerdata.StageFactors, layerdata.IsStagePropOn);
                    }
                    else
                    {
                        formulation += " area: " + layer_props.GeometryAreaAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                            + " inertia: " + layer_props.GeometryMomentOfInertiaAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn);
                    }
                    // Plastic layers get a Mohr line with shear strength Tau and peak and residual
                    // strengths in tension (Ty, Tyr) and compression (Sy, Syr); elastic layers get
                    // only " Elastic".
                    constitutive_model += layer_props.IsPlastic ?
                        " Mohr " + " Tau: " + layer_props.StrengthShearAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " Ty: " + layer_props.StrengthTensilePeakAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " Tyr: " + layer_props.StrengthTensileResidualAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " Sy: " + layer_props.StrengthCompressivePeakAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " Syr: " + layer_props.StrengthCompressiveResidualAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        : " Elastic";
                    // The body force flag goes on its own line inside the failure string, so a
                    // record with self weight spans four lines instead of three.
                    if (layer_props.Is_analysis_include_weight) //body force
                    {
                        constitutive_model += Environment.NewLine + " body: 1";
                    }
                    break;

                case LinerLayerType.GEOSYNTHETIC:
                    var geosynthetic = layerdata.LayerTypeProps as GeosyntheticLinerLayer;

                    // For geotextiles, only E, thickness and the two tensile strengths change with
                    // the stage; every other value is a constant.
                    formulation += " geotext E: " + geosynthetic.TensileModulusAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " nu: " + 0.2 //poisson ratio = 0.2 , no control from UI
                        + " rhoS: " + 0 //epsilon=N/AE. geotextile, user define tensile modulus instead of A---cross sectional area. 
                        + " thickness: " + geosynthetic.getThickness(s, layerdata.StageFactors, layerdata.IsStagePropOn);
                    constitutive_model += geosynthetic.IsPlastic ?
                        " Mohr " + " Tau: " + 0  //for bar the shear strength is not considered and it is set to 0
                        + " Ty: " + geosynthetic.TensileStrengthPeakAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " Tyr: " + geosynthetic.TensileStrengthResidualAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " Sy: " + 0 //load with compression is not considered so Sy = 0
                        + " Syr: " + 0 //load with compression is not considered so Syr = 0
                        : " Elastic";
                    break;


                case LinerLayerType.REINFORCED_CONCRETE:

                    // Reinforced concrete is written as an equivalent isotropic plate. The helpers
                    // reduce the composite section to one thickness, one modulus E and equivalent
                    // shear, compressive and tensile strengths, all at stage s.
                    var reinforced_concrete = layerdata.LayerTypeProps as ReinforcedConcreteLinerLayer;
                    double tyeq, syeq, tyreq, syreq, shreq;
                    double thickness;
                    double E;
                    double density;
                    //Compute equivalent elastic modulus
                    Units units = project.Units;
                    // The unit weight depends on the project units and, as in the standard case,
                    // is divided by the gravity magnitude for rhoS.
                    density = reinforced_concrete.get_unit_weight(s, layerdata.StageFactors, layerdata.IsStagePropOn, units);


                    // get equivalent strengths
                    reinforced_concrete.compute_equivalent_strength(out shreq, out syeq, out tyeq, out syreq, out tyreq,                // results
                                                                    s, layerdata.StageFactors, layerdata.IsStagePropOn, 1.0);  // inputs

                    // This call returns the equivalent thickness and E written below. The
                    // strengths from the call above have out order shear, Sy, Ty, Syr, Tyr, which
                    // differs from the written order Tau, Ty, Tyr, Sy, Syr.
                    reinforced_concrete.compute_equivalent_section(out thickness, out E, s, layerdata.StageFactors, layerdata.IsStagePropOn, 1.0, 1.0);

                    //feed the concrete as isotropic plate into the liner
                    formulation += " isotropicPlate E: " + E
                        + " nu: " + reinforced_concrete.ConcretePoissonsRatioAtStage(s, layerdata.StageFactors, layerdata.IsStagePropOn)
                        + " rhoS: " + (density / project.AnalysisSetting.GravityMagnitude());
                    formulation += " thickness: " + thickness;
                    constitutive_model += reinforced_concrete.IsPlastic ?
                       " Mohr " + " Tau: " + shreq
                        + " Ty: " + tyeq
                        + " Tyr: " + tyreq
                        + " Sy: " + syeq
                        + " Syr: " + syreq
                        : " Elastic";
                    if (reinforced_concrete.Is_analysis_include_weight) //body force
                    {
                        constitutive_model += Environment.NewLine + " body: 1";
                    }
                    break;
            }
            return Tuple.Create(name, formulation, constitutive_model);
        }

        //for liner layers in later staging that aren't plastic regions, we define the element staging and deformation staging
        bool write_liner_properties_with_relative_staging(Stage s)
        {
            // Writes relative liners, whose properties depend on the number of stages since
            // installation rather than on the absolute stage. The gate uses
            // stage_to_usedRelativeLiners in the same way write_linerlayer_properties uses its own
            // map.
            var project = this.project;
            if (s != project.Stages.First() && !stage_to_usedRelativeLiners.ContainsKey(s))
            {
                return false;
            }

            // The header condition repeats both early returns of write_linerlayer_properties, so
            // this method writes the header exactly when that one returned before writing its own.
            // Together they emit one "plate material types:" line.
            if (!usedRelativeLiners.Any())
            {
                return false;
            }
            else if (!usedLinerLayers.Any() || s != project.Stages.First() && !stage_to_usedLinerLayers.ContainsKey(s))
            {
                //this would already have been written (except for the properties header) if, in the same dxf layer, there is also a 'regular' liner layer used in this stage or the end stage
                fw.WriteLine("plate material types:");
            }

            // Each tuple holds the definition stage, node id, layer data, liner layer index and
            // the relative liner's own index. The last of these, not the liner layer index, sets
            // stage membership and the material number. Example: index 2 on node "Node 1" for
            // layer "Liner A" gives "material 3: Liner_A_on_Node_1".
            foreach ((Stage definition_stage, string node_id, LinerLayerData layerdata, int linerlayeridx, int used_relativeliner_index) in usedRelativeLiners)
            {
                var prop_stage = definition_stage;
                // In later stages only relative liners listed for this stage are written; the
                // first stage writes all of them.
                if (s != project.Stages.First() && !stage_to_usedRelativeLiners[s].Contains(used_relativeliner_index))
                {
                    continue;
                }
                var node = project.GeomGraph.getNodeFromID(node_id);
                // Entries whose node id is not found in the geometry graph are skipped. Their
                // index is not reused, which leaves a gap in the material numbers.
                if (node == null)
                {
                    continue;
                }
                // dstage is the stage offset since installation, and it is 0 in the first stage
                // and in the install stage. Example: a liner installed in stage 2 and evaluated in
                // stage 5 gets project.subtract(s, prop_stage), presumably 3.
                var dstage = s == project.Stages.First() || s == prop_stage ? 0 : project.subtract(s, prop_stage);

                //move pplate to material section
                (string name, string formulation, string constitutive_model) = GetRelativeLinerLayerProperty(dstage, layerdata, used_relativeliner_index, node.Name.Replace(" ", "_"));
                fw.WriteLine(name);
                fw.WriteLine(formulation);
                fw.WriteLine(constitutive_model);
            }
            return true;
        }
        /// <summary>
        /// Works like GetLinerProperty, but every value is evaluated at dstage through
        /// RelativeStageFactors. Two liners of one layer installed in different stages can
        /// therefore get different values in the same stage.
        /// </summary>
        Tuple<string, string, string> GetRelativeLinerLayerProperty(int dstage, LinerLayerData layerdata, int linerlayeridx, string name_suffix)
        {
            var project = this.project;
            // The name always contains "_on_" followed by the suffix. With suffix "Plastic", index
            // 0 and layer "Liner A", it reads "material 1: Liner_A_on_Plastic".
            string name = "material " + (linerlayeridx + 1) + ": " + layerdata.Name.Replace(" ", "_") + "_on_" + name_suffix; ;
            string formulation = " formulation:";
            string constitutive_model = " failure:";
            switch (layerdata.LayerType)
            {
                case LinerLayerType.STANDARD:
                    var layer_props = layerdata.LayerTypeProps as StandardLinerLayer;
                    //calculate E, nu, thickness, Mohr params based on stage factors and their map
                    formulation += " isotropicPlate E: " + layer_props.ElasticYoungsModulusAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " nu: " + layer_props.ElasticPoissonsRatioAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " rhoS: " + (layer_props.Unit_weight / project.AnalysisSetting.GravityMagnitude());

                    // The choice between thickness and area plus inertia is the same as in
                    // GetLinerProperty, made on Is_geometry_thickness.
                    if (layer_props.Is_geometry_thickness)
                    {
                        formulation += " thickness: " + layer_props.getThicknessAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn);
                    }
                    else
                    {
                        formulation += " area: " + layer_props.GeometryAreaAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                            + " inertia: " + layer_props.GeometryMomentOfInertiaAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn);
                    }
                    constitutive_model += layer_props.IsPlastic ?
                        " Mohr " + " Tau: " + layer_props.StrengthShearAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " Ty: " + layer_props.StrengthTensilePeakAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " Tyr: " + layer_props.StrengthTensileResidualAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " Sy: " + layer_props.StrengthCompressivePeakAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " Syr: " + layer_props.StrengthCompressiveResidualAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        : " Elastic";
                    if (layer_props.Is_analysis_include_weight) //body force
                    {
                        constitutive_model += Environment.NewLine + " body: 1";
                    }
                    break;

                case LinerLayerType.GEOSYNTHETIC:
                    var geosynthetic = layerdata.LayerTypeProps as GeosyntheticLinerLayer;

                    formulation += " geotext E: " + geosynthetic.TensileModulusAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " nu: " + 0.2 //poisson ratio = 0.2 , no control from UI
                        + " rhoS: " + 0 //epsilon=N/AE. geotextile, user define tensile modulus instead of A---cross sectional area. 
                        + " thickness: " + geosynthetic.getThicknessAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn);
                    constitutive_model += geosynthetic.IsPlastic ?
                        " Mohr " + " Tau: " + 0  //for bar the shear strength is not considered and it is set to 0
                        + " Ty: " + geosynthetic.TensileStrengthPeakAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " Tyr: " + geosynthetic.TensileStrengthResidualAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " Sy: " + 0 //load with compression is not considered so Sy = 0
                        + " Syr: " + 0 //load with compression is not considered so Syr = 0
                        : " Elastic";
                    break;


                case LinerLayerType.REINFORCED_CONCRETE:

                    // Uses the same equivalent-section reduction as the absolute case, with each
                    // helper given dstage and the relative factors instead of a stage.
                    var reinforced_concrete = layerdata.LayerTypeProps as ReinforcedConcreteLinerLayer;
                    double tyeq, syeq, tyreq, syreq, shreq;
                    double thickness;
                    double E;
                    double density;
                    //Compute equivalent elastic modulus
                    Units units = project.Units;
                    density = reinforced_concrete.get_unit_weight_at_relative_stage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn, units);


                    // get equivalent strengths
                    reinforced_concrete.compute_equivalent_strength_at_relative_stage(out shreq, out syeq, out tyeq, out syreq, out tyreq,                // results
                                                                                      dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn, 1.0);  // inputs

                    reinforced_concrete.compute_equivalent_section_at_relative_stage(out thickness, out E, dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn, 1.0, 1.0);

                    //feed the concrete as isotropic plate into the liner
                    formulation += " isotropicPlate E: " + E
                        + " nu: " + reinforced_concrete.ConcretePoissonsRatioAtRelativeStage(dstage, layerdata.RelativeStageFactors, layerdata.IsStagePropOn)
                        + " rhoS: " + (density / project.AnalysisSetting.GravityMagnitude());
                    formulation += " thickness: " + thickness;
                    constitutive_model += reinforced_concrete.IsPlastic ?
                       " Mohr " + " Tau: " + shreq
                        + " Ty: " + tyeq
                        + " Tyr: " + tyreq
                        + " Sy: " + syeq
                        + " Syr: " + syreq
                        : " Elastic";
                    if (reinforced_concrete.Is_analysis_include_weight) //body force
                    {
                        constitutive_model += Environment.NewLine + " body: 1";
                    }
                    break;
            }
            return Tuple.Create(name, formulation, constitutive_model);
        }
        #endregion

        #region WriteBCsLoadsJointsLiners

        #region not necessarily stage dependent
        /// <summary>
        /// Writes the liner layers held in the plastic study region's ElasticLinerLayerData, each
        /// at absolute stage s with suffix "Plastic". The stage gate is the same
        /// stage_to_usedLinerLayers test that regular layers use.
        /// </summary>
        bool write_plastic_region_liner_properties(Stage s)
        {
            if (s != project.Stages.First() && !stage_to_usedLinerLayers.ContainsKey(s))
            {
                return false;
            }
            if (!_PlasticStudyRegion.ElasticLinerLayerData.Any())
            {
                return false;
            }

            //set as the new liner layer index
            foreach ((var LinerLayerIdx, var LinerLayerData) in _PlasticStudyRegion.ElasticLinerLayerData.Values)
            {
                // The material number comes from the index stored with each entry, not from a
                // position in usedLinerLayers. Example: stored index 5 and name "Liner A" give
                // "material 6: Liner_A_Plastic".
                var layer_idx = LinerLayerIdx;
                var layerdata = LinerLayerData;

                (string name, string formulation, string constitutive_model) = GetLinerProperty(s, layerdata, layer_idx, "Plastic");
                fw.WriteLine(name);
                fw.WriteLine(formulation);
                fw.WriteLine(constitutive_model);
            }
            return true;
        }

        //same as write_liner_properties_with_relative_staging with the exception that the liner layer index used is the one in the Plastic Region Staging (where the definition stage will be the first stage and the prop stage will be used)
        private bool write_plastic_region_relative_liner_properties(Stage s)
        {
            // Passing the gate needs only an entry in stage_to_usedRelativeLiners for this stage.
            // After that, every entry of ElasticRelativeLinerLayerData is written without checking
            // that stage's list.
            var project = this.project;
            if (s != project.Stages.First() && !stage_to_usedRelativeLiners.ContainsKey(s))
            {
                return false;
            }

            if (!_PlasticStudyRegion.ElasticRelativeLinerLayerData.Any())
                return false;

            foreach (var used_relativeliner in _PlasticStudyRegion.ElasticRelativeLinerLayerData)
            {
                int used_relativeliner_index = used_relativeliner.Key;
                (int LinerLayerIdx, var LinerLayerData) = used_relativeliner.Value;
                int linerlayeridx = LinerLayerIdx;
                var layerData = LinerLayerData;
                // The install stage is looked up by the relative liner's index. dstage is 0 in the
                // first stage and in the install stage, and otherwise comes from project.subtract.
                // The stored liner layer index sets the number, and the name ends in
                // "_on_Plastic".
                var propstage = _PlasticStudyRegion.GetElasticRelativeLinerDataInstallStage(used_relativeliner_index);
                var dstage = s == project.Stages.First() || s == propstage ? 0 : project.subtract(s, propstage);

                //move pplate to material section
                (string name, string formulation, string constitutive_model) = GetRelativeLinerLayerProperty(dstage, layerData, linerlayeridx, "Plastic");
                fw.WriteLine(name);
                fw.WriteLine(formulation);
                fw.WriteLine(constitutive_model);
            }
            return true;
        }

        /// <summary>
        /// Writes one joint material as four lines: name, formulation, failure and the SSR flag.
        /// Staged values are read at stage s through StageFactors and IsStaged, and the number is
        /// jmat_idx plus one.
        /// </summary>
        private void write_interface_property(Stage s, InterfaceData j, int jmat_idx)
        {
            var project = this.project;
            string name = "material " + (jmat_idx + 1) + ":";
            string formulation = " formulation:";
            string constitutive_model = " failure:";
            // SSR is "on" only when strength reduction is on for the project, the interface type
            // is not NONE and ApplySSR is set.
            string ssr = " SSR: " + (project.SSRSetting.SRF_is_on && j.InterfaceTypeIndex != InterfaceType.NONE && j.ApplySSR ? "on" : "off");

            // The Kt code is 0 when there is no GW setting. For transient or steady-state GW, it
            // is 2 when the interface is permeable, user-defined and permeable at s; 1 when it is
            // permeable at s otherwise; and 0 else. Any other method except GW_NONE gives 1.
            // Example: steady state, permeable but not user-defined, permeable at s gives "1".
            string permeable_flag =
                (project?.GWSetting == null
                    ? "0"
                    : project.GWSetting.Method == GWMethod.GW_TRANSIENT || project.GWSetting.Method == GWMethod.GW_STEADYSTATE
                        ? j.IsPermeable && j.IsPermeabilityUserDefined
                          ? (j.IsPermeableAtStage(s) ? 2 : 0).ToString()
                          : (j.IsPermeableAtStage(s) ? 1 : 0).ToString()
                        : (project.GWSetting.Method != GWMethod.GW_NONE ? 1 : 0).ToString());
            string gw_permeable_method = " Kt: " + permeable_flag;

            // Only code 2 adds SK, the in-plane permeability converted to global units, with condx
            // fixed at 1 and condy the out-of-plane ratio at s.
            if (permeable_flag == "2") //in-plane permeability
            {
                string permeability = LORRAVIA.Units.PermeabilitySpecialConversions_GlobalUnits(project.Units, j.InPlanePermeabilityAtStage(s), false).ToString();
                string condx = "1";
                string condy = j.OutPlanePermeabilityRatioAtStage(s).ToString();
                gw_permeable_method += " SK: " + permeability;
                gw_permeable_method += " condx: " + condx;
                gw_permeable_method += " condy: " + condy;
            }
            // No branch changes these flags, so PonLinerOnly and PWP are always written as 0.
            int poreLinerFlag = 0;
            int poreWaterFlag = 0;
            // Every branch writes the same joint formulation fields; only the failure line
            // differs. A type outside these five cases leaves formulation and failure with only
            // their prefixes.
            switch (j.InterfaceTypeIndex)
            {
                case InterfaceType.NONE:
                    // NONE interfaces are elastic joints described only by normal and shear
                    // stiffness.
                    var no = j.InterfaceTypeProps as NoneInterface;
                    formulation += " joint Kn: " + no.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + " Ks: " + no.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + gw_permeable_method
                        + " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0)
                        + " PonLinerOnly: " + poreLinerFlag
                        + " PWP: " + poreWaterFlag
                        + " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);
                    constitutive_model += " Elastic";
                    break;
                case InterfaceType.MOHR_COULOMB:
                    var mohr = j.InterfaceTypeProps as MohrCoulombInterface;
                    formulation += " joint Kn: " + mohr.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + " Ks: " + mohr.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + gw_permeable_method
                        + " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0)
                        + " PonLinerOnly: " + poreLinerFlag
                        + " PWP: " + poreWaterFlag
                        + " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);
                    double resc, resphi, rest;
                    // Without residual strength, resC, resPhi and resT repeat the peak cohesion,
                    // friction angle and tensile strength. So a peak cohesion of 10 with no
                    // residual writes resC: 10.
                    if (mohr.HasResidualStrength)
                    {
                        resc = mohr.CohesionResidualAtStage(s, j.StageFactors, j.IsStaged);
                        resphi = mohr.FrictionAngleResidualAtStage(s, j.StageFactors, j.IsStaged);
                        rest = mohr.TensileStrengthResidualAtStage(s, j.StageFactors, j.IsStaged);
                    }
                    else
                    {
                        resc = mohr.PeakCohesionAtStage(s, j.StageFactors, j.IsStaged);
                        resphi = mohr.PeakFrictionAngleAtStage(s, j.StageFactors, j.IsStaged);
                        rest = mohr.TensileStrengthAtStage(s, j.StageFactors, j.IsStaged);
                    }
                    constitutive_model += " Mohr " + " C: " + mohr.PeakCohesionAtStage(s, j.StageFactors, j.IsStaged)
                        + " phi: " + mohr.PeakFrictionAngleAtStage(s, j.StageFactors, j.IsStaged)
                        + " T: " + mohr.TensileStrengthAtStage(s, j.StageFactors, j.IsStaged)
                        + " resC: " + resc
                        + " resPhi: " + resphi
                        + " resT: " + rest
                        + " dilation: " + mohr.DilationAngleAtStage(s, j.StageFactors, j.IsStaged)
                        + " directional: " + (mohr.IsDirectional ? "yes" : "no");
                    break;
                case InterfaceType.BARTON_BANDIS:
                    var barton = j.InterfaceTypeProps as BartonBandisInterface;
                    formulation += " joint Kn: " + barton.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + " Ks: " + barton.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + gw_permeable_method
                        + " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0)
                        + " PonLinerOnly: " + poreLinerFlag
                        + " PWP: " + poreWaterFlag
                        + " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);
                    // Barton's resT is written as a 0 or 1 flag from HasResidualStrength rather
                    // than as a strength.
                    constitutive_model += " Barton "
                        + " Jcr: " + barton.JRCAtStage(s, j.StageFactors, j.IsStaged)
                        + " Jcs: " + barton.JCSAtStage(s, j.StageFactors, j.IsStaged)
                        + " phiRes: " + barton.FrictionAngleResidualAtStage(s, j.StageFactors, j.IsStaged)
                        + " resT: " + (barton.HasResidualStrength ? 1 : 0);
                    break;
                case InterfaceType.GEOSYNTHETIC_HYPERBOLIC:
                    var geo = j.InterfaceTypeProps as GeosyntheticHyperbolicInterface;
                    formulation += " joint Kn: " + geo.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + " Ks: " + geo.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + gw_permeable_method
                        + " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0)
                        + " PonLinerOnly: " + poreLinerFlag
                        + " PWP: " + poreWaterFlag
                        + " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);
                    // deltapr falls back to 0.0 when HasDeltaPr is false, and workSoftening is
                    // written as 0 or 1.
                    constitutive_model += " Geosynthetic "
                        + " C: " + geo.PeakAdhesionAtStage(s, j.StageFactors, j.IsStaged)
                        + " phi: " + geo.PeakFrictionAngleAtStage(s, j.StageFactors, j.IsStaged)
                        + " resC: " + geo.ResidualAdhesionAtStage(s, j.StageFactors, j.IsStaged)
                        + " resPhi: " + geo.ResidualFrictionAngleAtStage(s, j.StageFactors, j.IsStaged)
                        + " deltapr: " + (geo.HasDeltaPr ? geo.DeltaPrAtStage(s, j.StageFactors, j.IsStaged) : 0.0)
                        + " k: " + geo.KAtStage(s, j.StageFactors, j.IsStaged)
                        + " workSoftening: " + (geo.HasWorkSoftening ? 1 : 0);
                    break;
                case InterfaceType.MATERIAL_DEPENDENT:
                    var liner = j.InterfaceTypeProps as MaterialDependentInterface;
                    formulation += " joint Kn: " + liner.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + " Ks: " + liner.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged)
                        + gw_permeable_method
                        + " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0)
                        + " PonLinerOnly: " + poreLinerFlag
                        + " PWP: " + poreWaterFlag
                        + " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);
                    // MD interfaces always write directional yes. useStiffness is the inverse of
                    // IsDefineParameter, so it is "no" when the parameters are defined.
                    constitutive_model += " MD "
                        + " rf: " + liner.InterfaceCoefficientAtStage(s, j.StageFactors, j.IsStaged)
                        + " rfStiffness: " + liner.StiffnessCoefficientAtStage(s, j.StageFactors, j.IsStaged)
                        + " directional: " + "yes"
                        + " useStiffness: " + (liner.IsDefineParameter ? "no" : "yes");
                    break;
            }
            // The output order is fixed: name, formulation, failure and then the SSR line.
            fw.WriteLine(name);
            fw.WriteLine(formulation);
            fw.WriteLine(constitutive_model);
            fw.WriteLine(ssr);
        }
        #endregion
        #endregion
    }
}
