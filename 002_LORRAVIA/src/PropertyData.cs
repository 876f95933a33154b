using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;

namespace LORRAVIA {
	public class SingleItemBuffer<T> {
		public T Value { get; set; }

	}

	/// <summary>
	/// Stage is AFTER_LAST, and the class always stands for the empty "No Material" fill.
	/// </summary>
	public class ExcavationMaterial : MaterialProperty {


		public ExcavationMaterial(IStagedProject project = null) :
			base("No Material", Color.FromArgb(255, 255, 255, 255), "ExcavationMaterial", project) {
			Stage = LORRAVIA.Stage.AFTER_LAST;
		}


		/// <summary>
		/// All instances of this exact type count as equal, whatever their ID or fields. Subclasses
		/// never match the base type.
		/// </summary>
		public bool Equals(MaterialProperty other) {
			//special material properties are equal by type
			if (ReferenceEquals(other, null) || GetType() != other.GetType())
				return false;
			return true;
		}

		public override void copyProperties(PropertyData other) {
		}
		/// <summary>
		/// The clone is a fresh instance with a new ID, tied to the same project.
		/// </summary>
		public override object Clone() {
			return new ExcavationMaterial(StagedProject);
		}
	}

	public class DummyProperty : PropertyData {
		/// <summary>
		/// Throwaway property for GUI searching
		/// </summary>


		public DummyProperty() : base("DummyProperty", null) {
			// A fixed ID means every DummyProperty is IsPropertyEqual to every other one, and
			// several can't be held in one PropertyList.
			ID = "no_id";
		}
		public DummyProperty(Color colour) : this() {
			Colour = colour;
		}

		public override object Clone() {
			return new DummyProperty();
		}

		public override void copyProperties(PropertyData other) {
		}
	}

	public class ColourPropertyData : PropertyData {

		public ColourPropertyData(string colorName, Color colour) : base(colorName, colour, "Colour Property", null) {

		}

		public override object Clone() {
			return new ColourPropertyData(Name, Colour);
		}

		public override void copyProperties(PropertyData other) {
			Colour = other.Colour;
			Name = other.Name;
		}
	}

	public abstract class PropertyData : PropertyChangedRaiser, IXMLConvertible, IStageableValues, ICloneable, ICopyableSettings {
		public abstract void copyProperties(PropertyData other);
		public Stage Stage { get; set; }
		public IStagedProject StagedProject { get; private set; }




		public virtual object Clone() { throw new NotSupportedException(); }

		public bool IsNull { get; }

		/// <summary>
		/// Every new instance gets a fresh GUID ID. ViewOrder starts at int.MaxValue, so new items
		/// sort last.
		/// </summary>
		public PropertyData(string name, Color colour, string propertyType, IStagedProject project = null) {
			PropertyType = propertyType;
			this.ID = Guid.NewGuid().ToString();
			Name = name;
			Colour = colour;
			this.ViewOrder = int.MaxValue;
			StagedProject = project;
		}

		public PropertyData(string propertyType, IStagedProject project) {
			PropertyType = propertyType;
			this.ID = Guid.NewGuid().ToString();
			Colour = Color.FromArgb(255, 0, 0, 0);
			this.ViewOrder = int.MaxValue;
			StagedProject = project;
		}

		/// <summary>
		/// With cloneID the copy shares the source ID and is treated as the same property by
		/// IsPropertyEqual and by keyed lists. Without it, the copy gets a new GUID.
		/// </summary>
		public PropertyData(PropertyData p, IStagedProject project, bool cloneID = false) {
			PropertyType = p.PropertyType;

			this.ID = (cloneID) ? new string(p.ID.ToCharArray()) : Guid.NewGuid().ToString();
			Colour = Color.FromArgb(255, 0, 0, 0);
			Name = p.Name;
			Colour = p.Colour;

			FileLabel = p.FileLabel;
			this.ViewOrder = int.MaxValue;
			StagedProject = project;
		}

		/// <summary>
		/// Reads the PropertyData from XML.
		/// </summary>
		/// <param name="xPropertyData">X property data.</param>
		public virtual void fromXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc) {
			// A missing ID keeps the GUID made at construction. A missing Name becomes "noName".
			this.ID = xPropertyData.Item("ID", this.ID);
			this.Name = xPropertyData.Item("Name", "noName");
			Colour = xPropertyData.Item("Colour", Colour);
			ViewOrder = xPropertyData.Item("ViewOrder", ViewOrder);
			object exists;
			// ArbitraryData maps an ID to the object loaded under it. This stops two different
			// objects in one document from sharing an ID.
			var setDataObject = xDoc.ArbitraryData.TryGetValue(ID, out exists);

			//An ID already registered for a different object is an error; otherwise this object is registered under its ID
			if (setDataObject && !exists.Equals(this)) throw new NotImplementedException("Same ID but different object?");
			if (!setDataObject) xDoc.ArbitraryData.Add(ID, this);
		}


		public virtual string GetContextIndependentIconPath() {
			return "/ScientificComputing;component/Icons/null.ico";
		}

