/*
 * Writes the material part of a compute file as plain text through fw, one section per call.
 * write_materials emits a "material types:" header and then one tab-indented line per entry of
 * usedSolidMaterials, numbered soilN from 1 by list position, made of space-separated "key: value"
 * pairs: a strength-type code, a water reference, strength-specific parameters, and then
 * groundwater, weight, drawdown, alternate-strength and negative-pore-pressure fields.
 * write_material_functions scans the same list only to decide which function-library sections to
 * write, then dumps every function of each chosen library with a 1-based ordinal, a point count
 * and a 0-based id. Both methods write nothing at all, not even a header or blank line, when
 * usedSolidMaterials is empty. They share usedSolidMaterials, the waterSurfaceNodes and
 * pwpPointSetNodes lists and project.functionLibrary, and call GetSoilNumber and
 * GetGeometryNodeIdentifier to turn IDs into numbers.
 */
using System;
using System.Linq;
using LORRAVIA;
using PhreaticCondition = RS3.PhreaticCondition;
using BlockModel;
using static LORRAVIA.DiscreteFunctionStrengthFunction;

namespace Slide3
{
    public partial class Slide3DComputeFileWriter
    {
        /// <summary>
        /// Builds each material line in full in matString and writes it with a single WriteLine.
        /// The water reference is worked out first and the strength-specific text second, and the
        /// shared fields are then appended in a fixed order, so the key order on a line follows the
        /// order of the code below.
        /// </summary>
        private void write_materials()
        {
            var project = this.project;
            // With no used materials the method returns before the header, so the output holds no
            // empty "material types:" section and no trailing blank line.
            if (!usedSolidMaterials.Any())
            {
                return;
            }
            fw.WriteLine("material types:");
            foreach (var mat in usedSolidMaterials)
            {
                // The soil number is the 1-based position from IndexOf. The third material in the
                // list becomes "soil3 = ". IndexOf returns the first match, so the number depends
                // on the list order and not on any material ID.
                int index = usedSolidMaterials.IndexOf(mat) + 1;
                string soil = "soil" + index.ToString() + " = ";
                GeometryNode PWPGrid = null;
                // Starts as DRY and stays DRY unless a branch below both matches the groundwater
                // method and finds the referenced node. A missing water surface or grid therefore
                // falls back to "wtable: 0" and does not fail.
                PhreaticCondition.WaterType water_type = PhreaticCondition.WaterType.DRY;
                // An Ru-coefficient material needs no geometry node. It is mapped to
                // USER_DEFINED_VALUE so that the switch below writes its ru value.
                if (mat.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT)
                {
                    water_type = PhreaticCondition.WaterType.USER_DEFINED_VALUE;
                }
                else if (mat.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.WATER_SURFACE)
                {
                    // Matches the node by UID against the material's WaterSurfaceID. Find returns
                    // null when there is no match, and the material then stays DRY.
                    PWPGrid = waterSurfaceNodes.Find(g => g.UID == mat.WaterSurfaceID);
                    if (PWPGrid != null)
                    {
                        water_type = PhreaticCondition.WaterType.WATER_SURFACE;
                    }
                }
                else
                {
                    // Every groundwater method other than Ru and water surface is looked up as a
                    // pore-pressure point set by WaterGridID. When no node matches, the material
                    // stays DRY.
                    PWPGrid = pwpPointSetNodes.Find(g => g.UID == mat.WaterGridID);
                    if (PWPGrid != null)
                    {
                        water_type = PhreaticCondition.WaterType.PWP_POINT_SET;
                    }
                }

                // Default reference for a dry material. The switch only replaces it when it can
                // compute a node number.
                string wtableReference = " wtable: " + (0).ToString();
                switch (water_type)
                {
                    case PhreaticCondition.WaterType.DRY:
                        {
                            wtableReference = " wtable: " + (0).ToString();
                            break;
                        }
                    // For a water surface, the reference is the node's 1-based position in
                    // waterSurfaceNodes. The second surface in that list gives "wtable: 2".
                    case PhreaticCondition.WaterType.WATER_SURFACE:
                        {
                            if (mat.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.WATER_SURFACE)
                            {
                                if (mat.WaterSurfaceID != null)
                                {
                                    if (PWPGrid != null)
                                    {
                                        wtableReference = " wtable: " + (waterSurfaceNodes.IndexOf(PWPGrid) + 1).ToString();
                                    }
                                }
                            }
                            // huvalue is appended only for water-surface materials with a User hu
                            // type. The hutype code itself is written later for every material.
                            if (mat.huType == MaterialData.HuType.User)
                            {
                                wtableReference += " huvalue: " + mat.HuValue.ToString();
                            }
                            break;
                        }
                    // A point-set material writes the "wgrid:" key with the 1-based position in
                    // pwpPointSetNodes in place of "wtable:", so each line carries one of the two
                    // keys, never both.
                    case PhreaticCondition.WaterType.PWP_POINT_SET:
                        {
                            if (mat.WaterGridID != null)
                            {
                                if (PWPGrid != null)
                                {
                                    wtableReference = " wgrid: " + (pwpPointSetNodes.IndexOf(PWPGrid) + 1).ToString();
                                }
                            }
                            break;
                        }
                    // Ru materials carry their coefficient under "ru:" and no node index.
                    case PhreaticCondition.WaterType.USER_DEFINED_VALUE:
                        {
                            wtableReference = " ru: " + mat.RuValue.ToString();
                            break;
                        }
                }

                // The line starts with a tab and the soil label, then the integer value of
                // StrengthType, then the water reference chosen above. For example: "\tsoil1 =
                // type: N wtable: 0".
                string matString = "\t" + soil;
                matString += "type: " + ((int)mat.StrengthType).ToString();
                matString += wtableReference;
                // Each case reads mat.Strength as the strength class that matches StrengthType and
                // appends that model's parameters. Key names differ between models, for example
                // c/phi for Mohr-Coulomb and hypc/hypphi for hyperbolic.
                switch (mat.StrengthType)
                {
                    case MaterialStrengthType.MOHR_COULOMB:
                        {
                            var MC = mat.Strength as MohrCoulombStrength;
                            // Values held in a data provider are written through
                            // GetUnderDefaultContext. The use_block flags below are 1 when the
                            // provider is a BlockModelDataProvider and 0 otherwise. The c and phi
                            // values are written in both cases.
                            matString += " c: " + MC.Cohesion.data.GetUnderDefaultContext().ToString();
                            matString += " phi: " + MC.Phi.data.GetUnderDefaultContext().ToString();
                            matString += " use_block_c: " + (MC.Cohesion.data is BlockModelDataProvider ? 1 : 0).ToString();
                            matString += " use_block_phi: " + (MC.Phi.data is BlockModelDataProvider ? 1 : 0).ToString();
                            break;
                        }
                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                        {
                            var HB = mat.Strength as GeneralizedHoekBrownStrength;
                            // GSI-defined Hoek-Brown writes sigc, gsi, mi and d. Any other define
                            // type writes sigc with mb, s and a instead.
                            if (HB.defineType == GeneralizedHoekBrownStrength.DefineType.GSI)
                            {
                                matString += " sigc: " + HB.IntactCompressiveStrength.data.GetUnderDefaultContext().ToString();
                                matString += " gsi: " + HB.GsiParameters.GSI.data.GetUnderDefaultContext().ToString();
                                matString += " mi: " + HB.GsiParameters.IntactRockConstantMI.data.GetUnderDefaultContext().ToString();
                                matString += " d: " + HB.GsiParameters.DisturbanceFactorD.data.GetUnderDefaultContext().ToString();
                            }
                            else
                            {
                                matString += " sigc: " + HB.IntactCompressiveStrength.data.GetUnderDefaultContext().ToString();
                                matString += " mb: " + HB.MbParameter.ToString();
                                matString += " s: " + HB.SParameter.ToString();
                                matString += " a: " + HB.AParameter.ToString();
                            }
                            // All four use_block flags are written whichever define type is in
                            // use, so the gsi, mi and d flags appear even when those values were
                            // not written above.
                            matString += " use_block_sigc: " + (HB.IntactCompressiveStrength.data is BlockModelDataProvider ? 1 : 0).ToString();
                            matString += " use_block_gsi: " + (HB.GsiParameters.GSI.data is BlockModelDataProvider ? 1 : 0).ToString();
                            matString += " use_block_mi: " + (HB.GsiParameters.IntactRockConstantMI.data is BlockModelDataProvider ? 1 : 0).ToString();
                            matString += " use_block_d: " + (HB.GsiParameters.DisturbanceFactorD.data is BlockModelDataProvider ? 1 : 0).ToString();
                            break;
                        }
                    case MaterialStrengthType.UNDRAINED:
                        {
                            var U = mat.Strength as UndrainedPhi0Strength;
                            // ctype is the integer value of the cohesion type, and c comes from
                            // GetStandardCohesion rather than from the Cohesion provider. The
                            // use_block_c flag still comes from that provider.
                            matString += " ctype: " + ((int)U.cohesionType).ToString();
                            matString += " c: " + U.GetStandardCohesion().ToString();
                            matString += " use_block_c: " + (U.Cohesion.data is BlockModelDataProvider ? 1 : 0).ToString();
                            // Only depth- and datum-based cohesion add the change rate and the
                            // cutoff fields. A datum type also writes zdatum first. Any other
                            // cohesion type stops after use_block_c.
                            if (U.cohesionType == MaterialData.CohesionType.DEPTH || U.cohesionType == MaterialData.CohesionType.DATUM)
                            {
                                if (U.cohesionType == MaterialData.CohesionType.DATUM)
                                {
                                    matString += " zdatum: " + U.Datum.ToString();
                                }
                                matString += " deltac: " + U.CohesionChange.ToString();
                                matString += " cutflag: " + (U.IsCutoff ? 1 : 0).ToString();
                                matString += " cutoff: " + U.Cutoff.ToString();
                            }
                            break;
                        }
                    case MaterialStrengthType.INFINITE_STRENGTH:
                        {
                            var IS = mat.Strength as InfiniteStrength;
                            // iac is 1 when sliding is allowed for the infinite-strength material,
                            // and 0 otherwise.
                            matString += " iac: " + (IS.AllowSliding ? 1 : 0).ToString();
                            break;
                        }
                    case MaterialStrengthType.ANISOTROPIC_STRENGTH:
                        {
                            var AS = mat.Strength as AnisotropicStrength;
                            matString += " c: " + AS.Cohesion1.ToString();
                            matString += " phi: " + AS.Phi1.ToString();
                            matString += " c2: " + AS.Cohesion2.ToString();
                            matString += " phi2: " + AS.Phi2.ToString();
                            matString += " dip: " + AS.Dip.data.GetUnderDefaultContext().ToString();
                            matString += " dipdir: " + AS.DipDirection.data.GetUnderDefaultContext().ToString();
                            break;
                        }
                    case MaterialStrengthType.SHEAR_NORMAL_FUNCTION:
                        {
                            var SN = mat.Strength as ShearNormalStrength;
                            // Function-based models write no parameters of their own, only fnid,
                            // the value get_index_of_function returns for the selected function
                            // ID. Discrete, C-phi, generalized anisotropic and
                            // undrained/vertical-stress materials use the same call.
                            matString += " fnid: " + project.functionLibrary.get_index_of_function(SN.SelectedFunctionID, false).ToString();
                            break;
                        }
                    case MaterialStrengthType.C_PHI_FUNCTION:
                        {
                            var CP = mat.Strength as CPhiStrength;
                            matString += " fnid: " + project.functionLibrary.get_index_of_function(CP.SelectedFunctionID, false).ToString();
                            break;
                        }
                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                        {
                            var VS = mat.Strength as VerticalStressRatioStrength;
                            matString += " vsr: " + VS.VericalStressRatio.ToString();
                            matString += " minshear: " + VS.MinShear.ToString();
                            // maxshear is written only when isMaxShear is set, so the engine-side
                            // line has either two or three keys for this model.
                            if (VS.isMaxShear)
                            {
                                matString += " maxshear: " + VS.MaxShear.ToString();
                            }
                            break;
                        }
                    case MaterialStrengthType.BARTON_BANDIS:
                        {
                            var BB = mat.Strength as BartonBandisStrength;
                            matString += " jrc: " + BB.Jrc.ToString();
                            matString += " jcs: " + BB.Jcs.ToString();
                            matString += " phir: " + BB.Phir.ToString();
                            break;
                        }
                    case MaterialStrengthType.POWER_CURVE:
                        {
                            var PC = mat.Strength as PowerCurveStrength;
                            matString += " pca: " + PC.PC_a.ToString();
                            matString += " pcb: " + PC.PC_b.ToString();
                            matString += " pcc: " + PC.PC_c.ToString();
                            matString += " pcd: " + PC.PC_d.ToString();
                            matString += " wav: " + PC.Waviness.ToString();
                            break;
                        }
                    case MaterialStrengthType.HYPERBOLIC:
                        {
                            var HP = mat.Strength as HyperbolicStrength;
                            matString += " hypc: " + HP.Cohesion.ToString();
                            matString += " hypphi: " + HP.Phi.ToString();
                            break;
                        }
                    case MaterialStrengthType.DISCRETE_FUNCTION:
                        {
                            var DF = mat.Strength as DiscreteFunctionStrength;
                            matString += " fnid: " + project.functionLibrary.get_index_of_function(DF.SelectedFunctionID, false).ToString();
                            break;
                        }
                    case MaterialStrengthType.DRAINED_UNDRAINED:
                        {
                            var DU = mat.Strength as DrainedUndrainedStrength;
                            // When cohesion varies with depth, the line carries vd 1, the three
                            // base values and p1 to p12 taken from the undrained and drained
                            // sub-strengths. Otherwise it carries vd 0 and only the first four
                            // keys.
                            if (DU.isCohesionVariesWithDepth)
                            {
                                matString += " vd: " + (1).ToString();
                                matString += " Cu: " + DU.Cu.ToString();
                                matString += " cCu: " + DU.C_Cu_Ratio.ToString();
                                matString += " dphi: " + DU.drainedStrength.Phi.ToString();
                                matString += " p1: " + ((int)DU.undrainedStrength.cohesionType).ToString();
                                matString += " p2: " + ((int)DU.drainedStrength.cohesionType).ToString();
                                matString += " p3: " + DU.undrainedStrength.Cu.ToString();
                                matString += " p4: " + DU.drainedStrength.CPrime.ToString();
                                matString += " p5: " + DU.undrainedStrength.CuChange.ToString();
                                matString += " p6: " + DU.drainedStrength.CPrimeChange.ToString();
                                matString += " p7: " + DU.drainedStrength.CPrimeCuRatio.ToString();
                                matString += " p8: " + DU.undrainedStrength.Cutoff.ToString();
                                matString += " p9: " + (DU.undrainedStrength.IsCutoff ? 1 : 0).ToString();
                                matString += " p10: " + DU.drainedStrength.Datum.ToString();
                                matString += " p11: " + DU.undrainedStrength.Datum.ToString();
                                matString += " p12: " + DU.drainedStrength.Phi.ToString();
                            }
                            else
                            {
                                matString += " vd: " + (0).ToString();
                                matString += " Cu: " + DU.Cu.ToString();
                                matString += " cCu: " + DU.C_Cu_Ratio.ToString();
                                // In the constant case dphi comes from DU.Phi, whereas the
                                // depth-varying case reads drainedStrength.Phi.
                                matString += " dphi: " + DU.Phi.ToString();
                            }
                            // FIELDS: vd Cu cCu dphi p1 p2 p3 p4 p5 p6 p7 p8 p9 p10 p11 p12
                            break;
                        }
                    case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                        {
                            var GA = mat.Strength as GeneralizedAnisotropicStrength;
                            matString += " fnid: " + project.functionLibrary.get_index_of_function(GA.SelectedFunctionID, false).ToString();
                            break;
                        }
                    case MaterialStrengthType.SHANSEP:
                        {
                            var SW = mat.Strength as SHANSEPStrength;
                            // The three SHANSEP coefficients are followed by integer enum codes
                            // and the material-dependent flag. The data points of the
                            // stress-history and material-dependent functions are written later by
                            // write_material_functions.
                            matString += " shansepA: " + SW.SHANSEP_a.ToString();
                            matString += " shansepS: " + SW.SHANSEP_s.ToString();
                            matString += " shansepm: " + SW.SHANSEP_m.ToString();
                            matString += " histype: " + ((int)SW.stressHistoryType).ToString();
                            matString += " shansepmd: " + (SW.isMaterialDependentVerticalStress ? 1 : 0).ToString();
                            matString += " shansepht: " + ((int)SW.stressHistoryTypeMethod).ToString();
                            matString += " shansepcon: " + ((int)SW.Constant).ToString();
                            // mat_maxshear is added only when the SHANSEP maximum shear is
                            // enabled.
                            if (SW.isMaxShear)
                            {
                                matString += " mat_maxshear: " + SW.MaxShear.ToString();
                            }
                            break;
                        }
                    case MaterialStrengthType.BLOCK_MODEL:
                        {
                            var blockstrength = mat.Strength as BlockModelStrength;
                            // A block-model material writes only whether its water parameters are
                            // overridden. Its strength values are not written on this line.
                            matString += " wt_override: " + (blockstrength.override_water_parameters ? 1 : 0).ToString();
                            break;
                        }
                    case MaterialStrengthType.CNI:
                        {
                            var cniStrength = mat.Strength as CNIStrength;
                            matString += " cni_ucs: " + cniStrength.UCS.ToString();
                            matString += " cni_tensile: " + cniStrength.DirectTensileStrength.ToString();
                            matString += " cni_magnitude: " + cniStrength.StrengthMagnitudeCoefficient.ToString();
                            matString += " cni_curvature: " + cniStrength.CurvatureCoefficient.ToString();
                            break;
                        }
                    case MaterialStrengthType.UNDRAINED_VERTICAL_STRESS_FUNCTION:
                        {
                            var UV = mat.Strength as UndrainedVerticalStressStrength;
                            matString += " fnid: " + project.functionLibrary.get_index_of_function(UV.SelectedFunctionID, false).ToString();
                            break;
                        }
                    default:
                        {
                            // Any strength type not listed here appends this text with no leading
                            // space, so it joins directly onto the water reference written before
                            // it.
                            matString += "unhandled material";
                            break;
                        }
                }
                double mat_elastic = 0;
                // IsTensileStrengthInUse returns the tensile value through its out parameter.
                // mat_tensile is written only when the call returns true, and the initial 0 is
                // never written.
                if (MaterialData.IsTensileStrengthInUse(mat, out mat_elastic))
                {
                    matString += " mat_tensile: " + mat_elastic.ToString();
                }

                // These unsaturated-strength, unit-weight and hutype fields are written for every
                // material, whatever its strength model. Only uwsat depends on
                // DefineSaturatedWeight.
                matString += " gw_phi_b: " + mat.UnsaturatedShearStrengthPhiB.ToString();
                matString += " gw_aev: " + mat.UnsaturatedShearStrengthAirEntry.ToString();
                matString += " uw: " + mat.UnitWeight.ToString();
                if (mat.DefineSaturatedWeight)
                {
                    matString += " uwsat: " + mat.SaturatedWeight.ToString();
                }
                matString += " hutype: " + ((int)mat.huType).ToString();

                // The drawdown keys depend on the project-wide setting, not the material. When
                // rapid drawdown is off, none of them appear even if the material has rddEnabled
                // set.
                if (project.GWSetting.IsRapidDrawdownOn)
                {
                    matString += " rd_undrained: " + (mat.rddEnabled ? 1 : 0).ToString();
                    matString += " rd_type: " + ((int)mat.rddEnvelopeType).ToString();
                    // Residual and linear envelopes write their two parameters. Both nonlinear
                    // envelopes write rd_fnid from the same rdd_ShearNormalFunctionID. Any other
                    // envelope type writes only rd_undrained and rd_type.
                    if (mat.rddEnvelopeType == MaterialData.RapidDrawdownShearStrengthEnvelopeType.RESIDUAL_STRENGTH)
                    {
                        matString += " rd_cr: " + mat.rdd_CR.ToString();
                        matString += " rd_phir: " + mat.rdd_PhiR.ToString();
                    }
                    else if (mat.rddEnvelopeType == MaterialData.RapidDrawdownShearStrengthEnvelopeType.KC_LINEAR)
                    {
                        matString += " rd_d: " + mat.rdd_d.ToString();
                        matString += " rd_psi: " + mat.rdd_Psi.ToString();
                    }
                    else if (mat.rddEnvelopeType == MaterialData.RapidDrawdownShearStrengthEnvelopeType.TOTAL_STRESS_NONLINEAR)
                    {
                        matString += " rd_fnid: " + project.functionLibrary.get_index_of_function(mat.rdd_ShearNormalFunctionID, false).ToString();
                    }
                    else if (mat.rddEnvelopeType == MaterialData.RapidDrawdownShearStrengthEnvelopeType.KC_NONLINEAR)
                    {
                        matString += " rd_fnid: " + project.functionLibrary.get_index_of_function(mat.rdd_ShearNormalFunctionID, false).ToString();
                    }
                }
                // stg2 and bbar are needed when excess pore pressure is on, or when rapid drawdown
                // uses the effective-stress method. Total-stress drawdown alone does not write
                // them.
                if (project.GWSetting.IsExcessPPOn || (project.GWSetting.IsRapidDrawdownOn && project.GWSetting.RapidDrawdownMethod == GroundwaterSettings.RapidDrawdownMethodOption.EFFECTIVE_STRESS))
                {
                    matString += " stg2: " + (mat.UseMatWeightExcessPP ? 1 : 0).ToString();
                    matString += " bbar: " + mat.BBar.ToString();
                }

                // The flag is written for every material. The index follows only when the
                // alternate material is itself in usedSolidMaterials and is not the project's
                // excavated material. Otherwise a line can carry "use_alternate_strength: 1" with
                // no index.
                matString += " use_alternate_strength: " + (mat.DefineAlternateStrengthType ? 1 : 0).ToString();
                if (mat.DefineAlternateStrengthType)
                {
                    var alternateStrengthMaterial = this.usedSolidMaterials.Find(matsoil => matsoil.ID == mat.AlternateMaterialID);
                    if (alternateStrengthMaterial != null && alternateStrengthMaterial != project.ExcavatedMaterialOb())
                    {
                        // This index is 0-based, unlike the 1-based soil numbers above. Only a
                        // result of -1 is rejected.
                        int soil_number = this.usedSolidMaterials.IndexOf(alternateStrengthMaterial);
                        if (soil_number >= 0)
                        {
                            matString += " alternate_mat_index: " + soil_number.ToString();
                        }
                    }
                }
                
                // The flag is always present. The limit value follows only when
                // DefineNegativePorePressure is true.
                matString += " use_max_negative_pore_pressure: " + (mat.DefineNegativePorePressure ? 1 : 0).ToString();
                if (mat.DefineNegativePorePressure)
                {
                    matString += " max_negative_pore_pressure: " + mat.NegativePorePressure.ToString();
                }
                fw.WriteLine(matString);
            }
            // A blank line closes the section after the last material.
            fw.WriteLine();
        }

