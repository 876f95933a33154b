/*
 * Stores the Poisson's ratio, an optional residual Young's modulus and a fixed set of stiffness
 * formulas for one direction, loading or unloading, of a non-linear stiffness. Each setter raises
 * a change notification only when the value actually differs. The parent NonLinearStiffness passed
 * to the constructor is the shared state. Its staging and the material's stage factors scale
 * values per stage, its FormulaSource picks one formula from the array, and its material's
 * strength decides which nodes the property tree shows.
 */
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Holds Poisson's ratio, residual Young's modulus and the formulas
    /// of a non-linear stiffness for either loading or unloading
    /// </summary>
    public class NonLinearStiffnessData : StiffnessData, IRFCProperty, IMaterialStiffnessWithFormulas
    {
        /// <summary>
        /// Parent stiffness; the staged getters, Formula and buildTree all dereference it.
        /// </summary>
        private NonLinearStiffness _stiffness;
        private double _poissonsRatio;
        private bool _usesYoungsModulusResidual;
        private double _youngsModulusResidual;
        private StiffnessFormula[] _formulas;

        [DisplayProperty("Poisson's Ratio", "[0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS, "PoissonsRatio")]
        public double PoissonsRatio
        {
            get { return this._poissonsRatio; }
            set
            {
                if (value != this._poissonsRatio)
                {
                    var temp = this._poissonsRatio;
                    this._poissonsRatio = value;
                    this.RaisePropertyChanged("PoissonsRatio", temp, value);
                }
            }
        }

        /// <summary>
        /// Gets the Poisson's ratio scaled by the stage factor of the given stage
        /// </summary>
        public double PoissonsRatioAtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return this._poissonsRatio;
            // Example: a ratio of 0.3 with a stage factor of 0.5 gives 0.15 at that stage, while
            // an unstaged stage returns the raw 0.3.
            return this._poissonsRatio * this._stiffness.material.StageFactors[s].NonLinear_PoissonsRatio;
        }

        [DisplayProperty("Use Residual Young's Modulus", "UsesYoungsModulusResidual"), ResettingProperty]
        public bool UsesYoungsModulusResidual
        {
            get { return this._usesYoungsModulusResidual; }
            set
            {
                if (this._usesYoungsModulusResidual != value)
                {
                    var temp = this._usesYoungsModulusResidual;
                    this._usesYoungsModulusResidual = value;
                    this.RaisePropertyChanged("UsesYoungsModulusResidual", temp, value);
                    // Raised as well, without old and new values, so listeners refresh the
                    // residual modulus, whose visibility in buildTree depends on this flag.
                    this.RaisePropertyChanged("YoungsModulusResidual");
                }
            }
        }

        [DisplayProperty("Residual Young's Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "YoungsModulusResidual")]
        public double YoungsModulusResidual
        {
            get { return this._youngsModulusResidual; }
            set
            {
                if (value != this._youngsModulusResidual)
                {
                    var temp = this._youngsModulusResidual;
                    this._youngsModulusResidual = value;
                    this.RaisePropertyChanged("YoungsModulusResidual", temp, value);
                }
            }
        }

        /// <summary>
        /// Gets the residual Young's modulus scaled by the stage factor of the given stage
        /// </summary>
        public double YoungsModulusResidualAtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return this._youngsModulusResidual;
            // Same scaling as the Poisson's ratio, but it uses the residual-modulus stage factor
            // instead.
            return this._youngsModulusResidual * this._stiffness.material.StageFactors[s].NonLinear_YoungsModulusResidual;
        }

        public StiffnessFormula[] Formulas
        {
            get
            {
                // Created lazily with five slots, all null until a caller assigns formulas to
                // them.
                if (this._formulas == null)
                    this._formulas = new StiffnessFormula[5];
                return this._formulas;
            }
            set
            {
                if (value != this._formulas)
                {
                    var temp = this._formulas;
                    this._formulas = value;
                    this.RaisePropertyChanged("Formulas", temp, value);
                }
            }
        }

        /// <summary>
        /// The formula selected by the parent stiffness
        /// </summary>
        public StiffnessFormula Formula
        {
            // Indexes the backing field by the parent's FormulaSource cast to int; for example, a
            // source whose value is 2 returns the third slot.
            get { return this._formulas[(int)this._stiffness.FormulaSource]; }
        }

        public NonLinearStiffnessData(NonLinearStiffness parentStiffness, bool isUnloading) : base(isUnloading)
        {
            this._stiffness = parentStiffness;
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var propTree = new RFCPropertyTree(this);
            propTree.AddNodeToRoot("PoissonsRatio");
            // The residual-modulus nodes appear only for a plastic strength, and the value node
            // appears only while its flag is set.
            if (this._stiffness.material.Strength.IsPlastic)
            {
                propTree.AddNodeToRoot("UsesYoungsModulusResidual");
                if (this.UsesYoungsModulusResidual)
                    propTree.AddNodeToRoot("YoungsModulusResidual");
            }
            // Only the selected formula's subtree is appended, so the formulas in the other slots
            // are not shown.
            propTree.AddSubTreeToRoot(this.Formula.buildTree(proj));
            return propTree;
        }
    }
}
