/*
 * Holds the isotropic elastic inputs for one loading or unloading branch of a material's
 * stiffness: Poisson's ratio, Young's modulus and an optional residual modulus. Each setter raises
 * a change notification only when the value actually differs. The owning IsotropicStiffness
 * supplies the Hoek-Brown and rock-mass flags, the material and its stage factors. When the
 * strength is generalized Hoek-Brown and the rock elastic method is on, reading the modulus first
 * calls back into the stiffness to recompute. The per-stage accessors scale the stored base values
 * by the material's stage factors, and buildTree picks which of these properties the editor shows.
 */
using System.ComponentModel;

using LORRAVIA.PropertyDefinitions;

namespace RS3
{
    public class IsotropicStiffnessData : StiffnessData, LORRAVIA.IRFCProperty
    {
        /// <summary>
        /// Owning stiffness, shared with the subclass. Every accessor below dereferences it without
        /// a null check, so it must be set through the constructor.
        /// </summary>
        protected IsotropicStiffness _stiffness;
        private double _poissonsRatio;
        protected double _youngsModulus;
        private bool _usesYoungsModulusResidual;
        private double _youngsModulusResidual;

        [LORRAVIA.DisplayPropertyAttribute("Poisson's Ratio", "[0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS, "PoissonsRatio")]
        public double PoissonsRatio
        {
            get
            {
                return _poissonsRatio;
            }
            set
            {
                // Only a differing value is stored and announced. Because NaN never equals itself,
                // assigning NaN raises a notification every time.
                if (_poissonsRatio != value)
                {
                    double oldVal = _poissonsRatio;
                    _poissonsRatio = value;
                    RaisePropertyChanged("PoissonsRatio", oldVal, value);
                }
            }
        }
        /// <summary>
        /// Returns the unscaled ratio when the stage is null, stage factors are off or the stage is
        /// unknown. Otherwise it multiplies by the stage's Poisson factor; for example, 0.3 with a
        /// factor of 0.5 gives 0.15.
        /// </summary>
        public double PoissonsRatioAtStage(LORRAVIA.Stage s)
        {
            if (!_stiffness.IsStaged(s))
            {
                return _poissonsRatio;
            }
            else
            {
                return _poissonsRatio * _stiffness.material.StageFactors[s].Isotropic_PoissonsRatio;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Young's Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "YoungsModulus")]
        public double YoungsModulus
        {
            get
            {
                // The getter has a side effect. Under Hoek-Brown strength with rock-mass
                // computation on, updateERM runs before the stored field is returned.
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                {
                    _stiffness.updateERM();
                }
                return _youngsModulus;
            }
            set
            {
                if (_youngsModulus != value)
                {
                    double oldVal = _youngsModulus;
                    _youngsModulus = value;
                    RaisePropertyChanged("YoungsModulus", oldVal, value);
                }
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Young's Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ReadOnlyYoungsModulus")]
        [ReadOnly(true)]
        public double ReadOnlyYoungsModulus
        {
            get
            {
                // Goes through YoungsModulus, so this read-only copy triggers the same recompute
                // as the editable property.
                return YoungsModulus; // non-dialog version
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Young's Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ReadOnlyYoungsModulusModel")]
        [ReadOnly(true)]
        public double ReadOnlyYoungsModulusModel
        {
            get
            {
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                {
                    // Calls updateERMmodel rather than updateERM, so this read-only view can
                    // return a value from a different recompute path than YoungsModulus.
                    _stiffness.updateERMmodel();
                }
                return _youngsModulus;
            }
        }

        /// <summary>
        /// Writes the field directly. This skips both the equality check and the change
        /// notification, so listeners are not told.
        /// </summary>
        public void SetYoungsModulusModel(double ym)
        {
            _youngsModulus = ym;
        }

        public double YoungsModulusAtStage(LORRAVIA.Stage s)
        {
            if (!_stiffness.IsStaged(s))
            {
                return _youngsModulus;
            }
            else
            {
                // The base modulus is scaled by the stage factor. For example, 20000 with a factor
                // of 0.8 gives 16000.
                return _youngsModulus * _stiffness.material.StageFactors[s].Isotropic_YoungsModulus;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Use Residual Young's Modulus", "UsesYoungsModulusResidual")]
        [LORRAVIA.ResettingPropertyAttribute]
        public bool UsesYoungsModulusResidual
        {
            get
            {
                return _usesYoungsModulusResidual;
            }
            set
            {
                if (_usesYoungsModulusResidual != value)
                {
                    bool oldVal = _usesYoungsModulusResidual;
                    _usesYoungsModulusResidual = value;
                    RaisePropertyChanged("UsesYoungsModulusResidual", oldVal, value);
                    // Raised without old or new values so that displays re-read
                    // YoungsModulusResidual, whose getter depends on this flag. The residual
                    // rock-mass modulus is then recomputed.
                    RaisePropertyChanged("YoungsModulusResidual");
                    _stiffness.updateERMResidual();
                }
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Residual Young's Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "YoungsModulusResidual")]
        public double YoungsModulusResidual
        {
            get
            {
                // Reports 0 while the flag is off, but the stored residual is kept and comes back
                // if the flag is turned on again.
                double temp = 0.0;
                if (UsesYoungsModulusResidual)
                {
                    temp = _youngsModulusResidual;
                }
                return temp;
            }
            set
            {
                // The setter stores the value even when UsesYoungsModulusResidual is false.
                if (value != _youngsModulusResidual)
                {
                    double oldVal = _youngsModulusResidual;
                    _youngsModulusResidual = value;
                    RaisePropertyChanged("YoungsModulusResidual", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Reads the field rather than the getter, so a stored residual is returned and scaled even
        /// when the residual flag is off.
        /// </summary>
        public double YoungsModulusResidualAtStage(LORRAVIA.Stage s)
        {
            if (!_stiffness.IsStaged(s))
            {
                return _youngsModulusResidual;
            }
            else
            {
                return _youngsModulusResidual * _stiffness.material.StageFactors[s].Isotropic_YoungsModulusResidual;
            }
        }

        /// <summary>
        /// The isUnloading flag only picks the Loading or Unloading label in the base class.
        /// </summary>
        public IsotropicStiffnessData(IsotropicStiffness stiff, bool isUnloading) : base(isUnloading)
        {
            _stiffness = stiff;
        }

        /// <summary>
        /// Poisson's ratio is always shown. The modulus is read-only when computed from rock-mass
        /// parameters and editable otherwise. The residual toggle appears only for plastic
        /// strength, and the residual value only while that toggle is on.
        /// </summary>
        public virtual LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            var tree = new LORRAVIA.RFCPropertyTree(this);
            tree.AddNodeToRoot("PoissonsRatio");

            if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
            {
                tree.AddNodeToRoot("ReadOnlyYoungsModulusModel");
            }
            else
            {
                tree.AddNodeToRoot("YoungsModulus");
            }

            if (_stiffness.material.Strength.IsPlastic)
            {
                tree.AddNodeToRoot("UsesYoungsModulusResidual");
                if (UsesYoungsModulusResidual)
                {
                    tree.AddNodeToRoot("YoungsModulusResidual");
                }
            }

            return tree;
        }
    }
}
