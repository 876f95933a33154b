/*
 * Holds the non-linear isotropic stiffness of a material as two parallel parameter sets, one for
 * loading and one for unloading. Each set carries a Poisson's ratio, an optional Young's modulus
 * residual and one formula object per FormulaType. FormulaSource picks which formula applies. The
 * formula arrays are indexed by the enum values, so the enum order, the array order built in
 * initializeLists and the positional order written by toXML and read by fromXML must stay in step.
 * Cloning, defaults, unit conversion and XML handling each handle the loading set first and then
 * the unloading set.
 */
using System.ComponentModel;
using LORRAVIA;

namespace RS3
{
public class NonLinearStiffness : MaterialStiffness, IMaterialStiffnessWithUnloading
{
	/// <summary>
	/// Each value doubles as an index into both Formulas arrays, from 0 to Count-1, so every member
	/// needs a matching formula assigned in initializeLists.
	/// </summary>
	public enum FormulaType {
		[Description("Formula 1")]
		FORMULA_1 = 0,
		[Description("Formula 2")]
		FORMULA_2 = 1,
		[Description("Formula 3")]
		FORMULA_3 = 2,
	};
	
	/// <summary>
	/// Backing field for FormulaSource; fromXML writes it directly, so loading a file raises no
	/// change notification for it.
	/// </summary>
	FormulaType _formulaSource;

	NonLinearStiffnessData _loadingData;
	public NonLinearStiffnessData LoadingData {
		get { return _loadingData; }
		set { _loadingData = value; }
	}
	/// <summary>
	/// Exposes the loading set as the base StiffnessData type; GetUnloadingData does the same for
	/// the unloading set.
	/// </summary>
	public StiffnessData GetLoadingData() { return LoadingData; }

	NonLinearStiffnessData _unloadingData;
	public NonLinearStiffnessData UnloadingData {
		get { return _unloadingData; }
		set { _unloadingData = value; }
	}
	public StiffnessData GetUnloadingData() { return UnloadingData; }


	public NonLinearStiffness(MaterialData m)
		: base(m)
	{
		// The flag is false for the loading set and true for the unloading set; both sets must
		// exist before initializeLists fills their Formulas arrays.
		LoadingData = new NonLinearStiffnessData(this, false);
		UnloadingData = new NonLinearStiffnessData(this, true);

		initializeLists();
	}

	/// <summary>
	/// Gives each set its own formula instances, one per FormulaType slot, so editing a loading
	/// formula never changes the matching unloading one.
	/// </summary>
	void initializeLists()
	{
		LoadingData.Formulas = new StiffnessFormula[EnumUtil<FormulaType>.Count];
		LoadingData.Formulas[(int)FormulaType.FORMULA_1] = new StiffnessFormula1(material);
		LoadingData.Formulas[(int)FormulaType.FORMULA_2] = new StiffnessFormula2(material);
		LoadingData.Formulas[(int)FormulaType.FORMULA_3] = new StiffnessFormula3(material);

		UnloadingData.Formulas = new StiffnessFormula[EnumUtil<FormulaType>.Count];
		UnloadingData.Formulas[(int)FormulaType.FORMULA_1] = new StiffnessFormula1(material);
		UnloadingData.Formulas[(int)FormulaType.FORMULA_2] = new StiffnessFormula2(material);
		UnloadingData.Formulas[(int)FormulaType.FORMULA_3] = new StiffnessFormula3(material);
	}

	public override MaterialStiffness clone(MaterialData m) {
		int cFormulas = EnumUtil<FormulaType>.Count;
		// we don't need to clone stuff that's on the nonlinear material anymore
		NonLinearStiffness ret = new NonLinearStiffness(m);
		ret.copyBasePropertiesForClone(this);
		// Set through the property, so the copy raises a change event only when the source is not
		// FORMULA_1, the enum default the new object starts with.
		ret.FormulaSource = FormulaSource;

		ret.LoadingData.PoissonsRatio = LoadingData.PoissonsRatio;
		ret.LoadingData.UsesYoungsModulusResidual = LoadingData.UsesYoungsModulusResidual;
		ret.LoadingData.YoungsModulusResidual = LoadingData.YoungsModulusResidual;
		// The constructor already filled this array; it is replaced by clones of this object's
		// formulas so the copy shares no formula instance with the source.
		ret.LoadingData.Formulas = new StiffnessFormula[cFormulas];
		for (int i = 0; i < cFormulas; i++)
		{
			ret.LoadingData.Formulas[i] = LoadingData.Formulas[i].clone();
		}

		ret.UnloadingData.PoissonsRatio = UnloadingData.PoissonsRatio;
		ret.UnloadingData.UsesYoungsModulusResidual = UnloadingData.UsesYoungsModulusResidual;
		ret.UnloadingData.YoungsModulusResidual = UnloadingData.YoungsModulusResidual;
		ret.UnloadingData.Formulas = new StiffnessFormula[cFormulas];
		for (int i = 0; i < cFormulas; i++)
		{
			ret.UnloadingData.Formulas[i] = UnloadingData.Formulas[i].clone();
		}

		return ret;
	}


