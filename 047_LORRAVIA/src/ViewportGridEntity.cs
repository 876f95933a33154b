using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using static LORRAVIA.CAD2DDisplaySettings;

namespace LORRAVIA
{
    /// <summary>
    /// This class represents the 2D grid rendered at the back of the view.
    /// 
    /// autoscale:
    /// grid_space: amount of device space (points) between two grid lines.
    /// min_auto_grid_spacing: The shortest _grid_space_ allowed.
    /// local_min_auto_grid_spac: The shortest min_grid_space for the current _grid_space_. min(min_grid_spac,grid_space)
    /// </summary>
    public class ViewportGridEntity : RFC2DNonIntersectableEntity
    {
        /// <summary>
        /// Auto mode keeps the grid between 10 and 60 device units apart. Growing by 4 and
        /// shrinking by 2 do not undo each other, so a spacing just outside the band does not flip
        /// back and forth.
        /// </summary>
        private const double GRID_AUTO_MIN_DSPACING = 10; // 10 device pixels
        private const double GRID_AUTO_MAX_DSPACING = 60; // 60 device pixels
        private const double GRID_AUTO_EXPAND_FACTOR = 4;
        private const double GRID_AUTO_SHRINK_FACTOR = 2;
        private LORRAVIA2DDimensions _wgridSpacing;  // Grid spacing in World Coordinates
        private LORRAVIA2DDimensions _wminAutoGridSpacing; // Minimum Grid spacing, in world points, only with the Automatic grid type.
        /// <summary>
        /// This is set after the minimum clamp, so the next frame does not shrink the clamped
        /// spacing below the minimum again.
        /// </summary>
        private bool _skipNextAutoScale = false;
        /// <summary>
        /// Which options will affect this entity.
        /// </summary>
        readonly List<string> relevant_display_params;

        /// <summary>
        /// Return whether this entity has chosen auto-scale functionality
        /// </summary>
        public bool AutoScale
        {
            get { return _viewContext?.DisplaySettings.GridType == gridType.AUTO; }
        }
        /// <summary>
        /// A new ViewportGrid with a null context, will not respond to display settings changes.
        /// </summary>
        public ViewportGridEntity(CAD2DViewContext viewContext)
        {
            _viewContext = viewContext;
            relevant_display_params = CAD2DDisplaySettings.getRelevantParamsPerType(GetType());
            if(viewContext != null)
            {
                // The handler is never removed here, so the display settings keep this entity
                // alive for as long as they live.
                _viewContext.DisplaySettings.PropertyChangedExtended += DisplaySettings_PropertyChangedExtended;
                //Must start somewhere, the next call to DrawEntity will update _wgridSpacing
                _wgridSpacing = new LORRAVIA2DDimensions(_viewContext.DisplaySettings.GridSpacing_X, _viewContext.DisplaySettings.GridSpacing_Y);
            }
            else
            {
                _wgridSpacing = new LORRAVIA2DDimensions(5, 5);
            }
            // A minimum of double.Epsilon means the clamp in auto mode has in effect no limit
            // until SetMinAutoGridSpacing is called.
            _wminAutoGridSpacing = new LORRAVIA2DDimensions(double.Epsilon, double.Epsilon);
        }
        /// <summary>
        /// A simple listener for the display settings changing or not.
        /// </summary>
        private void DisplaySettings_PropertyChangedExtended(object? sender, PropertyChangedExtendedEventArgs args)
        {
            if (relevant_display_params.Contains(args.PropertyName))
            {
                //Need to redraw and basically recreate this (if we are a user-defined grid spacing).
                if(_viewContext?.DisplaySettings.GridType == gridType.USER_DEFINED && (args.PropertyName == "GridSpacing_X" || args.PropertyName == "GridSpacing_Y"))
                {
                    //what it looks like if the user changes the grid spacing in settings.
                    SetGridSpacing(new LORRAVIA2DDimensions(_viewContext.DisplaySettings.GridSpacing_X, _viewContext.DisplaySettings.GridSpacing_Y));
                }
                EntityVisualizationChanged?.Invoke(this);
            }
        }
        /// <summary>
        /// Return the current grid spacing (amount of world space between two grid lines)
        /// </summary>
        /// <returns></returns>
        public LORRAVIA2DDimensions GetGridSpacing()
        {
            return new LORRAVIA2DDimensions(_wgridSpacing);
        }
        /// <summary>
        /// Set the grid spacing (if autoscale is false). 
        /// </summary>
        /// <param name="wgridSpacing"></param>
        /// <exception cref="Exception"></exception>
        public void SetGridSpacing(LORRAVIA2DDimensions wgridSpacing)
        {
            if (AutoScale)
            {
                // In auto mode the spacing belongs to DrawEntity, so outside changes are refused.
                throw new Exception("AutoScale must be false.");
            }
            _wgridSpacing = new LORRAVIA2DDimensions(wgridSpacing);
        }
        /// <summary>
        /// Get the _minAutoGridSpacing, the calculated minimum grid spacing in world points.
        /// </summary>
        /// <returns></returns>
        public LORRAVIA2DDimensions GetMinAutoGridSpacing()
        {
            return new LORRAVIA2DDimensions(_wminAutoGridSpacing);
        }

