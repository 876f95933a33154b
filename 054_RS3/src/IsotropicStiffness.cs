/*
 * Holds the isotropic elastic stiffness of one material as two sets of values, one for loading and
 * one for unloading. The loading set can draw its Poisson's ratio and Young's modulus from a block
 * model, as per-material means. The class builds both sets with unit-dependent defaults, copies
 * them on clone and writes them to XML and reads them back. It also converts their pressure values
 * between unit systems and overwrites Young's modulus with the rock mass modulus of a Generalized
 * Hoek-Brown strength. The block model is looked up through GetBMFunctionData, which the loading
 * data also holds as a delegate so that it can fetch the current source later.
 */
namespace RS3
{
    using LORRAVIA;
    using System;
    using static BlockModel.BlockModelMetaDataParameter;

    /// <summary>
    /// Manage the stiffness of an material
    /// </summary>
    public class IsotropicStiffness : MaterialStiffness, BlockModel.INumericPerMaterialQueryable, IMaterialStiffnessWithUnloading
    {
        #region stiffness data
        /// <summary>
        /// Default Poisson's ratio, used at construction, in restoreDefaults, in
        /// ResetToDefaultNumeric and as the fallback when a block model query for this material is
        /// not valid.
        /// </summary>
        const double DEFAULT_POISSON_RATIO_VALUE = 0.3;

        /// <summary>
        /// data describing the material's loading stiffness
        /// </summary>
        public IsotropicStiffnessDataWithBlockModelProvider LoadingData { get; set; }
        /// <summary>
        /// Returns the loading set typed as the base StiffnessData, so callers that work through
        /// the unloading interface can reach it without knowing the block model provider type.
        /// </summary>
        public StiffnessData GetLoadingData()
        {
            return this.LoadingData;
        }

        /// <summary>
        /// data describing the material's unloading stiffness
        /// </summary>
        public IsotropicStiffnessData UnloadingData { get; set; }

        public StiffnessData GetUnloadingData()
        {
            return this.UnloadingData;
        }

        /// <summary>
        /// create an instance of IsotropicStiffness attached to the given instance of MaterialData
        /// </summary>
        public IsotropicStiffness(MaterialData m)
          : base(m)
        {
            // The default Young's modulus depends on the project units: 20000 when large defaults
            // are on, 20 otherwise, each passed through convert_pressure.
            Units units = material.StagedProject.GetUnits();
            var YoungsModulusValue = units.UseLargeDefaults ? units.convert_pressure(20000, 0) : units.convert_pressure(20, 0);
            // The loading data gets the block model source twice: once as the value at this
            // moment, and once as a delegate it can call again later. The last argument is true
            // only for materials whose block type is CHILD.
            this.LoadingData = new IsotropicStiffnessDataWithBlockModelProvider(this, false, GetBMFunctionData(), new BMFunctionObtainDelegate(GetBMFunctionData), DEFAULT_POISSON_RATIO_VALUE, YoungsModulusValue, m.BlockType == MaterialData.BlockModelType.CHILD);
            this.UnloadingData = new IsotropicStiffnessData(this, true);
        }

        #endregion

        #region base property overrides

        /// <summary>
        /// Clone a new instance of IsotropicStiffness (attached to the given instance of MaterialData) as a copy of this one 
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            // The new instance starts with constructor defaults; every value below overwrites one
            // of them, so a value not copied here keeps its default on the copy.
            IsotropicStiffness cloner = new IsotropicStiffness(m);
            cloner.copyBasePropertiesForClone(this);
            cloner.LoadingData.YoungsModulusValue = this.LoadingData.YoungsModulusValue;
            cloner.LoadingData.UsesYoungsModulusResidual = this.LoadingData.UsesYoungsModulusResidual;
            // The residual is copied only when the source uses it; otherwise the copy keeps its
            // constructor value.
            if (this.LoadingData.UsesYoungsModulusResidual) cloner.LoadingData.YoungsModulusResidual = this.LoadingData.YoungsModulusResidual;

            cloner.LoadingData.PoissonsRatioValue = this.LoadingData.PoissonsRatioValue;

            cloner.UnloadingData.YoungsModulus = this.UnloadingData.YoungsModulus;
            cloner.UnloadingData.UsesYoungsModulusResidual = this.UnloadingData.UsesYoungsModulusResidual;
            if (this.UnloadingData.UsesYoungsModulusResidual) cloner.UnloadingData.YoungsModulusResidual = this.UnloadingData.YoungsModulusResidual;

            cloner.UnloadingData.PoissonsRatio = this.UnloadingData.PoissonsRatio;

            // The rock elastic flag lives on the Generalized Hoek-Brown strength, not here: the
            // strength's own clone switches it off on the copy when a block model is loaded, and
            // this instance is left as it is.

