/*
 * Holds the editable settings of a pile or forepole support property: stiffnesses, base values,
 * skin-resistance parameters for one of three models, and an optional applied force or
 * displacement. Each scalar has a plain value and an AtStage variant. The AtStage variant
 * multiplies the value by the matching per-stage factor in StageFactors when StageProperties is on
 * and a stage is given. Setters raise change notifications only when the value differs, while
 * restoreDefaults, fromXML and most of copyProperties write fields directly. The selected
 * skin-resistance type and the force and cutoff flags decide both which stage-factor entries are
 * allowed and which nodes buildTree shows. State is saved by toXML and read back by fromXML under
 * matching keys, and ConvertToUnit rescales the unit-bearing values when the project's units
 * change.
 */
using devDept.Geometry;
using LORRAVIA.StageFactors;
using LORRAVIA.Unit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using RFC_Scripting.StageFactors;

namespace LORRAVIA
{
    /// <summary>
    /// Its stage factor type is PFPStageFactors, which StageFactorType also reports to scripting.
    /// </summary>
    public class PFPData : PropertyData, IStageFactorContainer<PFPStageFactors>, IRFCProperty, IImportableProperty, IStageFactorScriptingHandler, ICanRestoreDefaults
    {
        /// <summary>
        /// Text handed to FileLabel in init.
        /// </summary>
        private string FileLabelString { get { return "Pile and Forepole Property"; } }

        #region Data
        #region stageable
        /// <summary>
        /// _isStaged is stored, copied and saved, but IsStagedOn does not consult it; only
        /// StageProperties switches the AtStage getters.
        /// </summary>
        private bool _isStaged;
        private ConnectionType _connection;
        private LiningConnectionType _liningConnection;
        private bool _stageProperties;

        /// <summary>
        /// Per-stage multipliers keyed by Stage. init creates them with a default PFPStageFactors,
        /// copyProperties replaces them and fromXML clears and refills them.
        /// </summary>
        public StageDictionary<PFPStageFactors> StageFactors { get; set; }

        /// <summary>
        /// Backing list that the getter below reuses on every read.
        /// </summary>
        private List<string> allowedStageFactorEntries;
        public List<string> AllowedStageFactorEntries
        {
            get
            {
                // The same list instance is cleared and refilled on each read, so a reference kept
                // from an earlier read changes with the next one. Example: LINEAR skin resistance
                // without force gives the five common entries plus two traction entries, seven in
                // all; CANDPHI with both force and cutoff gives 5 + 1 + 5 + 1 = 12.
                allowedStageFactorEntries.Clear();
                allowedStageFactorEntries.Add("Other : Stage");
                allowedStageFactorEntries.Add("Common : Shear Stiffness");
                allowedStageFactorEntries.Add("Common : Normal Stiffness");
                allowedStageFactorEntries.Add("Common : Base Stiffness");
                allowedStageFactorEntries.Add("Common : Base Resistance");
                // The force entry is offered only while a force/displacement is applied; its
                // factor is the one ForceDisplacementValueAtStage uses.
                if (HasForceDisplacement)
                {
                    allowedStageFactorEntries.Add("Common : Force");
                }

                // Only the entries of the selected skin-resistance model are added; MULTILINEAR
                // adds one entry and a type outside these three adds none.
                if (SkinResistance.Equals(SkinResistanceType.LINEAR))
                {
                    allowedStageFactorEntries.Add("Linear : Max Traction (top)");
                    allowedStageFactorEntries.Add("Linear : Max Traction (bottom)");
                }
                else if (SkinResistance.Equals(SkinResistanceType.CANDPHI))
                {
                    allowedStageFactorEntries.Add("CAndPhi : Exposed Perimeter");
                    allowedStageFactorEntries.Add("CAndPhi : Cohesion");
                    allowedStageFactorEntries.Add("CAndPhi : Cohesion (res)");
                    allowedStageFactorEntries.Add("CAndPhi : Friction Angle");
                    allowedStageFactorEntries.Add("CAndPhi : Friction Angle (res)");
                    if (HasShearResistanceCutoff)
                    {
                        allowedStageFactorEntries.Add("CAndPhi : Shear Resistance Cutoff");
                    }
                }
                else if (SkinResistance.Equals(SkinResistanceType.MULTILINEAR))
                {
                    allowedStageFactorEntries.Add("MultiLinear : Multi Linear");
                }
                return allowedStageFactorEntries;
            }
            // Replaces the backing list; the next get clears and refills that new list rather than
            // the old one.
            set
            {
                allowedStageFactorEntries = value;
            }
        }

        /// <summary>
        /// True for any non-null stage once StageProperties is on. Every AtStage getter uses this
        /// to choose between the factored value and the plain base value.
        /// </summary>
        protected bool IsStagedOn(Stage s)
        {
            return s != null && StageProperties;
        }

        public bool IsStaged
        {
            get { return _isStaged; }
            set { _isStaged = value; }
        }

        /// <summary>
        /// The change notification for this property is named PFPConnection; the XML key is
        /// ConnectionType.
        /// </summary>
        [DisplayProperty("Connection Type", "Connection"), ComboProperty(typeof(ConnectionType))]
        public ConnectionType Connection
        {
            get { return _connection; }
            set
            {
                if (_connection != value)
                {
                    ConnectionType old = _connection;
                    _connection = value;
                    RaisePropertyChanged("PFPConnection", old, value);
                }
            }
        }

        /// <summary>
        /// Notified as PFPLiningConnection and saved under the XML key LiningConnection.
        /// </summary>
        [DisplayProperty("Lining Connection Type", "LiningConnection"), ComboProperty(typeof(LiningConnectionType))]
        public LiningConnectionType LiningConnection
        {
            get { return _liningConnection; }
            set
            {
                if (_liningConnection != value)
                {
                    LiningConnectionType old = _liningConnection;
                    _liningConnection = value;
                    RaisePropertyChanged("PFPLiningConnection", old, value);
                }
            }
        }

