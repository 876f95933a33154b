/*
 * Keeps the list of design standards a project can use, which one is selected, and two factor
 * options, and saves and loads them as XML. The default constructor fills the list with the
 * built-in standards and selects the first one. fromXML then appends the standards stored in the
 * file and reselects one by GUID. toXML writes only editable standards with a type label per
 * index, and fromXML reads those labels in the same order to pick which subclass reads each stored
 * element. Setting SelectedDesignStandard also records its GUID and raises notifications for the
 * properties that depend on it.
 */
using LORRAVIA;
using System.Collections.ObjectModel;
using System.Linq;
using DesignStandards;

namespace Slide3
{
    public class DesignStandardSettings : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// Count of built-in standards, found by building a fresh default list once per instance.
        /// AllowExportPartialFactors compares the current list size against it, so export is
        /// allowed only once the list holds more than the defaults.
        /// </summary>
        private readonly int _num_default_designs = ManageDesignStandards.CreateDefaultDesignStandards().Count;
        /// <summary>
        /// GUID of the selected standard: toXML saves it and fromXML matches loaded standards
        /// against it. It changes only when a non-null standard is selected, so assigning null
        /// keeps the previous GUID.
        /// </summary>
        private string _selectedDesignStandardID;

        private DesignStandard _selectedDesignStandard;

        public DesignStandard SelectedDesignStandard
        {
            get { return _selectedDesignStandard; }
            // SelectedDesignStandard is always notified. The GUID update and the notifications for
            // the partial-factor flags and the list happen only for a non-null value, because
            // those properties read the selected standard.
            set
            {

                _selectedDesignStandard = value;
                RaisePropertyChanged("SelectedDesignStandard");
                if (value != null)
                {
                    _selectedDesignStandardID = _selectedDesignStandard?.GUID;
                    RaisePropertyChanged("EnableViewEditPartialFactors");
                    RaisePropertyChanged("AllowExportPartialFactors");
                    RaisePropertyChanged("DesignStandards");
                }
            }
        }

        public bool EnableViewEditPartialFactors
        {
            // False only when the selected standard is both not editable and of type NONE; any
            // editable standard, or any other standard type, makes this true.
            get { return _selectedDesignStandard.editable || _selectedDesignStandard.DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_NONE; }
        }
        public bool AllowExportPartialFactors
        {
            // Example: if there are five defaults and one user-defined standard has been added, 6
            // > 5 gives true; a list holding only the defaults gives false.
            get { return DesignStandards.Count > _num_default_designs; }
        }
        public ObservableCollection<DesignStandard> DesignStandards { get; set; }
        public bool SingleFactor { get; set; } = true;
        public bool ApplyPermanentLoadingFactor { get; set; }
        /// <summary>
        /// True whenever the selected standard's type is anything other than NONE.
        /// </summary>
        public bool DesignStandardInUse { get { return SelectedDesignStandard.DesignType != DesignStandardType.SLIDE_DESIGN_STANDARD_NONE; } }


        /// <summary>
        /// Constructor
        /// </summary>
        public DesignStandardSettings()
        {
            // The defaults come first in the list, so the initial selection at index 0 is one of
            // them.
            DesignStandards = new ObservableCollection<DesignStandard>(ManageDesignStandards.CreateDefaultDesignStandards());
            SelectedDesignStandard = DesignStandards[0];

        }

        public DesignStandardSettings(DesignStandardSettings other)
        {
            // The field initializer runs before this call, so _num_default_designs is still
            // computed from a fresh default list.
            copyFrom(other);
        }

