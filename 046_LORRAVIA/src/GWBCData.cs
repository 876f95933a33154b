/*
 * Models one groundwater boundary condition as a set of preference objects, one for each GWBCType,
 * with the `type` property choosing which one is active through current_prop. A value at a stage
 * comes from the active preference's base value. That value is constant for steady types and
 * interpolated by stage time for the transient one, and is then multiplied by a stage factor when
 * UseStageFactors is on. When `type` is Transient, the classification properties (has_text,
 * is_nodal, is_load_applicable and the rest) judge by Transient.sub_type instead of `type`. init
 * must run before anything reads the preferences or StageFactors. Copying and XML loading write
 * into the objects init created, and toXML saves each preference under its own named child
 * element, followed by the stage factors in stage order.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace LORRAVIA
{
    /// <summary>
    /// Keeps values for all condition kinds at once, so switching `type` back and forth keeps what
    /// was entered for the other kinds. Four preferences are BasicPreference (no value), six are
    /// SteadyPreference and one is the TransientPreference.
    /// </summary>
    public class GWBCData : BoundaryApplicationData, IStageFactorContainer<GWBCStageFactors>
    {
        /// <summary>
        /// Backing field for StageFactors; copyProperties replaces the whole dictionary through the
        /// setter instead of editing it in place.
        /// </summary>
        private StageDictionary<GWBCStageFactors> StageFactors_;
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.BasicPreference None { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.SteadyPreference TotalHead { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.BasicPreference ZeroPressure { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.SteadyPreference NodalFlowRate { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.SteadyPreference NormalInfiltration { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.SteadyPreference VerticalInfiltration { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.BasicPreference Unknown { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.BasicPreference UnknownElementFormulation { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.SteadyPreference PressureHead { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.SteadyPreference PorePressure { get; set; }
        /// <summary>
        /// GW Preferences
        /// </summary>
        public GWBCData.TransientPreference Transient { get; set; }

        /// <summary>
        /// Colour takes the first steady default colour. The preset type is assigned after init,
        /// and the type setter raises notifications only if the preset differs from the current
        /// value.
        /// </summary>
        public GWBCData(IStagedProject project, string name, GWBCType preset) : base(project, name, "GWBCData")
        {
            Colour = DEFAULT_COLOURS[0];
            init();
            type = preset;
        }
        /// <summary>
        /// init builds fresh preference objects first and copyFrom then fills them, so the clone's
        /// steady values and transient points are its own objects rather than shared with the
        /// source.
        /// </summary>
        public GWBCData(GWBCData other, IStagedProject project) : base(project, other.Name, other.PropertyType)
        {
            // Subscribes to stage events only when the given project differs from the source's,
            // so a clone within the same project is not subscribed.
            init(other.StagedProject != project);
            copyFrom(other);
        }
        /// <summary>
        /// Name and property type are both "GWBCData", and `type` keeps its default value because
        /// no preset is applied.
        /// </summary>
        public GWBCData(IStagedProject project) : base(project, "GWBCData", "GWBCData")
        {
            init();
        }
        /// <summary>
        /// Shared by every constructor: it creates the preference objects, the stage-factor
        /// dictionary and, when asked, the stage event subscriptions. Later code dereferences these
        /// preferences without null checks.
        /// </summary>
        private void init(bool subscribe = true)
        {
            FileLabel = "GWBC Property";

            None = new GWBCData.BasicPreference();
            TotalHead = new GWBCData.SteadyPreference();
            ZeroPressure = new GWBCData.BasicPreference();
            NodalFlowRate = new GWBCData.SteadyPreference();
            NormalInfiltration = new GWBCData.SteadyPreference();
            VerticalInfiltration = new GWBCData.SteadyPreference();
            Unknown = new GWBCData.BasicPreference();
            UnknownElementFormulation = new GWBCData.BasicPreference();
            PressureHead = new GWBCData.SteadyPreference();
            PorePressure = new GWBCData.SteadyPreference();
            Transient = new GWBCData.TransientPreference();

            // Gives is_transient = false a type to restore to, even if is_transient was never set
            // true before.
            last_used_type = GWBCType.TotalHead;

            // Stage factors start switched off and the dictionary is seeded with a default
            // GWBCStageFactors, which is stage BEFORE_FIRST with factor 1.0.
            UseStageFactors = false;
            StageFactors = new StageDictionary<GWBCStageFactors>(StagedProject, new GWBCStageFactors());

            // The clone constructor passes false here when the project is the same one, and a null
            // project skips the subscriptions entirely.
            if (subscribe && StagedProject != null)
            {
                StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                StagedProject.Stages.CollectionChanged += OnStagesChanged;
                // Lets the project ask this object for an undoable action before the stage
                // collection changes; see GeneratePreActionForStageCollectionChange.
                StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }
        }
        /// <summary>
        /// Stage-based manager for factors for each material property
        /// </summary>
        public StageDictionary<GWBCStageFactors> StageFactors
        {
            get { return StageFactors_; }
            set
            {
                // Notifies only when a different dictionary is assigned; assigning the same one
                // again does nothing.
                if (value != StageFactors_)
                {
                    StageFactors_ = value;
                    RaisePropertyChanged("StageFactors");
                }
            }
        }

        /// <summary>
        /// Does nothing here. Stage-factor upkeep for stage collection changes goes through the
        /// undoable action built in GeneratePreActionForStageCollectionChange.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            //interface method
        }

        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            // The action receives this container and the pending collection change, so the stage
            // factors can be adjusted as one undoable step.
            return new UpdateStageFactorsForStageCollectionChangeAction<GWBCStageFactors>(this, args);
        }
        /// <summary>
        /// Set the nave of a property, based on its type
        /// </summary>
        public void UpdateName()
        {
            // Parsing the member's own name gives back the same member, so Name becomes the enum
            // member name; for example, type TotalHead gives Name "TotalHead".
            Name = Enum.Parse(type.GetType(), type.ToString()).ToString();
        }
        /// <summary>
        /// Whether current selection is has text property
        /// </summary>
        public override bool has_text
        {
            get
            {
                if (is_transient)
                {
                    // For a transient condition the text rule follows the sub type; for example,
                    // Transient with sub_type TotalHead gives true, and with sub_type None gives
                    // false.
                    return Transient.sub_type != GWBCType.ZeroPressure
                        && Transient.sub_type != GWBCType.Unknown
                        && Transient.sub_type != GWBCType.UnknownElementFormulation
                        && Transient.sub_type != GWBCType.None;
                }
                // The value-less kinds (ZeroPressure, Unknown, UnknownElementFormulation, None)
                // carry no text. Transient never reaches this line, because it returns above.
                return (type != GWBCType.ZeroPressure
                        && type != GWBCType.Unknown
                        && type != GWBCType.UnknownElementFormulation
                        && type != GWBCType.None);
            }

        }
        public bool is_transient
        {
            get
            {
                return type == GWBCType.Transient;
            }
            set
            {
                // Setting true remembers the current type so that setting false can restore it.
                // Setting true while already transient stores Transient as the remembered type, so
                // a following false leaves the type at Transient.
                if (value)
                {
                    last_used_type = type;
                    type = GWBCType.Transient;
                }
                else
                {
                    // Restores whatever was saved, which is TotalHead if nothing was saved since
                    // init.
                    type = last_used_type;
                }
            }
        }
        /// <summary>
        /// Whether this condition is a type of nodal boundary condition
        /// </summary>
        public override bool is_nodal
        {
            get
            {
                if (is_transient)
                {
                    // Only the two infiltration kinds are non-nodal, so None, ZeroPressure and the
                    // Unknown kinds all count as nodal.
                    return (Transient.sub_type != GWBCType.NormalInfiltration 
                        && Transient.sub_type != GWBCType.VerticalInfiltration);
                }
                return (type != GWBCType.NormalInfiltration 
                    && type != GWBCType.VerticalInfiltration);
            }
        }

        /// <summary>
        /// Whether this condition is a type of head-based condition
        /// </summary>
        public bool is_load_applicable
        {
            get
            {
                if (is_transient)
                {
                    // Limited to the head and pressure kinds (TotalHead, PressureHead,
                    // PorePressure); flow, infiltration and value-less kinds give false.
                    return (Transient.sub_type == GWBCType.TotalHead 
                        || Transient.sub_type == GWBCType.PressureHead 
                        || Transient.sub_type == GWBCType.PorePressure);
                }
                return (type == GWBCType.TotalHead 
                    || type == GWBCType.PressureHead 
                    || type == GWBCType.PorePressure);
            }
        }

        /// <summary>
        /// Whether this condition is type of a flow-based condition
        /// </summary>
        public bool is_nodal_flow
        {
            get
            {
                if (is_transient)
                {
                    // Groups the point flow rate with both infiltration kinds; is_nodal_flow_true
                    // below narrows this to NodalFlowRate alone.
                    return (Transient.sub_type == GWBCType.NodalFlowRate
                        || Transient.sub_type == GWBCType.VerticalInfiltration
                        || Transient.sub_type == GWBCType.NormalInfiltration);
                }
                return (type == GWBCType.NodalFlowRate
                    || type == GWBCType.VerticalInfiltration
                    || type == GWBCType.NormalInfiltration);
            }
        }

        /// <summary>
        /// Whether this condition is type of a true flow-based condition
        /// </summary>
        public bool is_nodal_flow_true
        {
            get
            {
                if (is_transient)
                {
                    return Transient.sub_type == GWBCType.NodalFlowRate;
                }
                return type == GWBCType.NodalFlowRate;
            }
        }

        /// <summary>
        /// Whether this condition is type of a normal discharge condition
        /// </summary>
        public override bool is_normal
        {
            get
            {
                if(is_transient)
                {
                    // Only NormalInfiltration counts as normal; VerticalInfiltration gives false.
                    return Transient.sub_type == GWBCType.NormalInfiltration;
                }
                return type == GWBCType.NormalInfiltration;
            }
        }
        /// <summary>
        /// Whether the current property is marked as seepage
        /// </summary>
        public bool is_seepage
        {
            // Reads the flag from current_prop. For a transient condition that is the Transient
            // preference itself, not the steady preference that matches its sub type.
            get { return current_prop.is_seepage; }
        }
        /// <summary>
        /// Gets the default color for an arrow boundary condition.
        /// </summary>
        public override System.Drawing.Color arrow_default_color
        {
            get
            {
                // Colour depends only on whether the condition is transient; the sub type does not
                // change it.
                if(is_transient)
                {
                    return System.Drawing.Color.Red;
                }
                else
                {
                    return System.Drawing.Color.Blue;
                }
            }
        }
        /// <summary>
        /// Property characeterized as current value
        /// </summary>
        private BasicPreference current_prop
        {
            get
            {
                // Stays null for any type value that has no case below; getDefaultValue relies on
                // this to fall back to 1.
                BasicPreference p = null;
                switch (type)
                {
                    case GWBCType.None:
                        p = None;
                        break;

                    case GWBCType.PorePressure:
                        p = PorePressure;
                        break;

                    case GWBCType.PressureHead:
                        p = PressureHead;
                        break;

                    case GWBCType.TotalHead:
                        p = TotalHead;
                        break;

                    case GWBCType.ZeroPressure:
                        p = ZeroPressure;
                        break;

                    case GWBCType.Unknown:
                        p = Unknown;
                        break;
                    case GWBCType.UnknownElementFormulation:
                        p = UnknownElementFormulation;
                        break;

                    case GWBCType.NodalFlowRate:
                        p = NodalFlowRate;
                        break;
                    // Returns the TransientPreference itself, whose getValueAtStage interpolates
                    // the time points for the stage's time.
                    case GWBCType.Transient:
                        p = Transient;
                        break;
                    case GWBCType.NormalInfiltration:
                        p = NormalInfiltration;
                        break;
                    case GWBCType.VerticalInfiltration:
                        p = VerticalInfiltration;
                        break;
                    default:
                        break;
                }
                return p;
            }
        }

        /// <summary>
        /// Gets the base value of the current property at a particular stage, without stage factors.
        /// Returns 1 if no property matches the current type.
        /// </summary>
        /// <param name="s">Provided stage</param>
        /// <returns>Base value at stage 's'</returns>
        public double getDefaultValue(Stage s)
        {
            // For example, a value-less kind such as ZeroPressure maps to a BasicPreference and
            // returns 0 here, not 1; only an unmatched type reaches the 1.
            if (current_prop == null)
            {
                return 1;
            }
            return current_prop.getValueAtStage(s);
        }

        /// <summary>
        /// Gets the value of the material property at a particular stage, as chosen be the user
        /// The value at a stage is product of base value and stage factor of the corresponding stage
        /// </summary>
        /// <param name="s">Provided stage</param>
        /// <returns>Material property at stage 's'</returns>
        public double getValueAtStage(Stage s)
        {
            // For example, TotalHead with value 10, UseStageFactors on and a factor of 0.5 for
            // stage s gives 10 * 0.5 = 5; with UseStageFactors off the result is 10.
            double retval = current_prop.getValueAtStage(s); //base value
            // An empty dictionary skips the factor even when UseStageFactors is on, leaving the
            // base value unscaled.
            if (UseStageFactors && StageFactors.Count > 0)
            {
                // The stage lookup goes through the StageDictionary indexer, so what happens for a
                // stage without its own entry is decided there.
                double factor = StageFactors[s].Factor;
                retval *= factor; //apply the factor to the base value
            }
            return retval;
        }

        /// <summary>
        /// Tries to get the stage factor for a given stage. Returns false if no
        /// StageFactor is defined for that stage
        /// </summary>
        /// <param name="s">The stage to get a factor for</param>
        /// <param name="factor">The corresponding factor, or NaN if no factor exists for the key</param>
        /// <returns>True iff there was any stage factor found for the provided stage</returns>
        public bool TryGetStageFactor(Stage s, out double factor)
        {
            GWBCStageFactors stageFactor = null;
            // The checks short-circuit left to right, so stageFactor is read only after
            // UseStageFactors is on, the stage and dictionary are non-null and the lookup found a
            // non-null entry.
            bool searchResult = UseStageFactors &&
                                s != null &&
                                StageFactors != null &&
                                   StageFactors.TryGetValue(s, out stageFactor) &&
                                   stageFactor != null;
            // A false result always reports NaN, even if a factor exists but UseStageFactors is
            // off.
            factor = searchResult ? stageFactor.Factor : Double.NaN;
            return searchResult;
        }

        /// <summary>
        /// Returns the material property value of this material at particular stage,
        /// formatted simply as string.
        /// </summary>
        /// <param name="s">Provided stage</param>
        /// <returns>Material property at stage 's' formatted as string</returns>
        public override string getAllValuesAtStageAsString(Stage s)
        {
            // double.ToString() uses the current culture, so the decimal separator follows the
            // user's locale.
            return getValueAtStage(s).ToString();
        }

        /// <summary>
        /// Returns the context-independent icon for this boundary condition.
        /// </summary>
        public override string GetContextIndependentIconPath()
        {
            // Steady and value-less kinds have fixed icons; a type that matches no case returns
            // the empty string.
            string path = "";
            switch (this.type)
            {
                case GWBCType.None:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_zero_flow_none.ico";
                    break;

                case GWBCType.PorePressure:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_pore_pressure.ico";
                    break;

                case GWBCType.PressureHead:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_pressure_head.ico";
                    break;

                case GWBCType.TotalHead:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_total_head.ico";
                    break;

                case GWBCType.ZeroPressure:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_pzero_total_head.ico";
                    break;

                case GWBCType.Unknown:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_undefined_old.ico";
                    break;
                case GWBCType.UnknownElementFormulation:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_undefined.ico";
                    break;

                case GWBCType.NodalFlowRate:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_flow.ico";
                    break;

                case GWBCType.VerticalInfiltration:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_verti.ico";
                    break;
                case GWBCType.NormalInfiltration:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_normal_discharge.ico";
                    break;
                case GWBCType.Transient:
                    // Transient icons depend on the sub type, so the choice is passed to the
                    // preference.
                    path = Transient.GetIconPath();
                    break;
            }
            return path;
        }
        /// <summary>
        /// Type that is restored when is_transient is set to false.
        /// </summary>
        GWBCType last_used_type;
        /// <summary>
        /// Backing field for `type`; assign through the property so the notifications are raised.
        /// </summary>
        GWBCType type_;
        /// <summary>
        /// type of condition
        /// </summary>
        public GWBCType type
        {
            get
            {
                return type_;
            }
            set
            {
                // Also raises is_stagable, because that property is derived from type. The other
                // derived flags (has_text, is_nodal and so on) get no notification here.
                if (type_ != value)
                {
                    this.type_ = value;
                    RaisePropertyChanged("is_stagable");
                    RaisePropertyChanged("type");
                }
            }
        }
        /// <summary>
        /// Four opaque ARGB colours for steady conditions; the constructor with a preset uses the
        /// first one.
        /// </summary>
        static Color[] _DEFAULT_COLOURS = new Color[] {Color.FromArgb(255, 50, 215, 213), Color.FromArgb(255, 54, 50, 215),
                                                                Color.FromArgb(255, 0, 114, 255), Color.FromArgb(255, 19, 36, 126)};
        /// <summary>
        /// Three opaque ARGB colours for transient conditions.
        /// </summary>
        static Color[] _DEFAULT_COLOURS_TRANSIENT = new Color[] { Color.FromArgb(255, 255, 0, 72), Color.FromArgb(255, 95, 0, 72),
                                                                Color.FromArgb(255, 196, 0, 101) };
        /// <summary>
        /// Exposes only the steady palette, read-only.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get
            {
                return _DEFAULT_COLOURS;
            }
        }
        /// <summary>
        /// The index wraps around the palette; for example, indx 5 gives 5 % 4 = 1 (second steady
        /// colour) or 5 % 3 = 2 (third transient colour). indx must be non-negative, because C# %
        /// keeps the sign of the dividend.
        /// </summary>
        public static Color getDefaultColor(bool is_transient, int indx)
        {
            if (is_transient)
            {
                return _DEFAULT_COLOURS_TRANSIENT[indx % _DEFAULT_COLOURS_TRANSIENT.Length];
            }
            else
            {
                return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length];
            }
        }

        /// <summary>
        /// Preference for kinds with no value, and the base for the others. It carries only the
        /// seepage flag, reports value 0 and an empty icon path.
        /// </summary>
        public class BasicPreference : IXMLConvertible
        {
            private bool is_seepage_;
            public bool is_seepage { get { return is_seepage_; } set { is_seepage_ = value; } }
            public BasicPreference()
            {
                is_seepage = false;
            }
            /// <summary>
            /// Subclasses call this first and then copy their own fields.
            /// </summary>
            public virtual void CopyFrom(GWBCData.BasicPreference b)
            {
                is_seepage = b.is_seepage;
            }
            public virtual string GetIconPath()
            {
                return "";
            }
            /// <summary>
            /// Value-less kinds (None, ZeroPressure, Unknown, UnknownElementFormulation) use this
            /// class, so their value at any stage is 0.
            /// </summary>
            public virtual double getValueAtStage(Stage s)
            {
                return 0;
            }
            /// <summary>
            /// A null element leaves the flag unchanged; the current value is passed as the
            /// fallback when "is_seepage" is absent.
            /// </summary>
            public virtual void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                if (xData != null)
                {
                    is_seepage_ = xData.Item("is_seepage", is_seepage_);
                }
            }
            /// <summary>
            /// Writes into the caller's element and returns that same element, so calls can be
            /// chained by subclasses.
            /// </summary>
            public virtual XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                xData.Item("is_seepage", is_seepage_);
                return xData;
            }
        }
        /// <summary>
        /// Preference holding one constant value that is returned for every stage.
        /// </summary>
        public class SteadyPreference : BasicPreference
        {
            private double value_;
            public double value { get { return value_; } set { value_ = (value); } }
            public override double getValueAtStage(Stage s)
            {
                return this.value;
            }
            /// <summary>
            /// b must be a SteadyPreference, because the cast result is used without a null check.
            /// </summary>
            public override void CopyFrom(GWBCData.BasicPreference b)
            {
                base.CopyFrom(b);
                GWBCData.SteadyPreference b1 = (b as GWBCData.SteadyPreference);
                this.value = b1.value;
            }
            public SteadyPreference() : base()
            {
                this.value = 0;
            }
            /// <summary>
            /// Copy constructor; the base constructor runs implicitly before CopyFrom overwrites
            /// the flag and value.
            /// </summary>
            public SteadyPreference(SteadyPreference b)
            {
                CopyFrom(b);
            }
            public SteadyPreference(double value_) : base()
            {
                value = value_;
            }
            /// <summary>
            /// Nothing is read when the element is absent, so the value stays as it was, for
            /// example 0 from the default constructor.
            /// </summary>
            public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                if (xData != null)
                {
                    base.fromXML(xData, xDoc);
                    this.value = xData.Item("value", this.value);
                }
            }
            public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                base.toXML(xData, xDoc);
                xData.Item("value", this.value);
                return xData;
            }
        }
        /// <summary>
        /// Time-dependent preference. It holds (time, value) points plus the steady kind it stands
        /// for in sub_type, and a name, uid and linked condition.
        /// </summary>
        public class TransientPreference : BasicPreference
        {
            public string gw_uid_;
            public GWBCData link_;
            ObservableCollection<TransientPoint> points_;
            GWBCType sub_type_;
            string name_;
            public const string constant_id = "<RS-TransientCondition-Constant>";
            /// <summary>
            /// Seepage is allowed for every transient condition.
            /// </summary>
            public bool is_seepage_enabled { get { return true; } }
            /// <summary>
            /// "&lt;not_set&gt;" is the uid the default constructor assigns; is_final holds until
            /// another uid is set or loaded.
            /// </summary>
            public bool is_final { get { return gw_uid == "<not_set>"; } }
            /// <summary>
            /// This setter and the ones below only store the new value; none raises a change
            /// notification.
            /// </summary>
            public string gw_uid { get { return gw_uid_; } set { if (value != gw_uid_) { gw_uid_ = value; } } }
            public GWBCData link { get { return link_; } set { if (value != link_) { link_ = value; } } }
            public GWBCType sub_type
            {
                get { return sub_type_; }
                set
                {
                    if (sub_type_ != value)
                    {
                        this.sub_type_ = value;
                    }
                }
            }
            public string name
            {
                get { return name_; }
                set
                {
                    if (name_ != value)
                    {
                        this.name_ = value;
                    }
                }
            }
            /// <summary>
            /// b must be a TransientPreference and this object's points must already exist. Points
            /// are copied one by one through the TransientPoint copy constructor, while link is
            /// copied as a reference, so both objects point to the same linked condition.
            /// </summary>
            public override void CopyFrom(GWBCData.BasicPreference b)
            {
                base.CopyFrom(b);
                GWBCData.TransientPreference b1 = (b as GWBCData.TransientPreference);
                points.Clear();
                foreach(TransientPoint p in b1.points)
                {
                    points.Add(new TransientPoint(p));
                }
                this.name = b1.name;
                this.sub_type = b1.sub_type;
                this.link = b1.link;
                this.gw_uid = b1.gw_uid;
            }
            /// <summary>
            /// Points are taken to be in ascending time order; nothing here sorts them. With the
            /// default points (0,20),(2,18),(4,16),(6,14) and stage time 3, i = 1 brackets 2 &lt; 3
            /// &lt; 4, so frac = 0.5 and the value is 18*0.5 + 16*0.5 = 17.
            /// </summary>
            public override double getValueAtStage(Stage s)
            {
                double t = s.Time;
                ObservableCollection<TransientPoint> sorted = points;
                // Fewer than two points gives 0, including the case of a single point.
                if (sorted.Count <= 1) { return 0; }
                // Clamps outside the covered range: with the defaults, time -1 gives 20 and time 7
                // gives 14.
                if (sorted.First().time >= t) { return sorted.First().value; }
                if (sorted.Last().time <= t) { return sorted.Last().value; }
                double value = 0;
                for(int i = 0; i < sorted.Count() - 1; i++)
                {
                    // An exact hit returns that point's value; for example, time 4 returns 16 at i
                    // = 2. The last point is covered by the clamp above.
                    if (sorted[i].time == t)
                    {
                        return sorted[i].value;
                    }
                    if (sorted[i].time < t && t < sorted[i+1].time)
                    {
                        double frac = (t - sorted[i].time) / (sorted[i + 1].time - sorted[i].time);
                        value = sorted[i].value * (1 - frac) + sorted[i + 1].value * frac;
                        break;
                    }
                }
                // Reached with 0 only if no pair brackets t, which can happen when the points are
                // not in ascending order.
                return value;
            }
            /// <summary>
            /// Returns the proper container units string representation (no colors).
            /// </summary>
            /// <param name="unit">LORRAVIA.Units object</param>
            /// <returns>The container's units (input units)</returns>
            public string GetUnit(Units unit)
            {
                // Sub types without a unit label (None, ZeroPressure and the Unknown kinds) return
                // the empty string.
                string units = "";

                switch (this.sub_type)
                {
                    case GWBCType.TotalHead:
                        units = $"Total Head ({ unit.length() })";
                        break;
                    case GWBCType.NodalFlowRate:
                        units = $"Flow Rate ({ unit.volume() }/{ unit.time() })";
                        break;
                    case GWBCType.PorePressure:
                        units = $"Pore Pressure ({ unit.stress() })";
                        break;
                    case GWBCType.PressureHead:
                        units = $"Pressure Head ({ unit.length() })";
                        break;
                    case GWBCType.VerticalInfiltration:
                        units = $"Infiltration ({ unit.length() }/{ unit.time() })";
                        break;
                    case GWBCType.NormalInfiltration:
                        units = $"Infiltration ({ unit.length() }/{ unit.time() })";
                        break;
                }

                return units;
            }
            /// <summary>
            /// Returns the context-independent icon for this boundary condition.
            /// </summary>
            public override string GetIconPath()
            {
                // Sub types without a transient icon return the empty string.
                string path = "";
                switch (this.sub_type)
                {
                    case GWBCType.None:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_zero_flow_none.ico";
                        break;
                    case GWBCType.TotalHead:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_total.ico";
                        break;
                    case GWBCType.NodalFlowRate:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_flow1.ico";
                        break;
                    case GWBCType.PorePressure:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_pore_pressure_transient.ico";
                        break;
                    case GWBCType.PressureHead:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_pressure_head_transient.ico";
                        break;
                    case GWBCType.VerticalInfiltration:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_vertical_trans.ico";
                        break;
                    case GWBCType.NormalInfiltration:
                        path = "/ScientificComputing;component/Icons/GroundWater/bc_normal_trans.ico";
                        break;
                }
                return path;
            }
            /// <summary>
            /// The setter replaces the whole collection, and the copy and XML methods use whatever
            /// collection is current.
            /// </summary>
            public ObservableCollection<TransientPoint> points
            {
                get { return points_; }
                set { points_ = value; }
            }
            /// <summary>
            /// The "&lt;not_set&gt;" uid makes is_final true, and four decreasing sample points
            /// over times 0 to 6 give a ready-made TotalHead curve.
            /// </summary>
            public TransientPreference() : base()
            {
                gw_uid = "<not_set>";
                this.name = "Transient Condition";
                points = new ObservableCollection<TransientPoint>();
                points.Add(new TransientPoint(0, 20));
                points.Add(new TransientPoint(2, 18));
                points.Add(new TransientPoint(4, 16));
                points.Add(new TransientPoint(6, 14));
                this.sub_type = GWBCType.TotalHead;
            }
            /// <summary>
            /// Same four sample points as the default constructor, but with the caller's uid, name
            /// and sub type.
            /// </summary>
            public TransientPreference(GWBCType type_, string name, string uid, Color c) : base()
            {
                gw_uid = uid;
                this.name = name;
                points = new ObservableCollection<TransientPoint>();
                points.Add(new TransientPoint(0, 20));
                points.Add(new TransientPoint(2, 18));
                points.Add(new TransientPoint(4, 16));
                points.Add(new TransientPoint(6, 14));
                this.sub_type = type_;
            }
            public TransientPreference(TransientPreference other)
            {
                // The collection is created before CopyFrom because CopyFrom clears and adds into
                // points.
                points = new ObservableCollection<TransientPoint>();
                CopyFrom(other);
            }
            public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                if (xData != null)
                {
                    base.fromXML(xData, xDoc);
                    // The sub type is stored as its integer value, matching toXML.
                    this.sub_type = (GWBCType)xData.Item("sub_type", (int)this.sub_type);
                    this.gw_uid = xData.Item("gw_uid", this.gw_uid);
                    this.name = xData.Item("name", this.name);
                    XObjectElement xPoints = xData.ObjectElement("points");
                    // Existing points are cleared only when a "points" element exists, so a file
                    // without one keeps the current points, such as the four defaults.
                    if(xPoints != null)
                    {
                        points.Clear();
                        foreach(XObjectElement xP in xPoints.ObjectElements())
                        {
                            double time = xP.Item("time", double.MaxValue);
                            double value = xP.Item("value", double.MaxValue);
                            // A point is added only when both time and value are present, because
                            // double.MaxValue is the fallback for a missing item. A point whose
                            // stored time or value is exactly double.MaxValue is dropped as well.
                            if(time != double.MaxValue && value != double.MaxValue)
                            {
                                points.Add(new TransientPoint(time, value));
                            }
                        }
                    }
                }
            }
            public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                base.toXML(xData, xDoc);
                xData.Item("sub_type", (int)this.sub_type);
                xData.Item("gw_uid", this.gw_uid);
                xData.Item("name", this.name);
                // Points are written in collection order, each as a "Point" child with time and
                // value, which is the layout fromXML reads back.
                XObjectElement xPoints = new XObjectElement("points", points.GetType());
                foreach(TransientPoint p in points)
                {
                    XObjectElement xP = new XObjectElement("Point", p.GetType());
                    xP.Item("time", p.time);
                    xP.Item("value", p.value);
                    xPoints.Add(xP);
                }
                xData.Add(xPoints);
                return xData;
            }
        }

        /// <summary>
        /// Copies the selected property with exception on ID
        /// </summary>
        /// <param name="other">The data being copied into this instance</param>
        public void copyFromExeptID(PropertyData other)
        {
            // Keeps this object's own ID: copyFrom copies the other object's data, including what
            // copyPropertyDataFrom brings over, and the saved ID is then put back.
            string my_id = ID;
            copyFrom(other);
            ID = my_id;
        }

        /// <summary>
        /// Copies the selected property
        /// </summary>
        /// <param name="other">The data being copied into this instance</param>
        public override void copyFrom(PropertyData other)
        {
            // Delegates to copyProperties, which is also what the clone constructor relies on.
            copyProperties(other);
        }
        /// <summary>
        /// Copies one property into this instance.
        /// </summary>
        /// <param name="other">The data being copied into this instance</param>
        public override void copyProperties(PropertyData other)
        {
            // other must be a GWBCData, because materialProp is dereferenced without a null check.
            // Preferences are copied into this object's existing instances, so they are not shared
            // with other.
            GWBCData materialProp = other as GWBCData;
            copyPropertyDataFrom(other);
            TotalHead.CopyFrom(materialProp.TotalHead);
            ZeroPressure.CopyFrom(materialProp.ZeroPressure);
            NodalFlowRate.CopyFrom(materialProp.NodalFlowRate);
            NormalInfiltration.CopyFrom(materialProp.NormalInfiltration);
            VerticalInfiltration.CopyFrom(materialProp.VerticalInfiltration);
            Unknown.CopyFrom(materialProp.Unknown);
            UnknownElementFormulation.CopyFrom(materialProp.UnknownElementFormulation);
            PressureHead.CopyFrom(materialProp.PressureHead);
            PorePressure.CopyFrom(materialProp.PorePressure);
            Transient.CopyFrom(materialProp.Transient);

            // UseStageFactors goes through its setter and raises its notification. The old
            // dictionary is cleared, and a new one built from the other's factors is then
            // assigned.
            UseStageFactors = materialProp.UseStageFactors;
            StageFactors.Clear();
            StageFactors = new StageDictionary<GWBCStageFactors>(materialProp.StageFactors);
            // Type is set after all values are in place, so listeners reacting to "type" or
            // "is_stagable" see the copied values.
            type = materialProp.type;

            RaisePropertyChanged("PropUpdated");
        }
        /// <summary>
        /// Clone this property
        /// </summary>
        public override object Clone()
        {
            // Passing the same project makes the clone skip the stage event subscriptions in init.
            return new GWBCData(this, StagedProject);
        }

        private bool _useStageFactors;

        /// <summary>
        /// Whether to permit the stage factors to influence the properties as
        /// they get retrieved at various stages.
        /// </summary>
        public bool UseStageFactors
        {
            get { return _useStageFactors; }
            set
            {
                if (_useStageFactors != value)
                {
                    var before = _useStageFactors;
                    _useStageFactors = value;
                    // Passes both the old and the new value with the notification.
                    RaisePropertyChanged("UseStageFactors", before, value);
                }
            }
        }
        /// <summary>
        /// Whether the condition is stagable, i.e. it carries a steady value
        /// </summary>
        public bool is_stagable
        {
            get
            {
                // Transient and the value-less kinds are not stagable; every other type value,
                // including the six steady kinds, returns true.
                if (type == GWBCType.Transient || type == GWBCType.None || type == GWBCType.ZeroPressure || type == GWBCType.Unknown || type == GWBCType.UnknownElementFormulation)
                {
                    return false;
                }
                return true;
            }
        }
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // The type is stored as an integer, and the current type is used when the item is
            // absent.
            this.type = (GWBCType)xData.Item("gwbc_type", (int)this.type);
            // A loaded Unknown becomes UnknownElementFormulation, so a file saved with Unknown
            // does not come back as Unknown.
            if (type == GWBCType.Unknown) { type = GWBCType.UnknownElementFormulation; }
            this.TotalHead.fromXML(xData.ObjectElement("TotalHead_"), xDoc);
            this.ZeroPressure.fromXML(xData.ObjectElement("ZeroPressure_"), xDoc);
            this.NodalFlowRate.fromXML(xData.ObjectElement("NodalFlowRate_"), xDoc);
            this.NormalInfiltration.fromXML(xData.ObjectElement("NormalInfiltration_"), xDoc);
            this.VerticalInfiltration.fromXML(xData.ObjectElement("VerticalInfiltration_"), xDoc);
            this.Unknown.fromXML(xData.ObjectElement("Unknown_"), xDoc);
            this.PressureHead.fromXML(xData.ObjectElement("PressureHead_"), xDoc);
            this.PorePressure.fromXML(xData.ObjectElement("PorePressure_"), xDoc);
            this.Transient.fromXML(xData.ObjectElement("Transient_"), xDoc);
            // The element name must match exactly the one toXML writes,
            // "UnknownElementFormalation_", or this preference loads nothing.
            this.UnknownElementFormulation.fromXML(xData.ObjectElement("UnknownElementFormalation_"), xDoc);
            // Writes the backing field directly, so loading raises no UseStageFactors
            // notification.
            this._useStageFactors = xData.Item("UseStageFactors", false);
            // Removes the default BEFORE_FIRST factor added by init, so after loading, the stage
            // factors are exactly those in the file.
            StageFactors.Clear();
            int countStageFactors = xData.Item("StageFactorsCount", 0); // legacy thingy
            XObjectElement xStageFactors = xData.ObjectElement("GWBCStageFactors");
            if (xStageFactors != null)
            {
                foreach (XObjectElement xStageFactor in xStageFactors.ObjectElements())
                {
                    GWBCStageFactors stageFactor = new GWBCStageFactors();
                    stageFactor.fromXML(xStageFactor, xDoc);
                    // Each factor is keyed by its own stage. GWBCStageFactors.fromXML resolves
                    // that stage through the document's uid table and falls back to
                    // Stage.BEFORE_FIRST when the uid is unknown.
                    StageFactors.Add(stageFactor.Stage, stageFactor);
                }
            }
        }
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("gwbc_type", (int)this.type);
            // Each preference gets its own child element, tagged with its preference class; the
            // names must match those fromXML looks up.
            XObjectElement xTotalHead = new XObjectElement("TotalHead_", typeof(SteadyPreference));
            XObjectElement xZeroPressure = new XObjectElement("ZeroPressure_", typeof(BasicPreference));
            XObjectElement xNodalFlow = new XObjectElement("NodalFlowRate_", typeof(SteadyPreference));
            XObjectElement xNormalInfiltration = new XObjectElement("NormalInfiltration_", typeof(SteadyPreference));
            XObjectElement xVerticalInfiltration = new XObjectElement("VerticalInfiltration_", typeof(SteadyPreference));
            XObjectElement xUnknown = new XObjectElement("Unknown_", typeof(BasicPreference));
            XObjectElement xPressureHead = new XObjectElement("PressureHead_", typeof(SteadyPreference));
            XObjectElement xPorePressure = new XObjectElement("PorePressure_", typeof(SteadyPreference));
            XObjectElement xTransient = new XObjectElement("Transient_", typeof(TransientPreference));
            XObjectElement xUnknownElementFormulation = new XObjectElement("UnknownElementFormalation_", typeof(BasicPreference));
            TotalHead.toXML(xTotalHead, xDoc);
            ZeroPressure.toXML(xZeroPressure, xDoc);
            NodalFlowRate.toXML(xNodalFlow, xDoc);
            NormalInfiltration.toXML(xNormalInfiltration, xDoc);
            VerticalInfiltration.toXML(xVerticalInfiltration, xDoc);
            Unknown.toXML(xUnknown, xDoc);
            PressureHead.toXML(xPressureHead, xDoc);
            PorePressure.toXML(xPorePressure, xDoc);
            Transient.toXML(xTransient, xDoc);
            UnknownElementFormulation.toXML(xUnknownElementFormulation, xDoc);
            xData.Add(xTotalHead);
            xData.Add(xZeroPressure);
            xData.Add(xNodalFlow);
            xData.Add(xNormalInfiltration);
            xData.Add(xVerticalInfiltration);
            xData.Add(xUnknown);
            xData.Add(xPressureHead);
            xData.Add(xPorePressure);
            xData.Add(xTransient);
            xData.Add(xUnknownElementFormulation);
            xData.Item("UseStageFactors", _useStageFactors);
            // The count is written alongside the factors, although loading rebuilds the dictionary
            // from the factor elements themselves.
            xData.Item("StageFactorsCount", StageFactors.Count);
            XObjectElement xStageFactors = new XObjectElement("GWBCStageFactors", typeof(Dictionary<Stage, GWBCStageFactors>));

            // Factors are written in stage order, each as a "Factor" element holding its stage uid
            // and factor value.
            foreach (KeyValuePair<Stage, GWBCStageFactors> kvpFactor in StageFactors.OrderedStageValues())
            {
                xStageFactors.Add(kvpFactor.Value.toXML(new XObjectElement("Factor", typeof(GWBCStageFactors)), xDoc));
            }

            xData.Add(xStageFactors);
            return xData;
        }
    }
}