        /// <summary>
        /// Set the _minAutoGridSpacing, the minimum grid spacing in world points.
        /// </summary>
        /// <param name="wminGridSpacing">The new value of _minAutoGridSpacing</param>
        public void SetMinAutoGridSpacing(LORRAVIA2DDimensions wminGridSpacing)
        {
            _wminAutoGridSpacing = new LORRAVIA2DDimensions(wminGridSpacing);
        }

        /// <summary>
        /// Get _gridSpacing in Device units
        /// </summary>
        /// <param name="wgridSpacing">grid spacing in world points.</param>
        /// <param name="transform">_transform</param>
        /// <returns>_gridSpacing in device points</returns>
        private LORRAVIA2DDimensions GetDeviceSpacing(LORRAVIA2DDimensions wgridSpacing, DBTransform transform)
        {
            return transform.to_abs_device_dimensions(wgridSpacing);
        }

        /// <summary>
        /// Get the grid space in world coordinates given grid space in device coordinates. 
        /// </summary>
        /// <param name="dgridSpacing">Grid spacing in device units</param>
        /// <param name="transform">_transform</param>
        /// <returns></returns>
        private LORRAVIA2DDimensions GetWorldSpacing(LORRAVIA2DDimensions dgridSpacing, DBTransform transform)
        {
            return transform.to_abs_world_dimensions(dgridSpacing);
        }