        public virtual void copyFrom(DesignStandardSettings other)
        {
            // A new collection over the same DesignStandard objects: adding or removing entries on
            // the copy leaves the source list alone, but edits to a shared standard show in both.
            DesignStandards = new ObservableCollection<DesignStandard>(other.DesignStandards);
            // Set through the property so that the GUID and the notifications follow; the selected
            // object is one of the references just copied.
            SelectedDesignStandard = other.SelectedDesignStandard;
            SingleFactor = other.SingleFactor;
            ApplyPermanentLoadingFactor = other.ApplyPermanentLoadingFactor;
        }
        public void fromXML(LORRAVIA.XObjectElement xDesignStandardSettings, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            if (xDesignStandardSettings == null)
            {
                // A missing element leaves every setting as it was, such as the constructor
                // defaults.
                return;
            }
            // NumDesignStandards and the DesignType keys give each stored standard's type by
            // position. A missing count reads as 0, and then no types are read.
            int numDesigns = xDesignStandardSettings.Item("NumDesignStandards", 0);
            // Keys absent from the file fall back to the current values, so missing entries keep
            // what the instance already holds.
            _selectedDesignStandardID = xDesignStandardSettings.Item("_selectedDesignStandardID", _selectedDesignStandardID);
            SingleFactor = xDesignStandardSettings.Item("SingleFactor", SingleFactor);
            ApplyPermanentLoadingFactor = xDesignStandardSettings.Item("ApplyPermanentLoadingFactor", ApplyPermanentLoadingFactor);
            var types = new System.Collections.Generic.List<DesignStandardType>();
            for (int i = 0; i < numDesigns; ++i)
            {
                string type = xDesignStandardSettings.Item($"{"DesignType"}{i}", string.Empty);
                // Turns the saved file label back into the enum. DesignType0 belongs to the first
                // child under DesignStandards, DesignType1 to the second, and so on, in the order
                // toXML writes them.
                var value = (DesignStandardType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(DesignStandardType), type);
                types.Add(value);
            }

            int number = 0;
            var designsStdElem = xDesignStandardSettings.ObjectElement("DesignStandards");
            if (designsStdElem != null)
            {
                // number walks the types list in step with the children, so the nth child is built
                // as the class that the nth type label selects.
                foreach (var item in designsStdElem.ObjectElements())
                {
                    // The NONE case reads into this plain DesignStandard. A type not listed below
                    // keeps this instance unread, and it is still added with its type set.
                    DesignStandard designStandard = new DesignStandard();
                    switch (types[number])
                    {
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D2:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D3:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_EUROCODE:
                            designStandard = new EurocodeDesignStandard();
                            designStandard.fromXML(item, xDoc);
                            break;
                        //~ these three own the same data structure.
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006:
                            designStandard = new BSDesignStandard();
                            designStandard.fromXML(item, xDoc);
                            break;
                        //~ AASHTO design standards
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_AASHTO_2020_STRENGTH_1:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO:
                            designStandard = new AASHTODesignStandard();
                            designStandard.fromXML(item, xDoc);
                            break;
                        //~ australian design standards
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_AS4678_2002_STRENGTH_A:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678:
                            designStandard = new AustralianDesignStandard();
                            designStandard.fromXML(item, xDoc);
                            break;
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_CANADIAN_2019:
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_CANADIAN:
                            designStandard = new CanadianDesignStandard();
                            designStandard.fromXML(item, xDoc);
                            break;
                        case DesignStandardType.SLIDE_DESIGN_STANDARD_NONE:
                            designStandard.fromXML(item, xDoc);
                            break;
                    }
                    // The type comes from the label list after reading, so the stored label, not
                    // anything inside the child element, decides the final DesignType.
                    designStandard.DesignType = types[number];
                    // Loaded standards are appended to the existing collection rather than
                    // replacing it; after the default constructor they follow the built-in ones.
                    DesignStandards.Add(designStandard);
                    number += 1;
                }
            }
            // Example: if the saved GUID matches a loaded user standard, that one is reselected.
            // If nothing matches, the first entry is selected instead, which after default
            // construction is the first built-in standard.
            var selected = DesignStandards.Where(i => i.GUID == _selectedDesignStandardID).ToList();
            if (selected != null && selected.Any())
            {
                SelectedDesignStandard = selected.First();
            }
            else
            {
                SelectedDesignStandard = DesignStandards.First();
            }
        }

        public LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xDesignStandardSettings, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // Only standards flagged editable are saved. The rest are neither written nor restored
            // by fromXML, which appends to whatever list the instance already holds.
            var edit_standard = DesignStandards.Where(i => i.editable).ToList();

            xDesignStandardSettings.Item("NumDesignStandards", edit_standard.Count);
            xDesignStandardSettings.Item("_selectedDesignStandardID", _selectedDesignStandardID);
            xDesignStandardSettings.Item("SingleFactor", SingleFactor);
            xDesignStandardSettings.Item("ApplyPermanentLoadingFactor", ApplyPermanentLoadingFactor);
            for (int i = 0; i < edit_standard.Count; ++i)
            {
                // Type labels go under DesignType0, DesignType1 and so on, in the same order as
                // the child elements added below; fromXML depends on that pairing.
                xDesignStandardSettings.Item($"{"DesignType"}{i}", EnumViewConverter.GetEnumFileLabel(edit_standard[i].DesignType));
            }
            LORRAVIA.XObjectElement xElement = new LORRAVIA.XObjectElement("DesignStandards", typeof(System.Collections.Generic.List<DesignStandard>));
            foreach (var design in edit_standard)
            {
                // Each standard is written under a Standard element tagged with its concrete
                // class, using the same type groups that fromXML uses to rebuild it.
                switch (design.DesignType)
                {
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D2:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D3:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_EUROCODE:
                        xElement.Add(design.toXML(new LORRAVIA.XObjectElement("Standard", typeof(EurocodeDesignStandard)), xDoc));
                        break;
                    //~ these three own the same data structure.
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006:
                        xElement.Add(design.toXML(new LORRAVIA.XObjectElement("Standard", typeof(BSDesignStandard)), xDoc));
                        break;
                    //~ AASHTO design standards
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_AASHTO_2020_STRENGTH_1:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO:
                        xElement.Add(design.toXML(new LORRAVIA.XObjectElement("Standard", typeof(AASHTODesignStandard)), xDoc));
                        break;
                    //~ australian design standards
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_AS4678_2002_STRENGTH_A:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678:
                        xElement.Add(design.toXML(new LORRAVIA.XObjectElement("Standard", typeof(AustralianDesignStandard)), xDoc));
                        break;
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_CANADIAN_2019:
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_CANADIAN:
                        xElement.Add(design.toXML(new LORRAVIA.XObjectElement("Standard", typeof(CanadianDesignStandard)), xDoc));
                        break;
                    case DesignStandardType.SLIDE_DESIGN_STANDARD_NONE:
                        xElement.Add(design.toXML(new LORRAVIA.XObjectElement("Standard", typeof(DesignStandard)), xDoc));
                        break;
                }
            }
            xDesignStandardSettings.Add(xElement);
            // Returns the same element it was given, now holding the settings and the
            // DesignStandards child.
            return xDesignStandardSettings;
        }
    }
}
