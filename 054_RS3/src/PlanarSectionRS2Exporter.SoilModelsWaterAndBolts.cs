/*
 * Writes material model parameters, groundwater properties and bolt properties from _project into
 * the section export through the shared writer _fw, using _sectionData to turn 3D orientations
 * into in-section angles. Each soil-model method looks up the material's strength and stiffness
 * objects by type key, casts them, and emits a fixed sequence of keyed items. The SHANSEP and
 * shear-normal writers also open and close nested sections, which must stay balanced. Shear-normal
 * functions are written with their list position as id, and a material selects its function by
 * that same position. The groundwater and bolt writers emit space-separated lines instead, and log
 * unsupported settings to IssuesSet rather than stopping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LORRAVIA;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// Writes the cys_ block shared by the CY soil and double yield models. Any strength type
        /// other than CY_SOIL takes the second branch, and both branches emit the same keys in the
        /// same order. The as casts give null for a missing or differently typed entry, so the
        /// first property read throws unless the material holds the expected entries.
        /// </summary>
        private void WriteCySoilDoubleYield(MaterialData mat_prop)
        {
            //start of a switch for double_yield or cysoil
            if (mat_prop.StrengthType == MaterialStrengthType.CY_SOIL)
            {
                // In this branch both strength and stiffness come from the CY_SOIL entries.
                var str = mat_prop.Strengths[MaterialStrengthType.CY_SOIL] as CYSoilStrength;
                var stiff = mat_prop.Stiffnesses[MaterialStiffnessType.CY_SOIL_STIFFNESS] as CYSoilDoubleYieldStiffness;
                _fw.Item("cys_k_ref_iso", stiff.KRefIso);
                _fw.Item("cys_m_k", stiff.MK);
                _fw.Item("cys_r_k", stiff.RK);
                _fw.Item("cys_ref_pressure", stiff.ReferencePressure);
                _fw.Item("cys_poisson", stiff.PoissonsRatio);
                // The cap setting is an enum and is written as its integer value.
                _fw.Item("cys_cap", (int)str.Cap);
                _fw.Item("cys_alfa_cap", str.AlfaCap);
                _fw.Item("cys_norm_consol_cap_pressure", str.CapPressureNormallyConsolidated);
                _fw.Item("cys_fric_angle_failure", str.FrictionAngleFailure);
                _fw.Item("cys_cohesion", str.Cohesion);
                _fw.Item("cys_failure_ratio", str.FailureRatio);
                _fw.Item("cys_fric_angle_norm_consol", str.FrictionAngleNormallyConsolidated);
                _fw.Item("cys_beta", str.Beta);
                _fw.Item("cys_tensile", str.TensileStrength);
                _fw.Item("cys_dilation_angle", str.DilationAngle);
                // Two-valued options are written as 0 or 1 in this format.
                _fw.Item("cys_dilation_option", (int)str.DilationOption);
                _fw.Item("cys_const_v_fric_angle", str.ConstantVolumeFrictionAngle);
            }
            else
            {
                var str = mat_prop.Strengths[MaterialStrengthType.DOUBLE_YIELD] as DoubleYieldStrength;
                // The CY_SOIL strength is fetched here too because the alfa cap below is read from
                // it, so a double yield material also needs a CY_SOIL strength entry.
                var cySoilStrength = mat_prop.Strengths[MaterialStrengthType.CY_SOIL] as CYSoilStrength;
                var stiff = mat_prop.Stiffnesses[MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS] as CYSoilDoubleYieldStiffness;
                _fw.Item("cys_k_ref_iso", stiff.KRefIso);
                _fw.Item("cys_m_k", stiff.MK);
                _fw.Item("cys_r_k", stiff.RK);
                _fw.Item("cys_ref_pressure", stiff.ReferencePressure);
                _fw.Item("cys_poisson", stiff.PoissonsRatio);
                _fw.Item("cys_cap", (int)str.Cap);
                _fw.Item("cys_alfa_cap", cySoilStrength.AlfaCap);
                _fw.Item("cys_norm_consol_cap_pressure", str.CapPressureNormallyConsolidated);
                _fw.Item("cys_fric_angle_failure", str.FrictionAngleFailure);
                _fw.Item("cys_cohesion", str.Cohesion);
                _fw.Item("cys_failure_ratio", str.FailureRatio);
                _fw.Item("cys_fric_angle_norm_consol", str.FrictionAngleNormallyConsolidated);
                _fw.Item("cys_beta", str.Beta);
                _fw.Item("cys_tensile", str.TensileStrength);
                _fw.Item("cys_dilation_angle", str.DilationAngle);
                _fw.Item("cys_dilation_option", (int)str.DilationOption);
                _fw.Item("cys_const_v_fric_angle", str.ConstantVolumeFrictionAngle);
            }
            // end of switch
        }

        /// <summary>
        /// Writes the hs_ block for both the plain and the small-strain hardening soil models. The
        /// strength type picks which strength and stiffness entries supply the shared keys, and
        /// anything other than HARDENING_SOIL uses the small-strain entries. The small-strain
        /// stiffness is assigned to a HardeningSoilStiffness variable, so both are read through the
        /// same properties.
        /// </summary>
        private void WriteHardeningSoil(MaterialData mat_prop)
        {
            HardeningSoilStrength str;
            HardeningSoilStiffness stiff;

            if (mat_prop.StrengthType == MaterialStrengthType.HARDENING_SOIL)
            {
                str = mat_prop.Strengths[MaterialStrengthType.HARDENING_SOIL] as HardeningSoilStrength;
                stiff = mat_prop.Stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS] as HardeningSoilStiffness;
            }
            else
            {
                // The small-strain strength is stored under its own key but read as
                // HardeningSoilStrength, so its values fill the same hs_ keys.
                str = mat_prop.Strengths[MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS] as HardeningSoilStrength;
                stiff = mat_prop.Stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN] as HardeningSoilWithSmallStrainStiffness;
            }

            _fw.Item("hs_e_ref_50", stiff.ERef50);
            _fw.Item("hs_e_ref_oed", stiff.ERefOed);
            _fw.Item("hs_e_ref_ur", stiff.ERefUr);
            _fw.Item("hs_m", stiff.M);
            _fw.Item("hs_ref_pressure", stiff.ReferencePressure);
            _fw.Item("hs_poisson", stiff.PoissonsRatio);
            _fw.Item("hs_p_limit", stiff.PLimit);
            _fw.Item("hs_fric_angle", str.FrictionAngle);
            _fw.Item("hs_cohesion", str.Cohesion);
            _fw.Item("hs_failure_ratio", str.FailureRatio);
            _fw.Item("hs_tensile", str.TensileStrength);
            _fw.Item("hs_dilation_angle", str.DilationAngle);
            _fw.Item("hs_dilation_option", (int)str.DilationOption);
            // The dilatancy cutoff and the initial consolidation condition are enums written as
            // integers.
            _fw.Item("hs_dilatancy", (int)str.DilatancyCutoff);
            _fw.Item("hs_e_0", str.E0);
            _fw.Item("hs_e_max", str.EMax);
            _fw.Item("hs_k0_norm_consol", str.K0NormalConsolidation);
            _fw.Item("hs_init_consol", (int)str.InitialConsolidationCondition);
            _fw.Item("hs_ocr_stress", str.OcrStress);
            _fw.Item("hs_init_mean_stress", str.InitialMeanStress);


            // These two values are read and written for both models, so a plain hardening soil
            // material must also hold a small-strain stiffness entry, or this cast yields null and
            // the next line throws.
            var stiffSS = mat_prop.Stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN] as HardeningSoilWithSmallStrainStiffness;
            _fw.Item("hs_g0_ref", stiffSS.G0Ref);
            _fw.Item("hs_gama_07", stiffSS.Gamma07);
        }

        /// <summary>
        /// Writes the ss_ soft soil block: stiffness values first, then strength, then the initial
        /// consolidation state, with the consolidation condition enum as an integer.
        /// </summary>
        private void WriteSoftSoil(MaterialData mat_prop)
        {
            var str = mat_prop.Strengths[MaterialStrengthType.SOFT_SOIL] as SoftSoilStrength;
            var stiff = mat_prop.Stiffnesses[MaterialStiffnessType.SOFT_SOIL] as SoftSoilStiffness;
            _fw.Item("ss_poisson", stiff.PoissonsRatio);
            _fw.Item("ss_p_limit", stiff.PLimit);
            _fw.Item("ss_friction_angle", str.FrictionAngle);
            _fw.Item("ss_cohesion", str.Cohesion);
            _fw.Item("ss_tensile", str.TensileStrength);
            _fw.Item("ss_dilation_angle", str.DilationAngle);
            _fw.Item("ss_lambda", str.Lambda);
            _fw.Item("ss_kappa", str.Kappa);
            _fw.Item("ss_k0_norm_consol", str.K0NormalConsolidation);
            _fw.Item("ss_init_consol", (int)str.InitialConsolidationCondition);
            _fw.Item("ss_ocr_stress", str.OcrStress);
            _fw.Item("ss_init_mean_stress", str.InitialMeanStress);
        }

        /// <summary>
        /// Writes the ssc_ soft soil creep block. It mirrors the soft soil block under its own keys
        /// and entry keys, reads its stiffness as the same SoftSoilStiffness type, and adds Mu at
        /// the end.
        /// </summary>
        private void WriteSoftSoilCreep(MaterialData mat_prop)
        {
            var str = mat_prop.Strengths[MaterialStrengthType.SOFT_SOIL_CREEP] as SoftSoilCreepStrength;
            var stiff = mat_prop.Stiffnesses[MaterialStiffnessType.SOFT_SOIL_CREEP] as SoftSoilStiffness;
            _fw.Item("ssc_poisson", stiff.PoissonsRatio);
            _fw.Item("ssc_p_limit", stiff.PLimit);
            _fw.Item("ssc_fric_angle", str.FrictionAngle);
            _fw.Item("ssc_cohesion", str.Cohesion);
            _fw.Item("ssc_tensile", str.TensileStrength);
            _fw.Item("ssc_dilation_angle", str.DilationAngle);
            _fw.Item("ssc_lambda", str.Lambda);
            _fw.Item("ssc_kappa", str.Kappa);
            _fw.Item("ssc_k0_norm_consol", str.K0NormalConsolidation);
            _fw.Item("ssc_init_consol", (int)str.InitialConsolidationCondition);
            _fw.Item("ssc_ocr_stress", str.OcrStress);
            _fw.Item("ssc_init_mean_stress", str.InitialMeanStress);
            _fw.Item("ssc_mu", str.Mu);
        }

        /// <summary>
        /// Writes the sr_ swelling rock block. The bedding plane's normal is turned into an angle
        /// measured counter-clockwise from horizontal within the section, and that angle is the
        /// first value written.
        /// </summary>
        private void WriteSwellingRock(MaterialData mat_prop)
        {
            var str = mat_prop.Strengths[MaterialStrengthType.SWELLING_ROCK] as SwellingRockStrength;
            var stiff = mat_prop.Stiffnesses[MaterialStiffnessType.SWELLING_ROCK] as SwellingRockStiffness;
            double v;
            // The helper returns false when the bedding plane is parallel, or nearly so, to the
            // section plane. The issue is logged and v is still written with whatever the helper
            // assigned, since an out parameter is always set.
            if (!PlaneNormalToAngleCCWFromHorizon(stiff.BeddingPlaneDef.getNormal(), _sectionData, out v))
            {
                IssuesSet.AddIssue(mat_prop.Name, "Swelling Rock stiffness bedding plane definition is parallel (or very close to parallel) to section cut plane, Bedding plane definition will be given a default value");
            }
            _fw.Item("sr_v", v);
            _fw.Item("sr_modulus_tangent", stiff.ElasticModTangential);
            _fw.Item("sr_modulus_normal", stiff.ElasticModNormal);
            _fw.Item("sr_poisson_out_of", stiff.PoissonsRatioOutBedding);
            _fw.Item("sr_poisson_within", stiff.PoissonsRatioInBedding);
            _fw.Item("sr_shear_modulus", stiff.ShearModulus);
            _fw.Item("sr_fric_angle", str.FrictionAngle);
            _fw.Item("sr_cohesion", str.Cohesion);
            _fw.Item("sr_tensile", str.TensileStrength);
            _fw.Item("sr_dilation_angle", str.DilationAngle);
            _fw.Item("sr_a0", str.A0);
            _fw.Item("sr_a_elastic",str.AElastic);
            _fw.Item("sr_a_plastic",str.APlastic);
            _fw.Item("sr_max_plastic_v_strain", str.MaxVolumetricStrainAPlastic);
            _fw.Item("sr_k_swell_normal", str.KSwellNormal);
            _fw.Item("sr_k_swell_tangent", str.KSwellTangential);
            _fw.Item("sr_max_stress_normal", str.MaxSwellStressNormal);
            _fw.Item("sr_max_stress_tangent", str.MaxSwellStressTangential);
            _fw.Item("sr_min_stress", str.MinSwellStress);
            // Swelling formation is remapped rather than cast: enum value 0 becomes 1 and every
            // other value becomes 2, so 0 gives 1, 1 gives 2 and 3 gives 2.
            _fw.Item("sr_swelling_form", ((int)str.SwellingFormation == 0) ? 1 : 2);
            _fw.Item("sr_water_condition", (int)str.WaterCondition);
            _fw.Item("sr_sigma_coupling", str.SigmaCoupling);
        }

        /// <summary>
        /// Writes the SHANSEP block: the peak and residual A, S and M parameters, the
        /// stress-history settings, a maximum shear strength triple, then two counted lists whose
        /// entries each sit in their own numbered section.
        /// </summary>
        private void WriteShansep(MaterialData mat_prop)
        {
            var ssep = mat_prop.Strengths[MaterialStrengthType.SHANSEP] as ShansepStrength;

            _fw.Item("dSHANSEPA", ssep.AParameter);
            _fw.Item("dSHANSEPS", ssep.SParameter);
            _fw.Item("dSHANSEPM", ssep.MParameter);
            _fw.Item("dSHANSEPARes", ssep.AParameterRes);
            _fw.Item("dSHANSEPSRes", ssep.SParameterRes);
            _fw.Item("dSHANSEPMRes", ssep.MParameterRes);
            // Any nonzero stress history type is written as 1, and zero is written as 0.
            _fw.Item("iStressHistoryType", (ssep.StressHistoryType != 0) ? 1 : 0);
            _fw.Item("iStressHistoryDefinitionMethod", (int)ssep.StressHistoryTypeMethod);
            _fw.Item("dStressHistoryConstant", ssep.Constant);
            _fw.Item("bUseMaterialDependentVerticalStress", ssep.UseMaterialDependantStress);
            // When the material's own strength type is vertical stress ratio, the maximum shear
            // strength triple comes from that strength entry instead of the SHANSEP one, so the
            // entry must exist in that case.
            if (mat_prop.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
            {
                _fw.Item("bUseMaxShearStrength", (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).UseMaxShearStrength);
                _fw.Item("dMaxShearStrength", (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).MaxShearStrength);
                _fw.Item("dMaxShearStrengthRes", (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).MaxShearStrengthResidual);
            }
            else
            {
                // Otherwise the SHANSEP strength's own flag, shear strength and residual fill the
                // same three keys.
                _fw.Item("bUseMaxShearStrength", ssep.UseMaxShearStrength);
                _fw.Item("dMaxShearStrength", ssep.ShearStrength);
                _fw.Item("dMaxShearStrengthRes", ssep.ShearStrengthRes);
            }

            // The count is written before the entries. Each entry opens a section named by its
            // zero-based position, such as "0" or "1", and closes it before the next one starts.
            int vertSize = ssep.VerticalStressPoints.Count;
            _fw.Item("numMaterialDependentVerticalStressPts", vertSize);
            for (int i = 0; i < vertSize; i++)
            {
                _fw.StartSection(i.ToString());

                //index of material id in list
                int aidx = _project.MaterialsLibrary.Cast<MaterialData>().ToList().FindIndex(m => m.ID == ssep.VerticalStressPoints[i].MaterialID);

                // The value written is a position in the library list, not the material's ID, and
                // it is -1 when no material has a matching ID. The list is rebuilt on every pass
                // through the loop.
                _fw.Item("materialID", aidx);

                _fw.Item("factor", ssep.VerticalStressPoints[i].VerticalStressFactor);

                _fw.EndSection();
            }

            int size = ssep.DataPoints.Count;
            _fw.Item("numStressHistoryPts", size);
            for (int i = 0; i < size; i++)
            {
                _fw.StartSection(i.ToString());

                // x is the depth when the definition method is DEPTH and the elevation for any
                // other method. y is the overconsolidation ratio for OVERCONSOLIDATION_RATIO and
                // Pc for every other history type.
                if (ssep.StressHistoryTypeMethod == eStressHistoryTypeMethod.DEPTH)
                {
                    _fw.Item("x", ssep.DataPoints[i].Depth);
                }
                else
                {
                    _fw.Item("x", ssep.DataPoints[i].Elevation);
                }

                if (ssep.StressHistoryType == eStressHistoryType.OVERCONSOLIDATION_RATIO)
                {
                    _fw.Item("y", ssep.DataPoints[i].OverconsolidationRatio);
                }
                else
                {
                    _fw.Item("y", ssep.DataPoints[i].Pc);
                }

                _fw.EndSection();
            }


        }

        /// <summary>
        /// Writes the peak and residual vertical stress ratio and minimum shear strength. The
        /// vertical stress ratio's maximum shear values go into the SHANSEP block instead, when the
        /// material's strength type selects them there.
        /// </summary>
        private void WriteVerticalStressRatio(MaterialData mat_prop)
        {
            var vsr = mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength;
            _fw.Item("dVerticalStressRatio", vsr.VerticalStressRatio);
            _fw.Item("dMinShearStrength", vsr.MinShearStrength);
            _fw.Item("dVerticalStressRatioRes", vsr.VerticalStressResidual);
            _fw.Item("dMinShearStrengthRes", vsr.MinShearStrengthResidual);
        }

        /// <summary>
        /// Writes every shear-normal strength function of the project as nested sections: an outer
        /// section with the function count, an inner functions section holding each function's
        /// items one after another, and an arPoints section per function. Three section levels are
        /// opened, so each StartSection here is closed by an EndSection in reverse order.
        /// </summary>
        private void WriteShearNormalFunctions()
        {
            _fw.StartSection("shear normal functions");

            List<RS3ShearNormalStrengthFunction> shearNormalFuncs = _project.PropertyFunctions.ShearNormalFunctions.ToList<RS3ShearNormalStrengthFunction>();
            _fw.Item("numFunctions", shearNormalFuncs.Count);

            _fw.StartSection("functions");

            for (int i = 0; i < shearNormalFuncs.Count; i++)
            {
                // The function name is written wrapped in double quotes.
                _fw.Item("fnName", "\"" + shearNormalFuncs[i].Name + "\"");
                _fw.Item("nMaterialType", (shearNormalFuncs[i].IsPlastic) ? 1 : 0);
                _fw.Item("dPeakTensileStrength", shearNormalFuncs[i].PeakTensile);
                _fw.Item("dResidualTensileStrength", shearNormalFuncs[i].ResidualTensile);
                _fw.Item("dDilationRatio", shearNormalFuncs[i].DilationRatiio);
                _fw.Item("bUseCalculatedTensileStrength", shearNormalFuncs[i].AutoCalcTensile);
                // The id is the function's position in this list, which is the value
                // WriteShearNormalStrength looks up, so both methods must enumerate
                // ShearNormalFunctions in the same order.
                _fw.Item("id", i);
                _fw.Item("numPoints", shearNormalFuncs[i].DataPoints.Count);

                _fw.StartSection("arPoints");

                for (int j = 0; j < shearNormalFuncs[i].DataPoints.Count; j++)
                {
                    // Each point becomes one comma-separated string of normal, shear and residual
                    // shear, keyed point0, point1 and so on. For example, normal 100, shear 60 and
                    // residual 40 give "100, 60, 40".
                    string point = string.Format("{0}, {1}, {2}",
                        shearNormalFuncs[i].DataPoints[j].Normal, shearNormalFuncs[i].DataPoints[j].Shear, shearNormalFuncs[i].DataPoints[j].ResidualShear);

                    _fw.Item("point" + j.ToString(), point);
                }

                _fw.EndSection();
            }

            _fw.EndSection();

            _fw.EndSection();
        }

        /// <summary>
        /// Writes the selected shear-normal function as its position in the project's function
        /// list, found by UUID. The value is -1 when no function has that UUID, and the cast throws
        /// if the material lacks a shear-normal strength entry.
        /// </summary>
        private void WriteShearNormalStrength(MaterialData mat_prop)
        {
            int index = _project.PropertyFunctions.ShearNormalFunctions.ToList<RS3ShearNormalStrengthFunction>().FindIndex(x => x.UUID == (mat_prop.Strengths[MaterialStrengthType.SHEAR_NORMAL_FUNCTION] as ShearNormalStrength).SelectedFunctionID);
            _fw.Item("iShearNormalFnSel", index);
        }

        /// <summary>
        /// For a steady-state or transient groundwater method, writes a block header and then one
        /// line per library material. Each line names the hydraulic model and its parameters as
        /// space-separated key: value tokens. Any other method writes nothing, and the method
        /// returns true in every case.
        /// </summary>
        private bool WriteGroundWaterProps()
        {
            if (_project.GWSetting.Method == GWMethod.GW_STEADYSTATE || _project.GWSetting.Method == GWMethod.GW_TRANSIENT)
            {
                _fw.Write("\n");
                // write our block name
                _fw.WriteLine("groundwater_material_properties");

                // Materials are written in library order, one line each, with neither a count nor
                // a material name, so a line is tied to its material only by its position.
                List<MaterialData> mats = _project.MaterialsLibrary.Cast<MaterialData>().ToList();
                for (int i = 0; i < mats.Count; i++)
                {
                    HydraulicData hd = mats[i].Hydraulic;

                    string line = "";

                    // Model types map onto gw_mode codes: 0 gives 3, 1 gives 1, 2 gives 5, 3 gives
                    // 0, 4 gives 2, and any type of 5 or more gives 0 with an issue logged. A
                    // negative type writes no gw_mode token.
                    if (hd.ModelType == 0)
                    {
                        line += " gw_mode: 3";
                    }
                    if (hd.ModelType == 1)
                    {
                        line += " gw_mode: 1";
                    }
                    if (hd.ModelType == 2)
                    {
                        line += " gw_mode: 5";
                    }
                    if (hd.ModelType == 3)
                    {
                        line += " gw_mode: 0";
                    }
                    if (hd.ModelType == 4)
                    {
                        line += " gw_mode: 2";
                    }
                    if (hd.ModelType >= 5)
                    {
                        //user defined hydraulic model not supported for export
                        IssuesSet.AddIssue(mats[i].Name, "User defined hydraulic model not supported for export");
                        line += " gw_mode: 0";
                    }

                    // Every token is appended with a leading space, so this extra space leaves two
                    // spaces before condy. For model type 4 the line starts " gw_mode: 2  condy:
                    // ".
                    line += " ";


                    double orientation;
                    // The K1 direction vector is projected to an angle counter-clockwise from
                    // horizontal in the section. When it is nearly parallel to the section plane,
                    // an issue is logged and the angle the helper assigned is still written as
                    // kangle.
                    if (!VectorToAngleCCWFromHorizon(hd.K1Orientation.Vector, _sectionData, out orientation))
                    {
                        IssuesSet.AddIssue(mats[i].Name, "Hydraulic parameters plane K1 has orientation nearly parallel to section plane, using default value");
                    }
                    if (hd.UseMaxNegativePWP)
                    {
                        IssuesSet.AddIssue(mats[i].Name, "Maximum pore water pressure is not exported.");
                    }
                    // This issue is added for every material, whatever its settings.
                    IssuesSet.AddIssue(mats[i].Name, "Use Biot's Coefficient for calculating Effective Stress option is not exported.");
                    if (hd.UseCustomBiotCoefficient)
                    {
                        IssuesSet.AddIssue(mats[i].Name, "Custom Biot's coefficient is not exported.");
                    }

                    line += " condy: " + hd.K2K1Ratio.ToString();
                    line += " kangle: " + orientation.ToString();
                    // Each case reads hd.Models at the index equal to the model type. Model type 5
                    // shares the case for 3 and reads the simple model at index 3, so a type-5
                    // material gets gw_mode 0, an issue, and simple-model parameters. Types above
                    // 5 add no model parameters.
                    switch (hd.ModelType)
                    {
                        case 0:
                            {
                                var brooksCoreyModel = hd.Models[0] as BrooksCoreyModel;
                                line += " SK: " + brooksCoreyModel.AirEntryPressure.ToString();
                                line += " Brook_lambda: " + brooksCoreyModel.PoreSizeIndex.ToString();
                                line += " Brook_hb: " + brooksCoreyModel.BubblingPressure.ToString();
                                break;
                            }
                        case 1:
                            {
                                var fredlundXingModel = hd.Models[1] as FredlundXingModel;
                                line += " SK: " + fredlundXingModel.AirEntryPressure.ToString();
                                line += " Fred_A: " + fredlundXingModel.FredXingA.ToString();
                                line += " Fred_B: " + fredlundXingModel.FredXingB.ToString();
                                line += " Fred_C: " + fredlundXingModel.FredXingC.ToString();
                                break;
                            }
                        case 2:
                            {
                                var gardnerModel = hd.Models[2] as GardnerModel;
                                line += " SK: " + gardnerModel.AirEntryPressure.ToString();
                                line += " Gardner_a: " + gardnerModel.GardnerA.ToString();
                                line += " Gardner_n: " + gardnerModel.GardnerN.ToString();
                                break;
                            }
                        case 3://fall through
                        case 5://simple hydraulic model
                            {
                                var simpleHydraulicModel = hd.Models[3] as SimpleHydraulicModel;
                                line += " SK: " + simpleHydraulicModel.AirEntryPressure.ToString();
                                line += " stype: " + simpleHydraulicModel.SoilType.GetDescription();
                                break;
                            }
                        case 4:
                            {
                                var vanGenuchtenModel = hd.Models[4] as VanGenuchtenModel;
                                line += " SK: " + vanGenuchtenModel.AirEntryPressure.ToString();
                                line += " Van_alpha: " + vanGenuchtenModel.VanGnuAlpha.ToString();
                                line += " Van_n: " + vanGenuchtenModel.VanGnuN.ToString();
                                line += " Van_m: " + vanGenuchtenModel.VanGnuM.ToString();
                                line += " Van_m_calculated: " + ((vanGenuchtenModel.UseCustomM) ? 1 : 0);
                                break;
                            }
                    }

                    // Transient analyses also get the saturated and residual water contents and
                    // the mv value, and use_mv is always written as 1.
                    if (_project.GWSetting.Method == GWMethod.GW_TRANSIENT)
                    {
                        line += " ";
                        line += " wc: " + hd.WCSat.ToString();
                        line += " res_wc: " + hd.WCRes.ToString();
                        line += " use_mv: " + 1;
                        line += " mv: " + hd.MV.ToString();
                    }

                    _fw.WriteLine(line);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a header and then, for each bolt property, a name line followed by one line of
        /// positional space-separated values. A bulge section follows only when some plain strand
        /// cable carries bulges. The method returns true in every case.
        /// </summary>
        private bool WriteBoltProps()
        {
            _fw.WriteLine("\nbolt properties:");
            List<RS3BoltData> bolts = _project.BoltPropsLibrary.Cast<RS3BoltData>().ToList();

            int numBulgesNonZero = 0;
            string bulges = "";
            for (int i = 0; i < bolts.Count; i++)
            {
                // These locals are reset for every bolt, and slots a bolt type does not set keep
                // these defaults. So is_constant_shear_stiffness is written as 1 unless a plain
                // strand cable sets it, and is_shear_stiffness_dependent, which no case assigns,
                // is always written as 0.
                double cable_peak = 0;
                double water_cement = 0;
                double borehole_diameter = 0;
                double bond_strength = 0;
                RS3BoltData bolt = bolts[i];

                bool use_force = false;
                double force = 0.0;
                double stiffness = 0.0;
                bool is_shear_stiffness_dependent = false;
                double residual = 0.0;
                double shear_stiffness = 0.0;
                int constant = 0;
                int is_shear = 0;
                double diameter = 0.0;
                double modulus = 0.0;
                bool is_attached = false;
                bool is_constant_shear_stiffness = true;

                // All five typed sub-bolts are fetched for every property, because the output line
                // reads plain strand and tieback values whatever the bolt type.
                EndAnchoredBolt ancorBolt = bolt.GetBoltByType(BoltType.END_ANCHORED) as EndAnchoredBolt;
                FullyBondedBolt fullBondBolt = bolt.GetBoltByType(BoltType.FULLY_BONDED) as FullyBondedBolt;
                PlainStrandCableBolt plainBolt = bolt.GetBoltByType(BoltType.PLAIN_STRAND_CABLE) as PlainStrandCableBolt;
                SwellexBolt swellBolt = bolt.GetBoltByType(BoltType.SWELLEX_BOLT) as SwellexBolt;
                TieBackBolt tieBol = bolt.GetBoltByType(BoltType.TIEBACK_BOLT) as TieBackBolt;

                // The switch fills the positional slots from the active bolt type. The slots
                // follow one layout, so some types put other quantities in them: for a Swellex
                // bolt the water_cement slot carries the tributary area and the borehole_diameter
                // slot carries the bond strength.
                switch (bolt.BoltType)
                {
                    case BoltType.END_ANCHORED:
                        diameter = ancorBolt.Diameter;
                        modulus = ancorBolt.Modulus;
                        cable_peak = ancorBolt.TensileCapacity;
                        water_cement = plainBolt.WaterCementRatio;
                        shear_stiffness = ancorBolt.Diameter;
                        borehole_diameter = plainBolt.BoreholeDiameter;
                        residual = ancorBolt.TensileCapacityResidual;
                        stiffness = ancorBolt.PreTensioningForce;
                        constant = (ancorBolt.IsConstantForce) ? 1 : 0;
                        break;
                    case BoltType.FULLY_BONDED:
                        diameter = fullBondBolt.Diameter;
                        modulus = fullBondBolt.Modulus;
                        cable_peak = fullBondBolt.TensileCapacity;
                        water_cement = plainBolt.WaterCementRatio;
                        shear_stiffness = fullBondBolt.Diameter;
                        borehole_diameter = plainBolt.BoreholeDiameter;
                        stiffness = fullBondBolt.PreTensioningForce;
                        residual = fullBondBolt.TensileCapacityResidual;
                        constant = (fullBondBolt.IsConstantForce) ? 1 : 0;
                        is_shear = (fullBondBolt.IsJointShear) ? 1 : 0;
                        break;
                    case BoltType.PLAIN_STRAND_CABLE:
                        diameter = plainBolt.CableDiameter;
                        modulus = plainBolt.CableModulus;
                        is_attached = plainBolt.IsAttachedFacePlates;
                        cable_peak = plainBolt.CablePeak;
                        water_cement = plainBolt.WaterCementRatio;
                        shear_stiffness = plainBolt.CableDiameter;
                        borehole_diameter = plainBolt.BoreholeDiameter;
                        use_force = plainBolt.IsPullOutForce;
                        force = plainBolt.Force;
                        stiffness = plainBolt.Stiffness;
                        is_constant_shear_stiffness = plainBolt.IsConstantShearStiffness;
                        is_shear = (plainBolt.IsJointShear) ? 1 : 0;
                        break;
                    case BoltType.SWELLEX_BOLT:
                        modulus = swellBolt.BoltModulus;
                        is_attached = swellBolt.IsAttachedFacePlates;
                        cable_peak = swellBolt.TensileCapacity;
                        water_cement = swellBolt.TributaryArea;
                        shear_stiffness = swellBolt.BondShearStiffness;
                        borehole_diameter = swellBolt.BondStrength;
                        use_force = swellBolt.IsPullOutForce;
                        force = swellBolt.Force;
                        stiffness = swellBolt.PreTensioningForce;
                        residual = swellBolt.ResidualTensileCapacity;
                        bond_strength = swellBolt.BondStrength;
                        constant = (swellBolt.IsConstantForce) ? 1 : 0;
                        is_shear = (swellBolt.IsJointShear) ? 1 : 0;
                        break;
                    case BoltType.TIEBACK_BOLT:
                        diameter = tieBol.Diameter;
                        modulus = tieBol.Modulus;
                        is_attached = tieBol.IsAttachedFacePlates;
                        cable_peak = tieBol.TensileCapacity;
                        water_cement = swellBolt.TributaryArea;
                        shear_stiffness = tieBol.BondShearStiffness;
                        borehole_diameter = tieBol.BondStrength;
                        use_force = tieBol.IsPullOutForce;
                        force = tieBol.Force;
                        stiffness = tieBol.PreTensioningForce;
                        residual = tieBol.TensileCapacityResidual;
                        constant = (tieBol.IsConstantForce) ? 1 : 0;
                        is_shear = (tieBol.IsJointShear) ? 1 : 0;
                        break;
                    // An unsupported type only logs an issue. Its name and a value line built from
                    // the defaults plus the plain strand and tieback values are still written.
                    default:
                        IssuesSet.AddIssue(bolt.Name, "Is not supported for export.");
                    break;
                }

                // The value line is positional, so its order must not change. cable_peak and
                // stiffness each appear twice, two slots are the constant 1, and the plain strand
                // CableModulus is always included. The tail comes from the tieback sub-bolt
                // whatever the bolt type, with its secondary bond type reduced by one.
                _fw.WriteLine(bolt.Name);
                _fw.WriteLine(
                    (int)bolt.BoltType + " " + diameter.ToString() + " " +
                    modulus.ToString() + " " + cable_peak.ToString() + " " +
                    residual.ToString() + " " + stiffness.ToString() + " " +
                    1.ToString() + " " + borehole_diameter.ToString() + " " +
                    shear_stiffness.ToString() + " " + plainBolt.CableModulus.ToString() + " " +
                    cable_peak.ToString() + " " + water_cement.ToString() + " " +
                    1.ToString() + " " + ((is_attached) ? 1 : 0).ToString() + " " + ((use_force) ? 1 : 0).ToString() + " " + force.ToString() + " " + ((is_constant_shear_stiffness)? 1 : 0).ToString() + " " + stiffness.ToString() + " " + ((is_shear_stiffness_dependent)? 1 : 0).ToString() + " " +
                    constant.ToString() + " " + tieBol.BondStrength.ToString() + " " + ((tieBol.IsPercentLength) ? 1 : 0).ToString() + " " + tieBol.PercentLength.ToString() + " " + tieBol.Length.ToString() + " " +
                    ((tieBol.IsSecondaryBondLength) ? 1 : 0).ToString() + " " + (tieBol.SecondaryBondType-1).ToString() + " " + tieBol.SecondaryPercentLength.ToString() + " " +
                    tieBol.SecondaryLength.ToString() + " " + tieBol.Installation.ToString() + " " + is_shear.ToString() + " " + tieBol.BoreholeDiameter.ToString() + " " + bond_strength.ToString()
                    );

                // Bulges are gathered only for plain strand cables whose HasBulge is set and whose
                // percentage list is non-empty. They are buffered in a string and written after
                // all bolts.
                if (bolt.BoltType == BoltType.PLAIN_STRAND_CABLE && plainBolt.HasBulge)
                {
                    List<double> perc = plainBolt.BulgePercentages.ToList();
                    if (perc.Count > 0)
                    {
                        numBulgesNonZero++;
                        bulges += "  num_bulges: " + perc.Count.ToString();
                        // bolt_property is the one-based position of the bolt in the library list,
                        // and the bulge type index is also written one-based. For the bolt at i =
                        // 2 with three percentages, this adds "  num_bulges: 3 bolt_property: 3
                        // bulge_type: " with its type, then three bulge lines.
                        bulges += " bolt_property: " + ((i + 1).ToString());
                        bulges += " bulge_type: " + ((int)plainBolt.BulgeTypeIndex + 1).ToString() + "\n";
                        for (int j = 0; j < perc.Count; j++)
                        {
                            bulges += "  bulge: " + perc[j].ToString() + "\n";
                        }
                    }
                }
            }
            // The bulge section is written only when at least one bolt contributed, and num_bolts
            // counts those bolts, not every bolt.
            if (numBulgesNonZero > 0)
            {
                _fw.WriteLine("\nbolt bulges:");
                _fw.WriteLine(" num_bolts: " + numBulgesNonZero.ToString());
                _fw.WriteLine(bulges);
            }
            return true;
        }
    }
}