        /// <summary>
        /// Modifies dg, grid spacing in device coordinates, ptw, grid spacing in world coordinates,
        /// so that the grid spacing fits between our limits (based on function constants)
        /// 
        /// If transform is the result of doing to_abs_device_dimensions(ptw), then ptwl that is output,
        /// and transform is the result of doing to_abs_world_dimensions on either dg or dl,
        /// then ptwl == ptw (approximately).
        /// </summary>
        /// <param name="deviceGridSpacing">Grid spacing in device units</param>
        /// <param name="worldGridSpacing">Grid spacing in world units</param>
        /// <param name="transform">_transform</param>
        /// <returns></returns>
        private void DoAutoScale(ref LORRAVIA2DDimensions deviceGridSpacing, ref LORRAVIA2DDimensions worldGridSpacing, DBTransform transform)
        {
            // Only one step is taken per draw, so a large zoom jump takes several frames to
            // settle. Device 5 becomes 20, and device 80 becomes 40.
            if (deviceGridSpacing.X <= GRID_AUTO_MIN_DSPACING || deviceGridSpacing.Y <= GRID_AUTO_MIN_DSPACING)
            {
                //Then we need to expand the grid spacing (in both device and world), and check again.
                deviceGridSpacing *= GRID_AUTO_EXPAND_FACTOR;
                worldGridSpacing = GetWorldSpacing(deviceGridSpacing, transform);
            }
            else if (deviceGridSpacing.X >= GRID_AUTO_MAX_DSPACING || deviceGridSpacing.Y >= GRID_AUTO_MAX_DSPACING)
            {
                //Then we need to shrink the grid spacing (in both device and world) and check again.
                deviceGridSpacing /= GRID_AUTO_SHRINK_FACTOR;
                worldGridSpacing = GetWorldSpacing(deviceGridSpacing, transform);
            }
        }
        /// <summary>
        /// k limits the minimal values in the calculation of grid space gridSpacing.
        /// </summary>
        /// <param name="minimum">The minimum that we want to limit the world grid to (mutable)</param>
        /// <param name="deviceGridSpacing">Grid spacing in device units (mutable)</param>
        /// <param name="worldGridSpacing">Grid spacing in world units (mutable)</param>
        /// <param name="transform">_transform</param>
        private void LimitMinimum(LORRAVIA2DDimensions minimum, ref LORRAVIA2DDimensions deviceGridSpacing, ref LORRAVIA2DDimensions worldGridSpacing, DBTransform transform)
        {
           // The clamp is per axis: world (0.5, 3) with a minimum of (1, 1) gives (1, 3). The
           // device spacing is then worked out again to match.
           worldGridSpacing = LORRAVIA2DComparableMath.PairwiseMax(worldGridSpacing, minimum);
           deviceGridSpacing = GetDeviceSpacing(worldGridSpacing, transform);
        }
        public override void DrawEntity(DrawingContext? context, DBTransform? transform = null)
        {
            //For this entity, we need to know what kind of grid we are drawing.
            Point view_extent = transform.get_view_extent();
            Point wind = transform.get_wind_origin();
            LORRAVIA2DDimensions deviceGridSpacing = GetDeviceSpacing(_wgridSpacing, transform);
            if (AutoScale)
            {
                if (!_skipNextAutoScale)
                {
                    // Auto scaling writes straight into _wgridSpacing, so the spacing a frame
                    // draws with is carried into the next frame.
                    DoAutoScale(ref deviceGridSpacing, ref _wgridSpacing, transform);
                }

                //Overkill to use this function only to check OR when we need AND, but it should work about the same.
                if(LORRAVIA2DComparableMath.XorYSmallerThan(_wgridSpacing, _wminAutoGridSpacing))
                {
                    LimitMinimum(_wminAutoGridSpacing, ref deviceGridSpacing, ref _wgridSpacing, transform);
                    _skipNextAutoScale = true;
                }
                else
                {
                    _skipNextAutoScale = false;
                }
            }
            else if (deviceGridSpacing.X < GRID_AUTO_MIN_DSPACING || deviceGridSpacing.Y < GRID_AUTO_MIN_DSPACING)
            {
                // A user-defined grid closer than 10 device units on X or Y is not drawn at all, so the
                // view is not flooded with lines.
                return;
            }



            //Start drawing if above MIN_AUTO_GRID_SPACING ...
            wind.X= -wind.X;//Because the overlay is drawn upside-down

            //Since no layers exist below the backround, the UNROTATED_LATTICE is always square.
            Point start_point = new()
            {
                X = wind.X.RemainderAsFraction(_wgridSpacing.X) * deviceGridSpacing.X,
                Y = wind.Y.RemainderAsFraction(_wgridSpacing.Y) * deviceGridSpacing.Y
            };

            Point grid_point = start_point;
            Point y_iter_var = start_point;
            // With no view context the grid uses the theme pen, and it is drawn as dots because
            // GridStyle cannot be read.
            Pen? pen = _viewContext == null ? ThemeControl.CurrentModePenDictionary["ViewportGrid"] : _viewContext.DisplaySettings.GetNodeTypeDrawingPen(GetType());


            if (_viewContext?.DisplaySettings.GridStyle == gridStyle.LINES)
            {
                // The lines run one spacing past each edge on both ends, so line caps are never
                // seen inside the view.
                Point left = new(start_point.X - deviceGridSpacing.X, start_point.Y - deviceGridSpacing.Y),
                    right = new(view_extent.X + deviceGridSpacing.X, start_point.Y - deviceGridSpacing.Y),//slightly offscreen seems to be the look of the line drawing
                    up = new(start_point.X - deviceGridSpacing.X, start_point.Y - deviceGridSpacing.Y),
                    down = new(start_point.X - deviceGridSpacing.X, view_extent.Y + deviceGridSpacing.Y);//ditto

                //Draw lines
                while (grid_point.Y <= view_extent.Y)
                {
                    left.Y = grid_point.Y;
                    right.Y = grid_point.Y;
                    context.DrawLine(pen, left, right);
                    grid_point.Y += deviceGridSpacing.Y;
                }
                while (y_iter_var.X <= view_extent.X)
                {
                    up.X = y_iter_var.X;
                    down.X = y_iter_var.X;
                    context.DrawLine(pen, up, down);
                    y_iter_var.X += deviceGridSpacing.X;
                }
            }
            else
            {
                // ds is the half length of each lattice mark. Marks are vertical only unless ds is
                // above 1, when a horizontal stroke is added to make a cross.
                double ds = _viewContext == null ? 1D : _viewContext.DisplaySettings.GridSize;
                Point up = new(),
                down = new(),
                left = new(),
                right = new();

                //We only need to draw one 'tick' of a lattice, so this is the compromise.
                //It could lead to weird looks if the displayed lattice is too small.
                while (grid_point.X <= view_extent.X)
                {
                    // Y is reset for each column, because grid_point also carries the X position
                    // across columns.
                    grid_point.Y = start_point.Y;
                    while (grid_point.Y <= view_extent.Y)
                    {
                        up.X = grid_point.X; up.Y = grid_point.Y - ds; //up
                        down.X = grid_point.X; down.Y = grid_point.Y + ds; //down
                        if (ds > 1)
                        {
                            left.X = grid_point.X - ds; left.Y = grid_point.Y; //left
                            right.X = grid_point.X + ds; right.Y = grid_point.Y; //right
                            context.DrawLine(pen, left, right);
                        }
                        context.DrawLine(pen, up, down);
                        grid_point.Y += deviceGridSpacing.Y;
                    }
                    grid_point.X += deviceGridSpacing.X;
                }
            }
        }
    }
}
