using System;
using System.Windows;
using System.Windows.Media;


namespace LORRAVIA
{
    /* Functionality:
     * C# class for transforming from world (x_w, y_w) to device (x_d, y_d) coordinates
     * World coordinates are the 2D (x,y) coordinates in the database
     * Device coordinates are the (x,y) coordinates on the display where 0,0 is the top left corner.
     * 
     * Usage case:
     * var wtransform = new DBTransform();
     * wtransform.init_setup(element_to_draw_on);
     *          *** this uses the current extents of the element_to_draw_on
     *          *** it also has several set functions (see below).
     * 
     * wtransform.set_wind(x_min, y_min, x_max, y_max);  *** use this to zoom in on a specific 2D region
     * wtransform.pan_left_right_up_down(true, false, false, false);  *** this example pans the view left.
     * 
     * LORRAVIA2DPoint device_pt = new LORRAVIA2DPoint(...);   *** device corrdinates
     * world_pt = wtransform.to_world_point(device_point);  *** world coordinates (convert from device coordinates to world coordinates)
     * 
     * LORRAVIA2DPoint world-pt = new LORRAVIA2DPoint(...);   *** world coordinates
     * device_pt = wtransform.to_device_point(world-pt);  *** device coordinates (convert from world coordinates to device coordinates)
     * 
    */


    public class DBTransform : PropertyChangedRaiser
    {
        /// <summary>
        /// Raised after set_wind_extent and set_wind_origin change the window, unless
        /// _suppressNotification is set. Zoom, pan and view-extent changes that write fields
        /// directly do not raise it.
        /// </summary>
        public RFCSenderEventHandler NotifyTransformChanged; 
        /* These variables define the world point and extent of the device coordinates
         * Defaults to the initial extents defined by the constructor
         * However, will update with all set functions (such as set windows functions)
        */

        double w_x_extent;  
        /// <summary>
        /// Stored negated, so a positive height passed to set_wind_extent is kept here as a
        /// negative number. This sign flip is what makes world y grow upward while device y grows
        /// downward.
        /// </summary>
        double w_y_extent;
        /// <summary>
        /// Both origins are stored negated; get_wind_origin negates them back. Code that adds to
        /// these fields directly (pan_left_right_up_down) has to use the opposite sign from the
        /// public origin.
        /// </summary>
        double w_x_origin;
        double w_y_origin;


        /* This section defines transformation variables
        */
        double x_d_div_w;
        /// <summary>
        /// Device units per world unit. Because w_y_extent is negative this is normally negative,
        /// and make_isotropic keeps it equal in size and opposite in sign to x_d_div_w.
        /// </summary>
        double y_d_div_w;
        double x_w_div_d;
        double y_w_div_d;

        /* These variables define the initial device point and extent of the device coordinates
         * Generally defaults to the controls extents are origin of 0
         * However, will update with the init function, which occurs after the constructor
        */
        double d_x_extent;
        double d_y_extent;
        double d_x_origin;
        double d_y_origin;

       // for window inputation the point where a pan starts
        System.Windows.Point pan_origin;
        System.Windows.Point first_pan_click_pt;


        /// <summary>
        /// CLICK_ZOOM_IN_FACTOR times CLICK_ZOOM_OUT_FACTOR is 1 (0.9 x 1.111... = 1), so one click
        /// in and one click out return to the same extent. The wheel pair works the same way: 0.96
        /// x 1.041666... = 1.
        /// </summary>
        private const double CLICK_ZOOM_IN_FACTOR = 0.9;
        private const double WHEEL_ZOOM_IN_FACTOR = 0.96;
        private const double CLICK_ZOOM_OUT_FACTOR = 1.11111111111111111111111111;
        private const double WHEEL_ZOOM_OUT_FACTOR = 1.0416666666666666666666666666;
        private const double REG_ZOOM_MOUSE_FACTOR = 2.00f;

        private const double DEFAULT_UPPER_EXTENT = 20.0f;
        private const double DEFAULT_LEFT_EXTENT = 0.0f;
        private const double DEFAULT_LOWER_EXTENT = 0.0f;
        private const double DEFAULT_RIGHT_EXTENT = 20.0f;

        /// <summary>
        /// Half-width in device pixels. The pick box is therefore 12 pixels across, whatever the
        /// zoom.
        /// </summary>
        private const double DEFAULT_PICK_BOX_SIZE = 6.0f;

        private const double DEFAULT_PERCENT_BY_SCROLL = 10.0;

        private double _dpi;

        /// <summary>
        /// This gets the defaulted extents with top left corner beginning at (0,0) and (20,20)
        /// and a bottom right corner located at (20, 0)
        /// </summary>
        public static LORRAVIA2DRect DefaultExtents
        {
            get
            {
                return new LORRAVIA2DRect(
                    new LORRAVIA2DPoint(DEFAULT_LEFT_EXTENT, DEFAULT_UPPER_EXTENT),
                    new LORRAVIA2DPoint(DEFAULT_RIGHT_EXTENT, DEFAULT_LOWER_EXTENT));
            }
        }

