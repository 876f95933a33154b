/*
 * Builds the plasticity part of a material's entry in the compute file as one text block for a
 * given stage. The block starts with " Plasticity Specifications: " and a keyword naming the yield
 * model, followed by an indented line of "Name: value" pairs; some models also get tabular rows or
 * joint lines. Master block materials and every strength implementing
 * IMultiYieldGeneralSurfaceStrength return early. All other materials go through a switch on
 * StrengthType, and block-model options gathered on the way are appended at the end. Material and
 * surface numbers are 1-based positions in the writer's shared lists usedSolidMaterials,
 * usedSolidBaseMaterials and usedAnisotropicSurfaceID, so those lists must be filled before this
 * runs.
 */
using Xceed.Wpf.Toolkit;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// get the strength part of material as a string for compute file writing purspose
        /// </summary>
        /// <param name="m">the material</param>
        /// <param name="stage">the stage</param>
        /// <param name="bmImported">flag to tell if the model is imported from a block model</param>
        private string get_material_strength(MaterialData m, Stage stage, bool bmImported)
        {
            // Every branch either appends to this header, or replaces the whole result with an
            // empty string so no plasticity specification is written for the material.
            const string plasticity = " Plasticity Specifications: ";
            // im accumulates the whole block. Branches that find the material not plastic append
            // "Non" to the header and stop. If StrengthType matches no case below, im stays as the
            // bare header.
            string im = plasticity;
            //check is the master block material
            if (m.BlockType == MaterialData.BlockModelType.MASTER)
            {
                // A master block material gets only this keyword. It skips the strength checks,
                // and no block-model options are appended.
                im += "MasterBlockMaterial";
                return im;
            }

            // Holds the IDs of the base materials taken from the Item2 of each
            // usedSolidBaseMaterials tuple. The Mohr-Coulomb and generalized Hoek-Brown cases use
            // it to tell the block-model helpers whether this material is itself a base material.
            HashSet<string> solidBaseMatIDs = usedSolidBaseMaterials.Select(sy => sy.Item2.ID).ToHashSet();

            string bm_options = "";
            // The type test on this strength object decides the path. Surface-based strengths are
            // handled first and return directly, so the bm_options tail at the end is never added
            // for them.
            MaterialStrength strength = m.Strength;
            //MultiYieldGeneralSurface surface then generalized anisotropic, jointed mohr coulomb, Jointed Generalized HB
            if (strength is IMultiYieldGeneralSurfaceStrength)
            {
                // Joints are written only for a plastic strength that is not flagged as an
                // implicit SSR material. In every other case the result is the header plus "Non".
                bool writeJoints = m.Strength.IsPlastic && !(strength as IMultiYieldGeneralSurfaceStrength).IsImplicitSSRMaterial;
                if (!writeJoints)
                {
                    im += "Non";
                }
                else
                {
                    IMultiYieldGeneralSurfaceStrength jointed_strength = strength as IMultiYieldGeneralSurfaceStrength;

                    // The joint list is built on first use so the count and loop below have a list
                    // to read. This call changes the strength object itself, so later calls find
                    // the joints already present.
                    if (jointed_strength.multiYieldGeneralSurfaceJoints == null)
                        jointed_strength.ConstructJoints(project);
                    // Searches usedSolidMaterials followed by the Item2 materials of
                    // usedSolidBaseMaterials, in that order. The written Base_Material is the
                    // 1-based position in that combined list.
                    MaterialData baseMat = usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)).ToList().Find(m_ => m_.ID == jointed_strength.BaseMaterialID);
                    // Worked example: with usedSolidMaterials A, B, C and one base material D, the
                    // combined list is A, B, C, D, and a BaseMaterialID equal to D's ID gives
                    // index 3, written as "Base_Material: 4". When no ID matches, baseID falls
                    // back to 0 and the line reads "Base_Material: 1".
                    int baseID = baseMat == null ? 0 : usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)).ToList().IndexOf(baseMat);
                    im += "MultiYieldGeneralSurface" + Environment.NewLine;
                    im += " Base_Material: " + (baseID + 1) + Environment.NewLine;
                    // The count written here is the full joint list, including any joint that the
                    // loop below skips.
                    im += " Number_of_Joints: " + (jointed_strength.multiYieldGeneralSurfaceJoints.Count) + Environment.NewLine;

                    // Each joint becomes one line: surface number, the A1/B1/A2/B2 parameters,
                    // joint material number, orientation and the SSR flag. Lines are separated by
                    // newlines, with none after the last joint.
                    foreach (var joint in jointed_strength.multiYieldGeneralSurfaceJoints)
                    {
                        // anisotropyDefinition belongs to the strength, not to the joint, so
                        // either every joint takes the same branch here or every joint is skipped
                        // by the continue below.
                        if (jointed_strength.anisotropyDefinition == eAnisotropyDefinition.SURFACE)
                        {
                            // usedAnisotropicSurfaceID maps a surface ID to a zero-based surface
                            // number, which is written 1-based.
                            im += "  SurfaceID: " + (this.usedAnisotropicSurfaceID[joint.SurfaceID] + 1) + " ";
                        }
                        else if (jointed_strength.anisotropyDefinition == eAnisotropyDefinition.DIP_DIPDIR)
                        {
                            // With a dip/dip-direction definition no surface is referenced, so the
                            // surface number is written as 0.
                            im += "  SurfaceID: 0 ";
                        }
                        else
                        {
                            continue;
                        }

                        // Joint materials are looked up in the same combined list as the base
                        // material, with the same fallback to 1 when the ID is not found.
                        MaterialData mat_joint = usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)).ToList().Find(m_ => m_.ID == joint.MaterialID);
                        int mat_joint_id = mat_joint == null ? 0 : usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)).ToList().IndexOf(mat_joint);
                        // Builds a plane from the joint's dip and dip direction to get its normal
                        // vector, which is written below as Nx, Ny and Nz.
                        PlanarDirection orientation = new PlanarDirection { DirectionType = PlanarDirectionType.DIP_DIRECTION_AND_DIP, Dip = joint.GetDip(), DipDirection = joint.GetDipDirection() };
                        Vector3D nv = orientation.NormalDirection;
                        // The pattern match limits this to RS3GeneralizedAnisotropicPoint joints
                        // that take their dip or dip direction from the block model. Any other
                        // joint type writes the normal vector.
                        bool useBlkModelOrientation = joint is RS3GeneralizedAnisotropicPoint rS3GenPoint && (rS3GenPoint.UseBlockModelDip || rS3GenPoint.UseBlockModelDipDirection);
                        // For block-model orientation the raw Dip and Dipdir angles are written in
                        // place of the normal components, so the line carries one of two layouts.
                        string orientStr = useBlkModelOrientation ? (" Dip: " + joint.GetDip().ToString() + " Dipdir: " + joint.GetDipDirection().ToString()) :
                            (@" Nx: " + (nv).X + @" Ny: " + (nv).Y + @" Nz: " + nv.Z);
                        im += @"A1: " + joint.A1.ToString() + @" B1: " + joint.B1.ToString() + @" A2: " + joint.A2.ToString() + @" B2: " + joint.B2.ToString() + @" Joint_Material: " + (mat_joint_id + 1) +
                            orientStr + @" SSR: " + (m.UseSSR ? 1 : 0);

                        // The block-model option line for a joint is fetched only when the
                        // BlockModel helper says it applies to this material, joint and import
                        // state.
                        if (ComputeFileWriter.BlockModel.GeneralizeAnisotropicBlockDataOptionApplicable(m, joint as RS3GeneralizedAnisotropicPoint, bmImported))
                        {
                            string option = ComputeFileWriter.BlockModel.GetGeneralizeAnisotropicOptions(m, joint as RS3GeneralizedAnisotropicPoint, true);
                            // Even when the helper applies, the option line is added on its own
                            // indented line only if it is non-empty and the joint uses block-model
                            // orientation.
                            im += (string.IsNullOrEmpty(option) || !useBlkModelOrientation) ? "" : Environment.NewLine + "  " + option;
                        }
                        // Reference comparison with Last() puts a newline between joints but none
                        // after the final one. This keeps the block from ending with an empty
                        // line.
                        im += !ReferenceEquals(joint, jointed_strength.multiYieldGeneralSurfaceJoints.Last()) ? Environment.NewLine : "";

                    }
                }
                // Returns without the bm_options tail. Surface-based strengths carry their
                // block-model options on the joint lines instead.
                return im;
            }


            //non-surface based strength material type
            switch (m.StrengthType)
            {
                case MaterialStrengthType.MOHR_COULOMB:
                    // With Duncan-Chang hyperbolic stiffness the header is dropped and the method
                    // returns an empty string, because bm_options is still empty at the end.
                    if (m.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                    {
                        im = "";
                        break;
                    }
                    // The direct casts in this switch throw if m.Strength is not the expected
                    // class. The cases that use "as" instead get null and fail on the first
                    // property read.
                    MohrCoulombStrength part = (MohrCoulombStrength)m.Strength;
                    bool jointedMc = m.StrengthType == MaterialStrengthType.JOINTED_MOHR_COULOMB;
                    if (!part.IsPlastic && !jointedMc)
                    {
                        im += "Non";
                        break;
                    }
                    //if it is rockmass's intact rock, instead of MohrCoulomb, it is MC_Jointed
                    string mc_entry = jointedMc ? "MC_Jointed" : "MohrCoulomb";
                    // Tensile strengths equal to double.MaxValue are replaced with veryLargeDouble
                    // so the file carries that finite value instead. Other values pass through
                    // unchanged.
                    double ten = part.TensileStrengthAtStage(stage);
                    if (ten == double.MaxValue)
                    {
                        ten = veryLargeDouble;
                    }
                    double res_ten = part.TensileStrengthResidualAtStage(stage);
                    if (res_ten == double.MaxValue)
                    {
                        res_ten = veryLargeDouble;
                    }

                    // Peak and residual cohesion, friction angle and tensile strength, plus
                    // dilation, are taken for the given stage. Apply_SSR is 1 or 0 from the
                    // material's UseSSR flag.
                    im += mc_entry + Environment.NewLine + "  C: " + part.CohesionAtStage(stage) + " phi: " + part.FrictionAngleAtStage(stage) +
                        " dil: " + part.DilationAngleAtStage(stage) + " T: " + ten + " Cr: " + part.CohesionResidualAtStage(stage) + " phir: " + part.FrictionAngleResidualAtStage(stage) + " Tr: " + res_ten
                        + " Apply_SSR: " + (m.UseSSR ? 1 : 0);

                    // Unsaturated parameters are appended only when a groundwater method is active
                    // and the material asks for unsaturated shear strength. Otherwise the line
                    // ends at Apply_SSR.
                    if (project.GWSetting.Method != GWMethod.GW_NONE && part.MCUnsaturatedBehavior == MohrCoulombStrength.MCUnsaturatedBehaviorType.UNSATURATED_SHEAR_STRENGTH)
                    {
                        // Under Fredlund, the cut-off is clamped at zero when used, and -1
                        // otherwise. Example: a stored maximum of -5 is written as 0, and a stored
                        // 20 stays 20. Any unsaturated type other than the two handled here
                        // appends nothing.
                        if (part.UnsaturatedShearStrength == MohrCoulombStrength.UnsaturatedShearStrengthType.FREDLUND)
                        {
                            im += " Phi_b: " + part.UnsaturatedShearStrengthPhiBAtStage(stage) +
                                " Air_Entry: " + part.UnsaturatedShearStrengthAirEntryAtStage(stage) +
                                " unsatShearStrength: " + (part.UseMaxNegPWPUnsaturatedShearStrength ? 1 : 0) +
                                " negativePWPCutOff: " + (part.UseMaxNegPWPUnsaturatedShearStrength ? (Math.Max(0, part.MaxNegPWPUnsaturatedShearStrength)).ToString() : "-1");
                        }
                        else if (part.UnsaturatedShearStrength == MohrCoulombStrength.UnsaturatedShearStrengthType.VANAPALLI)
                        {
                            // Vanapalli writes a fixed Phi_b of 0, a flag of 2 and no cut-off,
                            // keeping only the stage's air entry value.
                            im += " Phi_b: 0" +
                               " Air_Entry: " + part.UnsaturatedShearStrengthAirEntryAtStage(stage) +
                               " unsatShearStrength: 2 negativePWPCutOff: -1";
                        }
                    }

                    // Block-model options are collected in bm_options rather than appended at
                    // once. They are added on their own line after the switch.
                    if (ComputeFileWriter.BlockModel.MohrCoulumbBlockDataOptionApplicable(part, bmImported, solidBaseMatIDs.Contains(m.ID)))
                    {
                        bm_options += ComputeFileWriter.BlockModel.GetMohrCoulumbOptions(part, true);
                    }
                    break;
                //MC_Jointed section
                case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                    // This case writes the same MultiYieldGeneralSurface layout as the
                    // surface-based path, but takes its base and joint numbers from BaseMatID
                    // instead of looking them up in the material lists.
                    var jointed_mc_part = (JointedMohrCoulombStrength)m.Strength;
                    if (!jointed_mc_part.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // Number_of_Joints is written from m.JointsCount. The loop below can write
                    // fewer joint lines if the Joints array is shorter.
                    im += "MultiYieldGeneralSurface" + Environment.NewLine + " Base_Material: " + (jointed_mc_part.BaseMatID + 1)
                        + "\n Number_of_Joints: " + (m.JointsCount);
                    var durr_jc_j = 0;
                    for (int j = 0; j < m.JointsCount; j++)
                    {
                        // Stops once j reaches the length of the Joints array, so a JointsCount
                        // larger than the array does not index past its end.
                        if (j >= jointed_mc_part.Joints.Length)
                        {
                            break;
                        }
                        // Each joint's normal comes from the orientation selected in its slip
                        // criterion.
                        var mc_j_normal_orient = jointed_mc_part.Joints[j].slipCriterion.GetSelectedJointOrientation().getNormal();
                        // SurfaceID and the A/B parameters are fixed at 0. Joint materials are
                        // numbered straight after the base material: with BaseMatID 4 the base is
                        // written as 5, the first joint as 6 and the second as 7.
                        im += "\n  SurfaceID: 0 A1: 0 B1: 0 A2: 0 B2: 0 Joint_Material: " + (jointed_mc_part.BaseMatID + 1 + durr_jc_j++ + 1) +
                            " Nx: " + mc_j_normal_orient.X + @" Ny: " + mc_j_normal_orient.Y + @" Nz: " + mc_j_normal_orient.Z + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
                    }

                    break;
                case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                    // Jointed generalized Hoek-Brown is written exactly like the jointed
                    // Mohr-Coulomb case above: same keyword, base number, joint numbering and
                    // fixed zero fields.
                    var jointed_hb_part = (JointedGeneralizedHoekBrownStrength)m.Strength;
                    if (!jointed_hb_part.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }
                    im += "MultiYieldGeneralSurface" + Environment.NewLine + " Base_Material: " + (jointed_hb_part.BaseMatID + 1)
                        + "\n Number_of_Joints: " + (m.JointsCount);
                    var durr_jhb_j = 0;
                    for (int j = 0; j < m.JointsCount; j++)
                    {
                        if (j >= jointed_hb_part.Joints.Length)
                        {
                            break;
                        }
                        var mc_j_normal_orient = jointed_hb_part.Joints[j].slipCriterion.GetSelectedJointOrientation().getNormal();
                        // Same numbering as the jointed Mohr-Coulomb loop. The counter starts at 0
                        // and the joint number is BaseMatID + 2 + j.
                        im += "\n  SurfaceID: 0 A1: 0 B1: 0 A2: 0 B2: 0 Joint_Material: " + (jointed_hb_part.BaseMatID + 1 + durr_jhb_j++ + 1) +
                            " Nx: " + mc_j_normal_orient.X + @" Ny: " + mc_j_normal_orient.Y + @" Nz: " + mc_j_normal_orient.Z + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
                    }

                    break;
                case MaterialStrengthType.DRUCKER_PRAGER:
                    DruckerPragerStrength dp_part = (DruckerPragerStrength)m.Strength;
                    if (!dp_part.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // The Drucker-Prager parameters reuse the Mohr-Coulomb field names phi and
                    // phir for the Q parameters. KC and KCr carry the K parameter. Tensile
                    // strengths are written as returned, without the double.MaxValue replacement
                    // used for Mohr-Coulomb.
                    im += "DruckerPrager" + Environment.NewLine + "  KC: " + dp_part.KParameterAtStage(stage) + " phi: " + dp_part.QParameterAtStage(stage) +
                            " dil: " + dp_part.DilationParameterAtStage(stage) + " T: " + dp_part.TensileStrengthAtStage(stage) + " KCr: " + dp_part.KParameterResidualAtStage(stage) + " phir: " + dp_part.QParameterResidualAtStage(stage) + " Tr: " + dp_part.TensileStrengthResidualAtStage(stage) + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
                    break;
                case MaterialStrengthType.HOEK_BROWN:
                    var hb_part = (HoekBrownStrength)m.Strength;
                    // "Non" is written only when the strength is neither plastic nor jointed. A
                    // jointed elastic strength still gets the full parameter line.
                    if (!hb_part.IsPlastic && !hb_part.IsJointed)
                    {
                        im += "Non";
                        break;
                    }


                    // Written under the generalized Hoek-Brown keyword. a and ar are fixed at 0.5,
                    // and the tension cut-off fields are 0. TensileFlag comes from the
                    // project-wide analysis setting rather than from the material.
                    im += "GeneralizedHoekBrown" + Environment.NewLine + "  ucs: " + hb_part.IntactCompressiveStrengthAtStage(stage) + " mb: " + hb_part.MbParameterAtStage(stage) + " s: " + hb_part.SParameterAtStage(stage) +
                        " a: " + 0.5 + " mbr: " + hb_part.MbParameterResidualAtStage(stage) + " sr: " + hb_part.SParameterResidualAtStage(stage) + " ar: " + 0.5 + " dil: " + hb_part.DilationParameterAtStage(stage) + " TensileFlag: " + (project.AnalysisSetting.is_tensile_failure_HoekBrown ? 1 : 0) + " TensionCutoffOptions: " + 0 + " TensionCutoff: " + 0 + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " SSR_Option: " + 0;
                    break;
                case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                    var gen_hb_part = (GeneralizedHoekBrownStrength)m.Strength;
                    if (!gen_hb_part.IsPlastic && m.StrengthType == MaterialStrengthType.GENERALIZED_HOEK_BROWN)
                    {
                        im += "Non";
                        break;
                    }

                    im += "GeneralizedHoekBrown" + Environment.NewLine + "  ucs: " + gen_hb_part.IntactCompressiveStrengthAtStage(stage);
                    // Either the GSI, mi and D inputs with their residuals are written, or the
                    // derived mb, s and a values for the stage. The GSI set is read directly from
                    // GsiParameters and does not vary by stage.
                    if (gen_hb_part.UsingGSI_MI_D_Calc)
                    {
                        im += " GSI: " + gen_hb_part.GsiParameters.GSI +
                            " mi: " + gen_hb_part.GsiParameters.IntactRockConstantMI +
                            " d: " + gen_hb_part.GsiParameters.DisturbanceFactorD +
                            " GSIr: " + gen_hb_part.GsiParameters.GSIResidual +
                            " mir: " + gen_hb_part.GsiParameters.IntactRockConstantMIResidual +
                            " dr: " + gen_hb_part.GsiParameters.DisturbanceFactorDResidual;
                    }
                    else
                    {
                        im += " mb: " + gen_hb_part.MbParameterAtStage(stage) + " s: " + gen_hb_part.SParameterAtStage(stage) +
                          " a: " + gen_hb_part.AParameterAtStage(stage) + " mbr: " + gen_hb_part.MbParameterResidualAtStage(stage) + " sr: " + gen_hb_part.SParameterResidualAtStage(stage) + " ar: " + gen_hb_part.AParameterResidualAtStage(stage);
                    }
                    // TensionCutoffOptions is 1 for any cut-off option other than NONE, and
                    // TensionCutoffValue is written in both cases. SSR_Option is always 0 here.
                    im += " dil: " + gen_hb_part.DilationParameterAtStage(stage) + " TensileFlag: " + (project.AnalysisSetting.is_tensile_failure_HoekBrown ? 1 : 0) + " TensionCutoffOptions: " + (gen_hb_part.TensionCutoff != GeneralizedHoekBrownStrength.TensionCutoffOption.NONE ? 1 : 0) + " TensionCutoff: " + gen_hb_part.TensionCutoffValue + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " SSR_Option: " + 0;
                    // As in the Mohr-Coulomb case, applicability also depends on whether this
                    // material's ID is among the base materials.
                    if (ComputeFileWriter.BlockModel.GenHoekBrownBlockDataOptionApplicable(gen_hb_part, bmImported, solidBaseMatIDs.Contains(m.ID)))
                    {
                        bm_options += ComputeFileWriter.BlockModel.GetGenHoekBrownOptions(gen_hb_part, true);
                    }
                    break;
                // Both Cam Clay variants return an empty string, with no header and no block-model
                // options.
                case MaterialStrengthType.CAM_CLAY:
                case MaterialStrengthType.MODIFIED_CAM_CLAY:
                    im = "";
                    break;
                case MaterialStrengthType.DISCRETE_FUNCTION:
                    // When the material has no function selected, df_id stays 0. An error is
                    // logged and a warning is added to Result, and the first discrete function is
                    // written in its place.
                    DiscreteFunctionStrength dis_part = (DiscreteFunctionStrength)m.Strength;
                    int df_id = 0;
                    if (!string.IsNullOrEmpty(dis_part.SelectedFunctionID))
                    {
                        df_id = project.PropertyFunctions.get_index_of_function(dis_part.SelectedFunctionID, false);
                    }
                    else
                    {
                        Serilog.Log.Error("ComputeFileWriter: material property {MaterialName} doesn't have a discrete function selection.", m.Name);
                        Result.WarningMessage +=
                            "Error in compute file: material property " + (m.Name + " doesn't have a discrete function selection." + Environment.NewLine);
                    }
                    // The cast assumes the function at df_id is an
                    // RS3DiscreteFunctionStrengthFunction. A different type throws.
                    RS3DiscreteFunctionStrengthFunction ds = (RS3DiscreteFunctionStrengthFunction)project.PropertyFunctions.DiscreteFunctions[df_id];
                    // Cohesion and friction are written as fixed 1 with zero dilation. Only the
                    // tensile values and the residual factor, written as Cr, come from the
                    // function.
                    im += "discrete_function" + Environment.NewLine + "  C: 1 phi: 1 dil: 0 T: " + ds.TensileStrength + " Cr: " + ds.ResidualStrengthFactor + " phir: 1 Tr: " + ds.TensileStrengthResidual + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " Phi_b: 0 Air_Entry: 0";
                    break;
                case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                    MohrCoulombWithCapStrength mcwc_strength = (MohrCoulombWithCapStrength)m.Strength;

                    // ConeType is 0 for an elliptical cap and -1 for any other cap type.
                    int specType = mcwc_strength.Cap == CapType.ELLIPTICAL ? 0 : -1;

                    // CapExist maps the cap type as NONE to -1, VERTICAL to 0 and ELLIPTICAL to 1.
                    // Any cap value outside these three keeps the initial 0.
                    int capExist = 0;
                    if (mcwc_strength.Cap == CapType.NONE)
                    {
                        capExist = -1;
                    }
                    else if (mcwc_strength.Cap == CapType.VERTICAL)
                    {
                        capExist = 0;
                    }
                    else if (mcwc_strength.Cap == CapType.ELLIPTICAL)
                    {
                        capExist = 1;
                    }

                    // CapHardening is -1 for an exponential cap and 1 for a tabular cap. The
                    // tabular cap's points are listed after the parameter line.
                    int capIsExponential = mcwc_strength.CapIsExponential ? -1 : 1;
                    double prm_e0 = 1.0;
                    double prm_p0 = 100.0;

                    double input_p0;
                    double lam_kap;
                    // Both branches pass InitialMeanStress through unchanged. Only Lambda_Kappa
                    // differs: it takes the material value for an exponential cap and is 0 for a
                    // tabular one.
                    if (mcwc_strength.CapIsExponential)
                    {
                        input_p0 = mcwc_strength.InitialMeanStress;
                        lam_kap = mcwc_strength.LambdaKappa;
                    }
                    else
                    {
                        input_p0 = mcwc_strength.InitialMeanStress;
                        lam_kap = 0.0;
                    }

                    // e0 and p0 are the fixed values set above. Cone plastic potential, cone
                    // hardening, Beta, the n15 to n20 slots and the friction and cohesion table
                    // counts are all written as fixed placeholders. n_Tabular_P0 counts the
                    // mean-stress points only for a tabular cap.
                    im += "ConeCap" + Environment.NewLine + "  Cohesion: " + mcwc_strength.CohesionAtStage(stage) + " phiF: " + mcwc_strength.FrictionAngleAtStage(stage) +
                        " dilation: " + mcwc_strength.DilationAngleAtStage(stage) + " T: " + mcwc_strength.TensileStrengthAtStage(stage) + " ConeType: " + specType +
                        " ConePlasticPotential: " + (-1) + " ConeHardening: " + (-1) + " Beta: " + 0 + " CapExist: " + capExist + " CapHardening: " + capIsExponential +
                        " Lambda_Kappa: " + lam_kap + " e0: " + prm_e0 + " p0: " + prm_p0 +
                        " input_p0: " + input_p0 + " n15: " + 0 + " n16: " + 0 + " n17: " + 0 + " n18: " + 0 + " n19: " + 0 + " n20: " + 0 +
                        " n_Tabular_fi: " + 0 + " n_Tabular_c: " + 0 + " n_Tabular_P0: " + (mcwc_strength.CapIsExponential ? 0 : mcwc_strength.MeanStressPoints.Count);

                    // The number of rows written here must match n_Tabular_P0 above, so both
                    // depend on the same CapIsExponential flag.
                    if (!mcwc_strength.CapIsExponential)
                    {
                        im += Environment.NewLine + " TabularValues_P0" + Environment.NewLine;
                        foreach (var prm in mcwc_strength.MeanStressPoints)
                        {
                            // Each row is "plastic strain, mean stress". The comparison with
                            // Last() leaves no newline after the final row.
                            im += prm.PlasticStrain + " " + prm.MeanStress + (prm == mcwc_strength.MeanStressPoints.Last() ? "" : Environment.NewLine);
                        }
                    }

                    break;
                case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                    SofteningHardeningStrength sh_strength = (SofteningHardeningStrength)m.Strength;

                    // Same cone type and cap mapping as the Mohr-Coulomb with cap case: ConeType 0
                    // only for an elliptical cap, and CapExist -1, 0 or 1 for NONE, VERTICAL or
                    // ELLIPTICAL.
                    int role_p = sh_strength.Cap == CapType.ELLIPTICAL ? 0 : -1;
                    int cap_e = 0;
                    if (sh_strength.Cap == CapType.NONE)
                    {
                        cap_e = -1;
                    }
                    else if (sh_strength.Cap == CapType.VERTICAL)
                    {
                        cap_e = 0;
                    }
                    else if (sh_strength.Cap == CapType.ELLIPTICAL)
                    {
                        cap_e = 1;
                    }

                    // Same encoding as above: -1 for an exponential cap and 1 for a tabular one.
                    int cap_is_exponetial = sh_strength.CapIsExponential ? -1 : 1;
                    double sh_prm_e0 = 0.9;
                    // e0 is fixed at 0.9. p0 is 1.0 passed through the project's pressure unit
                    // conversion, so the written number follows the project's units.
                    double sh_prm_p0 = project.Units.convert_pressure(1.0, 4);

                    double sh_input_p0;
                    double sh_lam_kap;
                    if (sh_strength.CapIsExponential)
                    {
                        sh_input_p0 = sh_strength.InitialMeanStress;
                        sh_lam_kap = sh_strength.LambdaKappa;
                    }
                    else
                    {
                        sh_input_p0 = sh_strength.InitialMeanStress;
                        sh_lam_kap = 0.0;
                    }

                    // Unlike the plain cap model, the cone fields come from the strength.
                    // ConePlasticPotential is 0 for compact dilation and -1 otherwise.
                    // ConeHardening is 1 when the cone is not hardening. Beta is the stage's
                    // hardening property. The friction and cohesion table counts are non-zero only
                    // when the cone is not hardening.
                    im += "ConeCap" + Environment.NewLine + "  Cohesion: " + sh_strength.CohesionAtStage(stage) + " phiF: " + sh_strength.FrictionAngleAtStage(stage) +
                        " dilation: " + sh_strength.DilationAngleAtStage(stage) + " T: " + sh_strength.TensileStrengthAtStage(stage) + " ConeType: " + role_p +
                        " ConePlasticPotential: " + (sh_strength.ConeIsCompactDilation ? 0 : -1) + " ConeHardening: " + (!sh_strength.ConeIsHardening ? 1 : 0) + " Beta: " + sh_strength.HardeningPropertyAtStage(stage) + " CapExist: " +
                        cap_e + " CapHardening: " + cap_is_exponetial + " Lambda_Kappa: " + sh_lam_kap + " e0: " + sh_prm_e0 + " p0: " + sh_prm_p0 +
                        " input_p0: " + sh_input_p0 + " n15: " + 0 + " n16: " + 0 + " n17: " + 0 + " n18: " + 0 + " n19: " + 0 + " n20: " + 0 +
                        " n_Tabular_fi: " + (sh_strength.ConeIsHardening ? 0 : sh_strength.FrictionAnglePoints.Count) + " n_Tabular_c: " + (sh_strength.ConeIsHardening ? 0 : sh_strength.CohesionPoints.Count) +
                        " n_Tabular_P0: " + (sh_strength.CapIsExponential ? 0 : sh_strength.MeanStressPoints.Count);

                    // Friction-angle rows are written before cohesion rows, and both only when the
                    // cone is not hardening. This matches the n_Tabular_fi and n_Tabular_c counts
                    // in the parameter line.
                    if (!sh_strength.ConeIsHardening)
                    {
                        im += Environment.NewLine + " TabularValues_Fi" + Environment.NewLine;
                        foreach (var sh_friction_angle in sh_strength.FrictionAnglePoints)
                        {
                            im += sh_friction_angle.PlasticStrain + " " + sh_friction_angle.FrictionAngle + (sh_friction_angle == sh_strength.FrictionAnglePoints.Last() ? "" : Environment.NewLine);
                        }

                        im += Environment.NewLine + " TabularValues_C" + Environment.NewLine;
                        foreach (var sh_cohesion in sh_strength.CohesionPoints)
                        {
                            im += sh_cohesion.PlasticStrain + " " + sh_cohesion.Cohesion + (sh_cohesion == sh_strength.CohesionPoints.Last() ? "" : Environment.NewLine);
                        }
                    }

                    // The mean-stress table comes last and is written only for a tabular cap,
                    // consistent with n_Tabular_P0.
                    if (!sh_strength.CapIsExponential)
                    {
                        im += Environment.NewLine + " TabularValues_P0" + Environment.NewLine;
                        foreach (var sh_meanstreesspoint in sh_strength.MeanStressPoints)
                        {
                            im += sh_meanstreesspoint.PlasticStrain + " " + sh_meanstreesspoint.MeanStress + (sh_meanstreesspoint == sh_strength.MeanStressPoints.Last() ? "" : Environment.NewLine);
                        }
                    }
                    break;
                case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                    BoundingSurfacePlasticityStrength bs_strength = m.Strength as BoundingSurfacePlasticityStrength;
                    // Bounding-surface values are read directly, not per stage. This case has no
                    // plastic check, so it never writes "Non".
                    im += "BoundingSurfacePlasticity" + Environment.NewLine + "  C: " + bs_strength.Cohesion + " phi: " + bs_strength.FrictionAngle +
                        " T: " + bs_strength.TensileStrength + " CriticalPhi " + bs_strength.CriticalFrictionAngle + " Hardening: " + bs_strength.HardeningProperty + " Ratio: " + bs_strength.UnloadLoadPlasticModRatio + " PowerTerm: " + bs_strength.PowerTerm;
                    break;
                case MaterialStrengthType.MANZARI_AND_DAFALIAS:
                    ManzariAndDafaliasStrength mad_strength = m.Strength as ManzariAndDafaliasStrength;
                    ManzariAndDafaliasStiffness mandd_part = m.Stiffness as ManzariAndDafaliasStiffness;
                    // The Manzari and Dafalias line mixes stiffness and strength inputs. It
                    // requires m.Stiffness to be a ManzariAndDafaliasStiffness: any other
                    // stiffness gives null from the cast, and the first property read throws.
                    im += "Manzari_and_Dafalias" + Environment.NewLine + "  G0: " + mandd_part.G0 + " V: " + mandd_part.V + " Patm: " + mandd_part.Patm + " InitialVoidRatio: " + mandd_part.InitialVoidRatio + " CriticalStateM: " + mad_strength.CriticalStateM + " c: " + mad_strength.c +
                        " LambdaC: " + mad_strength.LambdaC + " E0: " + mad_strength.E0 + " Xi: " + mad_strength.Xi + " YieldSurfaceM: " + mad_strength.YieldSurfaceM + " H0: " + mad_strength.H0 + " Ch: " + mad_strength.Ch + " Nb: " + mad_strength.Nb + " A0: " + mad_strength.A0 + " Nd: " + mad_strength.Nd + " ZMax: " + mad_strength.Zmax + " Cz: " + mad_strength.Cz;
                    break;
                case MaterialStrengthType.BARTON_BANDIS:
                    BartonBandisStrength bb_strength = m.Strength as BartonBandisStrength;
                    if (!bb_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // JRC_r is 0 when the ResidualStrength flag is set, and the peak JRC
                    // otherwise. Apply_SSR here comes from the strength's own UseSSR rather than
                    // the material's.
                    im += "BartonBandis" + Environment.NewLine + "  Phi_r: " + bb_strength.PhiRAtStage(stage) + " JRC: " + bb_strength.JRCAtStage(stage) + " JCS: " + bb_strength.JCSAtStage(stage) + " dil: " + bb_strength.DilationRatioAtStage(stage) + " JRC_r: " + (bb_strength.ResidualStrength ? 0.0 : bb_strength.JRC) +
                        " Apply_SSR: " + (bb_strength.UseSSR ? 1 : 0);
                    break;
                case MaterialStrengthType.HYPERBOLIC:
                    HyperbolicStrength hyper_strength = m.Strength as HyperbolicStrength;

                    if (!hyper_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // Peak and residual cohesion and friction angle are taken per stage. Like
                    // Barton-Bandis, the SSR flag is read from the strength object.
                    im += "Hyperbolic" + Environment.NewLine + "  C: " + hyper_strength.CohesionAtStage(stage) + " Phi: " + hyper_strength.FrictionAngleAtStage(stage) + " DilationRatio: " + hyper_strength.DilationRatioAtStage(stage) + " C_r: " + hyper_strength.CohesionResidualAtStage(stage) + " Phi_r: " + hyper_strength.FrictionAngleResidualAtStage(stage)
                        + " Apply_SSR: " + (hyper_strength.UseSSR ? 1 : 0);
                    break;
                case MaterialStrengthType.POWER_CURVE:
                    PowerCurveStrength pwc_strength = m.Strength as PowerCurveStrength;

                    if (!pwc_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // All power-curve parameters are read directly, not per stage.
                    im += "PowerCurve" + Environment.NewLine + "  a: " + pwc_strength.AParameter + " b: " + pwc_strength.BParameter + " c: " + pwc_strength.CParameter +
                        " d: " + pwc_strength.DParameter + " Waviness: " + pwc_strength.Waviness + " DilationRatio: " + pwc_strength.DilationRatio + " a_r: " + pwc_strength.AParameterResidual +
                        " b_r: " + pwc_strength.BParameterResidual + " c_r: " + pwc_strength.CParameterResidual + " d_r: " + pwc_strength.DParameterResidual + " Waviness_r: " + pwc_strength.WavinessResidual + " Apply_SSR: " + (pwc_strength.UseSSR ? 1 : 0);

                    break;
                case MaterialStrengthType.SHANSEP:
                    ShansepStrength sha_strength = m.Strength as ShansepStrength;
                    if (!sha_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // An unused maximum shear strength is written as -1.0 for both peak and
                    // residual. An unused tensile strength is written as veryLargeDouble. Example:
                    // with UseTensileStrength off, both TensileStrength and TensileStrength_r
                    // carry veryLargeDouble regardless of the stored values.
                    im += "SHANSEP" + Environment.NewLine + "  Amin: " + sha_strength.AParameter + " S: " + sha_strength.SParameter + " M: " + sha_strength.MParameter + " MaxStrength: " + (sha_strength.UseMaxShearStrength ? sha_strength.ShearStrength : -1.0)
                        + " TensileStrength: " + (sha_strength.UseTensileStrength ? sha_strength.TensileStrength : veryLargeDouble) + " Amin_r: " + sha_strength.AParameterRes + " S_r: " + sha_strength.SParameterRes + " M_r: " + sha_strength.MParameterRes + " MaxStrength_r: " + (sha_strength.UseMaxShearStrength ? sha_strength.ShearStrengthRes : -1.0)
                        + " TensileStrength_r: " + (sha_strength.UseTensileStrength ? sha_strength.TensileStrengthRes : veryLargeDouble) + " Apply_SSR: " + (sha_strength.UseSSR ? 1 : 0);
                    break;
                case MaterialStrengthType.CH_SOIL:
                    CHSoilStiffness chsoil_stiff = m.Stiffness as CHSoilStiffness;
                    CHSoilStrength chsoil_strength = m.Strength as CHSoilStrength;

                    // The CH soil line takes the stiffness fields from m.Stiffness, which must be
                    // a CHSoilStiffness. Dilation_Option is 1 for any option other than
                    // DILATION_ONLY.
                    im += "ChSoil" + Environment.NewLine + "  G_Ref: " + chsoil_stiff.GRef + " n_G: " + chsoil_stiff.NG + " K_Ref: " + chsoil_stiff.KRef + " m_K: " + chsoil_stiff.MK + " p_Ref: " + chsoil_stiff.ReferencePressure + " Friction_Angle_f: " + chsoil_strength.FrictionAngleFailure + " Cohesion: " + chsoil_strength.Cohesion + " Failure_Ratio: " + chsoil_strength.FailureRatio + " Friction_Angle_NC: " + chsoil_strength.FrictionAngleNormallyConsolidated + " Dilation_Angle_f: " + chsoil_strength.DilationAngle + " Dilation_Option: " + (chsoil_strength.DilationOption != eDilationOption.DILATION_ONLY ? 1 : 0) + " Friction_Angle_CV: " + chsoil_strength.ConstantVolumeFrictionAngle + " Tensile_Strength: " + chsoil_strength.TensileStrength;
                    break;
                case MaterialStrengthType.CY_SOIL:
                    CYSoilStrength cysoil_strength = m.Strength as CYSoilStrength;
                    CYSoilDoubleYieldStiffness cysoil_stiffness = m.Stiffness as CYSoilDoubleYieldStiffness;
                    // Alpha_Cap and P_Cap_NC are written as -1.0 when the cap type is NONE, and as
                    // the stored values otherwise. Poisson's ratio is passed through Nu before
                    // writing.
                    im += "CySoil" + Environment.NewLine + "  K_Ref_iso: " + cysoil_stiffness.KRefIso + " m_K: " + cysoil_stiffness.MK + " R_K: " + cysoil_stiffness.RK + " p_Ref: " + cysoil_stiffness.ReferencePressure + " Nu: " + Nu(cysoil_stiffness.PoissonsRatio) + " Alpha_Cap: " + (cysoil_strength.Cap == CYSoilStrength.CapTypeCYSoil.NONE ? -1.0 : cysoil_strength.AlfaCap) + " P_Cap_NC: " + (cysoil_strength.Cap == CYSoilStrength.CapTypeCYSoil.NONE ? -1.0 : cysoil_strength.CapPressureNormallyConsolidated)
                                + " Friction_Angle_f: " + cysoil_strength.FrictionAngleFailure + " Cohesion: " + cysoil_strength.Cohesion + " Failure_Ratio: " + cysoil_strength.FailureRatio + " Friction_Angle_NC: " + cysoil_strength.FrictionAngleNormallyConsolidated
                                + " Dilation_Angle_f: " + cysoil_strength.DilationAngle + " Dilation_Option: " + (cysoil_strength.DilationOption != eDilationOption.DILATION_ONLY ? 1 : 0) + " Friction_Angle_CV: " + cysoil_strength.ConstantVolumeFrictionAngle + " Beta_Shear: " + cysoil_strength.Beta + " Tensile_Strength: " + cysoil_strength.TensileStrength;

                    break;
                case MaterialStrengthType.DOUBLE_YIELD:
                    DoubleYieldStrength dbyield_strength = m.Strength as DoubleYieldStrength;
                    CYSoilDoubleYieldStiffness dbyield_stiffness = m.Stiffness as CYSoilDoubleYieldStiffness;
                    // Double-yield materials use the CySoil keyword and layout. Alpha_Cap is
                    // always -1.0, and only P_Cap_NC depends on the cap type.
                    im += "CySoil" + Environment.NewLine + "  K_Ref_iso: " + dbyield_stiffness.KRefIso + " m_K: " + dbyield_stiffness.MK + " R_K: " + dbyield_stiffness.RK + " p_Ref: " + dbyield_stiffness.ReferencePressure + " Nu: " + Nu(dbyield_stiffness.PoissonsRatio) + " Alpha_Cap: " + (-1.0)
                                + " P_Cap_NC: " + (dbyield_strength.Cap == DoubleYieldStrength.CapTypeDoubleYield.NONE ? -1.0 : dbyield_strength.CapPressureNormallyConsolidated)
                                + " Friction_Angle_f: " + dbyield_strength.FrictionAngleFailure + " Cohesion: " + dbyield_strength.Cohesion + " Failure_Ratio: " + dbyield_strength.FailureRatio + " Friction_Angle_NC: " + dbyield_strength.FrictionAngleNormallyConsolidated
                                + " Dilation_Angle_f: " + dbyield_strength.DilationAngle + " Dilation_Option: " + (dbyield_strength.DilationOption != eDilationOption.DILATION_ONLY ? 1 : 0) + " Friction_Angle_CV: " + dbyield_strength.ConstantVolumeFrictionAngle + " Beta_Shear: " + dbyield_strength.Beta + " Tensile_Strength: " + dbyield_strength.TensileStrength;
                    break;
                case MaterialStrengthType.HARDENING_SOIL:
                    HardeningSoilStrength hard_strength = m.Strength as HardeningSoilStrength;
                    HardeningSoilStiffness hard_stiff = m.Stiffness as HardeningSoilStiffness;
                    // Dilation_Options is 1 unless the option is CONDITIONAL. e_0 and e_max are
                    // non-zero only when the dilatancy cut-off is activated. OCR and
                    // Initial_Mean_Stress exclude each other: in OCR mode OCR carries the ratio
                    // and mean stress is 0.0, otherwise OCR is -1.0 and the mean stress is
                    // written. G0_ref and Gama_07 are fixed at -1.0 and 0.0.
                    im += "HardeningSoil" + Environment.NewLine + "  E_Ref_50: " + hard_stiff.ERef50 + " E_Ref_oed: " + hard_stiff.ERefOed + " E_Ref_ur: " + hard_stiff.ERefUr + " m: " + hard_stiff.M + " p_Ref: " + hard_stiff.ReferencePressure + " Nu: " + Nu(hard_stiff.PoissonsRatio)
                        + " K0: " + hard_strength.K0NormalConsolidation + " Friction_Angle: " + hard_strength.FrictionAngle + " Cohesion: " + hard_strength.Cohesion + " Failure_Ratio: " + hard_strength.FailureRatio + " Dilation_Angle: " + hard_strength.DilationAngle + " Dilation_Options: " + (hard_strength.DilationOption != PlaxisBaseStrength.ePlaxisDilationOption.CONDITIONAL ? 1 : 0) + " Tensile_Strength: " + hard_strength.TensileStrength
                        + " p_limit: " + hard_stiff.PLimit + " Dilatancy: " + (hard_strength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED ? 1 : 0) + " e_0: " + (hard_strength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED ? hard_strength.E0 : 0.0) + " e_max: " + (hard_strength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED ? hard_strength.EMax : 0.0) + " OCR: " + (hard_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? hard_strength.OcrStress : -1.0)
                        + " Initial_Mean_Stress: " + (hard_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? 0.0 : hard_strength.InitialMeanStress) + " G0_ref: " + -1.0 + " Gama_07: " + 0.0;
                    break;
                case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                    HardeningSoilStrength hard_old_strength = m.Strength as HardeningSoilStrength;
                    HardeningSoilWithSmallStrainStiffness hard_ss_stiff = m.Stiffness as HardeningSoilWithSmallStrainStiffness;
                    // The small-strain variant writes the same HardeningSoil layout with the same
                    // rules, differing only in the last two fields, which carry the stiffness's
                    // G0Ref and Gamma07.
                    im += "HardeningSoil" + Environment.NewLine + "  E_Ref_50: " + hard_ss_stiff.ERef50 + " E_Ref_oed: " + hard_ss_stiff.ERefOed + " E_Ref_ur: " + hard_ss_stiff.ERefUr + " m: " + hard_ss_stiff.M + " p_Ref: " + hard_ss_stiff.ReferencePressure + " Nu: " + Nu(hard_ss_stiff.PoissonsRatio)
                        + " K0: " + hard_old_strength.K0NormalConsolidation + " Friction_Angle: " + hard_old_strength.FrictionAngle + " Cohesion: " + hard_old_strength.Cohesion + " Failure_Ratio: " + hard_old_strength.FailureRatio + " Dilation_Angle: " + hard_old_strength.DilationAngle + " Dilation_Options: " + (hard_old_strength.DilationOption != PlaxisBaseStrength.ePlaxisDilationOption.CONDITIONAL ? 1 : 0) + " Tensile_Strength: " + hard_old_strength.TensileStrength
                        + " p_limit: " + hard_ss_stiff.PLimit + " Dilatancy: " + (hard_old_strength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED ? 1 : 0) + " e_0: " + (hard_old_strength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED ? hard_old_strength.E0 : 0.0) + " e_max: " + (hard_old_strength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED ? hard_old_strength.EMax : 0.0) + " OCR: " + (hard_old_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? hard_old_strength.OcrStress : -1.0)
                        + " Initial_Mean_Stress: " + (hard_old_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? 0.0 : hard_old_strength.InitialMeanStress) + " G0_ref: " + hard_ss_stiff.G0Ref + " Gama_07: " + hard_ss_stiff.Gamma07;
                    break;
                case MaterialStrengthType.SOFT_SOIL:
                    SoftSoilStrength ss_strength = m.Strength as SoftSoilStrength;
                    SoftSoilStiffness softsoi_stiff = m.Stiffness as SoftSoilStiffness;
                    // Uses the same OCR and Initial_Mean_Stress rule as hardening soil: -1.0 and
                    // the mean stress outside OCR mode, the ratio and 0.0 inside it.
                    im += "SoftSoil" + Environment.NewLine + "  Lambda: " + ss_strength.Lambda + " Kappa: " + ss_strength.Kappa + " Nu: " + Nu(softsoi_stiff.PoissonsRatio) + " K0: " + ss_strength.K0NormalConsolidation + " Cohesion: " + ss_strength.Cohesion + " Friction_Angle: " + ss_strength.FrictionAngle + " Dilation_Angle: " + ss_strength.DilationAngle + " Tensile_Strength: " + ss_strength.TensileStrength + " p_limit: " + softsoi_stiff.PLimit + " OCR: " + (ss_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? ss_strength.OcrStress : -1.0) + " Initial_Mean_Stress: " + (ss_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? 0.0 : ss_strength.InitialMeanStress);
                    break;
                case MaterialStrengthType.SOFT_SOIL_CREEP:
                    SoftSoilCreepStrength softc_strength = m.Strength as SoftSoilCreepStrength;
                    SoftSoilStiffness softc_stiff = m.Stiffness as SoftSoilStiffness;
                    // The soft-soil creep layout repeats the soft-soil fields, with the same OCR
                    // rule, and adds Mu and a fixed Tau.
                    im += "SoftSoilCreep" +
                        Environment.NewLine +
                        "  Lambda: " + softc_strength.Lambda +
                        " Kappa: " + softc_strength.Kappa +
                        " Nu: " + Nu(softc_stiff.PoissonsRatio) +
                        " K0: " + softc_strength.K0NormalConsolidation +
                        " Cohesion: " + softc_strength.Cohesion +
                        " Friction_Angle: " + softc_strength.FrictionAngle +
                        " Dilation_Angle: " + softc_strength.DilationAngle +
                        " Tensile_Strength: " + softc_strength.TensileStrength +
                        " p_limit: " + softc_stiff.PLimit +
                        " OCR: " + (softc_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? softc_strength.OcrStress : -1.0) +
                        " Initial_Mean_Stress: " + (softc_strength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO ? 0.0 : softc_strength.InitialMeanStress) +
                        " Mu: " + softc_strength.Mu +
                        " Tau: " + 60.0 * 60.0 * 24.0; //one day in seconds
                    break;
                case MaterialStrengthType.SWELLING_ROCK:
                    SwellingRockStrength swr_strength = m.Strength as SwellingRockStrength;
                    SwellingRockStiffness swr_stiff = m.Stiffness as SwellingRockStiffness;
                    // The bedding-plane normal is copied into a new vector, so normalizing it
                    // below leaves the stiffness's plane definition unchanged.
                    Vector3D swr_normal = new Vector3D(swr_stiff.BeddingPlaneDef.NormalDirection.X, swr_stiff.BeddingPlaneDef.NormalDirection.Y, swr_stiff.BeddingPlaneDef.NormalDirection.Z);
                    // Normalizing makes the written components a unit vector. Example: a stored
                    // normal of (0, 0, 2) is written as (0, 0, 1).
                    swr_normal.Normalize();
                    // Swelling_Formulation is 1 when the formulation's underlying integer value is
                    // 0, and 2 for any other value. Water_Condition is 1 for any condition other
                    // than SWELLING.
                    im += "SwellingRock" + Environment.NewLine + "  Vx: " + swr_normal.X + " Vy: " + swr_normal.Y + " Vx: " + swr_normal.Z + " Elastic_Modulus_Tangent: " + swr_stiff.ElasticModTangential + " Elastic_Modulus_Normal: " + swr_stiff.ElasticModNormal + " Poissons_out: " + Nu(swr_stiff.PoissonsRatioOutBedding) + " Poissons_within: " + Nu(swr_stiff.PoissonsRatioInBedding) + " Shear_Modulus: " + swr_stiff.ShearModulus + " Friction_Angle: " + swr_strength.FrictionAngle + " Cohesion: " + swr_strength.Cohesion + " Tensile_Strength: " + swr_strength.TensileStrength + " Dilation_Angle: " + swr_strength.DilationAngle + " A0: " + swr_strength.A0 + " A_Elastic: " + swr_strength.AElastic + " A_Plastic: " + swr_strength.APlastic + " Maximum_Plastic_Strain: " + swr_strength.AElastic + " K_Swell_Normal: " + swr_strength.KSwellNormal + " K_Swell_Tangential: " + swr_strength.KSwellTangential + " Max_Swelling_Stress_Normal: " + swr_strength.MaxSwellStressNormal + " Max_Swelling_Stress_Tangential: " + swr_strength.MaxSwellStressTangential + " Min_Swelling_Stress: " + swr_strength.MinSwellStress + " Swelling_Formulation: " + ((int)swr_strength.SwellingFormation == 0 ? 1 : 2) + " Water_Condition: " + (swr_strength.WaterCondition != SwellingRockStrength.eWaterConditionType.SWELLING ? 1 : 0) + " Sigma_Coupling: " + swr_strength.SigmaCoupling;

                    break;
                case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                    GeneralizedAnisotropicStrength gen_stre = m.Strength as GeneralizedAnisotropicStrength;
                    // The anisotropic function is looked up by the strength's selected function ID
                    // in the writer's _anisotropic_functions collection.
                    var anisotropic_function = _anisotropic_functions[gen_stre.SelectedFunctionID];
                    // Unlike the surface-based path, the base material is searched only in
                    // usedSolidMaterials, so base materials from usedSolidBaseMaterials are not
                    // found. Not finding one writes 1.
                    MaterialData baseMat = usedSolidMaterials.Find(m_ => m_.ID == anisotropic_function.BaseMaterialID);
                    int baseID = baseMat == null ? 0 : usedSolidMaterials.IndexOf(baseMat);
                    im += "MultiYieldGeneralSurface" + Environment.NewLine + " Base_Material: " + (baseID + 1) + Environment.NewLine + " Number_of_Joints: " + (anisotropic_function.DataPoints.Count) + Environment.NewLine;
                    // Joints are the function's data points. Each gets one line, with the same
                    // surface numbering and 1-based joint-material fallback as the surface-based
                    // path.
                    foreach (GeneralizedAnisotropicPoint joint in anisotropic_function.DataPoints)
                    {
                        // As above, the definition belongs to the function, so all points are
                        // written with the same surface rule or all are skipped.
                        if (anisotropic_function.anisotropyDefinition == eAnisotropyDefinition.SURFACE)
                        {
                            im += "  SurfaceID: " + (usedAnisotropicSurfaceID[joint.SurfaceID] + 1) + " ";
                        }
                        else if (anisotropic_function.anisotropyDefinition == eAnisotropyDefinition.DIP_DIPDIR)
                        {
                            im += "  SurfaceID: 0 ";
                        }
                        else
                        {
                            continue;
                        }

                        MaterialData mat_joint = usedSolidMaterials.Find(m_ => m_.ID == joint.MaterialID);
                        int mat_joint_id = mat_joint == null ? 0 : usedSolidMaterials.IndexOf(mat_joint);
                        PlanarDirection orientation = new PlanarDirection { DirectionType = PlanarDirectionType.DIP_DIRECTION_AND_DIP, Dip = joint.GetDip(), DipDirection = joint.GetDipDirection() };
                        // Here the orientation is always written as a normal vector, with no
                        // block-model dip option. Lines are separated by newlines except after the
                        // last point.
                        im += "A1: " + joint.A1 + " B1: " + joint.B1 + " A2: " + joint.A2 + " B2: " + joint.B2 + " Joint_Material: " + (mat_joint_id + 1) + " Nx: " + (orientation.NormalDirection).X + " Ny: " + (orientation.NormalDirection).Y + " Nz: " + orientation.NormalDirection.Z + " SSR: " + (m.UseSSR ? 1 : 0) + (!ReferenceEquals(joint, anisotropic_function.DataPoints.Last()) ? Environment.NewLine : "");
                    }
                    break;
                case MaterialStrengthType.NORSAND:
                    NorsandStrength nor_strength = m.Strength as NorsandStrength;
                    NorsandStiffness nor_stiffness = m.Stiffness as NorsandStiffness;
                    // UseOCR is 1 in over-consolidation-ratio mode, and the following OCR/P0 field
                    // then carries the ratio. In any other mode it carries the initial mean
                    // stress.
                    im += "NorSand" + Environment.NewLine + "  ShearModulusRefPressure: " + nor_stiffness.ShearModulusAtRefPressure + " RefPressure: " + nor_stiffness.RefPressureForShearModulus + " ModulusExp: " + nor_stiffness.ModulusExponent + " PoissonsRatio: " + Nu(nor_stiffness.PoissonsRatio) + " MinShearModulus: " + nor_stiffness.MinimumShearModulus + " Mtc: " + nor_strength.CriticalFrictionRatio + " Lambda: " + nor_strength.SlopeOfCSL + " H0: " + nor_strength.PlasticHardeningModulus + " ChiTC: " + nor_strength.DilationCoefficient + " N: " + nor_strength.VolumetricCouplingCoefficient + " Hy: " + nor_strength.ChangeInHardeningModulus + " psi0: " + nor_strength.InitialStateParameter + " Gama: " + nor_strength.AltitudeOfCSLAt1kpa + " UseOCR: " + (nor_strength.InitialConsolidationCondition == NorsandStrength.eNorsandInitialConsolidationType.OVERCONSOLIDATION_RATIO ? 1 : 0) + " OCR/P0: " + (nor_strength.InitialConsolidationCondition == NorsandStrength.eNorsandInitialConsolidationType.OVERCONSOLIDATION_RATIO ? nor_strength.OverConsolidationRatio : nor_strength.InitialMeanStress) + " CapSoftening: " + (nor_strength.CapSoftening ? 1 : 0) + " FluidBulk: " + nor_strength.FluidBulkModulus;

                    break;
                case MaterialStrengthType.SHEAR_NORMAL_FUNCTION:
                    ShearNormalStrength sn_strength = m.Strength as ShearNormalStrength;
                    // With no function selected, sn_id stays 0. An error is logged and a warning
                    // recorded, and the first shear/normal function is used instead.
                    int sn_id = 0;
                    if (!string.IsNullOrEmpty(sn_strength.SelectedFunctionID))
                    {
                        sn_id = project.PropertyFunctions.get_index_of_function(sn_strength.SelectedFunctionID, false);
                    }
                    else
                    {
                        Serilog.Log.Error("ComputeFileWriter: material property {MaterialName} doesn't have a Shear/Normal function selection.", m.Name);
                        Result.WarningMessage +=
                            "Error in compute file: material property " + (m.Name + " doesn't have a Shear/Normal function selection." + Environment.NewLine);
                    }

                    RS3ShearNormalStrengthFunction sn_function = project.PropertyFunctions.ShearNormalFunctions[sn_id];
                    // The plastic check is made on the selected function, not on the strength
                    // object.
                    if (!sn_function.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }
                    // When the tensile strength is calculated automatically, both T and Tr are
                    // written as veryLargeDouble instead of the function's values. Number_SN must
                    // match the row count written below.
                    im += "ShearNormal" + Environment.NewLine + "  T: " + (sn_function.AutoCalcTensile ? veryLargeDouble : sn_function.PeakTensile) + " Tr: " + (sn_function.AutoCalcTensile ? veryLargeDouble : sn_function.ResidualTensile) + " dil: " + sn_function.DilationRatiio + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " Number_SN: " + (sn_function.DataPoints.Count) + "\n  Tabular Shear Normal Strength function: SigmaN-Ta-TaResidual";
                    // Each row is "normal, shear, residual shear", each preceded by a newline so
                    // the last row has no trailing newline.
                    foreach (var point in sn_function.DataPoints)
                    {
                        im += Environment.NewLine + point.Normal + " " + point.Shear + " " + point.ResidualShear;
                    }
                    break;
                case MaterialStrengthType.BARCELONA_BASIC:
                    // Barcelona basic materials return an empty string, like the Cam Clay cases.
                    im = string.Empty;
                    break;
                case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                    VerticalStressRatioStrength vsr_strength = m.Strength as VerticalStressRatioStrength;
                    if (!vsr_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // An unused maximum shear strength is written as -1.0. An unused tensile
                    // strength is written as the fixed 1.798e+307 for both peak and residual, not
                    // veryLargeDouble.
                    im += "VerticalStressRatio" +
                        Environment.NewLine +
                        "  _Vfactor: " +
                        vsr_strength.VerticalStressRatio +
                        " _MinStrength: " +
                        vsr_strength.MinShearStrength +
                        " _MaxStrength: " +
                        (vsr_strength.UseMaxShearStrength ? vsr_strength.MaxShearStrength : -1.0) +
                        " TensileStrength: " +
                        (vsr_strength.UseTensileStrength ? vsr_strength.PeakTensileStrength : 1.798e+307) +
                        " _Vfactor_r: " +
                        vsr_strength.VerticalStressResidual +
                        " _MinStrength_r: " +
                        vsr_strength.MinShearStrengthResidual +
                        " _MaxStrength_r: " +
                        (vsr_strength.UseMaxShearStrength ? vsr_strength.MaxShearStrengthResidual : -1.0) +
                        " TensileStrength_r: " +
                        (vsr_strength.UseTensileStrength ? vsr_strength.PeakTensileStrengthResidual : 1.798e+307) +
                        " Apply_SSR: " +
                        (m.UseSSR ? 1 : 0);
                    break;
                case MaterialStrengthType.ANISOTROPIC_LINEAR:
                    AnisotropicLinearStrength anl_strength = m.Strength as AnisotropicLinearStrength;
                    if (!anl_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // Written as a multi-yield surface with exactly one joint. SurfaceID is the
                    // 1-based surface number for a SURFACE definition and 0 otherwise. The joint
                    // material is numbered directly after the base: with BaseMatID 3,
                    // Base_Material is 4 and Joint_Material is 5.
                    im += "MultiYieldGeneralSurface" +
                        Environment.NewLine +
                        " Base_Material: " +
                        (anl_strength.BaseMatID + 1) +
                        "\n Number_of_Joints: 1" +
                        "\n  SurfaceID: " +
                        ((anl_strength.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE) ? (usedAnisotropicSurfaceID[anl_strength.SelectedSurfID] + 1) : 0) +
                        " A1: " + anl_strength.A1Parameter +
                        " B1: " + anl_strength.B1Parameter +
                        " A2: " + anl_strength.A1Parameter +
                        " B2: " + anl_strength.B1Parameter +
                        " Joint_Material: " + (anl_strength.BaseMatID + 1 + 1) +
                        " Nx: " + anl_strength.PlaneDefinition.NormalDirection.X + " Ny: " + anl_strength.PlaneDefinition.NormalDirection.Y + " Nz: " + anl_strength.PlaneDefinition.NormalDirection.Z +
                        " Apply_SSR: " + (m.UseSSR ? 1 : 0);

                    break;
                case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                    SnowdenAnisotropicLinearStrength saln_strength = m.Strength as SnowdenAnisotropicLinearStrength;
                    if (!saln_strength.IsPlastic)
                    {
                        im += "Non";
                        break;
                    }

                    // Same single-joint layout and numbering as the anisotropic linear case, with
                    // A2 and B2 taken from the strength's own A2 and B2 parameters.
                    im += "MultiYieldGeneralSurface" +
                        Environment.NewLine +
                        " Base_Material: " +
                        (saln_strength.BaseMatID + 1) +
                        "\n Number_of_Joints: 1" +
                        "\n  SurfaceID: " +
                        ((saln_strength.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE) ? (usedAnisotropicSurfaceID[saln_strength.SelectedSurfID] + 1) : 0) +
                        " A1: " + saln_strength.A1Parameter +
                        " B1: " + saln_strength.B1Parameter +
                        " A2: " + saln_strength.A2Parameter +
                        " B2: " + saln_strength.B2Parameter +
                        " Joint_Material: " + (saln_strength.BaseMatID + 1 + 1) +
                        " Nx: " + saln_strength.PlaneDefinition.NormalDirection.X + " Ny: " + saln_strength.PlaneDefinition.NormalDirection.Y + " Nz: " + saln_strength.PlaneDefinition.NormalDirection.Z +
                        " Apply_SSR: " + (m.UseSSR ? 1 : 0);
                    break;
                case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE:
                case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT:
                    //Have to specify that the function type is either SN or C_Phi only
                    BeddingStrengthFunction sad_strength = m.Strength as BeddingStrengthFunction;
                    // The function type selects between two tabular layouts: shear/normal rows, or
                    // cohesion/friction rows against normal stress. Neither layout checks
                    // IsPlastic before writing.
                    if (sad_strength.BeddingFunctionType == BeddingStrengthFunction.eBeddindStregnthFunctionType.SHEAR_NORMAL)
                    {
                        im += "ShearNormal" +
                        Environment.NewLine +
                        "  T: " + sad_strength.PeakTensileStrength +
                        " Tr: " + sad_strength.ResidualTensileStrength +
                        " dilationRatio: " + sad_strength.DilationRatio +
                        " Apply_SSR: " + (m.UseSSR ? 1 : 0) +
                        " Number_SN: " + sad_strength.DataPointsShearNormal.Count +
                        "\n  Tabular Shear Normal Strength function: SigmaN-Ta-TaResidual";
                        foreach (var strengthPoint in sad_strength.DataPointsShearNormal)
                        {
                            // When the strength is not plastic, the residual column repeats the
                            // peak shear, so residual equals peak.
                            im += Environment.NewLine + strengthPoint.Normal + " " + strengthPoint.Shear + " " + (sad_strength.IsPlastic ? strengthPoint.ResidualShear : strengthPoint.Shear);
                        }
                    }
                    else
                    {
                        // The cohesion/friction layout shares the header fields with the
                        // shear/normal one, but writes Tabular_C_Phi and counts the
                        // cohesion/friction points.
                        im += "Tabular_C_Phi" +
                        Environment.NewLine +
                        "  T: " + sad_strength.PeakTensileStrength +
                        " Tr: " + sad_strength.ResidualTensileStrength +
                        " dilationRatio: " + sad_strength.DilationRatio +
                        " Apply_SSR: " + (m.UseSSR ? 1 : 0) +
                        " Number_SN: " + sad_strength.DataPointsCohesionFriction.Count +
                        "\n  Tabular Shear Normal Strength function: SigmaN-C-Phi-Cr_Phir";
                        foreach (var strengthPoint in sad_strength.DataPointsCohesionFriction)
                        {
                            // Each row is normal stress, cohesion, friction angle, then residual
                            // cohesion and friction angle. When the strength is not plastic, the
                            // residuals fall back to the peak values.
                            im += Environment.NewLine + strengthPoint.Normal + " " + strengthPoint.Cohesion + " " + strengthPoint.FrictionAngle + " " + (sad_strength.IsPlastic ? strengthPoint.ResidualCohesion : strengthPoint.Cohesion) + " " + (sad_strength.IsPlastic ? strengthPoint.ResidualFrictionAngle : strengthPoint.FrictionAngle);
                        }
                    }
                    break;
            }

            // Only the Mohr-Coulomb and generalized Hoek-Brown cases can fill bm_options. Their
            // options go on a new line indented by two spaces, and when bm_options is empty
            // nothing is added.
            im += string.IsNullOrEmpty(bm_options) ? "" : Environment.NewLine + "  " + bm_options;
            // For the cases that cleared im, the result here is an empty string, so the caller
            // gets no plasticity text for that material.
            return im;
        }
    }
}
