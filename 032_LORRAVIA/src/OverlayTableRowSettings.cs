namespace LORRAVIA
{
    /// <summary>
    /// A row of an overlay table: its name and whether it is shown.
    /// </summary>
    public class OverlayTableRowSettings
    {
        public OverlayTableRowSettings(string name, bool isVisible)
        {
            Name = name;
            IsVisible = isVisible;
        }

        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }
}