        public DBTransform()
        {
            // default 
            w_x_extent = w_y_extent = w_x_origin = w_y_origin = 1.0;
            x_d_div_w = y_d_div_w = x_w_div_d = y_w_div_d = 1.0;
            d_x_extent = d_y_extent = 1.0;
            d_x_origin = d_y_origin = 0.0;

            // NaN marks that no pan is in progress. pan_window does nothing until
            // set_pan_first_click or set_pan_first_click_world has stored a real origin.
            pan_origin.X = pan_origin.Y = double.NaN;
            first_pan_click_pt.X = first_pan_click_pt.Y = double.NaN;
        }

        /// <summary>
        /// sets the extents of the device coordinates, defaulting the origin (0,0) to top left corner
        /// sets the initial value and current value of the parameters
        /// sets the window coordinates to 40 x 20 in world units
        /// </summary>
        /// <param name="fe">The element whose actual width and height define the device extents</param>
        public void init_setup(FrameworkElement fe)
        {
            // Sets the world window before the view extent. update_divisions then runs again when
            // the real pixel size arrives, and the scales end up taken from the element's actual
            // size.
            set_wind_extent(40, 20);
            set_wind_origin(-10, 20);
            set_view_extent(fe.ActualWidth, fe.ActualHeight);
            set_view_origin(0, 0);
            SetDPI(fe);
        }

        public void SetDPI(FrameworkElement view)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(view);
            _dpi = dpi.PixelsPerDip;
        }

        public void SetDPI(double newDPI)
        {
            _dpi = newDPI;
        }

        public double GetDPI()
        {
            return _dpi;
        }

        public void zoom_like_this(DBTransform otherTransform)
        {
            var w_extent = otherTransform.get_wind_extent();
            var w_origin = otherTransform.get_wind_origin();
            // Notifications are suppressed so one copy fires no events, even though origin and
            // extent are each set separately.
            _suppressNotification = true;
            set_wind_origin(w_origin.X, w_origin.Y);
            set_wind_extent(w_extent.X, w_extent.Y);
            _suppressNotification = false;

        }

        /// <summary>
        /// Sets the extents of the window in world coordinates
        /// </summary>
        /// <param name="x">x extent</param>
        /// <param name="y">y extent</param>
        public void set_wind_extent(double x, double y)
        {

            // A zero extent is ignored and leaves the old value in place, so update_divisions
            // never divides by zero here.
            if (x != 0 && y != 0)
            {
                w_x_extent = x;
                // For example, set_wind_extent(40, 20) stores w_y_extent = -20.
                w_y_extent = -y;  // make y negative for users sake
                update_divisions();
                if (!_suppressNotification && NotifyTransformChanged != null)
                {
                    NotifyTransformChanged(this);
                }

            }

        }

        /// <summary>
        /// Sets the upper left hand corner point in world coordinates
        /// </summary>
        /// <param name="x">x-location of point</param>
        /// <param name="y">y-location of point</param>
        public void set_wind_origin(double x, double y)
        {
            w_x_origin = -x;    // make negative in our coordinate
            w_y_origin = -y;


            if (!_suppressNotification && NotifyTransformChanged != null)
            {
                NotifyTransformChanged(this);
            }
        }

        /// <summary>
        /// gets extent of window in world coordinates
        /// </summary>
        /// <returns>point of x and y extent</returns>
        public System.Windows.Point get_wind_extent()
        {

            // Y is negated back, so callers always see the extent with the sign they passed in.
            System.Windows.Point v = new System.Windows.Point();  // set v.x and v.y

            v.X = w_x_extent;
            v.Y = -w_y_extent;
            return (v);
        }

        /// <summary>
        /// gets upper left hand corner of window in world coordinates
        /// </summary>
        /// <returns>point of x and y origin of upper left hand corner</returns>
        public System.Windows.Point get_wind_origin()
        {
            System.Windows.Point v = new System.Windows.Point();

            v.X = -w_x_origin;
            v.Y = -w_y_origin;
            return (v);
        }

        /// <summary>
        /// Function to quickly set the widow, including both its geometry and location
        /// </summary>
        /// <param name="x_min">the left most x of the window (in world )</param>
        /// <param name="y_min">lower most y of the window  </param>
        /// <param name="x_max">right most x, in >= x_min</param>
        /// <param name="y_max">upper most y, in >= y_min</param>
        public void set_wind(double x_min, double y_min, double x_max, double y_max) 
        {

            double x_tmp;
            double y_tmp;
            // Swaps the bounds when they are given in reverse order, so the origin is always the
            // left and top corner and both extents are non-negative.
            if (x_max >= x_min)
            {
                x_tmp = x_min;
                x_max = x_max;
            }
            else
            {
                x_tmp = x_max;
                x_max = x_min;
            }

            if (y_max >= y_min)
            {
                y_tmp = y_min;
                y_max = y_max;
            }
            else
            {
                y_tmp = y_max;
                y_max = y_min;
            }

            // The origin is set before the extent, so the NotifyTransformChanged raised by
            // set_wind_extent sees the final window. If the range has zero width or height, the
            // extent call is ignored, but the origin still moves.
            set_wind_origin(x_tmp, y_max);
            set_wind_extent(x_max - x_tmp, y_max - y_tmp);
        }

