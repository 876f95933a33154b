/*
 * Holds one stage's set of numeric factors for an interface, grouped under the names None,
 * MohrCoulomb, BartonBandis, Geosynthetic and MaterialDependent, plus ground-water and
 * additional-pressure factors and permeability settings. Each value sits in a private field behind
 * a property. The property's setter stores a changed value and then calls the base class's
 * RaisePropertyChanged. restoreDefault, CopyFrom, clone and fromXML write the fields directly and
 * call nothing. The parameterless constructor sets every factor to 1, permeability off and the
 * stage to Stage.BEFORE_FIRST. toXML writes each field under a key equal to its property name, and
 * the stage as its UID. fromXML reads the same keys back and resolves that UID through the
 * document's ArbitraryData.
 */
using Deswik.Serialization;

namespace LORRAVIA
{

	//==================================================================================================
	// This class encapsulates the factors used for each stage in an interface
	//==================================================================================================
	public class InterfaceStageFactors : StageableValues, ICopyableObject
	{
		// factors applied to interface 
		private double _none_NormalStiffness = 0;
		/// <summary>
		/// These initialisers, like the one above and those below, give 0. The parameterless
		/// constructor replaces all of them at once with restoreDefault's values. Only the copy
		/// constructor, when CopyFrom returns early, leaves the zeros in place.
		/// </summary>
		private double _none_ShearStiffness = 0;
		private double _mohrCoulomb_NormalStiffness = 0;
		private double _mohrCoulomb_ShearStiffness = 0;
		private double _bartonBandis_NormalStiffness = 0;
		private double _bartonBandis_ShearStiffness = 0;
		private double _geosynthetic_NormalStiffness = 0;
		private double _geosynthetic_ShearStiffness = 0;
		/// <summary>
		/// The MaterialDependent group is the only one with more than a normal and shear stiffness
		/// pair; its two extra coefficients follow.
		/// </summary>
		private double _materialDependent_NormalStiffness = 0;
		private double _materialDependent_ShearStiffness = 0;
		private double _materialDependent_StiffnessCoefficient = 0;
        private double _materialDependent_InterfaceCoefficient = 0;
        /// <summary>
        /// Both Other factors default to 1 in restoreDefault. They are serialized under
        /// "Other_GroundWaterFactor" and "Other_AdditionalPressureFactor".
        /// </summary>
        private double _other_GroundWaterFactor = 0;
		private double _other_AdditionalPressureFactor = 0;

        /// <summary>
        /// This is the only boolean setting. It is false both here and in restoreDefault, so a
        /// fresh object is never permeable until a setter or fromXML changes it.
        /// </summary>
        private bool _permeability_isPermeable = false;
        /// <summary>
        /// The two permeability factors default to 1. Their setters, like the IsPermeable setter,
        /// pass the previous and new value to RaisePropertyChanged rather than only the name.
        /// </summary>
        private double _permeability_inPlaneFactor = 0;
        private double _permeability_outPlaneRatioFactor = 0;

        // mohr coulomb Factors 
        private double _mohrCoulomb_TensileStrengthFactor = 0;       // Uniaxial tensile strength
        private double _mohrCoulomb_PeakCohesionFactor = 0;              // Cohesion
        private double _mohrCoulomb_PeakFrictionAngleFactor = 0;         // Friction angle
        private double _mohrCoulomb_DilationAngleFactor = 0;         // Dilation angle
        /// <summary>
        /// Residual values are stored apart from the peak values above, each with its own property
        /// and XML key, so setting one never changes its peak counterpart.
        /// </summary>
        private double _mohrCoulomb_ResidualTensileStrengthFactor = 0;    // Uniaxial tensile strength
        private double _mohrCoulomb_ResidualFrictionAngleFactor = 0;      // Friction angle
        private double _mohrCoulomb_ResidualCohesionFactor = 0;           // Cohesion

		// Barton Bandis
        private double _bartonBandis_JCSFactor = 0;   // joint wall strength in tension (MPa)
        /// <summary>
        /// Nothing in this class checks a range. Its setter, CopyFrom and fromXML all accept any
        /// double, including negatives and NaN.
        /// </summary>
        private double _bartonBandis_JRCFactor = 0;  // joint roughness coefficient (between 0 to 20)
        /// <summary>
        /// Unlike its siblings, this name has no Factor suffix. Its XML key
        /// "BartonBandis_FrictionAngleResidual" follows the same spelling and must keep it for
        /// saved files to load.
        /// </summary>
        private double _bartonBandis_FrictionAngleResidual = 0;  // residual friction angle

        // Geosynthetic
        private double _geosynthetic_PeakAdhesionFactor = 0;
        private double _geosynthetic_PeakFrictionAngleFactor = 0;
        private double _geosynthetic_ResidualAdhesionFactor = 0;
        private double _geosynthetic_ResidualFrictionAngleFactor = 0;
        private double _geosynthetic_KFactor = 0;
        /// <summary>
        /// CopyFrom and clone copy this field before the K field, while fromXML and toXML handle K
        /// first. Each key and field is independent, so the order has no effect.
        /// </summary>
        private double _geosynthetic_DeltaPrFactor = 0; // Effective earth pressure at the ground surface



        //==================================================
        // None.
        //==================================================

