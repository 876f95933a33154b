using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Which toolbars and toolbar buttons a view mode shows, by name. A name that is not listed is
    /// shown.
    /// </summary>
    public class ViewModeVisibility
    {
        public ViewModeVisibility(string name)
        {
            Name = name;
            ToolbarVisibility = new Dictionary<string, bool>();
            ToolbarButtonVisibility = new Dictionary<string, bool>();
        }

        /// <summary>
        /// The name of the view mode.
        /// </summary>
        public string Name { get; private set; }

        public Dictionary<string, bool> ToolbarVisibility { get; private set; }

        public Dictionary<string, bool> ToolbarButtonVisibility { get; private set; }
    }
}