        /// <summary>
        /// Gets the window extents and origin in world coordinates
        /// </summary>
        /// <param name="x_min">overwritten with origin x coordinate</param>
        /// <param name="y_min">overwritten with y coordinate of furthest y coordinate</param>
        /// <param name="x_max">overwritten with x coordinate of furthest x coordinate</param>
        /// <param name="y_max">overwritten with origin y coordinate</param>
        /// <returns>A rectangle showing the origin of the rectangle along with its extents</returns>
        public System.Windows.Rect get_wind(ref double x_min, ref double y_min, 
                                                ref double x_max, ref double y_max)  
        {
            System.Windows.Point o = get_wind_origin();
            System.Windows.Point e = get_wind_extent();
            x_min = o.X;
            y_max = o.Y;
            // Worked example: origin (-10, 20) with extent (40, 20) gives x_min -10, x_max 30,
            // y_min 0, y_max 20.
            y_min = o.Y - e.Y;
            x_max = o.X + e.X;
            return (new System.Windows.Rect(o, e));
        }

        /// <summary>
        /// Gets the device extents
        /// </summary>
        /// <returns>A point indicating x and y extents</returns>
        public System.Windows.Point get_view_extent()
        {
            return (new System.Windows.Point(d_x_extent, d_y_extent));
        }

        /// <summary>
        /// Sets the window extents of the device.  Does not move the window if different than the current
        /// extent is asked. 
        /// </summary>
        /// <param name="x">extent in x direction</param>
        /// <param name="y">extot in y direction</param>
        public void set_view_extent(double x, double y)
        {
            // A zero size, for example a control that has not been laid out yet, is ignored and
            // keeps the previous extent.
            if (x != 0 && y != 0)
            {
                d_x_extent = x;
                d_y_extent = y;
                update_divisions();
            }
        }

        /// <summary>
        /// gets the origin of the device in its internal (potentially odd) coordinate system
        /// </summary>
        /// <returns></returns>
        public System.Windows.Point get_view_origin()
        {
            return (new System.Windows.Point(d_x_origin, d_y_origin));
        }

        /// <summary>
        /// sets the origin of the device coordinates
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        public void set_view_origin(double x, double y)
        {
            d_x_origin = x;
            d_y_origin = y;
        }

        /// <summary>
        /// Recompute these after every extent change. All conversions read only these four ratios,
        /// never the extents directly.
        /// </summary>
        private void update_divisions()
        {
            x_d_div_w = d_x_extent / w_x_extent;
            y_d_div_w = d_y_extent / w_y_extent;

            x_w_div_d = w_x_extent / d_x_extent;
            y_w_div_d = w_y_extent / d_y_extent;

            make_isotropic();
        }

        /// <summary>
        /// Forces the same pixel-per-unit scale on both axes, using the smaller magnitude of the
        /// two, so the whole requested window fits and shapes are not distorted. The axis with
        /// spare room shows more world than was asked for. Worked example: an 800x400 view with a
        /// 40x20 window gives 20 px per unit on both axes, with y at -20.
        /// </summary>
        private void make_isotropic()
        {
            if (Math.Abs(x_d_div_w) > Math.Abs(y_d_div_w))
            {

                // Copies the magnitude while keeping x positive. Device x and world x always run
                // the same way.
                if (y_d_div_w >= 0)
                {
                    x_d_div_w = y_d_div_w;
                    x_w_div_d = y_w_div_d;
                }
                else
                {
                    x_d_div_w = -y_d_div_w;
                    x_w_div_d = -y_w_div_d;
                }
            }
            else
            {
                if (x_d_div_w >= 0)
                {
                    // Y must stay the negated x scale. A positive y scale would draw the picture
                    // upside down.
                    y_d_div_w = -x_d_div_w;
                    y_w_div_d = -x_w_div_d;
                }
                else
                {
                    y_d_div_w = x_d_div_w;
                    y_w_div_d = x_w_div_d;
                }

            }
        }

        /* These set of functions take in a device coordinate
        * and covert it to a world coordinate system
        * @param a_point is a point in the device coordinate system
        * @param a_point_x is a point in the device coordinate system
        * @param a_point_y is a point in the device coordinate system
        * @return is the transformed point into the world coordinate system
        *         passed by reference via r_point_x and r_point_y
        * 
        * Users should typically use the a_ prefixed point
        * only internal implementation should user the r_ prefixed function
        *      N.b., r_ is a mnemome for result
        * 
        * N.b. - there is nothing special about point. On input point
        * is the result of GetMousePosition relative to the window
        * but it can be used for any device or world coordinate pair.
        */
        public System.Windows.Point to_world_point(System.Windows.Point a_point)
        {
            return to_world_point(a_point.X, a_point.Y);
        }

