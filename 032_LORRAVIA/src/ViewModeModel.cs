namespace LORRAVIA
{
    /// <summary>
    /// A view mode (tab) of a document view, such as "Geometry" or "Results", with what it shows.
    /// </summary>
    public class ViewModeModel : PropertyChangedRaiser
    {
        public ViewModeModel(ViewModeVisibility visibility)
        {
            Visibility = visibility;
        }

        /// <summary>
        /// The name of the view mode.
        /// </summary>
        public string Name
        {
            get { return Visibility?.Name; }
        }

        /// <summary>
        /// Which toolbars and toolbar buttons the view mode shows.
        /// </summary>
        public ViewModeVisibility Visibility { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
