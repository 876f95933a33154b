using Rocfall3;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace Rocfall3
{
    /// <summary>
    /// Class encapsulating barrier's properties
    /// </summary>
    public class BarrierData : PropertyData, IRFCProperty, IImportableProperty
    {
        #region Consts

        /// <summary>
        /// Default barrier file label
        /// </summary>
        public const string FILELABEL = "Barrier Property";

        /// <summary>
        /// Default barrier colour
        /// </summary>
        public static Color BARRIER_DEFAULT_COLOUR = Color.FromRgb(0x7E, 0x37, 0x8C);

        /// <summary>
        /// DefaultColour cycles through this array, so adding entries changes which colour each
        /// index gets; for example, with 5 entries, index 7 maps to Yellow.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = {
            BARRIER_DEFAULT_COLOUR,
            Colors.Blue, Colors.Green,
            Colors.Yellow,
            Colors.DarkSeaGreen
        };

        /// <summary>
        /// Default list of colours
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        /// <summary>
        /// Maximum blend factor
        /// </summary>
        public static double BLEND_MAX_FACTOR => 0.7;

        /// <summary>
        /// Blend step size
        /// </summary>
        public static double BLEND_STEP_SIZE => 0.2;
        #endregion

        #region Data
        #region Enums

        /// <summary>
        /// Barrier capacity type enumeration
        /// </summary>
        public enum BarrierCapacityType
        {
            /// <summary>
            /// Barrier with infinite capacity
            /// </summary>
            [DescriptionWithFileLabel("Infinite", "Infinite")]
            INFINITE_BARRIER,
            /// <summary>
            /// User-defined custom capacity
            /// </summary>
            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM
        }

        /// <summary>
        /// Energy test type enumeration
        /// </summary>
        public enum EnergyTestType
        {
            /// <summary>
            /// Minimum Energy Level test
            /// </summary>
            [DescriptionWithFileLabel("MEL", "MEL")]
            MEL,
            /// <summary>
            /// Static Energy Level test
            /// </summary>
            [DescriptionWithFileLabel("SEL", "SEL")]
            SEL
        }

        /// <summary>
        /// Fence model type enumeration
        /// </summary>
        public enum FenceModelType
        {
            /// <summary>
            /// User-defined custom model
            /// </summary>
            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM,
            /// <summary>
            /// Predefined barrier design
            /// </summary>
            [DescriptionWithFileLabel("Predefined", "Predefined")]
            PREDEFINED
        }

        #endregion

        // 1. Private Fields - Barrier configuration
        private FenceModelType _fenceModelType = FenceModelType.CUSTOM;

        // 2. Private Fields - Elongation properties
        private bool _IsShowElongation;
        private double _Elongation;
        private Color _ElongationColour;

        // 3. Private Fields - Orientation and capacity
        private bool _IsFlipped = false;
        private BarrierCapacityType _barrierCapacityType = BarrierCapacityType.INFINITE_BARRIER;
        private double _Capacity;

        // 4. Public Properties
        public string _PredefinedBarrierDesignID { get; set; } = string.Empty;

        #endregion

        #region Constructors
        /// <summary>
        /// Barrier constructor
        /// </summary>
        /// <param name="project"></param>
        /// <param name="name"></param>
        /// <param name="colour"></param>
        public BarrierData(IStagedProject project, string name, Color colour) : base(name, colour, FILELABEL, project)
        {
            // A null project gives null units, and initialize then returns early, so the file
            // label and defaults are not set.
            initalize(project?.GetUnits());
        }
        /// <summary>
        /// Barrier constructor
        /// </summary>
        /// <param name="project"></param>
        public BarrierData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), FILELABEL, project)
        {
            initalize(project?.GetUnits());
        }


        /// <summary>
        /// Barrier Constructor for copying another barrier
        /// </summary>
        /// <param name="other">Other barrier node</param>
        /// <param name="project">Project</param>
        public BarrierData(BarrierData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            initalize(project?.GetUnits());
            // The copy constructor sets defaults first and then overwrites them from the other
            // barrier, so any field that copyFrom misses keeps its default value.
            copyFrom(other);
        }

        /// <summary>
        /// Helper method to add correct data type to property library
        /// </summary>
        /// <param name="other">Other property data</param>
        public static PropertyData addPropertyHandler(PropertyData other) { return (other is BarrierData data) ? new BarrierData(data, data.StagedProject) : new BarrierData(other?.StagedProject); }


        /// <summary>
        /// Gets the default colour given a number
        /// </summary>
        /// <param name="mod">Number of breaks to start at</param>
        /// <returns></returns>
        public override Color DefaultColour(int mod)
        {
            // A negative mod gives a negative remainder in C#, which would index outside the
            // array.
            int iterator = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[iterator];
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the property's default fields, used by constructors
        /// </summary>
        /// <param name="units"></param>
        private void initalize(Units units)
        {
            // The file label and defaults are only applied when units are available.
            if (units == null) return;


            FileLabel = FILELABEL;
            restoreDefaults(units);
        }

        /// <summary>
        /// Copies properties from another property to this
        /// </summary>
        /// <param name="other">property to copy from</param>
        public override void copyProperties(PropertyData other)
        {
            if (other is BarrierData oThis)
            {
                IsShowElongation = oThis.IsShowElongation;
                Elongation = oThis.Elongation;
                ElongationColour = oThis.ElongationColour;

                IsFlipped = oThis.IsFlipped;
                _PredefinedBarrierDesignID = oThis._PredefinedBarrierDesignID;

                // The model type is copied before capacity type and capacity. The fenceModelType
                // setter itself does not apply a predefined design; only the dialog setter does,
                // so the copied values are kept as they are.
                this.fenceModelType = oThis.fenceModelType;
                this.barrierCapacityType = oThis.barrierCapacityType;
                Capacity = oThis.Capacity;
            }
        }

        /// <summary>
        /// Method to clone a barrier
        /// </summary>
        public override Object Clone()
        {
            return new BarrierData(this, StagedProject);
        }

        /// <summary>
        /// Restores all defaults for this barrier
        /// </summary>
        /// <param name="units">The current project units</param>
        public void restoreDefaults(Units units)
        {
            IsShowElongation = false;
            Elongation = 0.0;
            ElongationColour = Colors.Gray;
            IsFlipped = false;

            // Defaults are a custom model with infinite capacity; Capacity 0 is only meaningful
            // once the capacity type is set to Custom.
            this.fenceModelType = FenceModelType.CUSTOM;          
            this.barrierCapacityType = BarrierCapacityType.INFINITE_BARRIER;
            Capacity = 0.0;               
        }

        /// <summary>
        /// Updates this barrier property with properties from a barrier property from a different project. Note that the sets of stages between projects will not be the same.
        /// </summary>
        public void fromDifferentProject(BarrierData otherProp, IReadOnlyList<Stage> otherStagelist)
        {
            copyFrom(otherProp);
        }

        /// <summary>
        /// Reads this barrier's properties from XML
        /// </summary>
        /// <param name="xBarrierData">Barrier property as XML</param>
        /// <param name="xDoc">XML document</param>
        public override void fromXML(XObjectElement xBarrierData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xBarrierData, xDoc);
            IsShowElongation = xBarrierData.Item("IsShowElongation", IsShowElongation);
            Elongation = xBarrierData.Item("Elongation", Elongation);
            ElongationColour = xBarrierData.Item("ElongationColour", ElongationColour);

            IsFlipped = xBarrierData.Item("IsFlipped", IsFlipped);
            _PredefinedBarrierDesignID = xBarrierData.Item("_PredefinedBarrierDesignID", _PredefinedBarrierDesignID);
            // Each value is read with the current value as its fallback, so a missing entry keeps
            // the existing default. The keys here must match those written in toXML.
            fenceModelType = xBarrierData.Item<FenceModelType>("fenceModelType", fenceModelType);
            barrierCapacityType = xBarrierData.Item<BarrierCapacityType>("barrierCapacityType", barrierCapacityType);            
            Capacity = xBarrierData.Item("Capacity", Capacity);
        }

        /// <summary>
        /// Writes this barrier property's properties as XML
        /// </summary>
        /// <param name="xBarrierData"></param>
        /// <param name="xDoc">XML document</param>
        public override XObjectElement toXML(XObjectElement xBarrierData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBarrierData, xDoc);
            xBarrierData.Item("IsShowElongation", IsShowElongation);
            xBarrierData.Item("Elongation", Elongation);
            xBarrierData.Item("ElongationColour", ElongationColour);
            xBarrierData.Item("IsFlipped", IsFlipped);
            xBarrierData.Item("_PredefinedBarrierDesignID", _PredefinedBarrierDesignID);
            xBarrierData.Item("fenceModelType", fenceModelType);
            xBarrierData.Item("barrierCapacityType", barrierCapacityType);
            xBarrierData.Item("Capacity", Capacity);

            return xBarrierData;
        }

        /// <summary>
        /// Converts all properties from one set of units to another
        /// </summary>
        /// <param name="oldUnit">Old units</param>
        /// <param name="newUnit">New units</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Capacity converts as force and elongation converts as length, both to three decimal
            // places.
            Capacity = Units.SpecialConversions(Capacity, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
            Elongation = Units.SpecialConversions(Elongation, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
        }
        #endregion

        #region Properties


        /// <summary>
        /// Fence model type property
        /// </summary>
        public FenceModelType fenceModelType
        {
            get { return _fenceModelType; }
            set
            {
                if (_fenceModelType != value)
                {
                    _fenceModelType = value;
                    RaisePropertyChanged("fenceModelType");
                }
            }
        }

        /// <summary>
        /// Dialog property for fence model type
        /// </summary>
        [DisplayProperty("Model Type", "fenceModelTypeDialog"), ComboProperty(typeof(FenceModelType)), ResettingProperty]
        public FenceModelType fenceModelTypeDialog
        {
            get => fenceModelType;
            set
            {
                fenceModelType = value;
                // Only the dialog path applies the design. Choosing Predefined in the dialog
                // immediately overwrites capacity and elongation from the library entry.
                if (value == FenceModelType.PREDEFINED)
                    ApplyBarrierDesign();
            }
        }

        /// <summary>
        /// True if barrier uses predefined model, false otherwise
        /// </summary>
        public bool IsPredefined => fenceModelType == FenceModelType.PREDEFINED;

        /// <summary>
        /// True if barrier uses custom model, false otherwise
        /// </summary>
        public bool IsCustom => fenceModelType == FenceModelType.CUSTOM;

        #region BarrierDesign
        /// <summary>
        /// Predefined barrier design property
        /// </summary>
        [DisplayProperty("Barrier Design", "PredefinedBarrierDesign"), PropertyDataProperty("HamburgerMenu", false), ResettingProperty]
        public PropertyData PredefinedBarrierDesign
        {
            // A matching library entry of another type returns null, as does an ID with no match.
            // The cast to Rocfall3Project expects StagedProject to be of that type and non-null.
            get => (StagedProject as Rocfall3Project).PropertyLibrary.FirstOrDefault(i => _PredefinedBarrierDesignID == i.ID) as BarrierLibraryPropData;
            set
            {
                // A null value stores a null ID, unlike the empty-string default.
                _PredefinedBarrierDesignID = value?.ID;
                RaisePropertyChanged("PredefinedBarrierDesign");
            }
        }

        /// <summary>
        /// True if energy selection should be enabled, false otherwise
        /// </summary>
        public bool ShouldEnableEnergySelection
        {
            get
            {
                var barrier = PredefinedBarrierDesign as BarrierLibraryPropData;
                // Energy selection is enabled only when the design defines both SEL and MEL
                // values.
                return barrier != null && (barrier.IsSELDefined && barrier.IsMELDefined);
            }
        }

        /// <summary>
        /// Applies predefined barrier design settings to current barrier
        /// </summary>
        public void ApplyBarrierDesign()
        {
            if (PredefinedBarrierDesign is BarrierLibraryPropData barrier)
            {
                // The library values are stored in the library entry's own unit system, so they
                // are converted from a temporary Units object built from that system into the
                // project units.
                var tempUnits = new Units();
                tempUnits.Unit_System = Rocfall3ProjectSettings.rocfallUnitsToStandard(barrier.PropUnits);

                Capacity = Units.SpecialConversions(barrier.GetCapacity(barrier.SelectedTestType), tempUnits, StagedProject.GetUnits(), Unit.UnitType.FORCE, 3);
                Elongation = Units.SpecialConversions(barrier.GetElongation(barrier.SelectedTestType), tempUnits, StagedProject.GetUnits(), Unit.UnitType.LENGTH, 3);

                // Applying a design always switches the barrier to Custom capacity, so the
                // converted capacity is used rather than being treated as infinite.
                barrierCapacityType = BarrierCapacityType.CUSTOM;
            }
        }

        /// <summary>
        /// Library link property for opening barrier library
        /// </summary>
        [DisplayProperty("Barrier Design Library", "BarrierLibraryLink"), SubDialogProperty("Open...", "PickList"), ResettingProperty]
        public object BarrierLibraryLink { get; set; }

        #endregion
        /// <summary>
        /// Shows elongation
        /// </summary>
        [DisplayProperty("Show Elongation", "IsShowElongation"), ResettingProperty]
        public bool IsShowElongation
        {
            get { return _IsShowElongation; }
            set
            {
                if (_IsShowElongation != value)
                {
                    _IsShowElongation = value;
                    this.RaisePropertyChanged("IsShowElongation");
                }
            }
        }
        /// <summary>
        /// Elongation amount property
        /// </summary>
        [DisplayProperty("Elongation", "[0,1000]", Unit.UnitType.LENGTH, "Elongation")]
        [ToggleEnable("IsCustom")]
        public double Elongation
        {
            get { return _Elongation; }
            set
            {
                if (_Elongation != value)
                {
                    _Elongation = value;
                    this.RaisePropertyChanged("Elongation");
                }
            }
        }

        /// <summary>
        /// Elongation colour property
        /// </summary>
        [DisplayProperty("Elongation Color", "ElongationColour")]
        public Color ElongationColour
        {
            get { return _ElongationColour; }
            set
            {
                if (_ElongationColour != value)
                {
                    _ElongationColour = value;
                    this.RaisePropertyChanged("ElongationColour");
                }
            }
        }
        /// <summary>
        /// Barrier orientation property
        /// </summary>
        [DisplayProperty("Flipped", "IsFlipped")]
        public bool IsFlipped
        {
            get { return _IsFlipped; }
            set
            {
                if (_IsFlipped != value)
                {
                    _IsFlipped = value;
                    this.RaisePropertyChanged("IsFlipped");
                }
            }
        }

        #region Capacity

        /// <summary>
        /// Capacity type of the barrier
        /// </summary>
        [DisplayProperty("Capacity Type", "barrierCapacityType"), ComboProperty(typeof(BarrierCapacityType)), ResettingProperty, ToggleEnable("IsCustom")]
        public BarrierCapacityType barrierCapacityType
        {
            get => _barrierCapacityType; set
            {
                if (_barrierCapacityType != value)
                {
                    _barrierCapacityType = value;
                    RaisePropertyChanged("barrierCapacityType");
                }
            }
        }

        /// <summary>
        /// Capacity of the barrier
        /// </summary>
        [DisplayProperty("Capacity", "[0,inf)", Unit.UnitType.FORCE, "Capacity"), ToggleEnable("IsCustom")]
        public double Capacity
        {
            get { return _Capacity; }
            set
            {
                if (_Capacity != value)
                {
                    _Capacity = value;
                    RaisePropertyChanged("Capacity");
                }
            }
        }

        /// <summary>
        /// The grid shows the name and colour, the model type with either the chosen design from
        /// the library (predefined) or the capacity (custom), the elongation when it is shown, and
        /// the flip.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            tree.AddNodeToRoot(nameof(Colour));
            tree.AddNodeToRoot(nameof(fenceModelTypeDialog));
            if (IsPredefined)
            {
                tree.AddNodeToRoot(nameof(PredefinedBarrierDesign));
                tree.AddNodeToRoot(nameof(BarrierLibraryLink));
            }
            tree.AddNodeToRoot(nameof(barrierCapacityType));
            if (barrierCapacityType == BarrierCapacityType.CUSTOM)
            {
                tree.AddNodeToRoot(nameof(Capacity));
            }
            tree.AddNodeToRoot(nameof(IsShowElongation));
            if (IsShowElongation)
            {
                tree.AddNodeToRoot(nameof(Elongation));
                tree.AddNodeToRoot(nameof(ElongationColour));
            }
            tree.AddNodeToRoot(nameof(IsFlipped));
            return tree;
        }

        public string DisplayNameOfType => "Barrier";
        #endregion

        #endregion
    }
}
