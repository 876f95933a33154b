/*
 * Describes one barrier design as an editable, saveable property: its manufacturer, certification,
 * rated energy, height range, and the tested capacity, elongation and residual height for both the
 * MEL and SEL tests. A static loader builds the predefined library from a semicolon-separated CSV
 * beside the assembly, turning each row into an instance through the full constructor and
 * setup_barrier. The IsUserDefined and forceDisabled flags decide, through IsNotUserDefined, which
 * values are tied to read-only toggles and which nodes buildTree adds to the property tree. Clone
 * and addPropertyHandler copy through the copy constructor, copyProperties copies field by field,
 * and fromXML and toXML read and write the same set of keys.
 */
using RF3_Managed;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace Rocfall3
{
    public class BarrierLibraryPropData : PropertyData, IRFCProperty, IImportableProperty
    {
        /// <summary>
        /// Each member carries a display string and a file label, but certificationTypeFromString
        /// matches only five display strings (FOEN, EOTA, FOEN 2018, WLV, WSL Report 125), so text
        /// such as "FOEN/EOTA" or "Undefined" maps to NO_CERTIFICATION.
        /// </summary>
        public enum eCertificationType
        {
            [DescriptionWithFileLabel("EOTA", "ETAG027")]
            ETAG027,
            [DescriptionWithFileLabel("WLV", "WLV")]
            WLV,
            [DescriptionWithFileLabel("FOEN", "FOEN")]
            FOEN,
            [DescriptionWithFileLabel("FOEN/EOTA", "FOEN_ETAG027")]
            FOEN_ETAG027,
            [DescriptionWithFileLabel("FOEN 2018", "FOEN_2018")]
            FOEN_2018,
            [DescriptionWithFileLabel("WSL Report 125", "WSL_REPORT_125")]
            WSL_REPORT_125,
            [DescriptionWithFileLabel("No Certification", "NO_CERTIFICATION")]
            NO_CERTIFICATION,
            [DescriptionWithFileLabel("Undefined", "Undefined")]
            BARRIER_UNDEFINED,
        }

        /// <summary>
        /// Assigned to FileLabel by initalize, and only when the project supplies units.
        /// </summary>
        public const string FILELABEL = "Barrier Library Property";

        public const string GEOBRUGG = "Geobrugg";
        public const string MACCAFERRI = "Maccaferri";
        public const string PFEIFERISOFER = "Pfeifer";
        public const string RISPSRL = "RISP SRL";
        public const string TRUMERSCHUTZBAUTEN = "Trumer Schutzbauten";
        /// <summary>
        /// Returned by the Manufacturer getter in place of the stored manufacturer whenever
        /// IsUserDefined is set.
        /// </summary>
        public const string USER_DEF_MANUFACTURER = "User Defined";

        /// <summary>
        /// Passed to the base class as the property type by every constructor except the copy
        /// constructor, which takes the property type of the instance it copies.
        /// </summary>
        private const string PREDEFINED_BARRIER = "Predefined Barrier";

        public static Dictionary<string, string> PredefinedBarrierLibraryToImage = new();

        /// <summary>
        /// Each test is a case-insensitive comparison of the whole string, tried in order. A null
        /// or empty input, or one with extra spaces such as " FOEN", matches none of them and falls
        /// through to NO_CERTIFICATION.
        /// </summary>
        public static eCertificationType certificationTypeFromString(string input)
        {
            if (string.Compare(input, "FOEN", true) == 0) return eCertificationType.FOEN;
            if (string.Compare(input, "EOTA", true) == 0) return eCertificationType.ETAG027;
            if (string.Compare(input, "FOEN 2018", true) == 0) return eCertificationType.FOEN_2018;
            if (string.Compare(input, "WLV", true) == 0) return eCertificationType.WLV;
            if (string.Compare(input, "WSL Report 125", true) == 0) return eCertificationType.WSL_REPORT_125;

            return eCertificationType.NO_CERTIFICATION;
        }

        /// <summary>
        /// Returns one instance per data row in file order, or null if reading the file or building
        /// any row throws. A row with too few fields for one of the barrier_cols indexes throws and
        /// is caught, so the whole list is lost, not only that row. Every instance is predefined,
        /// since isUserDefined is passed as false, and metric, since the constructor's unitSystem
        /// default is used.
        /// </summary>
        public static List<BarrierLibraryPropData> InitBarrierDesignLibraryFromFile(IStagedProject proj)
        {
            // The CSV is looked up in a Data folder next to the executing assembly, and its fields
            // are split on semicolons.
            var asyncReader = new ReadCSVDataAsStringArray(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data\\rocfall_barriers.csv"), 0);
            asyncReader.SetDelimiters(new[] { ';' });
            // Each row array is read below by casting barrier_cols members to int, the same values
            // listed here.
            int[] columns = new int[] { (int)barrier_cols.NAME, (int)barrier_cols.MANUFACTURER, (int)barrier_cols.CERTIFICATION, (int)barrier_cols.NOM_ENERGY,
                                        (int)barrier_cols.MEL, (int)barrier_cols.MEL_ELON, (int)barrier_cols.MEL_RES, (int)barrier_cols.SEL, (int)barrier_cols.SEL_ELON,
                                        (int)barrier_cols.SEL_RES, (int)barrier_cols.MIN_HEIGHT, (int)barrier_cols.MAX_HEIGHT, (int)barrier_cols.IMAGE,
                                        (int)barrier_cols.REFERENCE, (int)barrier_cols.CROSS, (int)barrier_cols.ID, (int)barrier_cols.DEPRECATED};

            asyncReader.AssignColumnByOrder(columns);
            // The first line of the file is not turned into a barrier.
            asyncReader.NumberOfLinesToSkip = 1;

            // The using declaration keeps the WaitCursor alive until the method exits, by either
            // return.
            using var wait = new WaitCursor();
            List<string[]> allBarrierData = new();
            try
            {
                // Fills allBarrierData with one string array per row; an exception here or in the
                // loop below skips straight to the null return.
                asyncReader.GetDataFromFile(allBarrierData);

                var recData = new List<BarrierLibraryPropData>(allBarrierData.Count);
                for (int i = 0; i < allBarrierData.Count; ++i)
                {
                    // A field that double.TryParse cannot read under the current culture,
                    // including an empty field, becomes 0.0 instead of stopping the load. For the
                    // capacity fields 0.0 later reads as no tested value, through IsMELDefined,
                    // IsSELDefined and the NA nodes of buildTree.
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.NOM_ENERGY], out double rated_energy))
                    {
                        rated_energy = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.MEL], out double mel_strength))
                    {
                        mel_strength = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.MEL_ELON], out double mel_elon))
                    {
                        mel_elon = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.MEL_RES], out double mel_res))
                    {
                        mel_res = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.SEL], out double sel_strength))
                    {
                        sel_strength = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.SEL_ELON], out double sel_elon))
                    {
                        sel_elon = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.SEL_RES], out double sel_res))
                    {
                        sel_res = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.MIN_HEIGHT], out double min_height))
                    {
                        min_height = 0.0;
                        // invalid data, set to zero
                    }
                    if (!double.TryParse(allBarrierData[i][(int)barrier_cols.MAX_HEIGHT], out double max_height))
                    {
                        max_height = 0.0;
                        // invalid data, set to zero
                    }
                    // Reference and ID are kept as the raw, untrimmed strings of their columns.
                    var reference = allBarrierData[i][(int)barrier_cols.REFERENCE];
                    var id = allBarrierData[i][(int)barrier_cols.ID];

                    // Certification text goes through certificationTypeFromString; the final false
                    // marks the barrier as predefined.
                    BarrierLibraryPropData newData = new (proj, allBarrierData[i][(int)barrier_cols.NAME], allBarrierData[i][(int)barrier_cols.MANUFACTURER],
                        certificationTypeFromString(allBarrierData[i][(int)barrier_cols.CERTIFICATION]), rated_energy, mel_strength,
                        mel_elon, mel_res, sel_strength, sel_elon, sel_res, min_height, max_height, reference, false);
                    // ID and IsDeprecated are set after construction because the constructor takes
                    // neither.
                    newData.ID = id;
                    // Trimmed, case-insensitive match, so " TRUE " counts as deprecated; a null
                    // field, through the ?. operator, and any other text give false.
                    newData.IsDeprecated = string.Equals(allBarrierData[i][(int)barrier_cols.DEPRECATED]?.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                    recData.Add(newData);
                }

                return recData;
            }
            catch (Exception)
            {

            }

            // something went bad
            return null;
        }

        private string _Manufacturer;
        private eCertificationType _Certification;
        public string _reference;
        private double _MinimumHeight;
        private double _MaximumHeight;
        private double _RatedCapacity;
        /// <summary>
        /// Unit system recorded with the barrier's values; buildTree shows it as read-only text or
        /// as an editable combo depending on IsNotUserDefined.
        /// </summary>
        private Rocfall3ProjectSettings.eRocfallUnits _PropUnits;

        /// <summary>
        /// Which test's values buildTree lists; setup_barrier picks it from which capacities are
        /// non-zero.
        /// </summary>
        private BarrierData.EnergyTestType _selectedTestType;
        /// <summary>
        /// A capacity of exactly 0.0 means that test has no value, as IsMELDefined and IsSELDefined
        /// compare against zero.
        /// </summary>
        private double _MEL_Capacity;
        private double _MEL_Elongation;
        private double _MEL_ResidualHeight;
        private double _SEL_Capacity;
        private double _SEL_Elongation;
        private double _SEL_ResidualHeight;

        public BarrierLibraryPropData(IStagedProject project, string name) : base(name, Colors.Black, PREDEFINED_BARRIER, project)
        {
            initalize(project?.GetUnits());
        }

        public BarrierLibraryPropData(IStagedProject project, string name, Color colour) : base (name, colour, PREDEFINED_BARRIER, project)
        {
            initalize(project?.GetUnits());
        }

        /// <summary>
        /// Opaque black, the same colour the other constructors use, with an empty name.
        /// </summary>
        public BarrierLibraryPropData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), PREDEFINED_BARRIER, project)
        {
            initalize(project?.GetUnits());
        }

        /// <summary>
        /// Name, colour and property type come from other through the base constructor before
        /// copyFrom runs, and the new instance belongs to the given project, which may differ from
        /// other's.
        /// </summary>
        public BarrierLibraryPropData(BarrierLibraryPropData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            initalize(project?.GetUnits());
            copyFrom(other);
        }

        /// <summary>
        /// Constructor used by the CSV loader; reference defaults to an empty string, isUserDefined
        /// to false and unitSystem to RF_METRIC.
        /// </summary>
        public BarrierLibraryPropData(IStagedProject project, string name, string manufacturer, eCertificationType certification,
                                        double nom_energy, double MEL, double elon_MEL, double res_MEL, double SEL, double elon_SEL, double res_SEL,
                                        double min_ht, double max_ht, string reference = "", bool isUserDefined = false, Rocfall3ProjectSettings.eRocfallUnits unitSystem = Rocfall3ProjectSettings.eRocfallUnits.RF_METRIC)
            : base(name, Colors.Black, PREDEFINED_BARRIER, project)
        {
            initalize(project?.GetUnits());
            setup_barrier(name, manufacturer, certification, nom_energy, MEL, elon_MEL, res_MEL, SEL, elon_SEL, res_SEL, min_ht, max_ht, isUserDefined, unitSystem, reference);
        }

        /// <summary>
        /// Returns a copy when given a BarrierLibraryPropData and otherwise a blank barrier in the
        /// same project. A null argument gives a blank barrier with a null project, for which
        /// initalize returns early.
        /// </summary>
        public static PropertyData addPropertyHandler(PropertyData other)
        {
            if (other is BarrierLibraryPropData prop)
            {
                return new BarrierLibraryPropData(prop, prop.StagedProject);
            }

            return new BarrierLibraryPropData(other?.StagedProject);
        }

        /// <summary>
        /// A barrier built with a null project, or with a project whose GetUnits returns null, is
        /// not given FILELABEL here.
        /// </summary>
        private void initalize(Units units)
        {
            if (units == null) return;

            FileLabel = FILELABEL;
        }

        /// <summary>
        /// PropUnits goes through its setter and raises a change when it differs; the other values
        /// are written straight to fields. The capacities must be stored before the test type is
        /// chosen, because IsMELDefined and IsSELDefined read them: MEL 0 with SEL 500 selects SEL,
        /// MEL 1000 selects MEL whatever SEL is, and both 0 fall back to MEL.
        /// </summary>
        public void setup_barrier(string name, string manufacturer, eCertificationType certification, double nom_energy, double MEL,
                                    double elon_MEL, double res_MEL, double SEL, double elon_SEL, double res_SEL, double min_ht, double max_ht,
                                    bool isUserDefined, Rocfall3ProjectSettings.eRocfallUnits unitSystem, string reference = "")
        {
            Name = name;
            _Manufacturer = manufacturer;
            _Certification = certification;
            _RatedCapacity = nom_energy;
            _MEL_Capacity = MEL;
            _MEL_Elongation = elon_MEL;
            _MEL_ResidualHeight = res_MEL;
            _SEL_Capacity = SEL;
            _SEL_Elongation = elon_SEL;
            _SEL_ResidualHeight = res_SEL;
            _MinimumHeight = min_ht;
            _MaximumHeight = max_ht;
            PropUnits = unitSystem;
            IsUserDefined = isUserDefined;
            _reference = reference;
            if (IsMELDefined)
            {
                _selectedTestType = BarrierData.EnergyTestType.MEL;
            }
            else if (IsSELDefined)
            {
                _selectedTestType = BarrierData.EnergyTestType.SEL;
            }
            else
                _selectedTestType = BarrierData.EnergyTestType.MEL;
        }

        /// <summary>
        /// Copies every value field, the test type and the user-defined flag from another barrier;
        /// any other PropertyData type leaves this instance untouched. IsDeprecated, forceDisabled
        /// and IsCertificationNA are not copied and keep this instance's values. Apart from
        /// PropUnits, values are written to fields directly, so their change notifications are not
        /// raised.
        /// </summary>
        public override void copyProperties(PropertyData otherProp)
        {
            if (otherProp is BarrierLibraryPropData data)
            {
                Name = data.Name;
                _Manufacturer = data._Manufacturer;
                _Certification = data._Certification;
                _reference = data._reference;
                _RatedCapacity = data._RatedCapacity;
                _MEL_Capacity = data._MEL_Capacity;
                _MEL_Elongation = data._MEL_Elongation;
                _MEL_ResidualHeight = data._MEL_ResidualHeight;
                _SEL_Capacity = data._SEL_Capacity;
                _SEL_Elongation = data._SEL_Elongation;
                _SEL_ResidualHeight = data._SEL_ResidualHeight;
                _MinimumHeight = data._MinimumHeight;
                _MaximumHeight = data.MaximumHeight;
                PropUnits = data.PropUnits;
                IsUserDefined = data.IsUserDefined;
                _selectedTestType = data._selectedTestType;
            }
        }

        /// <summary>
        /// The clone stays attached to the same StagedProject.
        /// </summary>
        public override object Clone()
        {
            return new BarrierLibraryPropData(this, StagedProject);
        }

        public void fromDifferentProject(BarrierLibraryPropData otherProp, IReadOnlyList<Stage> otherStagelist)
        {
            copyFrom(otherProp);
        }

        /// <summary>
        /// IsUserDefined is read first; the other values go through the public setters, so each one
        /// that differs raises its own change notification. SelectedTestType is not among the keys
        /// read, so it keeps the value it had before loading.
        /// </summary>
        public override void fromXML(XObjectElement xBarrierLibraryPropData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xBarrierLibraryPropData, xDoc);

            IsUserDefined = xBarrierLibraryPropData.Item("IsUserDefined", IsUserDefined);
            Manufacturer = xBarrierLibraryPropData.Item("Manufacturer", Manufacturer);
            Certification = xBarrierLibraryPropData.Item("Certification", Certification);
            Reference = xBarrierLibraryPropData.Item("Reference", Reference);
            MinimumHeight = xBarrierLibraryPropData.Item("MinimumHeight", MinimumHeight);
            MaximumHeight = xBarrierLibraryPropData.Item("MaximumHeight", MaximumHeight);
            RatedCapacity = xBarrierLibraryPropData.Item("RatedCapacity", RatedCapacity);
            PropUnits = xBarrierLibraryPropData.Item("PropUnits", PropUnits);
            MEL_Capacity = xBarrierLibraryPropData.Item("MEL_Capacity", MEL_Capacity);
            MEL_Elongation = xBarrierLibraryPropData.Item("MEL_Elongation", MEL_Elongation);
            MEL_ResidualHeight = xBarrierLibraryPropData.Item("MEL_ResidualHeight", MEL_ResidualHeight);
            SEL_Capacity = xBarrierLibraryPropData.Item("SEL_Capacity", SEL_Capacity);
            SEL_Elongation = xBarrierLibraryPropData.Item("SEL_Elongation", SEL_Elongation);
            SEL_ResidualHeight = xBarrierLibraryPropData.Item("SEL_ResidualHeight", SEL_ResidualHeight);
        }

        /// <summary>
        /// Manufacturer is written through its getter, so a user-defined barrier saves the label
        /// "User Defined" rather than its stored manufacturer, and fromXML later stores that label
        /// in the field. A null Reference is saved as an empty string, and SelectedTestType is not
        /// written.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBarrierLibraryPropData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBarrierLibraryPropData, xDoc);

            xBarrierLibraryPropData.Item("IsUserDefined", IsUserDefined);
            xBarrierLibraryPropData.Item("Manufacturer", Manufacturer);
            xBarrierLibraryPropData.Item("Certification", Certification);
            xBarrierLibraryPropData.Item("Reference", Reference??"");
            xBarrierLibraryPropData.Item("MinimumHeight", MinimumHeight);
            xBarrierLibraryPropData.Item("MaximumHeight", MaximumHeight);
            xBarrierLibraryPropData.Item("RatedCapacity", RatedCapacity);
            xBarrierLibraryPropData.Item("PropUnits", PropUnits);
            xBarrierLibraryPropData.Item("MEL_Capacity", MEL_Capacity);
            xBarrierLibraryPropData.Item("MEL_Elongation", MEL_Elongation);
            xBarrierLibraryPropData.Item("MEL_ResidualHeight", MEL_ResidualHeight);
            xBarrierLibraryPropData.Item("SEL_Capacity", SEL_Capacity);
            xBarrierLibraryPropData.Item("SEL_Elongation", SEL_Elongation);
            xBarrierLibraryPropData.Item("SEL_ResidualHeight", SEL_ResidualHeight);

            return xBarrierLibraryPropData;
        }

        /// <summary>
        /// Leaves every stored value as it is when units change.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        /// <summary>
        /// Builds the property tree in two groups, "Barrier Design" and "Tested Values"; each child
        /// string names a property of this class.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree subTree = new RFCPropertyTree(this);
            int PropDataTree = subTree.AddNodeToRoot("Barrier Design");
            // !IsNotUserDefined is true only for a user-defined barrier that is not forceDisabled,
            // and only then is the editable Name shown, with no manufacturer or certification row.
            // Otherwise the read-only name and the manufacturer appear, and the certification only
            // for predefined barriers.
            if (!IsNotUserDefined)
            {
                subTree.AddNodeAsChild(PropDataTree, "Name");
            }
            else
            {
                subTree.AddNodeAsChild(PropDataTree, "NameReadOnly");
                subTree.AddNodeAsChild(PropDataTree, "Manufacturer");

                if (!IsUserDefined)
                {
                    subTree.AddNodeAsChild(PropDataTree, "CertificationDisplayName");
                }
            }
            subTree.AddNodeAsChild(PropDataTree, "MinimumHeight");
            subTree.AddNodeAsChild(PropDataTree, "MaximumHeight");
            subTree.AddNodeAsChild(PropDataTree, "RatedCapacity");
            // Read-only units text when the values are locked, the units combo otherwise.
            if (IsNotUserDefined)
            {
                subTree.AddNodeAsChild(PropDataTree, "UnitsDisplayName");
            }
            else
            {
                subTree.AddNodeAsChild(PropDataTree, "PropUnits");
            }

            int TestingTree = subTree.AddNodeToRoot("Tested Values");
            subTree.AddNodeAsChild(TestingTree, "SelectedTestType");
            // Only the selected test's three values are listed. On a predefined barrier a value of
            // exactly 0.0 is shown through the matching NA property instead, so SEL_Capacity 0
            // with SEL selected gives SEL_CapacityNA; a user-defined barrier always gets the
            // editable value.
            if (SelectedTestType == BarrierData.EnergyTestType.MEL)
            {
                subTree.AddNodeAsChild(TestingTree, (MEL_Capacity == 0.0 && !IsUserDefined) ? "MEL_CapacityNA" : "MEL_Capacity");
                subTree.AddNodeAsChild(TestingTree, (MEL_Elongation == 0.0 && !IsUserDefined) ? "MEL_ElongationNA" : "MEL_Elongation");
                subTree.AddNodeAsChild(TestingTree, (MEL_ResidualHeight == 0.0 && !IsUserDefined) ? "MEL_ResidualHeightNA" : "MEL_ResidualHeight");
            }
            else
            {
                subTree.AddNodeAsChild(TestingTree, (SEL_Capacity == 0.0 &&!IsUserDefined) ? "SEL_CapacityNA" : "SEL_Capacity");
                subTree.AddNodeAsChild(TestingTree, (SEL_Elongation == 0.0 && !IsUserDefined) ? "SEL_ElongationNA" : "SEL_Elongation");
                subTree.AddNodeAsChild(TestingTree, (SEL_ResidualHeight == 0.0 && !IsUserDefined) ? "SEL_ResidualHeightNA" : "SEL_ResidualHeight");
            }

            return subTree;
        }

        /// <summary>
        /// Any test type other than SEL, including values outside MEL and SEL, returns the MEL
        /// capacity.
        /// </summary>
        public double GetCapacity(BarrierData.EnergyTestType type)
        {
            switch (type)
            {
                case BarrierData.EnergyTestType.MEL:
                    return MEL_Capacity;
                case BarrierData.EnergyTestType.SEL:
                    return SEL_Capacity;
                default:
                    return MEL_Capacity;
            }
        }

        /// <summary>
        /// As in GetCapacity, anything but SEL falls back to the MEL value.
        /// </summary>
        public double GetElongation(BarrierData.EnergyTestType type)
        {
            switch (type)
            {
                case BarrierData.EnergyTestType.MEL:
                    return MEL_Elongation;
                case BarrierData.EnergyTestType.SEL:
                    return SEL_Elongation;
                default:
                    return MEL_Elongation;
            }
        }

        /// <summary>
        /// A user-defined barrier named "A1" reads "A1 - User Defined"; a predefined one shows the
        /// plain Name.
        /// </summary>
        [DisplayProperty("Name", "NameReadOnly")]
        [ReadOnly(true)]
        public string NameReadOnly
        {
            get
            {
                if (IsUserDefined)
                {
                    return Name + " - User Defined";
                }

                return Name;
            }
        }

        /// <summary>
        /// The getter hides the stored manufacturer behind USER_DEF_MANUFACTURER for user-defined
        /// barriers, while the setter compares against and writes the stored field. Setting a value
        /// on a user-defined barrier therefore changes nothing visible until IsUserDefined is
        /// cleared.
        /// </summary>
        [DisplayProperty("Manufacturer", "Manufacturer")]
        [ToggleReadOnly("IsNotUserDefined")]
        public string Manufacturer
        {
            get
            {
                if (!IsUserDefined)
                    return _Manufacturer;
                else
                    return USER_DEF_MANUFACTURER;
            }
            set
            {
                if (_Manufacturer != value)
                {
                    _Manufacturer = value;
                    this.RaisePropertyChanged("Manufacturer");
                }
            }
        }

        public bool IsCertificationNA { get; set; }

        [DisplayProperty("Certification", "CertificationDisplayName")]
        [ReadOnly(true)]
        public string CertificationDisplayName
        {
            get
            {
                return EnumViewConverter.GetEnumDescription(Certification);
            }
        }

        public eCertificationType Certification
        {
            get
            {
                return _Certification;
            }
            set
            {
                if (_Certification != value)
                {
                    _Certification = value;
                    this.RaisePropertyChanged("Certification");
                }
            }
        }

        /// <summary>
        /// Marked read-only for display, but the setter is still used by fromXML.
        /// </summary>
        [DisplayProperty("Reference", "Reference")]
        [ReadOnly(true)]
        public string Reference
        {
            get
            {
                return _reference;
            }
            set
            {
                if (_reference != value)
                {
                    _reference = value;
                    this.RaisePropertyChanged("Reference");
                }
            }
        }

        /// <summary>
        /// Tied through ToggleReadOnly to IsNotUserDefined, which is false only for a user-defined
        /// barrier that is not forceDisabled; the other value properties use the same pairing.
        /// </summary>
        [DisplayProperty("Minimum Height", "[0,10000]", Unit.UnitType.LENGTH, "MinimumHeight")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double MinimumHeight
        {
            get
            {
                return _MinimumHeight;
            }
            set
            {
                if (_MinimumHeight != value)
                {
                    _MinimumHeight = value;
                    this.RaisePropertyChanged("MinimumHeight");
                }
            }
        }

        [DisplayProperty("Maximum Height", "[0,10000]", Unit.UnitType.LENGTH, "MaximumHeight")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double MaximumHeight
        {
            get
            {
                return _MaximumHeight;
            }
            set
            {
                if (_MaximumHeight != value)
                {
                    _MaximumHeight = value;
                    this.RaisePropertyChanged("MaximumHeight");
                }
            }
        }

        [DisplayProperty("Rated Capacity", "[0,inf)", Unit.UnitType.ENERGY, "RatedCapacity")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double RatedCapacity
        {
            get
            {
                return _RatedCapacity;
            }
            set
            {
                if (_RatedCapacity != value)
                {
                    _RatedCapacity = value;
                    this.RaisePropertyChanged("RatedCapacity");
                }
            }
        }

        /// <summary>
        /// Changing it converts no stored value; it only changes the recorded unit system.
        /// </summary>
        [DisplayProperty("Units", "PropUnits")]
        [ToggleReadOnly("IsNotUserDefined")]
        [ResettingProperty]
        [ComboProperty(typeof(Rocfall3ProjectSettings.eRocfallUnits))]
        public Rocfall3ProjectSettings.eRocfallUnits PropUnits
        {
            get
            {
                return _PropUnits;
            }
            set
            {
                if (_PropUnits != value)
                {
                    _PropUnits = value;
                    this.RaisePropertyChanged("PropUnits");
                }
            }
        }

        /// <summary>
        /// Tied through ToggleReadOnly to IsTestedValueTypeReadOnly; changing it switches which
        /// test's values buildTree lists.
        /// </summary>
        [DisplayProperty("Tested Value Type", "SelectedTestType")]
        [ToggleReadOnly("IsTestedValueTypeReadOnly")]
        [ResettingProperty]
        [ComboProperty(typeof(BarrierData.EnergyTestType))]
        public BarrierData.EnergyTestType SelectedTestType
        {
            get
            {
                return _selectedTestType;
            }
            set
            {
                if (_selectedTestType != value)
                {
                    _selectedTestType = value;
                    this.RaisePropertyChanged("SelectedTestType");
                }
            }
        }

        [DisplayProperty("Units", "UnitsDisplayName")]
        [ReadOnly(true)]
        public string UnitsDisplayName
        {
            get
            {
                return EnumViewConverter.GetEnumDescription(PropUnits);
            }
        }
        /// <summary>
        /// Exact comparison with 0.0, so any non-zero value, even a negative one or one as small as
        /// 1e-9, counts as defined.
        /// </summary>
        public bool IsMELDefined { get => MEL_Capacity != 0.0; }
        public bool IsSELDefined { get => SEL_Capacity != 0.0; }

        [DisplayProperty("Capacity", "[0,inf)", Unit.UnitType.ENERGY, "MEL_Capacity")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double MEL_Capacity
        {
            get
            {
                return _MEL_Capacity;
            }
            set
            {
                if (_MEL_Capacity != value)
                {
                    _MEL_Capacity = value;
                    this.RaisePropertyChanged("MEL_Capacity");
                }
            }
        }
        [DisplayProperty("Elongation", "[0,1000]", Unit.UnitType.LENGTH, "MEL_Elongation")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double MEL_Elongation
        {
            get
            {
                return _MEL_Elongation;
            }
            set
            {
                if (_MEL_Elongation != value)
                {
                    _MEL_Elongation = value;
                    this.RaisePropertyChanged("MEL_Elongation");
                }
            }
        }
        /// <summary>
        /// Residual height is tagged as a percentage, while elongation is tagged as a length.
        /// </summary>
        [DisplayProperty("Residual Height", "[0,1000]", Unit.UnitType.PERCENT, "MEL_ResidualHeight")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double MEL_ResidualHeight
        {
            get
            {
                return _MEL_ResidualHeight;
            }
            set
            {
                if (_MEL_ResidualHeight != value)
                {
                    _MEL_ResidualHeight = value;
                    this.RaisePropertyChanged("MEL_ResidualHeight");
                }
            }
        }
        [DisplayProperty("Capacity", "[0,inf)", Unit.UnitType.ENERGY, "SEL_Capacity")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double SEL_Capacity
        {
            get
            {
                return _SEL_Capacity;
            }
            set
            {
                if (_SEL_Capacity != value)
                {
                    _SEL_Capacity = value;
                    this.RaisePropertyChanged("SEL_Capacity");
                }
            }
        }
        [DisplayProperty("Elongation", "[0,1000]", Unit.UnitType.LENGTH, "SEL_Elongation")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double SEL_Elongation
        {
            get
            {
                return _SEL_Elongation;
            }
            set
            {
                if (_SEL_Elongation != value)
                {
                    _SEL_Elongation = value;
                    this.RaisePropertyChanged("SEL_Elongation");
                }
            }
        }
        [DisplayProperty("Residual Height", "[0,1000]", Unit.UnitType.PERCENT, "SEL_ResidualHeight")]
        [ToggleReadOnly("IsNotUserDefined")]
        public double SEL_ResidualHeight
        {
            get
            {
                return _SEL_ResidualHeight;
            }
            set
            {
                if (_SEL_ResidualHeight != value)
                {
                    _SEL_ResidualHeight = value;
                    this.RaisePropertyChanged("SEL_ResidualHeight");
                }
            }
        }

        /// <summary>
        /// Read-only substitutes that buildTree shows in place of a zero tested value on a
        /// predefined barrier; each returns NOTAPPLICABLE.
        /// </summary>
        [DisplayProperty("Capacity", "[0,inf)", Unit.UnitType.ENERGY, "SEL_CapacityNA")]
        [ReadOnly(true)]
        public string SEL_CapacityNA { get { return NOTAPPLICABLE; } }

        [DisplayProperty("Elongation", "[0,1000]", Unit.UnitType.LENGTH, "SEL_ElongationNA")]
        [ReadOnly(true)]
        public string SEL_ElongationNA { get { return NOTAPPLICABLE; } }

        [DisplayProperty("Residual Height", "[0,1000]", Unit.UnitType.PERCENT, "SEL_ResidualHeightNA")]
        [ReadOnly(true)]
        public string SEL_ResidualHeightNA { get { return NOTAPPLICABLE; } }

        [DisplayProperty("Capacity", "[0,inf)", Unit.UnitType.ENERGY, "MEL_CapacityNA")]
        [ReadOnly(true)]
        public string MEL_CapacityNA { get { return NOTAPPLICABLE; } }

        [DisplayProperty("Elongation", "[0,1000]", Unit.UnitType.LENGTH, "MEL_ElongationNA")]
        [ReadOnly(true)]
        public string MEL_ElongationNA { get { return NOTAPPLICABLE; } }

        [DisplayProperty("Residual Height", "[0,1000]", Unit.UnitType.PERCENT, "MEL_ResidualHeightNA")]
        [ReadOnly(true)]
        public string MEL_ResidualHeightNA { get { return NOTAPPLICABLE; } }

        /// <summary>
        /// On a user-defined barrier it makes IsNotUserDefined true, so the values are handled as
        /// for a predefined one; on a predefined barrier it changes nothing.
        /// </summary>
        public bool forceDisabled { get; set; }
        /// <summary>
        /// Equivalent to !IsUserDefined || forceDisabled: false only when IsUserDefined is set and
        /// forceDisabled is not.
        /// </summary>
        public bool IsNotUserDefined
        {
            get
            {
                return !IsUserDefined || (IsUserDefined && forceDisabled);
            }
        }

        /// <summary>
        /// Locked for a predefined barrier unless both capacities are non-zero: MEL 1000 with SEL 0
        /// locks it, MEL 1000 with SEL 500 leaves it editable, and a user-defined barrier is never
        /// locked.
        /// </summary>
        public bool IsTestedValueTypeReadOnly
        {
            get
            {
                return ((!IsMELDefined || !IsSELDefined) && !IsUserDefined);
            }
        }
        /// <summary>
        /// Auto-property with no change notification; Manufacturer, NameReadOnly, IsNotUserDefined
        /// and buildTree all read it.
        /// </summary>
        public bool IsUserDefined { get; set; }
        /// <summary>
        /// Set by the CSV loader from the DEPRECATED column; neither toXML nor copyProperties
        /// carries it.
        /// </summary>
        public bool IsDeprecated { get; set; }

        public string DisplayNameOfType
        {
            get { return "Barrier Design"; }
        }
    }
}
