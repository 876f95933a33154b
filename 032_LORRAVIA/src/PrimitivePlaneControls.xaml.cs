/*
 * Provides a plane-editing user control whose dependency properties carry a resize callback, a
 * role flag, an infinite-plane flag, planar direction data, a Vector3D offset and three origin
 * coordinates. A CoordinateOffsetConverter is put into the control's resources at construction and
 * kept there as one shared instance. Whenever Offset changes, OnOffsetChanged hands the new vector
 * to that instance and then reassigns the three origin values it read just before. OnResizeClick
 * forwards its event to whatever OnResizeAction the host has set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PrimitivePlaneControls.xaml
    /// </summary>
    public partial class PrimitivePlaneControls : UserControl
    {
        public PrimitivePlaneControls()
        {
            // This is the magic line
            CoordinateOffsetConverter converter = new CoordinateOffsetConverter(null);
            this.Resources.Add("CoordinateConverter", converter);


            InitializeComponent();
        }

        ///////////////////// DependencyProperties /////////////////////

        public static readonly DependencyProperty OnResizeActionProperty =
            DependencyProperty.Register("OnResizeAction", typeof(Action<object, RoutedEventArgs>), typeof(PrimitivePlaneControls), null);

        /// <summary>
        /// Defaults to true when nothing sets or binds it; the getter reads the stored value back
        /// through Convert.ToBoolean.
        /// </summary>
        public static readonly DependencyProperty RoleIsUserDefinedProperty =
            DependencyProperty.Register("RoleIsUserDefined", typeof(bool), typeof(PrimitivePlaneControls),
                new PropertyMetadata(true));

        /// <summary>
        /// Defaults to false, so a plane is treated as finite unless a caller or binding sets it.
        /// </summary>
        public static readonly DependencyProperty IsInfinitePlaneProperty =
            DependencyProperty.Register("IsInfinitePlane", typeof(bool), typeof(PrimitivePlaneControls),
                new PropertyMetadata(false));

        /// <summary>
        /// Registered without metadata, so it stays null until something assigns a PlanarDirection.
        /// </summary>
        public static readonly DependencyProperty PlanarDirectionDataProperty =
            DependencyProperty.Register("PlanarDirectionData", typeof(PlanarDirection),
                typeof(PrimitivePlaneControls), null);


        /// <summary>
        /// Each change, including one that arrives through a binding, runs OnOffsetChanged, which
        /// pushes the new vector into the shared converter.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(Vector3D),
                typeof(PrimitivePlaneControls), new PropertyMetadata(OnOffsetChanged));


        /// <summary>
        /// The three origin coordinates are plain doubles that start at 0.0; OnOffsetChanged
        /// rereads and reassigns them after the converter's offset is replaced.
        /// </summary>
        public static readonly DependencyProperty OriginXValueProperty =
            DependencyProperty.Register("OriginXValue", typeof(double),
                typeof(PrimitivePlaneControls), new PropertyMetadata(OnOriginXValueChanged));


        public static readonly DependencyProperty OriginYValueProperty =
            DependencyProperty.Register("OriginYValue", typeof(double),
                typeof(PrimitivePlaneControls), new PropertyMetadata(OnOriginYValueChanged));


        public static readonly DependencyProperty OriginZValueProperty =
            DependencyProperty.Register("OriginZValue", typeof(double),
                typeof(PrimitivePlaneControls), new PropertyMetadata(OnOriginZValueChanged));


        /////////////////////// Callbacks ///////////////////////

        public Action<object, RoutedEventArgs> OnResizeAction
        {
            get
            {
                // Returns null when no action has been set, which OnResizeClick tolerates.
                return GetValue(OnResizeActionProperty) as Action<object, RoutedEventArgs>;
            }
            set
            {
                SetValue(OnResizeActionProperty, value);
            }
        }

        public bool RoleIsUserDefined
        {
            get
            {
                return Convert.ToBoolean(GetValue(RoleIsUserDefinedProperty));
            }
            set
            {
                SetValue(RoleIsUserDefinedProperty, value);
            }
        }

        public bool IsInfinitePlane
        {
            get
            {
                return Convert.ToBoolean(GetValue(IsInfinitePlaneProperty));
            }
            set
            {
                SetValue(IsInfinitePlaneProperty, value);
            }
        }
        public PlanarDirection PlanarDirectionData
        {
            get { return GetValue(PlanarDirectionDataProperty) as PlanarDirection; }
            set
            {
                SetValue(PlanarDirectionDataProperty, value);
            }
        }

        /// <summary>
        /// Invokes the host-supplied action with the original sender and arguments. When no action
        /// is set, the click does nothing.
        /// </summary>
        private void OnResizeClick(object sender, RoutedEventArgs args)
        {
            this.OnResizeAction?.Invoke(sender, args);
        }


        public Vector3D Offset
        {
            // Vector3D is a reference type here, so with no value set this cast yields null rather
            // than throwing.
            get { return (Vector3D)GetValue(OffsetProperty); }
            set
            {
                SetValue(OffsetProperty, value);
            }
        }


        public static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            PrimitivePlaneControls ctrl = d as PrimitivePlaneControls;

            if (ctrl != null)
            {
                // The origins are captured before the converter's offset is replaced, so that the
                // same numbers can be written back afterwards.
                double originXVal = (double)ctrl.OriginXValue;
                double originYVal = (double)ctrl.OriginYValue;
                double originZVal = (double)ctrl.OriginZValue;

                // Must match the key used in the constructor, or the method silently does nothing.
                string key = "CoordinateConverter";

                if (ctrl.Resources.Contains(key))
                {
                    var conv = ctrl.Resources[key] as CoordinateOffsetConverter;

                    if (conv != null)
                    {
                        // If the new value is null or is not a Vector3D, the converter receives
                        // null.
                        conv.Offset = args.NewValue as Vector3D;
                        // Reassigning the captured values leaves each origin coordinate
                        // numerically unchanged, while the converter now holds the new offset.
                        ctrl.OriginXValue = originXVal;
                        ctrl.OriginYValue = originYVal;
                        ctrl.OriginZValue = originZVal;
                    }
                }
            }
        }

        public double OriginXValue
        {
            get { return (double)GetValue(OriginXValueProperty); }
            set
            {
                SetValue(OriginXValueProperty, value);
            }
        }
        public static void OnOriginXValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }


        public double OriginYValue
        {
            get { return (double)GetValue(OriginYValueProperty); }
            set
            {
                SetValue(OriginYValueProperty, value);
            }
        }
        public static void OnOriginYValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }

        public double OriginZValue
        {
            get { return (double)GetValue(OriginZValueProperty); }
            set
            {
                SetValue(OriginZValueProperty, value);
            }
        }
        public static void OnOriginZValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }

    }
}
