/*
 * Models orthotropic stiffness with a loading and an unloading parameter set. Each set holds E1 to
 * E3, G12 to G23, V12 to V23 and two direction vectors. The constructor creates both sets, and the
 * defaults, cloning, XML, unit conversion and copy methods walk the two sets field by field in
 * parallel. When the strength is Generalized Hoek-Brown, updateERM overwrites all six E values
 * with the strength's ERM, and buildTree adds the estimation options. The unloading set enters the
 * tree only when UseUnloading is set.
 */
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
	public class OrthotropicStiffness : MaterialStiffness, IMaterialStiffnessWithUnloading
	{
		/// <summary>
		/// Both sets are created in the constructor, so they are non-null unless replaced through
		/// these setters.
		/// </summary>
		public OrthotropicStiffnessData LoadingData { get; set; }
		/// <summary>
		/// These getters return the typed sets as their StiffnessData base for the
		/// IMaterialStiffnessWithUnloading interface.
		/// </summary>
		public StiffnessData GetLoadingData()
		{
			return LoadingData;
		}
		public OrthotropicStiffnessData UnloadingData { get; set; }
		public StiffnessData GetUnloadingData()
		{
			return UnloadingData;
		}

		public OrthotropicStiffness(MaterialData m) : base(m)
		{
			LoadingData = new OrthotropicStiffnessData(this, false);
			UnloadingData = new OrthotropicStiffnessData(this, true);
		}

		/// <summary>
		/// Runs the base update first. Then, for Generalized Hoek-Brown strength, it copies the ERM
		/// from the strength's GSI parameters into E1, E2 and E3 of both sets, making them equal in
		/// every direction. Other strength types leave the E values untouched.
		/// </summary>
		public override void updateERM()
		{
			base.updateERM();
			if (StrengthIsGHB)
			{
				LoadingData.E1 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
				LoadingData.E2 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
				LoadingData.E3 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
				UnloadingData.E1 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
				UnloadingData.E2 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
				UnloadingData.E3 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
			}
		}

		/// <summary>
		/// The constructor already creates both data sets on the copy, so clone only assigns each
		/// of the eleven values per set from this object into the matching set of the copy.
		/// </summary>
		public override MaterialStiffness clone(MaterialData m)
		{
			OrthotropicStiffness cloned = new OrthotropicStiffness(m);
			cloned.copyBasePropertiesForClone(this);
			cloned.LoadingData.G12 = this.LoadingData.G12;
			cloned.LoadingData.G13 = this.LoadingData.G13;
			cloned.LoadingData.G23 = this.LoadingData.G23;
			cloned.LoadingData.E1 = this.LoadingData.E1;
			cloned.LoadingData.E2 = this.LoadingData.E2;
			cloned.LoadingData.E3 = this.LoadingData.E3;
			cloned.LoadingData.E1Direction = this.LoadingData.E1Direction;
			cloned.LoadingData.E2Direction = this.LoadingData.E2Direction;
			cloned.LoadingData.V12 = this.LoadingData.V12;
			cloned.LoadingData.V13 = this.LoadingData.V13;
			cloned.LoadingData.V23 = this.LoadingData.V23;

			cloned.UnloadingData.G12 = this.UnloadingData.G12;
			cloned.UnloadingData.G13 = this.UnloadingData.G13;
			cloned.UnloadingData.G23 = this.UnloadingData.G23;
			cloned.UnloadingData.E1 = this.UnloadingData.E1;
			cloned.UnloadingData.E2 = this.UnloadingData.E2;
			cloned.UnloadingData.E3 = this.UnloadingData.E3;
			cloned.UnloadingData.E1Direction = this.UnloadingData.E1Direction;
			cloned.UnloadingData.E2Direction = this.UnloadingData.E2Direction;
			cloned.UnloadingData.V12 = this.UnloadingData.V12;
			cloned.UnloadingData.V13 = this.UnloadingData.V13;
			cloned.UnloadingData.V23 = this.UnloadingData.V23;

			return cloned;
		}

		/// <summary>
		/// Sets E1 and G12 from a large or small base value and then copies them into the other
		/// directions, so E1 and G12 must be assigned first. 8333.33 equals 20000/(2·(1+0.2)),
		/// using the 0.2 given to V12 below, and the small pair of 20 and 8.33333 keeps the same
		/// ratio.
		/// </summary>
		public override void restoreDefaults(Units units)
		{
			if (units.UseLargeDefaults)
			{
				LoadingData.E1 = units.convert_pressure(20000, 0);
				UnloadingData.E1 = units.convert_pressure(20000, 0);
				LoadingData.G12 = units.convert_pressure(8333.33, 2);
				UnloadingData.G12 = units.convert_pressure(8333.33, 2);
			}
			else
			{
				LoadingData.E1 = units.convert_pressure(20, 0);
				UnloadingData.E1 = units.convert_pressure(20, 0);
				LoadingData.G12 = units.convert_pressure(8.33333, 2);
				UnloadingData.G12 = units.convert_pressure(8.33333, 2);
			}
			LoadingData.E2 = LoadingData.E1;
			UnloadingData.E2 = UnloadingData.E1;
			LoadingData.E3 = LoadingData.E1;
			UnloadingData.E3 = UnloadingData.E1;
			LoadingData.G13 = LoadingData.G12;
			UnloadingData.G13 = UnloadingData.G12;
			LoadingData.G23 = LoadingData.G12;
			UnloadingData.G23 = UnloadingData.G12;
			// Default axes: direction 1 lies along x and direction 2 along y.
			LoadingData.E1Direction = new Vector3D(1, 0, 0);
			UnloadingData.E1Direction = new Vector3D(1, 0, 0);
			LoadingData.E2Direction = new Vector3D(0, 1, 0);
			UnloadingData.E2Direction = new Vector3D(0, 1, 0);
			LoadingData.V12 = 0.2;
			UnloadingData.V12 = 0.2;
			LoadingData.V13 = LoadingData.V12;
			UnloadingData.V13 = UnloadingData.V12;
			LoadingData.V23 = LoadingData.V12;
			UnloadingData.V23 = UnloadingData.V12;
		}

		/// <summary>
		/// Writes the unloading switches first, then the loading set under plain names and the
		/// unloading set under the same names prefixed with Un, e.g. G12 and UnG12. Direction
		/// vectors go through the XmlPersistenceExtension helper, called in static form.
		/// </summary>
		public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
		{
			base.toXML(xStiffness, xDoc);
			xStiffness.Item("UseUnloading", UseUnloading);
			xStiffness.Item<UnloadingStiffnessType>("UnloadingStiffness", UnloadingStiffness);
			xStiffness.Item("G12", LoadingData.G12);
			xStiffness.Item("G13", LoadingData.G13);
			xStiffness.Item("G23", LoadingData.G23);
			xStiffness.Item("E1", LoadingData.E1);
			xStiffness.Item("E2", LoadingData.E2);
			xStiffness.Item("E3", LoadingData.E3);
			XmlPersistenceExtension.Item(xStiffness, "E1Direction", LoadingData.E1Direction);
			XmlPersistenceExtension.Item(xStiffness, "E2Direction", LoadingData.E2Direction);
			xStiffness.Item("V12", LoadingData.V12);
			xStiffness.Item("V13", LoadingData.V13);
			xStiffness.Item("V23", LoadingData.V23);
			xStiffness.Item("UnG12", UnloadingData.G12);
			xStiffness.Item("UnG13", UnloadingData.G13);
			xStiffness.Item("UnG23", UnloadingData.G23);
			xStiffness.Item("UnE1", UnloadingData.E1);
			xStiffness.Item("UnE2", UnloadingData.E2);
			xStiffness.Item("UnE3", UnloadingData.E3);
			XmlPersistenceExtension.Item(xStiffness, "UnE1Direction", UnloadingData.E1Direction);
			XmlPersistenceExtension.Item(xStiffness, "UnE2Direction", UnloadingData.E2Direction);
			xStiffness.Item("UnV12", UnloadingData.V12);
			xStiffness.Item("UnV13", UnloadingData.V13);
			xStiffness.Item("UnV23", UnloadingData.V23);
			return xStiffness;
		}

		/// <summary>
		/// Reads back what toXML writes. Each read passes the current value as the fallback, so a
		/// missing element keeps the value already present.
		/// </summary>
		public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xStiffness, xDoc);
			UseUnloading = xStiffness.Item("UseUnloading", UseUnloading);
			UnloadingStiffness = xStiffness.Item<UnloadingStiffnessType>("UnloadingStiffness", UnloadingStiffness);
			LoadingData.G12 = xStiffness.Item("G12", LoadingData.G12);
			LoadingData.G13 = xStiffness.Item("G13", LoadingData.G13);
			LoadingData.G23 = xStiffness.Item("G23", LoadingData.G23);
			LoadingData.E1 = xStiffness.Item("E1", LoadingData.E1);
			LoadingData.E2 = xStiffness.Item("E2", LoadingData.E2);
			LoadingData.E3 = xStiffness.Item("E3", LoadingData.E3);
			LoadingData.E1Direction = XmlPersistenceExtension.Item(xStiffness, "E1Direction", LoadingData.E1Direction);
			LoadingData.E2Direction = XmlPersistenceExtension.Item(xStiffness, "E2Direction", LoadingData.E2Direction);
			LoadingData.V12 = xStiffness.Item("V12", LoadingData.V12);
			LoadingData.V13 = xStiffness.Item("V13", LoadingData.V13);
			LoadingData.V23 = xStiffness.Item("V23", LoadingData.V23);
			// Unloading values are read only from files whose RS3_FILE_VERSION metadata is 3 or
			// more. For older files the unloading set keeps whatever it held before this call.
			if (xDoc.getVersionMetadata("RS3_FILE_VERSION") >= 3)
			{
				UnloadingData.G12 = xStiffness.Item("UnG12", UnloadingData.G12);
				UnloadingData.G13 = xStiffness.Item("UnG13", UnloadingData.G13);
				UnloadingData.G23 = xStiffness.Item("UnG23", UnloadingData.G23);
				UnloadingData.E1 = xStiffness.Item("UnE1", UnloadingData.E1);
				UnloadingData.E2 = xStiffness.Item("UnE2", UnloadingData.E2);
				UnloadingData.E3 = xStiffness.Item("UnE3", UnloadingData.E3);
				UnloadingData.E1Direction = XmlPersistenceExtension.Item(xStiffness, "UnE1Direction", UnloadingData.E1Direction);
				UnloadingData.E2Direction = XmlPersistenceExtension.Item(xStiffness, "UnE2Direction", UnloadingData.E2Direction);
				UnloadingData.V12 = xStiffness.Item("UnV12", UnloadingData.V12);
				UnloadingData.V13 = xStiffness.Item("UnV13", UnloadingData.V13);
				UnloadingData.V23 = xStiffness.Item("UnV23", UnloadingData.V23);
			}
		}

		/// <summary>
		/// Converts only the E and G values as pressures; the V ratios and the direction vectors
		/// stay as they are.
		/// </summary>
		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			LoadingData.E1 = Units.SpecialConversions(LoadingData.E1, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			LoadingData.E2 = Units.SpecialConversions(LoadingData.E2, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			LoadingData.E3 = Units.SpecialConversions(LoadingData.E3, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			UnloadingData.E1 = Units.SpecialConversions(UnloadingData.E1, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			UnloadingData.E2 = Units.SpecialConversions(UnloadingData.E2, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			UnloadingData.E3 = Units.SpecialConversions(UnloadingData.E3, oldUnit, newUnit, Unit.UnitType.PRESSURE);

			LoadingData.G12 = Units.SpecialConversions(LoadingData.G12, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			LoadingData.G13 = Units.SpecialConversions(LoadingData.G13, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			LoadingData.G23 = Units.SpecialConversions(LoadingData.G23, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			UnloadingData.G12 = Units.SpecialConversions(UnloadingData.G12, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			UnloadingData.G13 = Units.SpecialConversions(UnloadingData.G13, oldUnit, newUnit, Unit.UnitType.PRESSURE);
			UnloadingData.G23 = Units.SpecialConversions(UnloadingData.G23, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		}

		/// <summary>
		/// Copies the loading set of fileStiff into this object's unloading set. If fileStiff is
		/// another stiffness type, nothing changes.
		/// </summary>
		public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
		{
			if (fileStiff is OrthotropicStiffness os)
			{
				UnloadingData.G12 = os.LoadingData.G12;
				UnloadingData.G13 = os.LoadingData.G13;
				UnloadingData.G23 = os.LoadingData.G23;
				UnloadingData.E1 = os.LoadingData.E1;
				UnloadingData.E2 = os.LoadingData.E2;
				UnloadingData.E3 = os.LoadingData.E3;
				UnloadingData.E1Direction = os.LoadingData.E1Direction;
				UnloadingData.E2Direction = os.LoadingData.E2Direction;
				UnloadingData.V12 = os.LoadingData.V12;
				UnloadingData.V13 = os.LoadingData.V13;
				UnloadingData.V23 = os.LoadingData.V23;
			}
		}

		/// <summary>
		/// UseUnloading is always listed. The unloading type node and the unloading subtree appear
		/// only when it is set.
		/// </summary>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			var tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("UseUnloading");
			if (UseUnloading)
				tree.AddNodeToRoot("UnloadingStiffness");
			tree.AddSubTreeToRoot(LoadingData.buildTree(proj));
			if (UseUnloading)
				tree.AddSubTreeToRoot(UnloadingData.buildTree(proj));

			// For Generalized Hoek-Brown strength, nests the estimation options under one root
			// node i. UseRockElasticMethod comes first, then GHBMethod if that is on. For the
			// generalized Hoek-Diederichs method, either EI or MR follows, depending on UsingEI.
			if (StrengthIsGHB)
			{
				int i = tree.AddNodeToRoot("Generalized Hoek-Brown Estimation");
				tree.AddNodeAsChild(i, "UseRockElasticMethod");
				if (UseRockElasticMethod)
				{
					tree.AddNodeAsChild(i, "GHBMethod");
					if (GHBMethod == GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS)
					{
						tree.AddNodeAsChild(i, "UsingEI");
						if (UsingEI)
							tree.AddNodeAsChild(i, "EI");
						else
							tree.AddNodeAsChild(i, "MR");
					}
				}
			}
			return tree;
		}
	}
}
