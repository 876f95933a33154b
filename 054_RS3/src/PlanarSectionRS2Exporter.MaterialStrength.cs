/*
 * Writes a material's strength, unloading-stiffness and hydraulic parameters through the class's
 * shared writer _fw, which takes named Items grouped between matching StartSection and EndSection
 * calls. Each method fetches the models it needs from mat_prop's Strengths or Stiffnesses by type
 * key, casts them with `as`, and writes a fixed set of keys. Where the selected StrengthType or
 * StiffnessType differs from the model being written, a branch picks which model supplies a value.
 * Several methods write every key whatever model is selected, filling unused ones with zeros or
 * empty arrays. WriteSnowdenAnisoLin also reads the shared _sectionData and _anisoSurfaces and
 * reports problems to IssuesSet.
 */
using System;
using System.Globalization;
using System.Linq;

using System.Windows;
using LORRAVIA;

using Dallatix;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {

		#region WRITING MATERIAL STRENGTH TO FILE

		/// <summary>
		/// Writes one named section for a bedding or rock-mass function: four scalars, then seven
		/// array keys. For SHEAR_NORMAL the normal, shear and residual-shear arrays come from the
		/// shear-normal points, and the four cohesion and friction keys get an empty array;
		/// COHESION_FRICTION does the reverse. For example, three shear-normal points give
		/// three-element normalStress, shearStress and residualShearStress arrays and zero-length
		/// arrays for the rest. Any other function type writes only the four scalars.
		/// </summary>
		private void WriteStrengthFunction(string sectionName, BeddingStrengthFunction beddingStrengthFunction)
		{
			// Zero-length array shared by every key the selected function type does not fill, so
			// either branch writes all seven array keys.
			double[] dummyArray = new double[0];

			_fw.StartSection(sectionName);
			// The enum is written as its underlying integer value.
			_fw.Item("iFunctionType", (int)beddingStrengthFunction.BeddingFunctionType);
			_fw.Item("dDilationRatio", beddingStrengthFunction.DilationRatio);
			_fw.Item("dPeakTensileStrength", beddingStrengthFunction.PeakTensileStrength);
			_fw.Item("dResidualTensileStrength", beddingStrengthFunction.ResidualTensileStrength);

			if (beddingStrengthFunction.BeddingFunctionType == BeddingStrengthFunction.eBeddindStregnthFunctionType.SHEAR_NORMAL)
			{
				// Each Select walks DataPointsShearNormal in the same order, so index i of the
				// normal, shear and residual arrays describes the same data point.
				_fw.Item("normalStress", beddingStrengthFunction.DataPointsShearNormal.Select(sn => sn.Normal).ToArray());
				_fw.Item("shearStress", beddingStrengthFunction.DataPointsShearNormal.Select(sn => sn.Shear).ToArray());
				_fw.Item("residualShearStress", beddingStrengthFunction.DataPointsShearNormal.Select(sn => sn.ResidualShear).ToArray());
				_fw.Item("cohesion", dummyArray);
				_fw.Item("residualCohesion", dummyArray);
				_fw.Item("frictionAngle", dummyArray);
				_fw.Item("residualFrictionAngle", dummyArray);
			}
			else if (beddingStrengthFunction.BeddingFunctionType == BeddingStrengthFunction.eBeddindStregnthFunctionType.COHESION_FRICTION)
			{
				_fw.Item("shearStress", dummyArray);
				_fw.Item("residualShearStress", dummyArray);
				// Every array in this branch has as many entries as DataPointsCohesionFriction, in
				// the same point order.
				_fw.Item("normalStress", beddingStrengthFunction.DataPointsCohesionFriction.Select(cf => cf.Normal).ToArray());
				_fw.Item("cohesion", beddingStrengthFunction.DataPointsCohesionFriction.Select(cf => cf.Cohesion).ToArray());
				_fw.Item("residualCohesion", beddingStrengthFunction.DataPointsCohesionFriction.Select(cf => cf.ResidualCohesion).ToArray());
				_fw.Item("frictionAngle", beddingStrengthFunction.DataPointsCohesionFriction.Select(cf => cf.FrictionAngle).ToArray());
				_fw.Item("residualFrictionAngle", beddingStrengthFunction.DataPointsCohesionFriction.Select(cf => cf.ResidualFrictionAngle).ToArray());

			}
			// Closes the section opened at the top, whichever branch ran.
			_fw.EndSection();
		}
		/// <summary>
		/// Always emits two sections, "Bedding Strength Function" then "Rock Mass Strength
		/// Function". The Snowden model supplies its own two functions. Any other strength type
		/// fills both sections from the vertical-stress-ratio model with identical content:
		/// function type and dilation are 0, and tensile and shear values are gated by their flags.
		/// </summary>
		private void WriteBeddingAndRockMassStrengthFunctions(MaterialData mat_prop)
		{
			if (mat_prop.StrengthType == MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR)
			{
				SnowdenAnisotropicLinearStrength strength = mat_prop.Strengths[MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR] as SnowdenAnisotropicLinearStrength;
				WriteStrengthFunction("Bedding Strength Function", strength.BeddingStrengthFunc);
				WriteStrengthFunction("Rock Mass Strength Function", strength.RockMassFunc);
			}
			else
			{
				// Every strength type except Snowden reaches this branch and reads the
				// VERTICAL_STRESS_RATIO entry, whatever StrengthType is selected.
				VerticalStressRatioStrength strength = mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength;

				_fw.StartSection("Bedding Strength Function");
				// Here the array keys get a single scalar 0 or a value instead of an array. For
				// example, with UseTensileStrength off and a peak tensile strength of 2.5,
				// dPeakTensileStrength is written as 0.
				_fw.Item("iFunctionType", 0);
				_fw.Item("dDilationRatio", 0);
				_fw.Item("dPeakTensileStrength", strength.UseTensileStrength ? strength.PeakTensileStrength : 0);
				_fw.Item("dResidualTensileStrength", strength.UseTensileStrength ? strength.PeakTensileStrengthResidual : 0);
				_fw.Item("normalStress", 0);
				// With UseMaxShearStrength on and MaxShearStrength 150, shearStress is 150; with
				// the flag off it is 0.
				_fw.Item("shearStress", strength.UseMaxShearStrength ? strength.MaxShearStrength : 0);
				_fw.Item("residualShearStress", strength.UseMaxShearStrength ? strength.MaxShearStrengthResidual : 0);
				_fw.Item("cohesion", 0);
				_fw.Item("residualCohesion", 0);
				_fw.Item("frictionAngle", 0);
				_fw.Item("residualFrictionAngle", 0);
				_fw.EndSection();

				// Writes the same values as the bedding section just closed.
				_fw.StartSection("Rock Mass Strength Function");
				_fw.Item("iFunctionType", 0);
				_fw.Item("dDilationRatio", 0);
				_fw.Item("dPeakTensileStrength", strength.UseTensileStrength ? strength.PeakTensileStrength : 0);
				_fw.Item("dResidualTensileStrength", strength.UseTensileStrength ? strength.PeakTensileStrengthResidual : 0);
				_fw.Item("normalStress", 0);
				_fw.Item("shearStress", strength.UseMaxShearStrength ? strength.MaxShearStrength : 0);
				_fw.Item("residualShearStress", strength.UseMaxShearStrength ? strength.MaxShearStrengthResidual : 0);
				_fw.Item("cohesion", 0);
				_fw.Item("residualCohesion", 0);
				_fw.Item("frictionAngle", 0);
				_fw.Item("residualFrictionAngle", 0);
				_fw.EndSection();
			}
		}
		/// <summary>
		/// Writes the tension cutoff of the plain or jointed generalized Hoek-Brown model,
		/// whichever is selected; any other strength type writes nothing. Both models are looked up
		/// before the branch. In each branch TensionCutoffValue goes to both the mi_val and
		/// user_defined keys.
		/// </summary>
		private void WriteGeneralizedHoekBrown(MaterialData mat_prop)
		{
			GeneralizedHoekBrownStrength generalizedHoekBrownStrength = mat_prop.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] as GeneralizedHoekBrownStrength;
			JointedGeneralizedHoekBrownStrength jointedGeneralizedHoekBrownStrength = mat_prop.Strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN] as JointedGeneralizedHoekBrownStrength;

			if (mat_prop.StrengthType == MaterialStrengthType.GENERALIZED_HOEK_BROWN)
			{
				_fw.Item("m_tensile_cutoff_type", (int)generalizedHoekBrownStrength.TensionCutoff);
				_fw.Item("m_tensile_cutoff_mi_val", generalizedHoekBrownStrength.TensionCutoffValue);
				_fw.Item("m_tensile_cutoff_user_defined", generalizedHoekBrownStrength.TensionCutoffValue);
			}
			else if (mat_prop.StrengthType == MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN)
			{
				_fw.Item("m_tensile_cutoff_type", (int)jointedGeneralizedHoekBrownStrength.TensionCutoff);
				_fw.Item("m_tensile_cutoff_mi_val", jointedGeneralizedHoekBrownStrength.TensionCutoffValue);
				_fw.Item("m_tensile_cutoff_user_defined", jointedGeneralizedHoekBrownStrength.TensionCutoffValue);
			}
		}
		/// <summary>
		/// Writes the Manzari-Dafalias parameters as plain items, grouped by key prefix m_cs, m_ys,
		/// m_pm, m_d and m_fdt. m_pm_nb is written next to the m_d keys.
		/// </summary>
		private void WriteManzariDafalias(MaterialData mat_prop)
		{
			ManzariAndDafaliasStrength strength = mat_prop.Strengths[MaterialStrengthType.MANZARI_AND_DAFALIAS] as ManzariAndDafaliasStrength;

			_fw.Item("m_cs_m", strength.CriticalStateM);
			_fw.Item("m_cs_c", strength.c);
			_fw.Item("m_cs_lambda_c", strength.LambdaC);
			_fw.Item("m_cs_e0", strength.E0);
			_fw.Item("m_cs_xi", strength.Xi);

			_fw.Item("m_ys_m", strength.YieldSurfaceM);
			_fw.Item("m_pm_h0", strength.H0);
			_fw.Item("m_pm_ch", strength.Ch);

			_fw.Item("m_pm_nb", strength.Nb);
			_fw.Item("m_d_a0", strength.A0);
			_fw.Item("m_d_nd", strength.Nd);

			_fw.Item("m_fdt_zmax", strength.Zmax);
			_fw.Item("m_fdt_cz", strength.Cz);
		}
		/// <summary>
		/// Writes three bounding-surface-plasticity parameters, with no section around them.
		/// </summary>
		private void WriteBoundingSurfacePlasticity(MaterialData mat_prop)
		{
			BoundingSurfacePlasticityStrength strength = mat_prop.Strengths[MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY] as BoundingSurfacePlasticityStrength;

			_fw.Item("m_critical_friction_angle", strength.CriticalFrictionAngle);
			_fw.Item("m_unloading_to_loading_modulus_ratio", strength.UnloadLoadPlasticModRatio);
			_fw.Item("m_power_term", strength.PowerTerm);
		}
		/// <summary>
		/// Writes the loading-branch constants of all three nonlinear formulas, whichever one
		/// FormulaSource selects. Only m_nli_atmos depends on the choice: FORMULA_1 writes f1.Pref,
		/// FORMULA_2 writes f2.Pref, and any other source writes no m_nli_atmos key.
		/// </summary>
		private void WriteNonLinearIsotropic(MaterialData mat_prop)
		{
			NonLinearStiffness nonLinearIsoptropic = mat_prop.Stiffnesses[MaterialStiffnessType.NON_LINEAR_ISOTROPIC] as NonLinearStiffness;

			// Formulas are read by position, with slot 0 expected to be formula 1, slot 1 formula
			// 2 and slot 2 formula 3; `as` gives null if a slot holds another type.
			StiffnessFormula1 f1 = nonLinearIsoptropic.LoadingData.Formulas[0] as StiffnessFormula1;
			StiffnessFormula2 f2 = nonLinearIsoptropic.LoadingData.Formulas[1] as StiffnessFormula2;
			StiffnessFormula3 f3 = nonLinearIsoptropic.LoadingData.Formulas[2] as StiffnessFormula3;

			_fw.Item("m_nli_type", (int)nonLinearIsoptropic.FormulaSource);
			_fw.Item("m_nli_initial_e_formula1", f1.InitialE);
			_fw.Item("m_nli_alpha", f1.Alpha);

			_fw.Item("m_nli_initial_e_formula2", f2.InitialE);
			_fw.Item("m_nli_form2_b", f2.B);
			_fw.Item("m_nli_form2_a", f2.A);
			_fw.Item("m_nli_form2_m", f2.M);

			_fw.Item("m_nli_gmax", f3.GMax);
			_fw.Item("m_nli_tauy", f3.TaoY);
			_fw.Item("m_nli_form3_r", f3.R);
			_fw.Item("m_nli_form3_a", f3.A);

			if (nonLinearIsoptropic.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_1)
			{
				_fw.Item("m_nli_atmos", f1.Pref);
			}
			else if (nonLinearIsoptropic.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_2)
			{
				_fw.Item("m_nli_atmos", f2.Pref);
			}
		}
		/// <summary>
		/// Writes the softening-hardening cap and cone settings, then three tabulated curves. The
		/// boolean flags become integers by inversion. InitialMeanStress goes to both the
		/// exponential and the tabulated pre-consolidation keys. Which model supplies the cone
		/// hardening property depends on the selected strength type.
		/// </summary>
		private void WriteSofteningHardeningModel(MaterialData mat_prop)
		{
			SofteningHardeningStrength strength = mat_prop.Strengths[MaterialStrengthType.SOFTENING_HARDENING_MODEL] as SofteningHardeningStrength;

			_fw.Item("m_soft_hard_cap_type", (int)strength.Cap);
			// For example, CapIsExponential true writes 0 and false writes 1; the two cone flags
			// below follow the same inversion.
			_fw.Item("m_soft_hard_hardening", !strength.CapIsExponential ? 1 : 0);
			_fw.Item("m_soft_hard_exp_init_pre_consol", strength.InitialMeanStress);
			_fw.Item("m_soft_hard_exp_lambda_kappa", strength.LambdaKappa);
			_fw.Item("m_soft_hard_tab_init_pre_consol", strength.InitialMeanStress);
			_fw.Item("m_soft_hard_cone_hardening", !strength.ConeIsHardening ? 1 : 0);
			_fw.Item("m_soft_hard_cone_dilation", !strength.ConeIsCompactDilation ? 1 : 0);

			// With BOUNDING_SURFACE_PLASTICITY selected, the hardening property comes from that
			// model. Any strength type other than these two omits the key.
			if (mat_prop.StrengthType == MaterialStrengthType.SOFTENING_HARDENING_MODEL)
			{
				_fw.Item("m_soft_hard_cone_hardening_prop", strength.HardeningProperty);
			}
			else if (mat_prop.StrengthType == MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY)
			{
				var bspStrength = mat_prop.Strengths[MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY] as BoundingSurfacePlasticityStrength;
				_fw.Item("m_soft_hard_cone_hardening_prop", bspStrength.HardeningProperty);
			}


			// Each curve is nested two sections deep and holds "num points" then entries keyed
			// "0", "1", … with text "strain, value". For example, points (0, 100) and (0.01, 150)
			// give num points 2, "0" = "0, 100" and "1" = "0.01, 150". The two EndSection calls
			// close the inner section, then the outer one.
			_fw.StartSection("m_sh_cap_aP0Function");
			_fw.StartSection("dpoint array");
			_fw.Item("num points", strength.MeanStressPoints.Count);
			for (int i = 0; i < strength.MeanStressPoints.Count; i++)
			{
				MeanStressPoint ms = strength.MeanStressPoints[i];
				// ToString uses the invariant culture, so the entry holds a single comma on any
				// machine.
				_fw.Item(i.ToString(), ms.PlasticStrain.ToString(CultureInfo.InvariantCulture) + ", " + ms.MeanStress.ToString(CultureInfo.InvariantCulture));
			}
			_fw.EndSection();
			_fw.EndSection();

			// Same layout for friction angle against plastic strain.
			_fw.StartSection("m_sh_cone_aPhiFunction");
			_fw.StartSection("dpoint array");
			_fw.Item("num points", strength.FrictionAnglePoints.Count);
			for (int i = 0; i < strength.FrictionAnglePoints.Count; i++)
			{
				FrictionAnglePoint p = strength.FrictionAnglePoints[i];
				// Formats with the invariant culture, like the mean-stress entries above.
				_fw.Item(i.ToString(), p.PlasticStrain.ToString(CultureInfo.InvariantCulture) + ", " + p.FrictionAngle.ToString(CultureInfo.InvariantCulture));
			}
			_fw.EndSection();
			_fw.EndSection();

			// Same layout for cohesion against plastic strain.
			_fw.StartSection("m_sh_cone_aCFunction");
			_fw.StartSection("dpoint array");
			_fw.Item("num points", strength.CohesionPoints.Count);
			for (int i = 0; i < strength.CohesionPoints.Count; i++)
			{
				CohesionPoint p = strength.CohesionPoints[i];
				_fw.Item(i.ToString(), p.PlasticStrain.ToString(CultureInfo.InvariantCulture) + ", " + p.Cohesion.ToString(CultureInfo.InvariantCulture));
			}
			_fw.EndSection();
			_fw.EndSection();
		}
		/// <summary>
		/// Writes the Mohr-Coulomb cap settings with the same inverted hardening flag. Two empty
		/// curves for friction and cohesion follow, then the mean-stress curve built from
		/// MeanStressPoints.
		/// </summary>
		private void WriteMohrCoulombCap(MaterialData mat_prop)
		{
			MohrCoulombWithCapStrength strength = mat_prop.Strengths[MaterialStrengthType.MOHR_COULOMB_WITH_CAP] as MohrCoulombWithCapStrength;
			_fw.Item("m_mohr_coulomb_cap_type", (int)strength.Cap);
			_fw.Item("m_mohr_coulomb_cap_hardening", !strength.CapIsExponential ? 1 : 0);
			_fw.Item("m_mohr_coulomb_cap_exp_init_pre_consol", strength.InitialMeanStress);
			_fw.Item("m_mohr_coulomb_cap_exp_lambda_kappa", strength.LambdaKappa);
			_fw.Item("m_mohr_coulomb_cap_tab_init_pre_consol", strength.InitialMeanStress);

			// The friction and cohesion curves are always written with zero points. Their sections
			// are still opened and closed, so the section layout is the same every time.
			_fw.StartSection("m_aPhiFunction");
			_fw.StartSection("dpoint array");
			_fw.Item("num points", 0);
			_fw.EndSection();
			_fw.EndSection();

			_fw.StartSection("m_aCFunction");
			_fw.StartSection("dpoint array");
			_fw.Item("num points", 0);
			_fw.EndSection();
			_fw.EndSection();

			_fw.StartSection("m_aP0Function");
			_fw.StartSection("dpoint array");
			_fw.Item("num points", strength.MeanStressPoints.Count);
			for (int i = 0; i < strength.MeanStressPoints.Count; i++)
			{
				MeanStressPoint ms = strength.MeanStressPoints[i];
				// Each entry is plastic strain and mean stress joined by ", ", both formatted with
				// the invariant culture.
				_fw.Item(i.ToString(), ms.PlasticStrain.ToString(CultureInfo.InvariantCulture) + ", " + ms.MeanStress.ToString(CultureInfo.InvariantCulture));
			}
			_fw.EndSection();
			_fw.EndSection();
		}
		/// <summary>
		/// Writes the unloading stiffness. Four stiffness models are fetched up front, and the
		/// switch fills only the locals used by the selected StiffnessType. Every key is then
		/// written, so keys the type does not use carry 0 or false. For example, an ISOTROPIC
		/// material with unloading E 20000 and Poisson 0.25 writes those two values, and the
		/// orthotropic and nonlinear keys are 0.
		/// </summary>
		private void WriteUnloadingCondition(MaterialData mat_prop)
		{
			IsotropicStiffness isotropic = mat_prop.Stiffnesses[MaterialStiffnessType.ISOTROPIC] as IsotropicStiffness;
			TransverselyIsotropicStiffness transverslyIso = mat_prop.Stiffnesses[MaterialStiffnessType.TRANSVERSELY_ISOTROPIC] as TransverselyIsotropicStiffness;
			OrthotropicStiffness orthotropic = mat_prop.Stiffnesses[MaterialStiffnessType.ORTHOTROPIC] as OrthotropicStiffness;
			NonLinearStiffness nonLinearIsotropic = mat_prop.Stiffnesses[MaterialStiffnessType.NON_LINEAR_ISOTROPIC] as NonLinearStiffness;

			// These formulas come from UnloadingData, while WriteNonLinearIsotropic reads the same
			// slots from LoadingData.
			StiffnessFormula1 f1 = nonLinearIsotropic.UnloadingData.Formulas[0] as StiffnessFormula1;
			StiffnessFormula2 f2 = nonLinearIsotropic.UnloadingData.Formulas[1] as StiffnessFormula2;
			StiffnessFormula3 f3 = nonLinearIsotropic.UnloadingData.Formulas[2] as StiffnessFormula3;


			// These defaults are what gets written for every key the selected stiffness type
			// leaves unset.
			double poisson = 0;
			double youngs = 0;
			bool useResYms = false;
			double resYms = 0;
			double shearMod = 0;
			double angle = 0;
			double e1 = 0;
			double e2 = 0;
			double v12 = 0;
			double v1z = 0;
			double ez = 0;
			double v2z = 0;
			double nli_IniE = 0;
			double nli_alpha = 0;
			double nli_pref = 0;
			double nli_f2a = 0;
			double nli_B = 0;
			double nli_M = 0;
			double nli_gmax = 0;
			double nli_tauy = 0;
			double nli_f3a = 0;
			double nli_R = 0;

			bool useUnloading = false;
			int unloadingCond = 0;


			// A stiffness type outside these four cases leaves every local at its default, so all
			// keys are written as zero, with bUseUnloadingCondition false and condition 0.
			switch (mat_prop.StiffnessType)
			{
				case MaterialStiffnessType.ISOTROPIC:
					useUnloading = isotropic.UseUnloading;
					unloadingCond = (int)isotropic.UnloadingStiffness;
					poisson = isotropic.UnloadingData.PoissonsRatio;
					youngs = isotropic.UnloadingData.YoungsModulus;
					useResYms = isotropic.UnloadingData.UsesYoungsModulusResidual;
					resYms = isotropic.UnloadingData.YoungsModulusResidual;
					break;
				// For transversely isotropic, E1E3 goes to both e1 and ez. v2z is not assigned and
				// stays 0, and angle is 0.
				case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
					useUnloading = transverslyIso.UseUnloading;
					unloadingCond = (int)transverslyIso.UnloadingStiffness;
					shearMod = transverslyIso.UnloadingData.ShearModulus;
					angle = 0;
					e1 = transverslyIso.UnloadingData.E1E3;
					e2 = transverslyIso.UnloadingData.E2;
					ez = transverslyIso.UnloadingData.E1E3;
					v12 = transverslyIso.UnloadingData.V12;
					v1z = transverslyIso.UnloadingData.V13;

					break;
				case MaterialStiffnessType.ORTHOTROPIC:
					useUnloading = orthotropic.UseUnloading;
					unloadingCond = (int)orthotropic.UnloadingStiffness;
					shearMod = orthotropic.UnloadingData.G12;
					angle = 0;
					e1 = orthotropic.UnloadingData.E1;
					e2 = orthotropic.UnloadingData.E2;
					ez = orthotropic.UnloadingData.E3;
					v12 = orthotropic.UnloadingData.V12;
					v1z = orthotropic.UnloadingData.V13;
					v2z = orthotropic.UnloadingData.V23;
					break;
				case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
					useUnloading = nonLinearIsotropic.UseUnloading;
					unloadingCond = (int)nonLinearIsotropic.UnloadingStiffness;
					poisson = nonLinearIsotropic.UnloadingData.PoissonsRatio;
					useResYms = nonLinearIsotropic.UnloadingData.UsesYoungsModulusResidual;
					resYms = nonLinearIsotropic.UnloadingData.YoungsModulusResidual;
					// Only FORMULA_1 and FORMULA_2 set the initial E and the reference pressure.
					// Any other source leaves both at 0, while the remaining formula constants
					// below are still copied.
					switch (nonLinearIsotropic.FormulaSource)
					{
						case NonLinearStiffness.FormulaType.FORMULA_1:
							nli_IniE = f1.InitialE;
							nli_pref = f1.Pref;
							break;
						case NonLinearStiffness.FormulaType.FORMULA_2:
							nli_IniE = f2.InitialE;
							nli_pref = f2.Pref;
							break;
						default:
							break;
					}
					nli_alpha = f1.Alpha;
					nli_f2a = f2.A;
					nli_B = f2.B;
					nli_M = f2.M;
					nli_gmax = f3.GMax;
					nli_tauy = f3.TaoY;
					nli_f3a = f3.A;
					nli_R = f3.R;
					break;
			}


			// The values are written in a fixed key order; the use flag and condition code come
			// last.
			_fw.Item("dUnloadingPoissonsRatio", poisson);
			_fw.Item("dUnloadingYoungsModulus", youngs);
			_fw.Item("bUnloadingUseResidualYoungsModulus", useResYms);
			_fw.Item("dUnloadingResidualYoungsModulus", resYms);
			_fw.Item("dUnloadingShearModulus", shearMod);
			_fw.Item("dUnloadingAngle", angle);
			_fw.Item("dUnloadingE1", e1);
			_fw.Item("dUnloadingE2", e2);
			_fw.Item("dUnloadingV12", v12);
			_fw.Item("dUnloadingV2", v1z);
			_fw.Item("dUnloadingEZ", ez);
			_fw.Item("dUnloadingV2Z", v2z);

			_fw.Item("dUnloadingInitialE", nli_IniE);
			_fw.Item("dUnloadingAlpha", nli_alpha);
			_fw.Item("dUnloadingPref", nli_pref);
			_fw.Item("dUnloadingF2A", nli_f2a);
			_fw.Item("dUnloadingB", nli_B);
			_fw.Item("dUnloadingM", nli_M);
			_fw.Item("dUnloadingGMax", nli_gmax);
			_fw.Item("dUnloadingTauY", nli_tauy);
			_fw.Item("dUnloadingF3A", nli_f3a);
			_fw.Item("dUnloadingR", nli_R);

			_fw.Item("bUseUnloadingCondition", useUnloading);
			_fw.Item("iUnloadingCondition", unloadingCond);
		}
		/// <summary>
		/// Maps the phreatic water type to one code written to both iInitialWaterCondition and
		/// iStaticWaterMode: DRY 0, user-defined PWP 1, user-defined Ru 2, water surface 3, and
		/// point set or interpolation surface 4. An unmatched water type, or a user-defined value
		/// of another parameter type, writes nothing.
		/// </summary>
		private void WriteMaterialHydraulic(MaterialData mat_prop)
		{
			HydraulicData hydraulic = mat_prop.Hydraulic;

			switch (hydraulic.Phreatic.Type)
			{
				case PhreaticCondition.WaterType.DRY:
					_fw.Item("iInitialWaterCondition", 0);
					_fw.Item("iStaticWaterMode", 0);
					break;
				case PhreaticCondition.WaterType.WATER_SURFACE:
					_fw.Item("iInitialWaterCondition", 3);
					_fw.Item("iStaticWaterMode", 3);
					// Only the water-surface case writes iInitialHuType.
					_fw.Item("iInitialHuType", 1);
					break;
				case PhreaticCondition.WaterType.PWP_POINT_SET:
				// Both pore-pressure sources share code 4 and write no value of their own.
				case PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE:
					_fw.Item("iInitialWaterCondition", 4);
					_fw.Item("iStaticWaterMode", 4);
					break;
				case PhreaticCondition.WaterType.USER_DEFINED_VALUE:
					if (hydraulic.Phreatic.UserDefinedType == PhreaticCondition.ParameterType.PWP)
					{
						_fw.Item("iInitialWaterCondition", 1);
						_fw.Item("iStaticWaterMode", 1);
						// The single user value is written as both the initial and the constant
						// pore pressure.
						_fw.Item("dInitialPWP", hydraulic.Phreatic.UserDefinedValue);
						_fw.Item("dConstantPWP", hydraulic.Phreatic.UserDefinedValue);
					}
					else if (hydraulic.Phreatic.UserDefinedType == PhreaticCondition.ParameterType.RU)
					{
						_fw.Item("iInitialWaterCondition", 2);
						_fw.Item("iStaticWaterMode", 2);
						_fw.Item("dInitialRu", hydraulic.Phreatic.UserDefinedValue);
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Writes Barton-Bandis parameters. The m_dilation_ratio key takes the hyperbolic model's
		/// DilationRatio when HYPERBOLIC is selected, and otherwise the Barton-Bandis
		/// DilationAngle.
		/// </summary>
		private void WriteBartonBandis(MaterialData mat_prop)
		{
			BartonBandisStrength strength = mat_prop.Strengths[MaterialStrengthType.BARTON_BANDIS] as BartonBandisStrength;

			_fw.Item("m_phi_r", strength.PhiR);
			_fw.Item("m_jrc", strength.JRC);
			_fw.Item("m_jcs", strength.JCS);

			if (mat_prop.StrengthType == MaterialStrengthType.HYPERBOLIC)
			{
				HyperbolicStrength hyperbolic = mat_prop.Strengths[MaterialStrengthType.HYPERBOLIC] as HyperbolicStrength;
				_fw.Item("m_dilation_ratio", hyperbolic.DilationRatio);
			}
			else
			{
				_fw.Item("m_dilation_ratio", strength.DilationAngle);
			}

			_fw.Item("m_residual_strength", strength.ResidualStrength);
		}
		/// <summary>
		/// Writes the power-curve peak and residual sets, each with four parameters and a waviness.
		/// </summary>
		private void WritePowerCurve(MaterialData mat_prop)
		{
			PowerCurveStrength strength = mat_prop.Strengths[MaterialStrengthType.POWER_CURVE] as PowerCurveStrength;

			_fw.Item("m_pc_a", strength.AParameter);
			_fw.Item("m_pc_b", strength.BParameter);
			_fw.Item("m_pc_c", strength.CParameter);
			_fw.Item("m_pc_d", strength.DParameter);
			_fw.Item("m_pc_waviness", strength.Waviness);
			_fw.Item("m_pc_a_res", strength.AParameterResidual);
			_fw.Item("m_pc_b_res", strength.BParameterResidual);
			_fw.Item("m_pc_c_res", strength.CParameterResidual);
			_fw.Item("m_pc_d_res", strength.DParameterResidual);
			_fw.Item("m_pc_waviness_res", strength.WavinessResidual);
		}
		/// <summary>
		/// Writes the Snowden A and B parameters, always taken from the Snowden model. Orientation,
		/// plane and surface id also come from that model, unless ANISOTROPIC_LINEAR is selected;
		/// then they come from the anisotropic-linear model. The plane is turned into an angle in
		/// the section, and the surface id into an index in _anisoSurfaces.
		/// </summary>
		private void WriteSnowdenAnisoLin(MaterialData mat_prop)
		{
			SnowdenAnisotropicLinearStrength strength = mat_prop.Strengths[MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR] as SnowdenAnisotropicLinearStrength;

			AnisotropicLinearBase.eSurfaceDefinition orientation = strength.AnisotropyDefinition;
			PlanarDirection plane = strength.PlaneDefinition;
			string surfaceID = strength.SelectedSurfID;

			if (mat_prop.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
			{
				AnisotropicLinearStrength tmpStrength = mat_prop.Strengths[MaterialStrengthType.ANISOTROPIC_LINEAR] as AnisotropicLinearStrength;
				orientation = tmpStrength.AnisotropyDefinition;
				plane = tmpStrength.PlaneDefinition;
				surfaceID = tmpStrength.SelectedSurfID;
			}

			double angle;
			// When the conversion fails, an issue is recorded under the material name and the
			// angle returned through out is still written.
			if (!PlaneNormalToAngleCCWFromHorizon(plane.getNormal(), _sectionData, out angle))
			{
				string strengthType = mat_prop.StrengthType == MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR ? "Snowden Mod. Anisotropic Linear strength" : "Anisotropic Linear strength";
				IssuesSet.AddIssue(mat_prop.Name, strengthType + " contains a anisotropic plane definition nearly parallel with section plane, using default value");
			}

			// FindIndex gives -1 when no surface's Key.UID matches, and that -1 is written as
			// iAnisotropicSurface.
			int surfaceIndex = _anisoSurfaces.FindIndex(x => x.Key.UID == surfaceID);

			_fw.Item("dA1", strength.A1Parameter);
			_fw.Item("dA2", strength.A2Parameter);
			_fw.Item("dB1", strength.B1Parameter);
			_fw.Item("dB2", strength.B2Parameter);
			// PLANE_DEFINITION writes 0; any other definition writes 1.
			_fw.Item("iAnisotropyDefinition", orientation == AnisotropicLinearStrength.eSurfaceDefinition.PLANE_DEFINITION ? 0 : 1);
			_fw.Item("dAnisotropyAngle", angle);
			_fw.Item("iAnisotropicSurface", surfaceIndex);
		}
		/// <summary>
		/// Writes anisotropic-linear cohesion, friction and dilation from that model whatever the
		/// selected strength type. Only the tensile flag changes: it comes from the SHANSEP or
		/// vertical-stress-ratio model when one of those is selected.
		/// </summary>
		private void WriteAnisoLin(MaterialData mat_prop)
		{
			AnisotropicLinearStrength strength = mat_prop.Strengths[MaterialStrengthType.ANISOTROPIC_LINEAR] as AnisotropicLinearStrength;

			bool useTension = strength.UseTensile;

			if (mat_prop.StrengthType == MaterialStrengthType.SHANSEP)
				useTension = (mat_prop.Strengths[MaterialStrengthType.SHANSEP] as ShansepStrength).UseTensileStrength;
			else if (mat_prop.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
				useTension = (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).UseTensileStrength;




			_fw.Item("bUseTensileStrength", useTension);
			_fw.Item("dCohesion1", strength.Cohesion1);
			_fw.Item("dCohesion2", strength.Cohesion2);
			_fw.Item("dPhi1", strength.FrictionAngle1);
			_fw.Item("dPhi2", strength.FrictionAngle2);
			_fw.Item("dResidualCohesion1", strength.Cohesion1Residual);
			_fw.Item("dResidualCohesion2", strength.Cohesion2Residual);
			_fw.Item("dResidualPhi1", strength.FrictionAngle1Residual);
			_fw.Item("dResidualPhi2", strength.FrictionAngle2Residual);
			_fw.Item("dDilationAngle1", strength.DilationAngle1);
			_fw.Item("dDilationAngle2", strength.DilationAngle2);
		}
		/// <summary>
		/// Writes Barcelona Basic parameters. bUseOCR is true only when the consolidation state is
		/// the OCR option, and both the OCR and the pre-consolidation pressure are written either
		/// way.
		/// </summary>
		private void WriteBarcelonaBasic(MaterialData mat_prop)
		{
			BarcelonaBasicStrength strength = mat_prop.Strengths[MaterialStrengthType.BARCELONA_BASIC] as BarcelonaBasicStrength;
			_fw.Item("dMSlope", strength.SlopeCritStateLines);
			_fw.Item("bUseLodeAngle", strength.IncludeLodesAngle);
			_fw.Item("dBBLambda", strength.Lambda);
			_fw.Item("dBBKappa", strength.Kappa);
			_fw.Item("dSpecificVolume", strength.SpecificVolAtUnitPressure);
			_fw.Item("bUseOCR", strength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR);
			_fw.Item("dBBOCR", strength.OverConsolidationratio);
			_fw.Item("dBBPc", strength.PreConsolidationPressure);
			_fw.Item("bAutoCalcAlfa", strength.AutoCalcAlfaFactor);
			_fw.Item("dAlfa", strength.AlfaFactor);
			_fw.Item("dMinBulkModulus", strength.MinBulkModulus);
			_fw.Item("dKTensionSuction", strength.KTensionSuction);
			_fw.Item("dKapaSuction", strength.KappaSuction);
			_fw.Item("dBBR", strength.RParameter);
			_fw.Item("dBBBeta", strength.BetaParameter);
			_fw.Item("dRefPressure", strength.RefMeanStress);
			_fw.Item("dAtm", strength.AtmosphericPressure);

		}
		/// <summary>
		/// Writes the CH soil stiffness items first, then the strength items, each from its own
		/// model entry.
		/// </summary>
		private void WriteChSoil(MaterialData mat_prop)
		{
			CHSoilStrength strength = mat_prop.Strengths[MaterialStrengthType.CH_SOIL] as CHSoilStrength;
			CHSoilStiffness stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.CH_SOIL_STIFFNESS] as CHSoilStiffness;

			_fw.Item("chs_g_ref", stiffness.GRef);
			_fw.Item("chs_n_g", stiffness.NG);
			_fw.Item("chs_k_ref", stiffness.KRef);
			_fw.Item("chs_m_k", stiffness.MK);
			_fw.Item("chs_ref_pressure", stiffness.ReferencePressure);

			_fw.Item("chs_fric_angle_failure", strength.FrictionAngleFailure);
			_fw.Item("chs_cohesion", strength.Cohesion);
			_fw.Item("chs_failure_ratio", strength.FailureRatio);
			_fw.Item("chs_fric_angle_consol", strength.FrictionAngleNormallyConsolidated);
			_fw.Item("chs_tensile", strength.TensileStrength);
			_fw.Item("chs_dilation_angle", strength.DilationAngle);
			// Writes 1 for any dilation option other than the enum's default value, and 0 for the
			// default.
			_fw.Item("chs_dilation_option", strength.DilationOption != default(eDilationOption) ? 1 : 0);
			_fw.Item("chs_const_v_fric_angle", strength.ConstantVolumeFrictionAngle);
		}

		#endregion
	}
}