        public System.Windows.Point to_world_point(double a_point_x, double a_point_y)
        {
            double r_point_x, r_point_y;
            to_world_point(a_point_x, a_point_y, out r_point_x, out r_point_y);
            return new System.Windows.Point(r_point_x, r_point_y);
        }

        public void to_world_point(double a_point_x, double a_point_y, out double r_point_x, out double r_point_y)
        {
            // This is the exact inverse of to_device_x and to_device_y, except that those truncate
            // to whole pixels. Because the origins are stored negated, the subtraction here adds
            // the public origin back.
            r_point_x = (a_point_x - d_x_origin) * x_w_div_d - w_x_origin;
            r_point_y = (a_point_y - d_y_origin) * y_w_div_d - w_y_origin;
        }

        public LORRAVIA2DPoint to_world_point(LORRAVIA2DPoint a_point) {
            double r_point_x, r_point_y;
            to_world_point(a_point.X, a_point.Y, out r_point_x, out r_point_y);
            return new LORRAVIA2DPoint(r_point_x, r_point_y);
        }

        /// <summary>
        /// gets a world point, in an LORRAVIA2D's point that is the transformation of the input point
        /// </summary>
        /// <param name="a_point">a device coordinate point</param>
        /// <returns>a world coordinate point defined by an LORRAVIA2D's point</returns>
        public LORRAVIA2DPoint to_lorravia_world_point(System.Windows.Point a_point)
        {
            return to_lorravia_world_point(a_point.X, a_point.Y);
        }

        public LORRAVIA2DPoint to_lorravia_world_point(double a_point_x, double a_point_y)
        {
            double r_point_x, r_point_y;
            to_world_point(a_point_x, a_point_y, out r_point_x, out r_point_y);
            return new LORRAVIA2DPoint(r_point_x, r_point_y);

        }




        /* These set of functions take in a world coordinate
        * and covert it to a device coordinate system
        * @param a_point is a point in the world coordinate system
        * @param a_point_x is a point in the world coordinate system
        * @param a_point_y is a point in the world coordinate system
        * @return is the transformed point into the device coordinate system
        *         passed by reference via r_point_x and r_point_y
        * 
        * Users should typically use the a_ prefixed point
        * only internal implementation should user the r_ prefixed function
        *      N.b., r_ is a mnemome for result
        * 
        * N.b. - there is nothing special about point. On input point
        * is the point a world coordinate that is transformed to the
        * device/view coordinates
        */
        public System.Windows.Point to_device_point(LORRAVIA2DPoint pt, bool clip_if_too_large = false)
        {
            return to_device_point(pt.GetSystemPoint(), clip_if_too_large);
        }

        public System.Windows.Point to_device_point(double a_point_x, double a_point_y, bool clip_if_too_large = false)
        {
            double r_point_x, r_point_y;
            to_device_point(a_point_x, a_point_y, out r_point_x, out r_point_y, clip_if_too_large);
            return new System.Windows.Point(r_point_x, r_point_y);
        }

        public void to_device_point(double a_point_x, double a_point_y, out double r_point_x, out double r_point_y, bool clip_if_too_large = false)
        {
            r_point_x = to_device_x(a_point_x, clip_if_too_large);
            r_point_y = to_device_y(a_point_y, clip_if_too_large);


        }

        public double to_device_x(double a_x, bool clip_if_too_large = false, long CLIP_FACTOR = 8)
        {
            double ret_d_x = d_x_origin;
            
            
            // The cast to long truncates toward zero, so device x lands on whole pixels and a
            // round trip through to_world_point can be off by less than one pixel of world
            // distance.
            ret_d_x = ret_d_x + (long) ((a_x  + w_x_origin) * x_d_div_w);
            // With clipping on, coordinates more than CLIP_FACTOR view widths beyond the origin
            // are clamped to that distance. This keeps huge values away from the renderer while
            // still drawing the segment in the right direction.
            if (clip_if_too_large)
            {
                if (ret_d_x < 0)
                {
                    if (d_x_extent < (-ret_d_x + d_x_origin) / CLIP_FACTOR)
                    {
                        ret_d_x = d_x_origin - CLIP_FACTOR * d_x_extent;
                    }
                }
                else
                {
                    if (d_x_extent < (ret_d_x - this.d_x_origin) / CLIP_FACTOR)
                    {
                        ret_d_x = d_x_origin + CLIP_FACTOR * d_x_extent;
                    }
                }
            }
            return ret_d_x;
        }