        /// <summary>
        /// Pack URI of the icon resource, the same whatever the context.
        /// </summary>
        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/pile.ico";
        }


        /// <summary>
        /// Switches every AtStage getter and getChangeInForceDispStageFactor between using
        /// StageFactors and using a factor of 1.
        /// </summary>
        [DisplayProperty("Stage Properties", "StageProperties")]
        public bool StageProperties
        {
            get { return _stageProperties; }
            set 
            {
                if (_stageProperties != value)
                {
                    bool old = _stageProperties;
                    _stageProperties = value;
                    RaisePropertyChanged("StageProperties", old, value);
                }
            }
        }
        #endregion

        #region data

        #region common
        /// <summary>
        /// Base values shared by all skin-resistance models; most have an AtStage counterpart
        /// scaled by a common stage factor.
        /// </summary>
        private double _shearStiffness;
        private double _normalStiffness;
        private double _perimeter;
        private BeamData _beamMaterial;
        private bool _isPile;
        private double _baseNormalStiffness;
        private double _baseForceResistance;
        private SkinResistanceType _skinResistance;
#endregion

        #region linear
        /// <summary>
        /// Used when SkinResistance is LINEAR.
        /// </summary>
        private double _maxTractionTop;
        private double _maxTractionBottom;
#endregion

        #region c and phi
        /// <summary>
        /// Used when SkinResistance is CANDPHI; the cutoff value is listed for stage factors and in
        /// the tree only while its flag is set.
        /// </summary>
        private double _cohesion;
        private double _residualCohesion;
        private double _frictionAngle;
        private double _residualFrictionAngle;
        private bool _hasShearResistanceCutoff;
        private double _shearResistanceCutoff ;
#endregion

        #region multilinear
        /// <summary>
        /// Starts with one default entry from init or restoreDefaults; fromXML replaces it only
        /// when saved entries exist.
        /// </summary>
        public ObservableCollection<MultiLinearProp> MultiLinearProps { get; set; }
#endregion

        #region force/displacement
        /// <summary>
        /// Optional applied force or displacement; HasForceDisplacement gates its stage-factor
        /// entry and its tree nodes.
        /// </summary>
        private bool _hasForceDisplacement;
        private ForceType _forceDisplacementType;
        private ForcePlacementType _forceDisplacementPlacement;
        private double _forceDisplacementValue;
        /// <summary>
        /// Components are exposed one by one through ForceDisplacementVectorX, Y and Z.
        /// </summary>
        private Vector3D _forceDisplacementVector;
#endregion

        #region common

        /// <summary>
        /// BeamMaterial is set through its setter before init, so it raises a change notification.
        /// The other values stay at their type defaults (zero, false, the enum's zero value) until
        /// restoreDefaults or fromXML runs.
        /// </summary>
        public PFPData(IStagedProject project, string name, Color colour, BeamData defaultBeam) :
            base(name, colour, "Pile", project)
        {
            BeamMaterial = defaultBeam;
            init();
        }
        /// <summary>
        /// Subscribes to stage events only when other belongs to a different project, so a copy in
        /// the same project, as Clone makes, does not subscribe. init runs before copyFrom(other),
        /// so the collections already exist when copying starts.
        /// </summary>
        public PFPData(PFPData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            init(other.StagedProject != project);
            copyFrom(other);
        }

        /// <summary>
        /// Constructor named Pile with no beam material given; BeamMaterial stays null.
        /// </summary>
        public PFPData(IStagedProject project) : base("Pile", project)
        {
            init();
        }

        /// <summary>
        /// Hooks the project's stage-collection events when asked and a project exists. It then
        /// creates fresh stage factors seeded with a default PFPStageFactors, one default
        /// multilinear entry, and the file label. Every constructor calls it before StageFactors or
        /// MultiLinearProps are read.
        /// </summary>
        private void init(bool subscribe = true)
        {
            if (subscribe && StagedProject != null)
            {
                StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                StagedProject.Stages.CollectionChanged += OnStagesChanged;
                // The action generator lets a stage edit carry an undoable update of these
                // factors, built by GeneratePreActionForStageCollectionChange.
                StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }

            allowedStageFactorEntries = new List<string>();

            StageFactors = new StageDictionary<PFPStageFactors>(StagedProject, new PFPStageFactors());
            MultiLinearProps = new ObservableCollection<MultiLinearProp>();
            MultiLinearProps.Add(new MultiLinearProp());
            FileLabel = FileLabelString;
        }

        #endregion

        #region Replaceable
        /// <summary>
        /// Each setter in this class's property regions notifies with the old and new value only
        /// when the value actually changes; assigning an equal value is silent.
        /// </summary>
        [DisplayProperty("Shear Stiffness", "[0,inf)", UnitType.STIFFNESS, "ShearStiffness")]
        public double ShearStiffness { get { return _shearStiffness; } set { if (_shearStiffness != value) { double old = _shearStiffness; _shearStiffness = value; RaisePropertyChanged("ShearStiffness", old, value); } } }
        /// <summary>
        /// Example: with StageProperties on, a base of 10000 and a stage factor of 0.5 give 5000;
        /// with it off, or with s null, 10000 comes back unchanged.
        /// </summary>
        public double ShearStiffnessAtStage(Stage s)
        {
            return IsStagedOn(s) ? _shearStiffness*StageFactors[s].Common_ShearStiffness : _shearStiffness;
        }

