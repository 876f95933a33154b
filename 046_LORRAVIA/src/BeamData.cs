/*
 * BeamData stores the settings of one beam property: beam type, material, section, meshing and
 * reinforced-concrete design data. When staging is switched on, each numeric property can be
 * multiplied by a per-stage factor. Every constructor calls init, which creates the stage-factor
 * dictionary and, when a project is given, subscribes to that project's stage-collection events.
 * restoreDefaults fills the values in the project's units, and fromXML and toXML load and save the
 * same fields by key name. ConvertToUnit rescales stored values when units change.
 * AllowedStageFactorEntries and buildTree use the beam type and the plastic, weight and pretension
 * flags to choose which fields are offered for staging or editing.
 */
#region

using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;

using UnitType = LORRAVIA.Unit.UnitType;
using RFC_Scripting.StageFactors;
using RFC_Scripting.StageFactors;

#endregion

namespace LORRAVIA {
    public class BeamData : PropertyData, IStageFactorContainer<BeamStageFactors>, IRFCProperty, IImportableProperty,
        IStageFactorScriptingHandler, ICanRestoreDefaults {

        #region Beam Props
        
        /// <summary>
        /// Palette of four opaque colours, all with alpha 255, exposed to callers through
        /// DEFAULT_COLOURS.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[] {
            Color.FromArgb(255, 181, 233, 40),
            Color.FromArgb(255, 87, 113, 16),
            Color.FromArgb(255, 59, 154, 40),
            Color.FromArgb(255, 29, 86, 18)
            };

        /// <summary>
        /// Hands out the static array through the IReadOnlyList interface, so every caller sees the
        /// same four entries in the same order.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }

        public static double BLEND_MAX_FACTOR { get { return 0.7; } }
        public static double BLEND_STEP_SIZE { get { return 0.2; } }

        #endregion

        #region Data Members

        // Define Data
        // Analysis, BeamType, SupportType, Other
        private bool _isStaged;
        /// <summary>
        /// Selects the STANDARD or TRUSS branch in AllowedStageFactorEntries and is written to XML
        /// as its integer value.
        /// </summary>
        private BeamType _beamType;
        /// <summary>
        /// Master switch for staging: while it is false, IsStagedOn returns false and every
        /// *AtStage method returns the plain base value.
        /// </summary>
        private bool _stageProperties;
        
        // Material Properties
        // Elastic, ElementFormulation
        private BeamElementFormulation _elementFormulation;
        /// <summary>
        /// Stored in the project's current pressure units; ConvertToUnit rescales it, and
        /// restoreDefaults seeds it through the units object.
        /// </summary>
        private double _modulus;
        private double _poissonRatio;

        // Plastic
        private bool _isPlasticMaterial;
        /// <summary>
        /// The plastic strengths are offered for staging only while IsPlasticMaterial is true, and
        /// shear strength only for the STANDARD beam type.
        /// </summary>
        private double _shearStrength;
        private double _peakCompressiveStrength;
        private double _residualCompressiveStrength;
        private double _peakTensileStrength;
        private double _residualTensileStrength;
        
        // Section Properties
        // Standard, Common, Truss
        private double _area;
        /// <summary>
        /// ImMinAtStage scales _iMin by the Standard_MomentInertiaY factor, and IMaxAtStage scales
        /// _iMax by the Z factor.
        /// </summary>
        private double _iMin;
        private double _iMax;
        /// <summary>
        /// Controls whether UnitWeight appears in buildTree and whether "Common : Unit Weight" is
        /// offered for staging.
        /// </summary>
        private bool _weightInAnalysis;
        private double _unitWeight;
        /// <summary>
        /// Controls whether PreTensioningForce appears in buildTree and whether "Common :
        /// Pretension Force" is offered for staging.
        /// </summary>
        private bool _preTensioning;
        private double _preTensioningForce;
        private bool _meshConforming;
        /// <summary>
        /// Created by restoreDefaults and replaced by a clone in copyProperties. fromXML loads into
        /// the existing instance, so this field must already hold an object before a load that
        /// contains the element.
        /// </summary>
        private ReinforcedConcreteBeam _rcBeam;

        #endregion

        #region Constructors

        /// <summary>
        /// Only init runs here, so fields keep their type defaults (zero, false, null) until
        /// restoreDefaults, fromXML or copyProperties assigns them.
        /// </summary>
        public BeamData(IStagedProject project, string name, Color colour) : base(name, colour, "Beam", project) {
            init();
        }

        /// <summary>
        /// The new object subscribes to the given project's events through init, which need not be
        /// the project of other. Only after that does copyFrom bring over other's values.
        /// </summary>
        public BeamData(BeamData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project) {
            init();
            copyFrom(other);
        }

