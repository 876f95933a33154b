using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LORRAVIA
{
    /// <summary>
    /// Settings of an overlay table of properties (one row a property, one column a property
    /// value). The rows and columns are also listed in RowSettings and ColSettings, so the options
    /// window shows and edits them.
    /// </summary>
    public class PropertyOverlaySettings : OverlayTableSettings
    {
        private ObservableCollection<PropertyOverlayTableRowSettings> _propRowSettings;
        private ObservableCollection<PropertyOverlayTableColSettings> _propColSettings;

        public PropertyOverlaySettings()
        {
            PropRowSettings = new ObservableCollection<PropertyOverlayTableRowSettings>();
            PropColSettings = new ObservableCollection<PropertyOverlayTableColSettings>();
        }

        /// <summary>
        /// The rows, one a property; replacing the collection keeps RowSettings in step.
        /// </summary>
        public ObservableCollection<PropertyOverlayTableRowSettings> PropRowSettings
        {
            get { return _propRowSettings; }
            set
            {
                if (_propRowSettings != null)
                {
                    _propRowSettings.CollectionChanged -= OnPropRowSettingsChanged;
                }
                _propRowSettings = value ?? new ObservableCollection<PropertyOverlayTableRowSettings>();
                _propRowSettings.CollectionChanged += OnPropRowSettingsChanged;
                OnPropRowSettingsChanged(_propRowSettings, null);
            }
        }

        /// <summary>
        /// The columns, one a property value; replacing the collection keeps ColSettings in step.
        /// </summary>
        public ObservableCollection<PropertyOverlayTableColSettings> PropColSettings
        {
            get { return _propColSettings; }
            set
            {
                if (_propColSettings != null)
                {
                    _propColSettings.CollectionChanged -= OnPropColSettingsChanged;
                }
                _propColSettings = value ?? new ObservableCollection<PropertyOverlayTableColSettings>();
                _propColSettings.CollectionChanged += OnPropColSettingsChanged;
                OnPropColSettingsChanged(_propColSettings, null);
            }
        }

        private void OnPropRowSettingsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RowSettings.Clear();
            foreach (var row in _propRowSettings)
            {
                RowSettings.Add(row);
            }
        }

        private void OnPropColSettingsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            ColSettings.Clear();
            foreach (var col in _propColSettings)
            {
                ColSettings.Add(col);
            }
        }
    }
}
