/*
 * Holds the display settings for a closed-edge boundary condition, shown in a property grid as an
 * expandable View Options object. Each setter acts only when the value actually changes: it stores
 * the value, raises a change notification, and then invalidates the viewport layout, if there is
 * one, so the scene redraws. SymbolCount sends its old and new values through the extended
 * notification, which BCEdgeView uses to recompute glyph points. ShowSurface is read both by
 * BCEdgeView.Render and by ClosedEdgeView when it updates visibility.
 */
using System.ComponentModel;
using devDept.Eyeshot;
using System.Xml.Serialization;

namespace LORRAVIA
{
    [ TypeConverterAttribute( typeof( ExpandableObjectConverter ) )]
    [ DisplayName( "View Options" )]
    public class ClosedEdgeViewOptions : BoundaryApplicationViewOptions
    {
        public ClosedEdgeViewOptions(CADProjectViewContext context, GeometryNode node )
            : base( context, node )
        {

        }

        bool _showSymbol;
        [ CategoryAttribute( "View Options" )]
        [ DisplayName( "Show Symbols" )]
        public bool ShowSymbol
        {
            get
            {
                return _showSymbol;
            }
            set
            {
                if ( _showSymbol != value )
                {
                    _showSymbol = value;

                    RaisePropertyChanged( SHOW_SYMBOL );

                    if ( ProjectViewContext.ViewportLayout != null )
                    {
                        ProjectViewContext.ViewportLayout.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Default value passed to the glyph placement as its mean number of glyphs for edges.
        /// </summary>
        int _symbolCount = 80;
        [ CategoryAttribute( "View Options" )]
        [ DisplayName( "Symbol Count" )]
        public int SymbolCount
        {
            get
            {
                return _symbolCount;
            }
            set
            {
                if ( _symbolCount != value )
                {
                    int oldValue = _symbolCount;
                    _symbolCount = value;

                    // The name is a string literal that BCEdgeView compares against, so renaming
                    // the property would stop the glyph refill.
                    RaisePropertyChanged("SymbolCount", oldValue, value);

                    if(ProjectViewContext.ViewportLayout != null)
                    {
                        ProjectViewContext.ViewportLayout.Invalidate();
                    }
                }
            }
        }

        bool _showSurface = true;
        [ CategoryAttribute( "View Options" )]
        [ DisplayName( "Show Geometry" )]
        public bool ShowSurface
        {
            get
            {
                return _showSurface;
            }
            set
            {
                if ( _showSurface != value )
                {
                    _showSurface = value;
                    RaisePropertyChanged( SHOW_SURFACE );

                    if ( ProjectViewContext.ViewportLayout != null )
                    {
                        ProjectViewContext.ViewportLayout.Invalidate();
                    }
                }
            }
        }
    }
}
