/*
 * Holds two view toggles for boundary conditions, both on by default, shown in a property grid as
 * an expandable nested object. Each setter raises a change notification only when the value really
 * changes.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    [TypeConverter( typeof( ExpandableObjectConverter ) )]
    public class BoundaryConditionDisplaySettings : PropertyChangedRaiser
    {
        private bool _showSymbol = true;
        private bool _showSurface = true;

        public BoundaryConditionDisplaySettings()
        {
        }

        [Category( "View Options" )]
        [DisplayName( "Show Symbols" )]
        public bool ShowSymbol
        {
            get => _showSymbol;
            set
            {
                // Comparing first keeps an assignment of the same value from notifying listeners.
                if ( _showSymbol != value )
                {
                    _showSymbol = value;
                    RaisePropertyChanged();
                }
            }
        }

        [Category( "View Options" )]
        [DisplayName( "Show Geometry" )]
        public bool ShowSurface
        {
            get => _showSurface;
            set
            {
                if ( _showSurface != value )
                {
                    _showSurface = value;
                    RaisePropertyChanged();
                }
            }
        }

    }
}