            cloner.LoadingData.UseBlockModelPoissonsRatio = this.LoadingData.UseBlockModelPoissonsRatio;
            // The block model flags are copied onto loading data the copy's constructor built,
            // which is bound to the copy's own material rather than this one.
            cloner.LoadingData.UseBlockModelYoungsModulus = this.LoadingData.UseBlockModelYoungsModulus;

            return cloner;
        }

        public override void restoreDefaults(Units units)
        {
            // Unloading is switched off and both sets go back to the same defaults as the
            // constructor: Young's modulus 20000 or 20 by unit setting, and Poisson's ratio 0.3.
            this.UseUnloading = false;

            if (units.UseLargeDefaults)
            {
                this.LoadingData.YoungsModulusValue = units.convert_pressure(20000, 0);
                this.UnloadingData.YoungsModulus = units.convert_pressure(20000, 0);
            }
            else
            {
                this.LoadingData.YoungsModulusValue = units.convert_pressure(20, 0);
                this.UnloadingData.YoungsModulus = units.convert_pressure(20, 0);
            }

            this.LoadingData.UsesYoungsModulusResidual = false;
            this.UnloadingData.UsesYoungsModulusResidual = false;

            if (this.LoadingData.UsesYoungsModulusResidual) this.LoadingData.YoungsModulusResidual = this.LoadingData.YoungsModulus;
            if (this.UnloadingData.UsesYoungsModulusResidual) this.UnloadingData.YoungsModulusResidual = this.UnloadingData.YoungsModulus;

            this.LoadingData.PoissonsRatioValue = DEFAULT_POISSON_RATIO_VALUE;
            this.UnloadingData.PoissonsRatio = DEFAULT_POISSON_RATIO_VALUE;

            // While a live block model exists, restoring defaults also turns the rock elastic
            // method off.
            if (ProjectHasBlockModel) UseRockElasticMethod = false;
        }

        public override void updateERM()
        {
            // Only a Generalized Hoek-Brown strength supplies a rock mass modulus; for any other
            // strength this method changes nothing.
            if (this.StrengthIsGHB)
            {
                // The base update runs first, and only then is ERM read from the strength's GSI
                // parameters and written to both loading and unloading Young's modulus.
                base.updateERM();
                LoadingData.YoungsModulusValue = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
                UnloadingData.YoungsModulus = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
            }
        }

        /// <summary>
        /// Same as updateERM, except that the unloading modulus is set through
        /// SetYoungsModulusModel instead of its property setter.
        /// </summary>
        public void updateERMmodel()
        {
            if (this.StrengthIsGHB)
            {
                base.updateERM();
                this.LoadingData.YoungsModulusValue = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
                UnloadingData.SetYoungsModulusModel((material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM);
            }
        }

        public override void updateERMResidual()
        {
            if (this.StrengthIsGHB)
            {
                base.updateERMResidual();

                // Each set takes the residual rock mass modulus only when it uses a residual;
                // otherwise its stored residual is left alone.
                if (this.LoadingData.UsesYoungsModulusResidual) LoadingData.YoungsModulusResidual = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERMResidual;
                if (this.UnloadingData.UsesYoungsModulusResidual) UnloadingData.YoungsModulusResidual = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERMResidual;
            }
        }
        #endregion
        /// <summary>
        /// The keys written here must match those read in fromXML. Residual values are written even
        /// when their flag is off.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStiffness, xDoc);

            xStiffness.Item("UseUnloading", this.UseUnloading);
            xStiffness.Item("UnloadingStiffness", this.UnloadingStiffness);

            xStiffness.Item("PoissonsRatio", LoadingData.PoissonsRatioValue);
            xStiffness.Item("YoungsModulus", LoadingData.YoungsModulusValue);
            xStiffness.Item("UsesYoungsModulusResidual", LoadingData.UsesYoungsModulusResidual);
            xStiffness.Item("YoungsModulusResidual", LoadingData.YoungsModulusResidual);

            xStiffness.Item("UnPoissonsRatio", UnloadingData.PoissonsRatio);
            xStiffness.Item("UnYoungsModulus", UnloadingData.YoungsModulus);
            xStiffness.Item("UnUsesYoungsModulusResidual", UnloadingData.UsesYoungsModulusResidual);
            xStiffness.Item("UnYoungsModulusResidual", UnloadingData.YoungsModulusResidual);

            xStiffness.Item("UseBlockModelPoissonsRatio", LoadingData.UseBlockModelPoissonsRatio);
            xStiffness.Item("UseBlockModelYoungesModulus", LoadingData.UseBlockModelYoungsModulus);

            return xStiffness;
        }

        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // Every read passes the current value as the fallback, so a key missing from the file
            // leaves that field as it was.
            this.UseUnloading = xStiffness.Item("UseUnloading", this.UseUnloading);
            this.UnloadingStiffness = xStiffness.Item("UnloadingStiffness", this.UnloadingStiffness);

