/*
 * Declares attributes that tag properties with metadata for display. This metadata covers labels,
 * units, allowed ranges, combo-box sources, section headers, icon lookup keys, and the names of
 * members that switch read-only or enabled state. Every value is set in a constructor and is
 * read-only afterwards, except DisplayReadonlyStringValuePropertyAttribute.Value. Several
 * attributes use CallerMemberName to default their identifier to the name of the member they are
 * applied to. RFCStatsPropertyGetter reads the rangeString and unitType of
 * DisplayPropertyAttribute.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LORRAVIA
{
    //Attributes used by interfaces to generate lookups and hand them off to one of the UIContent classes
    public class DisplayPropertyAttribute : Attribute
    {
        public string displayString { get; }
        public Unit.UnitType unitType { get; }
        public string rangeString { get; }
        public string propertyID { get; }

        /// <summary>
        /// With no arguments, the range is "(-inf,inf)", the unit is UNITLESS, and propertyID is
        /// the name of the tagged member.
        /// </summary>
        public DisplayPropertyAttribute(string propertyName = null, [CallerMemberNameAttribute]string propertyID = null) : this(propertyName, "(-inf,inf)", Unit.UnitType.UNITLESS, propertyID) { }
        /// <summary>
        /// This overload passes a null range, unlike the default "(-inf,inf)" of the name-only
        /// overload.
        /// </summary>
        public DisplayPropertyAttribute(string propertyName, Unit.UnitType propertyUnit, [CallerMemberNameAttribute]string propertyID = null) : this(propertyName, null, propertyUnit, propertyID) { }
        public DisplayPropertyAttribute(string propertyName, string propertyRangeString, Unit.UnitType propertyUnit, [CallerMemberNameAttribute]string propertyID = null)
        {
            this.propertyID = propertyID;
            // If no name is given, the label falls back to the member name. For example, a bare
            // [DisplayProperty] on a property named Width displays "Width".
            displayString = propertyName ?? propertyID;
            unitType = propertyUnit;
            rangeString = propertyRangeString;
        }
    }

    public class DisplayReadonlyStringValuePropertyAttribute : Attribute
    {
        /// <summary>
        /// When no argument is given, Value starts as an empty string.
        /// </summary>
        public DisplayReadonlyStringValuePropertyAttribute(string valueStr = "") { Value = valueStr; }
        public string Value { get; set; }
    }
    public class ComboPropertyAttribute : Attribute
    {
        public Type comboEnum { get; }
        public ComboPropertyAttribute(Type propertyComboEnum) { comboEnum = propertyComboEnum; }
        /// <summary>
        /// Only this constructor sets stringToMatch; the other two leave it null.
        /// </summary>
        public ComboPropertyAttribute(Type propertyComboEnum, string stringMatch) { comboEnum = propertyComboEnum; stringToMatch = stringMatch; }
        /// <summary>
        /// Only this constructor sets anySkipped to true. With the other constructors, both skip
        /// counts stay 0.
        /// </summary>
        public ComboPropertyAttribute(Type propertyComboEnum, int skippedBottom_, int skippedTop_) { comboEnum = propertyComboEnum; anySkipped = true; skippedBottom = skippedBottom_; skippedTop = skippedTop_; }
        public bool anySkipped { get; }
        public int skippedBottom { get; }
        public int skippedTop { get; }
        public string stringToMatch { get; }
    }

    public class ListComboPropertyAttribute : Attribute
    {
        public string propToAssignTo { get; }
        public string propToAssignFrom { get; }
        public string propToDisplay { get; }
        public Type listType { get; }
        /// <summary>
        /// The three-argument form stores String.Empty, not null, as the assign-from property name.
        /// </summary>
        public ListComboPropertyAttribute(Type listType, string propToDisplay, string propToAssignTo) { this.propToAssignTo = propToAssignTo; propToAssignFrom = String.Empty; this.propToDisplay = propToDisplay; this.listType = listType; }
        public ListComboPropertyAttribute(Type listType, string propToDisplay, string propToAssignTo, string propToAssignFrom) { this.propToAssignTo = propToAssignTo; this.propToAssignFrom = propToAssignFrom; this.propToDisplay = propToDisplay; this.listType = listType; }
    }

    /// <summary>
    /// Has the same fields and constructors as ListComboPropertyAttribute. It is a distinct type,
    /// so a lookup for one attribute does not return the other.
    /// </summary>
    public class ListComboPropertyDataPropertyAttribute : Attribute
    {
        public string propToAssignTo { get; }
        public string propToAssignFrom { get; }
        public string propToDisplay { get; }
        public Type listType { get; }
        public ListComboPropertyDataPropertyAttribute(Type listType, string propToDisplay, string propToAssignTo) { this.propToAssignTo = propToAssignTo; propToAssignFrom = String.Empty; this.propToDisplay = propToDisplay; this.listType = listType; }
        public ListComboPropertyDataPropertyAttribute(Type listType, string propToDisplay, string propToAssignTo, string propToAssignFrom) { this.propToAssignTo = propToAssignTo; this.propToAssignFrom = propToAssignFrom; this.propToDisplay = propToDisplay; this.listType = listType; }
    }

    /// <summary>
    /// ShowHidePropertyAttribute derives from ResettingPropertyAttribute, so a lookup for
    /// ResettingPropertyAttribute also finds show/hide properties.
    /// </summary>
    public class ShowHidePropertyAttribute : ResettingPropertyAttribute { public ShowHidePropertyAttribute() { } }
    public class ResettingPropertyAttribute : Attribute { public ResettingPropertyAttribute() { } }
    public class SpinnerPropertyAttribute : Attribute { public SpinnerPropertyAttribute() { } }
    public class FontPropertyAttribute : Attribute { public FontPropertyAttribute() { } }
    public class CheckboxGroupPropertyAttribute : Attribute { public CheckboxGroupPropertyAttribute() { } }


    public class ImportExportPropertyAttribute : Attribute
    {
        public string displayString { get; }
        public string fileLabelString { get; }
        /// <summary>
        /// The label falls back to the member name. fileLabelString is always the member name,
        /// whatever label is passed.
        /// </summary>
        public ImportExportPropertyAttribute(string propertyName = null, [CallerMemberNameAttribute]string propertyID = null)
        {
            displayString = propertyName ?? propertyID;
            fileLabelString = propertyID;
        }
    }
    public class SubDialogPropertyAttribute : Attribute
    {
        /// <summary>
        /// The button text stays "Define..." unless the two-string constructor replaces it.
        /// </summary>
        public string buttonText { get; } = "Define...";
        /// <summary>
        /// With no arguments, the icon lookup key defaults to "Pencil".
        /// </summary>
        public SubDialogPropertyAttribute() { themeIconLookup = "Pencil"; }
        public SubDialogPropertyAttribute(string themeIconLookup_) { this.themeIconLookup = themeIconLookup_; }
        public SubDialogPropertyAttribute(string buttonText_, string themeIconLookup_) { this.themeIconLookup = themeIconLookup_; this.buttonText = buttonText_; }
        public string themeIconLookup { get; }
    }

    public class SelfDeletePropertyAttribute : Attribute
    {
        /// <summary>
        /// With no arguments, the icon lookup key defaults to "DialogDelete".
        /// </summary>
        public SelfDeletePropertyAttribute() { themeIconLookup = "DialogDelete"; }
        public SelfDeletePropertyAttribute(string themeIconLookup_) { this.themeIconLookup = themeIconLookup_; }
        public string themeIconLookup { get; }
    }


    public class PropertyDataPropertyAttribute : Attribute
    {
        /// <summary>
        /// Without an icon key, no button is shown. The second constructor both sets the icon and
        /// turns showButton on.
        /// </summary>
        public PropertyDataPropertyAttribute(bool showColor_ = true) { showColor = showColor_; showButton = false; }
        public PropertyDataPropertyAttribute(string themeIconLookup_, bool showColor_ = true) { this.themeIconLookup = themeIconLookup_; this.showColor = showColor_; this.showButton = true; }
        public string themeIconLookup { get; }
        public bool showColor { get; }
        public bool showButton { get; }
    }
    

    
    public class SubSectionPropertyAttribute : Attribute
    {
        public enum SectionType {OUTER, INNER}
        public string headerString { get; }
        public SectionType sectionType { get; }
        /// <summary>
        /// If no section type is given, the section is OUTER.
        /// </summary>
        public SubSectionPropertyAttribute(string sectionHeaderString, SectionType sectionTypeEnum = SectionType.OUTER) { headerString = sectionHeaderString; sectionType = sectionTypeEnum; }

    }

    public class ToggleReadOnlyAttribute : Attribute
    {
        public string toggleReadOnlyBoolName { get; }
        /// <summary>
        /// Holds the name of another member, a bool, that controls this property's read-only state.
        /// </summary>
        public ToggleReadOnlyAttribute(string toggleReadOnlyBoolName_) { toggleReadOnlyBoolName = toggleReadOnlyBoolName_; }
    }

    public class ToggleEnableAttribute : Attribute
    {
        public string toggleEnableBoolName { get; }
        public ToggleEnableAttribute(string toggleEnableBoolName_) { toggleEnableBoolName = toggleEnableBoolName_; }
    }

    public class ListSelectionPreviewWithSubDialogPropertyAttribute : Attribute
    {
        /// <summary>
        /// With no arguments, the icon lookup key defaults to "Pencil", as in
        /// SubDialogPropertyAttribute.
        /// </summary>
        public ListSelectionPreviewWithSubDialogPropertyAttribute() { themeIconLookup = "Pencil"; }
        public ListSelectionPreviewWithSubDialogPropertyAttribute(string themeIconLookup_) { this.themeIconLookup = themeIconLookup_; }
        public string themeIconLookup { get; }
    }
}
