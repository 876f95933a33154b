using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    /// <summary>
    /// This is a standard form of the structural liner layer. Many of the values have staged effects on the value.
    /// </summary>
    public class StandardLinerLayer : LinerLayer
    {
        /// <summary>
        /// Owner of this layer. clone() passes the same owner to the copy, so a clone shares its
        /// owner with the original.
        /// </summary>
        private LinerLayerData _ancestor;

        /// <summary>
        /// Value of young's modulus of this shape
        /// </summary>
        private double elastic_youngs_modulus;
        /// <summary>
        /// Elastic youngs modulus based on the different stages
        /// </summary>
        private Dictionary<Stage, double> _elasticYoungsModulusStageFactors;

        /// <summary>
        /// Poisson Ratio of this shape
        /// </summary>
        private double elastic_poissons_ratio;
        /// <summary>
        /// Poisson Ratio based on the different stages
        /// </summary>
        private Dictionary<Stage, double> _elasticPoissonsRatioStageFactors;

        /// <summary>
        /// Value for shear strength at peak.
        /// </summary>
        private double strength_shear;

        /// <summary>
        /// Compressive strength at peak.
        /// </summary>
        private double strength_compressive_peak;

        /// <summary>
        /// Compressive strength at residual.
        /// </summary>
        private double strength_compressive_residual;

        /// <summary>
        /// Tensile strength at peak.
        /// </summary>
        private double strength_tensile_peak;

        /// <summary>
        /// Tensile strength at residual.
        /// </summary>
        private double strength_tensile_residual;

        /// <summary>
        /// Define the liner by thickness
        /// </summary>
        protected bool is_geometry_thickness;
        /// <summary>
        /// Thickness of the liner
        /// </summary>
        private double geometry_thickness;
        /// <summary>
        /// Thickness based on the different stages
        /// </summary>
        private Dictionary<Stage, double> _thicknessStageFactors;

        /// <summary>
        /// Area of the liner
        /// </summary>
        private double geometry_area;

        /// <summary>
        /// Moment of Inertia for the liner stiffness calculation
        /// </summary>
        private double geometry_moment_of_inertia;

        /// <summary>
        /// include or exclude the weight of the liner in the calculation
        /// </summary>
        private bool is_analysis_include_weight;
        /// <summary>
        /// unit weight of the liner material
        /// </summary>
        private double unit_weight;

        /// <summary>
        /// Plain Constructor.
        /// </summary>
        /// <param name="ancestor">Ancestor that owns this <see cref="LinerLayer"/>.</param>
        public StandardLinerLayer(LinerLayerData ancestor)
        {
            _ancestor = ancestor;
        }

        /// <summary>
        /// This is called when the type gets changed.
        /// </summary>
        protected override void OnLinerLayerTypeChange()
        {
            
        }

        /// <summary>
        /// Grabs the Young's Modulus value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Young's Modulus based on the staged factor.</returns>
        public double ElasticYoungsModulusAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            // Without staging the stored base value comes back unchanged. With staging it is the
            // base value times this stage's factor, e.g. 30000 kPa with a factor of 0.5 gives
            // 15000 kPa.
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.elastic_youngs_modulus;
            }
            else
            {
                // StageFactors must hold an entry for s whenever IsStaged says the stage applies,
                // because the indexer is read with no further check.
                double result = this.elastic_youngs_modulus * StageFactors[s].Standard_YoungsModulus;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Young's Modulus value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Young's Modulus based on the staged factor.</returns>
        public double ElasticYoungsModulusAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            // Relative stages follow the same rule as absolute ones: the base value unless
            // IsRelativeStaged applies, otherwise base times rSF[dstage].
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.elastic_youngs_modulus;
            }
            else
            {
                // dstage is used directly as a key into rSF, so the entry must exist once
                // IsRelativeStaged has passed.
                double result = this.elastic_youngs_modulus * rSF[dstage].Standard_YoungsModulus;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="elastic_youngs_modulus"/>.
        /// </summary>
        [DisplayProperty("Young's Modulus", "[0,inf)", Unit.UnitType.PRESSURE, "Elastic_youngs_modulus")]
        public double Elastic_youngs_modulus
        {
            get
            {
                return this.elastic_youngs_modulus;
            }
            set
            {
                this.elastic_youngs_modulus = value;
            }
        }

        /// <summary>
        /// youngs modulus (influenced by stages)
        /// </summary>
        public Dictionary<Stage, double> ElasticYoungsModulusStageFactors
        {
            get 
            {
                return this._elasticYoungsModulusStageFactors;
            }
            set 
            {
                // Dictionary.Equals compares references, so assigning the same dictionary instance
                // raises no event, but a new dictionary with equal contents does. A null value
                // throws here, before any comparison.
                if (!value.Equals(this._elasticYoungsModulusStageFactors))
                {
                    Dictionary<Stage, double> oldObj = this._elasticYoungsModulusStageFactors;
                    this._elasticYoungsModulusStageFactors = value;
                    // The old and new dictionaries are both passed on, so listeners can undo or
                    // compare the change.
                    RaisePropertyChanged("ElasticYoungsModulusStageFactors", oldObj, value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Poisson's Ratio value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Poisson's Ratio based on the staged factor.</returns>
        public double ElasticPoissonsRatioAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.elastic_poissons_ratio;
            }
            else
            {
                // A Poisson's ratio factor scales the ratio itself, e.g. 0.2 with a factor of 1.5
                // gives 0.3. Nothing here keeps the result inside any range.
                double result = this.elastic_poissons_ratio * StageFactors[s].Standard_PoissonsRatio;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Poisson's Ratio value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Poisson's Ratio based on the staged factor.</returns>
        public double ElasticPoissonsRatioAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.elastic_poissons_ratio;
            }
            else
            {
                return this.elastic_poissons_ratio * rSF[dstage].Standard_PoissonsRatio;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="elastic_poissons_ratio"/>.
        /// </summary>
        [DisplayProperty("Poisson's Ratio","Elastic_poissons_ratio")]
        public double Elastic_poissons_ratio
        {
            get
            {
                return this.elastic_poissons_ratio;
            }
            set
            {
                this.elastic_poissons_ratio = value;
            }
        }

        /// <summary>
        /// poisson ratio (influenced by stages)
        /// </summary>
        public Dictionary<Stage, double> ElasticPoissonsRatioStageFactors
        {
            get
            {
                return this._elasticPoissonsRatioStageFactors;
            }
            set
            {
                // Like the Young's modulus factors, this compares by reference and throws on null.
                if (!value.Equals(this._elasticPoissonsRatioStageFactors))
                {
                    Dictionary<Stage, double> oldObj = this._elasticPoissonsRatioStageFactors;
                    this._elasticPoissonsRatioStageFactors = value;
                    RaisePropertyChanged("ElasticPoissonsRatioStageFactors", oldObj, value, null);
                }
            }
        }

        /// <summary>
        /// Enables plastic materials input
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance enable plastic; otherwise, <c>false</c>.
        /// </value>
        [DisplayProperty("Material Type","IsPlastic")]
        [ComboProperty(typeof(eIsPlasticMaterial))]
        public bool IsPlastic
        {
            get
            {
                return this.isPlastic;
            }
            set
            {
                // The five strength getters below read IsPlastic, so a change here must be
                // announced for each of them, or bound editors keep showing stale strengths.
                this.isPlastic = value;
                RaisePropertyChanged("Strength_shear");
                RaisePropertyChanged("Strength_compressive_peak");
                RaisePropertyChanged("Strength_compressive_residual");
                RaisePropertyChanged("Strength_tensile_peak");
                RaisePropertyChanged("Strength_tensile_residual");
            }
        }

        /// <summary>
        /// Grabs the Shear Strength value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Shear Strength based on the staged factor.</returns>
        public double StrengthShearAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            // The staged strength methods return the stored field whatever IsPlastic is set to.
            // Only the property getters hide strengths when the material is not plastic.
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.strength_shear;
            }
            else
            {
                double result = this.strength_shear * StageFactors[s].Standard_ShearStrength;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Shear Strength value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Shear Strength based on the relative staged factor.</returns>
        public double StrengthShearAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.strength_shear;
            }
            else
            {
                double result = this.strength_shear * rSF[dstage].Standard_ShearStrength;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="strength_shear"/>.
        /// </summary>
        [DisplayProperty("Shear Strength","[0,inf)", Unit.UnitType.PRESSURE, "Strength_shear")]
        public double Strength_shear
        {
            get
            {
                // When the material is not plastic this reads as 0, but the stored value is kept.
                // Switching back to plastic brings it back, and clone, toXML and ConvertToUnit
                // still see it.
                double t = 0;
                if (this.IsPlastic == true)
                {
                    t = this.strength_shear;
                }
                return t;
            }
            set
            {
                // Exact double comparison: setting the same value raises no event, and any change
                // at all, however small, does raise one.
                if (value != this.strength_shear)
                {
                    double old = this.strength_shear;
                    this.strength_shear = value;
                    // Old and new values travel with the event so the change can be reversed.
                    RaisePropertyChanged("Strength_shear", old , value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Compressive Strength (peak) value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Compressive Strength (peak) based on the staged factor.</returns>
        public double StrengthCompressivePeakAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.strength_compressive_peak;
            }
            else
            {
                double result = this.strength_compressive_peak * StageFactors[s].Standard_CompressiveStrength;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Compressive Strength (peak) value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Compressive Strength (peak) based on the relative staged factor.</returns>
        public double StrengthCompressivePeakAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.strength_compressive_peak;
            }
            else
            {
                double result = this.strength_compressive_peak * rSF[dstage].Standard_CompressiveStrength;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="strength_compressive_peak"/>.
        /// </summary>
        [DisplayProperty("Compressive Strength (peak)", "[0,inf)", Unit.UnitType.PRESSURE, "Strength_compressive_peak")]
        public double Strength_compressive_peak
        {
            get
            {
                // Reads as 0 unless the material is plastic. The field itself is never cleared.
                double t = 0;
                if (this.IsPlastic == true)
                {
                    t = this.strength_compressive_peak;
                }
                return t;
            }
            set
            {
                if (value != this.strength_compressive_peak)
                {
                    double old = this.strength_compressive_peak;
                    this.strength_compressive_peak = value;
                    RaisePropertyChanged("Strength_compressive_peak", old, value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Compressive Strength (residual) value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Compressive Strength (residual) based on the staged factor.</returns>
        public double StrengthCompressiveResidualAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.strength_compressive_residual;
            }
            else
            {
                double result = this.strength_compressive_residual * StageFactors[s].Standard_CompressiveStrengthResidual;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Compressive Strength (residual) value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Compressive Strength (residual) based on the relative staged factor.</returns>
        public double StrengthCompressiveResidualAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.strength_compressive_residual;
            }
            else
            {
                double result = this.strength_compressive_residual * rSF[dstage].Standard_CompressiveStrengthResidual;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="strength_compressive_residual"/>.
        /// </summary>
        [DisplayProperty("Compressive Strength (residual)", "[0,inf)", Unit.UnitType.PRESSURE, "Strength_compressive_residual")]
        public double Strength_compressive_residual
        {
            get
            {
                // Reads as 0 unless the material is plastic. The field itself is never cleared.
                double t = 0;
                if (this.IsPlastic == true)
                {
                    t = this.strength_compressive_residual;
                }
                return t;
            }
            set
            {
                if (value != this.strength_compressive_residual)
                {
                    double old = this.strength_compressive_residual;
                    this.strength_compressive_residual = value;
                    RaisePropertyChanged("Strength_compressive_residual", old, value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Tensile Strength (peak) value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Tensile Strength (peak) based on the staged factor.</returns>
        public double StrengthTensilePeakAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.strength_tensile_peak;
            }
            else
            {
                double result = this.strength_tensile_peak * StageFactors[s].Standard_TensileStrength;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Tensile Strength (peak) value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Tensile Strength (peak) based on the relative staged factor.</returns>
        public double StrengthTensilePeakAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.strength_tensile_peak;
            }
            else
            {
                double result = this.strength_tensile_peak * rSF[dstage].Standard_TensileStrength;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="strength_tensile_peak"/>.
        /// </summary>
        [DisplayProperty("Tensile Strength (peak)", "[0,inf)", Unit.UnitType.PRESSURE, "Strength_tensile_peak")]
        public double Strength_tensile_peak
        {
            get
            {
                // Reads as 0 unless the material is plastic. The field itself is never cleared.
                double t = 0;
                if (this.IsPlastic == true)
                {
                    t = this.strength_tensile_peak;
                }
                return t;
            }
            set
            {
                if (value != this.strength_tensile_peak)
                {
                    double old = this.strength_tensile_peak;
                    this.strength_tensile_peak = value;
                    RaisePropertyChanged("Strength_tensile_peak", old, value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Tensile Strength (residual) value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Tensile Strength (residual) based on the staged factor.</returns>
        public double StrengthTensileResidualAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.strength_tensile_residual;
            }
            else
            {
                double result = this.strength_tensile_residual * StageFactors[s].Standard_TensileStrengthResidual;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Tensile Strength (residual) value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Tensile Strength (residual) based on the relative staged factor.</returns>
        public double StrengthTensileResidualAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.strength_tensile_residual;
            }
            else
            {
                double result = this.strength_tensile_residual * rSF[dstage].Standard_TensileStrengthResidual;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="strength_tensile_residual"/>.
        /// </summary>
        [DisplayProperty("Tensile Strength (residual)", "[0,inf)", Unit.UnitType.PRESSURE, "Strength_tensile_residual")]
        public double Strength_tensile_residual
        {
            get
            {
                // Reads as 0 unless the material is plastic. The field itself is never cleared.
                double t = 0;
                if (this.IsPlastic == true)
                {
                    t = this.strength_tensile_residual;
                }
                return t;
            }
            set
            {
                if (value != this.strength_tensile_residual)
                {
                    double old = this.strength_tensile_residual;
                    this.strength_tensile_residual = value;
                    RaisePropertyChanged("Strength_tensile_residual", old, value, null);
                }
            }
        }

        /// <summary>
        /// Define liner by thickness
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is geometry thickness]; otherwise, <c>false</c>.
        /// </value>
        public bool Is_geometry_thickness
        {
            get
            {
                return this.is_geometry_thickness;
            }
            set
            {
                // Thickness is shown in one mode and area and moment of inertia in the other, and
                // their getters read this flag, so all three are announced.
                this.is_geometry_thickness = value;
                RaisePropertyChanged("Geometry_thickness");
                RaisePropertyChanged("Geometry_area");
                RaisePropertyChanged("Geometry_moment_of_inertia");
            }
        }

        /// <summary>
        /// Grabs the Thickness value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Thickness based on the staged factor.</returns>
        public double GeometryThicknessAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            // Like the strengths, staged geometry ignores the thickness/area mode. It always
            // scales the stored field.
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.geometry_thickness;
            }
            else
            {
                double result = this.geometry_thickness * StageFactors[s].Standard_Thickness;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Thickness value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Thickness based on the relative staged factor.</returns>
        public double GeometryThicknessAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.geometry_thickness;
            }
            else
            {
                double result = this.geometry_thickness * rSF[dstage].Standard_Thickness;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="geometry_thickness"/>.
        /// </summary>
        [DisplayProperty("Thickness", "(0,inf)", Unit.UnitType.LENGTH, "Geometry_thickness")]
        public double Geometry_thickness
        {
            get
            {
                // Reads as 0 when the liner is defined by area. The stored thickness stays for
                // when the mode switches back.
                double t = 0;
                if (this.Is_geometry_thickness == true)
                {
                    t = this.geometry_thickness;
                }
                return t;
            }
            set
            {
                // Exact double comparison, so only a real change raises an event.
                if (value != this.geometry_thickness)
                {
                    double old = this.geometry_thickness;
                    this.geometry_thickness = value;
                    RaisePropertyChanged("Geometry_thickness", old, value, null);
                }
            }
        }

        /// <summary>
        /// thickness of the liner (influenced by stages)
        /// </summary>
        public Dictionary<Stage, double> ThicknessRatioStageFactors
        {
            get
            {
                return this._thicknessStageFactors;
            }
            set
            {
                // Compares by reference and throws on a null value.
                if (!value.Equals(this._thicknessStageFactors))
                {
                    Dictionary<Stage, double> oldObj = this._thicknessStageFactors;
                    this._thicknessStageFactors = value;
                    RaisePropertyChanged("ThicknessStageFactors", oldObj, value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Area value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Area based on the staged factor.</returns>
        public double GeometryAreaAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.geometry_area;
            }
            else
            {
                double result = this.geometry_area * StageFactors[s].Standard_Area;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Area value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Area based on the relative staged factor.</returns>
        public double GeometryAreaAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.geometry_area;
            }
            else
            {
                double result = this.geometry_area * rSF[dstage].Standard_Area;
                return result;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="geometry_area"/>.
        /// </summary>
        [DisplayProperty("Area", "[0,inf)", Unit.UnitType.AREA, "Geometry_area")]
        public double Geometry_area
        {
           get
            {
                // Reads as 0 when the liner is defined by thickness. Area and thickness are kept
                // side by side and the flag picks which one is live.
                double t = 0;
                if (this.Is_geometry_thickness == false)
                {
                    t = this.geometry_area;
                }
                return t;
            }
            set
            {
                if (value != this.geometry_area)
                {
                    double old = this.geometry_area;
                    this.geometry_area = value;
                    RaisePropertyChanged("Geometry_area", old, value, null);
                }
            }
        }

        /// <summary>
        /// Grabs the Momentum or Inertia value for the given <see cref="Stage"/>.
        /// </summary>
        /// <param name="s">The stage we want the value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Momentum or Inertia based on the staged factor.</returns>
        public double GeometryMomentOfInertiaAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return this.geometry_moment_of_inertia;
            }
            else
            {
                double result = this.geometry_moment_of_inertia * StageFactors[s].Standard_MomentOfInertia;
                return result;
            }
        }

        /// <summary>
        /// Grabs the Momentum or Inertia value for the given <see cref="LinerRelativeStageFactors"/> by key.
        /// </summary>
        /// <param name="dstage">The key of <paramref name="rSF"/> to use.</param>
        /// <param name="rSF">Relative Stage factors.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        /// <returns>Momentum or Inertia based on the relative staged factor.</returns>
        public double GeometryMomentOfInertiaAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return this.geometry_moment_of_inertia;
            }
            else
            {
                return this.geometry_moment_of_inertia * rSF[dstage].Standard_MomentOfInertia;
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="geometry_moment_of_inertia"/>.
        /// </summary>
        public double Geometry_moment_of_inertia
        {
            get
            {
                // Belongs with area: it reads as 0 while the liner is defined by thickness.
                double t = 0;
                if (this.Is_geometry_thickness == false)
                {
                    t = this.geometry_moment_of_inertia;
                }
                return t;
            }
            set
            {
                if (value != this.geometry_moment_of_inertia)
                {
                    double old = this.geometry_moment_of_inertia;
                    this.geometry_moment_of_inertia = value;
                    RaisePropertyChanged("Geometry_moment_of_inertia", old, value, null);
                }
            }
        }

        /// <summary>
        /// Enables usage of unit weight.
        /// </summary>
        [DisplayProperty("Include Weight in Analysis", "Is_analysis_include_weight")]
        public bool Is_analysis_include_weight
        {
            get
            {
                return this.is_analysis_include_weight;
            }
            set
            {
                this.is_analysis_include_weight = value;
                // Unit_weight's getter depends on this flag, but only this property is announced
                // here.
                RaisePropertyChanged("Is_analysis_include_weight");
            }
        }

        /// <summary>
        /// Gets / Sets <see cref="unit_weight"/>.
        /// </summary>
        [DisplayProperty("Unit Weight", "[0,inf)", Unit.UnitType.UNIT_WEIGHT, "Unit_weight")]
        public double Unit_weight
        {
            get
            {
                // Reads as 0 unless weight is included. The stored unit weight stays for when the
                // flag is set again.
                double t = 0;
                if (this.Is_analysis_include_weight == true)
                {
                    t = this.unit_weight;
                }
                return t;
            }
            set
            {
                if (value != this.unit_weight)
                {
                    double old = this.unit_weight;
                    this.unit_weight = value;
                    RaisePropertyChanged("Unit_weight", old, value, null);
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="StandardLinerLayer"/> with all the same values as this one, unless overridden.
        /// </summary>
        /// <returns>The cloned <see cref="StandardLinerLayer"/>.</returns>
        public override LinerLayer clone()
        {
            // Fields are set directly in the initializer, so building the copy raises no
            // property-change events. The per-stage dictionaries are not part of this initializer.
            StandardLinerLayer sll = new StandardLinerLayer(this._ancestor)
            {
                elastic_youngs_modulus = this.elastic_youngs_modulus,
                elastic_poissons_ratio = this.elastic_poissons_ratio,
                isPlastic = this.isPlastic,
                strength_shear = this.strength_shear,
                strength_compressive_peak = this.strength_compressive_peak,
                strength_compressive_residual = this.strength_compressive_residual,
                strength_tensile_peak = this.strength_tensile_peak,
                strength_tensile_residual = this.strength_tensile_residual,
                is_geometry_thickness = this.is_geometry_thickness,
                geometry_thickness = this.geometry_thickness,
                geometry_area = this.geometry_area,
                geometry_moment_of_inertia = this.geometry_moment_of_inertia,
                is_analysis_include_weight = this.is_analysis_include_weight,
                unit_weight = this.unit_weight
            };
            return sll;
        }

        /// <summary>
        /// This will restore all the default values for this layer depending on which <paramref name="units"/> is provided.
        /// </summary>
        /// <param name="units">Which Units we want to generate default values for.</param>
        public override void restoreDefaults(Units units)
        {
            // Defaults are written straight into the fields, with no change events, and each is
            // stated in the metric base unit (MPa, m, m2, m4, MN/m3) and converted into the given
            // unit system, rounded to the given number of decimals.
            this.elastic_youngs_modulus = units.convert_pressure(30000, 0);
            // Poisson's ratio has no unit, so it is set as is.
            this.elastic_poissons_ratio = 0.2;
            // Defaults to an elastic, thickness-based, weightless liner. The strength, area and
            // unit weight defaults are still filled in so that switching modes later shows
            // sensible numbers.
            this.isPlastic = false;
            this.strength_shear = units.convert_pressure(5, 1);
            this.strength_compressive_peak = units.convert_pressure(35, 1);
            this.strength_compressive_residual = units.convert_pressure(5, 1);
            this.strength_tensile_peak = units.convert_pressure(5, 1);
            this.strength_tensile_residual = units.convert_pressure(0, 1);
            this.is_geometry_thickness = true;
            this.geometry_thickness = units.convert_length(0.1, 3);
            this.geometry_area = units.convert_area(0.1, 3);
            this.geometry_moment_of_inertia = units.convert_moment_of_inertia(0.000083, 8);
            this.is_analysis_include_weight = false;
            this.unit_weight = units.convert_unit_weight(0.02, 4);
        }

        /// <summary>
        /// Grabs the thickness for this layer.
        /// </summary>
        /// <param name="s">The <see cref="Stage"/> that we want this value in.</param>
        /// <param name="StageFactors">All the <see cref="LinerStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        public override double getThickness(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            // The base class asks for thickness in general, and this layer answers with its staged
            // thickness field whatever the geometry mode.
            return this.GeometryThicknessAtStage(s, StageFactors, is_stage_prop_on);
        }

        /// <summary>
        /// Grabs the thickness for a relative stage.
        /// </summary>
        /// <param name="dstage">The key of value in <paramref name="rSF"/>.</param>
        /// <param name="rSF">The collection of <see cref="LinerRelativeStageFactors"/>.</param>
        /// <param name="is_stage_prop_on">Specifies if the staged factor property is on or not.</param>
        public override double getThicknessAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            return this.GeometryThicknessAtRelativeStage(dstage, rSF, is_stage_prop_on);
        }

        /// <summary>
        /// converts all the values contained from one set of units to another.
        /// </summary>
        /// <param name="oldUnit">Old units this is in.</param>
        /// <param name="newUnit">New units this should be in.</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Every dimensioned field is converted in place from oldUnit to newUnit. Calling this
            // twice with the same pair converts twice.
            this.elastic_youngs_modulus = Units.SpecialConversions(this.elastic_youngs_modulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, Roundings.pressure);
            // Strengths are converted even while the material is not plastic, because the hidden
            // values are kept.
            this.strength_shear = Units.SpecialConversions(this.strength_shear, oldUnit, newUnit, Unit.UnitType.PRESSURE, Roundings.pressure);
            this.strength_compressive_peak = Units.SpecialConversions(this.strength_compressive_peak, oldUnit, newUnit, Unit.UnitType.PRESSURE, Roundings.pressure);
            this.strength_compressive_residual = Units.SpecialConversions(this.strength_compressive_residual, oldUnit, newUnit, Unit.UnitType.PRESSURE, Roundings.pressure);
            this.strength_tensile_peak = Units.SpecialConversions(this.strength_tensile_peak, oldUnit, newUnit, Unit.UnitType.PRESSURE, Roundings.pressure);
            this.strength_tensile_residual = Units.SpecialConversions(this.strength_tensile_residual, oldUnit, newUnit, Unit.UnitType.PRESSURE, Roundings.pressure);
            this.geometry_thickness = Units.SpecialConversions(this.geometry_thickness, oldUnit, newUnit, Unit.UnitType.LENGTH, Roundings.pressure);
            this.geometry_area = Units.SpecialConversions(this.geometry_area, oldUnit, newUnit, Unit.UnitType.AREA, Roundings.pressure);
            this.unit_weight = Units.SpecialConversions(this.unit_weight, oldUnit, newUnit, Unit.UnitType.FORCE, Roundings.pressure);
            // Poisson's ratio is left out because it has no unit.
            this.geometry_moment_of_inertia = Units.SpecialConversions(this.geometry_moment_of_inertia, oldUnit, newUnit, Unit.UnitType.MOMENT_OF_INERTIA, Roundings.pressure);
        }
        
        /// <summary>
        /// Saves XML data about this object to the provided <paramref name="xLinerType"/>.
        /// </summary>
        /// <param name="xLinerType">The XML element to save our data to.</param>
        /// <param name="xDoc">The XML document containing <paramref name="xLinerType"/> that we can get meta data from.</param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xLinerType, XDocumentWithMetadata xDoc)
        {
            // Base data is written first, on the same element, so the names below must not clash
            // with the base class's names.
            base.toXML(xLinerType, xDoc);

            // These element names form the saved file format and must match the names read in
            // fromXML exactly. Renaming one here without also changing it in fromXML loses that
            // value on load.
            xLinerType.Item("elastic_youngs_modulus", this.elastic_youngs_modulus);
            xLinerType.Item("elastic_poissons_ratio", this.elastic_poissons_ratio);

            xLinerType.Item("isPlastic", this.isPlastic);
            xLinerType.Item("strength_shear", this.strength_shear);
            xLinerType.Item("strength_compressive_peak", this.strength_compressive_peak);
            xLinerType.Item("strength_compressive_residual", this.strength_compressive_residual);
            xLinerType.Item("strength_tensile_peak", this.strength_tensile_peak);
            xLinerType.Item("strength_tensile_residual", this.strength_tensile_residual);

            xLinerType.Item("is_geometry_thickness", this.is_geometry_thickness);

            xLinerType.Item("geometry_thickness", this.geometry_thickness);
            xLinerType.Item("geometry_area", this.geometry_area);
            xLinerType.Item("geometry_moment_of_inertia", this.geometry_moment_of_inertia);

            xLinerType.Item("is_analysis_include_weight", this.is_analysis_include_weight);
            // Unit weight is stored under the "analysis_include_weight" name, and fromXML reads it
            // back from that same name.
            xLinerType.Item("analysis_include_weight", this.unit_weight);

            return xLinerType;
        }
        
        /// <summary>
        /// Sets the values contained in this object to those provided in the XML element <paramref name="xStiffness"/>.
        /// </summary>
        /// <param name="xStiffness">Element containing the new values.</param>
        /// <param name="xDoc">Document containing <paramref name="xStiffness"/> that we can grab meta data from.</param>
        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            // Base data is read first, mirroring the order in toXML.
            base.fromXML(xStiffness, xDoc);

            // Each read falls back to the value the field already holds, so a missing element
            // keeps the current value. Restoring defaults before loading gives files that lack
            // newer elements sensible values.
            this.elastic_youngs_modulus = xStiffness.Item("elastic_youngs_modulus", this.elastic_youngs_modulus);
            this.elastic_poissons_ratio = xStiffness.Item("elastic_poissons_ratio", this.elastic_poissons_ratio);

            // Fields are assigned directly, so loading raises no property-change events.
            this.isPlastic = xStiffness.Item("isPlastic", this.isPlastic);
            this.strength_shear = xStiffness.Item("strength_shear", this.strength_shear);
            this.strength_compressive_peak = xStiffness.Item("strength_compressive_peak", this.strength_compressive_peak);
            this.strength_compressive_residual = xStiffness.Item("strength_compressive_residual", this.strength_compressive_residual);
            this.strength_tensile_peak = xStiffness.Item("strength_tensile_peak", this.strength_tensile_peak);
            this.strength_tensile_residual = xStiffness.Item("strength_tensile_residual", this.strength_tensile_residual);

            this.is_geometry_thickness = xStiffness.Item("is_geometry_thickness", this.is_geometry_thickness);
            this.geometry_thickness = xStiffness.Item("geometry_thickness", this.geometry_thickness);
            this.geometry_area = xStiffness.Item("geometry_area", this.geometry_area);
            this.geometry_moment_of_inertia = xStiffness.Item("geometry_moment_of_inertia", this.geometry_moment_of_inertia);

            this.is_analysis_include_weight = xStiffness.Item("is_analysis_include_weight", this.is_analysis_include_weight);
            // Read from the "analysis_include_weight" name, matching the name toXML writes.
            this.unit_weight = xStiffness.Item("analysis_include_weight", this.unit_weight);
        }

        /// <summary>
        /// builds a property tree from this element presenting the properties that should be exposed to the
        /// users.
        /// </summary>
        /// <param name="proj">Project this Liner is in</param>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The tree lists only the editors that apply to the current modes. It has to be
            // rebuilt after IsPlastic or Is_geometry_thickness changes.
            RFCPropertyTree root = new RFCPropertyTree(this);
            root.AddNodeToRoot("Elastic_youngs_modulus", eRFCPropertyTreeFilters.NONE);
            root.AddNodeToRoot("Elastic_poissons_ratio", eRFCPropertyTreeFilters.NONE);
            root.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.NONE);
            // Strength editors appear only for plastic material, matching the getters that read 0
            // otherwise.
            if (this.IsPlastic)
            {
                root.AddNodeToRoot("Strength_shear", eRFCPropertyTreeFilters.NONE);
                root.AddNodeToRoot("Strength_compressive_peak", eRFCPropertyTreeFilters.NONE);
                root.AddNodeToRoot("Strength_compressive_residual", eRFCPropertyTreeFilters.NONE);
                root.AddNodeToRoot("Strength_tensile_peak", eRFCPropertyTreeFilters.NONE);
                root.AddNodeToRoot("Strength_tensile_residual", eRFCPropertyTreeFilters.NONE);
            }
            // Exactly one geometry input is shown, depending on whether the liner is defined by
            // thickness or by area.
            if (this.Is_geometry_thickness)
            {
                root.AddNodeToRoot("Geometry_thickness", eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                root.AddNodeToRoot("Geometry_area", eRFCPropertyTreeFilters.NONE);
            }
            root.AddNodeToRoot("Is_analysis_include_weight", eRFCPropertyTreeFilters.NONE);
            // Unit weight is listed even when weight is excluded, in which case its getter reads
            // 0.
            root.AddNodeToRoot("Unit_weight", eRFCPropertyTreeFilters.NONE);
            return root;
        }
    }
}