            this.LoadingData.PoissonsRatioValue = xStiffness.Item("PoissonsRatio", this.LoadingData.PoissonsRatioValue);
            this.LoadingData.YoungsModulusValue = xStiffness.Item("YoungsModulus", this.LoadingData.YoungsModulusValue);
            this.LoadingData.UsesYoungsModulusResidual = xStiffness.Item("UsesYoungsModulusResidual", this.LoadingData.UsesYoungsModulusResidual);
            // The residual flag is read before the residual, and the residual is only read when
            // the flag came back true.
            if (this.LoadingData.UsesYoungsModulusResidual) this.LoadingData.YoungsModulusResidual = xStiffness.Item("YoungsModulusResidual", this.LoadingData.YoungsModulusResidual);

            // Files below RS3_FILE_VERSION 3 carry no unloading values, so the unloading set keeps
            // what the constructor gave it.
            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") >= 3)
            {
                this.UnloadingData.PoissonsRatio = xStiffness.Item("UnPoissonsRatio", this.UnloadingData.PoissonsRatio);
                this.UnloadingData.YoungsModulus = xStiffness.Item("UnYoungsModulus", this.UnloadingData.YoungsModulus);
                this.UnloadingData.UsesYoungsModulusResidual = xStiffness.Item("UnUsesYoungsModulusResidual", this.UnloadingData.UsesYoungsModulusResidual);
                if (this.UnloadingData.UsesYoungsModulusResidual) this.UnloadingData.YoungsModulusResidual = xStiffness.Item("UnYoungsModulusResidual", this.UnloadingData.YoungsModulusResidual);
            }

