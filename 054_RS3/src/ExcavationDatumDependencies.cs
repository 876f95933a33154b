/*
 * Holds the settings by which a material property changes with position: a datum type that picks
 * depth or radial, a datum value or a center point, a percent change, and, per subclass, peak and
 * residual cutoffs. The abstract DatumDependency base owns the shared fields and the owning
 * MaterialData, and writes and reads the common XML items; every subclass toXML and fromXML calls
 * the base first and then handles its own items under fixed names. Each buildTree starts from
 * AddCommonPropertiesToTree and then adds nodes chosen by the current flag values, so the tree
 * reflects state at call time. Most setters raise a change event carrying the old and new values,
 * and only when the value differs. DatumDependencyItem is a separate name/value pair whose XML
 * form also records the value's type.
 */
using LORRAVIA;
using System;
using System.Collections.ObjectModel;

namespace RS3
{
    /// <summary>
    /// Pairs a name with a value of any type. toXML writes the value's type name next to its text
    /// so that fromXML can rebuild it with Convert.ChangeType. A DepthRadial value is stored as an
    /// Int32 and is cast back to the enum only for the item named "Datum Type".
    /// </summary>
    public class DatumDependencyItem
        : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// Name of datum dependency item
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Specific datum dependency item
        /// </summary>
        object _data;
        /// <summary>
        /// Unlike the value properties of DatumDependency, setting Data raises no change event.
        /// </summary>
        public object Data { get => _data; set => _data = value; }

        /// <summary>
        /// Leaves Name and Data null for fromXML to fill. toXML must not run before Data is set,
        /// because it reads Data's runtime type and text.
        /// </summary>
        public DatumDependencyItem() { }
        public DatumDependencyItem(String temp, object o)
        {
            this.Name = temp;
            this.Data = o;
        }

        /// <summary>
        /// Appends two children to xData and returns that same element: DataName, holding Name, and
        /// Data, whose ValueType is the runtime type name of Data and whose Value is its ToString
        /// text. For example, a double 2.5 is written with ValueType System.Double.
        /// </summary>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Name
            xData.Add(new XObjectElement("DataName", typeof(String), Name));
            // Value
            XObjectElement xValue = new XObjectElement("Data", typeof(String));
            // This string is what fromXML later passes to Type.GetType, so it has to name a type
            // that can be resolved from the string alone.
            xValue.ValueType = Data.GetType().ToString();
            String valueString = Data.ToString();
            // The enum is written in its integer form, so reading it back only needs System.Int32
            // to resolve and the text to parse as a number.
            if (Data is DepthRadial)
            {
                xValue.ValueType = typeof(Int32).ToString();
                valueString = ((Int32)Data).ToString();
            }
            xValue.Value = valueString;
            xData.Add(xValue);

            return xData;
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Passing the current Name as the default means a missing DataName leaves Name
            // unchanged.
            this.Name = xData.Item("DataName", this.Name);

