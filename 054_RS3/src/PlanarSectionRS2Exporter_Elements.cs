/*
 * Writes the material section of a planar-section export to the text writer `_fw`. Each library
 * material gets a name line and one long space-separated record, then a per-stage piezometric
 * table follows, then optional follow-on sections chosen by flags scanned over all materials. A
 * record is built in three steps: every stored strength and stiffness model is fetched, shared
 * column variables are seeded with defaults, and the material's active strength and stiffness
 * types override those defaults. Many further columns are written straight from fixed model
 * objects, whatever the active type. Anything that cannot be expressed is logged in `IssuesSet`
 * against the material name, and the export goes on. `_piezoIndexDict` carries piezo numbering
 * across materials, and `RS2DepthRadial` maps an optional depth/radial choice to 0 or 1.
 */
using System.Collections.Generic;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : LORRAVIA.PlanarSectionExporter
    {
        /// <summary>
        /// Columns in each record are purely positional, so adding, removing or reordering any
        /// entry in the concatenation shifts every later column. The method returns true on its
        /// only exit path.
        /// </summary>
        private bool WriteMaterialProps()
        {

            _fw.WriteLine("material properties:");
            // Records are written in library order, one name line plus one data line per material.
            foreach (MaterialData current in _project.MaterialsLibrary)
            {
                // A user-defined material is only flagged here; its record is still written like
                // any other.
                if (current.isUserDefinedMaterial)
                {
                    this.IssuesSet.AddIssue(current.Name, "User defined materials are not supported for export at this time");
                }
                // Every strength model is fetched, not just the active one, because the record
                // reads fields from several of them directly. Each `as` cast gives null if the
                // stored object is of another class.
                MohrCoulombStrength mohrCoulombStrength = current.Strengths[MaterialStrengthType.MOHR_COULOMB] as MohrCoulombStrength;
                HoekBrownStrength hoekBrownStrength = current.Strengths[MaterialStrengthType.HOEK_BROWN] as HoekBrownStrength;
                DruckerPragerStrength druckerPragerStrength = current.Strengths[MaterialStrengthType.DRUCKER_PRAGER] as DruckerPragerStrength;
                GeneralizedHoekBrownStrength generalizedHoekBrownStrength = current.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] as GeneralizedHoekBrownStrength;
                CamClayStrength camClayStrength = current.Strengths[MaterialStrengthType.CAM_CLAY] as CamClayStrength;
                CamClayStrength modifiedCamClayStrength = current.Strengths[MaterialStrengthType.MODIFIED_CAM_CLAY] as CamClayStrength;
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
                // All stiffness models are fetched for the same reason: the Young's modulus and
                // Duncan-Chang columns are always read from their own models.
                IsotropicStiffness isotropicStiffness = current.Stiffnesses[MaterialStiffnessType.ISOTROPIC] as IsotropicStiffness;
                IsotropicStiffnessForCamClay isotropicStiffnessForCamClay = current.Stiffnesses[MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH] as IsotropicStiffnessForCamClay;
                TransverselyIsotropicStiffness transverselyIsotropicStiffness = current.Stiffnesses[MaterialStiffnessType.TRANSVERSELY_ISOTROPIC] as TransverselyIsotropicStiffness;
                OrthotropicStiffness orthotropicStiffness = current.Stiffnesses[MaterialStiffnessType.ORTHOTROPIC] as OrthotropicStiffness;
                DuncanChangHyperbolicStiffness duncanChangHyperbolicStiffness = current.Stiffnesses[MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC] as DuncanChangHyperbolicStiffness;
                NonLinearStiffness nonLinearStiffness = current.Stiffnesses[MaterialStiffnessType.NON_LINEAR_ISOTROPIC] as NonLinearStiffness;
                // These defaults are what the record carries for any column the active strength
                // model does not set, so an unused parameter is written as 0 and the plastic flag
                // as 0.
                bool isPlastic = false;
                double tensileStrength = 0.0;
                double frictionAngle = 0.0;
                double cohesion = 0.0;
                double dilationAngle = 0.0;
                // tensileStrengthResidual is written near the end of the record, not beside the
                // peak tensile value.
                double tensileStrengthResidual = 0.0;
                double frictionAngleResidual = 0.0;
                double cohesionResidual = 0.0;
                double intactCompressiveStrength = 0.0;
                double mbParameter = 0.0;
                double sParameter = 0.0;
                double aParameter = 0.0;
                double mbParameterResidual = 0.0;
                double sParameterResidual = 0.0;
                double aParameterResidual = 0.0;
                double dilationParameter = 0.0;
                // The Cam Clay columns are seeded from the Cam Clay model itself. Every record
                // therefore carries that model's values unless the active type is
                // MODIFIED_CAM_CLAY, which replaces them below.
                double criticalStateLineGamma = camClayStrength.CriticalStateLineGamma;
                double kappa = camClayStrength.Kappa;
                double criticalStateLineSlopeM = camClayStrength.CriticalStateLineSlopeM;
                // Beta is never reassigned, so the record always holds 1.0 in that column.
                double beta = 1.0;
                double lambda = camClayStrength.Lambda;
                double preconsolidationStress = camClayStrength.PreconsolidationStress;
                // This flag is read for every material, whatever its stiffness type. It is 1 only
                // when the Cam Clay stiffness uses the constant Poisson's ratio option.
                int constantPoissonRatioFlag = isotropicStiffnessForCamClay.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_POISSON_RATIO ? 1 : 0;
                double normalConsolidationLineN = camClayStrength.NormalCompressionLineN;
                // Nothing assigns this value, so the apparent preconsolidation column is always 0.
                double apparentPreconsolidationStress = 0.0;
                // normalCompressionLineNFlag is 1 when specific volume comes from the normal
                // compression line N. overconsolidationRatioFlag is 1 when the initial
                // consolidation state is given by OCR.
                int normalCompressionLineNFlag = camClayStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N ? 1 : 0;
                int overconsolidationRatioFlag = camClayStrength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR ? 1 : 0;
                double overconsolidationRatio = camClayStrength.OverconsolidationRatio;
                // Only the active strength type's case overrides the defaults. A type with no case
                // keeps every default above.
                switch (current.StrengthType)
                {
                    // Mohr-Coulomb fills the shared peak and residual slots for tensile strength,
                    // friction and cohesion, plus the dilation angle.
                    case MaterialStrengthType.MOHR_COULOMB:
                        isPlastic = mohrCoulombStrength.IsPlastic;
                        tensileStrengthResidual = mohrCoulombStrength.TensileStrengthResidualValue;
                        tensileStrength = mohrCoulombStrength.TensileStrengthValue;
                        frictionAngle = mohrCoulombStrength.FrictionAngleValue;
                        frictionAngleResidual = mohrCoulombStrength.FrictionAngleResidualValue;
                        cohesion = mohrCoulombStrength.CohesionValue;
                        cohesionResidual = mohrCoulombStrength.CohesionResidualValue;
                        dilationAngle = mohrCoulombStrength.DilationAngle;
                        break;
                    // Only the plastic flag is taken here, because the Hoek-Brown parameters go to
                    // dedicated columns read straight from `hoekBrownStrength`.
                    case MaterialStrengthType.HOEK_BROWN:
                        isPlastic = hoekBrownStrength.IsPlastic;
                        break;
                    // The shared peak tensile slot stays 0 for Drucker-Prager. Its tensile
                    // strength, q, k and dilation are written in their own columns from
                    // `druckerPragerStrength`.
                    case MaterialStrengthType.DRUCKER_PRAGER:
                        isPlastic = druckerPragerStrength.IsPlastic;
                        tensileStrengthResidual = druckerPragerStrength.TensileStrengthResidual;
                        break;
                    // In record order the file receives UCS, dilation, mb, mb residual, s, s
                    // residual, a, a residual.
                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                        // The jointed generalized Hoek-Brown case below fills these same slots, so
                        // both types share one set of record columns.
                        isPlastic = generalizedHoekBrownStrength.IsPlastic;
                        intactCompressiveStrength = generalizedHoekBrownStrength.IntactCompressiveStrengthValue;
                        mbParameter = generalizedHoekBrownStrength.MbParameter;
                        sParameter = generalizedHoekBrownStrength.SParameter;
                        aParameter = generalizedHoekBrownStrength.AParameter;
                        mbParameterResidual = generalizedHoekBrownStrength.MbParameterResidual;
                        sParameterResidual = generalizedHoekBrownStrength.SParameterResidual;
                        aParameterResidual = generalizedHoekBrownStrength.AParameterResidual;
                        dilationParameter = generalizedHoekBrownStrength.DilationParameter;
                        break;
                    case MaterialStrengthType.DISCRETE_FUNCTION:
                        isPlastic = discreteFunctionStrength.IsPlastic;
                        break;
                    // This case re-reads the values already seeded before the switch, so for Cam
                    // Clay only the plastic flag actually changes.
                    case MaterialStrengthType.CAM_CLAY:
                        isPlastic = camClayStrength.IsPlastic;
                        criticalStateLineGamma = camClayStrength.CriticalStateLineGamma;
                        kappa = camClayStrength.Kappa;
                        criticalStateLineSlopeM = camClayStrength.CriticalStateLineSlopeM;
                        lambda = camClayStrength.Lambda;
                        preconsolidationStress = camClayStrength.PreconsolidationStress;
                        normalConsolidationLineN = camClayStrength.NormalCompressionLineN;
                        normalCompressionLineNFlag = camClayStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N ? 1 : 0;
                        overconsolidationRatioFlag = camClayStrength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR ? 1 : 0;
                        overconsolidationRatio = camClayStrength.OverconsolidationRatio;
                        break;
                    // The flag comparisons use the `CamClayStrength` enum types because the
                    // modified model is stored as the same class.
                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                        isPlastic = modifiedCamClayStrength.IsPlastic;
                        criticalStateLineGamma = modifiedCamClayStrength.CriticalStateLineGamma;
                        kappa = modifiedCamClayStrength.Kappa;
                        criticalStateLineSlopeM = modifiedCamClayStrength.CriticalStateLineSlopeM;
                        lambda = modifiedCamClayStrength.Lambda;
                        preconsolidationStress = modifiedCamClayStrength.PreconsolidationStress;
                        normalConsolidationLineN = modifiedCamClayStrength.NormalCompressionLineN;
                        normalCompressionLineNFlag = modifiedCamClayStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N ? 1 : 0;
                        overconsolidationRatioFlag = modifiedCamClayStrength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR ? 1 : 0;
                        overconsolidationRatio = modifiedCamClayStrength.OverconsolidationRatio;
                        break;
                    // No plastic flag is set for this type, or for softening-hardening and
                    // bounding-surface, so those records write 0 in the plastic column.
                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                        tensileStrength = mohrCoulombWithCapStrength.TensileStrength;
                        frictionAngle = mohrCoulombWithCapStrength.FrictionAngle;
                        cohesion = mohrCoulombWithCapStrength.Cohesion;
                        dilationAngle = mohrCoulombWithCapStrength.DilationAngle;
                        break;
                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                        tensileStrength = softeningHardeningStrength.TensileStrength;
                        frictionAngle = softeningHardeningStrength.FrictionAngle;
                        cohesion = softeningHardeningStrength.Cohesion;
                        dilationAngle = softeningHardeningStrength.DilationAngle;
                        break;
                    // Bounding-surface plasticity leaves the dilation angle at its default of 0.
                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                        tensileStrength = boundingSurfacePlasticityStrength.TensileStrength;
                        frictionAngle = boundingSurfacePlasticityStrength.FrictionAngle;
                        cohesion = boundingSurfacePlasticityStrength.Cohesion;
                        break;
                    // The jointed Mohr-Coulomb type uses the base material's plastic flag and
                    // shares the Mohr-Coulomb slots, so this record holds only base-material
                    // values.
                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                        isPlastic = jointedMohrCoulombStrength.IsPlasticForBase;
                        tensileStrength = jointedMohrCoulombStrength.TensileStrengthValue;
                        tensileStrengthResidual = jointedMohrCoulombStrength.TensileStrengthResidualValue;
                        frictionAngle = jointedMohrCoulombStrength.FrictionAngleValue;
                        frictionAngleResidual = jointedMohrCoulombStrength.FrictionAngleResidualValue;
                        cohesion = jointedMohrCoulombStrength.CohesionValue;
                        cohesionResidual = jointedMohrCoulombStrength.CohesionResidualValue;
                        dilationAngle = jointedMohrCoulombStrength.DilationAngle;
                        break;
                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                        isPlastic = jointedGeneralizedHoekBrownStrength.IsPlasticForBase;
                        intactCompressiveStrength = jointedGeneralizedHoekBrownStrength.IntactCompressiveStrengthValue;
                        mbParameter = jointedGeneralizedHoekBrownStrength.MbParameter;
                        sParameter = jointedGeneralizedHoekBrownStrength.SParameter;
                        aParameter = jointedGeneralizedHoekBrownStrength.AParameter;
                        mbParameterResidual = jointedGeneralizedHoekBrownStrength.MbParameterResidual;
                        sParameterResidual = jointedGeneralizedHoekBrownStrength.SParameterResidual;
                        aParameterResidual = jointedGeneralizedHoekBrownStrength.AParameterResidual;
                        dilationParameter = jointedGeneralizedHoekBrownStrength.DilationParameter;
                        break;
                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                        isPlastic = snowdenAnisotropicLinearStrength.IsPlastic;
                        break;
                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                        isPlastic = anisotropicLinearStrength.IsPlastic;
                        break;
                    // The material is still written, with default strength values and whatever
                    // `RS3StrengthTypeToRS2` returns for this type.
                    case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                        this.IssuesSet.AddIssue(current.Name, "Generalized Anisotropic strength type is not supported for export at this time");
                        break;
                    case MaterialStrengthType.BARTON_BANDIS:
                        isPlastic = bartonBandisStrength.IsPlastic;
                        break;
                    // The hyperbolic dilation ratio goes into `dilationParameter`, which is
                    // written in the generalized Hoek-Brown dilation column, not the
                    // dilation-angle column.
                    case MaterialStrengthType.HYPERBOLIC:
                        isPlastic = hyperbolicStrength.IsPlastic;
                        frictionAngle = hyperbolicStrength.FrictionAngle;
                        frictionAngleResidual = hyperbolicStrength.FrictionAngleResidual;
                        cohesion = hyperbolicStrength.Cohesion;
                        cohesionResidual = hyperbolicStrength.CohesionResidual;
                        dilationParameter = hyperbolicStrength.DilationRatio;
                        break;
                    case MaterialStrengthType.POWER_CURVE:
                        isPlastic = powerCurveStrength.IsPlastic;
                        break;
                    // SHANSEP supplies only tensile peak and residual values; its other parameters
                    // are not part of this record.
                    case MaterialStrengthType.SHANSEP:
                        isPlastic = shansepStrength.IsPlastic;
                        tensileStrength = shansepStrength.TensileStrength;
                        tensileStrengthResidual = shansepStrength.TensileStrengthRes;
                        break;
                    // Vertical stress ratio likewise supplies only tensile peak and residual
                    // values.
                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                        isPlastic = verticalStressRatioStrength.IsPlastic;
                        tensileStrength = verticalStressRatioStrength.PeakTensileStrength;
                        tensileStrengthResidual = verticalStressRatioStrength.PeakTensileStrengthResidual;
                        break;
                }
                // The orthotropic elastic constants are the defaults. The e1 to v23 columns
                // therefore carry orthotropic data for every stiffness type except the two
                // anisotropic cases, which overwrite them.
                double e1 = orthotropicStiffness.LoadingData.E1;
                double e2 = orthotropicStiffness.LoadingData.E2;
                double e3 = orthotropicStiffness.LoadingData.E3;
                double v12 = orthotropicStiffness.LoadingData.V12;
                double v13 = orthotropicStiffness.LoadingData.V13;
                double v23 = orthotropicStiffness.LoadingData.V23;
                // The shear modulus and Poisson's ratio stay 0 unless the active stiffness case
                // sets them.
                double g = 0.0;
                double poissonRatio = 0.0;
                bool usesYoungsModulusResidual = false;
                double youngsModulusResidual = 0.0;
                // The angle stays 0 for the isotropic types, which have no orientation to project.
                double angleCCW = 0.0;
                switch (current.StiffnessType)
                {
                    // Young's modulus is not read here; it is written later from
                    // `isotropicStiffness` for every stiffness type.
                    case MaterialStiffnessType.ISOTROPIC:
                        poissonRatio = isotropicStiffness.LoadingData.PoissonsRatio;
                        usesYoungsModulusResidual = isotropicStiffness.LoadingData.UsesYoungsModulusResidual;
                        youngsModulusResidual = isotropicStiffness.LoadingData.YoungsModulusResidual;
                        break;
                    // The Cam Clay stiffness supplies both Poisson's ratio and shear modulus; no
                    // Young's residual is taken.
                    case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                        poissonRatio = isotropicStiffnessForCamClay.PoissonsRatio;
                        g = isotropicStiffnessForCamClay.ShearModulus;
                        break;
                    // E1E3 fills both e1 and e3, and V13 fills both v13 and v23, so the
                    // transversely isotropic model is written in the orthotropic slot layout with
                    // its symmetric pairs repeated.
                    case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                        g = transverselyIsotropicStiffness.LoadingData.ShearModulus;
                        e1 = transverselyIsotropicStiffness.LoadingData.E1E3;
                        e3 = transverselyIsotropicStiffness.LoadingData.E1E3;
                        e2 = transverselyIsotropicStiffness.LoadingData.E2;
                        v12 = transverselyIsotropicStiffness.LoadingData.V12;
                        v13 = transverselyIsotropicStiffness.LoadingData.V13;
                        v23 = transverselyIsotropicStiffness.LoadingData.V13;
                        // The E2 direction is turned into an angle within the section plane. When
                        // the call returns false an issue is logged, and `angleCCW` keeps whatever
                        // the call placed in its out parameter.
                        if (!this.PlaneNormalToAngleCCWFromHorizon(transverselyIsotropicStiffness.LoadingData.E2Direction, _sectionData, out angleCCW))
                        {
                            this.IssuesSet.AddIssue(current.Name, "Transversely Isotropic stiffness plane of isotropy is parallel (or very close to parallel) to section cut plane, plane definition will be given a default value");
                        }
                        break;
                    case MaterialStiffnessType.ORTHOTROPIC:
                        // G12 is the single shear modulus written. The other constants repeat the
                        // seeded defaults, so the case adds only g and the angle.
                        g = orthotropicStiffness.LoadingData.G12;
                        e1 = orthotropicStiffness.LoadingData.E1;
                        e2 = orthotropicStiffness.LoadingData.E2;
                        e3 = orthotropicStiffness.LoadingData.E3;
                        v12 = orthotropicStiffness.LoadingData.V12;
                        v13 = orthotropicStiffness.LoadingData.V13;
                        v23 = orthotropicStiffness.LoadingData.V23;
                        if (!this.PlaneNormalToAngleCCWFromHorizon(orthotropicStiffness.LoadingData.E2Direction, _sectionData, out angleCCW))
                        {
                            this.IssuesSet.AddIssue(current.Name, "Orthographic stiffness plane of isotropy is parallel (or very close to parallel) to section cut plane, plane definition will be given a default value");
                        }
                        break;
                    // Same fields as the isotropic case, read from the non-linear model's loading
                    // data.
                    case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                        poissonRatio = nonLinearStiffness.LoadingData.PoissonsRatio;
                        usesYoungsModulusResidual = nonLinearStiffness.LoadingData.UsesYoungsModulusResidual;
                        youngsModulusResidual = nonLinearStiffness.LoadingData.YoungsModulusResidual;
                        break;
                }



                // 0 is written when no function applies.
                int propertyFuncID = 0;
                // The lookup runs whenever the discrete-function model has a selection, even if
                // the material's active strength type is something else. Such a material still
                // writes the looked-up index.
                if (discreteFunctionStrength != null && discreteFunctionStrength.SelectedFunctionID != "")
                {
                    propertyFuncID = _project.PropertyFunctions.get_index_of_function(discreteFunctionStrength.SelectedFunctionID, false);
                }
                else if (current.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                {
                    // A discrete-function material with no selection is flagged, and its function
                    // index stays 0.
                    this.IssuesSet.AddIssue(current.Name, "Material does not have a discrete function selected");
                }


                //moisture unit weight not outputted

                _fw.WriteLine(current.Name);
                // Each value is joined by single spaces through its `ToString`, so doubles follow
                // the current culture's number format. Booleans become 1 or 0 and enums are cast
                // to int. `ApplyStageFactors` fills two consecutive columns. The water-surface
                // flag is followed by the user-defined phreatic value, or 0 for other phreatic
                // types. The record ends with a fixed 0.
                _fw.WriteLine(string.Concat(new object[] {
                    (int)current.InitialConditions.InitialElementLoading, " ",
                    current.InitialConditions.UnitWeight, " ",
                    (int)current.StiffnessType, " ",
                    isotropicStiffness.LoadingData.YoungsModulus, " ",
                    g, " ",
                    poissonRatio, " ",
                    angleCCW, " ",
                    e1, " ",
                    e2, " ",
                    e3, " ",
                    v12, " ",
                    v13, " ",
                    v23, " ",
                    isPlastic ? 1 : 0, " ",
                    (int)this.RS3StrengthTypeToRS2(current.StrengthType), " ",
                    tensileStrength, " ",
                    dilationAngle, " ",
                    frictionAngle, " ",
                    frictionAngleResidual, " ",
                    cohesion, " ",
                    cohesionResidual, " ",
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
                    intactCompressiveStrength, " ",
                    dilationParameter, " ",
                    mbParameter, " ",
                    mbParameterResidual, " ",
                    sParameter, " ",
                    sParameterResidual, " ",
                    aParameter, " ",
                    aParameterResidual, " ",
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
                    constantPoissonRatioFlag, " ",
                    normalConsolidationLineN, " ",
                    apparentPreconsolidationStress, " ",
                    current.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE ? 1 : 0, " ",
                    current.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE ? current.Hydraulic.Phreatic.UserDefinedValue : 0, " ",
                    normalCompressionLineNFlag, " ",
                    overconsolidationRatioFlag, " ",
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
                    tensileStrengthResidual," ",
                    current.UseSSR ? 1 : 0," ",
                    current.ResetElementStressOnMaterialChange ? 1 : 0," ",
                    0
                }));
                // Only the plain unit weight appears in the record, so this option is reported
                // after the record is written.
                if (current.InitialConditions.UseMoistureUnitWeight)
                {
                    this.IssuesSet.AddIssue(current.Name, "Saturated, moist and dry unit weights are not exported.");
                }
            }
            // The leading newline leaves a blank line between the last material record and this
            // header.
            _fw.WriteLine("\nmaterial piezos:");
            // One line per material, in the same library order as the property records, so line k
            // here matches record k above.
            foreach (MaterialData material in _project.MaterialsLibrary)
            {
                // The phreatic condition does not vary with the stage, so every entry on a line is
                // identical and the stage count sets the number of columns. For example, with 3
                // stages and a water surface numbered 1, the line reads " 1 1 1".
                foreach (LORRAVIA.Stage stage in _project.Stages)
                {
                    PhreaticCondition phreatic = material.Hydraulic.Phreatic;
                    if (phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                    {
                        string name = phreatic.Name;
                        // A new name gets Count + 1, so the first name seen is 1, the second 2,
                        // and so on, leaving 0 to mean no water surface. A repeated name reuses
                        // its index.
                        if (!_piezoIndexDict.Contains(name))
                            _piezoIndexDict.Add(name, _piezoIndexDict.Count + 1);
                        _fw.Write(" " + _piezoIndexDict[name]);
                    }
                    else
                        _fw.Write(" 0");
                }
                // Each material's piezo row ends with its own newline.
                _fw.Write("\n");
            }

            // Each flag becomes true if at least one material uses the feature, and decides
            // whether the matching section is written.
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
            // The optional sections follow in this fixed order: custom field stress, stage
            // factors, groundwater stage factors, datums. The per-material flags in each record
            // above come from the same properties tested here.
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
            // The jointed and trailing sections are written for every export, whether or not any
            // material needs them.
            this.WriteMaterialPropsJointed();
            this.WriteMaterialPropsNew();
            return true;


        }



    
    /// <summary>
    /// Null maps to 0, `Depth` to 0 and `Radial` to 1. For example, a radial setting yields 1,
    /// while an unset value yields 0, the same as depth.
    /// </summary>
    private int RS2DepthRadial(DepthRadial? depthRadial)
        {
            if (depthRadial.HasValue)
            {
                // `GetValueOrDefault` equals `Value` here because `HasValue` was checked first.
                switch (depthRadial.GetValueOrDefault())
                {
                    case DepthRadial.Depth:
                        return 0;
                    case DepthRadial.Radial:
                        return 1;
                }
            }
            // Null and any enum value without a case fall through to 0, the depth code.
            return 0;
        }

    }
}
