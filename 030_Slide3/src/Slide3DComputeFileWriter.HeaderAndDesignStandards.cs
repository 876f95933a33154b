/*
 * Writes three labelled text blocks of an analysis input file, reading settings from the shared
 * `project` and appending lines to the shared writer `fw`. The header method writes one "model
 * description:" block of tab-indented "key: value" lines, with flags written as 1/0 or through
 * YesNoString. The design standards method writes the count of standards and then a fixed-shape
 * record for each one. The anisotropy method writes two 1/0 flags. The design_selection index in
 * the header is a position in the same standards list the design standards method walks, so both
 * depend on that list's order.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Slide3
{
    public partial class Slide3DComputeFileWriter
    {
        /// <summary>
        /// Writes "design standard array:", the count, and then a record per standard: a name line,
        /// a numeric type line, and three factor lines. Each concrete standard class fills the
        /// factor lines with its own values and pads the slots it lacks with literal 1s. Every
        /// branch writes 6, 5 and 10 space-separated fields, so a reader can parse each slot by
        /// position whatever the standard. A standard whose class matches none of the five checks
        /// gets only its name and type lines.
        /// </summary>
        private void write_design_standards()
        {
            DesignStandardSettings design_standard_settings = project.DesignStandardSetting;
            fw.WriteLine("design standard array:");
            fw.WriteLine($"{design_standard_settings.DesignStandards.Count}");
            for (int ds = 0; ds < design_standard_settings.DesignStandards.Count; ds++)
            {
                fw.WriteLine("\tname: "+ design_standard_settings.DesignStandards[ds].Name);
                DesignStandards.DesignStandard db = design_standard_settings.DesignStandards[ds];
                // The type code is taken before the CUSTOM substitution below, so a custom
                // standard is still reported as CUSTOM even though Eurocode-shaped factors follow.
                fw.WriteLine("\tstandard: " + ((int)db.DesignType).ToString());
                // Only the local `db` is reassigned and the stored list entry is unchanged. A
                // custom standard's factor lines therefore carry whatever a newly constructed
                // EurocodeDesignStandard holds, not values read from the stored object.
                if (db.DesignType == DesignStandards.DesignStandardType.CUSTOM)
                    db = new DesignStandards.EurocodeDesignStandard();

                if (db is DesignStandards.EurocodeDesignStandard)
                {
                    // Load line: favourable permanent and variable factors, then the unfavourable
                    // pair. Two 1s pad the line to six slots, the width the BS branch fills with
                    // soil factors.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} 1 1",
                    (db as DesignStandards.EurocodeDesignStandard).PermanentFavourable,
                    (db as DesignStandards.EurocodeDesignStandard).VariableFavourable,
                    (db as DesignStandards.EurocodeDesignStandard).PermanentUnfavourable,
                    (db as DesignStandards.EurocodeDesignStandard).VariableUnfavourable));

                    // Material line, five slots: cohesion, shearing-resistance coefficient,
                    // undrained strength, weight density, material shear strength.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4}",
                        db.EffectiveCohesion,
                        (db as DesignStandards.EurocodeDesignStandard).CoefficientShearingResistance,
                        db.UndrainedStrength,
                        (db as DesignStandards.EurocodeDesignStandard).WeightDensity,
                        db.MaterialShearStrength));

                    // Resistance line, ten slots. The seventh is a fixed 1, the slot the
                    // Australian branch uses for sliding resistance. The last three carry the
                    // resistance, material and load consequence factors.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4} {5} 1 {6} {7} {8}",
                       db.EarthResistance,
                       db.TensilePlateStrength,
                       db.AnchorageShearStrength,
                       db.CompressiveStrength,
                       db.BondStrength,
                       db.SeismicCoefficient,
                       (db as DesignStandards.EurocodeDesignStandard).ConsequenceFactorResistance,
                       (db as DesignStandards.EurocodeDesignStandard).ConsequenceFactorMaterial,
                       (db as DesignStandards.EurocodeDesignStandard).ConsequenceFactorLoad));
                }
                else if (db is DesignStandards.BSDesignStandard)
                {
                    // The cast is done once here. The Eurocode branch above casts again for each
                    // field instead.
                    DesignStandards.BSDesignStandard d = db as DesignStandards.BSDesignStandard;
                    // Six load slots and no padding. The two soil factors come unfavourable first,
                    // which reverses the favourable-then-unfavourable order of the external loads.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4} {5}",
                    d.ExternalDeadFavourable,
                    d.ExternalLiveFavourable,
                    d.ExternalDeadUnfavourable,
                    d.ExternalLiveUnfavourable,
                    d.SoilUnfavourable,
                    d.SoilFavourable));

                    // The fourth slot, where Eurocode writes weight density, is a fixed 1. BS
                    // writes effective friction in the second slot.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} 1 {3}",
                        db.EffectiveCohesion,
                        d.EffectiveFriction,
                        db.UndrainedStrength,
                        db.MaterialShearStrength));

                    // Resistance values fill the first six slots. The four trailing 1s stand in
                    // for the sliding and consequence slots BS does not have.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4} {5} 1 1 1 1",
                       db.EarthResistance,
                       db.TensilePlateStrength,
                       db.AnchorageShearStrength,
                       db.CompressiveStrength,
                       db.BondStrength,
                       db.SeismicCoefficient));

                }
                else if (db is DesignStandards.AASHTODesignStandard)
                {
                    DesignStandards.AASHTODesignStandard d = db as DesignStandards.AASHTODesignStandard;
                    // AASHTO has live rather than variable load factors, written in the same slots
                    // Eurocode uses for its variable ones.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} 1 1",
                    d.PermanentFavourable,
                    d.LiveFavourable,
                    d.PermanentUnfavourable,
                    d.LiveUnfavourable));

                    // No material factors are read from an AASHTO standard: all five material
                    // slots are written as 1.
                    fw.WriteLine("\t1 1 1 1 1");

                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4} {5} 1 1 1 1",
                       db.EarthResistance,
                       db.TensilePlateStrength,
                       db.AnchorageShearStrength,
                       db.CompressiveStrength,
                       db.BondStrength,
                       db.SeismicCoefficient));
                }
                else if (db is DesignStandards.AustralianDesignStandard)
                {
                    DesignStandards.AustralianDesignStandard d = db as DesignStandards.AustralianDesignStandard;
                    // Same load layout as Eurocode, four factors plus two padding 1s.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} 1 1",
                    d.PermanentFavourable,
                    d.VariableFavourable,
                    d.PermanentUnfavourable,
                    d.VariableUnfavourable));

                    // Australian writes only three material values. MaterialShearStrength is not
                    // written, and the last two slots are 1.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} 1 1",
                        db.EffectiveCohesion,
                        d.EffectiveFriction,
                        db.UndrainedStrength));

                    // SlidingResistance occupies the seventh slot, which every other branch writes
                    // as 1. The three consequence slots are 1.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4} {5} {6} 1 1 1",
                       db.EarthResistance,
                       db.TensilePlateStrength,
                       db.AnchorageShearStrength,
                       db.CompressiveStrength,
                       db.BondStrength,
                       db.SeismicCoefficient,
                       d.SlidingResistance));
                }
                else if (db is DesignStandards.CanadianDesignStandard)
                {
                    DesignStandards.CanadianDesignStandard d = db as DesignStandards.CanadianDesignStandard;
                    // Canadian uses live load factors in the variable-factor slots, like AASHTO.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} 1 1",
                    d.PermanentFavourable,
                    d.LiveFavourable,
                    d.PermanentUnfavourable,
                    d.LiveUnfavourable));

                    // As with AASHTO, all five material slots are written as 1.
                    fw.WriteLine("\t1 1 1 1 1");

                    // The single ConsequenceFactor goes into the eighth slot, where Eurocode puts
                    // ConsequenceFactorResistance. The material and load consequence slots stay 1.
                    fw.WriteLine("\t" + string.Format("{0} {1} {2} {3} {4} {5} 1 {6} 1 1",
                       db.EarthResistance,
                       db.TensilePlateStrength,
                       db.AnchorageShearStrength,
                       db.CompressiveStrength,
                       db.BondStrength,
                       db.SeismicCoefficient,
                       d.ConsequenceFactor));
                }
            }
        }


        /// <summary>
        /// Writes the generalized anisotropic options block as two 0/1 flags and ends it with blank
        /// output.
        /// </summary>
        private void write_gen_aniso_advanced_options()
        {
            fw.WriteLine("gen aniso advanced options:");
            // Any joint option other than USE_WEAKEST collapses to 1, so the engine only learns
            // whether the option differs from the default.
            fw.WriteLine("\tga_multijoint_handling: " + (project.genAnisoAdvancedOptions.multiple_joint_option != GeneralizedAnisotropicAdvancedOptions.MultipleJointOption.USE_WEAKEST ? "1" : "0"));
            // Writes 1 when use_base_material_strength is true, under the label
            // ga_consider_weaker_bedding.
            fw.WriteLine("\tga_consider_weaker_bedding: " + (project.genAnisoAdvancedOptions.use_base_material_strength ? "1" : "0"));
            // Passing "\n" to WriteLine emits that character plus the writer's own line
            // terminator, so this leaves more than one empty line after the block.
            fw.WriteLine("\n");
        }

      

        /// <summary>
        /// Writes the whole "model description:" block in a fixed key order, ending with an empty
        /// line. Several keys appear only under conditions: the seismic orientation keys, the
        /// symmetry points and the advanced groundwater keys. A reader therefore cannot assume a
        /// constant line count.
        /// </summary>
        private void write_header()
        {
            AnalysisSettings analysis_settings = project.AnalysisSetting;



            FileVersionInfo version_info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string version = string.Format("{0}.{1}{2}{3}",
                         version_info.FileMajorPart,
                         version_info.FileMinorPart,
                         version_info.FileBuildPart,
                         version_info.FilePrivatePart);

            // Maps the unit system to a label. Any unit system not listed leaves the label empty,
            // and the line then reads "units: " with nothing after it.
            string units = "";
            switch (analysis_settings.Units.Unit_System)
            {
                case LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA:
                    units = "MPa";
                    break;
                case LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA:
                    units = "kPa";
                    break;
                case LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_TONNES:
                    units = "tonnes/m2";
                    break;
                case LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_TONS:
                    units = "tons/ft2";
                    break;
                case LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_KSF:
                    units = "ksf";
                    break;
                case LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_PSF:
                    units = "psf";
                    break;
                default:
                    units = "";
                    break;
            }
            fw.WriteLine("model description:");
            fw.WriteLine("\tversion: " + version);
            // Key and value are written in two calls, producing one line.
            fw.Write("\tunits: ");
            fw.WriteLine(units);
            // The pore fluid unit weight comes from the groundwater settings, not the analysis
            // settings.
            fw.WriteLine("\tgammaw: " + project.GWSetting.PoreFluidWeight.ToString());
            fw.WriteLine("\tbishop: " + YesNoString(analysis_settings.is_bishop));
            fw.WriteLine("\tjanbu: " + YesNoString(analysis_settings.is_janbu));
            fw.WriteLine("\tspencer: " + YesNoString(analysis_settings.is_spencer));
            fw.WriteLine("\tgle: " + YesNoString(analysis_settings.is_gle));
            // Iteration count, tolerance and column count are written as their default ToString
            // text.
            fw.WriteLine("\titerations: " + analysis_settings.MaxIterations.ToString());
            fw.WriteLine("\ttolerance: " + analysis_settings.Tolerance.ToString());
            fw.WriteLine("\tcolumnsx: " + analysis_settings.NumColumns.ToString());
            // Both lambda values are always written as the literal 0.0, regardless of project
            // settings.
            fw.WriteLine("\tlambdaxy: 0.0");
            fw.WriteLine("\tlambdayx: 0.0");

            // Each surface filter is written as a pair: a 0/1 enable flag and its value. The value
            // is written even when the flag is 0.
            fw.WriteLine("\tcheck_minelevation: " + (project.SurfOptions.is_min_elevation ? "1" : "0"));
            fw.WriteLine("\tminelevation: " + this.project.SurfOptions.min_elevation.ToString());
            fw.WriteLine("\tcheck_maxelevation: " + (project.SurfOptions.is_max_elevation ? "1" : "0"));
            fw.WriteLine("\tmaxelevation: " + this.project.SurfOptions.max_elevation.ToString());
            fw.WriteLine("\tcheck_mindepth: " + (project.SurfOptions.is_min_depth ? "1" : "0"));
            fw.WriteLine("\tmindepth: " + this.project.SurfOptions.min_depth.ToString());
            fw.WriteLine("\tcheck_maxdepth: " + (project.SurfOptions.is_max_depth ? "1" : "0"));
            fw.WriteLine("\tmaxdepth: " + this.project.SurfOptions.max_depth.ToString());
            fw.WriteLine("\tcheck_minvolume: " + (project.SurfOptions.is_min_volume ? "1" : "0"));
            fw.WriteLine("\tminvolume: " + this.project.SurfOptions.min_volume.ToString());
            fw.WriteLine("\tcheck_maxvolume: " + (project.SurfOptions.is_max_volume ? "1" : "0"));
            fw.WriteLine("\tmaxvolume: " + this.project.SurfOptions.max_volume.ToString());
            fw.WriteLine("\tcheck_minweight: " + (project.SurfOptions.is_min_weight ? "1" : "0"));
            fw.WriteLine("\tminweight: " + this.project.SurfOptions.min_weight.ToString());
            fw.WriteLine("\tcheck_maxweight: " + (project.SurfOptions.is_max_weight ? "1" : "0"));
            fw.WriteLine("\tmaxweight: " + this.project.SurfOptions.max_weight.ToString());



            // The interslice function type is written as its underlying enum integer.
            fw.WriteLine("\tglefunc: " + ((int)analysis_settings.intersliceFunctionType).ToString());
            // Surface type and search method use strings built by the surface options object
            // itself.
            fw.WriteLine("\tsurface_type: " + project.SurfOptions.surfaceTypeToComputeString());
            fw.WriteLine("\tsearch_method: " + project.SurfOptions.searchMethodToComputeString());
            fw.WriteLine("\toutput: " + YesNoString(project.ShowOutput));
            fw.WriteLine("\text_composite_surfaces: " + YesNoString(project.SurfOptions.composite_surfaces));
            fw.WriteLine("\tweak_layers_active: " + YesNoString(project.SurfOptions.weak_layers_active));
            // The weak layer handling mode is written as the file label EnumViewConverter gives
            // for the enum value, not as an integer.
            fw.WriteLine("\tweak_layer_handling: " + LORRAVIA.EnumViewConverter.GetEnumFileLabel(project.SurfOptions.weak_layer_handling));
            fw.WriteLine("\tweak_layer_extrapolate: " + YesNoString(project.SurfOptions.weak_layer_extrapolate));

            // IndexOf returns the selected standard's position in the same list
            // write_design_standards writes in order. That position identifies which written
            // record is selected.
            fw.WriteLine("\tdesign_selection: " + project.DesignStandardSetting.DesignStandards.IndexOf(project.DesignStandardSetting.SelectedDesignStandard).ToString());
            fw.WriteLine("\tsinglesource: " + project.DesignStandardSetting.SingleFactor.ToString());
            fw.WriteLine("\tapply_permanent_loading_factor: " + project.DesignStandardSetting.ApplyPermanentLoadingFactor.ToString());
            // Here DUNCAN_WRIGHT_WONG gives 1 and any other method 0, the opposite polarity of
            // seismic_interpolation_method below.
            fw.WriteLine("\trdd_interpolation_method: " + (project.GWSetting.UndrainedStrengthInterpolationMethod == GroundwaterSettings.UndrainedStrengthInterpolation.DUNCAN_WRIGHT_WONG ? "1" : "0"));

            //seismic
            fw.WriteLine("\tseismic_orientation: " + ((int)project.SeismicLoad.SeismicType).ToString());
            // The orientation type decides which keys follow. Trend/plunge writes degrees and a
            // coefficient, vector writes X/Y/Z and a coefficient, and any other type writes
            // separate horizontal and vertical coefficients with no seismic_coefficient key.
            if (project.SeismicLoad.SeismicType == SlideSeismicLoading.SeismicOrientationType.TREND_PLUNGE)
            {
                fw.WriteLine("\tseismic_trend: " + project.SeismicLoad.Orientation.DegTrend.ToString());
                fw.WriteLine("\tseismic_plunge: " + project.SeismicLoad.Orientation.DegPlunge.ToString());
                fw.WriteLine("\tseismic_coefficient: " + project.SeismicLoad.SeismicCoefficient.ToString());
            }
            else if (project.SeismicLoad.SeismicType == SlideSeismicLoading.SeismicOrientationType.VECTOR)
            {
                fw.WriteLine("\tseismic_X: " + project.SeismicLoad.Orientation.X.ToString());
                fw.WriteLine("\tseismic_Y: " + project.SeismicLoad.Orientation.Y.ToString());
                fw.WriteLine("\tseismic_Z: " + project.SeismicLoad.Orientation.Z.ToString());
                fw.WriteLine("\tseismic_coefficient: " + project.SeismicLoad.SeismicCoefficient.ToString());
            }
            else
            {
                fw.WriteLine("\tseismic_horz: " + project.SeismicLoad.HorzCoefficient.ToString());
                fw.WriteLine("\tseismic_vert: " + project.SeismicLoad.VertCoefficient.ToString());
            }
            // These seismic keys are written for every orientation type.
            fw.WriteLine("\tseismic_compute_ky: " + (project.SeismicLoad.IsComputeKY ? "1" : "0"));
            fw.WriteLine("\tseismic_target_fs: " + project.SeismicLoad.TargetFS.ToString());
            // Reads the property as spelled on the seismic loading object.
            fw.WriteLine("\tseismic_pseudostatic: " + (project.SeismicLoad.StagedPsuedostaticStrength ? "1" : "0"));
            fw.WriteLine("\tseismic_pseudostatic_method: " + ((int)project.SeismicLoad.PsuedostaticStrengthType).ToString());
            fw.WriteLine("\tseismic_stage2: " + (project.SeismicLoad.IsLoadExcessPP ? "1" : "0"));
            // As with the joint option, any interpolation method other than DUNCAN_WRIGHT_WONG is
            // written as 1.
            fw.WriteLine("\tseismic_interpolation_method: " + (project.SeismicLoad.SeismicUndrainedStrengthInterpolationMethod != SlideSeismicLoading.SeismicUndrainedStrengthInterpolation.DUNCAN_WRIGHT_WONG ? "1" : "0"));

            //advanced slope
            fw.WriteLine("\tcheck_max_columns_base_tension: " + (project.AnalysisSetting.is_max_columns_with_base_tension ? "1" : "0"));
            // The base tension limit value is written even when its check flag is 0.
            fw.WriteLine("\tmax_columns_base_tension: " + project.AnalysisSetting.max_columns_with_base_tension_percent.ToString());
            fw.WriteLine("\tzero_shear_check: " + (project.AnalysisSetting.is_zero_shear_when_base_tension ? "1" : "0"));
            // The lambda and FS iteration limits below follow the same flag-then-value pairing,
            // with the value always written.
            fw.WriteLine("\tcheck_max_base_angle: " + (project.AnalysisSetting.is_max_base_angle ? "1" : "0"));
            fw.WriteLine("\tmax_base_angle: " + project.AnalysisSetting.max_base_angle.ToString());
            fw.WriteLine("\tcheck_min_lambda: " + (project.AnalysisSetting.is_min_lambda ? "1" : "0"));
            fw.WriteLine("\tmin_lambda: " + project.AnalysisSetting.min_lambda.ToString());
            fw.WriteLine("\tcheck_max_lambda: " + (project.AnalysisSetting.is_max_lambda ? "1" : "0"));
            fw.WriteLine("\tmax_lambda: " + project.AnalysisSetting.max_lambda.ToString());
            fw.WriteLine("\tcheck_min_fs_iter: " + (project.AnalysisSetting.is_min_iteration_FS ? "1" : "0"));
            fw.WriteLine("\tmin_fs_iter: " + project.AnalysisSetting.min_iteration_FS.ToString());
            fw.WriteLine("\tcheck_max_fs_iter: " + (project.AnalysisSetting.is_max_iteration_FS ? "1" : "0"));
            fw.WriteLine("\tmax_fs_iter: " + project.AnalysisSetting.max_iteration_FS.ToString());
            // The initial trial FS has no enable flag and is always written.
            fw.WriteLine("\tinit_trial_fs: " + project.AnalysisSetting.init_trial_FS.ToString());
            fw.WriteLine("\tcheck_failure_dir_trend: " + (project.AnalysisSetting.is_failure_direction_trend ? "1" : "0"));
            fw.WriteLine("\tfailure_dir_trend: " + project.AnalysisSetting.failure_direction_trend.ToString());
            fw.WriteLine("\tcheck_force_failure_dir_trend: " + (project.AnalysisSetting.is_force_failure_direction_trend ? "1" : "0"));
            fw.WriteLine("\tforce_failure_dir_trend: " + project.AnalysisSetting.force_failure_direction_trend.ToString());
            // Both flags are read through `this.project`, the same object as `project` elsewhere.
            fw.WriteLine("\tcheck_translate_to_origin: " + (this.project.AnalysisSetting.is_translate_to_origin_precision ? "1" : "0"));
            fw.WriteLine("\tuse_new_center_adjust: " + (this.project.AnalysisSetting.use_adjusted_center_of_rotation ? "1" : "0"));

            //stat data for overall probablistic
            fw.WriteLine("\tis_probabilistic: " + (project.StatsSetting.is_probabilistic ? "1" : "0"));
            // The sampling method is written as its enum file label. The sample count is written
            // even when probabilistic analysis is off.
            fw.WriteLine("\tis_sensitivity: " + (project.StatsSetting.is_sensitivity ? "1" : "0"));
            fw.WriteLine("\tsampling_method: " + LORRAVIA.EnumViewConverter.GetEnumFileLabel(project.StatsSetting.sampling_method));
            fw.WriteLine("\tnum_samples: " + project.StatsSetting.num_samples.ToString());
            fw.WriteLine("\toverall_probabilistic: " + (project.StatsSetting.IsOverallSlope() ? "1" : "0"));



            fw.WriteLine("\tmultimin_probabilistic: " + (project.StatsSetting.IsMultipleMinima() ? "1" : "0"));
            // The filter flag is 1 only when multiple-minima analysis is also on, so an enabled
            // filter alone writes 0. The cutoff value is written either way.
            fw.WriteLine("\tmultimin_filter: " + ((project.StatsSetting.IsMultipleMinima() && project.StatsSetting.is_filter_minima) ? "1" : "0"));
            fw.WriteLine("\tmultimin_cutoff: " + project.StatsSetting.FilterFSAbove.ToString());
            fw.WriteLine("\tis_symmetric_model: " + (project.AnalysisSetting.is_symmetric_model ? "1" : "0"));

            // The two symmetry points are written only for a symmetric model, each as X Y Z
            // separated by spaces.
            if (project.AnalysisSetting.is_symmetric_model)
            {
                fw.WriteLine("\tsymmetric_point1: " + project.AnalysisSetting.symmetry_point1.X.ToString() + " "
                + project.AnalysisSetting.symmetry_point1.Y.ToString() + " " + project.AnalysisSetting.symmetry_point1.Z.ToString());
                fw.WriteLine("\tsymmetric_point2: " + project.AnalysisSetting.symmetry_point2.X.ToString() + " "
                + project.AnalysisSetting.symmetry_point2.Y.ToString() + " " + project.AnalysisSetting.symmetry_point2.Z.ToString());
            }



            // These algorithm switches are always written as "yes", independent of project
            // settings.
            fw.WriteLine("\tuse_new_disc_algo: yes");
            fw.WriteLine("\tuse_new_srch_algo: yes");
            fw.WriteLine("\tuse_strict_surface_filtering: yes");

            fw.WriteLine("\tuse_new_wklyr_sampling: yes");


            //advanced options
            fw.WriteLine("\tadvanced_options: " + (YesNoString(this.project.GWSetting.IsAdvancedGW)));
            // The method type and rapid drawdown method, both as enum integers, are written only
            // when advanced groundwater is enabled.
            if(this.project.GWSetting.IsAdvancedGW==true)
            {
                fw.WriteLine("\tadvanced_options_type: " + ((int)this.project.GWSetting.AdvancedGWMethod).ToString());
                fw.WriteLine("\tadvanced_options_rdd_method: " + ((int)this.project.GWSetting.RapidDrawdownMethod).ToString());
            }

            // Writes 1 when slip surface discretization errors are to be ignored.
            fw.WriteLine("\tskip_errors: " + (this.project.AnalysisSetting.ignore_slip_surface_disc_errors ? "1" : "0"));

            // The empty line closes the model description block.
            fw.WriteLine();
        }
    }
}