        /// <summary>
        /// Uses the fixed name "Beam" and leaves colour to the base class's overload.
        /// </summary>
        public BeamData(IStagedProject project) : base("Beam", project) {
            init();
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Must run exactly once per instance: a second call would create a fresh stage dictionary
        /// and subscribe the same handlers to the project again. With a null project nothing is
        /// subscribed, so this object never hears of stage changes.
        /// </summary>
        private void init() {
            allowedStageFactorEntries = new List<string>();

            FileLabel = FileLabelString;

            // The dictionary is tied to the project and is given a new BeamStageFactors instance.
            // That instance is replaced wholesale by copyProperties and is cleared and refilled by
            // fromXML.
            StageFactors = new StageDictionary<BeamStageFactors>(StagedProject, new BeamStageFactors());

            if (StagedProject != null) {
                this.StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                this.StagedProject.Stages.CollectionChanged += OnStagesChanged;

                // Lets the project ask this property for an undoable action before its stage
                // collection changes; the action is built by
                // GeneratePreActionForStageCollectionChange.
                this.StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }
        }

        /// <summary>
        /// Pack-style resource path to the icon, returned unchanged whatever the object's state.
        /// </summary>
        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/beam.ico";
        }

        /// <summary>
        /// Fixed label assigned to FileLabel in init.
        /// </summary>
        private string FileLabelString {
            get { return "Beam Property"; }
        }

        #endregion

        #region Public Props/Funcs