	/// <summary>
	/// Resets the formula choice and Poisson's ratio of both sets, then lets each of the six
	/// formulas apply its own defaults in the given units.
	/// </summary>
	public override void restoreDefaults(Units units)
	{
		FormulaSource = FormulaType.FORMULA_1;
		
		LoadingData.PoissonsRatio = 0.3;

		for (int i = 0; i < EnumUtil<FormulaType>.Count; i++)
		{
			LoadingData.Formulas[i].restoreDefaults(units);
		}

		UnloadingData.PoissonsRatio = 0.3;

		for (int i = 0; i < EnumUtil<FormulaType>.Count; i++)
		{
			UnloadingData.Formulas[i].restoreDefaults(units);
		}
	}


	/// <summary>
	/// Loading values use plain keys and unloading values the same keys prefixed with Un; formulas
	/// go out as One_Formula children in array order, which fromXML relies on to match them back by
	/// position.
	/// </summary>
	public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
	{
		base.toXML(xStiffness, xDoc);
		xStiffness.Item("UseUnloading", UseUnloading);
		xStiffness.Item("UnloadingStiffness", (int)UnloadingStiffness);
		
		xStiffness.Item("FormulaSource", (int)_formulaSource);

		xStiffness.Item("PoissonsRatio", LoadingData.PoissonsRatio);
		xStiffness.Item("UsesYoungsModulusResidual", LoadingData.UsesYoungsModulusResidual);
		xStiffness.Item("YoungsModulusResidual", LoadingData.YoungsModulusResidual);
		XObjectElement xFormulae = new XObjectElement("Formulae", typeof(StiffnessFormula[]));
		foreach (StiffnessFormula formula in LoadingData.Formulas) {
			xFormulae.Add(formula.toXML(new XObjectElement("One_Formula", formula.GetType()), xDoc));
		}
		xStiffness.Add(xFormulae);

		xStiffness.Item("UnPoissonsRatio", UnloadingData.PoissonsRatio);
		xStiffness.Item("UnUsesYoungsModulusResidual", UnloadingData.UsesYoungsModulusResidual);
		xStiffness.Item("UnYoungsModulusResidual", UnloadingData.YoungsModulusResidual);
		XObjectElement xUnFormulae = new XObjectElement("UnFormulae", typeof(StiffnessFormula[]));
		foreach (StiffnessFormula formula in UnloadingData.Formulas) {
			xUnFormulae.Add(formula.toXML(new XObjectElement("One_Formula", formula.GetType()), xDoc));
		}
		xStiffness.Add(xUnFormulae);
		
		return xStiffness;
	}


	public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
	{
		base.fromXML(xStiffness, xDoc);
		UseUnloading = xStiffness.Item("UseUnloading", UseUnloading);
		UnloadingStiffness = xStiffness.Item("UnloadingStiffness", UnloadingStiffness);
		
		int loadedFormulaSource = xStiffness.Item("FormulaSource", (int)_formulaSource);
		// A stored index that is not below Count is ignored: a stored 5 with three formula types
		// keeps the current source.
		_formulaSource = loadedFormulaSource < EnumUtil<FormulaType>.Count ? (FormulaType)loadedFormulaSource : _formulaSource;

		LoadingData.PoissonsRatio = xStiffness.Item("PoissonsRatio", LoadingData.PoissonsRatio);
		// A file without this key gets false rather than the current value.
		if (xStiffness.HasItem("UsesYoungsModulusResidual"))
			LoadingData.UsesYoungsModulusResidual = xStiffness.Item("UsesYoungsModulusResidual", LoadingData.UsesYoungsModulusResidual);
		else
			LoadingData.UsesYoungsModulusResidual = false;
		LoadingData.YoungsModulusResidual = xStiffness.Item("YoungsModulusResidual", LoadingData.YoungsModulusResidual);
		// Formula elements are applied by position; elements past the array length are skipped,
		// and if the file has fewer, the remaining formulas keep their values.
		XObjectElement xFormulae = xStiffness.ObjectElement("Formulae");
		if (xFormulae != null) {
			int i = 0;
			foreach (XObjectElement el in xFormulae.ObjectElements())
			{
				if (i >= LoadingData.Formulas.Length) { break; }
				LoadingData.Formulas[i].fromXML(el, xDoc);
				i++;
			}
		}

		// Files whose version metadata is below 3 leave the whole unloading set at its current
		// values.
		if (xDoc.getVersionMetadata("RS3_FILE_VERSION") >= 3) {
			// if the file has a version, there will also be an unloading caravan, otherwise everything can just be left as default.
		    UnloadingData.PoissonsRatio = xStiffness.Item("UnPoissonsRatio", UnloadingData.PoissonsRatio);
			if (xStiffness.HasItem("UnUsesYoungsModulusResidual"))
				UnloadingData.UsesYoungsModulusResidual = xStiffness.Item("UnUsesYoungsModulusResidual", UnloadingData.UsesYoungsModulusResidual);
			else
				UnloadingData.UsesYoungsModulusResidual = false;
			UnloadingData.YoungsModulusResidual = xStiffness.Item("UnYoungsModulusResidual", UnloadingData.YoungsModulusResidual);
		    XObjectElement xUnFormulae = xStiffness.ObjectElement("UnFormulae");
		    if (xUnFormulae != null) {
				int i = 0;
		        foreach (XObjectElement el in xUnFormulae.ObjectElements())
		        {
					if (i >= UnloadingData.Formulas.Length) { break; }
					UnloadingData.Formulas[i].fromXML(el, xDoc);
					i++;
		        }
		    }
		}
	}


