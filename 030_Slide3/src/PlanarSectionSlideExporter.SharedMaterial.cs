/*
 * Writes each exported material as one text line of space-separated "key: value" fields, and
 * writes the scenario-level material list that holds those lines. WriteMaterialShared builds one
 * record in a fixed order: a "soilN = type:" code, a water value chosen by the export's
 * groundwater method, unit weights, fields for the material's strength model, unsaturated and
 * rapid-drawdown fields, the ru value, excess pore pressure fields, the alternate material index
 * and an optional function name. It reads exporter state set elsewhere (_exportedWaterMethod,
 * _exportedWaterGridID, _project, _lstMaterialsToExport and the _lstNew function lists), adds
 * messages to _issues, and can rename unnamed functions in the project's function library.
 * WriteMaterialsScenario walks _lstMaterialsToExport in order, so that list's order also fixes the
 * positions that alternate_mat_index refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Xml.Schema;
using System.Windows.Annotations;
using LORRAVIA;
using UnitParsingConverter;
using System.Runtime.CompilerServices;
using System.Drawing.Drawing2D;
using RFCCollections;
using Slide3BlockModel;
using RFCCore;
using BlockModel;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : LORRAVIA.PlanarSectionExporter
    {
        /// <summary>
        /// Writes one material record; count supplies the number after "soil". Each strength branch
        /// casts mat.Strength to the class for mat.StrengthType, so the two must agree or the cast
        /// throws. Every field ends with a space so the next one can be appended directly, and the
        /// record is closed with a newline at the end.
        /// </summary>
        private bool WriteMaterialShared(LORRAVIA.SimpleFileWriter fileWriter, MaterialData mat, int count)
        {
            // Holds a function name for the trailing "name:" field. It stays empty for strength
            // types that use no library function, and then no name field is written.
            string extraInfoToolTip = "";

            fileWriter.Write("  ");
            fileWriter.Write("soil" + count.ToString() + " = type: ");

            // Maps the strength type to the integer code written after "type:". The codes are not
            // consecutive, and cases are matched by enum value, so their order here does not
            // matter. Any type not listed falls back to "0", and none of the strength branches
            // below match it, so no strength fields follow.
            switch (mat.StrengthType)
            {
                case MaterialStrengthType.MOHR_COULOMB:
                    fileWriter.Write("0");
                    break;
                case MaterialStrengthType.UNDRAINED:
                    fileWriter.Write("1");
                    break;
                case MaterialStrengthType.INFINITE_STRENGTH:
                    fileWriter.Write("3");
                    break;
                case MaterialStrengthType.ANISOTROPIC_STRENGTH:
                    fileWriter.Write("4");
                    break;
                case MaterialStrengthType.SHEAR_NORMAL_FUNCTION:
                    fileWriter.Write("5");
                    break;
                case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                    fileWriter.Write("8");
                    break;
                case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                    fileWriter.Write("9");
                    break;
                case MaterialStrengthType.BARTON_BANDIS:
                    fileWriter.Write("10");
                    break;
                case MaterialStrengthType.POWER_CURVE:
                    fileWriter.Write("11");
                    break;
                case MaterialStrengthType.HYPERBOLIC:
                    fileWriter.Write("12");
                    break;
                case MaterialStrengthType.DISCRETE_FUNCTION:
                    fileWriter.Write("13");
                    break;
                case MaterialStrengthType.DRAINED_UNDRAINED:
                    fileWriter.Write("14");
                    break;
                case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                    fileWriter.Write("16");
                    break;
                case MaterialStrengthType.SHANSEP:
                    fileWriter.Write("18");
                    break;
                case MaterialStrengthType.C_PHI_FUNCTION:
                    fileWriter.Write("19");
                    break;
                case MaterialStrengthType.CNI:
                    fileWriter.Write("22");
                    break;
                case MaterialStrengthType.UNDRAINED_VERTICAL_STRESS_FUNCTION:
                    fileWriter.Write("21");
                    break;
                default:
                    fileWriter.Write("0");
                    break;
            }
                
            fileWriter.Write(" ");

            // The water field depends on the export-wide method, not on the material's own method.
            // For example, a material using grids whose WaterGridID differs from
            // _exportedWaterGridID gets "water: 0" under the grids method. Methods not listed here
            // fall back to the Hu value, as the piezometric-line case does.
            if (_exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.PIEZOMETRIC_LINE)
            {
                fileWriter.Write("water: " + mat.HuValue.ToString());
            }
            else if (_exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT)
            {
                fileWriter.Write("water: " + mat.RuValue.ToString());
            }
            else if (_exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS)
            {
                if (mat.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS && mat.WaterGridID == _exportedWaterGridID)
                {
                    fileWriter.Write("water: 1");
                }
                else
                {
                    fileWriter.Write("water: 0");
                }
            }
            else
            {
                fileWriter.Write("water: " + mat.HuValue.ToString());
            }
                
            fileWriter.Write(" ");

            // Fetched once and used for every unit conversion below. Each dimensioned value goes
            // from _project.Units into these units. Angles, ratios and model coefficients are
            // written without conversion.
            Units units = GetSlide2Units();

            fileWriter.Write("uw: " + (Units.SpecialConversions(mat.UnitWeight,_project.Units,units,Unit.UnitType.UNITWEIGHT)).ToString() + " ");
            // uwbwt appears only when a saturated weight is defined; otherwise the key is left out
            // entirely.
            if (mat.DefineSaturatedWeight)
            {
                fileWriter.Write("uwbwt: " + (Units.SpecialConversions(mat.SaturatedWeight, _project.Units, units, Unit.UnitType.UNITWEIGHT)).ToString() + " ");
            }

            // 1 for total head, 0 for every other Hu type.
            fileWriter.Write("hutype: " + (mat.huType == MaterialData.HuType.TOTALHEAD ? 1 : 0).ToString() + " ");

            // Mohr-Coulomb writes converted cohesion and raw phi, both through the GetStandard
            // accessors. The tensile field is optional, and two block-data flags come from each
            // parameter's metadata. Infinite strength, the branch that follows the undrained one,
            // writes no strength fields at all.
            if (mat.StrengthType == MaterialStrengthType.MOHR_COULOMB)
            {
                MohrCoulombStrength strength = (MohrCoulombStrength)mat.Strength;
                fileWriter.Write("c: " + (Units.SpecialConversions(strength.GetStandardCohesion(),_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " phi: " + strength.GetStandardPhi().ToString() + " ");
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                fileWriter.Write("use_block_c: " + (strength.Cohesion.metaData.UseBlockData() ? 1 : 0).ToString() + " ");
                fileWriter.Write("use_block_phi: " + (strength.Phi.metaData.UseBlockData() ? 1 : 0).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.UNDRAINED)
            {
                UndrainedPhi0Strength strength = (UndrainedPhi0Strength)mat.Strength;
                // ctype is the raw integer of the cohesion enum, not the code produced by
                // ConvertCohesionType, which the drained-undrained branch uses.
                fileWriter.Write("ctype: " + ((int)strength.cohesionType).ToString() + " c: " + (Units.SpecialConversions(strength.GetStandardCohesion(),_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                // A constant cohesion type writes none of these fields. DEPTH writes dc and, when
                // a cutoff is set, ccut. DATUM writes the same fields plus cdatum. dc uses the
                // SLOPEUNDRAINEDCOHESION unit type and cdatum uses DISTANCE.
                if (strength.cohesionType == MaterialData.CohesionType.DEPTH || strength.cohesionType == MaterialData.CohesionType.DATUM)
                {
                    fileWriter.Write("dc: " + (Units.SpecialConversions(strength.CohesionChange,_project.Units,units,Unit.UnitType.SLOPEUNDRAINEDCOHESION)).ToString() + " ");
                    if (strength.IsCutoff) fileWriter.Write("ccut: " + (Units.SpecialConversions(strength.Cutoff,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                    if (strength.cohesionType == MaterialData.CohesionType.DATUM) fileWriter.Write("cdatum: " + (Units.SpecialConversions(strength.Datum,_project.Units,units,Unit.UnitType.DISTANCE)).ToString() + " ");
                }
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                fileWriter.Write("use_block_c: " + (strength.Cohesion.metaData.UseBlockData() ? 1 : 0).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.INFINITE_STRENGTH)
            {
            }
            else if (mat.StrengthType == MaterialStrengthType.ANISOTROPIC_STRENGTH)
            {
                AnisotropicStrength strength = (AnisotropicStrength)mat.Strength;
                fileWriter.Write("c: " + (Units.SpecialConversions(strength.Cohesion1,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " phi: " + strength.Phi1.ToString() + " ");
                // Anisotropic strength writes two cohesion/phi pairs plus the Dip value as "ang";
                // only the cohesions are converted.
                fileWriter.Write("c2: " + (Units.SpecialConversions(strength.Cohesion2,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " phi2: " + strength.Phi2.ToString() + " ang: " + strength.Dip + " ");
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.SHEAR_NORMAL_FUNCTION)
            {
                // Shear-normal strength writes no numeric fields; this branch only resolves the
                // selected function's name. First throws when no library function has the selected
                // UUID, and the catch then leaves the name empty, so no name field is written.
                ShearNormalStrength strength = (ShearNormalStrength)mat.Strength;
                extraInfoToolTip = string.Empty;
                try
                {
                    ShearNormalStrengthFunction shearNormalFunc = _project.functionLibrary.ShearNormalFunctions.First((ShearNormalStrengthFunction fn) =>
                    {
                        return fn.UUID == strength.SelectedFunctionID;
                    });
                    extraInfoToolTip = shearNormalFunc.Name;
                    // A blank name is replaced by a default built from the function's library
                    // position; for example, an unnamed function at index 3 becomes "Shear-Normal
                    // 3". The issue is stored under one fixed key, so many such functions still
                    // produce a single message.
                    if (string.IsNullOrWhiteSpace(extraInfoToolTip))
                    {
                        _issues["Shear Normal functions"] = "Shear Normal functions with no name defined are not supported for Slide export. Function will be given a default name.";
                        extraInfoToolTip = "Shear-Normal " + _project.functionLibrary.ShearNormalFunctions.IndexOf(shearNormalFunc).ToString();
                        // The default name is assigned to the library function itself, so the
                        // project keeps the rename after the export.
                        _project.functionLibrary.ShearNormalFunctions.First((ShearNormalStrengthFunction fn) => { return fn.UUID == strength.SelectedFunctionID; }).Name = extraInfoToolTip;
                    }
                }
                catch
                {
                    extraInfoToolTip = string.Empty;
                }
            }
            else if (mat.StrengthType == MaterialStrengthType.C_PHI_FUNCTION)
            {
                CPhiStrength strength = (CPhiStrength)mat.Strength;
                extraInfoToolTip = string.Empty;
                // Pairs each C/Phi function with its list position, so the index needed for a
                // default name is found in the same pass. FirstOrDefault gives null when no UUID
                // matches, which leaves the name empty. An unnamed third function becomes "C/Phi
                // 2" and is renamed in place.
                var data = _project.functionLibrary.CPhiFunctions.Select((v, index) => new { v, index }).FirstOrDefault(x => x.v.UUID == strength.SelectedFunctionID);
                if (data != null)
                {
                    extraInfoToolTip = data.v.Name;
                    if (string.IsNullOrWhiteSpace(extraInfoToolTip))
                    {
                        _issues["C/Phi functions"] = "C/Phi functions with no name defined are not supported for Slide export. Function will be given a default name.";
                        extraInfoToolTip = "C/Phi " + data.index.ToString();
                        data.v.Name = extraInfoToolTip;
                    }
                }
            }
            else if (mat.StrengthType == MaterialStrengthType.GENERALIZED_HOEK_BROWN)
            {
                GeneralizedHoekBrownStrength strength = (GeneralizedHoekBrownStrength)mat.Strength;
                // mb, s and a are dimensionless and written raw; only the UCS is converted.
                fileWriter.Write("mb: " + strength.MbParameter.ToString() + " s: " + strength.SParameter.ToString() + " a: " + strength.AParameter.ToString() + " sigc: " + (Units.SpecialConversions(strength.GetStandardUCS(),_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                fileWriter.Write("use_block_ucs: " + (strength.IntactCompressiveStrength.metaData.UseBlockData() ? 1 : 0).ToString() + " ");
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
            {
                VerticalStressRatioStrength ratioStrength = (VerticalStressRatioStrength)mat.Strength;
                // The ratio is written raw and the minimum shear is converted. The tensile and
                // maximum-shear fields each depend on their own flag.
                fileWriter.Write("tsratio: " + ratioStrength.VericalStressRatio.ToString() + " ");
                fileWriter.Write("tsmin: " + (Units.SpecialConversions(ratioStrength.MinShear,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                if (ratioStrength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(ratioStrength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                if (ratioStrength.isMaxShear) fileWriter.Write("mat_maxshear: " + (Units.SpecialConversions(ratioStrength.MaxShear,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.BARTON_BANDIS)
            {
                BartonBandisStrength strength = (BartonBandisStrength)mat.Strength;
                // jrc and phibase are written raw and jcs is converted. This branch has no tensile
                // field.
                fileWriter.Write("jrc: " + strength.Jrc.ToString() + " jcs: " + (Units.SpecialConversions(strength.Jcs,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " phibase: " + strength.Phir.ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.POWER_CURVE)
            {
                PowerCurveStrength strength = (PowerCurveStrength)mat.Strength;
                // The power-curve coefficients and waviness are all written unconverted.
                fileWriter.Write("pca: " + strength.PC_a.ToString() + " pcb: " + strength.PC_b.ToString() + " pcc: " + strength.PC_c.ToString() + " pcd: " + strength.PC_d.ToString() + " wav: " + strength.Waviness.ToString() + " ");
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.HYPERBOLIC)
            {
                HyperbolicStrength strength = (HyperbolicStrength)mat.Strength;
                // Only the hyperbolic cohesion is converted; phi is written raw.
                fileWriter.Write("hypc: " + (Units.SpecialConversions(strength.Cohesion,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " hypphi: " + strength.Phi.ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
            {
                DiscreteFunctionStrength strength = mat.Strength as DiscreteFunctionStrength;
                // The index is the function's position in _lstNewDiscreteFunctions, not in the
                // project library; for example, a match at position 2 writes "discretefn: 2". If
                // nothing matches, the loop ends and no discretefn field is written.
                int i = 0;
                foreach (DiscreteFunctionStrengthFunction fn in _lstNewDiscreteFunctions)
                {
                    if (fn.UUID == strength.SelectedFunctionID)
                    {
                        fileWriter.Write("discretefn: " + i.ToString() + " ");
                        break;
                    }
                    i++;
                }
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.DRAINED_UNDRAINED)
            {
                DrainedUndrainedStrength strength = (DrainedUndrainedStrength)mat.Strength;
                // With constant cohesion this writes vd 0 plus Cu, the c/Cu ratio and phi.
                // Otherwise it writes vd 1 and positional fields p1 to p12, whose meaning comes
                // only from their order. p1 and p2 are cohesion-type codes from
                // ConvertCohesionType, p5 and p6 use COHESIONCHANGE units, p9 is the cutoff flag,
                // and p10 and p11 are datums converted as distances.
                if (!strength.isCohesionVariesWithDepth)
                {
                    fileWriter.Write("vd: 0 Cu: " + (Units.SpecialConversions(strength.Cu,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " cCu: " + strength.C_Cu_Ratio.ToString() + " dphi: " + strength.Phi.ToString() + " ");
                }
                else
                {
                    fileWriter.Write("vd: 1 p1: " + ConvertCohesionType(strength.undrainedStrength.cohesionType).ToString() + " p2: " + ConvertCohesionType(strength.drainedStrength.cohesionType).ToString() + " ");
                    fileWriter.Write("p3: " + (Units.SpecialConversions(strength.undrainedStrength.Cu,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " p4: " + (Units.SpecialConversions(strength.drainedStrength.CPrime,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " p5: " + (Units.SpecialConversions(strength.undrainedStrength.CuChange,_project.Units,units,Unit.UnitType.COHESIONCHANGE)).ToString() + " ");
                    fileWriter.Write("p6: " + (Units.SpecialConversions(strength.drainedStrength.CPrimeChange,_project.Units,units,Unit.UnitType.COHESIONCHANGE)).ToString() + " p7: " + strength.drainedStrength.CPrimeCuRatio.ToString() + " p8: " + (Units.SpecialConversions(strength.undrainedStrength.Cutoff,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                    fileWriter.Write("p9: " + (strength.undrainedStrength.IsCutoff ? 1 : 0).ToString() + " p10: " + (Units.SpecialConversions(strength.drainedStrength.Datum,_project.Units,units,Unit.UnitType.DISTANCE)).ToString() + " p11: " + (Units.SpecialConversions(strength.undrainedStrength.Datum,_project.Units,units,Unit.UnitType.DISTANCE)).ToString() + " p12: " + strength.drainedStrength.Phi.ToString() + " ");
                }
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
            {
                GeneralizedAnisotropicStrength strength = (GeneralizedAnisotropicStrength)mat.Strength;
                GeneralizedAnisotropicStrengthFunction fn2 = null;
                try
                {
                    // Looks up the function in _lstNewGeneralizedAnisotropicFunctions rather than
                    // in the project library. When First finds no match, the catch sets fn2 to
                    // null and no name is written. Unlike the shear-normal branch, a blank name is
                    // not replaced.
                    fn2 = _lstNewGeneralizedAnisotropicFunctions.First((GeneralizedAnisotropicStrengthFunction fn) =>
                    {
                        return fn.UUID == strength.SelectedFunctionID;
                    });
                }
                catch
                {
                    fn2 = null;
                }

                extraInfoToolTip = fn2 != null ? fn2.Name : "";

                // This branch always writes the value 2 for gen_aniso_fn_type.
                fileWriter.Write("gen_aniso_fn_type: " + 2.ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.SHANSEP)
            {
                SHANSEPStrength strength = (SHANSEPStrength)mat.Strength;
                // The SHANSEP coefficients are written raw. The two stress-history fields are enum
                // integers, and shansepmd is a 1/0 flag.
                fileWriter.Write("shansepA: " + strength.SHANSEP_a.ToString() + " shansepS: " + strength.SHANSEP_s.ToString() + " shansepm: " + strength.SHANSEP_m.ToString() + " ");
                fileWriter.Write("histype: " + ((int)strength.stressHistoryType).ToString() + " shansepmd: " + (strength.isMaterialDependentVerticalStress ? 1 : 0).ToString() + " ");
                fileWriter.Write("shansepht: " + ((int)strength.stressHistoryTypeMethod).ToString() + " shansepcon: " + strength.Constant.ToString() + " ");
                if (strength.isTensile) fileWriter.Write("mat_tensile: " + (Units.SpecialConversions(strength.TensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
                if (strength.isMaxShear) fileWriter.Write("mat_maxshear: " + (Units.SpecialConversions(strength.MaxShear,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.CNI)
            {
                CNIStrength strength = (CNIStrength)mat.Strength;
                // UCS and direct tensile strength are converted; the two coefficients are written
                // raw.
                fileWriter.Write("cni_ucs: " + (Units.SpecialConversions(strength.UCS,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " cni_tensile: " + (Units.SpecialConversions(strength.DirectTensileStrength,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " cni_magnitude: " + strength.StrengthMagnitudeCoefficient.ToString() + " cni_curvature: " + strength.CurvatureCoefficient.ToString() + " ");
            }
            else if (mat.StrengthType == MaterialStrengthType.UNDRAINED_VERTICAL_STRESS_FUNCTION)
            {
                // Follows the same pattern as the shear-normal branch, with its own issue key and
                // the default prefix "Undrained/Vertical Stress" plus the library index. The
                // default name is also written back to the project's function.
                UndrainedVerticalStressStrength strength = (UndrainedVerticalStressStrength)mat.Strength;
                extraInfoToolTip = string.Empty;
                try
                {
                    UndrainedVerticalStressStrengthFunction func = _project.functionLibrary.UndrainedVerticalStressFunctions.First((UndrainedVerticalStressStrengthFunction fn) =>
                    {
                        return fn.UUID == strength.SelectedFunctionID;
                    });
                    extraInfoToolTip = func.Name;
                    if (string.IsNullOrWhiteSpace(extraInfoToolTip))
                    {
                        _issues["Undrained/Vertical Stress functions"] = "Undrained/Vertical Stress functions with no name defined are not supported for Slide export. Function will be given a default name.";
                        extraInfoToolTip = "Undrained/Vertical Stress " + _project.functionLibrary.UndrainedVerticalStressFunctions.IndexOf(func).ToString();
                        _project.functionLibrary.UndrainedVerticalStressFunctions.First((UndrainedVerticalStressStrengthFunction fn) => { return fn.UUID == strength.SelectedFunctionID; }).Name = extraInfoToolTip;
                    }
                }
                catch
                {
                    extraInfoToolTip = string.Empty;
                }
            }

            // The unsaturated fields are written under every water method except ru. phi_b is
            // written raw and the air-entry value is converted.
            if (_exportedWaterMethod != GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT)
            {
                fileWriter.Write("gw_phi_b: " + (mat.UnsaturatedShearStrengthPhiB).ToString() + " gw_aev: " + (Units.SpecialConversions(mat.UnsaturatedShearStrengthAirEntry,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " ");
            }

            // Written only when advanced groundwater uses the rapid-drawdown method. The two
            // linear envelopes add their own parameter pair. The two nonlinear envelopes add none
            // and reference a shear-normal function instead.
            if (_project.GWSetting.IsAdvancedGW && _project.GWSetting.AdvancedGWMethod == GroundwaterSettings.AdvancedGWOption.RAPID_DRAWDOWN_METHOD)
            {
                fileWriter.Write("rd_undrained: " + (mat.rddEnabled ? 1 : 0).ToString() + " ");
                switch (mat.rddEnvelopeType)
                {
                    case MaterialData.RapidDrawdownShearStrengthEnvelopeType.TOTAL_STRESS_LINEAR:
                        {
                            fileWriter.Write("rd_type: 0 ");
                            fileWriter.Write("rd_cr: " + (Units.SpecialConversions(mat.rdd_CR,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " rd_phir: " + mat.rdd_PhiR.ToString() + " ");
                            break;
                        }
                    case MaterialData.RapidDrawdownShearStrengthEnvelopeType.KC_LINEAR:
                        {
                            fileWriter.Write("rd_type: 1 ");
                            fileWriter.Write("rd_d: " + (Units.SpecialConversions(mat.rdd_d,_project.Units,units,Unit.UnitType.CONCENTRATEDLOAD)).ToString() + " rd_psi: " + mat.rdd_Psi.ToString() + " ");
                            break;
                        }
                    case MaterialData.RapidDrawdownShearStrengthEnvelopeType.TOTAL_STRESS_NONLINEAR:
                        {
                            fileWriter.Write("rd_type: 2 ");
                            break;
                        }
                    case MaterialData.RapidDrawdownShearStrengthEnvelopeType.KC_NONLINEAR:
                        {
                            fileWriter.Write("rd_type: 3 ");
                            break;
                        }
                }
                // The function name is looked up by UUID in the project's shear-normal library. If
                // no function matches, "rd_shearfnname: $$" is written with an empty name. Unlike
                // the numeric fields, the name is enclosed in dollar signs.
                if (mat.rddEnvelopeType == MaterialData.RapidDrawdownShearStrengthEnvelopeType.TOTAL_STRESS_NONLINEAR || mat.rddEnvelopeType == MaterialData.RapidDrawdownShearStrengthEnvelopeType.KC_NONLINEAR)
                {
                    string funcName = "";
                    foreach (ShearNormalStrengthFunction fn in _project.functionLibrary.ShearNormalFunctions)
                    {
                        if (fn.UUID == mat.rdd_ShearNormalFunctionID)
                        {
                            funcName = fn.Name;
                            break;
                        }
                    }
                    fileWriter.Write("rd_shearfnname: $" + funcName + "$ ");
                }
            }

            // Under the ru method the ru value appears twice, once as "water:" and once here.
            // Every other method writes "withru: 0".
            if (_exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT)
            {
                fileWriter.Write("withru: " + mat.RuValue.ToString() + " ");
            }
            else
            {
                fileWriter.Write("withru: 0 ");
            }

            // stg2 and bbar are written for the equilibrium option, or for rapid drawdown with the
            // effective-stress option; otherwise both are left out.
            if ((_project.GWSetting.IsAdvancedGW && _project.GWSetting.AdvancedGWMethod == GroundwaterSettings.AdvancedGWOption.EQUILIBRIUM) || (_project.GWSetting.IsAdvancedGW && _project.GWSetting.AdvancedGWMethod == GroundwaterSettings.AdvancedGWOption.RAPID_DRAWDOWN_METHOD && _project.GWSetting.RapidDrawdownMethod == GroundwaterSettings.RapidDrawdownMethodOption.EFFECTIVE_STRESS))
            {
                fileWriter.Write("stg2: " + (mat.UseMatWeightExcessPP ? 1 : 0).ToString() + " ");
                fileWriter.Write("bbar: " + mat.BBar.ToString() + " ");
            }
                
            fileWriter.Write("use_alternate_strength: " + (mat.DefineAlternateStrengthType ? 1 : 0).ToString() + " ");

            // j becomes the zero-based position of the material whose ID equals
            // AlternateMaterialID. When nothing matches, the loop leaves j equal to the list
            // count.
            int j = 0;
            foreach (MaterialData altMat in _lstMaterialsToExport)
            {
                if (altMat.ID == mat.AlternateMaterialID)
                {
                    break;
                }
                j++;
            }

            // An empty ID or a missing match resets j to 0. A missing alternate therefore writes
            // the same index as the first exported material. For example, with three materials and
            // the alternate second, the index is 1; with no match it is 0.
            if (mat.AlternateMaterialID == "" || j == _lstMaterialsToExport.Count<MaterialData>())
            {
                j = 0;
            }
            fileWriter.Write("alternate_mat_index: " + j.ToString() + " ");

            // The name comes last and has no trailing space. It is written only when one of the
            // function branches above found a name.
            if (extraInfoToolTip != "")
            {
                fileWriter.Write("name: " + extraInfoToolTip);
            }

            fileWriter.Write("\n");
            return true;
        }

        /// <summary>
        /// Converts a cohesion type to the integer used in the p1 and p2 fields. CONSTANT, DEPTH
        /// and DATUM give 0, 1 and 2, and UNDRAINED gives 4. Any other type falls back to 1, the
        /// same code as DEPTH.
        /// </summary>
        private int ConvertCohesionType(MaterialData.CohesionType cohesionType)
        {
            int cohesionInt;
            switch (cohesionType)
            {
                case MaterialData.CohesionType.CONSTANT:
                    cohesionInt = 0;
                    break;
                case MaterialData.CohesionType.DEPTH:
                    cohesionInt = 1;
                    break;
                case MaterialData.CohesionType.DATUM:
                    cohesionInt = 2;
                    break;
                case MaterialData.CohesionType.UNDRAINED:
                    cohesionInt = 4;
                    break;
                default:
                    cohesionInt = 1;
                    break;
            }

            return cohesionInt;
        }

        /// <summary>
        /// With a writer, this writes the "material types:" header, passes each material to
        /// WriteMaterialScenario along with the water and anisotropic surfaces, and ends the block
        /// with a blank line. count advances only when a call returns true; for example, if the
        /// second of three materials returns false, the third call also receives 2. With a null
        /// writer, this writes nothing, sets FailureReason and returns false.
        /// </summary>
        private bool WriteMaterialsScenario(LORRAVIA.SimpleFileWriter fileWriter, List<Tuple<LORRAVIA.GeometryNode, List<System.Windows.Point>>> waterSurfaces, List<Tuple<GeometryNode, List<System.Windows.Point>>> anisotropicSurfaces)
        {
            if (fileWriter != null)
            {
                int count = 1;
                fileWriter.WriteLine("material types:");

                foreach (MaterialData m in _lstMaterialsToExport)
                {
                    if (WriteMaterialScenario(fileWriter, m, count, waterSurfaces, anisotropicSurfaces))
                    {
                        count++;
                    }
                }
                fileWriter.WriteLine("");
                return true;
            }
            FailureReason = "Error: Unable to export due to inability to write materials.";
            return false;
        }
    }
}
