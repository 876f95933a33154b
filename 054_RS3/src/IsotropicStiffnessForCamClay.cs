using LORRAVIA;
using System;
using System.ComponentModel;

namespace RS3
{
    /// <summary>
    /// Stiffness for a critical-state clay: either a constant shear modulus or a constant Poisson's
    /// ratio, selected by ElasticParameters.
    /// </summary>
    public class IsotropicStiffnessForCamClay : MaterialStiffness
    { 
        /// <summary>
        /// Specifies the type of elastic parameters to use
        /// </summary>
        public enum ElasticParameterType
        {
            /// <summary>
            /// the shear modulus is constant
            /// </summary>
            [Description("Constant Shear Modulus")]
            CONSTANT_SHEAR_MODULUS,
            /// <summary>
            /// poisson's ratio is constant
            /// </summary>
            [Description("Constant Poisson Ratio")]
            CONSTANT_POISSON_RATIO
        };

        /// <summary>
        /// manages the type of elastic parameters used, and their values
        /// </summary>
        ElasticParameterType _elasticParameters;
        /// <summary>
        /// the shear modulus, if it is constant
        /// </summary>
        double _shearModulus;
        /// <summary>
        /// poisson's ratio, if it is constant
        /// </summary>
        double _poissonsRatio;


        /// <summary>
        /// create an instance of IsotropicStiffnessForCamClay attached to the given instance of MaterialData
        /// </summary>
        public IsotropicStiffnessForCamClay(MaterialData m) : base(m)
        {
        }

        #region base property overrides

        /// <summary>
        /// Clone a new instance of IsotropicStiffnessForCamClay (attached to the given instance of MaterialData) as a copy of this one 
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            // Backing fields are copied directly, because the public getters return zero for
            // whichever parameter is not selected.
            IsotropicStiffnessForCamClay cloner = new IsotropicStiffnessForCamClay(m);
            cloner.copyBasePropertiesForClone(this);
            cloner.ElasticParameters = this.ElasticParameters;
            cloner._shearModulus = this._shearModulus;
            cloner._poissonsRatio = this._poissonsRatio;
            return cloner;
		}

        public override void restoreDefaults(Units units)
        {
            this.ElasticParameters = ElasticParameterType.CONSTANT_SHEAR_MODULUS;

            if (units.UseLargeDefaults)
            {
                // The second argument to convert_pressure here is 2, where the isotropic defaults
                // use 0.
                _shearModulus = units.convert_pressure(8333.33, 2);
            }
            else
            {
                _shearModulus = units.convert_pressure(8.33333, 2);
            }

            // Poisson's ratio is reset too, although the default type is constant shear modulus,
            // so it is ready if the user switches.
            this._poissonsRatio = 0.3;
        }
        #endregion

        #region properties



        /// <summary>
        /// Return the specified elastic parameter type
        /// </summary>
        [DisplayProperty("Elastic Parameter", "ElasticParameters")]
        [ComboProperty(typeof(ElasticParameterType))]
        [ResettingProperty]
        public ElasticParameterType ElasticParameters
        {
            get
            {
                return this._elasticParameters;
            }

            // Changing the type also raises change events for both parameters, since their getters
            // return zero or the stored value depending on the type.
            set
            {
                if (this._elasticParameters != value)
                {
                    ElasticParameterType oldValue = this._elasticParameters;
                    this._elasticParameters = value;
                    RaisePropertyChanged("ElasticParameters", oldValue, value);
                    RaisePropertyChanged("ShearModulus");
                    RaisePropertyChanged("PoissonsRatio");
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStiffness, xDoc);

            // The type is stored as its integer value, so reordering the enum members would change
            // how saved files load.
            xStiffness.Item("ElasticParameters", (int)this._elasticParameters);
            xStiffness.Item("ShearModulus", this._shearModulus);
            xStiffness.Item("PoissonsRatio", this._poissonsRatio);

            return xStiffness;
        }

        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // Fields are set directly on load, so no property change events are raised while
            // reading.
            this._elasticParameters = (ElasticParameterType)xStiffness.Item("ElasticParameters", (int)this._elasticParameters);
            this._shearModulus = xStiffness.Item("ShearModulus", this._shearModulus);
            this._poissonsRatio = xStiffness.Item("PoissonsRatio", this._poissonsRatio);
        }
        #endregion

        #region accessor methods

        /// <summary>
        /// Get the value of the shear modulus
        /// </summary>
        /// <remarks>
        /// if the shear modulus is not specified as an elastic paramater, return zero
        /// </remarks>
        [DisplayProperty("Shear Modulus", "[0,inf)", Unit.UnitType.PRESSURE, "ShearModulus")]
        public double ShearModulus
        {
            get
            {
                // The stored value is kept when the other type is selected; only the displayed
                // value becomes zero.
                double value = 0.0;

                if (this.ElasticParameters == ElasticParameterType.CONSTANT_SHEAR_MODULUS)
                    value = _shearModulus;

                return value;
            }

            set
            {
                // The setter compares with the stored field, not the getter, so a value set while
                // hidden is still kept.
                if (value != _shearModulus)
                {
                    double oldValue = this._shearModulus;
                    this._shearModulus = value;
                    RaisePropertyChanged("ShearModulus", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Get the stageable value of the shear modulus for the given stage
        /// </summary>
        public double ShearModulusAtStage(Stage s)
        {
            // Both branches return the stored value, so no stage factor is applied to the Cam Clay
            // shear modulus.
            if (!this.IsStaged(s))
                return this._shearModulus;
            return this._shearModulus;
        }

        /// <summary>
        /// Get the value of poissons ratio
        /// </summary>
        /// <remarks>
        /// if poisson's ratio is not specified as an elastic parameter, return zero
        /// </remarks>
        [DisplayProperty("Poisson's Ratio", "[0,0.5)", Unit.UnitType.UNITLESS, "PoissonsRatio")]
        public double PoissonsRatio
        {
            get
            {
                // Returns zero unless the constant Poisson's ratio type is selected; the stored
                // value is kept either way.
                double value = 0.0;

                if (this.ElasticParameters == ElasticParameterType.CONSTANT_POISSON_RATIO)
                    value = this._poissonsRatio;

                return value;
            }

            set
            {
                if (value != this._poissonsRatio)
                {
                    double oldValue = this._poissonsRatio;
                    this._poissonsRatio = value;
                    RaisePropertyChanged("PoissonsRatio", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Ge the stageable value of poissons ratio for the given stage
        /// </summary>
        public double PoissonsRatioAtStage(Stage s)
        {
            // Both branches return the stored value, so no stage factor is applied here.
            if (!this.IsStaged(s))
                return this._poissonsRatio;
            return this._poissonsRatio;
        }
        #endregion

        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
            // Cam Clay stiffness has no unloading data, so copying loading to unloading is not
            // supported.
            throw new NotSupportedException();
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("ElasticParameters");
            // Only the parameter matching the selected type is shown in the editor.
            if (this.ElasticParameters == ElasticParameterType.CONSTANT_SHEAR_MODULUS)
                tree.AddNodeToRoot("ShearModulus");
            else
                tree.AddNodeToRoot("PoissonsRatio");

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

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Uses the public setter, so a change event is raised; only the shear modulus is
            // converted, since Poisson's ratio is dimensionless.
            this.ShearModulus = LORRAVIA.Units.SpecialConversions(this._shearModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
    }
}