        [DisplayProperty("Normal Stiffness", "[0,inf)", UnitType.STIFFNESS, "NormalStiffness")]
        public double NormalStiffness { get { return _normalStiffness; } set { if (_normalStiffness != value) { double old = _normalStiffness; _normalStiffness = value; RaisePropertyChanged("NormalStiffness", old, value); } } }
        /// <summary>
        /// Same pattern as ShearStiffnessAtStage, using the Common_NormalStiffness factor.
        /// </summary>
        public double NormalStiffnessAtStage(Stage s)
        {
            return IsStagedOn(s) ? _normalStiffness * StageFactors[s].Common_NormalStiffness : _normalStiffness;
        }

        /// <summary>
        /// The staged form of Perimeter is CAndPhiExposedPerimeterAtStage, which uses the CAndPhi
        /// exposed-perimeter factor; buildTree shows Perimeter only for CANDPHI.
        /// </summary>
        [DisplayProperty("Perimeter", "[0,inf)", UnitType.LENGTH, "Perimeter")]
        public double Perimeter { get { return _perimeter; } set { if (_perimeter != value) { double old = _perimeter; _perimeter = value; RaisePropertyChanged("Perimeter", old, value); } } }
        public double CAndPhiExposedPerimeterAtStage(Stage s)
        {
            return IsStagedOn(s) ? _perimeter * StageFactors[s].CAndPhi_ExposedPerimeter : _perimeter;
        }

        /// <summary>
        /// Set through this setter only in the first constructor; copyProperties and fromXML assign
        /// the field directly.
        /// </summary>
        [DisplayProperty("Beam Material", "BeamMaterial")]
        public BeamData BeamMaterial { get { return _beamMaterial; } set { if (_beamMaterial != value) { BeamData old = _beamMaterial; _beamMaterial = value; RaisePropertyChanged("BeamMaterial", old, value); } } }

        /// <summary>
        /// Notified as PileProperties, the same key used in XML. buildTree shows the base stiffness
        /// and resistance only while this is true.
        /// </summary>
        [DisplayProperty("Using Pile Properties", "IsPile")]
        public bool IsPile { get { return _isPile; } set { if (_isPile != value) { bool old = _isPile; _isPile = value; RaisePropertyChanged("PileProperties", old, value); } } }

        [DisplayProperty("Base Normal Stiffness", "[0,inf)", UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "BaseNormalStiffness")]
        public double BaseNormalStiffness { get { return _baseNormalStiffness; } set { if (_baseNormalStiffness != value) { double old = _baseNormalStiffness; _baseNormalStiffness = value; RaisePropertyChanged("BaseNormalStiffness", old, value); } } }
        /// <summary>
        /// Scaled by the Common_BaseStiffness factor.
        /// </summary>
        public double BaseNormalStiffnessAtStage(Stage s)
        {
            return IsStagedOn(s) ? _baseNormalStiffness * StageFactors[s].Common_BaseStiffness : _baseNormalStiffness;
        }

        [DisplayProperty("Base Force Resistance", "[0,inf)", UnitType.FORCE, "BaseForceResistance")]
        public double BaseForceResistance { get { return _baseForceResistance; } set { if (_baseForceResistance != value) { double old = _baseForceResistance; _baseForceResistance = value; RaisePropertyChanged("BaseForceResistance", old, value); } } }
        /// <summary>
        /// Scaled by the Common_BaseResistance factor.
        /// </summary>
        public double BaseForceResistanceAtStage(Stage s)
        {
            return IsStagedOn(s) ? _baseForceResistance * StageFactors[s].Common_BaseResistance : _baseForceResistance;
        }

        /// <summary>
        /// Changing this changes which stage-factor entries AllowedStageFactorEntries lists and
        /// which nodes buildTree adds.
        /// </summary>
        [DisplayProperty("Skin Resistance Type", "SkinResistance"), ComboProperty(typeof(SkinResistanceType))]
        public SkinResistanceType SkinResistance
        {
            get { return _skinResistance; }
            set
            {
                if (_skinResistance != value)
                {
                    SkinResistanceType old = _skinResistance;
                    _skinResistance = value;
                    RaisePropertyChanged("SkinResistance", old, value);
                }
            }
        }
        #endregion

        #region linear

        [DisplayProperty("Max Traction at Top", "[0,inf)", UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "MaxTractionTop")]
        public double MaxTractionTop { get { return _maxTractionTop; } set { if (_maxTractionTop != value) { double old = _maxTractionTop; _maxTractionTop = value; RaisePropertyChanged("MaxTractionTop", old, value); } } }
        /// <summary>
        /// Top and bottom tractions are scaled by separate factors, so each end can change on its
        /// own per stage.
        /// </summary>
        public double MaxTractionTopAtStage(Stage s)
        {
            return IsStagedOn(s) ? _maxTractionTop * StageFactors[s].Linear_MaxTractionTop : _maxTractionTop;
        }

        [DisplayProperty("Max Traction at Bottom", "[0,inf)", UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "MaxTractionBottom")]
        public double MaxTractionBottom { get { return _maxTractionBottom; } set { if (_maxTractionBottom != value) { double old = _maxTractionBottom; _maxTractionBottom = value; RaisePropertyChanged("MaxTractionBottom", old, value); } } }

        public double MaxTractionBottomAtStage(Stage s)
        {
            return IsStagedOn(s) ? _maxTractionBottom * StageFactors[s].Linear_MaxTractionBottom : _maxTractionBottom;
        }
        #endregion

        #region c and phi
        [DisplayProperty("Cohesion", "[0,inf)", UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "Cohesion")]
        public double Cohesion { get { return _cohesion; } set { if (_cohesion != value) { double old = _cohesion; _cohesion = value; RaisePropertyChanged("Cohesion", old, value); } } }
        /// <summary>
        /// Peak and residual cohesion each have their own stage factor.
        /// </summary>
        public double CohesionAtStage(Stage s)
        {
            return IsStagedOn(s) ? _cohesion * StageFactors[s].CAndPhi_Cohesion : _cohesion;
        }

