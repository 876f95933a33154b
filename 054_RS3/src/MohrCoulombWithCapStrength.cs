/*
 * Holds the input parameters of a Mohr-Coulomb strength model with an optional cap. The
 * Mohr-Coulomb part is peak tensile strength, friction angle, cohesion, dilation angle and a joint
 * flag. The cap part is cap type, initial mean stress, lambda-kappa and a table of mean stress
 * points. Property setters raise change events, the AtStage methods scale base values by the
 * material's stage factors, and buildTree picks which cap inputs to show from the hardening
 * choice. copyFrom, internal_clone, toXML/fromXML and ConvertToUnit each walk the same fields, so
 * a new parameter needs handling in each of them.
 */
using System;
using LORRAVIA;
using System.Collections.ObjectModel;

namespace RS3 {
	public class MohrCoulombWithCapStrength : MaterialStrength, IPlasticStrengthOnly {

		#region data members

		// Data Members
		double _tensileStrength, _frictionAngle, _cohesion;
		bool _isJointed;
		double _dilationAngle;

		CapType _cap;
		double _initialMeanStress, _lambdaKappa;
		bool _capIsExponential;
		/// <summary>
		/// Backing list for MeanStressPoints; it is null until the getter first runs, so reads
		/// should go through the property.
		/// </summary>
		ObservableCollection<MeanStressPoint> _meanStressPoints;
		#endregion

		#region constructor, copy, clone and serialization

		public MohrCoulombWithCapStrength(MaterialData m) : base(m) { }

		public override void copyFrom(MaterialStrength temp) {
			// A strength of any other type is ignored, and this object is left unchanged.
			if (temp is MohrCoulombWithCapStrength) {
				MohrCoulombWithCapStrength s = temp as MohrCoulombWithCapStrength;
				// copy all the properties to this object
				TensileStrength = s.TensileStrength;
				FrictionAngle = s.FrictionAngle;
				Cohesion = s.Cohesion;
				IsJointed = s.IsJointed;
				IsPlastic = s.IsPlastic;
				// Written straight to the field, so unlike the other copied values no
				// DilationAngle change event is raised here.
				_dilationAngle = s._dilationAngle;

				Cap = s.Cap;
				LambdaKappa = s.LambdaKappa;
				InitialMeanStress = s.InitialMeanStress;
				CapIsExponential = s.CapIsExponential;
				// Reading through the property creates the list if needed. Clearing first makes
				// the result match the source's points instead of being appended to the five lazy
				// defaults.
				MeanStressPoints.Clear();
				foreach (MeanStressPoint p in s.MeanStressPoints) {
					MeanStressPoints.Add(p.clone());
				}

				UnsaturatedSoil.clone(s.UnsaturatedSoil);
			} // end of if
		} // end of copyFrom()

		public override MaterialStrength internal_clone(MaterialData m) {
			// The new strength is built for m and filled through its setters, so it raises change
			// events as each value is set.
			MohrCoulombWithCapStrength s = new MohrCoulombWithCapStrength(m);
			// copy all the properties to this object
			s.TensileStrength = TensileStrength;
			s.FrictionAngle = FrictionAngle;
			s.Cohesion = Cohesion;
			s.IsJointed = false;
			s._dilationAngle = _dilationAngle;

			s.Cap = Cap;
			s.LambdaKappa = LambdaKappa;
			s.InitialMeanStress = InitialMeanStress;
			s.CapIsExponential = CapIsExponential;
			// The new object's getter has just made five default points; they are cleared so only
			// copies of this object's points remain.
			s.MeanStressPoints.Clear();
			foreach (MeanStressPoint p in MeanStressPoints) {
				s.MeanStressPoints.Add(p.clone());
			}

			s.UnsaturatedSoil.clone(UnsaturatedSoil);
			return s;
		} // end of clone()

		public override void restoreDefaults(LORRAVIA.Units units) {
			// UseLargeDefaults chooses the cohesion starting value, 10.5 or 0.0105, before it
			// passes through convert_pressure.
			if (units.UseLargeDefaults) {
				Cohesion = units.convert_pressure(10.5, 1);
			} else {
				Cohesion = units.convert_pressure(0.0105, 4);
			}
			// The remaining defaults do not depend on UseLargeDefaults; the pressure ones still
			// pass through convert_pressure.
			IsPlastic = false;
			TensileStrength = units.convert_pressure(0, 1);
			FrictionAngle = 35;
			_dilationAngle = 0;
			IsJointed = false;
			Cap = CapType.NONE;
			InitialMeanStress = units.convert_pressure(1, 1);
			LambdaKappa = 0;
			CapIsExponential = true;
			// Clear goes through the property, which guarantees the list exists; the next line can
			// then add to the field directly, leaving exactly one default point.
			MeanStressPoints.Clear();
			_meanStressPoints.Add(new MeanStressPoint());
			// These three auto-properties are not saved, loaded, copied or unit-converted by any
			// method in this class.
			HardeningProperty = 0;
			ConeIsHardening = false;
			ConeIsCompactDilation = false;
			UnsaturatedSoil.restoreDefaults(units);
		} // end of restoreDefaults

