/*
 * Holds the liner boundary-condition property: a LinerBCType on top of the inherited boundary
 * property data, with copying, cloning and XML storage of that type as an integer. Every
 * constructor sets the file label and subscribes to the project's preview stage-change event; the
 * preset and project-only constructors also subscribe to stage collection changes, and the preset
 * one takes the first default colour. The type setter notifies only on a real change, and
 * copyProperties follows it with a broader PropUpdated notification. The icon path and Name are
 * derived from the current type.
 */
using System;
using System.Collections.Generic;
using ColorConverter = System.Windows.Media.ColorConverter;
using Color = System.Windows.Media.Color;

namespace LORRAVIA
{

    public class LinerBCData : BoundaryApplicationData
    {

        /// <summary>
        /// Two default colours; getDefaultColor cycles through them by index.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS =
        {
            Color.FromArgb(255, 255, 0, 72),
            Color.FromArgb(255, 10, 10, 10)
        };

        public LinerBCData(IStagedProject project, string name, LinerBCType preset)
            : base(project, name, "LinerBCData")
        {
            this.Colour = DEFAULT_COLOURS[0];
            construct_prefs();

            StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            StagedProject.Stages.CollectionChanged += OnStagesChanged;
            type = preset;
        }

        public LinerBCData(LinerBCData other)
            : base(other.StagedProject, other.Name, other.PropertyType)
        {
            construct_prefs();
            copyFrom(other);
            StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
        }

        public LinerBCData(IStagedProject project)
            : base(project, "LinerBCData", "LinerBCData")
        {
            construct_prefs();
            StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            StagedProject.Stages.CollectionChanged += OnStagesChanged;
        }

        private void construct_prefs()
        {
            this.FileLabel = "Liner BC Property";
        }

        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {

        }


        private LinerBCType type_;


        public void UpdateName()
        {
            // Round-trips the enum through its own text, so Name becomes the member name, e.g.
            // ClosedEdge gives "ClosedEdge".
            Name = Enum.Parse(type.GetType(), type.ToString()).ToString();

        }

        public override string GetContextIndependentIconPath()
        {
            string toReturn = "";
            // Only None and ClosedEdge have icons; any other value returns the empty string.
            switch (type)
            {
                case LinerBCType.None:
                    toReturn = "/ScientificComputing;component/Icons/Liners/open_liner.ico";
                    break;
                case LinerBCType.ClosedEdge:
                    toReturn = "/ScientificComputing;component/Icons/Liners/closed_liner.ico";
                    break;
            }
            return toReturn;
        }

        public static Color getDefaultColor(bool is_transient, int indx)
        {
            // The index wraps modulo the palette size: indx 3 gives 3 % 2 = 1, the second colour;
            // a negative indx gives a negative remainder and indexes out of range.
            return _DEFAULT_COLOURS[indx % (_DEFAULT_COLOURS.Length)];
        }

        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get
            {
                return _DEFAULT_COLOURS;
            }
        }

        public void copyFromExeptID(PropertyData other)
        {
            // Keeps this instance's ID across the copy and restores it afterwards, whatever
            // copyFrom assigns.
            string id = this.ID;
            this.copyFrom(other);
            this.ID = id;
        }

        public override void copyFrom(PropertyData other)
        {
            copyProperties(other);
        }

        public override void copyProperties(PropertyData other)
        {
            // other must be a LinerBCData; otherwise the as cast yields null and reading its type
            // throws after the base data has already been copied.
            var liner_p_other = other as LinerBCData;
            copyPropertyDataFrom(other);
            this.type = liner_p_other.type;
            RaisePropertyChanged("PropUpdated");
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            // Reads the integer that toXML writes under the same key and casts it back to the
            // enum; the current type is passed as the second argument.
            type = (LinerBCType)xData.Item("liner_bc_type", (int)type);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("liner_bc_type", (int)type);
            return xData;
        }

        public override string getAllValuesAtStageAsString(Stage s)
        {
            return "";
        }

        public override object Clone()
        {
            return new LinerBCData(this);
        }

        public LinerBCType type
        {
            get
            {
                return type_;
            }
            set
            {
                // Setting the same type again raises nothing.
                if (type_ != value)
                {
                    type_ = value;
                    RaisePropertyChanged("type");
                }
            }
        }
    }
    
}