        [DisplayProperty("Residual Cohesion", "[0,inf)", UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "ResidualCohesion")]
        public double ResidualCohesion { get { return _residualCohesion; } set { if (_residualCohesion != value) { double old = _residualCohesion; _residualCohesion = value; RaisePropertyChanged("ResidualCohesion", old, value); } } }
        public double ResidualCohesionAtStage(Stage s)
        {
            return IsStagedOn(s) ? _residualCohesion * StageFactors[s].CAndPhi_CohesionResidual : _residualCohesion;
        }

        /// <summary>
        /// Angles are not rescaled by ConvertToUnit. Their AtStage value is a plain multiple: 30
        /// with a factor of 0.8 gives 24.
        /// </summary>
        [DisplayProperty("Friction Angle", "[0,inf)", UnitType.ANGLE, "FrictionAngle")]
        public double FrictionAngle { get { return _frictionAngle; } set { if (_frictionAngle != value) { double old = _frictionAngle; _frictionAngle = value; RaisePropertyChanged("FrictionAngle", old, value); } } }
        public double FrictionAngleAtStage(Stage s)
        {
            return IsStagedOn(s) ? _frictionAngle * StageFactors[s].CAndPhi_FrictionAngle : _frictionAngle;
        }

        [DisplayProperty("Residual Friction Angle", "[0,inf)", UnitType.ANGLE, "ResidualFrictionAngle")]
        public double ResidualFrictionAngle { get { return _residualFrictionAngle; } set { if (_residualFrictionAngle != value) { double old = _residualFrictionAngle; _residualFrictionAngle = value; RaisePropertyChanged("ResidualFrictionAngle", old, value); } } }
        public double ResidualFrictionAngleAtStage(Stage s)
        {
            return IsStagedOn(s) ? _residualFrictionAngle * StageFactors[s].CAndPhi_FrictionAngleResidual : _residualFrictionAngle;
        }

        /// <summary>
        /// Only controls whether the cutoff is listed in the tree and in the allowed stage-factor
        /// entries; the stored value and its AtStage getter exist either way.
        /// </summary>
        [DisplayProperty("Has Shear Resistance Cutoff", "HasShearResistanceCutoff")]
        public bool HasShearResistanceCutoff { get { return _hasShearResistanceCutoff; } set { if (_hasShearResistanceCutoff != value) { bool old = _hasShearResistanceCutoff; _hasShearResistanceCutoff = value; RaisePropertyChanged("HasShearResistanceCutoff", old, value); } } }

        [DisplayProperty("Shear Resistance Cutoff", "[0,inf)", UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "ShearResistanceCutoff")]
        public double ShearResistanceCutoff { get { return _shearResistanceCutoff; } set { if (_shearResistanceCutoff != value) { double old = _shearResistanceCutoff; _shearResistanceCutoff = value; RaisePropertyChanged("ShearResistanceCutoff", old, value); } } }
        public double ShearResistanceCutoffAtStage(Stage s)
        {
            return IsStagedOn(s) ? _shearResistanceCutoff * StageFactors[s].CAndPhi_ShearResistanceCutoff : _shearResistanceCutoff;
        }
        #endregion

        #region force/displacement
        /// <summary>
        /// Gates the force entry in AllowedStageFactorEntries and the six force/displacement nodes
        /// in buildTree.
        /// </summary>
        [DisplayProperty("Has Force/Displacement", "HasForceDisplacement")]
        public bool HasForceDisplacement { get { return _hasForceDisplacement; } set { if (_hasForceDisplacement != value) { bool old = _hasForceDisplacement; _hasForceDisplacement = value; RaisePropertyChanged("HasForceDisplacement", old, value); } } }

        [DisplayProperty("Force/Displacement Type", "ForceDisplacementType"), ComboProperty(typeof(ForceType))]
        public ForceType ForceDisplacementType
        {
            get { return _forceDisplacementType; }
            set
            {
                if (_forceDisplacementType != value)
                {
                    ForceType old = _forceDisplacementType;
                    _forceDisplacementType = value;
                    RaisePropertyChanged("ForceDisplacementType", old, value);
                }
            }
        }

        /// <summary>
        /// Both the change notification and the XML key use the name ForceDisplacementDirection.
        /// </summary>
        [DisplayProperty("Force/Displacement Placement", "ForceDisplacementPlacement"), ComboProperty(typeof(ForcePlacementType))]
        public ForcePlacementType ForceDisplacementPlacement
        {
            get { return _forceDisplacementPlacement; }
            set
            {
                if (_forceDisplacementPlacement != value)
                {
                    ForcePlacementType old = _forceDisplacementPlacement;
                    _forceDisplacementPlacement = value;
                    RaisePropertyChanged("ForceDisplacementDirection", old, value);
                }
            }
        }

        [DisplayProperty("Force/Displacement Value", "[0,inf)", UnitType.FORCE, "ForceDisplacementValue")]
        public double ForceDisplacementValue { get { return _forceDisplacementValue; } set { if (_forceDisplacementValue != value) { double old = _forceDisplacementValue; _forceDisplacementValue = value; RaisePropertyChanged("ForceDisplacementValue", old, value); } } }
        /// <summary>
        /// Uses Common_Force, the same factor getChangeInForceDispStageFactor compares between
        /// stages.
        /// </summary>
        public double ForceDisplacementValueAtStage(Stage s)
        {
            return IsStagedOn(s) ? _forceDisplacementValue * StageFactors[s].Common_Force : _forceDisplacementValue;
        }

