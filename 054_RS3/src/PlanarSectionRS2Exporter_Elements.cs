using System.Collections.Generic;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : LORRAVIA.PlanarSectionExporter
    {
        private bool WriteMaterialProps()
        {

            _fw.WriteLine("material properties:");
            foreach (MaterialData current in _project.MaterialsLibrary)
            {
                if (current.isUserDefinedMaterial)
                {
                    // Reporting the issue does not skip the material. Its properties are still
                    // written from the same entries as any other material.
                    this.IssuesSet.AddIssue(current.Name, "User defined materials are not supported for export at this time");
                }
                // Every strength and stiffness entry is read for every material, whatever type is
                // selected. The record below dereferences the Hoek-Brown, Drucker-Prager,
                // Duncan-Chang, generalized Hoek-Brown, Mohr-Coulomb and isotropic objects
                // unconditionally. So each material's collections must hold an entry of the
                // expected class for every key, or these casts yield null and the write throws.
                MohrCoulombStrength mohrCoulombStrength = current.Strengths[MaterialStrengthType.MOHR_COULOMB] as MohrCoulombStrength;
                HoekBrownStrength hoekBrownStrength = current.Strengths[MaterialStrengthType.HOEK_BROWN] as HoekBrownStrength;
                DruckerPragerStrength druckerPragerStrength = current.Strengths[MaterialStrengthType.DRUCKER_PRAGER] as DruckerPragerStrength;
                GeneralizedHoekBrownStrength generalizedHoekBrownStrength = current.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] as GeneralizedHoekBrownStrength;
                CamClayStrength camClayStrength = current.Strengths[MaterialStrengthType.CAM_CLAY] as CamClayStrength;
                CamClayStrength camClayStrength2 = current.Strengths[MaterialStrengthType.MODIFIED_CAM_CLAY] as CamClayStrength;
                DiscreteFunctionStrength discreteFunctionStrength = current.Strengths[MaterialStrengthType.DISCRETE_FUNCTION] as DiscreteFunctionStrength;
                MohrCoulombWithCapStrength mohrCoulombWithCapStrength = current.Strengths[MaterialStrengthType.MOHR_COULOMB_WITH_CAP] as MohrCoulombWithCapStrength;
                SofteningHardeningStrength softeningHardeningStrength = current.Strengths[MaterialStrengthType.SOFTENING_HARDENING_MODEL] as SofteningHardeningStrength;
                BoundingSurfacePlasticityStrength boundingSurfacePlasticityStrength = current.Strengths[MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY] as BoundingSurfacePlasticityStrength;
                JointedMohrCoulombStrength jointedMohrCoulombStrength = current.Strengths[MaterialStrengthType.JOINTED_MOHR_COULOMB] as JointedMohrCoulombStrength;
                JointedGeneralizedHoekBrownStrength jointedGeneralizedHoekBrownStrength = current.Strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN] as JointedGeneralizedHoekBrownStrength;
                AnisotropicLinearStrength anisotropicLinearStrength = current.Strengths[MaterialStrengthType.ANISOTROPIC_LINEAR] as AnisotropicLinearStrength;
                HyperbolicStrength hyperbolicStrength = current.Strengths[MaterialStrengthType.HYPERBOLIC] as HyperbolicStrength;
                ShansepStrength shansepStrength = current.Strengths[MaterialStrengthType.SHANSEP] as ShansepStrength;
                VerticalStressRatioStrength verticalStressRatioStrength = current.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength;
                BartonBandisStrength bartonBandisStrength = current.Strengths[MaterialStrengthType.BARTON_BANDIS] as BartonBandisStrength;
                PowerCurveStrength powerCurveStrength = current.Strengths[MaterialStrengthType.POWER_CURVE] as PowerCurveStrength;
                SnowdenAnisotropicLinearStrength snowdenAnisotropicLinearStrength = current.Strengths[MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR] as SnowdenAnisotropicLinearStrength;
                IsotropicStiffness isotropicStiffness = current.Stiffnesses[MaterialStiffnessType.ISOTROPIC] as IsotropicStiffness;
                IsotropicStiffnessForCamClay isotropicStiffnessForCamClay = current.Stiffnesses[MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH] as IsotropicStiffnessForCamClay;
                TransverselyIsotropicStiffness transverselyIsotropicStiffness = current.Stiffnesses[MaterialStiffnessType.TRANSVERSELY_ISOTROPIC] as TransverselyIsotropicStiffness;
                OrthotropicStiffness orthotropicStiffness = current.Stiffnesses[MaterialStiffnessType.ORTHOTROPIC] as OrthotropicStiffness;
                DuncanChangHyperbolicStiffness duncanChangHyperbolicStiffness = current.Stiffnesses[MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC] as DuncanChangHyperbolicStiffness;
                NonLinearStiffness nonLinearStiffness = current.Stiffnesses[MaterialStiffnessType.NON_LINEAR_ISOTROPIC] as NonLinearStiffness;
                // Scalars a strength case does not set stay at these defaults: 0.0, false, or 1.0
                // for beta. For example, HOEK_BROWN sets only the plastic flag, so the
                // Mohr-Coulomb slots go out as 0.
                bool flag = false;
                double num2 = 0.0;
                double num3 = 0.0;
                double num4 = 0.0;
                double num5 = 0.0;
                // residualSum carries a residual tensile strength and residualSum2 a residual
                // friction angle. sVal carries residual cohesion. residualSum is written near the
                // end of the record, not beside the peak tensile value.
                double residualSum = 0.0;
                double residualSum2 = 0.0;
                double sVal = 0.0;
                double sResidualVal = 0.0;
                double mba = 0.0;
                double sba = 0.0;
                double abParameter = 0.0;
                double aParameter = 0.0;
                double mbr = 0.0;
                double sr = 0.0;
                double abr = 0.0;
                double d = 0.0;
                // The Cam Clay values are seeded from the Cam Clay entry even for non-Cam Clay
                // materials. That way those fields are always filled in the record. The CAM_CLAY
                // and MODIFIED_CAM_CLAY cases below overwrite them from the matching entry.
                double criticalStateLineGamma = camClayStrength.CriticalStateLineGamma;
                double kappa = camClayStrength.Kappa;
                double criticalStateLineSlopeM = camClayStrength.CriticalStateLineSlopeM;
                double beta = 1.0;
                double lambda = camClayStrength.Lambda;
                double preconsolidationStress = camClayStrength.PreconsolidationStress;
                // Written as 1 when the Cam Clay stiffness uses a constant Poisson ratio, 0
                // otherwise.
                int num6 = isotropicStiffnessForCamClay.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_POISSON_RATIO ? 1 : 0;
                double normalConsolidationLineN = camClayStrength.NormalCompressionLineN;
                double apparentPreconsolidationStress = 0.0;
                // num7 is 1 when specific volume comes from the normal compression line N. num8 is
                // 1 when the initial consolidation state is given by OCR.
                int num7 = camClayStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N ? 1 : 0;
                int num8 = camClayStrength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR ? 1 : 0;
                double overconsolidationRatio = camClayStrength.OverconsolidationRatio;
                switch (current.StrengthType)
                {
                    case MaterialStrengthType.MOHR_COULOMB:
                        flag = mohrCoulombStrength.IsPlastic;
                        residualSum = mohrCoulombStrength.TensileStrengthResidualValue;
                        num2 = mohrCoulombStrength.TensileStrengthValue;
                        num3 = mohrCoulombStrength.FrictionAngleValue;
                        residualSum2 = mohrCoulombStrength.FrictionAngleResidualValue;
                        num4 = mohrCoulombStrength.CohesionValue;
                        sVal = mohrCoulombStrength.CohesionResidualValue;
                        num5 = mohrCoulombStrength.DilationAngle;
                        break;
                    case MaterialStrengthType.HOEK_BROWN:
                        flag = hoekBrownStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.DRUCKER_PRAGER:
                        flag = druckerPragerStrength.IsPlastic;
                        residualSum = druckerPragerStrength.TensileStrengthResidual;
                        break;
                    // The variable names here do not match what they hold. mba takes the intact
                    // compressive strength, sba takes mb, abParameter takes s, and aParameter
                    // takes a. In record order (mba, d, sba, mbr, abParameter, sr, aParameter,
                    // abr), the file receives UCS, dilation, mb, mb residual, s, s residual, a, a
                    // residual.
                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                        flag = generalizedHoekBrownStrength.IsPlastic;
                        mba = generalizedHoekBrownStrength.IntactCompressiveStrengthValue;
                        sba = generalizedHoekBrownStrength.MbParameter;
                        abParameter = generalizedHoekBrownStrength.SParameter;
                        aParameter = generalizedHoekBrownStrength.AParameter;
                        mbr = generalizedHoekBrownStrength.MbParameterResidual;
                        sr = generalizedHoekBrownStrength.SParameterResidual;
                        abr = generalizedHoekBrownStrength.AParameterResidual;
                        d = generalizedHoekBrownStrength.DilationParameter;
                        break;
                    case MaterialStrengthType.DISCRETE_FUNCTION:
                        flag = discreteFunctionStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.CAM_CLAY:
                        flag = camClayStrength.IsPlastic;
                        criticalStateLineGamma = camClayStrength.CriticalStateLineGamma;
                        kappa = camClayStrength.Kappa;
                        criticalStateLineSlopeM = camClayStrength.CriticalStateLineSlopeM;
                        lambda = camClayStrength.Lambda;
                        preconsolidationStress = camClayStrength.PreconsolidationStress;
                        normalConsolidationLineN = camClayStrength.NormalCompressionLineN;
                        num7 = camClayStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N ? 1 : 0;
                        num8 = camClayStrength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR ? 1 : 0;
                        overconsolidationRatio = camClayStrength.OverconsolidationRatio;
                        break;
                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                        flag = camClayStrength2.IsPlastic;
                        criticalStateLineGamma = camClayStrength2.CriticalStateLineGamma;
                        kappa = camClayStrength2.Kappa;
                        criticalStateLineSlopeM = camClayStrength2.CriticalStateLineSlopeM;
                        lambda = camClayStrength2.Lambda;
                        preconsolidationStress = camClayStrength2.PreconsolidationStress;
                        normalConsolidationLineN = camClayStrength2.NormalCompressionLineN;
                        num7 = camClayStrength2.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N ? 1 : 0;
                        num8 = camClayStrength2.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR ? 1 : 0;
                        overconsolidationRatio = camClayStrength2.OverconsolidationRatio;
                        break;
                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                        num2 = mohrCoulombWithCapStrength.TensileStrength;
                        num3 = mohrCoulombWithCapStrength.FrictionAngle;
                        num4 = mohrCoulombWithCapStrength.Cohesion;
                        num5 = mohrCoulombWithCapStrength.DilationAngle;
                        break;
                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                        num2 = softeningHardeningStrength.TensileStrength;
                        num3 = softeningHardeningStrength.FrictionAngle;
                        num4 = softeningHardeningStrength.Cohesion;
                        num5 = softeningHardeningStrength.DilationAngle;
                        break;
                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                        num2 = boundingSurfacePlasticityStrength.TensileStrength;
                        num3 = boundingSurfacePlasticityStrength.FrictionAngle;
                        num4 = boundingSurfacePlasticityStrength.Cohesion;
                        break;
                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                        flag = jointedMohrCoulombStrength.IsPlasticForBase;
                        num2 = jointedMohrCoulombStrength.TensileStrengthValue;
                        residualSum = jointedMohrCoulombStrength.TensileStrengthResidualValue;
                        num3 = jointedMohrCoulombStrength.FrictionAngleValue;
                        residualSum2 = jointedMohrCoulombStrength.FrictionAngleResidualValue;
                        num4 = jointedMohrCoulombStrength.CohesionValue;
                        sVal = jointedMohrCoulombStrength.CohesionResidualValue;
                        num5 = jointedMohrCoulombStrength.DilationAngle;
                        break;
                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                        flag = jointedGeneralizedHoekBrownStrength.IsPlasticForBase;
                        mba = jointedGeneralizedHoekBrownStrength.IntactCompressiveStrengthValue;
                        sba = jointedGeneralizedHoekBrownStrength.MbParameter;
                        abParameter = jointedGeneralizedHoekBrownStrength.SParameter;
                        aParameter = jointedGeneralizedHoekBrownStrength.AParameter;
                        mbr = jointedGeneralizedHoekBrownStrength.MbParameterResidual;
                        sr = jointedGeneralizedHoekBrownStrength.SParameterResidual;
                        abr = jointedGeneralizedHoekBrownStrength.AParameterResidual;
                        d = jointedGeneralizedHoekBrownStrength.DilationParameter;
                        break;
                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                        flag = snowdenAnisotropicLinearStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                        flag = anisotropicLinearStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                        // No values are read for this type, so its strength fields go out as the
                        // zero defaults.
                        this.IssuesSet.AddIssue(current.Name, "Generalized Anisotropic strength type is not supported for export at this time");
                        break;
                    case MaterialStrengthType.BARTON_BANDIS:
                        flag = bartonBandisStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.HYPERBOLIC:
                        flag = hyperbolicStrength.IsPlastic;
                        num3 = hyperbolicStrength.FrictionAngle;
                        residualSum2 = hyperbolicStrength.FrictionAngleResidual;
                        num4 = hyperbolicStrength.Cohesion;
                        sVal = hyperbolicStrength.CohesionResidual;
                        d = hyperbolicStrength.DilationRatio;
                        break;
                    case MaterialStrengthType.POWER_CURVE:
                        flag = powerCurveStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.SHANSEP:
                        flag = shansepStrength.IsPlastic;
                        num2 = shansepStrength.TensileStrength;
                        residualSum = shansepStrength.TensileStrengthRes;
                        break;
                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                        flag = verticalStressRatioStrength.IsPlastic;
                        num2 = verticalStressRatioStrength.PeakTensileStrength;
                        residualSum = verticalStressRatioStrength.PeakTensileStrengthResidual;
                        break;
                }
                // Orthotropic values seed the E and V slots for every stiffness type. Only the
                // TRANSVERSELY_ISOTROPIC and ORTHOTROPIC cases replace them, so other types write
                // the orthotropic entry's numbers there.
                double num9 = orthotropicStiffness.LoadingData.E1;
                double num10 = orthotropicStiffness.LoadingData.E2;
                double num11 = orthotropicStiffness.LoadingData.E3;
                double v = orthotropicStiffness.LoadingData.V12;
                double v2 = orthotropicStiffness.LoadingData.V13;
                double v3 = orthotropicStiffness.LoadingData.V23;
                double g = 0.0;
                double poissonRatio = 0.0;
                bool usesYoungsModulusResidual = false;
                double youngsModulusResidual = 0.0;
                double angleCCW = 0.0;
                switch (current.StiffnessType)
                {
                    case MaterialStiffnessType.ISOTROPIC:
                        poissonRatio = isotropicStiffness.LoadingData.PoissonsRatio;
                        usesYoungsModulusResidual = isotropicStiffness.LoadingData.UsesYoungsModulusResidual;
                        youngsModulusResidual = isotropicStiffness.LoadingData.YoungsModulusResidual;
                        break;
                    case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                        poissonRatio = isotropicStiffnessForCamClay.PoissonsRatio;
                        g = isotropicStiffnessForCamClay.ShearModulus;
                        break;
                    // A transversely isotropic material is symmetric in the 1-3 plane. So E1E3
                    // fills both E1 and E3, and V13 fills both V13 and V23, to fit the orthotropic
                    // slots of the record.
                    case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                        g = transverselyIsotropicStiffness.LoadingData.ShearModulus;
                        num9 = transverselyIsotropicStiffness.LoadingData.E1E3;
                        num11 = transverselyIsotropicStiffness.LoadingData.E1E3;
                        num10 = transverselyIsotropicStiffness.LoadingData.E2;
                        v = transverselyIsotropicStiffness.LoadingData.V12;
                        v2 = transverselyIsotropicStiffness.LoadingData.V13;
                        v3 = transverselyIsotropicStiffness.LoadingData.V13;
                        // This returns false when the material's E2 direction plane is parallel,
                        // or nearly so, to the section cut. In that case an issue is recorded and
                        // export carries on with the default angle.
                        if (!this.PlaneNormalToAngleCCWFromHorizon(transverselyIsotropicStiffness.LoadingData.E2Direction, _sectionData, out angleCCW))
                        {
                            this.IssuesSet.AddIssue(current.Name, "Transversely Isotropic stiffness plane of isotropy is parallel (or very close to parallel) to section cut plane, plane definition will be given a default value");
                        }
                        break;
                    case MaterialStiffnessType.ORTHOTROPIC:
                        g = orthotropicStiffness.LoadingData.G12;
                        num9 = orthotropicStiffness.LoadingData.E1;
                        num10 = orthotropicStiffness.LoadingData.E2;
                        num11 = orthotropicStiffness.LoadingData.E3;
                        v = orthotropicStiffness.LoadingData.V12;
                        v2 = orthotropicStiffness.LoadingData.V13;
                        v3 = orthotropicStiffness.LoadingData.V23;
                        if (!this.PlaneNormalToAngleCCWFromHorizon(orthotropicStiffness.LoadingData.E2Direction, _sectionData, out angleCCW))
                        {
                            this.IssuesSet.AddIssue(current.Name, "Orthographic stiffness plane of isotropy is parallel (or very close to parallel) to section cut plane, plane definition will be given a default value");
                        }
                        break;
                    case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                        poissonRatio = nonLinearStiffness.LoadingData.PoissonsRatio;
                        usesYoungsModulusResidual = nonLinearStiffness.LoadingData.UsesYoungsModulusResidual;
                        youngsModulusResidual = nonLinearStiffness.LoadingData.YoungsModulusResidual;
                        break;
                }



                int propertyFuncID = 0;
                // The function index is looked up only when a discrete function entry exists and
                // names a function. Otherwise 0 is written.
                if (discreteFunctionStrength != null && discreteFunctionStrength.SelectedFunctionID != "")
                {
                    propertyFuncID = _project.PropertyFunctions.get_index_of_function(discreteFunctionStrength.SelectedFunctionID, false);
                }
                else if (current.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                {
                    this.IssuesSet.AddIssue(current.Name, "Material does not have a discrete function selected");
                }


                //moisture unit weight not outputted

                _fw.WriteLine(current.Name);
                // This line is a positional record, so the value order must match what the reading
                // program expects field by field. Inserting, removing or reordering a term shifts
                // every later field. The unnamed 0 terms and the 123 term keep their slots and
                // must stay in place.
                _fw.WriteLine(string.Concat(new object[] {
                    (int)current.InitialConditions.InitialElementLoading, " ",
                    current.InitialConditions.UnitWeight, " ",
                    (int)current.StiffnessType, " ",
                    isotropicStiffness.LoadingData.YoungsModulus, " ",
                    g, " ",
                    poissonRatio, " ",
                    angleCCW, " ",
                    num9, " ",
                    num10, " ",
                    num11, " ",
                    v, " ",
                    v2, " ",
                    v3, " ",
                    flag ? 1 : 0, " ",
                    (int)this.RS3StrengthTypeToRS2(current.StrengthType), " ",
                    num2, " ",
                    num5, " ",
                    num3, " ",
                    residualSum2, " ",
                    num4, " ",
                    sVal, " ",
                    hoekBrownStrength.IntactCompressiveStrength, " ",
                    hoekBrownStrength.DilationParameter, " ",
                    hoekBrownStrength.MbParameter, " ",
                    hoekBrownStrength.MbParameterResidual, " ",
                    hoekBrownStrength.SParameter, " ",
                    hoekBrownStrength.SParameterResidual, " ",
                    druckerPragerStrength.QParameter, " ",
                    druckerPragerStrength.QParameterResidual, " ",
                    druckerPragerStrength.TensileStrength, " ",
                    druckerPragerStrength.KParameter, " ",
                    druckerPragerStrength.KParameterResidual, " ",
                    druckerPragerStrength.DilationParameter, " ",
                    0, " ",
                    0, " ",
                    current.Hydraulic.GetPorosity(), " ",
                    current.ApplyStageFactors ? 1 : 0, " ",
                    current.ApplyStageFactors ? 1 : 0, " ",
                    mba, " ",
                    d, " ",
                    sba, " ",
                    mbr, " ",
                    abParameter, " ",
                    sr, " ",
                    aParameter, " ",
                    abr, " ",
                    123, " ",
                    criticalStateLineGamma, " ",
                    kappa, " ",
                    criticalStateLineSlopeM, " ",
                    beta, " ",
                    lambda, " ",
                    duncanChangHyperbolicStiffness.ModulusNumber, " ",
                    duncanChangHyperbolicStiffness.BulkModulusNumber, " ",
                    duncanChangHyperbolicStiffness.PoissonsRatio, " ",
                    duncanChangHyperbolicStiffness.ModulusExponentN, " ",
                    duncanChangHyperbolicStiffness.BulkModulusExponentM, " ",
                    duncanChangHyperbolicStiffness.AtmosphericPressure, " ",
                    duncanChangHyperbolicStiffness.FailureRatioRF, " ",
                    duncanChangHyperbolicStiffness.UnloadingModulusNumber, " ",
                    preconsolidationStress, " ",
                    current.UseGWStageFactors ? 1 : 0, " ",
                    mohrCoulombStrength.UnsaturatedShearStrengthPhiB, " ",
                    mohrCoulombStrength.UnsaturatedShearStrengthAirEntry, " ",
                    num6, " ",
                    normalConsolidationLineN, " ",
                    apparentPreconsolidationStress, " ",
                    current.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE ? 1 : 0, " ",
                    current.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE ? current.Hydraulic.Phreatic.UserDefinedValue : 0, " ",
                    num7, " ",
                    num8, " ",
                    overconsolidationRatio, " ",
                    (int)duncanChangHyperbolicStiffness.PoissonRatioSource, " ",
                    generalizedHoekBrownStrength.GsiParameters.GSI, " ",
                    generalizedHoekBrownStrength.GsiParameters.IntactRockConstantMI, " ",
                    generalizedHoekBrownStrength.GsiParameters.DisturbanceFactorD, " ",
                    generalizedHoekBrownStrength.GsiParameters.GHD_Ei, " ",
                    generalizedHoekBrownStrength.GsiParameters.GHD_MR, " ",
                    !generalizedHoekBrownStrength.GsiParameters.GHD_UseEiNotMR ? 1 : 0, " ",
                    (int)generalizedHoekBrownStrength.GsiParameters.ERMMethod, " ",
                    generalizedHoekBrownStrength.GsiParameters.ComputeRockMassElasticModulus ? 1 : 0, " ",
                    generalizedHoekBrownStrength.GsiParameters.GSIResidual, " ",
                    generalizedHoekBrownStrength.GsiParameters.IntactRockConstantMIResidual, " ",
                    generalizedHoekBrownStrength.GsiParameters.DisturbanceFactorDResidual, " ",
                    0, " ",
                    0, " ",
                    propertyFuncID, " ",
                    youngsModulusResidual, " ",
                    usesYoungsModulusResidual ? 1 : 0," ",
                    current.IsAnyDatumDependencyInUse() ? 1 : 0," ",
                    residualSum," ",
                    current.UseSSR ? 1 : 0," ",
                    current.ResetElementStressOnMaterialChange ? 1 : 0," ",
                    0
                }));
                // The issue is added after the record is written, because only the single unit
                // weight above reaches the file.
                if (current.InitialConditions.UseMoistureUnitWeight)
                {
                    this.IssuesSet.AddIssue(current.Name, "Saturated, moist and dry unit weights are not exported.");
                }
            }
            // The piezo block has one line per material, in library order, and one column per
            // stage. The phreatic condition does not depend on the stage, so a material repeats
            // the same value in every column.
            _fw.WriteLine("\nmaterial piezos:");
            foreach (MaterialData material in _project.MaterialsLibrary)
            {
                foreach (LORRAVIA.Stage stage in (IEnumerable<LORRAVIA.Stage>)_project.Stages)
                {
                    PhreaticCondition phreatic = material.Hydraulic.Phreatic;
                    if (phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                    {
                        string name = phreatic.Name;
                        // Piezo indices are 1-based and assigned on the first sight of each water
                        // surface name. Materials sharing a surface name share an index. 0 marks a
                        // material without a water surface. The dictionary is a field, so names
                        // already entered there keep their existing index.
                        if (!_piezoIndexDict.Contains((object)name))
                            _piezoIndexDict.Add((object)name, (object)(_piezoIndexDict.Count + 1));
                        // Writing with Write rather than WriteLine keeps all stages on one line.
                        // The newline is added once per material below.
                        _fw.Write(" " + (object)_piezoIndexDict[(object)name]);
                    }
                    else
                        _fw.Write(" 0");
                }
                _fw.Write("\n");
            }

            // Each optional section is written only when at least one material uses its feature.
            // Otherwise the section is omitted entirely. These flags scan the whole library before
            // any section is written.
            bool isAnyMaterialUsingCustomFieldStress = false;
            bool isAnyMaterialUsingDatums = false;
            bool isAnyMaterialUsingStageFactors = false;
            bool isAnyMaterialUsingGWStageFactors = false;
            foreach (MaterialData mat in _project.MaterialsLibrary)
            {
                if (mat.UseCustomFieldStress)
                {
                    isAnyMaterialUsingCustomFieldStress = true;
                }
                if (mat.UseGWStageFactors)
                {
                    isAnyMaterialUsingGWStageFactors = true;
                }
                if (mat.ApplyStageFactors)
                {
                    isAnyMaterialUsingStageFactors = true;
                }
                if (mat.IsAnyDatumDependencyInUse())
                {
                    isAnyMaterialUsingDatums = true;
                }
            }
            // Sections are written in a fixed order: custom field stress, stage factors,
            // groundwater stage factors, then datum factors.
            if (isAnyMaterialUsingCustomFieldStress)
            {
                this.WriteMaterialPropsCustomFieldStress();
            }
            if (isAnyMaterialUsingStageFactors)
            {
                this.WriteMaterialPropsStageFactors();
            }
            if (isAnyMaterialUsingGWStageFactors)
            {
                this.WriteMaterialPropsWaterStageFactors();
            }
            if (isAnyMaterialUsingDatums)
            {
                this.WriteMaterialPropsDatumFactors();
            }
            // The jointed and new-property sections are written unconditionally, after all
            // optional sections.
            this.WriteMaterialPropsJointed();
            this.WriteMaterialPropsNew();
            // This method always returns true. Problems are reported through IssuesSet, not
            // through the return value.
            return true;


        }



    
    /// <summary>
    /// Maps an optional depth/radial choice to the file code: Depth writes 0 and Radial writes 1. A
    /// null value or any other enum value also writes 0.
    /// </summary>
    private int RS2DepthRadial(DepthRadial? depthRadial)
        {
            if (depthRadial.HasValue)
            {
                switch (depthRadial.GetValueOrDefault())
                {
                    case DepthRadial.Depth:
                        return 0;
                    case DepthRadial.Radial:
                        return 1;
                }
            }
            return 0;
        }

    }
}