        [System.ComponentModel.DisplayName("None : Normal Stiffness")]
		public double None_NormalStiffness
		{
			get { return _none_NormalStiffness; }
			set
			{
				// double.Equals treats two NaN values as equal, and 0.0 and -0.0 as equal. So
				// assigning NaN over NaN, or -0.0 over 0.0, stores nothing and raises nothing. For
				// example, with the field at 1, setting 1 again is a no-op, while setting 2 stores
				// 2 and calls RaisePropertyChanged("None_NormalStiffness").
				if (!value.Equals(_none_NormalStiffness))
				{
					_none_NormalStiffness = value;
					// The name is a hand-written string that matches the property name. It also
					// equals the XML key used in toXML and fromXML, so a rename must update all
					// three places together.
					RaisePropertyChanged("None_NormalStiffness");
				}
			}
		}

		/// <summary>
		/// DisplayName supplies the label that System.ComponentModel consumers, such as a
		/// PropertyGrid, show. It changes no stored or serialized name.
		/// </summary>
		[System.ComponentModel.DisplayName("None : Shear Stiffness")]
		public double None_ShearStiffness
		{
			get { return _none_ShearStiffness; }
			set
			{
				if (!value.Equals(_none_ShearStiffness))
				{
					// The field is written before RaisePropertyChanged is called, so anything that
					// call reads back through the getter already sees the new value.
					_none_ShearStiffness = value;
					RaisePropertyChanged("None_ShearStiffness");
				}
			}
		}

        //==================================================
        // Mohr Coulomb
        //==================================================

