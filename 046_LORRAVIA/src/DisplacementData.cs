/*
 * Describes a displacement condition: a preset plus a three-axis vector of per-axis types and
 * values, with optional per-stage factors held in StageFactors. The stage indexer turns these into
 * the effective vector for a stage and caches each DISPLACE result in stage_vector. getDirection,
 * the string helpers and the static comparison helpers all read through the indexer. Copying,
 * cloning and XML reading and writing carry the preset, the stage-factor flags and the stage
 * values. Instances built for a project can hook its stage-collection events, so a change to the
 * stages yields an undoable stage-factor update.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Linq;

using devDept.Geometry;

using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public class DisplacementData : PropertyData, IStageFactorContainer<DisplacementStageValues>
    {
        /// <summary>
        /// copyProperties and fromXML write straight into this field, which skips the setter's
        /// cache clear and change notice.
        /// </summary>
        private bool _separateXYZStageFactors;

        //GUI
        public bool has_text { get { return this.Displacement.Preset == DisplacementType.DISPLACE; } }
        /// <summary>
        /// has_pin_glyph and has_icon_glyph are exact opposites split on RESTRAIN_NORMAL, just as
        /// has_text and is_nodal split on DISPLACE.
        /// </summary>
        public bool has_pin_glyph { get { return this.Displacement.Preset != DisplacementType.RESTRAIN_NORMAL; } }
        public bool has_icon_glyph { get { return this.Displacement.Preset == DisplacementType.RESTRAIN_NORMAL; } }

        public bool is_nodal { get { return this.Displacement.Preset != DisplacementType.DISPLACE; } }
        public bool is_normal { get { return true; } }

        /// <summary>
        /// Reads the stage-resolved vector from the indexer and keeps a value only on axes typed
        /// DISPLACEMENT; FIXED and FREE axes give 0. Example: x DISPLACEMENT 0.5, y FREE and z
        /// FIXED give (0.5, 0, 0).
        /// </summary>
        public void getDirection(out Vector3D v, Stage s)
        {
            var disp = this[s];
            v = new Vector3D(
                disp.Item1.displacement_axis_type == DisplacementAxisType.DISPLACEMENT ? disp.Item1.Displacement : 0,
                disp.Item2.displacement_axis_type == DisplacementAxisType.DISPLACEMENT ? disp.Item2.Displacement : 0,
                disp.Item3.displacement_axis_type == DisplacementAxisType.DISPLACEMENT ? disp.Item3.Displacement : 0);
        }

        /// <summary>
        /// Gives an empty string for FIXED or FREE axes and for a DISPLACEMENT of exactly 0; any
        /// other axis gives text such as "vx: 0.5".
        /// </summary>
        private string getValue(DimensionDisplacement t, string label)
        {
            if (t.displacement_axis_type == DisplacementAxisType.FIXED ||
                t.displacement_axis_type == DisplacementAxisType.FREE)
            { return ""; }
            if (t.displacement_axis_type == DisplacementAxisType.DISPLACEMENT && t.Displacement == 0)
            { return ""; }
            return (label + ": " + t.Displacement.ToString());
        }
        /// <summary>
        /// The three parts are always joined by single spaces, blanks included, so with only y set
        /// to 2 the result is " vy: 2 ".
        /// </summary>
        public string getAllValuesAtStageAsString(Stage s)
        {
            var disp = this[s];
            var x = getValue(disp.Item1, "vx");
            var y = getValue(disp.Item2, "vy");
            var z = getValue(disp.Item3, "vz");
            return x + " " + y + " " + z;
        }

        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }
        public static double BLEND_MAX_FACTOR { get { return 0.0; } }
        public static double BLEND_STEP_SIZE { get { return 1.0; } }

        private string FileLabelString { get { return "Displacement Property"; } }

        private static Color[] _DEFAULT_COLOURS = { Color.FromArgb(255, 49, 49, 49) };

        /// <summary>
        /// Within this class only the indexer fills it, for DISPLACE presets with stage factors on
        /// and a non-null stage, keyed by the Stage object.
        /// </summary>
        public Dictionary<Stage, DisplacementVector> stage_vector = new Dictionary<Stage, DisplacementVector>();

        public Displacement Displacement { get; set; }

        /// <summary>
        /// Non-DISPLACE presets and turned-off stage factors always give the base vector. Otherwise
        /// the result for each stage is cached in stage_vector until copyProperties or a change of
        /// SeparateXYZStageFactors clears it.
        /// </summary>
        public DisplacementVector this[Stage s]
        {
            get
            {
                if (this.Displacement.Preset != DisplacementType.DISPLACE)
                {
                    return this.Displacement.DimensionDisplacements;
                }
                else if (ApplyStageFactors == false)
                {
                    return this.Displacement.DimensionDisplacements;
                }
                else
                {
                    if (s != null && stage_vector.ContainsKey(s))
                    {
                        return this.stage_vector[s];
                    }

                    double x = this.Displacement.DimensionDisplacements.Item1.Displacement;
                    double y = this.Displacement.DimensionDisplacements.Item2.Displacement;
                    double z = this.Displacement.DimensionDisplacements.Item3.Displacement;

                    var x_dat = this.Displacement.DimensionDisplacements.Item1.displacement_axis_type;
                    var y_dat = this.Displacement.DimensionDisplacements.Item2.displacement_axis_type;
                    var z_dat = this.Displacement.DimensionDisplacements.Item3.displacement_axis_type;

                    // A null stage skips the cache lookup above and gives the base vector.
                    if (s == null)
                    {
                        return (this.Displacement.DimensionDisplacements);
                    }

                    if (this.Displacement.DimensionDisplacements.Item1.IsFree == true)
                    {
                        x_dat = DisplacementAxisType.FREE;
                        x = 0;
                    }
                    else if (this.Displacement.DimensionDisplacements.Item1.displacement_axis_type == DisplacementAxisType.FIXED)
                    {
                        x = 0;
                    }
                    if (this.Displacement.DimensionDisplacements.Item2.IsFree == true)
                    {
                        y_dat = DisplacementAxisType.FREE;
                        y = 0;
                    }
                    else if (this.Displacement.DimensionDisplacements.Item2.displacement_axis_type == DisplacementAxisType.FIXED)
                    {
                        y = 0;
                    }
                    if (this.Displacement.DimensionDisplacements.Item3.IsFree == true)
                    {
                        z_dat = DisplacementAxisType.FREE;
                        z = 0;
                    }
                    else if (this.Displacement.DimensionDisplacements.Item3.displacement_axis_type == DisplacementAxisType.FIXED)
                    {
                        z = 0;
                    }

                    var stage_val = this.StageFactors[s];

                    // Per-axis factors are used when SeparateXYZStageFactors is on or the stage
                    // value is marked default; any axis typed FIXED or FREE is forced to 0.
                    if (SeparateXYZStageFactors == true || stage_val.is_default == true)
                    {
                        x = stage_val.XValue;
                        y = stage_val.YValue;
                        z = stage_val.ZValue;
                        x_dat = stage_val.x_displacement_axis_type;
                        y_dat = stage_val.y_displacement_axis_type;
                        z_dat = stage_val.z_displacement_axis_type;
                        if (stage_val.x_displacement_axis_type == DisplacementAxisType.FIXED ||
                            stage_val.x_displacement_axis_type == DisplacementAxisType.FREE)
                        {
                            x = 0;
                        }
                        if (stage_val.z_displacement_axis_type == DisplacementAxisType.FIXED ||
                            stage_val.z_displacement_axis_type == DisplacementAxisType.FREE)
                        {
                            z = 0;
                        }
                        if (stage_val.y_displacement_axis_type == DisplacementAxisType.FIXED ||
                            stage_val.y_displacement_axis_type == DisplacementAxisType.FREE)
                        {
                            y = 0;
                        }
                    }
                    else
                    {
                        // Otherwise one Value and one axis type apply to all three axes. Example:
                        // Value 0.2 with type DISPLACEMENT gives (0.2, 0.2, 0.2); with type FIXED
                        // all three become 0 and FIXED.
                        x = stage_val.Value;
                        y = stage_val.Value;
                        z = stage_val.Value;
                        x_dat = stage_val.displacement_axis_type;
                        y_dat = stage_val.displacement_axis_type;
                        z_dat = stage_val.displacement_axis_type;
                        if (stage_val.displacement_axis_type == DisplacementAxisType.FIXED ||
                            stage_val.displacement_axis_type == DisplacementAxisType.FREE)
                        {
                            x = 0;
                            y = 0;
                            z = 0;
                        }
                    }

                    // Fresh axis objects, so the cached vector shares none with the base vector in
                    // Displacement.
                    DimensionDisplacement x_disp = new DimensionDisplacement(0);
                    DimensionDisplacement y_disp = new DimensionDisplacement(0);
                    DimensionDisplacement z_disp = new DimensionDisplacement(0);
                    x_disp.Displacement = x;
                    x_disp.displacement_axis_type = x_dat;
                    y_disp.Displacement = y;
                    y_disp.displacement_axis_type = y_dat;
                    z_disp.Displacement = z;
                    z_disp.displacement_axis_type = z_dat;

                    // Storing before returning means later calls for the same stage get this same
                    // instance back from the cache.
                    stage_vector[s] = new DisplacementVector(x_disp, y_disp, z_disp);
                    return stage_vector[s];
                }
            }
            set
            {
                throw new NotImplementedException("Displacement stage indexer not implemented yet!");
            }
        }
        public bool ApplyStageFactors { get; set; }
        /// <summary>
        /// Clears the cache on a real change, because the indexer's choice between per-axis and
        /// single stage factors depends on this flag.
        /// </summary>
        public bool SeparateXYZStageFactors
        {
            get
            {
                return _separateXYZStageFactors;
            }
            set
            {
                if (value != _separateXYZStageFactors)
                {
                    _separateXYZStageFactors = value;
                    stage_vector.Clear();
                    RaisePropertyChanged("SeparateXYZStageFactors");
                }
            }
        }
        public StageDictionary<DisplacementStageValues> StageFactors { get; set; }

        /// <summary>
        /// Takes the preset of dbc, else of dbc_prev, else FREE_XYZ. For example, a null dbc with a
        /// RESTRAIN_NORMAL previous gives RESTRAIN_NORMAL.
        /// </summary>
        public static DisplacementType GetInstalledPresetType(DisplacementData dbc, DisplacementData dbc_prev)
        {
            DisplacementType type = DisplacementType.FREE_XYZ;
            if (dbc != null)
            {
                type = dbc.Displacement.Preset;
            }
            else if (dbc_prev != null)
            {
                type = dbc_prev.Displacement.Preset;
            }
            return type;
        }

        /// <summary>
        /// Gives null for null data; otherwise goes through the indexer, so stage factors apply for
        /// DISPLACE presets.
        /// </summary>
        public static DisplacementVector GetDisplacementVector(DisplacementData dbc, Stage s)
        {
            if (dbc == null)
                return null;

            return dbc[s];
        }

        /// <summary>
        /// False when either side is null or the presets differ. Matching non-DISPLACE presets
        /// count as the same without any look at values. For DISPLACE, the stage-resolved vectors
        /// need equal axis types and each value difference strictly below tol, so 1.0 and 1.0 +
        /// 1e-9 match at the default tol.
        /// </summary>
        public static bool DisplacementRestraintsAreTheSame(DisplacementData disp1, Stage s1,
                                                            DisplacementData disp2, Stage s2, double tol = 1.490116119385e-8)
        {
            bool same = false;
            if (disp1 == null || disp2 == null)
                return false;

            if (disp1.Displacement.Preset == disp2.Displacement.Preset)
            {
                if (disp1.Displacement.Preset == DisplacementType.DISPLACE)
                {
                    var v1 = disp1[s1];
                    var v2 = disp2[s2];
                    var x_dat1 = v1.Item1.displacement_axis_type;
                    var x_dat2 = v2.Item1.displacement_axis_type;
                    var y_dat1 = v1.Item2.displacement_axis_type;
                    var y_dat2 = v2.Item2.displacement_axis_type;
                    var z_dat1 = v1.Item3.displacement_axis_type;
                    var z_dat2 = v2.Item3.displacement_axis_type;
                    var x_val1 = v1.Item1.Displacement;
                    var x_val2 = v2.Item1.Displacement;
                    var y_val1 = v1.Item2.Displacement;
                    var y_val2 = v2.Item2.Displacement;
                    var z_val1 = v1.Item3.Displacement;
                    var z_val2 = v2.Item3.Displacement;

                    if (x_dat1 == x_dat2 && y_dat1 == y_dat2 && z_dat1 == z_dat2 &&
                        Math.Abs(x_val1 - x_val2) < tol &&
                        Math.Abs(y_val1 - y_val2) < tol &&
                        Math.Abs(z_val1 - z_val2) < tol)
                    {
                        same = true;
                    }
                }
                else
                {
                    same = true;
                }
            }

            return same;
        }

        /// <summary>
        /// Ignores anything but DisplacementData. The stage dictionary and Displacement are rebuilt
        /// through their copy constructors. The cache is cleared at the end because the copied
        /// settings change what the indexer returns.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (!(other is DisplacementData))
                return;

            var disp_data = other as DisplacementData;

            this.ApplyStageFactors = disp_data.ApplyStageFactors;
            this._separateXYZStageFactors = disp_data.SeparateXYZStageFactors;
            this.StageFactors = new StageDictionary<DisplacementStageValues>(disp_data.StageFactors);
            this.Displacement = new Displacement(disp_data.Displacement);

            this.RaisePropertyChanged("PropUpdated");
            this.stage_vector.Clear();
        }

        /// <summary>
        /// Event hooks are added only when subscribe is true and a project exists. The default
        /// Displacement moves x by 1.0 with y and z free, stage factors are off, and StageFactors
        /// is built for the project from a default DisplacementStageValues.
        /// </summary>
        private void initialize(bool subscribe = true, DisplacementType preset = DisplacementType.DISPLACE)
        {
            FileLabel = FileLabelString;

            if (subscribe == true && StagedProject != null)
            {
                StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }

            this.Displacement = new Displacement(preset,
                new DisplacementVector(new DimensionDisplacement(DisplacementAxisType.DISPLACEMENT, 1.0),
                DimensionDisplacement.GetFree(), DimensionDisplacement.GetFree()));
            this.ApplyStageFactors = false;
            this.SeparateXYZStageFactors = false;
            this.StageFactors = new StageDictionary<DisplacementStageValues>(StagedProject, new DisplacementStageValues());
        }
        /// <summary>
        /// The only constructor that takes a preset; the others pass the DISPLACE default to
        /// initialize.
        /// </summary>
        public DisplacementData(IStagedProject project, string name, DisplacementType preset) : base(name, Colors.LightSlateGray, "DisplacementData", project)
        {
            initialize(true, preset);
        }
        public DisplacementData(IStagedProject project, string name) : base("DisplacementData", project)
        {
            initialize();
        }

        public DisplacementData(IStagedProject project) : base("DisplacementData", project)
        {
            initialize();
        }

        /// <summary>
        /// Hooks the stage events only when the new project differs from the source's, then calls
        /// copyFrom with the source.
        /// </summary>
        public DisplacementData(DisplacementData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            initialize(other.StagedProject != project);
            copyFrom(other);
        }

        /// <summary>
        /// A null Displacement falls to the default case, as does every preset but RESTRAIN_NORMAL.
        /// </summary>
        public override string GetContextIndependentIconPath()
        {
            string icon_path = "";
            switch (this.Displacement?.Preset)
            {
                case DisplacementType.RESTRAIN_NORMAL:
                    icon_path += @"/ScientificComputing;component/Icons/displacements/restrain_normal.ico";
                    break;
                default:
                    icon_path += @"/ScientificComputing;component/Icons/displacements/restraint.ico";
                    break;
            }
            return icon_path;
        }

        public static string GetDefaultName(DisplacementType preset)
        {
            return EnumViewConverter.GetEnumDescription(preset);
        }


        /// <summary>
        /// Renames only while Name still equals the preset's default description. For RESTRAIN_XYZ
        /// and FREE_XYZ the number is the count of existing items with that preset plus one, shown
        /// only from 2 up. So one existing FREE_XYZ gives the suffix " 2", while none or a null
        /// list gives no suffix. Other presets keep the default name.
        /// </summary>
        public void SetUniqueName(IEnumerable<DisplacementData> existing)
        {
            var preset = Displacement.Preset;
            var dispName = GetDefaultName(preset);
            if (Name != dispName)
            {
                return;
            }
            switch (preset)
            {
                case DisplacementType.RESTRAIN_XYZ:
                case DisplacementType.FREE_XYZ:
                    int number = 0;
                    if (existing != null)
                    {
                        var fixCount = existing.Where(i => i.Displacement.Preset == preset).Count();
                        number = fixCount + 1;
                    }
                    dispName += number < 2 ? "" : " " + number.ToString();
                    break;
                default:
                    break;
            }
            Name = dispName;
        }

        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        { }

        /// <summary>
        /// Hooked to the project in initialize; builds an undoable stage-factor update for this
        /// object from the collection change.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new UpdateStageFactorsForStageCollectionChangeAction<DisplacementStageValues>(this, args);
        }
        /// <summary>
        /// Reads into the existing Displacement object and sets the XYZ flag through its field, so
        /// the cache is not cleared here. When the file has no StageFactors element, the current
        /// stage factors stay as they are.
        /// </summary>
        public override void fromXML(XObjectElement xDisplacementCondition, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xDisplacementCondition, xDoc);

            this.Displacement.fromXML(xDisplacementCondition.ObjectElement("Displacement"), xDoc);
            this.ApplyStageFactors = xDisplacementCondition.Item("ApplyStageFactors", ApplyStageFactors);
            _separateXYZStageFactors = xDisplacementCondition.Item("SeparateXYZStageFactors", _separateXYZStageFactors);
            int stage_dictionary_count = xDisplacementCondition.Item("StageFactorsCount", 0);

            XObjectElement xstage_factors = xDisplacementCondition.ObjectElement("StageFactors");

            if (xstage_factors != null)
            {
                StageFactors.Clear();

                // Before we start reading in the stage factors we will add a dummy stage value to the dict
                // this dummy value will be the basis for the stage addition and deletion operations
                var dummy_disp_vect = new DisplacementStageValues(this);
                this.StageFactors = new StageDictionary<DisplacementStageValues>(StagedProject, dummy_disp_vect);

                foreach (XObjectElement stage_factor in xstage_factors.ObjectElements())
                {
                    var disp_vect = new DisplacementStageValues();
                    disp_vect.fromXML(stage_factor.ObjectElement("Factor"), xDoc);
                    // Each entry is keyed by the Stage that the read value carries, since toXML
                    // writes no separate key.
                    StageFactors.Add(disp_vect.Stage, disp_vect);
                }
            }
        }

        /// <summary>
        /// Stage values are written in stage order, each Factor wrapped in its own StageFactor
        /// element, which is the shape fromXML reads back. The cache is not written.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xDisplacementCondition, XDocumentWithMetadata xDoc)
        {
            base.toXML(xDisplacementCondition, xDoc);

            xDisplacementCondition.Add(this.Displacement.toXML(new XObjectElement("Displacement", typeof(Displacement)), xDoc));
            xDisplacementCondition.Item("ApplyStageFactors", ApplyStageFactors);
            xDisplacementCondition.Item("SeparateXYZStageFactors", _separateXYZStageFactors);
            xDisplacementCondition.Item("StageFactorsCount", StageFactors.Count);
            var orderdStageValues = StageFactors.OrderedStageValues();
            XObjectElement xstage_factors = new XObjectElement("StageFactors", typeof(Dictionary<Stage, DisplacementVector>));
            foreach (var stage_factor in orderdStageValues)
            {
                XObjectElement xstage_factor = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, DisplacementVector>));
                xstage_factor.Add(stage_factor.Value.toXML(new XObjectElement("Factor", typeof(DisplacementStageValues)), xDoc));
                xstage_factors.Add(xstage_factor);
            }
            xDisplacementCondition.Add(xstage_factors);
            return xDisplacementCondition;
        }

        #region Clone
        /// <summary>
        /// Passes this object's own project, so the copy constructor skips the event hooks.
        /// </summary>
        public override object Clone()
        {
            return new DisplacementData(this, StagedProject);
        }
        #endregion
    }
}