        public double to_device_y(double a_y, bool clip_if_too_large = false, long CLIP_FACTOR = 8)
        {
            double ret_d_y = d_y_origin;
            
            
            // Truncated to a whole pixel, the same way as x.
            ret_d_y = ret_d_y + (long) ((a_y + w_y_origin) * y_d_div_w);
            
            if (clip_if_too_large)
            {
                if (ret_d_y < 0)
                {
                    if (d_y_extent < (-ret_d_y + d_y_origin) / CLIP_FACTOR)
                    {
                        ret_d_y = d_y_origin - CLIP_FACTOR * d_y_extent;
                    }
                }
                else
                {
                    if (d_y_extent < (ret_d_y - d_y_origin) / CLIP_FACTOR)
                    {
                        ret_d_y = d_y_origin + CLIP_FACTOR * d_y_extent;
                    }
                }
            }
            return ret_d_y;
        }

        public System.Windows.Point to_device_point(System.Windows.Point a_point, bool clip_if_too_large = false)
        {
            return to_device_point(a_point.X, a_point.Y, clip_if_too_large);
        }





        /// <summary>
        /// Transforms dimensions (a width and a height) in the device coordinate system to the world coordinate system
        /// </summary>
        /// <param name="d_dim_x">The width in device coordinates</param>
        /// <param name="d_dim_y">The height in device coordinates</param>
        /// <param name="w_dim_x">The width transformed to world coordinates</param>
        /// <param name="w_dim_y">The height transformed to world coordinates</param>
        public void to_world_dimensions( double d_dim_x,  double d_dim_y, out double w_dim_x, out double w_dim_y)
        {
           
           w_dim_x =  d_dim_x * x_w_div_d ;
           // The minus cancels the negative y scale, so a positive device height gives a positive
           // world height.
           w_dim_y = -d_dim_y * y_w_div_d ;
        }
        
        
        /// <summary>
        /// Gets the world dimensions from a dimension point
        /// </summary>
        /// <param name="dims">Dimension points to transform</param>
        /// <returns>A point representing the world dimension</returns>
        public System.Windows.Point to_world_dimensions(System.Windows.Point dims) 
        {
            double x;
            double y;

            to_world_dimensions(dims.X, dims.Y, out x, out y) ;
            
            return (new System.Windows.Point(x, y));
        }


        /// <summary>
        /// This returns device dimensions that are always positive values from the world dimensions
        /// </summary>
        /// <param name="wDimensions">The dimensions in world coordinates</param>
        /// <returns>The dimensions in device coordinates, absolute value always positive values</returns>
        public LORRAVIA2DDimensions to_abs_device_dimensions(LORRAVIA2DDimensions wDimensions)
        {
            Double d_w, d_h;
            to_abs_device_dimensions(wDimensions.X, wDimensions.Y, out d_w, out d_h);
            return new LORRAVIA2DDimensions(d_w, d_h);

        }

        public void to_abs_device_dimensions(double a_dim_x, double a_dim_y, out double d_dim_x, out double d_dim_y)
        {
            // Abs drops the sign from the negative y scale. The results are sizes and carry no
            // direction.
            d_dim_x = Math.Abs(a_dim_x * x_d_div_w);
            d_dim_y = Math.Abs(a_dim_y * y_d_div_w);
        }

        /// <summary>
        /// Gets the world pick box around a provided world point.  
        /// </summary>
        /// <param name="pt">World point to get the bounding pick box around</param>
        /// <returns>A pick box in world coordinates that contains the pt even after translation</returns>
        public LORRAVIA2DRect GetWorldPickBoxFromWorldPoint(System.Windows.Point pt)
        {
            System.Windows.Point pd = to_device_point(pt, false);
            var downLeft = new LORRAVIA2DPoint(pd.X - DEFAULT_PICK_BOX_SIZE, pd.Y - DEFAULT_PICK_BOX_SIZE);
            var upRight = new LORRAVIA2DPoint(pd.X + DEFAULT_PICK_BOX_SIZE, pd.Y + DEFAULT_PICK_BOX_SIZE);


            LORRAVIA2DPoint downLeftW = to_world_point(downLeft);
            LORRAVIA2DPoint upRightW = to_world_point(upRight);

            // The height is downLeftW.Y minus upRightW.Y, because the larger device y maps to the
            // smaller world y. Taking the difference this way keeps the height positive.
            return new LORRAVIA2DRect(downLeftW.X, downLeftW.Y, upRightW.X - downLeftW.X, downLeftW.Y - upRightW.Y);
        }

        public Rect GetDevicePickBoxFromWorldPoint(System.Windows.Point pt)
        {
            System.Windows.Point p = to_device_point(pt, false);
            // The literal 6 here matches DEFAULT_PICK_BOX_SIZE.
            var upLeft = new System.Windows.Point(p.X - 6, p.Y - 6);
            var lowRight = new System.Windows.Point(p.X + 6, p.Y + 6);
            return new Rect(upLeft.X, upLeft.Y, lowRight.X - upLeft.X, lowRight.Y - upLeft.Y);
        }

