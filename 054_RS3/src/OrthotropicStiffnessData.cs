/*
 * Holds one set of orthotropic elastic inputs for a parent OrthotropicStiffness: three shear
 * moduli, three Young's moduli, two direction vectors and three Poisson ratios. The isUnloading
 * flag is passed to the base class. Each setter stores the new value and raises a change
 * notification with the old and new values. Each AtStage method scales the stored value by the
 * parent material's factor for a given stage. When Hoek-Brown strength and the rock elastic method
 * are both on, the E getters first call the parent's updateERM, and buildTree shows read-only E
 * entries instead of editable ones.
 */
using System.ComponentModel;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StageFactors;

namespace RS3
{
    public class OrthotropicStiffnessData : StiffnessData, IRFCProperty
    {
        /// <summary>
        /// Parent stiffness. Every AtStage method, every E getter and buildTree dereference it, so
        /// the constructor must set it before any of them runs.
        /// </summary>
        OrthotropicStiffness _stiffness;

        #region G-Matrix Properties
        double _g12;
        [DisplayProperty("Shear Modulus G12", "[0,inf)", Unit.UnitType.PRESSURE, "G12")]
        public double G12
        {
            get { return _g12; }
            set
            {
                // The inequality check stops a repeated assignment of the same value from raising
                // a change notification. Every setter in this class uses the same pattern.
                if (_g12 != value)
                {
                    double OldValue = _g12;
                    _g12 = value;
                    RaisePropertyChanged("G12", OldValue, value, null);
                }
            }
        }
		/// <summary>
		/// Returns the stored value unchanged when the parent does not treat the stage as staged.
		/// Otherwise it multiplies the value by that stage's Orthotropic_ShearModulus12 factor, so
		/// 1000 with a factor of 0.5 gives 500. Every AtStage method below follows this shape with
		/// its own factor.
		/// </summary>
		public double G12AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _g12;

			// StageFactors is indexed by the stage itself. The stored _g12 is never altered, so
			// the scaled value is recomputed on each call.
			return  _g12 * _stiffness.material.StageFactors[s].Orthotropic_ShearModulus12;
		}

		double _g13;
        [DisplayProperty("Shear Modulus G13", "[0,inf)", Unit.UnitType.PRESSURE, "G13")]
        public double G13
        {
            get { return _g13; }
            set
            {
                if (_g13 != value)
                {
                    double OldValue = _g13;
                    _g13 = value;
                    RaisePropertyChanged("G13", OldValue, value, null);
                }
            }
        }
		public double G13AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _g13;

