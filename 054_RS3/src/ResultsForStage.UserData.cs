/*
 * Resolves the value of one named user-data variable for a solid element at the current stage. The
 * value comes either from the stored solid results or from the element's material and the project
 * settings. Results first turns the name into a variable and a stage type. If that variable maps
 * to a regular solid result type, the value is read from Solids.getDataValue together with the
 * element's extra-elastic flag from Cache. Otherwise a large switch reads the property from the
 * material's hydraulic, strength or stiffness object, or from the element location, the project
 * groundwater settings or the mesh quality list. When the property does not apply to the
 * material's model or options, double.MaxValue comes back as a not-applicable marker.
 */
using devDept.Geometry;

using System.Collections.Generic;
using System.Linq;

using LORRAVIA;


namespace RS3
{
    public partial class ResultsForStage
    {
        /// <summary>
        /// gets a the value of a varName at a given elementID and pointIndex , index will 0 index, i.e. 0 is the first index,
        /// meaning that it will be 1 less than what is listed in the file.
        /// You will need to get the elementID from the loaded mesh in the .f3dat, because the fem mesh may have it's own element iD system
        /// </summary>
        /// <param name="elementID">the elementID (1-base number) from the elements loaded material data</param>
        /// <param name="pointIndex">the index of the point to get data for, should be 0 for 4 noded tet, 4 or 10 for 10 noded tet or ulong.MaxValue for center point</param>
        /// <param name="varName">the name of the var</param>
        public double getUserDataVarValue(int elementID, ulong pointIndex, MaterialData material, string varName)
        {
            // double.MaxValue is the not-applicable marker. Each case below assigns v only when
            // its conditions hold and otherwise leaves it untouched, so the marker reaches the
            // caller. Callers must test for this exact value rather than for zero or NaN, because
            // zero is a legitimate result for many of these properties (for example a location
            // coordinate or a cohesion).
            double v = double.MaxValue;

            // varInfo is a pair. Item1 is the user-data variable parsed from varName, and Item2 is
            // its stage type. Item1 is mapped to a solid result type just below and is also the
            // value the material switch dispatches on. Item2 only matters when no solid result
            // type applies.
            var varInfo = Results.getUserDataVarType(varName);

            // The sample point is resolved before any dispatch, for every variable. Only the
            // LOC_X, LOC_Y and LOC_Z cases read it, so the geometry lookups below run on each call
            // whatever the requested variable is, including calls that end in the Solids lookup.
            Point3D pt;
            // ulong.MaxValue asks for the element centre instead of a single node. Any other value
            // is used directly as a mesh point index in the else branch.
            if (pointIndex == ulong.MaxValue)
            {
                // The element ID is 1-based, so one is subtracted before asking the mesh for the
                // element's vertex indices at the current stage. Passing the ID unchanged would
                // read the following element's vertices, or run past the last element.
                IReadOnlyList<int> meshVerts = Cache.Project.RS3ModelGraph.FEMeshNode.Msh.GetElementAtStage(elementID - 1, CurrentStage);

                // The centre is the arithmetic mean of the coordinates of every vertex index the
                // mesh returns. For a 4-node tetrahedron at (0,0,0), (4,0,0), (0,4,0) and (0,0,4),
                // the running sum becomes (4,4,4), and dividing by the count of 4 gives (1,1,1).
                pt = new Point3D(0, 0, 0);
                for (int i = 0; i < meshVerts.Count; i++)
                {
                    // Each vertex index is widened to ulong because Cache.getMeshPoint takes the
                    // same index type as the pointIndex parameter. Every vertex contributes once,
                    // with equal weight.
                    pt = pt + Cache.getMeshPoint((ulong)meshVerts[i]);
                }
                // Dividing the accumulated sum by the number of vertices turns it into the mean
                // position. The divisor is the size of the same list that was summed, so the two
                // always agree.
                pt = pt / meshVerts.Count;
            }
            else
            {
                // Here pointIndex is handed straight to Cache.getMeshPoint and is treated as a
                // mesh point index. It is not looked up through the element's vertex list, so the
                // elementID plays no part in this path's location.
                pt = Cache.getMeshPoint(pointIndex);
            }

            // A user variable that corresponds to a stored solid result comes back as that result
            // type. TOTAL_DATA_TYPES is the value meaning no such result exists. That value sends
            // control into the material-property switch instead of the Solids lookup at the end of
            // the method.
            ResultsSolidsMetaData.SOLID_DATA_TYPES type = Results.userDataVarToNonUserDataType(varInfo.Item1);
            // The test is on the mapped result type, not on the stage type. A variable that maps
            // to a stored result is therefore read from Solids whatever its Item2 says.
            if (type == ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
            {
                // Stage types other than THIS reach the default at the end of this switch and
                // return the marker.
                switch (varInfo.Item2)
                {
                    // Only stage type THIS reaches the per-variable switch. Every property below
                    // is evaluated for CurrentStage, through the AtStage accessors where the
                    // material class offers them.
                    case Results.DataStageType.THIS:
                        // userVar is Item1 under a shorter name. The permeability case below
                        // switches on varInfo.Item1 directly, which is the same value.
                        Results.UserDataSolidVars userVar = varInfo.Item1;
                        switch (userVar)
                        {
                            // Unit weight is reported only when the initial element loading
                            // includes body force, meaning body force only or both field and body.
                            // For any other loading choice the marker is returned, even though the
                            // material still has a unit weight.
                            case Results.UserDataSolidVars.MAT_UNIT_WEIGHT:
                                if (material.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY || material.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY)
                                {
                                    // UnitWeightToUse decides which of the material's unit-weight
                                    // inputs applies. This method only forwards that choice and
                                    // does not inspect the inputs itself.
                                    v = material.InitialConditions.UnitWeightToUse();
                                }
                                break;
                            // The three location cases read the point resolved at the top of the
                            // method. That point is either the node's coordinates or the vertex
                            // mean when pointIndex is ulong.MaxValue. No material condition
                            // applies, so these cases always return a coordinate.
                            case Results.UserDataSolidVars.LOC_X:
                                v = pt.X;
                                break;
                            case Results.UserDataSolidVars.LOC_Y:
                                v = pt.Y;
                                break;
                            case Results.UserDataSolidVars.LOC_Z:
                                v = pt.Z;
                                break;
                            // Pore fluid weight is a project-wide groundwater setting. It is
                            // returned for every material, element and stage without any
                            // condition, so it never yields the marker.
                            case Results.UserDataSolidVars.WATER_UNIT_WEIGHT:
                                v = Cache.Project.GWSetting.PoreFluidWeight;
                                break;
                            // The three permeability components share one body. It queries the
                            // whole tensor once, and the inner switch then picks the component
                            // that was requested.
                            case Results.UserDataSolidVars.PERM_X:
                            case Results.UserDataSolidVars.PERM_Y:
                            case Results.UserDataSolidVars.PERM_Z:
                                // The groundwater method is resolved for the current stage through
                                // RS3GroundwaterSettings here. The K, MV and other hydraulic cases
                                // below read GWSetting.Method directly, so a stage-dependent
                                // method setting can make these cases and those disagree.
                                LORRAVIA.GWMethod gwMethod = RS3GroundwaterSettings.GetGWMethod(Cache.Project.GWSetting, this.CurrentStage);
                                // Permeability components apply only to steady-state or transient
                                // groundwater analyses. Any other method skips the block and falls
                                // to the outer break, which returns the marker.
                                if (gwMethod == LORRAVIA.GWMethod.GW_STEADYSTATE || gwMethod == LORRAVIA.GWMethod.GW_TRANSIENT)
                                {
                                    double perm_x;
                                    double perm_y;
                                    double perm_z;
                                    double k1;
                                    double k2k1Ratio;
                                    double k3k1Ratio;

                                    // getPermeabilityTensorAtStage fills all six outputs using the
                                    // project's analysis units. When it returns false, every
                                    // output is set to the marker in the block below. PERM_X,
                                    // PERM_Y and PERM_Z then report double.MaxValue exactly as an
                                    // unsupported variable would, so callers cannot tell the two
                                    // situations apart.
                                    if (!material.Hydraulic.getPermeabilityTensorAtStage(CurrentStage, Cache.Project.AnalysisSetting.Units, out perm_x, out perm_y, out perm_z, out k1, out k2k1Ratio, out k3k1Ratio))
                                    {
                                        perm_x = double.MaxValue;
                                        perm_y = double.MaxValue;
                                        perm_z = double.MaxValue;
                                        k1 = double.MaxValue;
                                        k2k1Ratio = double.MaxValue;
                                        k3k1Ratio = double.MaxValue;
                                    }

                                    // Only the three permeability members can reach this switch,
                                    // through the stacked case labels above. Exactly one branch
                                    // therefore assigns v. The k1 and ratio outputs are computed
                                    // but not used here.
                                    switch (varInfo.Item1)
                                    {
                                        case Results.UserDataSolidVars.PERM_X:
                                            v = perm_x;
                                            break;
                                        case Results.UserDataSolidVars.PERM_Y:
                                            v = perm_y;
                                            break;
                                        case Results.UserDataSolidVars.PERM_Z:
                                            v = perm_z;
                                            break;
                                    }
                                    // This break leaves the outer permeability case from inside
                                    // the if. The break after the closing brace handles the path
                                    // where the groundwater method did not qualify. Both end at
                                    // the same place.
                                    break;
                                }
                                break;
                            // Porosity is returned only when the material's IsPorosity choice is
                            // POROSITY. A material configured with the other input choice returns
                            // the marker for this variable.
                            case Results.UserDataSolidVars.POROSITY:
                                var ph = material.Hydraulic;
                                if (ph.IsPorosity == MaterialData.UnitWeightPorosity.POROSITY)
                                {
                                    v = ph.Porosity;
                                }
                                break;
                            // Void ratio is guarded by the same IsPorosity == POROSITY test as the
                            // POROSITY case. The two are therefore reported together or not at
                            // all, and a material with the void-ratio choice returns the marker
                            // for both.
                            case Results.UserDataSolidVars.VOID_RATIO:
                                var hd = material.Hydraulic;
                                if (hd.IsPorosity == MaterialData.UnitWeightPorosity.POROSITY)
                                {
                                    v = hd.VoidRatio;
                                }
                                break;
                            // The isotropic K value needs three things: steady-state or transient
                            // groundwater, a non-custom hydraulic model, and the void-ratio input
                            // choice. Any unmet condition returns the marker.
                            case Results.UserDataSolidVars.K:
                                if (Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT)
                                {
                                    HydraulicData psm = material.Hydraulic;
                                    // IsCustom on the model and the void-ratio choice are checked
                                    // together. With a custom model the value is withheld even if
                                    // the input choice matches.
                                    if (!psm.Model.IsCustom && psm.IsPorosity == MaterialData.UnitWeightPorosity.VOID_RATIO)
                                    {
                                        // PermeabilityAtStage is the same accessor the K1 case
                                        // uses below. Which variable reports it depends only on
                                        // the gates around each call.
                                        v = psm.PermeabilityAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // K1 and the two ratio cases are gated only on the hydraulic method
                            // type being transversely isotropic or orthotropic. Unlike K and the
                            // permeability components, they do not check the groundwater method,
                            // so they can return values in analyses without groundwater.
                            case Results.UserDataSolidVars.K1:
                                var psm1 = material.Hydraulic;
                                // Any other hydraulic method type, such as an isotropic one,
                                // returns the marker for K1, while the K case may report the same
                                // PermeabilityAtStage value under its own conditions.
                                if (psm1.MethodType == HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC || psm1.MethodType == HydraulicData.HydraulicMethodType.ORTHOTROPIC)
                                {
                                    v = psm1.PermeabilityAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.K2_K1:
                                var psmK2 = material.Hydraulic;
                                if (psmK2.MethodType == HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC || psmK2.MethodType == HydraulicData.HydraulicMethodType.ORTHOTROPIC)
                                {
                                    // The ratio is taken at the current stage, so staged changes
                                    // to the material are reflected. The K3/K1 case that follows
                                    // mirrors this one with K3K1RatioAtStage.
                                    v = psmK2.K2K1RatioAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.K3_K1:
                                var psmK3 = material.Hydraulic;
                                if (psmK3.MethodType == HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC || psmK3.MethodType == HydraulicData.HydraulicMethodType.ORTHOTROPIC)
                                {
                                    v = psmK3.K3K1RatioAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.MV:
                                // MV is reported only for fully transient groundwater in an
                                // uncoupled analysis. Steady-state transient groundwater or
                                // any other analysis method returns the marker.
                                if (Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT && Cache.Project.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.UNCOUPLED)
                                {
                                    HydraulicData psm = material.Hydraulic;

                                    // The value is read at CurrentStage, so a material whose MV
                                    // changes between stages reports the stage-specific value.
                                    v = material.Hydraulic.MVAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.WC_SAT:
                                // The saturated water content has the same fully-transient
                                // uncoupled requirement as MV, and additionally needs a
                                // non-custom hydraulic model.
                                if (Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT && Cache.Project.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.UNCOUPLED && !material.Hydraulic.Model.IsCustom)
                                {
                                    // WCSatAtStage here and WCResAtStage in the next case sit
                                    // behind the same three conditions. The saturated and residual
                                    // water contents are therefore always reported as a pair.
                                    v = material.Hydraulic.WCSatAtStage(this.CurrentStage);
                                }
                                break;
                            // The residual water content is gated exactly like the saturated one:
                            // fully transient groundwater, an uncoupled analysis and a non-custom
                            // hydraulic model.
                            case Results.UserDataSolidVars.WC_RES:
                                if (Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT && Cache.Project.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.UNCOUPLED && !material.Hydraulic.Model.IsCustom)
                                {
                                    v = material.Hydraulic.WCResAtStage(this.CurrentStage);
                                }
                                break;
                            // The Brooks-Corey parameters need steady-state or transient
                            // groundwater and a hydraulic model whose runtime type is
                            // BrooksCoreyModel. Any other model type returns the marker for the
                            // pore size index and the bubbling pressure.
                            case Results.UserDataSolidVars.PORE_SIZE_IND:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is BrooksCoreyModel)
                                {
                                    // The 'as' cast cannot yield null here, because the 'is' test
                                    // on the same Model object in the condition has just passed.
                                    v = (material.Hydraulic.Model as BrooksCoreyModel).PoreSizeIndexAtStage(this.CurrentStage);
                                }
                                break;
                            // The bubbling pressure follows the same two-part test as the pore
                            // size index. A Brooks-Corey model in a project with no steady-state
                            // or transient groundwater still returns the marker.
                            case Results.UserDataSolidVars.BUBBLING_PRESSURE:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is BrooksCoreyModel)
                                {
                                    v = (material.Hydraulic.Model as BrooksCoreyModel).BubblingPressureAtStage(this.CurrentStage);
                                }
                                break;
                            // The three Fredlund-Xing cases follow the Brooks-Corey pattern. Each
                            // checks the groundwater method, then tests the runtime type of the
                            // hydraulic model before casting and reading the stage value.
                            case Results.UserDataSolidVars.FRED_XING_A:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is FredlundXingModel)
                                {
                                    // Parameter a is read at CurrentStage. The b and c cases below
                                    // differ only in the accessor they call.
                                    v = (material.Hydraulic.Model as FredlundXingModel).FredXingAAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.FRED_XING_B:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is FredlundXingModel)
                                {
                                    v = (material.Hydraulic.Model as FredlundXingModel).FredXingBAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.FRED_XING_C:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is FredlundXingModel)
                                {
                                    v = (material.Hydraulic.Model as FredlundXingModel).FredXingCAtStage(this.CurrentStage);
                                }
                                break;
                            // Air entry pressure is offered by three hydraulic models. The if/else
                            // chain tests the model type in turn. The matching model reports its
                            // value only when its own UseAirEntryPressure flag is set. Other
                            // models, or the flag being off, return the marker.
                            case Results.UserDataSolidVars.AIR_ENTRY_PRESSURE:
                                if (Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT)
                                {
                                    // The type tests are mutually exclusive, so at most one branch
                                    // runs. The order of the chain has no effect on the result.
                                    if (material.Hydraulic.Model is FredlundXingModel)
                                    {
                                        FredlundXingModel model = material.Hydraulic.Model as FredlundXingModel;

                                        // With UseAirEntryPressure off, the Fredlund-Xing model
                                        // returns the marker even though the model matched.
                                        if (model.UseAirEntryPressure)
                                        {
                                            v = model.AirEntryPressureAtStage(this.CurrentStage);
                                        }
                                    }
                                    else if (material.Hydraulic.Model is GardnerModel)
                                    {
                                        // The Gardner branch mirrors the Fredlund-Xing branch,
                                        // including the UseAirEntryPressure gate on its own model
                                        // object.
                                        GardnerModel model = material.Hydraulic.Model as GardnerModel;
                                        if (model.UseAirEntryPressure)
                                        {
                                            v = model.AirEntryPressureAtStage(this.CurrentStage);
                                        }
                                    }
                                    else if (material.Hydraulic.Model is VanGenuchtenModel)
                                    {
                                        // The Van Genuchten branch is the third and last model
                                        // that offers air entry pressure. Other hydraulic models
                                        // fall through all three tests.
                                        VanGenuchtenModel model = material.Hydraulic.Model as VanGenuchtenModel;
                                        if (model.UseAirEntryPressure)
                                        {
                                            v = model.AirEntryPressureAtStage(this.CurrentStage);
                                        }
                                    }
                                }
                                break;
                            // The two Gardner cases need steady-state or transient groundwater and
                            // a GardnerModel instance. They read the a and n parameters at the
                            // current stage.
                            case Results.UserDataSolidVars.GARDNER_A:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is GardnerModel)
                                {
                                    v = (material.Hydraulic.Model as GardnerModel).GardnerAAtStage(this.CurrentStage);
                                }
                                break;
                            // n uses the same gate as a, so either both Gardner parameters are
                            // reported or neither is.
                            case Results.UserDataSolidVars.GARDNER_N:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is GardnerModel)
                                {
                                    v = (material.Hydraulic.Model as GardnerModel).GardnerNAtStage(this.CurrentStage);
                                }
                                break;
                            // The Van Genuchten alpha and n cases share the groundwater and
                            // model-type gate. The m case below adds one more flag.
                            case Results.UserDataSolidVars.VAN_GENUCHTEN_ALPHA:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is VanGenuchtenModel)
                                {
                                    v = (material.Hydraulic.Model as VanGenuchtenModel).VanGnuAlphaAtStage(this.CurrentStage);
                                }
                                break;
                            // n is read with VanGnuNAtStage under the same gate as alpha.
                            case Results.UserDataSolidVars.VAN_GENUCHTEN_N:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is VanGenuchtenModel)
                                {
                                    v = (material.Hydraulic.Model as VanGenuchtenModel).VanGnuNAtStage(this.CurrentStage);
                                }
                                break;
                            // The m exponent is reported only when the model's UseCustomM flag is
                            // set. Without it the marker is returned even for a Van Genuchten
                            // model in a groundwater analysis.
                            case Results.UserDataSolidVars.VAN_GENUCHTEN_M:
                                if ((Cache.Project.GWSetting.Method == GWMethod.GW_STEADYSTATE || Cache.Project.GWSetting.Method == GWMethod.GW_TRANSIENT) && material.Hydraulic.Model is VanGenuchtenModel)
                                {
                                    VanGenuchtenModel model = material.Hydraulic.Model as VanGenuchtenModel;
                                    // UseCustomM is checked only after the cast, which is valid
                                    // because the 'is' test in the outer condition has passed.
                                    if (model.UseCustomM)
                                    {
                                        v = model.VanGnuMAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Peak friction angle is read from whichever strength class matches
                            // StrengthType. The empty cases at the top return the marker for the
                            // listed models, just as the default does for any type not named.
                            case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                                switch (material.StrengthType)
                                {
                                    // These seven empty cases behave like the default. They list
                                    // models for which no peak friction angle is returned here,
                                    // although some of them report related angles through other
                                    // variables.
                                    case MaterialStrengthType.MANZARI_AND_DAFALIAS:
                                        break;
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        break;
                                    case MaterialStrengthType.BARTON_BANDIS:
                                        break;
                                    case MaterialStrengthType.POWER_CURVE:
                                        break;
                                    case MaterialStrengthType.CH_SOIL:
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        break;
                                    // Mohr-Coulomb and jointed Mohr-Coulomb share the
                                    // MohrCoulombStrength class, so one cast serves both enum
                                    // values.
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        // For Mohr-Coulomb strength combined with Duncan-Chang
                                        // hyperbolic stiffness, the marker is returned. The same
                                        // stiffness test recurs in the cohesion, tensile and
                                        // dilation cases for these two strength types.
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            // The cast relies on StrengthType agreeing with the
                                            // runtime type of material.Strength. If they
                                            // disagreed, 'as' would give null and the member
                                            // access would throw NullReferenceException. The same
                                            // precondition holds for every cast in this switch.
                                            v = (material.Strength as MohrCoulombStrength).FrictionAngleAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // Mohr-Coulomb with cap has no Duncan-Chang check. Its
                                    // friction angle is returned for any stiffness type.
                                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                                        v = (material.Strength as MohrCoulombWithCapStrength).FrictionAngleAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        v = (material.Strength as SofteningHardeningStrength).FrictionAngleAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                                        // Bounding surface plasticity exposes a plain
                                        // FrictionAngle property rather than an AtStage accessor.
                                        // Its value therefore does not vary with CurrentStage.
                                        v = (material.Strength as BoundingSurfacePlasticityStrength).FrictionAngle;
                                        break;
                                    // The hyperbolic strength model is read at the current stage,
                                    // like Mohr-Coulomb, and is not gated on plasticity for its
                                    // peak value.
                                    case MaterialStrengthType.HYPERBOLIC:
                                        v = (material.Strength as HyperbolicStrength).FrictionAngleAtStage(this.CurrentStage);
                                        break;
                                    // Both hardening-soil variants share HardeningSoilStrength, so
                                    // the two enum values use one cast and one plain property.
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        v = (material.Strength as HardeningSoilStrength).FrictionAngle;
                                        break;
                                    // The soft-soil and soft-soil-creep classes are distinct, so
                                    // each has its own case and cast, although both expose a plain
                                    // FrictionAngle.
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = (material.Strength as SoftSoilStrength).FrictionAngle;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = (material.Strength as SoftSoilCreepStrength).FrictionAngle;
                                        break;
                                    // Swelling rock also reports a plain friction angle. It is the
                                    // last model with a peak angle in this case.
                                    case MaterialStrengthType.SWELLING_ROCK:
                                        v = (material.Strength as SwellingRockStrength).FrictionAngle;
                                        break;
                                    // Any strength type not named above, for example Hoek-Brown or
                                    // Drucker-Prager, returns the marker.
                                    default:
                                        break;
                                }
                                break;
                            // Residual friction angle exists only for plastic Mohr-Coulomb (with
                            // no Duncan-Chang stiffness) and for plastic hyperbolic strength.
                            // Elastic materials return the marker because no residual state is
                            // defined for them.
                            case Results.UserDataSolidVars.RES_FRIC_ANGLE:
                                switch (material.StrengthType)
                                {
                                    // The stiffness test comes first and the plasticity test
                                    // second, so both must pass. A plastic Mohr-Coulomb material
                                    // with Duncan-Chang stiffness still returns the marker.
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            MohrCoulombStrength strength = material.Strength as MohrCoulombStrength;
                                            // IsPlastic is read from the strength object. An
                                            // elastic Mohr-Coulomb material reports a peak angle
                                            // but no residual one.
                                            if (strength.IsPlastic)
                                            {
                                                v = strength.FrictionAngleResidualAtStage(this.CurrentStage);
                                            }
                                        }
                                        break;
                                    // The hyperbolic residual needs IsPlastic only. No stiffness
                                    // type is checked for this strength model.
                                    case MaterialStrengthType.HYPERBOLIC:
                                        HyperbolicStrength hStrength = material.Strength as HyperbolicStrength;
                                        // For a plastic hyperbolic material,
                                        // FrictionAngleResidualAtStage gives the stage value.
                                        if (hStrength.IsPlastic)
                                        {
                                            v = hStrength.FrictionAngleResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Peak cohesion covers more models than peak friction angle. CH, CY
                            // and double-yield soils report a cohesion here although their
                            // friction-angle case above is empty.
                            case Results.UserDataSolidVars.PEAK_COHESION:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            v = (material.Strength as MohrCoulombStrength).CohesionAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                                        v = (material.Strength as MohrCoulombWithCapStrength).CohesionAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        v = (material.Strength as SofteningHardeningStrength).CohesionAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                                        v = (material.Strength as BoundingSurfacePlasticityStrength).Cohesion;
                                        break;
                                    case MaterialStrengthType.HYPERBOLIC:
                                        v = (material.Strength as HyperbolicStrength).CohesionAtStage(this.CurrentStage);
                                        break;
                                    // The CH soil, CY soil and double-yield cohesions are plain
                                    // properties, so they are the same for every stage.
                                    case MaterialStrengthType.CH_SOIL:
                                        v = (material.Strength as CHSoilStrength).Cohesion;
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        v = (material.Strength as CYSoilStrength).Cohesion;
                                        break;
                                    // Double yield has its own strength class although it often
                                    // appears beside CY soil. The cast must match
                                    // DoubleYieldStrength.
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = (material.Strength as DoubleYieldStrength).Cohesion;
                                        break;
                                    // The two hardening-soil variants again share one class and
                                    // one property.
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        v = (material.Strength as HardeningSoilStrength).Cohesion;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = (material.Strength as SoftSoilStrength).Cohesion;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = (material.Strength as SoftSoilCreepStrength).Cohesion;
                                        break;
                                    case MaterialStrengthType.SWELLING_ROCK:
                                        v = (material.Strength as SwellingRockStrength).Cohesion;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Residual cohesion uses the same plasticity and stiffness gates as
                            // the residual friction angle. A material that reports one residual
                            // reports the other.
                            case Results.UserDataSolidVars.RES_COHESION:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            MohrCoulombStrength strength = material.Strength as MohrCoulombStrength;
                                            // The cohesion residual is read only for plastic
                                            // Mohr-Coulomb materials, after the Duncan-Chang
                                            // exclusion has passed.
                                            if (strength.IsPlastic)
                                            {
                                                v = strength.CohesionResidualAtStage(this.CurrentStage);
                                            }
                                        }
                                        break;
                                    // For hyperbolic strength the residual cohesion needs only
                                    // IsPlastic, as with the residual friction angle.
                                    case MaterialStrengthType.HYPERBOLIC:
                                        HyperbolicStrength hStrength = material.Strength as HyperbolicStrength;
                                        if (hStrength.IsPlastic)
                                        {
                                            v = hStrength.CohesionResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Tensile strength is unconditional for most models. The anisotropic
                            // linear, SHANSEP and vertical-stress-ratio models report it only when
                            // their own tensile flag is enabled.
                            case Results.UserDataSolidVars.TENSILE_STRENGTH:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            v = (material.Strength as MohrCoulombStrength).TensileStrengthAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // Drucker-Prager appears in the tensile cases but not in the
                                    // cohesion or friction angle cases. Its other parameters are
                                    // reported through the q and k variables.
                                    case MaterialStrengthType.DRUCKER_PRAGER:
                                        v = (material.Strength as DruckerPragerStrength).TensileStrengthAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                                        v = (material.Strength as MohrCoulombWithCapStrength).TensileStrengthAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        v = (material.Strength as SofteningHardeningStrength).TensileStrengthAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                                        v = (material.Strength as BoundingSurfacePlasticityStrength).TensileStrength;
                                        break;
                                    // The anisotropic linear model uses a UseTensile flag and
                                    // reports PeakTensileStrength. With the flag off the marker is
                                    // returned.
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                        // The flag is on the strength object itself, so two
                                        // materials of the same model can differ in whether this
                                        // variable returns a value.
                                        if (anStrength.UseTensile)
                                        {
                                            v = anStrength.PeakTensileStrength;
                                        }
                                        break;
                                    // SHANSEP names its flag UseTensileStrength. The value is a
                                    // plain property with no stage variation.
                                    case MaterialStrengthType.SHANSEP:
                                        ShansepStrength stg = material.Strength as ShansepStrength;
                                        if (stg.UseTensileStrength)
                                        {
                                            v = stg.TensileStrength;
                                        }
                                        break;
                                    // The vertical-stress-ratio model also gates on
                                    // UseTensileStrength and reports its peak tensile strength.
                                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                                        VerticalStressRatioStrength syStrength = material.Strength as VerticalStressRatioStrength;
                                        if (syStrength.UseTensileStrength)
                                        {
                                            v = syStrength.PeakTensileStrength;
                                        }
                                        break;
                                    // CH soil, CY soil, double yield, hardening soil, soft soil,
                                    // soft-soil creep and swelling rock report their plain
                                    // TensileStrength properties with no flag.
                                    case MaterialStrengthType.CH_SOIL:
                                        v = ((material.Strength) as CHSoilStrength).TensileStrength;
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        v = ((material.Strength) as CYSoilStrength).TensileStrength;
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = ((material.Strength) as DoubleYieldStrength).TensileStrength;
                                        break;
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        v = ((material.Strength) as HardeningSoilStrength).TensileStrength;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = ((material.Strength) as SoftSoilStrength).TensileStrength;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = ((material.Strength) as SoftSoilCreepStrength).TensileStrength;
                                        break;
                                    case MaterialStrengthType.SWELLING_ROCK:
                                        v = ((material.Strength) as SwellingRockStrength).TensileStrength;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Residual tensile strength generally needs the plastic flag and,
                            // where the model has one, its tensile switch. The anisotropic linear
                            // case checks only UseTensile, not IsPlastic.
                            case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            MohrCoulombStrength strength = material.Strength as MohrCoulombStrength;
                                            if (strength.IsPlastic)
                                            {
                                                v = strength.TensileStrengthResidualAtStage(this.CurrentStage);
                                            }
                                        }
                                        break;
                                    case MaterialStrengthType.DRUCKER_PRAGER:
                                        // Drucker-Prager reports its residual tensile strength
                                        // only for plastic materials, at the current stage.
                                        DruckerPragerStrength dpStrength = material.Strength as DruckerPragerStrength;
                                        if (dpStrength.IsPlastic)
                                        {
                                            v = dpStrength.TensileStrengthResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // An elastic anisotropic linear material with UseTensile set
                                    // still returns TensileStrengthResidual, because only the
                                    // tensile flag is tested here.
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                        if (anStrength.UseTensile)
                                        {
                                            v = anStrength.TensileStrengthResidual;
                                        }
                                        break;
                                    // SHANSEP needs both IsPlastic and UseTensileStrength. An
                                    // elastic SHANSEP material with tension enabled returns the
                                    // marker.
                                    case MaterialStrengthType.SHANSEP:
                                        ShansepStrength stg = material.Strength as ShansepStrength;
                                        // Both conditions must hold. For example, IsPlastic true
                                        // with UseTensileStrength false gives the marker.
                                        if (stg.IsPlastic && stg.UseTensileStrength)
                                        {
                                            v = stg.TensileStrengthRes;
                                        }
                                        break;
                                    // The vertical-stress-ratio residual uses the same two-flag
                                    // rule as SHANSEP.
                                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                                        VerticalStressRatioStrength syStrength = material.Strength as VerticalStressRatioStrength;
                                        if (syStrength.IsPlastic && syStrength.UseTensileStrength)
                                        {
                                            v = syStrength.PeakTensileStrengthResidual;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Dilation angle is the widest strength case. The constant-state
                            // models (CH, CY, double yield, hardening soil, soft soil, creep,
                            // swelling rock) are unconditional, while the Mohr-Coulomb and
                            // Barton-Bandis entries depend on flags.
                            case Results.UserDataSolidVars.DILATION_ANGLE:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.MOHR_COULOMB:
                                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                                        if (material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                                        {
                                            MohrCoulombStrength strength = material.Strength as MohrCoulombStrength;
                                            // isJointMohr is derived from the strength type, not
                                            // from the strength object's IsJointed flag.
                                            bool isJointMohr = material.StrengthType == MaterialStrengthType.JOINTED_MOHR_COULOMB;
                                            // The dilation angle is reported when the material is
                                            // plastic or when the strength type is jointed
                                            // Mohr-Coulomb. Jointed materials therefore return it
                                            // even if IsPlastic is false.
                                            if (strength.IsPlastic || isJointMohr)
                                            {
                                                v = strength.DilationAngleAtStage(this.CurrentStage);
                                            }
                                        }
                                        break;
                                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                                        v = (material.Strength as MohrCoulombWithCapStrength).DilationAngleAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        v = (material.Strength as SofteningHardeningStrength).DilationAngleAtStage(this.CurrentStage);
                                        break;
                                    // For Barton-Bandis this variable reports the dilation ratio
                                    // rather than an angle, and only for plastic materials.
                                    case MaterialStrengthType.BARTON_BANDIS:
                                        BartonBandisStrength bandis = material.Strength as BartonBandisStrength;
                                        if (bandis.IsPlastic)
                                        {
                                            // DilationRatioAtStage is read at CurrentStage. An
                                            // elastic Barton-Bandis material returns the marker.
                                            v = bandis.DilationRatioAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // These plain DilationAngle properties do not depend on the
                                    // stage or on any plasticity flag.
                                    case MaterialStrengthType.CH_SOIL:
                                        v = ((material.Strength) as CHSoilStrength).DilationAngle;
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        v = ((material.Strength) as CYSoilStrength).DilationAngle;
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = ((material.Strength) as DoubleYieldStrength).DilationAngle;
                                        break;
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        v = ((material.Strength) as HardeningSoilStrength).DilationAngle;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = ((material.Strength) as SoftSoilStrength).DilationAngle;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = ((material.Strength) as SoftSoilCreepStrength).DilationAngle;
                                        break;
                                    case MaterialStrengthType.SWELLING_ROCK:
                                        v = ((material.Strength) as SwellingRockStrength).DilationAngle;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Unsaturated shear strength parameters apply only to the plain
                            // MOHR_COULOMB type, not the jointed type. Even then the value is
                            // withheld when the strength's IsJointed flag is set, or when
                            // steady-state groundwater is combined with a water-surface phreatic
                            // condition.
                            case Results.UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
                                if (material.StrengthType == MaterialStrengthType.MOHR_COULOMB)
                                {
                                    MohrCoulombStrength strength = (material.Strength as MohrCoulombStrength);
                                    // Worked cases: steady-state groundwater with a WATER_SURFACE
                                    // phreatic type makes the inner expression true, its negation
                                    // false, and the marker is returned. Transient groundwater
                                    // with the same phreatic type, on an unjointed strength,
                                    // returns phi b.
                                    if (!((Cache.Project.GWSetting.Method == LORRAVIA.GWMethod.GW_STEADYSTATE && material.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE) || strength.IsJointed))
                                    {
                                        v = strength.UnsaturatedShearStrengthPhiBAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The air entry value shares the exact exclusion of the previous case.
                            // Phi b and the air entry value are therefore reported together or not
                            // at all.
                            case Results.UserDataSolidVars.AIR_ENTRY_VALUE:
                                if (material.StrengthType == MaterialStrengthType.MOHR_COULOMB)
                                {
                                    MohrCoulombStrength strength = (material.Strength as MohrCoulombStrength);
                                    // This condition is a copy of the one in the phi b case.
                                    // Changing one without the other would let the pair disagree.
                                    if (!((Cache.Project.GWSetting.Method == LORRAVIA.GWMethod.GW_STEADYSTATE && material.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE) || strength.IsJointed))
                                    {
                                        v = strength.UnsaturatedShearStrengthAirEntryAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Compressive strength, mb, s and a all come from the Hoek-Brown
                            // family. Jointed generalized Hoek-Brown is served by
                            // GeneralizedHoekBrownStrength, the same class as the plain
                            // generalized type.
                            case Results.UserDataSolidVars.COMPRESSIVE_STRENGTH:
                                switch (material.StrengthType)
                                {
                                    // Plain Hoek-Brown and generalized Hoek-Brown use different
                                    // classes, so each has its own cast, although the accessor
                                    // names match.
                                    case MaterialStrengthType.HOEK_BROWN:
                                        v = (material.Strength as HoekBrownStrength).IntactCompressiveStrengthAtStage(this.CurrentStage);
                                        break;
                                    // The stacked labels send both generalized types through one
                                    // cast. Adding a new Hoek-Brown variant would need a label
                                    // here and in each of the related cases.
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        v = (material.Strength as GeneralizedHoekBrownStrength).IntactCompressiveStrengthAtStage(this.CurrentStage);
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Peak mb is reported for both Hoek-Brown classes at the current
                            // stage, with no plasticity gate.
                            case Results.UserDataSolidVars.PEAK_MB:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HOEK_BROWN:
                                        v = (material.Strength as HoekBrownStrength).MbParameterAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        v = (material.Strength as GeneralizedHoekBrownStrength).MbParameterAtStage(this.CurrentStage);
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Residual mb exists only for plastic Hoek-Brown materials. Elastic
                            // materials return the marker while still reporting a peak mb.
                            case Results.UserDataSolidVars.RES_MB:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HOEK_BROWN:
                                        HoekBrownStrength hStrength = material.Strength as HoekBrownStrength;
                                        // Each class has its own IsPlastic flag, checked after its
                                        // own cast.
                                        if (hStrength.IsPlastic)
                                        {
                                            v = hStrength.MbParameterResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        GeneralizedHoekBrownStrength gStrength = material.Strength as GeneralizedHoekBrownStrength;
                                        if (gStrength.IsPlastic)
                                        {
                                            v = gStrength.MbParameterResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // SHANSEP also has an S parameter. It is read as a plain property and
                            // is unconditional once the type matches.
                            case Results.UserDataSolidVars.PEAK_S:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HOEK_BROWN:
                                        v = (material.Strength as HoekBrownStrength).SParameterAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        v = (material.Strength as GeneralizedHoekBrownStrength).SParameterAtStage(this.CurrentStage);
                                        break;
                                    // For SHANSEP, SParameter does not vary with the stage, unlike
                                    // the Hoek-Brown s values above.
                                    case MaterialStrengthType.SHANSEP:
                                        v = (material.Strength as ShansepStrength).SParameter;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Residual s follows the residual mb rules and adds SHANSEP, which
                            // also needs IsPlastic.
                            case Results.UserDataSolidVars.RES_S:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HOEK_BROWN:
                                        HoekBrownStrength hStrength = material.Strength as HoekBrownStrength;
                                        if (hStrength.IsPlastic)
                                        {
                                            v = hStrength.SParameterResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        GeneralizedHoekBrownStrength gStrength = material.Strength as GeneralizedHoekBrownStrength;
                                        if (gStrength.IsPlastic)
                                        {
                                            v = gStrength.SParameterResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // The SHANSEP residual s is SParameterRes, a plain property,
                                    // read only for plastic materials.
                                    case MaterialStrengthType.SHANSEP:
                                        ShansepStrength sStrength = material.Strength as ShansepStrength;
                                        if (sStrength.IsPlastic)
                                        {
                                            v = sStrength.SParameterRes;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The dilation parameter needs a plastic material for each supported
                            // model. Mohr-Coulomb is not listed because its dilation is reported
                            // through DILATION_ANGLE.
                            case Results.UserDataSolidVars.DILATION_PARAMETER:
                                switch (material.StrengthType)
                                {
                                    // Hoek-Brown reports DilationParameterAtStage only when
                                    // IsPlastic is set.
                                    case MaterialStrengthType.HOEK_BROWN:
                                        HoekBrownStrength hStrength = material.Strength as HoekBrownStrength;
                                        if (hStrength.IsPlastic)
                                        {
                                            v = hStrength.DilationParameterAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // Drucker-Prager's dilation parameter is also gated on
                                    // plasticity, like its residual tensile strength.
                                    case MaterialStrengthType.DRUCKER_PRAGER:
                                        DruckerPragerStrength dpStrength = material.Strength as DruckerPragerStrength;
                                        if (dpStrength.IsPlastic)
                                        {
                                            v = dpStrength.DilationParameterAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        GeneralizedHoekBrownStrength gStrength = material.Strength as GeneralizedHoekBrownStrength;
                                        if (gStrength.IsPlastic)
                                        {
                                            v = gStrength.DilationParameterAtStage(this.CurrentStage);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The peak Drucker-Prager q is unconditional once the strength type
                            // matches. Its residual below needs IsPlastic.
                            case Results.UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q:
                                if (material.StrengthType == MaterialStrengthType.DRUCKER_PRAGER)
                                {
                                    v = (material.Strength as DruckerPragerStrength).QParameterAtStage(this.CurrentStage);
                                }
                                break;
                            // Residual q is withheld for elastic Drucker-Prager materials,
                            // mirroring the residual k case.
                            case Results.UserDataSolidVars.RES_DRUCKER_PRAGER_Q:
                                if (material.StrengthType == MaterialStrengthType.DRUCKER_PRAGER)
                                {
                                    DruckerPragerStrength dpStrength = material.Strength as DruckerPragerStrength;
                                    // IsPlastic on the Drucker-Prager object decides between the
                                    // residual value and the marker.
                                    if (dpStrength.IsPlastic)
                                    {
                                        v = dpStrength.QParameterResidualAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Peak k follows the same unconditional rule as peak q.
                            case Results.UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
                                if (material.StrengthType == MaterialStrengthType.DRUCKER_PRAGER)
                                {
                                    v = (material.Strength as DruckerPragerStrength).KParameterAtStage(this.CurrentStage);
                                }
                                break;
                            // Residual k needs IsPlastic, like residual q.
                            case Results.UserDataSolidVars.RES_DRUCKER_PRAGER_K:
                                if (material.StrengthType == MaterialStrengthType.DRUCKER_PRAGER)
                                {
                                    DruckerPragerStrength dpStrength = material.Strength as DruckerPragerStrength;
                                    if (dpStrength.IsPlastic)
                                    {
                                        v = dpStrength.KParameterResidualAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Plain Hoek-Brown reports a fixed a of 0.5 without reading the
                            // strength object. Generalized Hoek-Brown reads its stage value, and
                            // power-curve and SHANSEP read plain properties.
                            case Results.UserDataSolidVars.PEAK_A:
                                switch (material.StrengthType)
                                {
                                    // The cast result is not read. The constant is assigned
                                    // whatever the object holds.
                                    case MaterialStrengthType.HOEK_BROWN:
                                        HoekBrownStrength strength = material.Strength as HoekBrownStrength;
                                        v = 0.5; //always 0.5
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        v = (material.Strength as GeneralizedHoekBrownStrength).AParameterAtStage(this.CurrentStage);
                                        break;
                                    // The power-curve a parameter is a plain property with no
                                    // plasticity gate, unlike its residual below.
                                    case MaterialStrengthType.POWER_CURVE:
                                        v = (material.Strength as PowerCurveStrength).AParameter;
                                        break;
                                    case MaterialStrengthType.SHANSEP:
                                        v = (material.Strength as ShansepStrength).AParameter;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Residual a for plain Hoek-Brown is again the constant 0.5, but only
                            // when the material is plastic. An elastic Hoek-Brown material returns
                            // the marker.
                            case Results.UserDataSolidVars.RES_A:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HOEK_BROWN:
                                        HoekBrownStrength strength = material.Strength as HoekBrownStrength;
                                        // Here the cast result is used to read IsPlastic before
                                        // the constant is assigned.
                                        if (strength.IsPlastic)
                                        {
                                            v = 0.5; //always half!
                                        }
                                        break;
                                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                                        GeneralizedHoekBrownStrength gStrength = material.Strength as GeneralizedHoekBrownStrength;
                                        if (gStrength.IsPlastic)
                                        {
                                            v = gStrength.AParameterResidualAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // The power-curve residual a needs IsPlastic and reads
                                    // AParameterResidual.
                                    case MaterialStrengthType.POWER_CURVE:
                                        PowerCurveStrength pStrength = material.Strength as PowerCurveStrength;
                                        if (pStrength.IsPlastic)
                                        {
                                            v = pStrength.AParameterResidual;
                                        }
                                        break;
                                    case MaterialStrengthType.SHANSEP:
                                        ShansepStrength sStrength = material.Strength as ShansepStrength;
                                        if (sStrength.IsPlastic)
                                        {
                                            v = sStrength.AParameterRes;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // mi is reported only when the generalized Hoek-Brown tension cutoff
                            // option is HOEK_MARTIN. The next case reports the user-defined cutoff
                            // only under USER_DEFINED, so a material never reports both.
                            case Results.UserDataSolidVars.MI:
                                if (material.StrengthType == MaterialStrengthType.GENERALIZED_HOEK_BROWN ||
                                    material.StrengthType == MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN)
                                {
                                    GeneralizedHoekBrownStrength str = material.Strength as GeneralizedHoekBrownStrength;
                                    // With any other cutoff option, including one that is neither
                                    // of the two tested here, the marker is returned.
                                    if (str.TensionCutoff == GeneralizedHoekBrownStrength.TensionCutoffOption.HOEK_MARTIN)
                                    {
                                        v = str.TensionCutoffMi;
                                    }
                                }
                                break;
                            // The user-defined tension cutoff is the partner of the mi case. The
                            // same two strength types and the same cast are used.
                            case Results.UserDataSolidVars.TENSILE_CUTOFF:
                                if (material.StrengthType == MaterialStrengthType.GENERALIZED_HOEK_BROWN ||
                                    material.StrengthType == MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN)
                                {
                                    GeneralizedHoekBrownStrength str = material.Strength as GeneralizedHoekBrownStrength;
                                    // Under USER_DEFINED the stored cutoff TensionCutoffUD is
                                    // returned as is.
                                    if (str.TensionCutoff == GeneralizedHoekBrownStrength.TensionCutoffOption.USER_DEFINED)
                                    {
                                        v = str.TensionCutoffUD;
                                    }
                                }
                                break;
                            // The critical state slope is read at the current stage for both Cam
                            // clay variants. Barcelona basic reports its plain SlopeCritStateLines
                            // property.
                            case Results.UserDataSolidVars.CRITICAL_STATE_SLOPE:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CAM_CLAY:
                                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                                        v = (material.Strength as CamClayStrength).CriticalStateLineSlopeMAtStage(this.CurrentStage);
                                        break;
                                    // Barcelona basic has its own strength class, separate from
                                    // Cam clay, so it needs its own cast.
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        v = (material.Strength as BarcelonaBasicStrength).SlopeCritStateLines;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // N and Gamma are alternatives. The Cam clay
                            // SpecificVolumeAtUnitPressure choice decides which of the two is
                            // reported, and the other returns the marker, so a material never
                            // reports both.
                            case Results.UserDataSolidVars.N_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.CAM_CLAY ||
                                    material.StrengthType == MaterialStrengthType.MODIFIED_CAM_CLAY)
                                {
                                    CamClayStrength str = material.Strength as CamClayStrength;
                                    // With NORMAL_COMPRESSION_LINE_N selected, N is read at the
                                    // current stage.
                                    if (str.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N)
                                    {
                                        v = str.NormalCompressionLineNAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Gamma is the counterpart of N and is reported only under
                            // CRITICAL_STATE_LINE_GAMMA.
                            case Results.UserDataSolidVars.GAMMA:
                                if (material.StrengthType == MaterialStrengthType.CAM_CLAY ||
                                    material.StrengthType == MaterialStrengthType.MODIFIED_CAM_CLAY)
                                {
                                    CamClayStrength str = material.Strength as CamClayStrength;
                                    // The comparison is against the Cam clay enum, the same type
                                    // as in the N case.
                                    if (str.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.CRITICAL_STATE_LINE_GAMMA)
                                    {
                                        v = str.CriticalStateLineGammaAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Kappa is staged for Cam clay and a plain property for Barcelona
                            // basic, soft soil and soft-soil creep.
                            case Results.UserDataSolidVars.KAPPA:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CAM_CLAY:
                                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                                        v = (material.Strength as CamClayStrength).KappaAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        v = (material.Strength as BarcelonaBasicStrength).Kappa;
                                        break;
                                    // The soft-soil models appear in kappa and lambda but not in
                                    // the Cam clay-only N and Gamma cases.
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = (material.Strength as SoftSoilStrength).Kappa;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = (material.Strength as SoftSoilCreepStrength).Kappa;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // OCR is reported when the model's initial consolidation choice is
                            // OCR. Cam clay reads a staged value, while Barcelona basic and
                            // Norsand read plain properties.
                            case Results.UserDataSolidVars.OVERCONSOLIDATION_RATIO:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CAM_CLAY:
                                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                                        CamClayStrength camStr = material.Strength as CamClayStrength;
                                        // A Cam clay material configured with a preconsolidation
                                        // pressure returns the marker here and a value in the next
                                        // case.
                                        if (camStr.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR)
                                        {
                                            v = camStr.OverconsolidationRatioAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        BarcelonaBasicStrength barcStr = material.Strength as BarcelonaBasicStrength;
                                        // The Barcelona basic test uses the Cam clay enum type for
                                        // its InitialStateOfConsolidation, so both models share
                                        // one set of options.
                                        if (barcStr.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR)
                                        {
                                            v = barcStr.OverConsolidationratio;
                                        }
                                        break;
                                    case MaterialStrengthType.NORSAND:
                                        NorsandStrength norStr = material.Strength as NorsandStrength;
                                        // Norsand has its own enum for the initial consolidation
                                        // condition, which is also used by the initial mean stress
                                        // case.
                                        if (norStr.InitialConsolidationCondition == NorsandStrength.eNorsandInitialConsolidationType.OVERCONSOLIDATION_RATIO)
                                        {
                                            v = norStr.OverConsolidationRatio;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Preconsolidation stress is the counterpart of OCR for Cam clay and
                            // Barcelona basic. A material reports one of the two, never both.
                            // Norsand is not listed here.
                            case Results.UserDataSolidVars.PRECONSOLIDATION_STRESS:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CAM_CLAY:
                                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                                        CamClayStrength camStr = material.Strength as CamClayStrength;
                                        // The option compared here is
                                        // PRECONSOLIDATION_PRESSURE_PO, and the value is read at
                                        // the current stage.
                                        if (camStr.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO)
                                        {
                                            v = camStr.PreconsolidationStressAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        BarcelonaBasicStrength barcStr = material.Strength as BarcelonaBasicStrength;
                                        if (barcStr.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO)
                                        {
                                            v = barcStr.PreConsolidationPressure;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Lambda mirrors kappa: staged for Cam clay, plain for Barcelona
                            // basic, soft soil and soft-soil creep.
                            case Results.UserDataSolidVars.LAMBDA:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CAM_CLAY:
                                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                                        v = (material.Strength as CamClayStrength).LambdaAtStage(this.CurrentStage);
                                        break;
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        v = (material.Strength as BarcelonaBasicStrength).Lambda;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = (material.Strength as SoftSoilStrength).Lambda;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = (material.Strength as SoftSoilCreepStrength).Lambda;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Hardening-soil, soft-soil and Norsand report the initial mean stress
                            // only when it is their chosen initial consolidation condition. The
                            // two cap models report it unconditionally.
                            case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                                switch (material.StrengthType)
                                {
                                    // These three models are listed with no body, so they return
                                    // the marker just like the default.
                                    case MaterialStrengthType.SWELLING_ROCK:
                                    case MaterialStrengthType.SHANSEP:
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        break;
                                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                                        v = (material.Strength as MohrCoulombWithCapStrength).InitialMeanStress;
                                        break;
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        v = (material.Strength as SofteningHardeningStrength).InitialMeanStress;
                                        break;
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        HardeningSoilStrength hStrength = material.Strength as HardeningSoilStrength;
                                        // The hardening-soil family compares against the shared
                                        // PlaxisBaseStrength enum. The soft-soil cases use the
                                        // same option value.
                                        if (hStrength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.INITIAL_MEAN_STRESS)
                                        {
                                            v = hStrength.InitialMeanStress;
                                        }
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        SoftSoilStrength sStrength = material.Strength as SoftSoilStrength;
                                        if (sStrength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.INITIAL_MEAN_STRESS)
                                        {
                                            v = sStrength.InitialMeanStress;
                                        }
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        SoftSoilCreepStrength scStrength = material.Strength as SoftSoilCreepStrength;
                                        if (scStrength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.INITIAL_MEAN_STRESS)
                                        {
                                            v = scStrength.InitialMeanStress;
                                        }
                                        break;
                                    // Norsand uses its own enum, and the option must be
                                    // INITIAL_MEAN_STRESS. A Norsand material set to OCR reports
                                    // the ratio in the OCR case and the marker here.
                                    case MaterialStrengthType.NORSAND:
                                        NorsandStrength nStrength = material.Strength as NorsandStrength;
                                        if (nStrength.InitialConsolidationCondition == NorsandStrength.eNorsandInitialConsolidationType.INITIAL_MEAN_STRESS)
                                        {
                                            v = nStrength.InitialMeanStress;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Lambda/kappa applies only to the two cap models, and only when the
                            // cap is exponential. Other cap shapes return the marker.
                            case Results.UserDataSolidVars.LAMBDA_KAPPA:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                                        MohrCoulombWithCapStrength mStrength = material.Strength as MohrCoulombWithCapStrength;
                                        // CapIsExponential is read from each model's own object.
                                        // The softening-hardening case below checks the same flag
                                        // on its class.
                                        if (mStrength.CapIsExponential)
                                        {
                                            v = mStrength.LambdaKappa;
                                        }
                                        break;
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        SofteningHardeningStrength shStrength = material.Strength as SofteningHardeningStrength;
                                        if (shStrength.CapIsExponential)
                                        {
                                            v = shStrength.LambdaKappa;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The Barcelona basic parameters from here to the atmospheric pressure
                            // case are plain properties, unconditional once the strength type
                            // matches, except the alfa factor.
                            case Results.UserDataSolidVars.SPECIFIC_VOL:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).SpecificVolAtUnitPressure;
                                }
                                break;
                            // The alfa factor is reported only when the user supplies it. When
                            // AutoCalcAlfaFactor is set the marker is returned, and no computed
                            // value is read here.
                            case Results.UserDataSolidVars.ALFA_FACTOR:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    BarcelonaBasicStrength bStrength = material.Strength as BarcelonaBasicStrength;

                                    // The flag is negated: false means the stored AlfaFactor is
                                    // the user's value and is returned.
                                    if (!bStrength.AutoCalcAlfaFactor)
                                    {
                                        v = bStrength.AlfaFactor;
                                    }
                                }
                                break;
                            // The minimum bulk modulus is a plain Barcelona basic property with no
                            // option gate.
                            case Results.UserDataSolidVars.MIN_BULK_MODULUS:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).MinBulkModulus;
                                }
                                break;
                            case Results.UserDataSolidVars.K_TENSION_SUCTION:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).KTensionSuction;
                                }
                                break;
                            case Results.UserDataSolidVars.KAPPA_SUCTION:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).KappaSuction;
                                }
                                break;
                            case Results.UserDataSolidVars.R_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).RParameter;
                                }
                                break;
                            // BETA maps to three differently named properties. CY soil and double
                            // yield use Beta, while Barcelona basic uses BetaParameter.
                            case Results.UserDataSolidVars.BETA:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CY_SOIL:
                                        v = (material.Strength as CYSoilStrength).Beta;
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = (material.Strength as DoubleYieldStrength).Beta;
                                        break;
                                    case MaterialStrengthType.BARCELONA_BASIC:
                                        // Barcelona basic is the only non-soil-family model in
                                        // this case, and its property is named BetaParameter.
                                        v = (material.Strength as BarcelonaBasicStrength).BetaParameter;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The reference mean stress and the atmospheric pressure that follows
                            // are plain Barcelona basic properties.
                            case Results.UserDataSolidVars.REF_MEAN_STRESS:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).RefMeanStress;
                                }
                                break;
                            case Results.UserDataSolidVars.ATM_PRESSURE:
                                if (material.StrengthType == MaterialStrengthType.BARCELONA_BASIC)
                                {
                                    v = (material.Strength as BarcelonaBasicStrength).AtmosphericPressure;
                                }
                                break;
                            // The Norsand cases from here to the CSL altitude are unconditional
                            // plain properties once StrengthType is NORSAND.
                            case Results.UserDataSolidVars.CRITICAL_FRIC_RATIO:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).CriticalFrictionRatio;
                                }
                                break;
                            case Results.UserDataSolidVars.SLOPE_CSL:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).SlopeOfCSL;
                                }
                                break;
                            case Results.UserDataSolidVars.PLASTIC_HARDENING_MOD:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).PlasticHardeningModulus;
                                }
                                break;
                            case Results.UserDataSolidVars.DILATION_COEF:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).DilationCoefficient;
                                }
                                break;
                            case Results.UserDataSolidVars.VOL_COUPLING_COEF:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).VolumetricCouplingCoefficient;
                                }
                                break;
                            case Results.UserDataSolidVars.CHANGE_HARDENING_MOD:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).ChangeInHardeningModulus;
                                }
                                break;
                            case Results.UserDataSolidVars.INIT_STATE:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).InitialStateParameter;
                                }
                                break;
                            // The CSL altitude is read from AltitudeOfCSLAt1kpa, a plain property.
                            case Results.UserDataSolidVars.ALTITUDE_CSL:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    v = (material.Strength as NorsandStrength).AltitudeOfCSLAt1kpa;
                                }
                                break;
                            // The Norsand fluid bulk modulus is reported only when CapSoftening is
                            // set. Without it the marker is returned.
                            case Results.UserDataSolidVars.FLUID_BULK_MOD:
                                if (material.StrengthType == MaterialStrengthType.NORSAND)
                                {
                                    NorsandStrength strength = material.Strength as NorsandStrength;
                                    // CapSoftening is the only option flag among the Norsand
                                    // strength cases.
                                    if (strength.CapSoftening)
                                    {
                                        v = strength.FluidBulkModulus;
                                    }
                                }
                                break;
                            // The bounding surface plasticity parameters in this and the next
                            // cases are plain properties and not staged.
                            case Results.UserDataSolidVars.CRITICAL_FRIC_ANGLE:
                                if (material.StrengthType == MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY)
                                {
                                    v = (material.Strength as BoundingSurfacePlasticityStrength).CriticalFrictionAngle;
                                }
                                break;
                            // The hardening property for the softening-hardening model needs
                            // ConeIsHardening and is staged. Bounding surface plasticity reports
                            // its plain property unconditionally.
                            case Results.UserDataSolidVars.HARDENING_PROPERTY:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                                        SofteningHardeningStrength str = material.Strength as SofteningHardeningStrength;
                                        // A softening-hardening material whose cone is not
                                        // hardening returns the marker here.
                                        if (str.ConeIsHardening)
                                        {
                                            v = str.HardeningPropertyAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                                        v = (material.Strength as BoundingSurfacePlasticityStrength).HardeningProperty;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The unload/load plastic modulus ratio and the power term are
                            // bounding-surface-only, plain properties.
                            case Results.UserDataSolidVars.PLASTIC_MOD_RATIO:
                                if (material.StrengthType == MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY)
                                {
                                    v = (material.Strength as BoundingSurfacePlasticityStrength).UnloadLoadPlasticModRatio;
                                }
                                break;
                            case Results.UserDataSolidVars.POWER_TERM:
                                if (material.StrengthType == MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY)
                                {
                                    v = (material.Strength as BoundingSurfacePlasticityStrength).PowerTerm;
                                }
                                break;
                            // The Manzari-Dafalias strength parameters in the following cases are
                            // each unconditional once the strength type matches, and each is a
                            // plain property on ManzariAndDafaliasStrength.
                            case Results.UserDataSolidVars.CRITICAL_STATE_M:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).CriticalStateM;
                                }
                                break;
                            case Results.UserDataSolidVars.C_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // This property is named with a lower-case c on the strength
                                    // class, unlike the other Manzari-Dafalias parameters.
                                    v = (material.Strength as ManzariAndDafaliasStrength).c;
                                }
                                break;
                            case Results.UserDataSolidVars.LAMBDA_C:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).LambdaC;
                                }
                                break;
                            case Results.UserDataSolidVars.E0_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).E0;
                                }
                                break;
                            case Results.UserDataSolidVars.XI_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).Xi;
                                }
                                break;
                            case Results.UserDataSolidVars.YIELD_SURFACE_M:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).YieldSurfaceM;
                                }
                                break;
                            case Results.UserDataSolidVars.H0_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).H0;
                                }
                                break;
                            case Results.UserDataSolidVars.CH_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).Ch;
                                }
                                break;
                            case Results.UserDataSolidVars.NB_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).Nb;
                                }
                                break;
                            case Results.UserDataSolidVars.A0_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).A0;
                                }
                                break;
                            case Results.UserDataSolidVars.ND_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).Nd;
                                }
                                break;
                            case Results.UserDataSolidVars.Z_MAX:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).Zmax;
                                }
                                break;
                            case Results.UserDataSolidVars.CZ_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Strength as ManzariAndDafaliasStrength).Cz;
                                }
                                break;
                            // A1 and B1 are shared by the Snowden-modified and the plain
                            // anisotropic linear models. A2 and B2 exist only for the Snowden
                            // variant.
                            case Results.UserDataSolidVars.A1_PARAMETER:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                                        v = (material.Strength as SnowdenAnisotropicLinearStrength).A1Parameter;
                                        break;
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        v = (material.Strength as AnisotropicLinearStrength).A1Parameter;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // A2 is reported only for the Snowden-modified model. A plain
                            // anisotropic linear material returns the marker.
                            case Results.UserDataSolidVars.A2_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR)
                                {
                                    v = (material.Strength as SnowdenAnisotropicLinearStrength).A2Parameter;
                                }
                                break;
                            // B1, like A1, dispatches on the two anisotropic linear classes.
                            case Results.UserDataSolidVars.B1_PARAMETER:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                                        v = (material.Strength as SnowdenAnisotropicLinearStrength).B1Parameter;
                                        break;
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        v = (material.Strength as AnisotropicLinearStrength).B1Parameter;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case Results.UserDataSolidVars.B2_PARAMETER:
                                if (material.StrengthType == MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR)
                                {
                                    v = (material.Strength as SnowdenAnisotropicLinearStrength).B2Parameter;
                                }
                                break;
                            // The anisotropic plane normal is returned component by component as
                            // stored, without normalisation. This differs from the stiffness
                            // direction and bedding vectors further down, which are normalised
                            // first.
                            case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_X:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                                        v = (material.Strength as SnowdenAnisotropicLinearStrength).PlaneDefinition.NormalDirection.X;
                                        break;
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        v = (material.Strength as AnisotropicLinearStrength).PlaneDefinition.NormalDirection.X;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The Y component comes from the same stored normal. A stored normal
                            // of (0,2,0) reports 2 here, not 1.
                            case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_Y:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                                        v = (material.Strength as SnowdenAnisotropicLinearStrength).PlaneDefinition.NormalDirection.Y;
                                        break;
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        v = (material.Strength as AnisotropicLinearStrength).PlaneDefinition.NormalDirection.Y;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_Z:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                                        v = (material.Strength as SnowdenAnisotropicLinearStrength).PlaneDefinition.NormalDirection.Z;
                                        break;
                                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                                        v = (material.Strength as AnisotropicLinearStrength).PlaneDefinition.NormalDirection.Z;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The anisotropic linear cohesions and friction angles for the two
                            // directions are plain properties. Peaks are unconditional, and
                            // residuals need IsPlastic.
                            case Results.UserDataSolidVars.PEAK_COHESION_1:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    v = (material.Strength as AnisotropicLinearStrength).Cohesion1;
                                }
                                break;
                            case Results.UserDataSolidVars.PEAK_COHESION_2:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    v = (material.Strength as AnisotropicLinearStrength).Cohesion2;
                                }
                                break;
                            // Residual cohesion 1 is withheld for elastic anisotropic linear
                            // materials.
                            case Results.UserDataSolidVars.RES_COHESION_1:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                    // Each residual case repeats its own cast and IsPlastic test.
                                    if (anStrength.IsPlastic)
                                    {
                                        v = anStrength.Cohesion1Residual;
                                    }
                                }
                                break;
                            case Results.UserDataSolidVars.RES_COHESION_2:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                    if (anStrength.IsPlastic)
                                    {
                                        v = anStrength.Cohesion2Residual;
                                    }
                                }
                                break;
                            // The peak friction angles 1 and 2 have no plasticity gate.
                            case Results.UserDataSolidVars.PEAK_FRIC_ANGLE_1:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    v = (material.Strength as AnisotropicLinearStrength).FrictionAngle1;
                                }
                                break;
                            case Results.UserDataSolidVars.PEAK_FRIC_ANGLE_2:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    v = (material.Strength as AnisotropicLinearStrength).FrictionAngle2;
                                }
                                break;
                            // The residual friction angles need IsPlastic, like the residual
                            // cohesions.
                            case Results.UserDataSolidVars.RES_FRIC_ANGLE_1:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                    if (anStrength.IsPlastic)
                                    {
                                        v = anStrength.FrictionAngle1Residual;
                                    }
                                }
                                break;
                            case Results.UserDataSolidVars.RES_FRIC_ANGLE_2:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                    if (anStrength.IsPlastic)
                                    {
                                        v = anStrength.FrictionAngle2Residual;
                                    }
                                }
                                break;
                            // The anisotropic dilation angles are gated on IsPlastic, so an
                            // elastic material returns the marker for both.
                            case Results.UserDataSolidVars.DILATION_ANGLE_1:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                    if (anStrength.IsPlastic)
                                    {
                                        v = anStrength.DilationAngle1;
                                    }
                                }
                                break;
                            case Results.UserDataSolidVars.DILATION_ANGLE_2:
                                if (material.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR)
                                {
                                    AnisotropicLinearStrength anStrength = material.Strength as AnisotropicLinearStrength;
                                    if (anStrength.IsPlastic)
                                    {
                                        v = anStrength.DilationAngle2;
                                    }
                                }
                                break;
                            // The Barton-Bandis parameters phi r, JRC and JCS are read at the
                            // current stage, unconditionally once the strength type matches.
                            case Results.UserDataSolidVars.PHI_R:
                                if (material.StrengthType == MaterialStrengthType.BARTON_BANDIS)
                                {
                                    v = (material.Strength as BartonBandisStrength).PhiRAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.JRC:
                                if (material.StrengthType == MaterialStrengthType.BARTON_BANDIS)
                                {
                                    v = (material.Strength as BartonBandisStrength).JRCAtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.JCS:
                                if (material.StrengthType == MaterialStrengthType.BARTON_BANDIS)
                                {
                                    v = (material.Strength as BartonBandisStrength).JCSAtStage(this.CurrentStage);
                                }
                                break;
                            // The dilation ratio comes from hyperbolic or power-curve strength,
                            // each only for plastic materials. Barton-Bandis reports its ratio
                            // through DILATION_ANGLE instead.
                            case Results.UserDataSolidVars.DILATION_RATIO:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HYPERBOLIC:
                                        HyperbolicStrength hStrength = material.Strength as HyperbolicStrength;
                                        if (hStrength.IsPlastic)
                                        {
                                            v = hStrength.DilationRatioAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // The power-curve ratio is a plain property, while the
                                    // hyperbolic one is staged.
                                    case MaterialStrengthType.POWER_CURVE:
                                        PowerCurveStrength pStrength = material.Strength as PowerCurveStrength;
                                        if (pStrength.IsPlastic)
                                        {
                                            v = pStrength.DilationRatio;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The power-curve b, c, d and waviness peaks are unconditional plain
                            // properties. Each residual needs IsPlastic.
                            case Results.UserDataSolidVars.PEAK_B:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    v = (material.Strength as PowerCurveStrength).BParameter;
                                }
                                break;
                            // Residual b is read from BParameterResidual only when the power-curve
                            // material is plastic.
                            case Results.UserDataSolidVars.RES_B:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    PowerCurveStrength pStrength = material.Strength as PowerCurveStrength;
                                    if (pStrength.IsPlastic)
                                    {
                                        v = pStrength.BParameterResidual;
                                    }
                                }
                                break;
                            case Results.UserDataSolidVars.PEAK_C:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    v = (material.Strength as PowerCurveStrength).CParameter;
                                }
                                break;
                            case Results.UserDataSolidVars.RES_C:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    PowerCurveStrength pStrength = material.Strength as PowerCurveStrength;
                                    if (pStrength.IsPlastic)
                                    {
                                        v = pStrength.CParameterResidual;
                                    }
                                }
                                break;
                            case Results.UserDataSolidVars.PEAK_D:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    v = (material.Strength as PowerCurveStrength).DParameter;
                                }
                                break;
                            case Results.UserDataSolidVars.RES_D:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    PowerCurveStrength pStrength = material.Strength as PowerCurveStrength;
                                    if (pStrength.IsPlastic)
                                    {
                                        v = pStrength.DParameterResidual;
                                    }
                                }
                                break;
                            // Waviness follows the same peak/residual split as b, c and d.
                            case Results.UserDataSolidVars.WAVINESS:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    v = (material.Strength as PowerCurveStrength).Waviness;
                                }
                                break;
                            case Results.UserDataSolidVars.RES_WAVINESS:
                                if (material.StrengthType == MaterialStrengthType.POWER_CURVE)
                                {
                                    PowerCurveStrength pStrength = material.Strength as PowerCurveStrength;
                                    if (pStrength.IsPlastic)
                                    {
                                        v = pStrength.WavinessResidual;
                                    }
                                }
                                break;
                            // The SHANSEP m peak is unconditional, and its residual needs
                            // IsPlastic.
                            case Results.UserDataSolidVars.PEAK_M:
                                if (material.StrengthType == MaterialStrengthType.SHANSEP)
                                {
                                    v = (material.Strength as ShansepStrength).MParameter;
                                }
                                break;
                            // An elastic SHANSEP material returns the marker for residual m.
                            case Results.UserDataSolidVars.RES_M:
                                if (material.StrengthType == MaterialStrengthType.SHANSEP)
                                {
                                    ShansepStrength strength = material.Strength as ShansepStrength;
                                    if (strength.IsPlastic)
                                    {
                                        v = strength.MParameterRes;
                                    }
                                }
                                break;
                            // The maximum shear strength is reported only when the model's
                            // UseMaxShearStrength flag is set, for SHANSEP and vertical stress
                            // ratio alike.
                            case Results.UserDataSolidVars.MAX_SHEAR_STRENGTH:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SHANSEP:
                                        ShansepStrength shStrength = material.Strength as ShansepStrength;
                                        // SHANSEP names this value ShearStrength, while the
                                        // vertical-stress-ratio model names it MaxShearStrength.
                                        if (shStrength.UseMaxShearStrength)
                                        {
                                            v = shStrength.ShearStrength;
                                        }
                                        break;
                                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                                        VerticalStressRatioStrength vsStrength = material.Strength as VerticalStressRatioStrength;
                                        if (vsStrength.UseMaxShearStrength)
                                        {
                                            v = vsStrength.MaxShearStrength;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The residual maximum shear strength needs both IsPlastic and
                            // UseMaxShearStrength.
                            case Results.UserDataSolidVars.RES_SHEAR_STRENGTH:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.SHANSEP:
                                        ShansepStrength shStrength = material.Strength as ShansepStrength;
                                        // For example, a plastic SHANSEP material with the maximum
                                        // shear strength disabled returns the marker.
                                        if ((shStrength.IsPlastic && shStrength.UseMaxShearStrength))
                                        {
                                            v = shStrength.ShearStrengthRes;
                                        }
                                        break;
                                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                                        VerticalStressRatioStrength vsStrength = material.Strength as VerticalStressRatioStrength;
                                        if (vsStrength.IsPlastic && vsStrength.UseMaxShearStrength)
                                        {
                                            v = vsStrength.MaxShearStrengthResidual;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The vertical stress ratio is unconditional once the strength type
                            // matches, and its residual needs IsPlastic.
                            case Results.UserDataSolidVars.VERTICAL_STRESS_RATIO:
                                if (material.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
                                {
                                    v = (material.Strength as VerticalStressRatioStrength).VerticalStressRatio;
                                }
                                break;
                            // The residual is read from VerticalStressResidual.
                            case Results.UserDataSolidVars.RES_VERTICAL_STRESS_RATIO:
                                if (material.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
                                {
                                    VerticalStressRatioStrength st = material.Strength as VerticalStressRatioStrength;
                                    if (st.IsPlastic)
                                    {
                                        v = st.VerticalStressResidual;
                                    }
                                }
                                break;
                            // The minimum shear strength has no flag, unlike the maximum. Its
                            // residual below needs IsPlastic only.
                            case Results.UserDataSolidVars.MIN_SHEAR_STRENGTH:

                                if (material.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
                                {
                                    v = (material.Strength as VerticalStressRatioStrength).MinShearStrength;
                                }
                                break;
                            // Residual minimum shear strength is reported for plastic
                            // vertical-stress-ratio materials.
                            case Results.UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
                                if (material.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
                                {
                                    VerticalStressRatioStrength vsStrength = material.Strength as VerticalStressRatioStrength;
                                    if (vsStrength.IsPlastic)
                                    {
                                        v = vsStrength.MinShearStrengthResidual;
                                    }
                                }
                                break;
                            // The failure friction angle is limited to CH soil, CY soil and double
                            // yield. Hardening soil is not included here, although it appears in
                            // the failure ratio case.
                            case Results.UserDataSolidVars.FRIC_ANGLE_FAILURE:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CH_SOIL:
                                        v = (material.Strength as CHSoilStrength).FrictionAngleFailure;
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        v = (material.Strength as CYSoilStrength).FrictionAngleFailure;
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = (material.Strength as DoubleYieldStrength).FrictionAngleFailure;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The failure ratio covers the three soil models and both
                            // hardening-soil variants, all as plain properties.
                            case Results.UserDataSolidVars.FAIL_RATIO:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CH_SOIL:
                                        v = (material.Strength as CHSoilStrength).FailureRatio;
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        v = (material.Strength as CYSoilStrength).FailureRatio;
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = (material.Strength as DoubleYieldStrength).FailureRatio;
                                        break;
                                    // The hardening-soil variants share one class, so their
                                    // failure ratio comes from HardeningSoilStrength.
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        v = (material.Strength as HardeningSoilStrength).FailureRatio;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The normally consolidated friction angle is limited to the same
                            // three soil models as the failure friction angle.
                            case Results.UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CH_SOIL:
                                        v = (material.Strength as CHSoilStrength).FrictionAngleNormallyConsolidated;
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        v = (material.Strength as CYSoilStrength).FrictionAngleNormallyConsolidated;
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        v = (material.Strength as DoubleYieldStrength).FrictionAngleNormallyConsolidated;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The constant-volume friction angle is an input only when each
                            // model's dilation option combines it with the dilation angle.
                            case Results.UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CH_SOIL:
                                        var chStrength = material.Strength as CHSoilStrength;
                                        if (chStrength.DilationOption == eDilationOption.COMBINE_WITH_VOLUME_FRICTION_ANGLE)
                                        {
                                            v = chStrength.ConstantVolumeFrictionAngle;
                                        }
                                        break;
                                    case MaterialStrengthType.CY_SOIL:
                                        var cyStrength = material.Strength as CYSoilStrength;
                                        if (cyStrength.DilationOption == eDilationOption.COMBINE_WITH_VOLUME_FRICTION_ANGLE)
                                        {
                                            v = cyStrength.ConstantVolumeFrictionAngle;
                                        }
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        var dyStrength = material.Strength as DoubleYieldStrength;
                                        if (dyStrength.DilationOption == eDilationOption.COMBINE_WITH_VOLUME_FRICTION_ANGLE)
                                        {
                                            v = dyStrength.ConstantVolumeFrictionAngle;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The CY soil cap alfa is reported only when the cap type is
                            // ELLIPTICAL.
                            case Results.UserDataSolidVars.ALFA_CAP:
                                if (material.StrengthType == MaterialStrengthType.CY_SOIL)
                                {
                                    CYSoilStrength cyStrength = material.Strength as CYSoilStrength;
                                    // Any other CY cap type returns the marker.
                                    if (cyStrength.Cap == CYSoilStrength.CapTypeCYSoil.ELLIPTICAL)
                                    {
                                        v = cyStrength.AlfaCap;
                                    }
                                }
                                break;
                            // The normally consolidated cap pressure depends on cap shape: CY soil
                            // needs an elliptical cap and double yield a vertical cap. Each model
                            // uses its own cap enum.
                            case Results.UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.CY_SOIL:
                                        CYSoilStrength cyStrength = material.Strength as CYSoilStrength;
                                        if (cyStrength.Cap == CYSoilStrength.CapTypeCYSoil.ELLIPTICAL)
                                        {
                                            v = cyStrength.CapPressureNormallyConsolidated;
                                        }
                                        break;
                                    case MaterialStrengthType.DOUBLE_YIELD:
                                        DoubleYieldStrength dyStrength = material.Strength as DoubleYieldStrength;
                                        // The double-yield cap enum is separate from the CY soil
                                        // one, so the comparison uses
                                        // DoubleYieldStrength.CapTypeDoubleYield.
                                        if (dyStrength.Cap == DoubleYieldStrength.CapTypeDoubleYield.VERTICAL)
                                        {
                                            v = dyStrength.CapPressureNormallyConsolidated;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // e0 and emax are reported only when the hardening-soil dilatancy
                            // cutoff is ACTIVATED.
                            case Results.UserDataSolidVars.E_0:
                                if (material.StrengthType == MaterialStrengthType.HARDENING_SOIL ||
                                    material.StrengthType == MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS)
                                {
                                    HardeningSoilStrength hsStrength = material.Strength as HardeningSoilStrength;
                                    // The cutoff enum belongs to PlaxisBaseStrength and is shared
                                    // by both hardening-soil variants.
                                    if (hsStrength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED)
                                    {
                                        v = hsStrength.E0;
                                    }
                                }
                                break;
                            // emax follows the same two-type, one-flag gate as e0.
                            case Results.UserDataSolidVars.E_MAX:
                                if (material.StrengthType == MaterialStrengthType.HARDENING_SOIL ||
                                    material.StrengthType == MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS)
                                {
                                    HardeningSoilStrength hsStrength = material.Strength as HardeningSoilStrength;
                                    if (hsStrength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED)
                                    {
                                        v = hsStrength.EMax;
                                        // This break exits the variable switch directly from
                                        // inside the if, so the later break is skipped. The result
                                        // is the same either way.
                                        break;
                                    }
                                }
                                break;
                            // K0nc is a plain property for hardening soil, soft soil and soft-soil
                            // creep, with no option gate.
                            case Results.UserDataSolidVars.K0_NORM_CONSOLIDATION:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        v = (material.Strength as HardeningSoilStrength).K0NormalConsolidation;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        v = (material.Strength as SoftSoilStrength).K0NormalConsolidation;
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        v = (material.Strength as SoftSoilCreepStrength).K0NormalConsolidation;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The OCR stress applies when the Plaxis initial consolidation
                            // condition is OVER_CONSOLIDATION_RATIO. A material set to initial
                            // mean stress reports that instead, in its own case.
                            case Results.UserDataSolidVars.OCR_STRESS:
                                switch (material.StrengthType)
                                {
                                    case MaterialStrengthType.HARDENING_SOIL:
                                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                                        HardeningSoilStrength hsStrength = material.Strength as HardeningSoilStrength;
                                        // The same option test is repeated for each of the three
                                        // classes because each holds its own
                                        // InitialConsolidationCondition.
                                        if (hsStrength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO)
                                        {
                                            v = hsStrength.OcrStress;
                                        }
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL:
                                        SoftSoilStrength sStrength = material.Strength as SoftSoilStrength;
                                        if (sStrength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO)
                                        {
                                            v = sStrength.OcrStress;
                                        }
                                        break;
                                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                                        SoftSoilCreepStrength scStrength = material.Strength as SoftSoilCreepStrength;
                                        if (scStrength.InitialConsolidationCondition == PlaxisBaseStrength.ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO)
                                        {
                                            v = scStrength.OcrStress;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Mu is specific to soft-soil creep.
                            case Results.UserDataSolidVars.MU:
                                if (material.StrengthType == MaterialStrengthType.SOFT_SOIL_CREEP)
                                {
                                    v = (material.Strength as SoftSoilCreepStrength).Mu;
                                }
                                break;
                            // The swelling rock parameters from here to sigma coupling are plain,
                            // unconditional properties once the strength type matches.
                            case Results.UserDataSolidVars.A0:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).A0;
                                }
                                break;
                            case Results.UserDataSolidVars.A_PLASTIC:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).APlastic;
                                }
                                break;
                            case Results.UserDataSolidVars.A_ELASTIC:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).AElastic;
                                }
                                break;
                            // The maximum plastic volumetric strain is read from
                            // MaxVolumetricStrainAPlastic.
                            case Results.UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).MaxVolumetricStrainAPlastic;
                                }
                                break;
                            case Results.UserDataSolidVars.K_SWELL_NORMAL:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).KSwellNormal;
                                }
                                break;
                            case Results.UserDataSolidVars.K_SWELL_TANGENTIAL:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).KSwellTangential;
                                }
                                break;
                            // The swelling stress limits come as normal and tangential pairs, plus
                            // a single minimum.
                            case Results.UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).MaxSwellStressNormal;
                                }
                                break;
                            case Results.UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).MaxSwellStressTangential;
                                }
                                break;
                            case Results.UserDataSolidVars.MIN_SWELL_STRESS:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).MinSwellStress;
                                }
                                break;
                            // Sigma coupling is the last swelling rock strength parameter.
                            case Results.UserDataSolidVars.SIGMA_COUPLING:
                                if (material.StrengthType == MaterialStrengthType.SWELLING_ROCK)
                                {
                                    v = (material.Strength as SwellingRockStrength).SigmaCoupling;
                                }
                                break;
                            // Loading Young's modulus needs isotropic stiffness and a strength
                            // type outside ten excluded models. The excluded models are CH soil,
                            // CY soil, double yield, both hardening soils, soft soil, soft-soil
                            // creep, swelling rock, Norsand and Manzari-Dafalias. The same
                            // ten-type exclusion guards most elastic cases below.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_L:
                                if (material.StiffnessType == MaterialStiffnessType.ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // The loading data's staged modulus is returned.
                                    v = (material.Stiffness as IsotropicStiffness).LoadingData.YoungsModulusAtStage(this.CurrentStage);
                                }
                                break;
                            // The unloading ('_U') variant also requires UseUnloading. Without it
                            // the marker is returned even though loading data exist.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_U:
                                if (material.StiffnessType == MaterialStiffnessType.ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    IsotropicStiffness stiffness = material.Stiffness as IsotropicStiffness;
                                    // UseUnloading gates all unloading reads on the isotropic
                                    // stiffness object.
                                    if (stiffness.UseUnloading)
                                    {
                                        v = stiffness.UnloadingData.YoungsModulusAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Residual loading Young's modulus has no stiffness-type test in the
                            // condition. The inner switch accepts isotropic or non-linear
                            // isotropic stiffness, each needing UsesYoungsModulusResidual.
                            case Results.UserDataSolidVars.RES_YOUNGS_MODULUS_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // Stiffness types other than the two isotropic ones fall to
                                    // the default and return the marker.
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.ISOTROPIC:
                                            IsotropicStiffness iStiffness = material.Stiffness as IsotropicStiffness;
                                            // UsesYoungsModulusResidual is read on the loading
                                            // data, so the unloading data's flag does not affect
                                            // this case.
                                            if (iStiffness.LoadingData.UsesYoungsModulusResidual)
                                            {
                                                v = iStiffness.LoadingData.YoungsModulusResidualAtStage(this.CurrentStage);
                                            }
                                            break;
                                        case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                                            NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                            if (nStiffness.LoadingData.UsesYoungsModulusResidual)
                                            {
                                                v = nStiffness.LoadingData.YoungsModulusResidualAtStage(this.CurrentStage);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The residual unloading modulus needs UseUnloading and the unloading
                            // data's UsesYoungsModulusResidual flag.
                            case Results.UserDataSolidVars.RES_YOUNGS_MODULUS_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.ISOTROPIC:
                                            IsotropicStiffness iStiffness = material.Stiffness as IsotropicStiffness;
                                            // Both flags must hold. With unloading enabled but no
                                            // residual, the marker is returned.
                                            if (iStiffness.UseUnloading && iStiffness.UnloadingData.UsesYoungsModulusResidual)
                                            {
                                                v = iStiffness.UnloadingData.YoungsModulusResidualAtStage(this.CurrentStage);
                                            }
                                            break;
                                        case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                                            NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                            if (nStiffness.UseUnloading && nStiffness.UnloadingData.UsesYoungsModulusResidual)
                                            {
                                                v = nStiffness.UnloadingData.YoungsModulusResidualAtStage(this.CurrentStage);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // Loading Poisson's ratio is staged for isotropic and non-linear
                            // isotropic stiffness behind the ten-type exclusion.
                            case Results.UserDataSolidVars.POISSONS_RATIO_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // The stiffness-type switch makes the exclusion list and the
                                    // stiffness check independent of each other.
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.ISOTROPIC:
                                            v = (material.Stiffness as IsotropicStiffness).LoadingData.PoissonsRatioAtStage(this.CurrentStage);
                                            break;
                                        case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                                            v = (material.Stiffness as NonLinearStiffness).LoadingData.PoissonsRatioAtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // Unloading Poisson's ratio adds the UseUnloading gate for each of the
                            // two isotropic classes.
                            case Results.UserDataSolidVars.POISSONS_RATIO_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.ISOTROPIC:
                                            IsotropicStiffness iStiffness = material.Stiffness as IsotropicStiffness;
                                            // Without UseUnloading, the marker is returned for the
                                            // unloading ratio.
                                            if (iStiffness.UseUnloading)
                                            {
                                                v = iStiffness.UnloadingData.PoissonsRatioAtStage(this.CurrentStage);
                                            }
                                            break;
                                        case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                                            NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                            if (nStiffness.UseUnloading)
                                            {
                                                v = nStiffness.UnloadingData.PoissonsRatioAtStage(this.CurrentStage);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // POISSONS_RATIO has no strength exclusion and dispatches on the
                            // stiffness type alone. Duncan-Chang, Cam clay and Barcelona basic
                            // report it only when a constant Poisson's ratio is their chosen
                            // source.
                            case Results.UserDataSolidVars.POISSONS_RATIO:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC:
                                        DuncanChangHyperbolicStiffness dcStiffness = material.Stiffness as DuncanChangHyperbolicStiffness;
                                        // A Duncan-Chang material with a stress-dependent source
                                        // returns the marker here, while the bulk modulus cases
                                        // report a value. The two are never both reported.
                                        if (dcStiffness.PoissonRatioSource == DuncanChangHyperbolicStiffness.PoissonsRatioType.CONSTANT)
                                        {
                                            v = dcStiffness.PoissonsRatioAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // The Cam clay stiffness reports Poisson's ratio only under
                                    // CONSTANT_POISSON_RATIO. SHEAR_MODULUS covers
                                    // CONSTANT_SHEAR_MODULUS.
                                    case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                                        IsotropicStiffnessForCamClay camcStiffness = material.Stiffness as IsotropicStiffnessForCamClay;
                                        if (camcStiffness.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_POISSON_RATIO)
                                        {
                                            v = camcStiffness.PoissonsRatioAtStage(this.CurrentStage);
                                        }
                                        break;
                                    // Barcelona basic stiffness follows the same split through its
                                    // own enum.
                                    case MaterialStiffnessType.BARCELONA_BASIC:
                                        BarcelonaBasicStiffness baStiffness = material.Stiffness as BarcelonaBasicStiffness;
                                        if (baStiffness.ElasticParameters == BarcelonaBasicStiffness.eElasticPrameters.CONSTANT_POISSON_RATIO)
                                        {
                                            v = baStiffness.PoissonsRatio;
                                        }
                                        break;
                                    // CY soil and double-yield stiffness share a class, so one
                                    // cast serves both enum values.
                                    case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                                    case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
                                        v = (material.Stiffness as CYSoilDoubleYieldStiffness).PoissonsRatio;
                                        break;
                                    // The hardening-soil stiffnesses are separate classes, unlike
                                    // their strengths, so each has its own case.
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).PoissonsRatio;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).PoissonsRatio;
                                        break;
                                    case MaterialStiffnessType.SOFT_SOIL:
                                    case MaterialStiffnessType.SOFT_SOIL_CREEP:
                                        v = (material.Stiffness as SoftSoilStiffness).PoissonsRatio;
                                        break;
                                    case MaterialStiffnessType.NORSAND_STIFFNESS:
                                        v = (material.Stiffness as NorsandStiffness).PoissonsRatio;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // Loading shear modulus is read only for transversely isotropic
                            // stiffness behind the ten-type exclusion.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_L:
                                if (material.StiffnessType == MaterialStiffnessType.TRANSVERSELY_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // The staged shear modulus comes from the loading data.
                                    v = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.ShearModulusAtStage(this.CurrentStage);
                                }
                                break;
                            // The unloading shear modulus adds the UseUnloading gate.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_U:
                                if (material.StiffnessType == MaterialStiffnessType.TRANSVERSELY_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                    // Without unloading data in use, the marker is returned.
                                    if (tStiffness.UseUnloading)
                                    {
                                        v = tStiffness.UnloadingData.ShearModulusAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // SHEAR_MODULUS is the counterpart of POISSONS_RATIO for Cam clay and
                            // Barcelona basic: each reports it only under its
                            // constant-shear-modulus option. Swelling rock reports its plain
                            // property.
                            case Results.UserDataSolidVars.SHEAR_MODULUS:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                                        IsotropicStiffnessForCamClay camStiff = material.Stiffness as IsotropicStiffnessForCamClay;
                                        // A Cam clay stiffness configured with constant Poisson's
                                        // ratio returns the marker here.
                                        if (camStiff.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_SHEAR_MODULUS)
                                        {
                                            v = camStiff.ShearModulusAtStage(this.CurrentStage);
                                        }
                                        break;
                                    case MaterialStiffnessType.BARCELONA_BASIC:
                                        BarcelonaBasicStiffness baStiffness = material.Stiffness as BarcelonaBasicStiffness;
                                        if (baStiffness.ElasticParameters == BarcelonaBasicStiffness.eElasticPrameters.CONSTANT_SHEAR_MODULUS)
                                        {
                                            v = baStiffness.ShearModulus;
                                        }
                                        break;
                                    // Swelling rock stiffness has no option gate for its shear
                                    // modulus.
                                    case MaterialStiffnessType.SWELLING_ROCK:
                                        v = (material.Stiffness as SwellingRockStiffness).ShearModulus;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // E1/E3 is transversely isotropic only and is read from the loading
                            // data at the current stage.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_13_L:
                                if (material.StiffnessType == MaterialStiffnessType.TRANSVERSELY_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // The ratio is taken as stored, without any conversion here.
                                    v = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.E1E3AtStage(this.CurrentStage);
                                }
                                break;
                            // The unloading E1/E3 also needs UseUnloading.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_13_U:
                                if (material.StiffnessType == MaterialStiffnessType.TRANSVERSELY_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                    if (tStiffness.UseUnloading)
                                    {
                                        v = tStiffness.UnloadingData.E1E3AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // E1 is orthotropic only. Transversely isotropic stiffness reports its
                            // moduli through E1/E3 and E2 instead.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_1_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as OrthotropicStiffness).LoadingData.E1AtStage(this.CurrentStage);
                                }
                                break;
                            // The unloading E1 needs UseUnloading on the orthotropic object.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_1_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        v = oStiffness.UnloadingData.E1AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // E2 exists for both transversely isotropic and orthotropic stiffness,
                            // so the stiffness test moves into the inner switch.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_2_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // Other stiffness types return the marker through the default.
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            v = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.E2AtStage(this.CurrentStage);
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            v = (material.Stiffness as OrthotropicStiffness).LoadingData.E2AtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // Unloading E2 checks UseUnloading on whichever of the two classes
                            // applies.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_2_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                            if (tStiffness.UseUnloading)
                                            {
                                                v = tStiffness.UnloadingData.E2AtStage(this.CurrentStage);
                                            }
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                            if (oStiffness.UseUnloading)
                                            {
                                                v = oStiffness.UnloadingData.E2AtStage(this.CurrentStage);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // E3 is orthotropic only.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_3_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as OrthotropicStiffness).LoadingData.E3AtStage(this.CurrentStage);
                                }
                                break;
                            // Unloading E3 needs UseUnloading.
                            case Results.UserDataSolidVars.YOUNGS_MODULUS_3_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        v = oStiffness.UnloadingData.E3AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // v12 is shared by transversely isotropic and orthotropic stiffness.
                            case Results.UserDataSolidVars.POISSONS_RATIO_12_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            v = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.V12AtStage(this.CurrentStage);
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            v = (material.Stiffness as OrthotropicStiffness).LoadingData.V12AtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // Unloading v12 adds the UseUnloading gate for each class.
                            case Results.UserDataSolidVars.POISSONS_RATIO_12_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                            if (tStiffness.UseUnloading)
                                            {
                                                v = tStiffness.UnloadingData.V12AtStage(this.CurrentStage);
                                            }
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                            if (oStiffness.UseUnloading)
                                            {
                                                v = oStiffness.UnloadingData.V12AtStage(this.CurrentStage);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // v13 is also shared by both anisotropic stiffness types.
                            case Results.UserDataSolidVars.POISSONS_RATIO_13_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            v = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.V13AtStage(this.CurrentStage);
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            v = (material.Stiffness as OrthotropicStiffness).LoadingData.V13AtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // Unloading v13 follows the same pattern.
                            case Results.UserDataSolidVars.POISSONS_RATIO_13_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                            if (tStiffness.UseUnloading)
                                            {
                                                v = tStiffness.UnloadingData.V13AtStage(this.CurrentStage);
                                            }
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                            if (oStiffness.UseUnloading)
                                            {
                                                v = oStiffness.UnloadingData.V13AtStage(this.CurrentStage);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // v23 exists only for orthotropic stiffness.
                            case Results.UserDataSolidVars.POISSONS_RATIO_23_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as OrthotropicStiffness).LoadingData.V23AtStage(this.CurrentStage);
                                }
                                break;
                            // Unloading v23 needs UseUnloading.
                            case Results.UserDataSolidVars.POISSONS_RATIO_23_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        v = oStiffness.UnloadingData.V23AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // G12, G13 and G23 are orthotropic only. Each has a loading case and
                            // an unloading case that needs UseUnloading.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_12_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as OrthotropicStiffness).LoadingData.G12AtStage(this.CurrentStage);
                                }
                                break;
                            // Unloading G12 is withheld unless UseUnloading is set.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_12_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        v = oStiffness.UnloadingData.G12AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // G13 mirrors G12.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_13_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as OrthotropicStiffness).LoadingData.G13AtStage(this.CurrentStage);
                                }
                                break;
                            case Results.UserDataSolidVars.SHEAR_MODULUS_13_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        v = oStiffness.UnloadingData.G13AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // G23 mirrors G12 and G13.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_23_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as OrthotropicStiffness).LoadingData.G23AtStage(this.CurrentStage);
                                }
                                break;
                            // Unloading G23 needs UseUnloading.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_23_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        v = oStiffness.UnloadingData.G23AtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The E1 direction components are orthotropic only. Transversely
                            // isotropic stiffness defines just the E2 direction.
                            case Results.UserDataSolidVars.EVEC_1_X_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // The stored direction is cloned before normalising, so the
                                    // material's own vector keeps its length.
                                    var pt1 = (material.Stiffness as OrthotropicStiffness).LoadingData.E1Direction.Clone() as Vector3D;
                                    // Normalising makes the components independent of the entered
                                    // length. A stored (0,3,4) has length 5, so X, Y and Z report
                                    // 0, 0.6 and 0.8.
                                    pt1.Normalize();
                                    v = pt1.X;
                                }
                                break;
                            // The unloading E1 direction is read only when UseUnloading is set,
                            // and it is cloned and normalised the same way.
                            case Results.UserDataSolidVars.EVEC_1_X_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        var pt1 = oStiffness.UnloadingData.E1Direction.Clone() as Vector3D;
                                        pt1.Normalize();
                                        v = pt1.X;
                                    }
                                }
                                break;
                            // The Y component repeats the clone-and-normalise steps on the same
                            // stored vector.
                            case Results.UserDataSolidVars.EVEC_1_Y_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    var pt1 = (material.Stiffness as OrthotropicStiffness).LoadingData.E1Direction.Clone() as Vector3D;
                                    pt1.Normalize();
                                    v = pt1.Y;
                                }
                                break;
                            case Results.UserDataSolidVars.EVEC_1_Y_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        var pt1 = oStiffness.UnloadingData.E1Direction.Clone() as Vector3D;
                                        pt1.Normalize();
                                        v = pt1.Y;
                                    }
                                }
                                break;
                            // The Z component is the third reading of the same normalised E1
                            // direction.
                            case Results.UserDataSolidVars.EVEC_1_Z_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    var pt1 = (material.Stiffness as OrthotropicStiffness).LoadingData.E1Direction.Clone() as Vector3D;
                                    pt1.Normalize();
                                    v = pt1.Z;
                                }
                                break;
                            case Results.UserDataSolidVars.EVEC_1_Z_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        var pt1 = oStiffness.UnloadingData.E1Direction.Clone() as Vector3D;
                                        pt1.Normalize();
                                        v = pt1.Z;
                                    }
                                }
                                break;
                            // The E2 direction is defined for both anisotropic stiffness types, so
                            // the stiffness test is in the inner switch.
                            case Results.UserDataSolidVars.EVEC_2_X_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // Each branch clones and normalises its own class's E2
                                    // direction.
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            var pt1 = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.E2Direction.Clone() as Vector3D;
                                            pt1.Normalize();
                                            v = pt1.X;
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            var pt2 = (material.Stiffness as OrthotropicStiffness).LoadingData.E2Direction.Clone() as Vector3D;
                                            pt2.Normalize();
                                            v = pt2.X;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The unloading E2 direction needs UseUnloading on the matching class.
                            case Results.UserDataSolidVars.EVEC_2_X_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                            if (tStiffness.UseUnloading)
                                            {
                                                var pt1 = tStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                                pt1.Normalize();
                                                v = pt1.X;
                                            }
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                            if (oStiffness.UseUnloading)
                                            {
                                                var pt1 = oStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                                pt1.Normalize();
                                                v = pt1.X;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The Y component follows the X case, branch for branch.
                            case Results.UserDataSolidVars.EVEC_2_Y_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            var pt1 = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.E2Direction.Clone() as Vector3D;
                                            pt1.Normalize();
                                            v = pt1.Y;
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            var pt2 = (material.Stiffness as OrthotropicStiffness).LoadingData.E2Direction.Clone() as Vector3D;
                                            pt2.Normalize();
                                            v = pt2.Y;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            case Results.UserDataSolidVars.EVEC_2_Y_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                            if (tStiffness.UseUnloading)
                                            {
                                                var pt1 = tStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                                pt1.Normalize();
                                                v = pt1.Y;
                                            }
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                            if (oStiffness.UseUnloading)
                                            {
                                                var pt1 = oStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                                pt1.Normalize();
                                                v = pt1.Y;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The Z component completes the normalised E2 direction.
                            case Results.UserDataSolidVars.EVEC_2_Z_L:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            var pt1 = (material.Stiffness as TransverselyIsotropicStiffness).LoadingData.E2Direction.Clone() as Vector3D;
                                            pt1.Normalize();
                                            v = pt1.Z;
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            var pt2 = (material.Stiffness as OrthotropicStiffness).LoadingData.E2Direction.Clone() as Vector3D;
                                            pt2.Normalize();
                                            v = pt2.Z;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The unloading Z component is gated like the other unloading
                            // direction cases.
                            case Results.UserDataSolidVars.EVEC_2_Z_U:
                                if (material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    switch (material.StiffnessType)
                                    {
                                        case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                                            TransverselyIsotropicStiffness tStiffness = material.Stiffness as TransverselyIsotropicStiffness;
                                            if (tStiffness.UseUnloading)
                                            {
                                                var pt1 = tStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                                pt1.Normalize();
                                                v = pt1.Z;
                                            }
                                            break;
                                        case MaterialStiffnessType.ORTHOTROPIC:
                                            OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                            if (oStiffness.UseUnloading)
                                            {
                                                var pt1 = oStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                                pt1.Normalize();
                                                v = pt1.Z;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The third direction is not stored. It is computed from the two
                            // stored directions, so it is always orthogonal to both.
                            case Results.UserDataSolidVars.EVEC_3_X_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    var oStiffness = (material.Stiffness as OrthotropicStiffness);
                                    var e1 = oStiffness.LoadingData.E1Direction.Clone() as Vector3D;
                                    e1.Normalize();
                                    var e2 = oStiffness.LoadingData.E2Direction.Clone() as Vector3D;
                                    e2.Normalize();
                                    // The cross product of the normalised E1 and E2 gives the
                                    // third direction. With E1 = (1,0,0) and E2 = (0,1,0) the
                                    // product is (0,0,1), so X and Y report 0 and Z reports 1.
                                    Vector3D e3 = Vector3D.Cross(e1, e2);
                                    // The product is normalised again because its length is the
                                    // sine of the angle between E1 and E2. For directions 30
                                    // degrees apart that length is 0.5.
                                    e3.Normalize();
                                    v = e3.X;
                                }
                                break;
                            // The unloading third direction uses the unloading E1 and E2
                            // directions, only when UseUnloading is set.
                            case Results.UserDataSolidVars.EVEC_3_X_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        var e1 = oStiffness.UnloadingData.E1Direction.Clone() as Vector3D;
                                        e1.Normalize();
                                        var e2 = oStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                        e2.Normalize();
                                        Vector3D e3 = Vector3D.Cross(e1, e2);
                                        e3.Normalize();
                                        v = e3.X;
                                    }
                                }
                                break;
                            // The Y component recomputes the same cross product.
                            case Results.UserDataSolidVars.EVEC_3_Y_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    var oStiffness = (material.Stiffness as OrthotropicStiffness);
                                    var e1 = oStiffness.LoadingData.E1Direction.Clone() as Vector3D;
                                    e1.Normalize();
                                    var e2 = oStiffness.LoadingData.E2Direction.Clone() as Vector3D;
                                    e2.Normalize();
                                    Vector3D e3 = Vector3D.Cross(e1, e2);
                                    e3.Normalize();
                                    v = e3.Y;
                                }
                                break;
                            case Results.UserDataSolidVars.EVEC_3_Y_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        var e1 = oStiffness.UnloadingData.E1Direction.Clone() as Vector3D;
                                        e1.Normalize();
                                        var e2 = oStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                        e2.Normalize();
                                        Vector3D e3 = Vector3D.Cross(e1, e2);
                                        e3.Normalize();
                                        v = e3.Y;
                                    }
                                }
                                break;
                            // The Z component recomputes the cross product once more.
                            case Results.UserDataSolidVars.EVEC_3_Z_L:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    var oStiffness = (material.Stiffness as OrthotropicStiffness);
                                    var e1 = oStiffness.LoadingData.E1Direction.Clone() as Vector3D;
                                    e1.Normalize();
                                    var e2 = oStiffness.LoadingData.E2Direction.Clone() as Vector3D;
                                    e2.Normalize();
                                    Vector3D e3 = Vector3D.Cross(e1, e2);
                                    e3.Normalize();
                                    v = e3.Z;
                                }
                                break;
                            // The unloading Z component mirrors the unloading X case.
                            case Results.UserDataSolidVars.EVEC_3_Z_U:
                                if (material.StiffnessType == MaterialStiffnessType.ORTHOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    OrthotropicStiffness oStiffness = material.Stiffness as OrthotropicStiffness;
                                    if (oStiffness.UseUnloading)
                                    {
                                        var e1 = oStiffness.UnloadingData.E1Direction.Clone() as Vector3D;
                                        e1.Normalize();
                                        var e2 = oStiffness.UnloadingData.E2Direction.Clone() as Vector3D;
                                        e2.Normalize();
                                        Vector3D e3 = Vector3D.Cross(e1, e2);
                                        e3.Normalize();
                                        v = e3.Z;
                                    }
                                }
                                break;
                            // The Duncan-Chang parameters from here to the unloading modulus
                            // number need Duncan-Chang stiffness behind the ten-type exclusion.
                            case Results.UserDataSolidVars.MODULUS_NUMBER:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    // The modulus number is read at the current stage.
                                    v = (material.Stiffness as DuncanChangHyperbolicStiffness).ModulusNumberAtStage(this.CurrentStage);
                                }
                                break;
                            // The bulk modulus number needs the stress-dependent Poisson's ratio
                            // source.
                            case Results.UserDataSolidVars.BULK_MODULUS:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    DuncanChangHyperbolicStiffness dcStiffness = material.Stiffness as DuncanChangHyperbolicStiffness;
                                    // A constant-Poisson material returns the marker here and
                                    // reports POISSONS_RATIO instead.
                                    if (dcStiffness.PoissonRatioSource == DuncanChangHyperbolicStiffness.PoissonsRatioType.STRESS_DEPENDENT)
                                    {
                                        v = dcStiffness.BulkModulusNumberAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The modulus exponent n has no source gate.
                            case Results.UserDataSolidVars.MODULUS_EXP_N:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as DuncanChangHyperbolicStiffness).ModulusExponentNAtStage(this.CurrentStage);
                                }
                                break;
                            // The bulk modulus exponent m uses the same stress-dependent gate as
                            // the bulk modulus number.
                            case Results.UserDataSolidVars.BULK_MODULUS_EXP_M:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    DuncanChangHyperbolicStiffness dcStiffness = material.Stiffness as DuncanChangHyperbolicStiffness;
                                    if (dcStiffness.PoissonRatioSource == DuncanChangHyperbolicStiffness.PoissonsRatioType.STRESS_DEPENDENT)
                                    {
                                        v = dcStiffness.BulkModulusExponentMAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The Duncan-Chang atmospheric pressure is separate from Barcelona's
                            // ATM_PRESSURE variable.
                            case Results.UserDataSolidVars.ATMOSPHERIC_PRESSURE:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as DuncanChangHyperbolicStiffness).AtmosphericPressureAtStage(this.CurrentStage);
                                }
                                break;
                            // This failure ratio comes from the Duncan-Chang stiffness. FAIL_RATIO
                            // reads strength-model ratios instead.
                            case Results.UserDataSolidVars.FAILURE_RATIO:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as DuncanChangHyperbolicStiffness).FailureRatioRFAtStage(this.CurrentStage);
                                }
                                break;
                            // The unloading modulus number has no UseUnloading flag. It is
                            // unconditional for Duncan-Chang.
                            case Results.UserDataSolidVars.UNLOADING_MODULUS_NUMBER:
                                if (material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    v = (material.Stiffness as DuncanChangHyperbolicStiffness).UnloadingModulusNumberAtStage(this.CurrentStage);
                                }
                                break;
                            // Initial E reads the loading formula. Formulas 1 and 2 carry it, and
                            // formula 3 or any other source returns the marker.
                            case Results.UserDataSolidVars.INITIAL_E_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    // The formula source decides which formula class the loading
                                    // data's Formula is cast to. The cast relies on the source
                                    // matching the stored object.
                                    switch (nStiffness.FormulaSource)
                                    {
                                        case NonLinearStiffness.FormulaType.FORMULA_1:
                                            v = (nStiffness.LoadingData.Formula as StiffnessFormula1).InitialEAtStage(this.CurrentStage);
                                            break;
                                        case NonLinearStiffness.FormulaType.FORMULA_2:
                                            v = (nStiffness.LoadingData.Formula as StiffnessFormula2).InitialEAtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The unloading initial E also needs UseUnloading.
                            case Results.UserDataSolidVars.INITIAL_E_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    // Without UseUnloading the formula source is not consulted.
                                    if (nStiffness.UseUnloading)
                                    {
                                        switch (nStiffness.FormulaSource)
                                        {
                                            case NonLinearStiffness.FormulaType.FORMULA_1:
                                                v = (nStiffness.UnloadingData.Formula as StiffnessFormula1).InitialEAtStage(this.CurrentStage);
                                                break;
                                            case NonLinearStiffness.FormulaType.FORMULA_2:
                                                v = (nStiffness.UnloadingData.Formula as StiffnessFormula2).InitialEAtStage(this.CurrentStage);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                break;
                            // Alpha exists only in formula 1.
                            case Results.UserDataSolidVars.ALPHA_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    // Any other formula source returns the marker.
                                    if (nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_1)
                                    {
                                        v = (nStiffness.LoadingData.Formula as StiffnessFormula1).AlphaAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The unloading alpha needs both UseUnloading and formula 1.
                            case Results.UserDataSolidVars.ALPHA_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading && nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_1)
                                    {
                                        v = (nStiffness.UnloadingData.Formula as StiffnessFormula1).AlphaAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // Pref is carried by formulas 1 and 2.
                            case Results.UserDataSolidVars.PREF_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    switch (nStiffness.FormulaSource)
                                    {
                                        case NonLinearStiffness.FormulaType.FORMULA_1:
                                            v = (nStiffness.LoadingData.Formula as StiffnessFormula1).PrefAtStage(this.CurrentStage);
                                            break;
                                        case NonLinearStiffness.FormulaType.FORMULA_2:
                                            v = (nStiffness.LoadingData.Formula as StiffnessFormula2).PrefAtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The unloading pref needs UseUnloading, then dispatches on the same
                            // formula source.
                            case Results.UserDataSolidVars.PREF_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading)
                                    {
                                        switch (nStiffness.FormulaSource)
                                        {
                                            case NonLinearStiffness.FormulaType.FORMULA_1:
                                                v = (nStiffness.UnloadingData.Formula as StiffnessFormula1).PrefAtStage(this.CurrentStage);
                                                break;
                                            case NonLinearStiffness.FormulaType.FORMULA_2:
                                                v = (nStiffness.UnloadingData.Formula as StiffnessFormula2).PrefAtStage(this.CurrentStage);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                break;
                            // The A parameter is carried by formulas 2 and 3, not formula 1.
                            case Results.UserDataSolidVars.A_PARAMETER_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    switch (nStiffness.FormulaSource)
                                    {
                                        case NonLinearStiffness.FormulaType.FORMULA_2:
                                            v = (nStiffness.LoadingData.Formula as StiffnessFormula2).AAtStage(this.CurrentStage);
                                            break;
                                        case NonLinearStiffness.FormulaType.FORMULA_3:
                                            v = (nStiffness.LoadingData.Formula as StiffnessFormula3).AAtStage(this.CurrentStage);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            // The unloading A follows the loading dispatch once UseUnloading
                            // holds.
                            case Results.UserDataSolidVars.A_PARAMETER_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading)
                                    {
                                        switch (nStiffness.FormulaSource)
                                        {
                                            case NonLinearStiffness.FormulaType.FORMULA_2:
                                                v = (nStiffness.UnloadingData.Formula as StiffnessFormula2).AAtStage(this.CurrentStage);
                                                break;
                                            case NonLinearStiffness.FormulaType.FORMULA_3:
                                                v = (nStiffness.UnloadingData.Formula as StiffnessFormula3).AAtStage(this.CurrentStage);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                break;
                            // B exists only in formula 2.
                            case Results.UserDataSolidVars.B_PARAMETER_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_2)
                                    {
                                        v = (nStiffness.LoadingData.Formula as StiffnessFormula2).BAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The unloading B needs UseUnloading and formula 2.
                            case Results.UserDataSolidVars.B_PARAMETER_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading && nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_2)
                                    {
                                        v = (nStiffness.UnloadingData.Formula as StiffnessFormula2).BAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // M exists only in formula 2, like B.
                            case Results.UserDataSolidVars.M_PARAMETER_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_2)
                                    {
                                        v = (nStiffness.LoadingData.Formula as StiffnessFormula2).MAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The unloading M uses the same two conditions as the unloading B.
                            case Results.UserDataSolidVars.M_PARAMETER_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading && nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_2)
                                    {
                                        v = (nStiffness.UnloadingData.Formula as StiffnessFormula2).MAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // GAMMA_MAX reads GMaxAtStage from formula 3 only.
                            case Results.UserDataSolidVars.GAMMA_MAX_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                    {
                                        v = (nStiffness.LoadingData.Formula as StiffnessFormula3).GMaxAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The unloading variant needs UseUnloading and formula 3.
                            case Results.UserDataSolidVars.GAMMA_MAX_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading && nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                    {
                                        v = (nStiffness.UnloadingData.Formula as StiffnessFormula3).GMaxAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // GAMMA_Y reads TaoYAtStage from formula 3.
                            case Results.UserDataSolidVars.GAMMA_Y_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                    {
                                        v = (nStiffness.LoadingData.Formula as StiffnessFormula3).TaoYAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The unloading variant follows the same two-condition gate.
                            case Results.UserDataSolidVars.GAMMA_Y_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading && nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                    {
                                        v = (nStiffness.UnloadingData.Formula as StiffnessFormula3).TaoYAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // R is formula 3 only.
                            case Results.UserDataSolidVars.R_PARAMETER_L:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                    {
                                        v = (nStiffness.LoadingData.Formula as StiffnessFormula3).RAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The unloading R needs UseUnloading and formula 3.
                            case Results.UserDataSolidVars.R_PARAMETER_U:
                                if (material.StiffnessType == MaterialStiffnessType.NON_LINEAR_ISOTROPIC &&
                                    material.StrengthType != MaterialStrengthType.CH_SOIL &&
                                    material.StrengthType != MaterialStrengthType.CY_SOIL &&
                                    material.StrengthType != MaterialStrengthType.DOUBLE_YIELD &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL &&
                                    material.StrengthType != MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL &&
                                    material.StrengthType != MaterialStrengthType.SOFT_SOIL_CREEP &&
                                    material.StrengthType != MaterialStrengthType.SWELLING_ROCK &&
                                    material.StrengthType != MaterialStrengthType.NORSAND &&
                                    material.StrengthType != MaterialStrengthType.MANZARI_AND_DAFALIAS)
                                {
                                    NonLinearStiffness nStiffness = material.Stiffness as NonLinearStiffness;
                                    if (nStiffness.UseUnloading && nStiffness.FormulaSource == NonLinearStiffness.FormulaType.FORMULA_3)
                                    {
                                        v = (nStiffness.UnloadingData.Formula as StiffnessFormula3).RAtStage(this.CurrentStage);
                                    }
                                }
                                break;
                            // The Norsand stiffness parameters are plain properties, unconditional
                            // once the stiffness type matches.
                            case Results.UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
                                if (material.StiffnessType == MaterialStiffnessType.NORSAND_STIFFNESS)
                                {
                                    v = (material.Stiffness as NorsandStiffness).ShearModulusAtRefPressure;
                                }
                                break;
                            case Results.UserDataSolidVars.REF_PRESSURE_FOR_G:
                                if (material.StiffnessType == MaterialStiffnessType.NORSAND_STIFFNESS)
                                {
                                    v = (material.Stiffness as NorsandStiffness).RefPressureForShearModulus;
                                }
                                break;
                            case Results.UserDataSolidVars.MODULUS_EXPONENT:
                                if (material.StiffnessType == MaterialStiffnessType.NORSAND_STIFFNESS)
                                {
                                    v = (material.Stiffness as NorsandStiffness).ModulusExponent;
                                }
                                break;
                            case Results.UserDataSolidVars.MIN_SHEAR_MODULUS:
                                if (material.StiffnessType == MaterialStiffnessType.NORSAND_STIFFNESS)
                                {
                                    v = (material.Stiffness as NorsandStiffness).MinimumShearModulus;
                                }
                                break;
                            // The Manzari-Dafalias stiffness parameters need
                            // MANZARI_AND_DAFALIAS_STIFFNESS, separate from the strength type test
                            // used above.
                            case Results.UserDataSolidVars.G0_PARAMETER:
                                if (material.StiffnessType == MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS)
                                {
                                    v = (material.Stiffness as ManzariAndDafaliasStiffness).G0;
                                }
                                break;
                            case Results.UserDataSolidVars.V_PARAMETER:
                                if (material.StiffnessType == MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS)
                                {
                                    v = (material.Stiffness as ManzariAndDafaliasStiffness).V;
                                }
                                break;
                            case Results.UserDataSolidVars.PATM_PARAMETER:
                                if (material.StiffnessType == MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS)
                                {
                                    v = (material.Stiffness as ManzariAndDafaliasStiffness).Patm;
                                }
                                break;
                            // The initial void ratio is read from the Manzari-Dafalias stiffness,
                            // not from the hydraulic data used by the VOID_RATIO case.
                            case Results.UserDataSolidVars.INITIAL_VOID_RATIO:
                                if (material.StiffnessType == MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS)
                                {
                                    v = (material.Stiffness as ManzariAndDafaliasStiffness).InitialVoidRatio;
                                }
                                break;
                            // The CH soil stiffness parameters are plain properties.
                            case Results.UserDataSolidVars.G_REF:
                                if (material.StiffnessType == MaterialStiffnessType.CH_SOIL_STIFFNESS)
                                {
                                    v = (material.Stiffness as CHSoilStiffness).GRef;
                                }
                                break;
                            case Results.UserDataSolidVars.N_G:
                                if (material.StiffnessType == MaterialStiffnessType.CH_SOIL_STIFFNESS)
                                {
                                    v = (material.Stiffness as CHSoilStiffness).NG;
                                }
                                break;
                            case Results.UserDataSolidVars.K_REF:
                                if (material.StiffnessType == MaterialStiffnessType.CH_SOIL_STIFFNESS)
                                {
                                    v = (material.Stiffness as CHSoilStiffness).KRef;
                                }
                                break;
                            // M_K is shared by CH soil stiffness and the combined CY/double-yield
                            // stiffness class.
                            case Results.UserDataSolidVars.M_K:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.CH_SOIL_STIFFNESS:
                                        v = (material.Stiffness as CHSoilStiffness).MK;
                                        break;
                                    case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                                    case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
                                        v = (material.Stiffness as CYSoilDoubleYieldStiffness).MK;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The reference pressure is shared by four stiffness classes, each
                            // with its own cast.
                            case Results.UserDataSolidVars.REF_PRESSURE:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.CH_SOIL_STIFFNESS:
                                        v = (material.Stiffness as CHSoilStiffness).ReferencePressure;
                                        break;
                                    case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                                    case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
                                        v = (material.Stiffness as CYSoilDoubleYieldStiffness).ReferencePressure;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).ReferencePressure;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).ReferencePressure;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // K_REF_ISO and R_K are CY/double-yield only.
                            case Results.UserDataSolidVars.K_REF_ISO:
                                if (material.StiffnessType == MaterialStiffnessType.CY_SOIL_STIFFNESS ||
                                    material.StiffnessType == MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS)
                                {
                                    v = (material.Stiffness as CYSoilDoubleYieldStiffness).KRefIso;
                                }
                                break;
                            case Results.UserDataSolidVars.R_K:
                                if (material.StiffnessType == MaterialStiffnessType.CY_SOIL_STIFFNESS ||
                                    material.StiffnessType == MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS)
                                {
                                    v = (material.Stiffness as CYSoilDoubleYieldStiffness).RK;
                                }
                                break;
                            // The hardening-soil stiffness moduli exist in both the plain and the
                            // small-strain classes.
                            case Results.UserDataSolidVars.E_REF_50:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).ERef50;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).ERef50;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case Results.UserDataSolidVars.E_REF_OED:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).ERefOed;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).ERefOed;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // ERefUr follows the same two-class dispatch.
                            case Results.UserDataSolidVars.E_REF_UR:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).ERefUr;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).ERefUr;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The stiffness exponent M is read from the hardening-soil stiffness
                            // classes only.
                            case Results.UserDataSolidVars.M:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).M;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).M;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // PLimit also covers soft-soil stiffness, with both soft-soil types
                            // sharing SoftSoilStiffness.
                            case Results.UserDataSolidVars.P_LIMIT:
                                switch (material.StiffnessType)
                                {
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                                        v = (material.Stiffness as HardeningSoilStiffness).PLimit;
                                        break;
                                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                                        v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).PLimit;
                                        break;
                                    case MaterialStiffnessType.SOFT_SOIL:
                                    case MaterialStiffnessType.SOFT_SOIL_CREEP:
                                        v = (material.Stiffness as SoftSoilStiffness).PLimit;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // G0Ref and Gamma07 exist only for the small-strain hardening-soil
                            // stiffness.
                            case Results.UserDataSolidVars.G0_REF:
                                if (material.StiffnessType == MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN)
                                {
                                    v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).G0Ref;
                                }
                                break;
                            // Gamma07 is a plain property on the small-strain class.
                            case Results.UserDataSolidVars.GAMMA_07:
                                if (material.StiffnessType == MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN)
                                {
                                    v = (material.Stiffness as HardeningSoilWithSmallStrainStiffness).Gamma07;
                                }
                                break;
                            // The bedding normal cases are swelling rock only.
                            case Results.UserDataSolidVars.NORMAL_BEDDING_X:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    SwellingRockStiffness rStiff = material.Stiffness as SwellingRockStiffness;

                                    // The components are copied into a new vector, so normalising
                                    // does not alter the stored plane definition. A stored normal
                                    // of (0,0,2) reports (0,0,1).
                                    var pt1 = new Vector3D(rStiff.BeddingPlaneDef.NormalDirection.X, rStiff.BeddingPlaneDef.NormalDirection.Y, rStiff.BeddingPlaneDef.NormalDirection.Z);
                                    pt1.Normalize();
                                    v = pt1.X;
                                }
                                break;
                            // The Y component repeats the copy and the normalisation.
                            case Results.UserDataSolidVars.NORMAL_BEDDING_Y:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    SwellingRockStiffness rStiff = material.Stiffness as SwellingRockStiffness;

                                    var pt1 = new Vector3D(rStiff.BeddingPlaneDef.NormalDirection.X, rStiff.BeddingPlaneDef.NormalDirection.Y, rStiff.BeddingPlaneDef.NormalDirection.Z);
                                    pt1.Normalize();
                                    v = pt1.Y;
                                }
                                break;
                            // The Z component completes the normalised bedding normal.
                            case Results.UserDataSolidVars.NORMAL_BEDDING_Z:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    SwellingRockStiffness rStiff = material.Stiffness as SwellingRockStiffness;

                                    var pt1 = new Vector3D(rStiff.BeddingPlaneDef.NormalDirection.X, rStiff.BeddingPlaneDef.NormalDirection.Y, rStiff.BeddingPlaneDef.NormalDirection.Z);
                                    pt1.Normalize();
                                    v = pt1.Z;
                                }
                                break;
                            // The swelling rock moduli and Poisson's ratios are plain stiffness
                            // properties.
                            case Results.UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    v = (material.Stiffness as SwellingRockStiffness).ElasticModTangential;
                                }
                                break;
                            case Results.UserDataSolidVars.ELASTIC_MOD_NORMAL:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    v = (material.Stiffness as SwellingRockStiffness).ElasticModNormal;
                                }
                                break;
                            // The out-of-bedding and in-bedding Poisson's ratios are separate
                            // properties.
                            case Results.UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    v = (material.Stiffness as SwellingRockStiffness).PoissonsRatioOutBedding;
                                }
                                break;
                            case Results.UserDataSolidVars.POISSONS_RATIO_IN_BEDDING:
                                if (material.StiffnessType == MaterialStiffnessType.SWELLING_ROCK)
                                {
                                    v = (material.Stiffness as SwellingRockStiffness).PoissonsRatioInBedding;
                                }
                                break;
                            // Mesh quality comes from the mesh's per-element quality list. The
                            // null-conditional chain and the bounds check make a missing mesh, a
                            // missing list or an elementID outside 1..Count return the marker
                            // instead of throwing.
                            case Results.UserDataSolidVars.MESH_QUALITY:
                                if (Cache?.Project?.RS3ModelGraph?.FEMeshNode?.Msh?.QualityMeasure != null && elementID >= 1 && (elementID - 1) < Cache.Project.RS3ModelGraph.FEMeshNode.Msh.QualityMeasure.Count)
                                {
                                    // The element ID is converted to a 0-based row and the first
                                    // entry of that row is returned. For elementID 5, row 4 is
                                    // read.
                                    v = Cache.Project.RS3ModelGraph.FEMeshNode.Msh.QualityMeasure[elementID - 1][0];
                                }
                                break;
                            // Any user variable with stage type THIS that has no case here returns
                            // the marker.
                            default:
                                break;
                        }
                        // This break ends the THIS case after the variable switch.
                        break;
                    // Non-THIS stage types land here with v still holding the marker.
                    default:
                        break;
                }
            }
            else
            {
                // The extra-elastic flag is looked up with the 1-based elementID and the current
                // stage. The mesh lookups above subtract one, but this call does not.
                bool extraElastic = Cache.getIsExtraElasticMaterial(CurrentStage, elementID);
                // Solids receives the element ID, the point index and the result type widened to
                // ulong. A ulong.MaxValue point index is passed through, so Solids interprets the
                // centre request itself. The point resolved above is not used on this path.
                v = Solids.getDataValue(elementID, pointIndex, (ulong)type, material, extraElastic, null, null);
            }
            // Every path ends here: either a value was found, or v still holds double.MaxValue.
            return v;
        }
    }
}