        /// <summary>
        /// Writes go straight into one component of the vector field; these components have no
        /// per-stage variant.
        /// </summary>
        [DisplayProperty("F/D Vector: X", "ForceDisplacementVectorX")]
        public double ForceDisplacementVectorX { get { return _forceDisplacementVector.X; } set { if (_forceDisplacementVector.X != value) { double old = _forceDisplacementVector.X; _forceDisplacementVector.X = value; RaisePropertyChanged("ForceDisplacementVectorX", old, value); } } }
        [DisplayProperty("F/D Vector: Y", "ForceDisplacementVectorY")]
        public double ForceDisplacementVectorY { get { return _forceDisplacementVector.Y; } set { if (_forceDisplacementVector.Y != value) { double old = _forceDisplacementVector.Y; _forceDisplacementVector.Y = value; RaisePropertyChanged("ForceDisplacementVectorY", old, value); } } }
        [DisplayProperty("F/D Vector: Z", "ForceDisplacementVectorZ")]
        public double ForceDisplacementVectorZ { get { return _forceDisplacementVector.Z; } set { if (_forceDisplacementVector.Z != value) { double old = _forceDisplacementVector.Z; _forceDisplacementVector.Z = value; RaisePropertyChanged("ForceDisplacementVectorZ", old, value); } } }
        

        /// <summary>
        /// Gets the difference in force stage factor between the given stage and the previous stage if installation properties change.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="s_install"></param>
        /// <param name="s_remove"></param>
        /// <returns>Change in stage factor force value.</returns>
        public Tuple<bool, double> getChangeInForceDispStageFactor(Stage s, Stage s_install, Stage s_remove)
        {
            // prev is the stage before s; for the first stage it is compared with
            // Stage.BEFORE_FIRST below.
            Stage prev = StagedProject?.previous(s);
            // Installed and removed at the same stage: no net change is reported.
            if (s_install == s_remove)
            {
                return Tuple.Create(false, 0.0);
            }
            // At the first stage or at the install stage the whole current factor applies, or 1
            // when stage properties are off. For example, a factor of 1.2 at install gives (true,
            // 1.2). This check runs before the removal check.
            if (prev == Stage.BEFORE_FIRST || s == s_install)
            {
                double factor = StageProperties ? StageFactors[s].Common_Force : 1; // consideres first applied (in stage)
                return Tuple.Create(true, factor);
            }
            // At removal, the factor that was in force at the previous stage is withdrawn, hence
            // the negative sign: a previous factor of 1.2 gives (true, -1.2).
            if (s == s_remove)
            {
                double factorr = StageProperties ? StageFactors[prev].Common_Force : 1;
                return Tuple.Create(true, -factorr); // owing the forces (negative)
            }
            // Otherwise only a change between consecutive factors counts: previous 1.0 and current
            // 1.5 give (true, 0.5), while equal factors give (false, 0). With stage properties off
            // both factors are 1, so this branch then reports no change.
            double sfc = StageProperties ? StageFactors[s].Common_Force : 1;
            double sfp = StageProperties ? StageFactors[prev].Common_Force : 1;
            if (sfc == sfp)
                return Tuple.Create(false, 0.0);
            double factorDiff = sfc - sfp; // change forces in the stage
            return Tuple.Create(true, factorDiff);
        }

       
        #endregion
        /// <summary>
        /// Reset all data to default values, converted into the project's units.
        /// </summary>
        public void restore_defaults()
        {
            // Needs StagedProject to be set; the project's units turn the fixed defaults into the
            // current units.
            restoreDefaults(StagedProject.GetUnits());
        }

        /// <summary>
        /// Writes fields directly, so no change notifications are raised. StageFactors and
        /// BeamMaterial are left untouched, while the allowed-entries list and MultiLinearProps are
        /// replaced with new instances.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            _isStaged = false;
            _connection = ConnectionType.FREE;
            _liningConnection = LiningConnectionType.ALL_LINERS;
            _stageProperties = false;

            allowedStageFactorEntries = new List<string>();

            MultiLinearProps = new ObservableCollection<MultiLinearProp>();
            MultiLinearProps.Add(new MultiLinearProp());

            //properties