            this.LoadingData.UseBlockModelPoissonsRatio = xStiffness.Item("UseBlockModelPoissonsRatio", this.LoadingData.UseBlockModelPoissonsRatio);
            // The key string must stay identical to the one written in toXML, or saved flags will
            // not load.
            this.LoadingData.UseBlockModelYoungsModulus = xStiffness.Item("UseBlockModelYoungesModulus", this.LoadingData.UseBlockModelYoungsModulus);
        }

        /// <summary>
        /// Convert all stored, unit dependent values to new units
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the four Young's modulus values are pressures; Poisson's ratios have no unit
            // and are not touched.
            LoadingData.YoungsModulusValue = LORRAVIA.Units.SpecialConversions(LoadingData.YoungsModulusValue, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            UnloadingData.YoungsModulus = LORRAVIA.Units.SpecialConversions(UnloadingData.YoungsModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            LoadingData.YoungsModulusResidual = LORRAVIA.Units.SpecialConversions(LoadingData.YoungsModulusResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            UnloadingData.YoungsModulusResidual = LORRAVIA.Units.SpecialConversions(UnloadingData.YoungsModulusResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Fills this material's unloading set from another stiffness's loading set; if the source
        /// is not an IsotropicStiffness, nothing changes.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
            if (fileStiff is IsotropicStiffness isoStiff)
            {
                this.UnloadingData.PoissonsRatio = isoStiff.LoadingData.PoissonsRatio;

                this.UnloadingData.YoungsModulus = isoStiff.LoadingData.YoungsModulus;
                this.UnloadingData.UsesYoungsModulusResidual = isoStiff.LoadingData.UsesYoungsModulusResidual;
                this.UnloadingData.YoungsModulusResidual = isoStiff.LoadingData.YoungsModulusResidual;
            }
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("UseUnloading");
            // The unloading stiffness node and the unloading subtree appear only while unloading
            // is on, so switching UseUnloading changes the shape of the tree.
            if (this.UseUnloading)
                tree.AddNodeToRoot("UnloadingStiffness");

            tree.AddSubTreeToRoot(this.LoadingData.buildTree(proj));
            if (this.UseUnloading)
                tree.AddSubTreeToRoot(this.UnloadingData.buildTree(proj));

            // The Hoek-Brown nodes nest by setting: GHBMethod only with the rock elastic method
            // on, and then EI or MR only for the Generalized Hoek-Diederichs method, picked by
            // UsingEI.
            if (this.StrengthIsGHB)
            {
                int idx = tree.AddNodeToRoot("Generalized Hoek-Brown Estimation");
                tree.AddNodeAsChild(idx, "UseRockElasticMethod");
                if (this.UseRockElasticMethod)
                {
                    tree.AddNodeAsChild(idx, "GHBMethod");
                    if (this.GHBMethod == GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS)
                    {
                        tree.AddNodeAsChild(idx, "UsingEI");
                        if (this.UsingEI)
                            tree.AddNodeAsChild(idx, "EI");
                        else
                            tree.AddNodeAsChild(idx, "MR");
                    }
                }
            }
            return tree;
        }

        /// <summary>
        /// Do we have a valid live block model
        /// </summary>
        public bool ProjectHasBlockModel => (material.StagedProject as RS3Project).PropertyFunctions?.BlockModelFunction?.BlockModelNew != null;

        private BlockModel.BlockModelFunctionData GetBMFunctionData()
        {
            // A block model held on the material as interim takes precedence over the project's
            // block model function.
            if (this.material.BlockModelInterim != null)
                return this.material.BlockModelInterim;
            return (material.StagedProject as RS3Project).PropertyFunctions?.BlockModelFunction;
        }


        /// <summary>
        /// Call this method if you want to create a material stiffness with updated reference values without creation of new material 
        /// </summary>
        internal void RefreshBMParameters()
        {
            Units units = material.StagedProject.GetUnits();
            var YoungsModulusValue = units.UseLargeDefaults ? units.convert_pressure(20000, 0) : units.convert_pressure(20, 0);
            // Replacing LoadingData throws away every loading value set before and starts again
            // from defaults bound to the current block model source. Those defaults are then
            // overwritten with block model means by the query that follows.
            this.LoadingData = new IsotropicStiffnessDataWithBlockModelProvider(this, false, GetBMFunctionData(), new BMFunctionObtainDelegate(GetBMFunctionData), DEFAULT_POISSON_RATIO_VALUE, YoungsModulusValue, this.material.BlockType == MaterialData.BlockModelType.CHILD);
            OnQueryNumericParametersByMaterial(GetBMFunctionData(), material);
        }

        internal void UnuseBMParameters()
        {
            // Turns off both block model flags on the loading set; the numeric values stay as they
            // are.
            this.LoadingData.UseBlockModelPoissonsRatio = false;
            this.LoadingData.UseBlockModelYoungsModulus = false;
        }

        /// <summary>
        /// Set poisson's ratio and young's modulus to the block model means of this material
        /// </summary>
        public void OnQueryNumericParametersByMaterial(BlockModel.BlockModelFunctionData bmFuncData, PropertyData propData)
        {
            // Nothing changes unless a block model is loaded and this material is a CHILD block
            // type.
            if (bmFuncData?.BlockModelNew == null || this.material.BlockType != MaterialData.BlockModelType.CHILD)
                return;

            if (this.LoadingData.PoissonRatioBlockModelParameterExist)
            {
                // The query pairs the block model's Poisson's ratio column with its material
                // column and restricts itself to cells whose material matches this material's ID.
                var poissonQuery = new BlockModel.NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                    bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.PoissonRatio),
                    bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material),
                    material.ID);
                // If the query is not valid, for example when no cell belongs to this material,
                // the ratio falls back to 0.3 rather than keeping the old value.
                this.LoadingData.PoissonsRatioValue = poissonQuery.IsQueryValid ? poissonQuery.mean() : DEFAULT_POISSON_RATIO_VALUE;
            }

            if (this.LoadingData.YoungsModulusBlockModelParameterExist)
            {
                var youngsQuery = new BlockModel.NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                    bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.YoungsModulus),
                    bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material),
                    material.ID);
                // If the query is not valid, Young's modulus falls back to the unit-dependent
                // default: 20000 or 20 through convert_pressure.
                this.LoadingData.YoungsModulusValue = youngsQuery.IsQueryValid ? youngsQuery.mean() : GetDefaultYoungsModulusValue();
            }
        }

        /// <summary>
        /// Reset the block model driven values to their defaults
        /// </summary>
        public void ResetToDefaultNumeric()
        {
            Units units = material.StagedProject.GetUnits();
            // Only values that have a block model parameter behind them are reset; the others are
            // left as they are.
            if (this.LoadingData.PoissonRatioBlockModelParameterExist)
                this.LoadingData.PoissonsRatio = DEFAULT_POISSON_RATIO_VALUE;

            if (this.LoadingData.YoungsModulusBlockModelParameterExist)
            {
                var YoungsModulusValue = units.UseLargeDefaults ? units.convert_pressure(20000, 0) : units.convert_pressure(20, 0);
                this.LoadingData.YoungsModulus = YoungsModulusValue;
            }
        }

        private double GetDefaultYoungsModulusValue()
        {
            Units units = material.StagedProject.GetUnits();
            // The same unit-dependent default the constructor and restoreDefaults use, so all of
            // them agree on the fallback modulus.
            return units.UseLargeDefaults ? units.convert_pressure(20000, 0) : units.convert_pressure(20, 0);
        }
    }
}
