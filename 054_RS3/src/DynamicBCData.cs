using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Linq;

using LORRAVIA;
using System.Drawing;
using System;
using System.Collections.Specialized;

namespace RS3
{
    /// <summary>
    /// Class holding the option and parameters for dynamic boundary condition.
    /// </summary>
    public class DynamicBCData : BoundaryApplicationData
    {
        #region private variables
        /// <summary>
        /// Indicates what type of BC is concerned here
        /// </summary>
        /// <remarks>
        /// adding an element here needs to be reflected in toXML, fromXML functions, also
        /// </remarks>
        private DynamicBCType type_;

        /// <summary>
        /// cache of the stage factor found for each simulation stage
        /// </summary>
        public Dictionary<Stage, GWBCStageFactors> lookups;
        public ObservableCollection<GWBCStageFactors> StageFactors_;
        #endregion


        #region constructors
        private void construct_prefs()
        {
            None = new BasicPreference();
            Absorb = new BasicPreference();
            Transmit = new BasicPreference();
            Damper = new BasicPreference();
            NodalMass = new BasicPreference();
            HydroMass = new BasicPreference();

            StageFactors = new ObservableCollection<GWBCStageFactors>();
            lookups = new Dictionary<Stage, GWBCStageFactors>();

            FileLabel = "Dynamic BC Property";
        }
        // end construct_prefs

        public HashSet<int> used_ids = new HashSet<int>();
        public Dictionary<int, double> areas = new Dictionary<int, double>();
        public Dictionary<int, int> ids = new Dictionary<int, int>();

