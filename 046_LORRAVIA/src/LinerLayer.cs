/*
 * Holds a liner property that can be one of three layer variants (standard, geosynthetic,
 * reinforced concrete), together with absolute stage factors keyed by Stage and relative stage
 * factors keyed by an int offset. The variants live in a fixed array whose slot index matches the
 * integer value of LayerType, so LayerTypeProps, buildTree and AllowedStageFactorEntries all reach
 * the active variant by casting the enum to an index. The non-copy constructors subscribe to the
 * project's stage-collection events, and every constructor calls initializeLists to fill the array
 * and factor collections before anything reads them. toXML and fromXML persist the type, each
 * variant in array order, and both factor collections. The abstract LinerLayer at the end defines
 * what each variant supplies: thickness lookup per stage, cloning, tree building, XML and unit
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Windows;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// This is a specification for a Liner Layer
    /// </summary>
    public class LinerLayerData : PropertyData, IStageFactorContainer<LinerStageFactors>, RFC_Scripting.StageFactors.IRelativeStageFactorContainer<LinerRelativeStageFactors>, IRFCProperty, IImportableProperty, RFC_Scripting.StageFactors.IRelativeStageFactorScriptingHandler, RFC_Scripting.StageFactors.IStageFactorScriptingHandler, ICanRestoreDefaults
    {

        
        #region Fields and Properties
        /// <summary>
        /// Exposes the backing colour array typed as IReadOnlyList, so callers see the four colours
        /// without an indexer setter.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }

        private readonly static Color[] _DEFAULT_COLOURS =
        {
            Color.FromArgb(255, 151, 50, 215), //purple
            Color.FromArgb(255, 42, 15, 76), //deep purple
            Color.FromArgb(255, 93, 45, 229),//purple-blue,
            Color.FromArgb(255, 14, 0, 118)
        };

        /// <summary>
        /// The getter returns a literal, so every read yields 0.7.
        /// </summary>
        public static double BLEND_MAX_FACTOR
        {
            get { return 0.7; }
        }

        /// <summary>
        /// The getter returns a literal, so every read yields 0.2.
        /// </summary>
        public static double BLEND_STEP_SIZE
        {
            get { return .2; }
        }

        private LinerLayerType _layerType;

        /// <summary>
        /// Gets or sets the layer type for this LinerLayerData.
        /// </summary>
        public LinerLayerType LayerType
        {
            get => _layerType;
            // Change notification fires only when the value actually differs; LayerTypeProps is
            // raised as well because it is derived from LayerType and would otherwise show a stale
            // variant.
            set
            {
                if (_layerType != value)
                {
                    var oldValue = _layerType;
                    _layerType = value;
                    RaisePropertyChanged("LayerType", oldValue, value);
                    RaisePropertyChanged("LayerTypeProps");
                }
            }
        }

        /// <summary>
        /// One slot per variant, filled by initializeLists at indexes 0, 1 and 2; the slot position
        /// must equal the LinerLayerType integer value because readers index by (int)LayerType.
        /// </summary>
        private LinerLayer[] _layer_types= new LinerLayer[3];
        public LinerLayer [] LayerTypes
        {
            get
            {
                return _layer_types; 
            }
        }

        /// <summary>
        /// Returns null when the enum value is at or beyond the array length, e.g. an enum value of
        /// 3 with three slots; a negative value would throw IndexOutOfRangeException instead.
        /// </summary>
        public LinerLayer LayerTypeProps
        {
            get
            {
                int index = (int)LayerType;
                if (index >= _layer_types.Length)
                {
                    return null;
                }
                return _layer_types[index];
            }
        }

        /// <summary>
        /// No bounds check here, so a key outside 0 to 2 throws IndexOutOfRangeException.
        /// </summary>
        public LinerLayer importLinerLayerTypes(int key)
        {
            return _layer_types[key];
        }


        /// <summary>
        /// The clone goes through the copy constructor and stays attached to the same StagedProject
        /// as this instance.
        /// </summary>
        public override object Clone()
        {
            return new LinerLayerData(this, this.StagedProject);
        }
        #endregion

        #region Constructors and Initialization

        /// <summary>
        /// The constructor for the IStagedProject.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name.</param>
        /// <param name="colour">The colour.</param>
        public LinerLayerData(IStagedProject project, string name, Color colour) : base(name, colour, "Liner Layer", project)
        {
            // The two collection handlers are empty virtual methods here, while the action
            // generator supplies an undoable action that updates stage factors when stages are
            // added or removed.
            project.PreviewStageCollectionChange += OnPreviewStagesChange;
            project.Stages.CollectionChanged += OnStagesChanged;
            project.PreviewStageCollectionChangeActionGenerator += this.GeneratePreActionForStageCollectionChange;

            initializeLists();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public LinerLayerData(LinerLayerData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // Must run before copying so the layer array and factor collections exist;
            // copyProperties then replaces them with copies of the source's.
            initializeLists();

            copyFrom(other);
        }

        /// <summary>
        /// Unlike the copy constructor, this one and the one above subscribe to the project's stage
        /// events.
        /// </summary>
        public LinerLayerData(IStagedProject project) : base("Liner Layer", project)
        {
            project.PreviewStageCollectionChange += OnPreviewStagesChange;
            project.Stages.CollectionChanged += OnStagesChanged;
            project.PreviewStageCollectionChangeActionGenerator += this.GeneratePreActionForStageCollectionChange;

            initializeLists();
        }

        /// <summary>
        /// Initializes the lists.
        /// </summary>
        private void initializeLists()
        {
            // Order is significant: slot 0 standard, 1 geosynthetic, 2 reinforced concrete,
            // matching the LinerLayerType values used as indexes.
            _layer_types[0] = new StandardLinerLayer(this);
            _layer_types[1] = new GeosyntheticLinerLayer(this);
            _layer_types[2] = new ReinforcedConcreteLinerLayer(this);

            // Absolute factors start from the project's stages with a default LinerStageFactors as
            // the template value.
            StageFactors = new StageFactors.StageDictionary<LinerStageFactors>(StagedProject, new LinerStageFactors());

            // Relative factors start with a single default entry at offset 0.
            RelativeStageFactors = new SortedDictionary<int, LinerRelativeStageFactors>();
            RelativeStageFactors.Add(0, new LinerRelativeStageFactors());

            FileLabel = "Liner Layer Property";
        }
        #endregion

        #region Defaults
        public void restore_defaults()
        {
            restoreDefaults(StagedProject.GetUnits());
        }

        /// <summary>
        /// The stage flag is written to the field directly, so no change notification is raised for
        /// it, while LayerType goes through its setter and notifies only if it was not already
        /// STANDARD; every variant in the array is reset, not just the active one.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            is_stage_prop_on = false;
            IsRelativeStaging = false;

            LayerType = LinerLayerType.STANDARD;

            foreach (LinerLayer layer in _layer_types)
            {
                layer.restoreDefaults(units);
            }
        }
        #endregion


        #region Event handlers for callbacks
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {

        }

        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {

        }

        /// <summary>
        /// Registered on the project so an undoable update of this property's stage factors is
        /// produced ahead of a stage collection change.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new UpdateStageFactorsForStageCollectionChangeAction<LinerStageFactors>(this, args);
        }
        #endregion

        /// <summary>
        /// Copy method
        /// </summary>
        /// <param name="other"></param>
        public override void copyProperties(PropertyData other)
        {
            // The argument must be a LinerLayerData; any other PropertyData makes the as-cast
            // yield null and the next line throw.
            LinerLayerData o = other as LinerLayerData;

            LayerType = o.LayerType;

            // Each variant is cloned, so the two properties never share layer objects after the
            // copy.
            for (int i = 0; i < _layer_types.Length; ++i)
            {
                _layer_types[i] = o._layer_types[i].clone();
            }

            is_stage_prop_on = o.is_stage_prop_on;
            IsRelativeStaging = o.IsRelativeStaging;
            StageFactors = new StageFactors.StageDictionary<LinerStageFactors>(o.StageFactors);
            // A new SortedDictionary is built, so adding or removing keys on one property does not
            // change the other's key set.
            RelativeStageFactors = new SortedDictionary<int, LinerRelativeStageFactors>(o.RelativeStageFactors);
        }
        #region XML Convertibles

        public override void fromXML(XObjectElement xLinerData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLinerData, xDoc);

            // A missing element falls back to STANDARD.
            LayerType = (LinerLayerType)xLinerData.Item("LinerLayerType",
                (int)LinerLayerType.STANDARD /* default */);

            int defaultLinerCount = 3;
            // Child elements are matched to array slots purely by position: the first child loads
            // into the standard slot, the second into geosynthetic, the third into reinforced
            // concrete.
            int linerCount = xLinerData.Item("linerCount", defaultLinerCount /*Default Layer Count*/);
            int i = 0;
            XObjectElement layers_xml = xLinerData.ObjectElement("xLiners");
            if (layers_xml != null)
            {
                foreach (XObjectElement xOneLiner in layers_xml.ObjectElements())
                {
                    _layer_types[i].fromXML(xOneLiner, xDoc);
                    i++;
                }
            }

            // Existing absolute factors are cleared first, so the loaded file fully defines them;
            // each factor is keyed by the Stage it reads from its own XML.
            StageFactors.Clear();

            int NUM_STAGE_FACTORS_DEFAULT = 0;
            int numStageFactors = xLinerData.Item("LinerLayerStageFactorsCount", NUM_STAGE_FACTORS_DEFAULT);
            XObjectElement xLs = xLinerData.ObjectElement("LinerLayerStageFactors");
            if (xLs != null)
            {
                foreach (var n in xLs.ObjectElements())
                {
                    LinerStageFactors factor = new LinerStageFactors();
                    // Two element names are accepted for the factor body; entries containing
                    // neither are skipped silently.
                    XObjectElement xFactor = n.ObjectElement("Factor") ?? n.ObjectElement("one_liner_layer_stage_factor");

                    if (xFactor != null)
                    {
                        factor.fromXML(xFactor, xDoc);
                        StageFactors.Add(factor.Stage, factor);
                    }
                }
            }

            // When these items are missing the current values are kept as defaults.
            is_stage_prop_on = xLinerData.Item("is_stage_prop_on", is_stage_prop_on);
            IsRelativeStaging = xLinerData.Item("IsRelativeStaging", IsRelativeStaging);

            RelativeStageFactors.Clear();
            xLinerData.Item("LinerRelativeStageFactorsCount", NUM_STAGE_FACTORS_DEFAULT);
            XObjectElement xLinerRelativeStageFactors = xLinerData.ObjectElement("LinerRelativeStageFactors");
            if (xLinerRelativeStageFactors != null)
            {
                foreach (var n in xLinerRelativeStageFactors.ObjectElements())
                {
                    LinerRelativeStageFactors factor = new LinerRelativeStageFactors();
                    // Each factor is keyed by its own RelativeStage; a duplicate key in the file
                    // makes SortedDictionary.Add throw ArgumentException.
                    XObjectElement xFactor = n.ObjectElement("RelativeFactor");

                    if (xFactor != null)
                    {
                        factor.fromXML(xFactor, xDoc);
                        RelativeStageFactors.Add(factor.RelativeStage, factor);
                    }
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xLinerData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xLinerData, xDoc);

            xLinerData.Item("LinerLayerType", (int)LayerType /*Default Type*/);

            // The count written is the array length, three; each variant writes itself into a
            // "one_liner" element tagged with its runtime type.
            xLinerData.Item("linerCount", _layer_types.Length /*Default count*/);
            XObjectElement xLayers = new XObjectElement("xLiners", typeof(LinerLayer[]));
            foreach (LinerLayer layer in _layer_types)
            {
                xLayers.Add(layer.toXML(new XObjectElement("one_liner", layer.GetType()),
                    xDoc));
            }
            xLinerData.Add(xLayers);

            xLinerData.Item("LinerLayerStageFactorsCount", StageFactors.Count);

            XObjectElement xLinerStageFactors = new XObjectElement("LinerLayerStageFactors",
                typeof(Dictionary<Stage, LinerStageFactors>));
            // Each factor is wrapped in a "StageFactor" element whose "Factor" child is the name
            // fromXML looks for first.
            foreach (var l in StageFactors.OrderedStageValues())
            {
                var xLinerStageFactor = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, LinerStageFactors>));

                xLinerStageFactor.Add(l.Value.toXML(new XObjectElement(
                    "Factor", typeof(LinerStageFactors)), xDoc));
                xLinerStageFactors.Add(xLinerStageFactor);
            }

            xLinerData.Add(xLinerStageFactors);
            xLinerData.Item("is_stage_prop_on", is_stage_prop_on);
            xLinerData.Item("IsRelativeStaging", IsRelativeStaging);

            xLinerData.Item("LinerRelativeStageFactorsCount", RelativeStageFactors.Count);

            XObjectElement xLinerRelativeStageFactors = new XObjectElement("LinerRelativeStageFactors",
                typeof(SortedDictionary<int, LinerRelativeStageFactors>));
            // SortedDictionary enumerates in ascending key order, so relative factors are written
            // from the smallest offset up.
            foreach (var ls in RelativeStageFactors)
            {
                var xLinerRelativeStageFactor = new XObjectElement("RelativeStageFactor", typeof(KeyValuePair<int, LinerRelativeStageFactors>));

                xLinerRelativeStageFactor.Add(ls.Value.toXML(new XObjectElement("RelativeFactor", typeof(LinerRelativeStageFactors)), xDoc));
                xLinerRelativeStageFactors.Add(xLinerRelativeStageFactor);
            }

            xLinerData.Add(xLinerRelativeStageFactors);

            return xLinerData;
        }

        /// <summary>
        /// The conversion is forwarded to each of the three variants, the inactive ones included.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var l in _layer_types)
            {
                l.ConvertToUnit(oldUnit, newUnit);
            }
        }

        #endregion XML Convertibles

        #region BuildTree

        /// <summary>
        /// The tree holds Name for the dialog, Colour for both the info viewer and the dialog, and
        /// the subtree of the active variant only; the index is not range-checked here, unlike
        /// LayerTypeProps.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree t = new RFCPropertyTree(this);
            t.AddNodeToRoot("Name", eRFCPropertyTreeFilters.DIALOG);
            t.AddNodeToRoot("Colour", new RFCPropertyFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.INFOVIEWER, eRFCPropertyTreeFilters.DIALOG }));
            t.AddSubTreeToRoot(_layer_types[(int)LayerType].buildTree(proj));

            return t;
        }
        #endregion BuildTree

        #region Targeted Stage Properties

        public bool IsStagePropOn
        {
            get { return is_stage_prop_on; }
            // The setter raises notification on every assignment, even when the value is
            // unchanged.
            set { is_stage_prop_on = value; RaisePropertyChanged("Is_Stage_Prop_On"); }
        }

        private bool is_stage_prop_on = false;

        public bool IsRelativeStaging { get; set; }

        public SortedDictionary<int, LinerRelativeStageFactors> RelativeStageFactors { get; set; }

		public StageFactors.StageDictionary<LinerStageFactors> StageFactors { get; set; }

		/// <summary>
		/// Builds the list of stageable field names for the active variant. Example: a standard
		/// layer that is not plastic and uses thickness geometry yields "Other : Stage", "Standard
		/// : Youngs Modulus", "Standard : Poisson's Ratio", "Standard : Thickness". A reinforced
		/// concrete layer without concrete yields only the stage entry.
		/// </summary>
		public List<string> AllowedStageFactorEntries(bool is_relative_staging)
		{
			List<string> entry_strings = new List<string>();

			entry_strings.Add(is_relative_staging ? "Other : Relative Stage" : "Other : Stage");

			if (LayerType.Equals(LinerLayerType.STANDARD))
			{
				// The as-cast relies on the slot order matching LayerType, so the active slot
				// holds this subclass.
				StandardLinerLayer layer = LayerTypeProps as StandardLinerLayer;
				entry_strings.Add("Standard : Youngs Modulus");
				entry_strings.Add("Standard : Poisson's Ratio");
				if (layer.IsPlastic)
				{
					entry_strings.Add("Standard : Shear Strength");
					entry_strings.Add("Standard : Compressive Strength");
					entry_strings.Add("Standard : Compressive Strength (Res)");
					entry_strings.Add("Standard : Tensile Strength");
					entry_strings.Add("Standard : Tensile Strength (Res)");
				}
				if (layer.Is_geometry_thickness)
				{
					entry_strings.Add("Standard : Thickness");
				}
				else
				{
					entry_strings.Add("Standard : Area");
					entry_strings.Add("Standard : Moment of Inertia");
				}
			}
			else if (LayerType.Equals(LinerLayerType.GEOSYNTHETIC))
			{
				GeosyntheticLinerLayer layer = LayerTypeProps as GeosyntheticLinerLayer;
				entry_strings.Add("Geosynthetic : Tensile Modulus");
				if (layer.IsPlastic)
				{
					entry_strings.Add("Geosynthetic : Tensile Strength");
					entry_strings.Add("Geosynthetic : Tensile Strength (Res)");
				}
			}
			else if (LayerType.Equals(LinerLayerType.REINFORCED_CONCRETE))
			{
				ReinforcedConcreteLinerLayer layer = LayerTypeProps as ReinforcedConcreteLinerLayer;
				if (layer.HasConcrete)
				{
					entry_strings.Add("ReinforcedConcrete : Thickness");
					entry_strings.Add("ReinforcedConcrete : Youngs Modulus");
					entry_strings.Add("ReinforcedConcrete : Poisson's Ratio");
					if (layer.IsPlastic)
					{
						entry_strings.Add("ReinforcedConcrete : Shear Strength");
						entry_strings.Add("ReinforcedConcrete : Compressive Strength");
						entry_strings.Add("ReinforcedConcrete : Tensile Strength");
					}
				}
			}

			return entry_strings;
		}

		/// <summary>
		/// Relative staging counts as on only when staging itself is also enabled.
		/// </summary>
		public bool IsRelativeStagingOn()
        {
            return IsStagePropOn && IsRelativeStaging;
        }

        public Type StageFactorType => typeof(LinerStageFactors);

        public Type RelativeStageFactorType => typeof(LinerRelativeStageFactors);

        /// <summary>
        /// Keys are relative offsets when relative staging is set; otherwise each Stage is turned
        /// into its model index and then into the UI stage number, and a later entry mapping to the
        /// same number overwrites an earlier one.
        /// </summary>
        public Dictionary<int, StageableValues> DefinedStageFactors
        {
            get
            {
                Dictionary<int, StageableValues> return_dic = new Dictionary<int, StageableValues>();
                if (IsRelativeStaging)
                {
                    foreach (KeyValuePair<int, LinerRelativeStageFactors> kvp in RelativeStageFactors)
                    {
                        return_dic[kvp.Key] = kvp.Value;
                    }
                }
                else
                {
                    foreach (KeyValuePair<Stage, LinerStageFactors> kvp in StageFactors.OrderedStageValues())
                    {
                        return_dic[RFC_Scripting.StageFactors.StageIndexConverter.GetUIStageFromModelStage(StagedProject.getIndex(kvp.Key))] = kvp.Value;
                    }
                }
                return return_dic;
            }
        }

        /// <summary>
        /// The staging mode decides the valid range: relative offsets start at 0, absolute stage
        /// numbers at 1.
        /// </summary>
        public bool CheckForValidStage(int stageNumBaseOne, out string log)
        {
            if (IsRelativeStaging)
                return CheckForValidStage_Relative(stageNumBaseOne, out log);
            return CheckForValidStage_Absolute(stageNumBaseOne, out log);
        }

        private bool CheckForValidStage_Relative(int stageNumBaseOne, out string log)
        {
            log = "";
            if (stageNumBaseOne < 0)
            {
                log = "Stage must be non-negative.";
                return false;
            }
            return true;
        }

        private bool CheckForValidStage_Absolute(int stageNumBaseOne, out string log)
        {
            log = "";
            // Example: with NumStages of 5, values 1 to 5 pass, while 0 or 6 fail and set the log
            // message.
            if (stageNumBaseOne < 1 || stageNumBaseOne > StagedProject.NumStages)
            {
                log = string.Format("Stage not in the valid range. Stage must be between 1 and {0} inclusive.", StagedProject.NumStages);
                return false;
            }
            return true;
        }
        #endregion Targeted Stage Properties

        public string DisplayNameOfType { get { return "Liner"; } }
	}

    /// <summary>
    /// Base for the three liner variants; each subclass answers thickness queries for an absolute
    /// or relative stage using collections and the staging flag passed in by the owning
    /// LinerLayerData.
    /// </summary>
    public abstract class LinerLayer : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        protected abstract void OnLinerLayerTypeChange();


        [DisplayProperty("Material Type", "IsPlastic")]
        [ComboProperty(typeof(eIsPlasticMaterial))]
        public bool IsPlastic
        {
            // The setter assigns without raising change notification.
            get => isPlastic;
            set => isPlastic = value;
        }

        #region Target Stages

        protected bool isPlastic = false;

        /// <summary>
        /// A stage counts as staged only when it is non-null, staging is enabled, and the factor
        /// dictionary reports the stage as part of the project.
        /// </summary>
        protected bool IsStaged(Stage s, StageFactors.StageDictionary<LinerStageFactors> StageFactors, bool is_stage_prop_on)
        {
            return s != null && is_stage_prop_on && StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// A relative offset counts as staged only when it is zero or more, staging is enabled, and
        /// an entry exists under that exact key.
        /// </summary>
        protected bool IsRelativeStaged(int dstage, SortedDictionary<int,LinerRelativeStageFactors> StageFactors, bool is_stage_prop_on)
        {
            return dstage >= 0 && is_stage_prop_on && StageFactors.ContainsKey(dstage);
        }

        /// <summary>
        /// The owner's factor collections and flag are passed in because the variants do not keep
        /// their own references to them.
        /// </summary>
        public abstract double getThickness(Stage s, StageFactors.StageDictionary<LinerStageFactors> StageFactors, bool is_stage_prop_on);
        public abstract double getThicknessAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, bool is_stage_prop_on);
        #endregion

        public LinerLayer() { }

        /// <summary>
        /// Base implementations here and for XML and unit conversion do nothing, so a subclass that
        /// does not override them keeps its values unchanged.
        /// </summary>
        public virtual void restoreDefaults(Units units)
        {

        }


        #region XML Convertibles
        /// <summary>
        /// Converts this LinerLayer to an XObjectElement. Should be overriden by subclasses.
        /// </summary>
        /// <param name="xLiners">The element to write into</param>
        /// <param name="xDoc">The XML Document</param>
        /// <returns>An XObjectElement representing this LinerLayer</returns>
        public virtual XObjectElement toXML(XObjectElement xLiners, XDocumentWithMetadata xDoc)
        {
            return xLiners;
        }

        public virtual void fromXML(XObjectElement xLiners, XDocumentWithMetadata xDoc)
        {

        }


        /// <summary>
        /// Converts all numerical values on the liner layer from the old unit to the new unit. 
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {

        }
        #endregion

        /// <summary>
        /// Called by LinerLayerData.copyProperties to give a copied property its own independent
        /// variant objects.
        /// </summary>
        public abstract LinerLayer clone();

        /// <summary>
        /// Build PropertyTree for selection
        /// </summary>
        /// <returns></returns>
        public abstract RFCPropertyTree buildTree(IStagedProject proj);


    }
}