		/// <summary>
		/// Converts the PropertyData to an XML structure
		/// </summary>
		/// <returns>The xml.</returns>
		public virtual XObjectElement toXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc) {
			xPropertyData.Item("ID", ID);
			xPropertyData.Item("Name", Name);
			xPropertyData.Item("Colour", Colour);
			xPropertyData.Item("ViewOrder", ViewOrder);

			return xPropertyData;
		}

		public virtual void ConvertToUnit(Units oldUnit, Units newUnit) {
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string ID { get; protected set; }
		/// <summary>
		/// Generates a new uniqueID for this PropertyData
		/// </summary>
		public void GenerateNewID() { ID = Guid.NewGuid().ToString(); }
		/// <summary>
		/// Determines whether this instance is property equal the specified other.
		/// This does NOT compare elements within this property. It simply checks the ID's for the property.
		/// To check to see if things are actually equal, please do not use this. 
		/// For complete equality tester, look into the PropertyDataComparer
		/// </summary>
		/// <returns><c>true</c> if this instance is property equal the specified other; otherwise, <c>false</c>.</returns>
		/// <param name="other">PropertyData</param>
		public bool IsPropertyEqual(PropertyData other) {
			// Equality is by ID only, and an empty or null ID never matches. A null other throws.
			if (!string.IsNullOrEmpty(this.ID) && this.ID == other.ID) {
				return true;
			}
			return false;
		}

		[SearchableProperty(true, isSearchableAsFinalProperty: true)]
		[DisplayProperty("Name", "Name")]
		public string Name {
			get { return this._name; }
			set {
				if (this._name != value) {
					string oldV = this._name;
					this._name = value;
					RaisePropertyChanged("Name", oldV, value);
				}
			}
		}
		string _name;
		public const int Sig_Digits = 4;
		Color _colour;
		int _viewOrder;
		[SearchableProperty(true, isSearchableAsFinalProperty: true)]
		[DisplayProperty("Colour", "Colour")]
		public virtual Color Colour {
			get { return _colour; }
			set {
				if (_colour != value) {
					Color oldV = this._colour;
					_colour = value;
					RaisePropertyChanged("Colour", oldV, value);
				}
			}
		}
		/// <summary>
		/// Indicates relative view order to the drawing code. -1 indicates don't view.
		/// </summary>
		public int ViewOrder {
			get { return this._viewOrder; }
			set {
				// There is no change notification here, so bound views don't update when ViewOrder
				// changes.
				this._viewOrder = value;
			}
		}

		public virtual string getPackURIForTextureImage() {
			return null;
		}

		/// <summary>
		/// Colour to pick when new colour is added to the list
		/// </summary>
		public virtual Color DefaultColour(int a) { return Color.FromArgb(255, 0, 0, 0); }

		/// <summary>
		/// The type of property as a user readable string.
		/// </summary>
		/// <value>The type of the property.</value>
		public string PropertyType { get; protected set; }



		public string FileLabel { get; protected set; }


		/// <summary>
		/// Copies the ID from the other 
		/// </summary>
		/// <param name="other">Other.</param>
		public virtual void copyIDFrom(PropertyData other) {
			this.ID = other.ID;
		}

		/// <summary>
		/// Copies from.
		/// </summary>
		/// <param name="other">Other.</param>
		public virtual void copyFrom(PropertyData other) {
			// The shared fields are copied before the subclass-specific ones, and the ID is copied
			// too, so the target takes on the source's identity.
			copyPropertyDataFrom(other);
			copyProperties(other);
		}
		public virtual void copyPropertyDataFrom(PropertyData other) {
			ID = other.ID;
			this.Name = other.Name;
			Colour = other.Colour;
			PropertyType = other.PropertyType;
			FileLabel = other.FileLabel;
			ViewOrder = other.ViewOrder;
		}


		public void copy_settings(object otherObj) {
			// A non-PropertyData argument becomes null, and copyFrom then fails when it reads
			// other.ID.
			PropertyData other = otherObj as PropertyData;
			copyFrom(other);
		}

		public static string NOTAPPLICABLE { get; } = "N/A";

		/// <summary>
		/// The format is "prefix:body:%unittag". For example, "x:Cohesion:%pressure" gives body
		/// "Cohesion" formatted with the pressure unit. Two parts give the trimmed second part, and
		/// one part gives the whole trimmed text. An unknown tag gives an empty string.
		/// </summary>
		public static string getActualDisplayName(string original, Units unit) {
			string name = "";
			string[] components = original.Trim().Split(':');
			if (components.Length == 3) {
				string body = components[1].Trim();
				string units = components[2].Trim();
				switch (units) {
					case ("%pressure"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.PRESSURE, unit);
						break;
					// Unit weight is formatted with the UNIT_WEIGHT unit type.
					case ("%unitweight"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.UNIT_WEIGHT, unit);
						break;
					case ("%length"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.LENGTH, unit);
						break;
					case ("%force"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.FORCE, unit);
						break;
					case ("%bondstrength"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, unit);
						break;
					case ("%jointstiffness"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, unit);
						break;
					case ("%inertia"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.MOMENT_OF_INERTIA, unit);
						break;
					case ("%permeability"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.PERMEABILITY, unit);
						break;
					case ("%stiffness"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.STIFFNESS, unit);
						break;
					case ("%angle"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.ANGLE, unit);
						break;
					case ("%geosynthetictensilemodulus"):
						// This tag has no unit type of its own, so it is built as force/length,
						// for example "J (kN/m)".
						name = body + " (" + unit.force() + "/" + unit.length() + ")";
						break;
					case ("%weight"):
						name = Units.GetStringWithUnit(body, LORRAVIA.Unit.UnitType.WEIGHT, unit);
						break;
					default:
						break;

				}


			} else if (components.Length == 2) {
				name = components[1].Trim();
			} else if (components.Length == 1) {
				name = original.Trim();
			} else {
				name = "ERROR WITH NAME --- " + original + " ---";
			}
			return name;
		}

		public virtual void ClearStagedProject() {
			this.StagedProject = null;
		}
	}


}
