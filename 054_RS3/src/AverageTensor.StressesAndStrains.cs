using System;


namespace RS3
{
    /// <summary>
    /// Old Info from 1D 2D Models
    /// Class to deal with tensors
    /// The class takes a approach where it "averages" the scalar components of the tensors 
    /// then uses the average to display
    ///
    /// Important Side Note.  The stresses added are effective; only a total normal stress gets the
    /// stage pore pressure added, and no other component has a pore term.
    /// </summary>
    public class AverageTensor
    {

        /// <summary>
        /// Tolerance shared by get_shear_normal, where a normal stress within ±1e-9 is snapped to
        /// zero, and by invariants and GetPrincipalStresses, where a J2 below it sets the Lode term
        /// to zero.
        /// </summary>
        public static double CONST_EPS = 1.0E-9;


        /// <summary>
        /// Both pore pressures start at zero, so until set_pore_pressure is called a total normal
        /// stress equals the stored average.
        /// </summary>
        public AverageTensor()
        {
            m_stage_pressure = 0.0;
            m_ref_stage_pressure = 0.0;
        }

        

        #region get tensor terms  - the main purpose of this is to handle differential
        /// <summary>
        /// Gradient and flux readers pass can_be_effective false, so get_tensor_helper treats them
        /// as total and adds no pore pressure whatever stress type the lookup carries.
        /// </summary>
        public double get_grad_x(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, gradient_x, false);
        }
        public double get_grad_y(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, gradient_y, false);
        }
        public double get_grad_total(AverageTensorLookupData tensor_lookup)
        {

            // Magnitude of the in-plane gradient, sqrt(gx² + gy²); e.g. gx = 0.3 and gy = 0.4 give
            // 0.5.
            devDept.Geometry.Vector2D g = new devDept.Geometry.Vector2D(get_grad_x(tensor_lookup), get_grad_y(tensor_lookup));
            return g.Length;
        }

        public double get_flux_x(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, flux_x, false);
        }
        public double get_flux_y(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, flux_y, false);
        }

        public double get_flux_total(AverageTensorLookupData tensor_lookup)
        {

            // Same magnitude rule for flux: components 3 and 4 give 5.
            devDept.Geometry.Vector2D f = new devDept.Geometry.Vector2D(get_flux_x(tensor_lookup), get_flux_y(tensor_lookup));
            return f.Length;
        }







        /// <summary>
        /// Returns the averaged failure indicator as a percentage; a differential lookup compares
        /// the current and reference stage values instead of reading one stage.
        /// </summary>
        public double get_yielded_factor(AverageTensorLookupData tensor_lookup)
        {
            double val = 0.0;
            if (eAverageTensorStageType.TENSOR_DIF_ALL_DATA == tensor_lookup.m_stage_type)
            {
                // Two lookups are built from tensor_lookup, one tagged as the current stage and
                // one as the reference stage, and each is read on its own.
                AverageTensorLookupData stage_lookup = new AverageTensorLookupData(tensor_lookup, eAverageTensorStageType.TENSOR_STAGE);
                AverageTensorLookupData ref_lookup = new AverageTensorLookupData(tensor_lookup, eAverageTensorStageType.TENSOR_REF_STAGE);
                double ref_val = get_failure(ref_lookup);
                double stage_val = get_failure(stage_lookup);
                // double.MaxValue marks a missing value: both missing gives 1.0 (100 after
                // scaling), one missing falls back to the other, otherwise the difference is
                // taken, e.g. stage 0.4 and reference 0.1 give 0.3.
                if (double.MaxValue == stage_val && double.MaxValue == ref_val)
                    val = 1.0;
                else if (double.MaxValue == ref_val)
                    val = stage_val;
                else if (double.MaxValue == stage_val)
                    val = ref_val;
                else
                {
                    val = stage_val - ref_val;
                }
            }
            else
            {
                val = get_failure(tensor_lookup);
            }

            // The scaling applies to every branch, so a failure average of 0.25 returns 25, and a
            // double.MaxValue from get_failure becomes positive infinity once multiplied by 100.
            val *= 100.0;
            return val;
        }

        /// <summary>
        /// Failure is read like a shear or strain component, with can_be_effective false, so no
        /// pore pressure is added.
        /// </summary>
        public double get_failure(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, failure, false);
        }
        /// <summary>
        /// Only the three normal stresses pass can_be_effective true, so only they let the lookup's
        /// stress type decide whether the stage pore pressure is added.
        /// </summary>
        public double get_sxx(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, sxx, true);
        }
        public double get_syy(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, syy, true);
        }
        public double get_szz(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, szz, true);
        }
        /// <summary>
        /// Shear stresses pass can_be_effective false and come back as stored whatever stress type
        /// the lookup asks for.
        /// </summary>
        public double get_syz(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, syz, false);
        }
        public double get_sxz(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, sxz, false);
        }
        public double get_sxy(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, sxy, false);
        }

        /// <summary>
        /// Major in-plane principal stress: get_principal_stresses overwrites sxx_loc with the
        /// Mohr's circle centre plus radius. Example: sxx = 10, syy = 0, sxy = 5 gives 5 + 7.071 =
        /// 12.071.
        /// </summary>
        public double get_sigma_one(AverageTensorLookupData tensor_lookup)
        {

            double sxx_loc = get_sxx(tensor_lookup);
            double syy_loc = get_syy(tensor_lookup);
            double sxy_loc = get_sxy(tensor_lookup);

            if (get_principal_stresses(ref sxx_loc, ref syy_loc, ref sxy_loc))
                sxy_loc = float.MaxValue;
            return sxx_loc;
        }
        /// <summary>
        /// The out-of-plane normal stress is taken without rotation, so it gets the same
        /// pore-pressure handling as get_szz.
        /// </summary>
        public double get_sigma_zed(AverageTensorLookupData tensor_lookup)
        {
            return get_szz(tensor_lookup);
        }
        /// <summary>
        /// Minor in-plane principal stress, centre minus radius; with the values above it is 5 −
        /// 7.071 = −2.071.
        /// </summary>
        public double get_sigma_three(AverageTensorLookupData tensor_lookup)
        {
            double sxx_loc = get_sxx(tensor_lookup);
            double syy_loc = get_syy(tensor_lookup);
            double sxy_loc = get_sxy(tensor_lookup);

            if (get_principal_stresses(ref sxx_loc, ref syy_loc, ref sxy_loc))
                sxy_loc = float.MaxValue;
            return syy_loc;
        }
        /// <summary>
        /// p is the mean stress and q the deviatoric measure, both computed by calc_p_q from the
        /// same six components.
        /// </summary>
        public double get_stress_p(AverageTensorLookupData tensor_lookup)
        {
            return calc_p_q(tensor_lookup, true);
        }
        public double get_stress_q(AverageTensorLookupData tensor_lookup)
        {
            return calc_p_q(tensor_lookup, false);
        }
        
        /// <summary>
        /// Angle in degrees, from 0 to 180, of the major in-plane principal direction measured from
        /// x. When the two principal values differ by less than 1% of their summed magnitudes,
        /// float.MaxValue is returned instead. Example: sxx = 10, syy = 0, sxy = 5 gives 22.5; sxx
        /// = 0, syy = 10, sxy = 0 gives 90.
        /// </summary>
        public double get_principal_angle(AverageTensorLookupData tensor_lookup)
        {
            double sxx = get_sxx(tensor_lookup);
            double syy = get_syy(tensor_lookup);
            double sxy = get_sxy(tensor_lookup);
            if (get_principal_stresses(ref sxx, ref syy, ref sxy))
                sxy = float.MaxValue;
            return sxy;
        }

        /// <summary>
        /// Resolves the in-plane stress onto a plane whose unit normal is (−sin a, cos a), with
        /// desired_angle a in radians. (Ls, Ms) is the traction on that plane, normal is its
        /// projection on the normal, and shear is the remaining magnitude, so shear is never
        /// negative. Example: a = 0 gives normal = syy and shear = |sxy|.
        /// </summary>
        public void get_shear_normal(AverageTensorLookupData tensor_lookup, ref double shear, ref double normal, double desired_angle )
        {

            double sxx = get_sxx(tensor_lookup);
            double syy = get_syy(tensor_lookup);
            double sxy = get_sxy(tensor_lookup);
            double sine = -Math.Sin(desired_angle);
            double cosine = Math.Cos(desired_angle);
            double Ls = sxx * sine + sxy * cosine;
            double Ms = sxy * sine + syy * cosine;
            normal = Ls * sine + Ms * cosine;
            // Round-off below CONST_EPS is snapped to exactly zero before normal enters the shear
            // formula.
            if (normal > -CONST_EPS && normal < CONST_EPS)
                normal = 0.0;
            shear = Math.Sqrt(Ls * Ls + Ms * Ms - normal * normal);
        }

        /// <summary>
        /// Reports the in-plane principal angle (degrees, or float.MaxValue when near isotropic)
        /// and a friction angle in degrees for Mohr-Coulomb, Hoek-Brown and generalized Hoek-Brown
        /// materials, using intact parameters. Any other strength type returns false with both
        /// outputs set to double.MaxValue.
        /// </summary>
        public bool get_failure_angle_and_phi(RS3Project proj, AverageTensorLookupData tensor_lookup, LORRAVIA.Stage stage, ref double principal_angle, ref double friction_angle)
        {
            bool succeeded = false;
            double sxx_loc, syy_loc, sxy_loc, par1, par2, par3, par4, par5;

            sxx_loc = get_sxx(tensor_lookup);
            syy_loc = get_syy(tensor_lookup);
            sxy_loc = get_sxy(tensor_lookup);
            if (get_principal_stresses(ref sxx_loc, ref syy_loc, ref sxy_loc))
                sxy_loc = float.MaxValue;
            
            principal_angle = sxy_loc;

            // Seeding with double.MaxValue leaves par4 and par5 at that value for types whose case
            // in get_sf_parameters does not set them.
            par1 = par2 = par3 = par4 = par5 = double.MaxValue;
            MaterialStrengthType type = get_sf_parameters(proj, tensor_lookup.m_material, ref par1, ref par2, ref par3, ref par4, ref par5, false, stage);
            switch (type)
            {
                case MaterialStrengthType.MOHR_COULOMB:
                    // This is a VERY simple calculation for this case
                    double uts_loc = par3;
                    double phi_loc = par2;
                    // syy_loc now holds the minor in-plane principal stress. When it is below the
                    // negative tensile strength par3, with a 1e-9 relative margin, the point is
                    // reported with 90 degrees; otherwise the material's friction angle par2 is
                    // returned unchanged.
                    if (syy_loc < -.999999999 * uts_loc)
                        friction_angle = 90.0;
                    else
                        friction_angle = phi_loc;
                    succeeded = true;
                    break;

                case MaterialStrengthType.HOEK_BROWN:
                    {
                        // This is a VERY simple calculation for the point
                        // instanstanious friction angle from Hoek
                        double minor_principal_stress = 0.0;
                        BCHoekBrown hbc = new BCHoekBrown();
                        // Argument order follows the slot layout of get_sf_parameters: par3 is the
                        // intact compressive strength, par1 is mb, par2 is s, and a keeps its
                        // default of 0.5.
                        hbc.SetCriterion(par3, par1, par2);
                        // The second ref argument receives the instantaneous cohesion, and the
                        // friction angle comes back in radians, hence the conversion to degrees on
                        // the next line.
                        hbc.GetInstantaneousMC(syy_loc, ref minor_principal_stress, ref friction_angle);
                        friction_angle = devDept.Geometry.Utility.RadToDeg(friction_angle);
                        succeeded = true;
                        break;
                    }

                case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                    {
                        // This is a VERY simple calculation for the point
                        // instanstanious friction angle from Hoek
                        double minor_principal_stress = 0.0;
                        BCHoekBrown hbc = new BCHoekBrown();
                        // Same as the Hoek-Brown case, except that par4 supplies the exponent a in
                        // place of the default 0.5.
                        hbc.SetCriterion(par3, par1, par2, par4);
                        // we are going to assume yy is the vertical direction...
                        hbc.GetInstantaneousMC(syy_loc, ref minor_principal_stress, ref friction_angle);
                        friction_angle = devDept.Geometry.Utility.RadToDeg(friction_angle);
                        succeeded = true;
                        break;
                    }
            }
            // Reached for every strength type other than the three handled in the switch.
            if (!succeeded)
            {
                principal_angle = double.MaxValue;
                friction_angle = double.MaxValue;
            }
            return succeeded;
        }
        /// <summary>
        /// Strength factor at the lookup's point and material. A differential lookup yields the
        /// current-stage factor minus the reference factor; any other lookup is evaluated as the
        /// current stage, because the lookup passed on is built with TENSOR_STAGE.
        /// </summary>
        public double get_strength_factor(AverageTensorLookupData tensor_lookup, RS3Project proj, LORRAVIA.Stage stage, LORRAVIA.Stage ref_stage)
        {
            AverageTensorLookupData stage_lookup = new AverageTensorLookupData(tensor_lookup, eAverageTensorStageType.TENSOR_STAGE);
            AverageTensorLookupData ref_lookup = new AverageTensorLookupData(tensor_lookup, eAverageTensorStageType.TENSOR_REF_STAGE);
            if (eAverageTensorStageType.TENSOR_DIF_ALL_DATA == tensor_lookup.m_stage_type)
                return calc_SF_differential(proj, stage_lookup, ref_lookup, stage, ref_stage);
            else
                return calc_SF_regular(proj, stage_lookup, stage);

        }
        #endregion

        #region get
        /// <summary>
        /// Strain components pass can_be_effective false, so pore pressure never enters them.
        /// </summary>
        public double get_exx(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, exx, false);
        }
        public double get_eyy(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, eyy, false);
        }
        public double get_exy(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, exy, false);
        }
        public double get_ezz(AverageTensorLookupData tensor_lookup)
        {
            return get_tensor_helper(tensor_lookup, ezz, false);
        }
        #endregion get


        #region volumetric calculation
        /// <summary>
        /// Volumetric strain as the trace exx + eyy + ezz, e.g. 0.001 − 0.002 + 0.0005 = −0.0005;
        /// which stage is read comes from tensor_lookup alone.
        /// </summary>
        public double get_volumetric_strain_ref(AverageTensorLookupData tensor_lookup)
        {
            return get_exx(tensor_lookup) + get_eyy(tensor_lookup) + get_ezz(tensor_lookup);
        }

        /// <summary>
        /// Same trace as get_volumetric_strain_ref, for whatever stage the lookup selects.
        /// </summary>
        public double get_volumetric_strain(AverageTensorLookupData tensor_lookup)
        {
            return get_exx(tensor_lookup) + get_eyy(tensor_lookup) + get_ezz(tensor_lookup);
        }

        #region shear stain calculation

        /// <summary>
        /// Gathers the four strain components for tensor_lookup and hands them to
        /// calc_max_shear_strain; the stage read is set by the lookup.
        /// </summary>
        public double get_max_shear_strain_ref(AverageTensorLookupData tensor_lookup, bool axi_symetric)
        {
            double exx_to_use = get_exx(tensor_lookup);
            double eyy_to_use = get_eyy(tensor_lookup);
            double exy_to_use = get_exy(tensor_lookup);
            double ezz_to_use = get_ezz(tensor_lookup);
            return calc_max_shear_strain(exx_to_use, eyy_to_use, exy_to_use, ezz_to_use, axi_symetric);
        }

        /// <summary>
        /// Same gathering as get_max_shear_strain_ref, with axi_symetric choosing between the plane
        /// and axisymmetric formulas.
        /// </summary>
        public double get_max_shear_strain(AverageTensorLookupData tensor_lookup, bool axi_symetric)
        {
            double exx_to_use = get_exx(tensor_lookup);
            double eyy_to_use = get_eyy(tensor_lookup);
            double exy_to_use = get_exy(tensor_lookup);
            double ezz_to_use = get_ezz(tensor_lookup);
            return calc_max_shear_strain(exx_to_use, eyy_to_use, exy_to_use, ezz_to_use, axi_symetric);
        }
        #endregion shear calc
        #endregion


        #region set tensor terms
        /// <summary>
        /// Clears only the current-stage accumulators; the reference set is cleared separately by
        /// reset_reference, so one set can be refilled while the other is kept.
        /// </summary>
        public void reset()
        {
            sxx.reset();
            syy.reset();
            szz.reset();
            syz.reset();
            sxz.reset();
            sxy.reset();
            failure.reset();

            exx.reset();
            eyy.reset();
            ezz.reset();
            eyz.reset();
            exz.reset();
            exy.reset();

            flux_x.reset();
            flux_y.reset();

            gradient_x.reset();
            gradient_y.reset();
        }
        /// <summary>
        /// Reference counterpart of reset, touching only the _ref accumulators.
        /// </summary>
        public void reset_reference()
        {
            sxx_ref.reset();
            syy_ref.reset();
            szz_ref.reset();
            syz_ref.reset();
            sxz_ref.reset();
            sxy_ref.reset();
            failure_ref.reset();

            exx_ref.reset();
            eyy_ref.reset();
            ezz_ref.reset();
            eyz_ref.reset();
            exz_ref.reset();
            exy_ref.reset();

            flux_x_ref.reset();
            flux_y_ref.reset();

            gradient_x_ref.reset();
            gradient_y_ref.reset();
        }

        /// <summary>
        /// Calls average on each current-stage accumulator once its samples have been added; the
        /// reference accumulators are handled by average_reference.
        /// </summary>
        public void average()
        {
            sxx.average();
            syy.average();
            szz.average();
            syz.average();
            sxz.average();
            sxy.average();
            failure.average();

            exx.average();
            eyy.average();
            ezz.average();
            eyz.average();
            exz.average();
            exy.average();

            flux_x.average();
            flux_y.average();

            gradient_x.average();
            gradient_y.average();
        }
        /// <summary>
        /// Reference counterpart of average, touching only the _ref accumulators.
        /// </summary>
        public void average_reference()
        {
            sxx_ref.average();
            syy_ref.average();
            szz_ref.average();
            syz_ref.average();
            sxz_ref.average();
            sxy_ref.average();
            failure_ref.average();

            exx_ref.average();
            eyy_ref.average();
            ezz_ref.average();
            eyz_ref.average();
            exz_ref.average();
            exy_ref.average();

            flux_x_ref.average();
            flux_y_ref.average();

            gradient_x_ref.average();
            gradient_y_ref.average();
        }

        /// <summary>
        /// Adds one sample of the six reference-stage stress components and the failure indicator,
        /// each to its own accumulator under the given material; strains and seepage arrive through
        /// separate calls.
        /// </summary>
        public void add_reference_stresses(double add_sxx, double add_syy, double add_szz, double add_syz, double add_sxz, double add_sxy, MaterialData material, double failed, 
            long num_nodes)
        {
            sxx_ref.add(add_sxx, material);
            syy_ref.add(add_syy, material);
            szz_ref.add(add_szz, material);
            syz_ref.add(add_syz, material);
            sxz_ref.add(add_sxz, material);
            sxy_ref.add(add_sxy, material);

            failure_ref.add(failed, material);
        }
        /// <summary>
        /// Current-stage counterpart of add_reference_stresses, feeding the accumulators that
        /// get_sxx through get_sxy and get_failure read.
        /// </summary>
        public void add_stresses(double add_sxx, double add_syy, double add_szz, double add_syz, double add_sxz, double add_sxy, MaterialData material, double failed, long num_nodes)
        {
            sxx.add(add_sxx, material);
            syy.add(add_syy, material);
            szz.add(add_szz, material);
            syz.add(add_syz, material);
            sxz.add(add_sxz, material);
            sxy.add(add_sxy, material);

            failure.add(failed, material);
        }

        /// <summary>
        /// Adds one sample of the six reference-stage strain components under material.
        /// </summary>
        public void add_reference_strains(double add_exx, double add_eyy, double add_ezz, double add_eyz, double add_exz, double add_exy, MaterialData material)
        {
            exx_ref.add(add_exx, material);
            eyy_ref.add(add_eyy, material);
            ezz_ref.add(add_ezz, material);
            eyz_ref.add(add_eyz, material);
            exz_ref.add(add_exz, material);
            exy_ref.add(add_exy, material);
        }
        /// <summary>
        /// Adds one sample of the six current-stage strain components, read back through get_exx
        /// and its siblings.
        /// </summary>
        public void add_strains(double add_exx, double add_eyy, double add_ezz, double add_eyz, double add_exz, double add_exy, MaterialData material)
        {
            exx.add(add_exx, material);
            eyy.add(add_eyy, material);
            ezz.add(add_ezz, material);
            eyz.add(add_eyz, material);
            exz.add(add_exz, material);
            exy.add(add_exy, material);
        }

        /// <summary>
        /// All four seepage values are added together, which is what lets needs_flux_grad test
        /// flux_x alone.
        /// </summary>
        public void add_reference_seepage(double add_flux_x, double add_flux_y, double add_grad_x, double add_grad_y, MaterialData material)
        {
            flux_x_ref.add(add_flux_x, material);
            flux_y_ref.add(add_flux_y, material);

            gradient_x_ref.add(add_grad_x, material);
            gradient_y_ref.add(add_grad_y, material);
        }

        /// <summary>
        /// Current-stage counterpart of add_reference_seepage, read back through get_flux_x,
        /// get_grad_x and their y partners.
        /// </summary>
        public void add_seepage(double add_flux_x, double add_flux_y, double add_grad_x, double add_grad_y, MaterialData material)
        {
            flux_x.add(add_flux_x, material);
            flux_y.add(add_flux_y, material);

            gradient_x.add(add_grad_x, material);
            gradient_y.add(add_grad_y, material);
        }
        /// <summary>
        /// Copies another tensor's averaged flux and gradient for from_material into this one as a
        /// single new sample under to_material; ref_stage picks the reference or current
        /// accumulators on both sides.
        /// </summary>
        public void transfer_seepage(AverageTensor other, MaterialData to_material, MaterialData from_material, bool ref_stage)
        {
            if (ref_stage)
            {
                flux_x_ref.add(other.flux_x_ref.get_average_value(from_material), to_material);
                flux_y_ref.add(other.flux_y_ref.get_average_value(from_material), to_material);

                gradient_x_ref.add(other.gradient_x_ref.get_average_value(from_material), to_material);
                gradient_y_ref.add(other.gradient_y_ref.get_average_value(from_material), to_material);
            }
            else
            {
                flux_x.add(other.flux_x.get_average_value(from_material), to_material);
                flux_y.add(other.flux_y.get_average_value(from_material), to_material);

                gradient_x.add(other.gradient_x.get_average_value(from_material), to_material);
                gradient_y.add(other.gradient_y.get_average_value(from_material), to_material);
            }

        }
        /// <summary>
        /// True when no flux_x sample has been recorded for material in the chosen set, e.g. a
        /// count of 0 returns true and 1 or more false. add_seepage, add_reference_seepage and
        /// transfer_seepage each add all four seepage components together, so flux_x stands in for
        /// the whole group.
        /// </summary>
        public bool needs_flux_grad(MaterialData material, bool ref_stage)
        {
            if (ref_stage)
            {
                return flux_x_ref.get_count(material) < 1;
            }
            else
            {
                return flux_x.get_count(material) < 1;
            }
        }
        #endregion set tensor terms

        #region set, other external variables
        /// <summary>
        /// 
        /// </summary>
        /// <param name="stage_pressure">pore_pressure for the current or PERTURBED stress</param>
        public void set_pore_pressure(double stage_pressure)
        {
            // Read back through get_pore by get_tensor_helper, which adds it to total normal
            // stresses.
            m_stage_pressure = stage_pressure;
        }

        /// <summary>
        ///  If we are doing a different stage calculation, the reference stage pore pressure
        ///  will also be affected if (and only if) the ref-stage is defined
        /// </summary>
        /// <param name="ref_stage_pressure">pore pressure for the reference stage == 0 </param>
        public void set_pore_pressure_ref(double ref_stage_pressure)
        {
            // Kept for the reference stage and read through get_ref_pore.
            m_ref_stage_pressure = ref_stage_pressure;
        }
        /// <summary>
        /// Sets the location of the data
        /// </summary>
        /// <param name="loc"></param>
        public void set_location(devDept.Geometry.Point3D loc)
        {
            // The stored location is passed to proj.GetElevationForLocation each time
            // get_sf_parameters fetches strength parameters.
            data_location = loc;
        }

        /// <summary>
        /// Overload that builds a new Point3D from the three coordinates.
        /// </summary>
        public void set_location(double xc, double yc, double zc)
        {
            data_location = new devDept.Geometry.Point3D(xc, yc, zc);
        }

        #endregion set, other external variables


        /// <summary>
        /// Computes the mean stress p = I1/3 and q = sqrt(3·J2) from the lookup's stress
        /// components; the normal stresses include pore pressure when the lookup asks for total.
        /// Example: uniaxial sxx = 30 with all else zero gives I1 = 30, p = 10, J2 = 300 and q =
        /// 30.
        /// </summary>
        private double calc_p_q(AverageTensorLookupData tensor_lookup, bool return_p)
        {
            double sxx_loc = get_sxx(tensor_lookup);
            double syy_loc = get_syy(tensor_lookup);
            double szz_loc = get_szz(tensor_lookup);
            double syz_loc = get_syz(tensor_lookup);
            double sxz_loc = get_sxz(tensor_lookup);
            double sxy_loc = get_sxy(tensor_lookup);


            // This call replaces sxx_loc and syy_loc with the in-plane principal stresses and
            // sxy_loc with an angle in degrees. In the principal axes the in-plane shear is zero,
            // so invariants is given 0 in the shear slot.
            get_principal_stresses(ref sxx_loc, ref syy_loc, ref sxy_loc);

            double s1 = 0.0, s2 = 0.0, s3 = 0.0, P = 0.0;
            // invariants returns (I1, J2, Lode, P); here they land in s2, s3, s1 and P, so s3
            // holds J2 and s1 the Lode angle.
            invariants(sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, 0.0, out s2, out s3, out s1, out P) ;

            if (return_p)
                return P;
            else
            {
                // A non-positive J2 gives q = 0 instead of taking a square root.
                double rt_J2 = (s3 > 0) ? Math.Sqrt(s3) : 0.0;
                return Math.Sqrt(3) * rt_J2;
            }

        }
        /// <summary>
        /// Plane case: 0.5·sqrt((exx − eyy)² + exy²); e.g. exx = 0.003, eyy = −0.001, exy = 0.002
        /// gives 0.5·sqrt(2.0e-5) ≈ 0.002236. Axisymmetric case: 2(eyy − exx)/3, e.g. exx = 0.001
        /// and eyy = 0.004 give 0.002. The double.MaxValue default remains only when extra is NaN,
        /// since a sum of squares is otherwise at least zero.
        /// </summary>
        private double calc_max_shear_strain(double exx_to_use, double eyy_to_use, double exy_to_use, double ezz_to_use, bool axi_symetric)
        {
            double shear_strain = Double.MaxValue;
            double extra = (exx_to_use - eyy_to_use) * (exx_to_use - eyy_to_use) + exy_to_use * exy_to_use;
            if (extra >= 0)
            {
                if (axi_symetric)
                {
                    // This is under the context of axi symmetry where the normal "out of the plan" or "hoop" stress is sigma one
                    shear_strain = 2.0 * (eyy_to_use - exx_to_use) / 3.0;
                }
                else
                {

                    shear_strain = 0.5 * Math.Sqrt(extra);

                }
            }
            return shear_strain;
        }
        /// <summary>
        /// Strength factor at the current stage, blended between intact and residual parameters by
        /// the averaged failure indicator f: SF = SF_intact·(1 − f) + SF_residual·f. Example:
        /// SF_intact 2.0, SF_residual 1.2 and f = 0.25 give 1.5 + 0.3 = 1.8.
        /// </summary>
        private double calc_SF_regular(RS3Project proj, AverageTensorLookupData tensor_lookup, LORRAVIA.Stage stage)
        {

            double sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, sxy_loc;
            double par1, par2, par3, par4, par5, output_par1, output_par2, output_par3, output_par4, output_par5;

            // For good stress data, this is primarily a function of stage and material
            MaterialData material = tensor_lookup.m_material;

            sxx_loc = get_sxx(tensor_lookup);
            syy_loc = get_syy(tensor_lookup);
            szz_loc = get_szz(tensor_lookup);
            syz_loc = get_syz(tensor_lookup);
            sxz_loc = get_sxz(tensor_lookup);
            sxy_loc = get_sxy(tensor_lookup);

            par1 = par2 = par3 = par4 = par5 = Double.MaxValue;

            // Not failed == false
            MaterialStrengthType type = get_sf_parameters(proj, material, ref par1, ref par2, ref par3, ref par4, ref par5, false, stage);


            // Intact-parameter factor; the type returned above is reused below, so both factors
            // use the same criterion.
            double str_fact = calc_strength_factor(sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, sxy_loc, type, par1, par2, par3, par4, par5);

            // Lot of different failure caclulation going on here, but the averaging should be consistent
            double failed_to_use = get_failure(tensor_lookup);
            // The test passes for any finite failure value, including the double.MaxValue that
            // marks a missing one. It fails only for NaN or values below −float.MaxValue, in which
            // case the intact factor is returned alone.
            if (failed_to_use >= -float.MaxValue)
            {
                output_par1 = output_par2 = output_par3 = output_par4 = output_par5 = Double.MaxValue;
                // The second fetch, with failed = true, returns residual parameters where the
                // model has them and the intact ones otherwise.
                get_sf_parameters(proj, material, ref output_par1, ref output_par2, ref output_par3, ref output_par4, ref output_par5, true, stage);
                double str_fact_at_failure = calc_strength_factor(sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, sxy_loc, type,
                    output_par1, output_par2, output_par3, output_par4, output_par5);
                // Values above 1, including a double.MaxValue, are clamped to 1, which makes the
                // result the residual factor alone.
                if (failed_to_use >= 1.0)
                    failed_to_use = 1.0;
                // should not average the ultimate and residual phi - it adds a wierd error
                return (str_fact * (1.0 - failed_to_use) + str_fact_at_failure * failed_to_use);
            }
            return str_fact;
        }

        /// <summary>
        /// This is used for stage differential calculation
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="ref_stage"></param>
        /// <returns></returns>
        private double calc_SF_reference(RS3Project proj, AverageTensorLookupData tensor_lookup, LORRAVIA.Stage ref_stage)
        {
            // Without a reference material, 0.0 is returned, so the difference in
            // calc_SF_differential reduces to the current-stage factor.
            if (tensor_lookup.m_reference_material == null)
                return 0.0;
            double sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, sxy_loc;
            double par1, par2, par3, par4, par5, output_par1, output_par2, output_par3, output_par4, output_par5;

            // For good stress data, this is primarily a function of stage and material

            sxx_loc = get_sxx(tensor_lookup);
            syy_loc = get_syy(tensor_lookup);
            szz_loc = get_szz(tensor_lookup);
            syz_loc = get_syz(tensor_lookup);
            sxz_loc = get_sxz(tensor_lookup);
            sxy_loc = get_sxy(tensor_lookup);

            par1 = par2 = par3 = par4 = par5 = Double.MaxValue;

            // Not failed == false
            MaterialStrengthType type = get_sf_parameters(proj, tensor_lookup.m_reference_material, ref par1, ref par2, ref par3, ref par4, ref par5, false, ref_stage);


            double str_fact = calc_strength_factor(sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, sxy_loc, type, par1, par2, par3, par4, par5);

            // Lot of different failure caclulation going on here, but the averaging should be consistent
            double failed_to_use = get_failure(tensor_lookup);
            // Same finite-value test and linear intact/residual blend as calc_SF_regular.
            if (failed_to_use >= -float.MaxValue)
            {
                output_par1 = output_par2 = output_par3 = output_par4 = output_par5 = Double.MaxValue;
                get_sf_parameters(proj, tensor_lookup.m_reference_material, ref output_par1, ref output_par2, ref output_par3, ref output_par4, ref output_par5, true, ref_stage);
                double str_fact_at_failure = calc_strength_factor(sxx_loc, syy_loc, szz_loc, syz_loc, sxz_loc, sxy_loc, type,
                    output_par1, output_par2, output_par3, output_par4, output_par5);
                if (failed_to_use >= 1.0)
                    failed_to_use = 1.0;

                return (str_fact * (1.0 - failed_to_use) + str_fact_at_failure * failed_to_use);
            }
            return str_fact;
        }
        private double calc_SF_differential(RS3Project proj, AverageTensorLookupData tensor_lookup_stage, 
            AverageTensorLookupData tensor_lookup_ref_stage, LORRAVIA.Stage stage, LORRAVIA.Stage ref_stage)
        {
            // Each factor is computed with its own lookup, material and stage before the
            // difference is taken.
            double stage_sf = calc_SF_regular(proj, tensor_lookup_stage, stage);
            double ref_sf = calc_SF_reference(proj, tensor_lookup_ref_stage, ref_stage);
            double SF = stage_sf - ref_sf;
            // Tiny negatives from round-off are snapped to zero: 1.5 − 1.5000000004 = −4e-10
            // returns 0, while −0.2 is returned as is.
            if (SF < 0 && SF > -1E-9)
                SF = 0.0;
            return SF;

        }
        /// <summary>
        /// Helper function to get strength factor parameters
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="par1"></param>
        /// <param name="par2"></param>
        /// <param name="par3"></param>
        /// <param name="par4"></param>
        /// <param name="par5"></param>
        private MaterialStrengthType get_sf_parameters(RS3Project proj, MaterialData material, ref double par1, ref double par2, ref double par3, ref double par4, ref double par5, bool failed, LORRAVIA.Stage stage)
        {
            // Fills par1..par5 for material at stage according to its strength type; slots that a
            // case leaves alone keep what the caller passed, which every caller here seeds with
            // double.MaxValue. The elevation lookup for the stored location runs first for every
            // type.
            proj.GetElevationForLocation(data_location);

            MaterialStrengthType type = material.StrengthType;
            switch (type)
            {
                // Softening-hardening has no residual branch; it uses the Mohr-Coulomb slots: par1
                // cohesion, par2 friction angle, par3 tensile strength.
                case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                    {
                        SofteningHardeningStrength sof_hard_strength = (SofteningHardeningStrength)material.Strength;
                        par1 = sof_hard_strength.CohesionAtStage(stage);
                        par2 = sof_hard_strength.FrictionAngleAtStage(stage);
                        par3 = sof_hard_strength.TensileStrengthAtStage(stage);
                    }
                    break;
                // Mohr-Coulomb with cap uses the same three slots and also has no residual branch.
                case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                    {
                        MohrCoulombWithCapStrength mohr_strength = (MohrCoulombWithCapStrength)material.Strength;
                        par1 = mohr_strength.CohesionAtStage(stage);
                        par2 = mohr_strength.FrictionAngleAtStage(stage);
                        par3 = mohr_strength.TensileStrengthAtStage(stage);
                    }
                    break;
                // Mohr-Coulomb layout: par1 cohesion, par2 friction angle in degrees
                // (brent_strength_factor converts it), par3 tensile strength; the jointed variant
                // shares it.
                case MaterialStrengthType.MOHR_COULOMB:
                case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                    {
                        MohrCoulombStrength mohr_strength = (MohrCoulombStrength)material.Strength;
                        // Once failed, use the residual cohesion and residual friction angle,
                        // except for the Duncan-Chang hyperbolic stiffness
                        if (failed && material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                        {
                            par1 = mohr_strength.CohesionResidualAtStage(stage);
                            par2 = mohr_strength.FrictionAngleResidualAtStage(stage);
                            par3 = mohr_strength.TensileStrengthAtStage(stage);
                        }
                        else
                        {
                            par1 = mohr_strength.CohesionAtStage(stage);
                            par2 = mohr_strength.FrictionAngleAtStage(stage);
                            par3 = mohr_strength.TensileStrengthAtStage(stage);

                        }
                    }
                    break;

                // Hoek-Brown layout: par1 mb, par2 s, par3 intact compressive strength, which
                // stays the same when failed.
                case MaterialStrengthType.HOEK_BROWN:
                    {
                        HoekBrownStrength hoek_brown_strength = (HoekBrownStrength)material.Strength;
                        if (failed)
                        {
                            par1 = hoek_brown_strength.MbParameterResidualAtStage(stage);
                            par2 = hoek_brown_strength.SParameterResidualAtStage(stage);
                            par3 = hoek_brown_strength.IntactCompressiveStrengthAtStage(stage);
                        }
                        else
                        {
                            par1 = hoek_brown_strength.MbParameterAtStage(stage);
                            par2 = hoek_brown_strength.SParameterAtStage(stage);
                            par3 = hoek_brown_strength.IntactCompressiveStrengthAtStage(stage);
                        }
                        break;
                    }
                // Generalized Hoek-Brown adds par4 = a and par5 = the dilation parameter; the
                // jointed variant shares this layout.
                case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                    {
                        GeneralizedHoekBrownStrength hoek_brown_strength = (GeneralizedHoekBrownStrength)material.Strength;
                        if (failed)
                        {
                            par1 = hoek_brown_strength.MbParameterResidualAtStage(stage);
                            par2 = hoek_brown_strength.SParameterResidualAtStage(stage);
                            par3 = hoek_brown_strength.IntactCompressiveStrengthAtStage(stage);
                            par4 = hoek_brown_strength.AParameterResidualAtStage(stage);
                            par5 = hoek_brown_strength.DilationParameterAtStage(stage);
                        }
                        else
                        {
                            par1 = hoek_brown_strength.MbParameterAtStage(stage);
                            par2 = hoek_brown_strength.SParameterAtStage(stage);
                            par3 = hoek_brown_strength.IntactCompressiveStrengthAtStage(stage);
                            par4 = hoek_brown_strength.AParameterAtStage(stage);
                            par5 = hoek_brown_strength.DilationParameterAtStage(stage);
                        }
                        break;
                    }
                // Drucker-Prager layout: par1 k, par2 q, par3 tensile strength.
                case MaterialStrengthType.DRUCKER_PRAGER:
                    {
                        DruckerPragerStrength dp_strength = (DruckerPragerStrength)material.Strength;
                        if (failed)
                        {
                            par1 = dp_strength.KParameterResidualAtStage(stage);
                            par2 = dp_strength.QParameterResidualAtStage(stage);
                            par3 = dp_strength.TensileStrengthAtStage(stage);
                        }
                        else
                        {
                            par1 = dp_strength.KParameterAtStage(stage);
                            par2 = dp_strength.QParameterAtStage(stage);
                            par3 = dp_strength.TensileStrengthAtStage(stage);

                        }
                        break;
                    }
                
                // Cam clay layout: par1 M, par2 preconsolidation stress, par3 kappa, par4 the
                // specific volume at unit pressure. par4 is N when the material stores N;
                // otherwise it is Gamma + lambda for Cam clay or Gamma + ln 2·lambda for modified
                // Cam clay, e.g. Gamma 2.0 and lambda 0.2 give 2.2 or about 2.139.
                case MaterialStrengthType.CAM_CLAY:
                case MaterialStrengthType.MODIFIED_CAM_CLAY:
                    {
                        CamClayStrength cc_strength = (CamClayStrength)material.Strength;
                        // We don't have anything like 'residual cam clay', so we don't have to get failed here!
                        par1 = cc_strength.CriticalStateLineSlopeMAtStage(stage);
                        par2 = cc_strength.PreconsolidationStressAtStage(stage);
                        par3 = cc_strength.KappaAtStage(stage);

                        par4 = (cc_strength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N) ?
                            cc_strength.NormalCompressionLineNAtStage(stage)
                                                : (material.StrengthType == MaterialStrengthType.CAM_CLAY) ?
                                            cc_strength.CriticalStateLineGammaAtStage(stage) + cc_strength.LambdaAtStage(stage)
                                            : cc_strength.CriticalStateLineGammaAtStage(stage) + Math.Log(2) * cc_strength.LambdaAtStage(stage);

                        // Cam Clay (not the Modified Cam Clay) has an extra parameter
                        if (MaterialStrengthType.CAM_CLAY == material.StrengthType)
                        {
                            par5 = cc_strength.LambdaAtStage(stage);
                        }

                    }
                    break;

                // Discrete function marks par1–par3 as unavailable with double.MaxValue; the
                // models below set them to zero.
                case MaterialStrengthType.DISCRETE_FUNCTION:
                    par1 = par2 = par3 = double.MaxValue;
                    break;
                case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                    par1 = par2 = par3 = 0.0;
                    break;
                case MaterialStrengthType.MANZARI_AND_DAFALIAS:
                    par1 = par2 = par3 = 0.0;
                    break;
                case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
                    par1 = par2 = par3 = 0.0;
                    break;
                default:
                    par1 = par2 = par3 = 0.0;
                    break;
            }
            // The type is returned so callers can pass it to calc_strength_factor together with
            // the parameters.
            return material.StrengthType;
        }
        /// <summary>
        /// Helper function to get principal angle
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p3"></param>
        /// <param name="angle"></param>
        private bool get_principal_stresses(ref double p1, ref double p3, ref double angle)
        {

            // On entry p1, p3 and angle carry sxx, syy and sxy; on exit p1 and p3 are the major
            // and minor in-plane principal stresses from Mohr's circle (centre avg, radius
            // small_tau), and angle is the major direction in degrees. Returns true, with angle 0,
            // when the stress is near isotropic.
            double sigma_x = p1;
            double sigma_y = p3;
            double tau_xy = angle;

            double avg = (sigma_x + sigma_y) / 2.0;
            double small_tau = Math.Sqrt((sigma_x - sigma_y) * (sigma_x - sigma_y) / 4.0 + tau_xy * tau_xy);

            p1 = avg + small_tau;
            p3 = avg - small_tau;
            // Near-isotropic test: the spread is under 1% of |p1| + |p3|, e.g. 100 and 99.5 give
            // 0.5 < 1.995. An all-zero stress gives 0 < 0, which is false, so it goes on to the
            // angle formula.
            if (p1 - p3 < 0.01 * (Math.Abs(p1) + Math.Abs(p3)))
            {
                angle = 0.0;
                return true;
            }
            // (tau_xy, p1 − sigma_x) is the eigenvector for p1, so atan2 gives its direction; e.g.
            // sxx = 10, syy = 0, sxy = 5 gives atan2(2.071, 5) = 22.5 degrees. Negative results
            // are shifted by 180 to bring the angle into 0..180.
            angle = Math.Atan2(p1 - sigma_x, tau_xy) * 180.0 / Math.PI;
            if (angle < 0)
                angle += 180.0;
            return false;
        }

        /// <summary>
        /// Helper function to calculate strength factors
        /// </summary>
        /// <param name="sxx"></param>
        /// <param name="syy"></param>
        /// <param name="szz"></param>
        /// <param name="syz"></param>
        /// <param name="sxz"></param>
        /// <param name="sxy"></param>
        /// <param name="type"></param>
        /// <param name="par1"></param>
        /// <param name="par2"></param>
        /// <param name="par3"></param>
        /// <param name="par4"></param>
        /// <param name="par5"></param>
        /// <returns></returns>
        private double calc_strength_factor(double sxx, double syy, double szz, double syz, double sxz, double sxy, MaterialStrengthType type,
            double par1, double par2, double par3, double par4, double par5)
        {
            // Turns a 3D stress into I1, J2, the Lode angle and the minor principal stress, then
            // hands them with the model parameters to brent_strength_factor.
            double str_fact;
            double J2;
            double rt_J2;
            double I1;
            double Lode;
            double P;

            invariants(sxx, syy, szz, syz, sxz, sxy, out I1, out J2, out Lode, out P);

            // Must get principal stress here - not do so earlier
            double s1, s2, s3;
            // s1 ≥ s2 ≥ s3 come out ordered; only s3 is used, as the minor stress for the tension
            // tests.
            GetPrincipalStresses(sxx, syy, szz, syz, sxz, sxy, out s1, out s2, out s3);

            rt_J2 = 0.0;
            if (J2 > 0.0)
                rt_J2 = Math.Sqrt(J2);

            // THEN, if zero stress, do not compute SF - just return MAX - this has to be after 
            // tensile calculation now
            if (Math.Abs(J2) < 1.0E-10)
            {
                return 100.0;
            }

            double sigmin = s3;
            // Minor principal stresses within ±0.01 are snapped to zero before the tension tests.
            if (Math.Abs(sigmin) < 0.01)
                sigmin = 0.0;
            brent_strength_factor(I1, rt_J2, Lode, sigmin, type, par1, par2, par3, par4, par5, out str_fact);


            return str_fact;
        }

        /// <summary>
        /// Generalized Hoek-Brown yield function in invariant form, with str in place of sqrt(J2).
        /// brent_strength_factor divides its root by the actual sqrt(J2), so the root acts as
        /// sqrt(J2) at failure for the given I1 and Lode angle.
        /// </summary>
        private double rootF(double I1, double Lode, double gen_hb_m, double gen_hb_s, double gen_hb_comp_strength, double gen_hb_a, double str)
        {
            return 0.333333333333333 * I1 * gen_hb_m * Math.Pow(gen_hb_comp_strength, 1.0 / gen_hb_a - 1) + gen_hb_s * Math.Pow(gen_hb_comp_strength, 1.0 / gen_hb_a)
                - Math.Pow(2 * str * Math.Cos(Lode), 1.0 / gen_hb_a) + gen_hb_m * str * Math.Pow(gen_hb_comp_strength, 1.0 / gen_hb_a - 1) * (-Math.Cos(Lode) - Math.Sin(Lode) / Math.Sqrt(3.0));
        }

        /// <summary>
        /// Widens [x1, x2] until rootF changes sign across it, each time moving the end with the
        /// smaller |f| outward by FACTOR times the current width. Returns 1 once bracketed and 0
        /// after 50 widenings; x1 and x2 are updated through ref. Example: from [1e-4, 1], moving
        /// x1 gives 1e-4 + 1.6·(1e-4 − 1) ≈ −1.5998.
        /// </summary>
        private int zbracrootF(double I1, double Lode, double gen_hb_m, double gen_hb_s, double gen_hb_comp_strength, double gen_hb_a, ref double x1, ref double x2)
        {
            const UInt32 NTRY = 50;
            UInt32 j;
            double f1, f2;

            f1 = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x1);
            f2 = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x2);

            // The sign is tested at the top of each pass, before that pass widens the interval.
            for (j = 1; j <= NTRY; j++)
            {
                if (f1 * f2 < 0.0)
                    return 1;

                if (Math.Abs(f1) < Math.Abs(f2))
                    f1 = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x1 += FACTOR * (x1 - x2));
                else
                    f2 = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x2 += FACTOR * (x2 - x1));
            }
            return 0;
        }
        /// <summary>
        /// Growth factor for zbracrootF: each step pushes one end out by 1.6 times the current
        /// width.
        /// </summary>
        private const double FACTOR = 1.6;

        /// <summary>
        /// Bisection on rootF over [x1, x2] to accuracy xacc. Returns double.MaxValue when the two
        /// ends do not have opposite signs, and 0.0 if 100 halvings pass without reaching xacc.
        /// </summary>
        private double rtbisrootF(double I1, double Lode, double gen_hb_m, double gen_hb_s, double gen_hb_comp_strength, double gen_hb_a, double x1, double x2, double xacc)
        {

            const UInt32 JMAX = 100;
            UInt32 j;
            double dx, fmid, xmid, rtb;
            double f1 = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x1);
            double f2 = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x2);
            if (f1 * f2 >= 0.0)
                return double.MaxValue;

            // Orients the search so rtb sits on the side where rootF is negative and dx points
            // toward the positive side.
            if (f1 < 0.0)
            {
                dx = x2 - x1;
                rtb = x1;
            }
            else
            {
                dx = x1 - x2;
                rtb = x2;
            }


            for (j = 1; j <= JMAX; j++)
            {
                // dx is halved before use, and the midpoint replaces rtb only where rootF is not
                // positive, so the result stays on the non-positive side. From [1e-4, 1] with xacc
                // 1e-5 this stops after 17 halvings, as 0.9999 / 2^17 ≈ 7.6e-6.
                xmid = rtb + (dx = dx * .5);
                fmid = rootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, xmid);
                if (fmid <= 0.0) rtb = xmid;
                if (Math.Abs(dx) < xacc || fmid == 0.0) return rtb;
            }

            return 0.0;

        }
        private double get_pore()
        {
            return m_stage_pressure;
        }
        private double get_ref_pore()
        {
            return m_ref_stage_pressure;
        }

        /// <summary>
        /// Single read path for every component: returns the material's averaged value from
        /// stage_data, or double.MaxValue for stage types it does not serve. With can_be_effective
        /// false the stress type is treated as total and nothing is added; with it true, a total or
        /// not-stress request adds the stage pore pressure and an effective request returns the
        /// stored value. Example: stored syy −120 with pore pressure 40 gives −80 total and −120
        /// effective.
        /// </summary>
        private double get_tensor_helper(AverageTensorLookupData tensor_lookup, TensorComponent stage_data, bool can_be_effective = false)
        {
            eAverageTensorStressType stress_state = (can_be_effective == false ? eAverageTensorStressType.TENSOR_TOTAL  : tensor_lookup.m_stress_type);

            switch (stress_state)
            {
                case (eAverageTensorStressType.TENSOR_TOTAL):
                case (eAverageTensorStressType.TENSOR_NOT_STRESS):
                    switch (tensor_lookup.m_stage_type)
                    {
                        case (eAverageTensorStageType.TENSOR_STAGE):
                        case (eAverageTensorStageType.TENSOR_DIF_DISPLACE):
                            // The stored normal stresses are effective (ResultsSolidsForStage adds
                            // SIGMA_XX..ZZ), so a total normal stress is the stored average plus the
                            // stage pore pressure. Shears, strains, flux, gradient and failure also
                            // come through this branch and are returned as stored.
                            return stage_data.get_average_value(tensor_lookup.m_material) + (can_be_effective ? get_pore() : 0.0);
                        // Reference-stage and all-data differential lookups get double.MaxValue,
                        // which callers such as get_yielded_factor read as a missing value.
                        case (eAverageTensorStageType.TENSOR_REF_STAGE):
                           return double.MaxValue ;
                        case (eAverageTensorStageType.TENSOR_DIF_ALL_DATA):
                            //IGNORE Reference Stage Information - already done in the reference stage data
                            return double.MaxValue;

                        default:
                            return double.MaxValue;
                    }
                case (eAverageTensorStressType.TENSOR_EFFECTIVE):
                    switch(tensor_lookup.m_stage_type)
                    {
                        case (eAverageTensorStageType.TENSOR_STAGE):
                        case (eAverageTensorStageType.TENSOR_DIF_DISPLACE):
                            return stage_data.get_average_value(tensor_lookup.m_material) ;
                        // Same double.MaxValue results for reference and differential lookups as
                        // in the total branch.
                        case (eAverageTensorStageType.TENSOR_REF_STAGE):
                            return double.MaxValue ;
                        case (eAverageTensorStageType.TENSOR_DIF_ALL_DATA):
                            //IGNORE Reference Stage Information - already done in the reference stage data
                            return double.MaxValue ;

                        default:
                            return double.MaxValue;
                    }
                default:
                    return double.MaxValue ;


            }
        }

        #region math routines

        /// <summary>
        /// Returns a with the sign of b for positive a, treating b = 0 as positive; used to clamp
        /// the ratio to ±1.
        /// </summary>
        private double mysign(double a, double b)
        {
            if (b < 0)
                return -a;
            else
                return a;
        }
              
        /// <summary>
        /// Computes I1, J2 of the deviatoric stress, J3 as its determinant, a Lode angle in radians
        /// within ±30 degrees, and the mean stress. Example: uniaxial sx = 30 gives I1 = 30, J2 =
        /// 300, J3 = 2000, a ratio of −1 and Lode = −30 degrees.
        /// </summary>
        private void invariants(double sx, double sy, double sz, double syz, double sxz, double sxy, out double I1, out double J2, out double Lode, out double P_out)
        {
            double cos3theta; // cosine of 3 theta, where theta is invariant angle (in 3D principal stress space), NOT Lode angle in the deviatoric plane
            double si_m; // mean stress
            I1 = sx + sy + sz;
            si_m = I1 / 3.0;
            J2 = ((sx - sy) * (sx - sy) + (sy - sz) * (sy - sz) + (sz - sx) * (sz - sx)) / 6.0 + sxy * sxy + syz * syz + sxz * sxz;
            double J3 = (sx - si_m) * (sy - si_m) * (sz - si_m) + 2 * sxy * syz * sxz - (sx - si_m) * syz * syz - (sy - si_m) * sxz * sxz - (sz - si_m) * sxy * sxy;

            // Below CONST_EPS the stress is treated as hydrostatic and the angle term set to 0,
            // avoiding a division by a near-zero J2^1.5.
            if (J2 < CONST_EPS)
                cos3theta = 0.0;
            else
            {
                double rt_J2 = Math.Sqrt(J2);
                cos3theta = -1.5 * Math.Sqrt(3) * J3 / Math.Pow(rt_J2, 3);

                // Round-off can push the ratio past ±1, where Math.Asin would return NaN.
                if (Math.Abs(cos3theta) > 1)
                    cos3theta = mysign(1, cos3theta);
            }
            Lode = Math.Asin(cos3theta) / 3.0;
            P_out = si_m;

        }

        /// <summary>
        /// Closed-form principal stresses from the same invariants: the mean plus q·sin of the
        /// angle shifted by +120, 0 and −120 degrees, with q = 2·sqrt(J2/3). Because the angle
        /// stays within ±30 degrees, S1 ≥ S2 ≥ S3. For uniaxial sx = 30: theta = −30 degrees and q
        /// = 20, giving S1 = 30, S2 = 0, S3 = 0.
        /// </summary>
        private void GetPrincipalStresses(double sx, double sy, double sz, double syz, double sxz, double sxy,
        out double S1, out double S2, out double S3)
        {
            double cos3theta; // cosine of 3 theta, where theta is invariant angle (in 3D principal stress space), NOT Lode angle in the deviatoric plane
            double si_m, solt; // mean stress
            solt = (sx + sy + sz) / 3.0;
            si_m = solt;
            double J2 = ((sx - sy) * (sx - sy) + (sy - sz) * (sy - sz) + (sz - sx) * (sz - sx)) / 6.0 + sxy * sxy + syz * syz + sxz * sxz;
            double J3 = (sx - si_m) * (sy - si_m) * (sz - si_m) + 2 * sxy * syz * sxz - (sx - si_m) * syz * syz - (sy - si_m) * sxz * sxz - (sz - si_m) * sxy * sxy;

            if (J2 < CONST_EPS)
                cos3theta = 0.0;
            else
            {
                double rt_J2 = Math.Sqrt(J2);
                cos3theta = -1.5 * Math.Sqrt(3) * J3 / Math.Pow(rt_J2, 3);
                if (Math.Abs(cos3theta) > 1)
                    cos3theta = mysign(1, cos3theta);
            }
            double theta = Math.Asin(cos3theta) / 3.0;
            double q = 2.0 * Math.Sqrt(J2) / Math.Sqrt(3.0);
            double p = 2.0 * Math.PI / 3;
            S1 = solt + q * Math.Sin(theta + p);
            S2 = solt + q * Math.Sin(theta);
            S3 = solt + q * Math.Sin(theta - p);

        }
        /// <summary>
        /// Evaluates the strength factor for one model from I1, sqrt(J2), the Lode angle and the
        /// minor principal stress; 100 is the no-failure ceiling and −1 flags tensile failure.
        /// Returns 1 from the Mohr-Coulomb family, Hoek-Brown and Drucker-Prager branches and 0
        /// from the others.
        /// </summary>
        private int brent_strength_factor(double I1, double rtJ2, double Lode, double sigmin, MaterialStrengthType type, double par1, double par2, double par3,
            double par4, double par5, out double str_fact)
        {
            int i = 0;

            // Limits Lode to ±30 degrees, about ±0.5236 radians.
            if (Lode > 30.00 * (Math.PI / 180.0))
                Lode = 30.00 * (Math.PI / 180.0);
            else if (Lode < -30.00 * (Math.PI / 180.0))
                Lode = -30.00 * (Math.PI / 180.0);

            // Every branch that does not overwrite str_fact leaves this no-failure value of 100.
            double f_magic = 100;                       // initial condition - no failure
            double arg1, arg2, sin_phi, phi;
            str_fact = f_magic;
            switch (type)
            {
                case (MaterialStrengthType.MOHR_COULOMB):
                case (MaterialStrengthType.MOHR_COULOMB_WITH_CAP):
                case (MaterialStrengthType.SOFTENING_HARDENING_MODEL):
                case (MaterialStrengthType.JOINTED_MOHR_COULOMB):
                    {
                        // Tension cut-off: a minor principal stress more negative than −|par3|,
                        // the tensile strength, returns −1.
                        if (sigmin < -1.0 * Math.Abs(par3))
                        {
                            str_fact = -1.0;
                            i = 1; // Failed in Tension
                        }
                        else
                        {
                            if (rtJ2 > 1E-12)
                            {
                                // cohesion is par1, lets call for now
                                phi = devDept.Geometry.Utility.DegToRad(par2);
                                sin_phi = Math.Sin(phi);
                                double cos_phi = Math.Cos(phi);
                                // Mohr-Coulomb in invariant form: capacity c·cosφ + I1·sinφ/3 over
                                // the Lode-dependent demand (cosθ + sinθ·sinφ/√3)·sqrt(J2).
                                // Example: c = 10, φ = 30°, I1 = 30, Lode = −30° and sqrt(J2) =
                                // 17.32 give 13.66 / (0.7217 × 17.32) ≈ 1.09.
                                arg1 = par1 * cos_phi + I1 * sin_phi / 3.0;
                                arg2 = Math.Cos(Lode) + Math.Sin(Lode) * sin_phi / Math.Sqrt(3.0);
                                str_fact = arg1 / (arg2 * rtJ2);

                            }
                            // Factors above 100 are capped, and a sqrt(J2) at or below 1e-12
                            // leaves the initial 100.
                            if (str_fact > 100.0)
                                str_fact = 100;

                            i = 1;
                        }
                        break;
                    }

                case (MaterialStrengthType.HOEK_BROWN):
                    {
                        // Hoek-Brown tensile limit −s·sigci/mb from par2·par3/par1; e.g. s = 1,
                        // sigci = 100 and mb = 10 give −10.
                        if (sigmin < -par2 * par3 / par1)
                        {
                            str_fact = -1.0;
                            i = 1; // Failed in Tension
                        }
                        else
                        {
                            double A = 0;
                            if (rtJ2 > 1E-12)
                            {
                                A = par1 * par3 / 8;
                                double BB = 1 + Math.Tan(Lode) / Math.Sqrt(3.0);
                                double cos_Lode = Math.Cos(Lode);
                                // Example: mb = 10, sigci = 100, s = 1, Lode = 0, I1 = 30 and
                                // sqrt(J2) = 20 give A = 125, BB = 1, arg1 = sqrt(125·145 + 2500)
                                // − 125 ≈ 18.61, and a factor of about 0.93.
                                arg1 = Math.Sqrt(A * (A * BB * BB + 2.0 * I1 / 3.0) + par2 * par3 * par3 / 4.0) - A * BB;
                                arg2 = cos_Lode;
                                str_fact = arg1 / (arg2 * rtJ2);
                            }
                            if (str_fact > 100.0)
                                str_fact = 100;

                            i = 1;
                        }
                        break;
                    }

                case (MaterialStrengthType.GENERALIZED_HOEK_BROWN):
                case (MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN):
                    {
                        double gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a;
                        gen_hb_m = par1;
                        gen_hb_s = par2;
                        gen_hb_comp_strength = par3;
                        gen_hb_a = par4;
                        // sqrt(J2) is floored at 1e-12 so the division below stays finite; this
                        // branch has no tension test and no cap at 100.
                        if (rtJ2 < 1E-12)
                            rtJ2 = 1E-12;


                        // The search starts from [1e-4, 1], is widened by zbracrootF if needed and
                        // bisected to 1e-5; a double.MaxValue from rtbisrootF, meaning no bracket,
                        // passes straight into str_fact.
                        double x1 = 1.0E-4, x2 = 1.0;
                        zbracrootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, ref x1, ref x2);

                        double rtbrootF = rtbisrootF(I1, Lode, gen_hb_m, gen_hb_s, gen_hb_comp_strength, gen_hb_a, x1, x2, 0.00001);
                        str_fact = rtbrootF / rtJ2;

                        break;
                    }
                case (MaterialStrengthType.DRUCKER_PRAGER):
                    {
                        if (sigmin < -1.0 * Math.Abs(par3))
                        {
                            str_fact = -1.0;
                            i = 1; // Failed in Tension
                        }
                        else
                        {
                            if (rtJ2 > 1E-12)
                            {
                                double Q = par2;

                                // Drucker-Prager: (k + q·I1/3)/sqrt(J2); e.g. k = 10, q = 0.5, I1
                                // = 30 and sqrt(J2) = 10 give (10 + 5)/10 = 1.5.
                                str_fact = (par1 + I1 * Q / 3.0) / rtJ2;
                            }
                            if (str_fact > 100.0)
                                str_fact = 100;

                            i = 1;
                        }
                        break;
                    }
                case (MaterialStrengthType.CAM_CLAY):
                {
                    Double M = par1;
                    Double p0 = par2;
                    // Cam clay with p = I1/3: sqrt(|M·p/√3·ln(p0/p)|), where the absolute value
                    // keeps the root real when p exceeds p0. Example: M = 1.2, p = 50 and p0 = 100
                    // give sqrt(34.64·0.6931) ≈ 4.90.
                    str_fact = Math.Sqrt(Math.Abs(M * (I1 / 3.0) / Math.Sqrt(3) * Math.Log(p0 / (I1 / 3.0))));
                }
                break;

                case (MaterialStrengthType.MODIFIED_CAM_CLAY):
                {
                    Double M = par1;
                    Double p0 = par2;
                    // Modified Cam clay: (M²·p·(p0 − p)/3)^0.25; M = 1.2, p = 50 and p0 = 100 give
                    // 1200^0.25 ≈ 5.89. For p above p0 the base is negative and Math.Pow returns
                    // NaN.
                    str_fact = Math.Pow((M*M*(I1/3.0)* (p0-I1/3.0)/3.0), 0.25);
                }
                break;

                // These models leave the initial 100.
                case (MaterialStrengthType.DISCRETE_FUNCTION):
                    break;
                case (MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY):
                    break;
                case (MaterialStrengthType.MANZARI_AND_DAFALIAS):
                    break;
                default:
                    break;
            }
            return i;
        }

        #endregion math routines


        #region NEW HELPER FUNCTION - Used for basic conversion from a BASIC stress tensor into a more proper tensor
        /// <summary>
        /// Point-wise Hoek-Brown helper: stores sigci, mb, s and a, derives the tensile limit, then
        /// gives sig1 at failure for a sig3 and the tangent Mohr-Coulomb friction angle and
        /// cohesion at that point.
        /// </summary>
        private class BCHoekBrown
        {
            private double hb_sigci;
            private double hb_mb;
            private double hb_s;
            private double hb_a;
            private double hb_sigt;
            private double hb_sigc;

            public BCHoekBrown()
            {
            }

            /// <summary>
            /// Initialize the Hoek-Brown criterion parameters.
            /// </summary>
            public void SetCriterion(double sigci, double mb, double s, double a = 0.5)
            {
                hb_sigci = sigci;
                hb_mb = mb;
                hb_s = s;
                hb_a = a;
                // Tensile strength −s·sigci/mb and compressive strength sigci·s^a; e.g. sigci 100,
                // mb 10 and s 1 give −10 and 100.
                hb_sigt = -hb_s * hb_sigci / hb_mb;
                hb_sigc = hb_sigci * Math.Pow(hb_s, hb_a);

            }

            public void GetInstantaneousMC(double sig3, ref double c, ref double phi)
            {
                // Aparam is the slope dσ1/dσ3 of the envelope at sig3, and the tangent line's phi
                // (radians) and cohesion follow from it. Example: sigci 100, mb 10, s 1, a 0.5 and
                // sig3 0 give Aparam 6, phi = asin(5/7) ≈ 45.6° and c = 100/(2·√6) ≈ 20.4.
                double Aparam = 1.0 + hb_a * hb_mb * Math.Pow(hb_mb * sig3 / hb_sigci + hb_s, hb_a - 1.0);

                phi = Math.Asin((Aparam - 1.0) / (Aparam + 1.0));
                double sig1 = GetSig1(sig3);
                c = (sig1 - Aparam * sig3) / (2.0 * Math.Sqrt(Aparam));
            }            

            public double GetSig1(double sig3)
            {
                // Below the tensile limit, with a 1e-9 relative margin, there is no envelope and 0
                // is returned.
                if (sig3 < 0.999999999 * hb_sigt)
                {
                    return 0.0;
                }
                else
                {
                    return hb_sigci * Math.Pow(hb_mb * sig3 / hb_sigci + hb_s, hb_a) + sig3;
                }
            }
        }
        #endregion NEW HELPER FUNCTION - Used for basic conversion from a BASIC stress tensor into a more proper tensor

        /// <summary>
        /// Current-stage accumulators for the six stress components; every add and read passes a
        /// material.
        /// </summary>
        private TensorComponent sxx = new TensorComponent();
        private TensorComponent syy = new TensorComponent();
        private TensorComponent szz = new TensorComponent();
        private TensorComponent syz = new TensorComponent();
        private TensorComponent sxz = new TensorComponent();
        private TensorComponent sxy = new TensorComponent();

        /// <summary>
        /// Reference-stage counterparts, filled by add_reference_stresses and cleared and averaged
        /// by the _reference methods.
        /// </summary>
        private TensorComponent sxx_ref = new TensorComponent();
        private TensorComponent syy_ref = new TensorComponent();
        private TensorComponent szz_ref = new TensorComponent();
        private TensorComponent syz_ref = new TensorComponent();
        private TensorComponent sxz_ref = new TensorComponent();
        private TensorComponent sxy_ref = new TensorComponent();
        /// <summary>
        /// Failure indicators for the current and reference stage, added together with the stresses
        /// and read by get_failure.
        /// </summary>
        private TensorComponent failure = new TensorComponent();
        private TensorComponent failure_ref = new TensorComponent();

        /// <summary>
        /// Current-stage strain accumulators, filled by add_strains.
        /// </summary>
        private TensorComponent exx = new TensorComponent();
        private TensorComponent eyy = new TensorComponent();
        private TensorComponent ezz = new TensorComponent();
        private TensorComponent eyz = new TensorComponent();
        private TensorComponent exz = new TensorComponent();
        private TensorComponent exy = new TensorComponent();

        /// <summary>
        /// Reference-stage strain accumulators, filled by add_reference_strains.
        /// </summary>
        private TensorComponent exx_ref = new TensorComponent();
        private TensorComponent eyy_ref = new TensorComponent();
        private TensorComponent ezz_ref = new TensorComponent();
        private TensorComponent eyz_ref = new TensorComponent();
        private TensorComponent exz_ref = new TensorComponent();
        private TensorComponent exy_ref = new TensorComponent();

        /// <summary>
        /// Flux accumulators, filled by add_seepage or transfer_seepage; the count of flux_x also
        /// drives needs_flux_grad.
        /// </summary>
        private TensorComponent flux_x = new TensorComponent();
        private TensorComponent flux_y = new TensorComponent();

        private TensorComponent flux_x_ref = new TensorComponent();
        private TensorComponent flux_y_ref = new TensorComponent();

        /// <summary>
        /// Hydraulic gradient accumulators, always added alongside the flux values.
        /// </summary>
        private TensorComponent gradient_x = new TensorComponent();
        private TensorComponent gradient_y = new TensorComponent();

        private TensorComponent gradient_x_ref = new TensorComponent();
        private TensorComponent gradient_y_ref = new TensorComponent();

        #region private members defined for use only by tensor
        private double m_stage_pressure;         // Pore pressure for the perturbed/stage results conditions
        private double m_ref_stage_pressure;     //pore pressure for the ref-stage results
        private devDept.Geometry.Point3D data_location;                // The helper function to keep track for vertical gravity with user defined elevation functions
        #endregion private members defined for use only by tensor

    }

}
