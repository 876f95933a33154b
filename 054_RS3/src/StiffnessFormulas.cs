/*
 * Defines the interchangeable formula objects that NonLinearStiffness keeps in each of its loading
 * and unloading arrays. The abstract base supplies no-op XML and unit hooks plus a staging test
 * shared by all formulas. Each concrete formula stores its parameters as doubles, exposes them as
 * change-notifying properties, and pairs each parameter with an AtStage method that scales it by a
 * per-stage factor taken from the owning material. Every formula writes and reads its parameters
 * under fixed keys, converts its first two parameters as pressures when units change, and lists
 * its parameters for the property tree.
 */
using LORRAVIA;

namespace RS3
{
	/// <summary>
	/// The virtual toXML, fromXML and ConvertToUnit do nothing here, so subclasses call the base
	/// first and then handle their own fields; clone, restoreDefaults and buildTree must be
	/// supplied by each subclass.
	/// </summary>
	public abstract class StiffnessFormula : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
	{
		/// <summary>
		/// Set by each subclass constructor; staged lookups read stage factors through it, and
		/// while it is null every AtStage method returns the stored value.
		/// </summary>
		protected MaterialData material = null;

		public abstract StiffnessFormula clone();
		public abstract void restoreDefaults(Units units);
		public abstract RFCPropertyTree buildTree(IStagedProject proj);
		
		/// <summary>
		/// Returns the element it was given so overrides can add their items to it and return the
		/// same element.
		/// </summary>
		public virtual XObjectElement toXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc) {
			return xStiffnessFormula;
		}
		public virtual void fromXML(XObjectElement xStiffnessFomrula, XDocumentWithMetadata xDoc) {
			return;
		}

		public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
		{
		}