        /// <summary>
        /// True only when the stage is non-null, StageProperties is on and the dictionary reports
        /// the stage as part of the project. Example: with Modulus 30000 and a Young's modulus
        /// factor of 0.5 at stage s, ModulusAtStage gives 15000; with StageProperties off it gives
        /// 30000.
        /// </summary>
        protected bool IsStagedOn(Stage s) {
            return s != null && this.StageProperties && this.StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// Plain flag with no change notification, unlike the other properties. IsStagedOn does not
        /// read it, but restoreDefaults, copyProperties and the XML methods do.
        /// </summary>
        public bool IsStaged {
            get { return _isStaged; }
            set { _isStaged = value; }
        }

        #endregion

        #region IStageFactorContainer<BeamStageFactors>

        /// <summary>
        /// Tells generic stage-factor code which factor class this container holds.
        /// </summary>
        public Type StageFactorType {
            get { return typeof(BeamStageFactors); }
        }

        /// <summary>
        /// Builds a new dictionary on every read, keyed by the UI stage number that
        /// StageIndexConverter derives from the project's model index. Entries are added in
        /// OrderedStageValues order, so if two stages map to the same UI number, the later one
        /// overwrites the earlier.
        /// </summary>
        public Dictionary<int, StageableValues> DefinedStageFactors {
            get {
                Dictionary<int, StageableValues> retVal = new Dictionary<int, StageableValues>();

                foreach (KeyValuePair<Stage, BeamStageFactors> kv in StageFactors.OrderedStageValues())
                {
                    retVal[StageIndexConverter.GetUIStageFromModelStage(this.StagedProject.getIndex(kv.Key))] = kv.Value;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Stage numbers are one-based here; the check is delegated to the absolute-range version.
        /// </summary>
        public bool CheckForValidStage(int stageNumBaseOne, out string log) {
            return CheckForValidStage_Absolute(stageNumBaseOne, out log);
        }

        /// <summary>
        /// Accepts 1 through NumStages inclusive and leaves log empty on success. Example: with 4
        /// stages, 0 and 5 fail with the message while 1 to 4 pass; with 0 stages every number
        /// fails.
        /// </summary>
        private bool CheckForValidStage_Absolute(int stageNumBaseOne, out string log) {
            log = "";
            if (stageNumBaseOne < 1 || stageNumBaseOne > this.StagedProject.NumStages) {
                log = string.Format("Stage not in the valid range. Stage must be between 1 and {0} inclusive.", this.StagedProject.NumStages);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared backing list: every get clears and refills it, so a list handed out earlier
        /// changes on the next read, and anything assigned through the setter is discarded at the
        /// next get.
        /// </summary>
        private List<string> allowedStageFactorEntries = new List<string>();
        public List<String> AllowedStageFactorEntries
        {
            get
            {
                // Example: a TRUSS beam, plastic, with weight off and pretension on gives Stage,
                // Young's modulus, Poisson's ratio, Area, the four strengths and Pretension Force,
                // nine entries in all. A beam type other than STANDARD or TRUSS gets only Stage
                // plus the weight and pretension entries.
                allowedStageFactorEntries.Clear();
                allowedStageFactorEntries.Add("Other : Stage");

                // STANDARD adds the two moments of inertia and, when plastic, shear strength on
                // top of the entries a truss gets.
                if (this.BeamType.Equals(LORRAVIA.BeamType.STANDARD))
                {
                    allowedStageFactorEntries.Add("Common : Young's Modulus");
                    allowedStageFactorEntries.Add("Common : Poisson's Ratio");
                    allowedStageFactorEntries.Add("Common : Area");
                    allowedStageFactorEntries.Add("Standard : Moment Inertia (y)");
                    allowedStageFactorEntries.Add("Standard : Moment Inertia (z)");
                    if (this.IsPlasticMaterial)
                    {
                        allowedStageFactorEntries.Add("Standard : Shear Strength");
                        allowedStageFactorEntries.Add("Common : Compressive Strength (peak)");
                        allowedStageFactorEntries.Add("Common : Compressive Strength (residual)");
                        allowedStageFactorEntries.Add("Common : Tensile Strength (peak)");
                        allowedStageFactorEntries.Add("Common : Tensile Strength (residual)");
                    }
                }
                else if (this.BeamType.Equals(LORRAVIA.BeamType.TRUSS))
                {
                    allowedStageFactorEntries.Add("Common : Young's Modulus");
                    allowedStageFactorEntries.Add("Common : Poisson's Ratio");
                    allowedStageFactorEntries.Add("Common : Area");
                    if (this.IsPlasticMaterial)
                    {
                        allowedStageFactorEntries.Add("Common : Compressive Strength (peak)");
                        allowedStageFactorEntries.Add("Common : Compressive Strength (residual)");
                        allowedStageFactorEntries.Add("Common : Tensile Strength (peak)");
                        allowedStageFactorEntries.Add("Common : Tensile Strength (residual)");
                    }
                }

                // Stageable for all Beam types
                if (this.WeightInAnalysis)
                {
                    allowedStageFactorEntries.Add("Common : Unit Weight");     
                }
                if (this.PreTensioning)
                {
                    allowedStageFactorEntries.Add("Common : Pretension Force");
                }

                return this.allowedStageFactorEntries;

            }
            set { this.allowedStageFactorEntries = value; }
        }

        #endregion
        
        #region Analysis Props/Funcs

        /// <summary>
        /// Raises two notifications on a change: one carrying the old and new type, and
        /// "BeamTypeProps" without values, for listeners whose visible fields depend on the type.
        /// Assigning the current value raises nothing.
        /// </summary>
        [DisplayProperty("Beam Type", "BeamType"), ComboProperty(typeof(BeamType))]
        public BeamType BeamType {
            get { return _beamType; }
            set {
                if (_beamType != value) {
                    var old = _beamType;
                    _beamType = value;
                    RaisePropertyChanged("BeamType", old, value);
                    RaisePropertyChanged("BeamTypeProps");
                }
            }
        }

        /// <summary>
        /// Turning this on or off changes the result of every *AtStage method at once, through
        /// IsStagedOn.
        /// </summary>
        [DisplayProperty("Stage Beam Properties", "StageProperties")]
        public bool StageProperties {
            get { return _stageProperties; }
            set {
                if (_stageProperties != value) {
                    var old = _stageProperties;
                    _stageProperties = value;
                    RaisePropertyChanged("StageProperties", old, value);
                }
            }
        }

        /// <summary>
        /// Publicly settable. copyProperties replaces it with a newly constructed dictionary, and
        /// fromXML clears and refills the existing one.
        /// </summary>
        public StageDictionary<BeamStageFactors> StageFactors { get; set; }

        #endregion

        #region Material Props/Funcs

        /// <summary>
        /// Stored as an enum and written to XML as an integer; restoreDefaults sets TIMOSHENKO.
        /// </summary>
        [DisplayProperty("Element Formulation", "ElementFormulation"), ComboProperty(typeof(BeamElementFormulation))]
        public BeamElementFormulation ElementFormulation {
            get { return _elementFormulation; }
            set {
                if (_elementFormulation != value) {
                    var old = _elementFormulation;
                    _elementFormulation = value;
                    RaisePropertyChanged("ElementFormulation", old, value);
                }
            }
        }

        /// <summary>
        /// Every *AtStage method follows this pattern: the base value when not staged on s,
        /// otherwise the base value times that stage's factor for the property.
        /// </summary>
        public double ModulusAtStage(Stage s) {
            if (!IsStagedOn(s)) return _modulus;

            return _modulus * this.StageFactors[s].Common_YoungsModulus;
        }

        /// <summary>
        /// The "[0,inf)" range is only attribute metadata; the setter stores any double it is given
        /// and notifies only when the value differs.
        /// </summary>
        [DisplayProperty("Young's Modulus", "[0,inf)", UnitType.PRESSURE, "Modulus")]
        public double Modulus {
            get { return _modulus; }
            set {
                if (_modulus != value) {
                    var old = _modulus;
                    _modulus = value;
                    RaisePropertyChanged("Modulus", old, value);
                }
            }
        }

        /// <summary>
        /// Poisson's ratio is also scaled multiplicatively, e.g. 0.2 with a factor of 1.25 gives
        /// 0.25 at that stage.
        /// </summary>
        public double PoissonRatioAtStage(Stage s) {
            if (!IsStagedOn(s)) return _poissonRatio;

            return _poissonRatio * this.StageFactors[s].Common_PoissonsRatio;
        }

        [DisplayProperty("Poisson's Ratio", "PoissonRatio")]
        public double PoissonRatio {
            get { return _poissonRatio; }
            set {
                if (_poissonRatio != value) {
                    var old = _poissonRatio;
                    _poissonRatio = value;
                    RaisePropertyChanged("PoissonRatio", old, value);
                }
            }
        }

        /// <summary>
        /// Stored as a bool but presented through the eIsPlasticMaterial combo. Changing it alters
        /// the stage-factor list and the tree built by buildTree.
        /// </summary>
        [DisplayProperty("Material Type", "IsPlasticMaterial"), ComboProperty(typeof(eIsPlasticMaterial))]
        public bool IsPlasticMaterial {
            get { return _isPlasticMaterial; }
            set {
                if (_isPlasticMaterial != value) {
                    var old = _isPlasticMaterial;
                    _isPlasticMaterial = value;
                    RaisePropertyChanged("IsPlasticMaterial", old, value);
                }
            }
        }

        /// <summary>
        /// Inverse view of IsPlasticMaterial; the setter goes through that property, so listeners
        /// see a change named "IsPlasticMaterial", not "IsElastic".
        /// </summary>
        public bool IsElastic {
            get { return !_isPlasticMaterial; }
            set { IsPlasticMaterial = !value; }
        }

        /// <summary>
        /// Uses the Standard_ShearStrength factor, the only strength factor prefixed Standard
        /// rather than Common.
        /// </summary>
        public double ShearStrengthAtStage(Stage s) {
            if (!IsStagedOn(s)) return _shearStrength;

            return _shearStrength * this.StageFactors[s].Standard_ShearStrength;
        }


        [DisplayProperty("Shear Strength", "[0,inf)", UnitType.PRESSURE, "ShearStrength")]
        public double ShearStrength {
            get { return _shearStrength; }
            set {
                if (_shearStrength != value) {
                    var old = _shearStrength;
                    _shearStrength = value;
                    RaisePropertyChanged("ShearStrength", old, value);
                }
            }
        }

        /// <summary>
        /// Scaled by Common_CompressiveStrengthPeak when staged on s.
        /// </summary>
        public double PeakCompressiveStrengthAtStage(Stage s) {
            if (!IsStagedOn(s)) return _peakCompressiveStrength;

            return _peakCompressiveStrength * this.StageFactors[s].Common_CompressiveStrengthPeak;
        }


        [DisplayProperty("Compressive Strength (peak)", "[0,inf)", UnitType.PRESSURE, "PeakCompressiveStrength")]
        public double PeakCompressiveStrength {
            get { return _peakCompressiveStrength; }
            set {
                if (_peakCompressiveStrength != value) {
                    var old = _peakCompressiveStrength;
                    _peakCompressiveStrength = value;
                    RaisePropertyChanged("PeakCompressiveStrength", old, value);
                }
            }
        }

        /// <summary>
        /// Scaled by Common_CompressiveStrengthResidual when staged on s.
        /// </summary>
        public double ResidualCompressiveStrengthAtStage(Stage s) {
            if (!IsStagedOn(s)) return _residualCompressiveStrength;

            return _residualCompressiveStrength * this.StageFactors[s].Common_CompressiveStrengthResidual;
        }


        [DisplayProperty("Compressive Strength (residual)", "[0,inf)", UnitType.PRESSURE, "ResidualCompressiveStrength")]
        public double ResidualCompressiveStrength {
            get { return _residualCompressiveStrength; }
            set {
                if (_residualCompressiveStrength != value) {
                    var old = _residualCompressiveStrength;
                    _residualCompressiveStrength = value;
                    RaisePropertyChanged("ResidualCompressiveStrength", old, value);
                }
            }
        }

        /// <summary>
        /// Scaled by Common_TensileStrengthPeak when staged on s.
        /// </summary>
        public double PeakTensileStrengthAtStage(Stage s) {
            if (!IsStagedOn(s)) return _peakTensileStrength;

            return _peakTensileStrength * this.StageFactors[s].Common_TensileStrengthPeak;
        }


        [DisplayProperty("Tensile Strength (peak)", UnitType.PRESSURE, "[0,inf)")]
        public double PeakTensileStrength {
            get { return _peakTensileStrength; }
            set {
                if (_peakTensileStrength != value) {
                    var old = _peakTensileStrength;
                    _peakTensileStrength = value;
                    RaisePropertyChanged("PeakTensileStrength", old, value);
                }
            }
        }

        /// <summary>
        /// Scaled by Common_TensileStrengthResidual when staged on s; a base value of 0, the
        /// default, stays 0 whatever the factor.
        /// </summary>
        public double ResidualTensileStrengthAtStage(Stage s) {
            if (!IsStagedOn(s)) return _residualTensileStrength;

            return _residualTensileStrength * this.StageFactors[s].Common_TensileStrengthResidual;
        }


        [DisplayProperty("Tensile Strength (residual)", "[0,inf)", UnitType.PRESSURE, "ResidualTensileStrength")]
        public double ResidualTensileStrength {
            get { return _residualTensileStrength; }
            set {
                if (_residualTensileStrength != value) {
                    var old = _residualTensileStrength;
                    _residualTensileStrength = value;
                    RaisePropertyChanged("ResidualTensileStrength", old, value);
                }
            }
        }

        #endregion

        #region Section Props/Funcs

        /// <summary>
        /// The area factor is Common, so it applies to both STANDARD and TRUSS beams.
        /// </summary>
        public double AreaAtStage(Stage s) {
            if (!IsStagedOn(s)) return _area;

            return _area * this.StageFactors[s].Common_Area;
        }


        [DisplayProperty("Area", "[0,inf)", UnitType.AREA, "Area")]
        public double Area {
            get { return _area; }
            set {
                if (_area != value) {
                    var old = _area;
                    _area = value;
                    RaisePropertyChanged("Area", old, value);
                }
            }
        }


        /// <summary>
        /// I-min pairs with the Y-axis inertia factor; IMaxAtStage below pairs I-max with the
        /// Z-axis factor.
        /// </summary>
        public double IMinAtStage(Stage s) {
            if (!IsStagedOn(s)) return _iMin;

            return _iMin * this.StageFactors[s].Standard_MomentInertiaY;
        }

        [DisplayProperty("I-min", "[0,inf)", UnitType.MOMENT_OF_INERTIA, "IMin")]
        public double IMin {
            get { return _iMin; }
            set {
                if (_iMin != value) {
                    var old = _iMin;
                    _iMin = value;
                    RaisePropertyChanged("IMin", old, value);
                }
            }
        }

        public double IMaxAtStage(Stage s) {
            if (!IsStagedOn(s)) return _iMax;

            return _iMax * this.StageFactors[s].Standard_MomentInertiaZ;
        }


        [DisplayProperty("I-max", "[0,inf)", UnitType.MOMENT_OF_INERTIA, "IMax")]
        public double IMax {
            get { return _iMax; }
            set {
                if (_iMax != value) {
                    var old = _iMax;
                    _iMax = value;
                    RaisePropertyChanged("IMax", old, value);
                }
            }
        }

        [DisplayProperty("Use Weight in Analysis", "WeightInAnalysis")]
        public bool WeightInAnalysis {
            get { return _weightInAnalysis; }
            set {
                if (_weightInAnalysis != value) {
                    var old = _weightInAnalysis;
                    _weightInAnalysis = value;
                    RaisePropertyChanged("WeightInAnalysis", old, value);
                }
            }
        }

        /// <summary>
        /// Returns the staged unit weight whether or not WeightInAnalysis is set; that flag only
        /// affects the list of stageable entries and the tree.
        /// </summary>
        public double UnitWeightAtStage(Stage s) {
            if (!IsStagedOn(s)) return _unitWeight;

            return _unitWeight * this.StageFactors[s].Common_UnitWeight;
        }


        [DisplayProperty("Unit Weight", "[0,inf)", UnitType.UNIT_WEIGHT, "UnitWeight")]
        public double UnitWeight {
            get { return _unitWeight; }
            set {
                if (_unitWeight != value) {
                    var old = _unitWeight;
                    _unitWeight = value;
                    RaisePropertyChanged("UnitWeight", old, value);
                }
            }
        }

        [DisplayProperty("Pre-Tensioning", "PreTensioning")]
        public bool PreTensioning {
            get { return _preTensioning; }
            set {
                if (_preTensioning != value) {
                    var old = _preTensioning;
                    _preTensioning = value;
                    RaisePropertyChanged("PreTensioning", old, value);
                }
            }
        }

        /// <summary>
        /// Stored in force units and rescaled by ConvertToUnit; restoreDefaults seeds it with 0
        /// through the units object.
        /// </summary>
        [DisplayProperty("Pre-Tensioning Force", "[0,inf)", UnitType.FORCE, "PreTensioningForce")]
        public double PreTensioningForce {
            get { return _preTensioningForce; }
            set {
                if (_preTensioningForce != value) {
                    var old = _preTensioningForce;
                    _preTensioningForce = value;
                    RaisePropertyChanged("PreTensioningForce", old, value);
                }
            }
        }
            
            #endregion

        #region Mesh Props/Funcs

        /// <summary>
        /// Geometry Mesh Conforming.
        /// </summary>
        public bool MeshConforming {
            // restoreDefaults and copyProperties assign this through the property, so both can
            // raise a MeshConforming notification.
            get { return _meshConforming; }
            set {
                if (_meshConforming != value) {
                    var old = _meshConforming;
                    _meshConforming = value;
                    RaisePropertyChanged("MeshConforming", old, value);
                }
            }
        }

        #endregion

        #region RC Beam Props/Funcs

        /// <summary>
        /// Reinforced concrete beam design properties
        /// </summary>
        public ReinforcedConcreteBeam RCBeam {
            // Compares by reference, so assigning a different object with equal contents still
            // notifies. The notification name is "Reinforced concrete beam", not the property
            // name.
            get { return _rcBeam; }
            set {
                if (!ReferenceEquals(_rcBeam, value)) {
                    var old = _rcBeam;
                    _rcBeam = value;
                    RaisePropertyChanged("Reinforced concrete beam", old, value);
                }
            }
        }

        #endregion

        #region Restore Defaults Methods

        /// <summary>
        /// Uses the project's units, so StagedProject must be non-null here.
        /// </summary>
        public void restore_defaults()
        {
            restoreDefaults(StagedProject.GetUnits());
        }

        /// <summary>
        /// Most fields are written directly, so no change notifications fire for them; only
        /// BeamType and MeshConforming go through setters and notify when their value changes.
        /// StageFactors is left as it is.
        /// </summary>
        public void restoreDefaults(Units units) {
            // Analysis
            this._isStaged = false;
            this.BeamType = BeamType.STANDARD;
            this._stageProperties = false;

            // Material Properties
            this._elementFormulation = BeamElementFormulation.TIMOSHENKO;
            // Default modulus is 30000 passed through the units object, so the stored number
            // follows the project's pressure units.
            this._modulus = units.convert_pressure(30000, 0);;   //3.0E4...
            this._poissonRatio = 0.2;

            // Plastic
            this._isPlasticMaterial = false;

            this._shearStrength = units.convert_pressure(5, 1);                                 //5E3...
            this._peakCompressiveStrength = units.convert_pressure(35, 1);                      //3.5E4...
            this._residualCompressiveStrength = units.convert_pressure(5, 1);                   //5E3...
            this._peakTensileStrength = units.convert_pressure(5, 1);                           //5E3...
            this._residualTensileStrength = units.convert_pressure(0, 1);
            
            // Section Properties
            this._area = units.convert_area(0.5, 3);                                            //0.5...
            // I-min and I-max receive the same default, so a fresh beam has equal moments of
            // inertia.
            this._iMin = units.convert_moment_of_inertia(8.3e-5, 8);
            this._iMax = units.convert_moment_of_inertia(8.3e-5, 8);
            this._weightInAnalysis = false;
            this._unitWeight = units.convert_unit_weight(0.02, 4);                              //0.02...
            this._preTensioning = false;
            this._preTensioningForce = units.convert_force(0, 1);

            // Mesh
            MeshConforming = true;

            // Reinforced beam design
            this._rcBeam = new ReinforcedConcreteBeam();
            this._rcBeam.restoreDefaults(units);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// The clone is built with the same project, so it subscribes to that project's stage
        /// events alongside the original.
        /// </summary>
        public override object Clone() {
            return new BeamData(this, StagedProject);
        }

        /// <summary>
        /// other must be a BeamData: the as cast yields null otherwise, and the first property read
        /// then throws.
        /// </summary>
        public override void copyProperties(PropertyData other) {
            var rhs = other as BeamData;

            _isStaged = rhs.IsStaged;
            // BeamType and MeshConforming are assigned through setters and may notify; every other
            // field is copied directly without notification.
            BeamType = rhs.BeamType;
            _stageProperties = rhs.StageProperties;

            // A new dictionary instance is constructed from rhs's, so later additions to one
            // object's dictionary object are not seen by the other.
            this.StageFactors = new StageDictionary<BeamStageFactors>(rhs.StageFactors);

            _elementFormulation = rhs.ElementFormulation;
            _modulus = rhs.Modulus;
            _poissonRatio = rhs.PoissonRatio;
            _isPlasticMaterial = rhs.IsPlasticMaterial;
            _shearStrength = rhs.ShearStrength;
            _peakCompressiveStrength = rhs.PeakCompressiveStrength;
            _residualCompressiveStrength = rhs.ResidualCompressiveStrength;
            _peakTensileStrength = rhs.PeakTensileStrength;
            _residualTensileStrength = rhs.ResidualTensileStrength;
            _area = rhs.Area;
            _iMin = rhs.IMin;
            _iMax = rhs.IMax;
            _weightInAnalysis = rhs.WeightInAnalysis;
            _unitWeight = rhs.UnitWeight;
            _preTensioning = rhs.PreTensioning;
            _preTensioningForce = rhs.PreTensioningForce;
            MeshConforming = rhs.MeshConforming;

            // rhs.RCBeam must be non-null; this object receives a clone rather than sharing rhs's
            // instance.
            _rcBeam = rhs.RCBeam.clone();
        }

        /// <summary>
        /// Subscribed in init; it does nothing here, and subclasses can override it to react before
        /// the stage collection changes.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) {
        }

        /// <summary>
        /// Fixed type name, independent of the instance's Name.
        /// </summary>
        public string DisplayNameOfType => "Beam";

        /// <summary>
        /// Subscribed in init to the project's Stages.CollectionChanged; it does nothing here, and
        /// subclasses can override it.
        /// </summary>
        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args) {
        }

        /// <summary>
        /// Builds the undoable action that updates this object's stage factors for the given
        /// collection change; the project reaches it through the generator hooked in init.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new UpdateStageFactorsForStageCollectionChangeAction<BeamStageFactors>(this, args);
        }

        #endregion

        /// <summary>
        /// Base data is read first. Each field read passes the field's current value as the default
        /// argument, and enum fields are read as integers and cast back.
        /// </summary>
        public override void fromXML(XObjectElement xBeamData, XDocumentWithMetadata xDoc) {
            base.fromXML(xBeamData, xDoc);

            //Since 4.2.0
            this._isStaged = xBeamData.Item("IsStaged", this._isStaged);

            //BeamAnalysisProperties
            this._beamType = (BeamType)xBeamData.Item("BeamType", (int)this._beamType);
            this._stageProperties = xBeamData.Item("StageProperties", this._stageProperties);
            this._elementFormulation = (BeamElementFormulation)xBeamData.Item("ElementFormulation", (int)this._elementFormulation);

            // Existing factors are discarded before loading, so the dictionary afterwards holds
            // only what this element supplies.
            this.StageFactors.Clear();

            int beamStageFactorsCount = xBeamData.Item("BeamStageFactorsCount", 0);
            XObjectElement beamStageFactors = xBeamData.ObjectElement("BeamStageFactors");
            if (beamStageFactors != null) {
                // Each child is expected to contain a "Factor" element; "one_beamstagefactor" is
                // tried as a fallback name, and children with neither are skipped.
                foreach (XObjectElement xKVP in beamStageFactors.ObjectElements()) {
                    BeamStageFactors newBeamSF = new BeamStageFactors();

                    XObjectElement xBeamSF = xKVP.ObjectElement("Factor");

                    //If version 4.0.0
                    if (xBeamSF == null)
                        xBeamSF = xKVP.ObjectElement("one_beamstagefactor");

                    if (xBeamSF != null) {
                        newBeamSF.fromXML(xBeamSF, xDoc);

                        // The key is the Stage that the factor's own fromXML restored, because
                        // toXML writes no separate key element.
                        this.StageFactors.Add(newBeamSF.Stage, newBeamSF);
                    }
                }
            }

            //BeamMaterialProperties
            this._modulus = xBeamData.Item("Modulus", this._modulus);
            this._poissonRatio = xBeamData.Item("PoissonRatio", this._poissonRatio);

            this._isPlasticMaterial = xBeamData.Item("IsPlasticMaterial", this._isPlasticMaterial);
            this._shearStrength = xBeamData.Item("ShearStrength", this._shearStrength);
            this._peakCompressiveStrength = xBeamData.Item("PeakCompressiveStrength", this._peakCompressiveStrength);
            this._residualCompressiveStrength = xBeamData.Item("ResidualCompressiveStrength", this._residualCompressiveStrength);
            this._peakTensileStrength = xBeamData.Item("PeakTensileStrength", this._peakTensileStrength);
            this._residualTensileStrength = xBeamData.Item("ResidualTensileStrength", this._residualTensileStrength);

            //BeamSectionProperties
            this._area = xBeamData.Item("Area", this._area);
            this._iMin = xBeamData.Item("IMin", this._iMin);
            this._iMax = xBeamData.Item("IMax", this._iMax);
            this._weightInAnalysis = xBeamData.Item("WeightInAnalysis", this._weightInAnalysis);
            this._unitWeight = xBeamData.Item("UnitWeight", this._unitWeight);
            this._preTensioning = xBeamData.Item("PreTensioning", this._preTensioning);
            this._preTensioningForce = xBeamData.Item("PreTensioningForce", this._preTensioningForce);

            //BeamMesh
            this._meshConforming = xBeamData.Item("MeshConforming", this._meshConforming);

            // Loads into the existing reinforced-concrete object only when its element is present;
            // otherwise the current object keeps its values.
            XObjectElement xReinforcedBeam = xBeamData.ObjectElement("ReinforcedConcreteBeam");
            if (xReinforcedBeam != null) {
                this._rcBeam.fromXML(xReinforcedBeam, xDoc);
            }
        }

        /// <summary>
        /// Field names written here must match the keys read in fromXML; a renamed key on one side
        /// leaves that field at its prior value on load.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBeamData, XDocumentWithMetadata xDoc) {
            base.toXML(xBeamData, xDoc);

            //BeamAnalysisProperties
            xBeamData.Item("IsStaged", this._isStaged);
            xBeamData.Item("BeamType", (int)this._beamType);
            xBeamData.Item("StageProperties", this._stageProperties);

            // The count is written before the list, and factors are written in OrderedStageValues
            // order, each inside a "StageFactor" wrapper whose "Factor" child is what fromXML
            // looks up.
            xBeamData.Item("BeamStageFactorsCount", this.StageFactors.Count);
            XObjectElement xBeamStageFactorList = new XObjectElement("BeamStageFactors", typeof(Dictionary<Stage, BeamStageFactors>));
            foreach (KeyValuePair<Stage, BeamStageFactors> kv in this.StageFactors.OrderedStageValues()) {
                XObjectElement xBeamStageFactorListKVP = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, BeamStageFactors>));
                xBeamStageFactorListKVP.Add(kv.Value.toXML(new XObjectElement("Factor", typeof(BeamStageFactors)), xDoc));

                xBeamStageFactorList.Add(xBeamStageFactorListKVP);
            }
            xBeamData.Add(xBeamStageFactorList);

            xBeamData.Item("ElementFormulation", (int)this._elementFormulation);
            //BeamMaterialProperties
            xBeamData.Item("Modulus", this._modulus);
            xBeamData.Item("PoissonRatio", this._poissonRatio);

            xBeamData.Item("IsPlasticMaterial", this._isPlasticMaterial);
            xBeamData.Item("ShearStrength", this._shearStrength);
            xBeamData.Item("PeakCompressiveStrength", this._peakCompressiveStrength);
            xBeamData.Item("ResidualCompressiveStrength", this._residualCompressiveStrength);
            xBeamData.Item("PeakTensileStrength", this._peakTensileStrength);
            xBeamData.Item("ResidualTensileStrength", this._residualTensileStrength);

            //BeamSectionProperties
            xBeamData.Item("Area", this._area);
            xBeamData.Item("IMin", this._iMin);
            xBeamData.Item("IMax", this._iMax);
            xBeamData.Item("WeightInAnalysis", this._weightInAnalysis);
            xBeamData.Item("UnitWeight", this._unitWeight);
            xBeamData.Item("PreTensioning", this._preTensioning);
            xBeamData.Item("PreTensioningForce", this._preTensioningForce);

            //BeamMesh
            xBeamData.Item("MeshConforming", this._meshConforming);
            // The element name "ReinforcedConcreteBeam" matches the name fromXML searches for;
            // _rcBeam must be non-null when saving.
            xBeamData.Add(this._rcBeam.toXML(new XObjectElement("ReinforcedConcreteBeam", this._rcBeam.GetType()), xDoc));

            return xBeamData;
        }

        /// <summary>
        /// Goes through the setters, so each value that changes raises a notification. Poisson's
        /// ratio and the stage factors are multipliers without units and are left as they are.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            // Material Properties
            this.Modulus = Units.SpecialConversions(this._modulus, oldUnit, newUnit, UnitType.PRESSURE, 3);
            this.ShearStrength = Units.SpecialConversions(this._shearStrength, oldUnit, newUnit, UnitType.PRESSURE, 3);
            this.PeakCompressiveStrength = Units.SpecialConversions(this._peakCompressiveStrength, oldUnit, newUnit, UnitType.PRESSURE, 3);
            this.ResidualCompressiveStrength = Units.SpecialConversions(this._residualCompressiveStrength, oldUnit, newUnit, UnitType.PRESSURE, 3);
            this.PeakTensileStrength = Units.SpecialConversions(this._peakTensileStrength, oldUnit, newUnit, UnitType.PRESSURE, 3);
            this.ResidualTensileStrength = Units.SpecialConversions(this._residualTensileStrength, oldUnit, newUnit, UnitType.PRESSURE, 3);

            // Section Properties
            this.Area = Units.SpecialConversions(this._area, oldUnit, newUnit, UnitType.AREA, 3);
            // The moment-of-inertia conversions pass 7 as the last argument where every other
            // conversion passes 3.
            this.IMin = Units.SpecialConversions(this._iMin, oldUnit, newUnit, UnitType.MOMENT_OF_INERTIA, 7);
            this.IMax = Units.SpecialConversions(this._iMax, oldUnit, newUnit, UnitType.MOMENT_OF_INERTIA, 7);
            this.UnitWeight = Units.SpecialConversions(this._unitWeight, oldUnit, newUnit, UnitType.UNIT_WEIGHT, 3);
            this.PreTensioningForce = Units.SpecialConversions(this._preTensioningForce, oldUnit, newUnit, UnitType.FORCE, 3);
        }

