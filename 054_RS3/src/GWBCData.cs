/*
 * Holds a groundwater boundary condition whose active kind is chosen by type. It keeps one
 * preference object per kind side by side, so switching kinds does not lose values entered for
 * other kinds. current_prop maps type to the matching preference, and getValueAtStage asks that
 * preference for a value at a stage. It then scales the value by a per-stage GWBCStageFactors
 * entry when UseStageFactors is on and the dictionary has entries. Steady kinds return one
 * constant, while the transient kind interpolates a time series against the stage time and labels
 * itself by a sub_type. toXML writes every preference into its own named child element plus the
 * stage factor list, and fromXML reads the same names back; init must run in every constructor
 * before anything reads the preferences, since it creates them and hooks the project's stage
 * events.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace RS3 {
    /// <summary>
    /// Implements IStageFactorContainer over the StageFactors dictionary defined below;
    /// GeneratePreActionForStageCollectionChange passes this object to the action that updates
    /// those factors.
    /// </summary>
    public class GWBCData : BoundaryApplicationData, IStageFactorContainer<GWBCStageFactors> {
        #region DEFAULT COLOURS
        /// <summary>
        /// Steady colour palette; getDefaultColor cycles through it, DEFAULT_COLOURS exposes it
        /// read-only, and the preset constructor uses its first entry.
        /// </summary>
        private static System.Windows.Media.Color[] _DEFAULT_COLOURS = new System.Windows.Media.Color[] {
            System.Windows.Media.Color.FromArgb(255,50,215,213),
            System.Windows.Media.Color.FromArgb(255,54,50,215),
            System.Windows.Media.Color.FromArgb(255,0,114,255),
            System.Windows.Media.Color.FromArgb(255,19,36,126),
        };
        /// <summary>
        /// Separate palette picked when is_transient is passed true, so transient conditions draw
        /// their default colours from a different set than steady ones.
        /// </summary>
        private static System.Windows.Media.Color[] _DEFAULT_COLOURS_TRANSIENT = new System.Windows.Media.Color[] {
            System.Windows.Media.Color.FromArgb(255,255,0,72),
            System.Windows.Media.Color.FromArgb(255,95,0,72),
            System.Windows.Media.Color.FromArgb(255,196,0,101),
        };

        /// <summary>
        /// Wraps indx into the chosen palette with a remainder, so with four steady colours indx 5
        /// gives entry 1 and indx 4 gives entry 0. indx must be non-negative, since the C#
        /// remainder keeps the sign of the left operand and a negative result would index out of
        /// range.
        /// </summary>
        public static System.Windows.Media.Color getDefaultColor(bool is_transient, int indx) {
            if (is_transient) { return _DEFAULT_COLOURS_TRANSIENT[indx % _DEFAULT_COLOURS_TRANSIENT.Length]; }
            else { return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length]; }
        }
        /// <summary>
        /// Hands out the same array typed as IReadOnlyList, so callers cannot add or replace
        /// entries through this interface.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<System.Windows.Media.Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;
        #endregion
        /// <summary>
        /// Base for every boundary-condition kind: it carries only the seepage flag, returns 0 for
        /// every stage and an empty icon path, and is used as-is for the kinds that hold no value
        /// (None, ZeroPressure, Unknown, UnknownElementFormulation).
        /// </summary>
        public class BasicPreference : IXMLConvertible {
            private bool is_seepage_;
            public bool is_seepage {
                get {
                    return is_seepage_;
                }
                set {
                    is_seepage_ = value;
                }
            }
            public BasicPreference() {
                is_seepage = false;
            }
            public virtual void CopyFrom(BasicPreference b) {
                is_seepage = b.is_seepage;
            }
            public virtual string GetIconPath() {
                return "";
            }
            public virtual double getValueAtStage(Stage s) {
                return 0;
            }
            /// <summary>
            /// A null element leaves the flag unchanged; the stored flag is passed as the default,
            /// so a missing item also keeps the current value.
            /// </summary>
            public virtual void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
                if (xData != null) {
                    is_seepage_ = xData.Item("is_seepage", is_seepage_);
                }
            }
            /// <summary>
            /// Writes into the caller's element and returns that same element, which lets
            /// subclasses call this first and then add their own items to it.
            /// </summary>
            public virtual XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
                xData.Item("is_seepage", is_seepage_);
                return xData;
            }
        }
        /// <summary>
        /// Kind with one constant value that getValueAtStage returns for every stage, ignoring the
        /// stage itself.
        /// </summary>
        public class SteadyPreference : BasicPreference {
            private double value_;
            public double value {
                get {
                    return value_;
                }
                set {
                    value_ = value;
                }
            }
            public override double getValueAtStage(Stage s) {
                return value;
            }
            /// <summary>
            /// b must be a SteadyPreference: the cast result is read without a check, so passing
            /// any other kind throws a NullReferenceException when its value is read.
            /// </summary>
            public override void CopyFrom(BasicPreference b) {
                base.CopyFrom(b);
                var other = b as SteadyPreference;
                value = other.value;
            }
            public SteadyPreference() {
                value = 0;
            }
            /// <summary>
            /// Relies on CopyFrom, which copies the seepage flag through the base class and then
            /// the value.
            /// </summary>
            public SteadyPreference(SteadyPreference b) {
                CopyFrom(b);
            }
            public SteadyPreference(double value_) {
                this.value = value_;
            }
            /// <summary>
            /// Reads the value with the current one as the default, so an absent item keeps what
            /// the constructor set.
            /// </summary>
            public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
                if (xData != null) {
                    base.fromXML(xData, xDoc);
                    value = xData.Item("value", value);
                }
            }
            public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
                base.toXML(xData, xDoc);
                xData.Item("value", value);
                return xData;
            }
        }
        /// <summary>
        /// Time-varying kind: a list of (time, value) points read by stage time, a sub_type naming
        /// the steady kind it stands for, and a name, a uid and a link to another GWBCData.
        /// </summary>
        public class TransientPreference : BasicPreference {
            public bool is_seepage_enabled => true;
            /// <summary>
            /// "&lt;not_set&gt;" is the marker the default constructor assigns. The condition
            /// counts as final only while no other uid has been set.
            /// </summary>
            public bool is_final => gw_uid == "<not_set>";
            public const string constant_id = "<RS-TransientCondition-Constant>";
            public string gw_uid_;
            public GWBCData link_;
            private GWBCType sub_type_;
            private string name_;
            public string gw_uid {
                get {
                    return gw_uid_;
                }
                set {
                    if (value != gw_uid_) {
                        gw_uid_ = value;
                    }
                }
            }
            public GWBCData link {
                get {
                    return link_;
                }
                set {
                    if (value != link_) {
                        link_ = value;
                    }
                }
            }
            public GWBCType sub_type {
                get {
                    return sub_type_;
                }
                set {
                    if (sub_type_ != value) {
                        sub_type_ = value;
                    }
                }
            }
            public string name {
                get {
                    return name_;
                }
                set {
                    if (name_ != value) {
                        name_ = value;
                    }
                }
            }
            /// <summary>
            /// Rebuilds the existing points collection with a new TransientPoint built from each
            /// source point, then copies name, sub_type, uid and the link reference; the linked
            /// GWBCData object itself is shared, not duplicated. b must be a TransientPreference,
            /// and points must already exist because Clear runs on it.
            /// </summary>
            public override void CopyFrom(BasicPreference b) {
                base.CopyFrom(b);
                var c = b as TransientPreference;
                points.Clear();
                foreach (var x in c.points) {
                    points.Add(new TransientPoint(x));
                }
                name = c.name;
                sub_type = c.sub_type;
                link = c.link;
                gw_uid = c.gw_uid;
            }
            /// <summary>
            /// Piecewise-linear lookup over points at the stage time, expecting points in ascending
            /// time order. Fewer than two points give 0. A time at or before the first point
            /// returns the first value, and a time at or after the last point returns the last
            /// value. Otherwise the loop finds the pair that brackets the time: with the default
            /// points (2,18) and (4,16) and a time of 3, del_A = (3-2)/(4-2) = 0.5 and the value is
            /// 18*0.5 + 16*0.5 = 17. If no pair brackets the time, the result stays 0.
            /// </summary>
            public override double getValueAtStage(Stage s) {
                var timePerCrit = s.Time;
                var _points = points;
                if (_points.Count <= 1) { return 0; }
                if (_points.First().time >= timePerCrit) { return _points.First().value; }
                if (_points.Last().time <= timePerCrit) { return _points.Last().value; }
                double value = 0;
                for (int i = 0; i < _points.Count() - 1; ++i) {
                    // An exact hit on an interior point returns its value here, because the strict
                    // comparisons in the bracket test would skip it on both neighbouring pairs.
                    if (_points[i].time == timePerCrit) { return _points[i].value; }
                    else if (_points[i].time < timePerCrit && timePerCrit < _points[i + 1].time) {
                        var del_A = (timePerCrit - _points[i].time) / (_points[i + 1].time - _points[i].time);
                        value = _points[i].value * (1 - del_A) + (_points[i + 1].value) * (del_A);
                        break;
                    }
                }
                return value;
            }
            /// <summary>
            /// Builds the axis label for the current sub_type from the unit system's length,
            /// volume, time and stress strings. Both infiltration kinds share one label, and any
            /// other sub_type, such as None, yields an empty string.
            /// </summary>
            public string GetUnit(LORRAVIA.Units unit) {
                var _name = "";
                switch (sub_type) {
                    case GWBCType.TotalHead:
                        _name = "Total Head (" + unit.length() + ")"; break;
                    case GWBCType.NodalFlowRate:
                        _name = "Flow Rate (" + unit.volume() + "/" + unit.time() + ")"; break;
                    case GWBCType.PorePressure:
                        _name = "Pore Pressure (" + unit.stress() + ")"; break;
                    case GWBCType.PressureHead:
                        _name = "Pressure Head (" + unit.length() + ")"; break;
                    case GWBCType.VerticalInfiltration:
                        _name = "Infiltration (" + unit.length() + "/" + unit.time() + ")"; break;
                    case GWBCType.NormalInfiltration:
                        _name = "Infiltration (" + unit.length() + "/" + unit.time() + ")"; break;
                }
                return _name;
            }

            /// <summary>
            /// Transient icons keyed by sub_type; sub_types not listed return an empty path.
            /// GWBCData.GetContextIndependentIconPath delegates here when its own type is
            /// Transient.
            /// </summary>
            public override string GetIconPath() {
                var _name = "";
                switch (sub_type) {
                    case GWBCType.None:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_zero_flow_none.ico"; break;
                    case GWBCType.TotalHead:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_total.ico"; break;
                    case GWBCType.NodalFlowRate:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_flow1.ico"; break;
                    case GWBCType.PorePressure:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_pore_pressure_transient.ico"; break;
                    case GWBCType.PressureHead:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_pressure_head_transient.ico"; break;
                    case GWBCType.VerticalInfiltration:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_vertical_trans.ico"; break;
                    case GWBCType.NormalInfiltration:
                        _name = "/ScientificComputing;component/Icons/GroundWater/bc_normal_trans.ico"; break;
                }
                return _name;
            }

            /// <summary>
            /// Ordered by time for getValueAtStage. Every constructor creates it, and fromXML and
            /// CopyFrom clear and refill the existing collection rather than replacing it.
            /// </summary>
            public System.Collections.ObjectModel.ObservableCollection<TransientPoint> points { get; set; }
            /// <summary>
            /// Starts with the marker uid, a default name, TotalHead as sub_type and four points
            /// going from 20 at time 0 down to 14 at time 6, so a new condition interpolates at
            /// once.
            /// </summary>
            public TransientPreference() : base() {
                gw_uid = "<not_set>";
                name = "Transient Condition";
                points = new System.Collections.ObjectModel.ObservableCollection<TransientPoint>();
                points.Add(new TransientPoint(0, 20));
                points.Add(new TransientPoint(2, 18));
                points.Add(new TransientPoint(4, 16));
                points.Add(new TransientPoint(6, 14));
                sub_type = GWBCType.TotalHead;
            }
            /// <summary>
            /// Uses the same default points as the parameterless constructor, but with the caller's
            /// sub_type, name and uid; any uid other than the marker makes is_final false.
            /// </summary>
            public TransientPreference(GWBCType type_, string name, string uid, System.Windows.Media.Color c) : base()
            {
                gw_uid = uid;
                this.name = name;
                points = new System.Collections.ObjectModel.ObservableCollection<TransientPoint>();
                points.Add(new TransientPoint(0, 20));
                points.Add(new TransientPoint(2, 18));
                points.Add(new TransientPoint(4, 16));
                points.Add(new TransientPoint(6, 14));
                sub_type = type_;
            }
            /// <summary>
            /// points is created before CopyFrom because CopyFrom calls Clear on it; without this
            /// line the copy would fail on a null collection. gw_uid, name and sub_type are all
            /// filled by CopyFrom.
            /// </summary>
            public TransientPreference(TransientPreference other) : base() {
                points = new System.Collections.ObjectModel.ObservableCollection<TransientPoint>();
                CopyFrom(other);
            }
            /// <summary>
            /// sub_type is stored as an int and cast back. Points are replaced only when a points
            /// element exists; otherwise the four default points stay. double.MaxValue serves as a
            /// not-found default, so a point missing either its time or its value is dropped
            /// instead of being added with a made-up number.
            /// </summary>
            public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
                if (xData != null) {
                    base.fromXML(xData, xDoc);
                    sub_type = (GWBCType)xData.Item("sub_type", (int)sub_type);
                    gw_uid = xData.Item("gw_uid", gw_uid);
                    name = xData.Item("name", name);
                    var p = xData.ObjectElement("points");
                    if (p != null) {
                        points.Clear();
                        foreach (var x in p.ObjectElements()) {
                            var t = x.Item("time", double.MaxValue);
                            var v = x.Item("value", double.MaxValue);
                            if (t != double.MaxValue && v != double.MaxValue) {
                                points.Add(new TransientPoint(t, v));
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Writes the items fromXML reads back: the enum as an int, the uid, the name, and a
            /// points child holding one Point element per entry in list order.
            /// </summary>
            public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
                base.toXML(xData, xDoc);
                xData.Item("sub_type", (int)sub_type);
                xData.Item("gw_uid", gw_uid);
                xData.Item("name", name);
                XObjectElement ps = new XObjectElement("points", points.GetType());
                foreach (var p in points) {
                    XObjectElement x = new XObjectElement("Point", p.GetType());
                    x.Item("time", p.time);
                    x.Item("value", p.value);
                    ps.Add(x);
                }
                xData.Add(ps);
                return xData;
            }
        }

        /// <summary>
        /// Falls back to 1.0 when type maps to no preference in current_prop; otherwise returns the
        /// raw preference value with no stage factor applied.
        /// </summary>
        public double getDefaultValue(Stage s) {
            if (current_prop == null) { return 1.0; }
            return current_prop.getValueAtStage(s);
        }

        /// <summary>
        /// Scales the raw preference value by the factor stored for the stage, but only when
        /// factors are switched on and at least one entry exists. For example, a TotalHead value of
        /// 10 with a factor of 0.5 yields 5. With factors off, the raw value passes through
        /// unchanged.
        /// </summary>
        public double getValueAtStage(Stage s) {
            double value = current_prop.getValueAtStage(s);
            if (UseStageFactors && StageFactors.Count>0){
                var sf = StageFactors[s].Factor;
                value *= sf;
            }
            return value;
        }

        /// <summary>
        /// Reports whether a factor applies to s without throwing: it needs factors on, a non-null
        /// stage and dictionary, and a non-null entry for s. On failure factor is NaN, so a caller
        /// that ignores the return value gets a value that spreads through arithmetic rather than a
        /// plausible number.
        /// </summary>
        public bool TryGetStageFactor(Stage s, out double factor) {
            GWBCStageFactors item = null;
            bool ok = UseStageFactors
                && s != null && StageFactors!=null && StageFactors.TryGetValue(s, out item) && item != null;
            factor = ok ? item.Factor : double.NaN;
            return ok;
        }

        /// <summary>
        /// Text form of the factored value from getValueAtStage, formatted by double.ToString with
        /// the current culture.
        /// </summary>
        public override string getAllValuesAtStageAsString(Stage s) {
            return getValueAtStage(s).ToString();
        }
        /// <summary>
        /// Steady icons keyed by type; for Transient it asks the transient preference, whose icon
        /// depends on its sub_type. Types not listed give an empty path.
        /// </summary>
        public override string GetContextIndependentIconPath() {
            var _name = "";
            switch (type) {
                case GWBCType.None:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_zero_flow_none.ico"; break;
                case GWBCType.PorePressure:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_pore_pressure.ico"; break;
                case GWBCType.PressureHead:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_pressure_head.ico"; break;
                case GWBCType.TotalHead:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_total_head.ico"; break;
                case GWBCType.ZeroPressure:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_pzero_total_head.ico"; break;
                case GWBCType.Unknown:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_undefined_old.ico"; break;
                case GWBCType.UnknownElementFormulation:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_undefined.ico"; break;
                case GWBCType.NodalFlowRate:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_flow.ico"; break;
                case GWBCType.VerticalInfiltration:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_verti.ico"; break;
                case GWBCType.NormalInfiltration:
                    _name = "/ScientificComputing;component/Icons/GroundWater/bc_normal_discharge.ico"; break;
                case GWBCType.Transient:
                    _name = Transient.GetIconPath(); break;
            }
            return _name;
        }


        #region STAGE FACTORS

        /// <summary>
        /// if false - no factors are to be used at all
        /// </summary>
        private bool _useStageFactors;

        /// <summary>
        /// Per-stage multipliers read by getValueAtStage and TryGetStageFactor; copyProperties
        /// replaces the whole dictionary, and fromXML clears and refills it.
        /// </summary>
        private LORRAVIA.StageFactors.StageDictionary<GWBCStageFactors> StageFactors_;
        public LORRAVIA.StageFactors.StageDictionary<GWBCStageFactors> StageFactors {
            get {
                return StageFactors_;
            }
            // Raises the change notification only when a different dictionary instance is
            // assigned.
            set {
                if (value != StageFactors_) {
                    StageFactors_ = value;
                    RaisePropertyChanged("StageFactors");
                }
            }
        }

        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) {
            //we don't need to PreProcess because we lose the action that contains the information about the modification to the Observable Collection
        }

        /// <summary>
        /// init subscribes this method to the project's action generator, so a change to the stage
        /// collection yields an undoable action that updates this object's stage factors.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args) {
            return new UpdateStageFactorsForStageCollectionChangeAction<GWBCStageFactors>(this, args);
        }

        /// <summary>
        /// Sets Name to the enum member name of type, so TotalHead becomes "TotalHead"; the parse
        /// and ToString round trip gives the same text as type.ToString().
        /// </summary>
        public void UpdateName() {
            base.Name = System.Enum.Parse(type.GetType(), type.ToString()).ToString();
        }

        /// <summary>
        /// True when the condition carries a value to show: kinds without a value are excluded, and
        /// a transient condition is judged by its sub_type.
        /// </summary>
        public override bool has_text {
            get {
                if (is_transient) {
                    return (Transient.sub_type != GWBCType.ZeroPressure && Transient.sub_type != GWBCType.Unknown && Transient.sub_type != GWBCType.UnknownElementFormulation && Transient.sub_type != GWBCType.None && type != GWBCType.None);
                } else {
                    return (type != GWBCType.ZeroPressure && type != GWBCType.Unknown && type != GWBCType.UnknownElementFormulation && type != GWBCType.None);
                }
            }
        }
        /// <summary>
        /// Setting true stores the current type in last_used_type and switches to Transient;
        /// setting false restores the stored type, which is TotalHead after init.
        /// </summary>
        public bool is_transient {
            get {
                return (type == GWBCType.Transient);
            }
            set {
                if (value) {
                    last_used_type = type;
                    type = GWBCType.Transient;
                } else {
                    type = last_used_type;
                }
            }
        }

        /// <summary>
        /// Every kind except the two infiltration kinds counts as nodal; for a transient condition
        /// the sub_type decides.
        /// </summary>
        public override bool is_nodal {
            get {
                if (is_transient) {
                    return (Transient.sub_type != GWBCType.NormalInfiltration && Transient.sub_type != GWBCType.VerticalInfiltration);
                } else {
                    return (type != GWBCType.NormalInfiltration && type != GWBCType.VerticalInfiltration);
                }
            }
        }

        /// <summary>
        /// Only the three head or pressure kinds qualify, read from sub_type when the condition is
        /// transient.
        /// </summary>
        public bool is_load_applicable {
            get {
                if (is_transient) {
                    return (Transient.sub_type == GWBCType.TotalHead || Transient.sub_type == GWBCType.PressureHead || Transient.sub_type == GWBCType.PorePressure);
                } else {
                    return (type == GWBCType.TotalHead || type == GWBCType.PressureHead || type == GWBCType.PorePressure);
                }
            }
        }

        /// <summary>
        /// Groups the flow-rate kind with both infiltration kinds; is_nodal_flow_true below narrows
        /// this to NodalFlowRate alone.
        /// </summary>
        public bool is_nodal_flow {
            get {
                if (is_transient) {
                    return (Transient.sub_type == GWBCType.NodalFlowRate || Transient.sub_type == GWBCType.VerticalInfiltration || Transient.sub_type == GWBCType.NormalInfiltration);
                } else {
                    return (type == GWBCType.NodalFlowRate || type == GWBCType.VerticalInfiltration || type == GWBCType.NormalInfiltration);
                }
            }
        }
        public bool is_nodal_flow_true {
            get {
                if (is_transient) {
                    return (Transient.sub_type == GWBCType.NodalFlowRate);
                } else {
                    return (type == GWBCType.NodalFlowRate);
                }
            }
        }
        public override bool is_normal {
            get {
                if (is_transient) {
                    return (Transient.sub_type == GWBCType.NormalInfiltration);
                } else {
                    return (type == GWBCType.NormalInfiltration);
                }
            }
        }
        /// <summary>
        /// Reads the flag of the active preference, so switching type can change the result.
        /// </summary>
        public bool is_seepage {
            get {
                return current_prop.is_seepage;
            }
        }
        public override System.Drawing.Color arrow_default_color {
            get {
                return is_transient ? System.Drawing.Color.Red : System.Drawing.Color.Blue;
            }
        }
        /// <summary>
        /// Maps type to the preference object holding its data; a type value not listed here gives
        /// null, which getDefaultValue checks for.
        /// </summary>
        private BasicPreference current_prop {
            get {
                BasicPreference prop = null;
                switch (type) {
                    case GWBCType.None:
                        prop = None;
                        break;
                    case GWBCType.PorePressure:
                        prop = PorePressure;
                        break;
                    case GWBCType.PressureHead:
                        prop = PressureHead;
                        break;
                    case GWBCType.TotalHead:
                        prop = TotalHead;
                        break;
                    case GWBCType.ZeroPressure:
                        prop = ZeroPressure;
                        break;
                    case GWBCType.Unknown:
                        prop = Unknown;
                        break;
                    case GWBCType.UnknownElementFormulation:
                        prop = UnknownElementFormulation;
                        break;
                    case GWBCType.NodalFlowRate:
                        prop = NodalFlowRate;
                        break;
                    case GWBCType.Transient:
                        prop = Transient;
                        break;
                    case GWBCType.NormalInfiltration:
                        prop = NormalInfiltration;
                        break;
                    case GWBCType.VerticalInfiltration:
                        prop = VerticalInfiltration;
                        break;
                }
                return prop;
            }
        }
        /// <summary>
        /// Assigning the same value raises nothing; a real change also notifies is_stagable, whose
        /// result depends on type.
        /// </summary>
        private GWBCType type_;
        public GWBCType type {
            get {
                return type_;
            }
            set {
                if (type_ != value) {
                    type_ = value;
                    RaisePropertyChanged("is_stagable");
                    RaisePropertyChanged("type");
                }
            }
        }

        /// <summary>
        /// One preference per kind, all created by init and kept even when inactive, so switching
        /// type back restores the values entered earlier.
        /// </summary>
        public BasicPreference None { get; set; }
        public SteadyPreference TotalHead { get; set; }
        public BasicPreference ZeroPressure { get; set; }
        public SteadyPreference NodalFlowRate { get; set; }
        public SteadyPreference NormalInfiltration { get; set; }
        public SteadyPreference VerticalInfiltration { get; set; }
        public BasicPreference Unknown { get; set; }
        public BasicPreference UnknownElementFormulation { get; set; }
        public SteadyPreference PressureHead { get; set; }
        public SteadyPreference PorePressure { get; set; }
        public TransientPreference Transient { get; set; }

        #endregion

        /// <summary>
        /// Copies every setting from other but keeps this object's ID by saving it before copyFrom
        /// and restoring it afterwards.
        /// </summary>
        public void copyFromExeptID(PropertyData other) {
            var _id = ID;
            copyFrom(other);
            ID = _id;
        }
        public override void copyFrom(PropertyData other) {
            copyProperties(other);
        }
        /// <summary>
        /// other must be a GWBCData, as b is used without a null check. Each preference copies into
        /// the existing object, so references held elsewhere stay valid, and the stage factor
        /// dictionary is rebuilt from b's entries. type is assigned near the end, so its change
        /// notifications fire after the preference values are in place, and PropUpdated is raised
        /// last.
        /// </summary>
        public override void copyProperties(PropertyData other) {
            GWBCData b = other as GWBCData;
            this.copyPropertyDataFrom(other);
            TotalHead.CopyFrom(b.TotalHead);
            ZeroPressure.CopyFrom(b.ZeroPressure);
            NodalFlowRate.CopyFrom(b.NodalFlowRate);
            NormalInfiltration.CopyFrom(b.NormalInfiltration);
            VerticalInfiltration.CopyFrom(b.VerticalInfiltration);
            Unknown.CopyFrom(b.Unknown);
            UnknownElementFormulation.CopyFrom(b.UnknownElementFormulation);
            PressureHead.CopyFrom(b.PressureHead);
            PorePressure.CopyFrom(b.PorePressure);
            Transient.CopyFrom(b.Transient);
            UseStageFactors = b.UseStageFactors;
            StageFactors.Clear();
            StageFactors = new StageDictionary<GWBCStageFactors>(b.StageFactors);

            type = b.type;
            RaisePropertyChanged("PropUpdated");
        }
        /// <summary>
        /// The clone stays in the same project, so the copy constructor below skips the event
        /// subscriptions in init.
        /// </summary>
        public override object Clone() {
            return new GWBCData(this, StagedProject);
        }

        /// <summary>
        /// Subscribes to stage events only when copying into a different project than other's; a
        /// copy within the same project does not subscribe. init runs before copyFrom because
        /// copyFrom copies into the preference objects that init creates.
        /// </summary>
        public GWBCData(GWBCData other, IStagedProject project) : base(project, other.Name, other.PropertyType) {
            init(other.StagedProject != project);
            copyFrom(other);
        }
        /// <summary>
        /// Uses the first steady colour and starts with the preset kind; init runs first because it
        /// does not set type itself.
        /// </summary>
        public GWBCData(IStagedProject project, string name, GWBCType preset) : base(project, name, "GWBCData") {
            Colour = DEFAULT_COLOURS[0];
            init();
            type = preset;
        }
        /// <summary>
        /// Leaves type at the enum's default value, since init does not set it.
        /// </summary>
        public GWBCData(IStagedProject project) : base(project, "GWBCData", "GWBCData") {
            init();
        }

        /// <summary>
        /// Creates fresh preference objects, sets last_used_type to TotalHead, and turns stage
        /// factors off with a new dictionary built from the project and a default GWBCStageFactors,
        /// which holds factor 1 at BEFORE_FIRST. Event handlers are attached only when subscribe is
        /// true and a project exists.
        /// </summary>
        private void init(bool subscribe = true) {
            FileLabel = "GWBC Property";
            None = new BasicPreference();
            TotalHead = new SteadyPreference();
            ZeroPressure = new BasicPreference();
            NodalFlowRate = new SteadyPreference();
            NormalInfiltration = new SteadyPreference();
            VerticalInfiltration = new SteadyPreference();
            Unknown = new BasicPreference();
            UnknownElementFormulation = new BasicPreference();
            PressureHead = new SteadyPreference();
            PorePressure = new SteadyPreference();
            Transient = new TransientPreference();
            last_used_type = GWBCType.TotalHead;

            UseStageFactors = false;
            StageFactors = new StageDictionary<GWBCStageFactors>(StagedProject, new GWBCStageFactors());

            // Hooks three project events: the preview notice, the actual collection change, and
            // the generator of undoable pre-actions.
            if (subscribe && StagedProject != null) {
                this.StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                this.StagedProject.Stages.CollectionChanged += OnStagesChanged;
                this.StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }
        }

        /// <summary>
        /// Notifies with both the old and the new value, and only on an actual change; fromXML
        /// writes the backing field directly, so loading raises no notification.
        /// </summary>
        public bool UseStageFactors {
            get {
                return _useStageFactors;
            }
            set {
                if (_useStageFactors != value) {
                    bool oldVal = _useStageFactors;
                    _useStageFactors = value;
                    RaisePropertyChanged("UseStageFactors", oldVal, value);
                }
            }
        }
        /// <summary>
        /// Kinds without a steady value, and the transient kind, cannot take stage factors.
        /// </summary>
        public bool is_stagable {
            get {
                if (
                    type == GWBCType.Transient ||
                    type == GWBCType.None ||
                    type == GWBCType.ZeroPressure ||
                    type == GWBCType.Unknown ||
                    type == GWBCType.UnknownElementFormulation
                    ) return false;
                return true;
            }
        }
        /// <summary>
        /// Type to restore when is_transient is set false.
        /// </summary>
        private GWBCType last_used_type;
        /// <summary>
        /// Reads type first, then each preference from its own child element; each preference's
        /// fromXML ignores a null element and keeps its current values.
        /// </summary>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
            base.fromXML(xData, xDoc);
            type = (GWBCType)xData.Item("gwbc_type", (int)type);
            // A stored Unknown is loaded as UnknownElementFormulation, so the plain Unknown kind
            // is not active after a load.
            if (type == GWBCType.Unknown) { type = GWBCType.UnknownElementFormulation; }
            TotalHead.fromXML(xData.ObjectElement("TotalHead_"), xDoc);
            ZeroPressure.fromXML(xData.ObjectElement("ZeroPressure_"), xDoc);
            NodalFlowRate.fromXML(xData.ObjectElement("NodalFlowRate_"), xDoc);
            NormalInfiltration.fromXML(xData.ObjectElement("NormalInfiltration_"), xDoc);
            VerticalInfiltration.fromXML(xData.ObjectElement("VerticalInfiltration_"), xDoc);
            Unknown.fromXML(xData.ObjectElement("Unknown_"), xDoc);
            PressureHead.fromXML(xData.ObjectElement("PressureHead_"), xDoc);
            PorePressure.fromXML(xData.ObjectElement("PorePressure_"), xDoc);
            Transient.fromXML(xData.ObjectElement("Transient_"), xDoc);
            // The element name must match the spelling written by toXML exactly, or this
            // preference would not be found.
            UnknownElementFormulation.fromXML(xData.ObjectElement("UnknownElementFormalation_"), xDoc);
            _useStageFactors = xData.Item("UseStageFactors", false);
            // Factors are cleared and rebuilt from the GWBCStageFactors children, each keyed by
            // the stage that its own fromXML resolves.
            StageFactors.Clear();
            var count = xData.Item("StageFactorsCount", 0);
            var SFsxml = xData.ObjectElement("GWBCStageFactors");
            if(SFsxml!= null) {
                foreach(var xsf in SFsxml.ObjectElements()) {

                    GWBCStageFactors sf = new GWBCStageFactors();
                    sf.fromXML(xsf, xDoc);
                    // Entries whose stage UID is not found fall back to BEFORE_FIRST in
                    // GWBCStageFactors.fromXML, so several such entries would share that key.
                    StageFactors.Add(sf.Stage, sf);
                }
            }
        }
        /// <summary>
        /// Writes type as an int, then one child element per preference under the names fromXML
        /// reads. It then writes the stage factor switch, the count, and a GWBCStageFactors element
        /// with one Factor child per entry.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc) {
            base.toXML(xData, xDoc);
            xData.Item("gwbc_type", (int)type);

            XObjectElement xtotal_head_prop = new XObjectElement("TotalHead_", typeof(SteadyPreference));
            XObjectElement xzero_pressure_prop = new XObjectElement("ZeroPressure_", typeof(BasicPreference));
            XObjectElement xnodal_flow_prop = new XObjectElement("NodalFlowRate_", typeof(SteadyPreference));
            XObjectElement nor_infiltration = new XObjectElement("NormalInfiltration_", typeof(SteadyPreference));
            XObjectElement ver_infiltration = new XObjectElement("VerticalInfiltration_", typeof(SteadyPreference));
            XObjectElement xunknown_property = new XObjectElement("Unknown_", typeof(BasicPreference));
            XObjectElement xpressure_head_prop = new XObjectElement("PressureHead_", typeof(SteadyPreference));
            XObjectElement xpore_pressure_prop = new XObjectElement("PorePressure_", typeof(SteadyPreference));
            XObjectElement xTransient_prop = new XObjectElement("Transient_", typeof(TransientPreference));
            XObjectElement xUnknownElementFormulation = new XObjectElement("UnknownElementFormalation_", typeof(BasicPreference));

            TotalHead.toXML(xtotal_head_prop, xDoc);
            ZeroPressure.toXML(xzero_pressure_prop, xDoc);
            NodalFlowRate.toXML(xnodal_flow_prop, xDoc);
            NormalInfiltration.toXML(nor_infiltration, xDoc);
            VerticalInfiltration.toXML(ver_infiltration, xDoc);
            Unknown.toXML(xunknown_property, xDoc);
            PressureHead.toXML(xpressure_head_prop, xDoc);
            PorePressure.toXML(xpore_pressure_prop, xDoc);
            Transient.toXML(xTransient_prop, xDoc);
            UnknownElementFormulation.toXML(xUnknownElementFormulation, xDoc);

            xData.Add(xtotal_head_prop);
            xData.Add(xzero_pressure_prop);
            xData.Add(xnodal_flow_prop);
            xData.Add(nor_infiltration);
            xData.Add(ver_infiltration);
            xData.Add(xunknown_property);
            xData.Add(xpressure_head_prop);
            xData.Add(xpore_pressure_prop);
            xData.Add(xTransient_prop);
            xData.Add(xUnknownElementFormulation);

            xData.Item("UseStageFactors", _useStageFactors);
            xData.Item("StageFactorsCount", StageFactors.Count);
            XObjectElement xgwbSFs = new XObjectElement("GWBCStageFactors", typeof(Dictionary<Stage, GWBCStageFactors>));
            foreach (var sf in StageFactors) {
                xgwbSFs.Add(sf.Value.toXML(new XObjectElement("Factor", typeof(GWBCStageFactors)), xDoc));
            }
            xData.Add(xgwbSFs);
            return xData;
        }
    }
    /// <summary>
    /// One stage-to-multiplier pair; the default is factor 1 at BEFORE_FIRST, and a factor of 1
    /// leaves a value unchanged in getValueAtStage.
    /// </summary>
    public class GWBCStageFactors : StageableValues {
        public GWBCStageFactors() {
            Stage = RS3Stage.BEFORE_FIRST;
            Factor = 1;
        }
        /// <summary>
        /// A null other returns before any assignment, leaving Factor at 0 rather than the 1 that
        /// the default constructor sets.
        /// </summary>
        public GWBCStageFactors(GWBCStageFactors other) {
            if (other == null) {
                return;
            }
            Stage = other.Stage;
            Factor = other.Factor;
        }
        private double _Factor;
        [System.ComponentModel.DisplayName("Factor")]
        public double Factor {//scale
            get { return _Factor; }
            // Raises Factor on every assignment, even when the value is unchanged.
            set {
                _Factor = value;
                RaisePropertyChanged("Factor");
            }
        }

        /// <summary>
        /// Stores the stage by its UID rather than the object; fromXML resolves it back through the
        /// document's ArbitraryData.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc) {
            xLoadStageFactor.Item("Stage_", Stage.UID);
            xLoadStageFactor.Item("Factor_", Factor);
            return xLoadStageFactor;
        }
        /// <summary>
        /// Looks up the saved UID in xDoc.ArbitraryData; a missing UID item reads as "not_def" and,
        /// like any UID not found there, gives BEFORE_FIRST. An entry that is present but is not a
        /// Stage becomes null through the as cast. Factor defaults to the current value, which is 1
        /// after the default constructor.
        /// </summary>
        public override void fromXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc) {
            string uid_to_fetch = xLoadStageFactor.Item("Stage_", "not_def");
            if (xDoc.ArbitraryData.ContainsKey(uid_to_fetch)) {
                _stage = xDoc.ArbitraryData[uid_to_fetch] as LORRAVIA.Stage;
            } else {
                _stage = RS3Stage.BEFORE_FIRST;
            }
            Factor = xLoadStageFactor.Item("Factor_", Factor);
        }
    }
}