		/// <summary>
		/// True only when a stage is given, a material is attached, that material applies stage
		/// factors and its factor table contains the stage; otherwise AtStage methods fall back to
		/// the unscaled parameter.
		/// </summary>
		protected bool IsStaged(Stage s) { return s != null && material != null && material.ApplyStageFactors && material.StageFactors.ProjectContainsStage(s); }
	}

	public class StiffnessFormula1 : StiffnessFormula
	{
		/// <summary>
		/// fromXML writes these fields directly, so reading a file raises no change events, while
		/// clone, restoreDefaults and ConvertToUnit go through the properties and do.
		/// </summary>
		double _initialE;
		double _pref;
		double _alpha;

		public StiffnessFormula1(MaterialData m)
        {
            material = m;
        }

		public override StiffnessFormula clone()
		{
			// The copy is filled through the property setters and keeps the same material
			// reference as this formula.
			StiffnessFormula1 ret = new StiffnessFormula1(material);
            ret.InitialE = this.InitialE;
			ret.Pref = this.Pref;
			ret.Alpha = this.Alpha;

			return ret;
		}

		public override void restoreDefaults(Units units)
        {
	        // Pressure defaults pass through the given Units so they match the project's unit
	        // system; Alpha is unitless and set directly.
	        InitialE = units.convert_pressure(9.0, 0);
			Pref = units.convert_pressure(0.1, 2);
            Alpha = 1.1;
        }

		public override XObjectElement toXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc)
		{
			base.toXML(xStiffnessFormula, xDoc);
			// These keys must match the ones fromXML reads.
			xStiffnessFormula.Item("InitialE", _initialE);
			xStiffnessFormula.Item("Pref", _pref);
			xStiffnessFormula.Item("Alpha", _alpha);

			return xStiffnessFormula;
		}

		public override void fromXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xStiffnessFormula, xDoc);
			// Each read passes the current value as the default argument to Item.
			_initialE = xStiffnessFormula.Item("InitialE", _initialE);
			_pref = xStiffnessFormula.Item("Pref", _pref);
			_alpha = xStiffnessFormula.Item("Alpha", _alpha);
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			// Alpha is unitless and keeps its value; the setters raise change events only for
			// converted values that differ.
			InitialE = Units.SpecialConversions(_initialE, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			Pref = Units.SpecialConversions(_pref, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		}

		/// <summary>
		/// The initial modulus of elasticity. (default value 9 MPa)
		/// </summary>
		[DisplayProperty("Initial E", "(0,inf)", Unit.UnitType.PRESSURE, "InitialE")]
		public double InitialE
		{
			get { return _initialE; }
			// The != test means assigning the same value raises no event; NaN never compares
			// equal, so assigning NaN always raises one.
			set { if (_initialE != value) { double old = _initialE; _initialE = value; RaisePropertyChanged("InitialE", old, value); } }
		}

		public double InitialEAtStage(Stage s)
		{
			// Example: InitialE 9 with a stage factor of 0.5 gives 4.5 at that stage; an unstaged
			// call returns 9.
			if (!IsStaged(s)) { return _initialE; }
			return _initialE * material.StageFactors[s].Formula1_InitialE;
		}

		/// <summary>
		///defaults to 0.1 MPa
		/// </summary>
		[DisplayProperty("Pref", "(-inf,inf)", Unit.UnitType.PRESSURE, "Pref")]
		public double Pref
		{
			get { return _pref; }
			set { if (_pref != value) { double old = _pref; _pref = value; RaisePropertyChanged("Pref", old, value); } }
		}

		public double PrefAtStage(Stage s)
		{
			// Example: Pref 0.1 with a Formula1_Pref factor of 2 gives 0.2 at that stage.
			if (!IsStaged(s)) { return _pref; }
			return _pref * material.StageFactors[s].Formula1_Pref;
		}

		[DisplayProperty("Alpha","(-inf,inf)", Unit.UnitType.UNITLESS, "Alpha")]
		public double Alpha
		{
			get { return _alpha; }
			set { if (_alpha != value) { double old = _alpha; _alpha = value; RaisePropertyChanged("Alpha", old, value); } }
		}

		public double AlphaAtStage(Stage s)
		{
			if (!IsStaged(s)) { return _alpha; }
			return _alpha * material.StageFactors[s].Formula1_Alpha;
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Node order sets display order: InitialE, Alpha, then Pref.
			RFCPropertyTree tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("InitialE");
			tree.AddNodeToRoot("Alpha");
			tree.AddNodeToRoot("Pref");
			return tree;
		}
	}

	public class StiffnessFormula2 : StiffnessFormula
	{
		double _initialE;
		double _pref;
		double _a;
		double _b;
		double _m;

		public StiffnessFormula2(MaterialData m)
        {
            material = m;
        }

		public override StiffnessFormula clone()
		{
			// Built through the setters, keeping this formula's material reference.
			StiffnessFormula2 ret = new StiffnessFormula2(material);
			ret.InitialE = this.InitialE;
			ret.Pref = this.Pref;
			ret.A = this.A;
			ret.B = this.B;
			ret.M = this.M;

			return ret;
		}

		public override void restoreDefaults(Units units)
        {
	        // Pressure defaults pass through the given Units; A, B and M are unitless and set
	        // directly.
	        InitialE = units.convert_pressure(9, 0);
			Pref = units.convert_pressure(0.1, 2);
            A = 0.0;
            B = 1.0;
            M = 1.2;
        }

		public override XObjectElement toXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc)
		{
			base.toXML(xStiffnessFormula, xDoc);
			// Keys must match those read in fromXML; missing keys there fall back to the current
			// value.
			xStiffnessFormula.Item("InitialE", _initialE);
			xStiffnessFormula.Item("Pref", _pref);
			xStiffnessFormula.Item("A", _a);
			xStiffnessFormula.Item("B", _b);
			xStiffnessFormula.Item("M", _m);

			return xStiffnessFormula;
		}

		public override void fromXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xStiffnessFormula, xDoc);
			_initialE = xStiffnessFormula.Item("InitialE", _initialE);
			_pref = xStiffnessFormula.Item("Pref", _pref);
			_a = xStiffnessFormula.Item("A", _a);
			_b = xStiffnessFormula.Item("B", _b);
			_m = xStiffnessFormula.Item("M", _m);
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			// A, B and M are unitless and are not converted.
			InitialE = Units.SpecialConversions(_initialE, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			Pref = Units.SpecialConversions(_pref, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		}

		/// <summary>
		/// Default value 9 MPa
		/// </summary>
		[DisplayProperty("Initial E", "(0,inf)", Unit.UnitType.UNITLESS, "InitialE")]
		public double InitialE
		{
			get { return _initialE; }
			set { if (_initialE != value) { double old = _initialE; _initialE = value; RaisePropertyChanged("InitialE", old, value); } }
		}

		public double InitialEAtStage(Stage s)
		{
			// Each parameter has its own Formula2 factor; a factor of 1 leaves it unchanged and 0
			// zeroes it.
			if (!IsStaged(s)) { return _initialE; }
			return _initialE * material.StageFactors[s].Formula2_InitialE;
		}


		/// <summary>
		/// Default value 0.1 MPa
		/// </summary>
		[DisplayProperty("Pref", "(-inf,inf)", Unit.UnitType.PRESSURE, "Pref")]
		public double Pref
		{
			get { return _pref; }
			set { if (_pref != value) { double old = _pref; _pref = value; RaisePropertyChanged("Pref", old, value); } }
		}

		public double PrefAtStage(Stage s)
		{
			if (!IsStaged(s)) { return _pref; }
			return _pref * material.StageFactors[s].Formula2_Pref;
		}

		[DisplayProperty("a Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "A")]
		public double A
		{
			get { return _a; }
			set { if (_a != value) { double old = _a; _a = value; RaisePropertyChanged("A", old, value); } }
		}

		public double AAtStage(Stage s)
		{
			// Example: A at its default of 0 stays 0 at every stage, whatever its factor.
			if (!IsStaged(s)) { return _a; }
			return _a * material.StageFactors[s].Formula2_a;
		}


		[DisplayProperty("b Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "B")]
		public double B
		{
			get { return _b; }
			set { if (_b != value) { double old = _b; _b = value; RaisePropertyChanged("B", old, value); } }
		}

		public double BAtStage(Stage s)
		{
			// Example: B at its default of 1 with factor 1.5 gives 1.5.
			if (!IsStaged(s)) { return _b; }
			return _b * material.StageFactors[s].Formula2_b;
		}

		[DisplayProperty("m Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "M")]
		public double M
		{
			get { return _m; }
			set { if (_m != value) { double old = _m; _m = value; RaisePropertyChanged("M", old, value); } }
		}

		public double MAtStage(Stage s)
		{
			// Example: M 1.2 with factor 0.5 gives 0.6.
			if (!IsStaged(s)) { return _m; }
			return _m * material.StageFactors[s].Formula2_m;
		}

public override RFCPropertyTree buildTree(IStagedProject proj) {
	// Display order A, B, InitialE, Pref, M differs from declaration order; it has no effect on
	// XML order, which is keyed.
	RFCPropertyTree tree = new RFCPropertyTree(this);
	tree.AddNodeToRoot("A");
	tree.AddNodeToRoot("B");
	tree.AddNodeToRoot("InitialE");
	tree.AddNodeToRoot("Pref");
	tree.AddNodeToRoot("M");
	return tree;
}
	}

	public class StiffnessFormula3 : StiffnessFormula
	{
		double _gMax;
		double _taoY;
		double _a;
		double _r;

		public StiffnessFormula3(MaterialData m)
        {
            material = m;
        }

		public override StiffnessFormula clone()
		{
			StiffnessFormula3 ret = new StiffnessFormula3(material);
            ret.GMax = this.GMax;
			ret.TaoY = this.TaoY;
			ret.A = this.A;
			ret.R = this.R;

			return ret;
		}

		public override void restoreDefaults(Units units)
        {
	        // GMax and TaoY defaults go through Units like the other formulas' pressures; A and R
	        // are unitless.
	        GMax = units.convert_pressure(5.0, 0);
			TaoY = units.convert_pressure(0.1, 2);
            A = 1.0;
            R = 0.8;
        }

		public override XObjectElement toXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc)
		{
			base.toXML(xStiffnessFormula, xDoc);
			// A reuses a key also written by StiffnessFormula2, which does not clash because each
			// formula writes into its own One_Formula element.
			xStiffnessFormula.Item("GMax", _gMax);
			xStiffnessFormula.Item("TaoY", _taoY);
			xStiffnessFormula.Item("A", _a);
			xStiffnessFormula.Item("R", _r);

			return xStiffnessFormula;
		}

		public override void fromXML(XObjectElement xStiffnessFormula, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xStiffnessFormula, xDoc);
			_gMax = xStiffnessFormula.Item("GMax", _gMax);
			_taoY = xStiffnessFormula.Item("TaoY", _taoY);
			_a = xStiffnessFormula.Item("A", _a);
			_r = xStiffnessFormula.Item("R", _r);
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			// A and R are unitless and stay as they are.
			GMax = Units.SpecialConversions(_gMax, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			TaoY = Units.SpecialConversions(_taoY, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		}

		/// <summary>
		/// Default value 5 MPa
		/// </summary>
		[DisplayProperty("Gamma Max", "(0,inf)", Unit.UnitType.PRESSURE, "GMax")]
		public double GMax
		{
			get { return _gMax; }
			set { if (_gMax != value) { double old = _gMax; _gMax = value; RaisePropertyChanged("GMax", old, value); } }
		}

		public double GMaxAtStage(Stage s)
		{
			// Example: GMax 5 with a Formula3_GMax factor of 1.2 gives 6 at that stage.
			if (!IsStaged(s)) { return _gMax; }
			return _gMax * material.StageFactors[s].Formula3_GMax;
		}

		/// <summary>
		/// Default value 0.1 MPa
		/// </summary>
		[DisplayProperty("Gamma Y", "(0,inf)", Unit.UnitType.UNITLESS, "TaoY")]
		public double TaoY
		{
			get { return _taoY; }
			set { if (_taoY != value) { double old = _taoY; _taoY = value; RaisePropertyChanged("TaoY", old, value); } }
		}

		public double TaoYAtStage(Stage s)
		{
			// Example: TaoY 0.1 with factor 0.5 gives 0.05.
			if (!IsStaged(s)) { return _taoY; }
			return _taoY * material.StageFactors[s].Formula3_TaoY;
		}

		[DisplayProperty("a Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "A")]
		public double A
		{
			get { return _a; }
			set { if (_a != value) { double old = _a; _a = value; RaisePropertyChanged("A", old, value); } }
		}

		public double AAtStage(Stage s)
		{
			if (!IsStaged(s)) { return _a; }
			return _a * material.StageFactors[s].Formula3_a;
		}


		[DisplayProperty("r Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "R")]
		public double R
		{
			get { return _r; }
			set { if (_r != value) { double old = _r; _r = value; RaisePropertyChanged("R", old, value); } }
		}

		public double RAtStage(Stage s)
		{
			// Example: R 0.8 with factor 1.25 gives 1.0.
			if (!IsStaged(s)) { return _r; }
			return _r * material.StageFactors[s].Formula3_r;
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Display order matches declaration order: GMax, TaoY, A, R.
			RFCPropertyTree tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("GMax");
			tree.AddNodeToRoot("TaoY");
			tree.AddNodeToRoot("A");
			tree.AddNodeToRoot("R");
			return tree;
		}
	}
}