        #region Build tree

        /// <summary>
        /// Nodes are added only for the flags as they are now, so the tree has to be rebuilt after
        /// the plastic, weight or pretension flags change. Example: elastic, weight on and
        /// pretension off gives 14 nodes.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj) {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // Name is filtered to the dialog only, and Colour to both the info viewer and the
            // dialog; every other node uses the NONE filter.
            tree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.DIALOG);
            tree.AddNodeToRoot("Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.INFOVIEWER, eRFCPropertyTreeFilters.DIALOG));
            tree.AddNodeToRoot("BeamType", eRFCPropertyTreeFilters.NONE);

            tree.AddNodeToRoot("Modulus", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("PoissonRatio", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("IsPlasticMaterial", eRFCPropertyTreeFilters.NONE);
            if (this.IsPlasticMaterial) {
                tree.AddNodeToRoot("PeakCompressiveStrength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ResidualCompressiveStrength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("PeakTensileStrength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ResidualTensileStrength", eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeToRoot("StageProperties", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("Area", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("IMin", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("IMax", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("WeightInAnalysis", eRFCPropertyTreeFilters.NONE);
            if (this.WeightInAnalysis) {
                tree.AddNodeToRoot("UnitWeight", eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeToRoot("PreTensioning", eRFCPropertyTreeFilters.NONE);
            if (this.PreTensioning) {
                tree.AddNodeToRoot("PreTensioningForce", eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeToRoot("ElementFormulation", eRFCPropertyTreeFilters.NONE);

            return tree;
        }

        #endregion
    }
}
