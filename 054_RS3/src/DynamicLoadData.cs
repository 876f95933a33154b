/*
 * Models one dynamic boundary load: a load type plus four time-history preferences (normal, x, y,
 * z), a switch for each direction, and drift-correction and compliant-base options. Every
 * constructor runs construct_prefs before anything copies or reads into the preferences. Setters
 * notify only on real changes, and a type change also re-announces the two flags derived from it.
 * copyProperties copies field by field into the existing preference objects, and fromXML and toXML
 * persist the same fields under matching keys and child element names.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Windows.Media;
using System;
using Geo = devDept.Geometry;

namespace RS3
{
    public class DynamicLoadData : BoundaryApplicationData
    {
        /// <summary>
        /// Used for a new load of a chosen type. It takes the first default colour and turns
        /// is_normal on, after construct_prefs has turned every direction flag off.
        /// </summary>
        public DynamicLoadData(IStagedProject project, string name, DynamicLoadType preset)
            : base(project, name, "DynamicLoadData")
        {
            construct_prefs();
            Colour = DEFAULT_COLOURS[0];
            // Ties the object to the project's stage collection so that stage changes reach it;
            // the copy constructor makes no such subscription.
            project.PreviewStageCollectionChange += OnPreviewStagesChange;
            project.Stages.CollectionChanged += OnStagesChanged;
            type = preset;
            is_normal = true;
        }

        /// <summary>
        /// construct_prefs first gives the copy its own four preference instances, so copyFrom
        /// fills them point by point instead of sharing the source's objects.
        /// </summary>
        public DynamicLoadData(DynamicLoadData other)
            : base(other.StagedProject, other.Name, other.PropertyType)
        {
            string id = ID;
            construct_prefs();
            copyFrom(other);
        }

        /// <summary>
        /// Leaves type at the enum's default value and every direction flag off, with the base name
        /// and property type both set to "DynamicLoadData".
        /// </summary>
        public DynamicLoadData(IStagedProject project)
            : base(project, "DynamicLoadData", "DynamicLoadData")
        {
            construct_prefs();
            project.PreviewStageCollectionChange += OnPreviewStagesChange;
            project.Stages.CollectionChanged += OnStagesChanged;
        }

        /// <summary>
        /// Must run before copyProperties or fromXML, because both dereference the four preference
        /// objects; each new DynamicLoadPreference starts with its own two default points.
        /// </summary>
        private void construct_prefs()
        {
            normal_points = new DynamicLoadPreference();
            x_points = new DynamicLoadPreference();
            y_points = new DynamicLoadPreference();
            z_points = new DynamicLoadPreference();
            is_normal = false;
            is_x = false;
            is_y = false;
            is_z = false;
            drift_correction = false;
            compliant_base = false;
            FileLabel = "Dynamic Load Property";
        }

        public void UpdateName()
        {
            // Parsing the member name back into the enum and printing it again yields that member
            // name, so a DistributedForce load is named "DistributedForce".
            Name = Enum.Parse(type.GetType(), type.ToString()).ToString();
        }

        public string GetLoadName()
        {
            return Enum.Parse(type.GetType(), type.ToString()).ToString();
        }

        public override bool show_label_text { get { return true; } }
        public override bool show_icon { get { return false; } }
        public override bool is_nodal { get { return false; } }
        public override bool has_text { get { return true; } }

        public void UpdateColor()
        {
        }

        /// <summary>
        /// True only for Velocity and Acceleration; the type setter raises a change for this
        /// property so bound views re-evaluate it.
        /// </summary>
        public bool is_drift_applicable
        {
            get {
                return type == DynamicLoadType.Velocity || type == DynamicLoadType.Acceleration;
            }
        }

        public bool is_compliant_base_applicable
        {
            get
            {
                return type == DynamicLoadType.Velocity || type == DynamicLoadType.Acceleration;
            }
        }

        /// <summary>
        /// Public backing fields: writing them directly skips the change notifications that the
        /// wrapping properties raise.
        /// </summary>
        public bool is_normal_;
        public bool is_x_;
        public bool is_y_;
        public bool is_z_;
        public bool compliant_base_;
        public DynamicBCData aux_bc;

        public override bool is_normal
        {
            get { return is_normal_; }
            set 
            {
                if (is_normal_ != value)
                {
                    is_normal_ = value;
                    RaisePropertyChanged("is_normal");
                }
            }
        }
        
        public bool is_x
        {
            get { return is_x_; }
            set
            {
                if (is_x_ != value)
                {
                    is_x_ = value;
                    RaisePropertyChanged("is_x");
                }
            }
        }

        public bool is_y
        {
            get { return is_y_; }
            set
            {
                if (is_y_ != value)
                {
                    is_y_ = value;
                    RaisePropertyChanged("is_y");
                }
            }
        }

        public bool is_z
        {
            get { return is_z_; }
            set
            {
                if (is_z_ != value)
                {
                    is_z_ = value;
                    RaisePropertyChanged("is_z");
                }
            }
        }
        public DynamicLoadPreference normal_points { get; set; }
        public DynamicLoadPreference x_points { get; set; }
        public DynamicLoadPreference y_points { get; set; }
        public DynamicLoadPreference z_points { get; set; }

        public bool drift_correction { get; set; }
        public bool compliant_base
        {
            get { return compliant_base_; }
            set {compliant_base_ = value; }
        }

        private DynamicLoadType type_;

        /// <summary>
        /// Each of the five listed load types maps to the same icon resource; any other value
        /// yields an empty path.
        /// </summary>
        public override string GetContextIndependentIconPath()
        {
            string Icon_path = "";
            switch (type)
            {
                case DynamicLoadType.LineForce:
                Icon_path = "/ScientificComputing;component/Icons/dynamic/dynamic_load.ico";
                break;

                case DynamicLoadType.DistributedForce:
                Icon_path = "/ScientificComputing;component/Icons/dynamic/dynamic_load.ico";
                break;

                case DynamicLoadType.Displacement:
                Icon_path = "/ScientificComputing;component/Icons/dynamic/dynamic_load.ico";
                break;

                case DynamicLoadType.Velocity:
                Icon_path = "/ScientificComputing;component/Icons/dynamic/dynamic_load.ico";
                break;

                case DynamicLoadType.Acceleration:
                Icon_path = "/ScientificComputing;component/Icons/dynamic/dynamic_load.ico";
                break;
            }
            return Icon_path;
        }

        /// <summary>
        /// The old and new types travel with the first notification; the two applicability flags
        /// depend on type, so they are announced too.
        /// </summary>
        public DynamicLoadType type
        {
            set
            {
                if (type_ != value)
                {
                    DynamicLoadType oldValue = type_;
                    type_ = value;
                    RaisePropertyChanged("type", oldValue, value, null);
                    RaisePropertyChanged("is_drift_applicable");
                    RaisePropertyChanged("is_compliant_base_applicable");
                }
            }
            get { return type_; }
        }

        private static Color[] _DEFAULT_COLOURS =
        {
            Color.FromArgb(255, 255, 162, 000)
        };

        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }

        /// <summary>
        /// The stage argument is not used. The result depends only on type, as a short code such as
        /// "DF" for DistributedForce, or is empty for an unlisted member.
        /// </summary>
        public override string getAllValuesAtStageAsString(Stage s)
        {
            string output = "";
            switch (type)
            {
                case DynamicLoadType.Acceleration:
                output = "A";
                break;

                case DynamicLoadType.Displacement:
                output = "D";
                break;

                case DynamicLoadType.DistributedForce:
                output = "DF";
                break;

                case DynamicLoadType.LineForce:
                output = "LF";
                break;

                case DynamicLoadType.Velocity:
                output = "V";
                break;
            }
            return output;
        }

        /// <summary>
        /// Copies every setting but puts this object's ID back afterwards, so it keeps its own
        /// identity while taking the other's values.
        /// </summary>
        public void copyFromExeptID(PropertyData other)
        {
            string id = ID;
            copyFrom(other);
            ID = id;
        }

        public override void copyFrom(PropertyData other)
        {
            copyProperties(other);
        }

        public override void copyProperties(PropertyData other)
        {
            // Its preference objects are copied into this object's existing ones, so anyone
            // already holding normal_points or the others keeps a valid reference.
            DynamicLoadData op = other as DynamicLoadData;
            copyPropertyDataFrom(other);
            // Written to the backing field, so no type notification is raised here; the single
            // PropUpdated notification at the end covers the whole copy.
            type_ = op.type;
            normal_points.CopyFrom(op.normal_points);
            x_points.CopyFrom(op.x_points);
            y_points.CopyFrom(op.y_points);
            z_points.CopyFrom(op.z_points);
            is_normal = op.is_normal;
            is_x = op.is_x;
            is_y = op.is_y;
            is_z = op.is_z;
            drift_correction = op.drift_correction;
            compliant_base = op.compliant_base;
            RaisePropertyChanged("PropUpdated");
        }

        public override object Clone()
        {
            return new DynamicLoadData(this);
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // Each Item call passes the current value as the fallback, so a key missing from the
            // archive leaves that setting unchanged; type is stored as its integer value.
            type = (DynamicLoadType)xData.Item("dynamic_load_type", (int)type);
            if (type == DynamicLoadType.LineForce) //If we're loading a 1.2, LineForce is deprecated
                type = DynamicLoadType.DistributedForce;
            is_normal = xData.Item("is_normal", is_normal);
            is_x = xData.Item("is_x", is_x);
            is_y = xData.Item("is_y", is_y);
            is_z = xData.Item("is_z", is_z);
            drift_correction = xData.Item("drift_correction", drift_correction);
            compliant_base = xData.Item("compliant_base", compliant_base);
            // These child element names end in an underscore and must match those written by
            // toXML.
            normal_points.fromXML(xData.ObjectElement("normal_points_"), xDoc);
            x_points.fromXML(xData.ObjectElement("x_points_"), xDoc);
            y_points.fromXML(xData.ObjectElement("y_points_"), xDoc);
            z_points.fromXML(xData.ObjectElement("z_points_"), xDoc);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("dynamic_load_type", (int)type);
            xData.Item("is_normal", is_normal);
            xData.Item("is_x", is_x);
            xData.Item("is_y", is_y);
            xData.Item("is_z", is_z);
            xData.Item("drift_correction", drift_correction);
            xData.Item("compliant_base", compliant_base);

            // Each preference gets its own child element, typed as DynamicLoadPreference, which
            // the preference fills with its raw and filtered points.
            XObjectElement normal_points_x = new XObjectElement("normal_points_", typeof(DynamicLoadPreference));
            XObjectElement x_points_x = new XObjectElement("x_points_", typeof(DynamicLoadPreference));
            XObjectElement y_points_x = new XObjectElement("y_points_", typeof(DynamicLoadPreference));
            XObjectElement z_points_x = new XObjectElement("z_points_", typeof(DynamicLoadPreference));

            normal_points.toXML(normal_points_x, xDoc);
            x_points.toXML(x_points_x, xDoc);
            y_points.toXML(y_points_x, xDoc);
            z_points.toXML(z_points_x, xDoc);

            xData.Add(normal_points_x);
            xData.Add(x_points_x);
            xData.Add(y_points_x);
            xData.Add(z_points_x);
            return xData;
        }
    }
}