        /// <summary>
        /// First pass over the materials only sets section flags and counts SHANSEP functions. The
        /// second part writes the sections in a fixed order: discrete, c-phi, anisotropic,
        /// shear-normal, undrained/vertical-stress, then SHANSEP. A section is written once if any
        /// material uses that model, and it then contains every function in the library list, not
        /// just the referenced ones.
        /// </summary>
        private void write_material_functions()
        {
            var project = this.project;
            if (!usedSolidMaterials.Any())
            {
                return;
            }

            bool writeDiscrete = false;
            bool writeCPhi = false;
            bool writeAnisotropic = false;
            bool writeShearNormal = false;
            bool writeSHANSEP = false;
            bool writeUV = false;

            // These counters count SHANSEP materials, not library functions. One counts materials
            // with a stress-history function and one counts materials with material-dependent
            // vertical stress. Each count is written as numfunctions for its subsection.
            int num_functions_shansep = 0;
            int num_functions_shansep_material = 0;

            foreach (var mat in usedSolidMaterials)
            {
                // Strength types without a case here leave all flags false and add no function
                // section.
                switch (mat.StrengthType)
                {
                    case MaterialStrengthType.DISCRETE_FUNCTION:
                        {
                            writeDiscrete = true;
                            break;
                        }
                    case MaterialStrengthType.SHEAR_NORMAL_FUNCTION:
                        {
                            writeShearNormal = true;
                            break;
                        }
                    case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                        {
                            writeAnisotropic = true;
                            break;
                        }
                    case MaterialStrengthType.C_PHI_FUNCTION:
                        {
                            writeCPhi = true;
                            break;
                        }
                    case MaterialStrengthType.UNDRAINED_VERTICAL_STRESS_FUNCTION:
                        {
                            writeUV = true;
                            break;
                        }
                    case MaterialStrengthType.SHANSEP:
                        {
                            writeSHANSEP = true;
                            var shansepMaterial = mat.Strength as SHANSEPStrength;
                            // Each SHANSEP material can add to both counters. A material with a
                            // history function and material-dependent stress is counted once in
                            // each subsection.
                            if (shansepMaterial.IsStressHistoryFunctionDefined())
                            {
                                num_functions_shansep++;
                            }
                            if (shansepMaterial.isMaterialDependentVerticalStress)
                            {
                                num_functions_shansep_material++;
                            }
                            break;
                        }
                    case MaterialStrengthType.DRAINED_UNDRAINED:
                        {
                            // this strength has no function support
                            break;
                        }
                    case MaterialStrengthType.BLOCK_MODEL:
                        {
                            // this strength has no function support
                            break;
                        }
                }
            }

            if (writeDiscrete)
            {
                fw.WriteLine("discrete strength functions:");
                // The count is read once before the loop. Functions are written in library order,
                // and each header gives the ordinal iFunc+1 and the 0-based id iFunc.
                for (int iFunc = 0, funcCount = project.functionLibrary.DiscreteFunctions.Count; iFunc < funcCount; iFunc++)
                {
                    var func = project.functionLibrary.DiscreteFunctions[iFunc];
                    int engine_int_method = 0;
                    if (func.Is3D)
                    {
                        // The interpolation method is written as the value found in the 3D or 2D
                        // mapping table, indexed by the enum's integer value, and not as the enum
                        // itself.
                        engine_int_method = map_interpolation3D_to_engine[(int)func.InterpolationMethod];
                    }
                    else
                    {
                        engine_int_method = map_interpolation2D_to_engine[(int)func.InterpolationMethod];
                    }

                    // For example, the first function, a 2D function with 5 points, starts "1 num:
                    // 5 id: 0 dim: 0 strength: ..." with the integer function type and the mapped
                    // interpolation code.
                    string s = string.Format("{0} num: {1} id: {2} dim: {3} strength: {4} interp: {5}", (iFunc + 1),
                        func.DataPoints.Count, iFunc, (func.Is3D) ? 1 : 0, (int)func.DiscreteFunctionType,
                        engine_int_method);
                    fw.WriteLine(s);
                    // The undrained function type writes each point's Cu in the coh column. Every
                    // other type writes C.
                    bool isStrength = func.DiscreteFunctionType == eDiscreteFunctionType.DF_UNDRAINED;
                    if (func.Is3D == false)
                    {
                        // For 2D functions, only one horizontal coordinate is written. It is x
                        // for a function in the XZ plane, otherwise y.
                        bool bIsYplane = func.Plane2D_type == EvviVik.Plane2DType.XZ_PLANE;

                        for (int iPt = 0; iPt < func.DataPoints.Count; iPt++)
                        {
                            // The coh column holds Cu for undrained functions and C for other
                            // types.
                            s = string.Format("\t{0}: {1} z: {2} coh: {3} phi: {4} gsi: {5} mi: {6} d: {7} ucs: {8}", bIsYplane ? "x" : "y",
                                bIsYplane ? func.DataPoints[iPt].X : func.DataPoints[iPt].Y,
                                func.DataPoints[iPt].Z, isStrength ? func.DataPoints[iPt].Cu : func.DataPoints[iPt].C,
                                func.DataPoints[iPt].Phi,
                                func.DataPoints[iPt].Gsi, func.DataPoints[iPt].Mi, func.DataPoints[iPt].D, func.DataPoints[iPt].UCS);
                            fw.WriteLine(s);
                        }
                    }
                    else
                    {
                        // 3D functions write both horizontal coordinates on every point line. The
                        // remaining columns are the same as for 2D points.
                        for (int iPt = 0; iPt < func.DataPoints.Count; iPt++)
                        {
                            s = string.Format("\tx: {0} y: {1} z: {2} coh: {3} phi: {4} gsi: {5} mi: {6} d: {7} ucs: {8}",
                                func.DataPoints[iPt].X, func.DataPoints[iPt].Y,
                                func.DataPoints[iPt].Z, isStrength ? func.DataPoints[iPt].Cu : func.DataPoints[iPt].C,
                                func.DataPoints[iPt].Phi,
                                func.DataPoints[iPt].Gsi, func.DataPoints[iPt].Mi, func.DataPoints[iPt].D, func.DataPoints[iPt].UCS);
                            fw.WriteLine(s);
                        }
                    }
                }

                fw.WriteLine();
            }
            if (writeCPhi)
            {
                fw.WriteLine("c phi functions:");
                for (int iFunc = 0, funcCount = project.functionLibrary.CPhiFunctions.Count; iFunc < funcCount; iFunc++)
                {
                    var func = project.functionLibrary.CPhiFunctions[iFunc];
                    // C-phi points are numbered from 1 with pt and list the normal stress, phi and
                    // cohesion.
                    string s = string.Format("{0} num: {1} id: {2}", (iFunc + 1), func.DataPoints.Count, iFunc);
                    fw.WriteLine(s);
                    for (int iPt = 0; iPt < func.DataPoints.Count; iPt++)
                    {
                        s = string.Format("\tpt: {0} n: {1} phi: {2} c: {3}", iPt + 1, func.DataPoints[iPt].Normal,
                            func.DataPoints[iPt].Phi, func.DataPoints[iPt].Cohesion);
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine();
            }
            if (writeAnisotropic)
            {
                fw.WriteLine("anisotropic strength functions:");
                for (int iFunc = 0, funcCount = project.functionLibrary.GeneralizedAnisotropicFunctions.Count;
                     iFunc < funcCount;
                     iFunc++)
                {
                    var func = project.functionLibrary.GeneralizedAnisotropicFunctions[iFunc];
                    // basematid is the soil number GetSoilNumber gives for the function's base
                    // material, and mapping_type is the integer value of
                    // anisotropyMappingFunction.
                    string s = string.Format("{0} num: {1} id: {2} basematid: {3} mapping_type: {4}", (iFunc + 1),
                        func.DataPoints.Count, iFunc, GetSoilNumber(func.BaseMaterialID), (int)func.anisotropyMappingFunction);
                    fw.WriteLine(s);
                    for (int iPt = 0; iPt < func.DataPoints.Count; iPt++)
                    {
                        // The definition belongs to the function, so all points of one function
                        // share one format. Surface definitions reference a geometry node number,
                        // and the others write dip and dip direction with block-model flags.
                        if (func.anisotropyDefinition == AnisotropyDefinition.SURFACE)
                        {
                            // The surface ID is turned into a number by GetGeometryNodeIdentifier,
                            // so the output refers to geometry by number rather than by ID.
                            int surface_number = GetGeometryNodeIdentifier(func.DataPoints[iPt].SurfaceID);

                            s = string.Format("\tsurfid: {0} A1: {1} A2: {2} B1: {3} B2: {4} matid: {5}",
                                surface_number, func.DataPoints[iPt].A1, func.DataPoints[iPt].A2,
                                func.DataPoints[iPt].B1, func.DataPoints[iPt].B2, GetSoilNumber(func.DataPoints[iPt].MaterialID));
                        }
                        else
                        {
                            // Dip and dip direction are read through GetUnderDefaultContext.
                            // use_block_dip and use_block_dip_dir are 1 when the matching value
                            // comes from a BlockModelDataProvider.
                            s = string.Format("\tdip: {0} dipdir: {1} A1: {2} A2: {3} B1: {4} B2: {5} matid: {6} use_block_dip: {7} use_block_dip_dir: {8}",
                                func.DataPoints[iPt].Dip.data.GetUnderDefaultContext(), func.DataPoints[iPt].DipDir.data.GetUnderDefaultContext(),
                                func.DataPoints[iPt].A1, func.DataPoints[iPt].A2,
                                func.DataPoints[iPt].B1, func.DataPoints[iPt].B2, GetSoilNumber(func.DataPoints[iPt].MaterialID),
                                func.DataPoints[iPt].Dip.data is BlockModelDataProvider ? 1 : 0, func.DataPoints[iPt].DipDir.data is BlockModelDataProvider ? 1 : 0);
                        }
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine();
            }
            if (writeShearNormal)
            {
                fw.WriteLine("shear normal functions:");
                for (int iFunc = 0, funcCount = project.functionLibrary.ShearNormalFunctions.Count; iFunc < funcCount; iFunc++)
                {
                    var func = project.functionLibrary.ShearNormalFunctions[iFunc];
                    string s = string.Format("{0} num: {1} id: {2}", (iFunc + 1), func.DataPoints.Count, iFunc);
                    fw.WriteLine(s);
                    for (int iPt = 0; iPt < func.DataPoints.Count; iPt++)
                    {
                        // Shear-normal points are written in list order as normal/shear pairs with
                        // no point number.
                        s = string.Format("\tn: {0} s: {1}", func.DataPoints[iPt].Normal, func.DataPoints[iPt].Shear);
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine();
            }
            if (writeUV)
            {
                fw.WriteLine("undrained/vertical stress functions:");
                for (int iFunc = 0, funcCount = project.functionLibrary.UndrainedVerticalStressFunctions.Count; iFunc < funcCount; iFunc++)
                {
                    var func = project.functionLibrary.UndrainedVerticalStressFunctions[iFunc];
                    string s = string.Format("{0} num: {1} id: {2}", (iFunc + 1), func.DataPoints.Count, iFunc);
                    fw.WriteLine(s);
                    for (int iPt = 0; iPt < func.DataPoints.Count; iPt++)
                    {
                        // Each undrained/vertical-stress point is a vertical stress and undrained
                        // strength pair.
                        s = string.Format("\tv: {0} s: {1}", func.DataPoints[iPt].VerticalStress, func.DataPoints[iPt].UndrainedStrength);
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine();
            }
            // Each SHANSEP subsection is written only when its counter is above zero. When
            // writeSHANSEP is true but both counts are zero, only the closing blank line is
            // written.
            if (writeSHANSEP)
            {
                if (num_functions_shansep > 0)
                {
                    fw.WriteLine("shansep variable functions:");
                    fw.WriteLine("\tnumfunctions: " + num_functions_shansep.ToString());
                    // Walks every used material so the soil numbers match write_materials. The as
                    // cast gives null for non-SHANSEP materials, and these are skipped together
                    // with SHANSEP materials that have no history function.
                    foreach (var mat in usedSolidMaterials)
                    {
                        int matid = this.usedSolidMaterials.IndexOf(mat) + 1;
                        string s1 = "\t\tsoil: " + matid.ToString();
                        var sw = mat.Strength as SHANSEPStrength;
                        if (sw != null && sw.IsStressHistoryFunctionDefined())
                        {
                            // A depth-based stress history writes Depth in the x column; the other
                            // methods write Elevation.
                            bool isOCRvsDepth = sw.stressHistoryTypeMethod == eStressHistoryTypeMethod.DEPTH;
                            fw.WriteLine(s1 + " numdata: " + sw.DataPoints.Count.ToString());
                            for (int iPt = 0; iPt < sw.DataPoints.Count; iPt++)
                            {
                                // Points are numbered from 1. x holds Depth when the stress
                                // history is defined against depth and Elevation otherwise, and y
                                // is the overconsolidation ratio.
                                string s2 = string.Format("\t\t\tid1: {0} x: {1} y: {2}", iPt + 1, isOCRvsDepth ? sw.DataPoints[iPt].Depth : sw.DataPoints[iPt].Elevation, sw.DataPoints[iPt].OverconsolidationRatio);
                                fw.WriteLine(s2);
                            }
                        }
                    }
                }
                if (num_functions_shansep_material > 0)
                {
                    // The blank separator appears only when the variable-function subsection was
                    // written just before.
                    if (num_functions_shansep > 0)
                    {
                        fw.WriteLine("");
                    }
                    fw.WriteLine("shansep material dependent functions:");
                    fw.WriteLine("\tnumfunctions: " + num_functions_shansep_material.ToString());
                    // Uses the same walk and soil numbering as above, but selects SHANSEP
                    // materials with material-dependent vertical stress.
                    foreach (var mat in usedSolidMaterials)
                    {
                        int matid = this.usedSolidMaterials.IndexOf(mat) + 1;
                        string s1 = "\t\tsoil: " + matid.ToString();
                        var sw = mat.Strength as SHANSEPStrength;
                        if (sw != null && sw.isMaterialDependentVerticalStress)
                        {
                            fw.WriteLine(s1 + " numdata: " + sw.MaterialStressDataPoints.Count.ToString());
                            for (int iPt = 0; iPt < sw.MaterialStressDataPoints.Count; iPt++)
                            {
                                // Each point pairs the soil number GetSoilNumber gives for the
                                // point's material, written under invalidid, with its vertical
                                // stress factor.
                                string s2 = string.Format("\t\t\tid1: {0} invalidid: {1} shfactor: {2}", iPt + 1, GetSoilNumber(sw.MaterialStressDataPoints[iPt].MaterialID), sw.MaterialStressDataPoints[iPt].VerticalStressFactor);
                                fw.WriteLine(s2);
                            }
                        }
                    }
                }
                // One blank line ends the whole SHANSEP block, after whichever subsections were
                // written.
                fw.WriteLine();
            }
        }
    }
}