        /// <summary>
        /// Constructor for a given name and type
        /// </summary>
        /// <param name="name">property name</param>
        /// <param name="preset">type</param>
        public DynamicBCData(IStagedProject project,
                              string name, DynamicBCType preset) :
            base(project, name, "DynamicBCData")
        {
            // Must run before construct_prefs, which sets FileLabel but leaves Colour alone.
            Colour = DEFAULT_COLOURS[0];

            construct_prefs();

            // Set last, so the type change is raised after the preferences exist.
            type = preset;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">the other dynamic boundary condition data</param>
        public DynamicBCData(DynamicBCData other, IStagedProject project) :
            base(project, other.Name, other.PropertyType)
        {
            string myuid = this.ID;

            construct_prefs();

            // The copy takes the other object's ID as well; copyFromExeptID keeps this object's
            // own ID instead.
            copyFrom(other);
        }


        public DynamicBCData(IStagedProject project) : base(project, "DynamicBCData", "DynamicBCData")
        {
            construct_prefs();

        }
        #endregion
        #region overriden attribute getters
        public override bool show_label_text { get { return is_stagable; } }

        public override bool show_icon { get { return true; } }

        public override bool is_normal { get { return false; } }

        public override bool is_nodal { get { return true; } }

        public override bool has_text { get { 
            // Only Damper and NodalMass show text; the None check adds nothing to the two equality
            // tests.
            return type != DynamicBCType.None && (
                type == DynamicBCType.Damper || type == DynamicBCType.NodalMass ); } }
        public override System.Drawing.Color arrow_default_color { get { return System.Drawing.Color.Red; } }


        public ObservableCollection<GWBCStageFactors> StageFactors
        {
            get
            {
                return this.StageFactors_;
            }

            set
            {
                if (value != this.StageFactors_)
                {
                    this.StageFactors_ = value;
                    RaisePropertyChanged(nameof(this.StageFactors));

                    // A new collection makes the cached stage lookups stale, so the cache is
                    // emptied with it.
                    if (lookups != null)
                    {
                        lookups.Clear();
                    }
                }
            }
        }
        #endregion
        #region private functions
        /// <summary>
        /// update the name as a function of the type
        /// </summary>
        public void UpdateName()
        {
            // Gives the enum member's name, such as "Damper".
            Name = Enum.Parse(type.GetType(), type.ToString()).ToString();
        }

        /// <summary>
        /// update the colour as a function of the type
        /// </summary>
        public void UpdateColor()
        {
            Colour = System.Windows.Media.Colors.Red;
        }

        /// <summary>
        /// Returns preferences for the current type
        /// </summary>
        private BasicPreference current_prop
        {
            get
            {
                BasicPreference preference = null;

                // An unmatched type returns null, and getValuesAtStage would then throw.
                switch (type)
                {
                    case DynamicBCType.None:
                        preference = None;
                        break;
                    case DynamicBCType.Absorb:
                        preference = Absorb;
                        break;
                    case DynamicBCType.Transmit:
                        preference = Transmit;
                        break;
                    case DynamicBCType.Damper:
                        preference = Damper;
                        break;
                    case DynamicBCType.NodalMass:
                        preference = NodalMass;
                        break;
                    case DynamicBCType.HydroMass:
                        preference = HydroMass;
                        break;
                    default:
                        break;
                }
                return preference;
            }
            // end get
        }
        // end current_prop

        /// <summary>
        /// gets the boundary condition values for the specific stage of the simulation
        /// </summary>
        /// <param name="s">the simulation stage desired</param>
        /// <returns></returns>
        public double[] getValuesAtStage(Stage s)
        {
            double[] result = current_prop.getValuesAtStage(s);

            // Scaling applies only when it is switched on and at least one factor exists;
            // otherwise the raw preference values are returned unscaled.
            if (UseStageFactors && StageFactors.Count > 0)
            {
                // Stays 0 when no factor's stage is at or before s, so every value is scaled to
                // zero.
                double factor = 0;

                // The cache is emptied when the StageFactors collection is swapped out, copied or
                // loaded, not when items are added to it, so entries found earlier stay in use
                // after later edits.
                if (lookups.ContainsKey(s))
                {
                    factor = lookups[s].Factor;

                }
                else
                {
                    // Every factor whose stage is at or before s overwrites the previous one, so
                    // the last match in list order wins. Example: factors at stages 1 (0.5) and 3
                    // (2.0) give 2.0 at stage 4 and 0.5 at stage 2, provided the list is in stage
                    // order.
                    foreach (GWBCStageFactors fac in StageFactors)
                    {
                        if (StagedProject.lessThanOrEqual(fac.Stage, s))
                        {
                            factor = fac.Factor;
                            lookups[s] = fac;
                        }
                    }
                }
                //Apply factor to everything in result
                for (int i = 0; i < result.Count(); i++)
                {
                    result[i] *= factor;
                }
            }

            return result;

        }
        // end getValuesAtStage
        public override string getAllValuesAtStageAsString(Stage s)
        {
            double[] ss = getValuesAtStage(s);
            // Only the first component is shown, except for Damper, which shows all three.
            string sss = ss[0].ToString();
            if (type == DynamicBCType.Damper) {
                sss = ss[0].ToString() + "  " + ss[1].ToString() + "  " + ss[2].ToString();
            }
            return sss;
        }
        // end getAllValuesAtStageAsString

        public override string GetContextIndependentIconPath()
        {
            string path = "";

            switch (type)
            {
                case DynamicBCType.None:
                    path = "/ScientificComputing;component/Icons/GroundWater/bc_zero_flow_none.ico";
                    break;
                case DynamicBCType.Absorb:
                    path = "/ScientificComputing;component/Icons/dynamic/dynamic_bc_absorb.ico";
                    break;
                case DynamicBCType.Transmit:
                    path = "/ScientificComputing;component/Icons/dynamic/dynamic_bc_transmit.ico";
                    break;
                case DynamicBCType.Damper:
                    path = "/ScientificComputing;component/Icons/dynamic/dynamic_bc_damper.ico";
                    break;
                case DynamicBCType.NodalMass:
                    path = "/ScientificComputing;component/Icons/dynamic/dynamic_bc_mass.ico";
                    break;
                case DynamicBCType.HydroMass:
                    path = "/ScientificComputing;component/Icons/dynamic/dynamic_bc_hydro.ico";
                    break;
            }

            return path;
        }
        // end GetContextIndependentIconPath

        /// <summary>
        /// Dynamic boundary condition types
        /// </summary>
        public DynamicBCType type
        {
            get
            {
                return type_;
            }
            set
            {
                if (type_ != value)
                {
                    DynamicBCType old = type_;
                    type_ = value;
                    this.RaisePropertyChanged("type", old, value);
                    // is_stagable depends on type, so the UI is told to read it again as well.
                    this.RaisePropertyChanged("is_stagable");
                }
            }
            // end set
        }

        private static readonly System.Windows.Media.Color[] _DEFAULT_COLOURS = new System.Windows.Media.Color[] { System.Windows.Media.Color.FromArgb(255, 255, 162, 00) };
        /// <summary>
        /// Gets default colors.
        /// </summary>
        public static IReadOnlyList<System.Windows.Media.Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }

        /// <summary>
        /// no dynamic bc
        /// </summary>
        public BasicPreference None { get; set; }
        /// <summary>
        /// Absorbing boundary condition
        /// </summary>
        public BasicPreference Absorb { get; set; }
        /// <summary>
        /// Transmit boundary condition
        /// </summary>
        public BasicPreference Transmit { get; set; }
        /// <summary>
        /// Damper boundary condition
        /// </summary>
        public BasicPreference Damper { get; set; }
        /// <summary>
        /// NodalMass condition
        /// </summary>
        public BasicPreference NodalMass { get; set; }
        /// <summary>
        /// HydroMass condition
        /// </summary>
        public BasicPreference HydroMass { get; set; }

        /// <summary>
        /// Boolean that determines if the values applied by this
        ///     BC are scaled throughout the simulation stages
        /// </summary>
        private bool _useStageFactors;
        #endregion

        #region public functions
        /// <summary>
        /// copy from others, but preserve this ID!
        /// </summary>
        /// <param name="other"></param>
        public void copyFromExeptID(PropertyData other)
        {
            string myuid = this.ID;
            copyFrom(other);
            this.ID = myuid;
        }

        /// <summary>
        /// overriding the abstract 
        /// </summary>
        public override void copyFrom(PropertyData other)
        {
            copyProperties(other);
        }
        public override void copyProperties(PropertyData other)
        {
            // Throws if other is not a DynamicBCData.
            DynamicBCData o = other as DynamicBCData;

            // Copies the base property data first; the type-specific fields below then replace the
            // values.
            this.copyPropertyDataFrom(other); // this clone the steps

            // Writes the field directly, so no "type" change is raised here; "PropUpdated" below
            // is the only notification.
            this.type_ = o.type;
            // None is not copied, and neither are the lookup cache or the auxiliary compute data.
            Absorb.CopyFrom(o.Absorb);
            Transmit.CopyFrom(o.Transmit);
            Damper.CopyFrom(o.Damper);
            NodalMass.CopyFrom(o.NodalMass);
            HydroMass.CopyFrom(o.HydroMass);

            UseStageFactors = o.UseStageFactors;
            // Each factor is copied rather than shared, so edits to one object never reach the
            // other.
            this.StageFactors.Clear();
            lookups.Clear();
            foreach(GWBCStageFactors fac in o.StageFactors)
            {
                this.StageFactors.Add(new GWBCStageFactors(fac));
            }

            this.RaisePropertyChanged("PropUpdated");

        }

        public override object Clone()
        {
            return new DynamicBCData(this,this.StagedProject);
        }

