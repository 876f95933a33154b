/*
 * Writes the material part of an RS2 section export, built from an RS3 project's materials
 * library. Each writer walks _project.MaterialsLibrary in its stored order and prints one block to
 * the shared writer _fw. Flat blocks identify a material by its 1-based position in that order, so
 * rows in different blocks refer to the same material only while the library order is unchanged
 * between calls. Some blocks are positional lines of space-separated numbers; others are nested
 * StartSection/Item/EndSection sections. Values that cannot be carried over to the section plane
 * are recorded in IssuesSet, and the RS3 strength enum is converted to RS2's enum alongside.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LORRAVIA;
using Dallatix;
using GeneralLib;
using RS2Interop;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// Converts from the RS3 strength index to RS2 strength index.
        /// </summary>
        /// <returns>converted RS2 strength index</returns>
        private RS2StrengthCriteriaTypes RS3StrengthTypeToRS2(MaterialStrengthType materialStrength)
        {
            // Each RS3 strength model maps to the RS2 criterion of the same meaning, mostly with
            // identical enum names. Any value not listed, including values added to
            // MaterialStrengthType later, falls through to the default and becomes Mohr-Coulomb
            // instead of throwing.
            switch (materialStrength)
            {
                case MaterialStrengthType.MOHR_COULOMB: return RS2StrengthCriteriaTypes.MOHR_COULOMB;
                case MaterialStrengthType.HOEK_BROWN: return RS2StrengthCriteriaTypes.HOEK_BROWN;
                case MaterialStrengthType.DRUCKER_PRAGER: return RS2StrengthCriteriaTypes.DRUCKER_PRAGER;
                case MaterialStrengthType.GENERALIZED_HOEK_BROWN: return RS2StrengthCriteriaTypes.GENERALIZED_HOEK_BROWN;
                case MaterialStrengthType.CAM_CLAY: return RS2StrengthCriteriaTypes.CAM_CLAY;
                case MaterialStrengthType.MODIFIED_CAM_CLAY: return RS2StrengthCriteriaTypes.MODIFIED_CAM_CLAY;
                case MaterialStrengthType.DISCRETE_FUNCTION: return RS2StrengthCriteriaTypes.DISCRETE_FUNCTION;
                case MaterialStrengthType.MOHR_COULOMB_WITH_CAP: return RS2StrengthCriteriaTypes.MOHR_COULOMB_WITH_CAP;
                case MaterialStrengthType.SOFTENING_HARDENING_MODEL: return RS2StrengthCriteriaTypes.SOFTENING_HARDENING_MODEL;
                case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY: return RS2StrengthCriteriaTypes.BOUNDING_SURFACE_PLASTICITY;
                case MaterialStrengthType.MANZARI_AND_DAFALIAS: return RS2StrengthCriteriaTypes.MANZARI_AND_DAFALIAS;
                case MaterialStrengthType.JOINTED_MOHR_COULOMB: return RS2StrengthCriteriaTypes.JOINTED_MOHR_COULOMB;
                case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN: return RS2StrengthCriteriaTypes.JOINTED_GENERALIZED_HOEK_BROWN;
                // The names differ here: RS3's linear anisotropic model corresponds to RS2's
                // ANISOTROPIC_STRENGTH.
                case MaterialStrengthType.ANISOTROPIC_LINEAR: return RS2StrengthCriteriaTypes.ANISOTROPIC_STRENGTH;
                case MaterialStrengthType.BARCELONA_BASIC: return RS2StrengthCriteriaTypes.BARCELONA_BASIC;
                case MaterialStrengthType.BARTON_BANDIS: return RS2StrengthCriteriaTypes.BARTON_BANDIS;
                case MaterialStrengthType.POWER_CURVE: return RS2StrengthCriteriaTypes.POWER_CURVE;
                case MaterialStrengthType.CH_SOIL: return RS2StrengthCriteriaTypes.CH_SOIL;
                case MaterialStrengthType.CY_SOIL: return RS2StrengthCriteriaTypes.CY_SOIL;
                case MaterialStrengthType.DOUBLE_YIELD: return RS2StrengthCriteriaTypes.DOUBLE_YIELD;
                case MaterialStrengthType.HARDENING_SOIL: return RS2StrengthCriteriaTypes.HARDENING_SOIL;
                case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS: return RS2StrengthCriteriaTypes.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS;
                case MaterialStrengthType.SOFT_SOIL: return RS2StrengthCriteriaTypes.SOFT_SOIL;
                case MaterialStrengthType.SOFT_SOIL_CREEP: return RS2StrengthCriteriaTypes.SOFT_SOIL_CREEP;
                case MaterialStrengthType.SWELLING_ROCK: return RS2StrengthCriteriaTypes.SWELLING_ROCK;
                case MaterialStrengthType.HYPERBOLIC: return RS2StrengthCriteriaTypes.HYPERBOLIC;
                case MaterialStrengthType.VERTICAL_STRESS_RATIO: return RS2StrengthCriteriaTypes.VERTICAL_STRESS_RATIO;
                case MaterialStrengthType.SHANSEP: return RS2StrengthCriteriaTypes.SHANSEP;
                case MaterialStrengthType.SHEAR_NORMAL_FUNCTION: return RS2StrengthCriteriaTypes.SHEAR_NORMAL_FUNCTION;
                case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR: return RS2StrengthCriteriaTypes.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR;
                // RS2 spells this criterion NORSAND_RS, so a plain name match would not find it.
                case MaterialStrengthType.NORSAND: return RS2StrengthCriteriaTypes.NORSAND_RS;
                // Fallback for unmapped strength types. Extending the RS3 enum without adding a
                // case here silently exports Mohr-Coulomb.
                default: return RS2StrengthCriteriaTypes.MOHR_COULOMB;
            }
        }

        #region Advanced Material Props

        /// <summary>
        /// Writes one line per material: a 1/0 custom-field-stress flag, a space, then the field
        /// stress text. A line is written even when the material does not use custom stress, so the
        /// line count equals the library count.
        /// </summary>
        private void WriteMaterialPropsCustomFieldStress()
        {
            _fw.WriteLine("\nadvanced material properties:");
            foreach (RS3.MaterialData mtl in _project.MaterialsLibrary)
            {
                // The flag starts from UseCustomFieldStress, but the branch below can reset it to
                // 0 when the stress cannot be represented on this section.
                string custom_section = ((mtl.UseCustomFieldStress) ? 1 : 0) + " ";
                string vals;
                if (mtl.UseCustomFieldStress)
                {
                    bool customFieldStressUseStageFactors;
                    // The RS3 settings are converted against the section strike. The out flag
                    // reports whether the conversion could be expressed through stage factors; the
                    // third argument is passed as true.
                    vals = mtl.CustomFieldStress.GetRS2TextFromRS3Settings(_sectionData.Strike, out customFieldStressUseStageFactors, true);
                    if (!customFieldStressUseStageFactors)
                    {
                        // The converted text is still written, but the leading flag becomes 0 so
                        // RS2 ignores it, and an issue naming the material is logged for the user.
                        custom_section = (0).ToString() + " ";
                        IssuesSet.AddIssue($"Custom Field stress - {((PropertyData)mtl).Name} material", "The RS2 Section does not align with principal stress orientation, therefore, principal stress is not exported.");
                    }
                }
                else
                {
                    // Unused custom stress still emits its plain RS2 text, keeping every material
                    // line in the same layout.
                    vals = mtl.CustomFieldStress.getTextForRS2();
                }
                _fw.WriteLine(custom_section + vals);
            }
        }

        #endregion

        #region Staged Material prop functions

        /// <summary>
        /// For each material, writes a 1/0 line for ApplyStageFactors, followed by one row per
        /// stage factor. Each row is keyed by the 1-based material index and the 1-based stage
        /// index. Rows are written even when the flag is 0; the flag alone tells RS2 whether to
        /// apply them.
        /// </summary>
        private void WriteMaterialPropsStageFactors()
        {
            _fw.WriteLine("\nmaterial_stage_factors:");
            // The library is copied into a list so that Count and the indexed access below see a
            // fixed sequence.
            var materialStageSortedList = _project.MaterialsLibrary.Cast<MaterialData>().ToList();
            for (int matIndex = 1; matIndex <= materialStageSortedList.Count(); ++matIndex)
            {
                // matIndex is 1-based for the output, so the list is read at matIndex - 1; for
                // example, the third material is element 2 and is written as index 3.
                var mtl = materialStageSortedList.ElementAt(matIndex - 1);
                if (mtl.ApplyStageFactors)
                    _fw.WriteLine("1");
                else
                    _fw.WriteLine("0");

                // Stage numbering restarts at 1 for each material and follows OrderedValues order,
                // not any stored stage id.
                int stageIndex = 1;
                foreach (MaterialStageFactors factor in mtl.StageFactors.OrderedValues())
                {
                    // These locals default to 0.0, so columns that do not apply to the material's
                    // stiffness or strength type are exported as zero.
                    double PoissonsRatio = 0.0;
                    double PoissonsRatioX = 0.0;
                    double PoissonsRatioY = 0.0;
                    double PoissonsRatioZ = 0.0;
                    double YoungsModulusX = 0.0;
                    double YoungsModulusY = 0.0;
                    double YoungsModulusZ = 0.0;
                    double AccelerationConstant = 0.0;
                    double TensileStrengthResidual = 0.0;
                    // Only the stiffness type currently selected on the material decides which
                    // factor fields fill the Poisson's ratio, directional and acceleration
                    // columns. Any other stiffness type leaves all of them at zero.
                    switch (mtl.StiffnessType)
                    {
                        case MaterialStiffnessType.ISOTROPIC: PoissonsRatio = factor.Isotropic_PoissonsRatio; break;
                        // The six directional locals are filled from the factor's transverse
                        // fields exactly as assigned here. Their positions in the row below decide
                        // which RS2 column each value lands in.
                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                            PoissonsRatioX = factor.Transverse_E1Ez;
                            PoissonsRatioY = factor.Transverse_E2;
                            PoissonsRatioZ = factor.Transverse_E1Ez;
                            YoungsModulusX = factor.Transverse_v12;
                            YoungsModulusY = factor.Transverse_v1z;
                            YoungsModulusZ = factor.Orthotropic_v2z;
                            break;
                        // Orthotropic factors fill the same six directional columns from the
                        // orthotropic E and v fields.
                        case MaterialStiffnessType.ORTHOTROPIC:
                            PoissonsRatioX = factor.Orthotropic_E1;
                            PoissonsRatioY = factor.Orthotropic_E2;
                            PoissonsRatioZ = factor.Orthotropic_Ez;
                            YoungsModulusX = factor.Orthotropic_v12;
                            YoungsModulusY = factor.Orthotropic_v1z;
                            YoungsModulusZ = factor.Orthotropic_v2z;
                            break;
                        // Non-linear isotropic stiffness uses its own Poisson factor, plus an
                        // acceleration constant taken from whichever formula the stiffness object
                        // uses.
                        case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                            PoissonsRatio = factor.NonLinear_PoissonsRatio;
                            // The pattern match fails if Stiffness is not a NonLinearStiffness.
                            // Formula sources other than FORMULA_2 and FORMULA_3 also leave
                            // AccelerationConstant at 0.
                            if (mtl.Stiffness is NonLinearStiffness nonLinearStiffness)
                            {
                                if (nonLinearStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_2)
                                {
                                    AccelerationConstant = factor.Formula2_a;
                                }
                                else if(nonLinearStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                {
                                    AccelerationConstant = factor.Formula3_a;
                                }
                            }
                            break;
                    }
                    // A residual tensile strength factor exists only for Mohr-Coulomb and
                    // Drucker-Prager. Every other strength type writes 0 in that column.
                    switch (mtl.StrengthType)
                    {
                        case MaterialStrengthType.MOHR_COULOMB: TensileStrengthResidual = factor.MohrCoulomb_TensileStrengthResidual; break;
                        case MaterialStrengthType.DRUCKER_PRAGER: TensileStrengthResidual = factor.DruckerPrager_TensileStrengthResidual; break;
                    }
                    // The whole stage row is one space-separated line whose meaning is purely
                    // positional. Adding, removing or reordering any term shifts every later
                    // column for the reader. The constant zeros hold places RS3 has no data for.
                    // For example, the third stage of material 2 starts with "2 3 1 0".
                    _fw.WriteLine(
                        matIndex.ToString()     // index
                        + " " + stageIndex      // stage index
                        + " " + (1)             // did use stage factors
                        + " " + (0)             // iCoulombMC
                        + " " + PoissonsRatio     // poisson's ratio
                        + " " + factor.MohrCoulomb_DilationAngle     // dilation angle for MC
                        + " " + PoissonsRatioX     // manz dafelia E1Ez
                        + " " + PoissonsRatioY     // manz dafelia E2
                        + " " + PoissonsRatioZ     // manz dafelia E1Ez
                        + " " + YoungsModulusX     // manz dafelia v12
                        + " " + YoungsModulusY     // manz dafelia v1z
                        + " " + YoungsModulusZ     // manz dafelia v2z
                        + " " + factor.Isotropic_YoungsModulus     // youngs modulus
                        + " " + factor.Transverse_ShearModulus     // manz dafelia shear mod
                        + " " + factor.MohrCoulomb_TensileStrength     //MC_Pt
                        + " " + factor.MohrCoulomb_Cohesion     //MC_C
                        + " " + factor.MohrCoulomb_FrictionAngle     //MC_F
                        + " " + factor.MohrCoulomb_DilationAngle     // dilation angle
                        + " " + factor.MohrCoulomb_CohesionResidual     // residual cohe
                        + " " + factor.MohrCoulomb_FrictionAngleResidual     // residual fric
                        + " " + factor.HoekBrown_IntactCompressiveStrength     // HB_Ucs
                        + " " + factor.HoekBrown_mbParameterPeak     // HB_mb
                        + " " + factor.HoekBrown_sParameterPeak     // HB_s
                        + " " + factor.HoekBrown_mbParameterResidual     // HB_mbr
                        + " " + factor.HoekBrown_sParameterResidual     // HB_sr
                        + " " + factor.HoekBrown_DilationParameter     // HB_D
                        + " " + factor.DruckerPrager_qParameterPeak     // DP_q
                        + " " + factor.DruckerPrager_qParameterResidual     // DP_qr
                        + " " + factor.DruckerPrager_kParameterPeak     // DP_k
                        + " " + factor.DruckerPrager_kParameterResidual     // DP_kr
                        + " " + factor.DruckerPrager_DilationParameter     // DP_D
                        + " " + factor.DruckerPrager_TensileStrength     // DP_ts
                        + " " + factor.GenHoekBrown_IntactCompressiveStrength     // GHB_Ucs
                        + " " + factor.GenHoekBrown_mbParameterPeak     // GHB_m
                        + " " + factor.GenHoekBrown_sParameterPeak     // GHB_s
                        + " " + factor.GenHoekBrown_mbParameterResidual     // GHB_mr
                        + " " + factor.GenHoekBrown_sParameterResidual     // GHB_sr
                        + " " + factor.GenHoekBrown_DilationParameter     // GHB_D
                        + " " + factor.GenHoekBrown_aParameterPeak     // GHB_a
                        + " " + factor.GenHoekBrown_aParameterResidual     // GHB_ar
                        + " " + factor.CamClay_Gamma     // Cam_Gamma
                        + " " + factor.CamClay_Kappa     // Cam_Kappa
                        + " " + factor.CamClay_CriticalStateLineSlope     // Cam_M
                        + " " + factor.CamClay_N     // Cam_N
                        + " " + factor.CamClay_Lambda     // Cam_Lambda
                        + " " + factor.DuncanChang_ModulusNumber     // DN_KE
                        + " " + factor.DuncanChang_BulkModulusNumber     // DN_Kv
                        + " " + factor.DuncanChang_PoissonsRatio     // DN_Nu
                        + " " + factor.DuncanChang_ModulusExp     // DN_nE
                        + " " + factor.DuncanChang_BulkModulusExp     // DN_nv
                        + " " + factor.DuncanChang_AtmosphericPressure     // DN_Pa
                        + " " + factor.DuncanChang_FailureRatio     // DN_Pr
                        + " " + factor.DuncanChang_UnloadingModulusNumber     // DN_Ku
                        + " " + (0)     //water_conductivity_x
                        + " " + (0)     //water_conductivity_y
                        + " " + (0)     //water_conductivity_z
                        + " " + (0)     //water_conductivity_angle
                        + " " + (0)     //phreatic_surface_angle
                        + " " + (0)     //EV
                        + " " + (0)     // Vanguennuchten von genutichten alpha
                        + " " + (0)     // Vanguennuchten von genutichten N?
                        + " " + (0)     // Vanguennuchten von genutichten M?
                        + " " + (0)     // wtr_res_sat
                        + " " + (0)     // wtr_perm_sat
                        + " " + factor.CamClay_Po     // Cam_Po
                        + " " + factor.MohrCoulomb_UnsaturatedPhiB     // unsat_fric_angle
                        + " " + factor.MohrCoulomb_UnsaturatedAirEntry     // Matric suction
                        + " " + factor.CamClay_N     // Cam_N_intrinsic?
                        + " " + factor.CamClay_OCR     // Cam_OCR
                        + " " + (factor.MohrCoulomb_ResetYield ? 1 : 0)     // reset_yield_surface
                        + " " + factor.DatumDependent_YoungsModulusResidual     // Youngs Mod Res Datum
                        + " " + (0)     // Youngs Mod Res datum type
                        + " " + (0) // Youngs Mod Center X
                        + " " + (0) // Youngs Mod center y
                        + " " + (0)     // Youngs Mod cutoff in use
                        + " " + (0)     // Youngs Mod datum value unive
                        + " " + (0)     // Youngs Mod percent change
                        + " " + (0)     // Youngs Mod cutoff max val
                        + " " + (0)     // Cohesion datum
                        + " " + (0) // Cohesion datum type
                        + " " + (0) // Cohesion center X
                        + " " + (0) // Cohesion center y
                        + " " + (0)     // Cohesion cutoff in use
                        + " " + (0)     // cohesion datum value unit
                        + " " + (0)     // cohesion percent change
                        + " " + (0)     // cohesion max/min
                        + " " + (0)     // residual cohesion
                        + " " + (0)     // cohesion residual datum
                        + " " + (0) // Friction Angle datum
                        + " " + (0) // Friction angle datum type
                        + " " + (0) // Friction angle center X
                        + " " + (0) // friction angle center y
                        + " " + (0)     // friction angle cutoff in use
                        + " " + (0)     // friction angle datum value unit
                        + " " + (0)     // friction angle percent change
                        + " " + (0)     // friciton angle max/min
                        + " " + (0)     // residual friciton angle
                        + " " + (0)     // friction angle residual datum
                        + " " + TensileStrengthResidual    // mohrcoulomb tensile residual strength factor
                        + " " + (0)     // mohrcoulomb residual strength factor
                        + " " + (0)     // linyavail
                        + " " + (0)     // crocklinecoeff
                        + " " + (0)     // mc tensilestrength residual
                        + " " + (0)     // mc cohe peak (bounding surface)
                        + " " + (0)     // mc cohe residual (bounding plane)
                        + " " + (0)     // mc fric peak (bounding plane )
                        + " " + (0) // mc fric residual
                        + " " + factor.SofteningHardeningModel_HardeningProperty  // Soft hard initial youngs modulus
                        + " " + factor.Formula1_InitialE     // Can Initial E (kPa)

                        + " " + factor.Formula1_Alpha     // Alpha
                        + " " + factor.Formula2_Alpha     // Alpha
                        + " " + factor.Formula2_b         // b

                        + " " + AccelerationConstant      // a
                        + " " + factor.Formula2_m         // m

                        + " " + factor.Formula3_GMax       // Gmax
                        + " " + factor.Formula3_TaoY       // tau y
                        + " " + factor.Formula3_r          // r

                        + " " + (0)     // Pc cal type (0 = specific Pc / 1 == OCR/single overburden)
                        + " " + (0)     // references scalar - unused
                        );
                    // Advances to the next stage number only after its row has been written, so
                    // the first row of each material has stage 1.
                    ++stageIndex;
                }
            }
        }

        /// <summary>
        /// Writes the groundwater stage factors for materials, groundwater_stage_factors
        /// </summary>
        private void WriteMaterialPropsWaterStageFactors()
        {
            // The header string ends in its own newline, so an empty line follows it before the
            // first material flag.
            _fw.WriteLine("\ngroundwater_stage_factors:\n");
            // The list is rebuilt in the same library order as the mechanical stage factors, so
            // material indices match between the two blocks.
            var materialStageSortedList = _project.MaterialsLibrary.Cast<MaterialData>().ToList();
            for (int matIndex = 1; matIndex <= materialStageSortedList.Count(); ++matIndex)
            {
                // Converts the 1-based output index back to the list position.
                var mtl = materialStageSortedList.ElementAt(matIndex - 1);
                // write YES (1) or NO (0) to use stage factors
                if (mtl.UseGWStageFactors)
                    _fw.WriteLine("1");
                else
                    _fw.WriteLine("0");

                // Stages are enumerated with the same OrderedValues sequence as the mechanical
                // block, so stage numbers match across both blocks for the same factor object.
                int stageIndex = 1;
                foreach (MaterialStageFactors factor in mtl.StageFactors.OrderedValues())
                {
                        // Each row has twenty positional fields: material index, stage index, a
                        // constant 1, the groundwater factors, and zero placeholders for local
                        // residual water content and stage validity.
                        _fw.WriteLine(matIndex.ToString()
                            + " " + stageIndex      // stage
                            + " " + (1)             // bUse_stage_factors
                            + " " + factor.GW_K2K1Ratio     // K2/k1
                            + " " + factor.GW_K1Angle     // K1_Angle
                            + " " + factor.GW_K3K1Ratio     // K3/K1
                            + " " + factor.GW_FredXingA     // FredXingA
                            + " " + factor.GW_FredXingB     // FredXingB
                            + " " + factor.GW_FredXingC     // FredXingC
                            + " " + factor.GW_VanGnuAlpha     // VanGnuAlp
                            + " " + factor.GW_VanGnuN     // VanGnuN
                            + " " + factor.GW_VanGnuM     // VanGnuM
                            + " " + (0)     // bHasLocalResidualWaterContent
                            + " " + (0)     // local_residual_water_content
                            + " " + factor.GW_GardnerA     // GardnerA
                            + " " + factor.GW_GardnerN     // GardnerN
                            + " " + factor.GW_WCSat         // WCSat
                            + " " + factor.GW_WCRes         // WCRes
                            + " " + factor.GW_MV         // Water_Mv
                            + " " + (0)     // stage_invalid_
                            );
                    // Stage numbering is per material and starts at 1.
                    ++stageIndex;
                }

            }
        }
        #endregion
        #region Material DatumDependencies

        /// <summary>
        /// Only materials with at least one datum dependency in use produce output. Each produces
        /// its own header plus one data line, and materials without a dependency write nothing
        /// here.
        /// </summary>
        private void WriteMaterialPropsDatumFactors()
        {
            foreach (MaterialData m in _project.MaterialsLibrary)
            {
                
                // Materials without any active dependency are skipped, so this block does not
                // contain one entry per material.
                if (m.IsAnyDatumDependencyInUse())
                {
                    WriteDatumFactor(m);
                }
            }
        }
        /// <summary>
        /// Builds one space-separated line of datum-dependency values for a single material.
        /// Young's modulus, cohesion, friction angle and unloading Young's modulus each contribute
        /// a fixed run of fields. Values are appended with += and written once at the end, so the
        /// append order is the column order.
        /// </summary>
        private void WriteDatumFactor(MaterialData m)
        {
            _fw.WriteLine("datum material properties:");
            // The builder joins every appended value with a single space.
            DelimitedStringBuilder sb = new DelimitedStringBuilder(' ');
            // The first field is the overall in-use flag. When called from
            // WriteMaterialPropsDatumFactors it is true.
            sb += m.IsAnyDatumDependencyInUse();

            // The `as` casts give null when the list entry is a different type. Every read below
            // uses ?. with a ?? default, so an absent dependency contributes false or 0.0 columns
            // instead of throwing.
            YoungsModulusDatumDependency ymdd = m.DatumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] as YoungsModulusDatumDependency;
            CohesionDatumDependency cdd = m.DatumDependencyList[DatumDependencyIndex.COHESION] as CohesionDatumDependency;
            FrictionAngleDatumDependency fdd = m.DatumDependencyList[DatumDependencyIndex.FRICTION_ANGLE] as FrictionAngleDatumDependency;
            YoungsModulusDatumDependency uymdd = m.DatumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] as YoungsModulusDatumDependency;

            //youngs modulus
            sb += ymdd?.inuse ?? false;
            // For each dependency, the peak values follow the in-use flag: datum, change, cutoff
            // value and cutoff flag.
            sb += ymdd?.datum ?? 0.0;
            sb += ymdd?.peak_change ?? 0.0;
            sb += ymdd?.peak_cutoff_value ?? 0.0;
            sb += ymdd?.peak_cutoff ?? false;

            // cohesion
            sb += cdd?.inuse ?? false;
            // Cohesion follows the same peak layout as Young's modulus, then adds its residual
            // trio immediately after.
            sb += cdd?.datum ?? 0.0;
            sb += cdd?.peak_change ?? 0.0;
            sb += cdd?.peak_cutoff_value ?? 0.0;
            sb += cdd?.peak_cutoff ?? false;

            // Residual cohesion change, cutoff value and cutoff flag come directly after the
            // cohesion peak values.
            sb += cdd?.residual_change ?? 0.0;
            sb += cdd?.residual_cutoff_value ?? 0.0;
            sb += cdd?.residual_cutoff ?? false;

            // friction angle 
            sb += fdd?.inuse ?? false;
            // The friction angle block repeats the cohesion layout: flag, peak four, then residual
            // three.
            sb += fdd?.datum ?? 0.0;
            sb += fdd?.peak_change ?? 0.0;
            sb += fdd?.peak_cutoff_value ?? 0.0;
            sb += fdd?.peak_cutoff ?? false;

            // Friction residual values follow friction peak values in the same way.
            sb += fdd?.residual_change ?? 0.0;
            sb += fdd?.residual_cutoff_value ?? 0.0;
            sb += fdd?.residual_cutoff ?? false;

            // residual youngs modulus
            sb += ymdd?.residual_change ?? 0.0;
            // The Young's modulus residual trio is placed after the friction block, not next to
            // its own peak values. The reader expects it in this position.
            sb += ymdd?.residual_cutoff_value ?? 0.0;
            sb += ymdd?.residual_cutoff ?? false;

            // The three datum type codes are written together, in Young's modulus, cohesion,
            // friction order. An absent dependency passes null to RS2DepthRadial.
            sb += RS2DepthRadial(ymdd?.datum_type);
            sb += RS2DepthRadial(cdd?.datum_type);
            sb += RS2DepthRadial(fdd?.datum_type);

            //youngs modulus center x/y
            sb += ymdd?.Center.X ?? 0.0;
            // Centre coordinates are written per dependency, X then Y, and default to 0.0 when the
            // dependency is absent.
            sb += ymdd?.Center.Y ?? 0.0;


            // cohes modulus center x/y
            sb += cdd?.Center.X ?? 0.0;
            // Cohesion centre X and Y.
            sb += cdd?.Center.Y ?? 0.0;


            // frict angle modulus center x/y
            sb += fdd?.Center.X ?? 0.0;
            // Friction angle centre X and Y.
            sb += fdd?.Center.Y ?? 0.0;

            // datum points, written as zeros since RS3 does not store point sets against parameters
            Enumerable.Repeat(0, 11).ForEach(n => sb += n);
            // Four runs of eleven give forty-four zero fields in all, one run per parameter slot.
            Enumerable.Repeat(0, 11).ForEach(n => sb += n);
            Enumerable.Repeat(0, 11).ForEach(n => sb += n);
            Enumerable.Repeat(0, 11).ForEach(n => sb += n);

            // unloading youngs modulus
            sb += uymdd?.inuse ?? false;
            // The unloading Young's modulus block orders its fields differently from the others:
            // the datum type comes right after the in-use flag, followed by datum, peak values and
            // centre.
            sb += RS2DepthRadial(uymdd?.datum_type);
            sb += uymdd?.datum ?? 0.0;
            sb += uymdd?.peak_change ?? 0.0;
            sb += uymdd?.peak_cutoff_value ?? 0.0;
            sb += uymdd?.peak_cutoff ?? false;
            sb += uymdd?.Center.X ?? 0.0;
            sb += uymdd?.Center.Y ?? 0.0;

            // All appended values are emitted as the single data line that follows the header.
            _fw.WriteLine(sb.ToString());
        }
        #endregion

        #region Material Jointed
        /// <summary>
        /// Writes a nested "jointed material props" section with one "materialprop N" subsection
        /// per material, N being 1-based. Each StartSection is closed by a matching EndSection.
        /// Non-jointed materials get only isJointed = no. Jointed ones get up to three joints,
        /// three-slot orientation arrays, per-joint strength items and per-stage joint factors.
        /// </summary>
        private void WriteMaterialPropsJointed()
        {
            _fw.Write("\n");
            _fw.StartSection("jointed material props");
            int matIdx = 1;
            
            foreach (MaterialData mtl in _project.MaterialsLibrary)
            {
                _fw.StartSection("materialprop " + matIdx);
                // The index advances before anything else is written, so the next material gets N
                // + 1 whichever branch runs.
                ++matIdx;
                bool isJointed = false;

                // A material counts as jointed only when its strength object is one of the two
                // jointed strength classes.
                if (mtl.Strength is JointedMohrCoulombStrength || mtl.Strength is JointedGeneralizedHoekBrownStrength)
                    isJointed = true;

                _fw.Item("isJointed", isJointed ? "yes" : "no");

                if (isJointed)
                {
                    // The three slots start at 0. A slot past joints_count, or one whose joint is
                    // missing, is exported with inclination 0.
                    double[] angles = new double[3];
                    // Caps the joint count at three, the size of every array section below. For
                    // example, five RS3 joints export only the first three.
                    int joints_count = Math.Min(mtl.JointsCount, 3);
                    for (int i = 0; i < joints_count; i++)
                    {
                        // Short-circuiting skips the orientation call when the slot is out of
                        // range or null. Otherwise the joint normal is converted to an angle
                        // measured counter-clockwise from the horizontal in the section plane, and
                        // a false return logs an issue that the joint is nearly parallel to the
                        // section.
                        if (mtl.Joints.Length > i && mtl.Joints[i] != null && !PlaneNormalToAngleCCWFromHorizon(mtl.Joints[i].slipCriterion.GetSelectedJointOrientation().getNormal(), _sectionData, out angles[i]))
                            IssuesSet.AddIssue(((PropertyData)mtl).Name, "Jointed material, joint " + (i+1) + " has orientation nearly parallel to section plane, using default value");
                    }

                    // numJoints is the capped count, while the arrays below always carry three
                    // entries.
                    _fw.Item("numJoints", joints_count);

                    // Trace planes, dip and dip direction are written as fixed no or zero entries.
                    // Only arInclination carries the computed section-plane angles.
                    _fw.StartSection("arUseTracePlane");
                    _fw.Item("num", 3);
                    _fw.Item("0", "no");
                    _fw.Item("1", "no");
                    _fw.Item("2", "no");
                    _fw.EndSection();

                    _fw.StartSection("arTracePlaneDipDir");
                    _fw.Item("num", 3);
                    _fw.Item("0", 0);
                    _fw.Item("1", 0);
                    _fw.Item("2", 0);
                    _fw.EndSection();

                    // The inclinations computed above for the three joint slots.
                    _fw.StartSection("arInclination");
                    _fw.Item("num", 3);
                    _fw.Item("0", angles[0]);
                    _fw.Item("1", angles[1]);
                    _fw.Item("2", angles[2]);
                    _fw.EndSection();

                    _fw.StartSection("arDip");
                    _fw.Item("num", 3);
                    _fw.Item("0", 0);
                    _fw.Item("1", 0);
                    _fw.Item("2", 0);
                    _fw.EndSection();

                    _fw.StartSection("arDirectionDip");
                    _fw.Item("num", 3);
                    _fw.Item("0", 0);
                    _fw.Item("1", 0);
                    _fw.Item("2", 0);
                    _fw.EndSection();

                    for (int i = 0; i < joints_count; i++)
                    {
                        MaterialJoint joint = mtl.Joints[i];
                        // The slip criteria are read by fixed position: 0 is Mohr-Coulomb, 1 is
                        // Barton-Bandis and 2 is hyperbolic. Values from all three are exported
                        // whichever criterion is selected.
                        MohrCoulombSlipCriterion mohr = joint.SlipCriterions[0] as MohrCoulombSlipCriterion;
                        BartonBandisSlipCriterion bb = joint.SlipCriterions[1] as BartonBandisSlipCriterion;
                        HyperbolicSimpleSlipCriterion hyp = joint.SlipCriterions[2] as HyperbolicSimpleSlipCriterion;
                        double dilationAngle = 0;
                        // Only the dilation angle depends on the selected criterion. Any other
                        // criterion type leaves it at 0.
                        switch(joint.SlipCriterionType)
                        {
                            case JointSlipCriterionType.MOHR_COULOMB: dilationAngle = mohr.DilationAngle; break;
                            case JointSlipCriterionType.BARTON_BANDIS: dilationAngle = bb.DilationAngle; break;
                            case JointSlipCriterionType.HYPERBOLIC_SIMPLE: dilationAngle = hyp.DilationAngle; break;
                        }

                        _fw.StartSection("joint " + (i + 1));
                        _fw.Item("Color", joint.Colour);
                        _fw.Item("Name", joint.Name);
                        // The enum value is shifted by one because RS2 numbers slip criteria from
                        // 1.
                        _fw.Item("Slip_Crit", ((int)joint.SlipCriterionType) + 1);
                        _fw.Item("Tensile_Strength", mohr.tensileStrength);
                        _fw.Item("Cohesion", mohr.peakCohe);
                        _fw.Item("Jcs", bb.JCS);
                        _fw.Item("Jrc", bb.JRC);
                        _fw.Item("Fric_Angle", mohr.peakFric);
                        _fw.Item("Phi", bb.residFric);
                        _fw.Item("m_apply_ssr", mohr.UseSSR);
                        _fw.Item("m_simple_cohesion", hyp.peakAdhesion);
                        _fw.Item("m_simple_friction", hyp.peakFric);
                        _fw.Item("m_simple_res_cohesion", hyp.residAdhesion);
                        _fw.Item("m_simple_res_friction", hyp.residFric);
                        _fw.Item("mohr_strength_res", mohr.resid);
                        _fw.Item("mohr_tensile_res", mohr.residTensile);
                        _fw.Item("mohr_cohesion_res", mohr.residCohe);
                        _fw.Item("mohr_friction_res", mohr.residFric);
                        _fw.Item("bb_strength_res", bb.residStrength);
                        _fw.Item("mohr_dilation_angle", dilationAngle);
                        // RS2 reads this flag to decide whether the jointfactor sections below are
                        // applied. The sections are written either way.
                        _fw.Item("apply_stage_factors", joint.UseStageFactors);

                        // The ordered values are listed once so they can be indexed by stage
                        // position. Each is written as "jointfactor q+1", 1-based.
                        var stageFactors = joint.StageFactors.OrderedValues().ToList();
                        for (int q = 0; q < joint.StageFactors.Count; ++q)
                        {
                            MaterialJointStageFactors factor = stageFactors[q];
                            // One subsection per stage, holding the multipliers for each slip
                            // model's parameters.
                            _fw.StartSection("jointfactor " + (q + 1));
                            _fw.Item("jfac_Tensile_Strength_factor", factor.MohrCoulomb_TensileStrength);
                            _fw.Item("jfac_Cohesion_factor", factor.MohrCoulomb_CohesionPeak);
                            _fw.Item("jfac_Friction_Angle_factor", factor.MohrCoulomb_FrictionAnglePeak);
                            _fw.Item("jfac_Tensile_Res_factor", factor.MohrCoulomb_TensileStrengthResidual);
                            _fw.Item("jfac_Cohesion_Res_factor", factor.MohrCoulomb_CohesionResidual);
                            _fw.Item("jfac_Friction_Angle_Res_factor", factor.MohrCoulomb_FrictionAngleResidual);
                            _fw.Item("jfac_Jcs_factor", factor.BartonBandis_JCS);
                            _fw.Item("jfac_Jrc_factor", factor.BartonBandis_JRC);
                            _fw.Item("jfac_Phi_factor", factor.BartonBandis_FrictionAngle);
                            _fw.Item("jfac_m_simple_cohesion", factor.SimpleHyperbolic_AdhesionPeak);
                            _fw.Item("jfac_m_simple_friction", factor.SimpleHyperbolic_FrictionAnglePeak);
                            _fw.Item("jfac_m_simple_res_cohesion", factor.SimpleHyperbolic_AdhesionResidual);
                            _fw.Item("jfac_m_simple_res_friction", factor.SimpleHyperbolic_FrictionAngleResidual);
                            _fw.EndSection();
                        }
                        _fw.EndSection();
                    }
                }
                // Closes "materialprop N". It runs for jointed and non-jointed materials alike,
                // keeping sections balanced.
                _fw.EndSection();
            }
            // Closes the outer "jointed material props" section opened at the start.
            _fw.EndSection();
            _fw.Write("\n");
        }

        #endregion

        #region new material props
        /// <summary>
        /// Writes a "new material props" section with one "newmaterialsprop N" subsection per
        /// material, N being 1-based. Each subsection gets the colour and then the items written by
        /// a fixed sequence of per-model helpers.
        /// </summary>
        private void WriteMaterialPropsNew()
        {
            _fw.StartSection("new material props");
            // Listing the library gives indexed access in the same order the other blocks use.
            List<MaterialData> materials = _project.MaterialsLibrary.Cast<MaterialData>().ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData m = materials[i];
                _fw.StartSection("newmaterialsprop " + (i + 1));
                // Colour is read through PropertyData, the type that exposes it.
                _fw.Item("color", ((PropertyData)m).Colour);

                // Every helper is called for each material whatever strength model it has
                // selected. The call order sets the item order inside the subsection, so moving a
                // call moves its keys.
                WriteMohrCoulombCap(m);
                WriteSofteningHardeningModel(m);
                WriteNonLinearIsotropic(m);
                WriteGeneralizedHoekBrown(m);
                WriteBartonBandis(m);
                WritePowerCurve(m);
                WriteShearNormalStrength(m);
                WriteBoundingSurfacePlasticity(m);
                WriteManzariDafalias(m);
                WriteSnowdenAnisoLin(m);
                WriteUnloadingCondition(m);
                WriteAnisoLin(m);
                WriteShansep(m);
                WriteVerticalStressRatio(m);
                // Drained is written as 0, and undrained as 1.
                _fw.Item("iMaterialBehaviour", m.Hydraulic.MaterialBehaviorType == MaterialData.MaterialBehaviorTypes.DRAINED ? 0 : 1); // RS2 meaning is different than RS3 materialBehaviorType here
                WriteBarcelonaBasic(m);
                WriteChSoil(m);
                WriteCySoilDoubleYield(m);
                WriteHardeningSoil(m);
                WriteSoftSoil(m);
                WriteSoftSoilCreep(m);
                WriteSwellingRock(m);
                WriteNorsand(m);
                // Hydraulic items follow the constitutive models and the behaviour flag.
                WriteMaterialHydraulic(m);
                WriteBeddingAndRockMassStrengthFunctions(m);

                // Closes this material's subsection before the next index starts.
                _fw.EndSection();
            }
            _fw.EndSection();
        }

        /// <summary>
        /// Writes the NorSand stiffness and strength items for a material. Both are fetched from
        /// the type-keyed Strengths and Stiffnesses collections instead of the selected model, so
        /// they are written even when the material uses another model.
        /// </summary>
        private void WriteNorsand(MaterialData mat_prop)
        {
            NorsandStrength strength = mat_prop.Strengths[MaterialStrengthType.NORSAND] as NorsandStrength;
            NorsandStiffness stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.NORSAND_STIFFNESS] as NorsandStiffness;
            // Stiffness items come first: shear modulus at reference pressure, reference pressure,
            // exponent, Poisson's ratio and minimum shear modulus.
            _fw.Item("dNSShearModulus", stiffness.ShearModulusAtRefPressure);
            _fw.Item("dNSRefPressure", stiffness.RefPressureForShearModulus);
            _fw.Item("dNSModExponent", stiffness.ModulusExponent);
            _fw.Item("dNSPoissons", stiffness.PoissonsRatio);
            _fw.Item("dNSMinShear", stiffness.MinimumShearModulus);
            // Strength and state parameters follow, each under its RS2 key.
            _fw.Item("dNSMTC", strength.CriticalFrictionRatio);
            _fw.Item("dNSLambda", strength.SlopeOfCSL);
            _fw.Item("dNSH0", strength.PlasticHardeningModulus);
            _fw.Item("dNSChi", strength.DilationCoefficient);
            _fw.Item("dNSN", strength.VolumetricCouplingCoefficient);
            _fw.Item("dNSHy", strength.ChangeInHardeningModulus);
            _fw.Item("dNSPsi0", strength.InitialStateParameter);
            _fw.Item("dNSGama", strength.AltitudeOfCSLAt1kpa);
            // The consolidation condition enum is written as its integer value, so RS2 relies on
            // the enum's numeric order.
            _fw.Item("iNSInitialConsolidationCondition", (int)strength.InitialConsolidationCondition);
            _fw.Item("dNSOCR", strength.OverConsolidationRatio);
            _fw.Item("dNSInitialMeanStress", strength.InitialMeanStress);
            // The cap softening flag and fluid bulk modulus complete the NorSand item set.
            _fw.Item("bNSCapSoftening", strength.CapSoftening);
            _fw.Item("dNSFluidBulkModulus", strength.FluidBulkModulus);
        }
        #endregion
    }
}