        /// <summary>
        /// Transforms device dimensions to world dimensions and makes sure both dimensions are
        /// positive values.
        /// </summary>
        /// <param name="dDimensions">The device dimenions to transform</param>
        /// <returns>The world dimensions, which are both positive</returns>
        public LORRAVIA2DDimensions to_abs_world_dimensions(LORRAVIA2DDimensions dDimensions)
        {
            Double world_w;
            Double world_h;
            to_abs_world_dimensions(dDimensions.X, dDimensions.Y, out world_w, out world_h);
            return new LORRAVIA2DDimensions(world_w, world_h);
        }

        public void to_abs_world_dimensions(double a_dim_x, double a_dim_y, out double w_dim_x, out double w_dim_y)
        {
            w_dim_x = Math.Abs(a_dim_x * x_w_div_d);
            w_dim_y = Math.Abs(a_dim_y * y_w_div_d);
        }

        /// <summary>
        /// Zooms in or out about the given device point
        /// </summary>
        /// <param name="view_pt">The device point to zoom about</param>
        /// <param name="zDelta">The mouse wheel delta</param>
        public void zoom_wheel( System.Windows.Point view_pt, int zDelta)
        {
            // One wheel notch is 120 units. A fractional delta from a high-resolution wheel gives
            // a proportionally fractional zoom step.
            Double numNotches = zDelta / 120.0; // forward when positive, backwards otherwise
            // Scrolling forward raises 0.9 to a positive power and zooms in. Scrolling back gives
            // a negative power, for example 0.9^-1 = 1.111, and zooms out. The WHEEL factors are
            // not used here.
            double zoom_factor = Math.Pow(CLICK_ZOOM_IN_FACTOR, numNotches);
            // The rectangle is built from the raw negated origin fields. Its y comes from
            // w_y_origin without negating it back, so its meaning depends on how LORRAVIA2DRect
            // reads these arguments.
            LORRAVIA2DRect viewport = new LORRAVIA2DRect(-w_x_origin, w_y_origin, Math.Abs(w_x_extent), Math.Abs(w_y_extent));
            zoom_in_out(viewport, zoom_factor, to_world_point(view_pt));
        }

        /// <summary>
        /// Zooms in or out set factor about the center of the current extents
        /// </summary>
        /// <param name="zoom_in">Zoom i n or not</param>
        public void zoom_in_out(bool zoom_in)
        {
            var viewport = new LORRAVIA2DRect(-w_x_origin, w_y_origin, Math.Abs(w_x_extent), Math.Abs(w_y_extent));
            var center_pt = viewport.Center().GetSystemPoint();
            // The centre y is recomputed from the raw fields instead of using viewport.Center().
            center_pt.Y = -w_y_origin + w_y_extent + viewport.Height() / 2.0;
            zoom_in_out(viewport, zoom_in ? CLICK_ZOOM_IN_FACTOR : CLICK_ZOOM_OUT_FACTOR, center_pt);
        }

        public void zoom_in_out(LORRAVIA2DRect rcViewPort, double zoom_factor, System.Windows.Point ptZoomCenter)
        {
            System.Windows.Point pt_center_origin = new System.Windows.Point(double.NaN, double.NaN);

            // The device position of the zoom centre is captured before the window changes, so the
            // world point under it can be restored afterwards.
            pt_center_origin = to_device_point(ptZoomCenter, false);

            var ulc = rcViewPort.TopLeft();
            var lrc = rcViewPort.BottomRight();

            // zoom_helper changes ulc and lrc in place. set_wind then reads the scaled corners.
            zoom_helper(ulc, lrc, zoom_factor);

            set_wind(ulc.X, lrc.Y, lrc.X, ulc.Y);

            // Shifts the new window so the same world point sits under the same pixel again, for
            // example under the cursor during a wheel zoom. A NaN device point skips this
            // correction.
            if (!Double.IsNaN(pt_center_origin.X))
            {
                System.Windows.Point new_device_pt = to_world_point(pt_center_origin);

                Double difference_x = ptZoomCenter.X - new_device_pt.X;

                Double difference_y = ptZoomCenter.Y - new_device_pt.Y;

                System.Windows.Point old_origin = get_wind_origin();

                System.Windows.Point new_origin = new System.Windows.Point(old_origin.X + difference_x,
                    old_origin.Y + difference_y);

                set_wind_origin(new_origin.X, new_origin.Y);
            }
        }