        /// <summary>
        /// Fired when an impending change to the stages List exists
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event arguments</param>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }
        /// <summary>
        /// Fired when a change to the stages List exists
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event arguments</param>
        public override void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }


        /// <summary>
        /// Boolean that determines if the values applied by this
        ///     BC are scaled throughout the simulation stages
        /// </summary>
        public bool UseStageFactors
        {
            get
            {
                return this._useStageFactors;
            }
            set
            {
                if (this._useStageFactors != value)
                {
                    bool oldValue = this._useStageFactors;
                    this._useStageFactors = value;
                    RaisePropertyChanged(nameof(this.UseStageFactors), oldValue, value);
                }
            }
        }

        /// <summary>
        /// is this stage-able?
        /// </summary>
        public bool is_stagable
        {
            get
            {
                if(type == DynamicBCType.NodalMass || type == DynamicBCType.Damper)
                {
                    return true;
                }
                return false;

            }
        }

        /// <summary>
        /// de-serialize from XML
        /// </summary>
        /// <param name="xData">xml element/object</param>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            // When the element is missing, the current type stays.
            type = (DynamicBCType)xData.Item("dynamicbc_type", (int)type);

            XObjectElement nps = xData.ObjectElement("Absorb_");

            if (nps != null)
            {
                Absorb.fromXML(nps, xDoc);
            }

            nps = xData.ObjectElement("Transmit_");

            if (nps != null)
            {
                Transmit.fromXML(nps, xDoc);
            }

            nps = xData.ObjectElement("Damper_");

            if (nps != null)
            {
                Damper.fromXML(nps, xDoc);
            }

            nps = xData.ObjectElement("NodalMass_");
            if (nps != null)
            {
                NodalMass.fromXML(nps, xDoc);
            }

            nps = xData.ObjectElement("HydroMass_");
            if (nps != null)
            {
                HydroMass.fromXML(nps, xDoc);
            }

            // Written to the field, so loading raises no UseStageFactors change.
            _useStageFactors = xData.Item("UseStageFactors", this._useStageFactors);

            // The collection and the lookup cache are both emptied, so stage lookups cached before
            // the load no longer apply.
            this.StageFactors.Clear();
            lookups.Clear();
            // Read but not used; the factor list is rebuilt from the child elements actually
            // present.
            int numStageFactors = xData.Item("StageFactorsCount", 0);

            XObjectElement el_StageFactors = xData.ObjectElement("StageFactors");
            if (el_StageFactors != null)
            {
                foreach (XObjectElement el_stage in el_StageFactors.ObjectElements())
                {
                    GWBCStageFactors fac = new GWBCStageFactors();
                    fac.fromXML(el_stage, xDoc);
                    this.StageFactors.Add(fac);
                }
            }
        }
        // end fromXML

        /// <summary>
        /// Serialize into Xml element
        /// </summary>
        /// <param name="xData">the xml element/object</param>
        /// <returns>the xml element/object</returns>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("dynamicbc_type", (int)type);

            XObjectElement nps = new XObjectElement("Absorb_", typeof(BasicPreference));
            XObjectElement npts = new XObjectElement("Transmit_", typeof(BasicPreference));
            XObjectElement npt = new XObjectElement("Damper_", typeof(BasicPreference));
            XObjectElement npm = new XObjectElement("NodalMass_", typeof(BasicPreference));
            XObjectElement nph = new XObjectElement("HydroMass_", typeof(BasicPreference));

            Absorb.toXML(nps, xDoc);
            Transmit.toXML(npts, xDoc);
            Damper.toXML(npt, xDoc);
            NodalMass.toXML(npm, xDoc);
            HydroMass.toXML(nph, xDoc);

            xData.Add(nps);
            xData.Add(npts);
            xData.Add(npt);
            xData.Add(npm);
            xData.Add(nph);

            xData.Item("UseStageFactors", this._useStageFactors);
            xData.Item("StageFactorsCount", this.StageFactors.Count);

            // The type passed here is a label for the element; the children are GWBCStageFactors.
            XObjectElement el_StageFactors = new XObjectElement("StageFactors", typeof(Dictionary<Stage, LoadStageFactors>));
            foreach (GWBCStageFactors fac in this.StageFactors)
            {
                // Each factor goes in its own "StageFactor" element; fromXML reads them back in
                // the same order, which keeps "last match wins" unchanged.
                el_StageFactors.Add(fac.toXML(new XObjectElement("StageFactor", fac.GetType()),xDoc));
            }
            xData.Add(el_StageFactors);

            return xData;
        }
        /// <summary>
        /// This is called exactly once each time a py script is called.
        /// It is a chance to clean up any temporary data that extended property classes might make use of during py script java operations
        /// </summary>
        public void RemoveAuxilaryComputeData()
        {
            // Clears the per-run scratch collections so that IDs and areas from one script run do
            // not carry into the next.
            used_ids.Clear();
            areas.Clear();
            ids.Clear();
        }
        #endregion
        #region nested class
        public class BasicPreference : IXMLConvertible
        {
            private double x_;
            private double y_;
            private double z_;

            public double x { get {  return this.x_;  } set { this.x_ = value;} }
            public double y { get { return this.y_; } set { this.y_ = value; } }
            public double z { get { return this.z_; } set { this.z_ = value; } }

            /// <summary>
            /// ctor: create default
            /// </summary>
            public BasicPreference()
            {
                this.x = 0;
                this.y = 0;
                this.z = 0;
            }

            /// <summary>
            /// override to copy the contents of b into a given point
            /// </summary>
            /// <param name="b">The point to copy from</param>
            public virtual void CopyFrom(BasicPreference b)
            {
                this.x = b.x;
                this.y = b.y;
                this.z = b.z;

            }
            public virtual string GetIconPath()
            {
                return "";
            }

            public virtual double[] getValuesAtStage(Stage s)
            {
                // Returns a new array on each call, so callers can scale it without changing x, y
                // or z.
                double[] rtn = { x, y, z };
                return rtn;
            }

            /// <summary>
            /// De-serialize from XML
            /// </summary>
            /// <param name="xData">the xml element/object</param>
            public virtual void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {
                // A missing element leaves the current values unchanged instead of resetting them
                // to zero.
                if (xData != null)
                {
                    x = xData.Item("x", x);
                    y = xData.Item("y", y);
                    z = xData.Item("z", z);
                }
            }

            public virtual XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
            {

                xData.Item("x", x);
                xData.Item("y", y);
                xData.Item("z", z);
                return xData;
            }
            // end toXML
        }
        // end BasicPreference class
        #endregion
    }
}
