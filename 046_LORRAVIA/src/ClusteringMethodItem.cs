
namespace LORRAVIA
{
    /// <summary>
    /// Class used for input into the Clustering Form DataContext.
    /// Gives the ComboBox components the required information for
    /// --> DisplayName -> Used in the ComboBox control as its selector properties
    /// --> Method -> Used in the ComboBox control as the selected values
    /// </summary>
    
    public class ClusteringMethodItem
    {
        private ClusteringMethods _method;
        private string _displayName;
        private bool _isEnabled;
        private string _tooltip;

        /// <summary>
        /// The display name comes from the enum's description, so renaming that text changes what
        /// the ComboBox shows.
        /// </summary>
        public ClusteringMethodItem(ClusteringMethods method, string tooltip)
        {
            DisplayName = EnumExtension.GetDescription(method);
            Method = method;
            IsEnabled = true;
            Tooltip = tooltip;
        }

        public ClusteringMethods Method { get => _method; set => _method = value; }
        public string DisplayName { get => _displayName; set => _displayName = value; }
        public bool IsEnabled { get => _isEnabled; set => _isEnabled = value; }
        public string Tooltip { get => _tooltip; set => _tooltip = value; }
    }
}