        /// <summary>
        /// sets the zooming in or zooming out against a rectangular world
        /// </summary>
        /// <param name="ulc">upper left corner of the rectangle to zoom</param>
        /// <param name="lrc">bottom right corner of the rectangle to zoom</param>
        /// <param name="factor">the zoom to use</param>
        private void zoom_helper(LORRAVIA2DPoint ulc, LORRAVIA2DPoint lrc, double factor)
        {

            double ulc_x = ulc.X;
            double lrc_y = lrc.Y;
            double lrc_x = lrc.X;
            double ulc_y = ulc.Y;


            /* these are the distances from the mid-points to the outer rectangle */
            double midpoint_x = (ulc_x + lrc_x) / 2.0;
            double midpoint_y = (lrc_y + ulc_y) / 2.0;

           
            ulc.X = midpoint_x - (factor * (midpoint_x - ulc_x));
            lrc.X = midpoint_x + (factor * (lrc_x - midpoint_x));
            lrc.Y = midpoint_y - (factor * (midpoint_y - lrc_y));
            ulc.Y = midpoint_y + (factor * (ulc_y - midpoint_y));
        }


        public void pan_left_right_up_down(bool left, bool right, bool up, bool down, double percentage = DEFAULT_PERCENT_BY_SCROLL)
        {

            // A percentage of zero returns early and leaves the view unchanged.
            if (percentage == 0)  // no pan
                return;

            double xw_by_ten_percent = w_x_extent * (percentage / 100);
            double yw_by_ten_percent = w_y_extent * (percentage / 100);
            // w_y_extent is negative, so the Min normally picks the y step. The result is usually
            // negative, so the actual pan direction depends on this sign. Neither pan nor this
            // method raises NotifyTransformChanged.
            double min_ten_percent = Math.Min(xw_by_ten_percent, yw_by_ten_percent);

            if (left | right)
            {
                w_x_origin = w_x_origin + min_ten_percent * (left ? 1 : -1);
            }

            if (up | down)
            {
                w_y_origin = w_y_origin + min_ten_percent * (up ? -1 : 1);
            }
        }


        /// <summary>
        /// sets the rought extents of a polygon, used to prepare a zoom extent
        /// </summary>
        /// <param name="ulc">upper left corner of the polygon</param>
        /// <param name="lrc">lower right corner of the polygon</param>
        public void normalizeRectangle(LORRAVIA2DPoint ulc, LORRAVIA2DPoint lrc)
        {
            // Swaps the corners in place so that ulc holds the larger y (top) and the smaller x
            // (left). Callers see their points change.
            if (lrc.Y > ulc.Y)
            {
                double temp = lrc.Y;
                lrc.Y = ulc.Y;
                ulc.Y = temp;
            }

            if (ulc.X > lrc.X)
            {
                double temp = ulc.X;
                ulc.X = lrc.X;
                lrc.X = temp;
            }
        }


        public void zoom_extents(LORRAVIA2DPoint ulc, LORRAVIA2DPoint lrc, bool zoom_out = true)
        {
            normalizeRectangle(ulc, lrc);

            if (zoom_out)
            {
                // Grows the box by about 11 percent so the content does not touch the view edges.
                zoom_helper(ulc, lrc, CLICK_ZOOM_OUT_FACTOR);
            }
            System.Windows.Point n_extent = new System.Windows.Point(ulc.X, ulc.Y);
            System.Windows.Point o_extent = new System.Windows.Point(lrc.X - ulc.X, ulc.Y - lrc.Y);


            // A flat box with zero width or height would be ignored by set_wind_extent. It is
            // widened to the default 20 units, centred on the original line.
            if (Math.Abs(o_extent.X) < Double.Epsilon)
            {
                o_extent.X = DEFAULT_RIGHT_EXTENT - DEFAULT_LEFT_EXTENT;
                n_extent.X = n_extent.X - o_extent.X / 2.0;
            }

            if (Math.Abs(o_extent.Y) < Double.Epsilon)
            {
                o_extent.Y = DEFAULT_UPPER_EXTENT - DEFAULT_LOWER_EXTENT;
                n_extent.Y = n_extent.Y + o_extent.Y / 2.0;
            }
           

            set_wind_extent(o_extent.X, o_extent.Y);
            set_wind_origin(n_extent.X, n_extent.Y);

            
            

            // Measures how much world area the isotropic scaling actually shows. The extra room on
            // the looser axis is then split evenly on both sides, so the box is centred.
            System.Windows.Point world_origin = to_world_point(new System.Windows.Point(d_x_origin, d_y_origin));
            System.Windows.Point world_extent = to_world_point(new System.Windows.Point(d_x_origin + d_x_extent, d_y_origin + d_y_extent));

            Double abs_x = Math.Abs(world_origin.X - world_extent.X);
            Double abs_y = Math.Abs(world_origin.Y - world_extent.Y);


            System.Windows.Point diff = new System.Windows.Point(abs_x - o_extent.X, (abs_y - o_extent.Y));

            if (diff.Y > diff.X)
            {
                n_extent.Y = n_extent.Y + (diff.Y / 2.0);
                o_extent.Y = o_extent.Y + diff.Y;
            }
            else
            {
                n_extent.X = n_extent.X - diff.X / 2.0;
                o_extent.X = o_extent.X + diff.X;
            }


            set_wind_origin(n_extent.X, n_extent.Y);
            set_wind_extent(o_extent.X, o_extent.Y);

        }