		// Serialization
		public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
			// The base writes its own items first; this method adds its fields to the same element
			// and returns it.
			base.toXML(xStrength, xDoc);

			// Base Element
			xStrength.Item("TensileStrength", _tensileStrength);
			xStrength.Item("FrictionAngle", _frictionAngle);
			xStrength.Item("Cohesion", _cohesion);
			xStrength.Item("IsJointed", _isJointed);
			xStrength.Item("DilationAngle", _dilationAngle);

			// CAP ELEMENT
			xStrength.Item("Cap", (int)_cap);
			xStrength.Item("InitialMeanStress", _initialMeanStress);
			xStrength.Item("LambdaKappa", _lambdaKappa);
			xStrength.Item("CapIsExponential", _capIsExponential);
			// The count is stored beside the list element; fromXML reads it, but the list is
			// rebuilt from the child elements alone.
			xStrength.Item("MeanStressPointsCount", MeanStressPoints.Count);
			XObjectElement xSPs = new XObjectElement("MeanStressPoints", typeof(ObservableCollection<MeanStressPoint>));
			foreach (MeanStressPoint p in MeanStressPoints) {
				xSPs.Add(p.toXML(new XObjectElement("One_MeanStressPoint", p.GetType()), xDoc));
			}
			xStrength.Add(xSPs);
			return xStrength;
		} // end of toXML()

		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
			base.fromXML(xStrength, xDoc);

			// MOHR
			_tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
			_frictionAngle = xStrength.Item("FrictionAngle", _frictionAngle);
			_cohesion = xStrength.Item("Cohesion", _cohesion);
			_isJointed = xStrength.Item("IsJointed", _isJointed);
			_dilationAngle = xStrength.Item("DilationAngle", _dilationAngle);

