namespace LORRAVIA
{
    /// <summary>
    /// A column of a property overlay table, found by the header of the property value it shows.
    /// </summary>
    public class PropertyOverlayTableColSettings : OverlayTableColSettings
    {
        public PropertyOverlayTableColSettings(string colName, string name, bool enabled) : base(name, enabled)
        {
            ColName = colName;
        }

        /// <summary>
        /// The column header the table builds for the value.
        /// </summary>
        public string ColName { get; set; }

        /// <summary>
        /// Whether the column is shown (the same as IsVisible).
        /// </summary>
        public bool Enabled
        {
            get { return IsVisible; }
            set { IsVisible = value; }
        }
    }
}