        public void set_pan_first_click(System.Windows.Point pt)
        {
            // Records the public origin, as get_wind_origin returns it. pan_window passes
            // these straight to set_wind_origin, which stores them negated.
            pan_origin = get_wind_origin();
            first_pan_click_pt = to_world_point(pt);
        }

        public void pan_window(System.Windows.Point pt)
        {

            if (!double.IsNaN(pan_origin.X))
            {
                // Restores the window as it was at the first click before converting the point.
                // Every drag step is then measured from the same start, so errors do not build up
                // over the drag.
                set_wind_origin(pan_origin.X, pan_origin.Y);
                System.Windows.Point mov_pt = to_world_point(pt);


                double o_x = pan_origin.X + (first_pan_click_pt.X - mov_pt.X);
                double o_y = pan_origin.Y + (first_pan_click_pt.Y - mov_pt.Y);

                set_wind_origin(o_x, o_y);

            }

        }

        public void set_pan_first_click_world(System.Windows.Point pt)
        {
            pan_origin = get_wind_origin();
            first_pan_click_pt = pt;

        }

        private bool _suppressNotification;
        private const int WHEEL_DELTA = 120;

    /// <summary>
    /// Tests if the point is within the view
    /// </summary>
    /// <param name="pt">Point to test</param>
    /// <returns>True if inside the view</returns>
    public bool isPointInsideView(System.Windows.Point pt)
        {
            // Compares against zero here, while the (x, y) overload compares against d_x_origin
            // and d_y_origin. The two agree only while the view origin is (0, 0).
            if (pt.X < 0 || pt.Y < 0)
                return false;
            if (pt.X >= d_x_extent || pt.Y >= d_y_extent)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Tests if the point is within the view
        /// </summary>
        /// <param name="x">Point x</param>
        /// <param name="y">Point y</param>
        /// <returns>True if inside the view</returns>
        public bool isPointInsideView(double x, double y)
        {
            // Upper bounds are extents, not origin plus extent, so this matches the view exactly
            // only when the origin is zero.
            if (x < d_x_origin || y < d_y_origin)
                return false;
            if (x >= d_x_extent || y >= d_y_extent)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Test to see if the segment is out of view
        /// </summary>
        /// <param name="x1">First point x</param>
        /// <param name="y1">First point y</param>
        /// <param name="x2">Second point x</param>
        /// <param name="y2">Second point y</param>
        /// <returns>True if the segment is out of view</returns>
        public bool segmentOutsideView(double x1, double y1, double x2, double y2)
        {
            // Reports a segment as outside only when both ends lie past the same edge. A segment
            // crossing the view diagonally with its ends outside may still return false.
            if ((x1 < d_x_origin && x2 < d_x_origin) || (y1 < d_y_origin && y2 < d_y_origin))
                return true;
            if ((x1 > d_x_extent && x2 > d_x_extent) || (y1 > d_y_extent && y2 > d_y_extent))
            {
                return true;
            }
            return false;
        }
    }
   
    /// <summary>
    /// Extension methods for point
    /// </summary>
    public static class LORRAVIA2DPointExtension
    {

        /// <summary>
        /// Retrieves the device point from a world point
        /// </summary>
        /// <param name="pt">Point to transform</param>
        /// <param name="transform">Transform to use to transform the point</param>
        /// <returns>The device point</returns>
        public static System.Windows.Point GetDevicePoint(this LORRAVIA2DPoint pt, DBTransform transform)
        {
            return transform.to_device_point(pt, false);
        }

        /// <summary>
        /// Gets the device point from a world point
        /// </summary>
        /// <param name="pt">Point to transform</param>
        /// <param name="transform">Transform to use to transform the point</param>
        /// <param name="x">transformed point x</param>
        /// <param name="y">transformed point y</param>
        /// <returns>True if the transformed point is inside the view</returns>
        public static bool GetDevicePoint(this LORRAVIA2DPoint pt, DBTransform transform, out double x, out double y)
        {
            transform.to_device_point(pt.X, pt.Y, out x, out y, false);
            // True only when the truncated device point lies in the half-open range [origin,
            // extent).
            return transform.isPointInsideView(x, y);

        }

        /// <summary>
        /// Gets the device point from a world point
        /// </summary>
        /// <param name="pt">Point to transform</param>
        /// <param name="transform">Transform to use to transform the point</param>
        /// <param name="transformedPt">transformed point</param>
        /// <returns>True if the transformed point is inside the view</returns>
        public static bool GetDevicePoint(this LORRAVIA2DPoint pt, DBTransform transform, out System.Windows.Point transformedPt)
        {
            transformedPt = transform.to_device_point(pt);
            return transform.isPointInsideView(transformedPt);
        }

    }



}
