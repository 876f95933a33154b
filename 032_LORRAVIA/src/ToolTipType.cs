namespace LORRAVIA
{
    /// <summary>
    /// What the tooltip of geometry in the viewports shows. The file label is what display
    /// settings files store.
    /// </summary>
    public enum ToolTipType
    {
        [DescriptionWithFileLabel("None", "None")]
        NONE,
        [DescriptionWithFileLabel("Name", "Name")]
        NAME,
        [DescriptionWithFileLabel("Name and description", "NameAndDescription")]
        NAME_AND_DESCRIPTION,
        /// <summary>
        /// The default of the display settings: the tooltip is shown only in its expanded form.
        /// </summary>
        [DescriptionWithFileLabel("Expanded only", "ExpandedOnly")]
        ExpandedOnly,
        /// <summary>
        /// The tooltip of the model's geometry, the kind a project view context gives.
        /// </summary>
        [DescriptionWithFileLabel("Model tooltip", "ModelTooltip")]
        ModelTooltip,
    }
}