            _shearStiffness = units.convert_joint_stiffness(1e4, 0);
            _normalStiffness = units.convert_joint_stiffness(1e5, 0);
            // Perimeter and the friction angles below are plain numbers with no unit conversion.
            _perimeter = 1;
            _isPile = true;
            _baseNormalStiffness = units.convert_joint_stiffness(1e5, 0);
            _baseForceResistance = units.convert_force(0.1, 3);
            _skinResistance = SkinResistanceType.LINEAR;
            _maxTractionTop = units.convert_stiffness(0.01, 3);
            _maxTractionBottom = units.convert_stiffness(0.01, 3);
            _cohesion = units.convert_stiffness(0, 1);
            _residualCohesion = units.convert_stiffness(0, 1);
            _frictionAngle = 30;
            _residualFrictionAngle = 30;
            _hasShearResistanceCutoff = false;
            _shearResistanceCutoff = units.convert_stiffness(0, 1);
            _hasForceDisplacement = false;
            _forceDisplacementType = ForceType.FORCE;
            _forceDisplacementPlacement = ForcePlacementType.TOP;
            _forceDisplacementValue = units.convert_force(0, 1);
            _forceDisplacementVector = new Vector3D(0, 0, 0);
        }

        /// <summary>
        /// Passes its own project, so the copy constructor does not subscribe to stage events a
        /// second time.
        /// </summary>
        public override object Clone()
        {
            PFPData newItem = new PFPData(this, StagedProject);
            return newItem;
        }

        /// <summary>
        /// other must be a PFPData. Connection, LiningConnection and IsPile go through their
        /// setters and raise notifications when they differ; every other value is assigned to its
        /// field silently.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            PFPData prop = other as PFPData;
            _isStaged = prop.IsStaged;
            Connection = prop._connection;
            LiningConnection = prop.LiningConnection;
            _stageProperties = prop.StageProperties;

            // Replaces the dictionary with a new one built from other's rather than sharing the
            // same dictionary object.
            StageFactors = new StageDictionary<PFPStageFactors>(prop.StageFactors);

            MultiLinearProps = new ObservableCollection<MultiLinearProp>();

            // Each multilinear entry is added through MLP.clone() into a fresh collection.
            foreach (MultiLinearProp MLP in prop.MultiLinearProps)
            {
                this.MultiLinearProps.Add(MLP.clone());
            }

            _shearStiffness = prop._shearStiffness;
            _normalStiffness = prop._normalStiffness;
            _perimeter = prop._perimeter;
            // BeamData is a reference type, so both properties end up pointing at the same
            // material object.
            _beamMaterial = prop._beamMaterial;
            IsPile = prop._isPile;
            _baseNormalStiffness = prop._baseNormalStiffness;
            _baseForceResistance = prop._baseForceResistance;
            _skinResistance = prop._skinResistance;
            _maxTractionTop = prop._maxTractionTop;
            _maxTractionBottom = prop._maxTractionBottom;
            _cohesion = prop._cohesion;
            _residualCohesion = prop._residualCohesion;
            _frictionAngle = prop._frictionAngle;
            _residualFrictionAngle = prop._residualFrictionAngle;
            _hasShearResistanceCutoff = prop._hasShearResistanceCutoff;
            _shearResistanceCutoff = prop._shearResistanceCutoff;
            _hasForceDisplacement = prop._hasForceDisplacement;
            _forceDisplacementType = prop._forceDisplacementType;
            _forceDisplacementPlacement = prop._forceDisplacementPlacement;
            _forceDisplacementValue = prop._forceDisplacementValue;
            _forceDisplacementVector = prop._forceDisplacementVector;
        }

        #endregion
        #endregion

        #region edit events
        /// <summary>
        /// Empty virtual handler subscribed in init; derived types can override it.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Wired up in init as the project's action generator. It returns an undoable action that
        /// updates these stage factors for the pending stage-collection change.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new UpdateStageFactorsForStageCollectionChangeAction<PFPStageFactors>(this, args);
        }
        #endregion
        #region static
        /// <summary>
        /// Read-only view of the colours in _DEFAULT_COLOURS.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }
        public static double BLEND_MAX_FACTOR { get { return 0.7; } }
        public static double BLEND_STEP_SIZE { get { return 0.2; } }
        #endregion
        /// <summary>
        /// Display name of this property type.
        /// </summary>
        public string DisplayNameOfType
        {
            get { return "Pile and Forepole"; }
        }

        /// <summary>
        /// Also empty and virtual; init subscribes it to Stages.CollectionChanged.
        /// </summary>
        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        #region ToFromXML
        /// <summary>
        /// Reads after the base part. Each Item call takes the current field as its fallback, so a
        /// missing key leaves that value as it was. Enums are stored as ints and cast back.
        /// </summary>
        public override void fromXML(XObjectElement xPFPData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xPFPData, xDoc);
            _isStaged = xPFPData.Item("IsStaged", _isStaged);
            _connection = (ConnectionType)xPFPData.Item("ConnectionType", (int)_connection);
            _stageProperties = xPFPData.Item("StageProperties", _stageProperties);

            // Old factors are dropped first, so a file without a PFPStageFactors element leaves
            // the dictionary empty.
            StageFactors.Clear();
            int SFCount = xPFPData.Item("PFPStageFactorsCount", 0);

            XObjectElement xPFPStageFactors = xPFPData.ObjectElement("PFPStageFactors");
            if (xPFPStageFactors	 != null)
            {
                // Each entry's payload is looked up under Factor, the name toXML writes, and then
                // under one_pfpstagefactor; entries with neither are skipped. Entries are keyed by
                // the stage read from the factor itself.
                foreach (XObjectElement oneFactor in xPFPStageFactors.ObjectElements())
                {
                    PFPStageFactors newFactor = new PFPStageFactors();
                    XObjectElement factor = oneFactor.ObjectElement("Factor");
                    if (factor == null)
                        factor = oneFactor.ObjectElement("one_pfpstagefactor");
                    if (factor != null)
                    {
                        newFactor.fromXML(factor, xDoc);
                        StageFactors.Add(newFactor.Stage, newFactor);
                    }
                }
            }

            int MultiLinearPropsCount = xPFPData.Item("MultiLinearPropsCount", 0);

            // Only a positive count together with a present element replaces the list; otherwise
            // the current entries, such as init's single default entry, stay.
            if (0 < MultiLinearPropsCount)
            {
                XObjectElement xMultiLinearProps = xPFPData.ObjectElement("MultiLinearProps");
                if (xMultiLinearProps != null)
                {
                    MultiLinearProps.Clear();

                    foreach (XObjectElement xMultiLinearProp in xMultiLinearProps.ObjectElements())
                    {

                        MultiLinearProp tempMLP = new MultiLinearProp();
                        tempMLP.fromXML(xMultiLinearProp, xDoc);
                        MultiLinearProps.Add(tempMLP);
                    }
                }
            }

            _shearStiffness = xPFPData.Item("ShearStiffness", _shearStiffness);
            _normalStiffness = xPFPData.Item("NormalStiffness", _normalStiffness);
            _perimeter = xPFPData.Item("Perimeter", _perimeter);
            // The material is stored as an ID and looked up in the document's ArbitraryData. An ID
            // not found there, or an object that is not BeamData, leaves the material null.
            string beamMatKey = xPFPData.Item("BeamMaterial", "");
            if (xDoc.ArbitraryData.ContainsKey(beamMatKey))
            {
                _beamMaterial = xDoc.ArbitraryData[beamMatKey] as BeamData;
            }
            else
            {
                _beamMaterial = null;
            }
            _isPile = xPFPData.Item("PileProperties", _isPile);
            _baseNormalStiffness = xPFPData.Item("BaseNormalStiffness", _baseNormalStiffness);
            _baseForceResistance = xPFPData.Item("BaseForceResistance", _baseForceResistance);
            _skinResistance = (SkinResistanceType)xPFPData.Item("SkinResistance", (int)_skinResistance);
            _maxTractionTop = xPFPData.Item("MaxTractionTop", _maxTractionTop);
            _maxTractionBottom = xPFPData.Item("MaxTractionBottom", _maxTractionBottom);
            _cohesion = xPFPData.Item("Cohesion", _cohesion);
            _residualCohesion = xPFPData.Item("ResidualCohesion", _residualCohesion);
            _frictionAngle = xPFPData.Item("FrictionAngle", _frictionAngle);
            _residualFrictionAngle = xPFPData.Item("ResidualFrictionAngle", _residualFrictionAngle);
            _hasShearResistanceCutoff = xPFPData.Item("HasShearResistanceCutoff", _hasShearResistanceCutoff);
            _shearResistanceCutoff = xPFPData.Item("ShearResistanceCutoff", _shearResistanceCutoff);
            _hasForceDisplacement = xPFPData.Item("HasForceDisplacement", _hasForceDisplacement);
            _forceDisplacementType = (ForceType)xPFPData.Item("ForceDisplacementType", (int)_forceDisplacementType);
            _forceDisplacementPlacement = (ForcePlacementType)xPFPData.Item("ForceDisplacementDirection", (int)_forceDisplacementPlacement);
            _forceDisplacementValue = xPFPData.Item("ForceDisplacementValue", _forceDisplacementValue);
            // The vector is rebuilt first, so its freshly constructed components serve as the
            // fallbacks for missing keys.
            _forceDisplacementVector = new Vector3D();
            _forceDisplacementVector.X = xPFPData.Item("ForceDisplacementVectorX", _forceDisplacementVector.X);
            _forceDisplacementVector.Y = xPFPData.Item("ForceDisplacementVectorY", _forceDisplacementVector.Y);
            _forceDisplacementVector.Z = xPFPData.Item("ForceDisplacementVectorZ", _forceDisplacementVector.Z);
            _liningConnection = (LiningConnectionType)xPFPData.Item("LiningConnection", (int)_liningConnection);
        }

        /// <summary>
        /// Writes keys that match fromXML one for one, after the base data; enums go out as ints.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xPFPData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xPFPData, xDoc);
            xPFPData.Item("IsStaged", _isStaged);
            xPFPData.Item("ConnectionType", (int)_connection);
            xPFPData.Item("StageProperties", _stageProperties);

            // The count is written next to the entries. Each entry wraps its factor in a Factor
            // element, the first name fromXML looks for, and entries follow stage order.
            xPFPData.Item("PFPStageFactorsCount", StageFactors.Count);
            XObjectElement xPFPFactors = new XObjectElement("PFPStageFactors", typeof(Dictionary<Stage, PFPStageFactors>));

            foreach (var dictEntry in StageFactors.OrderedStageValues())
            {
                XObjectElement xDictEntry = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, PFPStageFactors>));

                xDictEntry.Add(dictEntry.Value.toXML(new XObjectElement("Factor", typeof(BeamStageFactors)), xDoc));

                xPFPFactors.Add(xDictEntry);
            }
            xPFPData.Add(xPFPFactors);

            // Entries are written as one_multilinearprop elements; fromXML reads every child
            // element of MultiLinearProps whatever its name.
            xPFPData.Item("MultiLinearPropsCount", MultiLinearProps.Count);

            XObjectElement xMultiLinearProps = new XObjectElement("MultiLinearProps", typeof(ObservableCollection<MultiLinearProp>));

            foreach (MultiLinearProp MLP in MultiLinearProps)
            {
                xMultiLinearProps.Add(MLP.toXML(new XObjectElement("one_multilinearprop", MLP.GetType()), xDoc));
            }

            xPFPData.Add(xMultiLinearProps);

            xPFPData.Item("ShearStiffness", _shearStiffness);
            xPFPData.Item("NormalStiffness", _normalStiffness);
            xPFPData.Item("Perimeter", _perimeter);
            // With no material set an empty ID is saved, which fromXML reads back as no material.
            // fromXML can leave it null when the ID is not found.
            xPFPData.Item("BeamMaterial", _beamMaterial?.ID ?? "");
            // IsPile is saved under the key PileProperties.
            xPFPData.Item("PileProperties", _isPile);
            xPFPData.Item("BaseNormalStiffness", _baseNormalStiffness);
            xPFPData.Item("BaseForceResistance", _baseForceResistance);
            xPFPData.Item("SkinResistance", (int)_skinResistance);
            xPFPData.Item("MaxTractionTop", _maxTractionTop);
            xPFPData.Item("MaxTractionBottom", _maxTractionBottom);
            xPFPData.Item("Cohesion", _cohesion);
            xPFPData.Item("ResidualCohesion", _residualCohesion);
            xPFPData.Item("FrictionAngle", _frictionAngle);
            xPFPData.Item("ResidualFrictionAngle", _residualFrictionAngle);
            xPFPData.Item("HasShearResistanceCutoff", _hasShearResistanceCutoff);
            xPFPData.Item("ShearResistanceCutoff", _shearResistanceCutoff);
            xPFPData.Item("HasForceDisplacement", _hasForceDisplacement);
            xPFPData.Item("ForceDisplacementType", (int)_forceDisplacementType);
            // Placement is saved under ForceDisplacementDirection, the key fromXML reads it from.
            xPFPData.Item("ForceDisplacementDirection", (int)_forceDisplacementPlacement);
            xPFPData.Item("ForceDisplacementValue", _forceDisplacementValue);
            xPFPData.Item("ForceDisplacementVectorX", _forceDisplacementVector.X);
            xPFPData.Item("ForceDisplacementVectorY", _forceDisplacementVector.Y);
            xPFPData.Item("ForceDisplacementVectorZ", _forceDisplacementVector.Z);
            xPFPData.Item("LiningConnection", (int)_liningConnection);
            return xPFPData;
        }
        #endregion

        #region unit handling
        /// <summary>
        /// Goes through the setters, so each value that changes raises a notification. The friction
        /// angles and the force/displacement vector components are left unconverted.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            ShearStiffness = Units.SpecialConversions(_shearStiffness, oldUnit, newUnit, UnitType.STIFFNESS, 3);
            NormalStiffness = Units.SpecialConversions(_normalStiffness, oldUnit, newUnit, UnitType.STIFFNESS, 3);
            Perimeter = Units.SpecialConversions(_perimeter, oldUnit, newUnit, UnitType.LENGTH, 3);
            BaseNormalStiffness = Units.SpecialConversions(_baseNormalStiffness, oldUnit, newUnit, UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            BaseForceResistance = Units.SpecialConversions(_baseForceResistance, oldUnit, newUnit, UnitType.FORCE, 7);
            MaxTractionTop = Units.SpecialConversions(_maxTractionTop, oldUnit, newUnit, UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            MaxTractionBottom = Units.SpecialConversions(_maxTractionBottom, oldUnit, newUnit, UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            Cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            ResidualCohesion = Units.SpecialConversions(_residualCohesion, oldUnit, newUnit, UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            ShearResistanceCutoff = Units.SpecialConversions(_shearResistanceCutoff, oldUnit, newUnit, UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            ForceDisplacementValue = Units.SpecialConversions(_forceDisplacementValue, oldUnit, newUnit, UnitType.FORCE, 3);
        }
        #endregion

        /// <summary>
        /// Builds the property nodes for this property in display order. Name appears only in the
        /// dialog and Colour in the info viewer and dialog; the rest have no filter. Conditional
        /// nodes follow the flags as they stand when the tree is built.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.DIALOG);
            tree.AddNodeToRoot("Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.INFOVIEWER, eRFCPropertyTreeFilters.DIALOG));
            tree.AddNodeToRoot("Connection", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("LiningConnection", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("ShearStiffness", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("NormalStiffness", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("IsPile", eRFCPropertyTreeFilters.NONE);
            if (IsPile)
            {
                tree.AddNodeToRoot("BaseNormalStiffness", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("BaseForceResistance", eRFCPropertyTreeFilters.NONE);
            }
            tree.AddNodeToRoot("StageProperties", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("SkinResistance", eRFCPropertyTreeFilters.NONE);
            // MULTILINEAR adds no nodes here; its data lives in MultiLinearProps.
            switch (SkinResistance)
            {
                case SkinResistanceType.LINEAR:
                    tree.AddNodeToRoot("MaxTractionTop", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("MaxTractionBottom", eRFCPropertyTreeFilters.NONE);
                    break;
                case SkinResistanceType.CANDPHI:
                    tree.AddNodeToRoot("Perimeter", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("Cohesion", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("ResidualCohesion", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("FrictionAngle", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("ResidualFrictionAngle", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("HasShearResistanceCutoff", eRFCPropertyTreeFilters.NONE);
                    if (HasShearResistanceCutoff)
                    {
                        tree.AddNodeToRoot("ShearResistanceCutoff", eRFCPropertyTreeFilters.NONE);
                    }
                    break;
                case SkinResistanceType.MULTILINEAR:
                    break;
            }
            // The force/displacement nodes, like the base values above, are added only while their
            // flag is set.
            tree.AddNodeToRoot("HasForceDisplacement", eRFCPropertyTreeFilters.NONE);
            if (HasForceDisplacement)
            {
                tree.AddNodeToRoot("ForceDisplacementType", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ForceDisplacementPlacement", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ForceDisplacementValue", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ForceDisplacementVectorX", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ForceDisplacementVectorY", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ForceDisplacementVectorZ", eRFCPropertyTreeFilters.NONE);
            }
            return tree;
        }

        /// <summary>
        /// Reported to scripting as the type of each stage's factor object.
        /// </summary>
        public Type StageFactorType
        {
            get
            {
                return typeof(PFPStageFactors);
            }
        }

        /// <summary>
        /// Keys are UI stage numbers derived from each stage's model index. Entries come in stage
        /// order, and because they are set by index, a repeated UI number keeps the last value.
        /// </summary>
        public Dictionary<int, StageableValues> DefinedStageFactors
        {
            get
            {
                Dictionary<int, StageableValues> result = new Dictionary<int, StageableValues>();
                foreach (var stageEntry in StageFactors.OrderedStageValues())
                    result[StageIndexConverter.GetUIStageFromModelStage(StagedProject.getIndex(stageEntry.Key))] = stageEntry.Value;
                return result;
            }
        }

        /// <summary>
        /// Validates a 1-based stage number given by scripting.
        /// </summary>
        public bool CheckForValidStage(int stageNumBaseOne, out string log)
        {
            return CheckForValidStage_Absolute(stageNumBaseOne, out log);
        }

        /// <summary>
        /// Accepts 1 to NumStages inclusive: with 5 stages, 0 and 6 fail with a message in log,
        /// while 1 to 5 pass with an empty log.
        /// </summary>
        private bool CheckForValidStage_Absolute(int stageNumBaseOne, out string log)
        {
            log = "";
            if (stageNumBaseOne < 1 || stageNumBaseOne > StagedProject.NumStages)
            {
                log = String.Format("Stage not in the valid range. Stage must be between 1 and {0} inclusive.", StagedProject.NumStages);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Four fixed colours, kept private and exposed only through DEFAULT_COLOURS.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
        Color.FromArgb(255, 232, 29, 144),
        Color.FromArgb(255, 122, 14, 75),
        Color.FromArgb(255, 230, 29, 232),
        Color.FromArgb(255, 128, 10, 129),
        };

    }
}