            // When there is no Data child, Data keeps whatever it held before the call.
            XObjectElement xDataValue = xData.ObjectElement("Data");
            if (xDataValue != null)
            {
                // Converts the stored text into the recorded type. A DepthRadial written by toXML
                // comes back here as an Int32 and is fixed up below.
                this.Data = Convert.ChangeType(xDataValue.Value, Type.GetType(xDataValue.ValueType));
            }
            // If this is the Datum Type change, make sure to do a cast to 
            // (DepthRadial)Data since Data will initially be just an Int32.
            if (Name == "Datum Type")
            {
                // The check is by name only, so an item must be named exactly "Datum Type" for its
                // integer to be turned back into the enum.
                Data = (DepthRadial)Data;
            }
        }
    }

    /// <summary>
    /// Shared state for every dependency kind: name, in-use flag, datum type, datum, center point,
    /// peak change and the owning material. Subclasses must supply clone and buildTree. toXML,
    /// fromXML, restoreDefault, copyFrom and ConvertToUnit are virtual, and the three subclasses
    /// here override all of them except copyFrom.
    /// </summary>
    public abstract class DatumDependency
        : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        /// <summary>
        /// The material this dependency belongs to, assigned in the constructor. Subclasses read
        /// its Stiffness to decide which tree nodes and which legacy values apply.
        /// </summary>
        protected MaterialData _parent;

        private double _peak_change;
        private DepthRadial _datum_type;
        private double _datum;

        private devDept.Geometry.Point3D _center;


        private bool _inuse;
        private string Name_;
        /// <summary>
        /// Created empty by the constructor. Each subclass constructor then replaces it with
        /// another new empty collection.
        /// </summary>
        private ObservableCollection<DatumDependencyItem> _itemList;

        /// <summary>
        /// Builds a new instance of the same kind, attached to newSource, and copies the settable
        /// values onto it.
        /// </summary>
        public abstract DatumDependency clone(MaterialData newSource);

        #region Fields and Properties
        /// <summary>
        /// The percent change. It is declared and added to the tree here, but writing it to XML and
        /// converting its units are left to each subclass.
        /// </summary>
        [System.ComponentModel.DisplayName("Change"),
            DisplayProperty("Change", "(-inf,inf)", Unit.UnitType.PERCENT, "peak_change") ]
        public double peak_change
        {
            get
            {
                return _peak_change;
            }
            set
            {

                // Every value setter follows this pattern: assign only when the value differs,
                // then raise PropertyChanged with the old and new values. Setting the same value
                // again raises nothing.
                if (_peak_change != value)
                {
                    double temp = _peak_change;
                    _peak_change = value;
                    RaisePropertyChanged("peak_change", temp, value);
                }
            }
        }

        /// <summary>
        /// The properties whose values change the node set built by buildTree (datum_type,
        /// peak_cutoff, residual_cutoff) are the ones marked ResettingProperty.
        /// </summary>
        [System.ComponentModel.DisplayName("Datum Type"), DisplayProperty("Datum Type", "datum_type"),
            ComboPropertyAttribute(typeof(DepthRadial)), ResettingProperty]
        public DepthRadial datum_type
        {
            get
            {
                return _datum_type;
            }
            set
            {

                if (_datum_type != value)
                {
                    DepthRadial temp = _datum_type;
                    _datum_type = value;
                    RaisePropertyChanged("datum_type", temp, value);
                }
            }
        }

        [System.ComponentModel.DisplayName("Datum"),
            DisplayProperty("Datum", "(-inf,inf)", Unit.UnitType.LENGTH, "datum")]
        public double datum
        {
            get
            {
                return _datum;
            }
            set
            {

                if (_datum != value)
                {
                    double temp = _datum;
                    _datum = value;
                    RaisePropertyChanged("datum", temp, value);
                }
            }
        }

        /// <summary>
        /// The constructor sets this to the origin, so toXML finds a point to read coordinates from
        /// unless a caller later assigns null.
        /// </summary>
        [DisplayProperty("Center", "Center")]
        public devDept.Geometry.Point3D Center
        {
            get => _center;
            set
            {

                if (_center != value)
                {
                    devDept.Geometry.Point3D temp = _center;
                    _center = value;
                    RaisePropertyChanged("Center", temp, value);
                }
            }
        }

        /// <summary>
        /// Builds a new point from the three coordinates and passes it through the Center setter,
        /// so the change is raised like any other edit.
        /// </summary>
        public void SetCenterFromDoubles(double x, double y, double z)
        {
            this.Center = new devDept.Geometry.Point3D(x, y, z);
        }

        public bool inuse
        {
            get => _inuse;
            set
            {
                //Name_ field is not changed
                if (_inuse != value)
                {
                    _inuse = value;
                    // After the flip, !_inuse equals the old value. For example, switching from
                    // false to true raises (false, true).
                    RaisePropertyChanged("inuse", !_inuse, _inuse);
                }
            }
        }
        public string Name
        {
            get { return Name_; }
            set
            {

                if (Name_ != value)
                {
                    string temp = Name_;
                    Name_ = value;
                    RaisePropertyChanged("Name", temp, value);
                }
            }
        }
        /// <summary>
        /// A plain get/set: replacing the collection raises no change event.
        /// </summary>
        public ObservableCollection<DatumDependencyItem> ItemList { get => _itemList; set => _itemList = value; }
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Sets the origin center and an empty item list before any subclass constructor body runs.
        /// Those bodies then set Name, which is null until then, and a fresh ItemList.
        /// </summary>
        public DatumDependency(MaterialData materialParent)
        {
            _parent = materialParent;
            this.Center = new devDept.Geometry.Point3D(0.0d, 0.0d, 0.0d);
            this.initializeLists();
        }

        /// <summary>
        /// This method is private, so a subclass method with the same name does not override it;
        /// each class calls its own version.
        /// </summary>
        private void initializeLists()
        {
            _itemList = new ObservableCollection<DatumDependencyItem>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Override to set all the datum dependency properties to the default, except for
        /// Name and InUse properties which should be set to reasonable values
        /// </summary>
        /// <param name="units">Current model units</param>
        public virtual void restoreDefault(Units units)
        {
            // The base clears Name and inuse. The subclass overrides do not call the base, so in
            // those classes Name and inuse survive a reset.
            this.Name = "";
            this.inuse = false;
        }
        /// <summary>
        /// Override this to copy properties from another datum dependency.
        /// </summary>
        /// <param name="d">Source datum dependency</param>
        public virtual void copyFrom(DatumDependency d)
        {
            // Copies only Name and inuse. In the subclasses, datum and cutoff values are copied by
            // clone, not by this method.
            this.Name = d.Name;
            this.inuse = d.inuse;
        }

        #region IXMLConvertible

        /// <summary>
        /// Serializes into supplied XML element
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        /// <returns>The supplied XML element</returns>
        public virtual XObjectElement toXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Name
            xDatumDependency.Item("Name", this.Name);
            // In use
            xDatumDependency.Item("InUse", this.inuse);
            // Datum Type
            xDatumDependency.Item("datum_type", (int)this.datum_type);
            // Datum
            xDatumDependency.Item("datum", this.datum);
            // Center
            xDatumDependency.Item("center_x", this.Center.X);
            // Each coordinate is written as a separate item, and fromXML reads them back into a
            // new point. The datum type above is written as its integer value, and peak_change is
            // written by the subclasses rather than here.
            xDatumDependency.Item("center_y", this.Center.Y);
            xDatumDependency.Item("center_z",   Center.Z);

            // Return the supplied XML element
            return xDatumDependency;
        }

        /// <summary>
        /// Loads values from an XML that has been serialized
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        public virtual void fromXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Name
            this.Name = xDatumDependency.Item("Name", " ");
            // In use
            this.inuse = xDatumDependency.Item("InUse", this.inuse);
            //Datum Type
            this.datum_type = (DepthRadial)xDatumDependency.Item("datum_type", (int)this.datum_type);
            //Datum
            this.datum = xDatumDependency.Item("datum", this.datum);

            // A missing coordinate reads as 0, so an element with no center items loads with the
            // center at the origin. A missing Name falls back to a one-space string, and the other
            // missing items fall back to their current values.
            double c_x = xDatumDependency.Item("center_x", 0.0d);
            double c_y = xDatumDependency.Item("center_y", 0.0d);
            double c_z = xDatumDependency.Item("center_z", 0.0d);
            
            // Assigns a new point through the Center setter, so loading raises the change event
            // when the point differs.
            this.Center = new devDept.Geometry.Point3D(c_x, c_y, c_z);
        }
        #endregion IXMLConvertible

        /// <summary>
        /// Does nothing in the base. Each subclass override calls this first and then converts its
        /// own change and cutoff values.
        /// </summary>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {

        }
        #endregion

        #region IRFCProperty
        /// <summary>
        /// Each override creates a fresh RFCPropertyTree rooted at this object and picks its nodes
        /// from the values at call time.
        /// </summary>
        public abstract RFCPropertyTree buildTree(IStagedProject proj);
        /// <summary>
        /// Adds all node present on all DatumDependency types
        /// </summary>
        /// <param name="propertyTree"></param>
        protected void AddCommonPropertiesToTree(RFCPropertyTree propertyTree)
        {
            // Nodes are added in this order: datum_type, then datum or Center, then peak_change. A
            // datum type that is neither Depth nor Radial adds neither position node.
            propertyTree.AddNodeToRoot("datum_type");

            if (this.datum_type == DepthRadial.Depth)
            {
                propertyTree.AddNodeToRoot("datum");

            }
            else if (this.datum_type == DepthRadial.Radial)
            {
                propertyTree.AddNodeToRoot("Center");
            }

            propertyTree.AddNodeToRoot("peak_change");

        }
        #endregion
    }

    /// <summary>
    /// Young's modulus dependency tied to either the loading or the unloading data of an isotropic
    /// stiffness; a constructor flag picks which. It shows that modulus read-only from the parent,
    /// and when reading files older than version 3 it can copy legacy modulus values into the
    /// stiffness.
    /// </summary>
    public class YoungsModulusDatumDependency
        : DatumDependency
    {
        private bool _unloading; //if true, represents unloading, else represents loading
        /// <summary>
        /// Set from the constructor's isConvertedFromOld argument. fromXML moves legacy modulus
        /// items only when this is true, and clone passes it on to the copy.
        /// </summary>
        private bool _convertedDatum;

        private bool _peak_cutoff;
        private double _peak_cutoff_value;
        private double _residual_change;
        private bool _residual_cutoff;
        private double _residual_cutoff_value;
        /// <summary>
        /// Refers to the same object as the base _parent. ReadOnlyYoungsModulus reads Stiffness
        /// through this field, while buildTree and fromXML use _parent.
        /// </summary>
        private readonly MaterialData _materialData;

        [System.ComponentModel.DisplayName("Peak Cutoff?"), DisplayProperty("Peak Cutoff?", "peak_cutoff"), ResettingProperty]
        public bool peak_cutoff
        {
            get
            {
                return _peak_cutoff;
            }
            set
            {

                if (_peak_cutoff != value)
                {
                    _peak_cutoff = value;
                    // The property is read after the assignment, so !peak_cutoff is the old value.
                    // A change to true raises (false, true).
                    RaisePropertyChanged("peak_cutoff", !peak_cutoff, peak_cutoff);
                }
            }
        }
        /// <summary>
        /// A pressure value, converted by ConvertToUnit. buildTree shows it only while peak_cutoff
        /// is true.
        /// </summary>
        [System.ComponentModel.DisplayName("Peak Cutoff Value"),
            DisplayProperty("Peak Cutoff Value", "[0,inf)", Unit.UnitType.PRESSURE, "peak_cutoff_value")]
        public double peak_cutoff_value
        {
            get
            {
                return _peak_cutoff_value;
            }
            set
            {

                if (_peak_cutoff_value != value)
                {
                    double temp = _peak_cutoff_value;
                    _peak_cutoff_value = value;
                    RaisePropertyChanged("peak_cutoff_value", temp, value);
                }
            }
        }

        /// <summary>
        /// Stored, cloned, serialized and unit-converted. This class's buildTree adds no node for
        /// it or for the residual cutoff pair.
        /// </summary>
        [System.ComponentModel.DisplayName("Residual Change"), DisplayProperty("Residual Change", "residual_change")]
        public double residual_change
        {
            get
            {
                return _residual_change;
            }
            set
            {

                if (_residual_change != value)
                {
                    double temp = _residual_change;
                    _residual_change = value;
                    RaisePropertyChanged("residual_change", temp, value);
                }
            }
        }

        [System.ComponentModel.DisplayName("Residual Cutoff?"),
            DisplayProperty("Residual Cutoff?", "residual_cutoff"), ResettingProperty]
        public bool residual_cutoff
        {
            get
            {
                return _residual_cutoff;
            }
            set
            {

                if (_residual_cutoff != value)
                {
                    _residual_cutoff = value;
                    RaisePropertyChanged("residual_cutoff", !_residual_cutoff, residual_cutoff);
                }
            }
        }
        [System.ComponentModel.DisplayName("Residual Cutoff Value"),
            DisplayProperty("Residual Cutoff Value", "[0,inf)", Unit.UnitType.PRESSURE, "residual_cutoff_value")]
        public double residual_cutoff_value
        {
            get
            {
                return _residual_cutoff_value;
            }
            set
            {

                if (_residual_cutoff_value != value)
                {
                    double temp = _residual_cutoff_value;
                    _residual_cutoff_value = value;
                    RaisePropertyChanged("residual_cutoff_value", temp, value);
                }
            }
        }

        /// <summary>
        /// Passes the unloading and converted flags on, so the copy reads the same stiffness
        /// branch. The copy's ItemList is emptied, and the source's items are not carried over.
        /// </summary>
        public override DatumDependency clone(MaterialData newSource)
        {
            var result = new YoungsModulusDatumDependency(newSource, _unloading, _convertedDatum);
            result.ItemList.Clear();
            result.Name = this.Name;
            result.inuse = this.inuse;
            result.datum_type = this.datum_type;
            result.datum = this.datum;
            result.Center = this.Center;

            result.peak_change = this.peak_change;
            result.peak_cutoff = this.peak_cutoff;
            result.peak_cutoff_value = this.peak_cutoff_value;
            result.residual_change = this.residual_change;
            result.residual_cutoff = this.residual_cutoff;
            result.residual_cutoff_value = this.residual_cutoff_value;

            return result;
        }

        #region Methods

        #region IXMLConvertible


        /// <summary>
        /// Serializes into supplied XML element
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        /// <returns>The supplied XML element</returns>
        public override XObjectElement toXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Writes the base items first into the same element, then this class's six items.
            // fromXML reads them back under the same names.
            base.toXML(xDatumDependency, xDoc);

            // Change
            xDatumDependency.Item("peak_change", this.peak_change);
            // Peak_Cutoff?
            xDatumDependency.Item("peak_cutoff", this.peak_cutoff);
            // Peak Cutoff
            xDatumDependency.Item("peak_cutoff_value", this.peak_cutoff_value);
            // Residual Change
            xDatumDependency.Item("residual_change", this.residual_change);
            // Residual Cutoff?
            xDatumDependency.Item("residual_cutoff", this.residual_cutoff);
            // Residual Cutoff
            xDatumDependency.Item("residual_cutoff_value", this.residual_cutoff_value);                                      
            return xDatumDependency;
        }

        /// <summary>
        /// Loads values from an XML that has been serialized
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Loads the base items first, then this class's values. The legacy step below depends
            // on document metadata rather than on the element.
            base.fromXML(xDatumDependency, xDoc);

            // Change
            this.peak_change = xDatumDependency.Item("peak_change", this.peak_change);
            // Peak_Cutoff?
            this.peak_cutoff = xDatumDependency.Item("peak_cutoff", this.peak_cutoff);
            // Peak Cutoff
            this.peak_cutoff_value = xDatumDependency.Item("peak_cutoff_value", this.peak_cutoff_value);
            //Residual Change
            this.residual_change = xDatumDependency.Item("residual_change", this.residual_change);
            // Residual Cutoff?
            this.residual_cutoff = xDatumDependency.Item("residual_cutoff", this.residual_cutoff);
            // Residual Cutoff
            this.residual_cutoff_value = xDatumDependency.Item("residual_cutoff_value", this.residual_cutoff_value);

            // The version comes from the document's RS3_FILE_VERSION metadata and is compared as a
            // number below.
            var version = xDoc.getVersionMetadata("RS3_FILE_VERSION");

            // Example: loading a version 2.0 file into an unloading dependency built with
            // isConvertedFromOld true and an isotropic parent writes peak_youngs_modulus into
            // UnloadingData.YoungsModulus. At version 3.0 or above, this whole block is skipped.
            if (version < 3.0d)
            {
                var isotropic = _parent.Stiffness as IsotropicStiffness;
                // The as-cast yields null for any other stiffness kind, so non-isotropic parents
                // are left untouched.
                if (isotropic != null && _convertedDatum)
                {
                    // Legacy items that are missing read as 0, and that 0 is then written into the
                    // stiffness.
                    double youngsModulusVal = xDatumDependency.Item("peak_youngs_modulus", 0.0d);
                    double youngsModulusResidual = xDatumDependency.Item("residual_youngs_modulus", 0.0d);
                    double poissonsRatioVal = xDatumDependency.Item("poissons_ratio", 0.0d);
                    if (_unloading)
                    {
                        isotropic.UnloadingData.YoungsModulus = youngsModulusVal;
                        // The residual is copied only when this data uses it; otherwise the
                        // stiffness keeps its existing residual.
                        if (isotropic.UnloadingData.UsesYoungsModulusResidual)
                            isotropic.UnloadingData.YoungsModulusResidual = youngsModulusResidual;
                        isotropic.UnloadingData.PoissonsRatio = poissonsRatioVal;
                    }
                    else
                    {
                        // The loading data is written through YoungsModulusValue and
                        // PoissonsRatioValue, while the unloading branch above uses YoungsModulus
                        // and PoissonsRatio.
                        isotropic.LoadingData.YoungsModulusValue = youngsModulusVal;
                        if (isotropic.LoadingData.UsesYoungsModulusResidual)
                            isotropic.LoadingData.YoungsModulusResidual = youngsModulusResidual;
                        isotropic.LoadingData.PoissonsRatioValue = poissonsRatioVal;
                    }
                }
            }
        }
        #endregion IXMLConvertible
        #endregion
        #region Constructors/Destructors
        public YoungsModulusDatumDependency(MaterialData materialParent, bool isUnloading, bool isConvertedFromOld)
            : base (materialParent)
        {
            // These flags are set after the base constructor has run, and initializeLists below
            // reads _unloading, so these assignments must come first.
            this._unloading = isUnloading;
            this._convertedDatum = isConvertedFromOld;
            this._materialData = materialParent;
            this.initializeLists();
        }

        /// <summary>
        /// Uses a direct cast to IsotropicStiffness, which throws for any other stiffness kind.
        /// buildTree adds this node only when the parent stiffness is isotropic.
        /// </summary>
        [DisplayProperty("Young's Modulus", "[0,inf)", Unit.UnitType.PRESSURE, "ReadOnlyYoungsModulus"),System.ComponentModel.ReadOnly(true)]
        public double ReadOnlyYoungsModulus
        {
            get
            {
                if (!_unloading)
                {
                    return ((IsotropicStiffness)this._materialData.Stiffness).LoadingData.ReadOnlyYoungsModulus;
                }
                else
                {
                    return ((IsotropicStiffness)this._materialData.Stiffness).UnloadingData.ReadOnlyYoungsModulus;
                }
            }
        }

        private void initializeLists()
        {
            // The name follows the flag: with _unloading true, Name becomes "Unloading Young's
            // Modulus".
            Name = _unloading ? "Unloading Young's Modulus" : "Young's Modulus";
            ItemList = new ObservableCollection<DatumDependencyItem>();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Rests all properties to default except Name and InUse.
        /// </summary>
        /// <param name="units">Current model units</param>
        public override void restoreDefault(Units units)
        {
            // datum_type, datum and Center keep their values; only the change and cutoff values go
            // back to zero or false.
            peak_change = 0.0;
            peak_cutoff = false;
            peak_cutoff_value = 0.0;
            residual_change = 0.0;
            residual_cutoff = false;
            residual_cutoff_value = 0.0;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Change values are converted as UNITLESS and cutoff values as PRESSURE, all with the
            // same last argument 3. Each result goes through its setter, so any value that changes
            // raises an event.
            peak_change = Units.SpecialConversions(Convert.ToDouble(peak_change), oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            residual_change = Units.SpecialConversions(Convert.ToDouble(residual_change), oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            peak_cutoff_value = Units.SpecialConversions(Convert.ToDouble(peak_cutoff_value) , oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            residual_cutoff_value = Units.SpecialConversions(Convert.ToDouble(residual_cutoff_value), oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree propertyTree;

            propertyTree = new RFCPropertyTree(this);

            // For any other stiffness kind, nothing is added here and the tree is returned as
            // created.
            if (_parent.Stiffness is IsotropicStiffness)
            {
                AddCommonPropertiesToTree(propertyTree);
                propertyTree.AddNodeToRoot("ReadOnlyYoungsModulus");
                // Node order: the common nodes, the read-only modulus, peak_cutoff, then
                // peak_cutoff_value only while that flag is true.
                propertyTree.AddNodeToRoot("peak_cutoff");
                if (this.peak_cutoff)
                {
                    propertyTree.AddNodeToRoot("peak_cutoff_value");
                }
            }

            return propertyTree;
        }
        #endregion

    }

    /// <summary>
    /// Cohesion dependency. It has the same change and cutoff fields as the Young's modulus kind,
    /// with pressure cutoffs, but no stiffness link or legacy step, and its tree includes the
    /// residual nodes.
    /// </summary>
    public class CohesionDatumDependency
        : DatumDependency
    {
              
        private bool _peak_cutoff;
        private double _peak_cutoff_value;
        private double _residual_change;
        private bool _residual_cutoff;
        private double _residual_cutoff_value;

        [System.ComponentModel.DisplayName("Peak Cutoff?"), DisplayProperty("Peak Cutoff?", "peak_cutoff"), ResettingProperty]
        public bool peak_cutoff
        {
            get
            {
                return _peak_cutoff;
            }
            set
            {

                if (_peak_cutoff != value)
                {
                    _peak_cutoff = value;
                    // After the assignment, !_peak_cutoff is the old value and value is the new
                    // one.
                    RaisePropertyChanged("peak_cutoff", !_peak_cutoff, value);
                }
            }
        }
        [System.ComponentModel.DisplayName("Peak Cutoff Value"),
            DisplayProperty("Peak Cutoff Value", "[0,inf)", Unit.UnitType.PRESSURE, "peak_cutoff_value")]
        public double peak_cutoff_value
        {
            get
            {
                return _peak_cutoff_value;
            }
            set
            {

                if (_peak_cutoff_value != value)
                {
                    double temp = _peak_cutoff_value;
                    _peak_cutoff_value = value;
                    RaisePropertyChanged("peak_cutoff_value", temp, value);
                }
            }
        }

        /// <summary>
        /// The DisplayProperty here gives no unit, and ConvertToUnit converts this value as
        /// UNITLESS.
        /// </summary>
        [System.ComponentModel.DisplayName("Residual Change"), DisplayProperty("Residual Change", "residual_change")]
        public double residual_change
        {
            get
            {
                return _residual_change;
            }
            set
            {

                if (_residual_change != value)
                {
                    double temp = _residual_change;
                    _residual_change = value;
                    RaisePropertyChanged("residual_change", temp, value);
                }
            }
        }

        [System.ComponentModel.DisplayName("Residual Cutoff?"),
            DisplayProperty("Residual Cutoff?", "residual_cutoff"), ResettingProperty]
        public bool residual_cutoff
        {
            get
            {
                return _residual_cutoff;
            }
            set
            {

                if (_residual_cutoff != value)
                {
                    _residual_cutoff = value;
                    RaisePropertyChanged("residual_cutoff", !_residual_cutoff, value);
                }
            }
        }
        [System.ComponentModel.DisplayName("Residual Cutoff Value"),
            DisplayProperty("Residual Cutoff Value", "[0,inf)", Unit.UnitType.PRESSURE, "residual_cutoff_value")]
        public double residual_cutoff_value
        {
            get
            {
                return _residual_cutoff_value;
            }
            set
            {

                if (_residual_cutoff_value != value)
                {
                    double temp = _residual_cutoff_value;
                    _residual_cutoff_value = value;
                    RaisePropertyChanged("residual_cutoff_value", temp, value);
                }
            }
        }

        /// <summary>
        /// Copies every value field onto a new instance for newSource. Copying Name overwrites the
        /// constructor's "Cohesion", and the item list is left empty.
        /// </summary>
        public override DatumDependency clone(MaterialData newSource)
        {
            var result = new CohesionDatumDependency(newSource);
            result.ItemList.Clear();
            result.Name = this.Name;
            result.inuse = this.inuse;
            result.datum_type = this.datum_type;
            result.datum = this.datum;
            result.Center = this.Center;
            result.peak_change = this.peak_change;
            result.peak_cutoff = this.peak_cutoff;
            result.peak_cutoff_value = this.peak_cutoff_value;
            result.residual_change = this.residual_change;
            result.residual_cutoff = this.residual_cutoff;
            result.residual_cutoff_value = this.residual_cutoff_value;
            

            return result;
        }

        #region Constructors/Destructors
        public CohesionDatumDependency(MaterialData materialParent)
            : base(materialParent)
        {
            // This runs after the base constructor, setting Name and replacing the item list the
            // base created.
            this.Name = "Cohesion";
            this.ItemList = new ObservableCollection<DatumDependencyItem>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rests all properties to default except Name and InUse.
        /// </summary>
        /// <param name="units">Current model units</param>
        public override void restoreDefault(Units units)
        {
            peak_change = 0.0;
            peak_cutoff = false;
            peak_cutoff_value = 0.0;
            residual_change = 0.0;
            residual_cutoff = false;
            residual_cutoff_value = 0.0;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Cutoffs are converted as PRESSURE. The order of the four conversions does not
            // matter, because each one reads only its own value.
            peak_change = Units.SpecialConversions(Convert.ToDouble(peak_change), oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            residual_change = Units.SpecialConversions(Convert.ToDouble(residual_change), oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            residual_cutoff_value = Units.SpecialConversions(Convert.ToDouble(residual_cutoff_value), oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            peak_cutoff_value = Units.SpecialConversions(Convert.ToDouble(peak_cutoff_value), oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }
        #endregion

        #region Methods

        #region IXMLConvertible

        /// <summary>
        /// Serializes into supplied XML element
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        /// <returns>The supplied XML element</returns>
        public override XObjectElement toXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Writes the base items first, then the same six items as the other kinds. No
            // version-dependent items are written.
            base.toXML(xDatumDependency, xDoc);

            // Change
            xDatumDependency.Item("peak_change", this.peak_change);
            // Peak_Cutoff?
            xDatumDependency.Item("peak_cutoff", this.peak_cutoff);
            // Peak Cutoff
            xDatumDependency.Item("peak_cutoff_value", this.peak_cutoff_value);
            // Residual Change
            xDatumDependency.Item("residual_change", this.residual_change);
            // Residual Cutoff?
            xDatumDependency.Item("residual_cutoff", this.residual_cutoff);
            // Residual Cutoff
            xDatumDependency.Item("residual_cutoff_value", this.residual_cutoff_value);

            return xDatumDependency;
        }

        /// <summary>
        /// Loads values from an XML that has been serialized
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // The base call has already set datum_type and datum. Reading them again, with the
            // loaded values as defaults, gives the same values and raises nothing, because the
            // setters skip equal values.
            base.fromXML(xDatumDependency, xDoc);
            //Datum Type
            datum_type = (DepthRadial)xDatumDependency.Item("datum_type", (int)datum_type);
            //Datum
            datum = xDatumDependency.Item("datum", datum);
            // Change
            this.peak_change = xDatumDependency.Item("peak_change", this.peak_change);
            // Peak_Cutoff?
            this.peak_cutoff = xDatumDependency.Item("peak_cutoff", this.peak_cutoff);
            // Peak Cutoff
            this.peak_cutoff_value = xDatumDependency.Item("peak_cutoff_value", this.peak_cutoff_value);
            //Residual Change
            this.residual_change = xDatumDependency.Item("residual_change", this.residual_change);
            // Residual Cutoff?
            this.residual_cutoff = xDatumDependency.Item("residual_cutoff", this.residual_cutoff);
            // Residual Cutoff
            this.residual_cutoff_value = xDatumDependency.Item("residual_cutoff_value", this.residual_cutoff_value); 

        }
        #endregion IXMLConvertible

        #region IRFCProperty
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree propertyTree;

            propertyTree = new RFCPropertyTree(this);

            AddCommonPropertiesToTree(propertyTree);

            // Example: with peak_cutoff false and residual_cutoff true, the tree holds the common
            // nodes, then peak_cutoff, residual_change, residual_cutoff and residual_cutoff_value.
            propertyTree.AddNodeToRoot("peak_cutoff");
            if (this.peak_cutoff)
            {
                propertyTree.AddNodeToRoot("peak_cutoff_value");
            }
            propertyTree.AddNodeToRoot("residual_change");
            propertyTree.AddNodeToRoot("residual_cutoff");
            if (this.residual_cutoff)
            {
                propertyTree.AddNodeToRoot("residual_cutoff_value");
            }

            return propertyTree;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Friction angle dependency. Its structure matches the cohesion kind, except that both cutoff
    /// values are angles, declared with range [0,90] and converted as ANGLE.
    /// </summary>
    public class FrictionAngleDatumDependency
        : DatumDependency
    {

        private bool _peak_cutoff;
        private double _peak_cutoff_value;
        private double _residual_change;
        private bool _residual_cutoff;
        private double _residual_cutoff_value;

        [System.ComponentModel.DisplayName("Peak Cutoff?"), DisplayProperty("Peak Cutoff?", "peak_cutoff"), ResettingProperty]
        public bool peak_cutoff
        {
            get
            {
                return _peak_cutoff;
            }
            set
            {

                if (_peak_cutoff != value)
                {
                    _peak_cutoff = value;
                    RaisePropertyChanged("peak_cutoff", !_peak_cutoff, value);
                }
            }
        }
        /// <summary>
        /// The range [0,90] and the ANGLE unit take the place of the [0,inf) pressure settings used
        /// for this value by the other two kinds.
        /// </summary>
        [System.ComponentModel.DisplayName("Peak Cutoff Value"),
            DisplayProperty("Peak Cutoff Value", "[0,90]", Unit.UnitType.ANGLE, "peak_cutoff_value")]
        public double peak_cutoff_value
        {
            get
            {
                return _peak_cutoff_value;
            }
            set
            {

                if (_peak_cutoff_value != value)
                {
                    double temp = _peak_cutoff_value;
                    _peak_cutoff_value = value;
                    RaisePropertyChanged("peak_cutoff_value", temp, value);
                }
            }
        }

        [System.ComponentModel.DisplayName("Residual Change"), DisplayProperty("Residual Change", "residual_change")]
        public double residual_change
        {
            get
            {
                return _residual_change;
            }
            set
            {

                if (_residual_change != value)
                {
                    double temp = _residual_change;
                    _residual_change = value;
                    RaisePropertyChanged("residual_change", temp, value);
                }
            }
        }

        [System.ComponentModel.DisplayName("Residual Cutoff?"),
            DisplayProperty("Residual Cutoff?", "residual_cutoff"), ResettingProperty]
        public bool residual_cutoff
        {
            get
            {
                return _residual_cutoff;
            }
            set
            {

                if (_residual_cutoff != value)
                {
                    _residual_cutoff = value;
                    RaisePropertyChanged("residual_cutoff", !_residual_cutoff, value);
                }
            }
        }
        [System.ComponentModel.DisplayName("Residual Cutoff Value"),
            DisplayProperty("Residual Cutoff Value", "[0,90]", Unit.UnitType.ANGLE, "residual_cutoff_value")]
        public double residual_cutoff_value
        {
            get
            {
                return _residual_cutoff_value;
            }
            set
            {

                if (_residual_cutoff_value != value)
                {
                    double temp = _residual_cutoff_value;
                    _residual_cutoff_value = value;
                    RaisePropertyChanged("residual_cutoff_value", temp, value);
                }
            }
        }

        public override DatumDependency clone(MaterialData newSource)
        {
            // Builds the copy for newSource. The copied Name overwrites the constructor's
            // "Friction Angle", and the copy's ItemList is left empty.
            var result = new FrictionAngleDatumDependency(newSource);
            result.ItemList.Clear();
            result.Name = this.Name;
            result.inuse = this.inuse;
            result.datum_type = this.datum_type;
            result.datum = this.datum;
            result.Center = this.Center;
            result.peak_change = this.peak_change;
            result.peak_cutoff = this.peak_cutoff;
            result.peak_cutoff_value = this.peak_cutoff_value;
            result.residual_change = this.residual_change;
            result.residual_cutoff = this.residual_cutoff;
            result.residual_cutoff_value = this.residual_cutoff_value;
            

            return result;
        }

        #region Constructors/Destructors
        public FrictionAngleDatumDependency(MaterialData materialParent)
            :base(materialParent)
        {
            // This runs after the base constructor, setting Name and replacing the item list the
            // base created.
            this.Name = "Friction Angle";
            this.ItemList = new ObservableCollection<DatumDependencyItem>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rests all properties to default except Name and InUse.
        /// </summary>
        /// <param name="units">Current model units</param>
        public override void restoreDefault(Units units)
        {
            peak_change = 0.0;
            peak_cutoff = false;
            peak_cutoff_value = 0.0;
            residual_change = 0.0;
            residual_cutoff = false;
            residual_cutoff_value = 0.0;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            peak_change = Units.SpecialConversions(Convert.ToDouble(peak_change), oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            residual_change = Units.SpecialConversions(Convert.ToDouble(residual_change), oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            // Cutoffs are converted as ANGLE, while the change values stay UNITLESS as in the
            // other kinds.
            residual_cutoff_value = Units.SpecialConversions(Convert.ToDouble(residual_cutoff_value), oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            peak_cutoff_value = Units.SpecialConversions(Convert.ToDouble(peak_cutoff_value), oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
        }
        #endregion

        #region Methods

        #region IXMLConvertible

        /// <summary>
        /// Serializes into supplied XML element
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        /// <returns>The supplied XML element</returns>
        public override XObjectElement toXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Writes the base items first, then this class's six items under the same names the
            // other kinds use.
            base.toXML(xDatumDependency, xDoc);

            // Change
            xDatumDependency.Item("peak_change", this.peak_change);
            // Peak_Cutoff?
            xDatumDependency.Item("peak_cutoff", this.peak_cutoff);
            // Peak Cutoff
            xDatumDependency.Item("peak_cutoff_value", this.peak_cutoff_value);
            // Residual Change
            xDatumDependency.Item("residual_change", this.residual_change);
            // Residual Cutoff?
            xDatumDependency.Item("residual_cutoff", this.residual_cutoff);
            // Residual Cutoff
            xDatumDependency.Item("residual_cutoff_value", this.residual_cutoff_value);

            return xDatumDependency;
        }

        /// <summary>
        /// Loads values from an XML that has been serialized
        /// </summary>
        /// <param name="xDatumDependency"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xDatumDependency, XDocumentWithMetadata xDoc)
        {
            // Loads the base items first, then re-reads the datum fields and this class's values.
            // Missing items keep their current values.
            base.fromXML(xDatumDependency, xDoc);
            //Datum Type
            datum_type = (DepthRadial)xDatumDependency.Item("datum_type", (int)datum_type);
            //Datum
            datum = xDatumDependency.Item("datum", datum);
            // Change
            this.peak_change = xDatumDependency.Item("peak_change", this.peak_change);
            // Peak_Cutoff?
            this.peak_cutoff = xDatumDependency.Item("peak_cutoff", this.peak_cutoff);
            // Peak Cutoff
            this.peak_cutoff_value = xDatumDependency.Item("peak_cutoff_value", this.peak_cutoff_value);
            //Residual Change
            this.residual_change = xDatumDependency.Item("residual_change", this.residual_change);
            // Residual Cutoff?
            this.residual_cutoff = xDatumDependency.Item("residual_cutoff", this.residual_cutoff);
            // Residual Cutoff
            this.residual_cutoff_value = xDatumDependency.Item("residual_cutoff_value", this.residual_cutoff_value);
        }
        #endregion IXMLConvertible

        #region IRFCProperty
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree propertyTree;

            propertyTree = new RFCPropertyTree(this);

            AddCommonPropertiesToTree(propertyTree);

            // Same node order as the cohesion tree: peak_cutoff and its value while set, then
            // residual_change, residual_cutoff and its value while set.
            propertyTree.AddNodeToRoot("peak_cutoff");
            if (this.peak_cutoff)
            {
                propertyTree.AddNodeToRoot("peak_cutoff_value");
            }
            propertyTree.AddNodeToRoot("residual_change");
            propertyTree.AddNodeToRoot("residual_cutoff");
            if (this.residual_cutoff)
            {
                propertyTree.AddNodeToRoot("residual_cutoff_value");
            }

            return propertyTree;
        }
        #endregion
        #endregion

    }
}