			// CAP
			_cap = (CapType)xStrength.Item("Cap", (int)_cap);
			_initialMeanStress = xStrength.Item("InitialMeanStress", _initialMeanStress);
			_lambdaKappa = xStrength.Item("LambdaKappa", _lambdaKappa);
			_capIsExponential = xStrength.Item("CapIsExponential", _capIsExponential);
			// If no MeanStressPoints element is present, the list stays empty rather than holding
			// default points.
			MeanStressPoints.Clear();
			int count = xStrength.Item("MeanStressPointsCount", 0);
			XObjectElement xSPs = xStrength.ObjectElement("MeanStressPoints");
			if (xSPs != null) {
				int i = 0;
				foreach (XObjectElement xSP in xSPs.ObjectElements()) {
					MeanStressPoint p = new MeanStressPoint();
					p.fromXML(xSP, xDoc);
					MeanStressPoints.Add(p);
					++i;
				}
			}
		} // end of fromXML()

		// convert from one unit to another
		public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit) {
			// Angles are left alone. Only the point table and the three pressure values are
			// rescaled.
			foreach (MeanStressPoint p in MeanStressPoints) {
				p.ConvertToUnit(oldUnit, newUnit);
			}
			// These go through the setters, so each converted pressure raises a change event when
			// its value differs.
			TensileStrength = LORRAVIA.Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
			Cohesion = LORRAVIA.Units.SpecialConversions(_cohesion, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
			InitialMeanStress = LORRAVIA.Units.SpecialConversions(_initialMeanStress, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
		}

		public override bool IsPlastic {
			get => base.IsPlastic;
			set {
				base.IsPlastic = value;
			}
		} // end of IsPlastic

		#endregion

		#region properties

		/// <summary>
		/// Peak Tensile Strength is a double [0,inf)
		/// </summary>
		[DisplayProperty("Peak Tensile Strength", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "TensileStrength")]
		public double TensileStrength {
			get {
				return _tensileStrength;
			}
			set {
				if (_tensileStrength != value) {
					double old = _tensileStrength;
					_tensileStrength = value;
					RaisePropertyChanged("TensileStrength", old, value);
				}
			}
		}

		public double TensileStrengthAtStage(Stage s) {
			// When IsStaged(s) is false the base value is returned as is. Otherwise it is
			// multiplied by the stage factor; for example, a tensile strength of 2 with a factor
			// of 0.5 gives 1.
			if (!IsStaged(s)) {
				return TensileStrength;
			}
			return TensileStrength * material.StageFactors[s].MohrCoulombWithCap_TensileStrength;
		}

		/// <summary>
		/// Peak Friction Angle is a double [0,90]
		/// </summary>
		[DisplayProperty("Peak Friction Angle", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE, "FrictionAngle")]
		public double FrictionAngle {
			get {
				return _frictionAngle;
			}
			set {
				if (_frictionAngle != value) {
					double old = _frictionAngle;
					_frictionAngle = value;
					RaisePropertyChanged("FrictionAngle", old, value);
				}
			}
		}

		public double FrictionAngleAtStage(Stage s) {
			// Same scheme as TensileStrengthAtStage, using the friction angle stage factor.
			if (!IsStaged(s)) {
				return FrictionAngle;
			}
			return FrictionAngle * material.StageFactors[s].MohrCoulombWithCap_FrictionAngle;
		}

		/// <summary>
		/// Peak Cohesion is a double [0,inf)
		/// </summary>
		[DisplayProperty("Peak Cohesion", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "Cohesion")]
		public double Cohesion {
			get {
				return _cohesion;
			}
			set {
				if (_cohesion != value) {
					double old = _cohesion;
					_cohesion = value;
					RaisePropertyChanged("Cohesion", old, value);
				}
			}
		}

		public double CohesionAtStage(Stage s) {
			// Same scheme, using the cohesion stage factor; a cohesion of 10 with a factor of 0.8
			// gives 8.
			if (!IsStaged(s)) {
				return Cohesion;
			}
			return Cohesion * material.StageFactors[s].MohrCoulombWithCap_Cohesion;
		}

		/// <summary>
		/// Does the mohr coulomb material have a joint
		/// </summary>
		public bool IsJointed {
			get {
				return _isJointed;
			}
			set {
				if (_isJointed != value) {
					bool old = _isJointed;
					_isJointed = value;
					RaisePropertyChanged("IsJointed", old, value);
				}
			}
		}

		/// <summary>
		/// What is the dilation angle
		/// </summary>
		[DisplayProperty("Dilation Angle", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE, "DilationAngle")]
		public double DilationAngle {
			get {
				return _dilationAngle;
			}
			set {
				if (value != _dilationAngle) {
					double old = _dilationAngle;
					_dilationAngle = value;
					RaisePropertyChanged("DilationAngle", old, value);
				}
			}
		}

		public double DilationAngleAtStage(Stage s) {
			// Same scheme, using the dilation angle stage factor.
			if (!IsStaged(s)) {
				return DilationAngle;
			}
			return DilationAngle * material.StageFactors[s].MohrCoulombWithCap_DilationAngle;
		}
		#endregion

		#region trees

		/// <summary>
		/// IsJointed and MeanStressPoints get no node in this tree.
		/// </summary>
		public override LORRAVIA.RFCPropertyTree buildTree(IStagedProject proj) {
			var tree = new LORRAVIA.RFCPropertyTree(this);
			tree.AddNodeToRoot("TensileStrength", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("FrictionAngle", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("Cohesion", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("DilationAngle", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("Cap", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("CapIsExponential", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("InitialMeanStress", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			// LambdaKappa is shown only for exponential cap hardening; with the tabular choice it
			// is hidden but still kept, copied and saved.
			if (CapIsExponential) {
				tree.AddNodeToRoot("LambdaKappa", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			}
			tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
			return tree;
		}
		#endregion

		#region cap

		[DisplayProperty("Cap Type", "Cap")]
		[ComboProperty(typeof(CapType))]
		public CapType Cap {
			get {
				return _cap;
			}
			set {
				// Compared with Equals; the change event fires only on a real change.
				if (!value.Equals(_cap)) {
					var old = _cap;
					_cap = value;
					RaisePropertyChanged("Cap", old, value);
				}
			}
		}

		[DisplayProperty("Initial Mean Stress", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "InitialMeanStress")]
		public double InitialMeanStress {
			get {
				return _initialMeanStress;
			}
			set {
				if (_initialMeanStress != value) {
					var old = _initialMeanStress;
					_initialMeanStress = value;
					RaisePropertyChanged("InitialMeanStress", old, value);
				}
			}
		}

		[DisplayProperty("Lambda Kappa", "LambdaKappa")]
		public double LambdaKappa {
			get {
				return _lambdaKappa;
			}
			set {
				if (_lambdaKappa != value) {
					var old = _lambdaKappa;
					_lambdaKappa = value;
					RaisePropertyChanged("LambdaKappa", old, value);
				}
			}
		}

		/// <summary>
		/// Changing this flag changes which nodes buildTree adds.
		/// </summary>
		[DisplayProperty("Cap Hardening Type", "CapIsExponential")]
		[ComboProperty(typeof(eCapHardeningType), "Tabular")]
		[ResettingProperty]
		[SubDialogProperty]
		public bool CapIsExponential {
			get {
				return _capIsExponential;
			}
			set {
				if (_capIsExponential != value) {
					bool old = _capIsExponential;
					_capIsExponential = value;
					RaisePropertyChanged("CapIsExponential", old, value);
				}
			}
		}

		public double HardeningProperty { get; set; }

		public bool ConeIsHardening { get; set; }

		public bool ConeIsCompactDilation { get; set; }

		[DisplayProperty("Mean Stress", "MeanStressPoints")]
		public ObservableCollection<MeanStressPoint> MeanStressPoints {
			get {
				// The list is created on first read with five default points; assigning null
				// through the setter makes the next read build a fresh set of five.
				if (_meanStressPoints == null) {
					_meanStressPoints = new ObservableCollection<MeanStressPoint>();
					for (int i = 0; i < 5; i++) {
						_meanStressPoints.Add(new MeanStressPoint());
					}
				}
				return _meanStressPoints;
			}
			set {
				// The given collection is stored as is, so the caller and this object share the
				// same list.
				_meanStressPoints = value;
			}
		}
		#endregion
	}
}
