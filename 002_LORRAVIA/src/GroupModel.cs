/*
 * Holds a named, coloured group with a GUID identity and optional transparency, and each setter
 * raises PropertyChanged only when the value differs. The copy constructor gives a group a fresh
 * GUID, while Clone keeps the same GUID. toXML and fromXML use the same five keys to save and load
 * a group. Loading goes through the private constructor and writes fields directly, so no change
 * events are raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace LORRAVIA
{
    public class GroupModel : PropertyChangedRaiser, ICloneable, IXMLConvertible
    {
        public const string UngroupedString = "Ungrouped";
        public const string MultipleSelectionString = "Multiple Assigned";

        public const double BlendMaxFactor = 0.7;
        public const double BlendStepSize = 0.2;

        #region Instance Data
        private string _groupName;
        private Color _groupColour;
        private bool _groupSetsTransparency;

        /// <summary>
        /// Set only by the public constructor and by fromXML; an object from the private
        /// constructor has a null GUID until it is loaded.
        /// </summary>
        public string GUID { get; private set; }

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    RaisePropertyChanged("GroupName");
                }
            }
        }

        public Color GroupColour
        {
            get { return _groupColour; }
            set
            {
                if (_groupColour != value)
                {
                    _groupColour = value;
                    RaisePropertyChanged("GroupColour");
                }
            }
        }

        public bool GroupSetsTransparency
        {
            get { return _groupSetsTransparency; }
            set
            {
                if (_groupSetsTransparency != value)
                {
                    _groupSetsTransparency = value;
                    RaisePropertyChanged("GroupSetsTransparency");
                }
            }
        }

        public double GroupTransparency
        {
            get { return _groupTransparency; }
            set
            {
                if (_groupTransparency != value)
                {
                    _groupTransparency = value;
                    RaisePropertyChanged("GroupTransparency");
                }
            }
        }
        /// <summary>
        /// Field initializers run before every constructor body, so each instance starts at 0.15
        /// unless it is copied or loaded.
        /// </summary>
        private double _groupTransparency = 0.15;
        #endregion

        #region File Data
        public const string FileSectionLabel = "GroupDefinitions";
        #endregion

        #region Color Scheme Constants
        /// <summary>
        /// Ten fixed colours exposed read-only; callers cannot add or replace entries through this
        /// collection.
        /// </summary>
        public readonly static ReadOnlyCollection<Color> DefaultColors = new ReadOnlyCollection<Color>(new List<Color>() {
            Colors.Red, Colors.Yellow, Colors.Orange, Colors.Brown, Colors.AliceBlue, Colors.Green,
            Colors.Chartreuse, Colors.Coral, Colors.DarkGoldenrod, Colors.DeepPink });
        #endregion

        #region Construction
        /// <summary>
        /// Needed for serialization
        /// </summary>
        private GroupModel() { }

        /// <summary>
        /// Sets the group name, colour and randomized identifier.
        /// </summary>
        public GroupModel(string name, Color colour)
        {
            // A new GUID per construction means the copy constructor below yields a distinct
            // identity.
            GUID = Guid.NewGuid().ToString();
            _groupName = name;
            _groupColour = colour;
        }

        public GroupModel(GroupModel other)
                : this(other._groupName, other._groupColour)
        {
            // Transparency settings are copied by field, after the chained constructor has set the
            // name, the colour and the new GUID.
            _groupSetsTransparency = other._groupSetsTransparency;
            _groupTransparency = other._groupTransparency;
        }
        #endregion

        #region Group Management
        /// <summary>
        /// Returns a shallow copy of this object. Only primitive and immutable types are copied.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies the GUID as well, so the clone and this object share one
            // identity.
            return this.MemberwiseClone();
        }

        public void CopyPropertiesFrom(GroupModel other)
        {
            // Name and GUID are left unchanged; each setter raises PropertyChanged only for values
            // that differ.
            this.GroupColour = other.GroupColour;
            this.GroupSetsTransparency = other.GroupSetsTransparency;
            this.GroupTransparency = other.GroupTransparency;
        }
        #endregion

        #region IXMLConverter
        public static GroupModel GetGroupFromFile(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // The private constructor leaves every field at its default, with transparency 0.15,
            // before fromXML assigns all five.
            GroupModel gr = new GroupModel();
            gr.fromXML(xElement, xDoc);
            return gr;
        }

        public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            GUID = xElement.Item("GUID", GUID);
            _groupName = xElement.Item("GroupName", _groupName);
            _groupColour = xElement.Item("GroupColour", _groupColour);
            _groupSetsTransparency = xElement.Item("GroupSetsTransparency", _groupSetsTransparency);
            _groupTransparency = xElement.Item("GroupTransparency", _groupTransparency);
        }

        public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // These key names must match those read in fromXML for a saved group to load back with
            // the same values.
            xElement.Item("GUID", GUID);
            xElement.Item("GroupName", _groupName);
            xElement.Item("GroupColour", _groupColour);
            xElement.Item("GroupSetsTransparency", _groupSetsTransparency);
            xElement.Item("GroupTransparency", _groupTransparency);
            return xElement;
        }
        #endregion
    }
}
