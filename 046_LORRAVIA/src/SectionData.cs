using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Section property data with a name, a colour and an id, plus a snapshot used to detect
    /// changes since the last export.
    /// </summary>
    public class SectionData : PropertyData
    {
        public const string SECTION_DATA_STRING = "Section Data";

        #region Data
        #region RS3 and current state

        /// <summary>
        /// Last known data for when RS3/Siren was open, in order to determine if any
        /// user change since the last time SectionCutParent were in sync to the currently shown RS3 file
        /// The variable is not saved/read from disk (local or temporary), as such there is no need for an explicit
        /// copy to/from RS3 operation for this property (compared with ColourMap.Colour for example).
        /// </summary>
        public SectionData LastExportedState { get; set; }

        private bool _hasWarning = false;
        public bool HasWarning
        {
            get
            {
                return _hasWarning;
            }
            set
            {
                // The property-changed event is raised only when the value actually changes.
                if (_hasWarning != value)
                {
                    _hasWarning = value;
                    RaisePropertyChanged("HasWarning");
                }
            }
        }

        #endregion
        #endregion

        public SectionData()
            : base(SECTION_DATA_STRING, null)
        {
            FileLabel = SECTION_DATA_STRING;
        }

        public SectionData(SectionData other)
           : this()
        {
            copyProperties(other);
        }

        public static IReadOnlyList<System.Windows.Media.Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }
        private static System.Windows.Media.Color[] _DEFAULT_COLOURS = new Color[]
        {
            System.Drawing.Color.Green.ToMediaColor(), 
            System.Drawing.Color.Blue.ToMediaColor(), 
            System.Drawing.Color.Purple.ToMediaColor(),
            System.Drawing.Color.Red.ToMediaColor(),
            System.Drawing.Color.Brown.ToMediaColor(), 
        };

        /// <summary>
        /// The snapshot is created from the runtime type, so subclasses keep their own overrides of
        /// copyFrom and CheckEquivalent.
        /// </summary>
        public void SaveExportedState()
        {
            //if state has never been initialised, create a kind of this class
            if (LastExportedState == null)
            {
                LastExportedState  =  Activator.CreateInstance(this.GetType()) as SectionData;
            }

            LastExportedState.copyFrom(this);

        }

        /// <summary>
        /// Check if this instance was modified since exported last time.
        /// LastExportedState indicates the last time this object was exported 
        /// </summary>
        /// <returns></returns>
        public bool CheckModificationSinceLastExport()
        {
         
            // A section that has never been exported always counts as modified.
            return (LastExportedState == null  || (!CheckEquivalent(LastExportedState)));
        }


        /// <summary>
        /// Compares only Name, Colour and ID. Overrides must add any further fields, or changes to
        /// those fields will go undetected.
        /// </summary>
        public virtual bool CheckEquivalent(SectionData other)
        {
            bool equivalent = true;

            equivalent = equivalent && this.Name == other.Name &&
                this.Colour == other.Colour &&
                this.ID == other.ID;
            return equivalent;
        }

        /// <summary>
        /// Throws if other is not a SectionData. The snapshot reference is shared with the source,
        /// not copied.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            SectionData d = other as SectionData;
            Name = d.Name;
            Colour = d.Colour;
            ID = d.ID;
            LastExportedState = d.LastExportedState;
        }

        public override void fromXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xPropertyData, xDoc);
        }

        public override XObjectElement toXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc)
        {
            xPropertyData = base.toXML(xPropertyData, xDoc);

            return xPropertyData;
        }

        public override object Clone()
        {
            return new SectionData(this);
        }

    }
}
