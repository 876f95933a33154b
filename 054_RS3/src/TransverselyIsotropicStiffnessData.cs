using System.ComponentModel;
using LORRAVIA;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Transversely isotropic stiffness values; staged values scale each field by its own stage
    /// factor on the parent's material.
    /// </summary>
    public class TransverselyIsotropicStiffnessData : StiffnessData, IRFCProperty
    {
        public TransverselyIsotropicStiffnessData(TransverselyIsotropicStiffness parentStiffness, bool isUnloading) : base(isUnloading)
        {
            // The parent supplies staging, stage factors and the Hoek-Brown and rock elastic
            // method flags used by the getters below.
            this._stiffness = parentStiffness;
        }

        /// <summary>
        /// The parent <see cref="TransverselyIsotropicStiffness"/>
        /// </summary>
        private TransverselyIsotropicStiffness _stiffness;

        #region Members

        /// <summary>
        /// Shear Modulus
        /// </summary>
        private double _shearModulus;

        /// <summary>
        /// E1 or Ez (in-plane Young's Modulus).
        /// </summary>
        private double _e1e3;

        /// <summary>
        /// E2 (out-of-plane Young's Modulus).
        /// </summary>
        private double _e2;

        /// <summary>
        /// The unit vector normal to the isotropy plane
        /// </summary>
        private Vector3D _e2Direction;

        /// <summary>
        /// v12 poissons ratio in plane
        /// </summary>
        private double _v12;

        /// <summary>
        /// vz = v13 out-of-plane perpendicular to v12
        /// out-of-plane out of the plane of the v12
        /// </summary>
        private double _v13;
        #endregion

        #region accessor methods


        #region Shear Modulus

        /// <summary>
        /// Get or set the Shear Modulus (Gt).
        /// </summary>
        [DisplayProperty("Shear Modulus", "[0,inf)", Unit.UnitType.PRESSURE, "ShearModulus")]
        public double ShearModulus
        {
            get => _shearModulus;

            set
            {
                if (_shearModulus != value)
                {
                    double oldValue = _shearModulus;
                    _shearModulus = value;
                    RaisePropertyChanged("ShearModulus", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Get the staggered value of the Shear Modulus (Gt) for the given stage.
        /// </summary>
        public double ShearModulusAtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return _shearModulus;

            // Staged value = base value times the stage factor; for example, Gt 100 with factor
            // 0.5 gives 50 at that stage.
            return _shearModulus * this._stiffness.material.StageFactors[s].Transverse_ShearModulus;
        }
        #endregion

        #region Young's Modulus (E1 and E3)

        /// <summary>
        /// Get or set Young's Modulus (Ez or E1).
        /// </summary>
        [DisplayProperty("Young's Modulus (E1 and E3)", "[0,inf)", Unit.UnitType.PRESSURE, "E1E3")]
        public double E1E3
        {
            get
            {
                //Little issue here, we have to update E1 and E3 value Everytime they are called, when Rock Elastic Method is checked
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                {
                    // While the rock elastic method is on, each read first calls updateERM on the
                    // parent, so reading this value can change stored values.
                    _stiffness.updateERM();
                }

                return _e1e3;
            }

            set
            {
                if (_e1e3 != value)
                {
                    double oldValue = _e1e3;
                    _e1e3 = value;
                    RaisePropertyChanged("E1E3", oldValue, value);
                }
            }
        }

        [DisplayProperty("Young's Modulus (E1 and E3)", "[0,inf)", Unit.UnitType.PRESSURE, "ReadOnlyE1E3")]
        [ReadOnly(true)]
        public double ReadOnlyE1E3
        {
            // Read-only copy shown in the editor when the value comes from the rock elastic
            // method; it goes through E1E3 and so also calls updateERM.
            get => this.E1E3;
        }

        /// <summary>
        /// Get the staggered value of Young's Modulus (Ez or E1) for the given stage.
        /// </summary>
        public double E1E3AtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return _e1e3;
            // The staged value uses the stored field directly and does not call updateERM, unlike
            // the E1E3 getter.
            return _e1e3 * this._stiffness.material.StageFactors[s].Transverse_E1Ez;
        }
        #endregion

        #region Young's Modulus (E2)


        /// <summary>
        /// Get or set Young's Modulus (E2).
        /// </summary>
        [DisplayProperty("Young's Modulus (E2)", "[0,inf)", Unit.UnitType.PRESSURE, "E2")]
        public double E2
        {
            get
            {
                //Little issue here, we have to update E2 value Everytime it is called, when Rock Elastic Method is checked
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                {
                    // Like E1E3, reading E2 calls updateERM on the parent while the rock elastic
                    // method is on.
                    _stiffness.updateERM();
                }

                return _e2;
            }
            set
            {
                if (_e2 != value)
                {
                    double oldValue = _e2;
                    _e2 = value;
                    RaisePropertyChanged("E2", oldValue, value);
                }
            }
        }

        [DisplayProperty("Young's Modulus (E2)", "[0,inf)", Unit.UnitType.PRESSURE, "ReadOnlyE2")]
        [ReadOnly(true)]
        public double ReadOnlyE2
        {
            get => this.E2;
        }

        /// <summary>
        /// Get the staggered value of Young's Modulus (E2) for the given stage.
        /// </summary>
        public double E2AtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return _e2;
            // The staged value uses the stored field directly and does not call updateERM.
            return _e2 * this._stiffness.material.StageFactors[s].Transverse_E2;
        }
        #endregion

        #region Normal to the Plane of Isotropy
        /// <summary>
        /// Get or set the Normal to the Plane of Isotropy.
        /// </summary>
        [DisplayProperty("Normal to the Plane of Isotropy", "E2Direction")]
        public Vector3D E2Direction
        {
            get { return _e2Direction; }
            set
            {
                // Vector3D is compared with !=, so assigning an equal vector raises no change
                // event.
                if (_e2Direction != value)
                {
                    var oldValue = _e2Direction;
                    _e2Direction = value;
                    RaisePropertyChanged("E2Direction", oldValue, value);
                }
            }
        }
        #endregion

        #region Poisson's Ratio (v12)

        /// <summary>
        /// Get or set the Poisson's Ratio (v12).
        /// </summary>
        [DisplayProperty("Poisson's Ratio (v12)", "[0,inf)", Unit.UnitType.UNITLESS, "V12")]
        public double V12
        {
            get
            {
                return _v12;
            }
            set
            {
                if (_v12 != value)
                {
                    double oldValue = _v12;
                    _v12 = value;
                    RaisePropertyChanged("V12", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Get the staggered value of the Poisson's Ratio (v12) for the given stage.
        /// </summary>
        public double V12AtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return _v12;
            return _v12 * this._stiffness.material.StageFactors[s].Transverse_v12;
        }
        #endregion

        #region Poisson's Ratio (v or v13)
        /// <summary>
        /// Get or set the Poisson's Ratio (v or v13).
        /// </summary>
        [DisplayProperty("Poisson's Ratio (v and v13)", "[0,inf)", Unit.UnitType.UNITLESS, "V13")]
        public double V13
        {
            get
            {
                return _v13;
            }
            set
            {
                if (_v13 != value)
                {
                    double oldValue = _v13;
                    _v13 = value;
                    RaisePropertyChanged("V13", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Get the staggered value of the Poisson's Ratio (v or v13) for the given stage.
        /// </summary>
        public double V13AtStage(Stage s)
        {
            if (!this._stiffness.IsStaged(s))
                return _v13;
            // v13 is scaled by the Transverse_v1z stage factor.
            return _v13 * this._stiffness.material.StageFactors[s].Transverse_v1z;
        }
        #endregion

        #endregion

        /// <summary>
        /// Build an <see cref="RFCPropertyTree"/> object
        /// </summary>
        /// <param name="proj">The project</param>
        /// <returns>A <see cref="RFCPropertyTree"/> that represents this object</returns>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("ShearModulus");
            tree.AddNodeToRoot("E2Direction");
            // When the moduli come from the rock elastic method, read-only E1/E3 and E2 are shown
            // in place of the editable ones; the Poisson's ratios stay editable either way.
            if (this._stiffness.StrengthIsGHB && this._stiffness.UseRockElasticMethod)
            {
                tree.AddNodeToRoot("ReadOnlyE1E3");
                tree.AddNodeToRoot("V12");
                tree.AddNodeToRoot("ReadOnlyE2");
                tree.AddNodeToRoot("V13");
            }
            else
            {
                tree.AddNodeToRoot("E1E3");
                tree.AddNodeToRoot("V12");
                tree.AddNodeToRoot("E2");
                tree.AddNodeToRoot("V13");
            }
            return tree;
        }
    }
}
