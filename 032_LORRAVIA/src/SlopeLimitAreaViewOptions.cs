/*
 * Holds the stipple pattern and line weight shown as view options for a slope limit geometry node,
 * adding them to BoundaryApplicationViewOptions. Each setter raises an extended property change
 * carrying the old and new value, and only when the value actually differs. The slope limit views
 * listen to these changes to rebuild their displayed geometry.
 */
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core.Native;
using RFCCollections;

namespace LORRAVIA
{
    public class SlopeLimitAreaViewOptions : BoundaryApplicationViewOptions
    {
        #region Constructors
        public SlopeLimitAreaViewOptions( CADProjectViewContext context, GeometryNode node, StipplePattern pattern, float lineWeight )
            : base( context, node )
        {
            _lineWeight = lineWeight;
            _pattern = pattern;
        }
        #endregion

        #region Public Properties
        [Category( "View Options" ),
        DisplayName("Line Weight")]
        
        public float LineWeight
        {
            get => _lineWeight;
            set
            {
                float old_value = _lineWeight;
                _lineWeight = value;
                // The float comparison is exact, so assigning 1.0f over 1.0f notifies no one.
                if ( old_value != value )
                    RaisePropertyChanged( "LineWeight", old_value, value );
            }
        }

        [Category( "View Options" ),
    DisplayName( "Pattern" )]

        public StipplePattern Pattern
        {
            get
            {
                return _pattern;
            }

            set
            {
                if ( _pattern != value )
                {
                    var old_value = _pattern;
                    _pattern = value;
                    RaisePropertyChanged( "Pattern", old_value, value );
                }
            }
        }
        #endregion
        #region Private Variables
        /// <summary>
        /// These defaults only last until the constructor overwrites both fields with its
        /// arguments.
        /// </summary>
        private float _lineWeight = 0.0f;
        private StipplePattern _pattern = StipplePattern.SOLID;
        #endregion
    }
}