	/// <summary>
	/// Only pressure values change: each set's residual modulus here and each formula's own
	/// pressure fields; Poisson's ratio is dimensionless and left alone.
	/// </summary>
	public override void ConvertToUnit(Units oldUnit, Units newUnit)
	{
		LoadingData.YoungsModulusResidual = Units.SpecialConversions(LoadingData.YoungsModulusResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		foreach (StiffnessFormula formula in LoadingData.Formulas)
		{
			formula.ConvertToUnit(oldUnit, newUnit);
		}
		UnloadingData.YoungsModulusResidual = Units.SpecialConversions(UnloadingData.YoungsModulusResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		foreach (StiffnessFormula formula in UnloadingData.Formulas)
		{
			formula.ConvertToUnit(oldUnit, newUnit);
		}
	}

	//This is the formula source. 
	[DisplayProperty("Non-Linear Isotropic Formula", "FormulaSource")]
	[ComboProperty(typeof(FormulaType))]
	[ResettingProperty]
	public FormulaType FormulaSource
	{
		get { return _formulaSource; }
		// Fires only on a real change; the extra PoissonsRatio notice carries no values and lets
		// listeners refresh that field whenever the formula changes.
		set { if (_formulaSource != value) { FormulaType old = _formulaSource;  _formulaSource = value; RaisePropertyChanged("FormulaSource", old, value); RaisePropertyChanged("PoissonsRatio"); } }
	}

	/// <summary>
	/// Copies the loading set of the given stiffness, which need not be this one, into this
	/// object's unloading set; anything that is not a NonLinearStiffness is ignored.
	/// </summary>
	public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
	{
		NonLinearStiffness f = fileStiff as NonLinearStiffness;
		if (f != null)
		{
			UnloadingData.PoissonsRatio = f.LoadingData.PoissonsRatio;
			UnloadingData.UsesYoungsModulusResidual = f.LoadingData.UsesYoungsModulusResidual;
			UnloadingData.YoungsModulusResidual = f.LoadingData.YoungsModulusResidual;
			// Formulas are cloned so the two sets never share an instance; the loop uses the
			// source array length, equal to this array's because both are sized by the FormulaType
			// count.
			for (int i = 0; i < f.LoadingData.Formulas.Length; i++)
			{
				UnloadingData.Formulas[i] = f.LoadingData.Formulas[i].clone();
			}
		}
	}

/// <summary>
/// Lays out the property view: formula choice and unloading switch first, the unloading stiffness
/// choice and unloading subtree only while UseUnloading is true, then a Hoek-Brown block when the
/// strength is GHB.
/// </summary>
public override RFCPropertyTree buildTree(IStagedProject proj) {
	RFCPropertyTree tree = new RFCPropertyTree(this);

	tree.AddNodeToRoot("FormulaSource");

	tree.AddNodeToRoot("UseUnloading");
	if (UseUnloading)
		tree.AddNodeToRoot("UnloadingStiffness");

	tree.AddSubTreeToRoot(LoadingData.buildTree(proj));
	if (UseUnloading) {
		tree.AddSubTreeToRoot(UnloadingData.buildTree(proj));
	}

	if (StrengthIsGHB) {
		int root = tree.AddNodeToRoot("Generalized Hoek-Brown Estimation");
		tree.AddNodeAsChild(root, "UseRockElasticMethod");
		if (UseRockElasticMethod) {
			tree.AddNodeAsChild(root, "GHBMethod");
			// EI or MR is shown only for the Hoek-Diederichs method, chosen by UsingEI; the other
			// methods show just GHBMethod.
			if (GHBMethod == GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS) {
				tree.AddNodeAsChild(root, "UsingEI");
				if (UsingEI) {
					tree.AddNodeAsChild(root, "EI");
				} else {
					tree.AddNodeAsChild(root, "MR");
				}
			}
		}
	}
	return tree;
}
}

}
