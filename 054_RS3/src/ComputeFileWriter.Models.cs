/*
 * Turns a material's hydraulic and unsaturated-strength data at a given stage into text blocks for
 * the compute file. write_solid_material_hydraulic writes the permeability tensor and a
 * conductivity block chosen by the hydraulic model type. For steady-state or transient groundwater
 * runs it also writes a water content block, whose saturated and residual values come from
 * GetHydraulicWCValues or GetHydraulicDoSValues. get_unsaturated_soil_parameters writes a
 * single-effective-stress line, using the formula code from get_single_effective_stress_formula.
 * InDomain is the shared clamp that keeps values such as degree of saturation and volumetric water
 * content inside their bounds.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xceed.Wpf.Toolkit;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Returns the text rather than writing it. The order is fixed: header, tensor,
        /// conductivity, then water content. writtenPorosity caps the saturated water content and
        /// the tabular volumetric water content.
        /// </summary>
        private string write_solid_material_hydraulic(MaterialData m, Stage s, double writtenPorosity)
        {
            RS3Project proj = project;

            string str = "";
            str += " seepage properties:" + Environment.NewLine;

            m.Hydraulic.getPermeabilityTensorAtStage(s, proj.AnalysisSetting.Units, out double Kx, out double Ky, out double Kz, out double Kyz, out double Kxz, out double Kxy);
            str += "  kxx: " + Kx + "  kyy: " + Ky + "  kzz: " + Kz + "  kyz: " + Kyz + "  kxz: " + Kxz + "  kxy: " + Kxy + Environment.NewLine;

            // At most one conductivity block is written, chosen by the runtime type of the model;
            // a model of any other type gets no conductivity line.
            if (m.Hydraulic.Model is BrooksCoreyModel)
            {
                BrooksCoreyModel model = m.Hydraulic.Model as BrooksCoreyModel;
                double mPoreSizeIndex = model.PoreSizeIndexAtStage(s);
                double mBubblingPressure = model.BubblingPressureAtStage(s);
                str += "  conductivity: Brook_Corey" + Environment.NewLine;
                str += "    Brook_lambda: " + mPoreSizeIndex + "    Brook_hb(F/L2): " + mBubblingPressure + Environment.NewLine;
            }
            else if (m.Hydraulic.Model is FredlundXingModel)
            {
                FredlundXingModel model = m.Hydraulic.Model as FredlundXingModel;
                double mFredXingA = model.FredXingAAtStage(s);
                double mFredXingB = model.FredXingBAtStage(s);
                double mFredXingC = model.FredXingCAtStage(s);
                double mAirEntryPressure = model.AirEntryPressureAtStage(s);
                str += "  conductivity: Fredlund" + Environment.NewLine;
                str += "    Fred_A(F/L2): " + mFredXingA + "    Fred_B: " + mFredXingB + "    Fred_C: " + mFredXingC + "    AirEntryPressure: " + mAirEntryPressure + Environment.NewLine;
            }
            else if (m.Hydraulic.Model is GardnerModel)
            {
                GardnerModel model = m.Hydraulic.Model as GardnerModel;
                double mGardnerA = model.GardnerAAtStage(s);
                double mGardnerN = model.GardnerNAtStage(s);
                double mAirEntryPressure = model.AirEntryPressureAtStage(s);
                str += "  conductivity: Gardner" + Environment.NewLine;
                str += "    Gardner_a(1/L): " + mGardnerA + "    Gardner_n: " + mGardnerN + "    AirEntryPressure: " + mAirEntryPressure + Environment.NewLine;
            }
            else if (m.Hydraulic.Model is SimpleHydraulicModel)
            {
                str += "  conductivity: Simple" + Environment.NewLine;
            }
            else if (m.Hydraulic.Model is VanGenuchtenModel)
            {
                VanGenuchtenModel model = m.Hydraulic.Model as VanGenuchtenModel;
                double mVanAlpha = model.VanGnuAlphaAtStage(s);
                double mVanN = model.VanGnuNAtStage(s);
                double mVanM = model.VanGnuMAtStage(s);
                double mAirEntryPressure = model.AirEntryPressureAtStage(s);
                str += "  conductivity: Van_Genuchten" + Environment.NewLine;
                str += "    Van_alpha(1/L): " + mVanAlpha + "    Van_n: " + mVanN + "    Van_m: " + mVanM + "    AirEntryPressure: " + mAirEntryPressure + Environment.NewLine;
            }
            else if (m.Hydraulic.Model is CustomHydraulicModel)
            {
                CustomHydraulicModel model = m.Hydraulic.Model as CustomHydraulicModel;
                str += "  conductivity: Custom" + Environment.NewLine;
                str += "    nump: " + model.PermeabilityPoints.Count() + Environment.NewLine;
                // Points are written from last to first; with 3 points, e = 0 reads index 2 and is
                // labelled 1. Matric suction is negated into a pressure, and permeability goes
                // through the unit conversion before it is written.
                for (int e = 0; e < model.PermeabilityPoints.Count(); e++)
                {
                    double mPermeability = model.PermeabilityPoints[model.PermeabilityPoints.Count() - e - 1].Permeability;
                    double k = LORRAVIA.Units.PermeabilitySpecialConversions_GlobalUnits(proj.AnalysisSetting.Units, mPermeability, false);
                    str = str + "    " + (e + 1).ToString() + " pressure(F/L2): " +
                        -model.PermeabilityPoints[model.PermeabilityPoints.Count() - e - 1].MatricSuction + " cond: " + k + Environment.NewLine;
                }
            }

            // The water content block exists only for the steady-state or transient groundwater
            // methods; other methods end the text after the conductivity block.
            if (proj.GWSetting.Method == GWMethod.GW_STEADYSTATE || proj.GWSetting.Method == GWMethod.GW_TRANSIENT)
            {
                // These stay 0 for the custom model and for any WCInput other than the two handled
                // below, so those cases write WC_Sat: 0 and WC_Res: 0.
                double mWCSat = 0.0;
                double mWCRes = 0.0;

                if (m.Hydraulic.Model is BrooksCoreyModel || m.Hydraulic.Model is FredlundXingModel || m.Hydraulic.Model is GardnerModel || m.Hydraulic.Model is VanGenuchtenModel || m.Hydraulic.Model is SimpleHydraulicModel)
                {
                    if (m.Hydraulic.WCInput == HydraulicData.WCInputType.WATERCONTENT)
                    {
                        (double WCSatOut, double WCResOut) = GetHydraulicWCValues(m.Hydraulic, s, writtenPorosity);
                        mWCSat = WCSatOut;
                        mWCRes = WCResOut;
                    }
                    else if (m.Hydraulic.WCInput == HydraulicData.WCInputType.DEGREEOFSATURATION)
                    {
                        (double WCSatOut, double WCResOut) = GetHydraulicDoSValues(m.Hydraulic, s);
                        mWCSat = WCSatOut;
                        mWCRes = WCResOut;
                    }
                }


                // The WCInputType flag is 1 for water content input and 0 for anything else,
                // including degree of saturation.
                int h = m.Hydraulic.WCInput == HydraulicData.WCInputType.WATERCONTENT ? 1 : 0;

                if (m.Hydraulic.Model is BrooksCoreyModel)
                {
                    BrooksCoreyModel model = m.Hydraulic.Model as BrooksCoreyModel;

                    double mPoreSizeIndex = model.PoreSizeIndexAtStage(s);
                    double mBubblingPressure = model.BubblingPressureAtStage(s);
                    double mMv = m.Hydraulic.MVAtStage(s);
                    // Air entry pressure is written as 0 unless the model has UseAirEntryPressure
                    // set.
                    double mAirEntryPressure = model.UseAirEntryPressure ? model.AirEntryPressureAtStage(s) : 0;

                    str += "  watercontent: Brook_Corey" + Environment.NewLine;
                    str += "    Brook_lambda: " + mPoreSizeIndex + "    Brook_hb(F/L2): " + mBubblingPressure + "    Mv: " + mMv;
                    str += "    AirEntryPressure: " + mAirEntryPressure;
                    str += "    WC_Sat: " + mWCSat + "    WC_Res: " + mWCRes + "    WCInputType: " + h + Environment.NewLine;
                }
                else if (m.Hydraulic.Model is FredlundXingModel)
                {
                    FredlundXingModel model = m.Hydraulic.Model as FredlundXingModel;

                    double mFredXingA = model.FredXingAAtStage(s);
                    double mFredXingB = model.FredXingBAtStage(s);
                    double mFredXingC = model.FredXingCAtStage(s);
                    double mMv = m.Hydraulic.MVAtStage(s);
                    double mAirEntryPressure = model.UseAirEntryPressure ? model.AirEntryPressureAtStage(s) : 0;

                    str += "  watercontent: Fredlund" + Environment.NewLine;
                    str += "    Fred_A(F/L2): " + mFredXingA + "    Fred_B: " + mFredXingB + "    Fred_C: " + mFredXingC + "    Mv: " + mMv;
                    str += "    AirEntryPressure: " + mAirEntryPressure;
                    str += "    WC_Sat: " + mWCSat + "    WC_Res: " + mWCRes + "    WCInputType: " + h + Environment.NewLine;
                }

                else if (m.Hydraulic.Model is GardnerModel)
                {
                    GardnerModel model = m.Hydraulic.Model as GardnerModel;

                    double mGardnerA = model.GardnerAAtStage(s);
                    double mGardnerN = model.GardnerNAtStage(s);
                    double mMv = m.Hydraulic.MVAtStage(s);
                    double mAirEntryPressure = model.UseAirEntryPressure ? model.AirEntryPressureAtStage(s) : 0;

                    str += "  watercontent: Gardner" + Environment.NewLine;
                    str += "    Gardner_a(1/L): " + mGardnerA + "    Gardner_n: " + mGardnerN + "    Mv: " + mMv;
                    str += "    AirEntryPressure: " + mAirEntryPressure;
                    str += "    WC_Sat: " + mWCSat + "    WC_Res: " + mWCRes + "    WCInputType: " + h + Environment.NewLine;
                }
                else if (m.Hydraulic.Model is SimpleHydraulicModel)
                {
                    double mMv = m.Hydraulic.MVAtStage(s);
                    double mAirEntryPressure = 0;

                    str += "  watercontent: Simple" + Environment.NewLine;
                    str += "    Mv: " + mMv;
                    str += "    AirEntryPressure: " + mAirEntryPressure;
                    str += "    WC_Sat: " + mWCSat + "    WC_Res: " + mWCRes + "    WCInputType: " + h + Environment.NewLine;
                }
                else if (m.Hydraulic.Model is VanGenuchtenModel)
                {
                    VanGenuchtenModel model = m.Hydraulic.Model as VanGenuchtenModel;

                    double mVanAlpha = model.VanGnuAlphaAtStage(s);
                    double mVanN = model.VanGnuNAtStage(s);
                    double mVanM = model.VanGnuMAtStage(s);
                    double mMv = m.Hydraulic.MVAtStage(s);
                    double mAirEntryPressure = model.UseAirEntryPressure ? model.AirEntryPressureAtStage(s) : 0;

                    str += "  watercontent: Van_Genuchten" + Environment.NewLine;
                    str += "    Van_alpha(1/L): " + mVanAlpha + "    Van_n: " + mVanN + "    Van_m: " + mVanM + "    Mv: " + mMv;
                    str += "    AirEntryPressure: " + mAirEntryPressure;
                    str += "    WC_Sat: " + mWCSat + "    WC_Res: " + mWCRes + "    WCInputType: " + h + Environment.NewLine;
                }

                else if (m.Hydraulic.Model is CustomHydraulicModel)
                {
                    CustomHydraulicModel model = m.Hydraulic.Model as CustomHydraulicModel;

                    // The custom model reads its own WCInput, not m.Hydraulic.WCInput, for both
                    // the flag and the choice of table.
                    int k = model.WCInput == HydraulicData.WCInputType.WATERCONTENT ? 1 : 0;

                    // Mv is written as 0 unless the project reports that the custom model uses Mv
                    // with a water content table.
                    double mMv = this.project.isHydraulicCustomModel_Mv_And_WaterContentTable_used() ? m.Hydraulic.MVAtStage(s) : 0;
                    double mAirEntryPressure = model.UseAirEntryPressure ? model.AirEntryPressureAtStage(s) : 0;

                    str += "  watercontent: Custom" + Environment.NewLine;
                    str += "    Mv: " + mMv;
                    str += "    AirEntryPressure: " + mAirEntryPressure;
                    str += "    WC_Sat: " + mWCSat + "    WC_Res: " + mWCRes + "    WCInputType: " + k + Environment.NewLine;
                    if (model.WCInput == HydraulicData.WCInputType.WATERCONTENT)
                    {
                        double mWaterContentSaturated = m.StageFactors[s].GW_WCSat;

                        // count is 0, giving numq: 0 and no rows, unless project.IsWaterContent()
                        // is true.
                        int count = this.project.IsWaterContent() ? model.WaterContentPoints.Count() : 0;

                        str = str + "    numq: " + count + Environment.NewLine;
                        for (int h2 = 0; h2 < count; h2++)
                        {
                            double mWaterContentPointsWaterContent = model.WaterContentPoints[model.WaterContentPoints.Count() - h2 - 1].WaterContent;
                            // Each row's volumetric value is the stage's GW_WCSat times the point
                            // value, clamped to [0, writtenPorosity]. For example, 0.4 × 0.9 =
                            // 0.36 with a porosity of 0.3 gives 0.3. Rows run from the last point
                            // to the first.
                            double wVol = InDomain(mWaterContentSaturated * mWaterContentPointsWaterContent, 0.0, writtenPorosity);
                            double mWPressure = -model.WaterContentPoints[model.WaterContentPoints.Count() - h2 - 1].MatricSuction;
                            str = str + "    " + (h2 + 1).ToString() + " pressure(F/L2): " +
                           mWPressure + " w(Volumetric): " + wVol + Environment.NewLine;
                        }
                    }
                    else if (model.WCInput == HydraulicData.WCInputType.DEGREEOFSATURATION)
                    {
                        double mWaterContentSaturated = m.StageFactors[s].GW_WCSat;

                        int count = this.project.IsWaterContent() ? model.DegreeSaturationPoints.Count() : 0;

                        str = str + "    numq: " + count + Environment.NewLine;
                        for (int h2 = 0; h2 < count; h2++)
                        {
                            double mWaterContentPoints_DoS = model.DegreeSaturationPoints[model.DegreeSaturationPoints.Count() - h2 - 1].DegreeOfSaturation;
                            // Here the product is clamped to [0, 1] instead of to the porosity.
                            double wVol = InDomain(mWaterContentSaturated * mWaterContentPoints_DoS, 0.0, 1.0);
                            double mWPressure = -model.DegreeSaturationPoints[model.DegreeSaturationPoints.Count() - h2 - 1].MatricSuction;
                            str = str + "    " + (h2 + 1).ToString() + " pressure(F/L2): " +
                           mWPressure + " w(Volumetric): " + wVol + Environment.NewLine;
                        }
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Returns an empty string when no single-effective-stress line applies; otherwise it
        /// returns one line, or a header plus a table, ending in a newline. It returns early for
        /// the surfaces groundwater method. It also returns early for a non-Mohr-Coulomb strength
        /// whose unsaturated behaviour is not single effective stress.
        /// </summary>
        private string get_unsaturated_soil_parameters(MaterialData m, Stage s)
        {
            if (project.GWSetting.Method == GWMethod.GW_SURFACES
                || (!(m.Strength is MohrCoulombStrength || m.Strength.UnsaturatedSoil.UnsaturatedBehavior == UnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS))) 
            {
                return "";
            }

            //or for mohr coulomb check which mohr coulomb controls unsaturated soil behaviour
            MohrCoulombStrength mc;
            // For Mohr-Coulomb, the plastic flag picks which setting governs:
            // MCUnsaturatedBehavior when plastic, and the UnsaturatedSoil behaviour otherwise. If
            // the governing setting is not single effective stress, the result is an empty string.
            if ((mc = m.Strength as MohrCoulombStrength) != null)
            {
                if ((mc.IsPlastic && mc.MCUnsaturatedBehavior != MohrCoulombStrength.MCUnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS)
                    || (!mc.IsPlastic && m.Strength.UnsaturatedSoil.UnsaturatedBehavior != UnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS))
                {
                    return "";
                }
            }

            // The formula code always comes from UnsaturatedSoil, even though the table test below
            // also looks at the Mohr-Coulomb setting. A code of -1 means nothing is written.
            int v = get_single_effective_stress_formula(m.Strength.UnsaturatedSoil);
            if (v < 0)
            {
                return "";
            }

            var us = m.Strength.UnsaturatedSoil;
            // When no cutoff is used, the value 10E24, that is 1e25, is written instead.
            string str = " unsaturated properties: formula: " + v + " cutoff: " + (us.UseCutOff ? us.CutOff : 10E24).ToString();

            // The table is written when either UnsaturatedSoil or the Mohr-Coulomb strength
            // selects TABULAR. The other methods add their parameters on the same line.
            if (us.SingleEffectiveStress == SingleEffectiveStressType.TABULAR || (m.Strength is MohrCoulombStrength && (m.Strength as MohrCoulombStrength).SingleEffectiveStress == SingleEffectiveStressType.TABULAR))
            {
                str += Environment.NewLine;

                // Points come from the list that matches TabularValue. An unrecognized value gives
                // an empty list, so the output is nump: 0 with an empty key label.
                var pairs = us.TabularValue == SingleEffectiveStressTabularDataType.SUCTION
                    ? us.SuctionPoints.ToList()
                    : us.TabularValue == SingleEffectiveStressTabularDataType.DEGREE_OF_SATURATION
                        ? us.DegreeOfSaturationPoints.ToList()
                        : us.TabularValue == SingleEffectiveStressTabularDataType.EFFECTIVE_DEGREE_OF_SATURATION
                            ? us.EffectiveDegreeOfSaturationPoints.ToList()
                            : new List<SESPoint>();

                var keyName = us.TabularValue == SingleEffectiveStressTabularDataType.SUCTION
                    ? " pressure: "
                    : us.TabularValue == SingleEffectiveStressTabularDataType.DEGREE_OF_SATURATION
                        ? " DoS: "
                        : us.TabularValue == SingleEffectiveStressTabularDataType.EFFECTIVE_DEGREE_OF_SATURATION
                            ? " EffDoS: "
                            : "";

                str += "  nump: " + pairs.Count() + Environment.NewLine;
                for (int i = 0; i < pairs.Count; i++)
                {
                    // Each row writes Y after the key label and X after "co:". The last row has no
                    // newline because the return adds one.
                    str += "  " + (i + 1) + keyName + pairs[i].Y + " co: " + pairs[i].X + (i + 1 < pairs.Count ? Environment.NewLine : "");
                }
            }
            else if (us.SingleEffectiveStress == SingleEffectiveStressType.KHALILI)
            {
                str += " airentrysuction: " + us.AirEntrySuction;
            }
            else if (us.SingleEffectiveStress == SingleEffectiveStressType.AITCHISON)
            {
                str += " airentrysuction: " + us.AirEntrySuction + " alpha: " + us.Alpha;
            }
            else if (us.SingleEffectiveStress == SingleEffectiveStressType.KOHGO)
            {
                str += " airentrysuction: " + us.AirEntrySuction + " sc: " + us.CriticalSuction + " ae: " + us.MaterialParameter;
            }

            return str + Environment.NewLine;
        }

        /// <summary>
        /// Maps the single-effective-stress type to the integer code written after "formula:", or
        /// returns -1 for null or an unlisted type. Any TABULAR setting returns 1 at the first
        /// check, whatever its TabularValue.
        /// </summary>
        private int get_single_effective_stress_formula(UnsaturatedSoilData us)
        {
            if (us == null)
                return -1;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.TABULAR)
                return 1;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.TABULAR && us.TabularValue == SingleEffectiveStressTabularDataType.DEGREE_OF_SATURATION)
                return 2;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.TABULAR && us.TabularValue == SingleEffectiveStressTabularDataType.EFFECTIVE_DEGREE_OF_SATURATION)
                return 3;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.TABULAR && us.TabularValue == SingleEffectiveStressTabularDataType.SUCTION)
                return 4;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.GUDEHUS)
                return 5;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.KHALILI)
                return 6;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.BOLTZON)
                return 7;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.AITCHISON)
                return 8;

            if (us.SingleEffectiveStress == SingleEffectiveStressType.KOHGO)
                return 9;

            return -1;
        }

        /// <summary>
        /// Caps saturated water content at the porosity and residual water content at the saturated
        /// value; only upper bounds apply. For example, porosity 0.3, saturated 0.35 and residual
        /// 0.4 give (0.3, 0.3).
        /// </summary>
        private (double, double) GetHydraulicWCValues(HydraulicData h, Stage s, double porosity)
        {
            double WCSat = Math.Min(h.WCSatAtStage(s), porosity);
            double WCRes = Math.Min(h.WCResAtStage(s), WCSat);
            return (WCSat, WCRes);
        }

        /// <summary>
        /// Clamps the saturated degree of saturation to [0, 1], then the residual to [0,
        /// saturated]. For example, 1.2 and 0.5 give (1, 0.5), and 0.8 and 0.9 give (0.8, 0.8).
        /// </summary>
        private (double, double) GetHydraulicDoSValues(HydraulicData h, Stage s)
        {
            double DoSSatOut = InDomain(h.DoSSatAtStage(s), 0, 1);
            double DoSResOut = InDomain(h.DoSResAtStage(s), 0, DoSSatOut);
            return (DoSSatOut, DoSResOut);
        }

        /// <summary>
        /// Clamps value between a and b, whichever order they come in. InDomain(5, 3, 1) orders the
        /// bounds to [1, 3] and returns 3, and InDomain(-2, 0, 1) returns 0.
        /// </summary>
        private double InDomain(double value, double a, double b)
        {
            double avalue = Math.Min(a, b);
            double bvalue = Math.Max(a, b);
            return Math.Min(Math.Max(value, avalue), bvalue);
        }
    }
}
