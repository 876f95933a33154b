/*
 * Extends boundary view options for a load node with a flip flag, an interpolated-view toggle with
 * its own visibility switch, and symbol and geometry display toggles. The flip flag lives on the
 * LoadConditions applied by the node's parent operation. Changes raise property notifications, and
 * the display toggles also invalidate the viewport layout, when one exists, so it redraws.
 */
using System.Windows;

namespace LORRAVIA
{
	/// <summary>
	/// Provides extended options for viewing Load
	/// </summary>
	public class NewLoadViewOptions : BoundaryApplicationViewOptions
	{
		/// <summary>
		/// Backs HasInterpolatedView; any visibility other than Visible, Collapsed included, stores
		/// false, and false reads back as Hidden.
		/// </summary>
		bool has_interpolated_view = false;
		bool _interpolatedView = false;

		/****************************************************/

		public NewLoadViewOptions( CADProjectViewContext context , GeometryNode  node) : base ( context , node )
		{

		}

		/****************************************************/

		[System.ComponentModel.Category("View Options")]
		[System.ComponentModel.DisplayName("Flip Direction")]
		public bool FlipDirection 
		{
			get
			{
				// Resolves to null, and so reads false, when the parent operation is not a
				// PropertyApplicatorNode or its applied property is not LoadConditions.
				LoadConditions load = (Node.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as LoadConditions;
				return load != null && load.FlipOrientation;
			}
			set
			{
				LoadConditions load = (Node.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as LoadConditions;
				// Writes are dropped when no load is found, and nothing is raised when the value
				// is unchanged.
				if( load != null && load.FlipOrientation != value )
				{
					load.FlipOrientation = value;
					RaisePropertyChanged ( FLIP_DIRECTION );
				}
			}
		}

		public Visibility HasInterpolatedView
		{
			get
			{
				if( !has_interpolated_view )
				{
					return Visibility.Hidden;
				}
				else
				{
					return Visibility.Visible;
				}
			}
			set
			{
				if( value == Visibility.Visible )
					has_interpolated_view = true;
				else
					has_interpolated_view = false;
			}
		}

		[System.ComponentModel.Category ( "View Options" )]
		[System.ComponentModel.DisplayName ( "Interpolated View" )]
		public bool InterpolatedView
		{
			get
			{
				return _interpolatedView;
			}
			set
			{

				if( _interpolatedView != value )
				{
					_interpolatedView = value;
				}

				// Raised on every set, even when the value did not change, unlike the other
				// toggles.
				RaisePropertyChanged("InterpolatedView");
			}
		}

		/****************************************************/
		private bool _showSymbol  = true;

		[System.ComponentModel.Category ( "View Options" )]
		[System.ComponentModel.DisplayName ( "Show Symbols" )]
		public bool ShowSymbol
		{
			get
			{
				return _showSymbol;
			}
			set
			{
				if( _showSymbol != value )
				{
					_showSymbol = value;
					RaisePropertyChanged(SHOW_SYMBOL);
					if (ProjectViewContext.ViewportLayout != null)
						ProjectViewContext.ViewportLayout.Invalidate();
				}
			}
		}

		/****************************************************/

		private bool _showSurface = true;

		[System.ComponentModel.Category ( "View Options" )]
		[System.ComponentModel.DisplayName ( "Show Geometry" )]
		public bool ShowSurface
		{
			get
			{
				return _showSurface;
			}
			set
			{

				if( _showSurface != value )
				{
					_showSurface = value;

					RaisePropertyChanged(SHOW_SURFACE);
					if (ProjectViewContext.ViewportLayout != null)
						ProjectViewContext.ViewportLayout.Invalidate();
				}
			}
		}
	}
}