        [System.ComponentModel.DisplayName("MohrCoulomb : Normal Stiffness")]
		public double MohrCoulomb_NormalStiffness
		{
			get { return _mohrCoulomb_NormalStiffness; }
			set
			{
				// Each group keeps its own normal and shear stiffness pair, so changing this value
				// leaves the None, BartonBandis, Geosynthetic and MaterialDependent stiffnesses
				// untouched.
				if (!value.Equals(_mohrCoulomb_NormalStiffness))
				{
					_mohrCoulomb_NormalStiffness = value;
					RaisePropertyChanged("MohrCoulomb_NormalStiffness");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Shear Stiffness")]
		public double MohrCoulomb_ShearStiffness
		{
			// Starts at 1 from restoreDefault. After fromXML it takes the stored value if the
			// element has "MohrCoulomb_ShearStiffness"; otherwise it keeps what it held before the
			// load.
			get { return _mohrCoulomb_ShearStiffness; }
			set
			{
				if (!value.Equals(_mohrCoulomb_ShearStiffness))
				{
					_mohrCoulomb_ShearStiffness = value;
					RaisePropertyChanged("MohrCoulomb_ShearStiffness");
				}
			}
		}

		/// <summary>
		/// The label drops the Factor suffix the property carries. Only the string passed to
		/// RaisePropertyChanged and the XML keys must match the property name; the label may differ
		/// freely.
		/// </summary>
		[System.ComponentModel.DisplayName("MohrCoulomb : Tensile Strength")]
		public double MohrCoulomb_TensileStrengthFactor
		{

			get { return _mohrCoulomb_TensileStrengthFactor; }
			set
			{
				if (!value.Equals(_mohrCoulomb_TensileStrengthFactor))
				{
					_mohrCoulomb_TensileStrengthFactor = value;
					RaisePropertyChanged("MohrCoulomb_TensileStrengthFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Peak Cohesion")]
		public double MohrCoulomb_PeakCohesionFactor
		{
			get { return _mohrCoulomb_PeakCohesionFactor; }
			set
			{
				// Peak and residual cohesion are separate fields. Setting this one leaves
				// MohrCoulomb_ResidualCohesionFactor unchanged, and no ordering between the two is
				// enforced.
				if (!value.Equals(_mohrCoulomb_PeakCohesionFactor))
				{
					_mohrCoulomb_PeakCohesionFactor = value;
					RaisePropertyChanged("MohrCoulomb_PeakCohesionFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Peak Friction Angle")]
		public double MohrCoulomb_PeakFrictionAngleFactor
		{
			get { return _mohrCoulomb_PeakFrictionAngleFactor; }
			set
			{
				// No relation to the residual friction angle or the dilation angle is checked
				// here; each angle factor is stored on its own.
				if (!value.Equals(_mohrCoulomb_PeakFrictionAngleFactor))
				{
					_mohrCoulomb_PeakFrictionAngleFactor = value;
					RaisePropertyChanged("MohrCoulomb_PeakFrictionAngleFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Dilation Angle")]
		public double MohrCoulomb_DilationAngleFactor
		{
			get { return _mohrCoulomb_DilationAngleFactor; }
			set
			{
				// Defaults to 1 like the other Mohr-Coulomb factors. fromXML reads it from
				// "MohrCoulomb_DilationAngleFactor".
				if (!value.Equals(_mohrCoulomb_DilationAngleFactor))
				{
					_mohrCoulomb_DilationAngleFactor = value;
					RaisePropertyChanged("MohrCoulomb_DilationAngleFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Residual Tensile Strength")]
		public double MohrCoulomb_ResidualTensileStrengthFactor
		{
			get { return _mohrCoulomb_ResidualTensileStrengthFactor; }
			set
			{
				// The residual tensile strength factor has its own key,
				// "MohrCoulomb_ResidualTensileStrengthFactor", separate from the peak tensile key,
				// so files may carry either one without the other.
				if (!value.Equals(_mohrCoulomb_ResidualTensileStrengthFactor))
				{
					_mohrCoulomb_ResidualTensileStrengthFactor = value;
					RaisePropertyChanged("MohrCoulomb_ResidualTensileStrengthFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Residual Friction Angle")]
		public double MohrCoulomb_ResidualFrictionAngleFactor
		{
			get { return _mohrCoulomb_ResidualFrictionAngleFactor; }
			set
			{
				// A change passes only the property name to RaisePropertyChanged. The old value is
				// not kept, unlike the permeability setters further down.
				if (!value.Equals(_mohrCoulomb_ResidualFrictionAngleFactor))
				{
					_mohrCoulomb_ResidualFrictionAngleFactor = value;
					RaisePropertyChanged("MohrCoulomb_ResidualFrictionAngleFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("MohrCoulomb : Residual Cohesion")]
		public double MohrCoulomb_ResidualCohesionFactor
		{
			get { return _mohrCoulomb_ResidualCohesionFactor; }
			set
			{
				// This is the last Mohr-Coulomb property. CopyFrom and clone copy all seven
				// Mohr-Coulomb factors plus the two Mohr-Coulomb stiffnesses.
				if (!value.Equals(_mohrCoulomb_ResidualCohesionFactor))
				{
					_mohrCoulomb_ResidualCohesionFactor = value;
					RaisePropertyChanged("MohrCoulomb_ResidualCohesionFactor");
				}
			}
		}



        //==================================================
        // Barton Bandis
        //==================================================

        [System.ComponentModel.DisplayName("BartonBandis : Normal Stiffness")]
		public double BartonBandis_NormalStiffness
		{
			get { return _bartonBandis_NormalStiffness; }
			set
			{
				// This stiffness pair is stored apart from the Barton-Bandis JCS, JRC and residual
				// friction factors, and all of them default to 1.
				if (!value.Equals(_bartonBandis_NormalStiffness))
				{
					_bartonBandis_NormalStiffness = value;
					RaisePropertyChanged("BartonBandis_NormalStiffness");
				}
			}
		}

		[System.ComponentModel.DisplayName("BartonBandis : Shear Stiffness")]
		public double BartonBandis_ShearStiffness
		{
			get { return _bartonBandis_ShearStiffness; }
			set
			{
				if (!value.Equals(_bartonBandis_ShearStiffness))
				{
					_bartonBandis_ShearStiffness = value;
					RaisePropertyChanged("BartonBandis_ShearStiffness");
				}
			}
		}

		/// <summary>
		/// The label uses the abbreviation as it stands, while the stored key is
		/// "BartonBandis_JCSFactor".
		/// </summary>
		[System.ComponentModel.DisplayName("BartonBandis : JCS")]
		public double BartonBandis_JCSFactor
		{
			get { return _bartonBandis_JCSFactor; }
			set
			{
				if (!value.Equals(_bartonBandis_JCSFactor))
				{
					_bartonBandis_JCSFactor = value;
					RaisePropertyChanged("BartonBandis_JCSFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("BartonBandis : JRC")]
		public double BartonBandis_JRCFactor
		{
			get { return _bartonBandis_JRCFactor; }
			set
			{
				// The setter stores any double; the 0 to 20 range given in the field comment is
				// not applied here.
				if (!value.Equals(_bartonBandis_JRCFactor))
				{
					_bartonBandis_JRCFactor = value;
					RaisePropertyChanged("BartonBandis_JRCFactor");
				}
			}
		}

		/// <summary>
		/// The label reads "Residual Friction Angle", while the property and its key put Residual
		/// last and have no Factor suffix.
		/// </summary>
		[System.ComponentModel.DisplayName("BartonBandis : Residual Friction Angle")]
		public double BartonBandis_FrictionAngleResidual
		{
			get { return _bartonBandis_FrictionAngleResidual; }
			set
			{
				if (!value.Equals(_bartonBandis_FrictionAngleResidual))
				{
					_bartonBandis_FrictionAngleResidual = value;
					RaisePropertyChanged("BartonBandis_FrictionAngleResidual");
				}
			}
		}


        //==================================================
        // Geosynthetic.
        //==================================================

        [System.ComponentModel.DisplayName("Geosynthetic : Normal Stiffness")]
		public double Geosynthetic_NormalStiffness
		{
			get { return _geosynthetic_NormalStiffness; }
			set
			{
				// Geosynthetic stiffness values are independent of the other groups' stiffnesses.
				// They are serialized under the "Geosynthetic_" prefix like the rest of this
				// group.
				if (!value.Equals(_geosynthetic_NormalStiffness))
				{
					_geosynthetic_NormalStiffness = value;
					RaisePropertyChanged("Geosynthetic_NormalStiffness");
				}
			}
		}

		[System.ComponentModel.DisplayName("Geosynthetic : Shear Stiffness")]
		public double Geosynthetic_ShearStiffness
		{
			get { return _geosynthetic_ShearStiffness; }
			set
			{
				if (!value.Equals(_geosynthetic_ShearStiffness))
				{
					_geosynthetic_ShearStiffness = value;
					RaisePropertyChanged("Geosynthetic_ShearStiffness");
				}
			}
		}

		[System.ComponentModel.DisplayName("Geosynthetic : Peak Adhesion")]
		public double Geosynthetic_PeakAdhesionFactor
		{
			get { return _geosynthetic_PeakAdhesionFactor; }
			set
			{
				// Peak and residual adhesion are separate fields with separate keys, each
				// defaulting to 1.
				if (!value.Equals(_geosynthetic_PeakAdhesionFactor))
				{
					_geosynthetic_PeakAdhesionFactor = value;
					RaisePropertyChanged("Geosynthetic_PeakAdhesionFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("Geosynthetic : Peak Friction Angle")]
		public double Geosynthetic_PeakFrictionAngleFactor
		{
			get { return _geosynthetic_PeakFrictionAngleFactor; }
			set
			{
				// Follows the same change guard as the other setters: an equal value stores
				// nothing and calls nothing.
				if (!value.Equals(_geosynthetic_PeakFrictionAngleFactor))
				{
					_geosynthetic_PeakFrictionAngleFactor = value;
					RaisePropertyChanged("Geosynthetic_PeakFrictionAngleFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("Geosynthetic : Residual Adhesion")]
		public double Geosynthetic_ResidualAdhesionFactor
		{
			get { return _geosynthetic_ResidualAdhesionFactor; }
			set
			{
				// Read from "Geosynthetic_ResidualAdhesionFactor" by fromXML. A missing key leaves
				// the current value, for example 1 on an object built by the parameterless
				// constructor.
				if (!value.Equals(_geosynthetic_ResidualAdhesionFactor))
				{
					_geosynthetic_ResidualAdhesionFactor = value;
					RaisePropertyChanged("Geosynthetic_ResidualAdhesionFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("Geosynthetic : Residual Friction Angle")]
		public double Geosynthetic_ResidualFrictionAngleFactor
		{
			get { return _geosynthetic_ResidualFrictionAngleFactor; }
			set
			{
				if (!value.Equals(_geosynthetic_ResidualFrictionAngleFactor))
				{
					_geosynthetic_ResidualFrictionAngleFactor = value;
					RaisePropertyChanged("Geosynthetic_ResidualFrictionAngleFactor");
				}
			}
		}

		/// <summary>
		/// The label shows the bare name K; the key and property name carry the group prefix and
		/// the Factor suffix.
		/// </summary>
		[System.ComponentModel.DisplayName("Geosynthetic : K")]
		public double Geosynthetic_KFactor
		{
			get { return _geosynthetic_KFactor; }
			set
			{
				if (!value.Equals(_geosynthetic_KFactor))
				{
					_geosynthetic_KFactor = value;
					RaisePropertyChanged("Geosynthetic_KFactor");
				}
			}
		}

		/// <summary>
		/// The label "Delta Pr" is used as it stands. It maps to the key
		/// "Geosynthetic_DeltaPrFactor".
		/// </summary>
		[System.ComponentModel.DisplayName("Geosynthetic : Delta Pr")]
		public double Geosynthetic_DeltaPrFactor
		{
			get { return _geosynthetic_DeltaPrFactor; }
			set
			{
				if (!value.Equals(_geosynthetic_DeltaPrFactor))
				{
					_geosynthetic_DeltaPrFactor = value;
					RaisePropertyChanged("Geosynthetic_DeltaPrFactor");
				}
			}
		}


        //==================================================
        // MaterialDependent.
        //==================================================

        [System.ComponentModel.DisplayName("MaterialDependent : Normal Stiffness")]
		public double MaterialDependent_NormalStiffness
		{
			get { return _materialDependent_NormalStiffness; }
			set
			{
				// One of four MaterialDependent values, all defaulting to 1. CopyFrom and clone
				// copy all four.
				if (!value.Equals(_materialDependent_NormalStiffness))
				{
					_materialDependent_NormalStiffness = value;
					RaisePropertyChanged("MaterialDependent_NormalStiffness");
				}
			}
		}

		[System.ComponentModel.DisplayName("MaterialDependent : Shear Stiffness")]
		public double MaterialDependent_ShearStiffness
		{
			get { return _materialDependent_ShearStiffness; }
			set
			{
				if (!value.Equals(_materialDependent_ShearStiffness))
				{
					_materialDependent_ShearStiffness = value;
					RaisePropertyChanged("MaterialDependent_ShearStiffness");
				}
			}
		}

		/// <summary>
		/// This coefficient sits beside the stiffness pair and is serialized as
		/// "MaterialDependent_StiffnessCoefficient".
		/// </summary>
		[System.ComponentModel.DisplayName("MaterialDependent : Stiffness Coefficient")]
		public double MaterialDependent_StiffnessCoefficient
		{
			get { return _materialDependent_StiffnessCoefficient; }
			set
			{
				if (!value.Equals(_materialDependent_StiffnessCoefficient))
				{
					_materialDependent_StiffnessCoefficient = value;
					RaisePropertyChanged("MaterialDependent_StiffnessCoefficient");
				}
			}
		}

        /// <summary>
        /// fromXML reads this key last, after the Geosynthetic factors, and toXML writes it last.
        /// Since every key is read independently, that position has no effect on the result.
        /// </summary>
        [System.ComponentModel.DisplayName("MaterialDependent : Interface Coefficient")]
        public double MaterialDependent_InterfaceCoefficient
        {
            get { return _materialDependent_InterfaceCoefficient; }
            set
            {
                if (!value.Equals(_materialDependent_InterfaceCoefficient))
                {
                    _materialDependent_InterfaceCoefficient = value;
                    RaisePropertyChanged("MaterialDependent_InterfaceCoefficient");
                }
            }
        }



        //================================================
        // Other
        //================================================

        [System.ComponentModel.DisplayName("Other : Ground Water Pressure")]
		public double Other_GroundWaterFactor
		{
			get { return _other_GroundWaterFactor; }
			set
			{
				if (!value.Equals(_other_GroundWaterFactor))
				{
					_other_GroundWaterFactor = value;
					RaisePropertyChanged("Other_GroundWaterFactor");
				}
			}
		}

		[System.ComponentModel.DisplayName("Other : Additional Pressure")]
		public double Other_AdditionalPressureFactor
		{
			get { return _other_AdditionalPressureFactor; }
			set
			{
				// Defaults to 1 and is copied by CopyFrom and clone with the other Other factor.
				if (!value.Equals(_other_AdditionalPressureFactor))
				{
					_other_AdditionalPressureFactor = value;
					RaisePropertyChanged("Other_AdditionalPressureFactor");
				}
			}
		}


        [System.ComponentModel.DisplayName("Permeability: Permeability")]
        public bool Permeability_IsPermeable
        {
            get { return _permeability_isPermeable; }
            set
            {
                if (!value.Equals(_permeability_isPermeable))
                {
                    // The old value is captured before the field is overwritten, because reading
                    // the field after the assignment would give the new value twice to
                    // RaisePropertyChanged.
                    bool __prev = _permeability_isPermeable;
                    _permeability_isPermeable = value;
                    RaisePropertyChanged("Permeability_IsPermeable", __prev, value, null);
                }
            }
        }

        [System.ComponentModel.DisplayName("Permeability: In Plane Permeability")]
        public double Permeability_InPlaneFactor
        {
            get { return _permeability_inPlaneFactor; }
            set
            {
                // Same pattern as IsPermeable: the previous and new values are passed together,
                // with null as the last argument.
                if (!value.Equals(_permeability_inPlaneFactor))
                {
                    double __prev = _permeability_inPlaneFactor;
                    _permeability_inPlaneFactor = value;
                    RaisePropertyChanged("Permeability_InPlaneFactor", __prev, value, null);
                }
            }
        }

        [System.ComponentModel.DisplayName("Permeability: Out of Plane Permeability Ratio")]
        public double Permeability_OutPlaneRatioFactor
        {
            get { return _permeability_outPlaneRatioFactor; }
            set
            {
                // Defaults to 1 in restoreDefault. It is read and written under
                // "Permeability_OutPlaneRatioFactor".
                if (!value.Equals(_permeability_outPlaneRatioFactor))
                {
                    double __prev = _permeability_outPlaneRatioFactor;
                    _permeability_outPlaneRatioFactor = value;
                    RaisePropertyChanged("Permeability_OutPlaneRatioFactor", __prev, value, null);
                }
            }
        }


        /// <summary>
        /// Runs the field initialisers (zeros) and then restoreDefault. The result is every factor
        /// at 1, permeability false and stage BEFORE_FIRST.
        /// </summary>
        public InterfaceStageFactors()
		{
			restoreDefault();
		}

		/// <summary>
		/// Here restoreDefault is not called. The field initialisers leave zeros, and CopyFrom then
		/// overwrites every field. If other is null, CopyFrom returns early and the factors stay 0,
		/// with _stage as the base class set it.
		/// </summary>
		public InterfaceStageFactors(InterfaceStageFactors other)
		{
			CopyFrom(other);
		}

		/// <summary>
		/// Copies the stage and all factor fields straight into the backing fields, so
		/// RaisePropertyChanged is never called. The stage is a reference type (it is cast with
		/// as), so both objects then share the same Stage instance.
		/// </summary>
		public void CopyFrom(object obj)
		{
			InterfaceStageFactors other = obj as InterfaceStageFactors;
			// Covers both null and an object of another type, since as yields null for either. In
			// both cases nothing is changed and no error is raised.
			if (other is null)
				return;
			_stage = other._stage;

			_none_NormalStiffness = other._none_NormalStiffness;
			_none_ShearStiffness = other._none_ShearStiffness;
			_mohrCoulomb_NormalStiffness = other._mohrCoulomb_NormalStiffness;
			_mohrCoulomb_ShearStiffness = other._mohrCoulomb_ShearStiffness;
			_bartonBandis_NormalStiffness = other._bartonBandis_NormalStiffness;
			_bartonBandis_ShearStiffness = other._bartonBandis_ShearStiffness;
			_geosynthetic_NormalStiffness = other._geosynthetic_NormalStiffness;
			_geosynthetic_ShearStiffness = other._geosynthetic_ShearStiffness;
			_materialDependent_NormalStiffness = other._materialDependent_NormalStiffness;
			_materialDependent_ShearStiffness = other._materialDependent_ShearStiffness;
			_materialDependent_StiffnessCoefficient = other._materialDependent_StiffnessCoefficient;
            _materialDependent_InterfaceCoefficient = other._materialDependent_InterfaceCoefficient;
            _other_GroundWaterFactor = other._other_GroundWaterFactor;
			_other_AdditionalPressureFactor = other._other_AdditionalPressureFactor;
			_permeability_isPermeable = other._permeability_isPermeable;
			_permeability_inPlaneFactor = other._permeability_inPlaneFactor;
			_permeability_outPlaneRatioFactor = other._permeability_outPlaneRatioFactor;

			// mohr coulomb
			_mohrCoulomb_TensileStrengthFactor = other._mohrCoulomb_TensileStrengthFactor;
			_mohrCoulomb_PeakCohesionFactor = other._mohrCoulomb_PeakCohesionFactor;
			_mohrCoulomb_PeakFrictionAngleFactor = other._mohrCoulomb_PeakFrictionAngleFactor;
			_mohrCoulomb_DilationAngleFactor = other._mohrCoulomb_DilationAngleFactor;
			_mohrCoulomb_ResidualTensileStrengthFactor = other._mohrCoulomb_ResidualTensileStrengthFactor;
			_mohrCoulomb_ResidualFrictionAngleFactor = other._mohrCoulomb_ResidualFrictionAngleFactor;
			_mohrCoulomb_ResidualCohesionFactor = other._mohrCoulomb_ResidualCohesionFactor;

			// barton bandis
			_bartonBandis_JCSFactor = other._bartonBandis_JCSFactor;
			_bartonBandis_JRCFactor = other._bartonBandis_JRCFactor;
			_bartonBandis_FrictionAngleResidual = other._bartonBandis_FrictionAngleResidual;

			// geosynthetic
			_geosynthetic_PeakAdhesionFactor = other._geosynthetic_PeakAdhesionFactor;
			_geosynthetic_PeakFrictionAngleFactor = other._geosynthetic_PeakFrictionAngleFactor;
			_geosynthetic_ResidualAdhesionFactor = other._geosynthetic_ResidualAdhesionFactor;
			_geosynthetic_ResidualFrictionAngleFactor = other._geosynthetic_ResidualFrictionAngleFactor;
			_geosynthetic_DeltaPrFactor = other._geosynthetic_DeltaPrFactor;
			_geosynthetic_KFactor = other._geosynthetic_KFactor;
		}

		public InterfaceStageFactors clone()
		{
			// The parameterless constructor runs restoreDefault first. The object initializer then
			// overwrites every field, including _stage, with this instance's values, giving the
			// same field set CopyFrom copies.
			return new InterfaceStageFactors()
			{
				_stage = _stage,
				_none_NormalStiffness = _none_NormalStiffness,
				_none_ShearStiffness = _none_ShearStiffness,
				_mohrCoulomb_NormalStiffness = _mohrCoulomb_NormalStiffness,
				_mohrCoulomb_ShearStiffness = _mohrCoulomb_ShearStiffness,
				_bartonBandis_NormalStiffness = _bartonBandis_NormalStiffness,
				_bartonBandis_ShearStiffness = _bartonBandis_ShearStiffness,
				_geosynthetic_NormalStiffness = _geosynthetic_NormalStiffness,
				_geosynthetic_ShearStiffness = _geosynthetic_ShearStiffness,
				_materialDependent_NormalStiffness = _materialDependent_NormalStiffness,
				_materialDependent_ShearStiffness = _materialDependent_ShearStiffness,
				_materialDependent_StiffnessCoefficient = _materialDependent_StiffnessCoefficient,
				_materialDependent_InterfaceCoefficient = _materialDependent_InterfaceCoefficient,
				_other_GroundWaterFactor = _other_GroundWaterFactor,
				_other_AdditionalPressureFactor = _other_AdditionalPressureFactor,
				_permeability_isPermeable = _permeability_isPermeable,
				_permeability_inPlaneFactor = _permeability_inPlaneFactor,
				_permeability_outPlaneRatioFactor = _permeability_outPlaneRatioFactor,
				_mohrCoulomb_TensileStrengthFactor = _mohrCoulomb_TensileStrengthFactor,
				_mohrCoulomb_PeakCohesionFactor = _mohrCoulomb_PeakCohesionFactor,
				_mohrCoulomb_PeakFrictionAngleFactor = _mohrCoulomb_PeakFrictionAngleFactor,
				_mohrCoulomb_DilationAngleFactor = _mohrCoulomb_DilationAngleFactor,
				_mohrCoulomb_ResidualTensileStrengthFactor = _mohrCoulomb_ResidualTensileStrengthFactor,
				_mohrCoulomb_ResidualFrictionAngleFactor = _mohrCoulomb_ResidualFrictionAngleFactor,
				_mohrCoulomb_ResidualCohesionFactor = _mohrCoulomb_ResidualCohesionFactor,
				_bartonBandis_JCSFactor = _bartonBandis_JCSFactor,
				_bartonBandis_JRCFactor = _bartonBandis_JRCFactor,
				_bartonBandis_FrictionAngleResidual = _bartonBandis_FrictionAngleResidual,
				_geosynthetic_PeakAdhesionFactor = _geosynthetic_PeakAdhesionFactor,
				_geosynthetic_PeakFrictionAngleFactor = _geosynthetic_PeakFrictionAngleFactor,
				_geosynthetic_ResidualAdhesionFactor = _geosynthetic_ResidualAdhesionFactor,
				_geosynthetic_ResidualFrictionAngleFactor = _geosynthetic_ResidualFrictionAngleFactor,
				_geosynthetic_DeltaPrFactor = _geosynthetic_DeltaPrFactor,
				_geosynthetic_KFactor = _geosynthetic_KFactor
			};
		}

		/// <summary>
		/// Every double factor becomes 1 and IsPermeable becomes false. Because the fields are
		/// written directly, calling this on a live object sends no RaisePropertyChanged for any of
		/// the values it resets.
		/// </summary>
		public void restoreDefault()
		{
			_stage = Stage.BEFORE_FIRST;

			_other_GroundWaterFactor = 1;
			_other_AdditionalPressureFactor = 1;

			// Permeability.
			_permeability_isPermeable = false;
			_permeability_inPlaneFactor = 1;
			_permeability_outPlaneRatioFactor = 1;

			// Mohr Coulomb
			_mohrCoulomb_TensileStrengthFactor = 1;
			_mohrCoulomb_PeakCohesionFactor = 1;
			_mohrCoulomb_PeakFrictionAngleFactor = 1;
			_mohrCoulomb_DilationAngleFactor = 1;
			_mohrCoulomb_ResidualTensileStrengthFactor = 1;
			_mohrCoulomb_ResidualFrictionAngleFactor = 1;
			_mohrCoulomb_ResidualCohesionFactor = 1;

			// Barton Bandis
			_bartonBandis_JCSFactor = 1;
			_bartonBandis_JRCFactor = 1;
			_bartonBandis_FrictionAngleResidual = 1;

			// Geosynthetic
			_geosynthetic_PeakAdhesionFactor = 1;
			_geosynthetic_PeakFrictionAngleFactor = 1;
			_geosynthetic_ResidualAdhesionFactor = 1;
			_geosynthetic_ResidualFrictionAngleFactor = 1;
			_geosynthetic_KFactor = 1;
			_geosynthetic_DeltaPrFactor = 1;

			// Stiffness 
			_none_NormalStiffness = 1;
			_none_ShearStiffness = 1;
			_mohrCoulomb_NormalStiffness = 1;
			_mohrCoulomb_ShearStiffness = 1;
			_bartonBandis_NormalStiffness = 1;
			_bartonBandis_ShearStiffness = 1;
			_geosynthetic_NormalStiffness = 1;
			_geosynthetic_ShearStiffness = 1;
			_materialDependent_NormalStiffness = 1;
			_materialDependent_ShearStiffness = 1;
			_materialDependent_StiffnessCoefficient = 1;
            _materialDependent_InterfaceCoefficient = 1;
        }

		public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
		{
			// The "Stage" item holds whatever toXML wrote, the stage's UID. If the item is absent,
			// the key is the empty string.
			string stagename = xStageFactors.Item("Stage", "");
			// ArbitraryData is expected to map stage UIDs to Stage objects before this runs. A UID
			// not found there falls back to Stage.BEFORE_FIRST.
			if (xDoc.ArbitraryData.ContainsKey(stagename))
			{
				// If the entry exists but is not a Stage, the as cast stores null in _stage.
				_stage = xDoc.ArbitraryData[stagename] as Stage;
			}
			else
			{
				_stage = Stage.BEFORE_FIRST;
			}

			// Each read passes the field's current value as the fallback, so a missing key keeps
			// what the object already held. For example, an object from the parameterless
			// constructor keeps 1 for a factor absent from an older file.
			_none_NormalStiffness = xStageFactors.Item("None_NormalStiffness", _none_NormalStiffness);
			_none_ShearStiffness = xStageFactors.Item("None_ShearStiffness", _none_ShearStiffness);
			_mohrCoulomb_NormalStiffness = xStageFactors.Item("MohrCoulomb_NormalStiffness", _mohrCoulomb_NormalStiffness);
			_mohrCoulomb_ShearStiffness = xStageFactors.Item("MohrCoulomb_ShearStiffness", _mohrCoulomb_ShearStiffness);
			_bartonBandis_NormalStiffness = xStageFactors.Item("BartonBandis_NormalStiffness", _bartonBandis_NormalStiffness);
			_bartonBandis_ShearStiffness = xStageFactors.Item("BartonBandis_ShearStiffness", _bartonBandis_ShearStiffness);
			_geosynthetic_NormalStiffness = xStageFactors.Item("Geosynthetic_NormalStiffness", _geosynthetic_NormalStiffness);
			_geosynthetic_ShearStiffness = xStageFactors.Item("Geosynthetic_ShearStiffness", _geosynthetic_ShearStiffness);
			_materialDependent_NormalStiffness = xStageFactors.Item("MaterialDependent_NormalStiffness", _materialDependent_NormalStiffness);
			_materialDependent_ShearStiffness = xStageFactors.Item("MaterialDependent_ShearStiffness", _materialDependent_ShearStiffness);
			_materialDependent_StiffnessCoefficient = xStageFactors.Item("MaterialDependent_StiffnessCoefficient", _materialDependent_StiffnessCoefficient);
			_other_GroundWaterFactor = xStageFactors.Item("Other_GroundWaterFactor", _other_GroundWaterFactor);
			_other_AdditionalPressureFactor = xStageFactors.Item("Other_AdditionalPressureFactor", _other_AdditionalPressureFactor);
			_permeability_isPermeable = xStageFactors.Item("Permeability_IsPermeable", _permeability_isPermeable);
			_permeability_inPlaneFactor = xStageFactors.Item("Permeability_InPlaneFactor", _permeability_inPlaneFactor);
			_permeability_outPlaneRatioFactor = xStageFactors.Item("Permeability_OutPlaneRatioFactor", _permeability_outPlaneRatioFactor);

			// mohr coulomb
			_mohrCoulomb_TensileStrengthFactor = xStageFactors.Item("MohrCoulomb_TensileStrengthFactor", _mohrCoulomb_TensileStrengthFactor);
			_mohrCoulomb_PeakCohesionFactor = xStageFactors.Item("MohrCoulomb_PeakCohesionFactor", _mohrCoulomb_PeakCohesionFactor);
			_mohrCoulomb_PeakFrictionAngleFactor = xStageFactors.Item("MohrCoulomb_PeakFrictionAngleFactor", _mohrCoulomb_PeakFrictionAngleFactor);
			_mohrCoulomb_DilationAngleFactor = xStageFactors.Item("MohrCoulomb_DilationAngleFactor", _mohrCoulomb_DilationAngleFactor);
			_mohrCoulomb_ResidualTensileStrengthFactor = xStageFactors.Item("MohrCoulomb_ResidualTensileStrengthFactor", _mohrCoulomb_ResidualTensileStrengthFactor);
			_mohrCoulomb_ResidualFrictionAngleFactor = xStageFactors.Item("MohrCoulomb_ResidualFrictionAngleFactor", _mohrCoulomb_ResidualFrictionAngleFactor);
			_mohrCoulomb_ResidualCohesionFactor = xStageFactors.Item("MohrCoulomb_ResidualCohesionFactor", _mohrCoulomb_ResidualCohesionFactor);

			// barton bandis
			_bartonBandis_JCSFactor = xStageFactors.Item("BartonBandis_JCSFactor", _bartonBandis_JCSFactor);
			_bartonBandis_JRCFactor = xStageFactors.Item("BartonBandis_JRCFactor", _bartonBandis_JRCFactor);
			_bartonBandis_FrictionAngleResidual = xStageFactors.Item("BartonBandis_FrictionAngleResidual", _bartonBandis_FrictionAngleResidual);

			// geosynthetic
			_geosynthetic_PeakAdhesionFactor = xStageFactors.Item("Geosynthetic_PeakAdhesionFactor", _geosynthetic_PeakAdhesionFactor);
			_geosynthetic_PeakFrictionAngleFactor = xStageFactors.Item("Geosynthetic_PeakFrictionAngleFactor", _geosynthetic_PeakFrictionAngleFactor);
			_geosynthetic_ResidualAdhesionFactor = xStageFactors.Item("Geosynthetic_ResidualAdhesionFactor", _geosynthetic_ResidualAdhesionFactor);
			_geosynthetic_ResidualFrictionAngleFactor = xStageFactors.Item("Geosynthetic_ResidualFrictionAngleFactor", _geosynthetic_ResidualFrictionAngleFactor);
			_geosynthetic_KFactor = xStageFactors.Item("Geosynthetic_KFactor", _geosynthetic_KFactor);
			_geosynthetic_DeltaPrFactor = xStageFactors.Item("Geosynthetic_DeltaPrFactor", _geosynthetic_DeltaPrFactor);
			// Read last, but each key is independent, so placing it elsewhere in the method would
			// give the same result.
			_materialDependent_InterfaceCoefficient = xStageFactors.Item("MaterialDependent_InterfaceCoefficient", _materialDependent_InterfaceCoefficient);
        }

		/// <summary>
		/// _stage must be non-null, because its UID is read first. Every key written here matches a
		/// key fromXML reads, so changing one side alone would silently drop that value on reload.
		/// </summary>
		public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
		{
			// Only the stage's UID is stored. fromXML turns it back into a Stage through the
			// document's ArbitraryData.
			xStageFactors.Item("Stage", _stage.UID);

			xStageFactors.Item("None_NormalStiffness", _none_NormalStiffness);
            xStageFactors.Item("None_ShearStiffness", _none_ShearStiffness);
            xStageFactors.Item("MohrCoulomb_NormalStiffness", _mohrCoulomb_NormalStiffness);
            xStageFactors.Item("MohrCoulomb_ShearStiffness", _mohrCoulomb_ShearStiffness);
            xStageFactors.Item("BartonBandis_NormalStiffness", _bartonBandis_NormalStiffness);
            xStageFactors.Item("BartonBandis_ShearStiffness", _bartonBandis_ShearStiffness);
            xStageFactors.Item("Geosynthetic_NormalStiffness", _geosynthetic_NormalStiffness);
            xStageFactors.Item("Geosynthetic_ShearStiffness", _geosynthetic_ShearStiffness);
            xStageFactors.Item("MaterialDependent_NormalStiffness", _materialDependent_NormalStiffness);
            xStageFactors.Item("MaterialDependent_ShearStiffness", _materialDependent_ShearStiffness);
            xStageFactors.Item("MaterialDependent_StiffnessCoefficient", _materialDependent_StiffnessCoefficient);
            xStageFactors.Item("Other_GroundWaterFactor", _other_GroundWaterFactor);
            xStageFactors.Item("Other_AdditionalPressureFactor", _other_AdditionalPressureFactor);
            xStageFactors.Item("Permeability_IsPermeable", _permeability_isPermeable);
            xStageFactors.Item("Permeability_InPlaneFactor", _permeability_inPlaneFactor);
            xStageFactors.Item("Permeability_OutPlaneRatioFactor", _permeability_outPlaneRatioFactor);
            xStageFactors.Item("MohrCoulomb_TensileStrengthFactor", _mohrCoulomb_TensileStrengthFactor);
            xStageFactors.Item("MohrCoulomb_PeakCohesionFactor", _mohrCoulomb_PeakCohesionFactor);
            xStageFactors.Item("MohrCoulomb_PeakFrictionAngleFactor", _mohrCoulomb_PeakFrictionAngleFactor);
            xStageFactors.Item("MohrCoulomb_DilationAngleFactor", _mohrCoulomb_DilationAngleFactor);
            xStageFactors.Item("MohrCoulomb_ResidualTensileStrengthFactor", _mohrCoulomb_ResidualTensileStrengthFactor);
            xStageFactors.Item("MohrCoulomb_ResidualFrictionAngleFactor", _mohrCoulomb_ResidualFrictionAngleFactor);
            xStageFactors.Item("MohrCoulomb_ResidualCohesionFactor", _mohrCoulomb_ResidualCohesionFactor);
            xStageFactors.Item("BartonBandis_JCSFactor", _bartonBandis_JCSFactor);
            xStageFactors.Item("BartonBandis_JRCFactor", _bartonBandis_JRCFactor);
            xStageFactors.Item("BartonBandis_FrictionAngleResidual", _bartonBandis_FrictionAngleResidual);
            xStageFactors.Item("Geosynthetic_PeakAdhesionFactor", _geosynthetic_PeakAdhesionFactor);
            xStageFactors.Item("Geosynthetic_PeakFrictionAngleFactor", _geosynthetic_PeakFrictionAngleFactor);
            xStageFactors.Item("Geosynthetic_ResidualAdhesionFactor", _geosynthetic_ResidualAdhesionFactor);
            xStageFactors.Item("Geosynthetic_ResidualFrictionAngleFactor", _geosynthetic_ResidualFrictionAngleFactor);
            xStageFactors.Item("Geosynthetic_KFactor", _geosynthetic_KFactor);
            xStageFactors.Item("Geosynthetic_DeltaPrFactor", _geosynthetic_DeltaPrFactor);
            xStageFactors.Item("MaterialDependent_InterfaceCoefficient", _materialDependent_InterfaceCoefficient);

            // Returns the same element it was given, after adding the items, so the caller can
            // keep using it.
            return xStageFactors;
		}
	}
}