			return _g13 * _stiffness.material.StageFactors[s].Orthotropic_ShearModulus13;
		}

		double _g23;
        [DisplayProperty("Shear Modulus G23", "[0,inf)", Unit.UnitType.PRESSURE, "G23")]
        public double G23
        {
            get { return _g23; }
            set
            {
                if (_g23 != value)
                {
                    double OldValue = _g23;
                    _g23 = value;
                    RaisePropertyChanged("G23", OldValue, value, null);
                }
            }
        }

		public double G23AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _g23;

			return _g23 * _stiffness.material.StageFactors[s].Orthotropic_ShearModulus23;
		}

		#endregion
		#region E Properties
		double _e1;
        [DisplayProperty("E1", "[0,inf)", Unit.UnitType.PRESSURE, "E1")]
        public double E1
        {
            get
            {
                // When Hoek-Brown strength and the rock elastic method are both on, reading E1
                // first calls the parent's updateERM. The returned field is therefore whatever
                // that call leaves in it, so this getter has a side effect on the parent.
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                    _stiffness.updateERM();

                return _e1;
            }
            set
            {
                if (_e1 != value)
                {
                    double OldValue = _e1;
                    _e1 = value;
                    RaisePropertyChanged("E1", OldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Exposes the same value as E1 under a separate name marked ReadOnly. buildTree uses it so
        /// the grid shows the rock-elastic value without allowing edits.
        /// </summary>
        [DisplayProperty("E1", "[0,inf)", Unit.UnitType.PRESSURE, "ReadOnlyE1")]
        [ReadOnly(true)]
        public double ReadOnlyE1
        {
            get => E1;
        }
		public double E1AtStage(Stage s)
		{
			// Reads the field _e1 directly rather than the E1 getter, so this path never triggers
			// the updateERM call.
			if (!_stiffness.IsStaged(s))
				return _e1;

			return _e1 * _stiffness.material.StageFactors[s].Orthotropic_E1;
		}

		double _e2;
        [DisplayProperty("E2", "[0,inf)", Unit.UnitType.PRESSURE, "E2")]
        public double E2
        {
            get
            {
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                    _stiffness.updateERM();

                return _e2;
            }
            set
            {
                if (_e2 != value)
                {
                    double OldValue = _e2;
                    _e2 = value;
                    RaisePropertyChanged("E2", OldValue, value, null);
                }
            }
        }

        [DisplayProperty("E2", "[0,inf)", Unit.UnitType.PRESSURE, "ReadOnlyE2")]
        [ReadOnly(true)]
        public double ReadOnlyE2
        {
            get => E2;
        }
		public double E2AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _e2;

			return _e2 * _stiffness.material.StageFactors[s].Orthotropic_E2;
		}

		double _e3;
        [DisplayProperty("E3", "[0,inf)", Unit.UnitType.PRESSURE, "E3")]
        public double E3
        {
            get
            {
                if (_stiffness.StrengthIsGHB && _stiffness.UseRockElasticMethod)
                    _stiffness.updateERM();

                return _e3;
            }
            set
            {
                if (_e3 != value)
                {
                    double OldValue = _e3;
                    _e3 = value;
                    RaisePropertyChanged("E3", OldValue, value, null);
                }
            }
        }

        [DisplayProperty("E3", "[0,inf)", Unit.UnitType.PRESSURE, "ReadOnlyE3")]
        [ReadOnly(true)]
        public double ReadOnlyE3
        {
            get => E3;
        }
		public double E3AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _e3;

			// The third modulus is scaled by the factor named Orthotropic_Ez.
			return _e3 * _stiffness.material.StageFactors[s].Orthotropic_Ez;
		}
		#endregion
		#region Direction Properties
		/// <summary>
		/// Direction vectors are stored exactly as assigned; this class does not normalise them.
		/// </summary>
		Vector3D _e1Direction;
        [DisplayProperty("Direction 1", "E1Direction")]
        public Vector3D E1Direction
        {
            get { return _e1Direction; }
            set
            {
                if (_e1Direction != value)
                {
                    Vector3D OldValue = _e1Direction;
                    _e1Direction = value;
                    RaisePropertyChanged("E1Direction", OldValue, value, null);
                }
            }
        }

        Vector3D _e2Direction;
        [DisplayProperty("Direction 2", "E2Direction")]
        public Vector3D E2Direction
        {
            get { return _e2Direction; }
            set
            {
                if (_e2Direction != value)
                {
                    Vector3D OldValue = _e2Direction;
                    _e2Direction = value;
                    RaisePropertyChanged("E2Direction", OldValue, value, null);
                }
            }
        }
		#endregion
		#region V Properties
		double _v12;
        [DisplayProperty("v12", "[0,inf)", Unit.UnitType.UNITLESS, "V12")]
        public double V12
        {
            get { return _v12; }
            set
            {
                if (_v12 != value)
                {
                    double OldValue = _v12;
                    _v12 = value;
                    RaisePropertyChanged("V12", OldValue, value, null);
                }
            }
        }
		public double V12AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _v12;

			return _v12 * _stiffness.material.StageFactors[s].Orthotropic_v12;
		}

		double _v13;
        [DisplayProperty("v13", "[0,inf)", Unit.UnitType.UNITLESS, "V13")]
        public double V13
        {
            get { return _v13; }
            set
            {
                if (_v13 != value)
                {
                    double OldValue = _v13;
                    _v13 = value;
                    RaisePropertyChanged("V13", OldValue, value, null);
                }
            }
        }
		public double V13AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _v13;

			// V13 is scaled by the Orthotropic_v1z factor, and V23 below by Orthotropic_v2z.
			return _v13 * _stiffness.material.StageFactors[s].Orthotropic_v1z;

		}

		double _v23;
        [DisplayProperty("v23", "[0,inf)", Unit.UnitType.UNITLESS, "V23")]
        public double V23
        {
            get { return _v23; }
            set
            {
                if (_v23 != value)
                {
                    double OldValue = _v23;
                    _v23 = value;
                    RaisePropertyChanged("V23", OldValue, value, null);
                }
            }
        }
		public double V23AtStage(Stage s)
		{
			if (!_stiffness.IsStaged(s))
				return _v23;

			return _v23 * _stiffness.material.StageFactors[s].Orthotropic_v2z;
		}
		#endregion

		/// <summary>
		/// isUnloading goes only to the base class, while parentStiffness is kept for the staging
		/// and ERM lookups above.
		/// </summary>
		public OrthotropicStiffnessData(OrthotropicStiffness parentStiffness, bool isUnloading) : base(isUnloading)
        {
            _stiffness = parentStiffness;
        }

        /// <summary>
        /// Builds the property-grid tree for this data set. Each string is the property name given
        /// as the last DisplayProperty argument, and nodes appear in the order they are added.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("G12", eRFCPropertyTreeFilters.NONE);
            // With the rock elastic method on, the read-only alias replaces the editable E1. The
            // same switch repeats for E2 and E3 below.
            if (_stiffness.UseRockElasticMethod)
            {
                tree.AddNodeToRoot("ReadOnlyE1", eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                tree.AddNodeToRoot("E1", eRFCPropertyTreeFilters.NONE);
            }
            tree.AddNodeToRoot("E1Direction", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("V12", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("G13", eRFCPropertyTreeFilters.NONE);
            if (_stiffness.UseRockElasticMethod)
            {
                tree.AddNodeToRoot("ReadOnlyE2", eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                tree.AddNodeToRoot("E2", eRFCPropertyTreeFilters.NONE);
            }
            tree.AddNodeToRoot("E2Direction", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("V13", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("G23", eRFCPropertyTreeFilters.NONE);
            if (_stiffness.UseRockElasticMethod)
            {
                tree.AddNodeToRoot("ReadOnlyE3", eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                tree.AddNodeToRoot("E3", eRFCPropertyTreeFilters.NONE);
            }

            // The tree ends with V23 and has no direction node for the third axis, since this
            // class holds only E1Direction and E2Direction.
            tree.AddNodeToRoot("V23", eRFCPropertyTreeFilters.NONE);
            return tree;
        }
        
    }
}
