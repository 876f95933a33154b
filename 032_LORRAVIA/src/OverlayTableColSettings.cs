namespace LORRAVIA
{
    /// <summary>
    /// A column of an overlay table: its name and whether it is shown.
    /// </summary>
    public class OverlayTableColSettings
    {
        public OverlayTableColSettings(string name, bool isVisible)
        {
            Name = name;
            IsVisible = isVisible;
        }

        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }
}
